/*
 * Small interface parts shared by the panels: the themed slider builder and its two-way number
 * box, the interface fonts, the graphics options the settings page toggles, and the cloth sway
 * of scenery banners. Slider sprites come through the caller's atlas lookup; fonts load once
 * and fall back to the engine's built-in font.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public static class DorteRelSliderTheme
    {
        static RectTransform Part(Transform parent, string name, Vector2 min, Vector2 max, Vector2 offMin, Vector2 offMax)
        {
            var r = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            r.SetParent(parent, false); r.anchorMin = min; r.anchorMax = max; r.offsetMin = offMin; r.offsetMax = offMax;
            return r;
        }

        static Image Art(RectTransform r, Sprite s, Color tint, bool ray)
        {
            var im = r.gameObject.AddComponent<Image>();
            im.sprite = s; im.type = s != null && s.border.sqrMagnitude > 0 ? Image.Type.Sliced : Image.Type.Simple;
            im.color = tint; im.raycastTarget = ray;
            return im;
        }

        /// <summary>
        /// Fills area with a left-to-right slider: a track band across the middle, a tinted fill
        /// and a 20-unit handle that is also the target graphic. The value is set last, after the
        /// range, so it is clamped to it.
        /// </summary>
        public static ThemedSlider Build(RectTransform area, Func<string, Sprite> sprite, float min, float max, float value, bool wholeNumbers = false)
        {
            var slider = area.gameObject.AddComponent<ThemedSlider>();
            Art(Part(area, "Track", new Vector2(0, .32f), new Vector2(1, .68f), Vector2.zero, Vector2.zero), sprite("C04_Slider_Track"), Color.white, true);
            var fillArea = Part(area, "Fill area", new Vector2(0, .32f), new Vector2(1, .68f), new Vector2(4, 3), new Vector2(-4, -3));
            var fill = Part(fillArea, "Fill", Vector2.zero, new Vector2(0, 1), Vector2.zero, Vector2.zero);
            Art(fill, sprite("C04_Slider_Fill_Tintable"), slider.activeFill, false);
            var handleArea = Part(area, "Handle area", Vector2.zero, Vector2.one, new Vector2(10, 0), new Vector2(-10, 0));
            var handle = Part(handleArea, "Handle", Vector2.zero, new Vector2(0, 1), new Vector2(-10, 4), new Vector2(10, -4));
            Sprite knob = sprite("C04_Slider_Handle");
            slider.targetGraphic = Art(handle, knob, knob != null ? Color.white : (Color)LivingInterfaceTheme062.Forest, true);
            slider.fillRect = fill; slider.handleRect = handle;
            slider.minValue = min; slider.maxValue = max; slider.wholeNumbers = wholeNumbers; slider.value = value;
            return slider;
        }

        /// <summary>
        /// The field shows value × factor in format, for example 0.35 with "0" and 100 reads "35".
        /// Moving the slider rewrites the text without notifying. Ending an edit sets the slider to
        /// the typed number / factor, clamped by the slider, and commits when that changed the
        /// value; text that is not a number puts the current value back.
        /// </summary>
        public static void BindNumber(ThemedSlider slider, InputField field, string format = "0.##", float factor = 1f)
        {
            slider.valueField = field;
            Func<float, string> show = v => (v * factor).ToString(format, CultureInfo.InvariantCulture);
            field.SetTextWithoutNotify(show(slider.value));
            slider.onValueChanged.AddListener(v => field.SetTextWithoutNotify(show(v)));
            field.onEndEdit.AddListener(text =>
            {
                float before = slider.value, typed;
                if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out typed) && ExperienceRules061.Finite(typed / factor)) slider.value = typed / factor;
                field.SetTextWithoutNotify(show(slider.value));
                if (!Mathf.Approximately(before, slider.value)) slider.CommitValue();
            });
        }
    }

    public static class DorteRelTypography
    {
        static Font primary, fallback;
        static bool fallbackLoaded;

        public static Font Primary
        {
            get
            {
                if (primary == null) primary = Resources.Load<Font>("Fonts/Primary") ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                return primary;
            }
        }

        /// <summary>
        /// The face for logical sizes below 24; null when none ships, and callers then use Primary.
        /// </summary>
        public static Font Fallback
        {
            get
            {
                if (!fallbackLoaded) { fallback = Resources.Load<Font>("Fonts/Fallback"); fallbackLoaded = true; }
                return fallback;
            }
        }

        public static void Apply(Text text) { text.font = Primary; }
    }

    /// <summary>
    /// In the order of the graphics options list.
    /// </summary>
    public enum GraphicsToggleKind { Detail, Shadows, AntiAliasing, Clouds, Fog, VSync, FrameLimit, Wind }

    /// <summary>
    /// Sways a banner about its upright axis and ripples its width around the rest pose taken in
    /// Initialize. The swing follows the shared wind, so it stops when wind graphics are off or
    /// motion is reduced; the phase adds x and z position, so neighbouring banners move out of step.
    /// </summary>
    public sealed class DorteRelBanner : MonoBehaviour
    {
        DorteRelGame game; Quaternion rest; Vector3 scale;

        public void Initialize()
        {
            rest = transform.localRotation; scale = transform.localScale;
            game = FindAnyObjectByType<DorteRelGame>();
        }

        void Update()
        {
            if (game == null || game.world == null) return;
            float strength = game.SharedWind062.magnitude * game.MotionIntensity061;
            float phase = game.world.time * 3f + transform.position.x * 1.7f + transform.position.z;
            transform.localRotation = rest * Quaternion.Euler(0, Mathf.Sin(phase) * 14f * strength, 0);
            transform.localScale = new Vector3(scale.x * (1 + .06f * strength * Mathf.Sin(phase * 2.3f)), scale.y, scale.z);
        }
    }
}
