/*
 * A flying Enemy whose wake sequence waits, spins its wings open and then flaps them forever,
 * while a separate sequence bobs and stretches the body. The bat is invulnerable until the spin
 * ends. IdleLogic cycles the height target mTargetDistR through 5, 1, -1 and 0, firing once at the
 * start of each climb. AttackLogic either flies an attack pattern with timed shots or, once more
 * than 7 seconds have passed since mSpawnTime was set in OnWake, follows an "exit" pattern and
 * unspawns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bat : Enemy
{
   public float            spinTime  = 0.25f;
   public float            bounceTime  = 0.25f;
   ParametricCoords        mGunOffset;

    private float mAngleSpeed;
    private float mAttackTimer;
    public Transform wingleft;
    public Transform wingright;
    public Transform body;

    private Quaternion mOriginalRotationLeft;
    private Quaternion mOriginalRotationRight;

    public Vector3 GunOffset;
   float mSpawnTime;

    protected override void OnWake(bool firstTime)
    {
        // The slots are filled only while still null and before base.OnWake, so any coroutine
        // assigned earlier is kept.
        if (mDefault == null) mDefault = DoDefaultSequence;
        if (mRetreat == null) mRetreat = RetreatLogic;
        if (mCustom == null) mCustom = DoCustomIntroSequence;
        if (mIdle == null) mIdle = IdleLogic;
        if (mAttack == null) mAttack = AttackLogic;
        base.OnWake(firstTime);
        
        // The first wake records the wing rest rotations, and later wakes restore them so the spin
        // starts from rest.
        if (firstTime)
        {
         CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
         mOriginalRotationLeft = wingleft.localRotation;
         mOriginalRotationRight= wingright.localRotation;
      }
      else
      {
         wingleft.localRotation = mOriginalRotationLeft;
         wingright.localRotation = mOriginalRotationRight;
      }

         mGunOffset         = ParametricCoords.FromVRU(GunOffset);
         mAngleSpeed        = Random.Range(-0.4f, 0.4f);
         mAttackTimer       = 0.0f;

            // The bat starts half its drift speed behind the v of mJack, so a speed of -0.4 starts
            // at v plus 0.2.
            v                  = (-mAngleSpeed * 0.5f) + mJack.ParametricTransform.v;
            SnapToGround();
            ApplyToTransform();

            mVulnerable = false;
            UpdateMgr.Inst.StartSequence(this, OpenUpLogic(), SequenceType.Normal, false);
            UpdateMgr.Inst.StartSequence(this, HeadbobLogic(), SequenceType.Normal, false);
      // AttackLogic measures the bat's age from this time to decide when it exits.
      mSpawnTime = UpdateMgr.Inst.time;
        }

    IEnumerator OpenUpLogic()
    {
      // wait for about 6 seconds so bat looks like it is flying in after grophy's groundstart is done
      float time = 0.0f;
      while(time < 6.0f)
      {
         time += UpdateMgr.Inst.deltaTime;
         yield return null;
         time += UpdateMgr.Inst.deltaTime;
      }

      // spin wings open
      wingleft.localRotation = mOriginalRotationLeft;
      wingright.localRotation = mOriginalRotationRight;
      // Each wing turns a quarter turn in spinTime, which is 90 / 0.25 = 360 degrees per second by
      // default. The wings turn opposite ways, and the random sign flips both.
      float rotationPerSecond = 90.0f / spinTime;
      if( Random.value < 0.5f )
         rotationPerSecond = -rotationPerSecond;
      time = 0.0f;
      // The loop stops only after time reaches spinTime, so the spin can pass 90 degrees by about
      // a frame's rotation, which the flap loop discards when it resets each wing to rest.
      while(time < spinTime)
      {
         wingleft.Rotate(Vector3.up, -rotationPerSecond * UpdateMgr.Inst.deltaTime); 
         wingright.Rotate(Vector3.up, rotationPerSecond * UpdateMgr.Inst.deltaTime); 
         yield return null;
         time += UpdateMgr.Inst.deltaTime;
      }
         
      // show the enemy backdrop and now let enemy bat attack
      StartEnemyIntro(false);
      mVulnerable = true;

      // flap wings
      float wingSpeed = Random.Range(9.0f, 11.0f);
      float randomPhase = Random.Range(0.0f, 2.0f * Mathf.PI);
      while( true )
      {
         // Flap angles are set fresh from rest each frame: the left wing spans -45 to -135 degrees
         // and the right wing mirrors it at 45 to 135. The random speed and phase keep bats
         // flapping out of step.
         float osc = Mathf.Sin(UpdateMgr.Inst.time * wingSpeed + randomPhase);
         wingleft.localRotation = mOriginalRotationLeft;
         wingleft.Rotate(Vector3.up, -90.0f - osc * 45.0f); 
         wingright.localRotation = mOriginalRotationRight;
         wingright.Rotate(Vector3.up, 90.0f + osc * 45.0f); 
         yield return null;
      }
    }
    
    IEnumerator HeadbobLogic()
    {
        while(true)
        {
         // The bob and stretch read global time, so all bats move together, with the stretch kept
         // between 0.875 and 1.125.
         body.localPosition = new Vector3(0.0f, Mathf.Sin(UpdateMgr.Inst.time * 7.0f) * 0.15f, 0.0f);

         float sinValue = Mathf.Sin(UpdateMgr.Inst.time * 8.0f) * 0.1250f + 1.0f;

         if( Options.Inst.graphicSetting != GraphicSetting.Low )
            body.localScale = new Vector3(1.0f, sinValue, 1.0f);

         yield return null;
      }
    }

    protected IEnumerator IdleLogic() 
    {
      // After a first wait of 0.5 to 2 seconds, each cycle shoots, climbs until GetRDistFromFloor
      // reaches 1, and holds at target 1 for two 0.3-second waits. It then drops until the
      // distance falls to 0.5 and waits 1 to 3 seconds in ambush.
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
         Shoot(0, ref mGunOffset);
         // A target of 5 is used only to rise, and the loop switches to 1 as soon as the distance
         // reaches 1.
         mTargetDistR = 5.0f;
         Jukebox.Inst.PlaySFX("BatAttack1", 1.0f);
         Jukebox.Inst.PlaySFX("BatStasisBomb", 1.0f);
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
         // The target of -1 pulls the bat down, and the loop leaves as soon as the distance falls
         // to 0.5, then switches the target to 0.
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
        // Retreat yields every frame and changes no state.
        while(true)
        {
         yield return null;
        }
    }

    protected IEnumerator AttackLogic(string attackPattern) 
    {
        // The height target is cleared before either branch, so the bat attacks from its current
        // level.
        mTargetDistR = 0.0f;
      float timeAlive = UpdateMgr.Inst.time - mSpawnTime;
      // Past 7 seconds of age, the attack becomes an exit: without an "exit" pattern the bat
      // unspawns at once, and otherwise it flies that pattern to the end before unspawning.
      if( timeAlive > 7.0f )
      {
         AttackPattern pattern = GetAttackPattern("exit");
         if( pattern == null)
         {
            SpawnMgr.Inst.Unspawn(this);
         }
         else
         {
            StartAttackPattern(pattern, false, true);

            while(true)
            {
               float pct = MoveAttackPattern(pattern, 1.0f);

               if(pct < 0.0f)
                  break;

               pattern.DBG_Draw(this);
               
               yield return null;
            }
            SpawnMgr.Inst.Unspawn(this);
         }         
      }
      else
      {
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

            // With wait starting at 0, the first shot fires on the first frame where the timer is
            // positive, and later shots come every 1 to 2 seconds.
            if( mAttackTimer > wait )
            {
               Shoot(0, ref mGunOffset);
               Jukebox.Inst.PlaySFX("BatAttack1", 1.0f);
               Jukebox.Inst.PlaySFX("BatStasisBomb", 1.0f);
               mAttackTimer = 0.0f;
               wait = Random.Range(1.0f, 2.0f);
            }

            // The pattern-done check comes after the shot, so the last frame can still fire.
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
