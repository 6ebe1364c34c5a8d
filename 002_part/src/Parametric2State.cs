using UnityEngine;

/// <summary>
/// An animation state blended by two parameters.
/// </summary>
public class Parametric2State : RegisteredState
{
    public float speed;
    public float speed2;
}
