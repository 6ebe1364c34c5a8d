/*
 * Drives an enemy group. On wake it fills any unset behaviour delegates with its own coroutines,
 * picks a random drift rate and repositions its children. While idle it drifts the group's target
 * v at that rate. When attacking it runs one randomly chosen attack pattern to its end and then
 * calls EndAttack.
 */
using UnityEngine;
using System.Collections;

public class SimpleGroupAI : EnemyGroup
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

        // The drift rate is random between -0.4 and 0.4, so groups drift either way at different
        // speeds.
        mAngleSpeed = Random.Range(-0.4f, 0.4f);
        UpdateChildPositions();
    }

    protected IEnumerator IdleLogic()
    {
        
        while (true)
        {
            // This loop never ends on its own. For example, at a rate of 0.3 the target v grows by
            // 0.3 per second of update time.
            mTargetDistV += mAngleSpeed * UpdateMgr.Inst.deltaTime;
            yield return null;
        }
    }

    protected IEnumerator AttackLogic( string attackPattern)
    {
        // The attackPattern argument is ignored here; a random pattern is always used.
        AttackPattern pattern = GetRandomAttackPattern();
        if (pattern == null)
        {
            EndAttack();
            yield break;
        }

        StartAttackPattern(pattern, false, true);
        while (true)
        {
            float cur = MoveAttackPattern(pattern, 1f);

            // A negative result from MoveAttackPattern ends the attack, and children are
            // repositioned only on frames that continue.
            if (cur < 0f)
                break;
            UpdateChildPositions();

            pattern.DBG_Draw(this);
            yield return null;
        }
        EndAttackPattern(pattern);

        EndAttack();

    }

    private float mAngleSpeed;
}
