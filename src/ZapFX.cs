using UnityEngine;

/// <summary>
/// An electric zap effect on a boss part: a burst of sparks and a bolt shown for a moment.
/// </summary>
public class ZapFX : MonoBehaviour
{
    public ParticleEmitter sparks;
    public int sparkCount = 32;
    public Renderer bolt;
    public float duration = 0.5f; // seconds the bolt stays on

    private float mTimeLeft;

    void OnEnable()
    {
        bolt.enabled = false;
        mTimeLeft = 0.0f;
    }

    public void Zap()
    {
        sparks.Emit(sparkCount);
        bolt.enabled = true;
        mTimeLeft = duration;
    }

    void Update()
    {
        if (mTimeLeft > 0.0f)
        {
            mTimeLeft -= UpdateMgr.Inst.deltaTime;
            if (mTimeLeft <= 0.0f)
            {
                bolt.enabled = false;
            }
        }
    }
}
