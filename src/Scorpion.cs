/*
 * Runs a three-round boss fight on a tube-shaped track as a chain of coroutines. OnWake assigns
 * the Enemy behaviour delegates and subscribes PostCollisionUpdate, which maps claw, tail and
 * armour transforms into parametric collision offsets each frame; the shooting coroutines read the
 * cached shoot coordinates it produces. AttackLogic runs DoRound1, DoRound2 and DoRound3 in that
 * order. Each round repeats its attacks until every entry in parts is dead, then calls
 * ResetWeakPoints, which advances mResetCount. GetDisplayHP combines that count with the weak
 * points' HP ratios into a single bar.
 */
using UnityEngine;
using System.Collections;

public class Scorpion : Enemy
{
	/// <summary>
	/// World-space sources that PostCollisionUpdate converts every frame into mLeftShootPoint,
	/// mRightShootPoint and mTailShootPoint.
	/// </summary>
	public Transform leftClawShootPoint;
	public Transform rightClawShootPoint;
	public Transform tailShootPoint;

	/// <summary>
	/// RamAttack puts both claw bodies on EnemyBullet for its 0.9 s charge and sets them to
	/// Disabled afterwards. PostCollisionUpdate moves all three bodies every frame.
	/// </summary>
	public CollisionBody leftClawCollision;
	public CollisionBody rightClawCollision;
	public CollisionBody tailCollision;

	/// <summary>
	/// _ShootClaw hides a claw's renderer from the moment its claw is fired until 0.3 s later.
	/// </summary>
	public MeshRenderer leftClawRenderer;
	public MeshRenderer rightClawRenderer;

	public ParametricTransform dropItemDeathPrefab;

	const string missedSound	= "Hit";
	const string hitSound 	  	= "EnemyExplode1";
	const string explosionSound = "EnemyExplode2";

	/// <summary>
	/// Breakable weak points. IsDead reports true only when all of them are dead, and that ends the
	/// current round's attack loop.
	/// </summary>
	public WeakPoint[] parts;

	/// <summary>
	/// Armour piece that takes no damage. A hit from a player bullet shows the clank effect at the
	/// bullet's root position, rotated like target. Hits from any other layer are ignored.
	/// </summary>
	[System.Serializable]
	public class InvinciblePart
	{
		public Transform target;
		public CollisionBody collision;

		/// <summary>
		/// The collision callback is registered only on the first wake. Later wakes leave the
		/// existing registration in place.
		/// </summary>
		public void Initialize(bool firstTime, Scorpion boss)
		{
			if (firstTime)
				CollisionBody.SetupCallbacks(collision, OnCollision, null);
		}

		void OnCollision(CollisionBody other, CollisionBody self)
		{
			if (other.layer == CollisionLayer.PlayerBullet)
			{
				ExplosionHelper.Show(EnemyMgr.Inst.clankPrefab, other.root.position, target.rotation, missedSound);
			}
		}
	}

	/// <summary>
	/// PostCollisionUpdate refreshes the collision offsets of these pieces each frame from their
	/// target transforms.
	/// </summary>
	public InvinciblePart[] invincibleParts;

	ScorpionFX mFX;
	ParametricCoords mLeftShootPoint;
	ParametricCoords mRightShootPoint;
	ParametricCoords mTailShootPoint;
	PartsFX mPartsFX;
	/// <summary>
	/// Holds -1 until DoIntro sets it to 0 when the HP bar is attached. Each ResetWeakPoints call
	/// then adds one, giving 1 after round 1, 2 after round 2 and 3 after round 3. GetDisplayHP
	/// picks its band from this value.
	/// </summary>
	int mResetCount;

	/// <summary>
	/// Forward u gap from the player that most positioning calls try to keep.
	/// </summary>
	float minDistFromJack = 22f;

	/// <summary>
	/// FX are paused or resumed only when the base class accepts the freeze change, so the visuals
	/// stay in step with the enemy state.
	/// </summary>
	public override bool Freeze(bool freeze)
	{
		if (base.Freeze(freeze))
		{
			mFX.Pause(freeze);

			return true;
		}

		return false;
	}

	/// <summary>
	/// Both weak-point handlers play the same FX hit flash. A plain hit shows the poof effect; a
	/// break shows the impact effect.
	/// </summary>
	bool OnWeakPointHit(WeakPoint point)
	{
		mFX.PlayHit();
		ExplosionHelper.Show(EnemyMgr.Inst.simpleExplosionPoofPrefab, point.mPiece.position, point.mPiece.rotation, hitSound);

		return true;
	}

