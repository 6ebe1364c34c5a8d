/*
 * Drives a player rocket from one coroutine that runs until its lifetime ends and then unspawns
 * it. For timeBeforeLaunch its emitters stay off and it speeds up gently; after that the emitters
 * turn on and a stronger acceleration plus a random extra applies. Each tick the current velocity
 * eases toward the target, Jack's speed is added along the spline, r is clamped to the tube
 * radius, and the rocket turns toward its movement. Freeze pauses the coroutine, and if
 * dieOnCollision is set any collision ends the rocket.
 */
using UnityEngine;
using System.Collections;

// duplicated from MovingBullet
[RequireComponent(typeof(CollisionBody))]
public class PlayerRocket : Bullet {
    public Vector3 velocity = new Vector3(0f, 0f, 25f);
    public bool dieOnCollision = true;
    public float lifetime = 2f;
    public float gravity = 0f;
    public float initialAcceleration = 2f;
    public float acceleration = 40f;
    public float randomExtraAcceleration = 10f;
    public float timeBeforeLaunch = 0.3f;
    public float aimAngleLimit = 0.7f;
    public ParametricTransform spawnOnDeath;

    [System.NonSerialized]
    public Vector3 mCurrentVelocity = Vector3.zero;
    [System.NonSerialized]
    public Vector3 mTargetVelocity = Vector3.zero;

    private Vector3 mPrevPosition = Vector3.zero;
    private Transform mRoot;
    private bool firstRotation;
    private ParticleEmitter[] emitters;
    private float lifetimeLeft;
    private float nonEmitTimeLeft;
    private float extraAcceleration;


    protected Jack mJack;

    private CoroutineHandle mHandle;

    public override bool Freeze(bool freeze) {
        if (!base.Freeze(freeze)) return false;

        // Pausing the coroutine stops movement, turning and the lifetime count together.
        mHandle.Pause(freeze);

        return true;
    }

    protected override void OnWake(bool firstTime) {
        base.OnWake(firstTime);

        if (firstTime) {
            CollisionCallback onCollision = dieOnCollision ? new CollisionCallback(OnCollision) : null;
            CollisionBody.SetupCallbacks(this, onCollision, null);
            mJack = Jack.Inst;
            emitters = GetComponentsInChildren<ParticleEmitter>();
        }

        mHandle = UpdateMgr.Inst.StartSequence(this, UpdateRocket());

        mCurrentVelocity = velocity;
        mTargetVelocity = velocity;
        mPrevPosition = GetWorldPosition();
        mRoot = transform;
        firstRotation = true;
        lifetimeLeft = lifetime;
        nonEmitTimeLeft = timeBeforeLaunch;
        // The extra acceleration is drawn again on every launch.
        extraAcceleration = Random.Range(0f, randomExtraAcceleration);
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

        // Tiny moves are skipped, which keeps LookRotation away from a zero vector. The first real
        // move snaps the rotation, and later moves blend 20% per tick.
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
        int emitCount = emitters.Length;
        if (nonEmitTimeLeft > 0f) {
            nonEmitTimeLeft -= UpdateMgr.Inst.deltaTime;
            // The emitters turn on during the tick in which the countdown crosses zero.
            if (nonEmitTimeLeft <= 0f) {
                for (int i = 0; i < emitCount; i++) {
                    emitters[i].emit = true;
                }
            }
        }
        
        mCurrentVelocity = Ease.Towards(mCurrentVelocity,
            mTargetVelocity, 0.8f);
        // With the defaults, the target z grows by 2–12 per second before launch and by 40–50 per
        // second after it.
        mTargetVelocity.z += (((nonEmitTimeLeft > 0f) ?
                                initialAcceleration : acceleration) + extraAcceleration) * UpdateMgr.Inst.deltaTime;

        Vector3 curVelocity = mCurrentVelocity;
        curVelocity.z += Jack.Inst.speed;
        curVelocity *= UpdateMgr.Inst.deltaTime;

        // z moves along the spline, x sideways and y radially. The radius clamp keeps the rocket
        // inside the tube.
        ParametricCoords tempcoords = ParametricCoords.OffsetWithEuclidV(coords, curVelocity.z, curVelocity.x, curVelocity.y);
        if (tempcoords.r > GetCurrentTubeRadius()) tempcoords.r = GetCurrentTubeRadius();
        coords = tempcoords;
        ApplyToTransformPositionOnly();
    }

    private IEnumerator UpdateRocket() {
        int emitCount = emitters.Length;
        for (int i = 0; i < emitCount; i++) {
            emitters[i].emit = false;
        }

        mTargetVelocity = velocity;

        // Gravity is added to the target y before each position step, so it takes effect through
        // the easing.
        while (lifetimeLeft > 0f) {
            lifetimeLeft -= UpdateMgr.Inst.deltaTime;

            UpdateRotation();
            mTargetVelocity.y += gravity * UpdateMgr.Inst.deltaTime;

            UpdatePosition();

            yield return null;
        }

        SpawnMgr.Inst.Unspawn(this);
    }

    /// <summary>
    /// No tag is checked: every collision runs OnDie and unspawns the rocket.
    /// </summary>
    private void OnCollision(CollisionBody other, CollisionBody self) {
        OnDie();
        SpawnMgr.Inst.Unspawn(this);
    }

    // duplicated from MovingBullet
    private void OnDie() {
        if (spawnOnDeath) {
            SpawnMgr.Inst.SpawnWithConfig(spawnOnDeath, spline, coords, 0f, 0f, 0f);
        }
    }
}
