using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs one game frame in its Update: the clocks, the sequences, preCollisionUpdate, the
/// collisions and postCollisionUpdate, or only pauseUpdate while the game is paused.
/// </summary>
public class UpdateMgr : MonoBehaviour
{
    public static UpdateMgr Inst;

    /// <summary>
    /// A longer frame counts as this many seconds on the capped and scaled clocks.
    /// </summary>
    private const float kMaxDeltaTime = 0.1f;

    public event UpdateCallbackFunction preCollisionUpdate;
    public event UpdateCallbackFunction postCollisionUpdate;
    public event UpdateCallbackFunction pauseUpdate;

    public float time;
    public float deltaTime;
    public float unscaledDeltaTime;
    public float unscaledCappedDeltaTime;
    public float unscaledCappedTime;

    private List<CoroutineHandle> mSequences = new List<CoroutineHandle>();
    private int mFrame;

    private float mTimeScale = 1f;
    private float mSlomoTarget = 1f;
    private float mSlomoTimeLeft;
    private float mSlomoEase = 0.9999995f;
    private bool mSlomoEaseIn;
    private float mUnSlomoRate;

    void Awake()
    {
        Inst = this;
    }

    void Update()
    {
        ++mFrame;
        unscaledDeltaTime = Time.deltaTime;
        unscaledCappedDeltaTime = Mathf.Min(unscaledDeltaTime, kMaxDeltaTime);
        unscaledCappedTime += unscaledCappedDeltaTime;

        bool paused = GameFlowMgr.Inst != null && GameFlowMgr.Inst.GetStatus() == GameFlowMgr.Status.Pause;
        if (paused)
        {
            deltaTime = 0f;
        }
        else
        {
            UpdateTimeScale(unscaledCappedDeltaTime);
            deltaTime = unscaledCappedDeltaTime * mTimeScale;
            time += deltaTime;
        }

        RunSequences();

        if (paused)
        {
            if (pauseUpdate != null)
            {
                pauseUpdate();
            }
            return;
        }

        if (preCollisionUpdate != null)
        {
            preCollisionUpdate();
        }
        if (CollisionManager.Inst != null)
        {
            CollisionManager.Inst.DetectCollisions();
        }
        if (postCollisionUpdate != null)
        {
            postCollisionUpdate();
        }
    }

    /// <summary>
    /// Steps each sequence started before this frame: Normal ones on deltaTime, RealTime ones on
    /// the unscaled capped clock.
    /// </summary>
    private void RunSequences()
    {
        int count = mSequences.Count;
        for (int i = 0; i < count; ++i)
        {
            CoroutineHandle handle = mSequences[i];
            if (handle.startFrame == mFrame)
            {
                continue;
            }
            handle.Update(handle.Type == SequenceType.RealTime ? unscaledCappedDeltaTime : deltaTime);
        }
        mSequences.RemoveAll(IsHandleDone);
    }

    private static bool IsHandleDone(CoroutineHandle handle)
    {
        return handle.IsDone;
    }

    /// <summary>
    /// Starts a sequence whose first step runs on the next update, or at once when immediate.
    /// </summary>
    public CoroutineHandle StartSequence(ParametricTransform owner, IEnumerator sequence, SequenceType type = SequenceType.Normal, bool immediate = false)
    {
        CoroutineHandle handle = new CoroutineHandle(owner, sequence, type);
        handle.startFrame = mFrame;
        mSequences.Add(handle);
        if (immediate)
        {
            handle.Update(0f);
        }
        return handle;
    }

    /// <summary>
    /// Stops the sequence in handle, if any, and starts a new one in its place.
    /// </summary>
    public void StartSequence(ref CoroutineHandle handle, ParametricTransform owner, IEnumerator sequence)
    {
        StopSequence(handle);
        handle = StartSequence(owner, sequence);
    }

    public void StopSequence(CoroutineHandle handle)
    {
        if (handle != null)
        {
            handle.Stop();
        }
    }

    /// <summary>
    /// Slows time to scale for duration real seconds, then lets it return to 1; ease is the
    /// per-second approach rate, used on the way in only when easeIn (otherwise the scale snaps).
    /// </summary>
    public void Slomo(float scale, float duration, float ease = 0.9999995f, bool easeIn = false)
    {
        mSlomoTarget = scale;
        mSlomoTimeLeft = duration;
        mSlomoEase = ease;
        mSlomoEaseIn = easeIn;
        mUnSlomoRate = 0f;
        if (!easeIn)
        {
            mTimeScale = scale;
        }
    }

    /// <summary>
    /// Ends the slow motion: the scale jumps up to at least scale, then rises to 1 over duration
    /// real seconds.
    /// </summary>
    public void UnSlomo(float scale, float duration)
    {
        mSlomoTarget = 1f;
        mSlomoTimeLeft = 0f;
        mTimeScale = Mathf.Max(mTimeScale, scale);
        mUnSlomoRate = 0f;
        if (mTimeScale < 1f)
        {
            if (duration > 0f)
            {
                mUnSlomoRate = (1f - mTimeScale) / duration;
            }
            else
            {
                mTimeScale = 1f;
            }
        }
    }

    private void UpdateTimeScale(float dt)
    {
        if (mSlomoTimeLeft > 0f)
        {
            mSlomoTimeLeft -= dt;
            if (mSlomoTimeLeft <= 0f)
            {
                mSlomoTarget = 1f;
                mSlomoEaseIn = true;
            }
        }

        if (mUnSlomoRate > 0f)
        {
            mTimeScale = Mathf.Min(1f, mTimeScale + mUnSlomoRate * dt);
            if (mTimeScale >= 1f)
            {
                mUnSlomoRate = 0f;
            }
        }
        else if (mSlomoEaseIn || mSlomoTarget == 1f)
        {
            mTimeScale = Ease.Towards(mTimeScale, mSlomoTarget, mSlomoEase, dt);
            if (Mathf.Abs(mTimeScale - mSlomoTarget) < 0.001f)
            {
                mTimeScale = mSlomoTarget;
            }
        }
    }
}
