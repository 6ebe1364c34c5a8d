using UnityEngine;

/// <summary>
/// A named animation state on an AnimationPlayer's object, found by name and entered or exited by it.
/// </summary>
public class RegisteredState : MonoBehaviour, IAnimationState
{
    /// <summary>
    /// Seconds a blend into a state takes when another state was playing.
    /// </summary>
    public const float kBlendDuration = 0.2f;

    public string stateName;
    public Delegates.Action<RegisteredState> onEnter;
    public Delegates.Action<RegisteredState> onExit;

    protected float mSpeed = 1.0f;
    protected float mWeight;
    protected float mTime;

    public void Enable(bool enable)
    {
        if (enable)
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
        mTime = 0.0f;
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

    public float GetCurrentTime()
    {
        return mTime;
    }

    public virtual float GetBlendDurationFrom(IAnimationState prev)
    {
        return prev != null ? kBlendDuration : 0.0f;
    }

    /// <summary>
    /// Advances the state's time and returns the state that plays next (itself, another, or null).
    /// </summary>
    public virtual IAnimationState UpdateState(float dt)
    {
        mTime += dt * mSpeed;
        return this;
    }

    public void ClearWeight()
    {
        mWeight = 0.0f;
    }

    public void AddWeight(float weight)
    {
        mWeight += weight;
    }
}
