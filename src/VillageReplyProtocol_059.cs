/*
 * Validates a short JSON reply from the local model and produces a StructuredVillageReply059 only
 * when the reply matches the expected shape exactly. TryParse drives a private FlatParser that
 * walks the text once with a single cursor, reading punctuation, quoted strings and integers in
 * turn. Each read first skips the same four whitespace characters. The reply is filled in field by
 * field, but it reaches the caller only after every check has passed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Structured reply accepted from the optional local model.
    /// </summary>
    [Serializable]
    public sealed class StructuredVillageReply059
    {
        /// <summary>
        /// These defaults matter only while parsing: TryParse requires all four keys, so an
        /// accepted reply never keeps a default value.
        /// </summary>
        public int schema = 1;
        public string speech;
        public string intent = "none";
        public int targetPersonId = -1;
    }

    public static class VillageReplyProtocol059
    {
        public const int MaxResponseCharacters = 4096;

        public static bool AllowedIntent(string intent)
        {
            return intent == "none" || intent == "rest" || intent == "eat" ||
                   intent == "drink" || intent == "home" || intent == "help" ||
                   intent == "work" || intent == "explore" || intent == "social";
        }

        /// <summary>
        /// Strictly validates a flat JSON object. Markdown, comments, duplicate
        /// or unknown fields, invalid Unicode, and other schemas fail closed.
        /// </summary>
        public static bool TryParse(string json, out StructuredVillageReply059 reply, out string error)
        {
            reply = null;
            // Structural failures found before the fields are known keep this default message.
            // Later checks replace it with a more specific one.
            error = "The reply was dialogue only; no action was proposed.";
            if (string.IsNullOrWhiteSpace(json) || json.Length > MaxResponseCharacters) return false;

            FlatParser p = new FlatParser(json);
            // Records each key, so a repeated key fails at once, and its final count proves that
            // all four keys were present.
            HashSet<string> seen = new HashSet<string>();
            StructuredVillageReply059 r = new StructuredVillageReply059();
            if (!p.Punctuation('{')) return false;
            while (!p.Peek('}'))
            {
                string key;
                if (!p.String(out key) || !seen.Add(key) || !p.Punctuation(':')) return false;
                switch (key)
                {
                    // A value of the wrong JSON type fails here, for example "schema":"1" or null.
                    case "schema": if (!p.Integer(out r.schema)) return false; break;
                    case "speech": if (!p.String(out r.speech)) return false; break;
                    case "intent": if (!p.String(out r.intent)) return false; break;
                    case "targetPersonId": if (!p.Integer(out r.targetPersonId)) return false; break;
                    default:
                        error = "The local model proposed an unsupported field; its action was ignored.";
                        return false;
                }
                // After each value, either the object closes or a comma must come next and be
                // followed by another key. For example, {"schema":1,} is rejected.
                if (p.Peek('}')) break;
                if (!p.Punctuation(',') || p.Peek('}')) return false;
            }
            // For example, {"schema":1,"speech":"Hi","intent":"rest","targetPersonId":-1} passes
            // every check. Text after the closing brace, a missing key, or speech longer than 480
            // characters does not.
            if (!p.Punctuation('}') || !p.AtEnd || seen.Count != 4 ||
                r.schema != 1 || string.IsNullOrWhiteSpace(r.speech) ||
                r.speech.Length > 480 || !AllowedIntent(r.intent) ||
                r.targetPersonId < -1)
            {
                error = "The local model's suggestion did not match the supported schema.";
                return false;
            }
            // Only help and social may name a target, and -1 means no target. For example, intent
            // "rest" with targetPersonId 3 fails here.
            if (r.intent != "help" && r.intent != "social" && r.targetPersonId != -1)
            {
                error = "That suggestion cannot target another character.";
                return false;
            }
            reply = r;
            error = null;
            return true;
        }

        private sealed class FlatParser
        {
            private readonly string text;
            private int at;
            public FlatParser(string text) { this.text = text; }

            /// <summary>
            /// Skips only space, newline, carriage return and tab. Any other whitespace stays in
            /// place and then fails the next token check.
            /// </summary>
            private void Space()
            {
                while (at < text.Length && (text[at] == ' ' || text[at] == '\n' || text[at] == '\r' || text[at] == '\t')) at++;
            }
            public bool AtEnd { get { Space(); return at == text.Length; } }
            public bool Peek(char token) { Space(); return at < text.Length && text[at] == token; }
            public bool Punctuation(char token)
            {
                if (!Peek(token)) return false;
                at++;
                return true;
            }

            public bool Integer(out int number)
            {
                number = 0;
                Space();
                int start = at;
                if (at < text.Length && text[at] == '-') at++;
                int digits = at;
                while (at < text.Length && text[at] >= '0' && text[at] <= '9') at++;
                // Rejects an empty digit run and leading zeros: "0" and "-0" pass, while "007" and
                // a lone "-" fail. Fractions are not read, so for "1.5" the cursor stops on the
                // dot and the following punctuation check fails. int.TryParse then rejects values
                // outside the int range.
                if (digits == at || (at - digits > 1 && text[digits] == '0')) return false;
                return int.TryParse(text.Substring(start, at - start), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number);
            }

            public bool String(out string value)
            {
                value = null;
                if (!Punctuation('"')) return false;
                StringBuilder sb = new StringBuilder();
                while (at < text.Length)
                {
                    char c = text[at++];
                    if (c == '"') { value = sb.ToString(); return ValidUnicode(value); }
                    if (c < ' ') return false; // JSON strings must escape control characters.
                    if (c != '\\') { sb.Append(c); continue; }
                    if (at >= text.Length) return false;
                    c = text[at++];
                    switch (c)
                    {
                        case '"': case '\\': case '/': sb.Append(c); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            ushort code;
                            if (at + 4 > text.Length || !ushort.TryParse(text.Substring(at, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code)) return false;
                            sb.Append((char)code);
                            at += 4;
                            break;
                        default: return false;
                    }
                }
                return false;
            }

            private static bool ValidUnicode(string value)
            {
                // C# chars are UTF-16 code units; reject unpaired surrogates.
                for (int i = 0; i < value.Length; i++)
                {
                    if (char.IsHighSurrogate(value[i]))
                    {
                        // A high surrogate must be followed directly by a low one, and the index
                        // then moves past the pair.
                        if (++i >= value.Length || !char.IsLowSurrogate(value[i])) return false;
                    }
                    else if (char.IsLowSurrogate(value[i])) return false;
                }
                return true;
            }
        }
    }
}
