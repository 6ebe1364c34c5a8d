/*
 * Drives a mini squid boss that can be hurt only through its hand weak points: player bullets on
 * the main body just show a clank, and a stasis hit freezes it. OnWake sets up the behaviour
 * sequences and registers PostCollisionUpdate. That update moves the weak-point collision offsets
 * and the ink muzzle offset to the current parametric position each frame. The intro flies a
 * pattern and then calls Attack. AttackLogic circles and shoots until one hand breaks, panics, and
 * circles again until every hand is broken. It then either exits, for a foreshadow spawn, or
 * spawns the giant squid and hands it the rotor. The static killedOnce flag makes later spawns
 * skip straight to the giant.
 */
using UnityEngine;
using System;
using System.Collections;

public class SquidMini : Enemy {
	private const string missedSound = "Hit";
	private const string hitSound = "EnemyExplode1";
	private const string explosionSound = "EnemyExplode2";

	public SquidGiant squidGiant;
	public Transform shootOffset;
	public WeakPoint[] weakPoints;
	public Transform rotor;
	public Transform offsetTarget;

	/// <summary>
	/// Shared by every instance. It is set once the giant has been spawned and cleared by
	/// SquidMiniActivator; while it is set, a non-foreshadow spawn replaces itself with the giant
	/// at once.
	/// </summary>
	[NonSerialized] public static bool killedOnce = false;
	/// <summary>
	/// Polled during the last wait of AttackLogic; once it is true the squid ends its attack and
	/// unspawns. Each wake clears it.
	/// </summary>
	[NonSerialized] public bool die;

	private CollisionBody mMainBody;
	private SquidMiniFX mFX;
	/// <summary>
	/// Refreshed from shootOffset in every post-collision update and passed by ref to Shoot when
	/// ink fires.
	/// </summary>
	private ParametricCoords mShootOffset;

	/// <summary>
	/// The FX are paused or resumed only when the base call returns true.
	/// </summary>
	public override bool Freeze(bool freeze) {
		if (base.Freeze(freeze)) {
			mFX.Pause(freeze);
			return true;
		}
		return false;
	}

	public void PlayIntro() {
		mFX.Play(SquidMiniFX.Name.Intro);
	}

