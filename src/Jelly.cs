/*
 * Runs a tentacled enemy that starts invulnerable behind a shield. After about 6 seconds of
 * waiting it plays its intro sound and intro, drops the shield and flaps its three tentacles
 * forever. Two more sequences bob the mouth and body and, every 0.25 s, sometimes play a looping
 * sound scaled by distance from the jack. Attacks only move along a pattern. Once more than 5 s
 * have passed since wake, the jelly runs "exit" instead and unspawns.
 */
using System;
using System.Collections;
using UnityEngine;

public class Jelly : Enemy
{
	public float spinTime = 0.25f;
	public float bounceTime = 0.25f;
	
	float mAngleSpeed = 0;
	
	/// <summary>
	/// The tentacles, shield, mouth and body are used without null checks, so all must be assigned.
	/// </summary>
	public Transform tentacle1;
	public Transform tentacle2;
	public Transform tentacle3;
	public Transform shield;

	public Transform body;
	public Transform mouth;

	public Vector3 GunOffset;
	
	Quaternion mOriginalRotation1;
	Quaternion mOriginalRotation2;
	Quaternion mOriginalRotation3;
	
	/// <summary>
	/// Time of the last wake. AttackLogic measures the jelly's age from it.
	/// </summary>
	float mSpawnTime = 0f;
	
	protected override void OnWake(bool firstTime)
	{
		if(mDefault == null) mDefault = DoDefaultSequence;
		if(mRetreat == null) mRetreat = RetreatLogic;
		if(mCustom == null) mCustom = DoCustomIntroSequence;
		
		if(mIdle == null) mIdle = IdleLogic;
		if(mAttack == null) mAttack = AttackLogic;
		
		base.OnWake(firstTime);
		
		if(firstTime)
		{
			CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
			mOriginalRotation1 = tentacle1.localRotation;
			mOriginalRotation2 = tentacle2.localRotation;
			mOriginalRotation3 = tentacle3.localRotation;
		}
		else
		{
			// A later wake resets the tentacles, which the flap loop leaves rotated.
			tentacle1.localRotation = mOriginalRotation1;
			tentacle2.localRotation = mOriginalRotation2;
			tentacle3.localRotation = mOriginalRotation3;
		}
		
		mAngleSpeed = UnityEngine.Random.Range(-0.4f,0.4f);
		mAttackTimer = 0;
		
		v = -mAngleSpeed*0.5f + mJack.ParametricTransform.v;
		
		SnapToGround();
		ApplyToTransform();

        mVulnerable = false;
		
		UpdateMgr.Inst.StartSequence(this, OpenUpLogic(), SequenceType.Normal, false);
		UpdateMgr.Inst.StartSequence(this, HeadbobLogic(), SequenceType.Normal, false);
		
		// Recorded on each wake, so the 5 s age limit restarts when a jelly is reused.
		mSpawnTime = UpdateMgr.Inst.time;
		
		UpdateMgr.Inst.StartSequence(this, UpdateSFX(), SequenceType.Normal, false);
	}
	
	IEnumerator OpenUpLogic()
	{
		// wait up to 6 seconds to intro.
		float time = 0;
		while(time < 6f)
		{
			time += UpdateMgr.Inst.deltaTime;
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}
		
		tentacle1.localRotation = mOriginalRotation1;
		tentacle2.localRotation = mOriginalRotation2;
		tentacle3.localRotation = mOriginalRotation3;
			
		// The spin rate is 0/spinTime, which is 0 degrees per second. The spin phase therefore
		// only waits spinTime without turning the tentacles.
		float rotationPerSecond = 0.0f / spinTime;
		
		if (UnityEngine.Random.value < 0.5f)
		{
			rotationPerSecond = -rotationPerSecond;
		}
		
		time = 0;
		while(time < spinTime)
		{
			tentacle1.Rotate(Vector3.up, rotationPerSecond * UpdateMgr.Inst.deltaTime);
			tentacle2.Rotate(Vector3.up, rotationPerSecond * UpdateMgr.Inst.deltaTime);
			tentacle3.Rotate(Vector3.up, rotationPerSecond * UpdateMgr.Inst.deltaTime);
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}
		
		PlayIntroSFX();
		StartEnemyIntro(false);
		
		mVulnerable = true;
		
		shield.gameObject.SetActiveRecursively(false);
		// A random phase and a speed of 9–11 rad/s make each jelly flap out of step, with a period
		// of about 0.57–0.70 s.
		float randomPhase = UnityEngine.Random.Range(0,2*Mathf.PI);
		float wingSpeed = UnityEngine.Random.Range(9.0f, 11.0f);
		while(true)
		{
			float osc = Mathf.Sin(UpdateMgr.Inst.time*wingSpeed + randomPhase);
 			// Each frame restarts from the original rotation, so the ±90 degree swing does not
 			// pile up.
 			tentacle1.localRotation = mOriginalRotation1;
			tentacle1.Rotate(Vector3.right, 0.0f + osc*90.0f);
			
			tentacle2.localRotation = mOriginalRotation2;
			tentacle2.Rotate(Vector3.right, 0.0f + osc*90.0f);
			
			tentacle3.localRotation = mOriginalRotation3;
			tentacle3.Rotate(Vector3.right, 0.0f + osc*90.0f);

			yield return null;
		}
	}
	
