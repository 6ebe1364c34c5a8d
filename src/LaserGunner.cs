/*
 * Runs an Enemy subclass that opens up, hops vertically while idle, and fires lasers while it
 * follows attack patterns. OnWake fills only the behaviour slots that are still empty and places
 * the object near mJack's v coordinate. It then starts two real-time sequences: OpenUpLogic, which
 * turns the head a quarter turn before the intro and only then sets mVulnerable, and HeadbobLogic,
 * which animates the body with no end.
 */
using UnityEngine;
using System.Collections;

public class LaserGunner : Enemy
{
	public Transform headjoint;
	public Transform body;
	public Vector3 GunOffset;

	private ParametricCoords mGunOffset;

	public float spinTime = 0.25f, bounceTime = 0.25f;
	private float mAngleSpeed;
	private float mAttackTimer;
    private Quaternion mOriginalRotation;

	protected override void OnWake(bool firstTime)
	{
		if(mDefault == null)
			mDefault = DoDefaultSequence;

		if(mRetreat == null)
			mRetreat = RetreatLogic;

		if(mCustom == null)
			mCustom = DoCustomIntroSequence;

		if(mIdle == null)
			mIdle = IdleLogic;

		if(mAttack == null)
			mAttack = AttackLogic;

		base.OnWake(firstTime);

		if(firstTime)
		{
			CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
            // The head's rest rotation is captured only once. Later wakes restore it, so a reused
            // instance does not start already turned from its previous spin.
            mOriginalRotation = headjoint.localRotation;
		}
		else
        {
            headjoint.localRotation = mOriginalRotation;
        }

		mGunOffset = ParametricCoords.FromVRU(GunOffset);

		mAngleSpeed = Random.Range(-0.4f, 0.4f);
		mAttackTimer = 0f;

		// The start v is offset from mJack's by minus half the random angle speed. With
		// mAngleSpeed 0.4 it starts 0.2 below, so the offset stays within ±0.2.
		v = -mAngleSpeed * 0.5f + mJack.ParametricTransform.v;

		SnapToGround();
		ApplyToTransform();

		// The enemy stays invulnerable until OpenUpLogic reaches its end.
		mVulnerable = false;
		UpdateMgr.Inst.StartSequence(this, OpenUpLogic(), SequenceType.RealTime);
		UpdateMgr.Inst.StartSequence(this, HeadbobLogic(), SequenceType.RealTime);
		
	}

	private IEnumerator OpenUpLogic()
	{
		float time = 0f;
		while(time < 6f)
		{
			time += UpdateMgr.Inst.deltaTime;
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}

        headjoint.localRotation = mOriginalRotation;

		float rotationPerSecond = 90f / spinTime;
		if(Random.value < 0.5f)
			rotationPerSecond = -rotationPerSecond;

		time = 0f;
		while(time < spinTime)
		{
            headjoint.Rotate(Vector3.up, rotationPerSecond * UpdateMgr.Inst.deltaTime);
			yield return null;
            time += UpdateMgr.Inst.deltaTime;
		}

        // Resetting the head and then applying an exact 90° discards wherever the per-frame steps
        // left it, so it ends a quarter turn from rest.
        headjoint.localRotation = mOriginalRotation;
        headjoint.Rotate(Vector3.up, 90f);

		StartEnemyIntro();

		mVulnerable = true;
	}

	private IEnumerator HeadbobLogic()
	{
		while(true)
		{
			// The body bobs ±0.1 units on a sine of UpdateMgr time. Unless graphics are set to
			// Low, its height scale also swings between 0.875 and 1.125.
			body.localPosition = new Vector3(0f, Mathf.Sin(UpdateMgr.Inst.time * 7f) * 0.1f, 0f);

			if(Options.Inst.graphicSetting != GraphicSetting.Low)
			{
				body.localScale = new Vector3(1f, Mathf.Sin(UpdateMgr.Inst.time * 8f) * 0.125f + 1f, 1f);
			}
			yield return null;
		}
	}

	protected IEnumerator IdleLogic()
	{
		float time = 0f;
		float randomWait = 0f;

		mTargetDistR = 0f;
		time = 0f;
		randomWait = Random.Range(0.5f, 2f);
		while(time < randomWait)
		{
			time += UpdateMgr.Inst.deltaTime;
			yield return null;
		}

		// Each cycle raises mTargetDistR to 5 until the enemy is 1 unit off the floor, holds it at
		// 1 through two 0.3 s waits, drops it to -1 until the enemy is within 0.5 of the floor,
		// then rests at 0 for 1 to 3 s.
		while(true)
		{
			mTargetDistR = 5f;
			while(GetRDistFromFloor() < 1f)
				yield return null;

			mTargetDistR = 1f;
			time = 0;
			while(time < 0.3f)
			{
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}

			time = 0f;
			while(time < 0.3f)
			{
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}

			mTargetDistR = -1f;
			while(GetRDistFromFloor() > 0.5f)
				yield return null;

			mTargetDistR = 0f;
			time = 0f;
			randomWait = Random.Range(1f, 3f);
			while(time < randomWait)
			{
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}
		}
	}

	protected IEnumerator RetreatLogic()
	{
		while(true)
		{
			yield return null;
		}
	}

	protected IEnumerator AttackLogic(string attackPattern)
	{
		mTargetDistR = 0f;

		// A named pattern is used first, then a random one. If both fail, the attack ends at once.
		AttackPattern pattern = GetAttackPattern(attackPattern);
		if(pattern == null)
			pattern = GetRandomAttackPattern();

		if(pattern == null)
		{
			EndAttack();
			yield break;
		}
		StartAttackPattern(pattern, false, true);

		float shootWaitTime = 0f;
		float cur = float.MaxValue;
		while(true)
		{
			// While frozen, neither the pattern nor the shot timer advances.
			if(!mIsFreezed)
			{
				cur = MoveAttackPattern(pattern, 1f);

				mAttackTimer += UpdateMgr.Inst.deltaTime;
				// The wait starts at 0 so the first shot fires on the first unfrozen frame; after
				// that, one shot every 0.5 s.
				if(mAttackTimer > shootWaitTime)
				{
					Shoot(0, ref mGunOffset, false);
					Jukebox.Inst.PlaySFX("Laser");
					mAttackTimer = 0f;
					shootWaitTime = 0.5f;
				}

				// A negative value from MoveAttackPattern ends both the pattern and the attack.
				// Otherwise the pattern's debug drawing runs.
				if(cur < 0f)
				{
					EndAttackPattern(pattern);
					EndAttack();
					yield break;
				}
				else
				{
					pattern.DBG_Draw(this);
				}
			}
			yield return null;
		}
	}
}
