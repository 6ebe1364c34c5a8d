/*
 * Runs a flying enemy that wakes shielded and invulnerable unless startsVulnerable is set and no
 * intro is playing. OpenUpLogic waits about 6 seconds, turns the head a quarter turn, starts the
 * enemy intro, drops the shield and fires once. The behaviour delegates then drive it: idle rises,
 * fires near the top and sinks; attack follows a pattern and fires every 0.5 s; retreat fires
 * every 0.7 s. Every shot goes through MyShoot, which fires bullet 0, emits sparks and plays a
 * sound.
 */
using UnityEngine;
using System;
using System.Collections;

public class Galaxianoid : Enemy
{
	public float spinTime = 0.25f;
	
	/// <summary>
	/// Random value in -0.4..0.4 drawn on each wake; its negated half offsets this enemy's v from
	/// the jack's.
	/// </summary>
	float mAngleSpeed = 0;
	
	public Transform headjoint;
	public Transform shield;
	
	public Transform body;

	public Vector3 GunOffset;
	
	public ParticleEmitter sparkParticles;
	
	public string SfxJukeboxId;
	
	public bool startsVulnerable = false;

	EmitterProxy sparkParticlesProxy;

    /// <summary>
    /// Parametric form of GunOffset, rebuilt on every wake and passed by ref to each Shoot call.
    /// </summary>
    ParametricCoords mGunOffset;

	/// <summary>
	/// Head rotation captured on the first wake. Later wakes and the intro spin reset the head to
	/// it.
	/// </summary>
	Quaternion mOriginalRotation;
	
	protected override void OnWake(bool firstTime)
	{
		// Each delegate is filled only while still null, so a value already assigned is kept. All
		// are in place before base.OnWake runs.
		if(mDefault == null) mDefault = DoDefaultSequence;
		if(mRetreat == null) mRetreat = RetreatLogic;
		if(mCustom == null) mCustom = DoCustomIntroSequence;
		
		if(mIdle == null) mIdle = IdleLogic;
		if(mAttack == null) mAttack = AttackLogic;
		
		base.OnWake(firstTime);
		
		if(firstTime)
		{
			// Callbacks are registered once per object, not on every wake.
			CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
			
			if(headjoint != null)
			{
				mOriginalRotation = headjoint.localRotation;
			}
		}
		else
		{
			// A later wake restores the head, because the previous intro left it turned 90
			// degrees.
			if(headjoint != null)
			{
				headjoint.localRotation = mOriginalRotation;
			}
		}

        mGunOffset = ParametricCoords.FromVRU(GunOffset);
		
		mAngleSpeed = UnityEngine.Random.Range(-0.4f,0.4f);
		mAttackTimer = 0;
		
		// Example: mAngleSpeed 0.3 puts v at the jack's v minus 0.15, so wakes spread within ±0.2
		// of it.
		v = -mAngleSpeed*0.5f + mJack.ParametricTransform.v;
		
		SnapToGround();
		ApplyToTransform();

        // An enemy that starts vulnerable still becomes vulnerable only after OpenUpLogic when an
        // intro is active.
        mVulnerable = startsVulnerable && !enemyIntro;
		
		UpdateMgr.Inst.StartSequence(this, OpenUpLogic(), SequenceType.Normal, false);
		
		// The bob runs only when a body transform is assigned.
		if(body != null)
		{
			UpdateMgr.Inst.StartSequence(this, HeadbobLogic(), SequenceType.Normal, false);
		}
	}
	
