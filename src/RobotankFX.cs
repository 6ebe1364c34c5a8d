/*
 * Drives a robot tank boss's looks through three animation players, for the body, left arm and
 * right arm. It also eases two ball pieces' X rotation toward shown or hidden, and can lower the
 * leg rig. Initialize looks up the named states only on the first call. Each call snaps the body
 * to Base, subscribes PostCollisionUpdate, and resets the balls, the rig and the middle weak
 * point. Uninitialize unsubscribes, so the two must be called in pairs to avoid double
 * subscriptions. Most public methods only set targets or start clips, and LateUpdate applies the
 * eased ball and rig motion each frame.
 */
using UnityEngine;

public class RobotankFX : MonoBehaviour
{
    private const float MIN_V_SPEED = 0.05f;
    /// <summary>
    /// Indices into player: body, left arm and right arm.
    /// </summary>
    private const int BASE = 0;
    private const int LEFT_ARM = 1;
    private const int RIGHT_ARM = 2;

    public AnimationPlayer[] player;
    public Transform leftBall;
    public Transform rightBall;
    public Transform rig; // parent of only legs

	public float tankOffset = -3.0f;

    public MeshRenderer middleWeakPoint;

    private Robotank mRobo;
    private ParametricState mBase;
    private ClipState mIntro;
    private ClipState mLeftGun;
    private ClipState mTransformLeftGun;
    private ClipState mRightGun;
    private ClipState mTransformRightGun;
    private ClipState mLeftLegHit;
    private ClipState mRightLegHit;

    private ClipState mSummon;
    private ClipState mOnKneeLeft;
    private ClipState mOnKneeRight;
    private ClipState mExplosionUpper;


    private ClipState mTransform;
    private ClipState mTransformHit;

    private ClipState mFinal;
    /// <summary>
    /// 180 degrees about X is the hidden pose; both balls return to it on every Initialize.
    /// </summary>
    private float mHideBallRotation = 180.0f;
    private float mShowBallRotation;

    /// <summary>
    /// x holds the left ball's angle and y the right's, eased together as one vector.
    /// </summary>
    private Vector2 mCurrentBallRotation;
    private Vector2 mTargetBallRotation;

    private Vector3 mCurrentRigPosition;
    private Vector3 mTargetRigPosition;

    private bool mUpdateBallRotation = true;
    private bool mUpdateRigPosition;

    public void Initialize(bool firstTime)
    {
        if (firstTime)
        {
            mRobo = GetComponent<Robotank>();
            mBase = player[BASE].Find<ParametricState>("Base");
            mIntro = player[BASE].Find<ClipState>("Intro");
            mLeftGun = player[LEFT_ARM].Find<ClipState>("LeftGun");
            mTransformLeftGun = player[LEFT_ARM].Find<ClipState>("TransformLeftGun");

            mRightGun = player[RIGHT_ARM].Find<ClipState>("RightGun");
            mTransformRightGun = player[RIGHT_ARM].Find<ClipState>("TransformRightGun");

            mLeftLegHit = player[BASE].Find<ClipState>("LeftLegHit");
            mRightLegHit = player[BASE].Find<ClipState>("RightLegHit");

            mSummon = player[BASE].Find<ClipState>("Summon");
            mOnKneeLeft = player[BASE].Find<ClipState>("OnKneeLeft");
            mOnKneeRight = player[BASE].Find<ClipState>("OnKneeRight");
            mExplosionUpper = player[BASE].Find<ClipState>("ExplosionUpper");

            mTransform = player[BASE].Find<ClipState>("Transform");
            mTransformHit = player[BASE].Find<ClipState>("TransformHit");
            mFinal = player[BASE].Find<ClipState>("FinalExplosion");
        }

        // Snapping to Base on every Initialize makes IsIdle true until another body clip starts.
        player[BASE].SetTo(mBase, false);
        UpdateMgr.Inst.postCollisionUpdate += PostCollisionUpdate;

        mCurrentBallRotation = new Vector2(mHideBallRotation, mHideBallRotation);
        mTargetBallRotation = mCurrentBallRotation;

        mCurrentRigPosition = rig.localPosition;
        mTargetRigPosition = mCurrentRigPosition;

        middleWeakPoint.enabled = false;
    }

