/*
 * Fires a mech suit's hand and back weapons automatically on fixed intervals, alternating left and
 * right, and plays a matching fire animation for each shot. Start pushes camera properties,
 * enlarges Jack's main collider extent, subscribes PostCollisionUpdate to UpdateMgr and swaps in
 * underwater back bullets when the level needs them. OnDestroy undoes the subscription, the camera
 * push and the extent change. WeaponEntry holds the per-weapon settings that are passed to
 * WeaponMgr.FireBullet.
 */
using UnityEngine;

[System.Serializable]
public class WeaponEntry
{
	public string name;
	public Bullet prefab;
	public float coolDownTime;
	public float newPressCoolDownTime;
	public string soundFx, soundFxLoud;
	public bool isChargeable = false;
	public Color chargeBallColorInitial = new Color(0.3568628f,1f,0.6745098f);
	public Color chargeBallColorFinal = new Color(0.3568628f,1f,0.6745098f);
	public Transform customFireJoint;
	public bool fireAtGunPosition = true;
	
	/// <summary>
	/// NonSerialized keeps ammoCount and index out of Unity serialization, so they are set at
	/// runtime; MechSuit sets ammoCount to -1 in Start.
	/// </summary>
	[System.NonSerialized]
	public int ammoCount;
	
	[System.NonSerialized]
	public int index;
}

public class MechSuit : MonoBehaviour 
{
	public AnimationPlayer playerMain;
	public AnimationPlayer playerShootBack;
	public AnimationPlayer playerShootHands;
	public WeaponEntry handShotL;
	public WeaponEntry handShotR;
	public WeaponEntry backShotL;
	public WeaponEntry backShotR;
	public Bullet underwaterBackBulletPrefab;
	public float handFireInterval = 0.5f;
	public float backFireInterval = 0.8f;
	
	/// <summary>
	/// The negative start delays the first shot: with the default intervals, the first hand shot
	/// needs more than 2.5 s of accumulated delta time and the first back shot more than 2.8 s.
	/// </summary>
	private float handFireTimer = -2.0f;
	private float backFireTimer = -2.0f;
	/// <summary>
	/// Toggled before each shot and starting false, so the first shot of each pair uses the left
	/// entry.
	/// </summary>
	private bool whichHand;
	private bool whichBack;
	private CameraFX cameraFX;

	public void PauseAnimation(bool pause)
	{
		if(pause)
		{
			playerMain.Pause();
			playerShootBack.Pause();
			playerShootHands.Pause();
			
		}else
		{
			playerMain.Unpause();
			playerShootBack.Unpause();
			playerShootHands.Unpause();
		}
	}
	
	public void RealTimeUpdateAnimation()
	{
		playerMain.RealTimeUpdate();
		playerShootBack.RealTimeUpdate();
		playerShootHands.RealTimeUpdate();
	}
	
	public Vector3 camPosition = new Vector3(0,2.25f,-5.0f);
	public Vector3 camRotation = new Vector3(3f,0,0);
	private Vector3 extraExtent = new Vector3(0.6f,0.5f,0);
	// Use this for initialization
	void Start () 
	{
		cameraFX = Jack.Inst.GetComponentInChildren<CameraFX>();
		cameraFX.PushCameraProperties(camPosition,camRotation);
		UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
		// The extent added here is subtracted in OnDestroy; both must use the same extraExtent.
		Jack.Inst.mainCollider.extent += extraExtent;
		playerMain.BlendTo("transform");
		playerMain.Refresh();
		handShotL.ammoCount = -1;
		handShotR.ammoCount = -1;
		backShotL.ammoCount = -1;
		backShotR.ammoCount = -1;

		// Replaces only the back weapons, and only when the level is underwater and a replacement
		// prefab is set.
		if(LevelSettings.Inst.underwater && underwaterBackBulletPrefab != null)
		{
			backShotL.prefab = underwaterBackBulletPrefab;
			backShotL.soundFx = "TorpedoSoft";
			backShotL.soundFxLoud = "TorpedoLoud";
			backShotR.prefab = underwaterBackBulletPrefab;
			backShotR.soundFx = "TorpedoSoft";
			backShotR.soundFxLoud = "TorpedoLoud";
		}
	}
	
	void OnDestroy()
	{
		UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;
		
		cameraFX.PopCameraProperties();
		
		// The unsubscribe and camera pop always run, but the extent is restored only if Jack still
		// exists.
		if(Jack.Inst != null)
		{
			Jack.Inst.mainCollider.extent -= extraExtent;
		}
	}
	
	void PostCollisionUpdate()
	{
		float dt = UpdateMgr.Inst.deltaTime;
		//fire hand guns
		handFireTimer += dt;
		if(handFireTimer > handFireInterval)
		{
			// Subtracting the interval keeps leftover time: at 0.45 with dt 0.6 the timer reaches
			// 1.05, fires, and keeps 0.55, so it fires again on the next update. Being an if, this
			// fires at most once per update.
			handFireTimer -= handFireInterval;
			whichHand = !whichHand;
			WeaponMgr.Inst.FireBullet(whichHand ? handShotL : handShotR, 0.5f, true);
			playerShootHands.BlendTo(whichHand ? "handFireL" : "handFireR");
		}
		
		//fire back guns
		backFireTimer += dt;
		if(backFireTimer > backFireInterval)
		{
			backFireTimer -= backFireInterval;
			whichBack = !whichBack;
			WeaponMgr.Inst.FireBullet(whichBack ? backShotL : backShotR, 0, true);
			playerShootBack.BlendTo(whichBack ? "backFireL" : "backFireR");
		}
	}
}
