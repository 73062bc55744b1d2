// Stand-in for UnityEngine.Transform and RectTransform: the parent/child tree with sibling order, Find by name or
// path, and positions/scales as plain values (world = parent's world position + parent's scale * local; rotation is
// stored but not applied). RectTransform keeps anchors, pivot and sizeDelta; its rect follows from the parent's rect.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        protected Transform() { }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent is not null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        /// <summary>A child by name, or a descendant by path "a/b/c" (inactive ones too).</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_Children)
                    if (c.gameObject.name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Moves this object under p (null = root), as the last child. With worldPositionStays the world position
        /// and scale are kept; otherwise the local values are.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            for (Transform a = p; a is not null; a = a.m_Parent)
                if (ReferenceEquals(a, this)) { Debug.LogError($"Cannot make '{name}' a child of its own descendant."); return; }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPos = position, worldScale = lossyScale;
            if (p is null) gameObject.m_SceneName = root.gameObject.m_SceneName;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            // Only world position and scale are restored and the local rotation stays as it was,
            // whereas Unity's SetParent with worldPositionStays also keeps the world rotation.
            if (worldPositionStays)
            {
                position = worldPos;
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            Engine.ActiveStateChanged(gameObject, wasActive);
        }

        /// <summary>
        /// Every root reports 0 here; Unity gives a root object its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => m_Parent is null ? 0 : m_Parent.m_Children.IndexOf(this);

        public void SetAsFirstSibling() => MoveSibling(0);

        public void SetAsLastSibling() => MoveSibling(int.MaxValue);

        private void MoveSibling(int index)
        {
            // On a root this returns without moving anything; Unity reorders a root among the
            // scene's root objects.
            if (m_Parent is null) return;
            List<Transform> list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Math.Min(index, list.Count), this);
        }

        /// <summary>Walks the children by index, as the engine does (so deferred Destroy during the walk is safe).</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < childCount; i++) yield return GetChild(i);
        }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }

        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }

        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent is null) return m_LocalScale;
                Vector3 p = m_Parent.lossyScale;
                return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            }
        }

        public Vector3 position
        {
            get => m_Parent is null ? m_LocalPosition : m_Parent.LocalToWorld(m_LocalPosition);
            set => m_LocalPosition = m_Parent is null ? value : m_Parent.WorldToLocal(value);
        }

        internal Vector3 LocalToWorld(Vector3 local)
        {
            Vector3 s = lossyScale, p = position;
            return new Vector3(p.x + s.x * local.x, p.y + s.y * local.y, p.z + s.z * local.z);
        }

        internal Vector3 WorldToLocal(Vector3 world)
        {
            Vector3 s = lossyScale, p = position;
            return new Vector3(Div(world.x - p.x, s.x), Div(world.y - p.y, s.y), Div(world.z - p.z, s.z));
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        private RectTransform() { }

        public Vector2 anchorMin { get => m_AnchorMin; set => SetKeepingAnchored(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => SetKeepingAnchored(() => m_AnchorMax = value); }
        public Vector2 pivot { get => m_Pivot; set => SetKeepingAnchored(() => m_Pivot = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        /// <summary>The position of the pivot relative to the anchor reference point in the parent's rect.</summary>
        public Vector2 anchoredPosition
        {
            get { Vector2 r = AnchorReference(); return new Vector2(m_LocalPosition.x - r.x, m_LocalPosition.y - r.y); }
            set { Vector2 r = AnchorReference(); m_LocalPosition = new Vector3(r.x + value.x, r.y + value.y, m_LocalPosition.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_SizeDelta = m_SizeDelta - d;
                anchoredPosition = anchoredPosition + Scale(d, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 d = value - offsetMax;
                m_SizeDelta = m_SizeDelta + d;
                anchoredPosition = anchoredPosition + Scale(d, m_Pivot);
            }
        }

        /// <summary>Local rectangle around the pivot: size = parent size * (anchorMax - anchorMin) + sizeDelta.</summary>
        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize();
                float w = ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        /// <summary>World corners: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = LocalToWorld(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = LocalToWorld(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = LocalToWorld(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = LocalToWorld(new Vector3(r.x + r.width, r.y, 0f));
        }

        private Vector2 ParentSize() => m_Parent is RectTransform p ? new Vector2(p.rect.width, p.rect.height) : Vector2.zero;

        private Vector2 AnchorReference()
        {
            if (!(m_Parent is RectTransform p)) return Vector2.zero;
            Rect pr = p.rect;
            return new Vector2(pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                               pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        private void SetKeepingAnchored(Action change)
        {
            Vector2 ap = anchoredPosition;
            change();
            anchoredPosition = ap;
        }

        private static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        internal void CopyRectFrom(RectTransform o)
        {
            m_AnchorMin = o.m_AnchorMin; m_AnchorMax = o.m_AnchorMax; m_SizeDelta = o.m_SizeDelta; m_Pivot = o.m_Pivot;
        }
    }
}
