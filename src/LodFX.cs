using UnityEngine;

/// <summary>
/// Switches a model between levels of detail; can be held at the highest one.
/// </summary>
public class LodFX : MonoBehaviour
{
    /// <summary>
    /// One renderer per level, the most detailed first; each covers levelDistance from the camera.
    /// </summary>
    public Renderer[] levels = new Renderer[0];
    public float levelDistance = 30f;

    private bool mForceHighestLOD;

    public void ForceHighestLOD(bool force)
    {
        mForceHighestLOD = force;
    }

    void LateUpdate()
    {
        int level = 0;
        Camera camera = Camera.main;
        if (!mForceHighestLOD && camera != null)
        {
            float distance = (camera.transform.position - transform.position).magnitude;
            level = Mathf.Min(levels.Length - 1, (int)(distance / levelDistance));
        }
        for (int i = 0; i < levels.Length; i++)
        {
            levels[i].enabled = i == level;
        }
    }
}
