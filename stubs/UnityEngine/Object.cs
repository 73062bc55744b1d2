// Stand-in for UnityEngine.Object: names, "fake null" for destroyed objects, Destroy, Instantiate, Find*, DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private static int s_NextId;
        private readonly int m_InstanceId = ++s_NextId;
        private string m_Name = "";

        /// <summary>Set once the object has really been destroyed; from then on it compares equal to null.</summary>
        internal bool m_Destroyed;

        /// <summary>A component's name is its GameObject's name.</summary>
        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : m_Name;
            set { if (this is Component c && c.gameObject is not null) c.gameObject.name = value; else m_Name = value ?? ""; }
        }

        internal static bool IsAlive(Object o) => o is not null && !o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x), yNull = !IsAlive(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && !IsAlive(this);

        public override int GetHashCode() => m_InstanceId;

        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";

        /// <summary>Destroys a GameObject (with its children) or a component at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.DestroyLater(obj);

        /// <summary>Destroys at once (OnDisable/OnDestroy run now).</summary>
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null);

        /// <summary>Clones under parent, keeping the original's local position/scale (Unity's worldPositionStays = false).</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent);

        /// <summary>Components (or GameObjects) of type T on active GameObjects, in creation order.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) { found.Add(g); continue; }
                foreach (Component c in go.m_Components)
                    if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            T[] all = FindObjectsByType<T>(FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>Keeps a root object (and its children) alive across SceneManager.LoadScene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(go)) return;
            if (go.transform.parent is not null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_SceneName = SceneManagement.SceneManager.DontDestroyOnLoadSceneName;
        }
    }
}
