/*
 * An Enemy that fills the base class's default, retreat, custom, idle and attack coroutine slots
 * with its own logic, then runs further sequences through UpdateMgr. OnWake captures or restores
 * the jaw and tail rest rotations, places the enemy relative to the v of mJack, and starts
 * OpenUpLogic and HeadbobLogic side by side. OpenUpLogic keeps the enemy invulnerable until its
 * wait ends, then starts the intro and hides the shield. AttackLogic flies one attack pattern and
 * fires from the gun offset at random intervals. JawOpenLogic shares the jawActive and cancelJaw
 * flags so that only one jaw swing runs at a time.
 */
using UnityEngine;
using System.Collections;

public class AngryAngler : Enemy
{
    public float              spinTime  = 0.5f;
    public float              bounceTime  = 0.25f;
    private ParametricCoords  mGunOffset;

    private float mAngleSpeed;
    private float mAttackTimer;

    public Transform tailwag;
    public Transform body;
    public Transform shield;
    public Transform jawopen;

    private Quaternion mOriginalRotationTail;
    private Quaternion mOriginalRotationLowerJaw;

    public Vector3 GunOffset;

    public ParticleEmitter sparkParticles;
    public ParticleEmitter sparkParticles2;

    bool cancelJaw;
    bool jawActive;

    protected override void OnWake(bool firstTime)
    {
        // Each slot is filled only while it is still null, so a coroutine assigned earlier is
        // kept, and all slots are set before base.OnWake is called.
        if (mDefault == null) mDefault = DoDefaultSequence;
        if (mRetreat == null) mRetreat = RetreatLogic;
        if (mCustom == null) mCustom = DoCustomIntroSequence;
        if (mIdle == null) mIdle = IdleLogic;
        if (mAttack == null) mAttack = AttackLogic;
        base.OnWake(firstTime);

        // The first wake records the rest rotations, and later wakes write them back, so a jaw or
        // tail left mid-swing starts again from its rest pose.
        if (firstTime)
        {
            CollisionBody.SetupCallbacks(this, OnCollisionShared, null);
        
         mOriginalRotationLowerJaw = jawopen.localRotation;
         mOriginalRotationTail = tailwag.localRotation;
      }
      else
      {
         jawopen.localRotation = mOriginalRotationLowerJaw;
         tailwag.localRotation = mOriginalRotationTail;
      }

      mGunOffset          = ParametricCoords.FromVRU(GunOffset);

      // The enemy starts half its drift speed behind the v of mJack: for example, a speed of 0.4
      // starts at v minus 0.2, and IdleLogic then adds the speed to mTargetDistV each second.
      mAngleSpeed         = Random.Range(-0.4f, 0.4f);
      mAttackTimer = 0.0f;

            v                   = (-mAngleSpeed * 0.5f) + mJack.ParametricTransform.v;
            SnapToGround();
            ApplyToTransform();

            // The enemy stays invulnerable until OpenUpLogic finishes its wait.
            mVulnerable = false;
            UpdateMgr.Inst.StartSequence(this, OpenUpLogic(), SequenceType.Normal, false);
            UpdateMgr.Inst.StartSequence(this, HeadbobLogic(), SequenceType.Normal, false);
        }

        IEnumerator OpenUpLogic()
        {
         float time = 0.0f;
         while(time < 4.0f)
         {
            time += UpdateMgr.Inst.deltaTime;
            yield return null;
            time += UpdateMgr.Inst.deltaTime;
         }
         
         StartEnemyIntro(false);
         mVulnerable = true;

         if (shield)
            shield.gameObject.SetActiveRecursively(false);
        }