    public void Uninitialize()
    {
        UpdateMgr.Inst.postCollisionUpdate -= PostCollisionUpdate;
    }

    public void EnableMiddleWeakPoint(bool enabled)
    {
        middleWeakPoint.enabled = enabled;
    }

    /// <summary>
    /// True only while the body player's current state is the Base parametric state.
    /// </summary>
    public bool IsIdle()
    {
        if (player[BASE].CurrentState == mBase)
        {
            return true;
        }

        return false;
    }

    public void TransformHit()
    {
        player[BASE].SetTo(mTransformHit, true);
    }

    public void Final()
    {
        player[BASE].BlendTo(mFinal);
    }

    public void Transform()
    {
        player[BASE].BlendTo(mTransform);
    }

    public void PlayIntro()
    {
        // While this flag is false, LateUpdate leaves both balls' rotations untouched;
        // EnableBallRotation(true) resumes the easing.
        mUpdateBallRotation = false;
        player[BASE].BlendTo(mIntro);
    }

    public void PlaySummon()
    {
        player[BASE].BlendTo(mSummon);
    }

    public void ShootLeftGun(Robotank.Stage stage)
    {
        // In Round3 the arm plays its transformed-gun clip instead of the regular gun clip.
        if (stage == Robotank.Stage.Round3)
        {
            player[LEFT_ARM].SetTo(mTransformLeftGun, true);
        }
        else
        {
            player[LEFT_ARM].SetTo(mLeftGun, true);
        }
    }

    public void ShootRightGun(Robotank.Stage stage)
    {
        if (stage == Robotank.Stage.Round3)
        {
            player[RIGHT_ARM].SetTo(mTransformRightGun, true);
        }
        else
        {
            player[RIGHT_ARM].SetTo(mRightGun, true);
        }
    }

    public void LeftLegHit()
    {
        player[BASE].BlendTo(mLeftLegHit);
    }

    public void RightLegHit()
    {
        player[BASE].BlendTo(mRightLegHit);
    }

    public void OnKneeLeft()
    {
        player[BASE].BlendTo(mOnKneeLeft);
    }

    public void OnKneeRight()
    {
        player[BASE].BlendTo(mOnKneeRight);
    }

    public void ExplosionUpper()
    {
        player[BASE].BlendTo(mExplosionUpper);
    }

    public void ShowLeftBall(bool enable)
    {
        // Only sets the target; LateUpdate eases toward it, and only while ball rotation is
        // enabled.
        mTargetBallRotation.x = enable ? mShowBallRotation : mHideBallRotation;
    }

    public void ShowRightBall(bool enable)
    {
        mTargetBallRotation.y = enable ? mShowBallRotation : mHideBallRotation;
    }

    public void EnableBallRotation(bool enable)
    {
        mUpdateBallRotation = enable;
    }

    private void PostCollisionUpdate()
    {
        // The Base state's playback speed follows the robot's y speed, set from the
        // postCollisionUpdate callback.
        mBase.speed = mRobo.CurrentSpeed.y;
    }

    private void LateUpdate()
    {
        if (mUpdateBallRotation)
        {
            mCurrentBallRotation = Ease.Towards(mCurrentBallRotation, mTargetBallRotation, 0.95f);
            // Only the X angle is eased; Y 180 and Z 176.6628 stay fixed for both balls.
            leftBall.localRotation = Quaternion.Euler(mCurrentBallRotation.x, 180.0f, 176.6628f);
            rightBall.localRotation = Quaternion.Euler(mCurrentBallRotation.y, 180.0f, 176.6628f);
        }

        if (mUpdateRigPosition)
        {
            mCurrentRigPosition = Ease.Towards(mCurrentRigPosition, mTargetRigPosition, 0.3f);
            rig.localPosition = mCurrentRigPosition;

            // Easing stops once the rig is within 0.1 of its target (squared distance under 0.01),
            // leaving it there without a final snap.
            if ((mCurrentRigPosition - mTargetRigPosition).sqrMagnitude < 0.01f)
            {
                mUpdateRigPosition = false;
            }
        }
    }

    public void LowerToTankPosition()
    {
        // With the default tankOffset of -3, the leg rig moves 3 units down in local y.
        mTargetRigPosition = new Vector3(0.0f, tankOffset, 0.0f);
        mUpdateRigPosition = true;
    }
}
