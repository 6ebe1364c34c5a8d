/*
 * Resumes paused streams when the player touches this marker, either at once or, when a combo
 * counter exists and noCombo is off, only after that counter is satisfied.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

[RequireComponent(typeof(CollisionBody))]
public class UnpauseEvent : ParametricTransform
{
	[PerBar]
	public bool noCombo;
	
	protected override void OnWake(bool firstTime)
	{
		base.OnWake(firstTime);
		if (firstTime)
		{
			CollisionBody collider = CollisionBody.SetupCallbacks(
					this,
					OnCollision
			);
			// Stretches the collision box along z to at least uRange.
			collider.extent.z = Mathf.Max(collider.extent.z, this.uRange);
		}
	}
	
	private void OnCollision(CollisionBody other, CollisionBody self)
	{
		if (other.tag == CollisionTag.Player)
		{
			if (comboCounter != null && !noCombo)
			{
				UpdateMgr.Inst.StartSequence(null, DoComboWait(comboCounter));
				SatisfyAndDropComboRequirement();
			}
			else
			{
				SceneMgr.Inst.UnpauseStreams(false);
			}
		}
	}

	private IEnumerator DoComboWait(ComboCounter comboCounter)
	{
		while (!comboCounter.IsSatisfied())
		{
			yield return null;
		}
		SceneMgr.Inst.UnpauseStreams(false);
	}
}
