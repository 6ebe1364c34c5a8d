/*
 * Runs a small hovering enemy that wakes up invulnerable, becomes hittable once its head starts
 * spinning, and shoots at the top of each bob. OnWake fills any empty behaviour slots with this
 * class's coroutines and places the enemy on the ground just off mJack's v. It then starts two
 * sequences of its own that run beside the base behaviour: OpenUpLogic handles the delay and then
 * spins the head, and HeadbobLogic bobs the body and fires. The idle logic hops up and down in R,
 * the attack logic follows an attack pattern while firing every one to two seconds, and the
 * retreat logic only waits. Freeze also pauses the headbob sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeardedDragonMini : Enemy
{
    public Transform headjoint;
    public Transform body;
    public Vector3 GunOffset;
    public float spinTime = 0.25f, bounceTime = 0.25f;

    private float mAngleSpeed;
    private float mAttackTimer;
    private ParametricCoords mGunOffset;
    private Quaternion mOriginalRotation;
    private CoroutineHandle mHeadbobCoroutine;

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
            // Captured only on the first wake, so every later wake can undo the spin that
            // OpenUpLogic left on the head.
            mOriginalRotation = headjoint.localRotation;
        }
        else
        {
            headjoint.localRotation = mOriginalRotation;
        }

        mGunOffset = ParametricCoords.FromVRU(GunOffset);
        mAngleSpeed = Random.Range(-0.4f, 0.4f);
        mAttackTimer = 0;
        // Puts the enemy beside mJack in v, offset by half the random speed: a speed of 0.4 gives
        // an offset of -0.2, and -0.4 gives +0.2.
        v = -mAngleSpeed * 0.5f + mJack.ParametricTransform.v;
        SnapToGround();
        ApplyToTransform();
        // The enemy stays invulnerable until OpenUpLogic finishes its opening wait.
        mVulnerable = false;
        UpdateMgr.Inst.StartSequence(this, OpenUpLogic());
        // The handle is kept so that Freeze can pause this sequence. The OpenUpLogic sequence is
        // not stored.
        mHeadbobCoroutine = UpdateMgr.Inst.StartSequence(this, HeadbobLogic());
        Jukebox.Inst.PlaySFX("BeardedDragonRoar", 1);
    }

    IEnumerator OpenUpLogic()
    {
        float time = 0;
        while(time < 6)
        {
            time += UpdateMgr.Inst.deltaTime;
            yield return null;
            time += UpdateMgr.Inst.deltaTime;
        }
        mVulnerable = true;
        // The head is reset before the endless spin starts, so the spin always begins from the
        // rotation captured on the first wake.
        headjoint.localRotation = mOriginalRotation;
        // With spinTime 0.25 this is 360 degrees per second, which is a quarter turn every
        // spinTime seconds. The random sign picks the spin direction.
        float rotationPerSecond = 90f / spinTime;
        if(Random.value < 0.5f)
            rotationPerSecond = -rotationPerSecond;
        while(true)
        {
            headjoint.Rotate(Vector3.up, rotationPerSecond * UpdateMgr.Inst.deltaTime);
            yield return null;
        }
    }

    IEnumerator HeadbobLogic()
    {
        bool allow = true;
        Jukebox.Inst.PlaySFX("BeardedDragonPropeller", 1);
        while (true)
        {
            // The body moves between -0.15 and +0.15 on y at 7 radians per second, so one bob
            // takes about 0.9 seconds.
            body.localPosition = new Vector3(0, Mathf.Sin(UpdateMgr.Inst.time * 7) * 0.15f ,0);
            var value = Mathf.Sin(UpdateMgr.Inst.time * 7);

            // The sine value must dip below zero before another shot is allowed. This gives at
            // most one shot per bob, fired on the first frame the value passes 0.975 near the
            // peak.
            if (value < 0)
                allow = true;
            else if (value > 0.975 && allow)
            {
                Shoot(0, ref mGunOffset);
                allow = false;
            }
            yield return null;
        }
    }

    public override bool Freeze(bool freeze)
    {
        // The headbob pause changes only when the base freeze reports that it took effect. If it
        // returns false, nothing is paused and false is passed on.
        if (base.Freeze(freeze))
        { //The problem with doing Pause(freeze) and not stopping and restarting the coroutine is the yields inside it will be executed the same amount of times as they exist...
            mHeadbobCoroutine.Pause(freeze);
            return true;
        }
        return false;
    }

    protected IEnumerator IdleLogic()
    {
        float time = 0;
        float randomWait = 0;

        // The enemy rests at the floor during the random delay of 0.5 to 2 seconds before the
        // hopping loop starts.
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
            // Each hop aims for R 5 until the enemy is at least 1 above the floor. It then eases
            // the target to 1 and holds for 0.6 seconds across the two 0.3-second waits. Next it
            // aims below the floor until it is within 0.5, then settles at 0 and rests for 1 to 3
            // seconds.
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
    /// <summary>
    /// Keeps the retreat sequence alive without doing anything, one empty frame at a time.
    /// </summary>
    protected IEnumerator RetreatLogic()
    {
        while (true)
        {
            yield return null;
        }
    }

    protected IEnumerator AttackLogic(string attackPattern)
    {
        mTargetDistR = 0;

        // A name with no matching pattern falls back to a random one. If there is still no
        // pattern, the attack ends at once without moving.
        AttackPattern pattern = GetAttackPattern(attackPattern);
        if (pattern == null)
            pattern = GetRandomAttackPattern();
        if (pattern == null)
        {
            EndAttack();
            yield break;
        }

        StartAttackPattern(pattern, false, true);

        // Starting the wait at zero makes the first frame of the path fire. Later waits are drawn
        // from 1 to 2 seconds by the float overload of Random.Range.
        float shootWaitTime = 0;
        while (true)
        {
            float cur = MoveAttackPattern(pattern);
            mAttackTimer += UpdateMgr.Inst.deltaTime;
            if (mAttackTimer > shootWaitTime)
            {
                Shoot(0, ref mGunOffset);
                Jukebox.Inst.PlaySFX("Laser", 1);
                mAttackTimer = 0;
                shootWaitTime = Random.Range(1, 2f);
            }
            // A negative progress from MoveAttackPattern marks the end of the path; the shot check
            // runs first, so the final frame can still fire.
            if (cur < 0)
                break;
            pattern.DBG_Draw(this);
            yield return null;
        }

        // The pattern is closed before EndAttack hands control back.
        EndAttackPattern(pattern);
        EndAttack();
    }
}
