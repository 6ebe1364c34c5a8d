/*
 * On player contact, copies this event's grid count, shift and speed onto Jack, replacing whatever
 * values Jack held before; nothing else is touched.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class GridDriftEvent : ParametricTransform {
	[PerBar] public int gridCount = 7;
	[PerBar] public float gridShift = 0.5f;
	[PerBar] public float gridSpeed = 0.25f;

	protected override void OnWake(bool firstTime) {
		if(firstTime) {
			CollisionBody.SetupCallbacks(this, OnCollision);
		}
	}

	private void OnCollision(CollisionBody other, CollisionBody self) {
		if(other.tag == CollisionTag.Player) {
			Jack.Inst.gridCount = gridCount;
			Jack.Inst.gridShift = gridShift;
			Jack.Inst.gridSpeed = gridSpeed;
		}
	}

}
