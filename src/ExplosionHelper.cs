using UnityEngine;

/// <summary>
/// Shows an effect prefab at a world position with its sound; the copy is destroyed a while later.
/// </summary>
public class ExplosionHelper
{
    private const float kLifetime = 3.0f;

    public static void Show(ParametricTransform prefab, Vector3 position, Quaternion rotation, string soundId)
    {
        if (prefab != null)
        {
            ParametricTransform effect = (ParametricTransform)Object.Instantiate(prefab, position, rotation);
            Object.Destroy(effect.gameObject, kLifetime);
        }
        Jukebox.Inst.PlaySFX(soundId);
    }
}
