/*
 * Runs a snake enemy that is vulnerable from the moment it wakes. OnWake fills any empty behaviour
 * slots and places the snake on the ground just off mJack's v. The idle logic hops up and down in
 * R, and the retreat logic fires once a second. The attack logic follows an attack pattern and
 * fires rapidly during the second half of the path. After an "exit" pattern or any pattern whose
 * name starts with "dragon", the snake unspawns itself. Every shot plays a hiss through the
 * OnShoot override.
 */
using UnityEngine;
using System.Collections;

public class ChameleonSnake : Enemy
{
    public Transform gunOffset;
    public float spinTime = 0.25f, bounceTime = 0.25f;

    private float mAngleSpeed;
    private float mAttackTimer;
    private ParametricCoords mGunOffset;
    private Quaternion mOriginalRotationLeft, mOriginalRotationRight, mOriginalRotationUp, mOriginalRotationDown;

    protected override void OnWake(bool firstTime)
    {
        if (mDefault == null)
            mDefault = DoDefaultSequence;
        if (mRetreat == null)
            mRetreat = RetreatLogic;
        if (mCustom == null)
            mCustom = DoCustomIntroSequence;
        if (mIdle == null)
            mIdle = IdleLogic;
        if (mAttack == null)
            mAttack = AttackLogic;

        base.OnWake(firstTime);

        if (firstTime)
        {
            CollisionBody.SetupCallbacks(this, OnCollisionShared);
        }

        // The gun offset is read from the gunOffset transform on every wake rather than from a
        // fixed vector.
        mGunOffset = GetParametricOffsetFromTransform(gunOffset, true);
        mAngleSpeed = Random.Range(-0.4f, 0.4f);
        mAttackTimer = 0;
        // A random speed of 0.4 shifts the snake by -0.2 in v from mJack, and a speed of -0.4
        // shifts it by +0.2.
        v = -mAngleSpeed * 0.5f + mJack.ParametricTransform.v;
        SnapToGround();
        ApplyToTransform();
        mVulnerable = true;
    }

    protected override void OnSleep()
    {
        base.OnSleep();
    }

    protected IEnumerator IdleLogic()
    {
        mVulnerable = true;
        float time = 0;
        float randomWait = 0;

        // The snake rests at the floor through a random delay of 0.5 to 2 seconds. Each hop then
        // rises until it is 1 above the floor, holds for 0.6 seconds, drops back to within 0.5,
        // and rests for 1 to 3 seconds.
        mTargetDistR = 0;

        //little delay before we spring into action since we just arrived.
        time = 0;
        randomWait = Random.Range(0.5f, 2.0f);
        while (time < randomWait)
        {
            time += UpdateMgr.Inst.deltaTime;
            yield return null;
        }

        while (true)
        {
            mTargetDistR = 5;
            while (GetRDistFromFloor() < 1)
                yield return null;
            mTargetDistR = 1;
            time = 0;
            while (time < 0.3f)
            {
                time += UpdateMgr.Inst.deltaTime;
                yield return null;
            }

            time = 0;
            while (time < 0.3f)
            {
                time += UpdateMgr.Inst.deltaTime;
                yield return null;
            }

            mTargetDistR = -1;
            while (GetRDistFromFloor() > 0.5f)
                yield return null;
            mTargetDistR = 0;

            time = 0;
            randomWait = Random.Range(1, 3.0f);
            while (time < randomWait)
            {
                time += UpdateMgr.Inst.deltaTime;
                yield return null;
            }
        }
    }
    protected IEnumerator RetreatLogic()
    {
        float time = 0;
        // The timer only grows on frames that don't fire, so shots come just over one second
        // apart, and the frame that fires adds no time.
        while (true)
        {
            if (time > 1.0f)
            {
                Shoot(0, ref mGunOffset);
                time = 0;
            }
            else
                time += UpdateMgr.Inst.deltaTime;
            yield return null;
        }
    }

    protected override void OnShoot()
    {
        base.OnShoot();
        Jukebox.Inst.PlaySFX("ChameleonHiss2", 1);
    }
    
    /// <summary>
    /// Fires a fan of bullets whose sideways velocity is spread evenly from -speed to +speed. For
    /// example, 3 bullets at speed 2 get x velocities of -2, 0 and 2, while y and z keep the values
    /// the bullet was spawned with.
    /// </summary>
    private void SpreadShoot(int numBulletsToSpawn, float speed, int bulletId = 0)
    {
        for (int i = 0; i < numBulletsToSpawn; ++i)
        {
            float spread = MathUtil.Rescale(i, 0, numBulletsToSpawn - 1, -1, 1);
            var param = Shoot(bulletId, ref mGunOffset, true);
            // Only a MovingBullet has its velocity changed. Any other bullet type keeps its
            // default motion.
            MovingBullet bullet = param.GetBullet() as MovingBullet;
            if (bullet != null)
                bullet.mCurVelocity = new Vector3(spread * speed, bullet.mCurVelocity.y, bullet.mCurVelocity.z);
        }
    }

    protected IEnumerator AttackLogic(string attackPattern)
    {
        mVulnerable = true;
        mTargetDistR = 0;

        // A name with no matching pattern falls back to a random one. If there is still no
        // pattern, the attack ends at once.
        AttackPattern pattern = GetAttackPattern(attackPattern);
        if (pattern == null)
            pattern = GetRandomAttackPattern();
        if (pattern == null)
        {
            EndAttack();
            yield break;
        }

        StartAttackPattern(pattern, true, true);

        float shootWaitTime = 0;
        while (true)
        {
            float cur = MoveAttackPattern(pattern);
            mAttackTimer += UpdateMgr.Inst.deltaTime;
            // No shots in the first half of the path; after that one every 0.2 to 0.25
            // seconds.
            if (cur > 0.5f && mAttackTimer > shootWaitTime)
            {
                Shoot(0, ref mGunOffset);
                mAttackTimer = 0;
                shootWaitTime = Random.Range(0.2f, 0.25f);
            }
            // This check runs after the shot check, so a negative end-of-path progress from the
            // final frame still gets its chance to fire first.
            if (cur < 0)
                break;
            pattern.DBG_Draw(this);
            yield return null;
        }

        EndAttackPattern(pattern);
        EndAttack();


        // These patterns take the snake off the field: it is unspawned instead of returning to its
        // group. The check runs after EndAttack, so the attack is already closed when the snake is
        // removed.
        if (attackPattern == "exit" || attackPattern.StartsWith("dragon"))
            SpawnMgr.Inst.Unspawn(this);
    }
}
