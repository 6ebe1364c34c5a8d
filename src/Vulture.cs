/*
 * An enemy that appears on the ground near the player, plays a wing-opening spin, then flaps and
 * bobs while it hops when idle or follows an attack pattern and fires. OnWake wires the behaviour
 * delegates, sets up or restores the wing and beak poses, and starts two endless sequences: one
 * for the wings and one for the head bob. Every shot starts a short beak animation. Once more than
 * 10 seconds have passed since the last wake, an attack plays the "exit" pattern instead and then
 * removes the vulture.
 */
using UnityEngine;
using System.Collections;

public class Vulture : Enemy
{
    /// <summary>
    /// Random in [-0.4, 0.4] and used only to offset the spawn angle: 0.4 places the vulture at the
    /// player's v minus 0.2.
    /// </summary>
    float mAngleSpeed;
    /// <summary>
    /// Seconds since the last shot in AttackLogic; it is cleared on wake and carries over between
    /// attacks.
    /// </summary>
    float mAttackTimer;

	public Transform beakup;
	public Transform wingleft;
	public Transform wingright;
	public Transform body;
	public float spinTime = 0.25f;
	public float bounceTime = 0.25f;
	/// <summary>
	/// Converted into mGunOffset on every wake, so editing it affects the next spawn.
	/// </summary>
	public Vector3 GunOffset;
	public Transform beakdown;

	/// <summary>
	/// Game time of the last wake; AttackLogic measures the 10-second exit threshold from it.
	/// </summary>
	private float mSpawnTime;
	private ParametricCoords mGunOffset;