	/// <summary>
	/// A hit less than one second after the last accepted hit on the same point is ignored and
	/// returns false. For example, a last hit at 10.0 and a new one at 10.6 gives 0.6, so nothing
	/// happens. An accepted hit stamps mLastTimeHit, which restarts the window.
	/// </summary>
	private bool OnWeakPointHit(WeakPoint point) {
		float timeSinceLastHit = UpdateMgr.Inst.time - point.mLastTimeHit;
		if(timeSinceLastHit > 1.0f) {
			mFX.PlayHitReaction();
			ExplosionHelper.Show(	EnemyMgr.Inst.simpleExplosionPoofPrefab,	// prefab
									point.target.position,						// position
									point.target.rotation,						// rotation
									hitSound);									// sound
			point.mLastTimeHit = UpdateMgr.Inst.time;
			DamageFlash();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Uses the same one-second gate as OnWeakPointHit, but shows the impact prefab instead of the
	/// small poof.
	/// </summary>
	private bool OnWeakPointBreak(WeakPoint point) {
		float timeSinceLastHit = UpdateMgr.Inst.time - point.mLastTimeHit;
		if(timeSinceLastHit > 1.0f) {
			mFX.PlayHitReaction();
			ExplosionHelper.Show(EnemyMgr.Inst.impactPrefab,							// prefab
									point.target.position,							// position
									point.target.rotation,							// rotation
									hitSound);										// sound
			point.mLastTimeHit = UpdateMgr.Inst.time;
			DamageFlash();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Each sequence delegate is created only once and is kept across later wakes.
	/// </summary>
	protected override void OnWake(bool firstTime) {
		if(mDefault == null)
			mDefault = new CreateDefaultSequence(DoDefaultSequence);
		if(mRetreat == null)
			mRetreat = new CreateDefaultSequence(RetreatLogic);
		if(mCustom == null)
			mCustom = new CreateDefaultSequence(DoCustomIntroSequence);
		if(mIdle == null)
			mIdle = new CreateDefaultSequence(IdleLogic);
		if(mAttack == null)
			mAttack = new CreateDefaultStringSequence(AttackLogic);
		base.OnWake(firstTime);
		// Components and the main-body collision callback are fetched only on the first wake;
		// later wakes reuse them.
		if(firstTime) {
			mFX = GetComponent<SquidMiniFX>();
			mMainBody = GetComponent<CollisionBody>();
			CollisionBody.SetupCallbacks(mMainBody, OnMainCollision);
		}
		mFX.Initialize(firstTime);
		// Paired with the removal in OnSleep, so a sleeping squid stops refreshing its offsets.
		UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
		for(int i = 0; i < weakPoints.Length; ++i) {
			weakPoints[i].Initialize(firstTime, this, OnWeakPointHit, OnWeakPointBreak, true);
		}
		// Initialize leaves the hands hittable; they stay off until the first attack round.
		EnableWeakPoints(false);
		die = false;
		Jukebox.Inst.PlayMusic("boss", 0.2f);
	}

	protected override void OnSleep() {
		base.OnSleep();
		UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;
		mFX.Uninitialize();
	}

	/// <summary>
	/// Returns true as soon as any weak point is dead, so with two hands it means at least one has
	/// broken. The first circle phase uses it as its end condition.
	/// </summary>
	private bool IsOneHand() {
		for(int i = 0; i < weakPoints.Length; ++i) {
			if(weakPoints[i].IsDead()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true only when every weak point is dead; an empty array also counts as dead.
	/// </summary>
	private bool IsDead() {
		for(int i = 0; i < weakPoints.Length; ++i) {
			if(!weakPoints[i].IsDead()) {
				return false;
			}
		}
		return true;
	}

	private void LateUpdate() {
		for(int i = 0; i < weakPoints.Length; ++i) {
			weakPoints[i].LateUpdate();
		}
	}

	private void ResetWeakPoints(int round) {
		for(int i = 0; i < weakPoints.Length; ++i) {
			weakPoints[i].Reset(round);
		}
	}

	/// <summary>
	/// Enabling never revives dead points, which stay on the Disabled layer. Live points join the
	/// enemy-bullet and enemy layers.
	/// </summary>
	private void EnableWeakPoints(bool enabled) {
		for(int i = 0; i < weakPoints.Length; ++i) {
			if(enabled) {
				if(weakPoints[i].IsDead()) {
					weakPoints[i].collision.layer = CollisionLayer.Disabled;
				}
				else {
					weakPoints[i].collision.layer = CollisionLayer.EnemyBullet | CollisionLayer.Enemy;
				}
			}
			else {
				weakPoints[i].collision.layer = CollisionLayer.Disabled;
			}
		}
	}

	/// <summary>
	/// The collision offset Vector3 takes the parametric offset in v, r, u order.
	/// </summary>
	private void PostCollisionUpdate() {
		for(int i = 0; i < weakPoints.Length; ++i) {
			ParametricCoords relativePos = GetParametricOffsetFromTransform(weakPoints[i].target, true);
			weakPoints[i].collision.offset = new Vector3(relativePos.v, relativePos.r, relativePos.u);
		}
		mShootOffset = GetParametricOffsetFromTransform(shootOffset, true);
	}

	private void OnMainCollision(CollisionBody other, CollisionBody self) {
		if(other.layer == CollisionLayer.PlayerBullet) {
			ExplosionHelper.Show(	EnemyMgr.Inst.clankPrefab,				// prefab
									target.position,						// position
									target.rotation,						// rotation
									missedSound);							// sound
		}
		else if(other.tag == CollisionTag.Stasis) {
			// A stasis hit starts DoFreeze(8.0f) as a separate sequence and shows the stasis
			// impact.
			UpdateMgr.Inst.StartSequence(this, DoFreeze(8.0f), SequenceType.Normal, false);
			ExplosionHelper.Show(	EnemyMgr.Inst.stasisImpactPrefab,		// prefab
									target.position,						// position
									target.rotation,						// rotation
									"Freeze");								// sound
		}
	}

	/// <summary>
	/// The sound and animation play first and the bullet follows 0.3 seconds later. If the squid
	/// was frozen in the meantime, no bullet is fired.
	/// </summary>
	private IEnumerator _ShootInk() {
		Jukebox.Inst.PlaySFX("SquidBossSplat1");
		mFX.PlayShoot();
		yield return WaitTimer.Wait(0.3f);

		if(!this.mIsFreezed)
			Shoot(0, ref mShootOffset, true);
	}

	/// <summary>
	/// Runs the shot as its own sequence, so the delay does not hold up the movement loop that
	/// called it.
	/// </summary>
	private void ShootInk() {
		UpdateMgr.Inst.StartSequence(this, _ShootInk(), SequenceType.Normal, false);
	}
	
	/// <summary>
	/// The idle and retreat sequences only yield every frame; the squid's movement comes from the
	/// intro and attack sequences.
	/// </summary>
	protected IEnumerator IdleLogic() {
		while(true) {
			yield return null;
		}
	}

	protected IEnumerator RetreatLogic() {
		while(true) {
			yield return null;
		}
	}

	/// <summary>
	/// When the squid was beaten before and this is not a foreshadow spawn, the giant is spawned at
	/// the same spline and coords. It inherits the combo counter with one added requirement,
	/// attacks at once with skipMini set, and this squid unspawns without its intro.
	/// </summary>
	protected IEnumerator DoCustomIntroSequence() {
		if(killedOnce && !foreShadow) {
			SquidGiant giant = SpawnMgr.Inst.SpawnObject(squidGiant, spline, coords);
			if(comboCounter != null) {
				giant.comboCounter = comboCounter;
				giant.comboCounter.AddRequirement(1);
			}
			giant.Attack(string.Empty, true);
			giant.skipMini = true;
			EndCustomIntro();
			SpawnMgr.Inst.Unspawn(this);
		}
		else {
			// Otherwise DoIntro is stepped one frame at a time inside this sequence.
			IEnumerator intro = DoIntro();
			while(intro.MoveNext()) {
				yield return null;
			}
		}
	}

	/// <summary>
	/// Flies the foreshadow pattern with the main body disabled. The rotor is turned to face back
	/// along the pattern's direction, with up pointing from the squid toward mJack. The offset and
	/// rotor transforms are saved first and restored at the end.
	/// </summary>
	private IEnumerator DoForeshadow() {
		mState = Enemy.State.CustomIntro;

		mMainBody.layer = CollisionLayer.Disabled;

		Quaternion oriOffsetRotation = offsetTarget.localRotation;
		Quaternion oriRotorRotation = rotor.localRotation;
		Vector3 oriRotorPosition = rotor.localPosition;

		offsetTarget.localRotation = Quaternion.Euler(-90.0f, 0.0f, 0.0f);
		rotor.localPosition = new Vector3(0.0f, -4.0f, 0.0f);

		mFX.Play(SquidMiniFX.Name.Foreshadow);
		AttackPattern pattern = GetAttackPattern("foreshadow");
		StartAttackPattern(pattern, true, true);
		Quaternion rot = new Quaternion();
		while(true) {
			float cur = MoveAttackPattern(pattern, 1.0f);
			Vector3 up = mJack.ParametricTransform.GetWorldPosition() - GetWorldPosition();
			rot = Ease.Towards(rot, Quaternion.LookRotation(-pattern.deriv, up), 0.99f);
			rotor.localRotation = rot;
			// A negative value from MoveAttackPattern marks the end of the pattern. It is checked
			// after the rotor has been turned for that frame.
			if(cur < 0.0f)
				break;
			pattern.DBG_Draw(this);
			yield return null;
		}

		EndAttackPattern(pattern);
		EndCustomIntro();

		offsetTarget.localRotation = oriOffsetRotation;
		rotor.localRotation = oriRotorRotation;
		rotor.localPosition = oriRotorPosition;

		EndCustomIntro();
		SpawnMgr.Inst.Unspawn(this);
	}

	/// <summary>
	/// Flies the intro pattern, then taunts while returning to its start position over 3 seconds.
	/// It then runs the standard enemy intro, goes idle and starts attack 0.
	/// </summary>
	private IEnumerator DoIntro() {
		mState = Enemy.State.CustomIntro;
		mFX.Play(SquidMiniFX.Name.Intro);
		AttackPattern pattern = GetAttackPattern("Intro");
		StartAttackPattern(pattern, true, true);
		while(true) {
			float cur = MoveAttackPattern(pattern, 1.0f);
			if(cur < 0.0f)
				break;
			pattern.DBG_Draw(this);
			yield return null;
		}
		EndAttackPattern(pattern);

		mFX.Play(SquidMiniFX.Name.Taunt);
		IEnumerator goBackProcess = GoBackToStartPosition(minDistFromJack, mJack.v, 3.0f);
		while(goBackProcess.MoveNext()) {
			yield return null;
		}
		StartEnemyIntro(false);
		mFX.Play(SquidMiniFX.Name.Idle);
		EndCustomIntro();

		Attack(0);
	}

	private delegate bool EndLogic();
	private const float minDistFromJack = 20.0f;

	/// <summary>
	/// Repeats random left or right patterns until endLogic returns true. The check runs before
	/// each pattern step and during the return between patterns.
	/// </summary>
	private IEnumerator CircleAttack(EndLogic endLogic) {
		float attackTimer = 0.0f;
		while(!endLogic()) {
			AttackPattern pattern = null;
			if(UnityEngine.Random.Range(0.0f, 1.0f) >= 0.5f) {
				pattern = GetAttackPattern("left");
			}
			else {
				pattern = GetAttackPattern("right");
			}
			StartAttackPattern(pattern, true, true);
			while(true) {
				if(endLogic())
					break;
				float cur = MoveAttackPattern(pattern, 1.0f);
				if(cur < 0.0f)
					break;
				// Turns the v distance into an arc length around the tube. For a v distance of 0.1
				// and a radius of 20, 0.1 × 20 × 2π ≈ 12.6, which is outside ±10, so a shot is
				// allowed; close to the player nothing fires.
				float arcGap = GetVDistFromJack() * GetCurrentTubeRadius() * Mathf.PI * 2.0f;
				if(attackTimer > 0.5f) {
					if(arcGap < -10.0f || arcGap > 10.0f) {
						attackTimer = 0.0f;
						ShootInk();
					}
				}
				pattern.DBG_Draw(this);
				yield return null;

				// The timer advances after the yield and resets only when ink fires, so a shot
				// needs at least 0.5 seconds since the last one.
				attackTimer += UpdateMgr.Inst.deltaTime;
			}
			EndAttackPattern(pattern);
			// Between patterns the squid returns to its start distance; a met end condition cuts
			// the return short.
			IEnumerator pause = GoBackToStartPosition(minDistFromJack, mJack.v, 0.0f);
			while(pause.MoveNext()) {
				if(endLogic())
					break;
				yield return null;
			}
		}
	}

	/// <summary>
	/// Runs the whole fight. The hands are live for a first circle phase until one breaks. A panic
	/// pattern follows with the hands off, and ink splashes are cleared every frame.
	/// </summary>
	protected IEnumerator AttackLogic(string attackPattern) {
		EnableWeakPoints(true);
		IEnumerator circle = CircleAttack(IsOneHand);
		while(circle.MoveNext()) {
			yield return null;
		}

		mFX.Play(SquidMiniFX.Name.Chorus);

		EnableWeakPoints(false);

		AttackPattern pattern = GetAttackPattern("panic");
		StartAttackPattern(pattern, true, true);
		while(true) {
			float cur = MoveAttackPattern(pattern, 1.0f);
			if(cur < 0.0f)
				break;
			InkSplashFX.Inst.Clear();
			pattern.DBG_Draw(this);
			yield return null;
		}
		EndAttackPattern(pattern);

		// If a hand survives, the live ones are reset to round 0 and re-enabled for a second
		// circle phase that lasts until every hand is dead.
		if(!IsDead()) {
			mFX.Play(SquidMiniFX.Name.Taunt);
			IEnumerator goBackProcess = GoBackToStartPosition(minDistFromJack, mJack.v, 3.0f);
			while(goBackProcess.MoveNext()) {
				yield return null;
			}
			mFX.Play(SquidMiniFX.Name.Idle);
			for(int i = 0; i < weakPoints.Length; ++i) {
				if(!weakPoints[i].IsDead()) {
					weakPoints[i].Reset(0);
				}
			}
			EnableWeakPoints(true);

			circle = CircleAttack(IsDead);
			while(circle.MoveNext()) {
				yield return null;
			}
		}
		EnableWeakPoints(false);
		// A foreshadow spawn only flies the exit pattern and switches back to the in-game music.
		if(foreShadow) {
			AttackPattern exit = GetAttackPattern("exit");
			StartAttackPattern(exit, true, true);
			while(true) {
				float cur = MoveAttackPattern(exit, 1.0f);
				if(cur < 0.0f)
					break;
				exit.DBG_Draw(this);
				yield return null;
			}
			EndAttackPattern(exit);

			Jukebox.Inst.PlayMusic("ingame", 2.0f);
		}
		else {
			mFX.Play(SquidMiniFX.Name.Taunt);
			IEnumerator goBackProcess = GoBackToStartPosition(minDistFromJack, mJack.v, 3.0f);
			float timer = 0.0f;
			bool showHands = true;
			// Once the retreat has run for more than half a second, the hands are reset to round 0
			// and disabled, just once.
			while(goBackProcess.MoveNext()) {
				if(showHands && timer > 0.5f) {
					ResetWeakPoints(0);
					EnableWeakPoints(false);
					showHands = false;
				}
				else {
					timer += UpdateMgr.Inst.deltaTime;
				}
				InkSplashFX.Inst.Clear();
				yield return null;
			}
			// Marks the fight as won for later spawns. It then spawns the giant, with the combo
			// counter carried over as in the custom intro.
			killedOnce = true;
			SquidGiant giant = SpawnMgr.Inst.SpawnObject(squidGiant, spline, coords);
			if(comboCounter != null) {
				giant.comboCounter = comboCounter;
				giant.comboCounter.AddRequirement(1);
			}
			giant.Attack(string.Empty, true);

			// Holds position ahead of the player until the giant is within 33 units in u, then
			// hands it the rotor. It then waits until die is set.
			IEnumerator pause = StayInFrontOfJack(minDistFromJack, 1000000.0f, 1.5f);
			while(pause.MoveNext()) {
				if(giant.GetUDistFromJack() < 33.0f)
					break;
				yield return null;
			}

			giant.SetMiniRotor(this, rotor);

			mFX.Play(SquidMiniFX.Name.Suit);

			pause = StayInFrontOfJack(minDistFromJack, 1000000.0f, 1.5f);
			while(pause.MoveNext()) {
				if(die)
					break;
				yield return null;
			}
		}
		EndAttack();
		SpawnMgr.Inst.Unspawn(this);		
	}
}
