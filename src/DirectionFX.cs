/*
 * Turns a rotor to face the way its enemy is moving, or back to the rotor's starting local
 * rotation, from one endless per-frame sequence. Initialize caches the enemy and that starting
 * rotation only on the first call. Each call starts a new DoSequence and snaps the rotor back. The
 * public rotate and pause flags steer the loop from outside.
 */
using System.Collections;
using UnityEngine;

// displays possibly spinning rotor
public class DirectionFX : MonoBehaviour
{
    public Transform rotor;

    /// <summary>
    /// Kept out of serialization, so it starts false and only code turns it on.
    /// </summary>
    [System.NonSerialized]
    public bool rotate;
    public bool pause;
    private Enemy mEnemy;
    private CoroutineHandle mHandle;
    private Quaternion mOriginalRot;

    public void Initialize(bool firstTime)
    {
        if (firstTime)
        {
            mEnemy = GetComponent<Enemy>();
            mOriginalRot = rotor.localRotation;
        }
        UpdateMgr.Inst.StartSequence(mEnemy, DoSequence());
        rotor.localRotation = mOriginalRot;
    }

    private IEnumerator DoSequence()
    {
        Quaternion rot = mOriginalRot;
        while (true)
        {
            if (!pause)
            {
                if (rotate)
                {
                    if (mEnemy.currentAttackPattern != null)
                    {
                        rot = Ease.Towards(rot, Quaternion.LookRotation(-mEnemy.currentAttackPattern.deriv, Vector3.up), 0.99f);
                    }
                    else
                    {
                        Vector3 vel = mEnemy.CurrentSpeed;
                        // Scaling the y speed by the tube circumference 2πr turns it into a
                        // length, so y 0.1 at radius 5 gives about 3.14; the x speed becomes the z
                        // part.
                        Vector3 dir = new Vector3(vel.y * mEnemy.GetCurrentTubeRadius() * 2.0f * Mathf.PI, 0, vel.x);
                        // The tiny threshold keeps LookRotation off a zero vector; a stopped
                        // enemy's rotor eases home instead.
                        if (dir.sqrMagnitude > 1e-30f)
                        {
                            rot = Ease.Towards(rot, Quaternion.LookRotation(-dir, Vector3.up), 0.99f);
                        }
                        else
                        {
                            rot = Ease.Towards(rot, mOriginalRot, 0.99f);
                        }
                    }
                }
                else
                {
                    rot = Ease.Towards(rot, mOriginalRot, 0.99f);
                }
                rotor.localRotation = rot;
            }
            yield return null;
        }
    }
}
