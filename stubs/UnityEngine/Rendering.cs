/* Stand-in for Unity's rendering data: Mesh, MeshFilter, the Renderer family, Material, MaterialPropertyBlock,
   Shader, Light and Collider. They hold what is set on them; nothing is drawn. */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        Color32[] cols = new Color32[0];
        int[] tris = new int[0];
        /// <summary>
        /// The index format is only stored here. Unity refuses more than 65535 vertices under
        /// UInt16, but this stub takes any vertex count whatever the format.
        /// </summary>
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        /// <summary>
        /// Every mesh reports readable in this stub. In Unity, a mesh uploaded with
        /// markNoLongerReadable set reports false.
        /// </summary>
        public bool isReadable => true;
        public Mesh() { }
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = (Vector2[])value.Clone(); }
        public Color32[] colors32 { get => (Color32[])cols.Clone(); set => cols = (Color32[])value.Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }
        public void Clear() { verts = new Vector3[0]; norms = new Vector3[0]; uv0 = new Vector2[0]; cols = new Color32[0]; tris = new int[0]; }
        public void MarkDynamic() { }
        public void SetVertices(List<Vector3> v) { verts = v.ToArray(); RecalculateBounds(); }
        public void SetNormals(List<Vector3> n) => norms = n.ToArray();
        public void SetColors(List<Color32> c) => cols = c.ToArray();
        /// <summary>
        /// Only channel 0 is kept and other channels are dropped silently. Unity stores UVs in each
        /// of its several channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uv0 = u.ToArray(); }
        /// <summary>
        /// The submesh index is ignored and the list replaces all triangles. Unity sets only the
        /// indices of the submesh given.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => tris = t.ToArray();
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verts[0], Vector3.zero); foreach (var v in verts) b.Encapsulate(v); bounds = b;
        }
        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var f = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        // Built-in primitives as Unity sizes them; their geometry is not modelled, only their bounds.
        internal static Mesh Primitive(PrimitiveType type)
        {
            Vector3 size = type == PrimitiveType.Plane ? new Vector3(10, 0, 10) : type == PrimitiveType.Quad ? new Vector3(1, 1, 0)
                : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1, 2, 1) : Vector3.one;
            return new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Renderer : Component
    {
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get; set; }
        // World bounds of the mesh's local bounds under this transform (the box around its eight corners).
        public virtual Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>(); var t = transform;
                if (mf == null || mf.sharedMesh == null) return new Bounds(t.position, Vector3.zero);
                Bounds lb = mf.sharedMesh.bounds, wb = new Bounds(t.TransformPoint(lb.min), Vector3.zero);
                for (int i = 1; i < 8; i++) wb.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z)));
                return wb;
            }
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = new MaterialPropertyBlock(); if (properties != null) block.CopyFrom(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); if (block != null) dest.CopyFrom(block); }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0, 1));
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class Shader : Object
    {
        internal Shader(string name) { this.name = name; }
        // Every name counts as a shader that exists; no shader is compiled here.
        public static Shader Find(string name) => new Shader(name);
        // Nothing is drawn, so the global shader values are not kept.
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalColor(string name, Color value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
        public static void SetGlobalTexture(string name, Texture value) { }
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; enableInstancing = source.enableInstancing; name = source.name; foreach (var kv in source.values) values[kv.Key] = kv.Value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        /// <summary>
        /// This says yes for any name once a value is set, and always for "_Color". Unity answers
        /// from the properties the material's shader declares.
        /// </summary>
        public bool HasProperty(string name) => values.ContainsKey(name) || name == "_Color";
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public MaterialPropertyBlock() { }
        public void SetColor(string name, Color value) => values[name] = value;
        public void Clear() => values.Clear();
        internal void CopyFrom(MaterialPropertyBlock o) { foreach (var kv in o.values) values[kv.Key] = kv.Value; }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
