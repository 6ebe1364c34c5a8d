/*
 * Plays a scorpion boss's animations on three players, for the body, left claw and right claw. It
 * keeps the body's Move state in step with how fast the boss travels. Initialize finds all clips
 * by name only on the first call. Each call resets the body to Move and subscribes
 * PostCollisionUpdate, which Uninitialize removes. Play and PlayNav record the body clip in
 * mCurrent, so hit reactions can return to it.
 */
using UnityEngine;

public class ScorpionFX : MonoBehaviour
{
    public AnimationPlayer[] player; // array of all animation signatures and animation states

    public enum Name
    {
        BreakInto,
        RamAttack,
        Retreat,
        Hit1,
        Hit2,
        LaserL,
        LaserR,
        ShowTime,
        Recovery1,
        Recovery2,
        FinalDeath,
        ShootLeft,
        ShootRight,
        Max
    }

    private const int BASE = 0;
    private const int LEFT = 1;
    private const int RIGHT = 2;

    public Transform rotor; // entire rotating piece
    private ParametricState mBase;
    /// <summary>
    /// Indexed by Name; Max only sizes the array and has no clip.
    /// </summary>
    private ClipState[] mClips;
    private float mCurMoveSpeed; // for lerping
    private Scorpion mBoss;
    private Jack mJack;
    private bool mHit1;
    /// <summary>
    /// The body state a hit reaction returns to; PlayHit leaves it unchanged.
    /// </summary>
    private RegisteredState mCurrent;
    public void Pause(bool pause)
    {
        for (int i = 0; i < player.Length; ++i)
        {
            if (pause)
            {
                player[i].Pause();
            }
            else
            {
                player[i].Unpause();
            }
        }
    }
    public void Initialize(bool firstTime)
    {
        if (firstTime)
        {
            mBoss = GetComponent<Scorpion>();
            mBase = player[BASE].Find<ParametricState>("Move");
            mClips = new ClipState[(int)Name.Max];
            mClips[(int)Name.BreakInto] = player[BASE].Find<ClipState>("breakIntoTube");
            mClips[(int)Name.RamAttack] = player[BASE].Find<ClipState>("ramAttack");
            mClips[(int)Name.Retreat] = player[BASE].Find<ClipState>("retreat");
            mClips[(int)Name.Hit1] = player[BASE].Find<ClipState>("hitReaction1");
            mClips[(int)Name.Hit2] = player[BASE].Find<ClipState>("hitReaction2");
            mClips[(int)Name.LaserL] = player[BASE].Find<ClipState>("LaserL");
            mClips[(int)Name.LaserR] = player[BASE].Find<ClipState>("LaserR");
            mClips[(int)Name.ShowTime] = player[BASE].Find<ClipState>("showTime");
            mClips[(int)Name.Recovery1] = player[BASE].Find<ClipState>("recover1");
            mClips[(int)Name.Recovery2] = player[BASE].Find<ClipState>("recover2");
            mClips[(int)Name.FinalDeath] = player[BASE].Find<ClipState>("finalDeath");
            mClips[(int)Name.ShootLeft] = player[LEFT].Find<ClipState>("clawBlasterShootL");
            mClips[(int)Name.ShootRight] = player[RIGHT].Find<ClipState>("clawBlasterShootR");
            mJack = Jack.Inst;

        }
        mCurMoveSpeed = 0;

        player[BASE].SetTo(mBase);
        mCurrent = mBase;
        UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
    }

    public void Uninitialize()
    {
        UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;
    }

    public void Flip(bool on)
    {
        // When flipped, the rotor sits 3 units lower and turns 180 degrees about X. Off restores a
        // zero position and identity rotation, not a saved pose.
        if (on)
        {
            rotor.localPosition = new Vector3(0, -3, 0);
            rotor.localRotation = Quaternion.Euler(180, 0, 0);
        }
        else
        {
            rotor.localPosition = Vector3.zero;
            rotor.localRotation = Quaternion.identity;
        }
    }

    public void PlayShoot(bool isLeft)
    {
        if (isLeft)
        {
            player[LEFT].SetTo(mClips[(int)Name.ShootLeft]);
        }
        else
        {
            player[RIGHT].SetTo(mClips[(int)Name.ShootRight]);
        }
    }

    public void PlayHit()
    {
        ClipState clip = null;
        // Hits alternate between the two reactions; mHit1 starts false, so the first hit plays
        // hitReaction2.
        if (mHit1)
        {
            clip = mClips[(int)Name.Hit1];
        }
        else
        {
            clip = mClips[(int)Name.Hit2];
        }

        // After the hit clip, the body goes on to the last clip chosen by Play or PlayNav.
        clip.SetNextAnimation(mCurrent);

        player[BASE].BlendTo(clip);

        mHit1 = !mHit1;
    }

    public void Play(Name name)
    {
        mCurrent = mClips[(int)name];
        player[BASE].BlendTo(mCurrent);
    }

    public void PlayNav()
    {
        mCurrent = mBase;
        player[BASE].BlendTo(mBase);
    }

    private void PostCollisionUpdate()
    {
        // Takes the sideways speed relative to Jack, and turns the y speed into a length with the
        // tube circumference. For example, x 5, Jack 2, y 0.1 and radius 5 give 3 and about 3.14,
        // so spd is about 4.34.
        float leftRight = mBoss.CurrentSpeed.x - mJack.speed;
        float upDown = mBoss.CurrentSpeed.y * mBoss.GetCurrentTubeRadius() * 2.0f * Mathf.PI;
        float spd = Mathf.Sqrt(leftRight * leftRight + upDown * upDown);

        // Eased so the Move state's speed changes gradually; it restarts from 0 on every
        // Initialize.
        mCurMoveSpeed = Ease.Towards(mCurMoveSpeed, spd, 0.98f);
        mBase.speed = mCurMoveSpeed;
    }
}
