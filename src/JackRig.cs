using UnityEngine;

/// <summary>
/// Jack's model rig and its boost smoke.
/// </summary>
public class JackRig : MonoBehaviour
{
    public ParticleEmitter smoke;

    public void EnableSmoke(bool enable)
    {
        smoke.emit = enable;
    }
}