	IEnumerator OpenUpLogic()
	{
        // temporary 'hack' to force galaxanoid's head to high LOD
        LodFX headLOD = SceneHelper.SearchUpwardsFor<LodFX>(headjoint);
        if (headLOD != null)
        {
            headLOD.ForceHighestLOD(true);
        }
		
		// wait up to 6 seconds to intro.
		float time = 0;
		while(time < 6f)
		{
			time += UpdateMgr.Inst.deltaTime;
			yield return null;
		}
		
		if(headjoint != null)
		{
			headjoint.localRotation = mOriginalRotation;
			
			// Example: spinTime 0.25 gives 360 degrees per second, about 90 degrees over the spin.
			// The sign is then flipped at random.
			float rotationPerSecond = 90.0f / spinTime;
			
			if (UnityEngine.Random.value < 0.5f)
			{
				rotationPerSecond = -rotationPerSecond; 
			}
			
			time = 0;
			while(time < spinTime)
			{
                headjoint.Rotate(Vector3.up, rotationPerSecond * UpdateMgr.Inst.deltaTime);
				yield return null;
				time += UpdateMgr.Inst.deltaTime;
			}
			
			// Rotation is snapped to exactly original plus 90, because frame steps rarely add up
			// to 90.
			headjoint.localRotation = mOriginalRotation;
			headjoint.Rotate(Vector3.up, 90.0f);
		}
		else
		{
			time = 0;
			while(time < spinTime)
			{
				yield return null;
				time += UpdateMgr.Inst.deltaTime;
			}
		}
		
        if (headLOD != null)
        {
            headLOD.ForceHighestLOD(false);
        }

		// Vulnerability, shield removal and the first shot all follow the intro start, in that
		// order.
		StartEnemyIntro(false);
		
		mVulnerable = true;
        if(shield) shield.gameObject.SetActiveRecursively(false);
		
		// The opening shot waits until the enemy is no longer frozen.
		while(mIsFreezed)
		{
			yield return null;
		}
		
		MyShoot();
	}
	
	IEnumerator HeadbobLogic()
	{
		while(true)
		{
			// The body bobs ±0.08 units, one cycle about every 0.9 s (2π/7).
			body.localPosition = new Vector3(0, Mathf.Sin(UpdateMgr.Inst.time*7)*0.08f, 0);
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
			mTargetDistR = 5f;
			// Waits until the enemy is actually 1 unit off the floor, not for a fixed time.
			while(GetRDistFromFloor() < 1f)
			{
				yield return null;
			}

			// stop flying up.
			mTargetDistR = 1f;
			time = 0;
			while(time < 0.3f) 
			{
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}
			
			MyShoot();
			
			time = 0;
			while(time < 0.3f) 
			{
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}
			
			// fly down
			mTargetDistR = -1f;
			
			
			// Sinks until within 0.5 of the floor, then holds and rests for a random 1–3 s.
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
	
	/// <summary>
	/// Timer shared by RetreatLogic and AttackLogic. It is reset on wake, so the first shot in
	/// either comes after its interval.
	/// </summary>
	float mAttackTimer;
	protected IEnumerator RetreatLogic()
	{
		
		while(true)
		{
			mAttackTimer += UpdateMgr.Inst.deltaTime;
			
			if(mAttackTimer > 0.7f)
			{
				MyShoot();
				mAttackTimer = 0;
			}
			
			yield return null;
		}
	}
	
	protected IEnumerator AttackLogic(string attackPattern)
	{
		// Ends at once while the enemy is still invulnerable, so no attack runs before the intro
		// has opened it.
		if (!mVulnerable)
		{
			EndAttack();
			yield break;
		}
		
		mTargetDistR = 0;
		
		AttackPattern pattern = GetAttackPattern(attackPattern);
		// Falls back to a random pattern when the name is not found. It ends only when neither
		// exists.
		if(pattern == null) pattern = GetRandomAttackPattern();

		if(pattern == null)
		{
			EndAttack();
			yield break;
		}
		
		StartAttackPattern(pattern, false, true);
		
		while(true)
		{
			// While frozen, neither the pattern nor the shot timer advances.
			if(mIsFreezed)
			{
				yield return null;
				continue;
			}
			float cur = MoveAttackPattern(pattern, 1f);
			
			mAttackTimer += UpdateMgr.Inst.deltaTime;
			
			if(mAttackTimer > 0.5f)
			{
				MyShoot();
				mAttackTimer = 0;
				
			}

			// The shot check comes before this exit, so the pattern's last frame can still fire.
			if(cur < 0) break;
			
			pattern.DBG_Draw(this);
			
			yield return null;
		}
		
		EndAttackPattern(pattern);
		
		EndAttack();
	}

	private void MyShoot()
	{
        Shoot(0, ref mGunOffset);

        if (sparkParticles != null)
            BatchManager.Inst.EmitThroughProxy(sparkParticles, 64, ref sparkParticlesProxy);
		
		Jukebox.Inst.PlaySFX(SfxJukeboxId, 1.0f);
	}
}
