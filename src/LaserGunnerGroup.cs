/*
 * Coordinates a group of child enemies. While idle it keeps its target v on mJack's and
 * repositions the children every frame. An attack hands off to one randomly chosen child and ends
 * only when all child attacks have finished.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SpawnConfig))]
public class LaserGunnerGroup : EnemyGroup
{
	protected override void OnWake(bool firstTime)
	{
		if(mDefault == null)
			mDefault = DoDefaultSequence;

		if(mRetreat == null)
			mRetreat = RetreatLogic;

		if(mCustom == null)
			mCustom = DoCustomIntroSequence;

		if(mIdle == null)
			mIdle = IdleLogic;

		if(mAttack == null)
			mAttack = AttackLogic;

		base.OnWake(firstTime);
		UpdateChildPositions();
	}

	protected IEnumerator IdleLogic()
	{
		while(true)
		{
			mTargetDistV = mJack.ParametricTransform.v;
			UpdateChildPositions();
			yield return null;
		}
	}

	protected IEnumerator AttackLogic(string attackPattern)
	{
		// If no child is returned, the attack ends immediately.
		ChildEnemy[] chosenChildren = GetRandomChildren(1);
		if(chosenChildren == null)
		{
			EndAttack();
			yield break;
		}

		for(int i = 0; i < chosenChildren.Length; i++)
			chosenChildren[i].instance.Attack(string.Empty, false);

		while(!AreAllChildAttacksFinished())
		{
			UpdateChildPositions();
			yield return null;
		}

		EndAttack();
	}
}
