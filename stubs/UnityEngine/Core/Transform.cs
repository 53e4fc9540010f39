// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform): the scene hierarchy with local and world
// position, rotation and scale (world values computed through the parents), and RectTransform's anchors held as state.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;

        protected internal Transform() { }

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }

        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
        internal virtual void SetLocalPosition(Vector3 v) => m_LocalPosition = v;

        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.normalized; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_Parent is null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent is null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Matrix4x4 localToWorldMatrix => m_Parent is null ? LocalMatrix : m_Parent.localToWorldMatrix * LocalMatrix;
        public Matrix4x4 worldToLocalMatrix => Matrix4x4.Inverse(localToWorldMatrix);
        private Matrix4x4 LocalMatrix => Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { this.localPosition = localPosition; this.localRotation = localRotation; }
        public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation) { position = this.position; rotation = this.rotation; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent is null ? v : m_Parent.TransformPoint(v);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = m_Parent is null ? p : m_Parent.InverseTransformPoint(p);
            return Vector3.Scale(Inv(m_LocalScale), Quaternion.Inverse(m_LocalRotation) * (v - localPosition));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        private static Vector3 Inv(Vector3 s) => new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);

        public void Translate(Vector3 translation) => position += TransformDirection(translation);
        public void Rotate(Vector3 eulers) => localRotation = m_LocalRotation * Quaternion.Euler(eulers);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot set the parent: it is a child of this transform", this); return; }
            var pos = position; var rot = rotation; var scale = lossyScale;
            bool was = m_GameObject.activeInHierarchy;
            var old = m_Parent;
            SetParentSilently(p);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                localScale = p is null ? scale : Vector3.Scale(scale, Inv(p.lossyScale));
            }
            // Only the old and new parents get OnTransformChildrenChanged; Unity also sends
            // OnTransformParentChanged to the moved transform and its descendants, which this stub
            // never does.
            old?.ChildrenChanged(); p?.ChildrenChanged();
            GameObject.RefreshActivation(m_GameObject, was);
        }

        internal void SetParentSilently(Transform p)
        {
            int scene = root.m_GameObject.m_SceneHandle;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            if (p is null) m_GameObject.m_SceneHandle = scene;
            else p.m_Children.Add(this);
        }

        internal void ChildrenChanged()
        {
            if (m_Destroyed) return;
            foreach (var c in m_GameObject.m_Components.ToArray()) if (c is MonoBehaviour) c.SendMessageInternal("OnTransformChildrenChanged");
        }

        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (ReferenceEquals(t, p)) return true; return false; }

        private List<Transform> Siblings => m_Parent?.m_Children;
        public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? SceneManager.RootIndex(m_GameObject);
        public void SetSiblingIndex(int index)
        {
            // Root transforms are left in place here, with no reorder and no message; in Unity,
            // SetSiblingIndex also reorders root objects within their scene.
            var s = Siblings; if (s is null) return;
            s.Remove(this); s.Insert(Mathf.Clamp(index, 0, s.Count), this);
            m_Parent.ChildrenChanged();
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.m_Parent; if (t is null) return null; continue; }
                t = t.m_Children.Find(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100, 100), m_Pivot = new Vector2(0.5f, 0.5f);

        private Vector2 ParentSize => m_Parent is RectTransform p ? p.rect.size : Vector2.zero;
        private Vector2 AnchorReference
        {
            get
            {
                if (!(m_Parent is RectTransform p)) return Vector2.zero;
                var r = p.rect;
                return r.min + Vector2.Scale(r.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot));
            }
        }

        internal override Vector3 GetLocalPosition() { var a = AnchorReference + m_AnchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
        internal override void SetLocalPosition(Vector3 v) { m_AnchoredPosition = (Vector2)v - AnchorReference; m_LocalPosition.z = v.z; }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentSize, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-Vector2.Scale(m_Pivot, size), size);
            }
        }
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z); set { m_AnchoredPosition = value; m_LocalPosition.z = value.z; } }
        /// <summary>
        /// These setters only store values; Unity also calls OnRectTransformDimensionsChange when
        /// the rect changes, which never happens in this stub.
        /// </summary>
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set { var o = value - offsetMin; m_SizeDelta -= o; m_AnchoredPosition += Vector2.Scale(o, Vector2.one - m_Pivot); }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set { var o = value - offsetMax; m_SizeDelta += o; m_AnchoredPosition += Vector2.Scale(o, m_Pivot); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis; var s = m_SizeDelta;
            s[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = s;
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            // A null array or one shorter than four throws here; Unity logs an error and returns
            // instead.
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
