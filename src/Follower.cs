using UnityEngine;

/// <summary>
/// Keeps its object at a fixed offset from a target each frame.
/// </summary>
public class Follower : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;

    void LateUpdate()
    {
        if (target != null)
        {
            transform.position = target.position + offset;
        }
    }
}
