// A plain stand-in for the Unity engine, written from the game's calls; no drawing or sound.
// The object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int sNextId = 1;

        private readonly int mId;
        private string mName;
        internal bool mDestroyed;
        internal bool mDestroying;

        public Object()
        {
            mId = sNextId++;
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return mName;
        }

        internal virtual void SetName(string value)
        {
            mName = value;
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.mDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a);
            bool bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            if (other is Object)
            {
                return this == (Object)other;
            }
            return other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return mId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, true, position, rotation);
        }

        public static void Destroy(Object obj)
        {
            EngineLoop.DestroyLater(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            EngineLoop.DestroyLater(obj, t);
        }

        /// <summary>
        /// Any GameObject is flagged here, a child as much as a root. Unity applies
        /// DontDestroyOnLoad only to root objects and warns for a child.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null)
            {
                go.mKeepOnLoad = true;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal readonly Transform mTransform;
        internal bool mActiveSelf = true;
        internal bool mIsAsset;
        internal bool mKeepOnLoad;

        /// <summary>
        /// A plain field here, so any value is kept. Unity's layer setter accepts only 0 to 31 and
        /// reports an error otherwise.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            base.SetName(name);
            mIsAsset = EngineLoop.buildingAssets;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            EngineLoop.sObjects.Add(this);
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = mTransform; t != null; t = t.mParent)
                {
                    if (!t.mGameObject.mActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // Unity 3's flag: reads as activeInHierarchy, writes as SetActive.
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value)
            {
                return;
            }
            EngineLoop.ChangeActive(this, () => mActiveSelf = value);
        }

        public void SetActiveRecursively(bool state)
        {
            EngineLoop.ChangeActive(this, () => SetActiveFlags(mTransform, state));
        }

        private static void SetActiveFlags(Transform t, bool state)
        {
            t.mGameObject.mActiveSelf = state;
            foreach (Transform child in t.mChildren)
            {
                SetActiveFlags(child, state);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // Only m_Type0 of each RequireComponent is added here. Unity also adds the second and
            // third types that a RequireComponent names.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                {
                    AddComponent(req.m_Type0);
                }
            }
            Component c = AttachNew(componentType);
            EngineLoop.Activate(c);
            return c;
        }

        // Creates a component (its field initializers run) and attaches it without messages.
        internal Component AttachNew(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.mGameObject = this;
            mComponents.Add(c);
            c.OnAttached();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in mComponents)
            {
                if (c is T && !c.mDestroyed)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c) && !c.mDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in mComponents)
            {
                if (c is T && !c.mDestroyed)
                {
                    found.Add((T)(object)c);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            List<Component> found = new List<Component>();
            Collect(mTransform, typeof(T), false, found, true);
            return found.Count > 0 ? (T)(object)found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<Component> found = new List<Component>();
            Collect(mTransform, typeof(T), includeInactive, found, false);
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                result[i] = (T)(object)found[i];
            }
            return result;
        }

        // Depth first, the object itself first; inactive objects (and what is under them) only
        // when asked for.
        private static bool Collect(Transform t, Type type, bool includeInactive, List<Component> found, bool firstOnly)
        {
            GameObject go = t.mGameObject;
            if (!includeInactive && !go.activeInHierarchy)
            {
                return false;
            }
            foreach (Component c in go.mComponents)
            {
                if (type.IsInstanceOfType(c) && !c.mDestroyed)
                {
                    found.Add(c);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in t.mChildren)
            {
                if (Collect(child, type, includeInactive, found, firstOnly))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;
        internal bool mAwoken;
        internal bool mEnabledState;

        public GameObject gameObject
        {
            get { return mGameObject; }
        }

        public Transform transform
        {
            get { return mGameObject.mTransform; }
        }

        internal override string GetName()
        {
            return mGameObject.name;
        }

        internal override void SetName(string value)
        {
            mGameObject.name = value;
        }

        internal virtual void OnAttached()
        {
        }

        internal virtual void OnDetached()
        {
        }

        public Renderer renderer
        {
            get { return mGameObject.GetComponent<Renderer>(); }
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return mGameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return mGameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return mGameObject.GetComponentsInChildren<T>(false);
        }
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mStarted;
        internal bool mRegistered;
        internal Action mUpdate;
        internal Action mLateUpdate;
        internal readonly List<Coroutine> mCoroutines = new List<Coroutine>();

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in mCoroutines.ToArray())
            {
                EngineLoop.StopCoroutine(co);
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoutine;
        internal bool mDone;
        internal object mWait;
        internal int mLastFrame;
        internal readonly List<Coroutine> mWaiters = new List<Coroutine>();
    }
}
