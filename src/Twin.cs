/*
 * Coordinates a left and right child enemy. While idle it drifts the group's target v at a random
 * speed of 0.3 to 0.4 in either direction and makes unfrozen children shoot every five seconds. An
 * attack starts the named left and right patterns and waits until both children finish.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Twin : EnemyGroup {
	private float mAngleSpeed;
	private int mAttackerCount;
	private float mShootInterval;

	protected override void OnWake(bool firstTime) {
		if(mDefault == null)
			mDefault = new CreateDefaultSequence(DoDefaultSequence);
		if(mRetreat == null)
			mRetreat = new CreateDefaultSequence(RetreatLogic);
		if(mCustom == null)
			mCustom = new CreateDefaultSequence(DoCustomIntroSequence);
		if(mIdle == null)
			mIdle = new CreateDefaultSequence(IdleLogic);
		if(mAttack == null)
			mAttack = new CreateDefaultStringSequence(AttackLogic);
		base.OnWake(firstTime);
		mAngleSpeed = Random.Range(0.3f, 0.4f);
		if(Random.Range(0.0f, 1.0f) < 0.5f) {
			mAngleSpeed = -mAngleSpeed;
		}
		mShootInterval = 0.0f;
		UpdateChildPositions();
	}

	protected IEnumerator IdleLogic() {
		while(true) {
			mTargetDistV += mAngleSpeed * UpdateMgr.Inst.deltaTime;
			mShootInterval += UpdateMgr.Inst.deltaTime;
			if(mShootInterval > 5.0f) {
				for(int i = 0; i < children.Length; ++i) {
					Enemy enemy = children[i].instance;
					if(enemy != null && !enemy.IsFrozen) {
						enemy.Shoot(0);
					}
				}
				mShootInterval = 0.0f;
			}
			yield return null;
		}
	}

	protected IEnumerator AttackLogic(string attackPattern) {
		ChildEnemy left = GetChild("left");
		ChildEnemy right = GetChild("right");
		// With neither child alive, the attack ends at once.
		if(left.instance == null && right.instance == null) {
			EndAttack();
			yield break;
		}
		if(left.instance != null) {
			left.instance.Attack("leftAttack", false);
		}
		if(right.instance != null) {
			right.instance.Attack("rightAttack", false);
		}
		while(!AreAllChildAttacksFinished()) {
			UpdateChildPositions();
			yield return null;
		}
		EndAttack();
	}
}
