/*
 * Moves a bullet through the tube's parametric space on every pre-collision update, subscribed in
 * OnWake and removed in OnSleep. Each tick it applies gravity, player- or bullet-relative speed
 * and a floor look-ahead, then either rebuilds the transform from the coordinates or extrapolates
 * it from the speeds measured at the last rebuild. Full rebuilds happen on every tick when
 * velocity.z is positive, and otherwise once per updateSkips + 1 ticks. The bullet ends after
 * lifetime, or once it is 5 behind Jack if killWhenBehindOfJack is set. Collisions may destroy it
 * or freeze it for eight seconds.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CollisionBody))]
public class MovingBullet : Bullet {
    public Vector3 velocity = new Vector3(0f, 0f, 25f);
    public bool dieOnCollision = true;
    public bool playerRelative = false;
    public float lifetime = 6f;
    public bool killWhenBehindOfJack = false;
    public bool aimAtJack = false;
    public float aimAngleLimit = 0.7f;
    public float gravity = 0f;
    public float floorHitLookaheadTime = 0.16f;
    public float floorHitRestoreFactor = 180f;
    public Transform rotateTarget;
    public ParametricTransform spawnOnDeath;
    public Transform[] spawnOnWake;
    public GameObject[] hideList;
    [System.NonSerialized]
    public MovingBullet bulletRelative = null;
    [System.NonSerialized]
    public Vector3 mCurVelocity = Vector3.zero;
    
    /// <summary>
    /// Absolute time in UpdateMgr.Inst.time after which the bullet dies. It is ignored when
    /// killWhenBehindOfJack is set.
    /// </summary>
    private float deathtime;

    protected Jack mJack;
    protected bool mIsFreezed = false;
    
    /// <summary>
    /// Number of extrapolated ticks between full rebuilds for bullets whose velocity.z is not
    /// positive. A value of 3 means one ApplyToTransform every fourth tick.
    /// </summary>
    public int updateSkips = 3;

    private int mUpdateCount;
    private Vector3 mPrevLinearSpeed;
    private Vector3 mPrevRotationSpeed;
    private Vector3 mPrevPosition;
    private Vector3 mCurPosition;
    private Vector3 mPrevRotation;
    private Vector3 mCurRotation;

    private float mAccDelta;

    public override bool Freeze(bool freeze) {
        // A frozen bullet skips its whole tick in OnBeforeCollisions, including the lifetime
        // check.
        if (!base.Freeze(freeze)) return false;

        mIsFreezed = freeze;
        
        return true;
    }

    protected override void OnWake(bool firstTime) {
        base.OnWake(firstTime);

        if (firstTime) {
            // The callback is chosen on the first wake only, so changing dieOnCollision later has
            // no effect on a pooled instance.
            CollisionCallback onCollision = dieOnCollision ? new CollisionCallback(OnCollision) : null;
            CollisionBody.SetupCallbacks(this, onCollision, null);
            mJack = Jack.Inst;
        }
        RecalculateDeathTime();

        UpdateMgr.Inst.preCollisionUpdate += OnBeforeCollisions;
        mCurVelocity = velocity;

        if (aimAtJack) AimAtJack();
        if (rotateTarget) {
            // The wrapped v gap, in turns between -0.5 and 0.5, is turned into metres around the
            // circumference. At radius 5, a gap of 0.1 is about 3.14 m sideways.
            float diffU = mJack.ParametricTransform.u - u;
            float diffV = MathUtil.DiffWrappedPlusMinusHalf(mJack.ParametricTransform.v, v);
            float radius = GetCurrentTubeRadius();
            float circumference = radius * 2f * Mathf.PI;
            Vector3 toJack = new Vector3(diffV * circumference, 0f, diffU);
            rotateTarget.localRotation = Quaternion.LookRotation(toJack);
        }

        ApplyToTransform();
        // New copies are created on every wake, at the position and rotation the transform was
        // just given.
        foreach (Transform t in spawnOnWake) {
            Instantiate(t, target.position, target.rotation);
        }
        
        mIsFreezed = false;
        // A count of zero forces a full rebuild on the first tick.
        mUpdateCount = 0;
        mAccDelta = 0f;
        mPrevLinearSpeed = Vector3.zero;
        mPrevRotationSpeed = Vector3.zero;
        mPrevPosition = target.localPosition;
        mPrevRotation = target.localRotation.eulerAngles;
        mCurPosition = mPrevPosition;
        mCurRotation = mPrevRotation; 
    }

    private void AimAtJack() {
        // The sideways gap is clamped to ±aimAngleLimit times the distance along the spline (10 m
        // and 0.7 allow at most 7 m). The closing time uses the bullet's own z speed when
        // playerRelative, and otherwise its speed minus Jack's. For example, a gap of 3 m, a
        // distance of 10 m and z 25 give 0.4 s and x = -7.5.
        float googlyDistance = Mathf.Abs(mJack.ParametricTransform.GetDiffAlongSplineFrom(coords));
        float diffV = MathUtil.DiffWrappedPlusMinusHalf(mJack.ParametricTransform.v, v);
        float googlyDiff = diffV * GetCurrentTubeRadius() * 2f * Mathf.PI;
        if (googlyDiff < -googlyDistance * aimAngleLimit) googlyDiff = -googlyDistance * aimAngleLimit;
        if (googlyDiff > googlyDistance * aimAngleLimit) googlyDiff = googlyDistance * aimAngleLimit;
        // assuming jack goes straight...
        float secsUntilClose = 0f;
        if (playerRelative)
            secsUntilClose = googlyDistance / mCurVelocity.z;
        else
            secsUntilClose = googlyDistance / (mCurVelocity.z - mJack.speed);
        float speedNeeded = -googlyDiff / secsUntilClose;
        mCurVelocity.x = speedNeeded;
    }

    protected override void OnSleep() {
        base.OnSleep();
        UpdateMgr.Inst.preCollisionUpdate -= OnBeforeCollisions;
    }

    public void RecalculateDeathTime() {
        deathtime = UpdateMgr.Inst.time + lifetime;
    }

    public void HideHideList() {
        foreach (GameObject go in hideList) {
            go.SetActive(false);
        }
    }

    public void ShowHideList() {
        foreach (GameObject go in hideList) {
            go.SetActive(true);
        }
    }

    private void OnBeforeCollisions() {
        if (mIsFreezed) return;
        
        float timeDelta = UpdateMgr.Inst.deltaTime;

        // gravity
        mCurVelocity.y += gravity*timeDelta;
        
        float radius = GetCurrentTubeRadius();

        // compute nexts position
        Vector3 curVelocity = mCurVelocity;
        if (playerRelative) curVelocity.z += Jack.Inst.speed;
        if (bulletRelative) curVelocity.z += bulletRelative.mCurVelocity.z;
        curVelocity *= timeDelta;
        ParametricCoords tempcoords = ParametricCoords.OffsetWithEuclidV(coords, curVelocity, radius);

        // hit floor?
        // look ahead to see if we will be hitting the floor
        float floordist = (r - radius) + mCurVelocity.y*floorHitLookaheadTime;
        // For example, r 4.9, radius 5, y 1 and look-ahead 0.16 give -0.1 + 0.16 = 0.06, so r
        // eases toward the wall. Inside this branch floordist is positive, so only a positive y
        // velocity is damped.
        if (floordist > 0.0001f) {
            tempcoords.r = Ease.Towards(coords.r, radius, 0.8f);
            if ((mCurVelocity.y > 0f) == (floordist > 0f)) {
                mCurVelocity.y = Ease.Towards(mCurVelocity.y, 0f, 0.8f);
            }
        }

        coords = tempcoords;
        
        // call apply to transform if the update favours the logic engine
        if (velocity.z>0f || mUpdateCount == 0)  {
            mUpdateCount = updateSkips;
            timeDelta += mAccDelta;
            mAccDelta = 0f;
            ApplyToTransform();
            // A near-zero span would divide by almost nothing, so the speeds are zeroed instead.
            if (timeDelta < 0.0001f) {
                mPrevLinearSpeed = Vector3.zero;
                mPrevRotationSpeed = Vector3.zero;                
            }
            else {
                mPrevLinearSpeed = (target.localPosition-mPrevPosition)/timeDelta;
                mPrevRotationSpeed = (target.localRotation.eulerAngles-mPrevRotation)/timeDelta;
            }
            mPrevPosition = target.localPosition;
            mPrevRotation = target.localRotation.eulerAngles;
            mCurPosition = mPrevPosition;
            mCurRotation = mPrevRotation;
        }
        else {
            // Between rebuilds the transform moves straight on at the last measured speeds, while
            // the coordinates keep updating underneath.
            mUpdateCount--;
            mAccDelta += timeDelta;
            mCurPosition += mPrevLinearSpeed*timeDelta;
            mCurRotation += mPrevRotationSpeed*timeDelta;
            target.localPosition = mCurPosition;
            target.localRotation = Quaternion.Euler(mCurRotation.x, mCurRotation.y, mCurRotation.z);
        }

        // end of life of MovingBullet
        if (killWhenBehindOfJack) {
            float diffAlongSpline = mJack.ParametricTransform.GetDiffAlongSplineFrom(coords);
            if (diffAlongSpline < -5f) {
                SpawnMgr.Inst.Unspawn(this);
            }
        }
        else if (UpdateMgr.Inst.time > deathtime) {
            OnDie();
            SpawnMgr.Inst.Unspawn(this);
        }
    }

    private IEnumerator DoFreeze() {
        Freeze(true);
        ExplosionHelper.Show(EnemyMgr.Inst.stasisImpactPrefab, target.position, target.rotation, "Freeze");
        yield return WaitTimer.Wait(8f);
        Freeze(false);
    }

    private void OnCollision(CollisionBody other, CollisionBody self) {
        // Hits while Jack is rolling are ignored completely: no death and no explosion.
        if (other.tag == CollisionTag.Player) {
            if (Jack.Inst.IsRolling)
                return;
        }
        // A stasis hit freezes the bullet. A magnet hit neither kills nor freezes it. Any other
        // hit kills it unless it is piercing, though a Wall layer always kills it.
        if (other.tag == CollisionTag.Stasis) {
            UpdateMgr.Inst.StartSequence(this, DoFreeze());
        }
        else if (other.tag != CollisionTag.PlayerMagnet) {
            if (!piercing || other.layer == CollisionLayer.Wall) {
                OnDie();
                SpawnMgr.Inst.Unspawn(this);
            }
        }

        // The explosion is shown even when the bullet was unspawned just above, using the
        // transform position it still holds.
        if (other.tag == CollisionTag.Bullet || other.tag == CollisionTag.Bomb) {
            if (other.layer != CollisionLayer.ShootableWall) {
                ExplosionHelper.Show(EnemyMgr.Inst.simpleExplosionPoofPrefab, target.position, target.rotation, "EnemyExplode1");
            }
        }
    }

    private void OnDie() {
        if (spawnOnDeath) {
            // The death spawn is placed at the bullet's current spline and coordinates.
            SpawnMgr.Inst.SpawnWithConfig(spawnOnDeath, spline, coords, 0f, 0f, 0f);
        }
    }
}
