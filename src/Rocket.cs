/*
 * Drives an enemy rocket through three coroutine phases. First an optional sideways drift, then an
 * optional pause easing to rest relative to Jack, then a flight at velocity that steers sideways
 * toward Jack while it is more than enableHomingDistFromJack ahead. The flight ends once the
 * rocket is 5 behind Jack, and the rocket then unspawns. Every step eases the current velocity
 * toward a target, adds Jack's speed along the spline and clamps r to the tube. Collisions follow
 * MovingBullet's rules except that stasis does nothing and there is no death spawn.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CollisionBody))]
public class Rocket : Bullet {
    public Vector3 velocity = new Vector3(0f, 0f, 25f);
    public bool dieOnCollision = true;
    public float sidewindSpeed = 1f;
    public float sidewindTime = 0f;
    public float pauseTime = 0.1f;
    public float enableHomingDistFromJack = 5f;
    public float aimAngleLimit = 0.7f;
    public float gravity = 0;

    private Vector3 mCurrentVelocity = Vector3.zero;
    private Vector3 mTargetVelocity = Vector3.zero;
    private Vector3 mPrevPosition = Vector3.zero;
    private Transform mRoot;
    private bool firstRotation;
    private Jack mJack;

    private CoroutineHandle mHandle;

    public override bool Freeze(bool freeze) {
        if (!base.Freeze(freeze)) return false;

        mHandle.Pause(freeze);

        return true;
    }

    protected override void OnWake(bool firstTime) {
        base.OnWake(firstTime);

        if (firstTime) {
            CollisionCallback onCollision = dieOnCollision ? new CollisionCallback(OnCollision) : null;
            CollisionBody.SetupCallbacks(this, onCollision, null);
            mJack = Jack.Inst;
        }

        mHandle = UpdateMgr.Inst.StartSequence(this, UpdateRocket());

        // The rocket starts at rest relative to Jack, because his speed is added in
        // UpdatePosition.
        mCurrentVelocity = Vector3.zero;
        mTargetVelocity = Vector3.zero;
        mPrevPosition = GetWorldPosition();
        mRoot = transform;
        firstRotation = true;
    }

    protected override void OnSleep() {
        base.OnSleep();
        UpdateMgr.Inst.StopSequence(mHandle);
        mHandle = null;
    }

    private void UpdateRotation() {
        Vector3 curPosition = GetWorldPosition();
        Vector3 delta = curPosition - mPrevPosition;
        mPrevPosition = curPosition;

        if (delta.sqrMagnitude > 0.0001f) {
            Quaternion targetRotation = Quaternion.LookRotation(delta);
            if (firstRotation) {
                firstRotation = false;
                mRoot.rotation = targetRotation;
            }
            else {
                mRoot.rotation = Quaternion.Lerp(mRoot.rotation, targetRotation, 0.2f);
            }
        }
    }

    private void UpdatePosition() {
        // Because Jack's speed is always added, a target of zero makes the rocket keep pace with
        // him.
        mCurrentVelocity = Ease.Towards(mCurrentVelocity, mTargetVelocity, 0.8f);

        Vector3 curVelocity = mCurrentVelocity;
        curVelocity.z += Jack.Inst.speed;
        curVelocity *= UpdateMgr.Inst.deltaTime;

        ParametricCoords tempcoords = ParametricCoords.OffsetWithEuclidV(coords, curVelocity.z, curVelocity.x, curVelocity.y);
        if (tempcoords.r > GetCurrentTubeRadius()) tempcoords.r = GetCurrentTubeRadius();
        coords = tempcoords;
        ApplyToTransformPositionOnly();
    }

    // duplicated from MovingBullet
    private void SetDirection() {
        float googlyDistance = Mathf.Abs(mJack.ParametricTransform.GetDiffAlongSplineFrom(coords));
        float diffV = MathUtil.DiffWrappedPlusMinusHalf(mJack.ParametricTransform.v, v);
        float googlyDiff = diffV * GetCurrentTubeRadius() * 2f * Mathf.PI;
        if (googlyDiff < -googlyDistance * aimAngleLimit) googlyDiff = -googlyDistance * aimAngleLimit;
        if (googlyDiff > googlyDistance * aimAngleLimit) googlyDiff = googlyDistance * aimAngleLimit;
        // assuming jack goes straight...
        float secsUntilClose = googlyDistance / mTargetVelocity.z;
        float speedNeeded = -googlyDiff / secsUntilClose;
        mTargetVelocity.x = speedNeeded;
    }

    private IEnumerator UpdateRocket() {
        if (sidewindTime != 0f) {
            // Setting the current velocity as well as the target makes the drift start at full
            // speed immediately.
            mTargetVelocity = new Vector3(sidewindSpeed, 0f, 0f);
            mCurrentVelocity = mTargetVelocity;
            float time = 0f;
            while (time < sidewindTime) {
                UpdatePosition();
                UpdateRotation();
                time += UpdateMgr.Inst.deltaTime;
                yield return null;
            }
        }

        if (pauseTime != 0f) {
            // Only the target is cleared, so the rocket slows down through the easing.
            mTargetVelocity = Vector3.zero;
            float time = 0f;
            while (time < pauseTime) {
                UpdatePosition();
                UpdateRotation();
                time += UpdateMgr.Inst.deltaTime;
                yield return null;
            }
        }

        mTargetVelocity = velocity;

        float distU = mJack.ParametricTransform.GetDiffAlongSplineFrom(coords);
        // Within enableHomingDistFromJack the rocket stops steering and turning, and keeps the
        // heading it had.
        while (distU > -5f) {
            if (distU > enableHomingDistFromJack) {
                UpdateRotation();
                SetDirection();
            }
            mTargetVelocity.y += gravity * UpdateMgr.Inst.deltaTime;

            UpdatePosition();

            yield return null;

            distU = mJack.ParametricTransform.GetDiffAlongSplineFrom(coords);
        }

        SpawnMgr.Inst.Unspawn(this);
    }

    // duplicated from MovingBullet
    private void OnCollision(CollisionBody other, CollisionBody self) {
        if (other.tag == CollisionTag.Player) {
            if (Jack.Inst.IsRolling)
                return;
        }
        // Stasis and magnet hits are ignored. Other hits kill the rocket unless it is piercing,
        // though the Wall layer always kills it.
        if (other.tag == CollisionTag.Stasis) {}
        else if (other.tag != CollisionTag.PlayerMagnet) {
            if (!piercing || other.layer == CollisionLayer.Wall) {
                // Unlike MovingBullet, no death spawn runs here.
                SpawnMgr.Inst.Unspawn(this);
            }
        }

        if (other.tag == CollisionTag.Bullet || other.tag == CollisionTag.Bomb) {
            if (other.layer != CollisionLayer.ShootableWall) {
                ExplosionHelper.Show(EnemyMgr.Inst.simpleExplosionPoofPrefab, target.position, target.rotation, "EnemyExplode1");
            }
        }
    }
}
