/*
 * Runs the player character's per-frame movement, input and damage handling on a tube spline.
 * Initialize starts an intro sequence in real time and an endless loop in game time. Each loop
 * frame runs ComputeInput, then MiscUpdate, then ComputePosition, then raises postUpdate.
 * ComputeInput sets speed and mCurVSpeed, and ComputePosition uses them to move the
 * ParametricTransform's coordinates. Collisions arrive through OnCollision. While a double tap may
 * be starting, bullet-like hits are queued, then replayed or dropped once the tap resolves. Damage
 * goes through TakeDamage, which scales the amount by difficulty and opens an invulnerability
 * window; MiscUpdate shows that window by making a camera layer flicker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/** @class Jack
  * @desc The component attached to Jack
  *       Note the location of Jack is determined by a ParametricTransform, whose target is a transform hierarchy.
  *       In other words, we do not simply update the position of the root transform of this object.
  */
[RequireComponent(typeof(ParametricTransform))]
public class Jack : MonoBehaviour
{
    /// <summary>
    /// Cooldown, in UpdateMgr.Inst.time units, before OnZComboComplete may play the full
    /// celebration again. Leaving the sleep stream also restarts it.
    /// </summary>
    public const float comboCelebrateCooldownTime = 45;

    /// @param spline The DynamicTubePath this follows
    public DynamicTubePath spline;

    /// @param appDropParticles The global particle for Jack shoot, visually targets furhtest from screen center
    public ParticleEmitter appDropParticles;

    /// @param zFieldParticles System of particles emitted while boosting
    public ParticleEmitter zFieldParticles;

    /// @param musicNoteParticlesR Bouncing off multiplier 8 notes
    public ParticleEmitter musicNoteParticlesR;

    /// @param musicNoteParticlesL Bouncing off multiplier 16 notes
    public ParticleEmitter musicNoteParticlesL;

    /// @param jetpack The transform with the jetpack mesh attached
    public GameObject jetpack;
    /// @param mechRoot The transform the mech suit is parented to
    public Transform mechRoot;
    /// @param rotor A full-mesh transform that may be looped over to simulate a spinning motion effect
    public Transform rotor;

    /// @param beatBoxPrefab Used in popout sequences in which the Beatbox flys out of the jetpack and Jack jumps forward to catch it.
    public BeatBox beatBoxPrefab;

    /// <summary>
    /// Number of lanes around the tube in v that Jack is pulled toward while steering input is
    /// centered. Zero or less turns lane snapping off.
    /// </summary>
    public int gridCount;
    /// <summary>
    /// Lane offset in lane units. When gridCount is 1 it is used directly as the single lane's v.
    /// </summary>
    public float gridShift;
    /// <summary>
    /// Scales the pull toward the nearest lane together with horizontalAcceleration.
    /// </summary>
    public float gridSpeed;

    /// <summary>
    /// Target speed after hits and rolls. It is also the starting speed set in Awake.
    /// </summary>
    public float idleSpeed = 25;
    /// <summary>
    /// Ceiling that the non-boost target speed climbs to, and the divisor for the over-speed
    /// factors.
    /// </summary>
    public float capSpeed = 35;
    /// <summary>
    /// Units per second that mTargetSpeed climbs toward capSpeed while not boosting.
    /// </summary>
    public float idleAccel = 1;
    public float boostSpeed = 50;

    // side movement parameters

    /// @param horizontalAcceleration How fast Jack responds to steering from full turn, i.e. from stl.
    public float horizontalAcceleration = 11;

    /// @param bankingDegrees rot from anim
    public float bankingDegrees = 65;

    // height parameters
    public float jumpImpulseMini = 5;
    /// <summary>
    /// Jump stores the negative of an impulse as radial velocity. ComputePosition adds rGravity to
    /// it every second until Jack lands.
    /// </summary>
    public float jumpImpulse = 20;
    public float jumpImpulseHigh = 40;
    public float rGravity = 1;

    // variables modified from the inspector
    public float damageForBullet = 0.05f;
    /// <summary>
    /// Damage values are passed to TakeDamage before the difficulty and health scaling is applied.
    /// </summary>
    public float damageForWall = 0.025f;
    public float damageForAsteroid = 0.1f;
    /// <summary>
    /// At full energy the loss is multiplied by this value; at empty energy it is multiplied by 1.
    /// </summary>
    public float damageAtFullHealthMultiplier = 2;

    /// <summary>
    /// Smoothing factors used only on the slide-open PlayStation phone: the press value applies
    /// while input is off center, the release value while it is centered.
    /// </summary>
    public float blendSteerPress = 0.975f;
    public float blendSteerRelease = 0.9f;

    //anims
    public ExtraGravity extraGravity;

    // the following variables are not to be modified from the inspector
    public ParametricCoords mExtraParametricVelocity;
    /// <summary>
    /// Set to the PlayerBullet layer while boosting and to Disabled otherwise.
    /// </summary>
    public CollisionBody sleepStreamCollider;
    public CollisionBody mainCollider;
    public GameObject stasisEffect;
    /// <summary>
    /// Scales sideways speed. A stasis hit sets it to 0, and ComputeInput eases it back toward 1.
    /// </summary>
    public float currentStasisSpeedMultiplier = 1;
    /// <summary>
    /// Base z extent and offset of mainCollider, cached in Initialize. ComputePosition re-derives
    /// both from these each frame, so the stretch does not build up.
    /// </summary>
    float mColliderExtentZ;
    float mColliderOffsetZ;
    float mPrevUPos;

    /// <summary>
    /// Eased steering value. mPrevInput keeps the previous raw target so that MovedSideways fires
    /// only when the input crosses the threshold.
    /// </summary>
    float mSmoothedInput = 0;
    float mPrevInput = 0;

    bool mBoosting = false;

    bool mRepelling = false;

    bool mShooting = false;

    bool mMechActive = false;
    /// <summary>
    /// Counted down with scaled deltaTime in MiscUpdate; the mech is lost once it goes below 0.
    /// </summary>
    float mMechTimeRemaining = 0;
    MechSuit mCurrentMechPrefab;
    MechSuit mCurrentMech;

    bool mShieldActive = false;
    float mShieldTimeRemaining = 0;
    Transform mCurrentShieldPrefab;
    Transform mCurrentShield;

    /// <summary>
    /// Unscaled capped time at which the hit invulnerability ends. mInvHittableDuration holds 1
    /// divided by that window's length, for the flicker.
    /// </summary>
    float mHittableTime;
    float mInvHittableDuration;
    float mHittableAccum;
    bool mHittableFlickerOn;
    int mHittableFlicker;

    /// <summary>
    /// Starts at Hard. SolidifyDifficulty only moves it to a lower integer value, so it records the
    /// easiest difficulty in effect when damage was taken.
    /// </summary>
    Difficulty easiestDifficulty = Difficulty.Hard;

    public float speed;

    float mCurVSpeed;

    ParametricTransform mParametricTransform;
    JackRig mRig;

    /// @brief This field may only be accessed via the Inst property, because the GameObject may not be active.
    static Jack cInst;

    /// <summary>
    /// Nesting count of SuppressInput(true) calls. ComputeInput does nothing while it is above 0.
    /// </summary>
    int mSuppressInputCount = 0;

    /// <summary>
    /// Time after which a combo earns the full Turnning celebration instead of a quick spin.
    /// </summary>
    float mNextComboCelebrateTime = 0;

    /// @brief Modified only by AccelerometerInput, reset to false after update
    [NonSerialized]
    public bool usingAccelerometerThisFrame;

    /// @brief Modified only by TiltSliderInput and ButtonTiltSliderInput, reset to false after update
    [NonSerialized]
    public bool usingSliderThisFrame;

