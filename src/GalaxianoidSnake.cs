/*
 * Runs a bobbing enemy that is invulnerable from wake until its idle or attack logic starts.
 * Attacks follow a pattern and fire only once the pattern value passes 0.45, with random 0.2–0.7 s
 * gaps. The enemy unspawns after an "exit" or "dragon…" pattern. Retreat fires once a second. The
 * OnShoot override plays the sound for every shot, so the firing paths only call Shoot.
 */
using System;
using System.Collections;
using UnityEngine;

public class GalaxianoidSnake : Enemy
{
	public float spinTime = 0.25f;
	public float bounceTime = 0.25f;
	
	float mAngleSpeed = 0;
	
	public Transform body;
	public Transform gunOffset;
	
	/// <summary>
	/// Gun offset rebuilt on each wake from the gunOffset transform.
	/// </summary>
	ParametricCoords mGunOffset;
	
	public string SfxJukeboxId;
	
	Quaternion mOriginalRotationLeft;
	Quaternion mOriginalRotationRight;
	Quaternion mOriginalRotationUp;
	Quaternion mOriginalRotationDown;
	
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
		}
		
		mGunOffset = GetParametricOffsetFromTransform(gunOffset, true);
		mAngleSpeed = UnityEngine.Random.Range(-0.4f,0.4f);
		mAttackTimer = 0;
		
		// mAngleSpeed lies in -0.4..0.4, so v starts within ±0.2 of the jack's v.
		v = -mAngleSpeed*0.5f + mJack.ParametricTransform.v;
		
		SnapToGround();
		ApplyToTransform();

        // Stays off until IdleLogic or AttackLogic sets it true.
        mVulnerable = false;
		
		if(body != null)
		{
			UpdateMgr.Inst.StartSequence(this, HeadbobLogic(), SequenceType.Normal, false);
		}
	}
	
	protected override void OnSleep()
	{
		base.OnSleep();
	}
	
	
	
	IEnumerator HeadbobLogic()
	{
		while(true)
		{
			// Bobs ±0.15 units.
			body.localPosition = new Vector3(0, Mathf.Sin(UpdateMgr.Inst.time*7)*0.15f, 0);
			
			if (Options.Inst.graphicSetting != GraphicSetting.Low) 
			{
				// Height scale swings between 0.875 and 1.125. It is skipped on the Low graphic
				// setting, which leaves the last scale in place.
				body.localScale = new Vector3(1, Mathf.Sin(UpdateMgr.Inst.time*8)*0.125f + 1, 1);
			}
			yield return null;
		}
	}
	
	protected IEnumerator IdleLogic()
	{
        // Vulnerability begins when idle starts, since OnWake always clears it.
        mVulnerable = true;
		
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
			// Rises until it is a full unit off the floor, then slows, pauses 0.6 s in two 0.3 s
			// waits, and sinks.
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
			
			time = 0;
			while(time < 0.3f) 
			{
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}
			
			// fly down
			mTargetDistR = -1f;
			
			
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
	
	float mAttackTimer;
	protected IEnumerator RetreatLogic()
	{
		float time = 0;
		while(true)
		{
			if(time > 1f)
			{
				// Fires about once per second. The frame that fires does not add deltaTime, so the
				// count restarts on the next frame.
				Shoot(0, ref mGunOffset);
				time = 0;
			}
			else
			{
				time += UpdateMgr.Inst.deltaTime;
			}
			
			yield return null;
		}
	}
	
	protected override void OnShoot()
	{
		base.OnShoot();
		
		// Runs after the base shot handling, so each shot plays SfxJukeboxId at full volume.
		Jukebox.Inst.PlaySFX(SfxJukeboxId, 1.0f);
	}
	
	void SpreadShoot(int numBulletsToSpawn, float speed, int bulletId = 0)
	{
       
        for (int i = 0; i < numBulletsToSpawn; ++i)
        {
            // Index i is rescaled from 0..n-1 onto -1..1. The result times speed replaces only the
            // bullet's x velocity.
            float spread = MathUtil.Rescale(i, 0.0f, numBulletsToSpawn - 1, -1.0f, 1.0f);

            // The third argument is true here, unlike other Shoot calls. Bullets that are not a
            // MovingBullet keep their velocity.
            BulletParam param = Shoot(bulletId, ref mGunOffset, true);
            MovingBullet bullet = param.GetBullet() as MovingBullet;

            if (bullet != null)
            {
                bullet.mCurVelocity = new Vector3(spread * speed, bullet.mCurVelocity.y, bullet.mCurVelocity.z);
            }
        }
	}
	
	protected IEnumerator AttackLogic(string attackPattern)
	{
        mVulnerable = true;
		mTargetDistR = 0;
		
		AttackPattern pattern = GetAttackPattern(attackPattern);
		if(pattern == null) pattern = GetRandomAttackPattern();

		if(pattern == null)
		{
			EndAttack();
			yield break;
		}
		
		StartAttackPattern(pattern, true, true);

		// Starts at 0, so the first shot comes as soon as the pattern value passes 0.45.
		float attackInterval = 0;
		
		while(true)
		{			
			float cur = MoveAttackPattern(pattern, 1f);
			mAttackTimer += UpdateMgr.Inst.deltaTime;
			
			
			// Example: after a shot the next gap is drawn from 0.2–0.7 s, say 0.4. Frames with the
			// value at or below 0.45 never fire, whatever the timer.
			if(cur > 0.45f && mAttackTimer > attackInterval)
			{			
				Shoot(0, ref mGunOffset);
				mAttackTimer = 0;
				attackInterval = UnityEngine.Random.Range(0.2f, 0.7f);
			}

			
			if(cur < 0) break;
			
			pattern.DBG_Draw(this);
			
			yield return null;
		}
		
		EndAttackPattern(pattern);
		
		EndAttack();
		
		// Only "exit" and names starting with "dragon" remove the enemy once the pattern has
		// ended.
		if(attackPattern == "exit" || attackPattern.StartsWith("dragon"))
		{
			SpawnMgr.Inst.Unspawn(this);
		}
		
		
	}
}
