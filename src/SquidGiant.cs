/*
 * Runs a boss fight as one long coroutine. The boss starts hidden, appears through a suit-up
 * sequence with a smaller squid (or skips it when skipMini is set), and runs an intro. It then
 * plays three rounds: it hovers ahead of the player firing seekers, spins while firing orbs,
 * exposes its weak points for a while, and fires ink. Each post-collision update re-derives
 * collision offsets and muzzle positions from animated transforms. mResetCount records the current
 * round and maps weak-point health onto a third of the energy bar. After the last round the boss
 * breaks apart, drops an item and unspawns itself.
 */
using UnityEngine;
using System.Collections;

public class SquidGiant : Enemy {

	/// <summary>
	/// ShootOrbs indexes this array with the shooting-point index, so it needs at least as many
	/// entries as shootingPoints.
	/// </summary>
	public WeakPoint[] weakPoints;
	/// <summary>
	/// Paired by index with boxingCollisions; PostCollisionUpdate reads one target per collision
	/// body.
	/// </summary>
	public Transform[] boxingTargets;
	public CollisionBody[] boxingCollisions;
	public Transform[] shootingPoints;

	public Transform explosionPoint;
	public ParametricTransform dropItemDeathPrefab;

	[System.NonSerialized]
	public bool skipMini;
	private SquidMini mMini;
	private Transform mMiniRotor;

	private SquidGiantFX mFX;

	private MeshRenderer[] mRenderers;
	private CollisionBody mMainBody;

	private CoroutineHandle mBoxLeft, mBoxRight;
	/// <summary>
	/// Reallocated on first wake to match shootingPoints and refreshed every post-collision update
	/// as offsets relative to the boss.
	/// </summary>
	public ParametricCoords[] mShootingOffsets;

	private PartsFX mPartsFX;
	/// <summary>
	/// -1 before the fight, so the energy bar reads 0. It is 0 during round one, and each
	/// ResetWeakPoints call raises it by one.
	/// </summary>
	private int mResetCount;

	/// <summary>
	/// Distance in u ahead of the player that the boss holds while fighting.
	/// </summary>
	private float minDistFromJack = 20;

	private float spawnDistFromJack = 100;

	const string missedSound = "Hit";
	const string hitSound = "EnemyExplode1";
	const string explosionSound = "EnemyExplode2";

	/// <summary>
	/// A one-second cooldown per point: a hit within 1s of the last accepted one returns false and
	/// shows nothing. For example, hits at 10.0, 10.8 and 11.1 give true, false and true.
	/// </summary>
	private bool OnWeakPointHit(WeakPoint point)
	{
		if (UpdateMgr.Inst.time - point.mLastTimeHit > 1)
		{
			mFX.PlayHitReaction();

			ExplosionHelper.Show(EnemyMgr.Inst.simpleExplosionPoofPrefab,
								point.target.position, 
			                     point.target.rotation,
			                     hitSound);
			
			point.mLastTimeHit = UpdateMgr.Inst.time;

			DamageFlash();

			return true;
		}

		return false;
	}

	/// <summary>
	/// Shares mLastTimeHit with OnWeakPointHit, so a break within a second of an accepted hit gets
	/// no reaction either.
	/// </summary>
	private bool OnWeakPointBreak(WeakPoint point)
	{
		if (UpdateMgr.Inst.time - point.mLastTimeHit > 1)
		{
			mFX.PlayHitReaction();

			ExplosionHelper.Show(EnemyMgr.Inst.impactPrefab,
								point.target.position, 
			                     point.target.rotation,
			                     hitSound);
			
			point.mLastTimeHit = UpdateMgr.Inst.time;


			DamageFlash();

			return true;
		}

		return false;
	
	}

	/// <summary>
	/// The main body only shows a clank at the bullet's position; weak points are what take damage.
	/// </summary>
	private void OnMainCollision(CollisionBody other, CollisionBody self)
	{
		if (other.layer == CollisionLayer.PlayerBullet)
		{
			ExplosionHelper.Show(EnemyMgr.Inst.clankPrefab,
								other.parametricTransform.target.position, 
			                    other.parametricTransform.target.rotation,
			                    missedSound);
		}
	}


