using UnityEngine;

/// <summary>
/// Curve constants.
/// </summary>
public static class CurveUtil
{
    public const float TWO_PI_OVER_3 = Mathf.PI * 2 / 3;
}
