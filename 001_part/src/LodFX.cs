using UnityEngine;

/// <summary>
/// Switches a model between levels of detail; can be held at the highest one.
/// </summary>
public class LodFX : MonoBehaviour
{
    private bool mForceHighestLOD;

    public void ForceHighestLOD(bool force)
    {
        mForceHighestLOD = force;
    }
}
