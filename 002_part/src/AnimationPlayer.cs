using UnityEngine;

/// <summary>
/// Plays the RegisteredStates on its object: one current state, set at once or blended to.
/// </summary>
public class AnimationPlayer : MonoBehaviour
{
    public float timeScale = 1.0f;

    private RegisteredState mCurrent;
    private bool mPaused;

    public RegisteredState CurrentState
    {
        get { return mCurrent; }
    }

    public T Find<T>(string stateName) where T : RegisteredState
    {
        T[] states = GetComponents<T>();
        for (int i = 0; i < states.Length; ++i)
        {
            if (states[i].stateName == stateName)
            {
                return states[i];
            }
        }
        return null;
    }

    public void SetTo(RegisteredState state, bool restart = false)
    {
        if (state == mCurrent && !restart)
        {
            return;
        }
        if (mCurrent != null)
        {
            mCurrent.Enable(false);
        }
        mCurrent = state;
        if (mCurrent != null)
        {
            mCurrent.Clear();
            mCurrent.Enable(true);
        }
    }

    public void SetTo(string stateName, bool restart = false)
    {
        SetTo(Find<RegisteredState>(stateName), restart);
    }

    public void BlendTo(RegisteredState state, bool restart = false)
    {
        throw new System.NotImplementedException();
    }

    public void BlendTo(string stateName, bool restart = false)
    {
        BlendTo(Find<RegisteredState>(stateName), restart);
    }

    public void Clear()
    {
        SetTo((RegisteredState)null);
    }

    public void Pause()
    {
        mPaused = true;
    }

    public void Unpause()
    {
        mPaused = false;
    }

    public void RealTimeUpdate()
    {
        throw new System.NotImplementedException();
    }

    public void Refresh()
    {
        throw new System.NotImplementedException();
    }
}
