/*
 * Records a checkpoint when the player passes. The collision copies level progress, weapon state,
 * time, collected counts and score into GameFlowMgr statics. A ring prefab is spawned at this
 * event's coordinates on every wake and unspawned on sleep.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class CheckpointEvent : ParametricTransform {
	public ParametricTransform CheckPointRing;

	private ParametricTransform ring;

	protected override void OnWake(bool firstTime) {
		if(firstTime) {
			CollisionBody b = CollisionBody.SetupCallbacks(this, OnCollision);
			// The collider is stretched along z to at least uRange, so contact covers the event's
			// whole u span.
			b.extent.z = Mathf.Max(b.extent.z, uRange);
		}
		if(CheckPointRing) {
			ring = SpawnMgr.Inst.SpawnWithConfig<ParametricTransform>(CheckPointRing, spline, coords);
		}
	}

	protected override void OnSleep() {
		base.OnSleep();
		if(ring) {
			SpawnMgr.Inst.Unspawn(ring);
		}
		ring = null;
	}


	private void OnCollision(CollisionBody other, CollisionBody self) {
		if(other.tag == CollisionTag.Player) {
			GameFlowMgr.Checkpoint = comboIndex+1;
			GameFlowMgr.Checkpoint_hadWeapon = WeaponMgr.Inst.GetLastFullWeaponSlot() != WeaponMgr.Slot.Max;
			GameFlowMgr.Checkpoint_gameTime = HudUI.Inst.gameTime;
			GameFlowMgr.Checkpoint_zCount = HudUI.Inst.collectedZCount;
			GameFlowMgr.Checkpoint_extraScore = HudUI.Inst.extraScore;
			GameFlowMgr.Checkpoint_zComboCount = TutorialUI.Inst.ZComboCount;

			if(HudUI.Inst.gameTime > 10) { // if it is not the beginning of the lvl
				TutorialUI.Inst.DrawSmallNotification(Text.Inst["CHECKPOINT"], other.root.position);
			}
		}
	}

}
