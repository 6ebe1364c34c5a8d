using UnityEngine;
using System.Collections;

/// <summary>
/// A chargeable shot that fires several bullets at once.
/// </summary>
public class ChargeBullet : Bullet
{
    public MovingBullet bulletPrefab;
    public int minBullets = 1;
    public int maxBullets = 5;
    public float spreadSpeed = 6f;

    [System.NonSerialized]
    public int numBulletsShot;

    protected override void OnWake(bool firstTime)
    {
        base.OnWake(firstTime);

        // Charge maps to minBullets..maxBullets, fanned out sideways from -spreadSpeed to spreadSpeed.
        numBulletsShot = minBullets + (int)((maxBullets - minBullets) * mChargePercent);
        UpdateMgr.Inst.StartSequence(this, DoFire(), SequenceType.Normal, true);
    }

    private IEnumerator DoFire()
    {
        for (int i = 0; i < numBulletsShot; i++)
        {
            MovingBullet bullet = Shoot(bulletPrefab, 0f, mShooter, shootPointOffset, mIsOffsetVNormalized) as MovingBullet;
            if (bullet != null && numBulletsShot > 1)
            {
                bullet.mCurVelocity.x += MathUtil.Rescale((float)i, 0f, numBulletsShot - 1f, -1f, 1f) * spreadSpeed;
            }
        }
        yield return null;
        Stop();
    }
}
