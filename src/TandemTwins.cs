/*
 * Coordinates two TandemTwinAI children as a group. While idle it keeps the group's target at the
 * player's v. During the enemy intro it blocks the children's own firing; otherwise it makes every
 * unfrozen child shoot about every five seconds. An attack plays the intro first, if pending,
 * around a temporary parent. It then gives the left and right child a paired pattern and waits
 * until both finish.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class TandemTwins : EnemyGroup {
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
			mTargetDistV = mJack.ParametricTransform.v;
			if(enemyIntro) {
				for(int i = 0; i < children.Length; ++i) {
					TandemTwinAI child = children[i].instance as TandemTwinAI;
					if(child != null) {
						child.disableShooting = true;
					}
				}
			}
			else {
				mShootInterval += UpdateMgr.Inst.deltaTime;
				if(mShootInterval > 5.0f) {
					for(int i = 0; i < children.Length; ++i) {
						Enemy enemy = children[i].instance;
						if(enemy != null && !enemy.IsFrozen) {
							enemy.Shoot(0);
						}
					}
					// Restarting at 0.1 means later volleys come 4.9 seconds apart rather than 5.
					mShootInterval = 0.1f;
				}
			}
			yield return null;
		}
	}

	private void SetVulnerableInChildren(bool vulnerable) {
		for(int i = 0; i < children.Length; ++i) {
			Enemy child = children[i].instance;
			if(child != null) {
				child.SetVulnerable(vulnerable);
			}
		}
	}

	protected IEnumerator AttackLogic(string attackPattern) {
		if(enemyIntro) {
			IEnumerator process = StayInFrontOfJack(20.0f, 1.0f);
			while(process.MoveNext()) {
				UpdateChildPositions();
				SetVulnerableInChildren(false);
				yield return null;
			}
			// Both children are parented under a temporary root so the intro effect can target
			// them together; their manual rendering is paused meanwhile.
			GameObject go = new GameObject();
			go.name = "dummy";
			Transform root = go.transform;

			root.parent = Root;
			root.localPosition = Vector3.zero;
			root.localRotation = Quaternion.identity;
			root.localScale = Vector3.one;
			for(int i = 0; i < children.Length; ++i) {
				Enemy child = children[i].instance;
				if(child != null) {
					child.Root.parent = root;
					child.PauseManualRender(true);
				}
			}

			mEnemyIntroFX.target = root;
			StartEnemyIntro();
			// After one frame the children go back under the spawn root and the temporary object
			// is destroyed. They then become vulnerable and may fire again.
			yield return null;
			for(int i = 0; i < children.Length; ++i) {
				Enemy child = children[i].instance;
				if(child != null) {
					child.transform.parent = SpawnMgr.Inst.Root;
					child.PauseManualRender(false);
				}
			}
			Object.Destroy(go);
			SetVulnerableInChildren(true);
			for(int i = 0; i < children.Length; ++i) {
				TandemTwinAI child = children[i].instance as TandemTwinAI;
				if(child != null) {
					child.disableShooting = false;
				}
			}
		}
		ChildEnemy left = GetChild("left");
		ChildEnemy right = GetChild("right");
		int attackPatternCount = 0;
		if(left.instance != null) {
			attackPatternCount = left.instance.attackPatterns.Length;
		}
		else if(right.instance != null) {
			attackPatternCount = right.instance.attackPatterns.Length;
		}
		else {
			EndAttack();
			yield break;
		}
		// Patterns are taken in pairs. With 6 patterns the index is 0, 1 or 2, so for index 1 the
		// left child runs pattern 2 and the right child pattern 3. The count comes from whichever
		// child exists.
		int randomIndex = Random.Range(0, attackPatternCount / 2);
		if(left.instance != null) {
			left.instance.Attack(randomIndex * 2);
		}
		if(right.instance != null) {
			right.instance.Attack(randomIndex * 2 + 1);
		}
		while(!AreAllChildAttacksFinished()) {
			UpdateChildPositions();
			yield return null;
		}
		EndAttack();
	}
}