	IEnumerator HeadbobLogic()
	{
		while(true)
		{
			// The mouth and body bob ±0.15 units at different rates, so they drift in and out of
			// step.
			mouth.localPosition = new Vector3(0, UnityEngine.Mathf.Sin(UpdateMgr.Inst.time*6)*0.15f, 0);
			body.localPosition = new Vector3(0, UnityEngine.Mathf.Sin(UpdateMgr.Inst.time*8)*0.15f, 0);
			
			if (Options.Inst.graphicSetting != GraphicSetting.Low)
			{
				mouth.localScale = new Vector3(1, UnityEngine.Mathf.Sin(UpdateMgr.Inst.time*7)*0.125f + 1, 1);
				body .localScale = new Vector3(1, UnityEngine.Mathf.Sin(UpdateMgr.Inst.time*9)*0.125f + 1, 1);
			}
			yield return null;
		}
	}
	
	protected IEnumerator IdleLogic()
	{
		float time = 0;
		float randomWait = 0;
		mTargetDistR = 0;
		time = 0;
		randomWait = UnityEngine.Random.Range(0.5f, 2f);
		while(time < randomWait) 
		{
			time += UpdateMgr.Inst.deltaTime;
			yield return null;
		}
		
		while(true)
		{
			// fly up.
			mTargetDistR = 1f;			
			
			time = 0;
			while(time < 0.3f) 
			{
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}
			
			
			time = 0;
			while(time < 0.3f) 
			{
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}
			
			
			// fly down
			mTargetDistR = -1f;
			
			// Sinks until within 0.5 of the floor, then rests 1–3 s.
			while(GetRDistFromFloor() > 0.5f)
			{
				yield return null;
			}

			mTargetDistR = 0f;
			time = 0;
			randomWait = UnityEngine.Random.Range(1f, 3f);
			
			while(time < randomWait) 
			{
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}
		}
	}
	
	
	protected IEnumerator RetreatLogic()
	{
		// Yields each frame doing nothing else, so retreat only keeps the sequence running.
		while(true)
		{
			yield return null;
		}
	}
		
	protected IEnumerator AttackLogic(string attackPattern)
	{
		mTargetDistR = 0;
		
		// Example: an attack 7 s after wake gives a diff of 7, which is over 5, so the jelly takes
		// the exit path.
		float diff = UpdateMgr.Inst.time - mSpawnTime;
		
		// prevent multiple jellies from lingering to forever.
		if(diff > 5.0f)
		{
			AttackPattern pattern = GetAttackPattern("exit");		
			// With no "exit" pattern the jelly is unspawned at once.
			if(pattern == null) 
			{
				SpawnMgr.Inst.Unspawn(this);
				yield break;
			}

			StartAttackPattern(pattern, false, true);
			while(true)
			{			
				float cur = MoveAttackPattern(pattern, 1f);
				
				if(cur < 0) break;
				
				pattern.DBG_Draw(this);
				
				yield return null;
			}

			// Unspawns once the exit pattern reports a negative value.
			SpawnMgr.Inst.Unspawn(this);
		}
		else
		{
			AttackPattern pattern = GetAttackPattern(attackPattern);
			// Falls back to a random pattern. With neither, the attack ends at once.
			if(pattern == null) pattern = GetRandomAttackPattern();
	
			if(pattern == null)
			{
				EndAttack();
				yield break;
			}
			
			StartAttackPattern(pattern, false, true);
	
			float attackInterval = 0;
			
			while(true)
			{			
				float cur = MoveAttackPattern(pattern, 1f);
				mAttackTimer += UpdateMgr.Inst.deltaTime;
				
				
				if(mAttackTimer > attackInterval)
				{
				}
	
				
				if(cur < 0) break;
				
				pattern.DBG_Draw(this);
				
				yield return null;
			}
			
			EndAttackPattern(pattern);
			
			EndAttack();
		}
	}
	
	float mAttackTimer;
	
	IEnumerator UpdateSFX()
	{
		while(true)
		{
			// A 10% chance every 0.25 s plays the sound about once every 2.5 s on average.
			if(UnityEngine.Random.Range(0f, 1f) > .9f)
			{
				PlayDistFromJackSFX("Jelly");
			}
			yield return WaitTimer.Wait(0.25f);
		}
	}
	
	private void PlayDistFromJackSFX(string szSFXName)
	{
		float jack_u = EnemyMgr.Inst.GetJackU();
		
		// Positive diff means the jelly's u is ahead of the jack's u.
		float diff = coords.u - jack_u;
		
		float fFactor = 100.0f;
		
		// Example: a diff of 40 gives (100 − 40) × 0.01 = 0.6 volume. A diff of 100 or more gives
		// 0.
		if(diff < fFactor)
		{
			fFactor -= diff;
			fFactor *= 0.01f;
		}
		else 
		{
			fFactor = 0f;
		}
		
		Jukebox.Inst.PlaySFXLoop(szSFXName, fFactor);
	}
	
	public override void PlayIntroSFX()
	{
		// Uses the same "Jelly" sound as the loop, at full volume.
		Jukebox.Inst.PlaySFX("Jelly", 1.0f);
	}
}
