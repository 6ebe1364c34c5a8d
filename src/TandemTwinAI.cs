/*
 * Controls one twin enemy. On wake it places itself near the player's v, snaps to the ground and
 * starts two sequences. One bobs and squashes the body every frame; the other waits six seconds,
 * spins the head, makes the enemy vulnerable and fires. MyShoot fires both gun offsets, emits
 * sparks and plays a sound, and does nothing while disableShooting is set by the owning group. The
 * attack and retreat sequences fire every half second, and the idle sequence drifts the target v
 * at a random angle speed.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class TandemTwinAI : Enemy {
	public Transform headjoint;
	public Transform body;

	public float spinTime = 0.5f;
	public float bounceTime = 0.25f;

	public Vector3 leftGunOffset;
	public Vector3 rightGunOffset;

	public ParticleEmitter sparkParticles;
	public ParticleEmitter sparkParticles2;
	private EmitterProxy sparkParticlesProxy;
	private EmitterProxy sparkParticles2Proxy;

	private ParametricCoords mLeftGunOffset;
	private ParametricCoords mRightGunOffset;

	private float mAngleSpeed;
	private float mAttackTimer;
	/// <summary>
	/// Captured on the first wake and restored on later wakes and around the spin, so the head
	/// starts each spin from the same pose.
	/// </summary>
	private Quaternion mOriginalRotation;

	[System.NonSerialized]
	public bool disableShooting;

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
		if(firstTime) {
			CollisionBody.SetupCallbacks(this, OnCollisionShared);
			mOriginalRotation = headjoint.localRotation;
		}
		else {
			headjoint.localRotation = mOriginalRotation;
		}

		mLeftGunOffset = ParametricCoords.FromVRU(leftGunOffset);
		mRightGunOffset = ParametricCoords.FromVRU(rightGunOffset);
		mAngleSpeed = Random.Range(-0.4f, 0.4f);
		mAttackTimer = 0.0f;

		// Starts offset from the player's v by half the angle speed. For example, a speed of 0.4
		// gives a v that is 0.2 less than the player's.
		v = -mAngleSpeed * 0.5f + mJack.ParametricTransform.v;
		SnapToGround();
		ApplyToTransform();

		// The enemy stays invulnerable until OpenUpLogic has finished turning the head.
		mVulnerable = false;

		UpdateMgr.Inst.StartSequence(this, OpenUpLogic());
		UpdateMgr.Inst.StartSequence(this, HeadbobLogic());

		disableShooting = false;
	}

	IEnumerator OpenUpLogic() {
		{
			float time = 0.0f;
			while(time < 6.0f) {
				time += UpdateMgr.Inst.deltaTime;
				yield return null;
			}
		}
		headjoint.localRotation = mOriginalRotation;

		// Spreads a quarter turn over spinTime; with 0.5 seconds that is 180 degrees per second.
		float rotationPerSecond = 90.0f / spinTime;
		{
			float time = 0.0f;
			while(time < spinTime) {
				headjoint.Rotate(Vector3.right, rotationPerSecond * UpdateMgr.Inst.deltaTime);
				yield return null;
				time += UpdateMgr.Inst.deltaTime;
			}
		}
		// The head then snaps to the original pose turned 180 degrees about up, however far the
		// timed spin got.
		headjoint.localRotation = mOriginalRotation;
		headjoint.Rotate(Vector3.up, 180.0f);

		mVulnerable = true;

		MyShoot();
	}

	IEnumerator HeadbobLogic() {
		while(true) {
			body.localPosition = new Vector3(0.0f, Mathf.Sin(UpdateMgr.Inst.time * 7.0f) * 0.15f, 0.0f);
			// The squash runs only above the low graphics setting.
			if(Options.Inst.graphicSetting != GraphicSetting.Low) {
				body.localScale = new Vector3(1.0f, Mathf.Sin(UpdateMgr.Inst.time * 8.0f) * 0.125f + 1.0f, 1.0f);
			}
			yield return null;
		}
	}

	protected  IEnumerator IdleLogic() {
		while(true) {
			mTargetDistV += mAngleSpeed * UpdateMgr.Inst.deltaTime;
			yield return null;
		}
	}

	protected IEnumerator RetreatLogic() {
		while(true) {
			mAttackTimer += UpdateMgr.Inst.deltaTime;
			if(mAttackTimer > 0.5f) {
				MyShoot();
				mAttackTimer = 0.0f;
			}
			yield return null;
		}
	}

	/// <summary>
	/// A missing named pattern falls back to a random one; if there is none at all, the attack ends
	/// at once.
	/// </summary>
	protected IEnumerator AttackLogic(string attackPattern) {
		AttackPattern pattern = GetAttackPattern(attackPattern);
		if(pattern == null)
			pattern = GetRandomAttackPattern();
		if(pattern == null) {
			EndAttack();
			yield break;
		}
		StartAttackPattern(pattern, false, true);
		while(true) {
			float cur = MoveAttackPattern(pattern, 1.0f);
			mAttackTimer += UpdateMgr.Inst.deltaTime;
			if(mAttackTimer > 0.5f) {
				MyShoot();
				mAttackTimer = 0.0f;
			}
			if(cur < 0.0f)
				break;
			pattern.DBG_Draw(this);
			yield return null;
		}
		EndAttackPattern(pattern);
		EndAttack();
	}

	void MyShoot() {
		if(disableShooting)
			return;
		Shoot(0, ref mLeftGunOffset);
		Shoot(0, ref mRightGunOffset);
		if(sparkParticles != null) {
			BatchManager.Inst.EmitThroughProxy(sparkParticles, 32, ref sparkParticlesProxy);
		}
		if(sparkParticles2 != null) {
			BatchManager.Inst.EmitThroughProxy(sparkParticles2, 32, ref sparkParticles2Proxy);
		}
		Jukebox.Inst.PlaySFX("EnemyShot", 1.0f);
	}
}
