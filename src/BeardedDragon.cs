/*
 * An Enemy with a centre, left and right gun that always fire together as a volley. OnWake sets up
 * the enemy, starts OpenUpLogic and HeadbobLogic, and keeps the headbob handle so Freeze can pause
 * it. OpenUpLogic waits, makes the enemy vulnerable and spins the head forever. HeadbobLogic fires
 * one volley per bob cycle near its top. OnKilled, hooked on the first wake, slows time and spawns
 * a drop item.
 */
using UnityEngine;
using System.Collections;

public class BeardedDragon : Enemy
{
   public float            spinTime  = 0.25f;
   public float            bounceTime  = 0.25f;
   ParametricCoords        mGunOffset;
   ParametricCoords        mLeftGunOffset;
   ParametricCoords        mRightGunOffset;

    private float mAngleSpeed;
    private float mAttackTimer;
    public Transform headjoint;
    public Transform body;

    private Quaternion mOriginalRotation;

    public Vector3 GunOffset;
    public Vector3 leftGunOffset;
    public Vector3 rightGunOffset;

    public ParametricTransform dropItemDeathPrefab;

   CoroutineHandle mHeadbobCoroutine;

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
         // The handler is added only on the first wake, so later wakes do not subscribe it again.
         onKilled += OnKilled;
            CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
         mOriginalRotation = headjoint.localRotation;
      }
      else
      {
         // Later wakes restore the head to its rest rotation, because the spin in OpenUpLogic
         // never resets it.
         headjoint.localRotation = mOriginalRotation;
      }

         // All three offsets are rebuilt on each wake from the public vectors.
         mGunOffset         = ParametricCoords.FromVRU(GunOffset);
         mLeftGunOffset     = ParametricCoords.FromVRU(leftGunOffset);
         mRightGunOffset    = ParametricCoords.FromVRU(rightGunOffset);

         mAngleSpeed        = Random.Range(-0.4f, 0.4f);
         mAttackTimer       = 0.0f;

            v                  = (-mAngleSpeed * 0.5f) + mJack.ParametricTransform.v;
            SnapToGround();
            ApplyToTransform();

            mVulnerable = false;
            UpdateMgr.Inst.StartSequence(this, OpenUpLogic(), SequenceType.Normal, false);
            // The handle is kept so that Freeze can pause this sequence.
            mHeadbobCoroutine = UpdateMgr.Inst.StartSequence(this, HeadbobLogic(), SequenceType.Normal, false);
            Jukebox.Inst.PlaySFX("BeardedDragonRoar", 1.0f);
        }

   void OnKilled()
   {
     UpdateMgr.Inst.Slomo( 0.04f,
                            0.2f,
                            0.9999995f );

      // The item spawns at this enemy's spline and coords.
      var item = SpawnMgr.Inst.Spawn(dropItemDeathPrefab, spline, coords);
      item.AutoDespawnAtDistance(-1);
   }

    IEnumerator OpenUpLogic()
    {
      float time = 0.0f;
      while(time < 6.0f)
      {
         time += UpdateMgr.Inst.deltaTime;
         yield return null;
         time += UpdateMgr.Inst.deltaTime;
      }

      StartEnemyIntro(false);
      mVulnerable = true;

      headjoint.localRotation = mOriginalRotation;
      // The head spins without end at 90 / spinTime degrees per second, so the default 0.25 gives
      // one full turn per second in a random direction.
      float rotationPerSecond = 90.0f / spinTime;
      if( Random.value < 0.5f )
         rotationPerSecond = -rotationPerSecond;
      while(true)
      {
         headjoint.Rotate(Vector3.up, rotationPerSecond * UpdateMgr.Inst.deltaTime); 
         yield return null;
      }
    }

    IEnumerator HeadbobLogic()
    {
      // The allow flag re-arms when the sine goes negative and fires once it passes 0.975, giving
      // one volley per cycle of sin(7t), about every 2π/7 ≈ 0.9 seconds.
      bool allow = true;
      while(true)
      {
         body.localPosition = new Vector3(0.0f, Mathf.Sin(UpdateMgr.Inst.time * 7.0f) * 0.15f, 0.0f);

         float sinValue = Mathf.Sin(UpdateMgr.Inst.time * 7.0f);

         if( sinValue < 0.0f )
            allow = true;
         else if( sinValue > 0.975f && allow )
         {
            Shoot(0, ref mGunOffset);
            Shoot(0, ref mLeftGunOffset);
            Shoot(0, ref mRightGunOffset);
            allow = false;
         }

         Jukebox.Inst.PlaySFXLoop("BeardedDragonPropeller", 1.0f);
         yield return null;
      }
    }

    /// <summary>
    /// The headbob handle is paused or resumed only when base.Freeze reports success, and pausing
    /// it also stops the volleys fired from the bob.
    /// </summary>
    public override bool Freeze(bool freeze)
    {
        if(base.Freeze(freeze))
        {
            mHeadbobCoroutine.Pause(freeze);
            return true;
        }
        return false;
    }

    protected IEnumerator IdleLogic() 
    {
       // This uses the same climb, hover, drop and ambush cycle as the bat, driven by mTargetDistR
       // and GetRDistFromFloor, but without shooting.
       float time = 0.0f;
       float randomWait = 0.0f;
       mTargetDistR = 0.0f;

       // initial wait
       time = 0.0f;
       randomWait = Random.Range(0.5f, 2.0f);
       while(time < randomWait)
       {
          time += UpdateMgr.Inst.deltaTime;
          yield return null;
       }

       while(true)
       {
          // move to attack position
          mTargetDistR = 5.0f;
          while( GetRDistFromFloor() < 1.0f )  
             yield return null;

          // arrived, now hover for attack to be over
          mTargetDistR = 1.0f;
          time = 0.0f;
          while(time < 0.3f)
          {
             time += UpdateMgr.Inst.deltaTime;
             yield return null;
          }

          // wait for attack pattern to be done
          time = 0.0f;
          while(time < 0.3f)
          {
             time += UpdateMgr.Inst.deltaTime;
             yield return null;
          }

          // go into ambush position
          mTargetDistR = -1.0f;
          while( GetRDistFromFloor() > 0.5f )  
             yield return null;
          
          // wait in ambush
          mTargetDistR = 0.0f;
          time = 0.0f;
          randomWait = Random.Range(1.0f, 3.0f); 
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
        while(true)
        {
            mTargetDistR = 0.0f;
            // A missing named pattern falls back to a random one, and with none at all the attack
            // ends at once.
            AttackPattern pattern = GetAttackPattern(attackPattern);
            if(pattern == null)
                pattern = GetRandomAttackPattern();
            if(pattern == null)
            {
                EndAttack();
                yield break;
            }
            StartAttackPattern(pattern, false, true);
            float wait = 0.0f;

            while(true)
            {
                float pct = MoveAttackPattern(pattern, 1.0f);
                mAttackTimer += UpdateMgr.Inst.deltaTime;

                // Each shot is a three-gun volley; wait starts at 0, so the first volley fires on
                // the first frame, and later ones come every 0.1 to 1 second.
                if( mAttackTimer > wait )
                {
                    Shoot(0, ref mGunOffset);
                    Shoot(0, ref mLeftGunOffset);
                    Shoot(0, ref mRightGunOffset);
                    Jukebox.Inst.PlaySFX("Laser", 1.0f);
                    mAttackTimer = 0.0f;
                    wait = Random.Range(0.1f, 1.0f);
                }

                // The pattern-done check comes after the volley, so the last frame can still fire.
                if(pct < 0.0f)
                    break;

                pattern.DBG_Draw(this);

                yield return null;
            }
            EndAttackPattern(pattern);
            EndAttack();
            yield break;
        }
    }
}
