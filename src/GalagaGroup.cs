/*
 * Moves a group of enemies and sends its children to attack one after another, never together. If
 * the first two child slots are both empty, each remaining child attacks in index order, and each
 * one must finish before the next starts. Otherwise the first child attacks with "Left", the group
 * pauses for one second, and then the second child attacks with "Right". The group's own attack
 * ends only after that sequence completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GalagaGroup : EnemyGroup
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

    protected IEnumerator AttackLogic(string attackPattern)
    {
        float time = 0;
        
        // The children array must have at least two slots, because slots 0 and 1 are read
        // directly.
        if(children[0].instance == null && children[1].instance == null)
        {
            //go down one at a time in a line.
            for(int i = 0; i < children.Length; ++i)
            {
                if(children[i].instance != null)
                {
                    children[i].instance.Attack(string.Empty);
                }
                // The wait sits inside the loop, so each child's attack finishes before the next
                // child starts. An empty slot passes straight through because no attack is
                // pending.
                while(!AreAllChildAttacksFinished())
                {
                    UpdateChildPositions();
                    yield return null;
                }
            }
        }
        else
        {
            if(children[0].instance != null)
            {
                children[0].instance.Attack("Left");
                while(!AreAllChildAttacksFinished())
                {
                    UpdateChildPositions();
                    yield return null;
                }
            }
            // The one-second gap runs even when the first child is missing, keeping the second
            // child's start time the same.
            time = 0;
            while(time < 1)
            {
                UpdateChildPositions();
                time += UpdateMgr.Inst.deltaTime;
                yield return null;
            }
            if(children[1].instance != null)
            {
                children[1].instance.Attack("Right");
                while(!AreAllChildAttacksFinished())
                {
                    UpdateChildPositions();
                    yield return null;
                }
            }
        }

        // The group's attack ends only after the last child has finished.
        EndAttack();
    }
}