    /// <summary>
    /// Before swinging, any running swing is cancelled one frame at a time; the jaw then opens 20
    /// degrees and closes again over two halves of 0.125 seconds each.
    /// </summary>
    IEnumerator JawOpenLogic()
    {
        //if we already have a jaw playing out
        while(jawActive)
        {
            // Raising cancelJaw makes the running swing leave its loops at its next check, and
            // lowering it after one frame keeps this new swing from being cancelled as well.
            cancelJaw = true;
            yield return null;
            cancelJaw = false;
        }
        jawActive = true;
        jawopen.localRotation = mOriginalRotationLowerJaw;

        float time = 0.0f;

        // The jaw always takes 0.125 seconds, whatever spinTime holds; 20 / 0.125
        // gives 160 degrees per second.
        float jawTime = 0.125f;
        float rotationPerSecond = 20.0f / jawTime;
        // The random sign picks which way the jaw opens, and the closing half uses the opposite
        // sign.
        if( Random.value < 0.5f )
            rotationPerSecond = -rotationPerSecond;
        while(time < jawTime && !cancelJaw)
        {
            jawopen.Rotate(Vector3.right, rotationPerSecond * UpdateMgr.Inst.deltaTime); 
            yield return null;
        time += UpdateMgr.Inst.deltaTime;
        }

        jawopen.localRotation = mOriginalRotationLowerJaw;
        // Snaps to the fully open 20-degree pose, on the side it opened to, so the closing half
        // starts from the same angle whatever frame time the opening half got.
        jawopen.Rotate(Vector3.right, rotationPerSecond * jawTime); 

        time = 0.0f;
        while(time < jawTime && !cancelJaw)
        {
            jawopen.Rotate(Vector3.right, -rotationPerSecond * UpdateMgr.Inst.deltaTime); 
            yield return null;
            time += UpdateMgr.Inst.deltaTime;
        }
        // Going back to rest and clearing jawActive lets a waiting swing start.
        jawopen.localRotation = mOriginalRotationLowerJaw;
        jawActive = false;
    }
    
    /// <summary>
    /// The bob and stretch read global time, so every instance moves in step, while the tail gets a
    /// random speed of 9 to 11 and a random phase. The tail angle runs from 20-30 = -10 to 20+30 =
    /// 50 degrees. It is reset to rest each frame so that Rotate does not accumulate.
    /// </summary>
    IEnumerator HeadbobLogic()
    {
        float wingSpeed = Random.Range(9.0f, 11.0f);
        float randomPhase = Random.Range(0.0f, 2.0f * Mathf.PI);
        while(true)
        {
            body.localPosition = new Vector3(0.0f, Mathf.Sin(UpdateMgr.Inst.time * 7.0f) * 0.15f, 0.0f);

            // The vertical stretch swings between 0.875 and 1.125 and is skipped on Low graphics.
            float sinValue = Mathf.Sin(UpdateMgr.Inst.time * 8.0f) * 0.1250f + 1.0f;

            if( Options.Inst.graphicSetting != GraphicSetting.Low )
                body.localScale = new Vector3(1.0f, sinValue, 1.0f);

            float osc = Mathf.Sin(UpdateMgr.Inst.time * wingSpeed + randomPhase);
            tailwag.localRotation = mOriginalRotationTail;
            tailwag.Rotate(Vector3.up, 20.0f - osc * 30.0f);
            yield return null;
        }
    }

    protected IEnumerator IdleLogic() 
    {
        while(true)
        {
            // The drift keeps adding to the target for as long as idle runs.
            mTargetDistV += mAngleSpeed * UpdateMgr.Inst.deltaTime;
            yield return null;
        }
    }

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
    }

    /// <summary>
    /// A missing named pattern falls back to a random one, and if neither exists the attack ends at
    /// once. Because wait starts at 0, the first shot fires on the first frame where mAttackTimer
    /// exceeds 0. Later shots wait 0.5 to 1 second.
    /// </summary>
    protected IEnumerator AttackLogic(string attackPattern) 
    {
        while(true)
        {
            mTargetDistR = 0.0f;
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

                if( mAttackTimer > wait )
                {
                    Shoot(0, ref mGunOffset);
                    Jukebox.Inst.PlaySFX("Angler", Random.Range(1,2));
                    mAttackTimer = 0.0f;
                    wait = Random.Range(0.5f, 1.0f);
                }

                // A negative result from MoveAttackPattern means the pattern is done, and the
                // check comes after the shot, so the last frame can still fire.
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
