/*
 * Switch, Advance and Weigh share two slots: mCurrent, and mPrevious, which is set only while a
 * blend is running. Every path ends in Weigh, so the two states' weights always add up to 1.
 * Advance steps both states with the scaled time. It ends the blend once its duration has passed.
 * When the current state returns a different state, Advance switches to that state with a blend
 * and a restart.
 */
using UnityEngine;

/// <summary>
/// Plays the RegisteredStates on its object: one current state, set at once or blended to. It
/// advances on the game clock unless paused; RealTimeUpdate advances it on the unscaled clock.
/// </summary>
public class AnimationPlayer : MonoBehaviour
{
    public float timeScale = 1.0f;

    private RegisteredState mCurrent;
    private RegisteredState mPrevious;
    /// <summary>
    /// Time since the last switch, also used as the blend clock.
    /// </summary>
    private float mBlendTime;
    private float mBlendDuration;
    private bool mPaused;

    public RegisteredState CurrentState
    {
        get { return mCurrent; }
    }

    /// <summary>
    /// Returns the first component of type T with a matching name, or null. SetTo or BlendTo with
    /// an unknown name therefore switches to null, which exits the current state.
    /// </summary>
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
        Switch(state, restart, false);
    }

    public void SetTo(string stateName, bool restart = false)
    {
        SetTo(Find<RegisteredState>(stateName), restart);
    }

    public void BlendTo(RegisteredState state, bool restart = false)
    {
        Switch(state, restart, true);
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
        // Does not check mPaused, so a paused player can still be driven by hand on the unscaled
        // clock.
        Advance(UpdateMgr.Inst != null ? UpdateMgr.Inst.unscaledDeltaTime : Time.deltaTime);
    }

    public void Refresh()
    {
        // A zero step reapplies the weights and lets the current state report a transition without
        // moving time.
        Advance(0.0f);
    }

    void Update()
    {
        if (!mPaused)
        {
            Advance(UpdateMgr.Inst != null ? UpdateMgr.Inst.deltaTime : Time.deltaTime);
        }
    }

    /// <summary>
    /// The entered state is cleared and entered at once; a state blended away from exits when the
    /// blend ends, or at once when another switch comes first.
    /// </summary>
    private void Switch(RegisteredState state, bool restart, bool blend)
    {
        // Switching to the state already current is a no-op unless restart is set. With restart it
        // is cleared and enabled again.
        if (state == mCurrent && !restart)
        {
            return;
        }
        // A blend still running is cut short: its source exits at once.
        if (mPrevious != null)
        {
            Exit(mPrevious);
            mPrevious = null;
        }
        RegisteredState old = mCurrent;
        mCurrent = state;
        mBlendTime = 0.0f;
        if (old != null)
        {
            // Restarting the same state never blends. The old state is exited and then re-entered
            // just below.
            if (blend && old != state)
            {
                mPrevious = old;
                // Blending to null fades the old state out over kBlendDuration.
                mBlendDuration = state != null ? state.GetBlendDurationFrom(old) : RegisteredState.kBlendDuration;
            }
            else
            {
                Exit(old);
            }
        }
        if (mCurrent != null)
        {
            mCurrent.Clear();
            mCurrent.Enable(true);
        }
        Weigh();
    }

    private void Advance(float dt)
    {
        // timeScale scales both the states and the blend clock, so 0 freezes both.
        dt *= timeScale;
        mBlendTime += dt;
        if (mPrevious != null)
        {
            mPrevious.UpdateState(dt);
            // With a 0.25 s blend and 0.1 s steps, mBlendTime reaches about 0.3 on the third
            // Advance, and that is when the source exits.
            if (mBlendTime >= mBlendDuration)
            {
                Exit(mPrevious);
                mPrevious = null;
            }
        }
        if (mCurrent != null)
        {
            IAnimationState next = mCurrent.UpdateState(dt);
            if (next != (IAnimationState)mCurrent)
            {
                // The returned state must be a RegisteredState or null, or the cast throws. Null
                // blends the current state out.
                Switch((RegisteredState)next, true, true);
            }
        }
        Weigh();
    }

    private void Weigh()
    {
        // 0.1 s into a 0.4 s blend, the current state weighs 0.25 and the previous state 0.75. A
        // zero duration gives the current state full weight at once.
        float w = mPrevious != null && mBlendDuration > 0.0f ? Mathf.Clamp01(mBlendTime / mBlendDuration) : 1.0f;
        if (mCurrent != null)
        {
            mCurrent.ClearWeight();
            mCurrent.AddWeight(w);
        }
        if (mPrevious != null)
        {
            mPrevious.ClearWeight();
            mPrevious.AddWeight(1.0f - w);
        }
    }

    private static void Exit(RegisteredState state)
    {
        state.ClearWeight();
        state.Enable(false);
    }
}
