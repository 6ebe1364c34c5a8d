using UnityEngine;

/// <summary>
/// An animation state blended by one parameter, whose time runs at that speed.
/// </summary>
public class ParametricState : RegisteredState
{
    public float speed;

    public override IAnimationState UpdateState(float dt)
    {
        mTime += dt * mSpeed * speed;
        return this;
    }
}
