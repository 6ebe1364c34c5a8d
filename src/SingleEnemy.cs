/*
 * Controls a single enemy. On wake it fills unset behaviour delegates and sets up collision
 * callbacks on the first wake only. It then places itself on the ground near mJack's v and starts
 * two coroutines: one makes it vulnerable, the other bobs its body. The intro flies the "Intro"
 * pattern while firing, then unspawns the enemy. An attack flies a named or random pattern while
 * firing every half second. Idle simply waits a random time.
 */
using UnityEngine;
using System.Collections;

public class SingleEnemy : Enemy
{
    protected override void OnWake(bool firstTime)
    {
        if (mDefault == null)
        {
            mDefault = new CreateDefaultSequence(this.DoDefaultSequence);
        }
        if (mRetreat == null)
        {
            mRetreat = new CreateDefaultSequence(this.RetreatLogic);
        }
        if (mCustom == null)
        {
            mCustom = new CreateDefaultSequence(DoCustomIntroSequence);
        }
        if (mIdle == null)
        {
            mIdle = new CreateDefaultSequence(IdleLogic);
        }
        if (mAttack == null)
        {
            mAttack = new CreateDefaultStringSequence(AttackLogic);
        }
        base.OnWake(firstTime);
        if (firstTime)
        {
            CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
        }
        mAngleSpeed = Random.Range(-0.4f, 0.4f);
        // Starting v is offset by half the negated drift rate from the player's v.
        v = -mAngleSpeed * 0.5f + mJack.ParametricTransform.v ;
        // For example, a rate of 0.2 and an mJack v of 5 give a starting v of 4.9, which is then
        // snapped to the ground and written to the transform.
        SnapToGround();
        ApplyToTransform();
        // The enemy starts invulnerable, and OpenUpLogic sets it vulnerable again when its first
        // step runs.
        mVulnerable = false;
        UpdateMgr.Inst.StartSequence(this ,OpenUpLogic() ,SequenceType.Normal, false);
        UpdateMgr.Inst.StartSequence(this ,HeadbobLogic() ,SequenceType.Normal, false);
    }

    protected IEnumerator DoCustomIntroSequence()
    {

        AttackPattern attack = GetAttackPattern("Intro");

        // Send them on their way.
        StartAttackPattern(attack, true, true);
        // The wait starts at zero so the first shot fires on the first timer check, then every half
        // second.
        float shootWaitTime = 0;

        while (true)
        {
            // A negative result ends the intro. The shot timer only advances after the frame's
            // yield, so the end test comes before any shot that frame.
            float cur = MoveAttackPattern(attack, 1f);

            if (cur < 0f)
                break;

            attack.DBG_Draw(this);
            yield return null;

            mAttackTimer += UpdateMgr.Inst.deltaTime;
            if (mAttackTimer > shootWaitTime)
            {
                Shoot(0, ref mGunOffset, false);
                Jukebox.Inst.PlaySFX("Laser");
                mAttackTimer = 0;
                shootWaitTime = .5f;
            }
        }

        EndAttackPattern(attack);
        EndCustomIntro();
        // The enemy removes itself once its intro path is finished, after both the pattern and the
        // intro have been closed.
        SpawnMgr.Inst.Unspawn(this);
    }



    private IEnumerator OpenUpLogic()
    {

        mVulnerable = true;
        yield return null;

    }


    private IEnumerator HeadbobLogic()
    {
        while (true)
        {
            // The vertical bob swings between -0.15 and 0.15. On any graphics setting other than
            // Low, the vertical scale also swings between 0.875 and 1.125.
            body.localPosition = new Vector3(0, Mathf.Sin(UpdateMgr.Inst.time * 7) * 0.15f, 0);
            if (Options.Inst.graphicSetting != GraphicSetting.Low)
            {
                body.localScale = new Vector3(1, Mathf.Sin(UpdateMgr.Inst.time * 8) * 0.125f + 1.0f, 1);
            }
            yield return null;
        }
    }



    protected IEnumerator IdleLogic()
    {
        float time = 0;
        float randomWait = 0;
        time = 0;
        // The wait is a random 0.5 to 2 time units; the coroutine then ends without moving the
        // enemy.
        randomWait = Random.Range(0.5f, 2f);
        while (time < randomWait)
        {
            time += UpdateMgr.Inst.deltaTime;
            yield return null;
        }

    }

    protected IEnumerator AttackLogic( string attackPattern)
    {
        mTargetDistR = 0;
        // The named pattern is tried first, and a random one is used only if that lookup returns
        // null.
        AttackPattern attack = GetAttackPattern(attackPattern);
        if(attack == null)
            attack = GetRandomAttackPattern();

        // Couldn't find a valid attack.
        if (attack == null)
        {
            EndAttack();
            yield break;
        }

        // Send them on their way.
        StartAttackPattern(attack, false, true);
        float shootWaitTime = 0;

        while (true)
        {
            // If we're frozen, just loop until
            // we not frozen.
            if (mIsFreezed)
            {
                // While frozen, neither the pattern nor the shot timer advances, so frozen time
                // does not count toward the next shot.
                yield return null;
                continue;
            }

            float cur = MoveAttackPattern(attack, 1f);
            // Here the shot check runs before the end test, so the frame that finishes the pattern
            // can still fire. With a zero wait, any positive timer fires at once; later shots come
            // every 0.5.
            mAttackTimer += UpdateMgr.Inst.deltaTime;
            if (mAttackTimer > shootWaitTime)
            {
                Shoot(0, ref mGunOffset, false);
                Jukebox.Inst.PlaySFX("Laser");
                mAttackTimer = 0;
                shootWaitTime = .5f;
            }


            if (cur < 0f)
                break;

            attack.DBG_Draw(this);
            yield return null;
        }
        EndAttackPattern(attack);

        EndAttack();
    }

    private float mAngleSpeed;
    public float spinTime = 0.25f;
    public float bounceTime = 0.25f;
    public Transform body;
    public Vector3 GunOffset;



    private ParametricCoords mGunOffset;
    /// <summary>
    /// Both the intro and the attack coroutines use this timer, and neither resets it at the start,
    /// so the timing of the first shot depends on what ran before.
    /// </summary>
    private float mAttackTimer;


    private Quaternion mOriginalRotationLeft;
    private Quaternion mOriginalRotationRight;


    private string defaultWeaponName;


}