    /// @param world position of Jack in world space
    Vector3 mCurWorldPosition;

    Vector3 mPrevWorldPosition;

    /// @param mTargetSpeed The speed Jack eases towards
    [NonSerialized]
    public float mTargetSpeed;

    WeaponMgr mWeaponMgr;

    JackFX mFX;

    TrailRenderer[] mTrails;

    BeatBox mBeatBox;

    /// <summary>
    /// True while a left or right double tap may be starting. During that time OnCollision stores
    /// bullet-like hits in mCollisionQueue instead of applying them.
    /// </summary>
    bool mQueueCollision;

    /// Whether or not the end clock closed during the end cutscene.
    [NonSerialized]
    public bool endClockClosed;
    
    /// <summary>
    /// Stays at Infinity until DoEndingClock runs. It then counts down the clock animation in
    /// unscaled time and is set to 0 when the animation ends.
    /// </summary>
    [NonSerialized]
    public float endClockTimeRemaining = Mathf.Infinity;

    List<SavedCollision> mCollisionQueue = new List<SavedCollision>();

    public event Delegates.Action didCollideWithObstacle;
    /// <summary>
    /// Raised at the end of every DoSequence frame, after the position has been applied.
    /// </summary>
    public event Delegates.Action postUpdate;

    public Difficulty EasiestCurrentLevelDifficulty
    {
        // Returns the lower of the current option and the recorded easiest difficulty, without
        // storing it.
        get { return GetSolidifiedDifficulty(); }
    }

    public void SolidifyDifficulty()
    {
        easiestDifficulty = GetSolidifiedDifficulty();
    }

    Difficulty GetSolidifiedDifficulty()
    {
        return (int)Options.Inst.difficulty < (int)easiestDifficulty ? Options.Inst.difficulty : easiestDifficulty;
    }

    public float GetCurVSpeed()
    {
        // Sideways speed including the extra parametric v velocity added by ramps, dash rings and
        // funnels.
        return mCurVSpeed + mExtraParametricVelocity.v;
    }

    public Vector3 PrevWorldPosition
    {
        get { return mPrevWorldPosition; }
    }
    public Vector3 WorldPosition
    {
        get { return mCurWorldPosition; }
    }
    public Vector3 WorldDiff
    {
        get { return WorldPosition - PrevWorldPosition; }
    }

    public static Jack Inst
    {
        get { return cInst; }
    }
    public JackRig Rig
    {
        get { return mRig; }
    }

    public bool IsBoosting
    {
        get { return mBoosting; }
    }
    public bool IsRolling
    {
        // Rolling means either spin counter of JackFX is positive.
        get { return mFX.SpinLeft > 0 || mFX.SpinRight > 0; }
    }

    public ParametricTransform ParametricTransform
    {
        get { return mParametricTransform; }
    }

    public Transform Root
    {
        // The moved hierarchy is the ParametricTransform target, not this component's transform.
        get { return mParametricTransform.target; }
    }

    public float u
    {
        get { return mParametricTransform.u; }
    }

    public float v
    {
        get { return mParametricTransform.v; }
    }

    public BeatBox SetBeatBox()
    {
        // Hides the jetpack meshes and spawns a BeatBox as the jetpack's sibling on the same
        // layer. DoIntroFlourish checks mBeatBox after its first frame to choose OpeningMusic over
        // Intro.
        Transform jt = jetpack.transform;

        foreach (MeshRenderer mr in jt.GetComponentsInChildren<MeshRenderer>())
        {
            mr.enabled = false;
        }

        mBeatBox = SceneHelper.Duplicate(beatBoxPrefab);
        LayerHelper.SetLayerRecursively(mBeatBox, jt.gameObject.layer);
        mBeatBox.transform.parent = jt.parent;
        return mBeatBox;
    }

    public IEnumerator DoEndingClock(bool isBoss)
    {
        // Ends shooting, waits one frame, then clears again so that no shoot state carries into
        // the clock animation.
        mFX.ClearShoot(); mFX.EndShoot();
        yield return null;
        mFX.ClearShoot();

        JackAnim anim;
        // Boss levels always use EndClockBoss; otherwise each of the two endings is picked with
        // about even odds.
        if (isBoss)
            anim = JackAnim.EndClockBoss;
        else if (UnityEngine.Random.Range(0f,1f)>0.5f)
            anim = JackAnim.EndClock1;
        else
            anim = JackAnim.EndClock2;

        mFX.Play(anim);
        // The animation is paused after starting and then advanced by RealTimeUpdate, so slow
        // motion does not stretch it. Its length bounds the loop.
        float waitTime = mFX.GetLength(anim);
        mFX.Pause(true);
        float time = 0;
        bool bJackFlightSFXPlayed = false;
        bool bJackThroughClockSFXPlayed = false;
        // The loop also stops early when something sets endClockClosed.
        while (time < waitTime && !endClockClosed)
        {
            endClockTimeRemaining = waitTime-time;
            mFX.RealTimeUpdate();
            // Sideways speed is zeroed each frame so that Jack does not drift during the cutscene.
            mCurVSpeed = 0;
            yield return null;
            time += UpdateMgr.Inst.unscaledDeltaTime;
            // The two sounds fire once each, at 2.5 and 2.8 seconds of unscaled time, guarded by
            // their flags.
            if (time > 2.5f && bJackFlightSFXPlayed == false)
            {
                Jukebox.Inst.PlaySFX("JackFlight", 1.0f);
                Jukebox.Inst.FadeOutSFX("Clock2", 3f);
                bJackFlightSFXPlayed = true;
            }

            if (time > 2.8f && bJackThroughClockSFXPlayed == false)
            {
                Jukebox.Inst.PlaySFX("SleepStream2", 1.0f);
                bJackThroughClockSFXPlayed = true;
            }
        }

        endClockTimeRemaining = 0;

        // Hide Jack from rest of the scene if end cutscene is over
        ShowMeshes(false);

        TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();
        for (int t = 0; t < trails.Length; t++)
        {
            trails[t].enabled = false;
        }
    }

    public void Jump(float power)
    {
        // Ignored while mRepelling is set.
        if (mRepelling)
            return;
        // Overwrites rather than adds to the radial extra velocity. For example, Jump(20) sets r
        // velocity to -20, and with rGravity 1 it would take 20 seconds of rGravity alone to
        // cancel it.
        mExtraParametricVelocity.r = -power;
    }

    public void EnableSleepStream(bool enable)
    {
        // Acts only on a change, so calling it again with the same value does nothing.
        if (mBoosting != enable)
        {
            // Enemies stop following Jack while he is in the sleep stream, and resume when he
            // leaves.
            EnemyMgr.Inst.FollowJack(!enable);
            mBoosting = enable;
            if (mBoosting)
            {
                Jukebox.Inst.PlaySFX("Boost", 1.0f);
                // The sleep stream sound is delayed 0.6 seconds of real time by
                // WaitAndPlaySleepStream, which runs alongside the slow motion started next.
                UpdateMgr.Inst.StartSequence(mParametricTransform, WaitAndPlaySleepStream(), SequenceType.RealTime, false);
                UpdateMgr.Inst.Slomo(0.1f, 1f, 0.9999995f, false);
                mTargetSpeed = boostSpeed;
                sleepStreamCollider.layer = CollisionLayer.PlayerBullet;

                // alert clock
                GameEventMgr.Inst.TriggerEvent(this, GameEventType.EnteredSleepStream, null);
            }
            else
            {
                mTargetSpeed = capSpeed;
                sleepStreamCollider.layer = CollisionLayer.Disabled;
                mFX.Play(JackAnim.Turnning);
                // Leaving the stream pushes the next full combo celebration 45 units of time away.
                mNextComboCelebrateTime = UpdateMgr.Inst.time + comboCelebrateCooldownTime;
            }
        }
    }

