// A plain stand-in for the Unity engine, written from the game's calls; no drawing or sound.
// The frame loop the host drives: messages, coroutines, destroys and level loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // While true, new GameObjects are assets (prefabs): no messages, not found, kept on loads.
        public static bool buildingAssets;

        // Exceptions thrown by game code inside messages and coroutines are printed and counted,
        // and the frame goes on, as in Unity.
        public static int exceptionCount;

        internal static readonly List<GameObject> sObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        private static readonly List<Component> sDeferred = new List<Component>();
        private static readonly HashSet<Component> sDeferredSet = new HashSet<Component>();
        private static readonly List<KeyValuePair<Object, double>> sPendingDestroys = new List<KeyValuePair<Object, double>>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> sMessages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        private static int sSceneDepth;
        internal static int sSuppress;
        private static bool sInStep;
        private static bool sLoading;
        private static string sPendingLevel;

        public static void Step(float dt)
        {
            sInStep = true;
            try
            {
                Time.frameCount++;
                // Unity caps deltaTime at Time.maximumDeltaTime, but here it is the host's dt
                // times timeScale with no limit.
                Time.deltaTime = dt * Time.timeScale;
                Time.sTime += Time.deltaTime;
                Time.realtimeSinceStartup += dt;

                // Only Start, Update, LateUpdate and coroutines run each frame in this stub,
                // unlike Unity, which also sends FixedUpdate, OnGUI and other per-frame messages.
                MonoBehaviour[] behaviours = sBehaviours.ToArray();
                foreach (MonoBehaviour mb in behaviours)
                {
                    if (mb.mEnabledState && !mb.mStarted && !mb.mDestroyed)
                    {
                        mb.mStarted = true;
                        IEnumerator routine = Send(mb, "Start") as IEnumerator;
                        if (routine != null)
                        {
                            StartCoroutine(mb, routine);
                        }
                    }
                }
                foreach (MonoBehaviour mb in behaviours)
                {
                    if (mb.mEnabledState && mb.mStarted && !mb.mDestroyed && mb.mUpdate != null)
                    {
                        Call(mb.mUpdate, mb, "Update");
                    }
                }
                RunCoroutines();
                foreach (MonoBehaviour mb in behaviours)
                {
                    if (mb.mEnabledState && mb.mStarted && !mb.mDestroyed && mb.mLateUpdate != null)
                    {
                        Call(mb.mLateUpdate, mb, "LateUpdate");
                    }
                }
                AudioSource.Advance(dt);
                RunPendingDestroys();
            }
            finally
            {
                sInStep = false;
            }
            RunPendingLoads();
            Input.EndFrame();
            Compact();
        }

        public static void BeginScene()
        {
            sSceneDepth++;
        }

        public static void EndScene()
        {
            if (sSceneDepth == 0 || --sSceneDepth > 0)
            {
                return;
            }
            Component[] deferred = sDeferred.ToArray();
            sDeferred.Clear();
            sDeferredSet.Clear();
            foreach (Component c in deferred)
            {
                Activate(c);
            }
        }

        public static void Reset()
        {
            sPendingLevel = null;
            sDeferred.Clear();
            sDeferredSet.Clear();
            sSceneDepth = 0;
            sSuppress = 0;
            sInStep = false;
            sLoading = false;
            foreach (GameObject go in sObjects.ToArray())
            {
                if (!go.mDestroyed && go.mTransform.mParent == null)
                {
                    DestroyNow(go);
                }
            }
            sObjects.Clear();
            sBehaviours.Clear();
            sCoroutines.Clear();
            sPendingDestroys.Clear();
            buildingAssets = false;
            exceptionCount = 0;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Application.Reset();
            Camera.sCameras.Clear();
            AudioSource.sPlaying.Clear();
            // Seeding 0 gives the same random sequence after every reset in this stub, whereas
            // Unity seeds Random differently on each start.
            Random.InitState(0);
        }

        // --- Messages ---

        internal static void Activate(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || sSuppress > 0 || !IsLive(mb))
            {
                return;
            }
            if (sSceneDepth > 0)
            {
                if (sDeferredSet.Add(mb))
                {
                    sDeferred.Add(mb);
                }
                return;
            }
            if (!mb.mAwoken)
            {
                mb.mAwoken = true;
                Register(mb);
                Send(mb, "Awake");
                if (!IsLive(mb))
                {
                    return;
                }
            }
            if (mb.mEnabled && !mb.mEnabledState)
            {
                mb.mEnabledState = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Deactivate(Component c, bool stopCoroutines)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
            {
                return;
            }
            if (mb.mEnabledState)
            {
                mb.mEnabledState = false;
                Send(mb, "OnDisable");
            }
            if (stopCoroutines)
            {
                mb.StopAllCoroutines();
            }
        }

        private static bool IsLive(Component c)
        {
            GameObject go = c.mGameObject;
            return !c.mDestroyed && !go.mDestroyed && !go.mIsAsset && go.activeInHierarchy;
        }

        private static void Register(MonoBehaviour mb)
        {
            if (mb.mRegistered)
            {
                return;
            }
            mb.mRegistered = true;
            mb.mUpdate = MakeAction(mb, "Update");
            mb.mLateUpdate = MakeAction(mb, "LateUpdate");
            sBehaviours.Add(mb);
        }

        // Runs the activation of every component under root (itself first), after the active state
        // of that subtree may have changed through change().
        internal static void ChangeActive(GameObject root, Action change)
        {
            List<GameObject> tree = new List<GameObject>();
            Subtree(root.mTransform, tree);
            bool[] before = new bool[tree.Count];
            for (int i = 0; i < tree.Count; i++)
            {
                before[i] = tree[i].activeInHierarchy;
            }
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                GameObject go = tree[i];
                if (go.mDestroyed)
                {
                    continue;
                }
                bool after = go.activeInHierarchy;
                if (before[i] == after)
                {
                    continue;
                }
                foreach (Component c in go.mComponents.ToArray())
                {
                    if (after)
                    {
                        Activate(c);
                    }
                    else
                    {
                        Deactivate(c, true);
                    }
                }
            }
        }

        internal static void ActivateTree(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            Subtree(root.mTransform, tree);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.mComponents.ToArray())
                {
                    Activate(c);
                }
            }
        }

        private static void Subtree(Transform t, List<GameObject> tree)
        {
            tree.Add(t.mGameObject);
            foreach (Transform child in t.mChildren)
            {
                Subtree(child, tree);
            }
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            Dictionary<string, MethodInfo> table;
            if (!sMessages.TryGetValue(type, out table))
            {
                table = new Dictionary<string, MethodInfo>();
                sMessages[type] = table;
            }
            MethodInfo method;
            if (!table.TryGetValue(name, out method))
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (method != null)
                    {
                        break;
                    }
                }
                table[name] = method;
            }
            return method;
        }

        private static Action MakeAction(MonoBehaviour mb, string name)
        {
            MethodInfo method = FindMessage(mb.GetType(), name);
            if (method == null)
            {
                return null;
            }
            if (method.ReturnType == typeof(void))
            {
                return (Action)Delegate.CreateDelegate(typeof(Action), mb, method);
            }
            return () => method.Invoke(mb, null);
        }

        private static object Send(MonoBehaviour mb, string name)
        {
            MethodInfo method = FindMessage(mb.GetType(), name);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e, mb, name);
                return null;
            }
        }

        private static void Call(Action action, MonoBehaviour mb, string name)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e, mb, name);
            }
        }

        private static void Report(Exception e, MonoBehaviour mb, string where)
        {
            exceptionCount++;
            string frame = "";
            if (e.StackTrace != null)
            {
                frame = " " + e.StackTrace.Split('\n')[0].Trim();
            }
            // Unity logs such exceptions to its console with the full stack trace, while this stub
            // writes one line with only the first stack frame to standard output.
            Console.Out.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + " (" + mb.GetType().Name + "." + where + ")" + frame);
        }

        // --- Coroutines ---

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (mb.mDestroyed || !mb.mGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.mOwner = mb;
            co.mRoutine = routine;
            mb.mCoroutines.Add(co);
            sCoroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            co.mDone = true;
            co.mOwner.mCoroutines.Remove(co);
        }

        // Runs the coroutine to its next yield; a finished nested coroutine lets it go on at once.
        private static void Advance(Coroutine co)
        {
            co.mLastFrame = Time.frameCount;
            while (!co.mDone)
            {
                bool more;
                try
                {
                    more = co.mRoutine.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e, co.mOwner, "coroutine");
                    StopCoroutine(co);
                    return;
                }
                if (co.mDone)
                {
                    return;
                }
                if (!more)
                {
                    Finish(co);
                    return;
                }
                object yielded = co.mRoutine.Current;
                co.mWait = null;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    yielded = StartCoroutine(co.mOwner, nested);
                    if (yielded == null)
                    {
                        continue;
                    }
                }
                Coroutine inner = yielded as Coroutine;
                if (inner != null)
                {
                    if (inner.mDone)
                    {
                        continue;
                    }
                    co.mWait = inner;
                    inner.mWaiters.Add(co);
                    return;
                }
                // Any other yielded value, null included, resumes the coroutine on the next frame
                // in this stub, whereas Unity gives its yield instructions their own waits, such
                // as a WaitForSeconds delay or the end of the frame.
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            StopCoroutine(co);
            foreach (Coroutine waiter in co.mWaiters.ToArray())
            {
                if (!waiter.mDone && waiter.mWait == co)
                {
                    waiter.mWait = null;
                    Advance(waiter);
                }
            }
            co.mWaiters.Clear();
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in sCoroutines.ToArray())
            {
                if (co.mDone || co.mLastFrame == Time.frameCount)
                {
                    continue;
                }
                if (co.mWait == null)
                {
                    Advance(co);
                }
            }
        }

        // --- Destroying ---

        internal static void DestroyLater(Object obj, float t)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            sPendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.sTime + t));
        }

        private static void RunPendingDestroys()
        {
            while (true)
            {
                List<Object> due = new List<Object>();
                for (int i = 0; i < sPendingDestroys.Count; i++)
                {
                    if (sPendingDestroys[i].Value <= Time.sTime + 1e-5)
                    {
                        due.Add(sPendingDestroys[i].Key);
                        sPendingDestroys.RemoveAt(i--);
                    }
                }
                if (due.Count == 0)
                {
                    return;
                }
                foreach (Object obj in due)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj) || obj.mDestroying)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
            {
                List<GameObject> tree = new List<GameObject>();
                Subtree(go.mTransform, tree);
                foreach (GameObject g in tree)
                {
                    g.mDestroying = true;
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.mComponents.ToArray())
                    {
                        Deactivate(c, true);
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.mComponents.ToArray())
                    {
                        SendDestroy(c);
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.mComponents)
                    {
                        c.mDestroyed = true;
                        c.OnDetached();
                    }
                    g.mDestroyed = true;
                }
                go.mTransform.Attach(null);
            }
            else if (component != null)
            {
                if (component is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed.");
                    return;
                }
                component.mDestroying = true;
                Deactivate(component, true);
                SendDestroy(component);
                component.mGameObject.mComponents.Remove(component);
                component.mDestroyed = true;
                component.OnDetached();
            }
            else
            {
                obj.mDestroyed = true;
            }
        }

        private static void SendDestroy(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && mb.mAwoken)
            {
                Send(mb, "OnDestroy");
            }
        }

        private static void Compact()
        {
            sObjects.RemoveAll(go => go.mDestroyed);
            sBehaviours.RemoveAll(mb => mb.mDestroyed);
            sCoroutines.RemoveAll(co => co.mDone);
        }

        // --- Levels ---

        internal static void RequestLoad(string name)
        {
            sPendingLevel = name;
            if (!sInStep && !sLoading)
            {
                RunPendingLoads();
            }
        }

        private static void RunPendingLoads()
        {
            while (sPendingLevel != null)
            {
                string name = sPendingLevel;
                sPendingLevel = null;
                sLoading = true;
                try
                {
                    foreach (GameObject go in sObjects.ToArray())
                    {
                        if (!go.mDestroyed && !go.mIsAsset && !go.mKeepOnLoad && go.mTransform.mParent == null)
                        {
                            DestroyNow(go);
                        }
                    }
                    Compact();
                    Application.loadedLevelName = name;
                    BeginScene();
                    try
                    {
                        if (Application.sceneBuilder != null)
                        {
                            Application.sceneBuilder(name);
                        }
                    }
                    finally
                    {
                        EndScene();
                    }
                }
                finally
                {
                    sLoading = false;
                }
            }
        }
    }
}
