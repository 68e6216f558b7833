/*
 * Pure layout, formatting, theming and icon helpers with no shared state, so every call stands
 * alone. InspectorPresentation063 turns raw numbers into safe layout values: it guards against NaN
 * and infinity, splits a width into columns, clamps page indices and formats counts and one-line
 * labels. InterfaceRules063 maps a style key to a UIStyle063 palette, checks colour contrast, and
 * turns a symbol kind into triangles through a caller-supplied callback. Invalid numbers fall back
 * to 0, 1 or a fixed minimum and are not thrown, except for a page size below 1.
 */
using System;
using System.Globalization;
using System.Text;

namespace DorteRel.Reborn
{
    public static class InspectorPresentation063
    {
        public const float ContentWidth = 374f;
        public const float Gap = 8f;
        public const int ItemsPerPage = 12;
        public const int ChildrenPerPage = 10;
        public const int ResearchPerPage = 8;
        public static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }
        /// <summary>
        /// NaN and infinity become 0, so a bar never gets a width outside 0 to 100. For example,
        /// 130 becomes 100.
        /// </summary>
        public static float Percent(float value) { return Finite(value) ? Math.Max(0f, Math.Min(100f, value)) : 0f; }
        /// <summary>
        /// Returns the complement of the clamped deficit. A deficit of 30 leaves 70, and a deficit
        /// of 150 leaves 0.
        /// </summary>
        public static float Reserve(float deficit) { return Finite(deficit) ? 100f - Percent(deficit) : 0f; }
        public static bool VisibleStock(float amount) { return Finite(amount) && amount > 0.001f; }

        /// <summary>
        /// Splits the width evenly after taking out the gaps between columns. With 374, 2 columns
        /// and a gap of 8, each column is (374 - 8) / 2 = 183. Bad input or too little room gives
        /// 0.
        /// </summary>
        public static float ColumnWidth(float width, int columns = 2, float gap = Gap)
        {
            if (!Finite(width) || !Finite(gap) || columns < 1 || gap < 0f) return 0f;
            return Math.Max(0f, (width - gap * (columns - 1)) / columns);
        }

        /// <summary>
        /// The column index is clamped to the valid range first, so column 1 of the default layout
        /// starts at 183 + 8 = 191, and column 7 starts there too.
        /// </summary>
        public static float ColumnX(int column, float width = ContentWidth, int columns = 2,
            float gap = Gap)
        { return Math.Max(0, Math.Min(columns - 1, column)) * (ColumnWidth(width, columns, gap) + gap); }

        /// <summary>
        /// An empty or negative total still counts as one page, so the pager always has a page to
        /// show. With 25 items and 12 per page, the result is 1 + 24 / 12 = 3.
        /// </summary>
        public static int PageCount(int total, int pageSize)
        {
            if (pageSize < 1) throw new ArgumentOutOfRangeException("pageSize");
            return total <= 0 ? 1 : 1 + ((total - 1) / pageSize);
        }

        /// <summary>
        /// Keeps the page between 0 and the last page. Page 5 of 25 items at 12 per page becomes 2.
        /// </summary>
        public static int ClampPage(int page, int total, int pageSize)
        { return Math.Max(0, Math.Min(PageCount(total, pageSize) - 1, page)); }

        public static int PageStart(int page, int total, int pageSize)
        { return ClampPage(page, total, pageSize) * pageSize; }

        /// <summary>
        /// The number of items on the clamped page. For 25 items at 12 per page, page 2 starts at
        /// 24 and holds min(12, 1) = 1 item. A negative total gives 0.
        /// </summary>
        public static int PageLength(int page, int total, int pageSize)
        {
            int left = total - PageStart(page, total, pageSize);
            return Math.Max(0, Math.Min(pageSize, left));
        }

        /// <summary>
        /// The card is at least 44 units tall, or 56 when the requested minimum is not a number.
        /// The measured text gets 24 units of padding, so text 40 tall with a minimum of 30 gives
        /// max(44, 64) = 64.
        /// </summary>
        public static float TextCardHeight(float requestedMinimum, float measuredText)
        {
            float minimum = Finite(requestedMinimum) ? Math.Max(44f, requestedMinimum) : 56f;
            float text = Finite(measuredText) ? Math.Max(0f, measuredText) : 0f;
            return Math.Max(minimum, text + 24f);
        }

