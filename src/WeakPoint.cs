/*
 * Models a breakable, damageable piece of a boss. It takes damage from player bullets through its
 * collision body and can flash its material toward the boss's damage color. Once its HP for the
 * current round runs out, it detaches and drifts off screen. Reset sets HP per round from the HPs
 * table. Optional onHit and onBreak callbacks can refuse a hit or a break by returning false. It
 * is not a MonoBehaviour, so its owner must call LateUpdate every frame for the flight and offset
 * to happen.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class WeakPoint
{
    public delegate bool Reaction(WeakPoint weakPoint);

    private enum State
    {
        Idle,
        Break,
        Dead
    }
    /// <summary>
    /// Tracks the shared material and its mutable copy used for tinting, so the renderer can be
    /// switched between them.
    /// </summary>
    protected class MaterialInfo
    {
        public Material blinkingMat; // mat that is always instantiated by mesh renderer; can be null if damage not enabled
        public Material regularMat;  // mat used normally
        public Material curMat;      // current mat, either regularMat or actual blinkingMat being used
        public Color originalColor;
    }

    public Transform target;
    public CollisionBody collision;
    public MeshRenderer renderer;
    public int[] HPs;

    private Enemy mBoss;
    private int mHP;
    [NonSerialized]
    public float mLastTimeHit;
    [NonSerialized]
    public Transform mPiece;
    private Transform mSavedParent;
    private Vector3 mSavedLocalPosition;
    private Quaternion mSavedLocalRotation;
    private State mState;
    private Vector3 mCurrentPosition;
    private Vector3 mCurrentRotation;
    private Vector3 mRotSpeed;
    private Vector3 mHeading;
    private Reaction mOnHit;
    private Reaction mOnBreak;
    private MaterialInfo mMatInfo;

    private int mCurRound;
    private bool mOffsetPiece;
    private Vector3 mOffsetPosition;

    private bool mDoDamageFlash;

    /// <summary>
    /// True in both Break and Dead, so a piece still flying away already counts as dead.
    /// </summary>
    public bool IsDead()
    {
        return mState != State.Idle;
    }
    /// <summary>
    /// Callbacks, the saved parent and place and materials are captured only when firstTime is
    /// true; later calls just reset HP to round 0 and reattach the piece.
    /// </summary>
    public void Initialize(bool firstTime, Enemy boss, Reaction onHit, Reaction onBreak, bool enableDamageFlash)
    {
        if (firstTime)
        {
            mBoss = boss;

            mOnHit = onHit;
            mOnBreak = onBreak;
            CollisionBody.SetupCallbacks(collision, OnCollision, null);

            mPiece = renderer.transform;
            mSavedParent = mPiece.parent;
            mSavedLocalPosition = mPiece.localPosition;
            mSavedLocalRotation = mPiece.localRotation;
            mDoDamageFlash = enableDamageFlash;

            Material mat = renderer.sharedMaterial;
            mMatInfo = new MaterialInfo();
            // Without a _Color property every MaterialInfo field stays null, and SetMaterialColor
            // then never changes the renderer's material.
            if (mat != null && mat.HasProperty("_Color"))
            {
                mMatInfo.regularMat = mat;
                mMatInfo.curMat = mat; // same as regular  initialliy
                mMatInfo.blinkingMat = BatchManager.Inst.GetOrCreateMutableMaterial(mat, MutableType.Default); // grab the first material since mat is shared
                mMatInfo.originalColor = mat.color;
            }
        }

        mLastTimeHit = 0.0f;
        Reset(0);
    }

    /// <summary>
    /// Returns the fraction of this round's HP left, e.g. 3 of 10 gives 0.3; round -1 gives 0.
    /// </summary>
    public float GetHPRatio()
    {
        if (mCurRound == -1)
        {
            return 0.0f;
        }

        return (float)mHP / (float)HPs[mCurRound];
    }
    public void Reset(int round)
    {
        // Round -1 means no HP, so OnCollision ignores bullets. An out-of-range round logs an
        // error and falls back to 2 HP with round -1, so GetHPRatio reports 0 while hits still
        // count.
        if (round >= 0 && round < HPs.Length)
        {
            mHP = HPs[round];
            mCurRound = round;
            // Ratio 0 selects the regular shared material again, clearing any leftover tint.
            SetMaterialColor(0.0f);
        }
        else if (round == -1)
        {
            mHP = 0;
            mCurRound = -1;
        }
        else
        {
            Debug.LogError("Scorpion HP is not set for round: " + round);
            mHP = 2;
            mCurRound = -1;
        }

        mState = State.Idle;
        renderer.enabled = true;
        // Back on the Enemy layer, so bullets collide again after a break disabled it.
        collision.layer = CollisionLayer.Enemy;
        // Reparenting undoes the detach done by Break so the piece follows the boss again, in its
        // own place.
        mPiece.parent = mSavedParent;
        mPiece.localPosition = mSavedLocalPosition;
        mPiece.localRotation = mSavedLocalRotation;
    }

    private float RandRot()
    {
		if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f)
		{
			return UnityEngine.Random.Range(-50.0f, -90.0f);
		}
			
		return UnityEngine.Random.Range(50.0f, 90.0f);
    }
    public void Break()
    {
        // Only an idle piece breaks, so repeated calls cannot restart the flight.
        if( mState != State.Idle ) { return; }
        mState = State.Break;

        //we need to assign heading vector for each individual weak point,
        mCurrentPosition = mPiece.position;
        mCurrentRotation = mPiece.rotation.eulerAngles;
        mPiece.parent = null;
        // Points mostly along -z, with up to 0.6 of sideways and vertical spread before
        // normalizing; LateUpdate reads it through the boss target's transform.
        mHeading = new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(-0.6f, 0.6f), -1.0f);
        mHeading.Normalize();
        mRotSpeed = new Vector3(RandRot(), RandRot(), RandRot());
        // Breaking cancels any offset; otherwise LateUpdate would pin the piece instead of moving
        // it.
        mOffsetPiece = false;
    }

    public void OffsetPiece(bool enable)
    {
        mOffsetPiece = enable;

        if (enable)
        {
            // Picks a random direction in the local y-z plane, scaled to length 0.8, e.g. (0,1,1)
            // becomes about (0,0.57,0.57).
            mOffsetPosition = new Vector3(0, UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f));
            mOffsetPosition.Normalize();
            mOffsetPosition *= 0.8f;
        }
    }
    public void LateUpdate()
    {
        // The offset takes priority: each frame the piece is held at mOffsetPosition in local
        // space, and the flight code is skipped.
        if (mOffsetPiece)
        {
            mPiece.localPosition = mOffsetPosition;
            return;
        }
        if (mState != State.Break)
        {
            return;
        }

        float speed = 3f;
        Vector3 forward = mBoss.target.forward;
        Vector3 dir = mBoss.target.TransformDirection(mHeading);
        // Subtracting the part along the target's forward leaves only sideways motion, at 3 units
        // per second.
        dir -= Vector3.Dot(dir, forward) * forward;
        // make sure that the heading is perpendicular to pipe

        mCurrentPosition += dir * (speed * UpdateMgr.Inst.deltaTime);
        mCurrentRotation += mRotSpeed * UpdateMgr.Inst.deltaTime;

        mPiece.position = mCurrentPosition;
        mPiece.rotation = Quaternion.Euler(mCurrentRotation.x, mCurrentRotation.y, mCurrentRotation.z);

        // Once off screen the piece hides and the state moves to Dead; only Reset brings it back
        // to Idle.
        if (!renderer.isVisible)
        {
            renderer.enabled = false;
            mState = State.Dead;
        }
    }
    private void OnCollision(CollisionBody other, CollisionBody self)
    {
        if (other.layer == CollisionLayer.PlayerBullet || other.layer == CollisionLayer.EraserPlayerBullet)
        {
            // A piece with no HP left ignores bullets. For example, 3 HP and 1 damage from
            // Bullet.GetDamage leaves 2, which takes the hit path below.
            if (this.mHP > 0)
            {
                int newHP = this.mHP - Bullet.GetDamage(other);
                if (newHP <= 0)
                {
                    if (this.mOnBreak != null)
                    {
                        // A false return refuses the break: HP, layer and state stay as they were,
                        // and no flash starts.
                        if (this.mOnBreak(this))
                        {
                            // A broken piece leaves the hit layers, as EnableWeakPoints keeps it.
                            this.collision.layer = CollisionLayer.Disabled;
                            if( mDoDamageFlash)
                            {
                                UpdateMgr.Inst.StartSequence(this.mBoss, DamageFlash());
                            }
                            this.mHP = newHP;
                            this.Break();
                        }

                    }
                    else
                    {
                        this.collision.layer = CollisionLayer.Disabled;
                        if( mDoDamageFlash)
                        {
                            UpdateMgr.Inst.StartSequence(mBoss, DamageFlash());
                        }
                        this.mHP = newHP;
                        this.Break();

                    }
                }
                else
                {
                    if (this.mOnHit != null)
                    {
                        // Likewise, a false return from onHit leaves HP unchanged and starts no
                        // flash.
                        if (this.mOnHit(this))
                        {
                            if( mDoDamageFlash)
                            {
                                UpdateMgr.Inst.StartSequence(mBoss, DamageFlash());
                            }
                            this.mHP = newHP;
                        }
                    }
                    else
                    {
                        if( mDoDamageFlash)
                        {
                            UpdateMgr.Inst.StartSequence(mBoss, DamageFlash());
                        }
                        this.mHP = newHP;
                    }
                }
            }
        }
    }

    private void SetMaterialColor(float ratio)
    {
        Material inMat;
        // Any ratio above 0.0001 uses the tinted mutable copy, lerped from the original color
        // toward the boss's flash color; smaller ratios return to the shared material.
        if (ratio > 0.0001f)
        {
            // use the dynamically created blinking mat
            inMat = mMatInfo.blinkingMat;
            if (inMat != null)
            {
                inMat.color = MathUtil.Lerp(mMatInfo.originalColor, mBoss.damageFlashColor, ratio);
            }
        }
        else
        {
            // use regular material
            inMat = mMatInfo.regularMat;
        }

        // The renderer's material is assigned only when the choice changes.
        if (mMatInfo.curMat != inMat)
        {
            mMatInfo.curMat = inMat;
            renderer.sharedMaterial = inMat;
        }
    }

    /// <summary>
    /// Runs damageFlashCount flashes. Each one ramps the tint up to 1 and back to 0 at
    /// damageFlashSpeed per second. The tint then settles at the damage taken so far, e.g. 2 of 8
    /// HP left gives 0.75, and the next ramp starts from there.
    /// </summary>
    private IEnumerator DamageFlash()
    {
        float transitionRatio = 0;
        for (int flashCount = 0; flashCount < mBoss.damageFlashCount; ++flashCount)
        {
            while (transitionRatio < 1.0f)
            {
                SetMaterialColor(transitionRatio);
                transitionRatio += mBoss.damageFlashSpeed * UpdateMgr.Inst.deltaTime;
                yield return null;
            }

            transitionRatio = 1.0f;
            while (transitionRatio > 0.0f)
            {
                SetMaterialColor(transitionRatio);
                transitionRatio -= mBoss.damageFlashSpeed * UpdateMgr.Inst.deltaTime;
                yield return null;
            }

            int fullHP = 2;
            if (mCurRound >= 0)
            {
                fullHP = HPs[mCurRound];
            }
            // mHP is read when this point is reached; a piece at 0 HP or below gives a ratio of 1
            // or more.
            transitionRatio = 1.0f - (float)mHP / (float)fullHP;
            SetMaterialColor(transitionRatio);
        }

        yield return null;
    }
}
