using UnityEngine;

/// <summary>
/// A Catmull-Rom curve through local control points (inspector data); t runs from 0 at the first
/// point to 1 at the last, each span taking an equal share.
/// </summary>
public class CubicSpline : MonoBehaviour
{
    public Vector3[] points;

    /// <summary>
    /// deriv is the derivative with respect to t.
    /// </summary>
    public void GetLocalPositionAndDerivAt(float t, out Vector3 pos, out Vector3 deriv)
    {
        if (points == null || points.Length == 0)
        {
            pos = Vector3.zero;
            deriv = Vector3.zero;
            return;
        }
        int spans = points.Length - 1;
        if (spans == 0)
        {
            pos = points[0];
            deriv = Vector3.zero;
            return;
        }

        float s = Mathf.Clamp01(t) * spans;
        int i = Mathf.Min((int)s, spans - 1);
        float f = s - i;

        Vector3 p0 = points[Mathf.Max(i - 1, 0)];
        Vector3 p1 = points[i];
        Vector3 p2 = points[i + 1];
        Vector3 p3 = points[Mathf.Min(i + 2, spans)];

        // Hermite form with Catmull-Rom tangents (end points reuse themselves as neighbours).
        Vector3 m1 = (p2 - p0) * 0.5f;
        Vector3 m2 = (p3 - p1) * 0.5f;
        float f2 = f * f;
        float f3 = f2 * f;
        pos = p1 * (2 * f3 - 3 * f2 + 1) + m1 * (f3 - 2 * f2 + f) + p2 * (-2 * f3 + 3 * f2) + m2 * (f3 - f2);
        Vector3 d = p1 * (6 * f2 - 6 * f) + m1 * (3 * f2 - 4 * f + 1) + p2 * (-6 * f2 + 6 * f) + m2 * (3 * f2 - 2 * f);
        deriv = d * spans;
    }
}
