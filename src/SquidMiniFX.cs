using UnityEngine;

/// <summary>
/// Drives the small squid boss animations: a body layer with a swim state blended by move speed,
/// and a layer for the ink shot.
/// </summary>
public class SquidMiniFX : MonoBehaviour
{
    public enum Name
    {
        Intro,
        Foreshadow,
        Taunt,
        Idle,
        Chorus,
        Suit
    }

    private const int BASE = 0;
    private const int SHOOT = 1;

    public AnimationPlayer[] player; // one player per layer: base and shoot

    private RegisteredState[] mStates; // indexed by Name; each state is named after its Name
    private ParametricState mIdle;
    private ClipState mHit;
    private ClipState mShoot;
    private float mCurMoveSpeed;
    private SquidMini mMini;
    private Jack mJack;

    public void Initialize(bool firstTime)
    {
        if (firstTime)
        {
            mMini = GetComponent<SquidMini>();
            mJack = Jack.Inst;
            mStates = new RegisteredState[System.Enum.GetValues(typeof(Name)).Length];
            for (int i = 0; i < mStates.Length; ++i)
            {
                mStates[i] = player[BASE].Find<RegisteredState>(((Name)i).ToString());
            }
            mIdle = (ParametricState)mStates[(int)Name.Idle];
            mHit = player[BASE].Find<ClipState>("HitReaction");
            mShoot = player[SHOOT].Find<ClipState>("Shoot");
        }
        mCurMoveSpeed = 0;

        player[BASE].SetTo(mIdle);
        // Added on every Initialize, so every call needs a matching Uninitialize.
        UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;
    }

    public void Uninitialize()
    {
        UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;
    }

    public void Play(Name name)
    {
        player[BASE].BlendTo(mStates[(int)name]);
    }

    public void PlayHitReaction()
    {
        // The hit returns to whatever was playing, so a hit during the taunt resumes the taunt.
        RegisteredState current = player[BASE].CurrentState;
        if (current != mHit)
        {
            mHit.SetNextAnimation(current);
        }
        player[BASE].BlendTo(mHit, true);
    }

    public void PlayShoot()
    {
        player[SHOOT].SetTo(mShoot, true);
    }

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

    private void PostCollisionUpdate()
    {
        // As in ScorpionFX: sideways speed relative to the player, angular speed turned into a
        // distance with the circumference, eased so the swim speed does not jump.
        float leftRight = mMini.CurrentSpeed.x - mJack.speed;
        float upDown = mMini.CurrentSpeed.y * mMini.GetCurrentTubeRadius() * 2.0f * Mathf.PI;
        float spd = Mathf.Sqrt(leftRight * leftRight + upDown * upDown);
        mCurMoveSpeed = Ease.Towards(mCurMoveSpeed, spd, 0.98f);
        mIdle.speed = mCurMoveSpeed;
    }
}
