using UnityEngine;

/// <summary>
/// Shows an effect prefab at a world position with its sound.
/// </summary>
public class ExplosionHelper
{
    public static void Show(ParametricTransform prefab, Vector3 position, Quaternion rotation, string soundId)
    {
        throw new System.NotImplementedException();
    }
}