    public void SuppressShooting(bool suppress)
    {
        mWeaponMgr.SuppressShooting(suppress);
    }

    IEnumerator WaitAndPlaySleepStream()
    {
        float t = 0;
        while (t < 0.6f)
        {
            yield return null;
            // Unscaled time is used so that the slow motion started with the boost does not
            // stretch the 0.6 second delay.
            t += UpdateMgr.Inst.unscaledDeltaTime;
        }
        Jukebox.Inst.PlaySFX("SleepStream", 1.0f);
    }

    public bool InSleepStream
    {
        get { return mBoosting; }

    }

    public void SuppressInput(bool suppress)
    {
        if (suppress)
        {
            // Each true call needs a matching false call. Extra false calls at 0 are ignored, so
            // the count never goes negative.
            mSuppressInputCount++;
        }
        else if (mSuppressInputCount > 0)
        {
            mSuppressInputCount--;
        }
    }

    void Awake()
    {
        // Sets the singleton that Inst returns; OnDestroy clears it.
        cInst = this;
        speed = idleSpeed;
        mParametricTransform = GetComponentInChildren<ParametricTransform>();
        // The stasis effect stays hidden until a stasis hit turns it on.
        stasisEffect.SetActiveRecursively(false);
        mWeaponMgr = GetComponent<WeaponMgr>();
        mParametricTransform.sleeping = false;
    }

    public void Initialize()
    {
        // Places Jack radially at the primary spline's radius at his current u. This needs
        // SceneMgr set up before Initialize runs.
        ParametricTransform.r = SceneMgr.Inst.primarySpline.GetRadiusAt(u);

        mFX = GetComponent<JackFX>();
        mFX.Initialize();
        mRig = GetComponentInChildren<JackRig>();

        // The intro runs in real time and the main loop in normal time, both started on
        // mParametricTransform.
        UpdateMgr.Inst.StartSequence(mParametricTransform, DoIntroFlourish(), SequenceType.RealTime, false);
        mTargetSpeed = idleSpeed;

        UpdateMgr.Inst.StartSequence(mParametricTransform, DoSequence(), SequenceType.Normal, false);

        CollisionBody.SetupCallbacks(this, OnCollision, null);

        // Base collider values for ComputePosition's per-frame stretch; they must be read before
        // the first loop frame.
        mColliderExtentZ = mainCollider.extent.z;
        mColliderOffsetZ = mainCollider.offset.z;

        // Trails start disabled. The intro turns them on only when there is no BeatBox.
        mTrails = GetComponentsInChildren<TrailRenderer>();
        for (int t = 0; t < mTrails.Length; t++)
        {
            mTrails[t].enabled = false;
        }
    }

    void ShowMeshes(bool show)
    {
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
        {
            mr.enabled = show;
        }
        foreach (SkinnedMeshRenderer smr in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            smr.enabled = show;
        }
        
        // The gun renderer is shown only when meshes are shown and the weapon manager reports that
        // it can shoot.
        mWeaponMgr.gunSpawnTransform.renderer.enabled = show && mWeaponMgr.CanShoot();
    }

    IEnumerator DoIntroFlourish()
    {
        // Shooting and flares are off and the meshes hidden while the intro pose is set and
        // paused.
        SuppressShooting(true);

        FlareMgr.Inst.Enable(false, 1f);

        mDoingIntro = true;

        mFX.Set(JackAnim.Intro);
        ShowMeshes(false);
        mFX.Refresh();
        mFX.Pause(true);
        yield return null;
        // After one frame, OpeningMusic is chosen if SetBeatBox has run by then.
        if (mBeatBox == null)
            mFX.Set(JackAnim.Intro);
        else
        {
            mFX.Set(JackAnim.OpeningMusic);
        }

        // Waits for the game flow to reach Intro before showing Jack.
        while (GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.Intro)
        {
            yield return null;
        }
        if (mBeatBox == null)
        {
            for (int t = 0; t < mTrails.Length; t++)
                mTrails[t].enabled = true;
        }
        ShowMeshes(true);
        Jukebox.Inst.PlaySFXLoop("JackFlight", 0.5f);
        float fTime = 0;
        bool bJackWhaahooSFXPlayed = false;
        bool bJackSleepStream2SFXPlayed = false;

        // The paused animation is driven by RealTimeUpdate until gameplay starts. fTime is
        // advanced after the checks, so the first pass sees 0. The voice and stream sounds fire
        // once each, at 1.8 and 3.2 seconds.
        while (GameFlowMgr.Inst.GetStatus() != GameFlowMgr.Status.GamePlay)
        {
            mFX.RealTimeUpdate();
            yield return null;
            if (fTime > 1.8f && bJackWhaahooSFXPlayed == false)
            {
                Jukebox.Inst.PlaySFX(LevelSettings.Inst.jackIntroSoundId, 1.2f);
                bJackWhaahooSFXPlayed = true;
            }
            if (fTime > 3.2f && bJackSleepStream2SFXPlayed == false)
            {
                Jukebox.Inst.PlaySFX("SleepStream2", 1.0f);
                bJackSleepStream2SFXPlayed = true;
            }

            fTime += UpdateMgr.Inst.unscaledDeltaTime;
        }

        // Restores normal animation, shooting and flares. Clearing mDoingIntro re-enables hits and
        // ramp sounds.
        mFX.Pause(false);
        
        SuppressShooting(false);

        FlareMgr.Inst.Enable(true, 1f);

        mDoingIntro = false;

    }

    IEnumerator DoSequence()
    {
        // The order matters: ComputeInput sets speed and mCurVSpeed before ComputePosition
        // integrates them, and postUpdate sees the updated world position.
        while (true)
        {
            // Yields first, so the first update happens on the frame after Initialize.
            yield return null;
            ComputeInput();

            MiscUpdate();

            RotateTowards(90);

            ComputePosition();

            if (postUpdate != null) postUpdate();
        }
    }

    void OnDestroy()
    {
        mFX.Uninitialize();
        cInst = null;
    }

    public void OnZComboComplete()
    {
        // A committed animation blocks any combo reaction.
        if (mFX.IsCommitted) return;
        float now = UpdateMgr.Inst.time;
        // Once the cooldown has passed, plays Turnning with a voice line and restarts the
        // cooldown. Otherwise picks one of two quick spins with about even odds.
        if (now > mNextComboCelebrateTime)
        {
            mFX.Play(JackAnim.Turnning);
            mNextComboCelebrateTime = now + comboCelebrateCooldownTime;
            Jukebox.Inst.PlaySFX("JackYeah", 1.2f);
        }
        else
        {
            if (UnityEngine.Random.value < 0.5f)
            {
                mFX.Play(JackAnim.turnningZcombo);
            }
            else
            {
                mFX.Play(JackAnim.Spin2);
            }
        }
    }

    public void OnGameComplete()
    {
        mFX.Play(JackAnim.Celebration);
        SuppressShooting(true);
    }

