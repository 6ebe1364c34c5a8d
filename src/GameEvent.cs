using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class GameEvent : ParametricTransform {
	[PerBar] public GameEventType type;
	[PerBar] public string data;

	protected override void OnWake(bool firstTime) {
		if(firstTime) {
			CollisionBody.SetupCallbacks(this, OnCollision);
		}
	}

	private void OnCollision(CollisionBody other, CollisionBody self) {
		// A Nothing type is ignored so empty events never reach the manager.
		if(other.tag == CollisionTag.Player && type != GameEventType.Nothing) {
			GameEventMgr.Inst.TriggerEvent(this, type, data);
		}
	}

}
