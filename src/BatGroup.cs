/*
 * An EnemyGroup that runs the base idle coroutine frame by frame so it can revive children once
 * per wake, and that attacks by sending one random child at a time, updating child positions until
 * every child attack has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(SpawnConfig))]
public class BatGroup : EnemyGroup
{
    bool mRespawned = false;
    protected override void OnWake(bool firstTime)
    {
        if (mDefault == null) mDefault = DoDefaultSequence;
        if (mRetreat == null) mRetreat = RetreatLogic;
        if (mCustom == null) mCustom = DoCustomIntroSequence;
        if (mIdle == null) mIdle = IdleLogic;
        if (mAttack == null) mAttack = AttackLogic;
        base.OnWake(firstTime);

        mRespawned      = false;
        UpdateChildPositions();
    }

    protected IEnumerator IdleLogic() 
    {
        IEnumerator idle = base.IdleLogic();
        // Stepping base.IdleLogic by hand lets the group add its own check each frame and stop
        // when the base coroutine stops.
        while(idle.MoveNext())
        {
            // When three or fewer children are left, ReviveChildren(10) runs; mRespawned, cleared
            // on each wake, limits this to once.
            if(childCount <= 3 && !mRespawned)
            {
                mRespawned = true;
                ReviveChildren(10);
            }
            yield return null;
        }
        yield break;
    }

    protected IEnumerator AttackLogic(string attackPattern) 
    {
        while(true)
        {
            ChildEnemy[] chosenChildren = GetRandomChildren(1);
            // If no child can be picked, the attack ends; otherwise, after the chosen child
            // finishes, the loop picks another.
            if(chosenChildren == null)
            {
                EndAttack();
                yield break;
            }
            for(int i = 0; i < chosenChildren.Length; ++i)
            {
                chosenChildren[i].instance.Attack(string.Empty, false);
            }
            while(!AreAllChildAttacksFinished())
            {
                UpdateChildPositions();
                yield return null;
            }
        }
    }
}