	/// <summary>
	/// The behaviour delegates are filled only while null, so they are set once and kept across
	/// later wakes.
	/// </summary>
	protected override void OnWake (bool firstTime )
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
		
	
		base.OnWake (firstTime);


		// Component lookups and collision callback setup happen on the first wake only; later
		// wakes reuse them.
		if (firstTime)
		{
			mRenderers = GetComponentsInChildren<MeshRenderer>();
			mFX = GetComponent<SquidGiantFX>();
			mMainBody = GetComponent<CollisionBody>();
			CollisionBody.SetupCallbacks(mMainBody, OnMainCollision, null);

			mShootingOffsets = new ParametricCoords[shootingPoints.Length];

			mPartsFX = GetComponent<PartsFX>();
			mPartsFX.Initialize();

		}

		// Keeps the energy bar at 0 until AttackLogic starts the first round.
		mResetCount = -1;
		mFX.Initialize(firstTime);

		for(int i = 0; i < weakPoints.Length; ++i)
		{
			weakPoints[i].Initialize(firstTime, this, OnWeakPointHit, OnWeakPointBreak, true);
		}
		// Initialize leaves the points hittable; they stay off until a round exposes them.
		EnableWeakPoints(false);

		// The boss stays invisible until DoSuitUp or the skipMini branch of AttackLogic turns
		// rendering back on.
		EnableRendering(false);
		// Subscribed on every wake and removed in OnSleep, so there is one subscription per awake
		// period.
		UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;

		// Spawns on the tube's center line, spawnDistFromJack ahead of the player, and writes
		// those coordinates to the transform.
		r = 0;
		u = mEnemyMgr.GetJackU() + spawnDistFromJack;

		mSnapToCenter = true;

		ApplyToTransform();

		mFX.ShowWeakPoints(true);
		mBoxLeft = null;
		mBoxRight = null;

