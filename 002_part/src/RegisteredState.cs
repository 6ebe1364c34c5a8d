using UnityEngine;

/// <summary>
/// A named animation state on an AnimationPlayer's object, found by name and entered or exited by it.
/// </summary>
public class RegisteredState : MonoBehaviour, IAnimationState
{
    public string stateName;
    public Delegates.Action<RegisteredState> onEnter;
    public Delegates.Action<RegisteredState> onExit;

    protected float mSpeed = 1.0f;
    protected float mWeight;

    public void Enable(bool flag)
    {
        if (flag)
        {
            if (onEnter != null)
            {
                onEnter(this);
            }
        }
        else
        {
            if (onExit != null)
            {
                onExit(this);
            }
        }
    }

    public virtual void Clear()
    {
        mWeight = 0.0f;
    }

    public virtual IAnimationState PeekNextState()
    {
        return null;
    }

    public string GetName()
    {
        return stateName;
    }

    public float GetSpeed()
    {
        return mSpeed;
    }

    public void SetSpeed(float s)
    {
        mSpeed = s;
    }

    public virtual float GetBlendDurationFrom(IAnimationState prev)
    {
        throw new System.NotImplementedException();
    }

    public virtual IAnimationState UpdateState(float dt)
    {
        throw new System.NotImplementedException();
    }

    public void ClearWeight()
    {
        mWeight = 0.0f;
    }

    public void AddWeight(float u)
    {
        mWeight += u;
    }
}
