/*
 * When woken, works out a rocket count from the charge and starts a sequence that fires them all
 * in one frame, spreads them sideways, and stops the shot on the next frame. With 1 to 4 rockets,
 * half charge gives 1 + (int)1.5 = 2 rockets.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A chargeable shot that fires several rockets at once.
/// </summary>
public class ChargeRocket : Bullet
{
    public PlayerRocket rocketPrefab;
    public int minRockets = 1;
    public int maxRockets = 4;
    public float spreadSpeed = 10f;

    [System.NonSerialized]
    public int numBulletsShot;

    protected override void OnWake(bool firstTime)
    {
        base.OnWake(firstTime);

        // Charge maps to minRockets..maxRockets, kicked sideways, then easing straight ahead.
        numBulletsShot = minRockets + (int)((maxRockets - minRockets) * mChargePercent);
        UpdateMgr.Inst.StartSequence(this, DoFire(), SequenceType.Normal, true);
    }

    private IEnumerator DoFire()
    {
        for (int i = 0; i < numBulletsShot; i++)
        {
            PlayerRocket rocket = Shoot(rocketPrefab, 0f, mShooter, shootPointOffset, mIsOffsetVNormalized) as PlayerRocket;
            if (rocket != null && numBulletsShot > 1)
            {
                // For 3 rockets, i = 0, 1 and 2 rescale to -1, 0 and 1 times spreadSpeed. A single
                // rocket is not rescaled, because the range would be zero.
                rocket.mCurrentVelocity.x += MathUtil.Rescale((float)i, 0f, numBulletsShot - 1f, -1f, 1f) * spreadSpeed;
            }
        }
        yield return null;
        // The one-frame yield lets the launch frame finish before the shot stops.
        Stop();
    }
}
