/*
 * Stand-in for Unity's UI graphics: Graphic and MaskableGraphic (color, raycast target, the mesh a
 * graphic builds through OnPopulateMesh into a VertexHelper, which the canvas update rebuilds when
 * marked dirty), Image, RawImage, Text (measured by TextGenerator), Mask and RectMask2D (clip
 * raycasts to their rect), Shadow and Outline (copy the mesh offset), and CanvasScaler. Nothing
 * is drawn.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }

    /// <summary>The vertices and triangles a graphic builds; the canvas keeps them as they are.</summary>
    public class VertexHelper
    {
        internal readonly List<Vector3> positions = new List<Vector3>();
        internal readonly List<Color32> colors = new List<Color32>();
        internal readonly List<Vector4> uvs = new List<Vector4>();
        internal readonly List<int> indices = new List<int>();
        public int currentVertCount { get { return positions.Count; } }
        public void Clear() { positions.Clear(); colors.Clear(); uvs.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) { positions.Add(position); colors.Add(color); uvs.Add(uv0); }
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly List<Graphic> dirty = new List<Graphic>();
        readonly VertexHelper mesh = new VertexHelper();
        Color m_Color = Color.white;
        bool m_RaycastTarget = true, vertsDirty;

        protected Graphic() { }

        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

        /// <summary>The nearest enabled Canvas above (or on) this graphic.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent) { Canvas c = t.GetComponent<Canvas>(); if (c != null && c.isActiveAndEnabled) return c; }
                return null;
            }
        }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); }
        public virtual void SetLayoutDirty() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        public virtual void SetVerticesDirty() { if (!vertsDirty) { vertsDirty = true; dirty.Add(this); } }

        internal static void RebuildDirty()
        {
            Graphic[] list = dirty.ToArray();
            dirty.Clear();
            foreach (Graphic g in list)
            {
                g.vertsDirty = false;
                if (g == null || !g.IsActive()) continue;
                try { g.UpdateGeometry(); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }

        protected virtual void UpdateGeometry()
        {
            RectTransform rt = rectTransform;
            Rect r = rt == null ? default(Rect) : rt.rect;
            if (rt == null || r.width < 0 || r.height < 0) { mesh.Clear(); return; }
            OnPopulateMesh(mesh);
            foreach (IMeshModifier m in GetComponents<IMeshModifier>())
                if (!(m is Behaviour b) || b.isActiveAndEnabled) m.ModifyMesh(mesh);
        }

        /// <summary>One quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// Returns the rect unchanged even on a pixel-perfect canvas; Unity snaps the rect to
        /// pixels when the canvas is pixel perfect and not in world space.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }

        /// <summary>False when a Mask, RectMask2D or other raycast filter above clips the point away.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            // Filters are checked all the way to the scene root; Unity stops climbing after a
            // canvas that overrides sorting and also lets a CanvasGroup that doesn't block
            // raycasts reject the hit.
            for (Transform t = transform; t != null; t = t.parent)
                foreach (ICanvasRaycastFilter f in t.GetComponents<ICanvasRaycastFilter>())
                    if ((!(f is Behaviour b) || b.isActiveAndEnabled) && !f.IsRaycastLocationValid(sp, eventCamera)) return false;
            return true;
        }

        /// <summary>
        /// The colour is applied at once, ignoring duration and ignoreTimeScale; Unity tweens the
        /// CanvasRenderer colour over the given duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CanvasRenderer r = canvasRenderer;
            if (r == null) return;
            Color c = targetColor;
            if (!useAlpha) c.a = r.GetColor().a;
            r.SetColor(c);
        }

        protected override void OnEnable() { SetAllDirty(); }
        protected override void OnDisable() { SetLayoutDirty(); }
        protected override void OnRectTransformDimensionsChange() { SetVerticesDirty(); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        Sprite m_Sprite, m_OverrideSprite;
        /// <summary>
        /// Neither type nor preserveAspect changes the mesh, which stays the single quad from
        /// Graphic; Unity's Image builds sliced, tiled and filled meshes from the sprite.
        /// </summary>
        public Type type = Type.Simple;
        public bool preserveAspect;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { if (m_OverrideSprite == value) return; m_OverrideSprite = value; SetAllDirty(); } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        public virtual float minHeight { get { return 0; } }
        /// <summary>
        /// Tiled is measured like Simple here and nothing is divided by pixels per unit; Unity
        /// measures both Sliced and Tiled by the sprite borders and divides either result by the
        /// image's pixels per unit.
        /// </summary>
        public virtual float preferredWidth { get { Sprite s = overrideSprite; return s == null ? 0 : type == Type.Sliced ? s.border.x + s.border.z : s.rect.width; } }
        public virtual float preferredHeight { get { Sprite s = overrideSprite; return s == null ? 0 : type == Type.Sliced ? s.border.y + s.border.w : s.rect.height; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); } }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        string m_Text = "";
        Font m_Font;
        int m_FontSize = 14;
        FontStyle m_FontStyle;
        TextAnchor m_Alignment = TextAnchor.UpperLeft;
        HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        TextGenerator m_LayoutGenerator;
        public bool supportRichText = true, resizeTextForBestFit;
        public int resizeTextMinSize = 10, resizeTextMaxSize = 40;

        public virtual string text { get { return m_Text; } set { value = value ?? ""; if (m_Text == value) return; m_Text = value; SetAllDirty(); } }
        public Font font { get { return m_Font; } set { if (m_Font == value) return; m_Font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontSize; } set { if (m_FontSize == value) return; m_FontSize = value; SetAllDirty(); } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { if (m_FontStyle == value) return; m_FontStyle = value; SetAllDirty(); } }
        public TextAnchor alignment { get { return m_Alignment; } set { if (m_Alignment == value) return; m_Alignment = value; SetVerticesDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { if (m_HorizontalOverflow == value) return; m_HorizontalOverflow = value; SetAllDirty(); } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { if (m_VerticalOverflow == value) return; m_VerticalOverflow = value; SetAllDirty(); } }
        public TextGenerator cachedTextGeneratorForLayout { get { return m_LayoutGenerator ?? (m_LayoutGenerator = new TextGenerator()); } }

        /// <summary>Pixels per rect unit: the canvas's scale factor.</summary>
        public float pixelsPerUnit { get { Canvas c = canvas; return c == null ? 1 : c.scaleFactor; } }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings
            {
                generationExtents = extents, fontSize = m_FontSize, fontStyle = m_FontStyle, richText = supportRichText,
                scaleFactor = pixelsPerUnit, resizeTextForBestFit = resizeTextForBestFit, verticalOverflow = m_VerticalOverflow,
                horizontalOverflow = m_HorizontalOverflow
            };
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0; } }
        public virtual float minHeight { get { return 0; } }
        public virtual float preferredWidth { get { return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit; } }
        public virtual float preferredHeight { get { return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(rectTransform.rect.size.x, 0))) / pixelsPerUnit; } }
        public virtual float flexibleWidth { get { return -1; } }
        public virtual float flexibleHeight { get { return -1; } }
        public virtual int layoutPriority { get { return 0; } }

        /// <summary>One quad per visible character, laid out by the measuring rules of TextGenerator.</summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            TextGenerationSettings s = GetGenerationSettings(r.size);
            s.scaleFactor = 1;
            List<string> lines = TextGenerator.Lines(m_Text, s);
            float cw = TextGenerator.CharWidth(s), lh = m_FontSize * 1.15f;
            int column = (int)m_Alignment % 3, row = (int)m_Alignment / 3;
            float top = r.yMax - (r.height - lines.Count * lh) * row * .5f;
            Color32 c = color;
            for (int l = 0; l < lines.Count; l++)
            {
                float y = top - (l + 1) * lh;
                if (m_VerticalOverflow == VerticalWrapMode.Truncate && y < r.yMin - .01f) break;
                float x = r.xMin + (r.width - lines[l].Length * cw) * column * .5f;
                for (int i = 0; i < lines[l].Length; i++)
                {
                    if (char.IsWhiteSpace(lines[l][i])) continue;
                    int v = vh.currentVertCount;
                    float x0 = x + i * cw;
                    vh.AddVert(new Vector3(x0, y), c, Vector4.zero);
                    vh.AddVert(new Vector3(x0, y + lh), c, Vector4.zero);
                    vh.AddVert(new Vector3(x0 + cw, y + lh), c, Vector4.zero);
                    vh.AddVert(new Vector3(x0 + cw, y), c, Vector4.zero);
                    vh.AddTriangle(v, v + 1, v + 2);
                    vh.AddTriangle(v + 2, v + 3, v);
                }
            }
        }
    }

    /// <summary>Clips raycasts to its rect (and, in Unity, the drawing of its children).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, ICanvasRaycastFilter
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
        protected override void OnEnable() { if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); }
        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>Adds a copy of the mesh behind it, moved by effectDistance and coloured effectColor.</summary>
    public class Shadow : BaseMeshEffect
    {
        Color m_EffectColor = new Color(0f, 0f, 0f, .5f);
        Vector2 m_EffectDistance = new Vector2(1f, -1f);
        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; if (graphic != null) graphic.SetVerticesDirty(); } }

        // Copies vertices [0, end) moved by (x, y) in front of the list, so the copy lies behind the original.
        protected void ApplyShadow(VertexHelper vh, int end, float x, float y)
        {
            int count = vh.positions.Count;
            var p = new List<Vector3>(); var c = new List<Color32>(); var u = new List<Vector4>(); var t = new List<int>();
            for (int i = 0; i < end; i++)
            {
                p.Add(vh.positions[i] + new Vector3(x, y, 0));
                Color32 color = m_EffectColor;
                color.a = (byte)(color.a * vh.colors[i].a / 255);
                c.Add(color);
                u.Add(vh.uvs[i]);
            }
            int triangles = vh.indices.Count;
            for (int i = 0; i < triangles; i++) if (vh.indices[i] < end) t.Add(vh.indices[i]);
            for (int i = 0; i < triangles; i++) vh.indices[i] += end;
            vh.positions.InsertRange(0, p); vh.colors.InsertRange(0, c); vh.uvs.InsertRange(0, u); vh.indices.InsertRange(0, t);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            ApplyShadow(vh, vh.currentVertCount, m_EffectDistance.x, m_EffectDistance.y);
        }
    }

    /// <summary>Four shadows, one toward each diagonal, which ring the graphic.</summary>
    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            int original = vh.currentVertCount;
            Vector2 d = effectDistance;
            ApplyShadow(vh, original, d.x, d.y);
            ApplyShadow(vh, original, d.x, -d.y);
            ApplyShadow(vh, original, -d.x, d.y);
            ApplyShadow(vh, original, -d.x, -d.y);
        }
    }

    /// <summary>
    /// Finds the graphics of its canvas under a screen point: active raycast targets whose rect holds
    /// the point and whose masks let it through, with their hierarchy order as depth.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled) return;
            // Depth here is the index in GetComponentsInChildren order and the event camera is
            // always null; Unity uses the depth the canvas assigned when drawing, skips graphics
            // that were not drawn, and passes the canvas's event camera for non-overlay canvases.
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int depth = 0; depth < graphics.Length; depth++)
            {
                Graphic g = graphics[depth];
                if (!g.raycastTarget || g.canvas != canvas) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, null) || !g.Raycast(eventData.position, null)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, depth = depth, sortingOrder = canvas.sortingOrder });
            }
        }
    }

    /// <summary>Sets the scale factor of its root canvas from the screen size each frame.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight, scaleFactor = 1f;

        protected override void OnEnable() { Handle(); }
        protected virtual void Update() { Handle(); }
        protected override void OnDisable() { Canvas c = GetComponent<Canvas>(); if (c != null && c.isRootCanvas) c.scaleFactor = 1f; }

        protected virtual void Handle()
        {
            Canvas c = GetComponent<Canvas>();
            if (c == null || !c.isRootCanvas || c.renderMode == RenderMode.WorldSpace) return;
            float s = scaleFactor;
            // ConstantPhysicalSize falls through to the plain scaleFactor here; Unity computes
            // that mode from the screen DPI.
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
                switch (screenMatchMode)
                {
                    case ScreenMatchMode.Expand: s = Mathf.Min(w, h); break;
                    case ScreenMatchMode.Shrink: s = Mathf.Max(w, h); break;
                    default: s = (float)System.Math.Pow(2, Mathf.Lerp((float)System.Math.Log(w, 2), (float)System.Math.Log(h, 2), matchWidthOrHeight)); break;
                }
            }
            if (c.scaleFactor != s) c.scaleFactor = s;
        }
    }
}
