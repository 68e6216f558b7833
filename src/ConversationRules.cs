/*
 * Turns a person's facts into one short line of speech by choosing among fixed phrasings.
 * ConversationRules063 classifies a message into a topic, derives an era and a scene, builds
 * replies and ambient bubbles from those, and cleans the result to a length limit. It also checks
 * lines produced elsewhere against the person's known technology, family and memory.
 * ConversationMemory063 keeps a small per-person state: a seeded turn counter, the last topic and
 * the last three lines. It uses these to vary phrasing and skip repeats. CooperativeWorkQueue
 * steps a set of enumerators one step at a time in rotation and disposes them when they finish or
 * when any step fails.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Stateless rules. Situation and EraThought read f.scene and f.era as already set on the
    /// facts, so those fields should hold the results of Scene and Era before any reply is built.
    /// </summary>
    public static class ConversationRules063
    {
        /// <summary>
        /// Ambient cuts its bubbles to BubbleLimit, and Reply cuts its answers to ReplyLimit, both
        /// through Clean, so no returned line is longer than these.
        /// </summary>
        public const int BubbleLimit = 156;
        public const int ReplyLimit = 280;
        public const int MaxHistory = 12;
        public const int MaxContext = 4200;

        /// <summary>
        /// Holds 15 names, one for each era value 0 to 14 that Era can return.
        /// </summary>
        public static readonly string[] EraNames = {
            "Foraging","Stone tools","Farming","Copperworking","Bronze craft",
            "Ironworking","Classical towns","Medieval towns","Scientific discovery",
            "Steam industry","Motor transport","Aviation","Digital life",
            "Sustainable cities","Space settlement"
        };

        /// <summary>
        /// One row per era value 0 to 14. EraThought picks a line with variation mod 3, so every
        /// row must keep exactly three lines or some would never be chosen, or the index would run
        /// past the row.
        /// </summary>
        readonly static string[][] EraThoughts = {
            new[] { "A useful path is one I can follow back safely.", "Knowing where food grows matters more than wandering far.", "A familiar shelter is a comfort after a long walk." },
            new[] { "A sound tool is worth choosing good stone for.", "Patience matters when shaping an edge.", "A broken tool can make a small task take all day." },
            new[] { "Growing food asks for patience as well as effort.", "Stored food matters when a harvest is uncertain.", "A field needs care long before a meal reaches the table." },
            new[] { "Copperworking takes practice; heat alone is not enough.", "A useful pot or tool begins with careful preparation.", "Good materials should not be wasted on a careless attempt." },
            new[] { "Bronze craft rewards getting the materials right.", "A well-kept tool can serve more than one season.", "Trade makes me think about what a craft is really worth." },
            new[] { "Ironworking is hard work before it becomes a useful tool.", "A strong edge still needs a careful hand.", "Keeping a workshop supplied matters as much as its craft." },
            new[] { "A town works better when its paths and stores are cared for.", "Market days bring people with different concerns together.", "A shared square needs room for ordinary people too." },
            new[] { "A sturdy home and honest work are enough to worry about today.", "A long journey calls for supplies and a safe return.", "Skills passed between neighbours are worth keeping." },
            new[] { "I would rather test an idea than trust a confident guess.", "A careful observation can be the beginning of useful work.", "New knowledge still needs people willing to practise it." },
            new[] { "Steam can move heavy loads, but machines still need care.", "A working railway depends on more than an engine.", "Industry changes the pace of a town; people still need rest." },
            new[] { "A motor journey still needs fuel and a clear route.", "Busy roads are easier to share when nobody rushes.", "A useful service is one people can actually reach." },
            new[] { "Flying makes distance feel smaller, but preparation still matters.", "An air journey begins with a safe place to leave and land.", "Fast travel is no help if the route cannot be completed." },
            new[] { "Computing can help with a plan; people still have to carry it out.", "A connected town still depends on ordinary daily work.", "A useful invention should make someone's day easier." },
            new[] { "A greener town still needs someone to look after it.", "Repairing what we use can matter as much as making more.", "I like the idea of a neighbourhood built for everyday life." },
            new[] { "A settlement far from its origins still needs food and care.", "A long crossing demands preparation, not just ambition.", "New horizons do not remove the need to look after one another." }
        };

        /// <summary>
        /// Starts from theme clamped to 0..14, and each flag or bit group only raises that floor,
        /// so the order of these checks does not change the result. For example, theme 3 with
        /// farming true and metal 2 gives 5, because 2 &amp; 0x1E is nonzero; modern 0x200 would
        /// then lift it to 11.
        /// </summary>
        public static ConversationEra063 Era(int theme, int modern, bool farming, int metal, int engineering, int discoveries, bool travelledBetweenWorlds)
        {
            int value = Math.Max(0, Math.Min(14, theme));
            if (farming)
                value = Math.Max(value, 2);
            if ((engineering & 0xC) != 0)
                value = Math.Max(value, 3);
            if ((metal & 1) != 0)
                value = Math.Max(value, 4);
            if ((metal & 0x1E) != 0)
                value = Math.Max(value, 5);
            // Any nonzero discoveries value only lifts the era to 1, so it never changes a result
            // that is already higher.
            if (discoveries != 0)
                value = Math.Max(value, 1);
            if ((modern & 0x3) != 0)
                value = Math.Max(value, 8);
            if ((modern & 0x1C) != 0)
                value = Math.Max(value, 9);
            if ((modern & 0x1E0) != 0)
                value = Math.Max(value, 10);
            if ((modern & 0x200) != 0)
                value = Math.Max(value, 11);
            if ((modern & 0x1C00) != 0)
                value = Math.Max(value, 12);
            // This is the one assignment that is not a Max: travelling between worlds forces the
            // last era whatever the other inputs say.
            if (travelledBetweenWorlds)
                value = 14;
            return (ConversationEra063)value;
        }

        /// <summary>
        /// The first true flag wins, so urgent needs outrank care, faith, activities, weather and
        /// mood. A hungry person who is also working in the rain gets Hunger.
        /// </summary>
        public static ConversationScene063 Scene(ConversationFacts063 f)
        {
            if (f.danger) return ConversationScene063.Danger;
            if (f.thirsty) return ConversationScene063.Thirst;
            if (f.hungry) return ConversationScene063.Hunger;
            if (f.tired) return ConversationScene063.Rest;
            if (f.displaced) return ConversationScene063.Displaced;
            if (f.caring) return ConversationScene063.Care;
            // Faith task values 8, 7 and 10 each have their own scene. They must stay above the
            // generic nonzero check, or they would all fall into Faith.
            if (f.faithTask == 8) return ConversationScene063.Remembrance;
            if (f.faithTask == 7) return ConversationScene063.Festival;
            if (f.faithTask == 10) return ConversationScene063.Pilgrimage;
            if (f.faithTask != 0) return ConversationScene063.Faith;
            if (f.travelling) return ConversationScene063.Travelling;
            if (f.trading) return ConversationScene063.Trading;
            if (f.researching) return ConversationScene063.Research;
            if (f.working) return ConversationScene063.Working;
            if (f.snow) return ConversationScene063.Snow;
            if (f.rain) return ConversationScene063.Rain;
            if (f.night) return ConversationScene063.Night;
            if (f.lonely) return ConversationScene063.Lonely;
            if (f.joyful) return ConversationScene063.Joyful;
            if (f.migrated) return ConversationScene063.Migration;
            if (f.hasHome) return ConversationScene063.Home;
            return ConversationScene063.Everyday;
        }

        /// <summary>
        /// Plain substring test ignoring case, so a word also matches inside longer words. Callers
        /// choose word stems, such as "belie", on purpose to use this.
        /// </summary>
        static bool Has(string text, params string[] words)
        {
            foreach (string word in words)
                if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        /// <summary>
        /// Whole-word test ignoring case: a match counts only when the characters on both sides are
        /// missing or are not letters or digits. "care" does not match "car", but "my car." does.
        /// </summary>
        internal static bool Word(string text, params string[] words)
        {
            foreach (string word in words)
            {
                int offset = 0;
                while (true)
                {
                    int at = text.IndexOf(word, offset, StringComparison.OrdinalIgnoreCase);
                    if (at < 0) break;
                    int end = at + word.Length;
                    bool left = at == 0 || !char.IsLetterOrDigit(text[at - 1]);
                    bool right = end == text.Length || !char.IsLetterOrDigit(text[end]);
                    if (left && right) return true;
                    // When a hit sits inside a longer word, the search goes on after it, so a
                    // later whole-word occurrence in the same text is still found.
                    offset = end;
                }
            }
            return false;
        }

        /// <summary>
        /// Cleans and lowercases the message, then trims trailing ?, . and !, so "Why?" and "WHY!!"
        /// both become "why". The text must then equal one of the listed phrases exactly. A null or
        /// blank message cleans to an empty string and is not a follow-up.
        /// </summary>
        public static bool IsFollowup(string message)
        {
            string q = Clean(message, 400).ToLowerInvariant().TrimEnd('?', '.', '!');
            return q == "why" || q == "why is that" || q == "and why" || q == "how come" || q == "tell me more" || q == "could you tell me more" || q == "what do you mean" || q == "what else" || q == "and then" || q == "how so" || q == "go on" || q == "how about you";
        }

        /// <summary>
        /// Groups are tested in order and the first hit wins, so "Does your family pray?" is
        /// Beliefs, not Family. A message with no keywords falls back to Today.
        /// </summary>
        public static ConversationTopic063 Topic(string message, ConversationTopic063 previous = ConversationTopic063.Today)
        {
            // A follow-up such as "go on" keeps the caller's previous topic, so the answer
            // continues the same subject.
            if (IsFollowup(message)) return previous;
            string q = message ?? "";
            if (Has(q, "faith", "belie", "religio", "pray", "festival", "pilgrim", "worship", "temple")) return ConversationTopic063.Beliefs;
            if (Has(q, "family", "partner", "child", "mother", "father", "parent", "married", "sibling")) return ConversationTopic063.Family;
            if (Has(q, "hungry", "hunger", "thirst", "tired", "need", "feel", "health", "food", "water", "sleep")) return ConversationTopic063.Needs;
            if (Has(q, "weather", "rain", "snow", "night", "dark", "light")) return ConversationTopic063.Weather;
            if (Has(q, "home", "house", "shelter")) return ConversationTopic063.Home;
            if (Has(q, "travel", "train", "plane", "vehicle", "journey", "transport", " car", "migrat", "origin", "where are you from", "space")) return ConversationTopic063.Travel;
            if (Has(q, "work", "job", "craft", "trade", "market", "research")) return ConversationTopic063.Work;
            if (Has(q, "remember", "memory", "past", "story", "grew up")) return ConversationTopic063.Memories;
            if (Has(q, "era", "age of", "technology", "invention", "times", "century")) return ConversationTopic063.Era;
            if (Has(q, "plan", "goal", "hope", "next", "dream", "future")) return ConversationTopic063.Plans;
            return ConversationTopic063.Today;
        }

        /// <summary>
        /// The uint casts keep the index in range even for a negative variation. For example, -1
        /// becomes 4294967295, which leaves 0 when divided by 3, so the first line is chosen.
        /// </summary>
        static string Pick(int variation, params string[] lines) { return lines[(int)((uint)variation % (uint)lines.Length)]; }

        /// <summary>
        /// Clamps the era to the table's range, then picks one of its three lines by variation.
        /// </summary>
        public static string EraThought(ConversationFacts063 f, int variation)
        {
            int e = Math.Max(0, Math.Min(EraThoughts.Length - 1, (int)f.era));
            string line = EraThoughts[e][(int)((uint)variation % 3u)];
            // An era line can name technology the person has not met, for example a Steam line
            // containing "steam can" when knowsSteam is false. The neutral fallback replaces it in
            // that case.
            return TechnologyAllowed(f, line) ? line : "New skills take practice; useful work still needs patience.";
        }

        /// <summary>
        /// One phrasing set per scene, chosen by v. Scenes without a case here, including Everyday,
        /// fall to the default and get an era thought.
        /// </summary>
        public static string Situation(ConversationFacts063 f, int v)
        {
            switch (f.scene)
            {
                case ConversationScene063.Danger: return Pick(v, "I need to get somewhere safer before we talk for long.", "I do not feel secure enough for a long talk just now.", "Safety is what matters to me just now.");
                case ConversationScene063.Thirst: return Pick(v, "I am thirsty. Finding something to drink is on my mind.", "I could use water before taking on anything else.", "A drink would help me more than a long conversation just now.");
                case ConversationScene063.Hunger: return Pick(v, "I am hungry; I would like to sort out a meal first.", "Food is my first concern at the moment.", "I can think about other things once I have something to eat.");
                case ConversationScene063.Rest: return Pick(v, "I am tired. I would welcome a quiet break.", "My energy is running low; a little rest would help.", "I do not feel ready for another long task yet.");
                case ConversationScene063.Displaced: return Pick(v, "I need somewhere safe to settle. Being displaced is unsettling.", "A secure home would make it easier to think about tomorrow.", "I am trying to find my footing after losing my place to stay.");
                case ConversationScene063.Care: return Pick(v, "Someone depends on my care, so I need to keep close.", "Looking after the little one is my priority just now.", "I can talk briefly, but care comes first today.");
                // The vehicle name is placed straight into the sentence, and the generic wording
                // is used only when it is null or empty.
                case ConversationScene063.Travelling: return !string.IsNullOrEmpty(f.vehicle) ? Pick(v, "I am travelling by " + f.vehicle + ". I hope the route stays clear.", "This " + f.vehicle + " journey has my attention just now.", "I am on a " + f.vehicle + ". A safe arrival matters to me.") : Pick(v, "I have a journey planned. I hope the route stays clear.", "I would like to complete this journey safely.", "Getting to my destination is my concern for now.");
                case ConversationScene063.Trading: return Pick(v, "A fair exchange matters more to me than a quick bargain.", "I am thinking about what I can actually offer in trade.", "A market needs goods as well as willing buyers.");
                case ConversationScene063.Working: return Pick(v, "I would like to make steady progress with my work.", "There is satisfaction in doing an ordinary task carefully.", "I am keeping my attention on the job in front of me.");
                case ConversationScene063.Research: return Pick(v, "I am trying to learn something useful. A result is not certain yet.", "A failed attempt can still show me what to try differently.", "I would rather test an idea carefully than pretend it worked.");
                case ConversationScene063.Faith: return Pick(v, "I am taking time for reflection and community.", "This is a moment to think about how I want to live.", "A little quiet helps me gather my thoughts.");
                case ConversationScene063.Festival: return !f.faithParticipating ? Pick(v, "I am hoping to join the festival. It would be good to gather.", "A festival is on my mind. I would like to take part.", "I have a gathering planned, if I can get there safely.") : Pick(v, "I am taking part in a gathering. Shared time means something to me.", "A festival gives us a reason to pause together.", "I would like this gathering to be welcoming.");
                case ConversationScene063.Remembrance: return Pick(v, "I am taking time to remember someone.", "Remembrance asks for a little quiet, I think.", "Some people remain part of our lives through memory.");
                case ConversationScene063.Pilgrimage: return Pick(v, "This journey gives me time to reflect.", "I would like to make this pilgrimage safely and thoughtfully.", "Reaching the destination matters, but so does the journey.");
                case ConversationScene063.Rain: return Pick(v, "With rain around, I am thinking about shelter and the path ahead.", "Rain can change a day's plans rather quickly.", "A sheltered pause sounds pleasant with this weather about.");
                case ConversationScene063.Snow: return Pick(v, "Snow makes warmth and a safe route feel more important.", "In snowy weather I prefer not to rush a journey.", "A little shelter would be welcome with snow about.");
                case ConversationScene063.Night: return Pick(v, "It is getting quiet at this hour. I would like a gentler pace.", "Darkness makes me more careful about where I go.", "A calm night is something I can appreciate.");
                case ConversationScene063.Lonely: return Pick(v, "I have been feeling lonely. It helps to have someone listen.", "I would welcome a little company today.", "A brief conversation can make a quiet day feel less lonely.");
                case ConversationScene063.Joyful: return Pick(v, "I am in good spirits today. How are you finding things?", "I feel cheerful; it is nice to share a moment.", "There is room for a little enjoyment today, I think.");
                case ConversationScene063.Home: return Pick(v, "Having a place to return to is a comfort.", "I would like to keep everyday life a little more settled.", "A home means more than its walls to me.");
                case ConversationScene063.Migration: return !string.IsNullOrEmpty(f.origin) ? Pick(v, "I came from " + f.origin + ". I am finding my place here.", "I am settling into life here after coming from " + f.origin + ".", "I left " + f.origin + ". I would like to feel at home here too.") : Pick(v, "I am finding my place after a journey between worlds.", "A new world gives me plenty to get used to.", "After that long crossing, everyday life matters to me.");
                default: return EraThought(f, v);
            }
        }

        public static string Reply(ConversationFacts063 f, ConversationTopic063 topic, int variation, bool followup = false)
        {
            if (f == null || !f.alive) return "I am not available to talk just now.";
            // Urgent needs take over whatever was asked. The needs flags are tested directly here,
            // while the wording comes from Situation through f.scene.
            if (f.danger || f.thirsty || f.hungry || f.tired)
            {
                string urgent = Situation(f, variation);
                // Only topics that really change the subject get the deferral. Today and Needs
                // questions are already answered by stating the need.
                if (topic != ConversationTopic063.Today && topic != ConversationTopic063.Needs)
                    urgent += " Can we return to that after this?";
                return Clean(urgent, ReplyLimit);
            }
            string text;
            switch (topic)
            {
                case ConversationTopic063.Family:
                    // Caring takes first place. A partner is named only when partnerId is 0 or
                    // more and the name is not empty; otherwise the line states that there is no
                    // partner rather than making up family details.
                    text = f.caring ? Situation(f, variation) : f.partnerId >= 0 && !string.IsNullOrEmpty(f.partner) ? "My partner is " + f.partner + ". " + Pick(variation, "I hope we can find time together.", "Everyday care matters to me.", "I cannot speak for how they are feeling.") : Pick(variation, "I do not have a current partner. I would still welcome good company.", "There is no partner in my life just now. That is all I can say for certain.", "I cannot fill in family stories I do not remember.");
                    break;
                case ConversationTopic063.Beliefs:
                    // Inside a faith, an active faith task outranks the stored teaching. The
                    // teaching has its trailing periods trimmed, then gets exactly one period
                    // added, so stored text with or without a final period reads the same.
                    text = f.hasFaith ? "I follow " + f.faith + ". " + (f.faithTask != 0 ? Situation(f, variation) : !string.IsNullOrEmpty(f.faithTeaching) ? Pick(variation, "One teaching I reflect on: ", "A teaching that matters to me: ", "Something our teaching asks us to consider: ") + f.faithTeaching.TrimEnd('.') + "." : Pick(variation, "It gives me something to reflect on.", "How we treat one another matters to me.", "Belief and daily conduct belong together, I think.")) : Pick(variation, "I do not currently follow a faith. I can still care about my neighbours.", "I have no faith affiliation just now. I am willing to listen respectfully.", "I have not committed to a faith. Those choices deserve time.");
                    break;
                case ConversationTopic063.Work:
                    // The first part depends on age and occupation, and the second part depends on
                    // activity. Researching or trading shows the current scene; anything else
                    // falls back to an era thought.
                    text = (f.child ? "I am still young. There is plenty for me to learn." : string.IsNullOrEmpty(f.occupation) ? "I have no settled occupation to tell you about." : "My work is " + f.occupation.ToLowerInvariant() + ".") + " " + (f.researching || f.trading ? Situation(f, variation) : EraThought(f, variation));
                    break;
                case ConversationTopic063.Plans:
                    // The goal is passed through SentenceFragment, so "Build a farm." becomes
                    // "build a farm" inside "My present aim is ...".
                    text = (f.displaced || f.caring || f.travelling ? Situation(f, variation) : string.IsNullOrEmpty(f.goal) ? "I am still deciding what to do next." : "My present aim is " + SentenceFragment(f.goal) + ".") + " " + Pick(variation, "I will need a workable route and enough energy.", "I cannot promise the outcome before the work is done.", "I may have to change plans if something urgent comes up.");
                    break;
                case ConversationTopic063.Travel:
                    // The first part reports travel or migration state. TravelThought then adds a
                    // remark limited to the most advanced transport the person knows.
                    text = (f.travelling ? Situation(f, variation) : f.migrated ? (string.IsNullOrEmpty(f.origin) ? "I have a journey between worlds in my past." : "I came from " + f.origin + ".") : Pick(variation, "I am not on a transport journey right now.", "I would want a clear route before setting out.", "A journey needs preparation, whichever way you travel.")) + " " + TravelThought(f, variation);
                    break;
                case ConversationTopic063.Weather:
                    text = (f.snow ? Pick(variation, "There is snow here; warmth and safe footing matter.", "Snow is falling here. I would rather not rush a journey.", "With snow about, I am thinking about shelter.") : f.rain ? Pick(variation, "It is raining here; shelter and the route matter today.", "Rain can change our plans. I would like to keep a safe route in mind.", "With rain around, a sheltered pause sounds pleasant.") : Pick(variation, "I am not seeing rain or snow here just now.", "There is no rain or snow here at present.", "It is dry here for the moment; that is welcome.")) + (f.night ? " It is night, so I am more careful about the paths." : " I would like to make good use of the daylight.");
                    break;
                case ConversationTopic063.Home:
                    text = (f.displaced ? Situation(f, variation) : f.hasHome ? "I have a home to return to" + (string.IsNullOrEmpty(f.home) ? "." : ": " + f.home + ".") : "I do not have a home assigned at present.") + " " + Pick(variation, "A safe place to rest matters to me.", "Shelter makes it easier to plan the next day.", "I would like everyday life to feel secure.");
                    break;
                case ConversationTopic063.Memories:
                    text = (string.IsNullOrEmpty(f.memory) ? "I do not have a clear memory to share about that." : "One thing I remember: " + f.memory.TrimEnd('.') + ".") + " " + Pick(variation, "I do not want to invent the missing parts.", "That is the part I can speak about.", "There may be more to it than I recall.");
                    break;
                case ConversationTopic063.Era:
                    text = EraThought(f, variation) + " " + Pick(variation + 1, "What would you change about daily life here?", "I wonder which ideas will prove useful.", "Progress still depends on ordinary people.");
                    break;
                case ConversationTopic063.Needs:
                    // With no urgent need left at this point, a lonely or joyful mood is reported
                    // through Situation; otherwise the reply says that needs are in hand.
                    text = f.lonely || f.joyful ? Situation(f, variation) : Pick(variation, "Food, water and rest are not urgent for me at the moment.", "I am managing my immediate needs for now.", "I feel ready to think beyond my next meal or rest.");
                    break;
                default:
                    text = Situation(f, variation);
                    // A question is added only for Working and Everyday, whose lines do not
                    // already invite the listener to answer.
                    if (f.scene == ConversationScene063.Working || f.scene == ConversationScene063.Everyday)
                        text += " " + Pick(variation, "What is on your mind?", "How are you finding the day?", "It is good to pause for a few words.");
                    break;
            }
            // A follow-up on Today in any scene other than Everyday replaces the whole answer with
            // the scene line plus an era thought, so "tell me more" adds something instead of
            // repeating.
            if (followup && topic == ConversationTopic063.Today && f.scene != ConversationScene063.Everyday)
                text = Situation(f, variation) + " " + EraThought(f, variation);
            return Clean(text, ReplyLimit);
        }

        /// <summary>
        /// Checks from the most advanced transport down, so the first known level sets the remark.
        /// Knowing no transport gives walking remarks.
        /// </summary>
        public static string TravelThought(ConversationFacts063 f, int variation)
        {
            if (f.knowsSpace) return Pick(variation, "Even a crossing between worlds depends on supplies.", "A distant destination needs careful preparation.", "I would not mistake a possible journey for a completed one.");
            if (f.knowsFlight) return Pick(variation, "Flying still needs fuel and somewhere safe to land.", "An air route is only useful when it can be completed.", "A flight needs more than the wish to leave.");
            if (f.knowsMotor) return Pick(variation, "Motor transport needs fuel and a connected route.", "I would rather travel safely than rush along a busy road.", "A vehicle cannot solve a missing road.");
            if (f.knowsRail) return Pick(variation, "A train needs a connected track and usable stops.", "Railways need care as well as engines.", "A planned rail journey still has to reach its destination.");
            if (f.knowsSteam) return "Steam is useful, but a workable route still matters.";
            return Pick(variation, "I would rather choose a familiar path than rush into danger.", "Food, water and rest matter on a long walk.", "Knowing the way back is part of setting out.");
        }

        /// <summary>
        /// The speaker's own scene line is the core of the bubble. When answering a listener in a
        /// different scene, a short remark about the listener's concern comes first.
        /// </summary>
        public static string Ambient(ConversationFacts063 speaker, ConversationFacts063 listener, int variation, bool answering)
        {
            string own = Situation(speaker, variation);
            if (answering && listener != null && listener.scene != speaker.scene)
            {
                string concern = listener.hungry ? "I hope you find a meal soon. " : listener.thirsty ? "I hope you find water soon. " : listener.tired ? "A quiet break sounds sensible. " : listener.displaced ? "I hope you find somewhere secure. " : listener.caring ? "Take the time you need for care. " : listener.lonely ? "I am glad we can talk for a moment. " : listener.faithTask != 0 ? "I hope the gathering means something to you. " : "I see what you mean. ";
                own = concern + own;
            }
            // The combined text can pass BubbleLimit, in which case Clean cuts it at a word
            // boundary and adds an ellipsis.
            return Clean(own, BubbleLimit);
        }

        /// <summary>
        /// Rejects a line when it names any technology whose knows flag is false. A null person or
        /// a null line is always rejected.
        /// </summary>
        public static bool TechnologyAllowed(ConversationFacts063 f, string line)
        {
            if (f == null || line == null) return false;
            if (!f.knowsSpace && Has(line, "spaceship", "spaceport", "space station", "orbital", "rocket", "between worlds")) return false;
            // A line with "flying car" still has to pass the flight check below, because it also
            // contains "flying".
            if (!f.knowsFlyingCar && !f.knowsSpace && Has(line, "flying car")) return false;
            if (!f.knowsComputing && Has(line, "computer", "computing", "internet", "digital", "software", "smartphone", "online", "wifi")) return false;
            if (!f.knowsFlight && Has(line, "aircraft", "airplane", "aeroplane", "airport", "aviation", "air journey", "flight", "flying")) return false;
            // Short words such as car and bus use whole-word matching, so "care", "scare" and
            // "business" do not count as motor words.
            if (!f.knowsMotor && (Has(line, "motor", "car engine", "bus stop", "truck", "petrol", "gasoline") || Word(line, "car", "cars", "bus", "buses"))) return false;
            if (!f.knowsRail && Has(line, "railway", "railroad", "train", "rail journey")) return false;
            if (!f.knowsSteam && Has(line, "steam engine", "steam can", "steam is")) return false;
            return true;
        }

        /// <summary>
        /// Returns true only when the line passes every check below. Because TechnologyAllowed
        /// rejects null facts first, the later checks that read facts fields never see a null.
        /// </summary>
        public static bool SafeModelSpeech(ConversationFacts063 facts, string line, int limit)
        {
            // Blank text, text over limit, markup or formatting characters, and unknown technology
            // are rejected before the more costly phrase lists are scanned.
            if (string.IsNullOrWhiteSpace(line) || line.Length > limit || line.IndexOfAny(new[] { '{', '}', '[', ']', '<', '>', '*', '`' }) >= 0 || !TechnologyAllowed(facts, line)) return false;
            if (Has(line, "i gave", "i have given", "i already", "i just built", "i have built", "i built", "i made", "i crafted", "i bought", "i sold", "i finished", "i completed", "i found", "i brought", "i repaired", "i fed", "i married", "i converted", "i spawned", "i teleported", "i granted", "i delivered", "i killed", "i cured", "i healed", "i changed the law", "here is your", "resources added", "mission complete", "task complete", "action complete")) return false;
            if (Has(line, "they think", "she thinks", "he thinks", "they feel", "she feels", "he feels", "secretly", "hates you", "loves you", "everyone knows", "the whole town")) return false;
            // A partner may be mentioned only when partnerId is 0 or more, the same test Reply
            // uses before naming a partner.
            if (facts.partnerId < 0 && Has(line, "my wife", "my husband", "my partner")) return false;
            if (!facts.caring && Has(line, "my baby", "my infant", "my child", "my son", "my daughter")) return false;
            // Lines about family background or the past are allowed only when they contain the
            // stored memory word for word, ignoring case. With no memory stored, they are always
            // rejected.
            if (Has(line, "my father", "my mother", "my brother", "my sister", "i was born", "i grew up", "i remember", "yesterday", "last week", "last year"))
            {
                if (string.IsNullOrEmpty(facts.memory) || line.IndexOf(facts.memory, StringComparison.OrdinalIgnoreCase) < 0) return false;
            }
            // Any control character other than whitespace rejects the line.
            foreach (char c in line) if (char.IsControl(c) && !char.IsWhiteSpace(c)) return false;
            return true;
        }

        /// <summary>
        /// Removes &lt; and &gt;, turns each run of whitespace or control characters into one
        /// space, drops leading and trailing space, and keeps only complete surrogate pairs. Text
        /// longer than maximum is cut to fit with a trailing "...".
        /// </summary>
        public static string Clean(string text, int maximum)
        {
            if (string.IsNullOrWhiteSpace(text) || maximum <= 0) return "";
            var b = new StringBuilder(Math.Min(text.Length, maximum));
            bool space = false;
            // Collecting stops once the buffer has passed maximum by at least one character. That
            // is enough to know that cutting is needed without copying the whole text.
            for (int i = 0; i < text.Length && b.Length <= maximum; i++)
            {
                char c = text[i];
                if (c == '<' || c == '>') continue;
                // A space is only marked as pending here and is written just before the next
                // visible character, so trailing whitespace never reaches the output.
                if (char.IsControl(c) || char.IsWhiteSpace(c)) { space = b.Length > 0; continue; }
                // The high and low halves of a pair are appended together, so the loop never
                // splits a character in two.
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    if (space) b.Append(' ');
                    space = false;
                    b.Append(c).Append(text[++i]);
                    continue;
                }
                // A lone half of a surrogate pair is dropped.
                if (char.IsSurrogate(c)) continue;
                if (space) b.Append(' ');
                space = false;
                b.Append(c);
            }
            string value = b.ToString();
            if (value.Length <= maximum) return value;
            // With a maximum under 4 there is no room for "...", so the text is simply cut.
            if (maximum < 4) return value.Substring(0, maximum);
            // Looks for the last space at or before maximum minus 3, leaving room for the
            // ellipsis. With maximum 10, "hello wonderful world" is collected as "hello wonde";
            // the space at 5 is not below 10/2, so the result is "hello...".
            int cut = value.LastIndexOf(' ', Math.Max(0, maximum - 3));
            // When the last space is before the middle, cutting there would waste too much text,
            // so the cut is made at a fixed position instead.
            if (cut < maximum / 2) cut = maximum - 3;
            // Moves the cut back one when it would leave a high surrogate without its pair.
            if (cut > 0 && char.IsHighSurrogate(value[cut - 1])) cut--;
            return value.Substring(0, Math.Max(0, cut)).TrimEnd(',', ';', ':') + "...";
        }

        /// <summary>
        /// Cuts to 95 characters, strips closing punctuation and lowercases, so the value fits in
        /// the middle of a sentence.
        /// </summary>
        static string SentenceFragment(string value)
        {
            return Clean(value, 95).TrimEnd('.', '!', '?').ToLowerInvariant();
        }
    }

    /// <summary>
    /// Per-person state for varying lines, keyed by person id and holding at most Limit people.
    /// </summary>
    public sealed class ConversationMemory063
    {
        /// <summary>
        /// When this many people are stored, the one added earliest is removed to make room,
        /// whether or not it was used recently.
        /// </summary>
        const int Limit = 128;
        sealed class Entry
        {
            public int turn;
            public bool seeded;
            public ConversationTopic063 topic;
            public readonly Queue<string> recent = new Queue<string>();
        }
        readonly Dictionary<int, Entry> actors = new Dictionary<int, Entry>();
        readonly Queue<int> order = new Queue<int>();

        /// <summary>
        /// Creates an entry on first lookup, so even the read-only style methods PreviousTopic and
        /// RecentlyUsed add the person and can remove the oldest one.
        /// </summary>
        Entry Get(int id)
        {
            Entry e;
            if (!actors.TryGetValue(id, out e))
            {
                // The order queue holds exactly the stored ids in the order they were added, so
                // the id taken from its front is always present in the dictionary.
                if (actors.Count >= Limit) actors.Remove(order.Dequeue());
                actors[id] = e = new Entry();
                order.Enqueue(id);
            }
            return e;
        }
        public int Count { get { return actors.Count; } }
        public bool ContainsPerson(int id) { return actors.ContainsKey(id); }
        public ConversationTopic063 PreviousTopic(int id) { return Get(id).topic; }
        public void NoteQuestion(int id, string message) { Entry e = Get(id); e.topic = ConversationRules063.Topic(message, e.topic); }
        /// <summary>
        /// Checks only the last three lines kept by Remember, using exact string equality.
        /// </summary>
        public bool RecentlyUsed(int id, string line) { return Get(id).recent.Contains(line); }

        /// <summary>
        /// Empty lines are not stored. The queue is then cut back to the newest three.
        /// </summary>
        public void Remember(int id, string line)
        {
            Entry e = Get(id);
            if (!string.IsNullOrEmpty(line)) e.recent.Enqueue(line);
            while (e.recent.Count > 3) e.recent.Dequeue();
        }
        /// <summary>
        /// Gives each entry a starting turn once. A person removed and later added again is seeded
        /// again with the same value, because the result depends only on the facts.
        /// </summary>
        static void Seed(Entry e, ConversationFacts063 f)
        {
            if (e.seeded) return;
            // An FNV-1a hash of the personality text, so people with different personalities start
            // at different phrasings.
            uint hash = 2166136261u;
            string c = f.personality ?? "";
            for (int i = 0; i < c.Length; i++) hash = (hash ^ c[i]) * 16777619u;
            // Mixes the person id, world seed and personality hash, then takes the unsigned
            // remainder, so the starting turn is never negative and is the same for the same
            // person in the same world.
            e.turn = (int)((uint)(f.personId * 73856093 ^ f.worldSeed ^ (int)hash) % 104729u);
            e.seeded = true;
        }
        /// <summary>
        /// Picks the topic from the message, using the stored topic for follow-ups, then builds a
        /// reply that avoids the last three lines where possible.
        /// </summary>
        public string Reply(ConversationFacts063 facts, string message)
        {
            Entry e = Get(facts.personId); Seed(e, facts);
            ConversationTopic063 topic = ConversationRules063.Topic(message, e.topic); string line = "";
            // Tries up to four turns in a row. The counter moves forward on every try, so later
            // calls do not repeat the skipped phrasings. If all four tries repeat a recent line,
            // the last one is returned anyway.
            for (int i = 0; i < 4; i++)
            {
                line = ConversationRules063.Reply(facts, topic, e.turn++, ConversationRules063.IsFollowup(message));
                if (!e.recent.Contains(line)) break;
            }
            // The topic is saved only after a reply is made, so the next follow-up refers to this
            // question.
            e.topic = topic; Remember(facts.personId, line); return line;
        }

        /// <summary>
        /// Same no-repeat loop as Reply, but only the speaker's entry is used and changed. The
        /// stored topic is left alone, so bubbles do not change what a later follow-up refers to.
        /// </summary>
        public string Ambient(ConversationFacts063 a, ConversationFacts063 b, bool answering)
        {
            Entry e = Get(a.personId); Seed(e, a); string line = "";
            for (int i = 0; i < 4; i++)
            {
                line = ConversationRules063.Ambient(a, b, e.turn++, answering);
                if (!e.recent.Contains(line)) break;
            }
            Remember(a.personId, line); return line;
        }
    }

    /// <summary>
    /// Runs enumerators in rotation, one MoveNext per call, so long jobs share the available steps.
    /// </summary>
    public sealed class CooperativeWorkQueue : IDisposable
    {
        readonly List<System.Collections.IEnumerator> workers = new List<System.Collections.IEnumerator>(8);
        /// <summary>
        /// Index of the worker to step next. It is checked against Count on every step, because
        /// removals can leave it past the end.
        /// </summary>
        int next;
        public int Count { get { return workers.Count; } }
        /// <summary>
        /// Counts only MoveNext calls that returned without throwing, whether or not the worker had
        /// more work.
        /// </summary>
        public long Slices { get; private set; }
        public void Add(System.Collections.IEnumerator work)
        {
            if (work == null) throw new ArgumentNullException("work");
            workers.Add(work);
        }
        /// <summary>
        /// Steps one worker and returns whether any remain, so a caller can loop until false or
        /// stop after a budget of steps.
        /// </summary>
        public bool AdvanceOne()
        {
            if (workers.Count == 0) return false;
            if (next >= workers.Count) next = 0;
            System.Collections.IEnumerator w = workers[next];
            bool more;
            // When a step throws, every remaining worker, including this one, is disposed first,
            // and then the original exception is rethrown.
            try { more = w.MoveNext(); }
            catch (Exception error) { DisposeAfterFailure(error); throw; }
            Slices++;
            // A worker with more work stays in place, and the rotation moves to the next one.
            if (more) next = (next + 1) % workers.Count;
            else
            {
                // After the finished worker is removed, the following worker shifts into this
                // index, so leaving next unchanged makes it the next one stepped.
                workers.RemoveAt(next);
                if (next >= workers.Count) next = 0;
                // The finished worker has already been removed, so if its Dispose throws, the
                // cleanup run disposes only the others.
                try { (w as IDisposable)?.Dispose(); }
                catch (Exception error) { DisposeAfterFailure(error); throw; }
            }
            return workers.Count > 0;
        }
        /// <summary>
        /// Disposes every worker once. A throwing worker does not stop the others from being
        /// disposed, and all cleanup failures are reported together.
        /// </summary>
        public void Dispose()
        {
            if (workers.Count == 0) { next = 0; return; }
            // The list is copied and cleared before any Dispose runs, so a failure, or a call made
            // again from inside cleanup, cannot dispose the same worker twice.
            System.Collections.IEnumerator[] all = workers.ToArray();
            workers.Clear(); next = 0;
            List<Exception> failures = null;
            foreach (System.Collections.IEnumerator w in all)
                try { (w as IDisposable)?.Dispose(); }
                catch (Exception error) { if (failures == null) failures = new List<Exception>(); failures.Add(error); }
            if (failures != null) throw new AggregateException("Simulation worker cleanup failed.", failures);
        }
        /// <summary>
        /// Runs a full cleanup after a worker failure. If cleanup also fails, the original error
        /// and the cleanup error are thrown together; otherwise the caller rethrows the original.
        /// </summary>
        void DisposeAfterFailure(Exception original)
        {
            try { Dispose(); }
            catch (Exception cleanup) { throw new AggregateException("Simulation work and cleanup failed.", original, cleanup); }
        }
    }
}
