/*
 * Drives one enemy that moves in tube coordinates (u along the path, v around the tube as a
 * wrapped fraction, r from the axis), keeping itself placed relative to the player object Jack.
 * Each wake puts the enemy 10 units behind Jack and starts a replaceable chain of coroutine
 * sequences held in mCurrentSequence: custom intro, then the default keep-position loop, then
 * attacks. The built-in sequences only set target speeds and target offsets. PostCollisionUpdate,
 * registered with UpdateMgr while the enemy is awake, eases the real speed toward those targets
 * and integrates the position every frame. Freezing, damage from collisions, health, item drops,
 * firing bullets by name or index, and a material-swapping damage flash run alongside; OnWake and
 * OnSleep reset them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Enemy : ParametricTransform {
    public AttackPattern[] attackPatterns;
    public BulletParam[] bullets;
    public float depth = 2;
    public float width = 2;
    /// <summary>
    /// Returned by every call to Attack(string), whether or not that call started an attack.
    /// </summary>
    public bool allowCloserEnemiesToAttack = false;
    /// <summary>
    /// Multiplies Jack's speed in _KeepPosition when the enemy is behind Jack (chase) or more than
    /// 3 units past its target offset (divide); with Jack at 10 and a ratio of 4 that gives 40 or
    /// 2.5.
    /// </summary>
    public float catchUpSpeedRatio = 4;   // this value * speed
    /// <summary>
    /// Used by _KeepPosition for small corrections of more than 0.1 units; with Jack at 10 and a
    /// ratio of 1.3 that is 13 when behind the target and about 7.7 when ahead of it.
    /// </summary>
    public float adjustSpeedRatio = 1.3f; // this value * speed

    public Transform Root { get { return mRoot; } }

    [System.NonSerialized]
    public ParametricTransform customReference = null;
    [System.NonSerialized]
    public bool foreShadow = false;

    public enum State { Intro = 0, Adjust, Idle, Attack, CustomIntro }

    protected State mState = State.Idle;
    protected State mPreviousState = State.Idle; // used by non-update functions for sprite initiation, SetTargetU, SetTargetV
    public State CurrentState { get { return mState; } }
    /// <summary>
    /// True from the moment mState changes until the next unfrozen PostCollisionUpdate copies
    /// mState into mPreviousState.
    /// </summary>
    public bool IsStateChanged { get { return mState != mPreviousState; } }

    protected Vector3 mCurrentSpeed;
    protected Vector3 mTargetSpeed;
    /// <summary>
    /// Offset in u ahead of Jack; SetTargetU and SetTargetUV turn an absolute u into this offset by
    /// subtracting Jack's u.
    /// </summary>
    protected float mTargetDistU = 0;
    /// <summary>
    /// Holds an absolute wrapped v, not an offset from Jack; _KeepPosition and IdleLogic write
    /// Jack's v plus a sideways step into it.
    /// </summary>
    protected float mTargetDistV = 0;
    /// <summary>
    /// Desired height above the tube floor; PostCollisionUpdate steers r toward the tube radius
    /// minus this value.
    /// </summary>
    protected float mTargetDistR = 0;
    protected Jack mJack;

    protected Transform mRoot;
    /// <summary>
    /// The single main behaviour sequence. StartSequence replaces it and Freeze pauses it.
    /// </summary>
    protected CoroutineHandle mCurrentSequence;
    protected bool mIsFollowingPath = false;
    /// <summary>
    /// UpdateMgr does not run the idle and retreat handles. _KeepPosition steps them by hand and
    /// drops each one once its Update returns true.
    /// </summary>
    protected CoroutineHandle mIdleProcess;
    protected CoroutineHandle mRetreatProcess;
    protected CoroutineHandle mDamageFlash;
    public Vector3 CurrentSpeed { get { return mCurrentSpeed; } }
    public bool IsFrozen { get { return mIsFreezed; } }

    /// <summary>
    /// Both tables are filled only on the first wake. A key is the pattern or bullet name, or the
    /// name of its spline or bullet object when that name is empty. A duplicate key makes
    /// Dictionary.Add throw.
    /// </summary>
    protected Dictionary<string, AttackPattern> mNameToAttackPattern = new Dictionary<string, AttackPattern>();
    protected Dictionary<string, BulletParam> mNameToBullet = new Dictionary<string, BulletParam>();

    protected MeshInfo[] meshInfos;

    /// <summary>
    /// Per renderer, keeps the material array last given to the mesh; SetMaterialColor edits it in
    /// place and reassigns it only when an entry changed.
    /// </summary>
    protected class MeshInfo
    {
        public MeshRenderer mesh;
        public Material[] sharedMaterials;
        public MaterialInfo[] matInfos;
    }

    /// <summary>
    /// Every field stays null for a material without a _Color property, so SetMaterialColor never
    /// swaps that slot.
    /// </summary>
    protected class MaterialInfo
    {
        public Material blinkingMat;
        public Material regularMat;
        public Material curMat;
        public Color originalColor;
    }

    public Color damageFlashColor = Color.white;
    public int damageFlashCount = 3;
    /// <summary>
    /// Ratio units per second during a flash. At 0.5, each ramp up or down takes 2 seconds, so the
    /// default 3 flashes last about 12 seconds.
    /// </summary>
    public float damageFlashSpeed = 0.50f;

    protected string mName;
    protected EnemyMgr mEnemyMgr;
    [System.NonSerialized]
    public AttackPattern currentAttackPattern;
    /// <summary>
    /// Passed to Ease.Towards as the easing factor applied to mCurrentSpeed.
    /// </summary>
    protected float mSpeedEase = 0.98f;

    /// <summary>
    /// When true, the radial target speed is zero, so r stops wherever the eased radial speed dies
    /// out.
    /// </summary>
    protected bool mSnapToCenter = false;

    public bool ignoreEnemyMgr = false;
    protected bool mIsFreezed = false;
    /// <summary>
    /// Distance in u from Jack, captured when a freeze takes effect; the frozen enemy is pinned at
    /// this offset while Jack moves on.
    /// </summary>
    protected float mFreezedU = 0;
    /// <summary>
    /// Nesting depth of Freeze calls, never below 0.
    /// </summary>
    int mFreezeCount;

    [System.NonSerialized]
    public bool enemyIntro;
    protected EnemyIntroFX mEnemyIntroFX;

    public ParametricTransform dropItemPrefab = null;
    public ParametricTransform deathEffectOverridePrefab = null;
    public string deathSoundOverride = string.Empty;
    /// <summary>
    /// Both chances are compared with Random.value in MaybeDropItem: 0 never drops, and 1 drops on
    /// practically every call.
    /// </summary>
    public float dropItemChanceOnHit = 1f;
    public float dropItemChanceOnDeath = 1f;

    public bool showEnergyBar = false;
    public string energyBarSpriteName = null;

    // ---- life ----
    protected bool mVulnerable = true;
    public void SetVulnerable(bool vulnerable) {
        mVulnerable = vulnerable;
    }

    /// <summary>
    /// Live health, reset from HP on every wake. HP is the configured maximum and also the divisor
    /// in GetDisplayHP.
    /// </summary>
    protected int mHP = 1;
    
    public int HP = 3;

    /// <summary>
    /// OnWake fills each of these delegates only while it is still null, so a subclass can install
    /// its own before the base wake runs.
    /// </summary>
    public delegate IEnumerator CreateDefaultSequence();

    protected CreateDefaultSequence mDefault;
    protected CreateDefaultSequence mRetreat;
    protected CreateDefaultSequence mCustom;
    protected CreateDefaultSequence mIdle;

    public delegate IEnumerator CreateDefaultStringSequence(string attackPattern);

    protected CreateDefaultStringSequence mAttack;

    /// <summary>
    /// OnSleep invokes the onSleep subscribers once and then clears them. onKilled, onHit and
    /// onDroppedItem keep their subscribers across wakes.
    /// </summary>
    public event Delegates.Action onSleep;
    public event Delegates.Action onKilled;
    public event Delegates.Action<int> onHit;
    public event Delegates.Action<ParametricTransform> onDroppedItem;

    public virtual void PlayIntroSFX()
    {
    }
    
    protected override void OnWake(bool firstTime) {
        // Each default is assigned only when a subclass left the slot empty.
        if (mDefault == null) {
            mDefault = DoDefaultSequence;
        }

        if (mRetreat == null) {
            mRetreat = RetreatLogic;
        }

        if (mCustom == null) {
            mCustom = DoCustomIntroSequence;
        }

        if (mIdle == null) {
            mIdle = IdleLogic;
        }

        if (mAttack == null) {
            mAttack = AttackLogic;
        }

        // One-time setup: caches the singletons and builds the name tables and material data.
        // These persist through sleep and wake, so they are not rebuilt.
        if (firstTime) {
            mRoot = transform;
            mJack = Jack.Inst;
            mEnemyMgr = EnemyMgr.Inst;
            
            mEnemyIntroFX = GetComponent<EnemyIntroFX>();

            for(int i = 0; i < attackPatterns.Length; ++i) {
                string patternName;
                if (attackPatterns[i].name != null && attackPatterns[i].name != string.Empty) {
                    patternName = attackPatterns[i].name;
                } else {
                    patternName = attackPatterns[i].spline.gameObject.name;
                }

                // sometimes speed can be 0, this is a safety measure
                if (attackPatterns[i].speed <= 0f) {
                    attackPatterns[i].speed = 0.05f;
                }

                mNameToAttackPattern.Add(patternName, attackPatterns[i]);
            }

            // get the name of this enemy, for event purpose
            mName = GetType().Name;
            
            for(int i = 0; i < bullets.Length; ++i) {
                if (bullets[i].name != null && bullets[i].name != string.Empty) {
                    mNameToBullet.Add(bullets[i].name, bullets[i]);
                } else {
                    mNameToBullet.Add(bullets[i].bullet.gameObject.name, bullets[i]);
                }
            }

            // Materials with a _Color property get a mutable copy from BatchManager that is tinted
            // during a damage flash, while the regular shared material is left untouched.
            MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
            meshInfos = new MeshInfo[meshes.Length];
            for (int i = 0; i < meshes.Length; ++i) {
                MeshRenderer mesh = meshes[i];
                MeshInfo info = new MeshInfo();
                meshInfos[i] = info;
                info.mesh = mesh;

                // just to make a copy of them
                Material[] mats = mesh.sharedMaterials;
                info.sharedMaterials = mats;
                info.matInfos = new MaterialInfo[mats.Length];
                for (int j = 0; j < mats.Length; ++j) {
                    Material curMat = mats[j];
                    MaterialInfo matInfo = new MaterialInfo();
                    info.matInfos[j] = matInfo;
                    if (curMat != null && curMat.HasProperty("_Color")) {
                        matInfo.regularMat = curMat;
                        matInfo.curMat = curMat;
                        matInfo.blinkingMat = BatchManager.Inst.GetOrCreateMutableMaterial(curMat, MutableType.Default);
                        matInfo.originalColor = curMat.color;
                    }
                }
            }
        }

        // Every wake starts the enemy 10 u behind Jack and 0.3 to one side in v, chosen by a coin
        // flip. The default sequence then has to catch up at catchUpSpeedRatio.
        u = mEnemyMgr.GetJackU() - 10;
        if (Random.Range(0f, 1f) < 0.5f) {
            v = mJack.ParametricTransform.v + 0.3f;
        } else {
            v = mJack.ParametricTransform.v - 0.3f;
        }
       
        SnapToGround();
        ApplyToTransform();

        // Each wake adds this handler and OnSleep removes it, so the enemy moves only while awake.
        // The idle and retreat handles are rebuilt from the delegates so they restart from their
        // beginning.
        UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
        mIdleProcess = new CoroutineHandle(this, mIdle(), SequenceType.Normal);
        mRetreatProcess = new CoroutineHandle(this, mRetreat(), SequenceType.Normal);
        currentAttackPattern = null;
        mIsFreezed = false;
        mFreezeCount = 0;
        mHP = HP;

        if (mEnemyIntroFX != null) {
            mEnemyIntroFX.Initialize(firstTime);
        }

        mState = State.Idle;
        IEnumerator sequence = mCustom();
        StartSequence(sequence);  // <- 내 밑에 mState = State.CustomIntro;가 있어서 풀렸던 걸 이전으로 돌림(mState == State.CustomIntro로 하는 순간 return됨)
        // From here on, StartSequence and StopSequence ignore every call until the custom intro
        // sequence runs EndCustomIntro, which sets the state back to Idle.
        mState = State.CustomIntro;

        if (showEnergyBar) {
            HudUI.Inst.WatchEnemyEnergy(this, energyBarSpriteName);
        }

        GameEventMgr.Inst.TriggerEvent(this, GameEventType.EnemyAppeared, mName);
    }

    /// <summary>
    /// Undoes what OnWake registered and restores the regular materials and the target's local
    /// offset, so a pooled enemy wakes up clean.
    /// </summary>
    protected override void OnSleep() {
        if (showEnergyBar) {
            HudUI.Inst.UnwatchEnemyEnergy(this);
        }

        if (mEnemyIntroFX != null) {
            mEnemyIntroFX.Uninitialize();
        }

        if (onSleep != null) {
            onSleep();
            onSleep = null;
        }
        // StopSequence does nothing while the state is CustomIntro.
        StopSequence();
        UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;
        mEnemyMgr.RemoveEnemy(this);

        if (mDamageFlash != null) {
            UpdateMgr.Inst.StopSequence(mDamageFlash);
            mDamageFlash = null;
        }
        target.localPosition = Vector3.zero;

        SetMaterialColor(0);
    }

    /// <summary>
    /// Freezes nest. Only the call that raises the count to 1, or brings it back to 0, pauses or
    /// resumes the sequence and returns true. Example: true, true, false, false returns true,
    /// false, false, true. An extra Freeze(false) at count 0 clamps to 0 and also returns true.
    /// </summary>
    public virtual bool Freeze(bool freeze) {
        mFreezeCount += freeze ? 1 : -1;
        if (mFreezeCount < 0) {
            mFreezeCount = 0;
        }
        if (mFreezeCount != (freeze ? 1 : 0)) {
            return false;
        }
        if (mCurrentSequence != null) {
            mCurrentSequence.Pause(freeze);
        }
        mIsFreezed = freeze;
        mFreezedU = GetUDistFromJack();
        return true;
    }

    /// <summary>
    /// Runs after collisions each frame. While frozen, it only keeps the enemy at mFreezedU from
    /// Jack. Otherwise it eases the speed toward mTargetSpeed and integrates u, v and r.
    /// </summary>
    private void PostCollisionUpdate() {
        if (mIsFreezed) {
            u = mEnemyMgr.GetJackU() + mFreezedU;
            ApplyToTransform();
            return;
        }

        float dT = UpdateMgr.Inst.deltaTime;

        if (!mSnapToCenter) {
            float tubeRadius = GetCurrentTubeRadius();
            float targetR = tubeRadius - mTargetDistR;
            // Proportional radial steering. Example: tube radius 10, mTargetDistR 1 and r 8 give
            // targetR 9 and a target radial speed of 10.
            mTargetSpeed.z = (targetR - r) * 10f;
        } else {
            mTargetSpeed.z = 0;
        }

        mCurrentSpeed = Ease.Towards(mCurrentSpeed, mTargetSpeed, mSpeedEase, dT);
        // Along-path speed is limited to -30..100 and v speed to -3..3 per second. Radial speed is
        // not clamped.
        mCurrentSpeed.x = Mathf.Clamp(mCurrentSpeed.x, -30f, 100f);
        mCurrentSpeed.y = Mathf.Clamp(mCurrentSpeed.y, -3, 3);

        u += mCurrentSpeed.x * dT;
        v += mCurrentSpeed.y * dT;
        r += mCurrentSpeed.z * dT;

        ApplyToTransform();

        // Runs only on unfrozen frames, so IsStateChanged keeps reporting a change for the whole
        // freeze.
        mPreviousState = mState;
    }

    public virtual float GetDepth() {
        return depth;
    }
    public virtual float GetWidth() {
        return width;
    }

    /// <summary>
    /// Takes the offset ahead of Jack directly, with no conversion.
    /// </summary>
    public void SetTargetUFromJack(float targetU) {
        mTargetDistU = targetU;
    }
    public virtual void SetTargetUV(float targetU, float targetV) {
        mTargetDistU = targetU - mEnemyMgr.GetJackU();
        mTargetDistV = targetV;
    }
    public void SetTargetU(float targetU) {
        mTargetDistU = targetU - mEnemyMgr.GetJackU();
    }
    public void SetTargetV(float targetV) {
        mTargetDistV = targetV;
    }

    /// <summary>
    /// Plays the intro effect as a real-time sequence at most once per flag set, unless forced. The
    /// flag is cleared even when there is no EnemyIntroFX component.
    /// </summary>
    public void StartEnemyIntro(bool force = false) {
        if (enemyIntro || force) {
            if (mEnemyIntroFX != null) {
                UpdateMgr.Inst.StartSequence(
                    this,
                    mEnemyIntroFX.DoIntro(),
                    SequenceType.RealTime,
                    true);
            }
            enemyIntro = false;
        }
    }

    /// <summary>
    /// Starts an attack only from Idle unless forced; the chosen attack sequence replaces the
    /// current one.
    /// </summary>
    public bool Attack(string attackPattern = "", bool force = false) {
        if (mState == State.Idle || force) {
            // do something to attack the player
            mState = State.Attack;
            StartSequence(mAttack(attackPattern));
        }
        return allowCloserEnemiesToAttack;
    }

    /// <summary>
    /// Passes the pattern's name field as stored; an index outside the array throws.
    /// </summary>
    public void Attack(int index) {
        Attack(attackPatterns[index].name);
    }

    /// <summary>
    /// Stops the current sequence and returns to Idle without starting another, so the last target
    /// speeds stay in effect until something sets new ones.
    /// </summary>
    public void FollowGroupPositioning() {
        StopSequence();
        mState = State.Idle;
    }

    #region Sequence
    /// <summary>
    /// A null sequence means the intro: DoIntroSequence sets the state to Intro and supplies a new
    /// default loop. A sequence started while frozen is paused at once, so it waits for the
    /// unfreeze.
    /// </summary>
    public void StartSequence(IEnumerator sequence = null) {
        if (mState == State.CustomIntro)
            return;
        
        if (sequence == null) {
            sequence = DoIntroSequence();
        }
        if (mCurrentSequence != sequence) {
            StopSequence();
            mCurrentSequence = UpdateMgr.Inst.StartSequence(
                this,
                sequence);

            if (mIsFreezed && mCurrentSequence != null) {
                mCurrentSequence.Pause(true);
            }
        }
    }

    public void StopSequence() {
        if (mState == State.CustomIntro)
            return;
        
        if (mCurrentSequence != null) {
            UpdateMgr.Inst.StopSequence(mCurrentSequence);
            mCurrentSequence = null;
        }
    }

    /// <summary>
    /// Default custom intro: it ends the intro and starts the default loop, and the following
    /// StartSequence call replaces that loop with the intro form (state Intro).
    /// </summary>
    protected IEnumerator DoCustomIntroSequence() {
        EndCustomIntro();
        StartSequence();
        yield break;
    }

    /// <summary>
    /// Not an iterator, so the state changes to Intro at call time, before the returned default
    /// sequence ever runs.
    /// </summary>
    protected IEnumerator DoIntroSequence() {
        mState = State.Intro;
        return mDefault();
    }

    /// <summary>
    /// Same speed and v steering as the default loop, but leaves mState as it is.
    /// </summary>
    protected void KeepPosition() {
        _KeepPosition(true);
    }

    protected void EndCustomIntro() {
        mState = State.Idle;
        StartSequence(mDefault());
    }

    /// <summary>
    /// Skipped while frozen, so the idle pattern does not advance during a freeze.
    /// </summary>
    public void UpdateIdleProcess() {
        if (mIdleProcess != null && !mIsFreezed && mIdleProcess.Update(UpdateMgr.Inst.deltaTime)) {
            mIdleProcess = null;
        }
    }

    public void UpdateRetreatProcess() {
        if (mRetreatProcess != null && !mIsFreezed && mRetreatProcess.Update(UpdateMgr.Inst.deltaTime)) {
            mRetreatProcess = null;
        }
    }

    /// <summary>
    /// Sets the along-path target speed from the gap to mTargetDistU. Example with Jack at 10 and a
    /// target of 8: at -2 it goes 40 (Intro); at 12, more than 3 past, it goes 2.5 (Adjust); at 9
    /// it goes about 7.7; at 7 it goes 13; at 8.05 it goes 10 (Idle).
    /// </summary>
    private void _KeepPosition(bool doNotChangeState) {
        float curDist = GetUDistFromJack();
        float speed = Jack.Inst.speed;
        if (curDist < 0) {
            speed *= catchUpSpeedRatio;
            if (!doNotChangeState) {
                mState = State.Intro;
            }
        } else if (curDist > mTargetDistU + 3) { // ahead too far
            speed /= catchUpSpeedRatio;
            if (!doNotChangeState) {
                mState = State.Adjust;
            }
        } else if (curDist > mTargetDistU + 0.1f) { // ahead of target
            speed /= adjustSpeedRatio;
            if (!doNotChangeState) {
                mState = State.Adjust;
            }
        } else if (curDist < mTargetDistU - 0.1f){ // behind target
            speed *= adjustSpeedRatio;
            if (!doNotChangeState) {
                mState = State.Adjust;
            }
        } else {
            if (!doNotChangeState) {
                mState = State.Idle;
            }
        }
        mTargetSpeed.x = speed;

        // Behind Jack, the enemy steps (8 + width) units of arc to the side it is already on;
        // within 5 units ahead, it steps 5 units. Example: width 2 and tube radius 5 give 10 / 2π
        // / 5, about 0.318 in v.
        if (curDist < 0) {
            float yDist = GetVDistFromJack();
            if (yDist > 0) {
                mTargetDistV = mJack.ParametricTransform.v - (8f + width) / MathUtil.TwoPi / GetCurrentTubeRadius();
            } else {
                mTargetDistV = mJack.ParametricTransform.v + (8f + width) / MathUtil.TwoPi / GetCurrentTubeRadius();
            }
        } else if (curDist < 5) {
            float yDist = GetVDistFromJack();
            if (yDist > 0) {
                mTargetDistV = mJack.ParametricTransform.v + 5f / MathUtil.TwoPi / GetCurrentTubeRadius();
            } else {
                mTargetDistV = mJack.ParametricTransform.v - 5f / MathUtil.TwoPi / GetCurrentTubeRadius();
            }
        }

        // The idle process runs after the sidestep, so its own mTargetDistV wins. The retreat
        // process runs only when adjusting closer than minUDistFromJack.
        if (mState == State.Idle || curDist >= mEnemyMgr.minUDistFromJack) {
            UpdateIdleProcess();
        } else if (mState == State.Adjust) {
            UpdateRetreatProcess();
        }

        mTargetDistV = MathUtil.Wrap01(mTargetDistV);
        float diffV = MathUtil.DiffWrappedPlusMinusHalf(mTargetDistV, v);
        // The target is wrapped to [0, 1) and compared the short way round the tube, then scaled
        // by 3 into a v speed.
        mTargetSpeed.y = diffV * 3f;
    }
    #endregion

    #region State Logics
    /// <summary>
    /// Runs _KeepPosition once per frame for as long as it stays the current sequence.
    /// </summary>
    protected IEnumerator DoDefaultSequence() {
        // keep line anyway
        while (true) {
            _KeepPosition(false);
            
            yield return null;
        }
    }

    /// <summary>
    /// Converts an arc length at the current r into a v fraction; at r 5, a distance of 10 is about
    /// 0.318.
    /// </summary>
    public float GetNormalizedV(float dist) {
        return dist / (r * MathUtil.TwoPi);
    }

    /// <summary>
    /// Cycles the target v through one side, Jack's v, the other side and back to Jack's v,
    /// starting randomly at 1 or 3. The circumference is floored at 40, so each side step is at
    /// most 0.25 in v; at r 10 it is about 0.159. Each target is fixed from Jack's v at the time it
    /// is chosen and is held until the enemy is within 1 unit of arc.
    /// </summary>
    protected IEnumerator IdleLogic() {
        int goDir = Random.Range(0f, 1f) > 0.5f ? 1 : 3;
        while (true) {
            float diff = 0.0f;
            float circle = r * MathUtil.TwoPi;
            if (circle < 40f) {
                circle = 40f;
            }
            float vDist = 0;
            if (goDir == 1) {
                vDist = -10f / circle;
                while (vDist < -0.5f) {
                    vDist += 0.5f;
                }
            } else if (goDir == 3) {
                vDist = 10f / circle;
                while (vDist > 0.5f) {
                    vDist -= 0.5f;
                }
            }
            vDist += mJack.ParametricTransform.v;
            do {
                mTargetDistV = vDist;
                yield return null;
                diff = Mathf.Abs(MathUtil.DiffWrappedPlusMinusHalf(vDist, v)) * r * MathUtil.TwoPi;
            } while (diff > 1f);
            goDir++;
            if (goDir >= 4) {
                goDir = 0;
            }
        }
    }

    /// <summary>
    /// Default retreat and attack sequences wait one frame and end without moving; subclasses
    /// supply real behaviour through mRetreat and mAttack.
    /// </summary>
    protected IEnumerator RetreatLogic() {
        yield return null;
    }

    protected IEnumerator AttackLogic(string attackPattern) {
        yield return null;
    }

    #endregion

    #region Attack
    /// <summary>
    /// Uniform pick over all patterns; returns null when there are none.
    /// </summary>
    protected AttackPattern GetRandomAttackPattern() {
        if (attackPatterns.Length == 0) {
            print("There is no attack pattern");
            return null;
        }

        int rand = Random.Range(0, attackPatterns.Length);
        return attackPatterns[rand];
    }

    protected AttackPattern GetAttackPattern(int index) {
        if (index < 0 || index >= attackPatterns.Length) {
            return null;
        } else {
            return attackPatterns[index];
        }
    }

    /// <summary>
    /// Looks the name up in the table built on the first wake; an unknown name gives null.
    /// </summary>
    protected AttackPattern GetAttackPattern(string patternName) {
        if (mNameToAttackPattern.ContainsKey(patternName)) {
            return mNameToAttackPattern[patternName];
        }

        return null;
    }

    /// <summary>
    /// Hands control back to the default loop in the Adjust state and stops the path flag.
    /// </summary>
    public void EndAttack() {
        mState = State.Adjust;
        StartSequence(mDefault());
        mIsFollowingPath = false;
    }

    // in parametric coords distance
    public float GetUDistFromJack() {
        return coords.u - mEnemyMgr.GetJackU();
    }

    // in parametric coords distance
    public float GetVDistFromJack() {
        return MathUtil.DiffWrappedPlusMinusHalf(mJack.ParametricTransform.v, v);
    }

    // in parametric coords distance
    public float GetRDistFromFloor() {
        return GetCurrentTubeRadius() - r;
    }

    /// <summary>
    /// Records the start so the pattern can be replayed relative to Jack: u as an offset from Jack
    /// (current or target offset) and v as the current v. It also resets the spline progress to 0.
    /// </summary>
    public void StartAttackPattern(AttackPattern p, bool lockVToJack = false, bool startFromCurrentPos = true) {
        p.lockVToJack = lockVToJack;

        if (startFromCurrentPos) {
            p.startRelativeU = GetUDistFromJack();
        } else {
            p.startRelativeU = mTargetDistU;
        }
        p.startV = v;
        p.cur = 0;
        p.prev = 0;
        mIsFollowingPath = true;
        currentAttackPattern = p;
    }

    // returns value that is less than 0 if ending.
    public float MoveAttackPattern(AttackPattern p, float speedAdjust = 1) {
        float cur = p.cur;
        ParametricCoords resultPos = new ParametricCoords();
        float baseU = p.startRelativeU + mEnemyMgr.GetJackU();
        Vector3 resultLocalEuclidPos = new Vector3();

        // Coordinate for even-distribded parameter
        if (cur < 1f) {
            p.spline.GetLocalPositionAndDerivAt(cur, out resultLocalEuclidPos, out p.deriv);
        } else {
            p.spline.GetLocalPositionAndDerivAt(1f, out resultLocalEuclidPos, out p.deriv);
        }

        resultPos.u = baseU;
        if (p.lockVToJack) {
            resultPos.v = mJack.ParametricTransform.v;
        } else {
            resultPos.v = p.startV;
        }
        resultPos.r = GetCurrentTubeRadius();

        resultPos = ParametricCoords.OffsetWithEuclidV(resultPos, resultLocalEuclidPos.z, resultLocalEuclidPos.x, 0);

        MoveToPosition(ref resultPos);

        // Past the end of the spline, the pattern finishes only once the enemy is within 0.1 along
        // the path and 0.25 in v of the final point. Until then it keeps steering toward that
        // point.
        if (cur >= 1) {
            // end attack, if you meet;  distance is close enough
            float diffAlongSpline = GetDiffAlongSplineFrom(resultPos);
            float diffV = MathUtil.DiffWrappedPlusMinusHalf(resultPos.v, v);

            if (-0.1f < diffAlongSpline && diffAlongSpline < 0.1f && -0.25f < diffV && diffV < 0.25f) {
                return -1f;
            }
        }

        // Progress per second is capped at 1, so at speedAdjust 1 a pattern takes at least a
        // second. Example: speed 0.5 at a frame time of 0.02 adds 0.01 per frame. The return value
        // is p.cur before this frame's increment.
        float clampedSpeed = Mathf.Clamp(p.speed, 0, 1f);

        p.prev = p.cur;
        p.cur += clampedSpeed * UpdateMgr.Inst.deltaTime * speedAdjust;
        return cur;
    }

    public void EndAttackPattern(AttackPattern p) {
        mIsFollowingPath = false;
        currentAttackPattern = null;
    }

    /// <summary>
    /// Same along-path steering as MoveToPosition, but v moves at a fixed arc speed toward the
    /// target's side. Example: 3 units per second on a radius of 5 gives about 0.095 v per second.
    /// </summary>
    public virtual void MoveToPositionWithConstV(ref ParametricCoords pos, float speedAdjust, float vSpeedEuclid) {
        float diffAlongSpline = GetDiffAlongSplineFrom(pos);
        float diffV = MathUtil.DiffWrappedPlusMinusHalf(pos.v, v);

        diffAlongSpline *= 6;
        diffAlongSpline += mJack.speed;

        mTargetSpeed.x = diffAlongSpline * speedAdjust;

        float vDiffSpeedRatio = vSpeedEuclid / (GetCurrentTubeRadius() * MathUtil.TwoPi);

        if (diffV >= 0) {
            mTargetSpeed.y = vDiffSpeedRatio;
        } else {
            mTargetSpeed.y = -vDiffSpeedRatio;
        }
    }

    /// <summary>
    /// Proportional steering on top of Jack's speed: x target = (6 × path difference + Jack speed)
    /// × speedAdjust and y = 10 × v difference × speedAdjust. Example: a difference of 0.5 with
    /// Jack at 10 gives 13.
    /// </summary>
    public virtual void MoveToPosition(ref ParametricCoords pos, float speedAdjust = 1f) {
        float diffAlongSpline = GetDiffAlongSplineFrom(pos);
        float diffV = MathUtil.DiffWrappedPlusMinusHalf(pos.v, v);

        diffAlongSpline *= 6;
        diffAlongSpline += mJack.speed;
        diffV *= 10;

        mTargetSpeed.x = diffAlongSpline * speedAdjust;
        mTargetSpeed.y = diffV * speedAdjust;
    }
    #endregion

    #region Bullet
    /// <summary>
    /// Name-based firing with the default offset (-1, 0, 0) and a normalized v; an unknown name
    /// fires nothing and returns null.
    /// </summary>
    public BulletParam Shoot(string bulletName) {
        if (mIsFreezed) { 
            Debug.Log("here");
        }

        BulletParam bullet;
        if (mNameToBullet.TryGetValue(bulletName, out bullet)) {
            ParametricCoords offset = new ParametricCoords(-1, 0, 0);
            bullet.Shoot(this, ref offset, true);
            OnShoot();
            return bullet;
        }
        return null;
    }

    public BulletParam Shoot(string bulletName, ref ParametricCoords offset, bool isOffsetVNormalized = false) {
        if (mIsFreezed) {
            Debug.Log("here");
        }

        BulletParam bullet;
        if(mNameToBullet.TryGetValue(bulletName, out bullet)) {
            bullet.Shoot(this, ref offset, isOffsetVNormalized);
            OnShoot();
            return bullet;
        }
        return null;        
    }

    /// <summary>
    /// Index-based variants fire nothing and return null for an index outside the bullets array.
    /// </summary>
    public BulletParam Shoot(int bulletIndex) {
        if (mIsFreezed) {
            Debug.Log("here");
        }

        if (bulletIndex >= 0 && bulletIndex < bullets.Length) {
            ParametricCoords offset = new ParametricCoords(-1, 0, 0);
            bullets[bulletIndex].Shoot(this, ref offset, true);
            OnShoot();
            return bullets[bulletIndex];
        }
        return null;
    }

    public BulletParam Shoot(int bulletIndex, ref ParametricCoords offset, bool isOffsetVNormalized = false) {
        if (bulletIndex >= 0 && bulletIndex < bullets.Length) {
            bullets[bulletIndex].Shoot(this, ref offset, isOffsetVNormalized);
            OnShoot();
            return bullets[bulletIndex];
        }
        return null;
    }

    public BulletParam ShootInWorld(int bulletIndex, ref ParametricCoords position) {
        if (bulletIndex >= 0 && bulletIndex < bullets.Length) {
            bullets[bulletIndex].ShootInWorld(this, ref position);
            OnShoot();
            return bullets[bulletIndex];
        }
        return null;
    }

    #endregion

    #region Damage Flash
    /// <summary>
    /// Hook called after every successful shot.
    /// </summary>
    protected virtual void OnShoot() {
    }

    /// <summary>
    /// A ratio above 0.0001 shows the mutable copy tinted from the original color toward
    /// damageFlashColor; otherwise it shows the regular material. The mesh is reassigned only when
    /// some slot actually changed.
    /// </summary>
    private void SetMaterialColor(float ratio) {
        for(int i = 0; i < meshInfos.Length; ++i) {
            MeshInfo info = meshInfos[i];
            bool isChanged = false;
            for (int j = 0; j < info.matInfos.Length; ++j) {
                MaterialInfo matInfo = info.matInfos[j];
                Material mat;
                if (ratio > 0.0001f) {
                    mat = matInfo.blinkingMat;
                    if (mat != null) {
                        mat.color = MathUtil.Lerp(matInfo.originalColor, damageFlashColor, ratio);
                    }
                } else {
                    mat = matInfo.regularMat;
                }
                if (matInfo.curMat != mat) {
                    matInfo.curMat = mat;
                    info.sharedMaterials[j] = mat;
                    isChanged = true;
                }
            }
            if (isChanged) {
                info.mesh.sharedMaterials = info.sharedMaterials;
            }
        }
    }

    /// <summary>
    /// Each flash ramps the ratio from 0 to 1 and back to 0 at damageFlashSpeed per second. The
    /// final call restores the regular materials, which is also all it does when damageFlashCount
    /// is 0 or less.
    /// </summary>
    IEnumerator _DamageFlash() {
        float ratio = 0f;
        for (int i = 0; i < damageFlashCount; ++i) {
            while (ratio < 1f) {
                SetMaterialColor(ratio);
                ratio += damageFlashSpeed * UpdateMgr.Inst.deltaTime;
                yield return null;
            }
            ratio = 1f;
            while (ratio > 0f) {
                SetMaterialColor(ratio);
                ratio -= damageFlashSpeed * UpdateMgr.Inst.deltaTime;
                yield return null;
            }
            ratio = 0f;
        }
        SetMaterialColor(ratio);
        yield return null;
    }

    public void DamageFlash() {
        // The handle is kept in mDamageFlash so OnSleep can stop a flash that is still running.
        UpdateMgr.Inst.StartSequence(ref mDamageFlash, this, _DamageFlash());
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Steers toward a point minDistFromJack ahead of Jack, on the floor at targetV. It ends once
    /// the u gap lies within minDistFromJack - 0.01 to + 4 and at least pauseTime has passed.
    /// </summary>
    protected IEnumerator GoBackToStartPosition(float minDistFromJack, float targetV, float pauseTime, float speed = 1.5f) {
        ParametricCoords pos = new ParametricCoords();

        float time = 0;
        float uDist = GetUDistFromJack();
        while (uDist < minDistFromJack - 0.01f || uDist > minDistFromJack + 4 || time < pauseTime) { // threshold is a bit tighter than bigger than
            time += UpdateMgr.Inst.deltaTime;

            pos = mJack.ParametricTransform.coords;
            pos.r = GetCurrentTubeRadius();
            pos.v = targetV;
            pos.u += minDistFromJack;
            
            MoveToPosition(ref pos, speed);

            // if jack is close to this enemy and this enemy is not on the initial position, rush to it
            uDist = GetUDistFromJack();
            yield return null;
        }
    }

    /// <summary>
    /// Same as GoBackToStartPosition, except the target v follows Jack's current v every frame.
    /// </summary>
    protected IEnumerator StayInFrontOfJack(float minDistFromJack, float pauseTime, float speed = 1.5f) {
        ParametricCoords pos = new ParametricCoords();

        float time = 0;
        float uDist = GetUDistFromJack();
        while (uDist < minDistFromJack - 0.01f || uDist > minDistFromJack + 4 || time < pauseTime) { // threshold of 4f is a bit tighter than bigger than
            time += UpdateMgr.Inst.deltaTime;

            pos = mJack.ParametricTransform.coords;
            pos.r = GetCurrentTubeRadius();
            pos.v = mJack.v;
            pos.u += minDistFromJack;
            
            MoveToPosition(ref pos, speed);

            // if jack is close to this enemy and this enemy is not on the initial position, rush to it
            uDist = GetUDistFromJack();
            yield return null;
        }
    }

    /// <summary>
    /// Takes a world position into this enemy's root space, then converts it to a parametric
    /// offset, either fully or from x and y only.
    /// </summary>
    protected ParametricCoords GetParametricOffsetFromTransform(Transform trans, bool calculateU) {
        Vector3 euclidOffset = mRoot.InverseTransformPoint(trans.position);

        ParametricCoords res;

        if (calculateU) {
            res = GetParametricOffsetFromEuclidOffset(euclidOffset);
        } else {
            res = GetParametricOffsetFromEuclidXYOffset(euclidOffset.x, euclidOffset.y);
        }
        return res;
    }
    #endregion

    /// <summary>
    /// Shakes the root by a random 0.05 offset each frame, removing the previous offset first so
    /// the shake never accumulates. The last offset is removed before unfreezing. It runs as its
    /// own sequence, so the freeze's pause of mCurrentSequence does not stop it.
    /// </summary>
    protected IEnumerator DoFreeze(float duration = 8f) {
        Freeze(true);
        Vector3 prevExtra = Vector3.zero;
        yield return null;
        float time = 0f;
        while (time < duration) {
            Vector3 extra = Random.onUnitSphere * 0.05f;
            mRoot.localPosition += extra - prevExtra;
            yield return null;
            prevExtra = extra;
            time += UpdateMgr.Inst.deltaTime;
        }
        mRoot.localPosition -= prevExtra;
        Freeze(false);
    }

    /// <summary>
    /// A stasis hit freezes the enemy for 8 seconds. Damaging tags then cost health, play effects,
    /// may drop an item and flash the materials, or they only clank off.
    /// </summary>
    protected void OnCollisionShared(CollisionBody other, CollisionBody self) {
        if (other.tag == CollisionTag.Stasis) {
            UpdateMgr.Inst.StartSequence(
                this,
                DoFreeze(8f));
            ExplosionHelper.Show(EnemyMgr.Inst.stasisImpactPrefab, target.position, target.rotation, "Freeze");
        }

        if (other.tag == CollisionTag.Bullet
            || other.tag == CollisionTag.Bomb
            || other.tag == CollisionTag.DamagingExplosion
            || other.tag == CollisionTag.SleepStreamAttack) {

            Bullet bullet = other.parametricTransform as Bullet;
            // Invulnerability blocks only plain bullets; bombs, damaging explosions and
            // sleep-stream attacks still deal damage.
            bool ignoreHit = !mVulnerable;
            ignoreHit &= other.tag == CollisionTag.Bullet;

            if (ignoreHit == false) {
                if (mHP > 0) {
                    int damage = Bullet.GetDamage(other, bullet);
                    mHP -= damage;
                    if (damage > 0 && !TutorialUI.Inst.MessageShowing) {
                        HudUI.Inst.extraScore += 50;
                    }
                    
                    // Kill / Hit effect
                    ExplosionHelper.Show(
                        mHP <= 0 
                            ? (deathEffectOverridePrefab != null ? deathEffectOverridePrefab : EnemyMgr.Inst.enemyDeathEffectPrefab)
                            : EnemyMgr.Inst.simpleExplosionPoofPrefab, 
                        target.position, target.rotation, 
                        deathSoundOverride != string.Empty ? deathSoundOverride : "EnemyExplode1");

                    // Uses the death chance when this hit empties the health, otherwise the
                    // per-hit chance.
                    MaybeDropItem(dropItemPrefab, mHP <= 0 ? dropItemChanceOnDeath : dropItemChanceOnHit);
                    
                    DamageFlash();

                    if (mHP <= 0) {
                        if (onKilled != null) {
                            onKilled();
                        }
                        GameEventMgr.Inst.TriggerEvent(this, GameEventType.KilledEnemy, mName);
                        SpawnMgr.Inst.Unspawn(this);
                    } else {
                        if (onHit != null) {
                            onHit(damage);
                        }
                    }
                    // A hit that applies damage returns here, so the clank effect and bullet
                    // removal below run only for ignored hits or when health is already gone.
                    return;
                }
            }
            if (bullet != null) {
                ExplosionHelper.Show(
                    EnemyMgr.Inst.clankPrefab,
                    target.position, target.rotation,
                    "Hit");

                // A non-piercing bullet that clanks off is removed.
                if (!bullet.piercing) {
                    SpawnMgr.Inst.Unspawn(bullet);
                }
            }
        }
    }

    /// <summary>
    /// Spawns the item at this enemy's spline and coordinates. It despawns by distance, and
    /// onDroppedItem subscribers receive it.
    /// </summary>
    public void MaybeDropItem(ParametricTransform dropItemPrefab, float chance) {
        if (dropItemPrefab != null && Random.value < chance) {
            ParametricTransform item = SpawnMgr.Inst.Spawn<ParametricTransform>(
                dropItemPrefab,
                spline, coords);
            if (item != null) {
                item.AutoDespawnAtDistance();
                if (onDroppedItem != null) {
                    onDroppedItem(item);
                }
            }
        }
    }

    /// <summary>
    /// Fraction of health left, never below 0; for example, HP 3 with 2 left gives about 0.667.
    /// With HP configured at 0 or less, it shows 1 while any health remains and 0 otherwise.
    /// </summary>
    public virtual float GetDisplayHP() {
        float hp = 0;
            if (HP <= 0) {
                hp = mHP > 0 ? 1 : 0;
            } else {
                hp = MathUtil.Max((float)mHP, 0f) / HP;
            }
        return hp;
    }
}
