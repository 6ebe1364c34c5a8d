/*
 * On player contact, pauses the HUD game-time count when pause is true and resumes it when false.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class HudTimeEvent : ParametricTransform {
	[PerBar] public bool pause = true;

	protected override void OnWake(bool firstTime) {
		if(firstTime) {
			CollisionBody.SetupCallbacks(this, OnCollision);
		}
	}

	private void OnCollision(CollisionBody other, CollisionBody self) {
		if(other.tag == CollisionTag.Player) {
			HudUI.Inst.PauseGameTimeCount(pause);
		}
	}
	
}
