/*
 * Drives the player character's animation through two AnimationPlayer instances: playerNav for
 * movement and scripted clips, and playerShoot for a shooting layer. Initialize must run first. It
 * caches ClipState handles in an array indexed by JackAnim and hooks enter and exit callbacks that
 * keep counters for committed clips and left and right spins, which the public properties expose.
 * Play, Set and PlayNav switch the nav player between those cached clips and the Nav parametric
 * state, while StartShoot and EndShoot track a count of open shots. Each Update eases two speeds
 * toward targets taken from Jack and the weapon charge and writes them into the Nav state.
 */
using UnityEngine;

public class JackFX : MonoBehaviour
{
    public AnimationPlayer  playerNav;
    public AnimationPlayer  playerShoot;
    private Jack            mJack;
    private Parametric2State mNav;
    private ClipState[]     mClips;
    private ClipState       mShootStart;
    private ClipState       mShootEnd;
    private float           mJackEasedUSpeed;
    private float           mJackEasedVSpeed;
    /// <summary>
    /// Counts how many committed clips are currently entered, not a flag: two committed clips
    /// overlapping during a blend take it from 1 to 2, and IsCommitted stays true until both have
    /// exited and it is back to 0.
    /// </summary>
    private int             mCommitted;
    private int             mSpinLeft;
    private int             mSpinRight;
    /// <summary>
    /// Number of StartShoot calls not yet matched by an EndShoot; each EndShoot undoes exactly one.
    /// </summary>
    private int             mShootCount;
    /// <summary>
    /// Set by ClearShoot so later StartShoot calls are ignored; only Initialize sets it back to
    /// false.
    /// </summary>
    private bool            mClearShoot;
    
    public bool             IsCommitted { get { return mCommitted != 0; } }
    public int              SpinLeft { get { return mSpinLeft; } }
    public int              SpinRight { get { return mSpinRight; } }

    /// <summary>
    /// Entering a committed clip closes one open shot before counting, so a shoot count of 2 drops
    /// to 1 and one shot stays open.
    /// </summary>
    private void             OnEnterCommitted(RegisteredState state)  { if (mShootCount > 0) EndShoot(); ++mCommitted;}
    private void             OnExitCommitted(RegisteredState state)   { --mCommitted;}
    private void             OnEnterLeftSpin(RegisteredState state)   { ++mSpinLeft;}
    private void             OnExitLeftSpin(RegisteredState state)    { --mSpinLeft;}
    private void             OnEnterRightSpin(RegisteredState state)  { ++mSpinRight;}
    private void             OnExitRightSpin(RegisteredState state)   { --mSpinRight;}

    public void              Initialize()
    {
        mJack = Jack.Inst;
        mCommitted = 0;
        mSpinLeft = 0;
        mSpinRight = 0;
        mShootCount = 0;
        mClearShoot = false;
        // Only the JackAnim values assigned below get a clip, so Play, Set and GetLength must be
        // given one of those.
        mClips = new ClipState[(int)JackAnim.Max];

        // Register state changed callbacks
        mClips[(int)JackAnim.SpinL] = playerNav.Find<ClipState>("spinL");
        mClips[(int)JackAnim.SpinL].onEnter += OnEnterLeftSpin;
        mClips[(int)JackAnim.SpinL].onExit += OnExitLeftSpin;

        mClips[(int)JackAnim.SpinR] = playerNav.Find<ClipState>("spinR");
        mClips[(int)JackAnim.SpinR].onEnter += OnEnterRightSpin;
        mClips[(int)JackAnim.SpinR].onExit += OnExitRightSpin;

        // The lookup key "celeration" must match the state name in playerNav exactly.
        mClips[(int)JackAnim.Celebration] = playerNav.Find<ClipState>("celeration");
        mClips[(int)JackAnim.Celebration].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.Celebration].onExit += OnExitCommitted;

