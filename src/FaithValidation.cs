/*
 * Validates faith profiles and answers calendar questions about their festivals, with small
 * deterministic helpers used alongside them. ValidDefinition runs every label through Text and
 * checks enum bounds and calendar ranges, bounding festivalDay to 1–365 and festivalLength to 1–7.
 * Festival and FestivalCycle read those same two fields. Hash and Rotate return the same result
 * for the same input on every run. Copy builds a separate definition object. All members are
 * static and keep no state.
 */
using System;
using UnityEngine;

namespace DorteRel.Reborn
{
    /// <summary>Shared validation and deterministic helpers for the 0.62 institution layer.</summary>
    public static class FaithRules062
    {
        /// <summary>
        /// MaxDefinitions is the most profiles a world's faith catalog holds.
        /// </summary>
        public const int MaxDefinitions = 96;
        public const int MaxInstitutions = 4096;
        public const int MaxMemorials = 256;
        public const int MaxMarriages = 128;
        public const int MaxSeats = 24;

        public static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }
        /// <summary>
        /// Unit accepts the closed range 0 to 1, so both ends count as valid.
        /// </summary>
        public static bool Unit(float value) { return Finite(value) && value >= 0f && value <= 1f; }

        public static bool Nonnegative(float value) { return Finite(value) && value >= 0f; }

        /// <summary>Stable FNV-1a hash used instead of .NET's seeded string hash.</summary>
        public static uint Hash(string text)
        {
            uint hash = 2166136261u;
            // Null is treated as empty text, so both give the same hash.
            string value = text ?? "";
            for (int i = 0; i < value.Length; i++)
            {
                // Each UTF-16 char is mixed in whole rather than byte by byte.
                hash ^= value[i];
                hash *= 16777619u;
            }
            return hash;
        }

        public static int Rotate(int cursor, int count)
        {
            // The cast to uint turns a negative cursor into a large positive value before the
            // modulo, so the result always lies in [0, count). For example, cursor -1 with count 4
            // gives 4294967295 % 4 = 3. A count of zero or less returns 0 instead of dividing by
            // zero.
            return count <= 0 ? 0 : (int)((uint)cursor % (uint)count);
        }

        public static bool Allows(FaithMode062 mode, FaithProfileKind062 kind)
        {
            // Mixed admits every profile kind; each other mode admits only its matching kind.
            return mode == FaithMode062.Mixed ||
                   (mode == FaithMode062.Real && kind == FaithProfileKind062.Real) ||
                   (mode == FaithMode062.Procedural && kind == FaithProfileKind062.Procedural) ||
                   (mode == FaithMode062.Custom && kind == FaithProfileKind062.Custom);
        }

        public static bool Festival(int absoluteDay, FaithDefinition062 definition)
        {
            // festivalDay is one-based, so day festivalDay - 1 is its first zero-based occurrence,
            // and earlier days never count.
            if (definition == null || absoluteDay < definition.festivalDay - 1) return false;
            // Gives the offset from the festival start within a 365-day year, wrapping across year
            // end. For example, festivalDay 364 and length 3 on absoluteDay 365 gives (0 - 363 +
            // 365) % 365 = 2, which is below 3, so it is a festival day.
            int daysSinceStart = (absoluteDay % 365 - (definition.festivalDay - 1) + 365) % 365;
            return daysSinceStart < definition.festivalLength;
        }

        /// <summary>Zero-based observance ordinal for the current or most recent occurrence.</summary>
        public static int FestivalCycle(int absoluteDay, FaithDefinition062 definition)
        {
            // Returns -1 before the first occurrence. For example, festivalDay 10 on day 374 gives
            // (374 - 9) / 365 = 1, the second observance.
            return definition == null || absoluteDay < definition.festivalDay - 1
                ? -1 : (absoluteDay - (definition.festivalDay - 1)) / 365;
        }

