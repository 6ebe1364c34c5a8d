/*
 * An enemy variant driven by an animation player with "fly" and "flyDash" clips, plus a
 * DirectionFX component whose rotation is switched on and off by the behaviours. Shots play a
 * sound and set a beak target angle for half a second. LateUpdate eases the real beak angle toward
 * that target every frame. Attacks fire fans of bullets through a single-instance spread sequence.
 * An attack run with the "exit" pattern removes the enemy when the pattern ends.
 */
using UnityEngine;
using System.Collections;

public class VultureScreechers : Enemy
{
    float mAngleSpeed;
    float mAttackTimer;
    
	public Transform beakup;
	public Transform beakdown;
	public Transform gunOffset;
	public float spinTime = 0.25f;
	public float bounceTime = 0.25f;
	
	private ParametricCoords mGunOffset;
	
	Quaternion mOriginalRotationLeft;
	Quaternion mOriginalRotationRight;
	Quaternion mOriginalRotationUp;
	Quaternion mOriginalRotationDown;
	
	/// <summary>
	/// Handle of the running beak sequence. OnShoot stops it before starting a new one, so an older
	/// run cannot reset the target early.
	/// </summary>
	CoroutineHandle mBeak;
	DirectionFX mDirectionFX;
	AnimationPlayer mPlayer;
	ClipState mFly;
	ClipState mDash;
	/// <summary>
	/// The target is written by BeakOpenLogic; the current angle follows it in LateUpdate.
	/// </summary>
	float mBeakTargetAngle;
	float mBeakAngle;
	
	/// <summary>
	/// Non-null while a spread is firing; SpreadShoot will not start a second spread while it is
	/// set.
	/// </summary>
	CoroutineHandle mShooting;


	/// <summary>
	/// Passes the freeze on to the direction effect and the animation, but only when the base call
	/// returns true; returns the base result.
	/// </summary>
	public override bool Freeze (bool freeze)
	{
		if (base.Freeze (freeze))
		{
			if (mDirectionFX != null)
			{
				mDirectionFX.pause = freeze;
			}

			if (freeze) mPlayer.Pause(); else mPlayer.Unpause();

			return true;
		}
		return false;
	}
	
	public void PlayFly()
	{
        mPlayer.BlendTo(mFly, false);
	}

	void PlayDash()
	{
		mPlayer.BlendTo(mDash, false);
	}
	
	public void StopRotate()
	{
		mDirectionFX.rotate = false;
	}
	

	
    /// <summary>
    /// Components and clips are looked up only on the first wake. Every wake then resets the
    /// effect, placement, gun offset, dash pose and beak angles.
    /// </summary>
    protected override void OnWake(bool firstTime)
    {
        if (mDefault == null) mDefault = DoDefaultSequence;
        if (mRetreat == null) mRetreat = RetreatLogic;
        if (mCustom == null) mCustom = DoCustomIntroSequence;
        if (mIdle == null) mIdle = IdleLogic;
        if (mAttack == null) mAttack = AttackLogic;
        
        base.OnWake(firstTime);
        
        if (firstTime)
        {
			mDirectionFX = GetComponent<DirectionFX>();
			mPlayer = GetComponentInChildren<AnimationPlayer>();
            mFly = mPlayer.Find<ClipState>("fly");
			mDash = mPlayer.Find<ClipState>("flyDash");
            
            CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
            mOriginalRotationUp = beakup.localRotation;
            mOriginalRotationDown = beakdown.localRotation;

        }
        else
        {
            beakup.localRotation = mOriginalRotationUp;
            beakdown.localRotation = mOriginalRotationDown;
		    
		    // The intro sound plays only on re-wakes; on first creation the group's intro can play
		    // it through PlayIntroSFX.
		    Jukebox.Inst.PlaySFX("VultureIntro");
        }
        
        mDirectionFX.Initialize(firstTime);
        
        mAngleSpeed = Random.Range(-0.4f, 0.4f);
        mAttackTimer = 0;
        v = -mAngleSpeed * 0.5f + mJack.ParametricTransform.v;
        SnapToGround();
        ApplyToTransform();			
        mGunOffset = GetParametricOffsetFromTransform(gunOffset, true);
        mVulnerable = false;
        mDirectionFX.rotate = true;
		// Refresh after SetTo shows the dash pose at once instead of on a later update.
		mPlayer.SetTo(mDash);
		mPlayer.Refresh();
		mBeakTargetAngle = 0; mBeakAngle = 0;

		// Cleared so a spread that never reached its end before sleep does not block shooting
		// after a respawn.
		mShooting = null;
    }
    
    protected override void OnSleep()
  	{
      	base.OnSleep ();
  	}
  	
  	/// <summary>
  	/// Opens the beak to 45 degrees for 0.5 s and then closes it; the motion itself comes from
  	/// LateUpdate's easing.
  	/// </summary>
  	IEnumerator BeakOpenLogic()
  	{
		mBeakTargetAngle = 45;
		yield return WaitTimer.Wait(0.5f);
		mBeakTargetAngle = 0;
	}
	