	/// <summary>
	/// Rest poses taken on the first wake. The animations reset to them before rotating, so angles
	/// never pile up across frames or respawns.
	/// </summary>
	Quaternion mOriginalRotationLeft;
	Quaternion mOriginalRotationRight;
	Quaternion mOriginalRotationUp;
	Quaternion mOriginalRotationDown;


	
    /// <summary>
    /// Each behaviour delegate is filled only if it is still null, so any value already assigned is
    /// kept.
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
            // Callbacks and rest poses are set up only once; later wakes put the parts back to
            // rest, since a reused vulture may sleep mid-animation.
            CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
			mOriginalRotationLeft = wingleft.localRotation;
			mOriginalRotationRight = wingright.localRotation;
			mOriginalRotationUp = beakup.localRotation;
			mOriginalRotationDown = beakdown.localRotation;
        }
		else
		{
			wingleft.localRotation = mOriginalRotationLeft;
			wingright.localRotation = mOriginalRotationRight;
			beakup.localRotation = mOriginalRotationUp;
			beakdown.localRotation = mOriginalRotationDown;
		}

        mGunOffset = ParametricCoords.FromVRU(GunOffset);
        mAngleSpeed = Random.Range(-0.4f, 0.4f);
        mAttackTimer = 0;
        v = -mAngleSpeed * 0.5f + mJack.ParametricTransform.v;
        SnapToGround();
        ApplyToTransform();			
        // Stays invulnerable until OpenUpLogic finishes its wing spin.
        mVulnerable = false;
     
		// Both sequences are tied to this enemy and run side by side with whatever behaviour the
		// base class starts.
		UpdateMgr.Inst.StartSequence(this, OpenUpLogic());
		UpdateMgr.Inst.StartSequence(this, HeadbobLogic());

		mSpawnTime = UpdateMgr.Inst.time;
    }

    IEnumerator OpenUpLogic()
    {

		for (float time = 0; time < 6 ; time += UpdateMgr.Inst.deltaTime) 
		{
			time += UpdateMgr.Inst.deltaTime;
			yield return null;
		}		

		wingleft.localRotation = mOriginalRotationLeft;
		wingright.localRotation = mOriginalRotationRight;

		
		// Wings turn 20 degrees in total over spinTime: at 0.25 s that is 80 degrees per second,
		// with a random direction.
		float rotationPerSecond = 20.0f / spinTime;

		if (Random.value < 0.5f) rotationPerSecond = -rotationPerSecond;

		for (float time = 0; time < spinTime; ) 
		{
			wingleft.Rotate(Vector3.forward, rotationPerSecond * UpdateMgr.Inst.deltaTime);
			wingright.Rotate(Vector3.forward, -rotationPerSecond * UpdateMgr.Inst.deltaTime);
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}
		
        mVulnerable = true;

		float randomPhase = Random.Range(0, Mathf.PI * 2);
		float wingSpeed = Random.Range(9f, 11f);
		while(true)
		{
			// osc swings between -1 and 1, so the left wing moves from -10 to 50 degrees off rest
			// and the right wing mirrors it. Resetting first makes each frame an absolute pose.
			float osc = Mathf.Sin(UpdateMgr.Inst.time * wingSpeed + randomPhase);
			wingleft.localRotation = mOriginalRotationLeft;
			wingleft.Rotate(Vector3.forward, 20 - osc*30);
			
			wingright.localRotation = mOriginalRotationRight;
			wingright.Rotate(Vector3.forward, -20 + osc*30);
			yield return null;
		}
	}
	
	/// <summary>
	/// Handshake between beak runs: a newly started run raises cancelBeak each frame until the
	/// running one clears beakActive, which cuts that run's loops short.
	/// </summary>
	bool beakActive;
	bool cancelBeak;
	IEnumerator BeakOpenLogic()
	{
		while(beakActive)
		{
			cancelBeak = true;
			yield return null;
			cancelBeak = false;
		}
		beakActive = true;
		
		beakup.localRotation = mOriginalRotationUp;
		
		beakdown.localRotation = mOriginalRotationDown;
		
		// The beak always takes 0.125 seconds, whatever spinTime the inspector holds.
		float beakTime = 0.125f;
		
		// 45 degrees over 0.125 s gives 360 degrees per second, with the direction picked at
		// random.
		float rotationPerSecond = 45.0f / beakTime;
		
		if (Random.value < 0.5f) rotationPerSecond = -rotationPerSecond;
		
		// The open pass ends early if a newer beak run is waiting.
		for (float time = 0; time < beakTime && !cancelBeak; ) 
		{
			beakup.Rotate(Vector3.right, -rotationPerSecond * UpdateMgr.Inst.deltaTime);
			beakdown.Rotate(Vector3.right, rotationPerSecond * UpdateMgr.Inst.deltaTime);
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}
		
		// Before closing, both jaws are forced to exactly 45 degrees open, on the side they opened
		// to, so the closing pass starts from a fixed pose even if the opening pass was cut short.
		beakup.localRotation = mOriginalRotationUp;
		
		beakup.Rotate(Vector3.right, -rotationPerSecond * beakTime);
		
		beakdown.localRotation = mOriginalRotationDown;
		
		beakdown.Rotate(Vector3.right, rotationPerSecond * beakTime);
		
		for (float time = 0; time < beakTime && !cancelBeak; ) 
		{
			beakup.Rotate(Vector3.right, rotationPerSecond * UpdateMgr.Inst.deltaTime);
			beakdown.Rotate(Vector3.right, -rotationPerSecond * UpdateMgr.Inst.deltaTime);
			yield return null;
			time += UpdateMgr.Inst.deltaTime;
		}
		
		// Returns both jaws to rest and frees the beak for the next run.
		beakup.localRotation = mOriginalRotationUp;
		
		beakdown.localRotation = mOriginalRotationDown;
		
		beakActive = false;
	}
	
	IEnumerator HeadbobLogic()
	{
		while(true)
		{
			// The body bobs up and down by 0.15 at 7 radians per second; the vertical squash of
			// ±0.125 is skipped on the Low graphics setting.
			body.localPosition = new Vector3(0, Mathf.Sin(UpdateMgr.Inst.time * 7) * 0.15f, 0);
			if (Options.Inst.graphicSetting != GraphicSetting.Low) body.localScale = new Vector3(1f, Mathf.Sin(UpdateMgr.Inst.time * 8f) * 0.125f + 1, 1f);
			yield return null;
		}
	}
	
    protected IEnumerator IdleLogic()
    {
		float time = 0;
		// The hop cycle: wait 0.5 to 2 s, rise with a target of 5 until at least 1 above the
		// floor, hold a target of 1 for two 0.3 s waits, descend with a target of -1 until below
		// 0.5, then rest for 1 to 3 s.
		mTargetDistR = 0;
		time = 0;
		float randomWait = Random.Range(0.5f, 2f);
		while(time < randomWait) { time += UpdateMgr.Inst.deltaTime; yield return null; }
		while(true)
		{
			mTargetDistR = 5;
			while(GetRDistFromFloor() < 1)
			{
				yield return null;
			}
			mTargetDistR = 1;
			time = 0;
			while(time < 0.3f) { time += UpdateMgr.Inst.deltaTime; yield return null; }
			time = 0;
			while(time < 0.3f) { time += UpdateMgr.Inst.deltaTime; yield return null; }
			mTargetDistR = -1;
			while(GetRDistFromFloor() > 0.5f)
			{
				yield return null;
			}
			mTargetDistR = 0;
			time = 0;
			randomWait = Random.Range(1f, 3f);
			while(time < randomWait) { time += UpdateMgr.Inst.deltaTime; yield return null; }
		}
	}
	
	/// <summary>
	/// Holds the vulture in place by yielding every frame forever without doing anything else.
	/// </summary>
	protected IEnumerator RetreatLogic()
	{
		while(true)
		{
			yield return null;
		}
	}
	
	protected override void OnShoot() 
	{
		base.OnShoot();
		// Each shot starts a new beak run, and the handshake flags cancel any run still in
		// progress.
		UpdateMgr.Inst.StartSequence(this, BeakOpenLogic());
	}


    protected IEnumerator AttackLogic(string attackPattern)
    {
		mTargetDistR = 0;

		// After 10 s the requested pattern is ignored. With no "exit" pattern, the vulture is
		// removed at once.
		float t = UpdateMgr.Inst.time - mSpawnTime;
		if (t > 10)
		{
			AttackPattern exit = GetAttackPattern("exit");
			if (exit == null)
			{
				SpawnMgr.Inst.Unspawn(this);
				yield break;
			}

			StartAttackPattern(exit, false, true);
			while(true)
			{
				float curExit = MoveAttackPattern(exit, 1);
				if (curExit < 0) { SpawnMgr.Inst.Unspawn(this); yield break; }
				else 
				{
					exit.DBG_Draw(this);
					yield return null;			
				}
			}
		}

	    AttackPattern pattern = GetAttackPattern(attackPattern);
	    if (pattern == null)
	    {
		    pattern = GetRandomAttackPattern();
	    }
	    if (pattern == null) { EndAttack(); yield break; }
	    
	    StartAttackPattern(pattern, false, true);
	    
	    // Starting at zero makes the first frame fire, as long as deltaTime is positive. Later
	    // gaps are 0.5 to 1 s.
	    float attackInterval = 0;
	    
	    while(true)
	    {
		    float cur = MoveAttackPattern(pattern, 1);
		    mAttackTimer += UpdateMgr.Inst.deltaTime;
            if (mAttackTimer > attackInterval)
            {
                Shoot(0, ref mGunOffset, false);
                
                Jukebox.Inst.PlaySFX("Laser", 1f);
                
                mAttackTimer = 0; attackInterval = Random.Range(0.5f, 1f);
            }
		    // The shot check comes before this test, so the frame that ends the pattern can still
		    // fire.
		    if (cur < 0) { break; }
		    else 
		    {
			    pattern.DBG_Draw(this);
			    yield return null;			
		    }
	    }
	    
	    EndAttackPattern(pattern);
	    EndAttack();
    }
}
