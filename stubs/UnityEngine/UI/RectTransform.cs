/*
 * Stand-in for Unity's RectTransform, RectTransformUtility, Canvas, CanvasRenderer and the text
 * types (Font, TextGenerator, TextGenerationSettings and their enums). A RectTransform keeps its
 * anchors, pivot, sizeDelta and anchoredPosition, and sets its local position from them and its
 * parent's rect; the rect of a root overlay canvas is the screen divided by the scale factor.
 * Nothing is drawn: TextGenerator measures text by estimated character widths.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        Vector2 m_AnchorMin = new Vector2(.5f, .5f), m_AnchorMax = new Vector2(.5f, .5f), m_AnchoredPosition, m_SizeDelta = new Vector2(100, 100), m_Pivot = new Vector2(.5f, .5f);
        Vector2 lastSize = new Vector2(float.NaN, float.NaN);
        Vector3 lastLocal;
        Transform lastParent;
        bool applying;

        RectTransform() { }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; Apply(false); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; Apply(false); } }
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; Apply(false); } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; Apply(false); } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; Apply(true); } }
        public Vector2 offsetMin
        {
            get { return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set { Vector2 d = value - offsetMin; m_SizeDelta -= d; m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot); Apply(false); }
        }
        public Vector2 offsetMax
        {
            get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set { Vector2 d = value - offsetMax; m_SizeDelta += d; m_AnchoredPosition += Vector2.Scale(d, m_Pivot); Apply(false); }
        }

        Rect ParentRect { get { RectTransform p = parent as RectTransform; return p == null ? new Rect(0, 0, 0, 0) : p.rect; } }

        public Rect rect { get { Canvas.RefreshRoot(this); return FittedRect; } }

        // The rect once the root canvas is fitted: the parents' rects are read without fitting again.
        Rect FittedRect
        {
            get
            {
                RectTransform parentRect = parent as RectTransform;
                Rect p = parentRect == null ? new Rect(0, 0, 0, 0) : parentRect.FittedRect;
                Vector2 size = Vector2.Scale(p.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>
        /// An array shorter than four elements throws here; Unity logs an error and returns without
        /// filling the array.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 d = m_SizeDelta;
            d[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = d;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1 : 0;
            m_AnchorMin[i] = anchor; m_AnchorMax[i] = anchor;
            m_SizeDelta[i] = size;
            m_AnchoredPosition[i] = end ? -inset - size * (1 - m_Pivot[i]) : inset + size * m_Pivot[i];
            Apply(false);
        }

        // The parent-space point the anchoredPosition is measured from.
        Vector2 Reference()
        {
            Rect p = ParentRect;
            Vector2 anchor = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
            return p.min + Vector2.Scale(p.size, anchor);
        }

        // Sets the local position from the rect values, then moves or resizes the children that follow.
        void Apply(bool moved)
        {
            Vector2 p = Reference() + m_AnchoredPosition;
            Vector3 lp = localPosition;
            if (lp.x != p.x || lp.y != p.y) { applying = true; localPosition = new Vector3(p.x, p.y, lp.z); applying = false; }
            lastLocal = localPosition;
            lastParent = parent;
            Resized(moved);
        }

        void Resized(bool moved)
        {
            Vector2 size = rect.size;
            if (!moved && size == lastSize) return;
            bool notify = size != lastSize;
            lastSize = size;
            foreach (Transform child in children.ToArray())
                if (child is RectTransform r) r.Apply(false);
            if (notify) Engine.Broadcast(gameObject, "OnRectTransformDimensionsChange");
        }

        // A set local position moves the anchoredPosition; a new parent keeps it unless the world position was kept.
        internal override void Changed()
        {
            if (applying) return;
            if (localPosition != lastLocal || parent != lastParent)
            {
                if (localPosition != lastLocal) m_AnchoredPosition = (Vector2)localPosition - Reference();
                Apply(false);
            }
        }

        internal override void TakeOver(Transform old)
        {
            base.TakeOver(old);
            m_AnchoredPosition = (Vector2)localPosition - Reference();
            Apply(false);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Where the screen point meets the rect's plane, in the rect's local space; overlay canvases take a null camera.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Canvas.RefreshRoot(rect);
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -1000f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float distance;
            worldPoint = Vector3.zero;
            if (!plane.Raycast(ray, out distance)) return false;
            worldPoint = ray.GetPoint(distance);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        static readonly List<Canvas> all = new List<Canvas>();
        float m_ScaleFactor = 1f;
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder;
        public bool pixelPerfect;

        // Unity rebuilds its canvases each frame after LateUpdate.
        static Canvas() { EngineHost.BeforeRender += ForceUpdateCanvases; }
        public Canvas() { all.Add(this); }

        public bool isRootCanvas { get { Transform p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) { Canvas c = t.GetComponent<Canvas>(); if (c != null) root = c; }
                return root;
            }
        }
        public float scaleFactor
        {
            get { return isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor; }
            set { m_ScaleFactor = value; Fit(); }
        }

        // A root overlay canvas covers the screen: its rect is the screen size divided by the scale factor.
        void Fit()
        {
            if (!isRootCanvas || renderMode != RenderMode.ScreenSpaceOverlay || !(transform is RectTransform rt)) return;
            float s = m_ScaleFactor;
            Vector2 size = new Vector2(Screen.width / s, Screen.height / s), center = new Vector2(Screen.width * .5f, Screen.height * .5f);
            if (rt.sizeDelta != size || rt.anchoredPosition != center || rt.localScale != new Vector3(s, s, s) || rt.anchorMin != Vector2.zero || rt.anchorMax != Vector2.zero)
            {
                rt.anchorMin = rt.anchorMax = Vector2.zero;
                rt.pivot = new Vector2(.5f, .5f);
                rt.localScale = new Vector3(s, s, s);
                rt.localRotation = Quaternion.identity;
                rt.sizeDelta = size;
                rt.anchoredPosition = center;
            }
        }

        static bool fitting;
        internal static void RefreshRoot(RectTransform t)
        {
            if (fitting) return;
            fitting = true;
            try
            {
                Transform top = t;
                while (top.parent != null) top = top.parent;
                Canvas c = top.GetComponent<Canvas>();
                if (c != null) c.Fit();
            }
            finally { fitting = false; }
        }

        /// <summary>Fits the root canvases to the screen, runs the pending layout and rebuilds changed graphics.</summary>
        public static void ForceUpdateCanvases()
        {
            all.RemoveAll(c => c == null);
            foreach (Canvas c in all.ToArray()) c.Fit();
            LayoutRebuilder.RebuildAll();
            Graphic.RebuildDirty();
        }
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object { }

    public struct TextGenerationSettings
    {
        public int fontSize;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public bool resizeTextForBestFit;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public bool generateOutOfBounds;
    }

    /// <summary>
    /// Measures text without a font file: a character is half the font size wide (bold 0.55), a line
    /// 1.15 font sizes high, and words wrap at the extents' width. Results are in
    /// pixels, i.e. units times settings.scaleFactor, as Unity's generator gives them.
    /// </summary>
    public sealed class TextGenerator
    {
        static readonly Regex Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

        internal static float CharWidth(TextGenerationSettings s) { return s.fontSize * (s.fontStyle == FontStyle.Bold || s.fontStyle == FontStyle.BoldAndItalic ? .55f : .5f); }

        internal static List<string> Lines(string text, TextGenerationSettings s)
        {
            string plain = s.richText ? Tags.Replace(text ?? "", "") : text ?? "";
            float cw = Mathf.Max(.01f, CharWidth(s));
            int limit = s.horizontalOverflow == HorizontalWrapMode.Wrap && s.generationExtents.x > 0 ? Mathf.Max(1, Mathf.FloorToInt(s.generationExtents.x / cw + .001f)) : int.MaxValue;
            var lines = new List<string>();
            foreach (string raw in plain.Replace("\r", "").Split('\n'))
            {
                string line = raw;
                while (line.Length > limit)
                {
                    int cut = line.LastIndexOf(' ', limit);
                    if (cut <= 0) cut = limit;
                    lines.Add(line.Substring(0, cut));
                    line = line.Substring(cut).TrimStart(' ');
                }
                lines.Add(line);
            }
            return lines;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            int longest = 0;
            foreach (string line in Lines(str, new TextGenerationSettings { fontSize = settings.fontSize, fontStyle = settings.fontStyle, richText = settings.richText, horizontalOverflow = HorizontalWrapMode.Overflow }))
                longest = Math.Max(longest, line.Length);
            return longest * CharWidth(settings) * Scale(settings);
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            return Lines(str, settings).Count * settings.fontSize * 1.15f * Scale(settings);
        }

        static float Scale(TextGenerationSettings s) { return s.scaleFactor > 0 ? s.scaleFactor : 1; }
    }
}
