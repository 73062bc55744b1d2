// Stand-in for the engine's player loop (no renderer): the frame (Time, Start, Update, coroutines, end-of-frame
// Destroy), the lifecycle messages found by reflection (Awake, OnEnable, Start, Update, OnDisable, OnDestroy),
// the registry of live objects, and Engine.Frame/Run/Reset/AllObjects for the start program and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Game seconds per frame.</summary>
        public static float FrameDeltaTime = 0.05f;

        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The simulated clock in seconds (Time.time is this as a float).</summary>
        internal static double Clock;

        /// <summary>Every live GameObject, active or not, in creation order.</summary>
        public static IEnumerable<GameObject> AllObjects => s_Objects.ToArray();

        /// <summary>One frame: clock and Time advance, pending Start() calls, Update() on every active and enabled
        /// MonoBehaviour, coroutines resumed, key-downs cleared, then the objects passed to Destroy are destroyed.</summary>
        public static void Frame()
        {
            FlushDestroys(); // asked for between frames: they belong to the end of the previous frame
            Clock += FrameDeltaTime;
            Time.deltaTime = FrameDeltaTime;
            Time.time = (float)Clock;
            Time.frameCount++;
            Input.BeginFrame();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started || !mb.m_Awoken || !Object.IsAlive(mb) || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                Send(mb, "Start");
            }
            // Start and Update are the only per-frame messages sent here; FixedUpdate and
            // LateUpdate never run, unlike Unity's player loop, which calls both each frame.
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && Object.IsAlive(mb) && mb.isActiveAndEnabled) Send(mb, "Update");
            foreach (Coroutine c in s_Coroutines.ToArray()) c.Tick();
            Input.EndFrame();
            FlushDestroys();
        }

        /// <summary>Runs frames until that much game time has passed.</summary>
        public static void Run(float seconds)
        {
            double end = Clock + seconds;
            while (Clock + 1e-6 < end) Frame();
        }

        /// <summary>Destroys everything (DontDestroyOnLoad objects too, with their OnDestroy), and clears the registered
        /// scenes, Time, Input and the quit request.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (Object.IsAlive(go) && go.transform.parent is null) DestroyNow(go);
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            Clock = 0;
            Time.deltaTime = 0f;
            Time.time = 0f;
            Time.frameCount = 0;
            Input.Clear();
            SceneManagement.SceneManager.Clear();
            Application.QuitRequested = false;
        }

        // ---------------------------------------------------------------- registry

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static GameObject[] LiveObjects() => s_Objects.ToArray();

        /// <summary>The object and all its descendants, depth first (inactive ones too).</summary>
        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                list.Add(t.gameObject);
                foreach (Transform c in t.m_Children.ToArray()) Walk(c);
            }
            Walk(root.transform);
            return list;
        }

        /// <summary>The object and those descendants that are active whenever it is.</summary>
        private static List<GameObject> ActiveSubtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                list.Add(t.gameObject);
                foreach (Transform c in t.m_Children.ToArray())
                    if (c.gameObject.m_ActiveSelf) Walk(c);
            }
            Walk(root.transform);
            return list;
        }

        private static MonoBehaviour[] Behaviours(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            foreach (Component c in go.m_Components)
                if (c is MonoBehaviour mb) list.Add(mb);
            return list.ToArray();
        }

        // ---------------------------------------------------------------- lifecycle

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            s_Behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Activate(mb);
        }

        /// <summary>An Instantiate clone is complete (fields copied): Awake/OnEnable down its active part.</summary>
        internal static void ClonedObjectsReady(GameObject root, List<MonoBehaviour> behaviours)
        {
            s_Behaviours.AddRange(behaviours);
            if (root.activeInHierarchy) ActiveStateChanged(root, false);
        }

        /// <summary>After SetActive or SetParent: Awake/OnEnable where objects became active, OnDisable (and coroutines
        /// stopped) where they became inactive.</summary>
        internal static void ActiveStateChanged(GameObject root, bool wasActive)
        {
            bool now = root.activeInHierarchy;
            if (now == wasActive) return;
            foreach (GameObject go in ActiveSubtree(root))
                foreach (MonoBehaviour mb in Behaviours(go))
                    if (now) Activate(mb); else Deactivate(mb);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.m_Awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled && !mb.m_OnEnableCalled) { mb.m_OnEnableCalled = true; Send(mb, "OnEnable"); }
            else if (!mb.enabled && mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Send(mb, "OnDisable"); }
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!Object.IsAlive(mb) || !mb.gameObject.activeInHierarchy) return;
            if (!mb.m_Awoken) { mb.m_Awoken = true; Send(mb, "Awake"); }
            if (mb.enabled && !mb.m_OnEnableCalled && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Send(mb, "OnDisable"); }
            mb.StopAllCoroutines();
        }

        /// <summary>Calls a Unity message (private or public, the most derived declaration) if the script has one.</summary>
        internal static void Send(Object target, string message)
        {
            Type stop = target is ScriptableObject ? typeof(ScriptableObject) : typeof(MonoBehaviour);
            MethodInfo m = FindMessage(target.GetType(), message, stop);
            if (m == null) return;
            try
            {
                object result = m.Invoke(target, null);
                // Any message that returns an IEnumerator is started as a coroutine here, Awake,
                // OnEnable and Update included; Unity accepts a coroutine for Start but logs an
                // error for Awake, OnEnable or Update written as one.
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
        }

        private static MethodInfo FindMessage(Type type, string message, Type stop)
        {
            if (s_Messages.TryGetValue((type, message), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t != stop && !t.IsAssignableFrom(stop); t = t.BaseType)
            {
                found = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            s_Messages[(type, message)] = found;
            return found;
        }

        internal static void LogException(Exception e) => Debug.LogError($"{e.GetType().Name}: {e.Message}\n{e.StackTrace}");

        // ---------------------------------------------------------------- coroutines

        internal static void AddCoroutine(Coroutine c) => s_Coroutines.Add(c);

        internal static void RemoveCoroutine(Coroutine c) => s_Coroutines.Remove(c);

        // ---------------------------------------------------------------- destruction

        internal static void DestroyLater(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            foreach (Object o in s_PendingDestroy)
                if (ReferenceEquals(o, obj)) return;
            s_PendingDestroy.Add(obj);
        }

        internal static void FlushDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError($"Destroying the transform component of '{t.name}' is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                // Other objects, ScriptableObjects among them, are only marked destroyed and get
                // no OnDisable or OnDestroy, unlike Unity, which sends both messages to a
                // ScriptableObject when it is destroyed.
                default: obj.m_Destroyed = true; break;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = Subtree(root);
            var wasActive = new List<GameObject>();
            foreach (GameObject go in tree) if (go.activeInHierarchy) wasActive.Add(go);
            foreach (GameObject go in wasActive)
                foreach (MonoBehaviour mb in Behaviours(go)) Deactivate(mb);
            foreach (GameObject go in tree)
                foreach (MonoBehaviour mb in Behaviours(go))
                    if (mb.m_Awoken && Object.IsAlive(mb)) Send(mb, "OnDestroy");
            root.transform.m_Parent?.m_Children.Remove(root.transform);
            root.transform.m_Parent = null;
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                    if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); s_Behaviours.Remove(mb); }
                }
                go.m_Destroyed = true;
                s_Objects.Remove(go);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (c.gameObject.activeInHierarchy) Deactivate(mb);
                if (mb.m_Awoken) Send(mb, "OnDestroy");
                mb.StopAllCoroutines();
                s_Behaviours.Remove(mb);
            }
            c.gameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // ---------------------------------------------------------------- RectTransform

        /// <summary>AddComponent&lt;RectTransform&gt;: a plain Transform is replaced in place (same tree position and
        /// local values); an existing RectTransform is returned.</summary>
        internal static RectTransform MakeRectTransform(GameObject go)
        {
            if (go.transform is RectTransform existing) return existing;
            Transform old = go.transform;
            var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
            rt.gameObject = go;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent is not null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (Transform child in old.m_Children) { child.m_Parent = rt; rt.m_Children.Add(child); }
            old.m_Children.Clear();
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.transform = rt;
            old.m_Destroyed = true;
            return rt;
        }
    }
}
