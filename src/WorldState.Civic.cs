/*
 * Civic life and nations: who owns a cell, a nation's citizens, land and colour, treaties and
 * envoys, government and policy, calendars, and civic building projects. Citizens are the living
 * humans whose home stands in the nation's village. StepCivic reviews once a simulated day: a
 * village of six or more residents forms a nation with a treaty to every other nation, a calendar
 * and a culture genome; each nation collects tax by CivilizationRules061.Tax, measures its needs
 * from the census (hungry, thirsty, hurt, homeless on its land, children without a school), learns
 * at a school, and its legitimacy and cohesion follow how well the needs are met; a leader is
 * chosen by CivilizationRules061.CandidateScore each year or when the seat is empty (an
 * ElectedAssembly's choice is an election); every 3 to 15 days, the fewer the higher the cohesion,
 * a citizen steals food, and the case goes to a hearing and restitution; once a year the culture
 * drifts. Wars are fought through BorderConflictRules; territory is claimed around each standing
 * building. Envoys travel between village anchors and settle their treaty on arrival. Projects
 * build their structure on the site their zone scores best, and a sanctuary is dedicated to its
 * faith.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        static readonly Color32[] NationPalette =
        {
            new Color32(196, 64, 52, 255), new Color32(52, 104, 188, 255), new Color32(232, 176, 48, 255), new Color32(64, 150, 82, 255),
            new Color32(140, 78, 168, 255), new Color32(36, 160, 168, 255), new Color32(222, 116, 44, 255), new Color32(120, 84, 56, 255),
            new Color32(206, 94, 148, 255), new Color32(110, 128, 40, 255), new Color32(70, 70, 120, 255), new Color32(180, 180, 170, 255)
        };
        const float EnvoyCost = 1f;

        [NonSerialized] int civicPlanet061;
        [NonSerialized] float civicClock;
        /// <summary>Envoys on the road; a request still travelling when the world is saved is not kept.</summary>
        [NonSerialized] List<CivicEnvoy061> envoys;
        List<CivicEnvoy061> Envoys { get { return envoys ?? (envoys = new List<CivicEnvoy061>()); } }
        /// <summary>Court cases, open ones and each nation's last closed one; cases are not kept when the world is saved.</summary>
        [NonSerialized] List<CivicCase061> cases;
        List<CivicCase061> Cases { get { return cases ?? (cases = new List<CivicCase061>()); } }

        public static Color32 NationColor(int colorIndex)
        {
            return NationPalette[(colorIndex % NationPalette.Length + NationPalette.Length) % NationPalette.Length];
        }

        public Nation NationAt(int cell)
        {
            if (territory == null || cell < 0 || cell >= territory.Length || territory[cell] == 0) return null;
            return NationById(territory[cell]);
        }

        Nation NationById(int id) => nations.Find(n => n.id == id);

        public int NationArea(Nation n)
        {
            int area = 0;
            if (territory != null && n != null) foreach (int owner in territory) if (owner == n.id) area++;
            return area;
        }

        bool Citizen(Person p, int village)
        {
            if (p.hp <= 0f || p.species != Species.Human || p.home < 0) return false;
            Hut home = HomeById(p.home);
            return home != null && home.village == village;
        }

        public int NationPopulation(Nation n)
        {
            int count = 0;
            if (n != null) foreach (Person p in life) if (Citizen(p, n.village)) count++;
            return count;
        }

        static CivilizationState061 Civic(Nation n) { return n.civilization061 ?? (n.civilization061 = new CivilizationState061()); }

        Treaty TreatyOf(int a, int b)
        {
            Treaty t = treaties.Find(x => x != null && (x.a == a && x.b == b || x.a == b && x.b == a));
            if (t == null) treaties.Add(t = new Treaty { a = Math.Min(a, b), b = Math.Max(a, b) });
            return t;
        }

        public string Diplomacy(Nation n)
        {
            if (n == null) return "";
            string text = "";
            foreach (Treaty t in treaties)
            {
                if (t == null || t.a != n.id && t.b != n.id) continue;
                Nation other = NationById(t.a == n.id ? t.b : t.a);
                if (other == null) continue;
                text += "\n" + other.name + ": " + t.status061 + " · trust " + t.trust.ToString("0.00")
                    + (t.status061 == DiplomaticStatus061.Armistice ? " · armistice " + Mathf.CeilToInt(Mathf.Max(0f, t.armisticeUntil061 - time) / DayLength) + " days" : "");
            }
            return text.Length == 0 ? "No diplomatic relations yet." : "Relations" + text;
        }

        public bool RequestDiplomacy061(int fromNation, int toNation, DiplomaticAction061 action, out string message)
        {
            Nation from = NationById(fromNation), to = NationById(toNation);
            if (from == null || to == null || from == to) { message = "Choose two different civilizations."; return false; }
            if (!rules.nations) { message = "Nations are off in the world rules."; return false; }
            Treaty t = TreatyOf(from.id, to.id);
            DiplomaticStatus061 s = t.status061;
            if (action == DiplomaticAction061.DeclareWar && (s == DiplomaticStatus061.War || !rules.wars || t.armisticeUntil061 > time)
                || action == DiplomaticAction061.Peace && s != DiplomaticStatus061.War
                || action == DiplomaticAction061.TradePact && (s == DiplomaticStatus061.War || s == DiplomaticStatus061.TradePact || s == DiplomaticStatus061.Alliance)
                || action == DiplomaticAction061.Alliance && s != DiplomaticStatus061.TradePact)
            { message = "That step does not fit the present relation (" + s + ")" + (action == DiplomaticAction061.DeclareWar && !rules.wars ? " or wars are off" : "") + "."; return false; }
            if (Envoys.Exists(e => e.from == from.id && e.to == to.id)) { message = "An envoy is already on the way."; return false; }
            if (from.treasury < EnvoyCost) { message = from.name + " cannot fund an envoy."; return false; }
            from.treasury -= EnvoyCost;
            Envoys.Add(new CivicEnvoy061 { id = nextId++, from = from.id, to = to.id, person = from.leader, action = action, cashEscrow = EnvoyCost, createdAt = time });
            message = "An envoy from " + from.name + " sets out for " + to.name + ".";
            return true;
        }

        /// <summary>The envoy's proposal meets the other nation's treaty through the civic formulas.</summary>
        void ArriveEnvoy(CivicEnvoy061 e)
        {
            e.finished = true;
            Nation from = NationById(e.from), to = NationById(e.to);
            if (from == null || to == null) return;
            Treaty t = TreatyOf(from.id, to.id);
            CivilizationState061 other = Civic(to);
            bool accepted;
            switch (e.action)
            {
                case DiplomaticAction061.DeclareWar:
                    accepted = t.status061 != DiplomaticStatus061.War;
                    if (accepted) { t.status061 = DiplomaticStatus061.War; t.trust = Mathf.Max(-1f, t.trust - .5f); }
                    break;
                case DiplomaticAction061.Peace:
                    accepted = t.status061 == DiplomaticStatus061.War && CivilizationRules061.PeaceAccepted(t.trust, other.warWeariness, other.foodNeed);
                    if (accepted) { t.status061 = DiplomaticStatus061.Armistice; t.armisticeUntil061 = time + 3f * DayLength; t.trust = Mathf.Min(1f, t.trust + .1f); }
                    break;
                case DiplomaticAction061.TradePact:
                    accepted = t.status061 != DiplomaticStatus061.War && t.trust > -.25f;
                    if (accepted) { t.status061 = DiplomaticStatus061.TradePact; t.trust = Mathf.Min(1f, t.trust + .15f); Civic(from).tradeContacts++; other.tradeContacts++; }
                    break;
                default:
                    accepted = t.status061 == DiplomaticStatus061.TradePact && t.trust >= .3f;
                    if (accepted) { t.status061 = DiplomaticStatus061.Alliance; t.trust = Mathf.Min(1f, t.trust + .1f); }
                    break;
            }
            if (accepted) t.diplomacyVersion061++; else t.trust = Mathf.Max(-1f, t.trust - .05f);
            e.result = accepted ? "accepted" : "refused";
            RecordChronicle061(e.action == DiplomaticAction061.DeclareWar ? ChronicleKind061.Conflict : ChronicleKind061.Civic,
                to.name + " " + e.result + " the " + e.action + " envoy of " + from.name + ".", e.person, village: from.village);
        }

        public bool SetGovernment061(int nationId, Government061 government, out string message)
        {
            Nation n = NationById(nationId);
            if (n == null) { message = "Civilization not found."; return false; }
            CivilizationState061 c = Civic(n);
            if (c.government == government) { message = n.name + " already has this government."; return false; }
            c.government = government; c.leadershipChanges++;
            message = n.name + " changes its government to " + government + ".";
            RecordChronicle061(ChronicleKind061.Leadership, message, n.leader, village: n.village);
            return true;
        }

        public bool SetCivilPolicy061(int nationId, CivicPolicy061 policy, out string message)
        {
            Nation n = NationById(nationId);
            if (n == null) { message = "Civilization not found."; return false; }
            Civic(n).policy = policy;
            message = n.name + " adopts the " + policy + " policy; tax " + Mathf.RoundToInt(CivilizationRules061.Tax(policy) * 100f) + "%.";
            return true;
        }

        /// <summary>Kind 0 counts a lunar 354-day year, any other kind a solar 365-day year, from the epoch day.</summary>
        public string CulturalDate(CivilizationCalendar cal)
        {
            if (cal == null) return "";
            int length = cal.kind == 0 ? 354 : 365, day = Math.Max(0, AbsoluteDay - cal.epochDay), year = day / length + 1;
            day %= length;
            if (cal.months != null && cal.monthNames != null)
                for (int m = 0; m < cal.months.Length && m < cal.monthNames.Length; m++)
                {
                    if (day < cal.months[m]) return (day + 1) + " " + cal.monthNames[m] + ", year " + year;
                    day -= cal.months[m];
                }
            return "Day " + (day + 1) + ", year " + year;
        }

        public void BindCivicLanguagePlanet061(int planetIndex)
        {
            civicPlanet061 = planetIndex;
            foreach (Nation n in nations) NameLanguage(n);
        }

        /// <summary>The ten syllables of language and procedural calendar names.</summary>
        static readonly string[] Syllables = { "ka", "lo", "mi", "ra", "te", "su", "vi", "no", "ha", "del" };

        void NameLanguage(Nation n)
        {
            CivilizationState061 c = Civic(n);
            c.languageId = civicPlanet061 * 4096 + n.id;
            uint h = LivingNightRules062.Hash(c.languageId, seed);
            c.language = char.ToUpperInvariant(Syllables[h % 10][0]) + Syllables[h % 10].Substring(1) + Syllables[h / 10 % 10] + Syllables[h / 100 % 10] + " speech";
        }

        /// <summary>
        /// A village's citizens at the day's review: how many, how many hungry, thirsty, hurt,
        /// children or come from another world, the homeless standing on its nation's land, and the
        /// adults in life order.
        /// </summary>
        sealed class Census { public int residents, hungry, thirsty, hurt, children, migrants, homeless; public List<Person> adults = new List<Person>(); }

        void StepCivic(float dt)
        {
            if (rules.towns) StepCivicProjects(dt);
            if (!rules.nations) return;
            foreach (CivicEnvoy061 e in Envoys)
            {
                Nation a = NationById(e.from), b = NationById(e.to);
                Village va = a == null ? null : VillageById(a.village), vb = b == null ? null : VillageById(b.village);
                float distance = va != null && vb != null && GridValid(va.anchor) && GridValid(vb.anchor) ? Distance(va.anchor, vb.anchor) : 0f;
                if (time - e.createdAt >= 5f + distance * .5f) ArriveEnvoy(e);
            }
            envoys.RemoveAll(e => e.finished);
            civicClock += dt;
            if (civicClock < DayLength && territory != null) return;
            civicClock = 0f;
            var census = new Dictionary<int, Census>();
            Census Of(int village) { if (!census.TryGetValue(village, out Census found)) census[village] = found = new Census(); return found; }
            foreach (Person p in life)
            {
                if (p.hp <= 0f || p.species != Species.Human) continue;
                Hut home = HomeById(p.home);
                Nation land = home == null ? NationAt(GridCell(p.x, p.z)) : null;
                if (land != null) Of(land.village).homeless++;
                if (home == null) continue;
                Census s = Of(home.village);
                s.residents++;
                if (p.hunger >= 75f) s.hungry++;
                if (p.thirst >= 75f) s.thirsty++;
                if (p.hp < 50f) s.hurt++;
                if (p.originPlanetId061 >= 0) s.migrants++;
                if (p.age < AdultAge(p)) s.children++; else s.adults.Add(p);
            }
            foreach (Village v in villages)
                if (Of(v.id).residents >= 6 && !nations.Exists(n => n.village == v.id)) FoundNation(v);
            foreach (Nation n in nations) ReviewNation(n, Of(n.village));
            foreach (Treaty t in treaties)
            {
                if (t == null) continue;
                if (t.status061 == DiplomaticStatus061.Armistice && t.armisticeUntil061 <= time) { t.status061 = DiplomaticStatus061.Neutral; t.diplomacyVersion061++; }
                if (t.status061 != DiplomaticStatus061.War || !rules.wars) continue;
                Nation a = NationById(t.a), b = NationById(t.b);
                if (a == null || b == null) continue;
                Civic(a).warWeariness = Mathf.Min(1f, Civic(a).warWeariness + .05f); Civic(b).warWeariness = Mathf.Min(1f, Civic(b).warWeariness + .05f);
                int side = BorderConflictRules.ChooseAttacker(Of(a.village).residents, a.treasury, Of(b.village).residents, b.treasury);
                if (side < 0) continue;
                Nation attacker = side == 0 ? a : b, defender = side == 0 ? b : a;
                float plunder = Mathf.Min(2f, defender.treasury);
                attacker.treasury += plunder - 2f; defender.treasury -= plunder;
                RecordChronicle061(ChronicleKind061.Conflict, attacker.name + " raids the border of " + defender.name + ".", attacker.leader, village: defender.village);
            }
            ClaimTerritory();
        }

        /// <summary>
        /// One nation's daily review. Needs are shares of the residents; literacy grows while a
        /// school stands and citizens are there to learn, faster the more of them share the
        /// nation's language (those from another world do not); legitimacy and cohesion move a
        /// twentieth a day towards the share of needs met, cohesion less war weariness.
        /// </summary>
        void ReviewNation(Nation n, Census s)
        {
            CivilizationState061 c = Civic(n);
            bool school = huts.Exists(h => h.hp > 0f && h.village == n.village && Role(h) == FacilityRole.Education);
            n.treasury += s.residents * CivilizationRules061.Tax(c.policy);
            c.foodNeed = CivilizationRules061.Need(s.hungry, s.residents); c.waterNeed = CivilizationRules061.Need(s.thirsty, s.residents);
            c.careNeed = CivilizationRules061.Need(s.hurt, s.residents); c.housingNeed = CivilizationRules061.Need(s.homeless, s.residents);
            c.educationNeed = CivilizationRules061.Need(school ? 0 : s.children, s.residents);
            c.literacy = CivilizationRules061.Learning(c.literacy, school, s.residents > 0, 1f - (float)s.migrants / Math.Max(1, s.residents));
            float met = 1f - (c.foodNeed + c.waterNeed + c.careNeed + c.housingNeed + c.educationNeed) / 5f;
            c.legitimacy = Mathf.MoveTowards(c.legitimacy, met, .05f);
            c.cohesion = Mathf.MoveTowards(c.cohesion, met * (1f - c.warWeariness), .05f);
            Person leader = FindLivingPerson(n.leader);
            if (leader == null || !Citizen(leader, n.village) || time >= c.nextElection) ChooseLeader(n, c, s, leader);
            if (time >= c.nextCrime) { if (c.nextCrime > 0f) ReportTheft(n, c, s); c.nextCrime = time + DayLength * (3f + 12f * c.cohesion); }
            foreach (CivicCase061 k in Cases) if (k.nation == n.id) HearCase(n, c, k);
            if (time >= c.nextCulture) { if (c.nextCulture > 0f) DriftCulture(n, c); c.nextCulture = time + YearSeconds; }
            c.lastReview = time;
        }

        /// <summary>
        /// The adult citizen with the best CivilizationRules061.CandidateScore leads, the first in
        /// life order on a tie: help is the family help given, work the plans completed,
        /// relationships the friends, learning the research experience; the incumbent and the
        /// children of the ruler get their government's weight. At the end of a year's term the
        /// choice of an ElectedAssembly counts as an election.
        /// </summary>
        void ChooseLeader(Nation n, CivilizationState061 c, Census s, Person incumbent)
        {
            Person best = null; float top = float.NegativeInfinity;
            foreach (Person p in s.adults)
            {
                HumanIntent i = p.humanIntent;
                float score = CivilizationRules061.CandidateScore(c.government, i?.familyHelped ?? 0, i?.completedPlans ?? 0, p.friends.Count, p.researchExperience,
                    p == incumbent, n.leader >= 0 && (p.parent == n.leader || p.otherParent == n.leader));
                if (score > top) { top = score; best = p; }
            }
            if (time >= c.nextElection)
            {
                c.nextElection = time + YearSeconds;
                if (c.government == Government061.ElectedAssembly && best != null)
                { c.elections++; RecordChronicle061(ChronicleKind061.Leadership, n.name + " elects " + best.name + " to lead its assembly.", best.id, village: n.village); }
            }
            n.leader = best != null ? best.id : -1;
        }

        /// <summary>
        /// A theft: the next adult citizen in turn takes up to two food from another standing
        /// building of the village. The loss is recorded when it is a whole unit or more, and the
        /// other adult citizens within four cells of the building are witnesses. A hearing
        /// follows a day later.
        /// </summary>
        void ReportTheft(Nation n, CivilizationState061 c, Census s)
        {
            if (s.adults.Count == 0) return;
            Person offender = s.adults[CivilizationRules061.Rotate(c.crimeCursor++, s.adults.Count)];
            Hut victim = huts.Find(h => h.hp > 0f && h.village == n.village && h.id != offender.home && h.food > 0f);
            if (victim == null) return;
            float lost = Math.Min(2f, victim.food);
            victim.food -= lost; offender.food += lost;
            int witnesses = s.adults.FindAll(p => p != offender && Distance(GridCell(p.x, p.z), victim.cell) <= 4).Count;
            Cases.RemoveAll(k => k.nation == n.id && k.phase >= CivicCasePhase061.Resolved);
            Cases.Add(new CivicCase061 { id = nextId++, nation = n.id, offender = offender.id, victimBuilding = victim.id, cell = victim.cell, witnesses = witnesses, goodsLost = lost, moneyOwed = lost, reportedAt = time, hearingAt = time + DayLength, recordedLoss = lost >= 1f });
            RecordChronicle061(ChronicleKind061.Civic, HutName(victim) + " in " + n.name + " reports " + lost.ToString("0.#") + " food stolen.", village: n.village, cell: victim.cell);
        }

        /// <summary>
        /// One step of a case at each review: once its hearing is due and the nation has a leader,
        /// the leader judges it in a civic building of the village (else at home); the next review
        /// finds by CivilizationRules061.EvidenceSufficient, dismissing a case without a recorded
        /// loss or a witness; the one after, the offender repays by RestitutionPayment from
        /// carried food, then the household's store, and the case is resolved.
        /// </summary>
        void HearCase(Nation n, CivilizationState061 c, CivicCase061 k)
        {
            switch (k.phase)
            {
                case CivicCasePhase061.Reported:
                    Person judge = FindLivingPerson(n.leader);
                    if (time < k.hearingAt || judge == null) return;
                    Hut court = huts.Find(h => h.hp > 0f && h.village == n.village && Role(h) == FacilityRole.Civic) ?? HomeById(judge.home);
                    k.judge = judge.id; k.court = court != null ? court.id : -1; k.phase = CivicCasePhase061.Hearing;
                    break;
                case CivicCasePhase061.Hearing:
                    bool proven = CivilizationRules061.EvidenceSufficient(k.witnesses, k.recordedLoss);
                    k.phase = proven ? CivicCasePhase061.Restitution : CivicCasePhase061.Dismissed;
                    k.finding = proven ? PersonName(k.offender) + " took " + k.goodsLost.ToString("0.#") + " food from " + HutName(HomeById(k.victimBuilding)) : "Dismissed: " + (k.recordedLoss ? "no witness" : "no recorded loss");
                    RecordChronicle061(ChronicleKind061.Civic, PersonName(k.judge) + " hears the theft case in " + HutName(HomeById(k.court)) + ". " + k.finding + ".", k.judge, k.offender, n.village, k.cell);
                    break;
                case CivicCasePhase061.Restitution:
                    Person offender = FindLivingPerson(k.offender);
                    Hut home = offender != null ? HomeById(offender.home) : null, victim = HomeById(k.victimBuilding);
                    float held = offender != null ? offender.food : 0f, paid = CivilizationRules061.RestitutionPayment(k.moneyOwed, held + (home != null ? home.food : 0f));
                    if (offender != null) offender.food -= Math.Min(paid, held);
                    if (home != null) home.food -= Math.Max(0f, paid - held);
                    if (victim != null) victim.food += paid;
                    k.finding += " and repaid " + paid.ToString("0.#"); k.phase = CivicCasePhase061.Resolved; c.resolvedCases++;
                    break;
            }
        }

        /// <summary>Five bits of a hash, from bit 2 + 5k, scaled to 0..1.</summary>
        static float HashTrait(uint h, int k) => (h >> (2 + 5 * k) & 31) / 31f;

        /// <summary>
        /// A culture event: each trait of the genome drifts by up to .05 either way, seeded by the
        /// nation and the event, and a change of the customs' form of government is a transition.
        /// </summary>
        void DriftCulture(Nation n, CivilizationState061 c)
        {
            CultureGenome g = n.socialGenome;
            if (g == null) return;
            string before = g.Government;
            uint h = LivingNightRules062.Hash(n.id * 977 + c.cultureEvents, seed);
            float Drift(float v, int k) => CivilizationRules061.Clamp01(v + (HashTrait(h, k) - .5f) * .1f);
            g.participation = Drift(g.participation, 0); g.centralization = Drift(g.centralization, 1); g.tradition = Drift(g.tradition, 2);
            g.sharing = Drift(g.sharing, 3); g.openness = Drift(g.openness, 4); g.innovation = Drift(g.innovation, 5);
            g.tenure += time - g.clock; g.clock = time; c.cultureEvents++;
            if (g.Government == before) return;
            g.transitions++; g.tenure = 0f;
            RecordChronicle061(ChronicleKind061.Civic, "The customs of " + n.name + " turn to " + g.Government + ".", village: n.village);
        }

        void FoundNation(Village v)
        {
            Nation n = new Nation { id = nextId++, village = v.id, name = v.name ?? "Settlement " + v.id, color = nations.Count, flag = nations.Count, civilization061 = new CivilizationState061() };
            NameLanguage(n);
            uint genome = LivingNightRules062.Hash(n.id, seed ^ 0x6e6174);
            n.socialGenome = new CultureGenome { participation = HashTrait(genome, 0), centralization = HashTrait(genome, 1), tradition = HashTrait(genome, 2), sharing = HashTrait(genome, 3), openness = HashTrait(genome, 4), innovation = HashTrait(genome, 5), clock = time };
            foreach (Nation other in nations) TreatyOf(other.id, n.id);
            nations.Add(n);
            // Procedural calendars draw the kind, the number of months, their lengths and names from
            // the world's seed; otherwise the cultural table alternates lunar and solar by id.
            bool drawn = ProbabilityOn && probability.proceduralCalendars; var rng = new System.Random(seed * 7919 + n.id);
            bool lunar = drawn ? rng.Next(2) == 0 : n.id % 2 == 0;
            int count = drawn ? rng.Next(8, 16) : 12, length = lunar ? 354 : 365;
            int[] months = new int[count]; string[] names = new string[count];
            Func<string> word = () => { string w = Syllables[rng.Next(10)] + Syllables[rng.Next(10)]; return char.ToUpperInvariant(w[0]) + w.Substring(1); };
            for (int m = 0; m < count; m++) { months[m] = drawn ? length / count : lunar ? 29 + m % 2 : m == 11 ? 35 : 30; names[m] = drawn ? word() : (lunar ? "Moon " : "Month ") + (m + 1); }
            for (int d = drawn ? length % count : 0; d > 0; d--) months[rng.Next(count)]++;
            calendars.Add(new CivilizationCalendar { nation = n.id, epochDay = AbsoluteDay, observedDay = AbsoluteDay, kind = lunar ? 0 : 1, name = (drawn ? word() + " calendar of " : lunar ? "Lunar calendar of " : "Solar calendar of ") + n.name, months = months, monthNames = names, discovered = true });
            RecordChronicle061(ChronicleKind061.Civic, n.name + " forms a civilization.", village: v.id, cell: v.anchor);
        }

        /// <summary>Each nation claims unowned cells around its village's standing buildings, older nations first; a changed map raises revision so borders are redrawn.</summary>
        void ClaimTerritory()
        {
            int side = GridSize; int[] before = (int[])territory?.Clone();
            if (territory == null || territory.Length != side * side) territory = new int[side * side]; else Array.Clear(territory, 0, territory.Length);
            foreach (Nation n in nations)
            {
                Village v = VillageById(n.village);
                int radius = 3 + (v != null ? v.level : 1);
                foreach (Hut h in huts)
                {
                    if (h.hp <= 0f || h.village != n.village || !GridValid(h.cell)) continue;
                    int x0 = GridX(h.cell), z0 = GridZ(h.cell);
                    for (int z = Math.Max(0, z0 - radius); z <= Math.Min(side - 1, z0 + radius); z++)
                        for (int x = Math.Max(0, x0 - radius); x <= Math.Min(side - 1, x0 + radius); x++)
                            if (territory[GridId(x, z)] == 0) territory[GridId(x, z)] = n.id;
                }
            }
            if (before == null || !before.AsSpan().SequenceEqual(territory)) revision++;
        }

        /// <summary>
        /// A project gains a fifth of a unit of work a second, so it takes five times its
        /// requiredWork in seconds, and once progress reaches requiredWork it builds near its cell.
        /// </summary>
        void StepCivicProjects(float dt)
        {
            foreach (CivicProject061 c in civicProjects061)
            {
                if (c.phase >= CivicProjectPhase061.Completed) continue;
                c.phase = CivicProjectPhase061.Building;
                c.progress += dt / 5f;
                if (c.progress < c.requiredWork) continue;
                int at = ProjectSite(c);
                Hut built = at >= 0 ? Build(at, false, (Tool)c.tool) : null;
                c.phase = built != null ? CivicProjectPhase061.Completed : CivicProjectPhase061.Cancelled;
                if (built == null) continue;
                built.village = c.village;
                Nation n = NationById(c.nation);
                if (n != null) Civic(n).completedProjects++;
                if (!string.IsNullOrEmpty(c.faithKey062) && FindFaith062(c.faithKey062) != null && faith062.institutions.Count < FaithRules062.MaxInstitutions)
                    faith062.institutions.Add(new FaithInstitution062 { building = built.id, faithKey = c.faithKey062 });
                RecordChronicle061(ChronicleKind061.Civic, (c.reason ?? "A civic project") + " was completed.", village: c.village, cell: built.cell);
            }
        }

        /// <summary>
        /// The free cell near the project's anchor where its zone scores best by
        /// CivilizationRules061.ZoneScore (2 to 10 cells away), with the nearest home within 6,
        /// roads beside it and drinking water; -1 when none fits.
        /// </summary>
        int ProjectSite(CivicProject061 c)
        {
            int at = -1; float best = float.NegativeInfinity;
            Nearest(c.cell, 10, x =>
            {
                if (FootprintIssue((Tool)c.tool, x) != null) return false;
                int home = Nearest(x, 6, y => { Hut b = BuildingAt(y); return b != null && b.hp > 0f && IsResidential(b); }), roads = 0;
                for (int k = 0; k < 4; k++) { int y = Neighbour(x, k); if (y >= 0 && tiles[y].transport != 0) roads++; }
                float score = CivilizationRules061.ZoneScore(c.zone, Distance(c.cell, x), home < 0 ? 6 : Distance(x, home), roads, WaterBeside(x));
                if (score > best) { best = score; at = x; }
                return false;
            });
            return at;
        }
    }
}
