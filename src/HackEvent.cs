/*
 * On player contact, applies two independent switches to WeaponMgr: one sets disableBonusMech, the
 * other immediately puts one MechSuit in the secondary weapon slot. Both may fire from the same
 * contact.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class HackEvent : ParametricTransform {

	[PerBar] public bool disableAutoMech;
	[PerBar] public bool giveMechNow;

	protected override void OnWake(bool firstTime) {
		if(firstTime) {
			CollisionBody.SetupCallbacks(this, OnCollision);
		}
	}

	private void OnCollision(CollisionBody other, CollisionBody self) {
		if(other.tag == CollisionTag.Player) {
			if(disableAutoMech) {
				WeaponMgr.Inst.disableBonusMech = true;
			}
			if(giveMechNow) {
				WeaponMgr.Inst.PickupWeapon(WeaponMgr.Slot.Secondary, "MechSuit", 1);
			}
		}
	}

}