	bool OnWeakPointBreak(WeakPoint point)
	{
		mFX.PlayHit();
		ExplosionHelper.Show(EnemyMgr.Inst.impactPrefab, point.mPiece.position, point.mPiece.rotation, hitSound);

		return true;
	}

	/// <summary>
	/// Each delegate is filled in only when it is still null, so a value set earlier is kept. All
	/// of them are assigned before base.OnWake runs.
	/// </summary>
	protected override void OnWake(bool firstTime)
	{
		if (mDefault == null)
			mDefault = DoDefaultSequence;
		if (mRetreat == null)
			mRetreat = RetreatLogic;
		if (mCustom == null)
			mCustom = DoCustomIntroSequence;
		if (mIdle == null)
			mIdle = IdleLogic;
		if (mAttack == null)
			mAttack = AttackLogic;

		base.OnWake(firstTime);

		// The component lookups happen only on the first wake. mFX must exist before the
		// Initialize call below.
		if (firstTime)
		{
			mFX = GetComponent<ScorpionFX>();
			mLeftShootPoint = new ParametricCoords();
			mRightShootPoint = new ParametricCoords();
			mTailShootPoint = new ParametricCoords();
			mPartsFX = GetComponent<PartsFX>();
			mPartsFX.Initialize();
		}

		mFX.Initialize(firstTime);

		// OnSleep removes this subscription, so each wake/sleep pair leaves at most one handler
		// attached.
		UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
		for (int i = 0; i < parts.Length; ++i)
		{
			parts[i].Initialize(firstTime, this, OnWeakPointHit, OnWeakPointBreak, true);
		}
		// Initialize puts the points on the Enemy layer; they stay hidden until a retreat shows them.
		EnableWeakPoints(false);

		for (int i = 0; i < invincibleParts.Length; ++i)
			invincibleParts[i].Initialize(firstTime, this);

		// Setting mResetCount to -1 makes GetDisplayHP show 0 until the intro finishes.
		mSpeedEase = 0.97f;
		mResetCount = -1;
	}

	protected override void OnSleep()
	{
		base.OnSleep();
		UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;
		mFX.Uninitialize();
		mPartsFX.Reset();
	}

	/// <summary>
	/// Returns true only when no part reports alive. An empty parts array also counts as dead.
	/// </summary>
	bool IsDead()
	{
		for (int i = 0; i < parts.Length; ++i)
		{
			if (!parts[i].IsDead())
				return false;
		}

		return true;
	}

    void LateUpdate()
    {
        for (int i = 0; i < parts.Length; ++i)
        {
            parts[i].LateUpdate();
        }
    }

	/// <summary>
	/// Reset receives the round number (DoRound3 passes -1). The counter increment moves
	/// GetDisplayHP to its next band.
	/// </summary>
	void ResetWeakPoints(int round)
	{
		for (int i = 0; i < parts.Length; ++i)
		{
			parts[i].Reset(round);
		}

		// Reset puts the points on the Enemy layer; they stay hidden until a retreat shows them.
		EnableWeakPoints(false);

		mResetCount++;
	}

	void OffsetWeakPoints(bool enable)
	{
		for (int i = 0; i < parts.Length; ++i)
		{
			parts[i].OffsetPiece(enable);
		}
	}

	void BreakPieces()
	{
		for (int i = 0; i < parts.Length; ++i)
		{
			parts[i].Break();
		}
	}

	/// <summary>
	/// Enabling puts only living points on the Enemy layer. Dead points stay Disabled, so a broken
	/// point cannot be hit again.
	/// </summary>
	void EnableWeakPoints(bool enabled)
	{
		for (int i = 0; i < parts.Length; ++i)
		{
			if (enabled)
			{
				if (parts[i].IsDead())
					parts[i].collision.layer = CollisionLayer.Disabled;
				else
					parts[i].collision.layer = CollisionLayer.Enemy;
			}
			else
			{
				parts[i].collision.layer = CollisionLayer.Disabled;
			}
		}
	}

	void UpdateWeakPointPosition()
	{
		for (int i = 0; i < parts.Length; ++i)
		{
			UpdateCollisionFromTransform(parts[i].collision, parts[i].target, true);
		}
	}

