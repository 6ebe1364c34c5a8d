/*
 * Runs a three-round boss fight as a chain of coroutines driven by the Enemy base class:
 * AttackLogic runs the sequence for mStage to its end, advances mStage and calls EndAttack. In
 * rounds 1 and 2 the player shoots two leg balls. The stage loops update the balls' visibility,
 * collision layer and per-leg hit cooldowns every frame, while the collision callbacks only
 * subtract HP and raise the broken flags that HandleBrokenLeg then acts on. A minion group is
 * spawned at the end of round 1, and round 3 moves damage to the middle weak point and mHP. Gun
 * bursts and rocket volleys share one sequence handle, so starting or stopping either cancels the
 * other, and GetDisplayHP folds the per-round values into one bar that falls in thirds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Robotank : Enemy {
		/// <summary>
		/// Cooldown written into mLeftHit/mRightHit after a leg hit; at 0.0 the next frame's
		/// decrement in a stage loop makes the timer negative, so a ball hidden by a non-lethal hit
		/// is shown again one frame later.
		/// </summary>
		private const float LEG_HIT_TIME = 0.0f;
		/// <summary>
		/// Read by PlayEnding: when true it plays the outroLite pattern, skips the final zap,
		/// kaboom, drop and achievement steps, switches music and unspawns the boss itself.
		/// </summary>
		private const bool IsLite = false;
		/// <summary>
		/// Each round's value becomes mMinDistFromJack for that round's fight loop; the cut-scene
		/// sections use EnemyMgr.Inst.minUDistFromJack instead.
		/// </summary>
		public float round1MinDistanceFromJack = 20.0f;
		public float round2MinDistanceFromJack = 20.0f;
		public float round3MinDistanceFromJack = 10.0f;
		/// <summary>
		/// Prefab spawned by SummonMinions; if the spawned enemy is an EnemyGroup, its HP feeds the
		/// bar during the minion phase.
		/// </summary>
		public Enemy minions;
		/// <summary>
		/// Hit areas whose callbacks are wired once in OnWake; the leg points subtract from
		/// mLeftHP/mRightHP, the middle one from mHP.
		/// </summary>
		public CollisionBody leftWeekPoint, middleWeekPoint, rightWeekPoint;
		public Vector3 leftGunOffset;
		public Vector3 rightGunOffset;
		public Vector3 round3LeftGunOffset;
		public Vector3 round3RightGunOffset;
		/// <summary>
		/// Rocket launch points, converted into mRocketOffsets on every wake; _ShootRockets reads
		/// six per volley, so ShootRockets(2) needs at least twelve entries.
		/// </summary>
		public Vector3[] rocketOffsets;
		public PartsFX leftLegParts, rightLegParts;
		public PartsFX hipParts;
		public PartsFX shieldParts;
		public PartsFX finalParts;
		public ZapFX leftLegZap;
		public ZapFX rightLegZap;
		public ZapFX finalZap;
		/// <summary>
		/// On underwater levels these replace bullet slots 2 and 3, the two slots _ShootRockets
		/// fires from.
		/// </summary>
		public Bullet underwaterLeftBulletPrefab, underwaterRightBulletPrefab;
		public ParametricTransform dropItemDeathPrefab;
		public bool isEvilInkBot = false;

	/// <summary>
	/// Leg HP per round; Stage1 and Stage2 copy these into mLeftHP/mRightHP, and GetDisplayHP
	/// divides by their sums.
	/// </summary>
	public int stage1LeftHP = 3;
	public int stage1RightHP = 3;
	public int stage2LeftHP = 3;
	public int stage2RightHP = 3;
	/// <summary>
	/// Copied into mHP when round 3 starts and used as the divisor of the round-3 bar.
	/// </summary>
	public int stage3HP = 3;

	public Transform rotor;

	private string machineGunSound = "BossGun";
	private string rocketSound = "BossRocket";
	private string tauntSound = "BossTaunt";
	private string missedSound = "Hit";
	private string hitSound = "EnemyExplode1";
	private string explosionSound = "EnemyExplode2";
	private string summonSound = "BossSummon";
	private string legExplosionSound = "BossLegExplosion";
	private string transformSound = "BossTransform";
	private string panicSound = "BossPanic";
	private string looseLegVoice = "BossLoseLeg";

	/// <summary>
	/// While true, bullet hits on that leg only clank and do no damage; it can be true while the
	/// ball is visible, as PlayAnimationInFrontOfJack sets it in round 1.
	/// </summary>
	private bool mLeftHidden = true;
	private bool mRightHidden = true;

	private Stage mStage;
	private float mAttackTimer;
	private ParametricCoords mLeftGunPos, mRightGunPos;
	private ParametricCoords[] mRocketOffsets;
	private RobotankFX mFX;
	/// <summary>
	/// One handle shared by gun bursts and rocket volleys, so StopGuns, StopRockets, ShootGuns and
	/// ShootRockets each cancel whichever sequence is on it.
	/// </summary>
	private CoroutineHandle mShootingCoroutine;
	/// <summary>
	/// Distance passed to every GoBackToStartPosition call; each stage sets it before moving.
	/// </summary>
	private float mMinDistFromJack;

	/// <summary>
	/// Per-leg cooldowns in seconds, decremented by the stage loops; while a value is positive,
	/// hits on that leg are dropped and its ball is not re-shown.
	/// </summary>
	private float mLeftHit;
	private float mRightHit;

	/// <summary>
	/// Set by the leg callbacks when a leg's HP reaches zero; HandleBrokenLeg plays the reaction
	/// and the stage loop clears the flags.
	/// </summary>
	private bool mBrokenLeft = false;
	private bool mBrokenRight = false;

	/// <summary>
	/// Leg HP for the current round; damage is subtracted without clamping, so these can go below
	/// zero, and GetDisplayHP clamps them.
	/// </summary>
	private int mLeftHP;
	private int mRightHP;

	/// <summary>
	/// AttackLogic runs the sequence that matches this value and then moves it on.
	/// </summary>
	public enum Stage { Round1, Minions, Round2, Round3 }
	private enum GunShootType { Left, Right, Both }

	/// <summary>
	/// Selects the formula GetDisplayHP uses; None keeps the bar at zero while round 1 starts.
	/// </summary>
	private enum DisplayState {
		None = 0,
		Round1 = 1,
		BeforeMinion = 2,
		Minion = 3,
		Round2 = 4,
		Round3 = 5,
	}

	/// <summary>
	/// Null when nothing was spawned or when the spawned enemy is not an EnemyGroup.
	/// </summary>
	private EnemyGroup mMinionsInst;

	private DisplayState mDisplayState;

	/// <summary>
	/// Fills only the behavior delegates that are still null, and does so before base.OnWake runs.
	/// Collision callbacks, the FX lookup, part setup and the rocket array are set up only on the
	/// first wake. Everything after that runs on every wake and resets the fight to round 1.
	/// </summary>
	override protected void OnWake(bool firstTime) {
		if (mDefault == null) mDefault = DoDefaultSequence;
		if (mRetreat == null) mRetreat = RetreatLogic;
		if (mCustom == null) mCustom = DoCustomIntroSequence;
		if (mIdle == null) mIdle = IdleLogic;
		if (mAttack == null) mAttack = AttackLogic;
		base.OnWake(firstTime);

		Jukebox.Inst.PlayMusic("boss", 0.2f);

		if (firstTime) {
			CollisionBody.SetupCallbacks(this.leftWeekPoint, OnCollisionLeftWeekPoint, null);
			CollisionBody.SetupCallbacks(this.middleWeekPoint, OnCollisionMiddleWeekPoint, null);
			CollisionBody.SetupCallbacks(this.rightWeekPoint, OnCollisionRightWeekPoint, null);
			this.mFX = GetComponent<RobotankFX>();
			this.leftLegParts.Initialize();
			this.rightLegParts.Initialize();
			this.hipParts.Initialize();
			this.shieldParts.Initialize();
			this.finalParts.Initialize();
			// Sized once; the loop below refills it from rocketOffsets on every wake.
			this.mRocketOffsets = new ParametricCoords[this.rocketOffsets.Length];
		}

		if (LevelSettings.Inst.underwater) {
			this.bullets[2].bullet = this.underwaterLeftBulletPrefab;
			this.bullets[3].bullet = this.underwaterRightBulletPrefab;
		}

		this.mStage = Stage.Round1;
		this.mLeftGunPos = ParametricCoords.FromVRU(this.leftGunOffset);
		this.mRightGunPos = ParametricCoords.FromVRU(this.rightGunOffset);

		for (int i = 0; i < this.rocketOffsets.Length; ++i) {
			this.mRocketOffsets[i] = ParametricCoords.FromVRU(this.rocketOffsets[i]);
		}

		this.mFX.Initialize(firstTime);
		this.leftLegParts.Reset();
		this.rightLegParts.Reset();
		this.hipParts.Reset();
		this.shieldParts.Reset();
		this.finalParts.Reset();
		this.mAttackTimer = 0.0f;
		// Places the boss 0.5 past Jack's v, then snaps it to the ground and writes the transform.
		this.v = 0.5f + this.mJack.ParametricTransform.v;
		SnapToGround();
		ApplyToTransform();
	}

	override protected void OnSleep() {
		base.OnSleep();
		this.mFX.Uninitialize();
	}

	/// <summary>
	/// With foreShadow set, the boss only flies the foreshadow pattern and unspawns, and the custom
	/// intro ends after that; otherwise the custom intro ends first and the normal intro sequence
	/// runs.
	/// </summary>
	protected IEnumerator DoCustomIntroSequence() {
		if (this.foreShadow) {
			{
				IEnumerator foreshadow = DoForeshadow();
				while (foreshadow.MoveNext()) yield return null;
			}
			EndCustomIntro();
		} else {
			EndCustomIntro();
			{
				IEnumerator seq = DoIntroSequence();
				while (seq.MoveNext()) yield return null;
			}
		}
	}

	/// <summary>
	/// Flies the foreshadow pattern once with both leg points hidden and their collision off. It
	/// lowers the rotor and eases it each frame toward facing along the negated pattern derivative,
	/// then resets the rotor and unspawns the boss.
	/// </summary>
	private IEnumerator DoForeshadow() {
		this.mState = Enemy.State.Idle;

		EnableCollisionLeftLegWeakPoints(false, false);
		EnableCollisionRightLegWeakPoints(false, false);

		this.rotor.localPosition = new Vector3(0.0f, -1.0f, 0.0f);

		AttackPattern pattern = GetAttackPattern("foreshadow");
		Quaternion rot = new Quaternion();

		// MoveAttackPattern returning a negative value marks the end of the pattern.
		this.StartAttackPattern(pattern);

		while (true) {
			float cur = this.MoveAttackPattern(pattern);

			rot = Ease.Towards(rot, Quaternion.LookRotation(-pattern.deriv, Vector3.up), 0.99f);
			this.rotor.localRotation = rot;

			if (cur < 0.0f) {
				break;
			}

			pattern.DBG_Draw(this);
			yield return null;
		}

		this.EndAttackPattern(pattern);

		this.rotor.localRotation = Quaternion.identity;
		this.rotor.localPosition = Vector3.zero;

		SpawnMgr.Inst.Unspawn(this);
	}

	/// <summary>
	/// Stage3 sets this point's layer to Enemy. Stasis zeroes both leg cooldowns and freezes the
	/// boss for 8 s, twice as long as the leg points. Bullets and bombs damage mHP here with no
	/// hidden check and no cooldown, and each such hit drops an item.
	/// </summary>
	private void OnCollisionMiddleWeekPoint(CollisionBody other, CollisionBody self) {
		if (this.mHP <= 0) return;

		if (other.tag == CollisionTag.Stasis) {
			this.mLeftHit = 0.0f;
			this.mRightHit = 0.0f;

			UpdateMgr.Inst.StartSequence(this, DoFreeze(8.0f));
		}

		if (other.tag == CollisionTag.Bullet || other.tag == CollisionTag.Bomb) {
			this.mHP -= Bullet.GetDamage(other);

			this.mFX.TransformHit();

			ExplosionHelper.Show(EnemyMgr.Inst.enemyDeathEffectPrefab, other.root.position, this.target.rotation, this.hitSound);

			this.DamageFlash();

			SpawnMgr.Inst.Spawn<ParametricTransform>(this.dropItemPrefab, this.spline, this.coords).AutoDespawnAtDistance(-1.0f);
		}
	}

	/// <summary>
	/// Ignored once the leg is dead. Stasis freezes the boss and zeroes both cooldowns; the stasis
	/// hit itself never reaches the damage branch because its tag differs. While the cooldown is
	/// positive, other hits are dropped, and a hidden ball only clanks. A lethal hit flags the leg
	/// broken and stops the current burst, so the stage loop's HandleBrokenLeg call reacts on its
	/// next pass.
	/// </summary>
	private void OnCollisionLeftWeekPoint(CollisionBody other, CollisionBody self) {
		if (this.mLeftHP <= 0) return;

		if (other.tag == CollisionTag.Stasis) {
			this.mLeftHit = 0.0f;
			this.mRightHit = 0.0f;

			UpdateMgr.Inst.StartSequence(this, DoFreeze(4.0f));
		}

		if (this.mLeftHit > 0.0f) return;

		if (other.tag == CollisionTag.Bullet || other.tag == CollisionTag.Bomb) {
			if (this.mLeftHidden) {
				ExplosionHelper.Show(EnemyMgr.Inst.clankPrefab, other.root.position, this.target.rotation, this.missedSound);
			} else {
				this.mFX.LeftLegHit();

				this.mLeftHit = LEG_HIT_TIME;
				this.mLeftHP -= Bullet.GetDamage(other);

				if (this.mLeftHP <= 0) {
					this.mBrokenLeft = true;
					this.StopGuns();
				} else {
					// Hiding the ball after a non-lethal hit also turns its collision off until
					// the stage loop re-shows the ball once the cooldown is below zero.
					EnableCollisionLeftLegWeakPoints(false, false);
				}

				ExplosionHelper.Show(EnemyMgr.Inst.enemyDeathEffectPrefab, other.root.position, this.target.rotation, this.hitSound);

				this.DamageFlash();

				SpawnMgr.Inst.Spawn<ParametricTransform>(this.dropItemPrefab, this.spline, this.coords).AutoDespawnAtDistance(-1.0f);
			}
		}
	}

	/// <summary>
	/// Same rules as the left callback, applied to mRightHP, mRightHidden and mRightHit.
	/// </summary>
	private void OnCollisionRightWeekPoint(CollisionBody other, CollisionBody self) {
		if (this.mRightHP <= 0) return;

		if (other.tag == CollisionTag.Stasis) {
			this.mLeftHit = 0.0f;
			this.mRightHit = 0.0f;

			UpdateMgr.Inst.StartSequence(this, DoFreeze(4.0f));
		}

		if (this.mRightHit > 0.0f) return;

		if (other.tag == CollisionTag.Bullet || other.tag == CollisionTag.Bomb) {
			if (this.mRightHidden) {
				ExplosionHelper.Show(EnemyMgr.Inst.clankPrefab, other.root.position, this.target.rotation, this.missedSound);
			} else {
				this.mFX.RightLegHit();

				this.mRightHit = LEG_HIT_TIME;
				this.mRightHP -= Bullet.GetDamage(other);

				if (this.mRightHP <= 0) {
					this.StopGuns();
					this.mBrokenRight = true;
				} else {
					EnableCollisionRightLegWeakPoints(false, false);
				}

				ExplosionHelper.Show(EnemyMgr.Inst.enemyDeathEffectPrefab, other.root.position, this.target.rotation, this.hitSound);

				this.DamageFlash();

				SpawnMgr.Inst.Spawn<ParametricTransform>(this.dropItemPrefab, this.spline, this.coords).AutoDespawnAtDistance(-1.0f);
			}
		}
	}

	/// <summary>
	/// Calls Attack with an empty name and waits 1 s. It then steps the base idle logic frame by
	/// frame and fires both guns from bullet slot 1 whenever more than 1.2 s of delta time has
	/// built up.
	/// </summary>
	protected IEnumerator IdleLogic() {
		Attack(string.Empty);
		yield return WaitTimer.Wait(1.0f);

		float time = 0.0f;

		IEnumerator idle = base.IdleLogic();
		while (idle.MoveNext()) {
			time += UpdateMgr.Inst.deltaTime;
			if (time > 1.2f) {
				time = 0.0f;
				mFX.ShootRightGun(this.mStage);
				Shoot(1, ref this.mRightGunPos);
				mFX.ShootLeftGun(this.mStage);
				Shoot(1, ref this.mLeftGunPos);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Raises mTargetDistV by 0.6 per second of delta time and never ends on its own.
	/// </summary>
	protected IEnumerator RetreatLogic() {
		while (true) {
			this.mTargetDistV += 0.6f * UpdateMgr.Inst.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Fires twenty right-then-left pairs spaced 0.25 s apart, which is 40 shots from slot 1 over
	/// about 10 s, and clears the shared handle at the end.
	/// </summary>
	private IEnumerator _ShootBothGuns() {
		for (int i = 0; i < 20; ++i) {
			mFX.ShootRightGun(this.mStage);
			Shoot(1, ref this.mRightGunPos);
			Jukebox.Inst.PlaySFX(this.machineGunSound, 1.0f);
			yield return WaitTimer.Wait(0.25f);

			mFX.ShootLeftGun(this.mStage);
			Shoot(1, ref this.mLeftGunPos);
			Jukebox.Inst.PlaySFX(this.machineGunSound, 1.0f);
			yield return WaitTimer.Wait(0.25f);
		}

		this.mShootingCoroutine = null;
	}

	/// <summary>
	/// Five shots from bullet slot 0, 0.2 s apart, about 1 s in all; the round-1 loop starts one of
	/// these every 1.6 s.
	/// </summary>
	private IEnumerator _ShootRightGun() {
		for (int i = 0; i < 5; ++i) {
			mFX.ShootRightGun(this.mStage);
			Jukebox.Inst.PlaySFX(this.machineGunSound, 1.0f);
			Shoot(0, ref this.mRightGunPos);
			yield return WaitTimer.Wait(0.2f);
		}

		this.mShootingCoroutine = null;
	}

	private IEnumerator _ShootLeftGun() {
		for (int i = 0; i < 5; ++i) {
			mFX.ShootLeftGun(this.mStage);
			Jukebox.Inst.PlaySFX(this.machineGunSound, 1.0f);
			Shoot(0, ref this.mLeftGunPos);
			yield return WaitTimer.Wait(0.2f);
		}

		this.mShootingCoroutine = null;
	}

	/// <summary>
	/// Stops whatever sequence is on the shared handle, rocket volleys included.
	/// </summary>
	private void StopGuns() {
		if (this.mShootingCoroutine != null) {
			UpdateMgr.Inst.StopSequence(this.mShootingCoroutine);
			this.mShootingCoroutine = null;
		}
	}

	/// <summary>
	/// Cancels the running burst or volley first, so only one sequence is held on the shared
	/// handle.
	/// </summary>
	private void ShootGuns(GunShootType type) {
		this.StopGuns();

		if (type == GunShootType.Left) {
			this.mShootingCoroutine = UpdateMgr.Inst.StartSequence(this, this._ShootLeftGun());
		} else if (type == GunShootType.Right) {
			this.mShootingCoroutine = UpdateMgr.Inst.StartSequence(this, this._ShootRightGun());
		} else if (type == GunShootType.Both) {
			this.mShootingCoroutine = UpdateMgr.Inst.StartSequence(this, this._ShootBothGuns());
		}
	}

	/// <summary>
	/// Each volley fires six rockets in pairs: offsets i*6+0 and +5, then +1 and +4, then +2 and
	/// +3, alternating between slots 2 and 3. For i = 1 the indices are 6, 11, 7, 10, 8, 9. The
	/// waits add up to 0.1+0.3+0.1+0.3+0.1+1.4 = 2.3 s per volley.
	/// </summary>
	private IEnumerator _ShootRockets(int n) {
		for (int i = 0; i < n; ++i) {
			Shoot(2, ref this.mRocketOffsets[0 + i * 6]);
			Jukebox.Inst.PlaySFX(this.rocketSound, 1.0f);
			yield return WaitTimer.Wait(0.1f);

			Shoot(3, ref this.mRocketOffsets[5 + i * 6]);
			Jukebox.Inst.PlaySFX(this.rocketSound, 1.0f);
			yield return WaitTimer.Wait(0.3f);

			Shoot(2, ref this.mRocketOffsets[1 + i * 6]);
			Jukebox.Inst.PlaySFX(this.rocketSound, 1.0f);
			yield return WaitTimer.Wait(0.1f);

			Shoot(3, ref this.mRocketOffsets[4 + i * 6]);
			Jukebox.Inst.PlaySFX(this.rocketSound, 1.0f);
			yield return WaitTimer.Wait(0.3f);

			Shoot(2, ref this.mRocketOffsets[2 + i * 6]);
			Jukebox.Inst.PlaySFX(this.rocketSound, 1.0f);
			yield return WaitTimer.Wait(0.1f);

			Shoot(3, ref this.mRocketOffsets[3 + i * 6]);
			Jukebox.Inst.PlaySFX(this.rocketSound, 1.0f);
			yield return WaitTimer.Wait(1.4f);
		}
	}

	/// <summary>
	/// Does the same as StopGuns, since both stop the shared handle.
	/// </summary>
	private void StopRockets() {
		if (this.mShootingCoroutine != null) {
			UpdateMgr.Inst.StopSequence(this.mShootingCoroutine);
			this.mShootingCoroutine = null;
		}
	}

	private void ShootRockets(int n = 2) {
		this.StopRockets();

		this.mShootingCoroutine = UpdateMgr.Inst.StartSequence(this, this._ShootRockets(n));
	}

	/// <summary>
	/// enable sets the ball's visibility and the hidden flag; collision sets the layer; the two are
	/// independent. (false, true) leaves a hidden ball that still collides, so shots clank; (false,
	/// false) turns its collision off.
	/// </summary>
	private void EnableCollisionLeftLegWeakPoints(bool enable, bool collision) {
		this.mLeftHidden = !enable;
		this.mFX.ShowLeftBall(enable);
		this.leftWeekPoint.layer = collision ? CollisionLayer.Enemy : CollisionLayer.Disabled;
	}

	private void EnableCollisionRightLegWeakPoints(bool enable, bool collision) {
		this.mRightHidden = !enable;
		this.mFX.ShowRightBall(enable);
		this.rightWeekPoint.layer = collision ? CollisionLayer.Enemy : CollisionLayer.Disabled;
	}

	/// <summary>
	/// Moves near Jack to a v within ±0.2 of the current one, then plays the intro pattern. At the
	/// pattern's 0.5 point it waits 1 s, runs animPlayFunc until it ends, and waits waitTime more,
	/// calling MoveAttackPattern with 0.0 every frame. After that the pattern runs on to its end.
	/// </summary>
	private IEnumerator PlayAnimationInFrontOfJack(IEnumerator animPlayFunc, float waitTime, float introWait = 0.0f) {
		{
			IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v + UnityEngine.Random.Range(-0.2f, 0.2f), introWait, 1.1f);
			while (goBackProcess.MoveNext()) yield return null;
		}
		float time = 0.0f;
		AttackPattern pattern = GetAttackPattern("intro");
		StartAttackPattern(pattern, true, true);
		Jukebox.Inst.PlayMusic("boss", 0.2f);
		while (true) {
			if (pattern.IsAt(0.5f)) {
				// In round 1 the balls are shown and collidable but flagged hidden, so shots
				// during the cut-scene clank without doing damage.
				if (this.mStage == Stage.Round1) {
					this.EnableCollisionLeftLegWeakPoints(true, true);
					this.EnableCollisionRightLegWeakPoints(true, true);
					this.mLeftHidden = true;
					this.mRightHidden = true;
					mFX.EnableBallRotation(true);
				}
				time = 0.0f;
				while (time < 1.0f) {
					MoveAttackPattern(pattern, 0.0f);
					time += UpdateMgr.Inst.deltaTime;
					pattern.DBG_Draw(this);
					yield return null;
				}
				{
					IEnumerator p = animPlayFunc;
					while (p.MoveNext()) {
						MoveAttackPattern(pattern, 0.0f);
						yield return null;
					}
				}
				time = 0.0f;
				while (time < waitTime) {
					MoveAttackPattern(pattern, 0.0f);
					time += UpdateMgr.Inst.deltaTime;
					pattern.DBG_Draw(this);
					yield return null;
				}
				if (this.mStage == Stage.Round1) {
					this.EnableCollisionLeftLegWeakPoints(true, true);
					this.EnableCollisionRightLegWeakPoints(true, true);
					mFX.EnableBallRotation(true);
					this.mLeftHidden = true;
					this.mRightHidden = true;
				}
				time = 0.0f;
			}
			float cur = MoveAttackPattern(pattern);
			if (cur < 0.0f) break;

			pattern.DBG_Draw(this);
			yield return null;
		}
		EndAttackPattern(pattern);
	}

	/// <summary>
	/// Handles at most one leg per call, left first. When neither flag is set it returns without
	/// yielding, so the stage loops can call it every frame; it does not clear the flags. The boss
	/// hides both balls with collision off, moves to within ±0.05 of Jack's v and kneels. With
	/// cutOffLeg, successive GoBackToStartPosition calls space out the zap, the explosion with the
	/// leg parts breaking, the sounds and the slow motion. Without it, the boss only waits at a
	/// spot within ±0.2.
	/// </summary>
	private IEnumerator HandleBrokenLeg(bool cutOffLeg) {
		if (this.mBrokenLeft) {
			StopGuns();
			EnableCollisionLeftLegWeakPoints(false, false);
			EnableCollisionRightLegWeakPoints(false, false);

			{
				IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.mJack.ParametricTransform.v + UnityEngine.Random.Range(-0.05f, 0.05f), 0.5f, 1.5f);
				while (goBackProcess.MoveNext()) yield return null;
			}

			mFX.OnKneeLeft();
			DamageFlash();

			if (cutOffLeg) {
				{
					IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v, 1.0f, 1.5f);
					while (goBackProcess.MoveNext()) yield return null;
				}

				this.leftLegZap.Zap();
				{
					IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v, 0.7f, 1.5f);
					while (goBackProcess.MoveNext()) yield return null;
				}

				mFX.ExplosionUpper();
				this.leftLegParts.Break();

				Jukebox.Inst.PlaySFX(this.legExplosionSound);
				Jukebox.Inst.PlaySFX(this.looseLegVoice);
				UpdateMgr.Inst.Slomo(0.1f, 1.0f, 0.9999995f);

				{
					IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v, 1.0f, 1.5f);
					while (goBackProcess.MoveNext()) yield return null;
				}
			} else {
				IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v + UnityEngine.Random.Range(-0.2f, 0.2f), 2.0f, 1.5f);
				while (goBackProcess.MoveNext()) yield return null;
			}
		} else if (this.mBrokenRight) {
			StopGuns();
			EnableCollisionLeftLegWeakPoints(false, false);
			EnableCollisionRightLegWeakPoints(false, false);

			{
				IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.mJack.ParametricTransform.v + UnityEngine.Random.Range(-0.05f, 0.05f), 0.5f, 1.5f);
				while (goBackProcess.MoveNext()) yield return null;
			}

			mFX.OnKneeRight();
			DamageFlash();

			if (cutOffLeg) {
				// The right leg also gets slow motion before its zap, so it slows down twice.
				UpdateMgr.Inst.Slomo(0.1f, 1.0f, 0.9999995f);

				{
					IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v, 1.0f, 1.5f);
					while (goBackProcess.MoveNext()) yield return null;
				}

				this.rightLegZap.Zap();
				{
					IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v, 0.7f, 1.5f);
					while (goBackProcess.MoveNext()) yield return null;
				}

				mFX.ExplosionUpper();
				this.rightLegParts.Break();

				Jukebox.Inst.PlaySFX(this.legExplosionSound);
				Jukebox.Inst.PlaySFX(this.looseLegVoice);

				UpdateMgr.Inst.Slomo(0.1f, 1.0f, 0.9999995f);

				{
					IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v, 1.0f, 1.5f);
					while (goBackProcess.MoveNext()) yield return null;
				}
			} else {
				IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v + UnityEngine.Random.Range(-0.2f, 0.2f), 2.0f, 1.5f);
				while (goBackProcess.MoveNext()) yield return null;
			}
		}
	}

	/// <summary>
	/// Plays the taunt, waits 1.33333 s of delta time, then hands over to StartEnemyIntro.
	/// </summary>
	private IEnumerator Intro() {
		mFX.PlayIntro();
		Jukebox.Inst.PlaySFX(tauntSound);

		float time = 0.0f;
		while (time < 1.33333f) {
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}

		base.StartEnemyIntro(false);
	}

	/// <summary>
	/// Runs round 1 after the intro cut-scene. Each pass picks pattern 1 or 2 (the int Random.Range
	/// excludes 3), and this also picks the gun: 1 uses the left, 2 the right. Cooldowns start at
	/// 0.5 s and the attack timer at 0.5, so the first burst fires after 1.1 s and then every 1.6
	/// s. A pass ends when the pattern finishes or a leg breaks. The outer loop repeats until both
	/// legs are at or below zero, then summons the minions.
	/// </summary>
	private IEnumerator Stage1() {
		mFX.EnableMiddleWeakPoint(false);
		this.mMinDistFromJack = EnemyMgr.Inst.minUDistFromJack;
		{
			IEnumerator process = PlayAnimationInFrontOfJack(Intro(), 0.9f, 0.0f);
			while (process.MoveNext()) yield return null;
		}
		HudUI.Inst.WatchEnemyEnergy(this, energyBarSpriteName);

		mDisplayState = DisplayState.Round1;

		mLeftHP = stage1LeftHP;
		mRightHP = stage1RightHP;

		mBrokenLeft = false;
		mBrokenRight = false;

		IEnumerator goBackProcess;
		this.mMinDistFromJack = this.round1MinDistanceFromJack;

		while (mLeftHP > 0 || mRightHP > 0) {
			this.mLeftHit = 0.5f;
			this.mRightHit = 0.5f;
			mAttackTimer = 0.5f;

			var rand = UnityEngine.Random.Range(1, 3);
			var pattern = GetAttackPattern(rand);
			StartAttackPattern(pattern, false, true);
			var gunHand = GunShootType.Right;
			if (rand == 1)
				gunHand = GunShootType.Left;

			while (true) {
				float cur = MoveAttackPattern(pattern);
				this.mLeftHit -= UpdateMgr.Inst.deltaTime;
				this.mRightHit -= UpdateMgr.Inst.deltaTime;

				// Dead legs stay hidden but keep their collision, so shots at them clank.
				if (this.mLeftHit < 0.0f) {
					if (this.mLeftHP <= 0) {
						EnableCollisionLeftLegWeakPoints(false, true);
					} else {
						EnableCollisionLeftLegWeakPoints(true, true);
					}
				}

				if (this.mRightHit < 0.0f) {
					if (this.mRightHP <= 0) {
						EnableCollisionRightLegWeakPoints(false, true);
					} else {
						EnableCollisionRightLegWeakPoints(true, true);
					}
				}

				mAttackTimer += UpdateMgr.Inst.deltaTime;
				if (mAttackTimer > 1.6f) {
					ShootGuns(gunHand);
					mAttackTimer = 0.0f;
				}

				{
					// Kneel reaction only; the leg is not cut off in round 1.
					IEnumerator brokenLegProcess = HandleBrokenLeg(false);
					while (brokenLegProcess.MoveNext()) yield return null;
				}

				if (mLeftHP == 0 && mRightHP == 0) {
					EndAttackPattern(pattern);
					StopGuns();
					break;
				}

				// Clearing the flags here stops HandleBrokenLeg from playing the reaction again on
				// the next pass.
				if (cur < 0.0f || this.mBrokenLeft || this.mBrokenRight) {
					this.mBrokenLeft = false;
					this.mBrokenRight = false;

					EndAttackPattern(pattern);
					StopGuns();

					goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.mJack.ParametricTransform.v + UnityEngine.Random.Range(-0.1f, 0.1f), 0.1f, 1.5f);
					while (goBackProcess.MoveNext()) yield return null;

					break;
				}

				pattern.DBG_Draw(this);
				yield return null;
			}
		}

		mDisplayState = DisplayState.BeforeMinion;

		// Balls stay hidden but collidable while the minions are summoned.
		EnableCollisionLeftLegWeakPoints(false, true);
		EnableCollisionRightLegWeakPoints(false, true);

		// AttackLogic replaces this with Round2 once Stage1 returns.
		this.mStage = Stage.Minions;

		{
			IEnumerator process = SummonMinions();
			while (process.MoveNext()) yield return null;
		}

		mDisplayState = DisplayState.Minion;
	}

	/// <summary>
	/// Starts the summon effect and plays its sound 0.4 s later.
	/// </summary>
	private IEnumerator PlaySummon() {
		mFX.PlaySummon();

		float time = 0.0f;
		while (time < 0.4f) {
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}

		Jukebox.Inst.PlaySFX(this.summonSound);
	}

	/// <summary>
	/// Uses the cut-scene distance and a 1.5 s intro wait. It then spawns the minions at the boss's
	/// own spline position, passing on comboCounter, and registers the spawn only when it is not
	/// null.
	/// </summary>
	private IEnumerator SummonMinions() {
		EnableCollisionLeftLegWeakPoints(false, true);
		EnableCollisionRightLegWeakPoints(false, true);

		this.mMinDistFromJack = EnemyMgr.Inst.minUDistFromJack;
		{
			IEnumerator process = PlayAnimationInFrontOfJack(PlaySummon(), 1.7f, 1.5f);
			while (process.MoveNext()) yield return null;
		}

		Enemy minionsInst = SpawnMgr.Inst.Spawn<Enemy>(this.minions, this.spline, this.coords, 0.0f, 0.0f, 0.0f, this.comboCounter, -1);
		if (minionsInst != null)
			EnemyMgr.Inst.AddEnemy(minionsInst, true);
		mMinionsInst = minionsInst as EnemyGroup;
	}

	/// <summary>
	/// Round 2. Each pass starts at Jack's v with 0.4 s cooldowns, a 10 s burst from both guns and
	/// pattern 3. Unlike round 1, dead legs lose their collision, and HandleBrokenLeg cuts the leg
	/// off. A break triggers no move back; the opening move of the next pass takes its place.
	/// </summary>
	private IEnumerator Stage2() {
		mFX.EnableMiddleWeakPoint(false);

		EnableCollisionLeftLegWeakPoints(false, true);
		EnableCollisionRightLegWeakPoints(false, true);

		mLeftHP = stage2LeftHP;
		mRightHP = stage2RightHP;

		mBrokenLeft = false;
		mBrokenRight = false;

		IEnumerator goBackProcess;
		this.mMinDistFromJack = this.round2MinDistanceFromJack;

		while (mLeftHP > 0 || mRightHP > 0) {
			{
				goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.mJack.ParametricTransform.v, 0.1f, 1.5f);
				while (goBackProcess.MoveNext()) yield return null;
			}

			this.mLeftHit = 0.4f;
			this.mRightHit = 0.4f;

			ShootGuns(GunShootType.Both);

			var pattern = GetAttackPattern(3);
			StartAttackPattern(pattern, false, true);

			while (true) {
				float cur = MoveAttackPattern(pattern);
				this.mLeftHit -= UpdateMgr.Inst.deltaTime;
				this.mRightHit -= UpdateMgr.Inst.deltaTime;

				if (this.mLeftHit < 0.0f) {
					if (this.mLeftHP <= 0) {
						EnableCollisionLeftLegWeakPoints(false, false);
					} else {
						EnableCollisionLeftLegWeakPoints(true, true);
					}
				}

				if (this.mRightHit < 0.0f) {
					if (this.mRightHP <= 0) {
						EnableCollisionRightLegWeakPoints(false, false);
					} else {
						EnableCollisionRightLegWeakPoints(true, true);
					}
				}

				{
					IEnumerator brokenLegProcess = HandleBrokenLeg(true);
					while (brokenLegProcess.MoveNext()) yield return null;
				}

				if (mLeftHP == 0 && mRightHP == 0) {
					EndAttackPattern(pattern);
					StopGuns();
					break;
				}

				if (cur < 0.0f || this.mBrokenLeft || this.mBrokenRight) {
					this.mBrokenLeft = false;
					this.mBrokenRight = false;
					EndAttackPattern(pattern);
					StopGuns();
					break;
				}

				pattern.DBG_Draw(this);
				yield return null;
			}
		}
	}

	/// <summary>
	/// The sound plays after 1 s and the sequence ends at 2.7 s, because time keeps counting across
	/// both loops.
	/// </summary>
	private IEnumerator Transform() {
		mFX.Transform();
		mFX.LowerToTankPosition();

		float time = 0.0f;
		while (time < 1.0f) {
			time += UpdateMgr.Inst.deltaTime;
			yield return null;
		}

		Jukebox.Inst.PlaySFX(this.transformSound);

		while (time < 2.7f) {
			time += UpdateMgr.Inst.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Round 3. The leg and hip parts break before the transform cut-scene, and the guns move to
	/// the round-3 offsets; after that only the middle point takes damage. Each pass flies pattern
	/// 5 with rocket volleys, then, if mHP is still positive, pattern 4 with a both-gun burst. mHP
	/// is checked only between patterns, so a pattern runs to its end after the last hit. The boss
	/// then plays the ending, waits 1 s of UpdateMgr time and unspawns.
	/// </summary>
	private IEnumerator Stage3() {
		EnableCollisionLeftLegWeakPoints(false, false);
		EnableCollisionRightLegWeakPoints(false, false);

		this.leftLegParts.Break();
		this.rightLegParts.Break();
		this.hipParts.Break();

		this.mLeftGunPos = ParametricCoords.FromVRU(this.round3LeftGunOffset);
		this.mRightGunPos = ParametricCoords.FromVRU(this.round3RightGunOffset);

		this.mMinDistFromJack = EnemyMgr.Inst.minUDistFromJack;
		{
			IEnumerator process = PlayAnimationInFrontOfJack(Transform(), 0.8f, 0.0f);
			while (process.MoveNext()) yield return null;
		}

		mFX.EnableMiddleWeakPoint(true);
		EnableCollisionLeftLegWeakPoints(false, false);
		EnableCollisionRightLegWeakPoints(false, false);

		this.mHP = stage3HP;
		IEnumerator goBackProcess = null;

		this.mMinDistFromJack = this.round3MinDistanceFromJack;

		this.shieldParts.Break();
		this.middleWeekPoint.layer = CollisionLayer.Enemy;

		while (this.mHP > 0) {
			this.mAttackTimer = 0.5f;
			ShootRockets(2);

			UpdateMgr.Inst.Slomo(0.1f, 0.4f, 0.9999995f);

			var pattern = GetAttackPattern(5);
			StartAttackPattern(pattern);

			while (true) {
				float cur = MoveAttackPattern(pattern);
				this.mAttackTimer += UpdateMgr.Inst.deltaTime;

				// Re-fires every 3 s. Two volleys take 4.6 s, so the new burst cancels the old one
				// before it ends.
				if (this.mAttackTimer > 3.0f) {
					ShootRockets(2);
					this.mAttackTimer = 0.0f;
				}

				if (cur < 0.0f) {
					this.EndAttackPattern(pattern);
					// StopGuns also ends any rocket volley, since they share the handle.
					StopGuns();
					goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v, 0.0f, 1.5f);
					while (goBackProcess.MoveNext()) yield return null;
					break;
				}

				pattern.DBG_Draw(this);
				yield return null;
			}

			if (this.mHP <= 0) break;

			// The large start value makes the first extra pair of shots fire on the first frame,
			// then one pair every 0.5 s on top of the burst.
			this.mAttackTimer = 1000.0f;

			pattern = GetAttackPattern(4);
			// Starting the burst cancels any rocket volley still on the shared handle.
			ShootGuns(GunShootType.Both);
			StartAttackPattern(pattern);

			while (true) {
				float cur = MoveAttackPattern(pattern);
				this.mAttackTimer += UpdateMgr.Inst.deltaTime;

				if (this.mAttackTimer > 0.5f) {
					mFX.ShootRightGun(this.mStage);
					Shoot(1, ref this.mRightGunPos);
					mFX.ShootLeftGun(this.mStage);
					Shoot(1, ref this.mLeftGunPos);
					this.mAttackTimer = 0.0f;
				}

				if (cur < 0.0f) {
					EndAttackPattern(pattern);
					StopGuns();
					goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v, 0.0f, 1.5f);
					while (goBackProcess.MoveNext()) yield return null;
					break;
				}

				pattern.DBG_Draw(this);
				yield return null;
			}
		}

		this.mMinDistFromJack = EnemyMgr.Inst.minUDistFromJack;

		{
			IEnumerator process = PlayEnding();
			while (process.MoveNext()) yield return null;
		}

		goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v, 1.0f, 1.5f);
		while (goBackProcess.MoveNext()) yield return null;

		float endTime = UpdateMgr.Inst.time + 1.0f;
		while (UpdateMgr.Inst.time < endTime) {
			yield return null;
		}

		SpawnMgr.Inst.Unspawn(this);
	}

	/// <summary>
	/// When the outro pattern reaches 0.7, a timed destruction sequence plays while the pattern is
	/// stepped with 0.0 each frame; afterwards the pattern runs on to its end.
	/// </summary>
	private IEnumerator PlayEnding() {
		{
			IEnumerator goBackProcess = GoBackToStartPosition(this.mMinDistFromJack, this.v + UnityEngine.Random.Range(-0.2f, 0.2f), 0.0f, 1.1f);
			while (goBackProcess.MoveNext()) yield return null;
		}

		bool lite = IsLite;
		float time = 0.0f;
		AttackPattern pattern = GetAttackPattern(lite ? "outroLite" : "outro");
		StartAttackPattern(pattern, true, true);

		if (lite) {
			HudUI.Inst.UnwatchEnemyEnergy(this);
		}

		while (true) {
			if (pattern.IsAt(0.7f)) {
				this.DamageFlash();
				mFX.ShowLeftBall(false);
				mFX.ShowRightBall(false);

				time = 0.0f;
				while (time < 0.5f) {
					MoveAttackPattern(pattern, 0.0f);
					time += UpdateMgr.Inst.deltaTime;
					yield return null;
				}

				Jukebox.Inst.PlaySFX(this.panicSound);
				DamageFlash();

				// time carries over from the 0.5 s loop, so this adds 0.3 s; with the lite limit
				// of 0.2 it adds nothing.
				while (time < (lite ? 0.2f : 0.8f)) {
					MoveAttackPattern(pattern, 0.0f);
					time += UpdateMgr.Inst.deltaTime;
					yield return null;
				}

				DamageFlash();

				if (!lite) {
					this.mFX.Final();
					this.finalZap.Zap();

					DamageFlash();
				}

				time = 0.0f;
				while (time < 2.7f) {
					MoveAttackPattern(pattern, 0.0f);
					time += UpdateMgr.Inst.deltaTime;
					pattern.DBG_Draw(this);
					yield return null;
				}

				if (!lite) {
					UnityEngine.Object.Instantiate(EnemyMgr.Inst.bossKaboomPrefab, this.target.position, this.target.rotation);
				}
				DamageFlash();

				time = 0.0f;
				while (time < 0.5f) {
					MoveAttackPattern(pattern, 0.0f);
					time += UpdateMgr.Inst.deltaTime;
					pattern.DBG_Draw(this);
					yield return null;
				}

				DamageFlash();

				if (!lite) {
					ParametricTransform ptrans = (ParametricTransform)UnityEngine.Object.Instantiate(EnemyMgr.Inst.bossKaboom2Prefab, this.target.position, mJack.ParametricTransform.target.rotation);
					ptrans.transform.parent = this.transform;

					ExplosionHelper.Show(EnemyMgr.Inst.hugeExplosionEffectPrefab, this.target.position, this.target.rotation, this.explosionSound);

					this.finalParts.Break();
					UpdateMgr.Inst.Slomo(0.1f, 0.4f, 0.9999995f);

					time = 0.0f;
					while (time < 0.75f) {
						MoveAttackPattern(pattern, 0.0f);
						time += UpdateMgr.Inst.deltaTime;
						pattern.DBG_Draw(this);
						yield return null;
					}

					SpawnMgr.Inst.Spawn<ParametricTransform>(this.dropItemDeathPrefab, this.spline, this.coords).AutoDespawnAtDistance(-1.0f);

					HudUI.Inst.UnwatchEnemyEnergy(this);

					// The evil-ink variant unlocks its own achievement; otherwise the regular one
					// unlocks on every level except LevelSpace01.
					if (this.isEvilInkBot) {
						FBAchievement.Inst.Unlock("EvilInkBotToy");
					} else if (LevelLoader.Inst.currentLevel != "LevelSpace01") {
						FBAchievement.Inst.Unlock("RobotankToy");
					}

					time = 0.0f;
					while (time < 1.0f) {
						MoveAttackPattern(pattern, 0.0f);
						time += UpdateMgr.Inst.deltaTime;
						pattern.DBG_Draw(this);
						yield return null;
					}
				}

				this.mFX.EnableBallRotation(true);
				this.mFX.ShowLeftBall(false);
				this.mFX.ShowRightBall(false);
			}

			float cur = MoveAttackPattern(pattern);
			if (cur < 0.0f) break;

			pattern.DBG_Draw(this);
			yield return null;
		}

		EndAttackPattern(pattern);

		// In the lite case the boss unspawns itself here; otherwise Stage3 does it after this
		// returns.
		if (lite) {
			Jukebox.Inst.PlayMusic("SpaceTheme", 2.0f);
			SpawnMgr.Inst.Unspawn(this);
		}
	}

	/// <summary>
	/// Each call runs only the sequence for the current mStage and then moves mStage on, so
	/// successive calls step through the fight. Round1 runs Stage1, which already summons the
	/// minions, and moves to Round2; Round2 moves to Round3; Stage3 ends with the boss unspawned.
	/// </summary>
	protected IEnumerator AttackLogic(string attackPattern) {
		if (mStage == Stage.Round1) {
			// Keeps the bar at zero through the intro cut-scene, until Stage1 sets Round1.
			mDisplayState = DisplayState.None;
			{
				IEnumerator process = Stage1();
				while (process.MoveNext()) {
					yield return null;
				}
			}
			this.mStage = Stage.Round2;
			// Stage2 sets the same values again when it starts.
			this.mLeftHP = stage2LeftHP;
			this.mRightHP = stage2RightHP;
		} else if (mStage == Stage.Minions) {
			{
				IEnumerator process = SummonMinions();
				while (process.MoveNext()) {
					yield return null;
				}
			}
			this.mStage = Stage.Round2;
		} else if (mStage == Stage.Round2) {
			mDisplayState = DisplayState.Round2;
			{
				IEnumerator process = Stage2();
				while (process.MoveNext()) {
					yield return null;
				}
			}
			this.mStage = Stage.Round3;
		} else if (mStage == Stage.Round3) {
			mDisplayState = DisplayState.Round3;
			{
				IEnumerator process = Stage3();
				while (process.MoveNext()) {
					yield return null;
				}
			}
		}

		EndAttack();
	}

	/// <summary>
	/// Maps progress onto one bar split in thirds: round 1 spans 0.6666 to 0.9999, the minion phase
	/// 0.3333 to 0.6666, and round 2 spans 0 to 0.3333. For example, 2 + 1 leg HP left of 3 + 3 in
	/// round 1 gives 0.5 × 0.3333 + 0.6666 ≈ 0.833. Round 3 uses the full range, so mHP 2 of 3
	/// gives 0.667.
	/// </summary>
	public override float GetDisplayHP() {
		if (mDisplayState == DisplayState.None) return 0.0f;

		// Clamped because leg damage can take HP below zero.
		int leftHP = MathUtil.Max(0, mLeftHP);
		int rightHP = MathUtil.Max(0, mRightHP);

		if (mDisplayState == DisplayState.Round1) {
			float percent = (float)(leftHP + rightHP) / (float)(stage1LeftHP + stage1RightHP);
			return 0.3333f * percent + 0.6666f;
		} else if (mDisplayState == DisplayState.BeforeMinion) {
			return 0.6666f;
		} else if (mDisplayState == DisplayState.Minion) {
			if (mMinionsInst != null) {
				return 0.3333f * mMinionsInst.GetDisplayHP() + 0.3333f;
			}
			return 0.3333f;
		} else if (mDisplayState == DisplayState.Round2) {
			float percent = (float)(leftHP + rightHP) / (float)(stage2LeftHP + stage2RightHP);
			return 0.3333f * percent;
		} else if (mDisplayState == DisplayState.Round3) {
			return (float)this.mHP / (float)stage3HP;
		} else {
			return 1.0f;
		}

	}
}
