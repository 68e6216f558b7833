/*
 * Research and knowledge of the world: the topic catalog (the 13 modern topics of
 * ResearchRequirements059.Modern, type 7, then the 24 sector topics of ResearchRequirements059.Sectors,
 * type 9, four levels in each of six sectors), the atlas ages, what a person knows or has tried and
 * what a hut's archive keeps. A person's modern topics are bits in Person.modernKnown and sector
 * topics bits in Person.sectorKnown, both at the topic's index; huts keep the same bits in
 * archiveModern and archiveSectors. StepResearch lets every eligible adult make one experiment a
 * day on the first topic open to them; four trials (one where the home archive holds it) teach it,
 * the home archive keeps it and the ledger records it. Trial counts are runtime state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        public static readonly string[] SectorNames = { "Agriculture", "Industry", "Transport", "Military", "Medicine", "Civic" };
        public static readonly string[] ResearchAgeNames = { "Early practice", "Science and iron", "Steam and industry", "Power and motors", "Digital age" };
        public static readonly string[] ResearchAgeMilestones =
        {
            "Settlements learn through farming, crafts, carriage, guard duty, care and records.",
            "The scientific method, roads and steel turn practice into recorded knowledge.",
            "Steam engines and railways carry goods and people further.",
            "Electric power and engines bring motor traffic and the first flights.",
            "Electronics, computing and modern medicine connect and protect every town."
        };
        static readonly string[] ModernTopicNames = { "Scientific method", "Road engineering", "Steelmaking", "Steam engines", "Railways", "Electric power", "Combustion engines", "Motor cars", "Public buses", "Aviation", "Electronics", "Computing", "Modern medicine" };
        static readonly string[] SectorTopicNames =
        {
            "Crop rotation", "Managed irrigation", "Farm mechanization", "Precision farming",
            "Workshop standards", "Advanced forging", "Assembly production", "Automated manufacturing",
            "Harness practice", "Bicycle engineering", "Freight systems", "Integrated logistics",
            "Organized drill", "Iron-age tactics", "Military logistics", "Modern defence",
            "First aid", "Sanitation", "Clinical medicine", "Public health systems",
            "Local administration", "City planning", "Public services", "Digital government"
        };
        /// <summary>Modern topics (bits of modernKnown) each topic needs, read from its requirement text.</summary>
        static readonly int[] ModernNeeds = { 0, 1, 1, 4, 8, 8, 12, 66, 128, 64, 32, 1024, 33 };
        static readonly int[] SectorModernNeeds = { 0, 0, 8, 2048, 0, 0, 8, 2048, 0, 4, 320, 2560, 0, 0, 8, 1088, 0, 1, 4096, 2048, 0, 2, 32, 2048 };
        static readonly int[] ModernAges = { 1, 1, 1, 2, 2, 3, 3, 3, 3, 3, 4, 4, 4 };
        static readonly int[] SectorAges = { 0, 1, 2, 4 };

        public static readonly ResearchTopic[] Topics = CreateTopics();

        static ResearchTopic[] CreateTopics()
        {
            List<ResearchTopic> topics = new List<ResearchTopic>();
            for (int i = 0; i < ModernTopicNames.Length; i++)
                topics.Add(new ResearchTopic(ModernTopicNames[i], "Modern science", ResearchRequirements059.Describe(ResearchRequirements059.Modern[i]), 7, i, 30 + i * 3));
            for (int i = 0; i < SectorTopicNames.Length; i++)
                topics.Add(new ResearchTopic(SectorTopicNames[i], SectorNames[i / 4], ResearchRequirements059.Describe(ResearchRequirements059.Sectors[i]), 9, i, 20 + i % 4 * 12));
            return topics.ToArray();
        }

        [NonSerialized] Dictionary<long, int> researchTrials;
        [NonSerialized] float researchClock;

        public static int ResearchAge(ResearchTopic t) { return t.type == 7 ? ModernAges[t.index] : SectorAges[t.index % 4]; }

        static int TopicBit(ResearchTopic t) { return 1 << t.index; }

        public bool Knows(Person p, ResearchTopic t)
        {
            if (p == null || t == null) return false;
            return ((t.type == 7 ? p.modernKnown : t.type == 9 ? p.sectorKnown : 0) & TopicBit(t)) != 0;
        }

        public bool Archived(Hut h, ResearchTopic t)
        {
            if (h == null || t == null) return false;
            return ((t.type == 7 ? h.archiveModern : t.type == 9 ? h.archiveSectors : 0) & TopicBit(t)) != 0;
        }

        /// <summary>Farming topics follow the agriculture rule, every other topic engineering.</summary>
        public bool TopicEnabled(ResearchTopic t)
        {
            return rules.invention && (t.type == 9 && t.index < 4 ? rules.agriculture : rules.engineering);
        }

        public int SectorLevel(Person p, int sector)
        {
            int bits = p == null ? 0 : (p.sectorKnown >> (4 * sector)) & 0xF, level = 0;
            for (; bits != 0; bits >>= 1) level += bits & 1;
            return level;
        }

        public int TopicKnownCount(Person p)
        {
            int count = 0;
            foreach (ResearchTopic t in Topics) if (Knows(p, t)) count++;
            return count;
        }

        static long TrialKey(Person p, ResearchTopic t) { return ((long)p.id << 16) | (long)(t.type * 64 + t.index); }

        public int TopicTrials(Person p, ResearchTopic t)
        {
            return p != null && t != null && researchTrials != null && researchTrials.TryGetValue(TrialKey(p, t), out int n) ? n : 0;
        }

        /// <summary>
        /// A living adult human who does not know the topic, is clever enough and knows the topic
        /// before it in its sector and the modern topics its requirements name.
        /// </summary>
        public bool ResearchEligible(Person p, ResearchTopic t)
        {
            if (p == null || t == null || p.hp <= 0f || p.species != Species.Human || p.age < 16f || Knows(p, t) || p.intelligence < t.iq) return false;
            int needs = t.type == 7 ? ModernNeeds[t.index] : SectorModernNeeds[t.index];
            if ((p.modernKnown & needs) != needs) return false;
            return t.type != 9 || t.index % 4 == 0 || (p.sectorKnown & (1 << (t.index - 1))) != 0;
        }

        public bool ShowPersonalTopic(Person p, ResearchTopic t)
        {
            return Knows(p, t) || TopicTrials(p, t) > 0 || ResearchEligible(p, t);
        }

        public string PersonalResearchSignature(Person p)
        {
            if (p == null) return "";
            int trials = 0;
            foreach (ResearchTopic t in Topics) trials += TopicTrials(p, t);
            return p.modernKnown + ":" + p.sectorKnown + ":" + trials + ":" + p.researchExperience.ToString("0.0");
        }

        /// <summary>
        /// Records every topic a living person knows or a standing hut archives that the ledger
        /// lacks. It changes nothing else, so saves may run it at any time; announce also logs it.
        /// </summary>
        public void CaptureResearch(bool announce)
        {
            for (int i = 0; i < Topics.Length; i++)
            {
                int topic = i;
                if (researchLedger.Exists(r => r.topic == topic)) continue;
                Person knower = life.Find(p => p.hp > 0f && Knows(p, Topics[topic]));
                if (knower == null && !huts.Exists(h => h.hp > 0f && Archived(h, Topics[topic]))) continue;
                researchLedger.Add(new ResearchRecord { topic = i, day = time / DayLength, inventor = knower != null ? knower.name : "", imported = knower != null && knower.originPersonId061 >= 0 });
                if (announce) Log((knower != null ? knower.name + " discovered " : "Archives preserve ") + Topics[i].name + ".");
            }
        }

        void StepResearch(float dt)
        {
            if (!rules.invention) return;
            researchClock += dt;
            if (researchClock < DayLength) return;
            researchClock -= DayLength;
            if (researchTrials == null) researchTrials = new Dictionary<long, int>();
            bool learned = false;
            foreach (Person p in life)
            {
                if (p.hp <= 0f || p.species != Species.Human) continue;
                ResearchTopic topic = null;
                foreach (ResearchTopic t in Topics)
                    if (TopicEnabled(t) && ResearchEligible(p, t) && (topic == null || TopicTrials(p, t) > TopicTrials(p, topic))) topic = t;
                if (topic == null) continue;
                Hut home = HomeById(p.home);
                int trials = TopicTrials(p, topic) + 1;
                p.researchExperience += 1f;
                if (trials < (Archived(home, topic) ? 1 : 4)) { researchTrials[TrialKey(p, topic)] = trials; continue; }
                researchTrials.Remove(TrialKey(p, topic));
                if (topic.type == 7) p.modernKnown |= TopicBit(topic); else p.sectorKnown |= TopicBit(topic);
                if (home != null && home.hp > 0f) { if (topic.type == 7) home.archiveModern |= TopicBit(topic); else home.archiveSectors |= TopicBit(topic); }
                learned = true;
            }
            if (learned) CaptureResearch(true);
        }
    }
}
