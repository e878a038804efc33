// Stand-in for Unity's player loop: the frame loop that the host drives, MonoBehaviour callbacks found by name, coroutines, Invoke and deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the simulated frame that the host drives through RunFrame or Run. A frame handles due
    /// destroys, advances Time and calls Start once on each active, enabled behaviour. It then runs
    /// FixedUpdate, FixedUpdate coroutines, NavMeshAgent moves, Update, due Invoke calls, Update
    /// coroutines, LateUpdate and end-of-frame coroutines, then destroys again, ends input and runs
    /// any pending scene load. Callbacks are found by name through reflection on the behaviour's
    /// own types above MonoBehaviour, choosing the overload with the fewest parameters (at most
    /// one), and the result is cached per type and name. Destroying a GameObject first sends
    /// OnDisable across its whole hierarchy, then destroys each part.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<ScheduledInvoke> invokes = new List<ScheduledInvoke>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static List<MonoBehaviour> pendingAwake;

        public static int FrameCount { get; private set; }
        public static bool QuitRequested { get; internal set; }

        class ScheduledInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            FrameCount = 0;
            QuitRequested = false;
            SceneManagement.SceneManager.Reset();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) RunFrame();
            BroadcastToAll("OnApplicationQuit", null);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(g => !g.destroyed && !g.transform.root.gameObject.isPrefab).ToList();
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        #region Callbacks

        static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            }
            methods[key] = m;
            return m;
        }

        internal static object Invoke(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 0 ? new object[0] : new[] { value };
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static bool Call(MonoBehaviour mb, string name, object value)
        {
            if (Find(mb.GetType(), name) == null) return false;
            IEnumerator routine = Invoke(mb, name, value) as IEnumerator;
            if (routine != null && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine, name);
            return true;
        }

        static void Callback(MonoBehaviour mb, string name)
        {
            if (!mb.destroyed) Invoke(mb, name, null);
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (pendingAwake != null)
            {
                if (!pendingAwake.Contains(mb)) pendingAwake.Add(mb);
                return;
            }
            if (mb.awoken) return;
            mb.awoken = true;
            Callback(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            mb.onEnableCalled = true;
            Callback(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb)
        {
            mb.onEnableCalled = false;
            Callback(mb, "OnDisable");
        }

        internal static void BeginDeferredAwake() { pendingAwake = new List<MonoBehaviour>(); }

        internal static void EndDeferredAwake()
        {
            List<MonoBehaviour> list = pendingAwake;
            pendingAwake = null;
            foreach (MonoBehaviour mb in list)
            {
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Awaken(mb);
            }
        }

        public static void BroadcastToAll(string name, object value)
        {
            foreach (MonoBehaviour mb in Behaviours()) EngineLoop.Call(mb, name, value);
        }

        #endregion

        #region Frame

        public static void RunFrame()
        {
            RunDestroyQueue();
            FrameCount++;
            Time.Advance();
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.isActiveAndEnabled && !mb.started && !mb.destroyed)
                {
                    mb.started = true;
                    Call(mb, "Start", null);
                }
            }
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
            // times per frame as fixed time steps build up.
            ForEachEnabled("FixedUpdate");
            ResumeCoroutines(WaitPhase.FixedUpdate);
            foreach (AI.NavMeshAgent agent in Object.FindObjectsOfType<AI.NavMeshAgent>()) agent.Move();
            ForEachEnabled("Update");
            RunInvokes();
            ResumeCoroutines(WaitPhase.Update);
            ForEachEnabled("LateUpdate");
            ResumeCoroutines(WaitPhase.EndOfFrame);
            RunDestroyQueue();
            Input.EndFrame();
            SceneManagement.SceneManager.RunPendingLoad();
        }

        static void ForEachEnabled(string callback)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Callback(mb, callback);
            }
        }

        #endregion

        #region Coroutines

        internal enum WaitPhase { Update, FixedUpdate, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine(owner, routine, methodName);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void ResumeCoroutines(WaitPhase phase)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.Done || c.Phase != phase) continue;
                if (c.Owner.destroyed || !c.Owner.gameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if (c.Ready()) Step(c);
            }
            coroutines.RemoveAll(c => c.Done);
        }

        static void Step(Coroutine c)
        {
            while (c.Stack.Count > 0)
            {
                IEnumerator top = c.Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.Done) return;
                if (!more)
                {
                    c.Stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator && !(current is CustomYieldInstruction))
                {
                    c.Stack.Push((IEnumerator)current);
                    continue;
                }
                c.Wait(current);
                return;
            }
            Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.Done = true;
            c.Stack.Clear();
        }

        internal static void StopCoroutine(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in coroutines.Where(x => x.Owner == owner && !x.Done && match(x)).ToList()) Finish(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner) { StopCoroutine(owner, c => true); }

        #endregion

        #region Invoke

        internal static void Schedule(MonoBehaviour owner, string method, float delay, float repeat)
        {
            invokes.Add(new ScheduledInvoke { Owner = owner, Method = method, Time = Time.time + delay, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(i => i.Owner == owner && (method == null || i.Method == method));
        }

        static void RunInvokes()
        {
            foreach (ScheduledInvoke i in invokes.Where(x => x.Time <= Time.time).ToList())
            {
                if (i.Owner.destroyed)
                {
                    invokes.Remove(i);
                    continue;
                }
                if (i.Repeat >= 0f) i.Time += Math.Max(i.Repeat, Time.deltaTime);
                else invokes.Remove(i);
                if (i.Owner.isActiveAndEnabled || i.Repeat < 0f) Invoke(i.Owner, i.Method, null);
            }
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroyQueue()
        {
            foreach (KeyValuePair<Object, float> entry in destroyQueue.Where(e => e.Value <= Time.time).ToList())
            {
                destroyQueue.Remove(entry);
                DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DisableAll(go);
                foreach (Transform t in go.transform.SelfAndDescendants().Reverse().ToList())
                {
                    foreach (Component c in t.gameObject.components.ToList()) DestroyComponent(c);
                    t.gameObject.OnDestroyObject();
                    objects.Remove(t.gameObject);
                }
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
                return;
            }
            obj.OnDestroyObject();
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !mb.destroyed)
            {
                if (mb.onEnableCalled) Disable(mb);
                if (mb.awoken) Callback(mb, "OnDestroy");
                StopCoroutines(mb);
                CancelInvoke(mb, null);
            }
            c.OnDestroyObject();
        }

        // As in Unity, what is destroyed together is disabled before any of it is destroyed, so OnDisable still reaches the rest.
        static void DisableAll(GameObject root)
        {
            foreach (MonoBehaviour mb in root.transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToList())
            {
                if (!mb.destroyed && mb.onEnableCalled) Disable(mb);
            }
        }

        internal static void DestroyScene()
        {
            List<GameObject> roots = SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList();
            roots.ForEach(DisableAll);
            roots.ForEach(DestroyNow);
        }

        #endregion
    }
}
