/*
 * Spins a ring of snake enemies and sends them out in turn. The group spins constantly along v
 * through its own DoSpin sequence, which is separate from the idle and attack sequences. While
 * idle, every unfrozen child fires together at a fixed interval. The custom intro uses the time
 * since wake to choose what happens. Within 20 seconds, every child runs one of two dragon
 * patterns and then the group unspawns. After 20 seconds, each child runs the exit pattern.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChameleonSnakeGroup : EnemyGroup
{
    /// <summary>
    /// The initial value here is always overwritten in OnWake.
    /// </summary>
    private float mAngleSpeed = 10000.0f;
    private int mAttackerCount;
    private float mShootInterval;
    private float mSpawnTime;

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
        mAngleSpeed = Random.Range(0.3f, 0.4f);
        // Gives a speed between 0.3 and 0.4 in v per second, with an even chance of either
        // direction.
        if (Random.Range(0.0f, 1.0f) < 0.5f) mAngleSpeed = -mAngleSpeed;
        mShootInterval = 0.0f;
        UpdateChildPositions();
        // Because DoSpin runs on its own, the ring keeps turning while idle, attacking or in the
        // intro.
        UpdateMgr.Inst.StartSequence(this, DoSpin());

        mSpawnTime = UpdateMgr.Inst.time;
    }

    IEnumerator DoSpin()
    {
        while (true)
        {
            mTargetDistV += mAngleSpeed * UpdateMgr.Inst.deltaTime;
            yield return null;
        }
    }

    protected IEnumerator IdleLogic()
    {
        while (true)
        {
            // The counter starts at zero, so the first volley comes after 5 seconds. Resetting it
            // to 0.1 makes later volleys come every 4.9 seconds.
            mShootInterval += UpdateMgr.Inst.deltaTime;
            if (mShootInterval > 5.0f)
            {
                    for (int i = 0; i < children.Length; ++i)
                    {
                        Enemy child = children[i].instance;
                        // Missing children and frozen children skip the volley, and the rest still
                        // fire.
                        if (child != null && !child.IsFrozen)
                        {
                            child.Shoot(0);
                        }
                    }
                mShootInterval = 0.1f;
            }

            yield return null;

        }
    }

    protected IEnumerator DoCustomIntroSequence()
    {
        // This is measured from the last wake, since mSpawnTime is set in OnWake.
        bool exit = (UpdateMgr.Inst.time - mSpawnTime) > 20.0f;
        if (exit)
        {
            string attack = "exit";
            foreach (var enemy in children)
            {
                if (enemy != null && enemy.instance != null)
                {
                    enemy.instance.Attack(attack);
                    // Each living child is sent to exit 0.5 seconds apart. Empty slots add no
                    // delay. This branch does not wait for the exits to finish before ending.
                    yield return WaitTimer.Wait(0.5f);
                }
            }
            EndAttack();
            EndCustomIntro();
        }
        else
        {
            string attack = "dragon1";
            // Picks dragon1 or dragon2 with roughly even odds, and the whole ring uses the same
            // one. Children leave 0.125 seconds apart.
            if (Random.Range(0.0f, 1.0f) > 0.5f) attack = "dragon2";

            foreach (var enemy in children)
            {
                if (enemy != null && enemy.instance != null)
                {
                    enemy.instance.Attack(attack);
                    yield return WaitTimer.Wait(0.125f);
                }
            }

            while (!AreAllChildAttacksFinished())
            {
                UpdateChildPositions();
                yield return null;
            }

            EndAttack();
            EndCustomIntro();

            // Each child unspawns itself after a dragon pattern, so once their attacks finish the
            // now-empty group removes itself too.
            SpawnMgr.Inst.Unspawn(this);
            yield break;
        }
    }
}
