/*
 * On player contact, overwrites Jack's extra gravity with this event's world force, its parametric
 * force converted with FromVRU, and its funnel strength and dead zone. It centers the funnel on
 * this event's own v and calls RecalculateOn once all fields are set.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class GravitySectionEvent : ParametricTransform {
	[PerBar] public Vector3 worldForce = Vector3.zero;
	[PerBar] public Vector3 parametricForce = Vector3.zero;
	[PerBar] public float funnelStrength = 0;
	[PerBar] public float funnelDeadZone;

	protected override void OnWake(bool firstTime) {
		if(firstTime) {
			CollisionBody.SetupCallbacks(this, OnCollision);
		}
	}

	private void OnCollision(CollisionBody other, CollisionBody self) {
		if(other.tag == CollisionTag.Player) {
			Jack.Inst.extraGravity.worldForce = this.worldForce;
			Jack.Inst.extraGravity.parametricForce = ParametricCoords.FromVRU(this.parametricForce);
			Jack.Inst.extraGravity.parametricFunnelCenterV = this.v;
			Jack.Inst.extraGravity.parametricFunnelStrength = this.funnelStrength;
			Jack.Inst.extraGravity.parametricFunnelDeadZone = this.funnelDeadZone;
			Jack.Inst.extraGravity.RecalculateOn();
		}
	}

}