    void MiscUpdate()
    {
        if (mMechActive)
        {
            // Mech and shield timers use scaled deltaTime, so slow motion extends them in real
            // time.
            mMechTimeRemaining -= UpdateMgr.Inst.deltaTime;
            if (mMechTimeRemaining < 0)
                LoseMech();
        }
        if (mShieldActive)
        {
            mShieldTimeRemaining -= UpdateMgr.Inst.deltaTime;
            if (mShieldTimeRemaining < 0)
                LoseShield();
        }

        if (IsHitInvulnerabilityActive())
        {
            // Adds the fraction of the window still left, so the flicker is fastest just after a
            // hit. For example, on Easy right after a hit the fraction is about 1. The sum goes 1,
            // 2, 3, 4; on passing 3 it subtracts 3 and hides the layer that frame, then hides it
            // again every third frame.
            float diffProportion = (mHittableTime - UpdateMgr.Inst.unscaledCappedTime) * mInvHittableDuration;
            mHittableAccum += diffProportion;
            if (mHittableAccum > 3.0f)
            {
                mHittableAccum -= GetDifficultyFlickerVisualMultiplier(CurrentDifficulty);
                mHittableFlickerOn = true;
            }
            else
            {
                mHittableFlickerOn = false;
            }
            // Bit 10 of the main camera's culling mask is cleared on flicker frames and set
            // otherwise.
            if (mHittableFlickerOn)
                Camera.main.cullingMask &= ~(1 << 10);
            else
                Camera.main.cullingMask |= (1 << 10);
        }
        else if (mHittableFlickerOn)
        {
            Camera.main.cullingMask |= (1 << 10);
            mHittableFlickerOn = false;
        }

        // A barrel roll's DidBarrelRoll events are held for 0.148 seconds of scaled time. A count
        // set to 0 or below by ComputeInput emits nothing, and the count is reset to 0.
        if (mPendingBarrelRollEvents != 0)
        {
            mPendingBarrelRollCountdown -= UpdateMgr.Inst.deltaTime;
            if (mPendingBarrelRollCountdown <= 0)
            {
                while (mPendingBarrelRollEvents > 0)
                {
                    mPendingBarrelRollEvents--;
                    GameEventMgr.Inst.TriggerEvent(this, GameEventType.DidBarrelRoll, null);
                }
                mPendingBarrelRollEvents = 0;
            }
        }
    }

    public void GetMech(MechSuit mechPrefab, float seconds)
    {
        if (mechPrefab == null)
            return;
        UpdateMgr.Inst.StartSequence(mParametricTransform, DoGetMech(mechPrefab, seconds), SequenceType.RealTime, true);
    }

    IEnumerator DoGetMech(MechSuit mechPrefab, float seconds)
    {
        // A new instance is built only when the prefab changes; the same prefab keeps the existing
        // mech.
        if (mCurrentMechPrefab != mechPrefab)
        {
            mCurrentMechPrefab = mechPrefab;
            if (mCurrentMech != null)
            {
                Destroy(mCurrentMech.gameObject);
            }
            mCurrentMech = SceneHelper.Duplicate(mechPrefab);
            Transform t = mCurrentMech.transform;
            t.parent = mechRoot;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
        }
        
        mMechActive = mCurrentMechPrefab != null;

        if (mMechActive)
        {
            FBAchievement.Inst.Unlock("JackHammer");
        }

        // A negative duration is treated as 9999 seconds.
        if( seconds < 0 )
        {
            seconds = 9999f;
        }

        // Keeps the longer of the time left and the new duration instead of adding them. For
        // example, 5 seconds left plus a 3 second pickup leaves 5.
        mMechTimeRemaining = MathUtil.Max(mMechTimeRemaining, seconds);

        // showcase usage
        mFX.Play(JackAnim.TurnningMechSuitUp);
        // Showcases the mech with heavy slow motion for 4 seconds of unscaled time, then releases
        // it.
        if (mCurrentMech != null)
        {
            const float c_timeScale = 0.06f;
            UpdateMgr.Inst.Slomo(c_timeScale, 15f, 0.9999995f, false);
            float time = 0;
            while (time < 4f)
            {
                yield return null;
                time += UpdateMgr.Inst.unscaledDeltaTime;
            }

            UpdateMgr.Inst.UnSlomo(1f, 0.5f);
        }
    }

    /// <summary>
    /// Works like GetMech but with no showcase; it raises GotShield on every call.
    /// </summary>
    public void GetShield(Transform shieldPrefab, float seconds)
    {
        if (shieldPrefab == null)
            return;

        // The shield instance is rebuilt only for a different prefab. It is parented to mechRoot
        // like the mech.
        if (mCurrentShieldPrefab != shieldPrefab)
        {
            mCurrentShieldPrefab = shieldPrefab;
            if (mCurrentShield != null)
            {
                Destroy(mCurrentShield.gameObject);
            }
            mCurrentShield = SceneHelper.Duplicate(shieldPrefab);
            Transform t = mCurrentShield.transform;
            t.parent = mechRoot;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
        }

        mShieldActive = mCurrentShieldPrefab != null;

        GameEventMgr.Inst.TriggerEvent(this, GameEventType.GotShield, null);

        if (seconds < 0)
        {
            seconds = 9999f;
        }
            
        mShieldTimeRemaining = MathUtil.Max(mShieldTimeRemaining, seconds);
    }

    public void LoseMech()
    {
        if (mCurrentMech != null)
        {
            Destroy(mCurrentMech.gameObject);
            mCurrentMech = null;
            // The explosion plays only if an instance existed; the state is cleared either way.
            ExplosionHelper.Show(EnemyMgr.Inst.hugeExplosionEffectPrefab, mParametricTransform.target.position, mParametricTransform.target.rotation, string.Empty);
        }
        mCurrentMechPrefab = null;
        mMechActive = false;
        mMechTimeRemaining = 0;
    }

    public void LoseShield()
    {
        if (mCurrentShield != null)
        {
            Destroy(mCurrentShield.gameObject);
            mCurrentShield = null;
            ExplosionHelper.Show(EnemyMgr.Inst.hugeExplosionEffectPrefab, mParametricTransform.target.position, mParametricTransform.target.rotation, string.Empty);
        }
        mCurrentShieldPrefab = null;
        mShieldActive = false;
        mShieldTimeRemaining = 0;
    }

    public bool HasMech
    {
        get { return mMechActive; }
    }

    public bool HasShield
    {
        get { return mShieldActive; }
    }

    public void ResetXTap()
    {
    }

    void AddXTap(float dx)
    {
        // Starts a roll only for a magnitude above 0.5, with no committed animation, no spin in
        // progress and no boost. The callers pass -4 or 4.
        if (Mathf.Abs(dx) > 0.5f && !mFX.IsCommitted && mFX.SpinLeft == 0 && mFX.SpinRight == 0 && !mBoosting)
        {
            UpdateMgr.Inst.Slomo(0.3f, 0.75f, 0.9999995f, true);
            if (dx < 0)
            {
                mFX.Play(JackAnim.SpinL);
            }
            else
            {
                mFX.Play(JackAnim.SpinR);
            }
            mTargetSpeed = idleSpeed;
            // The pending count can be negative after barrel rolls, so it is clamped before the
            // new roll adds one.
            if (mPendingBarrelRollEvents < 0)
            {
                mPendingBarrelRollEvents = 0;
            }
            mPendingBarrelRollEvents++;
            // Restarts the 0.148 second delay before MiscUpdate emits the event.
            mPendingBarrelRollCountdown = 0.148f;
            Jukebox.Inst.PlaySFX("BarrelRoll", 1.0f);
        }
    }

    void DecayXTap()
    {
    }

    public float GetOverSpeedFactor()
    {
        // Returns 1 up to capSpeed, otherwise the ratio. For example, speed 42 with cap 35 gives
        // 1.2.
        if (speed <= capSpeed)
        {
            return 1;
        }
        return speed / capSpeed;
    }
    
