using UnityEngine;

/// <summary>
/// Small maths helpers: wrapping of turn fractions, rescaling, lerps and comparisons.
/// </summary>
public static class MathUtil
{
    public const float TwoPi = Mathf.PI * 2;
    public const float TAU = TwoPi;

    public static float Abs(float x)
    {
        return x < 0 ? -x : x;
    }

    public static float Max(float a, float b)
    {
        return a > b ? a : b;
    }

    public static int Max(int a, int b)
    {
        return a > b ? a : b;
    }

    public static float Min(float a, float b)
    {
        return a < b ? a : b;
    }

    public static int Min(int a, int b)
    {
        return a < b ? a : b;
    }

    public static float Dist(float a, float b)
    {
        return Abs(a - b);
    }

    public static float Round(float x)
    {
        return Mathf.Round(x);
    }

    public static bool NearZero(float x, float epsilon)
    {
        return Abs(x) <= epsilon;
    }

    public static bool NearEqual(float a, float b, float epsilon)
    {
        return Abs(a - b) <= epsilon;
    }

    /// <summary>
    /// Half-open range (from, to]: true when x is past from and not past to.
    /// </summary>
    public static bool InRange(float x, float from, float to)
    {
        return from < x && x <= to;
    }

    /// <summary>
    /// Wraps into [0, 1), e.g. -0.25 gives 0.75.
    /// </summary>
    public static float Wrap01(float x)
    {
        return x - Mathf.Floor(x);
    }

    /// <summary>
    /// a - b taken the short way round a wrapped [0, 1) circle, in [-0.5, 0.5).
    /// </summary>
    public static float DiffWrappedPlusMinusHalf(float a, float b)
    {
        return Wrap01(a - b + 0.5f) - 0.5f;
    }

    public static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    public static Color Lerp(Color a, Color b, float t)
    {
        return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
    }

    /// <summary>
    /// Maps x linearly from [inMin, inMax] to [outMin, outMax], unclamped; an empty input range
    /// (one bullet of a fan) gives the middle of the output range.
    /// </summary>
    public static float Rescale(float x, float inMin, float inMax, float outMin, float outMax)
    {
        if (inMax == inMin)
        {
            return (outMin + outMax) * 0.5f;
        }
        return outMin + (x - inMin) * (outMax - outMin) / (inMax - inMin);
    }

    public static float RescaleClamped(float x, float inMin, float inMax, float outMin, float outMax)
    {
        float t = Mathf.Clamp01((x - inMin) / (inMax - inMin));
        return outMin + (outMax - outMin) * t;
    }

    /// <summary>
    /// The vector with its direction kept and its length set to length.
    /// </summary>
    public static Vector3 Rescale(Vector3 v, float length)
    {
        return v * (length / v.magnitude);
    }
}
