// Stand-in for the engine's serializer as Instantiate and object creation use it: Instantiate clones a hierarchy,
// copies component fields (collections as new collections, [Serializable] objects as new objects) and points
// references into the original hierarchy at the clone's counterparts; new components and ScriptableObjects get
// the serializer's non-null defaults (empty string, array, list, [Serializable] object) for serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        private const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The stand-in's own bookkeeping lives in these types; their fields are never copied or filled.</summary>
        internal static bool IsEngineBase(Type t) =>
            t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
            t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ScriptableObject);

        internal static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) &&
            !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");

        internal static object New(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static IEnumerable<FieldInfo> InstanceFields(Type type)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields)) yield return f;
        }

        /// <summary>Serialized fields (public or [SerializeField], not [NonSerialized]/readonly) left null get the
        /// values the engine's serializer gives them.</summary>
        internal static void FillDefaults(object o, int depth = 0)
        {
            foreach (FieldInfo f in InstanceFields(o.GetType()))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                if (f.GetValue(o) != null) continue;
                Type ft = f.FieldType;
                object v = null;
                if (ft == typeof(string)) v = "";
                else if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                else if (depth < 7 && IsSerializableClass(ft) && !ft.ContainsGenericParameters)
                {
                    v = New(ft);
                    FillDefaults(v, depth + 1);
                }
                if (v != null) f.SetValue(o, v);
            }
        }
    }

    internal static class Cloner
    {
        private static readonly Dictionary<Type, bool> s_HasRefs = new Dictionary<Type, bool>();

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            switch (original)
            {
                case GameObject go:
                    return (T)(object)CloneHierarchy(go, parent, map);
                case Component c:
                    CloneHierarchy(c.gameObject, parent, map);
                    return (T)map[c];
                default:
                    var copy = (Object)Serializer.New(original.GetType());
                    map[original] = copy;
                    CopyFields(original, copy, map);
                    copy.name = original.name + "(Clone)";
                    if (copy is ScriptableObject) { Engine.Send(copy, "Awake"); Engine.Send(copy, "OnEnable"); }
                    return (T)copy;
            }
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var pairs = new List<(Component from, Component to)>();

            GameObject CloneObject(GameObject src, Transform newParent)
            {
                var go = new GameObject(src.name, src.transform.GetType()) { m_ActiveSelf = src.m_ActiveSelf };
                Transform st = src.transform, dt = go.transform;
                map[src] = go;
                map[st] = dt;
                dt.m_LocalPosition = st.m_LocalPosition;
                dt.m_LocalRotation = st.m_LocalRotation;
                dt.m_LocalScale = st.m_LocalScale;
                if (st is RectTransform srt) ((RectTransform)dt).CopyRectFrom(srt);
                if (newParent is not null) { dt.m_Parent = newParent; newParent.m_Children.Add(dt); }
                foreach (Component c in src.m_Components)
                {
                    if (c is Transform) continue;
                    var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.gameObject = go;
                    go.m_Components.Add(copy);
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
                foreach (Transform child in st.m_Children.ToArray()) CloneObject(child.gameObject, dt);
                return go;
            }

            GameObject root = CloneObject(original, null);
            root.name = original.name + "(Clone)";
            foreach ((Component from, Component to) in pairs)
            {
                CopyFields(from, to, map);
                if (from is Behaviour fb) ((Behaviour)to).m_Enabled = fb.m_Enabled;
            }
            if (parent is not null)
            {
                root.transform.m_Parent = parent;
                parent.m_Children.Add(root.transform);
            }
            var behaviours = new List<MonoBehaviour>();
            foreach ((Component _, Component to) in pairs)
                if (to is MonoBehaviour mb) behaviours.Add(mb);
            Engine.ClonedObjectsReady(root, behaviours);
            return root;
        }

        /// <summary>Copies every instance field (private and inherited too) except delegates (event subscribers) and
        /// [NonSerialized] ones, which keep the new object's own values.</summary>
        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Serializer.InstanceFields(src.GetType()))
            {
                // Unlike Unity's Instantiate, which copies only serialized fields, this also
                // copies private fields that lack [SerializeField], and readonly fields, so such
                // state carries over to the clone.
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                if (TryCopy(f.GetValue(src), map, out object copy)) f.SetValue(dst, copy);
            }
        }

        /// <summary>The value the clone gets; false when the clone keeps its own (a non-serializable object such as a
        /// running Coroutine or a delegate, which the engine would not copy).</summary>
        private static bool TryCopy(object v, Dictionary<object, object> map, out object copy)
        {
            copy = v;
            if (v == null) return true;
            if (v is Object uo) { if (map.TryGetValue(uo, out object m)) copy = m; return true; }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return true;
            if (v is Delegate) return false;
            // A value that was already copied maps to that same copy, so two fields sharing one
            // [Serializable] object still share one in the clone; Unity's serializer stores such
            // objects by value and gives each field its own copy.
            if (map.TryGetValue(v, out object seen)) { copy = seen; return true; }
            if (t.IsValueType)
            {
                if (!HasReferences(t)) return true;
                object box = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, box, map);
                copy = box;
                return true;
            }
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var a = (Array)v;
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(Element(a.GetValue(i), map), i);
                copy = na;
                return true;
            }
            if (t.IsGenericType)
            {
                Type def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var nl = (IList)Activator.CreateInstance(t);
                    map[v] = nl;
                    foreach (object e in (IList)v) nl.Add(Element(e, map));
                    copy = nl;
                    return true;
                }
                // Dictionary and HashSet contents are copied here, although Unity's serializer
                // serializes neither type, so a clone made by Unity would not receive these
                // entries.
                if (def == typeof(Dictionary<,>))
                {
                    var nd = (IDictionary)Activator.CreateInstance(t);
                    map[v] = nd;
                    foreach (DictionaryEntry e in (IDictionary)v) nd[Element(e.Key, map)] = Element(e.Value, map);
                    copy = nd;
                    return true;
                }
                if (def == typeof(HashSet<>))
                {
                    object ns = Activator.CreateInstance(t);
                    map[v] = ns;
                    MethodInfo add = t.GetMethod("Add");
                    foreach (object e in (IEnumerable)v) add.Invoke(ns, new[] { Element(e, map) });
                    copy = ns;
                    return true;
                }
            }
            if (Serializer.IsSerializableClass(t))
            {
                object c = Serializer.New(t);
                map[v] = c;
                CopyFields(v, c, map);
                copy = c;
                return true;
            }
            return false;
        }

        private static object Element(object e, Dictionary<object, object> map) => TryCopy(e, map, out object c) ? c : e;

        private static bool HasReferences(Type t)
        {
            if (!s_HasRefs.TryGetValue(t, out bool has))
            {
                MethodInfo m = typeof(RuntimeHelpers).GetMethod(nameof(RuntimeHelpers.IsReferenceOrContainsReferences)).MakeGenericMethod(t);
                s_HasRefs[t] = has = (bool)m.Invoke(null, null);
            }
            return has;
        }
    }
}
