using UnityEngine;
using System.Collections;

/// <summary>
/// Drives the giant squid boss animations, its boxing arms, spin and weak points.
/// </summary>
public class SquidGiantFX : MonoBehaviour
{
    public enum Name
    {
        Intro,
        SuitUp,
        Idle,
        Ink,
        Recover1,
        Recover2,
        FinalDeath
    }

    private const int BASE = 0;
    private const int LEFT_ARM = 1;
    private const int RIGHT_ARM = 2;
    private const int WEAK_POINTS = 3;

    public AnimationPlayer[] player; // one player per layer: base, left arm, right arm, weak points
    public Transform spinner; // the part DoSpin turns about its forward axis
    public float spinSpeed = 900.0f; // degrees per second; 3600 degrees take the 4 s spin window

    private RegisteredState[] mStates; // indexed by Name; each state is named after its Name
    private ParametricState mIdle;
    private ClipState mHit;
    private ClipState mBoxLeft;
    private ClipState mBoxRight;
    private ClipState mShowWeakPoints;
    private ClipState mHideWeakPoints;
    private Quaternion mSpinRest;
    private float mCurMoveSpeed;
    private SquidGiant mGiant;
    private Jack mJack;

    public void Initialize(bool firstTime)
    {
        if (firstTime)
        {
            mGiant = GetComponent<SquidGiant>();
            mJack = Jack.Inst;
            mStates = new RegisteredState[System.Enum.GetValues(typeof(Name)).Length];
            for (int i = 0; i < mStates.Length; ++i)
            {
                mStates[i] = player[BASE].Find<RegisteredState>(((Name)i).ToString());
            }
            mIdle = (ParametricState)mStates[(int)Name.Idle];
            // Every clip but the final death settles back into Idle when it ends.
            for (int i = 0; i < mStates.Length; ++i)
            {
                ClipState clip = mStates[i] as ClipState;
                if (clip != null && (Name)i != Name.FinalDeath)
                {
                    clip.SetNextAnimation(mIdle);
                }
            }
            mHit = player[BASE].Find<ClipState>("HitReaction");
            mBoxLeft = player[LEFT_ARM].Find<ClipState>("BoxLeft");
            mBoxRight = player[RIGHT_ARM].Find<ClipState>("BoxRight");
            mShowWeakPoints = player[WEAK_POINTS].Find<ClipState>("ShowWeakPoints");
            mHideWeakPoints = player[WEAK_POINTS].Find<ClipState>("HideWeakPoints");
            mSpinRest = spinner.localRotation;
        }
        mCurMoveSpeed = 0;
        // A spin cut short by an unspawn does not carry over to the next wake.
        spinner.localRotation = mSpinRest;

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
        // The hit returns to whatever was playing, so a hit during a recover resumes it.
        RegisteredState current = player[BASE].CurrentState;
        if (current != mHit)
        {
            mHit.SetNextAnimation(current);
        }
        player[BASE].BlendTo(mHit, true);
    }

    public void PlayBoxing(bool isLeft)
    {
        if (isLeft)
        {
            player[LEFT_ARM].SetTo(mBoxLeft, true);
        }
        else
        {
            player[RIGHT_ARM].SetTo(mBoxRight, true);
        }
    }

    public void SlomoBoxing(bool isLeft, float scale)
    {
        // The punch clip plays at scale times its speed: 0 holds the wind-up, 1 is full speed.
        if (isLeft)
        {
            mBoxLeft.SetSpeed(scale);
        }
        else
        {
            mBoxRight.SetSpeed(scale);
        }
    }

    public void ShowWeakPoints(bool show)
    {
        player[WEAK_POINTS].BlendTo(show ? mShowWeakPoints : mHideWeakPoints);
    }

    public IEnumerator DoSpin(float degrees)
    {
        // Turns at spinSpeed until degrees are done, ending exactly on the last angle.
        float angle = 0.0f;
        while (angle < degrees)
        {
            angle = Mathf.Min(angle + spinSpeed * UpdateMgr.Inst.deltaTime, degrees);
            spinner.localRotation = mSpinRest * Quaternion.Euler(0.0f, 0.0f, angle);
            yield return null;
        }
    }

    private void PostCollisionUpdate()
    {
        // As in ScorpionFX: sideways speed relative to the player, angular speed turned into a
        // distance with the circumference, eased so the idle blend does not jump.
        float leftRight = mGiant.CurrentSpeed.x - mJack.speed;
        float upDown = mGiant.CurrentSpeed.y * mGiant.GetCurrentTubeRadius() * 2.0f * Mathf.PI;
        float spd = Mathf.Sqrt(leftRight * leftRight + upDown * upDown);
        mCurMoveSpeed = Ease.Towards(mCurMoveSpeed, spd, 0.98f);
        mIdle.speed = mCurMoveSpeed;
    }
}