    void ComputeInput()
    {
        // While suppressed, the method returns before anything else, so speed, mCurVSpeed and
        // shooting keep their last values and the per-frame input flags are not reset.
        if (mSuppressInputCount > 0)
        {
            return;
        }

        // A slide-open PlayStation phone uses the fixed press and release blends. Other devices
        // blend by touch count.
        bool isPlaystationPhone = (DeviceInfo.IsPlaystationPhone == true && DeviceInfo.IsSlideOpen == true);
        
        float targetInput = ButtonMgr.Inst.xAxis;
        // A held roll button during a roll forces full input toward that side.
        if (ButtonMgr.Inst.leftRollButton.IsPressed && IsRolling)
        {
            targetInput = -1;
        }
        if (ButtonMgr.Inst.rightRollButton.IsPressed && IsRolling)
        {
            targetInput = 1;
        }
        // Input of magnitude 0.2 or less counts as centered. This decides grid snapping, blend
        // choice and roll ending.
        const float extremeTouchThresh = 0.2f;
        bool isLeft = targetInput < -extremeTouchThresh;
        bool isRight = targetInput > extremeTouchThresh;
        bool isCenter = !isLeft && !isRight;
        float blend;

        if (isPlaystationPhone == false)
        {
            // The accelerometer counts as one touch. mPressingAmt eases to 1 when there are more
            // touches than the shoot button accounts for, and the smoothing blend then moves from
            // 0.98 toward 0.9999.
            int numTouches = Input.touchCount;
            if (usingAccelerometerThisFrame)
            {
                numTouches++;
            }
            mPressingAmt = Ease.Towards(mPressingAmt, numTouches > (ButtonMgr.Inst.shootButton.IsPressed ? 1 : 0) ? 1 : 0, 0.995f, UpdateMgr.Inst.unscaledCappedDeltaTime);
            blend = MathUtil.Lerp(0.98f, 0.9999f, mPressingAmt);
        }
        else
        {
            blend = isCenter ? blendSteerRelease : blendSteerPress;
        }

        mSmoothedInput = Ease.Towards(mSmoothedInput, targetInput, blend, UpdateMgr.Inst.unscaledCappedDeltaTime);

        float xAxis = mSmoothedInput;

        if (isCenter == false)
        {
            if ((Options.Inst.controlScheme != ControlScheme.TouchSlide) || (isPlaystationPhone == true))
            {
                const float steerExponent = 1.2149576f;
                // While the smoothed input moves outward from zero toward the target, its
                // magnitude is raised to the exponent. For example, 0.5 becomes about 0.43, which
                // softens partial steering. This is skipped for TouchSlide unless on the phone.
                if ((targetInput > xAxis) && (xAxis >= 0) || ((targetInput < xAxis) && (xAxis <= 0)))
                {
                    xAxis = Mathf.Pow(Mathf.Abs(xAxis), steerExponent);
                    if (mSmoothedInput < 0)
                    {
                        xAxis = -xAxis;
                    }
                }
            }
        }
        // An active spin adds 0.75 toward its side on top of the steering.
        if (mFX.SpinLeft > 0)
        {
            xAxis -= 0.75f;
        }
        if (mFX.SpinRight > 0)
        {
            xAxis += 0.75f;
        }

        float dx = horizontalAcceleration * xAxis;

        // Above capSpeed with near-full input, sideways speed grows with forward speed. For
        // example, speed 70 with cap 35 doubles dx.
        if (speed > capSpeed && Mathf.Abs(targetInput) > 0.9f)
        {
            dx *= speed / capSpeed;
        }

        if (isCenter)
        {
            if (gridCount > 0)
            {
                float gc = gridCount;
                float vinv = 1f / gc;
                if (gc < 1) gc = 1f;

                float gridV;
                if (gridCount > 1)
                {
                    // Finds the nearest lane center. For example, with gridCount 4, shift 0 and v
                    // 0.3, floor(1.7) is 1, so gridV is 0.25. diff wraps to 0.95, becomes -0.05,
                    // and is scaled by 8 to -0.4.
                    gridV = ((Mathf.Floor(mParametricTransform.v * gc + 0.5f - gridShift) + gridShift) * vinv);
                }
                else
                {
                    gridV = gridShift;
                }

                float diff = MathUtil.Wrap01(gridV - mParametricTransform.v);
                // Takes the shorter way around the tube, keeping diff within plus or minus half a
                // turn before scaling.
                if (diff > 0.5f) diff -= 1;
                diff *= gc * 2f;
                bool shouldBeInGrid = Options.Inst.controlScheme == ControlScheme.TouchSlide || isPlaystationPhone;
                // Right after release on slide or phone controls, a lane behind the last steering
                // direction is pushed away from instead of pulled toward. The pull applies
                // normally once diff agrees with that direction, and the stored direction is then
                // cleared.
                if (!gridlocked && shouldBeInGrid)
                {
                    if ((prevGridDir > 0 && diff < 0) || (prevGridDir < 0 && diff > 0))
                    {
                        diff = -diff;
                    }
                    else
                    {
                        gridlocked = true;
                        prevGridDir = 0;
                    }
                }
                float gridAccel = gridSpeed * horizontalAcceleration * diff * 2f;
                dx += gridAccel;
            }
        }
        else
        {
            // Any off-center input unlocks the grid and records the direction, for the next
            // release.
            gridlocked = false;
            prevGridDir = isLeft ? -1 : 1;
        }
        
        if (currentStasisSpeedMultiplier < 0.999f)
        {
            // Stasis eases back toward 1 in scaled time. The effect is hidden once the multiplier
            // reaches 0.555, which is also the level at which double taps are handled again.
            currentStasisSpeedMultiplier = Ease.Towards(currentStasisSpeedMultiplier, 1f, 0.25f, UpdateMgr.Inst.deltaTime);
            if (currentStasisSpeedMultiplier >= 0.555f)
            {
                stasisEffect.SetActiveRecursively(false);
            }
            dx *= currentStasisSpeedMultiplier;
        }

        // Below the negative tube radius, sideways motion is reversed and cut to a tenth.
        if (mParametricTransform.r < -mParametricTransform.GetCurrentTubeRadius())
        {
            dx = -0.1f * dx;
        }

        // ComputePosition reads this value in the same frame.
        mCurVSpeed = dx;

        const float accelAngleThreshold = 0.7f;
        const float accelToStlThreshold = 0.95f;

        // MovedSideways fires once per crossing from inside to outside the threshold: 0.7 with the
        // accelerometer and 0.95 otherwise. For example, going from 0.5 to 0.96 sends "right".
        float accelAgnleActivationThreshold = usingAccelerometerThisFrame ? accelAngleThreshold : accelToStlThreshold;
        if (mPrevInput < accelAgnleActivationThreshold && mPrevInput > -accelAgnleActivationThreshold)
        {
            if (targetInput >= accelAgnleActivationThreshold || targetInput <= -accelAgnleActivationThreshold)
            {
                GameEventMgr.Inst.TriggerEvent(this, GameEventType.MovedSideways, targetInput < 0 ? "left" : "right");
            }
        }
        mPrevInput = targetInput;

        // Double tap rolls and the hit queue apply only to touch button input, and not while the
        // stasis multiplier is below 0.555.
        if (!usingAccelerometerThisFrame && !usingSliderThisFrame && currentStasisSpeedMultiplier >= 0.555f)
        {
            if (ButtonMgr.Inst.leftButton.doubleTapSucceded)
            {
                // A successful double tap rolls and discards the queued hits, so they are never
                // applied.
                AddXTap(-4);
                mCollisionQueue.Clear();
            }
            if (ButtonMgr.Inst.rightButton.doubleTapSucceded)
            {
                AddXTap(4);
                mCollisionQueue.Clear();
            }
            // A failed double tap replays every queued hit with the state saved at the time of
            // each collision.
            if(ButtonMgr.Inst.leftButton.doubleTapFailed || ButtonMgr.Inst.rightButton.doubleTapFailed)
            {
                for (int j = mCollisionQueue.Count, i = 0; i < j; i++)
                {
                    _OnCollision(mCollisionQueue[i].canGetHit, mCollisionQueue[i].otherTag, mCollisionQueue[i].otherLayer, mCollisionQueue[i].isOtherPTrans, mCollisionQueue[i].otherCoords, mCollisionQueue[i].selfCoords);
                }
                mCollisionQueue.Clear();

            }
            // Queuing stays on while either button may be starting a double tap. When that ends
            // unresolved, the queue is replayed.
            if (ButtonMgr.Inst.leftButton.maybeDoubleTapStarted || ButtonMgr.Inst.rightButton.maybeDoubleTapStarted)
            {
                mQueueCollision = true;
            }
            else if (mQueueCollision)
            {
                mQueueCollision = false;
                if (mCollisionQueue.Count > 0)
                {
                    for (int j = mCollisionQueue.Count, i = 0; i < j; i++)
                    {
                        _OnCollision(mCollisionQueue[i].canGetHit, mCollisionQueue[i].otherTag, mCollisionQueue[i].otherLayer, mCollisionQueue[i].isOtherPTrans, mCollisionQueue[i].otherCoords, mCollisionQueue[i].selfCoords);
                    }
                    mCollisionQueue.Clear();
                }
            }
        }
        else if (mQueueCollision)
        {
            // When the input source does not qualify, any queued hits are dropped without being
            // applied.
            mQueueCollision = false;
            mCollisionQueue.Clear();
        }

        // The roll buttons start rolls regardless of input source.
        if (ButtonMgr.Inst.leftRollButton.IsJustPressed)
        {
            AddXTap(-4);
        }
        if (ButtonMgr.Inst.rightRollButton.IsJustPressed)
        {
            AddXTap(4);
        }

        DecayXTap();
        // no matter what direction you are rolling in, wait until your finger moves away from the same side that the spin was registered, and resume normal time.
        if ((!isRight && mFX.SpinRight > 0) || (!isLeft && mFX.SpinLeft > 0))
        {
            // A spin ends once the finger leaves the spin's side. Moving to the opposite side
            // during an uncommitted spin is a barrel roll; on touch buttons it plays PlayNav,
            // lowers the pending event count and restores time fully.
            if (((isLeft && mFX.SpinRight > 0) || (isRight && mFX.SpinLeft > 0)) && !mFX.IsCommitted)
            {
                // barrel roll!
                if (!usingSliderThisFrame && !usingAccelerometerThisFrame)
                {
                    mFX.PlayNav();
                    mPendingBarrelRollEvents--;
                    UpdateMgr.Inst.UnSlomo(1f, 0.5f);
                }
                else
                {
                    UpdateMgr.Inst.UnSlomo(0.42f, 0.5f);
                }
            }
            else if (!usingSliderThisFrame && !usingAccelerometerThisFrame)
            {
                UpdateMgr.Inst.UnSlomo(0.42f, 0.5f);
            }
        }

        // Not boosting, the target climbs by idleAccel per second of Time.deltaTime and is clamped
        // at capSpeed.
        if (!mBoosting && mTargetSpeed < capSpeed)
        {
            mTargetSpeed = mTargetSpeed + idleAccel * Time.deltaTime;
            if (mTargetSpeed > capSpeed)
            {
                mTargetSpeed = capSpeed;
            }
        }
        if (speed > mTargetSpeed)
        {
            // Slowing down is skipped while airborne more than 2 units in a music level, so jumps
            // keep their speed there. Speeding up is not restricted.
            if (MusicLevel.Inst == null || mParametricTransform.GetDistanceAboveGround() < 2)
                speed = Ease.Towards(speed, mTargetSpeed, mDecelerateFactor);
        }
        else
        {
            speed = Ease.Towards(speed, mTargetSpeed, mAccelerateFactor);
        }

        mRig.EnableSmoke(mBoosting);
        
        if (zFieldParticles != null && zFieldParticles.emit != mBoosting)
        {
            zFieldParticles.emit = mBoosting;
        }

        bool shootingThisFrame = mWeaponMgr.HandleInput();
        // Shooting is forced off during the intro or a committed animation. JackFX is told only
        // when the state changes.
        if (mDoingIntro || mFX.IsCommitted)
        {
            shootingThisFrame = false;
        }
        if (mShooting != shootingThisFrame)
        {
            mShooting = shootingThisFrame;
            if (mShooting)
            {
                mFX.StartShoot();
            }
            else
            {
                mFX.EndShoot();
            }
        }

        // The input components set these flags again every frame, so they are cleared after use.
        usingAccelerometerThisFrame = false;
        usingSliderThisFrame = false;
    }

