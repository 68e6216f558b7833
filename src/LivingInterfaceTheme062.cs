/*
 * Draws rounded-panel sprites for the interface pixel by pixel from a looked-up style, and keeps
 * each one in a static cache keyed by the style key so that later calls with the same key return
 * the same Sprite. Find resolves the key through InterfaceRules063.TryStyle and unpacks the
 * style's colors with FromRGB063. It then rasterizes a 48×48 signed-distance shape into a texture
 * and wraps that texture as a sprite. Typeface picks a font by logical size.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Procedural UI art for version 0.6.2. Each sprite is drawn in code on first use
    /// and cached by its style key.
    /// </summary>
    public static class LivingInterfaceTheme062
    {
        public static readonly Color32 Forest = new Color32(25, 51, 43, 255);
        public static readonly Color32 ForestLight = new Color32(49, 78, 62, 255);
        public static readonly Color32 Parchment = new Color32(240, 231, 208, 255);
        public static readonly Color32 Paper = new Color32(249, 244, 228, 255);
        public static readonly Color32 Ink = new Color32(32, 49, 42, 255);
        public static readonly Color32 Muted = new Color32(88, 101, 88, 255);
        public static readonly Color32 Gold = new Color32(174, 139, 73, 255);
        static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public static Sprite Find(string key)
        {
            UIStyle063 style;
            // Keys without a style return null before the cache is touched, so they are never
            // cached.
            if (!InterfaceRules063.TryStyle(key, out style)) return null;
            Sprite cached;
            // Unity's overloaded null check makes a cached sprite that has been destroyed read as
            // null, so it is dropped and redrawn; the Remove keeps the later Add from throwing on
            // the stale key.
            if (sprites.TryGetValue(key, out cached) && cached != null) return cached;
            sprites.Remove(key);
            Color fill = FromRGB063(style.fill, style.alpha);
            Color edge = FromRGB063(style.edge, style.alpha);
            bool round = style.round;
            float radius = style.radius, cut = style.border;
            const int size = 48;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { name = "DorteRel 063 " + key, filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            Color[] pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // qx and qy measure how far the pixel center lies outside the inner rectangle
                    // shrunk by radius; distance is the signed distance to the rounded outline,
                    // and it is negative inside.
                    float qx = Mathf.Abs(x + .5f - size * .5f) - (size * .5f - radius);
                    float qy = Mathf.Abs(y + .5f - size * .5f) - (size * .5f - radius);
                    float distance = Mathf.Sqrt(Mathf.Max(qx, 0) * Mathf.Max(qx, 0) + Mathf.Max(qy, 0) * Mathf.Max(qy, 0)) + Mathf.Min(Mathf.Max(qx, qy), 0) - radius;
                    // Example with radius 8 and cut 2: pixel (47, 23) gets qx 7.5 and qy -15.5, so
                    // distance is -0.5. That is within cut of the outline, so the pixel takes the
                    // edge color, and its alpha factor is Clamp01(1) = 1. Alpha fades over one
                    // pixel around distance 0.
                    Color source = distance > -cut ? edge : fill;
                    source.a *= Mathf.Clamp01(.5f - distance);
                    // Round styles, except keys containing "Disabled", get a solid 4×12-pixel bar
                    // of edge color at the center (x 22–25, y 18–29), which replaces the shaped
                    // alpha.
                    if (round && !key.Contains("Disabled") && Mathf.Abs(x - 23.5f) < 2 && Mathf.Abs(y - 23.5f) < 6)
                        source = edge;
                    pixels[y * size + x] = source;
                }
            }
            // Applies without mipmaps and releases the readable copy, so these pixels cannot be
            // read back afterwards.
            texture.SetPixels(pixels); texture.Apply(false, true);
            // Non-round sprites get a 12-pixel border on every side for nine-slice stretching;
            // round ones stretch as a whole.
            Sprite made = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(.5f, .5f), 100, 0, SpriteMeshType.FullRect,
                round ? Vector4.zero : new Vector4(12, 12, 12, 12));
            made.name = texture.name; sprites.Add(key, made); return made;
        }

        /// <summary>
        /// Unpacks 0xRRGGBB and ignores any bits above 24; for example 0xFF8000 gives (1, 0.502,
        /// 0).
        /// </summary>
        public static Color FromRGB063(uint rgb, float alpha = 1)
        {
            return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, alpha);
        }

        public static Font Typeface(int logicalSize)
        {
            // Sizes below 24 prefer the fallback font and use the primary one when the fallback is
            // null.
            return logicalSize < 24 ? DorteRelTypography.Fallback ?? DorteRelTypography.Primary : DorteRelTypography.Primary;
        }
    }
}
