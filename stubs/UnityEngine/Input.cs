// A plain stand-in for the Unity engine, written from the game's calls; no drawing or sound.
// Input, Screen and device orientation: values the host sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        P = 112,
        Q = 113,
        V = 118,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        PageUp = 280,
        PageDown = 281
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        /// <summary>
        /// Unity's Touch also has deltaPosition, deltaTime and tapCount, but this one holds only
        /// finger id, position and phase.
        /// </summary>
        internal int mFingerId;
        internal Vector2 mPosition;
        internal TouchPhase mPhase;
        internal bool mEndPending;

        public int fingerId
        {
            get { return mFingerId; }
        }

        public Vector2 position
        {
            get { return mPosition; }
        }

        public TouchPhase phase
        {
            get { return mPhase; }
        }
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        LandscapeLeft = 3,
        LandscapeRight = 4
    }

    public enum ScreenOrientation
    {
        LandscapeLeft = 3,
        LandscapeRight = 4
    }

    // A key change or touch set by the host shows in the frame (Step) that follows it.
    public static class Input
    {
        private static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> sDown = new HashSet<KeyCode>();
        private static readonly List<Touch> sTouches = new List<Touch>();

        /// <summary>
        /// In Unity, acceleration and deviceOrientation are read-only readings from the device,
        /// while here the host sets them.
        /// </summary>
        public static Vector3 acceleration { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; }

        public static bool GetKey(KeyCode key)
        {
            return sHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return sDown.Contains(key);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down && sHeld.Add(key))
            {
                sDown.Add(key);
            }
            else if (!down)
            {
                sHeld.Remove(key);
            }
        }

        public static int touchCount
        {
            get { return sTouches.Count; }
        }

        public static Touch[] touches
        {
            get { return sTouches.ToArray(); }
        }

        // Pixel coordinates, origin at the bottom left.
        public static void BeginTouch(int fingerId, Vector2 position)
        {
            EndTouch(fingerId);
            Touch t = new Touch();
            t.mFingerId = fingerId;
            t.mPosition = position;
            t.mPhase = TouchPhase.Began;
            sTouches.Add(t);
        }

        public static void MoveTouch(int fingerId, Vector2 position)
        {
            int i = IndexOf(fingerId);
            if (i < 0)
            {
                return;
            }
            Touch t = sTouches[i];
            t.mPosition = position;
            if (t.mPhase != TouchPhase.Began)
            {
                t.mPhase = TouchPhase.Moved;
            }
            sTouches[i] = t;
        }

        public static void EndTouch(int fingerId)
        {
            int i = IndexOf(fingerId);
            if (i < 0)
            {
                return;
            }
            Touch t = sTouches[i];
            if (t.mPhase == TouchPhase.Began)
            {
                t.mEndPending = true;
            }
            else
            {
                t.mPhase = TouchPhase.Ended;
            }
            sTouches[i] = t;
        }

        private static int IndexOf(int fingerId)
        {
            for (int i = 0; i < sTouches.Count; i++)
            {
                if (sTouches[i].mFingerId == fingerId && sTouches[i].mPhase != TouchPhase.Ended)
                {
                    return i;
                }
            }
            return -1;
        }

        internal static void EndFrame()
        {
            sDown.Clear();
            sTouches.RemoveAll(t => t.mPhase == TouchPhase.Ended || t.mPhase == TouchPhase.Canceled);
            for (int i = 0; i < sTouches.Count; i++)
            {
                Touch t = sTouches[i];
                t.mPhase = t.mEndPending ? TouchPhase.Ended : TouchPhase.Stationary;
                t.mEndPending = false;
                sTouches[i] = t;
            }
        }

        internal static void Reset()
        {
            sHeld.Clear();
            sDown.Clear();
            sTouches.Clear();
            acceleration = Vector3.zero;
            deviceOrientation = DeviceOrientation.Unknown;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only and report the real display, while here
        /// the host sets them, starting at 480 by 320.
        /// </summary>
        public static int width { get; set; } = 480;
        public static int height { get; set; } = 320;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        internal static void Reset()
        {
            width = 480;
            height = 320;
            orientation = ScreenOrientation.LandscapeLeft;
        }
    }

    public static class iPhoneKeyboard
    {
        public static bool autorotateToPortrait;
        public static bool autorotateToPortraitUpsideDown;
        public static bool autorotateToLandscapeLeft;
        public static bool autorotateToLandscapeRight;
    }
}
