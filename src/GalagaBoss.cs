/*
 * Moves a boss group whose "left" and "right" children launch their own attacks as the group flies
 * a named attack pattern. While idle, it only keeps child positions in step with the group. An
 * attack with an unknown pattern name ends immediately. Otherwise the group follows the path to
 * its end, then waits until every child attack has finished before ending its own attack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GalagaBoss : EnemyGroup
{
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

        UpdateChildPositions();
    }

    protected IEnumerator IdleLogic()
    {
        while (true)
        {
            UpdateChildPositions();
            yield return null;
        }
    }

    protected IEnumerator AttackLogic(string attackPattern)
    {
        // The children are looked up by the names "left" and "right". Only their instance fields
        // are checked before use.
        ChildEnemy left = GetChild("left");
        ChildEnemy right = GetChild("right");

        AttackPattern pattern = GetAttackPattern(attackPattern);
        // There is no fallback to a random pattern here. The attack ends before any child is
        // launched.
        if (pattern == null)
        {
            EndAttack();
            yield break;
        }

        if (left.instance != null)
        {
            left.instance.Attack(0);
        }
        if (right.instance != null)
        {
            right.instance.Attack(0);
        }

        StartAttackPattern(pattern, false, true);
        while (true)
        {
            // Children are repositioned only while the path is still running. The frame that
            // returns a negative value breaks out before updating them.
            float cur = MoveAttackPattern(pattern);
            if (cur < 0)
                break;
            UpdateChildPositions();
            pattern.DBG_Draw(this);
            yield return null;
        }

        // The path is closed first. The group then waits in place for any child still attacking
        // and keeps their positions updated.
        EndAttackPattern(pattern);

        while (!AreAllChildAttacksFinished())
        {
            UpdateChildPositions();
            yield return null;
        }

        EndAttack();
    }
}
