// Stand-in for Unity UI layout (LayoutGroup family, LayoutElement, LayoutUtility, LayoutRebuilder, CanvasScaler, GraphicRaycaster): layout inputs kept as data; a forced rebuild runs the layout controllers.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        Vector2 m_TotalMinSize, m_TotalPreferredSize, m_TotalFlexibleSize;

        public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }
        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => m_RectChildren;

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                var rect = rectTransform.GetChild(i) as RectTransform;
                // Children are kept if active; unlike Unity, no child is left out for ignoring
                // layout.
                if (rect != null && rect.gameObject.activeInHierarchy) m_RectChildren.Add(rect);
            }
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth => GetTotalMinSize(0);
        public virtual float preferredWidth => GetTotalPreferredSize(0);
        public virtual float flexibleWidth => GetTotalFlexibleSize(0);
        public virtual float minHeight => GetTotalMinSize(1);
        public virtual float preferredHeight => GetTotalPreferredSize(1);
        public virtual float flexibleHeight => GetTotalFlexibleSize(1);
        public virtual int layoutPriority => 0;

        protected float GetTotalMinSize(int axis) => axis == 0 ? m_TotalMinSize.x : m_TotalMinSize.y;
        protected float GetTotalPreferredSize(int axis) => axis == 0 ? m_TotalPreferredSize.x : m_TotalPreferredSize.y;
        protected float GetTotalFlexibleSize(int axis) => axis == 0 ? m_TotalFlexibleSize.x : m_TotalFlexibleSize.y;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            if (axis == 0) { m_TotalMinSize.x = totalMin; m_TotalPreferredSize.x = totalPreferred; m_TotalFlexibleSize.x = totalFlexible; }
            else { m_TotalMinSize.y = totalMin; m_TotalPreferredSize.y = totalPreferred; m_TotalFlexibleSize.y = totalFlexible; }
        }

        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float availableSpace = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
            return (axis == 0 ? padding.left : padding.top) + (availableSpace - requiredSpace) * GetAlignmentOnAxis(axis);
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) => SetChildAlongAxis(rect, axis, pos, axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y);

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            Vector2 anchorMin = rect.anchorMin, anchorMax = rect.anchorMax, sizeDelta = rect.sizeDelta, anchored = rect.anchoredPosition;
            if (axis == 0)
            {
                anchorMin.x = anchorMax.x = 0f; sizeDelta.x = size;
                anchored.x = pos + size * rect.pivot.x;
            }
            else
            {
                anchorMin.y = anchorMax.y = 1f; sizeDelta.y = size;
                anchored.y = -pos - size * (1f - rect.pivot.y);
            }
            rect.anchorMin = anchorMin; rect.anchorMax = anchorMax; rect.sizeDelta = sizeDelta; rect.anchoredPosition = anchored;
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            // Unlike Unity's SetProperty, a change here requests no layout rebuild.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
            currentValue = newValue;
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount }

        [SerializeField] protected Constraint m_Constraint;
        [SerializeField] protected int m_ConstraintCount = 2;
        public Constraint constraint { get => m_Constraint; set => SetProperty(ref m_Constraint, value); }
        public int constraintCount { get => m_ConstraintCount; set => SetProperty(ref m_ConstraintCount, Math.Max(1, value)); }

        /// <summary>
        /// The grid's passes are empty in this stub, so children are never sized or placed; Unity's
        /// grid puts each child into a cell by cell size, spacing and constraint.
        /// </summary>
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => m_MinWidth;
        public virtual float minHeight => m_MinHeight;
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth => m_FlexibleWidth;
        public virtual float flexibleHeight => m_FlexibleHeight;
        public virtual int layoutPriority => m_LayoutPriority;
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetLayoutProperty(rect, e => e.minWidth, 0) : GetLayoutProperty(rect, e => e.minHeight, 0);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0
            ? Mathf.Max(GetMinSize(rect, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0))
            : Mathf.Max(GetMinSize(rect, 1), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetLayoutProperty(rect, e => e.flexibleWidth, 0) : GetLayoutProperty(rect, e => e.flexibleHeight, 0);

        static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                float prop = property(e);
                if (prop < 0) continue;
                if (e.layoutPriority > maxPriority) { min = prop; maxPriority = e.layoutPriority; }
                else if (e.layoutPriority == maxPriority && prop > min) min = prop;
            }
            return min;
        }
    }

    public class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here; Unity queues the layout for rebuild at the next canvas update.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Walk(layoutRoot, (ILayoutElement e) => e.CalculateLayoutInputHorizontal(), true);
            Walk(layoutRoot, (ILayoutController c) => c.SetLayoutHorizontal(), false);
            Walk(layoutRoot, (ILayoutElement e) => e.CalculateLayoutInputVertical(), true);
            Walk(layoutRoot, (ILayoutController c) => c.SetLayoutVertical(), false);
        }

        /// <summary>
        /// Every active descendant is visited; Unity's rebuild only descends through objects that
        /// carry layout components, and in the control passes calls self-controllers before layout
        /// groups.
        /// </summary>
        static void Walk<T>(Transform t, Action<T> action, bool childrenFirst)
        {
            if (!t.gameObject.activeInHierarchy) return;
            if (childrenFirst) for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), action, true);
            foreach (var c in t.GetComponents<Component>())
                if (c is T x && (!(c is Behaviour b) || b.isActiveAndEnabled)) action(x);
            if (!childrenFirst) for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), action, false);
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Always null here; Unity gives the canvas's world camera, or null for a screen-space
        /// overlay canvas.
        /// </summary>
        public override Camera eventCamera => null;
        /// <summary>
        /// Adds no results in this stub; Unity appends each graphic hit under the pointer.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}