	/// <summary>
	/// The transform's world position is converted into the boss root's local space and then into a
	/// parametric offset. When calculateU is false, only local x and y are passed to the
	/// conversion. The body's offset vector is stored in (v, r, u) order. The offset is returned so
	/// callers can cache it as shoot coordinates.
	/// </summary>
	ParametricCoords UpdateCollisionFromTransform(CollisionBody body, Transform trans, bool calculateU)
	{
		Vector3 pos = mRoot.InverseTransformPoint(trans.position);
		ParametricCoords offset;
		if (calculateU)
			offset = GetParametricOffsetFromEuclidOffset(pos);
		else
			offset = GetParametricOffsetFromEuclidXYOffset(pos.x, pos.y);
		body.offset = new Vector3(offset.v, offset.r, offset.u);

		return offset;
	}

	/// <summary>
	/// The claws use the XY-only conversion. The tail and armour use the full 3D one.
	/// </summary>
	void PostCollisionUpdate()
	{
		mLeftShootPoint = UpdateCollisionFromTransform(leftClawCollision, leftClawShootPoint, false);
		mRightShootPoint = UpdateCollisionFromTransform(rightClawCollision, rightClawShootPoint, false);
		mTailShootPoint = UpdateCollisionFromTransform(tailCollision, tailShootPoint, true);
		for (int i = 0; i < invincibleParts.Length; ++i)
			UpdateCollisionFromTransform(invincibleParts[i].collision, invincibleParts[i].target, true);
	}

	/// <summary>
	/// Idle and retreat both yield forever, so the boss takes no action in those states.
	/// </summary>
	protected IEnumerator IdleLogic()
	{
		while (true)
		{
			yield return null;
		}
	}

