/*
 * On player contact, plays soundId at the given pitch with probability chance.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class SoundEvent : ParametricTransform {
	[PerBar] public string soundId;
	[PerBar] public float pitch = 1;
	[PerBar] public float chance = 1;

	protected override void OnWake(bool firstTime) {
		if(firstTime) {
			CollisionBody.SetupCallbacks(this, OnCollision);
		}
	}

	private void OnCollision(CollisionBody other, CollisionBody self) {
		if(other.tag == CollisionTag.Player) {
			// A uniform draw in 0..1 is compared to chance, so 0.25 plays on about a quarter of
			// contacts and 1 plays every time.
			if(UnityEngine.Random.Range(0f,1f) <= chance) {
				Jukebox.Inst.PlaySFX(soundId, pitch);
			}
		}
	}

}