    void RotateTowards(float rot)
    {
    }

    bool gridlocked;
    /// <summary>
    /// Last off-center steering direction: -1, 1, or 0 once locked to a lane.
    /// </summary>
    int prevGridDir;

    float mPressingAmt = 0;

    /// <summary>
    /// Can go negative when barrel rolls decrement it. AddXTap and MiscUpdate clamp it back to 0.
    /// </summary>
    int mPendingBarrelRollEvents = 0;
    float mPendingBarrelRollCountdown = 0;

    /// <summary>
    /// Record of the last hit for UndoLastHit; only bullet hits mark it as undoable.
    /// </summary>
    bool mLastHitValid = false;
    float mLastHitDamage = 0;
    string mLastHitSoundId = null;

    void ComputePosition()
    {
        float dt = UpdateMgr.Inst.deltaTime;

        // Gravity pushes the radial velocity positive. Jumps make it negative.
        mExtraParametricVelocity.r += rGravity * dt;

        if (extraGravity.anyOn)
        {
            ApplyExtraGravity();
        }
        // Extra u and v velocity decays toward 0 each frame without using dt, so the decay rate
        // depends on frame rate.
        mExtraParametricVelocity.u = Ease.Towards(mExtraParametricVelocity.u, 0, 0.85f);
        mExtraParametricVelocity.v = Ease.Towards(mExtraParametricVelocity.v, 0, 0.85f);

        ParametricCoords deltaVelocity = mExtraParametricVelocity;
        // motion parallel to tube ring
        deltaVelocity.u += speed;

        // motion perpendicular to tube ring
        deltaVelocity.v += mCurVSpeed;
        // Forward speed and steering are added to the decaying extra velocity, then scaled by dt.
        // The current tube radius is passed so that v moves by a Euclidean distance.
        mParametricTransform.coords = ParametricCoords.OffsetWithEuclidV(mParametricTransform.coords, deltaVelocity * dt, mParametricTransform.GetCurrentTubeRadius());

        // v is wrapped back into the unit range so it keeps representing a position around the
        // tube.
        mParametricTransform.v = MathUtil.Wrap01(mParametricTransform.v);

        // Landing happens only while moving outward in r and below the ground: Jack snaps to the
        // ground and positive radial velocity is zeroed.
        if( deltaVelocity.r >= 0.0001f && mParametricTransform.GetDistanceAboveGround() < 0 )
        {
            mParametricTransform.SnapToGround();
            if( mExtraParametricVelocity.r > 0 )
            {
                mExtraParametricVelocity.r = 0;
            }
        }
        
        // The transform must be applied before the world position is read.
        mParametricTransform.ApplyToTransform();

        // u
        mPrevWorldPosition = mCurWorldPosition;
        mCurWorldPosition = mParametricTransform.GetWorldPosition();
        float newUPos = mParametricTransform.u;

        float uDelta = newUPos-mPrevUPos;
        mPrevUPos = newUPos;

        // Stretches and shifts the collider along z by half the u moved this frame. For example,
        // moving 2 in u adds 1 to both extent and offset.
        float mainColliderExtentDelta = uDelta*0.5f;

        mainCollider.extent.z = mColliderExtentZ + mainColliderExtentDelta;
        mainCollider.offset.z = mColliderOffsetZ + mainColliderExtentDelta;
    }

    /// <summary>
    /// True while DoIntroFlourish runs. It blocks shooting, hits and ramp sounds.
    /// </summary>
    bool mDoingIntro;

