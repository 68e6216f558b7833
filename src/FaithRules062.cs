/*
 * Supplies faith profiles and moves them to and from a strict JSON form. Fixed real-world presets
 * are built through one helper that adds shared wording and defaults. Procedural profiles come
 * from a hash of the world seed, and each part of the profile is read from a different slice of
 * that one number. Export writes a fixed set of 18 fields, and TryParse accepts only that same
 * set, each exactly once. Imports are marked Custom and must still pass
 * FaithRules062.ValidDefinition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace DorteRel.Reborn
{
    public static class FaithCatalogData062
    {
        /// <summary>
        /// Builds a new list of eleven presets on each call, so callers may change it freely. Each
        /// preset's palette index and annual gathering day are given in its argument list.
        /// </summary>
        public static List<FaithDefinition062> RealProfiles()
        {
            List<FaithDefinition062> profiles = new List<FaithDefinition062>();
            profiles.Add(Real("christianity", "Christianity", "Church", "Community minister", FaithSymbol062.Cross, FaithArchitecture062.Spire, 0, "Prayer and worship", "Reading and discussing scripture", "Care for neighbours", "Community thanksgiving", 274));
            profiles.Add(Real("islam", "Islam", "Mosque", "Community prayer leader", FaithSymbol062.Crescent, FaithArchitecture062.Dome, 1, "Worship of one God", "Prayer and study", "Charitable giving", "Community gathering", 90));
            profiles.Add(Real("hindu-traditions", "Hindu traditions", "Mandir", "Community caretaker", FaithSymbol062.Lotus, FaithArchitecture062.TempleCourtyard, 2, "Dharma and reflection", "Devotion and learning", "Service within community life", "Community lights gathering", 300));
            profiles.Add(Real("buddhism", "Buddhism", "Buddhist temple", "Practice facilitator", FaithSymbol062.DharmaWheel, FaithArchitecture062.Pagoda, 3, "Mindful practice", "Compassion and understanding", "Study and reflection", "Community mindfulness day", 140));
            profiles.Add(Real("judaism", "Judaism", "Synagogue", "Community teacher", FaithSymbol062.StarOfDavid, FaithArchitecture062.PrayerHall, 4, "Torah study", "Communal prayer", "Care and responsibility", "Community study gathering", 240));
            profiles.Add(Real("sikhism", "Sikhism", "Gurdwara", "Community sevadar", FaithSymbol062.Khanda, FaithArchitecture062.Gurdwara, 5, "Remembrance and learning", "Seva: voluntary service", "Sharing langar with visitors", "Community service gathering", 104));
            profiles.Add(Real("bahai", "Baha'i Faith", "House of Worship", "Community volunteer", FaithSymbol062.NinePointStar, FaithArchitecture062.NineSided, 6, "Unity of humanity", "Prayer and meditation", "Worship connected with service", "Community unity gathering", 80));
            profiles.Add(Real("jainism", "Jainism", "Jain temple", "Community caretaker", FaithSymbol062.OpenPalm, FaithArchitecture062.TempleCourtyard, 7, "Ahimsa: nonviolence", "Self-reflection and restraint", "Learning with care for living beings", "Community reflection day", 250));
            profiles.Add(Real("shinto", "Shinto", "Jinja shrine", "Shrine caretaker", FaithSymbol062.Torii, FaithArchitecture062.ToriiShrine, 2, "Reverence for kami", "Gratitude and local observance", "Seasonal community gatherings", "Local seasonal gathering", 182));
            profiles.Add(Real("daoism", "Daoism", "Daoist temple", "Community caretaker", FaithSymbol062.YinYang, FaithArchitecture062.TempleCourtyard, 3, "Learning about the Dao", "Cultivation and practice", "Reflection on balance", "Community cultivation day", 200));
            profiles.Add(Real("zoroastrianism", "Zoroastrianism", "Fire temple", "Community caretaker", FaithSymbol062.Flame, FaithArchitecture062.FireSanctuary, 5, "Good thoughts", "Good words", "Good deeds", "Community renewal gathering", 81));
            return profiles;
        }
        /// <summary>
        /// Keys are "real." plus the id. gatheringDays is always 7. festivalLength and the study,
        /// sharedMeals and remembrance flags keep the FaithDefinition062 defaults.
        /// </summary>
        private static FaithDefinition062 Real(string id,string name,string building,string steward,FaithSymbol062 symbol,FaithArchitecture062 architecture,int palette,string teaching1,string teaching2,string teaching3,string festival,int day)
        {
            return new FaithDefinition062 { key = "real." + id, name = name, kind = FaithProfileKind062.Real, description = "Broad historical-world preset. Local practices and architecture vary. Its annual gathering uses an editable game-calendar date, not a claim about a real religious calendar.", institutionName = building, stewardTitle = steward, symbol = symbol, architecture = architecture, palette = palette, teaching1 = teaching1, teaching2 = teaching2, teaching3 = teaching3, festivalName = festival, festivalDay = day, gatheringDays = 7 };
        }
        /// <summary>
        /// The same seed always yields the same profile, since every choice comes from one hash of
        /// "DorteRel faith " plus the invariant-culture seed.
        /// </summary>
        public static FaithDefinition062 Procedural(int seed)
        {
            uint value = FaithRules062.Hash("DorteRel faith " + seed.ToString(CultureInfo.InvariantCulture));
            string[] nouns = { "Returning Light", "Quiet Grove", "Open Sky", "Shared Hearth", "Patient River", "Distant Stars", "Living Garden", "Listening Hills" };
            string[] forms = { "Fellowship", "Circle", "Tradition", "Assembly" };
            string[] practices = { "Listen to neighbours before judging", "Keep stories of those who came before", "Share what can be spared", "Study the changing seasons", "Care for the places that sustain life", "Make room for questions", "Practice gratitude through useful work", "Welcome peaceful conversation" };
            string[] festivals = { "Day of Returning Light", "Gathering of Seeds", "Evening of Stories", "Day of Shared Water", "First Lantern Gathering", "Festival of Open Doors", "Day of Remembered Names", "Garden Assembly" };
            // The noun uses the low three bits and the form uses the next two. For example, value
            // 1000 gives 1000 % 8 = 0, "Returning Light", and 125 % 4 = 1, "Circle", so the name
            // is "Circle of the Returning Light".
            string name = forms[(value / 8) % 4] + " of the " + nouns[value % 8];
            return new FaithDefinition062
            {
                key = "proc." + value.ToString("x8"), name = name, kind = FaithProfileKind062.Procedural,
                description = "A fictional tradition generated from this world's seed and local history. Participants may preserve it, leave it or found a new fellowship.",
                institutionName = (value & 1u) == 0 ? "Gathering hall" : "Wayside shrine", stewardTitle = "Volunteer keeper",
                teaching1 = practices[(value / 32) % 8], teaching2 = practices[((value / 256) + 3) % 8], teaching3 = practices[((value / 2048) + 5) % 8],
                symbol = (FaithSymbol062)(value % 5), architecture = (FaithArchitecture062)((value / 16384) % 2), palette = (int)(value % 8),
                gatheringDays = 3 + (int)((value / 131072) % 8), festivalName = festivals[(value / 1048576) % 8],
                festivalDay = 1 + (int)(value % 365), festivalLength = 2
            };
        }
    }

    /// <summary>
    /// A hand-written reader and writer for one flat JSON object, so the accepted format is exactly
    /// what this code checks.
    /// </summary>
    public static class FaithJson062
    {
        public const int MaxCharacters = 8192;
        /// <summary>
        /// Fields are written in a fixed order with schema first. Enums are written by name and
        /// null strings as "". The key and parentKey fields are never written.
        /// </summary>
        public static string Export(FaithDefinition062 d)
        {
            if (d == null) return "";
            StringBuilder b = new StringBuilder("{\n  \"schema\": 1");
            Field(b, "name", d.name); Field(b, "description", d.description); Field(b, "institutionName", d.institutionName);
            Field(b, "stewardTitle", d.stewardTitle); Field(b, "teaching1", d.teaching1); Field(b, "teaching2", d.teaching2);
            Field(b, "teaching3", d.teaching3); Field(b, "festivalName", d.festivalName); Field(b, "symbol", d.symbol.ToString());
            Field(b, "architecture", d.architecture.ToString()); Number(b, "palette", d.palette); Number(b, "gatheringDays", d.gatheringDays);
            Number(b, "festivalDay", d.festivalDay); Number(b, "festivalLength", d.festivalLength);
            Flag(b, "study", d.study); Flag(b, "sharedMeals", d.sharedMeals); Flag(b, "remembrance", d.remembrance);
            return b.Append("\n}").ToString();
        }
        /// <summary>
        /// Every key after schema gets a leading comma, which works only because schema is always
        /// written first.
        /// </summary>
        private static void Key(StringBuilder b, string key) { b.Append(",\n  "); Quote(b, key); b.Append(": "); }
        private static void Field(StringBuilder b, string key, string value) { Key(b, key); Quote(b, value ?? ""); }
        private static void Number(StringBuilder b, string key, int value) { Key(b, key); b.Append(value.ToString(CultureInfo.InvariantCulture)); }
        private static void Flag(StringBuilder b, string key, bool value) { Key(b, key); b.Append(value ? "true" : "false"); }
        /// <summary>
        /// Only quotes and backslashes are escaped; every other character is copied as is.
        /// </summary>
        private static void Quote(StringBuilder b, string value)
        {
            b.Append('"');
            foreach (char c in value) { if (c == '"' || c == '\\') b.Append('\\'); b.Append(c); }
            b.Append('"');
        }
        /// <summary>
        /// The failure reason starts as a generic message. Only an unknown field and a
        /// ValidDefinition failure give a more specific one.
        /// </summary>
        public static bool TryParse(string json, out FaithDefinition062 definition, out string reason)
        {
            definition = null; reason = "The profile must be a complete schema-1 faith JSON object with supported fields and values.";
            if (string.IsNullOrWhiteSpace(json) || json.Length > MaxCharacters) return false;
            Parser p = new Parser(json); HashSet<string> fields = new HashSet<string>();
            // Imported profiles are always Custom, whatever they claim, and their key stays unset.
            FaithDefinition062 d = new FaithDefinition062 { kind = FaithProfileKind062.Custom }; int schema = 0;
            if (!p.Token('{')) return false;
            do
            {
                // Rejects anything that is not a quoted key, a key seen before in this object, or
                // a key without a following colon.
                if (!p.String(out string key) || !fields.Add(key) || !p.Token(':')) return false;
                switch (key)
                {
                    case "schema": if (!p.Integer(out schema)) return false; break;
                    case "name": if (!p.String(out d.name)) return false; break;
                    case "description": if (!p.String(out d.description)) return false; break;
                    case "institutionName": if (!p.String(out d.institutionName)) return false; break;
                    case "stewardTitle": if (!p.String(out d.stewardTitle)) return false; break;
                    case "teaching1": if (!p.String(out d.teaching1)) return false; break;
                    case "teaching2": if (!p.String(out d.teaching2)) return false; break;
                    case "teaching3": if (!p.String(out d.teaching3)) return false; break;
                    case "festivalName": if (!p.String(out d.festivalName)) return false; break;
                    // TryParse also accepts numeric strings such as "99", so IsDefined is what
                    // restricts the value to named members. Matching is case-sensitive.
                    case "symbol": if (!p.String(out string symbol) || !Enum.TryParse(symbol, false, out d.symbol) || !Enum.IsDefined(typeof(FaithSymbol062), d.symbol)) return false; break;
                    case "architecture": if (!p.String(out string architecture) || !Enum.TryParse(architecture, false, out d.architecture) || !Enum.IsDefined(typeof(FaithArchitecture062), d.architecture)) return false; break;
                    case "palette": if (!p.Integer(out d.palette)) return false; break;
                    case "gatheringDays": if (!p.Integer(out d.gatheringDays)) return false; break;
                    case "festivalDay": if (!p.Integer(out d.festivalDay)) return false; break;
                    case "festivalLength": if (!p.Integer(out d.festivalLength)) return false; break;
                    case "study": if (!p.Boolean(out d.study)) return false; break;
                    case "sharedMeals": if (!p.Boolean(out d.sharedMeals)) return false; break;
                    case "remembrance": if (!p.Boolean(out d.remembrance)) return false; break;
                    default: reason = "Unsupported faith field: " + key; return false;
                }
            } while (p.Peek('}') ? false : p.Token(','));
            // Requires the closing brace, nothing after it, schema 1, and all 18 fields, with 17
            // plus schema. It then hands the object to ValidDefinition, which may overwrite the
            // reason.
            if (!p.Token('}') || !p.End || schema != 1 || fields.Count != 18 || !FaithRules062.ValidDefinition(d, out reason, false)) return false;
            definition = d; reason = null; return true;
        }
        /// <summary>
        /// A single forward cursor over the text. Each method skips JSON whitespace first and, on
        /// success, moves past what it read.
        /// </summary>
        private sealed class Parser
        {
            private readonly string text; private int position;
            public Parser(string text) { this.text = text; }
            private void Space() { while (position < text.Length && (text[position] == ' ' || text[position] == '\t' || text[position] == '\r' || text[position] == '\n')) position++; }
            public bool End { get { Space(); return position == text.Length; } }
            public bool Peek(char token) { Space(); return position < text.Length && text[position] == token; }
            public bool Token(char token) { if (!Peek(token)) return false; position++; return true; }
            /// <summary>
            /// Matches the literal words true or false.
            /// </summary>
            public bool Boolean(out bool value)
            {
                Space(); value = false;
                if (position + 4 <= text.Length && string.CompareOrdinal(text, position, "true", 0, 4) == 0) { position += 4; value = true; return true; }
                if (position + 5 <= text.Length && string.CompareOrdinal(text, position, "false", 0, 5) == 0) { position += 5; return true; }
                return false;
            }
            /// <summary>
            /// JSON-style integers only: an optional minus sign and at least one digit, with no
            /// leading zeros. "0" and "-5" pass but "007" fails. Values beyond int range make
            /// TryParse return false.
            /// </summary>
            public bool Integer(out int value)
            {
                Space(); value = 0; int start = position;
                if (position < text.Length && text[position] == '-') position++;
                int digits = position;
                while (position < text.Length && text[position] >= '0' && text[position] <= '9') position++;
                if (position == digits || (position - digits > 1 && text[digits] == '0')) return false;
                return int.TryParse(text.Substring(start, position - start), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }
            public bool String(out string value)
            {
                value = null; if (!Token('"')) return false; StringBuilder b = new StringBuilder();
                while (position < text.Length)
                {
                    char c = text[position++];
                    if (c == '"') { value = b.ToString(); return FaithRules062.Text(value, MaxCharacters, true); }
                    if (c < ' ') return false;
                    if (c != '\\') { b.Append(c); continue; }
                    if (position >= text.Length) return false; c = text[position++];
                    if (c == '\\' || c == '"' || c == '/') b.Append(c);
                    else if (c == 'u' && position + 4 <= text.Length && ushort.TryParse(text.Substring(position, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ushort code)) { b.Append((char)code); position += 4; }
                    else return false;
                }
                return false;
            }
        }
    }
}
