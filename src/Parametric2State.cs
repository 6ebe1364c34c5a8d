using UnityEngine;

/// <summary>
/// An animation state blended by two parameters, whose time runs at the length of the two speeds.
/// </summary>
public class Parametric2State : RegisteredState
{
    public float speed;
    public float speed2;

    public override IAnimationState UpdateState(float dt)
    {
        mTime += dt * mSpeed * Mathf.Sqrt(speed * speed + speed2 * speed2);
        return this;
    }
}
