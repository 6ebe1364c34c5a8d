using UnityEngine;

/// <summary>
/// Base of every shot: spawned from a shooter at an offset, frozen by stasis, and reporting its end.
/// </summary>
public class Bullet : ParametricTransform
{
    /// <summary>
    /// An ordinary enemy has 3 HP: an explosion takes two thirds of it, the sleep stream all.
    /// </summary>
    private const int kDamagingExplosionDamage = 2;
    private const int kSleepStreamAttackDamage = 3;

    public int damage = 1;
    public bool piercing;
    public ParametricCoords shootPointOffset;

    protected ParametricTransform mShooter;
    protected bool mIsOffsetVNormalized;
    protected float mChargePercent;

    private Delegates.Action mOnEnd;
    private int mFreezeCount;

    /// <summary>
    /// The offset is taken around the tube in world units unless isOffsetVNormalized, when it is
    /// added to the shooter's coordinates as it is.
    /// </summary>
    public static Bullet Shoot(Bullet prefab, float chargePercent, ParametricTransform shooter, ParametricCoords offset, bool isOffsetVNormalized, Delegates.Action onEnd = null)
    {
        ParametricCoords start = isOffsetVNormalized ? shooter.coords + offset : ParametricCoords.OffsetWithEuclidV(shooter.coords, offset);
        return SpawnMgr.Inst.SpawnObject(prefab, shooter.spline, start, delegate(Bullet bullet, bool firstTime)
        {
            bullet.mShooter = shooter;
            bullet.shootPointOffset = offset;
            bullet.mIsOffsetVNormalized = isOffsetVNormalized;
            bullet.mChargePercent = chargePercent;
            bullet.mOnEnd = onEnd;
        });
    }

    public static Bullet ShootInWorld(Bullet prefab, float chargePercent, ParametricTransform shooter, ParametricCoords position, Delegates.Action onEnd = null)
    {
        return SpawnMgr.Inst.SpawnObject(prefab, shooter.spline, position, delegate(Bullet bullet, bool firstTime)
        {
            bullet.mShooter = shooter;
            bullet.mIsOffsetVNormalized = false;
            bullet.mChargePercent = chargePercent;
            bullet.mOnEnd = onEnd;
        });
    }

    /// <summary>
    /// A bullet's own damage; other bodies by their tag, and none for the rest.
    /// </summary>
    public static int GetDamage(CollisionBody other, Bullet bullet = null)
    {
        if (bullet == null)
        {
            bullet = other.parametricTransform as Bullet;
        }
        if (bullet != null)
        {
            return bullet.damage;
        }
        if (other.tag == CollisionTag.DamagingExplosion)
        {
            return kDamagingExplosionDamage;
        }
        if (other.tag == CollisionTag.SleepStreamAttack)
        {
            return kSleepStreamAttackDamage;
        }
        return 0;
    }

    public virtual void Stop()
    {
        SpawnMgr.Inst.Unspawn(this);
    }

    /// <summary>
    /// Freezes nest: only the first freeze and the last unfreeze return true.
    /// </summary>
    public virtual bool Freeze(bool freeze)
    {
        if (freeze)
        {
            return ++mFreezeCount == 1;
        }
        if (mFreezeCount == 0)
        {
            return false;
        }
        return --mFreezeCount == 0;
    }

    protected override void OnWake(bool firstTime)
    {
        base.OnWake(firstTime);
        mFreezeCount = 0;
    }

    protected override void OnSleep()
    {
        base.OnSleep();
        if (mOnEnd != null)
        {
            Delegates.Action onEnd = mOnEnd;
            mOnEnd = null;
            onEnd();
        }
    }
}
