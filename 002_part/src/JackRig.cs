using UnityEngine;

/// <summary>
/// Jack's model rig and its boost smoke.
/// </summary>
public class JackRig : MonoBehaviour
{
    public void EnableSmoke(bool enable)
    {
        throw new System.NotImplementedException();
    }
}
