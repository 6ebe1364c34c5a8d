using UnityEngine;

/// <summary>
/// An animation state that plays one clip and may hand over to a next state when the clip ends.
/// </summary>
public class ClipState : RegisteredState
{
    public AnimationClip clip;

    private float mTime;
    private RegisteredState mNext;

    public float GetCurrentTime()
    {
        return mTime;
    }

    public void SetNextAnimation(RegisteredState next)
    {
        mNext = next;
    }

    public override IAnimationState PeekNextState()
    {
        return mNext;
    }

    public override void Clear()
    {
        base.Clear();
        mTime = 0.0f;
    }
}
