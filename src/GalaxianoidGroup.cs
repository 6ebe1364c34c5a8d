/*
 * Drives a group of child enemies that move as one unit. Idle runs the base idle and revives up to
 * 10 children once, when 3 or fewer are left. Attack sends up to three random children to attack
 * and keeps their positions updated until all have finished.
 */
using UnityEngine;
using System.Collections;

/**
 * This script will group a group of children together as one big moving thing and make their
 * AI stupid. :)
 */

[RequireComponent(typeof(SpawnConfig))]
public class GalaxianoidGroup : EnemyGroup
{
	bool mRespawned = false;
	
	protected override void OnWake(bool firstTime)
	{
		if(mDefault == null) mDefault = DoDefaultSequence;
		if(mRetreat == null) mRetreat = RetreatLogic;
		if(mCustom == null) mCustom = DoCustomIntroSequence;
		
		if(mIdle == null) mIdle = IdleLogic;
		if(mAttack == null) mAttack = AttackLogic;

		base.OnWake(firstTime);
		
		// Cleared on each wake, so the revive can happen once per wake.
		mRespawned = false;
		
		UpdateChildPositions();
	}
	
	protected IEnumerator IdleLogic()
	{
		IEnumerator idle = base.IdleLogic();
		
		while(idle.MoveNext())
		{	
			// Example: when the fourth-last child dies, childCount becomes 3 and
			// ReviveChildren(10) runs once.
			if (childCount <= 3 && !mRespawned)
			{
				mRespawned = true;
				ReviveChildren(10);
			}
			
			yield return null;
		}
	}
	
	protected IEnumerator AttackLogic(string attackPattern)
	{
		// With no children to pick, the attack ends at once.
		ChildEnemy [] chosenChildren = GetRandomChildren(3);
		
		if(chosenChildren == null)
		{
			EndAttack();
			yield break;
		}
		
		for(int i = 0; i < chosenChildren.Length; i++)
		{
			chosenChildren[i].instance.Attack(string.Empty, false);
		}
		
		// Child positions are refreshed every frame, so the group keeps moving while its children
		// attack.
		while(!AreAllChildAttacksFinished())
		{
			UpdateChildPositions();
			yield return null;
		}
		
		EndAttack();
	}
}