        public static bool Text(string value, int maximum, bool empty = false)
        {
            // Null passes only when empty is allowed.
            if (value == null) return empty;
            // Length counts UTF-16 units, not characters. With empty false, blank or
            // whitespace-only text fails.
            if (value.Length > maximum || (!empty && string.IsNullOrWhiteSpace(value))) return false;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // Control characters and angle brackets are rejected anywhere in the text.
                if (char.IsControl(c) || c == '<' || c == '>') return false;
                if (char.IsHighSurrogate(c))
                {
                    // A high surrogate must be followed directly by a low one. The index skips the
                    // pair, so a lone low surrogate reaching the else branch means the text is
                    // malformed.
                    if (++i >= value.Length || !char.IsLowSurrogate(value[i])) return false;
                }
                else if (char.IsLowSurrogate(c)) return false;
            }
            return true;
        }

        public static bool ValidDefinition(FaithDefinition062 value, out string reason, bool requireKey = true)
        {
            // The reason is preset so every early false return carries it, and it is cleared only
            // on success.
            reason = "A faith profile contains an unsupported label, calendar value or visual choice.";
            // The enum checks assume the order Real up to Custom, with OpenPalm and FireSanctuary as
            // the last symbol and architecture values. parentKey may be null or blank.
            if (value == null || (requireKey && !Text(value.key, 96)) || !Text(value.name, 72) ||
                !Text(value.description, 480) ||
                !Text(value.institutionName, 64) || !Text(value.stewardTitle, 48) || !Text(value.teaching1, 180) ||
                !Text(value.teaching2, 180) || !Text(value.teaching3, 180) || !Text(value.festivalName, 72) ||
                !Text(value.parentKey, 96, true) ||
                value.kind < 0 || value.kind > FaithProfileKind062.Custom ||
                value.symbol < 0 || value.symbol > FaithSymbol062.OpenPalm ||
                value.architecture < 0 || value.architecture > FaithArchitecture062.FireSanctuary || value.palette < 0 ||
                value.palette > 7 || value.gatheringDays < 1 || value.gatheringDays > 30 ||
                value.festivalDay < 1 || value.festivalDay > 365 || value.festivalLength < 1 ||
                value.festivalLength > 7 || value.foundingDay < 0 || value.revision < 1 || value.revision > 1000)
                return false;
            if (requireKey)
            {
                // Keys may only contain lowercase ASCII letters, digits, '.', '-' and '_';
                // uppercase fails.
                foreach (char c in value.key)
                    if ((c < 'a' || c > 'z') && (c < '0' || c > '9') && c != '.' && c != '-' && c != '_') return false;
                // The key prefix must match the kind. For example, a Procedural profile needs a
                // key starting with "proc.". Any kind other than Real or Procedural needs
                // "custom.".
                string prefix = value.kind == FaithProfileKind062.Real ? "real." :
                                value.kind == FaithProfileKind062.Procedural ? "proc." : "custom.";
                if (!value.key.StartsWith(prefix, StringComparison.Ordinal)) return false;
            }
            reason = null;
            return true;
        }

        public static FaithDefinition062 Copy(FaithDefinition062 source)
        {
            // A null source gives null. Otherwise a new object is created and every field listed
            // is assigned from the source.
            return source == null ? null : new FaithDefinition062
            {
                key = source.key, name = source.name, description = source.description,
                institutionName = source.institutionName, stewardTitle = source.stewardTitle,
                teaching1 = source.teaching1, teaching2 = source.teaching2, teaching3 = source.teaching3,
                festivalName = source.festivalName, parentKey = source.parentKey, kind = source.kind,
                symbol = source.symbol, architecture = source.architecture, palette = source.palette,
                gatheringDays = source.gatheringDays, festivalDay = source.festivalDay,
                festivalLength = source.festivalLength,
                foundingDay = source.foundingDay, revision = source.revision, study = source.study,
                sharedMeals = source.sharedMeals, remembrance = source.remembrance
            };
        }
    }
}