	protected IEnumerator RetreatLogic()
	{
		while (true)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Picks the foreshadow pass or the full intro and steps it one frame per MoveNext.
	/// </summary>
	protected IEnumerator DoCustomIntroSequence()
	{
		IEnumerator intro;
		if (foreShadow)
			intro = DoForeshadow();
		else
			intro = DoIntro();
		while (intro.MoveNext())
			yield return null;
	}

	/// <summary>
	/// Walks the Foreshadow pattern while turning to face its direction of travel, then plays
	/// Retreat and unspawns the boss without starting a fight.
	/// </summary>
	IEnumerator DoForeshadow()
	{
		mState = State.CustomIntro;

		mFX.Flip(true);
		Jukebox.Inst.PlayMusic("boss", 0.2f);

		AttackPattern pattern = GetAttackPattern("Foreshadow");
		Quaternion rot = new Quaternion();
		StartAttackPattern(pattern, startFromCurrentPos: true);
		while (true)
		{
			// A negative return is treated as the end of the pattern; the loop breaks before
			// drawing.
			float cur = MoveAttackPattern(pattern, 1f);
			// Each frame rot eases toward a look rotation built from the negated pattern
			// derivative with down as the up vector. The rotor takes this value.
			rot = Ease.Towards(rot, Quaternion.LookRotation(-pattern.deriv, -Vector3.up), 0.99f);
			mFX.rotor.localRotation = rot;
			PlayScorpionWalkSFX();

			if (cur < 0f)
				break;

			pattern.DBG_Draw(this);
			yield return null;
		}
		EndAttackPattern(pattern);
		EndCustomIntro();
		mFX.Play(ScorpionFX.Name.Retreat);
		SpawnMgr.Inst.Unspawn(this);
	}

	/// <summary>
	/// After the Intro pattern, a series of GoBackToStartPosition holds keep the boss
	/// minDistFromJack ahead of the player's v, with FX cues between them. Setting mResetCount to 0
	/// when the HP bar is attached starts the HP display.
	/// </summary>
	IEnumerator DoIntro()
	{
		mState = State.CustomIntro;

		mFX.Flip(true);
		Jukebox.Inst.PlayMusic("boss", 0.2f);

		AttackPattern pattern = GetAttackPattern("Intro");
		Quaternion rot = new Quaternion();
		StartAttackPattern(pattern, startFromCurrentPos: true);
		while (true)
		{
			float cur = MoveAttackPattern(pattern, 1f);
			rot = Ease.Towards(rot, Quaternion.LookRotation(-pattern.deriv, -Vector3.up), 0.99f);
			mFX.rotor.localRotation = rot;
			PlayScorpionWalkSFX();

			if (cur < 0f)
				break;

			pattern.DBG_Draw(this);
			yield return null;
		}
		EndAttackPattern(pattern);


		{
			IEnumerator goBackProcess = GoBackToStartPosition(minDistFromJack, mJack.v, 0f, 1.5f);
			while (goBackProcess.MoveNext())
			{
				// While the boss settles, the rotor eases toward a 180° turn about X.
				rot = Ease.Towards(rot, Quaternion.Euler(180f, 0f, 0f), 0.99f);
				mFX.rotor.localRotation = rot;
				PlayScorpionWalkSFX();
				yield return null;
			}
		}

		mFX.Play(ScorpionFX.Name.BreakInto);
		yield return null;

		mFX.Flip(false);
		{
			IEnumerator goBackProcess = GoBackToStartPosition(minDistFromJack, mJack.v, 2f, 1.5f);
			while (goBackProcess.MoveNext())
			{
				yield return null;
			}
		}

		mFX.Play(ScorpionFX.Name.ShowTime);
		{
			IEnumerator goBackProcess = GoBackToStartPosition(minDistFromJack, mJack.v, 3f, 1.5f);
			while (goBackProcess.MoveNext())
			{
				PlayScorpionWalkSFX();
				yield return null;
			}
		}

		StartEnemyIntro();
		PlayIntroSFX();
		{
			IEnumerator goBackProcess = GoBackToStartPosition(minDistFromJack, mJack.v, 1f, 1.5f);
			while (goBackProcess.MoveNext())
			{
				yield return null;
			}
		}
		mFX.PlayNav();
		HudUI.Inst.WatchEnemyEnergy(this, energyBarSpriteName);

		mResetCount = 0;

		// The two claws fire as separate sequences. The loop runs until the position hold is done
		// and also at least 0.05 s has passed, so the right claw always follows the left by at
		// least that long.
		ShootClaw(true);
		{
			IEnumerator goBackProcess = GoBackToStartPosition(minDistFromJack, mJack.v, 0.2f, 1.5f);
			float time = 0f;
			while (goBackProcess.MoveNext() || time < 0.05f)
			{
				yield return null;
				time += UpdateMgr.Inst.deltaTime;
			}
		}
		ShootClaw(false);
		UpdateWeakPointPosition();

		EndCustomIntro();
		// Hands control to the attack delegate, which is AttackLogic unless set earlier.
		Attack(0);
	}

	/// <summary>
	/// Returns only after the boss has stayed lined up in front of the player for a full second.
	/// arcGap turns the v gap into arc length, treating v as a fraction of a full turn. Example: a
	/// gap of 0.1 on radius 5 gives 0.1 × 5 × 2π ≈ 3.14, which falls inside ±4 but outside ±1.
	/// </summary>
	IEnumerator StayInFrontOfJack()
	{
		float lineUpTime = 0f;
		float shootTimer = 0f;
		float arcGap = GetVDistFromJack() * GetCurrentTubeRadius() * 2f * Mathf.PI;
		// lineUpTime builds up only while the arc gap stays within ±6, and resets to 0 outside it. So
		// the loop ends only after 1 s spent continuously roughly lined up with the player. shootTimer
		// makes the boss fire a claw about once per second while it waits.
		while (lineUpTime < 1f)
		{
			if (-6f < arcGap && arcGap < 6f)
				lineUpTime += UpdateMgr.Inst.deltaTime;
			else
				lineUpTime = 0f;

			shootTimer += UpdateMgr.Inst.deltaTime;
			if (shootTimer > 1f)
			{
				shootTimer = 0f;
				// The claw is chosen by the sign of the gap: left when the gap is positive.
				ShootClaw(arcGap > 0f);
			}

			ParametricCoords jackCoords = mJack.ParametricTransform.coords;
			jackCoords.u += minDistFromJack;
			jackCoords.r = coords.r;

			// The last argument steps down as the gap closes: 20 when far, 4 inside ±4, and 1
			// inside ±1.
			if (-1f < arcGap && arcGap < 1f)
				MoveToPositionWithConstV(ref jackCoords, 0.7f, 1f);
			else if (-4f < arcGap && arcGap < 4f)
				MoveToPositionWithConstV(ref jackCoords, 0.7f, 4f);
			else
				MoveToPositionWithConstV(ref jackCoords, 0.7f, 20f);

			yield return null;

			arcGap = GetVDistFromJack() * GetCurrentTubeRadius() * 2f * Mathf.PI;
		}
	}

	/// <summary>
	/// shoot makes the boss fire claws during the retreat. showWeakPoints chooses an exposed
	/// retreat instead of burrowing under. dontWait skips the line-up and the ram pattern and goes
	/// straight to the charge.
	/// </summary>
	IEnumerator RamAttack(bool shoot, bool showWeakPoints, bool dontWait = false)
	{
		if (!dontWait)
		{
			IEnumerator stay = StayInFrontOfJack();
			while (stay.MoveNext())
			{
				yield return null;
			}

			Jukebox.Inst.PlaySFX("ScorpionRoar", 1f);

			// Ram into the ground!
			AttackPattern pattern = GetAttackPattern("RamAttack");
			StartAttackPattern(pattern, startFromCurrentPos: true);
			while (true)
			{
				PlayScorpionWalkSFX();
				float cur = MoveAttackPattern(pattern, 1f);
				if (cur < 0f)
					break;

				pattern.DBG_Draw(this);
				yield return null;
			}
			EndAttackPattern(pattern);
		}

		mFX.Play(ScorpionFX.Name.RamAttack);
		UpdateMgr.Inst.Slomo(0.25f, 0.6f, 0.9999995f, false);

		// The claws count as enemy bullets only during the charge and are switched back to Disabled
		// right after it.
		leftClawCollision.layer = CollisionLayer.EnemyBullet;
		rightClawCollision.layer = CollisionLayer.EnemyBullet;

		// The forward gap is sampled once, so the charge keeps the same offset from the player
		// while keeping its own V. The claws hurt the player only during this 0.9 s window.
		float uGap = GetUDistFromJack();

		float t = 0f;
		while (t < 0.9f)
		{
			ParametricCoords jackCoords = mJack.ParametricTransform.coords;
			jackCoords.v = coords.v;
			jackCoords.u += uGap;
			jackCoords.r = coords.r;

			MoveToPosition(ref jackCoords, 1f);

			yield return null;
			t += UpdateMgr.Inst.deltaTime;
		}

		leftClawCollision.layer = CollisionLayer.Disabled;
		rightClawCollision.layer = CollisionLayer.Disabled;

		if (showWeakPoints)
		{
			{
				// The boss settles at a close 5-unit u gap before exposing its weak points.
				IEnumerator goBackProcess = GoBackToStartPosition(5.0f, v, 0.3f, 1.5f);
				while (goBackProcess.MoveNext())
				{
					yield return null;
				}
			}

			mFX.Play(ScorpionFX.Name.Retreat);
			EnableWeakPoints(true);
			// Starting the timer at -0.7 delays the first claw by 1.0 s. After that, claws
			// alternate every 0.3 s plus the frame that fires. Firing stops once every weak point
			// is dead.
			float attackTimer = -0.7f;
			bool isLeft = true;

			AttackPattern retreat = GetAttackPattern("Retreat");
			StartAttackPattern(retreat, startFromCurrentPos: false);
			while (true)
			{
				PlayScorpionWalkSFX();
				if (shoot && !IsDead())
				{
					if (attackTimer >= 0.3f)
					{
						ShootClaw(isLeft);
						isLeft = !isLeft;
						attackTimer = 0f;
					}
					else
					{
						attackTimer += UpdateMgr.Inst.deltaTime;
					}
				}

				float cur = MoveAttackPattern(retreat, 1f);
				if (cur < 0f)
					break;

				retreat.DBG_Draw(this);
				// Weak-point collision follows the animated pieces only while they are hittable.
				UpdateWeakPointPosition();
				yield return null;
			}
			EndAttackPattern(retreat);
			EnableWeakPoints(false);
			mFX.PlayNav();
		}
		else
		{
			mFX.Play(ScorpionFX.Name.BreakInto);
			yield return null;

			mFX.Flip(true);
			{
				IEnumerator goBackProcess = GoBackToStartPosition(this.u - mJack.u, v, 1f, 1.5f);
				while (goBackProcess.MoveNext())
				{
					yield return null;
				}
			}
			AttackPattern retreatUnder = GetAttackPattern("RetreatUnder");
			Quaternion rot = new Quaternion();
			StartAttackPattern(retreatUnder, startFromCurrentPos: true);
			while (true)
			{
				PlayScorpionWalkSFX();
				float cur = MoveAttackPattern(retreatUnder, 1f);
				rot = Ease.Towards(rot, Quaternion.LookRotation(-retreatUnder.deriv, -Vector3.up), 0.99f);
				mFX.rotor.localRotation = rot;

				if (cur < 0f)
					break;

				retreatUnder.DBG_Draw(this);
				yield return null;
			}
			EndAttackPattern(retreatUnder);

			mFX.Play(ScorpionFX.Name.BreakInto);
			yield return null;

			mFX.Flip(false);
			{
				IEnumerator goBackProcess = GoBackToStartPosition(minDistFromJack, v, 0.6f, 1.5f);
				while (goBackProcess.MoveNext())
				{
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// After a 0.2 s wind-up, a bullet spawns 3 units behind the claw point in u (type 0 for left,
	/// 1 for right). The matching claw mesh is hidden for 0.3 s.
	/// </summary>
	IEnumerator _ShootClaw(bool isLeft)
	{
		mFX.PlayShoot(isLeft);
		{
			float shootTimer = 0f;
			while (shootTimer < 0.2f)
			{
				yield return null;
				shootTimer += UpdateMgr.Inst.deltaTime;
			}
		}
		{
			ParametricCoords shootCoordsTemp;
			if (isLeft)
			{
				shootCoordsTemp = mLeftShootPoint;

				shootCoordsTemp.u -= 3f;
				Shoot(0, ref shootCoordsTemp);
				Jukebox.Inst.PlaySFX("ScorpionAttack", 1f);
				leftClawRenderer.enabled = false;
			}
			else
			{
				shootCoordsTemp = mRightShootPoint;

				shootCoordsTemp.u -= 3f;
				Shoot(1, ref shootCoordsTemp);
				Jukebox.Inst.PlaySFX("ScorpionAttack", 1f);
				rightClawRenderer.enabled = false;
			}
		}
		{
			float shootTimer = 0f;
			while (shootTimer < 0.3f)
			{
				yield return null;
				shootTimer += UpdateMgr.Inst.deltaTime;
			}
		}
		if (isLeft)
		{
			leftClawRenderer.enabled = true;
		}
		else
		{
			rightClawRenderer.enabled = true;
		}
	}

	/// <summary>
	/// The claw shot runs as its own UpdateMgr sequence, so callers continue without waiting for
	/// it.
	/// </summary>
	void ShootClaw(bool isLeft)
	{
		UpdateMgr.Inst.StartSequence(this, _ShootClaw(isLeft));
	}

	/// <summary>
	/// Runs for 2.25 s. The tail laser (type 2) is created after 0.6 s and re-anchored to the tail
	/// point every frame. The boss follows the player's u plus minDistFromJack while keeping its
	/// own v and r.
	/// </summary>
	IEnumerator ShootLaser(bool isLeft)
	{
		BulletParam bullet = null;
		if (isLeft)
			mFX.Play(ScorpionFX.Name.LaserL);
		else
			mFX.Play(ScorpionFX.Name.LaserR);

		float t = 0f;
		while (t < 2.25f)
		{
			// Move tail forward.
			if (bullet == null && 0.6f < t)
			{
				// Create laser.
				bullet = Shoot(2, ref mTailShootPoint);
			}

			if (bullet != null)
				bullet.SetOffset(ref mTailShootPoint);

			// Bring closer to player.
			ParametricCoords jackCoords = mJack.ParametricTransform.coords;
			jackCoords.u += minDistFromJack;
			jackCoords.v = coords.v;
			jackCoords.r = coords.r;

			MoveToPosition(ref jackCoords, 1f);
			yield return null;

			t += UpdateMgr.Inst.deltaTime;
		}
	}

	/// <summary>
	/// Repeats a non-shooting ram with exposed weak points until all of them are dead. Recovery
	/// then runs 0.3 s into a 4-unit hold, resets the points for round 1 with slow motion, and
	/// finishes the hold.
	/// </summary>
	IEnumerator DoRound1()
	{
		while (!IsDead())
		{
			{
				IEnumerator ram = RamAttack(false, true);
				while (ram.MoveNext())
				{
					yield return null;
				}
			}
			{
				IEnumerator pause = GoBackToStartPosition(minDistFromJack, mJack.v, 1f, 1.5f);
				while (pause.MoveNext())
				{
					yield return null;
				}
			}
		}

		Jukebox.Inst.PlaySFX("ScorpionReform", 1f);
		mFX.Play(ScorpionFX.Name.Recovery1);
		{
			IEnumerator pause = GoBackToStartPosition(minDistFromJack, mJack.v, 4f, 1.5f);
			float time = 0f;
			// The loop exits either when the hold ends or after 0.3 s, whichever comes first. The
			// reset therefore happens mid-hold.
			while (pause.MoveNext() && time < 0.3f)
			{
				yield return null;
				time += UpdateMgr.Inst.deltaTime;
			}
			ResetWeakPoints(1);
			UpdateMgr.Inst.Slomo(0.25f, 0.6f, 0.9999995f, false);

			while (pause.MoveNext())
			{
				yield return null;
			}
		}
	}

    /// <summary>
    /// Each cycle fires two lasers from alternating sides, starting on a random side. A ram with
    /// claw fire during the exposed retreat follows. Recovery mirrors round 1 but resets for round
    /// 2.
    /// </summary>
    IEnumerator DoRound2()
    {
        while (!IsDead())
        {
			bool isLeft = Random.Range(0f, 1f) > 0.5f;

			for (int i = 0; i < 2; i++)
			{
				{
					IEnumerator stay = StayInFrontOfJack();
					while (stay.MoveNext())
					{
						yield return null;
					}
				}
				{
					IEnumerator laser = ShootLaser(isLeft);
					while (laser.MoveNext())
					{
						yield return null;
					}
				}

				isLeft = !isLeft;
			}

			{
				IEnumerator ram = RamAttack(true, true);
				while (ram.MoveNext())
				{
					yield return null;
				}
			}
			{
				IEnumerator pause = GoBackToStartPosition(minDistFromJack, mJack.v, 1f, 1.5f);
				while (pause.MoveNext())
				{
					yield return null;
				}
			}
        }
		Jukebox.Inst.PlaySFX("ScorpionReform", 1f);
		mFX.Play(ScorpionFX.Name.Recovery2);
		{
			IEnumerator pause = GoBackToStartPosition(minDistFromJack, mJack.v, 4f, 1.5f);
			float time = 0f;
			while (pause.MoveNext() && time < 0.3f)
			{
				yield return null;
				time += UpdateMgr.Inst.deltaTime;
			}
			ResetWeakPoints(2);
			UpdateMgr.Inst.Slomo(0.25f, 0.6f, 0.9999995f, false);

			while (pause.MoveNext())
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Exposes the weak points along the AttackLeft or AttackRight pattern, chosen at random, and
	/// fires alternating claws with the same 1.0 s then 0.3 s rhythm as the ram retreat.
	/// </summary>
	IEnumerator CircleShoot()
	{
		bool isLeft = Random.Range(0f, 1f) > 0.5f;

		mFX.Play(ScorpionFX.Name.Retreat);
    	EnableWeakPoints(true);

	    AttackPattern pattern;
	    if (isLeft)
	    	pattern = GetAttackPattern("AttackLeft");
	    else
	    	pattern = GetAttackPattern("AttackRight");
	    
	    float attackTimer = -0.7f;
	    StartAttackPattern(pattern, startFromCurrentPos: false);
		while (true)
		{
			if (!IsDead())
			{
				if (attackTimer >= 0.3f)
				{
					ShootClaw(isLeft);
					isLeft = !isLeft;
					attackTimer = 0f;
				}
				else
				{
					attackTimer += UpdateMgr.Inst.deltaTime;
				}
			}
			float cur = MoveAttackPattern(pattern, 1f);

			if (cur < 0f)
				break;

			pattern.DBG_Draw(this);
			UpdateWeakPointPosition();
			yield return null;
		}
		EndAttackPattern(pattern);
		EnableWeakPoints(false);

		mFX.PlayNav();
	}

	/// <summary>
	/// Cycle: burrow ram, then an immediate exposed ram, two lasers, a full shooting ram, one
	/// laser, and up to two circle shots. IsDead checks after the rams and circles end the cycle
	/// early; the break inside the circle loop leaves only that loop, and the while condition then
	/// ends the round.
	/// </summary>
	IEnumerator DoRound3()
	{
        while (!IsDead())
        {
	        // Ram 1.
			{
				{
					IEnumerator ram = RamAttack(false, false);
					while (ram.MoveNext())
					{
						yield return null;
					}
				}
				{
					IEnumerator ram = RamAttack(true, true, true);
					while (ram.MoveNext())
					{
						yield return null;
					}
				}

				if (IsDead())
					break;
			}

			// 2 Lasers.
			{
				bool isLeft = Random.Range(0f, 1f) > 0.5f;

				for (int i = 0; i < 2; i++)
				{
					{
						IEnumerator stay = StayInFrontOfJack();
						while (stay.MoveNext())
						{
							yield return null;
						}
					}
					{
						IEnumerator laser = ShootLaser(isLeft);
						while (laser.MoveNext())
						{
							yield return null;
						}
					}

					isLeft = !isLeft;
				}
			}

			// Ram 2.
			{
				IEnumerator ram = RamAttack(true, true);
				while (ram.MoveNext())
				{
					yield return null;
				}

				if (IsDead())
					break;
			}

			// Laser 1.
			{
				bool isLeft = Random.Range(0f, 1f) > 0.5f;

				for (int i = 0; i < 1; i++)
				{
					{
						IEnumerator stay = StayInFrontOfJack();
						while (stay.MoveNext())
						{
							yield return null;
						}
					}
					{
						IEnumerator laser = ShootLaser(isLeft);
						while (laser.MoveNext())
						{
							yield return null;
						}
					}

					isLeft = !isLeft;
				}
			}

			// Circle Shot! Actually... more like "ellipse shot"...
			for (int i = 0; i < 2; i++)
			{
				IEnumerator circle = CircleShoot();
				while (circle.MoveNext())
				{
					yield return null;
				}

				if (IsDead())
					break;
			}
		}

		Jukebox.Inst.PlaySFX("ScorpionReform", 1f);
		mFX.Play(ScorpionFX.Name.Recovery1);
		IEnumerator pause = GoBackToStartPosition(minDistFromJack, mJack.v, 2f, 1.5f);
		float time = 0f;
		while (pause.MoveNext() && time < 0.5f)
		{
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}
		// This reset raises mResetCount to 3, which GetDisplayHP shows as 0. The offset pieces
		// return in place once the FinalDeath hold ends.
		ResetWeakPoints(-1);
		UpdateMgr.Inst.Slomo(0.125f, 1.0f, 0.9999995f, false);
		OffsetWeakPoints(true);

		while (pause.MoveNext())
		{
			yield return null;
		}

		Jukebox.Inst.PlaySFX("ScorpionReformFail", 1f);
		mFX.Play(ScorpionFX.Name.FinalDeath);
		pause = GoBackToStartPosition(minDistFromJack, mJack.v, 4f, 1.5f);
		while (pause.MoveNext())
		{
			yield return null;
		}
        OffsetWeakPoints(false);

        mPartsFX.Break();

		UpdateMgr.Inst.Slomo(0.15f, 1.0f, 0.9999995f, false);
		ExplosionHelper.Show(EnemyMgr.Inst.hugeExplosionEffectPrefab, target.position, target.rotation, explosionSound);
		// The drop item spawns on the boss's spline at its current coordinates.
		SpawnMgr.Inst.Spawn(dropItemDeathPrefab, spline, coords).AutoDespawnAtDistance(-1f);

		HudUI.Inst.UnwatchEnemyEnergy(this);
		FBAchievement.Inst.Unlock("ScorpionToy");

		pause = GoBackToStartPosition(minDistFromJack, mJack.v, 2f, 1.5f);
		while (pause.MoveNext())
		{
			yield return null;
		}
	}

	/// <summary>
	/// The rounds run strictly in order. After round 3, the attack ends, all enemies are killed and
	/// the boss unspawns.
	/// </summary>
	protected IEnumerator AttackLogic(string attackPattern)
	{
		{
			IEnumerator round1 = DoRound1();
			while (round1.MoveNext())
			{
				yield return null;
			}
		}

		{
			IEnumerator round2 = DoRound2();
			while (round2.MoveNext())
			{
				yield return null;
			}
		}

		{
			IEnumerator round3 = DoRound3();
			while (round3.MoveNext())
			{
				yield return null;
			}
		}

		EndAttack();

		EnemyMgr.Inst.KillAll();
		SpawnMgr.Inst.Unspawn(this);
	}

	override public void PlayIntroSFX()
	{
		Jukebox.Inst.PlaySFX("ScorpionIntro", 1f);
	}

	/// <summary>
	/// Loop volume falls linearly with the forward gap. At d = 30 the volume is (100 − 30) × 0.01 =
	/// 0.7. Any gap of 100 or more mutes it.
	/// </summary>
	void PlayScorpionWalkSFX()
	{
		float d = GetUDistFromJack();
		float vol = 100.0f;
		if (d < 100)
		{
			vol -= d;
			vol *= 0.01f;
		}
		else
		{
			vol = 0;
		}

		Jukebox.Inst.PlaySFXLoop("ScorpionWalk", vol);
	}

	/// <summary>
	/// The weak points' positive HP ratios are averaged and mapped into the band for the current
	/// reset count. Example: with mResetCount = 1 and an average of 0.5, the result is 0.3333 + 0.5
	/// × 0.3333 ≈ 0.5.
	/// </summary>
	public override float GetDisplayHP()
	{
		if (mResetCount < 0)
            return 0f;

		float hp = 0f;
		for (int i = 0; i < parts.Length; ++i)
		{
			float ratio = parts[i].GetHPRatio();
			// Negative ratios are treated as zero so they cannot drag the average down.
			if (ratio > 0f)
				hp += ratio;
		}
		hp /= parts.Length;

		if (mResetCount == 0)
            return 0.6666f + hp * 0.3333f;
        if (mResetCount == 1)
            return 0.3333f + hp * 0.3333f;
        if (mResetCount == 2)
            return 0f + hp * 0.3333f;
        return 0f;
    }
}
