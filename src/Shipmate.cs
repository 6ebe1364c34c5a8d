/*
 * Moves the object along its parametric path at a random speed and around the tube at a random
 * angular rate, and tilts a rig joint by Jack's banking scaled by that same rate.
 */
using UnityEngine;

[RequireComponent(typeof(ParametricTransform))]
public class Shipmate : MonoBehaviour {

	public float minSpeed = 10;
	
	public float maxSpeed = 15;
	
	private float mSpeed;
	
	private float mNoiseParam;

	private ParametricTransform mParametricTransform;

	private float mAngleSpeed;

	private Transform rigJoint;
	
	// Use this for initialization
	void Awake () {
		mParametricTransform = GetComponentInChildren<ParametricTransform>();
	}
	
	// Use this for initialization
	void Start () {
		mSpeed = Random.Range(minSpeed, maxSpeed);
		mAngleSpeed = Random.Range(-35f, 35f);

		// Needs a BodyRotor/Body/RigRotor hierarchy; Find returns null for a missing child, so the
		// chained call throws here.
		transform.Find("BodyRotor").Find("Body").localPosition = Vector3.zero;
		rigJoint = transform.Find("BodyRotor").Find("Body").Find("RigRotor");

		UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
	}
	
	// Update is called once per frame
	void PostCollisionUpdate () {
		rigJoint.localRotation = Quaternion.AngleAxis(Jack.Inst.bankingDegrees * mAngleSpeed, Vector3.forward);

		float deltaTime = UpdateMgr.Inst.deltaTime;
			
		mParametricTransform.u += mSpeed * deltaTime;

		mParametricTransform.v += mAngleSpeed * deltaTime;
		
		mParametricTransform.ApplyToTransform();
	}
}
