using UnityEngine;

/// <summary>
/// An animation state blended by one parameter.
/// </summary>
public class ParametricState : RegisteredState
{
    public float speed;
}
