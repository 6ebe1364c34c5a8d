using UnityEngine;

/// <summary>
/// Frame-rate-independent exponential approach: rate is the fraction of the gap closed in one
/// second (0.9 leaves a tenth of it after a second), dt defaults to the frame's Time.deltaTime.
/// </summary>
public static class Ease
{
    private static float Factor(float rate, float dt)
    {
        return 1 - Mathf.Pow(1 - rate, dt);
    }

    public static float Towards(float cur, float target, float rate)
    {
        return Towards(cur, target, rate, Time.deltaTime);
    }

    public static float Towards(float cur, float target, float rate, float dt)
    {
        return cur + (target - cur) * Factor(rate, dt);
    }

    public static Vector2 Towards(Vector2 cur, Vector2 target, float rate)
    {
        return cur + (target - cur) * Factor(rate, Time.deltaTime);
    }

    public static Vector3 Towards(Vector3 cur, Vector3 target, float rate)
    {
        return Towards(cur, target, rate, Time.deltaTime);
    }

    public static Vector3 Towards(Vector3 cur, Vector3 target, float rate, float dt)
    {
        return cur + (target - cur) * Factor(rate, dt);
    }

    public static Quaternion Towards(Quaternion cur, Quaternion target, float rate)
    {
        return Quaternion.Slerp(cur, target, Factor(rate, Time.deltaTime));
    }
}
