using UnityEngine;

/// <summary>
/// A cubic Bezier curve through p0 and p3 with control points p1 and p2, t in [0, 1].
/// </summary>
public struct CubicBezier
{
    public Vector3 p0;
    public Vector3 p1;
    public Vector3 p2;
    public Vector3 p3;

    public Vector3 ValueAt(float t)
    {
        float s = 1 - t;
        return p0 * (s * s * s) + p1 * (3 * s * s * t) + p2 * (3 * s * t * t) + p3 * (t * t * t);
    }

    public Vector3 DerivAt(float t)
    {
        float s = 1 - t;
        return (p1 - p0) * (3 * s * s) + (p2 - p1) * (6 * s * t) + (p3 - p2) * (3 * t * t);
    }

    public void ValueAndDerivAt(float t, out Vector3 value, out Vector3 deriv)
    {
        value = ValueAt(t);
        deriv = DerivAt(t);
    }

    /// <summary>
    /// Length of the polyline through numSteps steps of dt from t = 0 (32 steps of 1/32 cover the
    /// whole curve).
    /// </summary>
    public float CalculateApproximateArcLength(int numSteps, float dt)
    {
        float length = 0;
        Vector3 prev = ValueAt(0);
        for (int i = 1; i <= numSteps; ++i)
        {
            Vector3 next = ValueAt(i * dt);
            length += (next - prev).magnitude;
            prev = next;
        }
        return length;
    }
}
