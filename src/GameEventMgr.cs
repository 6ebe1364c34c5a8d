/*
 * Holds one listener list per event type, in an array sized by GameEventType.Max, and publishes
 * itself as Inst in Awake, so listening needs Awake to have run. TriggerEvent walks a snapshot of
 * the list and skips entries flagged as removed. As a result, a listener unlistened by an earlier
 * callback is not called, and one added during the trigger waits until the next trigger.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Calls the listeners of an event type when it is triggered, those listening for given data only
/// when the event carries that data.
/// </summary>
public class GameEventMgr : MonoBehaviour
{
    public static GameEventMgr Inst;

    private class Listener
    {
        public GameEventCallback callback;
        public string data;
        public bool removed;
    }

    private List<Listener>[] mListeners;

    void Awake()
    {
        Inst = this;
        mListeners = new List<Listener>[(int)GameEventType.Max];
        for (int i = 0; i < mListeners.Length; ++i)
        {
            mListeners[i] = new List<Listener>();
        }
    }

    public void ListenForEvent(GameEventType type, GameEventCallback callback, string data = null)
    {
        Listener listener = new Listener();
        listener.callback = callback;
        listener.data = data;
        mListeners[(int)type].Add(listener);
    }

    public void Unlisten(GameEventType type, GameEventCallback callback)
    {
        List<Listener> listeners = mListeners[(int)type];
        // Removes every registration of the callback, whatever data it was filtered on, walking
        // backwards so the indexes still to visit stay valid.
        for (int i = listeners.Count - 1; i >= 0; --i)
        {
            if (listeners[i].callback == callback)
            {
                // The flag reaches the snapshot TriggerEvent may be holding, which the RemoveAt
                // alone would not.
                listeners[i].removed = true;
                listeners.RemoveAt(i);
            }
        }
    }

    public void TriggerEvent(Object sender, GameEventType type, string data)
    {
        Listener[] listeners = mListeners[(int)type].ToArray();
        for (int i = 0; i < listeners.Length; ++i)
        {
            Listener listener = listeners[i];
            if (listener.removed)
            {
                continue;
            }
            // A listener with null or empty data hears every trigger. Otherwise the data must
            // match exactly, so a listener for "boss" ignores "minion".
            if (string.IsNullOrEmpty(listener.data) || listener.data == data)
            {
                listener.callback(sender, type, data);
            }
        }
    }
}
