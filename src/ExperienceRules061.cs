/*
 * Static rules here clean and cap free text, sort chronicle messages into categories, score search
 * matches, and cap favourites; a ring-buffer frame timer sits beside them. A text component
 * re-sizes and re-colours registered labels from shared static settings. A loader reads a
 * language's key/value table from Resources. Plain is the shared sanitiser: favourites use it on
 * labels, events must already match its output, and locale values pass through it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public static class ExperienceRules061
    {
        public const int ChronicleLimit = 512;
        public const int FavoriteLimit = 32;
        public const int SearchLimit = 80;

        /// <summary>
        /// NaN and both infinities are rejected, so later arithmetic and comparisons only ever see
        /// ordinary numbers.
        /// </summary>
        public static bool Finite(float value)
        {
            return !(float.IsNaN(value) || float.IsInfinity(value));
        }
        /// <summary>
        /// Copies at most maximum characters. Control characters other than newline and tab are
        /// dropped, and so are lone surrogates. A surrogate pair is kept only whole and only if
        /// both halves fit. Copying stops once the limit is reached. The final Trim can make the
        /// result shorter than maximum, and null or empty input gives "".
        /// </summary>
        public static string Plain(string text, int maximum = 640)
        {
            if (string.IsNullOrEmpty(text)) return "";
            StringBuilder output = new StringBuilder(Math.Min(text.Length, maximum));
            for (int i = 0; i < text.Length && output.Length < maximum; i++)
            {
                char character = text[i];
                if (char.IsHighSurrogate(character))
                {
                    if (i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]) &&
                        output.Length + 2 <= maximum)
                    {
                        output.Append(character);
                        output.Append(text[++i]);
                    }
                }
                else if (char.IsLowSurrogate(character)) continue;
                else if (!char.IsControl(character) || character == '\n' || character == '\t')
                    output.Append(character);
            }
            return output.ToString().Trim();
        }
        /// <summary>
        /// Categories are tested in a fixed order and the first match wins, so "battle near the
        /// colony" is Space, not Conflict. Matching is on lower-cased substrings, so stems like
        /// "evacuat" or "captur" cover every ending. A message that matches nothing, including
        /// null, is Civic.
        /// </summary>
        public static ChronicleKind061 Classify(string message)
        {
            string text = (message ?? "").ToLowerInvariant();
            if (Has(text, "space", "orbit", "planet", "probe", "colony")) return ChronicleKind061.Space;
            if (Has(text, "tsunami", "hurricane", "eruption", "disaster", "evacuat", "earthquake", "meteor")) return ChronicleKind061.Disaster;
            if (Has(text, "war", "battle", "peace", "alliance", "captur", "army", "invasion", "ceasefire")) return ChronicleKind061.Conflict;
            if (Has(text, "leader", "election", "council", "succession", "government")) return ChronicleKind061.Leadership;
            if (Has(text, "born", "birth", "hatched")) return ChronicleKind061.Birth;
            if (Has(text, "died", "death", "lost their life")) return ChronicleKind061.Death;
            if (Has(text, "married", "partner", "guardian", "family")) return ChronicleKind061.Family;
            if (Has(text, "migrat", "resettl", "relocat")) return ChronicleKind061.Migration;
            if (Has(text, "invent", "discover", "learned", "research", "entered the")) return ChronicleKind061.Discovery;
            if (Has(text, "extinct", "ecosystem", "habitat")) return ChronicleKind061.Ecology;
            if (Has(text, "crisis", "shortage", "bank", "currency", "trade", "income", "business")) return ChronicleKind061.Economy;
            return ChronicleKind061.Civic;
        }
        /// <summary>
        /// Checks an ordinal substring test for each word in turn and returns true on the first
        /// hit.
        /// </summary>
        private static bool Has(string value, params string[] words)
        {
            foreach (string word in words)
                if (value.IndexOf(word, StringComparison.Ordinal) >= 0) return true;
            return false;
        }
        /// <summary>
        /// Returns a tier and not a graded score: 100 for an exact title match, 70 for a title
        /// prefix, 45 for a match anywhere in the title, 20 for a match only in the details, else
        /// 0. Case is ignored throughout. Only the query is trimmed, so with query "oak" a title
        /// "Oak" gives 100 and "Oakwood" gives 70.
        /// </summary>
        public static int MatchScore(string query, string title, string details)
        {
            query = (query ?? "").Trim();
            if (query.Length == 0) return 0;
            title = title ?? "";
            if (string.Equals(query, title, StringComparison.OrdinalIgnoreCase)) return 100;
            if (title.StartsWith(query, StringComparison.OrdinalIgnoreCase)) return 70;
            if (title.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0) return 45;
            return (details ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0 ? 20 : 0;
        }
        /// <summary>
        /// Rejects a null list, a kind outside 0..4, a negative id, a kind/id pair already present,
        /// or a list already holding FavoriteLimit entries. The stored label is sanitised and cut
        /// to SearchLimit characters.
        /// </summary>
        public static bool AddFavorite(List<FavoriteObject061> favorites, int kind, int id, string label)
        {
            if (favorites == null || kind < 0 || kind > 4 || id < 0 ||
                favorites.Exists(f => f.kind == kind && f.id == id) ||
                favorites.Count >= FavoriteLimit) return false;
            favorites.Add(new FavoriteObject061 { kind = kind, id = id, label = Plain(label, SearchLimit) });
            return true;
        }
        /// <summary>
        /// The id must lie strictly between 0 and int.MaxValue, and the time must be finite and
        /// non-negative. The four reference fields accept -1 or more, and cell must also be below
        /// cells. The text must be non-null and already in Plain form, meaning no stray control
        /// characters, no lone surrogates and no surrounding whitespace.
        /// </summary>
        public static bool ValidEvent(ChronicleEvent061 item, int cells)
        {
            return item != null && item.id > 0 && item.id < int.MaxValue && Finite(item.time) && item.time >= 0f &&
                Enum.IsDefined(typeof(ChronicleKind061), item.kind) &&
                item.actor >= -1 && item.related >= -1 && item.village >= -1 && item.cell >= -1 && item.cell < cells &&
                item.text != null && item.text.Length <= 640 && Plain(item.text, 640) == item.text;
        }
    }

    /// <summary>
    /// Keeps the latest frame times in milliseconds in a fixed ring. Totals, stall count and worst
    /// frame cover every accepted frame since construction. Percentile, FramesPerSecond and Samples
    /// cover only the frames still in the ring.
    /// </summary>
    public sealed class FrameHistory061
    {
        private readonly float[] frames;
        /// <summary>
        /// Scratch copy that Percentile sorts, so the ring's insertion order is never disturbed.
        /// </summary>
        private readonly float[] sorted;
        private int cursor, count;
        public long TotalFrames { get; private set; }
        public long StallsOver50Ms { get; private set; }
        public float WorstMilliseconds { get; private set; }
        public FrameHistory061(int capacity = 600)
        {
            // The capacity is clamped to 30..3600, so 10 becomes 30 and 10000 becomes 3600.
            capacity = Math.Max(30, Math.Min(3600, capacity));
            frames = new float[capacity]; sorted = new float[capacity];
        }
        public bool Add(float seconds)
        {
            // Zero, negative, non-finite and over-60-second durations are refused and change no
            // statistics.
            if (!ExperienceRules061.Finite(seconds) || seconds <= 0f || seconds > 60f) return false;
            float milliseconds = seconds * 1000f;
            frames[cursor] = milliseconds;
            // The cursor wraps, so once the ring is full each new frame overwrites the oldest.
            // count stops growing at capacity.
            cursor = (cursor + 1) % frames.Length;
            count = Math.Min(count + 1, frames.Length);
            TotalFrames++;
            if (milliseconds > 50f) StallsOver50Ms++;
            WorstMilliseconds = Math.Max(WorstMilliseconds, milliseconds);
            return true;
        }
        /// <summary>
        /// Nearest-rank percentile over the buffered frames, with the argument clamped to 0..1.
        /// With 600 samples and 0.99, ceil(594) - 1 = 593, which is the 594th smallest time. An
        /// argument of 0 gives index -1, which is clamped to the fastest frame. An empty history
        /// returns 0.
        /// </summary>
        public float Percentile(float percentile)
        {
            if (count == 0) return 0f;
            Array.Copy(frames, sorted, count);
            Array.Sort(sorted, 0, count);
            int index = (int)Math.Ceiling(Math.Max(0f, Math.Min(1f, percentile)) * count) - 1;
            return sorted[Math.Max(0, index)];
        }
        public float FramesPerSecond
        {
            // Gives the mean rate as 1000 * samples / total milliseconds. For example, 60 frames
            // summing 1000 ms give 60. Slots 0..count-1 are exactly the filled ones, both before
            // and after the ring wraps.
            get { double total = 0.0; for (int i = 0; i < count; i++) total += frames[i]; return total > 0.0 ? (float)(1000.0 * count / total) : 0f; }
        }
        public int Samples { get { return count; } }
    }

    public sealed class ExperienceText061 : MonoBehaviour
    {
        /// <summary>
        /// Registry of live labels that RefreshAll re-applies after Scale or HighContrast changes.
        /// OnDestroy removes entries from it.
        /// </summary>
        private static readonly HashSet<ExperienceText061> labels = new HashSet<ExperienceText061>();
        public static float Scale = 1f;
        public static bool HighContrast;
        private Text label;
        private int baseSize; private Color baseColor;
        private int fitMin; private int fitMax;
        /// <summary>
        /// Reuses the label's existing marker or adds one, records the unscaled size and colour,
        /// registers it, and applies them at once.
        /// </summary>
        public static void Configure(Text text, int size, Color color)
        {
            ExperienceText061 marker = text.GetComponent<ExperienceText061>();
            if (marker == null) marker = text.gameObject.AddComponent<ExperienceText061>();
            marker.label = text; marker.baseSize = size; marker.baseColor = color; labels.Add(marker); marker.Apply();
        }
        /// <summary>
        /// Configures a plain marker first if none exists. fitMax then also becomes the base font
        /// size, and best-fit limits are set from fitMin and fitMax.
        /// </summary>
        public static void ConfigureFit(Text text, int min, int max)
        {
            ExperienceText061 marker = text.GetComponent<ExperienceText061>();
            if (marker == null) { Configure(text, max, text.color); marker = text.GetComponent<ExperienceText061>(); }
            marker.fitMin = min; marker.fitMax = max; marker.baseSize = max; marker.Apply();
        }
        /// <summary>
        /// A label with no marker just gets the colour. A marked label stores it as the base
        /// colour, so contrast and high-contrast rules still apply, and it skips the re-apply when
        /// the colour is unchanged.
        /// </summary>
        public static void SetColor(Text text, Color color)
        {
            if (text == null) return;
            ExperienceText061 marker = text.GetComponent<ExperienceText061>();
            if (marker == null) { text.color = color; return; }
            if (marker.baseColor == color) return;
            marker.baseColor = color; marker.Apply();
        }
        /// <summary>
        /// Walks up the ancestors to the first image that is at least 80% opaque and has a known
        /// colour. A swatch frame gives its "Dye swatch" child's fill, a sprite with a known
        /// interface style gives that style's fill, and an unsprited image gives its own colour.
        /// Any other sprite is passed over. Returns false with clear when nothing matches.
        /// </summary>
        private bool TryBackground(out Color background)
        {
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                Image image = parent.GetComponent<Image>();
                if (image == null || image.color.a < 0.8f) continue;
                Sprite sprite = image.overrideSprite != null ? image.overrideSprite : image.sprite;
                string asset = sprite != null ? sprite.name : "";
                if (asset == "A16_Colour_Swatch_Frame")
                {
                    Transform swatch = parent.Find("Dye swatch");
                    Image fill = swatch != null ? swatch.GetComponent<Image>() : null;
                    if (fill != null) { background = fill.color; return true; }
                }
                // Strips the 13-character "DorteRel 063 " prefix so prefixed and bare sprite names
                // look up the same style.
                if (asset.StartsWith("DorteRel 063 ", StringComparison.Ordinal)) asset = asset.Substring(13);
                if (InterfaceRules063.TryStyle(asset, out UIStyle063 style))
                {
                    background = LivingInterfaceTheme062.FromRGB063(style.fill, 1f);
                    return true;
                }
                if (sprite == null) { background = image.color; return true; }
            }
            background = Color.clear; return false;
        }
        /// <summary>
        /// Packs the channels into 0xRRGGBB, each rounded from 0..1 to 0..255; alpha is ignored.
        /// </summary>
        private static uint RGB(Color c)
        {
            return (uint)(Mathf.RoundToInt(c.r * 255f) << 16 | Mathf.RoundToInt(c.g * 255f) << 8 | Mathf.RoundToInt(c.b * 255f));
        }
        /// <summary>
        /// Only best-fit labels re-apply on resize, because their minimum size depends on the rect
        /// height.
        /// </summary>
        void OnRectTransformDimensionsChange() { if (fitMax > 0) Apply(); }
        private void Apply()
        {
            if (label == null) return;
            // The global scale is clamped to 0.9..1.25 and the font never drops below 11. For
            // example, base 16 at scale 1.25 gives 20.
            float interfaceScale = Mathf.Clamp(Scale, .9f, 1.25f);
            label.fontSize = Mathf.Max(11, Mathf.RoundToInt(baseSize * interfaceScale));
            if (fitMax > 0)
            {
                float height = label.rectTransform.rect.height;
                int minimum = InterfaceRules063.FitMinimum(fitMin, interfaceScale, height);
                label.resizeTextMinSize = minimum;
                // The maximum is kept at or above the minimum, so best fit always has a valid
                // range.
                label.resizeTextMaxSize = Mathf.Max(minimum, Mathf.RoundToInt(fitMax * interfaceScale));
            }
            Color color = baseColor;
            bool hasBackground = TryBackground(out Color background);
            // If the base colour's contrast with the background is under 4.5, it is replaced by
            // whichever of the two fixed colours contrasts more with that background, keeping the
            // original alpha.
            if (hasBackground && InterfaceRules063.Contrast(RGB(baseColor), RGB(background)) < 4.5)
                color = LivingInterfaceTheme062.FromRGB063(InterfaceRules063.Contrast(InterfaceRules063.Ink, RGB(background)) >= InterfaceRules063.Contrast(0xFFF7E6u, RGB(background)) ? InterfaceRules063.Ink : 0xFFF7E6u, baseColor.a);
            if (HighContrast)
            {
                // High contrast overrides everything before it: pure white or 0.04 grey. With a
                // background it picks whichever contrasts more. Without one it is white when the
                // base colour's luminance-weighted sum exceeds 0.52.
                bool light = hasBackground ? InterfaceRules063.Contrast(0xFFFFFF, RGB(background)) > InterfaceRules063.Contrast(0x0a0a0a, RGB(background)) : baseColor.r * .2126f + baseColor.g * .7152f + baseColor.b * .0722f > .52f;
                color = new Color(light ? 1 : .04f, light ? 1 : .04f, light ? 1 : .04f, baseColor.a);
            }
            label.color = color;
        }
        /// <summary>
        /// Entries whose objects were destroyed are skipped.
        /// </summary>
        public static void RefreshAll() { foreach (ExperienceText061 label in labels) if (label != null) label.Apply(); }
        void OnDestroy() { labels.Remove(this); }
    }

    [Serializable] public sealed class LocaleEntry061 { public string key; public string value; }
    [Serializable] public sealed class LocaleFile061 { public string language; public LocaleEntry061[] entries; }
    /// <summary>
    /// A single translation table keyed by the English text itself, so any string without an entry
    /// shows in English.
    /// </summary>
    public static class Locale061
    {
        private static readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);
        public static string Language { get; private set; } = "en";
        public static void Load(string language)
        {
            // Any language other than "es" falls back to "en". The table is cleared first, so a
            // missing asset or a failed parse leaves Text returning English.
            Language = language == "es" ? "es" : "en"; values.Clear();
            TextAsset asset = Resources.Load<TextAsset>("Localization/" + Language);
            if (asset == null) return;
            try
            {
                LocaleFile061 file = JsonUtility.FromJson<LocaleFile061>(asset.text);
                // A file with more than 1024 entries is rejected whole. Entries with empty or
                // over-80-character keys, or null or over-240-character values, are skipped one by
                // one. A later duplicate key overwrites an earlier one.
                if (file?.entries == null || file.entries.Length > 1024) return;
                foreach (LocaleEntry061 entry in file.entries)
                    if (entry != null && !string.IsNullOrEmpty(entry.key) && entry.key.Length <= 80 &&
                        entry.value != null && entry.value.Length <= 240)
                        values[entry.key] = ExperienceRules061.Plain(entry.value, 240);
            }
            catch (Exception) { values.Clear(); }
        }
        /// <summary>
        /// Null gives "", and a missing key gives the argument back unchanged.
        /// </summary>
        public static string Text(string english) { return english == null ? "" : values.TryGetValue(english, out string value) ? value : english; }
    }
}
