using UnityEngine;

/// <summary>
/// An animation state that plays one clip and may hand over to a next state when the clip ends.
/// </summary>
public class ClipState : RegisteredState
{
    public AnimationClip clip;
    public ClipWrapMode wrapMode;
    public RegisteredState nextState;

    public void SetNextAnimation(RegisteredState next)
    {
        nextState = next;
    }

    public override IAnimationState PeekNextState()
    {
        return nextState;
    }

    /// <summary>
    /// Loop and PingPong clips never end. At its end a clip hands over to its next state if it has
    /// one; otherwise Clamp holds the last frame and AdditiveFadeOut fades out to no state.
    /// </summary>
    public override IAnimationState UpdateState(float dt)
    {
        base.UpdateState(dt);
        if (wrapMode == ClipWrapMode.Loop || wrapMode == ClipWrapMode.PingPong || mTime < clip.length)
        {
            return this;
        }
        mTime = clip.length;
        if (nextState != null)
        {
            return nextState;
        }
        return wrapMode == ClipWrapMode.Clamp ? this : null;
    }
}