		// Cleared on every wake, so any request to skip the mini squid must be made after waking
		// for AttackLogic to see it.
		skipMini = false;

	}
	
	protected override void OnSleep ()
	{
		base.OnSleep ();

		UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;
		mFX.Uninitialize();
		mPartsFX.Reset();
	}

	void LateUpdate()
	{
		for(int i = 0; i < weakPoints.Length; ++i)
		{
			weakPoints[i].LateUpdate();
		}
	}

	/// <summary>
	/// Raising mResetCount moves GetDisplayHP down one band of the energy bar.
	/// </summary>
	private void ResetWeakPoints(int round)
	{
		mResetCount++;
		for(int i = 0; i < weakPoints.Length; ++i)
		{
			weakPoints[i].Reset(round);
		}	
	}
	 
	/// <summary>
	/// When enabling, dead points stay on the Disabled layer so they cannot be hit again.
	/// </summary>
	private void EnableWeakPoints(bool enabled)
	{
				     
		for(int i = 0; i < weakPoints.Length; ++i)
		{
			if(enabled)
			{
				if(weakPoints[i].IsDead())
					weakPoints[i].collision.layer = CollisionLayer.Disabled;
				else
					weakPoints[i].collision.layer = CollisionLayer.Enemy;
			
			}
			else
			{
				weakPoints[i].collision.layer = CollisionLayer.Disabled;
			}
		}	
	}
	
	/// <summary>
	/// True only when every weak point is dead.
	/// </summary>
	private bool IsDead()
	{
		for(int i = 0; i < weakPoints.Length; ++i)
		{
			if(!weakPoints[i].IsDead())
				return false;
		}
		
		return true;
	}

	/// <summary>
	/// Collision offsets are packed as (v, r, u), taken from each target transform relative to the
	/// boss, so the collisions follow the animation.
	/// </summary>
	private void PostCollisionUpdate()
	{
		for(int i = 0; i < weakPoints.Length; ++i)
		{
			ParametricCoords relativePos = GetParametricOffsetFromTransform(weakPoints[i].target, true);
			weakPoints[i].collision.offset = new Vector3(relativePos.v, relativePos.r, relativePos.u);
		}

		for(int i = 0; i < boxingCollisions.Length; ++i)
		{
			ParametricCoords relativePos = GetParametricOffsetFromTransform(boxingTargets[i], true);
			boxingCollisions[i].offset = new Vector3(relativePos.v, relativePos.r, relativePos.u);
		}

		for(int i = 0; i < mShootingOffsets.Length; ++i)
		{
			mShootingOffsets[i] = GetParametricOffsetFromTransform(shootingPoints[i], true);
		}
	}

	public void SetMiniRotor(SquidMini mini, Transform miniRotor)
	{
		mMini = mini;
		mMiniRotor = miniRotor;
	}

	private void EnableRendering(bool enable)
	{
		for(int i = 0; i < mRenderers.Length; ++i)
			mRenderers[i].enabled = enable;
	}


	/// <summary>
	/// Each phase steps a StayInFrontOfJack pause one frame per yield. The pause both times the
	/// phase and keeps the boss positioned.
	/// </summary>
	private IEnumerator DoSuitUp()
	{
		{
			IEnumerator pause = StayInFrontOfJack(spawnDistFromJack, 0.2f);
			while(pause.MoveNext()) yield return null;
		}

		mFX.ShowWeakPoints(true);
		EnableRendering(true);


		{
			// This wait ends as soon as SetMiniRotor supplies a rotor.
			IEnumerator pause = StayInFrontOfJack(30, 1000000);
			while(pause.MoveNext() && mMiniRotor == null) yield return null;
		}

		Quaternion curRot = mMiniRotor.localRotation;
		
		{
			IEnumerator pause = StayInFrontOfJack(30, 0.5f);
			while(pause.MoveNext())
			{
				curRot = Ease.Towards(curRot, Quaternion.identity, 0.9999f);
				mMiniRotor.localRotation = curRot;
				yield return null;
			}
		}

		// The mini's offset from the boss, with v wrapped to the nearest side. The next phases
		// ease this offset to zero, then toward r 2, then after PlayIntro toward u 2 and r 4,
		// placing the mini on the boss.
		float diffU = mMini.coords.u - u;
		float diffV = MathUtil.DiffWrappedPlusMinusHalf(mMini.coords.v, v);
		float diffR = mMini.coords.r - r;

		
		{
			IEnumerator pause = StayInFrontOfJack(30, 1.0f);
			while(pause.MoveNext())
			{
				diffU = Ease.Towards(diffU, 0, 0.3f);
				diffV = Ease.Towards(diffV, 0, 0.99f);
				diffR = Ease.Towards(diffR, 0, 0.9f);

				curRot = Ease.Towards(curRot, Quaternion.identity, 0.99f);
				mMiniRotor.localRotation = curRot;
				ParametricCoords newPos = new ParametricCoords(diffU + u, diffV + v, diffR + r);
				mMiniRotor.position = newPos.GetWorldPosition(spline);

				yield return null;
			}
		}
		

		{
			IEnumerator pause = StayInFrontOfJack(30, 0.8f);
			while(pause.MoveNext())
			{
				diffU = Ease.Towards(diffU, 0, 0.5f);
				diffV = Ease.Towards(diffV, 0, 0.99f);
				diffR = Ease.Towards(diffR, 2, 0.9f);
				
				ParametricCoords newPos = new ParametricCoords(diffU + u, diffV + v, diffR + r);
				
				mMiniRotor.position = newPos.GetWorldPosition(spline);
				yield return null;
			}
		}

		mMini.PlayIntro();
		
		{
			IEnumerator pause = StayInFrontOfJack(30, 0.5f);
			while(pause.MoveNext())
			{
				diffU = Ease.Towards(diffU, 2, 0.5f);
				diffV = Ease.Towards(diffV, 0, 0.99f);
				diffR = Ease.Towards(diffR, 4, 0.9f);
				
				ParametricCoords newPos = new ParametricCoords(diffU + u, diffV + v, diffR + r);
				
				mMiniRotor.position = newPos.GetWorldPosition(spline);
				yield return null;
			}
		}

		mFX.Play(SquidGiantFX.Name.SuitUp);
		Jukebox.Inst.PlaySFX("SquidBossSuitUp");

		{
			IEnumerator pause = StayInFrontOfJack(30, 2.0f);
			while(pause.MoveNext())
			{
				diffU = Ease.Towards(diffU, 2, 0.5f);
				diffV = Ease.Towards(diffV, 0, 0.99f);
				diffR = Ease.Towards(diffR, 4, 0.9f);
				
				ParametricCoords newPos = new ParametricCoords(diffU + u, diffV + v, diffR + r);
				
				mMiniRotor.position = newPos.GetWorldPosition(spline);
				yield return null;
			}
		}

		// Once suited up, the mini squid is flagged to die.
		mMini.die = true;

		{
			IEnumerator pause = StayInFrontOfJack(minDistFromJack, 1.0f);
			Jukebox.Inst.PlaySFX("SquidBossIntro");
			while(pause.MoveNext())
			{
				yield return null;
			}
		}

		StartEnemyIntro(true);
		mFX.Play(SquidGiantFX.Name.Idle);
	}

	/// <summary>
	/// A negative pauseTime makes this run forever; DoRound drives it that way. targetV picks a
	/// sideways arc offset of -16 to 16 world units and divides by the circumference to get v. For
	/// example, at radius 10 an offset of 16 becomes about 0.255 in v.
	/// </summary>
	IEnumerator Stay(float pauseTime=-1, float speed=1f)
	{
		ParametricCoords pos = new ParametricCoords();
		float timer = 0;
		float boxTimer = 0;
		float shiver = 0;
		float uDist = GetUDistFromJack();
		float targetV = Random.Range(-16.0f, 16.0f) / (GetCurrentTubeRadius() * Mathf.PI * 2) + mJack.v;
		while(timer < pauseTime || pauseTime < 0)
		{
			pos = mJack.ParametricTransform.coords;
			pos.r = GetCurrentTubeRadius();
			pos.v = targetV;
			pos.u += minDistFromJack;
			MoveToPosition(ref pos, speed);

			// A new sideways target is picked after 5 seconds spent in the distance band.
			if(shiver > 5)
			{
				targetV = Random.Range(-16.0f, 16.0f) / (GetCurrentTubeRadius() * Mathf.PI * 2) + mJack.v;
				shiver = 0;
				Jukebox.Inst.PlaySFXLoop("SquidBossSuperTwister");
			}
			
			uDist = GetUDistFromJack();
			// Timers only advance while the boss sits within the band from minDistFromJack to
			// minDistFromJack + 4 ahead of the player. Outside that band the outer loop keeps
			// moving it back into place, a frame at a time.
			while(uDist >= minDistFromJack-0.01f && uDist <= minDistFromJack+4f && (timer < pauseTime || pauseTime < 0))
			{
				float diff = UpdateMgr.Inst.deltaTime;
				timer += diff;
				shiver += diff;
				boxTimer += diff;

				// Every 2.5s in the band, the v gap is turned into arc length. A gap of 8 to 15
				// units on either side throws a punch on that side. The timer resets only when the
				// punch actually starts, so a busy arm means a retry next frame.
				if(boxTimer > 2.5f)
				{
					float arcGap = GetVDistFromJack() * GetCurrentTubeRadius() * Mathf.PI * 2;

					if(-15 < arcGap && arcGap < -8)
					{
						if(Box(false))
							boxTimer = 0;
					}
					else if(8 < arcGap && arcGap < 15)
					{
						if(Box(true))
							boxTimer = 0;
					}

				}

				uDist = GetUDistFromJack();
				yield return null;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Allows at most one punch per side; the handle is cleared when _Box finishes. Returns false
	/// while that side is busy.
	/// </summary>
	bool Box(bool isLeft)
	{
		if(isLeft)
		{
			if(mBoxLeft == null)
			{
				mBoxLeft = UpdateMgr.Inst.StartSequence(this, _Box(isLeft), SequenceType.Normal);
				return true;
			}
		}
		else if(mBoxRight == null)
		{
			mBoxRight = UpdateMgr.Inst.StartSequence(this, _Box(isLeft), SequenceType.Normal);
			return true;
		}

		return false;
	}

	/// <summary>
	/// The swing slows to a stop over 0.6s and holds for 0.1s. It then ramps back to full speed
	/// over 0.4s and runs another 0.4s, about 1.5s before the side is freed.
	/// </summary>
	IEnumerator _Box(bool isLeft)
	{
		mFX.PlayBoxing(isLeft);

		float time = 0;
		float scale = 1;
		while(time < 0.6f)
		{
			scale = 1-(time/0.6f);
			mFX.SlomoBoxing(isLeft, scale);
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}
		mFX.SlomoBoxing(isLeft, 0);

		time = 0;
		while(time < 0.1f)
		{
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}


		Jukebox.Inst.PlaySFXLoop("SquidBossSuperTwister");

		time = 0;
		while(time < 0.4f)
		{
			scale =time/0.4f;
			mFX.SlomoBoxing(isLeft, scale);
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}
		mFX.SlomoBoxing(isLeft, 1);
		time = 0;
		while(time < 0.4f)
		{
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}

		if(isLeft)
			mBoxLeft = null;
		else
			mBoxRight = null;
	}

	BulletParam ShootSeeker(int index)
	{
		// The seeker spawns 5 ahead in u and 5 further inward in r from the muzzle.
		ParametricCoords pos = mShootingOffsets[index];
		pos.u += 5;
		pos.r -= 5;

		return Shoot(0, ref pos);
	}

	void ShootSeekers()
	{
		Jukebox.Inst.PlaySFX("SquidBossIdle");
		for(int i = 0; i < mShootingOffsets.Length; ++i)
			ShootSeeker(i);
	}

	void ShootOrbs()
	{
		for(int i = 0; i < mShootingOffsets.Length; ++i)
		{
			// A destroyed weak point silences the orb gun with the same index.
			if(!weakPoints[i].IsDead())
			{
				ParametricCoords pos = mShootingOffsets[i];
				pos.u -= 2;
				Shoot(1, ref pos);
			}
		}

	}

	IEnumerator _ShootInk()
	{
		mFX.Play(SquidGiantFX.Name.Ink);
		Jukebox.Inst.PlaySFX("SquidBossSplat1");
		float time = 0;
		while(time < 0.5f)
		{
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}

		// Ink fires from fixed coordinates (u -2, v 0, r 9) rather than from a shooting point.
		ParametricCoords pos = new ParametricCoords(-2,0, 9);
		Shoot(2, ref pos);
	}

	void ShootInk()
	{
		// Runs as its own sequence so the 0.5s windup does not stall DoRound's timing.
		UpdateMgr.Inst.StartSequence(this, _ShootInk(), SequenceType.Normal);
	}

	IEnumerator Intro()
	{
		mFX.Play(SquidGiantFX.Name.Intro);

		{
			IEnumerator pause = GoBackToStartPosition(minDistFromJack, mJack.v, 1);
			while(pause.MoveNext()) yield return null;
		}

		// Uses shooting point 1, so at least two shooting points are required.
		BulletParam bParam = ShootSeeker(1);

		{
			IEnumerator pause = GoBackToStartPosition(minDistFromJack, mJack.v, 1000);
			while(pause.MoveNext())
			{
				// The loop ends early if the bullet no longer exists. Otherwise the seeker stays
				// invulnerable and forced accurate until it is under 7 u ahead of the player. It
				// then starts its intro and can be shot.
				SquidSeeker bullet = bParam.GetBullet() as SquidSeeker;
				if(bullet == null)
					break;
				bullet.vulnerable = false;

				bullet.forceAccurate = true;
				float diffU = bullet.u - mJack.u;
				if(diffU < 7)
				{
					bullet.StartIntro();
					bullet.vulnerable = true;
					break;
				}
	
				yield return null;
			}
		}
	}

	/// <summary>
	/// Repeats a cycle until all weak points are dead: seeker volleys, a 1s pause, a 4s spin with
	/// orbs, exposed weak points, then ink. One Stay enumerator drives every phase, so position and
	/// boxing carry on throughout.
	/// </summary>
	IEnumerator DoRound(int round, int seeker, float seekerInterval, float idleTime, int orb, float orbInterval, int ink, float inkInterval)
	{
		while(IsDead() == false)
		{
			
			IEnumerator stay = Stay();
	
			float attackTimer = 0;
			
			int shootCount = 0;
			float time = 0;
			while(stay.MoveNext() && shootCount < seeker)
			{
				
				// attackTimer starts at 0, so the first volley comes after a full seekerInterval.
				// With seeker 2 and interval 2, volleys fire at about 2s and 4s.
				if(attackTimer > seekerInterval)
				{
					ShootSeekers();
	
					attackTimer = 0;
					shootCount ++;
				}
				else
				{
					attackTimer += UpdateMgr.Inst.deltaTime;
				}
				
				yield return null;
			}
	
			time = 0;
			while(stay.MoveNext() && time < 1f)
			{
				yield return null;
				time += UpdateMgr.Inst.deltaTime;
			}
			// Orbs are preloaded to their interval so the first orb fires on the first spin frame.
			// Ink is preloaded the same way below.
			attackTimer = orbInterval;
			
			UpdateMgr.Inst.StartSequence(this, mFX.DoSpin(3600), SequenceType.Normal);
			Jukebox.Inst.PlaySFXLoop("SquidBossSuperTwister");
			shootCount = 0;
			float spinTime = 0;
			while(spinTime < 4f && stay.MoveNext())
			{
				// The spin length also caps the volleys. With interval 2, only about two fire in
				// 4s despite a count of 6. With interval 0.6, about seven fire.
				if(shootCount < orb && attackTimer > orbInterval)
				{
					ShootOrbs();
	
					shootCount ++;
					attackTimer = 0;
				}
				
				yield return null;
				
				spinTime += UpdateMgr.Inst.deltaTime;
				attackTimer += UpdateMgr.Inst.deltaTime;
			}
			
			mFX.ShowWeakPoints(true);
			EnableWeakPoints(true);
			
			time = 0;
			// Exposure ends early once every weak point is dead.
			while(stay.MoveNext() && time < idleTime && IsDead() == false)
			{
				yield return null;
				time += UpdateMgr.Inst.deltaTime;
			}
	
			mFX.ShowWeakPoints(false);
			EnableWeakPoints(false);
	
			
			// When all weak points are dead, the round ends here and the ink phase is skipped.
			if(IsDead()) break;
	
			attackTimer = inkInterval;
			
			if(ink != 0)
			{
				shootCount = 0;
				while(stay.MoveNext() && shootCount < ink)
				{
					if(attackTimer > inkInterval)
					{
						ShootInk();
		
						shootCount ++;
						attackTimer = 0;
					}
					
					yield return null;
					
					attackTimer += UpdateMgr.Inst.deltaTime;
				}
				
			}
	
		}
	}

	protected IEnumerator AttackLogic(string attackPattern)
	{
		// With skipMini, the boss appears directly and moves to its fighting spot instead of
		// suiting up.
		if(skipMini)
		{
			EnableRendering(true);
			mFX.Play(SquidGiantFX.Name.Idle);
			IEnumerator pause = GoBackToStartPosition(minDistFromJack, mJack.v, 0.5f);
			while(pause.MoveNext()) yield return null;
		}
		else
		{
			IEnumerator suit = DoSuitUp();
			while(suit.MoveNext()) yield return null;
		}

		
		IEnumerator intro = Intro();
		while(intro.MoveNext()) yield return null;

		// From here the main body sits on the Enemy layer and receives the weak-point hits.
		mMainBody.layer = CollisionLayer.Enemy;
		mFX.ShowWeakPoints(false);
		EnableWeakPoints(false);

		// Puts the energy bar in its top band for round one.
		mResetCount = 0;

		yield return null;

		HudUI.Inst.WatchEnemyEnergy(this, energyBarSpriteName);

		{
			// Round one fires two seeker volleys 2s apart, orbs every 2s during the spin, a 5s
			// exposure and no ink.
			IEnumerator round1 = DoRound(0, 2, 2f, 5, 6, 2, 0, 0);
			while(round1.MoveNext()) yield return null;
		}


		//recover 1
		mFX.Play(SquidGiantFX.Name.Recover1);
		Jukebox.Inst.PlaySFXLoop("SquidStateChange");
		{
			IEnumerator pause = StayInFrontOfJack(minDistFromJack, 2);
			while(pause.MoveNext()) yield return null;
		}
			
		mFX.ShowWeakPoints(true);
		// Weak points are reset to the next round under slow motion, which lowers the bar to its
		// middle band.
		UpdateMgr.Inst.Slomo(0.1f, 1.0f, 0.9999995f);
		ResetWeakPoints(1);
		{
			IEnumerator pause = StayInFrontOfJack(minDistFromJack, 2.584f);
			while(pause.MoveNext()) yield return null;
		}
		mFX.ShowWeakPoints(false);
		EnableWeakPoints(false);


		{
			// Round two fires four seeker volleys, orbs every 1s and two ink shots 1s apart.
			IEnumerator round2 = DoRound(1, 4, 2f, 5, 7, 1f, 2, 1);
			while(round2.MoveNext()) yield return null;
		}

		mFX.Play(SquidGiantFX.Name.Recover2);
		Jukebox.Inst.PlaySFXLoop("SquidStateChange");
		MaybeDropItem(dropItemPrefab, dropItemChanceOnHit);
		{
			IEnumerator pause = StayInFrontOfJack(minDistFromJack, 2);
			while(pause.MoveNext()) yield return null;
		}

		mFX.ShowWeakPoints(true);
		UpdateMgr.Inst.Slomo(0.1f, 1.0f, 0.9999995f);
		ResetWeakPoints(2);
		{
			IEnumerator pause = StayInFrontOfJack(minDistFromJack, 3.5f);
			while(pause.MoveNext()) yield return null;
		}
		mFX.ShowWeakPoints(false);
		EnableWeakPoints(false);

		{
			// Round three fires six seeker volleys 1s apart, orbs every 0.6s and three ink shots.
			IEnumerator round3 = DoRound(2, 6, 1f, 5, 8, 0.6f, 3, 1);
			while(round3.MoveNext()) yield return null;
		}
		HudUI.Inst.UnwatchEnemyEnergy(this);

		//death
		mFX.Play(SquidGiantFX.Name.FinalDeath);
		MaybeDropItem(dropItemPrefab, dropItemChanceOnHit);
		{
			IEnumerator pause = StayInFrontOfJack(minDistFromJack, 1);
			while(pause.MoveNext()) yield return null;
		}
		
		mFX.ShowWeakPoints(true);
		UpdateMgr.Inst.Slomo(0.1f, 1.0f, 0.9999995f);
		// A further reset raises mResetCount to 3, so GetDisplayHP returns 0. The points stay
		// disabled for the death sequence.
		ResetWeakPoints(2);
		EnableWeakPoints(false);
		{
			IEnumerator pause = StayInFrontOfJack(minDistFromJack, 2.5f);
			while(pause.MoveNext()) yield return null;
		}

		// Spawns the death drop at the boss's own coordinates.
		SpawnMgr.Inst.Spawn(dropItemDeathPrefab, spline, coords).AutoDespawnAtDistance(-1);

		mPartsFX.Break();
		UpdateMgr.Inst.Slomo(0.1f, 1.0f, 0.9999995f);
		ExplosionHelper.Show(EnemyMgr.Inst.hugeExplosionEffectPrefab,
		                           explosionPoint.position,
		                           explosionPoint.rotation,
		                    		explosionSound);
		UpdateMgr.Inst.Slomo(0.075f, 1.5f, 0.9999995f);

		FBAchievement.Inst.Unlock("GiantSquidToy");


		{
			IEnumerator pause = StayInFrontOfJack(minDistFromJack, 2);
			while(pause.MoveNext()) yield return null;
		}

		// Ends the attack, then removes the boss from play.
		EndAttack();
		SpawnMgr.Inst.Unspawn(this);
	}

	/// <summary>
	/// Averages the positive HP ratios of the weak points, then scales the result into one third of
	/// the bar for the current round. For example, in round two (count 1), two points at ratios 1
	/// and 0 average 0.5 and display 0.3333 + 0.5 × 0.3333 ≈ 0.5.
	/// </summary>
	public override float GetDisplayHP()
	{
		if(mResetCount < 0)
			return 0;

		float hp = 0;
		for(int i = 0; i < weakPoints.Length; ++i)
		{
			float weakHp = weakPoints[i].GetHPRatio();
			if(weakHp > 0)
				hp += weakHp;
		}

		hp /= weakPoints.Length;

	
		if(mResetCount == 0)
			return 0.6666f+hp*0.3333f;
		if(mResetCount == 1)
			return 0.3333f+hp*0.3333f;
		
		if(mResetCount == 2)
			return 0+hp*0.3333f;
		
		return 0;
	}

}
