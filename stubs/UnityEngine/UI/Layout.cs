/*
 * Stand-in for Unity's UI layout: LayoutElement, the vertical layout group,
 * ContentSizeFitter and LayoutRebuilder. A layout pass first gathers minimum, preferred and
 * flexible sizes from the leaves up, then sets sizes and positions from the root down, width
 * before height, as Unity does; the canvas update runs it for every layout root each frame.
 */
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
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }

    internal static class LayoutUtility
    {
        static bool Enabled(object c) { return !(c is Behaviour b) || b.isActiveAndEnabled; }

        /// <summary>The value of the highest-priority element that gives one (not negative); the largest among equals.</summary>
        public static float GetLayoutProperty(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            float value = defaultValue;
            int priority = int.MinValue;
            if (rect == null) return 0;
            foreach (ILayoutElement e in rect.GetComponents<ILayoutElement>())
            {
                if (!Enabled(e) || e.layoutPriority < priority) continue;
                float v = property(e);
                if (v < 0) continue;
                if (e.layoutPriority > priority) { value = v; priority = e.layoutPriority; }
                else if (v > value) value = v;
            }
            return value;
        }

        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetLayoutProperty(rect, e => e.minWidth, 0) : GetLayoutProperty(rect, e => e.minHeight, 0); }
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return axis == 0 ? Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0))
                : Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        }
        public static float GetFlexibleSize(RectTransform rect, int axis) { return axis == 0 ? GetLayoutProperty(rect, e => e.flexibleWidth, 0) : GetLayoutProperty(rect, e => e.flexibleHeight, 0); }
    }

    /// <summary>Gives its rect a preferred and a flexible height for the layout group above it (-1: none).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        float m_PreferredHeight = -1, m_FlexibleHeight = -1;
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; SetDirty(); } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; SetDirty(); } }
        /// <summary>
        /// Minimum height and all width values are fixed at -1 with no setters in this stub, and
        /// the priority is fixed at 1. In Unity these are settable fields that default to -1 and 1,
        /// and the component also has an ignoreLayout flag.
        /// </summary>
        public virtual float minWidth { get { return -1; } }
        public virtual float minHeight { get { return -1; } }
        public virtual float preferredWidth { get { return -1; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual int layoutPriority { get { return 1; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        void SetDirty() { LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        readonly Vector2[] totals = new Vector2[3];
        protected readonly List<RectTransform> rectChildren = new List<RectTransform>();

        /// <summary>
        /// Unity's layout group constructor registers nothing. In this stub every group is added to
        /// a static list, and RebuildAll walks that list each frame.
        /// </summary>
        protected LayoutGroup() { LayoutRebuilder.groups.Add(this); }

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void CalculateLayoutInputHorizontal()
        {
            rectChildren.Clear();
            // Unity also leaves out children whose ILayoutIgnorer reports ignoreLayout. This stub
            // takes every active RectTransform child.
            foreach (Transform t in rectTransform)
                if (t is RectTransform rt && t.gameObject.activeInHierarchy) rectChildren.Add(rt);
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        public virtual float minWidth { get { return totals[0].x; } }
        public virtual float preferredWidth { get { return totals[1].x; } }
        public virtual float flexibleWidth { get { return totals[2].x; } }
        public virtual float minHeight { get { return totals[0].y; } }
        public virtual float preferredHeight { get { return totals[1].y; } }
        public virtual float flexibleHeight { get { return totals[2].y; } }
        public virtual int layoutPriority { get { return 0; } }

        protected float GetTotalMinSize(int axis) { return totals[0][axis]; }
        protected float GetTotalPreferredSize(int axis) { return totals[1][axis]; }
        protected float GetTotalFlexibleSize(int axis) { return totals[2][axis]; }
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            totals[0][axis] = totalMin; totals[1][axis] = totalPreferred; totals[2][axis] = totalFlexible;
        }

        // Children are placed from the parent's left and top edges (upper-left alignment, no padding).
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos) { SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]); }
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }

        protected void SetDirty() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        protected override void OnEnable() { SetDirty(); }
        protected override void OnDisable() { SetDirty(); }
        protected override void OnRectTransformDimensionsChange() { SetDirty(); }
        protected virtual void OnTransformChildrenChanged() { SetDirty(); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        float m_Spacing;
        bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true, m_ChildControlWidth = true, m_ChildControlHeight = true;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; SetDirty(); } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; SetDirty(); } }
        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; SetDirty(); } }
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; SetDirty(); } }

        void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize) { min = preferred = child.sizeDelta[axis]; flexible = 0; }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            if (childForceExpand) flexible = Mathf.Max(flexible, 1);
        }

        /// <summary>Totals of the children's sizes: summed along the group's direction (with spacing), the largest across it.</summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight, expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float totalMin = 0, totalPreferred = 0, totalFlexible = 0;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            foreach (RectTransform child in rectChildren)
            {
                float min, preferred, flexible;
                GetChildSizes(child, axis, control, expand, out min, out preferred, out flexible);
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min, totalMin);
                    totalPreferred = Mathf.Max(preferred, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + m_Spacing;
                    totalPreferred += preferred + m_Spacing;
                    totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && rectChildren.Count > 0) { totalMin -= m_Spacing; totalPreferred -= m_Spacing; }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        /// <summary>Places the children one after another along the direction, sharing spare room by flexibility, and sizes them across it.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight, expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            if (alongOtherAxis)
            {
                foreach (RectTransform child in rectChildren)
                {
                    float min, preferred, flexible;
                    GetChildSizes(child, axis, control, expand, out min, out preferred, out flexible);
                    if (control) SetChildAlongAxis(child, axis, 0, Mathf.Clamp(size, min, flexible > 0 ? size : preferred));
                    else SetChildAlongAxis(child, axis, 0);
                }
                return;
            }
            float pos = 0, multiplier = 0;
            float surplus = size - GetTotalPreferredSize(axis);
            if (surplus > 0 && GetTotalFlexibleSize(axis) > 0) multiplier = surplus / GetTotalFlexibleSize(axis);
            float lerp = 0;
            if (GetTotalMinSize(axis) != GetTotalPreferredSize(axis)) lerp = Mathf.Clamp01((size - GetTotalMinSize(axis)) / (GetTotalPreferredSize(axis) - GetTotalMinSize(axis)));
            foreach (RectTransform child in rectChildren)
            {
                float min, preferred, flexible;
                GetChildSizes(child, axis, control, expand, out min, out preferred, out flexible);
                float childSize = Mathf.Lerp(min, preferred, lerp) + flexible * multiplier;
                if (control) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos);
                pos += childSize + m_Spacing;
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { base.CalculateLayoutInputHorizontal(); CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    /// <summary>Sizes its own rect's height to its minimum or preferred height (the only fit the game asks for).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        FitMode m_VerticalFit;
        /// <summary>
        /// As with layout groups, the fitter adds itself to a static list for RebuildAll here,
        /// which Unity's constructor does not do.
        /// </summary>
        public ContentSizeFitter() { LayoutRebuilder.fitters.Add(this); }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; SetDirty(); } }
        RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>
        /// Empty in this stub, so widths are never fitted. Unity's fitter also has a horizontalFit
        /// that sizes the width the same way the vertical fit sizes the height.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical()
        {
            if (m_VerticalFit == FitMode.Unconstrained) return;
            float size = m_VerticalFit == FitMode.MinSize ? LayoutUtility.GetMinSize(rectTransform, 1) : LayoutUtility.GetPreferredSize(rectTransform, 1);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        }
        void SetDirty() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        protected override void OnEnable() { SetDirty(); }
    }

    public class LayoutRebuilder
    {
        internal static readonly List<LayoutGroup> groups = new List<LayoutGroup>();
        internal static readonly List<ContentSizeFitter> fitters = new List<ContentSizeFitter>();
        static readonly List<RectTransform> pending = new List<RectTransform>();

        static bool Has<T>(Transform t) where T : class
        {
            foreach (T c in t.GetComponents<T>()) if (!(c is Behaviour b) || b.isActiveAndEnabled) return true;
            return false;
        }

        // The topmost rect up the parents that layout groups still control.
        static RectTransform Root(RectTransform rect)
        {
            RectTransform root = rect;
            while (root.parent is RectTransform p && Has<ILayoutGroup>(p)) root = p;
            return root;
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            // Unity returns without queuing when the rect has no active layout group above it and
            // carries no active layout controller itself. This stub queues the root of any
            // non-null rect.
            RectTransform root = Root(rect);
            if (!pending.Contains(root)) pending.Add(root);
        }

        /// <summary>Widths first: sizes gathered from the leaves up, then set from the root down; then the same for heights.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null || !layoutRoot.gameObject.activeInHierarchy) return;
            Calculate(layoutRoot, 0); Control(layoutRoot, 0);
            Calculate(layoutRoot, 1); Control(layoutRoot, 1);
        }

        static void Calculate(RectTransform rect, int axis)
        {
            if (!rect.gameObject.activeInHierarchy) return;
            if (Has<ILayoutGroup>(rect))
                foreach (Transform child in rect)
                    if (child is RectTransform r) Calculate(r, axis);
            foreach (ILayoutElement e in rect.GetComponents<ILayoutElement>())
                if (!(e is Behaviour b) || b.isActiveAndEnabled)
                {
                    if (axis == 0) e.CalculateLayoutInputHorizontal(); else e.CalculateLayoutInputVertical();
                }
        }

        static void Control(RectTransform rect, int axis)
        {
            if (!rect.gameObject.activeInHierarchy) return;
            var controllers = new List<ILayoutController>();
            foreach (ILayoutController c in rect.GetComponents<ILayoutController>())
                if (!(c is Behaviour b) || b.isActiveAndEnabled) controllers.Add(c);
            if (controllers.Count == 0) return;
            controllers.Sort((a, b) => (b is ILayoutSelfController).CompareTo(a is ILayoutSelfController));
            foreach (ILayoutController c in controllers)
                if (axis == 0) c.SetLayoutHorizontal(); else c.SetLayoutVertical();
            foreach (Transform child in rect)
                if (child is RectTransform r) Control(r, axis);
        }

        // The canvas update: every marked root and every active group's and fitter's root.
        internal static void RebuildAll()
        {
            groups.RemoveAll(g => g == null);
            fitters.RemoveAll(f => f == null);
            // Unity's canvas update rebuilds only the roots that were marked dirty. This stub also
            // marks the root of every active group and fitter each frame, so those layouts are
            // recomputed even when nothing changed.
            foreach (LayoutGroup g in groups) if (g.isActiveAndEnabled) MarkLayoutForRebuild(g.transform as RectTransform);
            foreach (ContentSizeFitter f in fitters) if (f.isActiveAndEnabled) MarkLayoutForRebuild(f.transform as RectTransform);
            RectTransform[] roots = pending.ToArray();
            pending.Clear();
            foreach (RectTransform root in roots)
                if (root != null)
                {
                    try { ForceRebuildLayoutImmediate(root); }
                    catch (System.Exception e) { Debug.LogException(e); }
                }
        }
    }
}
