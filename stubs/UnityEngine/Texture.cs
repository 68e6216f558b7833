/* Stand-in for Unity's textures: Texture, Texture2D (pixels kept in memory, PNG through StbImageSharp and
   StbImageWriteSharp), ImageConversion, RenderTexture and Sprite. Nothing is uploaded or drawn. */
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        protected int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        { w = width; h = height; format = textureFormat; pixels = new Color32[width * height]; }

        internal void Resize(int width, int height, Color32[] data) { w = width; h = height; pixels = data; }
        public Color GetPixel(int x, int y) { x = Wrap(x, w); y = Wrap(y, h); return pixels[y * w + x]; }
        int Wrap(int v, int n) => wrapMode == TextureWrapMode.Clamp ? Mathf.Clamp(v, 0, n - 1) : ((v % n) + n) % n;
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = Store(color); }
        // The texture's format drops what it cannot hold (alpha of RGB24).
        Color32 Store(Color32 c) { if (format == TextureFormat.RGB24) c.a = 255; return c; }
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * w - 0.5f, y = v * h - 0.5f; int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y); float fx = x - x0, fy = y - y0;
            return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
        }
        public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]); }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]); }
        // Pixels live in memory only, so there is nothing to upload.
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// makeNoLongerReadable is ignored, so the pixels stay readable. In Unity, a texture
        /// applied with it set can no longer be read from script.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Rows run bottom-up in Unity and top-down in PNG; RGB24 is written without alpha, 3 bytes a pixel.
        internal byte[] EncodePng()
        {
            bool rgb = format == TextureFormat.RGB24;
            int n = rgb ? 3 : 4;
            var data = new byte[w * h * n];
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
            {
                var c = pixels[y * w + x]; int o = ((h - 1 - y) * w + x) * n;
                data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; if (!rgb) data[o + 3] = c.a;
            }
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(data, w, h, rgb ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
        internal bool DecodeImage(byte[] data)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); } catch (Exception) { return false; }
            var p = new Color32[img.Width * img.Height];
            for (int y = 0; y < img.Height; y++) for (int x = 0; x < img.Width; x++)
                { int o = ((img.Height - 1 - y) * img.Width + x) * 4; p[y * img.Width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]); }
            Resize(img.Width, img.Height, p);
            return true;
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodePng();
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.DecodeImage(data);
    }

    public class RenderTexture : Texture
    {
        public int antiAliasing { get; set; } = 1;
        // Nothing is drawn: no depth buffer is kept and there is nothing to allocate.
        public RenderTexture(int width, int height, int depth) { w = width; h = height; }
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }
        // Nothing is drawn, so the pivot and pixels per unit are not kept.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, border = border, name = texture != null ? texture.name : "" };
    }
}
