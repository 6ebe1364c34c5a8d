/*
 * Keeps callbacks and priorities in two parallel lists, sorted from highest to lowest priority.
 * Fire walks a snapshot, so callbacks may subscribe or unsubscribe while it runs. The Contains
 * check skips any callback removed earlier in the same Fire.
 */
using System.Collections.Generic;

/// <summary>
/// Passes a touch to its subscribers by priority, the highest first, until one returns true.
/// </summary>
public class ChainOfCommand
{
    public delegate bool Callback(TouchRef touchRef);

    private List<Callback> mCallbacks = new List<Callback>();
    private List<int> mPriorities = new List<int>();

    public void Subscribe(Callback callback, int priority)
    {
        int index = 0;
        // Goes past every equal priority, so among equal priorities the earlier subscriber is
        // called first.
        while (index < mPriorities.Count && mPriorities[index] >= priority)
        {
            ++index;
        }
        mCallbacks.Insert(index, callback);
        mPriorities.Insert(index, priority);
    }

    public void Unsubscribe(Callback callback)
    {
        int index = mCallbacks.IndexOf(callback);
        if (index >= 0)
        {
            mCallbacks.RemoveAt(index);
            mPriorities.RemoveAt(index);
        }
    }

    public bool Fire(TouchRef touchRef)
    {
        Callback[] callbacks = mCallbacks.ToArray();
        for (int i = 0; i < callbacks.Length; ++i)
        {
            if (mCallbacks.Contains(callbacks[i]) && callbacks[i](touchRef))
            {
                return true;
            }
        }
        return false;
    }
}
