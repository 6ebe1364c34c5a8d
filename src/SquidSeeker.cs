using System;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CollisionBody))]
public class SquidSeeker : Bullet
{
    public Transform rotor;
    [NonSerialized] public bool forceAccurate;

    [NonSerialized] public bool vulnerable;

    private Jack mJack;
    private CoroutineHandle mHandle;
    private ParametricCoords mRelPosition;
    private Vector3 mCurrentVelocity;
    private Vector3 mTargetVelocity;
    private EnemyIntroFX mIntroFX;

    public override bool Freeze(bool freeze)
    {
        if (base.Freeze(freeze))
        {
            if (mHandle != null)
                mHandle.Pause(freeze);

            return true;
        }

        return false;
    }

    protected override void OnWake(bool firstTime)
    {
        base.OnWake(firstTime);

        if (firstTime)
        {
            CollisionBody.SetupCallbacks(this, OnCollision);
            mJack = Jack.Inst;
            mIntroFX = GetComponent<EnemyIntroFX>();
        }

        mIntroFX.Initialize(firstTime);

        mHandle = UpdateMgr.Inst.StartSequence(this, SeekerSequence());
        mRelPosition = coords;
        // Position is kept relative to Jack along the tube, so u is the offset ahead of the player
        // and the seeker moves with the rails.
        mRelPosition.u = u - mJack.ParametricTransform.u;
        mCurrentVelocity = Vector3.zero;
        mTargetVelocity = Vector3.zero;

        forceAccurate = false;
        vulnerable = true;
    }

    protected override void OnSleep()
    {
        base.OnSleep();

        if (mHandle != null)
        {
            UpdateMgr.Inst.StopSequence(mHandle);
            mHandle = null;
        }

        mIntroFX.Uninitialize();
    }

    // Called from spawn params
    public void StartIntro()
    {
        if (mIntroFX != null)
            UpdateMgr.Inst.StartSequence(this, mIntroFX.DoIntro(), SequenceType.RealTime);
    }

    private void UpdateUpDownRotation(float deltaInR)
    {
    }

    private void UpdatePosition(Vector3 up)
    {
        float dt = UpdateMgr.Inst.deltaTime;

        float radius = GetCurrentTubeRadius();

        // Interpolate towards target velocity
        mCurrentVelocity.x = Ease.Towards(mCurrentVelocity.x, mTargetVelocity.x, 0.9f);
        mCurrentVelocity.y = Ease.Towards(mCurrentVelocity.y, mTargetVelocity.y, 0.8f);
        mCurrentVelocity.z = Ease.Towards(mCurrentVelocity.z, mTargetVelocity.z, 0.5f);

        mRelPosition.u += mCurrentVelocity.z * dt;
        // Lateral speed is in world units; dividing by the circumference turns it into the v
        // fraction, e.g. 2 units/s at radius 5 adds about 0.064 v per second.
        mRelPosition.v += (mCurrentVelocity.x * dt) / (radius * Mathf.PI * 2f);
        // Positive y velocity lowers r, moving the seeker inward from the tube wall toward the
        // centre.
        mRelPosition.r -= mCurrentVelocity.y * dt;

        // Clamp R
        if (mRelPosition.r >= radius)
        {
            mRelPosition.r = radius;
            mCurrentVelocity.y = 0f;
        }
        else if (mRelPosition.r <= 0f)
        {
            mRelPosition.r = 0f;
            mCurrentVelocity.y = 0f;
        }

        // Update ParametricTransform coords
        u = mRelPosition.u + mJack.ParametricTransform.u;
        v = mRelPosition.v;
        r = mRelPosition.r;

        ApplyToTransform();

        // LookRotation needs a non-zero velocity; in the first frame after wake the velocity is
        // still zero.
        rotor.localRotation = Quaternion.LookRotation(mCurrentVelocity, up);
    }

    private IEnumerator SeekerSequence()
    {
        mTargetVelocity = new Vector3(0f, 1.5f, 20f);

        float time = 0f;

        // Travel up and away from camera first
        while (time < 2f)
        {
            UpdatePosition(Vector3.right);
            yield return null;

            time += UpdateMgr.Inst.deltaTime;
        }

        // The dive reverses direction: it now falls back toward and past the player at 30 units/s.
        mTargetVelocity = new Vector3(0f, -7f, -30f);

        // Target Jack's current position at this point, not accounting for its forward movement.
        // This is part of the challenging nature of the seeker enemy in that it can miss
        // depending on when in its sequence (some are slower to respond) and where it is.
        float accuracy = 0f;
        if (!forceAccurate)
            accuracy = UnityEngine.Random.Range(-3f, 3f);

        time = 0f;
        // The dive ends once the seeker is 5 units behind Jack, and it is then unspawned.
        while (mRelPosition.u > -5f)
        {
            // Check R distance to tube upon entry to prevent camping the player close to the tube, moving side to side.
            float radius = GetCurrentTubeRadius();
            float rDiff = radius - mRelPosition.r;
            if (rDiff < 3f)
            {
                // Within 3 units of the wall the inward/outward target speed is scaled down, e.g.
                // rDiff 1.5 halves it.
                mTargetVelocity.y *= Mathf.Clamp01(rDiff / 3f);
            }

            //Calculate offset of enemy from the tube
            float aimDist = 7f;

            if (forceAccurate)
                aimDist = 0.5f;

            // Lateral aiming only starts after 2 s of diving, while still ahead of the aim
            // distance and clearly approaching, which keeps the time estimate below finite and
            // positive.
            if (time > 2f && mRelPosition.u > aimDist && mCurrentVelocity.z < -0.5f)
            {
                // Seconds until reaching Jack's u at the current closing speed, e.g. u 30 at -15
                // units/s gives 2 s.
                float sec = -mRelPosition.u / mCurrentVelocity.z;
                // The wrapped v difference becomes an arc length in world units along the tube
                // wall.
                float vDiff = MathUtil.DiffWrappedPlusMinusHalf(mJack.ParametricTransform.v, v) *
                                        radius * Mathf.PI * 2f;

                vDiff += accuracy;

                // Lateral speed needed to cover the arc offset, including the random miss of up to
                // 3 units, in the remaining time.
                mTargetVelocity.x = vDiff / sec;	// Calculate target X velocity to match Jack's position
            }

            UpdatePosition(Vector3.right);
            yield return null;

            time += UpdateMgr.Inst.deltaTime;
        }

        // Unspawn on reach
        SpawnMgr.Inst.Unspawn(this);
    }

    private void OnCollision(CollisionBody other, CollisionBody self)
    {
        // Disable friendly fire, unroll succeeds
        if (other.tag == CollisionTag.Player && Jack.Inst.IsRolling)
        {
            return;
        }

        if (!vulnerable)
        {
            // Just explode
            ExplosionHelper.Show(EnemyMgr.Inst.clankPrefab, target.position, target.rotation, "Hit");
            return;
        }

        // Kill
        if (other.tag == CollisionTag.Stasis)
        {
        
        }
        else if (other.tag != CollisionTag.PlayerMagnet)
        {
            // Explode unless piercing
            if (!piercing || other.layer == CollisionLayer.Wall)
            {
                SpawnMgr.Inst.Unspawn(this);
            }
        }

        // Explode if hit by bullet
        if (other.tag == CollisionTag.Bullet || other.tag == CollisionTag.Bomb)
        {
            if (other.layer != CollisionLayer.ShootableWall)
                ExplosionHelper.Show(EnemyMgr.Inst.simpleExplosionPoofPrefab, target.position, Jack.Inst.Root.rotation, "EnemyExplode1");
        }
    }
}
