/*
 * Moves the camera setup when the player touches this event: on first wake it registers the
 * collision callback and finds the CameraFX under Jack, then each player contact sends position
 * and rotation to it.
 */
using UnityEngine;

[RequireComponent(typeof(CollisionBody))]
public class CameraEvent : ParametricTransform {
	[PerBar] public Vector3 position = new Vector3(0, 1.35f, -3);
	[PerBar] public Vector3 rotation = new Vector3 ();

	private CameraFX cameraFX;

	protected override void OnWake(bool firstTime) {
		if(firstTime) {
			CollisionBody.SetupCallbacks(this, OnCollision);
			cameraFX = Jack.Inst.GetComponentInChildren<CameraFX>();
		}
	}

	private void OnCollision(CollisionBody other, CollisionBody self) {
		// set new camera parameters
		if(other.tag == CollisionTag.Player) {
			cameraFX.SetCameraProperties(position, rotation);
		}
	}

}
