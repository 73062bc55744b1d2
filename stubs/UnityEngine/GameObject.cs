// Stand-in for UnityEngine.GameObject (no renderer): a named object holding components, with active state,
// AddComponent (Awake at once when active, [RequireComponent] honoured), GetComponent*(InChildren/InParent) and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal string m_SceneName;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, typeof(Transform)) { }

        internal GameObject(string name, Type transformType)
        {
            this.name = name;
            m_SceneName = SceneManagement.SceneManager.SceneForNewObjects;
            var t = (Transform)Activator.CreateInstance(transformType, true);
            t.gameObject = this;
            m_Components.Add(t);
            transform = t;
            Engine.Register(this);
        }

        public Transform transform { get; internal set; }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => m_ActiveSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Activating runs Awake (first time) and OnEnable down the newly active hierarchy; deactivating runs
        /// OnDisable and stops the coroutines there.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.ActiveStateChanged(this, was);
        }

        /// <summary>The scene of the object's root.</summary>
        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.m_SceneName);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) ? Engine.MakeRectTransform(this) : transform;
            // Only the first type of each RequireComponent attribute is added here, while Unity
            // also adds the second and third types that the attribute can name.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) is null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(c);
            c.gameObject = this;
            m_Components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t) return t;
            return default;
        }

        /// <summary>Depth-first over this object and its children; only active objects unless includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (GameObject go in Engine.Subtree(this))
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                T t = go.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.Subtree(this))
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform p = transform; p is not null; p = p.parent)
            {
                if (!includeInactive && !p.gameObject.activeInHierarchy) continue;
                T t = p.gameObject.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }

        /// <summary>An active object by name, or by path ("A/B/C": an object A anywhere, then its child B, then C;
        /// a leading '/' means A is a root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rootOnly = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split('/');
            string rest = string.Join("/", parts, 1, parts.Length - 1);
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (go.name != parts[0] || !go.activeInHierarchy) continue;
                if (rootOnly && go.transform.parent is not null) continue;
                Transform hit = parts.Length == 1 ? go.transform : go.transform.Find(rest);
                if (hit is not null && hit.gameObject.activeInHierarchy) return hit.gameObject;
            }
            return null;
        }
    }
}
