using UnityEngine;

/// <summary>
/// A place on a DynamicTubePath: u distance along the path, v fraction of a turn around it and r
/// distance from the centre line (the wall is at the tube radius).
/// </summary>
public struct ParametricCoords
{
    public float u;
    public float v;
    public float r;

    public ParametricCoords(float u, float v, float r)
    {
        this.u = u;
        this.v = v;
        this.r = r;
    }

    public static ParametricCoords operator +(ParametricCoords a, ParametricCoords b)
    {
        return new ParametricCoords(a.u + b.u, a.v + b.v, a.r + b.r);
    }

    public static ParametricCoords operator *(ParametricCoords a, float s)
    {
        return new ParametricCoords(a.u * s, a.v * s, a.r * s);
    }

    /// <summary>
    /// Degrees around the tube, as DynamicTubePath turns the offset for v.
    /// </summary>
    public float GetAngle()
    {
        return v * 360;
    }

    /// <summary>
    /// Same placement as ParametricTransform: the path position plus the offset turned by v,
    /// scaled from the tube radius to r.
    /// </summary>
    public Vector3 GetWorldPosition(DynamicTubePath spline)
    {
        Vector3 pos, deriv, offset;
        spline.GetPositionAndDerivAndOffsetAt(u, v, out pos, out deriv, out offset);
        return pos + offset * (r / offset.magnitude);
    }

    /// <summary>
    /// x is v, y is r and z is u.
    /// </summary>
    public static ParametricCoords FromVRU(Vector3 vru)
    {
        return new ParametricCoords(vru.z, vru.x, vru.y);
    }

    public static ParametricCoords FromVRU(float v, float r, float u)
    {
        return new ParametricCoords(u, v, r);
    }

    /// <summary>
    /// u and r add directly; delta.v is metres around the tube at the given radius, turned into a
    /// fraction of a turn.
    /// </summary>
    public static ParametricCoords OffsetWithEuclidV(ParametricCoords c, ParametricCoords delta, float radius)
    {
        if (MathUtil.Abs(radius) < 0.005f)
        {
            radius = radius < 0 ? -0.005f : 0.005f;
        }
        return new ParametricCoords(c.u + delta.u, c.v + delta.v / (MathUtil.TwoPi * radius), c.r + delta.r);
    }

    /// <summary>
    /// delta: x is metres around the tube, y is r and z is u.
    /// </summary>
    public static ParametricCoords OffsetWithEuclidV(ParametricCoords c, Vector3 delta, float radius)
    {
        return OffsetWithEuclidV(c, FromVRU(delta), radius);
    }

    public static ParametricCoords OffsetWithEuclidV(ParametricCoords c, float du, float dv, float dr)
    {
        return OffsetWithEuclidV(c, new ParametricCoords(du, dv, dr), c.r);
    }

    public static ParametricCoords OffsetWithEuclidV(ParametricCoords c, float du, float dv)
    {
        return OffsetWithEuclidV(c, new ParametricCoords(du, dv, 0), c.r);
    }

    public static ParametricCoords OffsetWithEuclidV(ParametricCoords c, ParametricCoords offset)
    {
        return OffsetWithEuclidV(c, offset, c.r);
    }

    public static ParametricCoords EaseTowards(ParametricCoords cur, ParametricCoords target, float rate)
    {
        return EaseTowards(cur, target, rate, Time.deltaTime);
    }

    /// <summary>
    /// As Ease.Towards on each of u, v and r; v goes the short way round.
    /// </summary>
    public static ParametricCoords EaseTowards(ParametricCoords cur, ParametricCoords target, float rate, float dt)
    {
        return new ParametricCoords(
            Ease.Towards(cur.u, target.u, rate, dt),
            cur.v + Ease.Towards(0, MathUtil.DiffWrappedPlusMinusHalf(target.v, cur.v), rate, dt),
            Ease.Towards(cur.r, target.r, rate, dt));
    }

    /// <summary>
    /// The parametric offset (du, dv in turns, dr) from coords to the point offsetX, offsetY away
    /// in target's local frame, staying in the cross-section at coords.u.
    /// </summary>
    public static ParametricCoords GetParametricOffsetFromEuclidXYOffset(Transform target, DynamicTubePath spline, ParametricCoords coords, Vector3 center, Vector3 deriv, Vector3 worldPos, float offsetX, float offsetY)
    {
        Vector3 p = worldPos + LocalToPathSpace(target, new Vector3(offsetX, offsetY, 0));
        float v, r;
        GetVR(center, deriv, spline.GetOffsetAt(coords.u), p, out v, out r);
        return new ParametricCoords(0, MathUtil.DiffWrappedPlusMinusHalf(v, coords.v), r - coords.r);
    }

    /// <summary>
    /// The parametric offset (du, dv in turns, dr) from coords to the point offsetInEuclid away in
    /// target's local frame; u is found by a few steps along the path direction.
    /// </summary>
    public static ParametricCoords GetParametricOffsetFromEuclidOffset(Transform target, DynamicTubePath spline, ParametricCoords coords, Vector3 offsetInEuclid)
    {
        Vector3 p = coords.GetWorldPosition(spline) + LocalToPathSpace(target, offsetInEuclid);
        ParametricCoords result = coords;
        for (int i = 0; i < 3; ++i)
        {
            // d(position)/du is deriv / kSegmentSpacing, so a miss of x along the path moves u by
            // x * kSegmentSpacing / |deriv|.
            Vector3 deriv = spline.GetDerivAt(result.u);
            result.u += Vector3.Dot(p - result.GetWorldPosition(spline), deriv) * DynamicTubePath.kSegmentSpacing / deriv.sqrMagnitude;
            Vector3 center, offset;
            spline.GetPositionAndDerivAndOffsetAt(result.u, 0, out center, out deriv, out offset);
            GetVR(center, deriv, offset, p, out result.v, out result.r);
        }
        return new ParametricCoords(result.u - coords.u, MathUtil.DiffWrappedPlusMinusHalf(result.v, coords.v), result.r - coords.r);
    }

    /// <summary>
    /// A vector in target's local frame (rotation and scale) as the same vector in the space its
    /// position on the path is written in.
    /// </summary>
    private static Vector3 LocalToPathSpace(Transform target, Vector3 local)
    {
        Vector3 s = target.localScale;
        return target.localRotation * new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
    }

    /// <summary>
    /// v and r that place a point at p's angle and distance about deriv through center; v is
    /// measured from offset0 (the offset at v = 0), and r allows for the part of the offset that
    /// lies along deriv.
    /// </summary>
    private static void GetVR(Vector3 center, Vector3 deriv, Vector3 offset0, Vector3 p, out float v, out float r)
    {
        Vector3 n = deriv.normalized;
        Vector3 d = p - center;
        d -= n * Vector3.Dot(d, n);
        Vector3 offsetAcross = offset0 - n * Vector3.Dot(offset0, n);
        r = d.magnitude * offset0.magnitude / offsetAcross.magnitude;
        float angle = Mathf.Atan2(Vector3.Dot(Vector3.Cross(offset0, d), n), Vector3.Dot(offset0, d));
        v = MathUtil.Wrap01(angle / MathUtil.TwoPi);
    }
}