    void ApplyExtraGravity()
    {
        if (extraGravity.worldForceOn)
        {
            // Builds a local basis from the tube's outward normal, the spline tangent and their
            // cross product, then takes the world force's components along each.
            Vector3 gv = mParametricTransform.GetCurrentTubeOutNormal();
            Vector3 gu = mParametricTransform.GetCurrentSplineDeriv().normalized;
            Vector3 gr = Vector3.Cross(gu, gv);
            Vector3 eucledForce = new Vector3(Vector3.Dot(gr, extraGravity.worldForce), Vector3.Dot(gv, extraGravity.worldForce), Vector3.Dot(gu, extraGravity.worldForce));
            mExtraParametricVelocity += ParametricCoords.FromVRU(eucledForce) * UpdateMgr.Inst.deltaTime;
        }
        if (extraGravity.parametricForceOn)
        {
            mExtraParametricVelocity += extraGravity.parametricForce * UpdateMgr.Inst.deltaTime;
        }
        if (extraGravity.funnelForceOn)
        {
            // VERY BRITTLE! make sure every uses of funnels have a lowish tube radius. funnels have no effect to radius coords. and funnels with limited radii won't feel so natural
            float dv = MathUtil.DiffWrappedPlusMinusHalf(extraGravity.parametricFunnelCenterV, mParametricTransform.v);
            float halfDead = extraGravity.parametricFunnelDeadZone * 0.5f;
            if (Mathf.Abs(dv) > halfDead)
            {
                // Measures past the dead zone edge, normalized so that half a turn stays about 1.
                // For example, distance 0.2 with dead zone 0.2 gives 0.1 / 0.9, about 0.11, before
                // strength and radius are applied.
                if (dv > 0) dv -= halfDead;
                else dv += halfDead;
                dv /= (1 - halfDead);
                dv *= extraGravity.parametricFunnelStrength;
                dv *= mParametricTransform.GetCurrentTubeRadius();
                mExtraParametricVelocity.v += dv * UpdateMgr.Inst.deltaTime;
            }
        }
    }

    void OnGotHit(float damage, string ouchId, bool undoable = false)
    {
        // Stores the energy actually lost and the sound id, so that an undoable hit can be
        // reversed.
        mLastHitDamage = TakeDamage(damage);
        Jukebox.Inst.PlaySFX(ouchId, 1.6f);
        mLastHitValid = undoable;
        mLastHitSoundId = ouchId;
    }

    void UndoLastHit()
    {
        // Refunds the stored energy, stops the hit sounds, ends invulnerability at once and
        // cancels the HUD fade. It works once per hit.
        if (mLastHitValid)
        {
            HudUI.Inst.GainEnergy(mLastHitDamage, false);
            Jukebox.Inst.FadeOutSFX(mLastHitSoundId, 0f);
            Jukebox.Inst.FadeOutSFX("EnemyExplode1", 0f);
            mHittableTime = UpdateMgr.Inst.unscaledCappedTime;
            HudUI.Inst.CancelHitFade();
            mLastHitValid = false;
        }
    }

    void OnCollision(CollisionBody other, CollisionBody self)
    {
        // canGetHit is sampled now and saved with any queued hit, so a replay uses the state at
        // collision time.
        bool canGetHit = CanGetHit();

        bool isPTrans = other.parametricTransform != null;
        if (mQueueCollision)
        {
            // Only bullet-like hits are queued. Walls, ramps and others apply at once.
            if (other.layer == CollisionLayer.EnemyBullet || other.layer == CollisionLayer.ShootableEnemyBullet || other.tag == CollisionTag.DamagingExplosion || other.tag == CollisionTag.Bullet)
            {
                SavedCollision saved = new SavedCollision();
                saved.canGetHit = canGetHit;
                saved.isOtherPTrans = isPTrans;
                saved.otherTag = other.tag;
                saved.otherLayer = other.layer;
                if (isPTrans)
                {
                    saved.otherCoords = other.parametricTransform.coords;
                }
                saved.selfCoords = self.parametricTransform.coords;
                mCollisionQueue.Add(saved);
                return;
            }
        }
        
        if (isPTrans)
        {
            _OnCollision(canGetHit, other.tag, other.layer, isPTrans, other.parametricTransform.coords, self.parametricTransform.coords);
        }
        else
        {
            // Default coordinates stand in when the other body has no parametric transform; the
            // false flag keeps the ramp nudges from using them.
            _OnCollision(canGetHit, other.tag, other.layer, isPTrans, new ParametricCoords(), self.parametricTransform.coords);
        }
    }

    class SavedCollision
    {
        public bool canGetHit;
        public bool isOtherPTrans;
        public CollisionTag otherTag;
        public CollisionLayer otherLayer;
        public ParametricCoords otherCoords;
        public ParametricCoords selfCoords;
    }