        /// <summary>
        /// Abbreviates only from 10,000 up, so 9999 prints in full while 12,345 prints as "12.3k".
        /// Millions and billions use "m" and "b", so 1,500,000 prints as "1.5m". The sign is kept
        /// because the signed value is divided, and the invariant culture always uses a dot as the
        /// decimal mark.
        /// </summary>
        public static string Count(float value)
        {
            if (!Finite(value)) return "--";
            var a = Math.Abs((double)value);
            if (a >= 1000000000d) return (value / 1000000000d).ToString("0.#", CultureInfo.InvariantCulture) + "b";
            if (a >= 1000000d) return (value / 1000000d).ToString("0.#", CultureInfo.InvariantCulture) + "m";
            if (a >= 10000d) return (value / 1000d).ToString("0.#", CultureInfo.InvariantCulture) + "k";
            return value.ToString("0.#", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Collapses every run of whitespace into one space and drops leading and trailing
        /// whitespace. A trailing space is never appended, because it waits for a following
        /// character. Null or blank input gives an empty string, and a limit below 4 is raised to
        /// 4.
        /// </summary>
        public static string SingleLine(string value, int maxCharacters = 64)
        {
            if (string.IsNullOrWhiteSpace(value)) return "";
            maxCharacters = Math.Max(4, maxCharacters);
            var builder = new StringBuilder(Math.Min(value.Length, maxCharacters));
            bool pendingSpace = false;
            foreach (char c in value)
            {
                if (char.IsWhiteSpace(c)) { pendingSpace = builder.Length > 0; continue; }
                // A space is skipped when the builder is already full. The next character then
                // overflows the limit and triggers the cut below anyway.
                if (pendingSpace && builder.Length < maxCharacters) builder.Append(' ');
                pendingSpace = false;
                builder.Append(c);
                // Text that fits exactly keeps all its characters. Only overflow is cut to the
                // limit minus 3, plus "...". With a limit of 10, "Hello   big world" becomes
                // "Hello b...", exactly 10 characters long.
                if (builder.Length > maxCharacters)
                {
                    int cut = maxCharacters - 3;
                    // Steps back one character so the cut never splits a surrogate pair. In that
                    // case the result is one character shorter than the limit.
                    if (cut > 0 && char.IsHighSurrogate(builder[cut - 1])) --cut;
                    builder.Length = cut;
                    builder.Append("...");
                    break;
                }
            }
            return builder.ToString();
        }
    }

    public static class InterfaceRules063
    {
        /// <summary>
        /// Packed as 0xRRGGBB with no alpha byte, which is the layout Luminance reads.
        /// </summary>
        public const uint Paper = 0xf9f4e4, Parchment = 0xf0e7d0, Ink = 0x20312a,
            Forest = 0x19332b, Cream = 0xfff8e6, Gold = 0xae8b49;
        public const float DockHeight = 170f, DockToggleHeight = 44f;

        // Bottom margin kept free for floating notices, with or without the dock.
        public static float NoticeBottom(bool collapsed)
        { return (collapsed ? 0f : DockHeight) + DockToggleHeight + 10f; }

        /// <summary>
        /// These button families get a dark fill with a Cream caption in TryStyle. All other
        /// families get a light fill with an Ink caption.
        /// </summary>
        public static bool DarkButton(string family)
        {
            return family == "B01" || family == "B03" || family == "B05" ||
                family == "B07" || family == "B08";
        }

        /// <summary>
        /// Scales a font minimum by the UI scale, clamped to 0.90 to 1.25, with a non-number scale
        /// taken as 1. The result is at least 10. A positive, finite height then caps it at
        /// floor(height / 1.35), with a floor of 9. For example, 14 at scale 1.2 gives 17, and a
        /// height of 20 caps it at 14.
        /// </summary>
        public static int FitMinimum(int logicalMinimum, float scale, float height)
        {
            if (float.IsNaN(scale) || float.IsInfinity(scale)) scale = 1f;
            scale = Math.Max(0.90f, Math.Min(1.25f, scale));
            int required = Math.Max(10, (int)Math.Round(logicalMinimum * scale));
            if (height > 0f && !float.IsNaN(height) && !float.IsInfinity(height))
            {
                int room = Math.Max(9, (int)Math.Floor(height / 1.35f));
                required = Math.Min(required, room);
            }
            return required;
        }

        /// <summary>
        /// The default style is assigned before any check, so callers get a usable style even when
        /// the result is false. False means the key is empty or matches no known key pattern.
        /// </summary>
        public static bool TryStyle(string key, out UIStyle063 style)
        {
            style = new UIStyle063 { fill = Paper, edge = 0x9b956fu, caption = Ink, radius = 7f, border = 1.2f, alpha = 1f };
            if (string.IsNullOrEmpty(key)) return false;
            int number; bool family;
            // Matches "B", two digits from 01 to 10 and an underscore, so "B03_Hover" counts as a
            // button family and "B11_Hover" does not.
            family = key.Length > 4 && key[0] == 'B' && key[3] == '_' &&
                int.TryParse(key.Substring(1, 2), out number) && number >= 1 && number <= 10;
            bool panel = key.StartsWith("P01_", StringComparison.Ordinal) || key.StartsWith("P02_", StringComparison.Ordinal) || key.StartsWith("P03_", StringComparison.Ordinal) ||
                key.StartsWith("P04_", StringComparison.Ordinal) || key.StartsWith("P05_", StringComparison.Ordinal) || key.StartsWith("P06_", StringComparison.Ordinal) ||
                key.StartsWith("P07_", StringComparison.Ordinal) || key.StartsWith("P08_", StringComparison.Ordinal) || key == "T01_Dark_Wood";
            // A field needs both a state suffix and one of the listed prefixes.
            bool field = (key.EndsWith("_Normal", StringComparison.Ordinal) || key.EndsWith("_Hover", StringComparison.Ordinal) ||
                key.EndsWith("_Pressed", StringComparison.Ordinal) || key.EndsWith("_Disabled", StringComparison.Ordinal) || key.EndsWith("_Focused", StringComparison.Ordinal)) &&
                (key.StartsWith("C08_", StringComparison.Ordinal) || key.StartsWith("C09_", StringComparison.Ordinal) || key.StartsWith("C10_", StringComparison.Ordinal) || key.StartsWith("C06_", StringComparison.Ordinal));
            bool speed = key.StartsWith("C05_", StringComparison.Ordinal);
            bool seal = key.StartsWith("A07_", StringComparison.Ordinal) || key.StartsWith("A07b_", StringComparison.Ordinal) ||
                key.StartsWith("A02_", StringComparison.Ordinal) || key.StartsWith("A02b_", StringComparison.Ordinal);
            bool slider = key == "C04_Slider_Track" || key == "C04_Slider_Fill_Tintable";
            if (!family && !panel && !field && !speed && !seal && !slider && key != "A15_Screen_Dim_Overlay")
            {
                return false;
            }
            // The state flags are found anywhere in the key, so a key containing "Focused" is
            // styled as selected.
            bool disabled = key.Contains("Disabled"), pressed = key.Contains("Pressed"),
                selected = key.Contains("Selected") || key.Contains("Focused"), hover = key.Contains("Hover");
            if (family)
            {
                string file = key.Substring(0, 3); bool dark = DarkButton(file);
                style.caption = dark ? Cream : Ink;
                if (dark)
                {
                    // B05 has its own palette, which ignores the disabled state. For the other
                    // dark families, the order of priority is disabled, then pressed, then
                    // selected, then hover.
                    style.fill = file == "B05" ? (pressed ? 0x632d29u : (selected || hover ? 0x97453au : 0x813a32u)) :
                        (disabled ? 0x586354u : pressed ? Forest : selected ? 0x345d47u : hover ? 0x3c604au : 0x314e3eu);
                    style.edge = disabled ? 0x75816fu : Gold;
                }
                else
                {
                    // B06 always uses the disabled fill, and B04 always uses the selected fill,
                    // whatever state the key names.
                    style.fill = disabled || file == "B06" ? 0xd2d2c2u : pressed ? 0xbccea7u : selected || file == "B04" ? 0xd2dfbeu : hover ? 0xe6ecd3u : Paper;
                    style.edge = disabled ? 0x7a826eu : selected || pressed ? 0x314e3eu : Gold;
                }
                if (selected || hover) style.border = 2f;
            }
            else if (panel)
            {
                bool dark = key.StartsWith("P03_", StringComparison.Ordinal) || key.StartsWith("P06_", StringComparison.Ordinal) || key.StartsWith("P07_", StringComparison.Ordinal) || key.StartsWith("T01_", StringComparison.Ordinal);
                style.fill = dark ? Forest : key.StartsWith("P05_", StringComparison.Ordinal) ? Paper : Parchment;
                style.caption = dark ? Cream : Ink; style.edge = Gold;
            }
            else if (field || seal)
            {
                style.fill = disabled ? 0xd2d2c2u : selected ? 0xd2dfbeu : Paper;
                style.edge = selected ? Forest : 0x9b956fu; if (selected) style.border = 2f;
            }
            // Checked outside the branch chain, so the speed style is applied after any earlier
            // branch, as are the slider and overlay keys below.
            if (speed)
            {
                style.round = true; style.radius = 23f; style.border = 3f;
                style.fill = disabled ? 0xd2d2c2u : pressed ? Forest : hover ? 0xe4ecd5u : Paper;
                style.edge = disabled ? 0x75816fu : pressed ? Gold : Forest;
            }
            if (key == "C04_Slider_Track") { style.fill = 0xbfc3acu; style.edge = 0x586558u; style.radius = 6f; }
            if (key == "C04_Slider_Fill_Tintable") { style.fill = style.edge = 0xFFFFFFu; style.border = 0f; }
            // The overlay is a flat, partly transparent sheet with no rounding or border.
            if (key == "A15_Screen_Dim_Overlay") { style.fill = style.edge = 0x050f0bu; style.alpha = .57f; style.radius = style.border = 0f; }
            return true;
        }

        /// <summary>
        /// Unpacks each 8-bit channel from 0xRRGGBB, linearises it with the sRGB transfer curve and
        /// sums the weighted channels. The result runs from 0 for 0x000000 to 1 for 0xFFFFFF, and
        /// any bits above 24 are ignored.
        /// </summary>
        public static double Luminance(uint rgb)
        {
            double Channel(int shift)
            {
                double c = ((rgb >> shift) & 255) / 255.0;
                return c <= .04045 ? c / 12.92 : Math.Pow((c + .055) / 1.055, 2.4);
            }
            return .2126 * Channel(16) + .7152 * Channel(8) + .0722 * Channel(0);
        }

        /// <summary>
        /// The order of the arguments does not matter. Identical colours give 1, and black against
        /// white gives (1 + .05) / (0 + .05) = 21.
        /// </summary>
        public static double Contrast(uint a, uint b)
        {
            double x = Luminance(a), y = Luminance(b);
            return (Math.Max(x, y) + .05) / (Math.Min(x, y) + .05);
        }

        /// <summary>
        /// Coordinates lie in a unit square, with larger y drawn as up, since the Up chevron peaks
        /// at y .65. Every shape is sent to the callback as triangles with three x,y corner pairs.
        /// A kind without a case draws nothing.
        /// </summary>
        public static void Symbol(UISymbolKind063 kind, Action<float, float, float, float, float, float> triangle)
        {
            // Turns a line segment into a quad of two triangles, offset by half the width along
            // its normal. A zero-length segment is skipped, because its normal would divide by
            // zero.
            void Stroke(float ax, float ay, float bx, float by, float width = 0.075f)
            {
                float dx = bx - ax, dy = by - ay, length = (float)Math.Sqrt(dx * dx + dy * dy);
                if (length < 0.00001f) return;
                float nx = -dy / length * width * 0.5f, ny = dx / length * width * 0.5f;
                triangle(ax + nx, ay + ny, ax - nx, ay - ny, bx - nx, by - ny);
                triangle(ax + nx, ay + ny, bx - nx, by - ny, bx + nx, by + ny);
            }
            // Approximates the arc from start to end, in radians, with 24 straight strokes.
            // Passing 6.2831855 as the end closes a full circle.
            void Arc(float x, float y, float radius, float start = 0f, float end = 6.2831855f)
            {
                const int n = 24;
                for (int i = 0; i < n; ++i)
                {
                    float a0 = start + (end - start) * i / n, a1 = start + (end - start) * (i + 1) / n;
                    Stroke(x + (float)Math.Cos(a0) * radius, y + (float)Math.Sin(a0) * radius,
                        x + (float)Math.Cos(a1) * radius, y + (float)Math.Sin(a1) * radius, .065f);
                }
            }
            // Outlines a rectangle from its corner (x, y) with size w by h.
            void Frame(float x, float y, float w, float h) { Stroke(x, y, x + w, y); Stroke(x + w, y, x + w, y + h); Stroke(x + w, y + h, x, y + h); Stroke(x, y + h, x, y); }
            void Person() { Arc(.5f, .72f, .13f, 0, 6.2831855f); Stroke(.25f, .20f, .28f, .40f); Stroke(.28f, .40f, .50f, .48f); Stroke(.50f, .48f, .72f, .40f); Stroke(.72f, .40f, .75f, .20f); Stroke(.25f, .20f, .75f, .20f); }
            switch (kind)
            {
                case UISymbolKind063.Left: Stroke(.65f, .8f, .35f, .5f, .1f); Stroke(.35f, .5f, .65f, .2f, .1f); break;
                case UISymbolKind063.Right: Stroke(.35f, .8f, .65f, .5f, .1f); Stroke(.65f, .5f, .35f, .2f, .1f); break;
                case UISymbolKind063.Up: Stroke(.2f, .35f, .5f, .65f, .1f); Stroke(.5f, .65f, .8f, .35f, .1f); break;
                case UISymbolKind063.Down: Stroke(.2f, .65f, .5f, .35f, .1f); Stroke(.5f, .35f, .8f, .65f, .1f); break;
                case UISymbolKind063.Close: Stroke(.25f, .25f, .75f, .75f); Stroke(.25f, .75f, .75f, .25f); break;
                case UISymbolKind063.Plus: Stroke(.2f, .5f, .8f, .5f); Stroke(.5f, .2f, .5f, .8f); break;
                case UISymbolKind063.Minus: Stroke(.2f, .5f, .8f, .5f); break;
                case UISymbolKind063.Male: Arc(.4f, .4f, .23f, 0, 6.2831855f); Stroke(.57f, .57f, .82f, .82f); Stroke(.59f, .82f, .82f, .82f); Stroke(.82f, .82f, .82f, .59f); break;
                case UISymbolKind063.Female: Arc(.5f, .65f, .22f, 0, 6.2831855f); Stroke(.5f, .43f, .5f, .13f); Stroke(.34f, .25f, .66f, .25f); break;
                case UISymbolKind063.Play: triangle(.3f, .18f, .3f, .82f, .8f, .5f); break;
                case UISymbolKind063.Pause: Stroke(.35f, .22f, .35f, .78f, .15f); Stroke(.65f, .22f, .65f, .78f, .15f); break;
                case UISymbolKind063.Check: Stroke(.18f, .48f, .4f, .26f, .09f); Stroke(.4f, .26f, .82f, .75f, .09f); break;
                case UISymbolKind063.Home: Stroke(.12f, .5f, .5f, .83f); Stroke(.5f, .83f, .88f, .5f); Frame(.25f, .17f, .5f, .42f); Frame(.44f, .17f, .14f, .24f); break;
                case UISymbolKind063.Person: Person(); break;
                case UISymbolKind063.Clock: Arc(.5f, .5f, .34f, 0, 6.2831855f); Stroke(.5f, .5f, .5f, .73f); Stroke(.5f, .5f, .69f, .4f); break;
                case UISymbolKind063.Chat: Frame(.16f, .32f, .68f, .48f); Stroke(.30f, .32f, .30f, .15f); Stroke(.30f, .15f, .50f, .32f); Stroke(.30f, .56f, .70f, .56f); break;
                case UISymbolKind063.Bell: Arc(.5f, .6f, .25f, 0, 3.141593f); Stroke(.25f, .6f, .2f, .28f); Stroke(.75f, .6f, .8f, .28f); Stroke(.2f, .28f, .8f, .28f); Stroke(.43f, .14f, .57f, .14f); break;
                case UISymbolKind063.Pin: Arc(.5f, .63f, .23f, 0, 6.2831855f); Stroke(.29f, .52f, .5f, .14f); Stroke(.5f, .14f, .71f, .52f); Arc(.5f, .63f, .05f, 0, 6.2831855f); break;
                case UISymbolKind063.Details: Arc(.5f, .5f, .34f, 0, 6.2831855f); Stroke(.5f, .28f, .5f, .53f); Stroke(.5f, .65f, .5f, .72f, .08f); break;
                case UISymbolKind063.Grid: Frame(.18f, .18f, .24f, .24f); Frame(.58f, .18f, .24f, .24f); Frame(.18f, .58f, .24f, .24f); Frame(.58f, .58f, .24f, .24f); break;
                case UISymbolKind063.Heart: Stroke(.5f, .18f, .16f, .53f); Stroke(.16f, .53f, .18f, .72f); Stroke(.18f, .72f, .35f, .82f); Stroke(.35f, .82f, .5f, .68f); Stroke(.5f, .68f, .65f, .82f); Stroke(.65f, .82f, .82f, .72f); Stroke(.82f, .72f, .84f, .53f); Stroke(.84f, .53f, .5f, .18f); break;
                // A vertical stem with three pairs of diagonal strokes that start at y .32, .51
                // and .70.
                case UISymbolKind063.Food: Stroke(.5f, .15f, .5f, .85f); for (int i = 0; i < 3; ++i) { float y = .32f + i * .19f; Stroke(.5f, y, .27f, y + .15f); Stroke(.5f, y, .73f, y + .15f); } break;
                case UISymbolKind063.Water: Arc(.5f, .39f, .23f, 3.141593f, 6.2831855f); Stroke(.27f, .39f, .5f, .85f); Stroke(.5f, .85f, .73f, .39f); break;
                case UISymbolKind063.Energy: triangle(.56f, .88f, .22f, .45f, .52f, .45f); triangle(.48f, .55f, .78f, .55f, .44f, .12f); break;
                case UISymbolKind063.Leaf: Stroke(.2f, .15f, .75f, .75f); Stroke(.25f, .28f, .24f, .57f); Stroke(.24f, .57f, .5f, .78f); Stroke(.5f, .78f, .83f, .83f); Stroke(.83f, .83f, .78f, .48f); Stroke(.78f, .48f, .52f, .26f); Stroke(.52f, .26f, .25f, .28f); break;
                case UISymbolKind063.Shield: Stroke(.18f, .78f, .5f, .86f); Stroke(.5f, .86f, .82f, .78f); Stroke(.82f, .78f, .76f, .39f); Stroke(.76f, .39f, .5f, .15f); Stroke(.5f, .15f, .24f, .39f); Stroke(.24f, .39f, .18f, .78f); break;
                // Eight rays, one every 45 degrees, each running from radius .3 to radius .4
                // outside the circle of radius .2.
                case UISymbolKind063.Sun: Arc(.5f, .5f, .2f, 0, 6.2831855f); for (int i = 0; i < 8; ++i) { double a = i * Math.PI / 4; Stroke(.5f + (float)Math.Cos(a) * .3f, .5f + (float)Math.Sin(a) * .3f, .5f + (float)Math.Cos(a) * .4f, .5f + (float)Math.Sin(a) * .4f); } break;
                case UISymbolKind063.Moon: Arc(.5f, .5f, .34f, .85f, 5.43f); Arc(.69f, .5f, .3f, 1.62f, 4.66f); break;
                case UISymbolKind063.Locked: Frame(.25f, .15f, .5f, .4f); Arc(.5f, .55f, .16f, 0, 3.141593f); break;
            }
        }
    }

}
