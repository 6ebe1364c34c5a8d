using UnityEngine;

/// <summary>
/// A complex number used as a 2D rotation: multiplying by Rotation(a) turns a point by a radians.
/// </summary>
public struct Complex
{
    public float x;
    public float y;

    public Complex(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Complex One
    {
        get { return new Complex(1, 0); }
    }

    public static Complex Rotation(float radians)
    {
        return new Complex(Mathf.Cos(radians), Mathf.Sin(radians));
    }

    public static Complex operator *(Complex a, Complex b)
    {
        return new Complex(a.x * b.x - a.y * b.y, a.x * b.y + a.y * b.x);
    }
}