    void _OnCollision(bool canGetHit, CollisionTag otherTag, CollisionLayer otherLayer, bool isOtherParametricTransform, ParametricCoords otherCoords, ParametricCoords selfCoords)
    {
        // A damaging wall hurts unless Jack is boosting into a shootable wall. The poof shows
        // whether or not damage applies.
        if (otherTag == CollisionTag.DamagingWall && (!mBoosting || otherLayer != CollisionLayer.ShootableWall))
        {
            if (canGetHit)
            {
                mTargetSpeed = idleSpeed;
                speed -= 20;
                mFX.Play(JackAnim.Damage1);
                OnGotHit(damageForWall, ("JackOuch" + UnityEngine.Random.Range(0, 5)));
            }

            ExplosionHelper.Show(
                EnemyMgr.Inst.simpleExplosionPoofPrefab,
                mParametricTransform.target.position,
                mParametricTransform.target.rotation,
                "EnemyExplode1");

        }
        else if (otherLayer == CollisionLayer.EnemyBullet || otherLayer == CollisionLayer.ShootableEnemyBullet || otherTag == CollisionTag.DamagingExplosion || otherTag == CollisionTag.Bullet)
        {
            // Bullets are ignored entirely while spinning. A Stasis-tagged bullet slows nothing
            // and deals 0 damage. TakeDamage then returns before opening invulnerability, and the
            // separate chain below still applies the stasis effect.
            if (mFX.SpinLeft <= 0 && mFX.SpinRight <= 0)
            {
                if (canGetHit)
                {
                    mTargetSpeed = idleSpeed;

                    float bulletDamage = 0;
                    if (otherTag != CollisionTag.Stasis)
                    {
                        speed -= 30;
                        bulletDamage = damageForBullet;
                    }
                
                    mFX.Play(JackAnim.Damage1);
                    OnGotHit(bulletDamage, ("JackOuch" + UnityEngine.Random.Range(0, 5)), undoable: true);
                }

                ExplosionHelper.Show(
                    EnemyMgr.Inst.simpleExplosionPoofPrefab,
                    mParametricTransform.target.position,
                    mParametricTransform.target.rotation,
                    "EnemyExplode1");
            }
        }
        else if (otherTag == CollisionTag.Asteroid)
        {
            // Asteroids reset the target speed even when Jack cannot be hit.
            mTargetSpeed = idleSpeed;
            if (canGetHit)
            {
                speed -= 90;
                mFX.Play(JackAnim.Damage2);
                OnGotHit(damageForAsteroid, ("JackOuch" + UnityEngine.Random.Range(0, 5)));
            }
        }

        // This chain is separate from the damage chain above, so one collision can both hurt and
        // trigger a ramp or other effect.
        if (otherTag == CollisionTag.Ramp)
        {
            if (!mDoingIntro)
                Jukebox.Inst.PlaySFX("RampHigh", 1.0f);
            if (UnityEngine.Random.Range(0f, 1f) < 0.33)
                Jukebox.Inst.PlaySFX("JackWeee", 1.4f);
            Jump(jumpImpulse);
            speed += 5f;
            mFX.Play(JackAnim.SpinBack);

            GameEventMgr.Inst.TriggerEvent(this, GameEventType.HitRamp, null);

        }
        else if (otherTag == CollisionTag.RampHigh)
        {
            if (!mDoingIntro)
                Jukebox.Inst.PlaySFX("RampMega", 1.0f);
            Jukebox.Inst.PlaySFX("JackWhaahoo2", 1.4f);

            Jump(jumpImpulseHigh);
            speed += 10f;
            mFX.Play(JackAnim.spinMegaRamp);
            // Only when both Jack and the ramp are off the ground (r above 0.1), Jack is nudged in
            // v by 50 times their wrapped v difference.
            if (isOtherParametricTransform && selfCoords.r > 0.1f && otherCoords.r > 0.1f)
            {
                mExtraParametricVelocity.v += (MathUtil.DiffWrappedPlusMinusHalf(otherCoords.v, selfCoords.v)) * 50;
            }

            GameEventMgr.Inst.TriggerEvent(this, GameEventType.HitRamp, null);

        }
        else if (otherTag == CollisionTag.RampMini)
        {
            if (!mDoingIntro)
                Jukebox.Inst.PlaySFX("RampHigh", 1.0f);
            Jump(jumpImpulseMini);
            speed += 5f;
            if (isOtherParametricTransform && selfCoords.r > 0.1f && otherCoords.r > 0.1f)
            {
                mExtraParametricVelocity.v += (MathUtil.DiffWrappedPlusMinusHalf(otherCoords.v, selfCoords.v)) * 50;
            }

            GameEventMgr.Inst.TriggerEvent(this, GameEventType.HitRamp, null);

        }
        else if (otherTag == CollisionTag.DashRingBooster)
        {
            speed += 17;
            if (isOtherParametricTransform && selfCoords.r > 0.1f && otherCoords.r > 0.1f)
            {
                mExtraParametricVelocity.v += (MathUtil.DiffWrappedPlusMinusHalf(otherCoords.v, selfCoords.v)) * 50;
            }

            GameEventMgr.Inst.TriggerEvent(this, GameEventType.HitDashRing, null);
        }
        else if (otherTag == CollisionTag.Train)
        {
            Jump(jumpImpulse * 0.75f);
            if (!mDoingIntro)
                Jukebox.Inst.PlaySFX("RampLow", 1.0f);
            if (canGetHit)
            {
                mFX.Play(JackAnim.SpinForward);
                OnGotHit(damageForWall, ("JackOuch" + UnityEngine.Random.Range(0, 5)));
            }

            GameEventMgr.Inst.TriggerEvent(this, GameEventType.HitTrain, null);
        }
        else if (otherTag == CollisionTag.Stasis)
        {
            UpdateMgr.Inst.Slomo(0.1f, 0.8f, 0.9999995f, false);
            if (canGetHit)
            {
                // Stops sideways motion; ComputeInput eases it back.
                currentStasisSpeedMultiplier *= 0f;
                stasisEffect.SetActiveRecursively(true);

                GameEventMgr.Inst.TriggerEvent(this, GameEventType.GotHitByStasis, null);
            }
        }
        else if (otherTag == CollisionTag.Slomo)
        {
            UpdateMgr.Inst.Slomo(0.1f, 3f, 0.9999995f, false);
        }
    }

    public bool IsHitInvulnerabilityActive()
    {
        return UpdateMgr.Inst.unscaledCappedTime < mHittableTime;
    }

    public bool CanGetHit()
    {
        // Any of invulnerability, mech, shield, boost or intro blocks damage.
        return !IsHitInvulnerabilityActive() && !HasMech && !HasShield && !mBoosting && !mDoingIntro;
    }

    public struct ExtraGravity
    {
        public Vector3 worldForce;
        public ParametricCoords parametricForce;
        public float parametricFunnelCenterV;
        public float parametricFunnelStrength;
        public float parametricFunnelDeadZone;
        public bool anyOn;
        public bool worldForceOn;
        public bool parametricForceOn;
        public bool funnelForceOn;
        /// <summary>
        /// Must be called after changing any force, because ComputePosition and ApplyExtraGravity
        /// check only these flags.
        /// </summary>
        public void RecalculateOn()
        {
            worldForceOn = !MathUtil.NearZero(worldForce.sqrMagnitude, 0.0001f);
            parametricForceOn = !MathUtil.NearZero(parametricForce.u * parametricForce.u + parametricForce.v * parametricForce.v + parametricForce.r * parametricForce.r, 0.0001f);
            funnelForceOn = !MathUtil.NearZero(parametricFunnelStrength, 0.0001f);
            anyOn = worldForceOn || parametricForceOn || funnelForceOn;
        }
    }

    public Difficulty CurrentDifficulty
    {
        get
        {
            return Options.Inst.difficulty;
        }
    }

    /// <summary>
    /// Returns the damage you actually got dealth, which may be higher than desired if you're at high health
    /// </summary>
    public float TakeDamage(float amount)
    {
        // Amounts of 0 or less return before any state changes, so they open no invulnerability
        // window.
        if (amount <= 0)
        {
            return 0;
        }

        amount *= GetDifficultyPlayerTakeDamageMultiplier(CurrentDifficulty);
        // Recording the difficulty here means the easiest setting ever used when taking damage is
        // remembered.
        SolidifyDifficulty();

        if (amount <= 0)
        {
            return 0;
        }

        // Energy 0 to 1 maps to a factor from 1 to damageAtFullHealthMultiplier. For example, a
        // wall's 0.025 on Medium is 0.08, which becomes 0.16 at full energy with multiplier 2 and
        // 0.12 at half energy.
        float energyLost = amount * MathUtil.Rescale(HudUI.Inst.QueryEnergy(), 0, 1, 1, damageAtFullHealthMultiplier);

        // The HUD may lose less than asked; the value it returns is what UndoLastHit refunds.
        energyLost = HudUI.Inst.LoseEnergy(energyLost);

        if (mWeaponMgr != null)
        {
            mWeaponMgr.OnTakeDamage(amount);
        }

        float hitInvulDur = GetDifficultyInvulnerabilityDuration(CurrentDifficulty);
        // The window uses unscaled capped time, so slow motion does not lengthen it. Its
        // reciprocal drives the flicker.
        mHittableTime = UpdateMgr.Inst.unscaledCappedTime + hitInvulDur;
        mInvHittableDuration = 1f / hitInvulDur;

        GameEventMgr.Inst.TriggerEvent(this, GameEventType.GotDamaged, null);

        return energyLost;
    }

    static float GetDifficultyPlayerTakeDamageMultiplier(Difficulty difficulty)
    {
        switch (difficulty)
        {
            case Difficulty.Medium:
                return 3.2f;
            case Difficulty.Hard:
                return 5.25f;
            default: // Easy
                return 1f;
        }
    }
    static float GetDifficultyInvulnerabilityDuration(Difficulty difficulty)
    {
        switch (difficulty)
        {
            case Difficulty.Medium:
                return 1f;
            case Difficulty.Hard:
                return 0.4f;
            default: // Easy
                return 1.8f;
        }
    }
    static float GetDifficultyFlickerVisualMultiplier(Difficulty difficulty)
    {
        switch (difficulty)
        {
            case Difficulty.Medium:
                return 2f;
            case Difficulty.Hard:
                return 1.5f;
            default: // Easy
                return 3f;
        }
    }

    /// <summary>
    /// Ease factors for speed moving down toward and up toward mTargetSpeed in ComputeInput.
    /// </summary>
    private float mDecelerateFactor = 0.65f;
    private float mAccelerateFactor = 0.975f;
}