    /// <summary>
    /// Same hop cycle as the other vulture, but it keeps setting rotate to false every frame of the
    /// hop and the rest wait; the first random wait does not.
    /// </summary>
    protected IEnumerator IdleLogic()
    {
		PlayFly();

		float time = 0;
		mTargetDistR = 0;
		time = 0;
		float randomWait = Random.Range(0.5f, 2f);
		while(time < randomWait) { time += UpdateMgr.Inst.deltaTime; yield return null; }
		while(true)
		{
			mTargetDistR = 5;
			while(GetRDistFromFloor() < 1)
			{
				mDirectionFX.rotate = false;
				yield return null;
			}
			mTargetDistR = 1;
			time = 0;
			while(time < 0.3f) { mDirectionFX.rotate = false; time += UpdateMgr.Inst.deltaTime; yield return null; }
			time = 0;
			while(time < 0.3f) { mDirectionFX.rotate = false; time += UpdateMgr.Inst.deltaTime; yield return null; }
			mTargetDistR = -1;
			while(GetRDistFromFloor() > 0.5f)
			{
				mDirectionFX.rotate = false;
				yield return null;
			}
			mTargetDistR = 0;
			time = 0;
			randomWait = Random.Range(1f, 3f);
			while(time < randomWait) { mDirectionFX.rotate = false; time += UpdateMgr.Inst.deltaTime; yield return null; }
		}
    }

  	
  	protected override void OnShoot() 
  	{
      	base.OnShoot();
      	if (mBeak != null)
      	{
      		UpdateMgr.Inst.StopSequence(mBeak);
      	}
      	mBeak = UpdateMgr.Inst.StartSequence(this, BeakOpenLogic());
      	Jukebox.Inst.PlaySFX("VultureFire");
    }
		
	bool SpreadShoot(int numBulletsToSpawn, float speed, int bulletId = 0)
	{
		if (mShooting == null)
		{
			mShooting = UpdateMgr.Inst.StartSequence(this, _SpreadShoot(numBulletsToSpawn, speed, bulletId));
			return true;
		}
		return false;
	}
	
	IEnumerator _SpreadShoot(int numBulletsToSpawn, float speed, int bulletId)
	{
		// The gun position is taken once, so the whole fan comes from the spot where the spread
		// began.
		ParametricCoords gunCoords = coords + mGunOffset;
		for(int i = 0; i < numBulletsToSpawn; i++)
		{
			// With 5 bullets, i from 0 to 4 is mapped onto -1 to 1 and halved, giving -0.5, -0.25,
			// 0, 0.25 and 0.5. Sideways speed is amount times speed, and the outer bullets gain
			// the most forward speed: +1 at speed 1.
			float amount = MathUtil.Rescale(i, 0, numBulletsToSpawn - 1, -1, 1) * 0.5f;
			BulletParam param = ShootInWorld(bulletId, ref gunCoords);
			MovingBullet bullet = param.GetBullet() as MovingBullet;
			if (bullet != null)
			{
				bullet.mCurVelocity = new Vector3(amount * speed, bullet.mCurVelocity.y, bullet.mCurVelocity.z + MathUtil.Abs(amount) * speed * 2);
			}
			// Three frames pass between bullets, so a 5-bullet fan takes 15 frames.
			yield return null;
			yield return null;
			yield return null;
		}
		mShooting = null;
	}
  	
    void LateUpdate()
	{
        mBeakAngle = Ease.Towards(mBeakAngle, mBeakTargetAngle, 0.99f);

        // The jaws turn in opposite directions about x from their rest poses, so each frame sets
        // an absolute pose.
        beakup.localRotation = mOriginalRotationUp * Quaternion.Euler(-mBeakAngle, 0, 0);
        
        beakdown.localRotation = mOriginalRotationDown * Quaternion.Euler(mBeakAngle, 0, 0);
	}
	
    protected IEnumerator AttackLogic(string attackPattern)
    {
	    PlayFly();
	    mTargetDistR = 0;

	    AttackPattern pattern = GetAttackPattern(attackPattern);
	    if (pattern == null)
	    {
		    pattern = GetRandomAttackPattern();
		    Debug.Log("nooo");
	    }
	    if (pattern == null) { EndAttack(); yield break; }
	    
	    mDirectionFX.rotate = true;
	    StartAttackPattern(pattern, true, true);
	    
	    float attackInterval = 0;

	    while(true)
	    {
		    float cur = MoveAttackPattern(pattern, 1);

			// The dash clip is used only on "exit", near its start; the fly clip returns at the
			// halfway point.
			if (pattern.IsAt(0.05f) && attackPattern == "exit")
			{
				PlayDash();
			}
			if (pattern.IsAt(0.5f))
			{
				PlayFly();
			}

		    mAttackTimer += UpdateMgr.Inst.deltaTime;
			if (cur > 0 && mAttackTimer > attackInterval)
            {
                // If the previous spread is still firing, SpreadShoot returns false and the timer
                // is not reset, so it tries again next frame.
                if (SpreadShoot(5, 1, 0))
                {
                    mAttackTimer = 0; attackInterval = Random.Range(1f, 1.5f);
    	        }
            }
		    if (cur < 0) { break; }
		    else 
		    {
			    pattern.DBG_Draw(this);
			    yield return null;
		    }
	    }
	    
	    EndAttackPattern(pattern);
	    EndAttack();
	    mDirectionFX.rotate = false;
	    // Nothing else removes a screecher that exits, so the unspawn must happen here after the
	    // pattern completes.
	    if (attackPattern == "exit")
		{
			SpawnMgr.Inst.Unspawn(this);
		}
    }


    public override void PlayIntroSFX()
    {
        Jukebox.Inst.PlaySFX("VultureIntro");
    }
}
