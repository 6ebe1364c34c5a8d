/*
 * Keeps a stack of enumerators: a yielded IEnumerator is pushed, and a finished one is popped so
 * its parent resumes in the same Update. Update checks, in order, done, pause, the timer, the
 * awaited handle, and then steps the stack until something makes it wait. The owner's sleepCount
 * is recorded at creation, and any later change to it ends the sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One sequence: steps an IEnumerator that yields null (one frame), WaitTimer.Wait(seconds), a
/// CoroutineHandle or an IEnumerator to wait on; it ends when done, stopped, or its owner sleeps.
/// </summary>
public class CoroutineHandle
{
    private ParametricTransform mOwner;
    private bool mHasOwner;
    private int mOwnerSleepCount;
    private SequenceType mType;
    private List<IEnumerator> mStack = new List<IEnumerator>();
    private float mWaitTime;
    private CoroutineHandle mWaitHandle;
    private bool mDone;
    private bool mPaused;

    internal int startFrame;

    public CoroutineHandle(ParametricTransform owner, IEnumerator routine, SequenceType type)
    {
        mOwner = owner;
        // Without an owner the sequence never ends because of an owner.
        mHasOwner = owner != null;
        if (mHasOwner)
        {
            mOwnerSleepCount = owner.sleepCount;
        }
        mType = type;
        if (routine != null)
        {
            mStack.Add(routine);
        }
        else
        {
            // A null routine makes a handle that is done from the start.
            mDone = true;
        }
    }

    internal SequenceType Type
    {
        get { return mType; }
    }

    public bool IsDone
    {
        get
        {
            // Ending a sequence because its owner has gone happens lazily, on the first IsDone
            // read after the change.
            if (!mDone && OwnerGone())
            {
                Stop();
            }
            return mDone;
        }
    }

    public void Pause(bool pause)
    {
        mPaused = pause;
    }

    internal void Stop()
    {
        mDone = true;
        mStack.Clear();
        mWaitHandle = null;
    }

    private bool OwnerGone()
    {
        return mHasOwner && (mOwner == null || mOwner.sleepCount != mOwnerSleepCount);
    }

    /// <summary>
    /// Advances by dt; returns true once the sequence is done.
    /// </summary>
    public bool Update(float dt)
    {
        if (IsDone)
        {
            return true;
        }
        if (mPaused)
        {
            return false;
        }
        if (mWaitTime > 0f)
        {
            // A 0.5 s wait with 0.2 s steps leaves 0.3, then 0.1, then -0.1, so stepping resumes
            // on the third Update. The overshoot is not carried forward.
            mWaitTime -= dt;
            if (mWaitTime > 0f)
            {
                return false;
            }
        }
        if (mWaitHandle != null)
        {
            if (!mWaitHandle.IsDone)
            {
                return false;
            }
            mWaitHandle = null;
        }

        while (true)
        {
            // The stack is never empty here, because it is emptied only together with mDone.
            IEnumerator top = mStack[mStack.Count - 1];
            bool more = top.MoveNext();
            // MoveNext may stop this handle or make its owner sleep, so done is checked again
            // before using the result.
            if (IsDone)
            {
                return true;
            }
            if (!more)
            {
                mStack.RemoveAt(mStack.Count - 1);
                if (mStack.Count == 0)
                {
                    mDone = true;
                    return true;
                }
                continue;
            }

            object yielded = top.Current;
            WaitTimer timer = yielded as WaitTimer;
            if (timer != null)
            {
                mWaitTime = timer.seconds;
                return false;
            }
            CoroutineHandle handle = yielded as CoroutineHandle;
            if (handle != null)
            {
                if (handle.IsDone)
                {
                    // A handle that has already finished does not cost a frame.
                    continue;
                }
                mWaitHandle = handle;
                return false;
            }
            IEnumerator nested = yielded as IEnumerator;
            if (nested != null)
            {
                mStack.Add(nested);
                continue;
            }
            // Null, or any other yielded value, waits one Update.
            return false;
        }
    }
}