        mClips[(int)JackAnim.Intro] = playerNav.Find<ClipState>("opening");
        mClips[(int)JackAnim.Intro].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.Intro].onExit += OnExitCommitted;
        mClips[(int)JackAnim.EndClockBoss] = playerNav.Find<ClipState>("flyToClock1");
        mClips[(int)JackAnim.EndClockBoss].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.EndClockBoss].onExit += OnExitCommitted;
        mClips[(int)JackAnim.EndClock1] = playerNav.Find<ClipState>("flyToClock2");
        mClips[(int)JackAnim.EndClock1].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.EndClock1].onExit += OnExitCommitted;
        mClips[(int)JackAnim.EndClock2] = playerNav.Find<ClipState>("flyToClock3");
        mClips[(int)JackAnim.EndClock2].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.EndClock2].onExit += OnExitCommitted;

        mClips[(int)JackAnim.TurnningMechSuitUp] = playerNav.Find<ClipState>("turnningMechSuitUp");
        mClips[(int)JackAnim.TurnningMechSuitUp].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.TurnningMechSuitUp].onExit += OnExitCommitted;

        mClips[(int)JackAnim.OpeningMusic] = playerNav.Find<ClipState>("openingMusic");
        mClips[(int)JackAnim.OpeningMusic].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.OpeningMusic].onExit += OnExitCommitted;

        mClips[(int)JackAnim.turnningZcombo] = playerNav.Find<ClipState>("turnningZcombo");
        mClips[(int)JackAnim.turnningZcombo].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.turnningZcombo].onExit += OnExitCommitted;
        mClips[(int)JackAnim.spinMegaRamp] = playerNav.Find<ClipState>("spinMegaRamp");
        mClips[(int)JackAnim.spinMegaRamp].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.spinMegaRamp].onExit += OnExitCommitted;

        // Damage1, Damage2, SpinForward, Spin1 and Spin2 get no callbacks, so they neither mark
        // Jack committed nor change the spin counts.
        mClips[(int)JackAnim.Damage1]       = playerNav.Find<ClipState>("damage1");
        mClips[(int)JackAnim.Damage2]       = playerNav.Find<ClipState>("damage2");

        mClips[(int)JackAnim.SpinBack] = playerNav.Find<ClipState>("spinBack");
        mClips[(int)JackAnim.SpinBack].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.SpinBack].onExit += OnExitCommitted;
        mClips[(int)JackAnim.SpinForward]    = playerNav.Find<ClipState>("damageSpinForward");

        mClips[(int)JackAnim.Turnning] = playerNav.Find<ClipState>("turnning");
        mClips[(int)JackAnim.Turnning].onEnter += OnEnterCommitted;
        mClips[(int)JackAnim.Turnning].onExit += OnExitCommitted;

        mClips[(int)JackAnim.Spin1]           = playerNav.Find<ClipState>("spin1");
        mClips[(int)JackAnim.Spin2]           = playerNav.Find<ClipState>("spin2");

        mNav                                = playerNav.Find<Parametric2State>("Nav");

        // Set the default animation
        playerNav.SetTo(mNav);

        mShootStart = playerShoot.Find<ClipState>("StartShooting");
        mShootEnd   = playerShoot.Find<ClipState>("EndShooting");

        // Seeds the eased U speed from Jack's current speed, so the first Update eases from that
        // value.
        mJackEasedUSpeed = mJack.speed;
    }

    public void              Uninitialize()
    {

    }

    /// <summary>
    /// Play blends into the cached clip, while Set below switches to it directly with SetTo.
    /// </summary>
    public void              Play(JackAnim anim)
    {
        playerNav.BlendTo(mClips[(int)anim]);
    }

    public void              Set(JackAnim anim)
    {
        playerNav.SetTo(mClips[(int)anim]);
    }

    public void              PlayNav()
    {
        playerNav.BlendTo(mNav);
    }

    /// <summary>
    /// Reads the length from the clip held by the state cached in Initialize.
    /// </summary>
    public float             GetLength(JackAnim anim)
    {
        return mClips[(int)anim].clip.length;
    }

    public void              StartShoot()
    {
        // After ClearShoot, start requests are dropped without touching the shoot count.
        if (mClearShoot) return;
        playerShoot.BlendTo(mShootStart, true);
        ++mShootCount;
    }

    public void              EndShoot()
    {
        if (mShootCount > 0)
        {
            // Runs only while a shot is open, so extra EndShoot calls leave the count at zero and
            // never make it negative.
            playerShoot.SetTo(mShootEnd, true);
            playerShoot.Refresh();
            --mShootCount;
        }
    }

    public void              ClearShoot()
    {
        // The flag is set before the player is cleared; mShootCount is left as it was.
        mClearShoot = true;
        playerShoot.Clear();
    }

    private void              Update()
    {
        // Update jacks' animation speed based on the charging state
        float speed = MathUtil.Lerp(mJack.speed, 18.0f + MathUtil.Abs(mJackEasedVSpeed), WeaponMgr.Inst.GetCurrentChargeAmount());
        // U speed eases with factor 0.95, while the V speed below uses 0.999 in both branches.
        mJackEasedUSpeed = Ease.Towards(mJackEasedUSpeed, speed, 0.95f);

        // If we're stasised, ease the v-speed down to zero so that he rotates on the blusher
        if (mJack.currentStasisSpeedMultiplier < 0.5f)
            mJackEasedVSpeed = Ease.Towards(mJackEasedVSpeed, 0.0f, 0.999f);
        else
        {
            mJackEasedVSpeed = Ease.Towards(mJackEasedVSpeed, mJack.GetCurVSpeed(), 0.999f);
        }

        // Nav's speed takes the eased V speed and speed2 takes the eased U speed.
        mNav.speed = mJackEasedVSpeed;
        mNav.speed2 = mJackEasedUSpeed;
    }

    public void              Refresh()
    {
        playerNav.Refresh();
        playerShoot.Refresh();
    }

    public void              Pause(bool pause)
    {
        if (pause)
        {
            playerNav.Pause();
            playerShoot.Pause();
        }
        else
        {
            playerNav.Unpause();
            playerShoot.Unpause();
        }
    }

    public void              RealTimeUpdate()
    {
        playerNav.RealTimeUpdate();
        playerShoot.RealTimeUpdate();
    }
}
