using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Places the camera relative to Jack; pushed placements are restored in reverse order by a pop.
/// </summary>
public class CameraFX : MonoBehaviour
{
    private Stack<Vector3> mPositions = new Stack<Vector3>();
    private Stack<Vector3> mRotations = new Stack<Vector3>();

    public void SetCameraProperties(Vector3 position, Vector3 rotation)
    {
        transform.localPosition = position;
        transform.localRotation = Quaternion.Euler(rotation);
    }

    public void PushCameraProperties(Vector3 position, Vector3 rotation)
    {
        mPositions.Push(transform.localPosition);
        mRotations.Push(transform.localRotation.eulerAngles);
        SetCameraProperties(position, rotation);
    }

    public void PopCameraProperties()
    {
        if (mPositions.Count > 0)
        {
            SetCameraProperties(mPositions.Pop(), mRotations.Pop());
        }
    }
}
