/*
 * Writes a world or a whole universe save as JSON text piece by piece, and holds the rule formulas
 * and serializable records of the civic layer. WriteWorld serializes everything except list and
 * array fields in one JsonUtility call. It then feeds each such collection through a scratch shell
 * object 256 records at a time, cuts the array body out of each result with RootJsonFields062 and
 * appends it. ChunkedSaveProgress062 counts written records and the current planet so another
 * thread can read them. The rule methods keep no state and only map inputs to scores, rates and
 * decisions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DorteRel.Reborn
{
    public static class RootJsonFields062
    {
        /// <summary>
        /// Walks the text once and yields each top-level field lazily, without parsing its value. A
        /// value runs until a comma or closing bracket at nesting depth zero, and brackets inside
        /// quoted strings are ignored. For {"a":[1,2],"b":"x,y"} it yields a→[1,2] and b→"x,y". An
        /// empty object yields nothing.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> Read(string json)
        {
            if (string.IsNullOrWhiteSpace(json) || json[0] != '{') throw new InvalidDataException("Expected a JSON object.");
            int i = 1;
            while (i < json.Length)
            {
                while (i < json.Length && (char.IsWhiteSpace(json[i]) || json[i] == ',')) i++;
                if (i >= json.Length || json[i] == '}') yield break;
                // Field names must be quoted and may not contain escapes, so the name is the raw
                // text between the quotes.
                if (json[i++] != '"') throw new InvalidDataException("Expected a JSON field.");
                int start = i;
                while (i < json.Length && json[i] != '"')
                {
                    if (json[i] == '\\') throw new InvalidDataException("Escaped field identifiers are unsupported.");
                    i++;
                }
                if (i >= json.Length) throw new InvalidDataException("Incomplete JSON field.");
                string field = json.Substring(start, i++ - start);
                while (i < json.Length && char.IsWhiteSpace(json[i])) i++;
                if (i >= json.Length || json[i++] != ':') throw new InvalidDataException("Missing JSON separator.");
                while (i < json.Length && char.IsWhiteSpace(json[i])) i++;
                int valueStart = i, depth = 0;
                bool text = false, escaped = false;
                while (i < json.Length)
                {
                    char c = json[i];
                    if (text)
                    {
                        if (escaped) escaped = false;
                        else if (c == '\\') escaped = true;
                        else if (c == '"') text = false;
                    }
                    else if (c == '"') text = true;
                    else if (c == '[' || c == '{') depth++;
                    else if (c == ']' || c == '}')
                    {
                        // A closing bracket at depth zero belongs to the enclosing object, so it
                        // ends the value without being consumed.
                        if (depth == 0) break;
                        depth--;
                    }
                    else if (c == ',' && depth == 0) break;
                    i++;
                }
                // Fails on an unterminated string or bracket, on an empty value such as "a":, or
                // on input that ends before the object's closing brace.
                if (text || depth != 0 || i == valueStart || i >= json.Length) throw new InvalidDataException("Incomplete JSON value.");
                yield return new KeyValuePair<string, string>(field, json.Substring(valueStart, i - valueStart).Trim());
                // The value ended on the root's closing brace, so no more fields follow; otherwise
                // it ended on a comma, which the next pass skips.
                if (json[i] == '}') yield break;
            }
        }

        /// <summary>
        /// Returns the first matching field's raw text and reads fields only up to that match.
        /// </summary>
        public static string Value(string json, string field)
        {
            foreach (KeyValuePair<string, string> entry in Read(json))
                if (entry.Key == field) return entry.Value;
            throw new InvalidDataException("Missing serialized field: " + field);
        }
    }

    /// <summary>
    /// Counters that one thread updates while saving and others may poll. Records grows through
    /// atomic adds, and Planet is a one-based slot index set before each planet is written.
    /// </summary>
    public sealed class ChunkedSaveProgress062
    {
        private int records; private int planet;
        public int Records { get { return Volatile.Read(ref records); } }
        public int Planet { get { return Volatile.Read(ref planet); } }
        internal void SetPlanet(int value) { Volatile.Write(ref planet, value); }
        internal void Add(int value) { Interlocked.Add(ref records, value); }
    }

    public static class ChunkedSave062
    {
        /// <summary>
        /// A collection of 600 records is written in chunks of 256, 256 and 88, and each chunk is
        /// added to progress as it finishes.
        /// </summary>
        public const int RecordsPerChunk = 256;
        private static readonly System.Reflection.FieldInfo[] fields = typeof(WorldState).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        /// <summary>
        /// Mirrors what JsonUtility writes: public or [SerializeField] instance fields that are
        /// neither readonly nor [NonSerialized].
        /// </summary>
        private static bool Serialized(System.Reflection.FieldInfo f) { return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(UnityEngine.SerializeField), true)); }
        private static bool Collection(System.Reflection.FieldInfo f) { return f.FieldType.IsArray || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)); }

        /// <summary>
        /// The source must not be mid-tick. It is only read; all assignments go to the shell from
        /// SaveShell062. Collection fields are written after all other fields, in the order of the
        /// cached field list.
        /// </summary>
        public static void WriteWorld(TextWriter writer, WorldState source, ChunkedSaveProgress062 progress = null)
        {
            if (source == null || source.IsStepping) throw new InvalidOperationException("Save requires a completed world tick.");
            WorldState shell = source.SaveShell062();
            List<System.Reflection.FieldInfo> bulk = new List<System.Reflection.FieldInfo>();
            foreach (System.Reflection.FieldInfo field in fields)
                if (Serialized(field) && Collection(field)) { bulk.Add(field); field.SetValue(shell, null); }
            HashSet<string> bulkFields = new HashSet<string>();
            foreach (System.Reflection.FieldInfo field in bulk) bulkFields.Add(field.Name);
            writer.Write('{');
            bool wroteField = false;
            foreach (KeyValuePair<string, string> entry in RootJsonFields062.Read(UnityEngine.JsonUtility.ToJson(shell)))
                if (!bulkFields.Contains(entry.Key)) { if (wroteField) writer.Write(','); wroteField = true; SaveStorage.WriteJsonString(writer, entry.Key); writer.Write(':'); writer.Write(entry.Value); }
            foreach (System.Reflection.FieldInfo field in fields)
                if (Serialized(field) && !field.FieldType.IsValueType) field.SetValue(shell, null);
            foreach (System.Reflection.FieldInfo field in bulk)
            {
                if (wroteField) writer.Write(',');
                wroteField = true;
                SaveStorage.WriteJsonString(writer, field.Name);
                writer.Write(':'); writer.Write('[');
                // Records are read from the source itself; a null collection counts as empty and
                // is written as [].
                System.Collections.IList values = field.GetValue(source) as System.Collections.IList;
                int total = values != null ? values.Count : 0; Type item = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
                for (int offset = 0; offset < total; offset += RecordsPerChunk)
                {
                    int count = Math.Min(RecordsPerChunk, total - offset);
                    // Arrays are created at the chunk's exact length and filled by index, while
                    // lists are created empty and appended to.
                    System.Collections.IList part = field.FieldType.IsArray ? (System.Collections.IList)Array.CreateInstance(item, count) : (System.Collections.IList)Activator.CreateInstance(field.FieldType);
                    for (int i = 0; i < count; i++) if (field.FieldType.IsArray) part[i] = values[offset + i]; else part.Add(values[offset + i]);
                    field.SetValue(shell, part);
                    // The chunk is serialized in its own field's slot so JsonUtility applies the
                    // element type's rules, then only that field's array text is taken back out.
                    string json = RootJsonFields062.Value(UnityEngine.JsonUtility.ToJson(shell), field.Name);
                    if (json.Length < 2 || json[0] != '[' || json[json.Length - 1] != ']') throw new InvalidDataException("Collection was not serialized: " + field.Name);
                    if (offset > 0) writer.Write(',');
                    // Brackets are stripped so consecutive chunks join into one array, with a
                    // comma between chunk bodies.
                    writer.Write(json.Substring(1, json.Length - 2));
                    // Resetting the slot keeps this chunk out of the next collection's
                    // serializations.
                    field.SetValue(shell, null);
                    if (progress != null) progress.Add(count);
                }
                writer.Write(']');
            }
            writer.Write('}');
        }

        /// <summary>
        /// header must be a JSON object text. Its last character, expected to be the closing brace,
        /// is dropped so the planets array can be appended inside it.
        /// </summary>
        internal static void WriteUniverse(TextWriter writer, UniverseData source, string header, ChunkedSaveProgress062 progress)
        {
            writer.Write(header.Substring(0, header.Length - 1)); writer.Write(",\"planets\":[");
            for (int slot = 0; slot < source.planets.Count; slot++)
            {
                // Every slot needs a prepared runtime world; the first missing one stops the save
                // partway, leaving the text already written.
                if (slot > 0) writer.Write(','); progress.SetPlanet(slot + 1); PlanetSlot entry = source.planets[slot]; WorldState world = entry.runtime;
                if (world == null) throw new InvalidDataException("Planet was not prepared for saving.");
                // The configured conditions replace the slot's setup only when the world was
                // configured and holds non-null conditions.
                writer.Write("{\"setup\":"); writer.Write(UnityEngine.JsonUtility.ToJson(world.configuredPlanet && world.planetConditions != null ? world.planetConditions : entry.setup));
                writer.Write(",\"state\":"); WriteWorld(writer, world, progress); writer.Write('}');
            }
            writer.Write("]}");
        }
    }

    [Serializable] public class CivilizationCalendar { public int nation; public int epochDay; public int kind; public int observedDay; public string name; public int[] months; public string[] monthNames; public bool discovered; }
    public static class CivilizationRules061
    {
        public static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }
        public static float Clamp01(float value) { return Math.Max(0f, Math.Min(1f, value)); }
        /// <summary>
        /// Unmet amount as a share of population, clamped to 0..1: 30 unmet for 120 people gives
        /// .25, and a zero or negative population gives 0.
        /// </summary>
        public static float Need(float unmet, int population) { return population > 0 ? Clamp01(unmet / population) : 0f; }
        /// <summary>
        /// Each input is capped before weighting, so the base score tops out at 30+12+9.6+4 = 55.6.
        /// Help 20, work 40, relationships 5 and learning 10 give 12+6+6+1 = 25. Government then
        /// adds 12 for a Stewardship incumbent, 20 for HereditaryCourt adult kin, or up to 12 more
        /// from relationships under ElectedAssembly.
        /// </summary>
        public static float CandidateScore(Government061 government, float help, float work, float relationships, float learning, bool incumbent, bool adultKin)
        {
            float score = Math.Min(50f, help) * 0.6f + Math.Min(80f, work) * 0.15f + Math.Min(8f, relationships) * 1.2f + Math.Min(40f, learning) * 0.1f;
            if (government == Government061.Stewardship && incumbent) score += 12f;
            if (government == Government061.HereditaryCourt && adultKin) score += 20f;
            if (government == Government061.ElectedAssembly) score += Math.Min(8f, relationships) * 1.5f;
            return score;
        }
        /// <summary>
        /// Rate per policy, with .10 for any policy not listed.
        /// </summary>
        public static float Tax(CivicPolicy061 policy)
        {
            switch (policy)
            {
                case CivicPolicy061.Conservation: return .08f;
                case CivicPolicy061.Security: return .14f;
                case CivicPolicy061.Education: return .12f;
                case CivicPolicy061.FoodAndCare: return .12f;
                default: return .10f;
            }
        }
        /// <summary>
        /// Zero unless food is at least .25, equipment is positive and health is at least 30.
        /// Training 50, equipment 50 and health 80 give (.6+.6)×(.5+.5)×.8 = .96; the ceiling is
        /// 1.8×1.5×1 = 2.7.
        /// </summary>
        public static float Force(float training, float equipment, float food, float health)
        {
            return food < .25f || equipment <= 0f || health < 30f ? 0f : (.6f + Math.Min(100f, Math.Max(0f, training)) * .012f) * (.5f + Math.Min(100f, equipment) * .01f) * Clamp01(health / 100f);
        }
        /// <summary>
        /// Grows by at most 2 per call, up to 12, while all six conditions hold, and falls back to
        /// 0 as soon as any fails; previous 11 with elapsed 3 gives 12.
        /// </summary>
        public static float Occupation(float previous, float elapsed, int present, float defenders, bool supplied, bool declaredWar, bool safe)
        {
            return declaredWar && safe && supplied && present >= 2 && defenders <= 0f ? Math.Min(12f, Math.Max(0f, previous) + Math.Min(2f, Math.Max(0f, elapsed))) : 0f;
        }
        /// <summary>
        /// Both a recorded loss and at least one independent witness are required.
        /// </summary>
        public static bool EvidenceSufficient(int independentWitnesses, bool recordedLoss) { return recordedLoss && independentWitnesses >= 1; }
        /// <summary>
        /// Pays what is owed up to what is available, and never less than zero.
        /// </summary>
        public static float RestitutionPayment(float owed, float available) { return Math.Max(0f, Math.Min(owed, available)); }
        /// <summary>
        /// Each supplied, present call adds .0125 to .025 depending on shared language, for example
        /// .025×(.5+.5×.6) = .02 at .6, and clamps at 1. Otherwise the input is returned unclamped.
        /// </summary>
        public static float Learning(float literacy, bool supplied, bool present, float sharedLanguage)
        {
            return supplied && present ? Clamp01(literacy + .025f * (.5f + .5f * Clamp01(sharedLanguage))) : literacy;
        }
        /// <summary>
        /// Casting to uint keeps negative cursors in range: Rotate(7, 3) is 1, and Rotate(-1, 3) is
        /// 0 because the cast turns -1 into 4294967295, a multiple of 3.
        /// </summary>
        public static int Rotate(int cursor, int count) { return count > 0 ? (int)((uint)cursor % (uint)count) : 0; }
        /// <summary>
        /// Any one condition is enough: trust above -.25, weariness of .2 or more, or food need of
        /// .7 or more.
        /// </summary>
        public static bool PeaceAccepted(float trust, float weariness, float foodNeed) { return trust > -.25f || weariness >= .2f || foodNeed >= .7f; }
        /// <summary>
        /// Anchor distances outside 2..10 score negative infinity. Industry at distance 4 with
        /// nearestHouse 3 and 5 roads scores 20-4+6+6 = 28. FoodSupply there with 1 road and
        /// suitable water scores 20-4+3-1.5+4 = 21.5.
        /// </summary>
        public static float ZoneScore(CivicZone061 zone, int anchorDistance, int nearestHouse, int roads, bool suitableWater)
        {
            if (anchorDistance < 2 || anchorDistance > 10) return float.NegativeInfinity;
            float score = 20f - anchorDistance + Math.Min(2, roads) * 3;
            if (zone == CivicZone061.Industry) score += Math.Min(6, nearestHouse) * 2f; else score -= Math.Min(6, nearestHouse) * .5f;
            if (zone == CivicZone061.FoodSupply) score += suitableWater ? 4f : -3f;
            return score;
        }
    }

    [Serializable]
    public sealed class CivilizationState061
    {
        public Government061 government; public CivicPolicy061 policy; public int languageId; public int leadershipChanges; public int elections; public int cultureEvents; public int completedProjects; public int resolvedCases; public int tradeContacts;
        public int surveyCursor; public int residentCursor; public int siteCursor; public int projectSurveyCursor; public int projectSupplierCursor; public int cultureSiteCursor; public int courtSiteCursor; public int crimeCursor; public int envoyCursor; public int militaryRecruitCursor; public int militaryPostCursor;
        public string language; public string belief; public string tradition;
        /// <summary>
        /// legitimacy and cohesion start at .55 and .5; the remaining floats start at 0.
        /// </summary>
        public float legitimacy = .55f, cohesion = .5f, literacy, warWeariness, foodNeed, waterNeed, careNeed, housingNeed, educationNeed, lastReview, nextElection, nextCulture, nextProject, nextDiplomacy, nextCrime, lastPublicSpend;
    }

    [Serializable] public class Nation { public int id; public int village; public string name; public int color; public int flag; public float supplies; public float treasury; public float knowledge; public int era; public int leader = -1; public CultureGenome socialGenome; public CapabilityProfile capabilities; public CivilizationState061 civilization061; }
    [Serializable]
    public class Treaty { public int a; public int b; public float trust; public int diplomacyVersion061; public DiplomaticStatus061 status061; public float armisticeUntil061; public float lastTrade061; public float nextAid061; public int completedTrade061; }

    [Serializable]
    public sealed class CivicProject061
    {
        public int id, nation, village, cell, source, tool, worker = -1; public CivicZone061 zone; public CivicProjectPhase061 phase;
        /// <summary>
        /// materials and unitPrices hold 30 entries each from construction, and requiredWork starts
        /// at 12.
        /// </summary>
        public float[] materials = new float[FunctionalEconomyRules059.GoodsCount], unitPrices = new float[FunctionalEconomyRules059.GoodsCount]; public float requiredWork = 12f, cashEscrow, createdAt, progress; public string reason, faithKey062;
    }
    [Serializable] public sealed class CivicEnvoy061 { public int id, from, to, person; public DiplomaticAction061 action; public float cashEscrow, createdAt; public bool finished; public string result; }
    [Serializable]
    public sealed class CivicCase061
    {
        /// <summary>
        /// court and judge default to -1, while the other ids default to 0.
        /// </summary>
        public int id, nation, offender, victimBuilding, cell, witnesses, court = -1, judge = -1; public CivicCasePhase061 phase;
        public float goodsLost, moneyOwed, reportedAt, hearingAt; public bool recordedLoss; public string finding;
    }
    [Serializable]
    public sealed class ArmyOrder061
    {
        public int id, nation, enemy, post, target; public ArmyPhase061 phase; public float cashEscrow, createdAt, lastTick, occupation, rationsUsed, equipmentUsed; public string status;
        /// <summary>
        /// members starts as an empty list rather than null.
        /// </summary>
        public List<int> members = new List<int>();
    }
}
