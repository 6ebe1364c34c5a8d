/*
 * Moves a group of enemies around the ring as one unit. When idle, the group drifts along v at a
 * random speed fixed on each wake. An attack sends two randomly chosen children into their own
 * attacks. The group then keeps their positions updated each frame until every child attack has
 * finished, and only then ends its own attack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(SpawnConfig))]
public class CasoGroup : EnemyGroup
{
    private float mAngleSpeed;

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

        // This is the drift speed in v per second, between -0.3 and 0.3, so some groups barely
        // move.
        mAngleSpeed = Random.Range(-0.3f, 0.3f);
        UpdateChildPositions();
    }

    protected IEnumerator IdleLogic()
    {
        while (true)
        {
            mTargetDistV += mAngleSpeed * UpdateMgr.Inst.deltaTime;
            yield return null;
        }
    }

    protected IEnumerator AttackLogic(string attackPattern)
    {
        // If no children come back, the attack ends at once and no child is launched.
        ChildEnemy[] chosenChildren = GetRandomChildren(2);
        if (chosenChildren == null)
        {
            EndAttack();
            yield break;
        }

        for (int i = 0; i < chosenChildren.Length; ++i)
        {
            chosenChildren[i].instance.Attack(string.Empty, false);
        }

        // Child positions are refreshed every frame while waiting. The group's own v stays still
        // during the attack because IdleLogic is not running.
        while (!AreAllChildAttacksFinished())
        {
            UpdateChildPositions();
            yield return null;
        }

        EndAttack();
    }
}
