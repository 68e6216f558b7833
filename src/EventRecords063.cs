/*
 * Holds the saved chronicle event and favourite records, and the view-side event records and cards
 * built from the chronicle, earlier news and personal memories. EventPresentationRules063 holds the
 * pure text and grouping rules of the event cards: matching records within the grouping window
 * share one card, six cards make a page, and the notification mask has one bit per
 * ChronicleKind061 (13 bits). EventAlertQueue063 follows the chronicle by id, since the chronicle
 * is trimmed from the front, and queues cards for the pop-up alerts.
 */
using System;
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    [Serializable]
    public class ChronicleEvent061
    {
        public int id;
        public float time;
        public ChronicleKind061 kind;
        public int actor = -1, related = -1, village = -1, cell = -1;
        public string text = "";
    }

    [Serializable]
    public class FavoriteObject061
    {
        public int kind, id;
        public string label = "";
    }

    public sealed class EventRecord063
    {
        public int id;
        public float time;
        public bool hasTime;
        public ChronicleKind061 kind;
        public EventSource063 source;
        public string text = "";
        public int actor = -1, related = -1, village = -1, cell = -1;

        /// <summary>
        /// Returns null for a missing event or text, which the caller skips.
        /// </summary>
        public static EventRecord063 From(ChronicleEvent061 e)
        {
            if (e == null || e.text == null) return null;
            return new EventRecord063 { id = e.id, time = e.time, hasTime = ExperienceRules061.Finite(e.time) && e.time >= 0, kind = e.kind, source = EventSource063.Chronicle, text = EventPresentationRules063.SingleLine(e.text), actor = e.actor, related = e.related, village = e.village, cell = e.cell };
        }
    }

    /// <summary>
    /// One card for a group of matching records: latest is the newest, FirstTime the time of the
    /// oldest and Count the number grouped.
    /// </summary>
    public sealed class EventCard063
    {
        public EventRecord063 latest;
        public int Count = 1;
        public float FirstTime;
    }

    public sealed class EventAlertQueue063
    {
        const int Limit = 8;
        readonly List<EventCard063> pending = new List<EventCard063>();
        int lastSeen;

        /// <summary>
        /// Everything already in the chronicle counts as seen, so a world switch raises no alerts
        /// for old events.
        /// </summary>
        public void Reset(List<ChronicleEvent061> chronicle)
        {
            pending.Clear(); lastSeen = 0;
            if (chronicle != null) foreach (var e in chronicle) if (e != null) lastSeen = Math.Max(lastSeen, e.id);
        }

        /// <summary>
        /// Queues the events newer than the last seen id, oldest first. An event repeating the
        /// last queued one within the window joins its card; only the newest Limit cards are kept.
        /// </summary>
        public void Observe(List<ChronicleEvent061> chronicle, int mask, float window)
        {
            if (chronicle == null) return;
            int start = chronicle.Count;
            while (start > 0 && chronicle[start - 1] != null && chronicle[start - 1].id > lastSeen) start--;
            for (int i = start; i < chronicle.Count; i++)
            {
                lastSeen = Math.Max(lastSeen, chronicle[i].id);
                var record = EventRecord063.From(chronicle[i]);
                if (record == null || !EventPresentationRules063.Enabled(mask, record.kind)) continue;
                var last = pending.Count > 0 ? pending[pending.Count - 1] : null;
                if (last != null && EventPresentationRules063.Joins(last, record, window)) { last.latest = record; last.Count++; continue; }
                pending.Add(new EventCard063 { latest = record, FirstTime = record.time });
                if (pending.Count > Limit) pending.RemoveAt(0);
            }
        }

        /// <summary>
        /// Hands out the oldest queued card whose kind is still enabled, dropping disabled ones on
        /// the way; null when none is left.
        /// </summary>
        public EventCard063 Take(int mask)
        {
            while (pending.Count > 0)
            {
                var card = pending[0]; pending.RemoveAt(0);
                if (EventPresentationRules063.Enabled(mask, card.latest.kind)) return card;
            }
            return null;
        }
    }

    public static class EventPresentationRules063
    {
        public const int PageSize = 6;

        public static string Category(ChronicleKind061 kind) { return kind.ToString(); }

        /// <summary>
        /// Atlas key of the kind's symbol; kinds without one of their own use the events symbol.
        /// </summary>
        public static string Icon(ChronicleKind061 kind)
        {
            switch (kind)
            {
                case ChronicleKind061.Birth: return "K01_Life";
                case ChronicleKind061.Death: return "E18_Void";
                case ChronicleKind061.Discovery: return "E13_Science";
                case ChronicleKind061.Family: return "I03_Family";
                case ChronicleKind061.Migration: return "K12_Map";
                case ChronicleKind061.Leadership: return "I14_Identity";
                case ChronicleKind061.Ecology: return "K02_Landscape";
                case ChronicleKind061.Economy: return "I02_Inventory";
                case ChronicleKind061.Achievement: return "E10_Star";
                case ChronicleKind061.Space: return "K07_Space";
                case ChronicleKind061.Civic: return "U03_Information";
                default: return "K09_Events";
            }
        }

        /// <summary>
        /// Day 1 + time / dayLength truncated, as in RecentChronicle061, so time 1250 with day
        /// length 600 is "Day 3". Untimed records read "Undated".
        /// </summary>
        public static string TimeLabel(EventRecord063 e, float dayLength)
        {
            if (!e.hasTime) return "Undated";
            return "Day " + (1 + (dayLength > 0 ? (int)(e.time / dayLength) : 0));
        }

        /// <summary>
        /// Text longer than maximum is cut to maximum - 1 characters plus an ellipsis, never
        /// splitting a surrogate pair; null gives "".
        /// </summary>
        public static string Short(string text, int maximum)
        {
            if (text == null) return "";
            if (text.Length <= maximum) return text;
            if (maximum <= 1) return "…";
            int cut = maximum - 1;
            if (char.IsHighSurrogate(text[cut - 1])) cut--;
            return text.Substring(0, cut) + "…";
        }

        /// <summary>
        /// Plain text with every run of whitespace, newlines and tabs included, as one space.
        /// </summary>
        public static string SingleLine(string text)
        {
            return string.Join(" ", ExperienceRules061.Plain(text).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        public static string Headline(EventRecord063 e, int maximum) { return Short(SingleLine(e.text), maximum); }

        /// <summary>
        /// Only the normalised text: news records take their kind from Classify, which may differ
        /// from the chronicle's kind for the same event.
        /// </summary>
        public static string Identity(EventRecord063 e) { return SingleLine(e.text); }

        /// <summary>
        /// A negative category, a null family or a negative village leaves that test out; the
        /// family matches on the actor or the related person.
        /// </summary>
        public static bool Matches(EventRecord063 e, int category, HashSet<int> family, int village)
        {
            return (category < 0 || (int)e.kind == category) &&
                (family == null || family.Contains(e.actor) || family.Contains(e.related)) &&
                (village < 0 || e.village == village);
        }

        public static bool Enabled(int mask, ChronicleKind061 kind) { return (mask & (1 << (int)kind)) != 0; }

        /// <summary>
        /// A timed record joins a card of timed records of the same kind and text when it lies
        /// within window seconds of the card's nearest member, its oldest or its newest.
        /// </summary>
        internal static bool Joins(EventCard063 card, EventRecord063 e, float window)
        {
            return card.latest.hasTime && e.hasTime && card.latest.kind == e.kind &&
                Math.Min(Math.Abs(e.time - card.FirstTime), Math.Abs(e.time - card.latest.time)) <= window &&
                string.Equals(Identity(card.latest), Identity(e), StringComparison.Ordinal);
        }

        /// <summary>
        /// Walks the records in the order given (newest first, or story order for memories) and
        /// adds each one to the open card when it joins it, else opens a new card, stopping once
        /// limit cards are full. For example, records at 100, 95 and 40 s with the same text and a
        /// 12 s window give two cards: x2 first recorded at 95 s, then the one at 40 s.
        /// </summary>
        public static List<EventCard063> Group(List<EventRecord063> records, float window, int limit)
        {
            var cards = new List<EventCard063>();
            if (records == null) return cards;
            foreach (var e in records)
            {
                if (e == null) continue;
                var open = cards.Count > 0 ? cards[cards.Count - 1] : null;
                if (open != null && Joins(open, e, window)) { open.Count++; open.FirstTime = Math.Min(open.FirstTime, e.time); continue; }
                if (cards.Count >= limit) break;
                cards.Add(new EventCard063 { latest = e, FirstTime = e.time });
            }
            return cards;
        }

        public static int LastPage(int count) { return count <= 0 ? 0 : (count - 1) / PageSize; }

        public static int ClampPage(int page, int count) { return Math.Max(0, Math.Min(page, LastPage(count))); }
    }
}
