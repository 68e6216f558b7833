/*
 * The texts the inspector and report panels show. Each is made on every call from the world's
 * current state, a few short lines, and changes nothing. Person pages: economy, household budget,
 * plan, community, culture, heritage, engineering, crafted designs, animal care, mind,
 * reproduction, traits, faith, research requirements and lineage. Building pages: business,
 * facility service, lighting and faith institution. World and nation reports: ecology, climate,
 * water, civilization, justice, settlement economy and plan, disaster response, lighting,
 * transport, freight, faith, objectives and the space programme.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        /// <summary>
        /// Turns a fraction into a whole percentage, with no clamping: 0.456 gives "46%" and 1.3
        /// gives "130%". Callers clamp first where the value may leave 0..1.
        /// </summary>
        static string Pct(float unit) => Mathf.RoundToInt(unit * 100) + "%";
        /// <summary>
        /// A null hut reads "none". A hut with an empty name falls back to the catalogue name of
        /// the tool that built it.
        /// </summary>
        string HutName(Hut h) => h == null ? "none" : string.IsNullOrEmpty(h.name) ? BuildingName((Tool)h.catalogTool) : h.name;
        /// <summary>
        /// Returns the first village with the id, or null when none matches. Callers test for null
        /// before using it.
        /// </summary>
        Village VillageById(int id) => villages.Find(v => v.id == id);

        // Person pages.

        public string EconomySummary(Person p)
        {
            // Every amount uses the "0.#" format, so 12.34 shows as "12.3" and 5.0 as "5". Trade
            // credit appears only when it is positive.
            Hut home = HomeById(p.home);
            return "Money: " + p.money.ToString("0.#") + " " + Currency(p) + (p.tradeCredit > 0 ? " · credit " + p.tradeCredit.ToString("0.#") : "")
                + "\nJob: " + CurrentJob(p)
                + "\nCarrying: food " + p.food.ToString("0.#") + ", wood " + p.wood.ToString("0.#") + ", stone " + p.stone.ToString("0.#")
                + (home == null ? "\nNo home" : "\nHome stores: food " + home.food.ToString("0.#") + ", wood " + home.wood.ToString("0.#") + ", preserved " + home.preserved.ToString("0.#"));
        }

        public string HouseholdBudgetSummary(Person p)
        {
            Hut home = HomeById(p.home);
            // Without a home there is no household to total, so the page stops here.
            if (home == null) return "No household.";
            int members = 0; float money = 0;
            // Only living humans whose home id matches are counted and summed. Animals also use
            // the home field for their pen (see FarmSummary), and the species test keeps them out
            // of the household.
            foreach (Person o in life) if (o.home == home.id && o.hp > 0 && o.species == Species.Human) { members++; money += o.money; }
            return "Household of " + members + " at " + HutName(home) + " · savings " + money.ToString("0.#") + " " + Currency(p)
                + "\nStores: food " + home.food.ToString("0.#") + ", wood " + home.wood.ToString("0.#") + (home.marketBalance > 0 ? " · balance " + home.marketBalance.ToString("0.#") : "");
        }

        public string HumanPlanSummary(Person p)
        {
            HumanIntent i = p.humanIntent;
            if (i == null) return "No plan yet.";
            // The step number shown is one-based: step index 0 of 3 reads "(1/3)". An index at or
            // past the end, as when every step is done, shows "none".
            string step = i.step < i.steps.Count ? i.steps[i.step].label + " (" + (i.step + 1) + "/" + i.steps.Count + ")" : "none";
            // The last-outcome line is added only when that text is not empty. The done and failed
            // counters are always shown.
            return "Goal: " + i.goal + " · " + i.reason + "\nStep: " + step
                + (i.lastOutcome != "" ? "\nLast: " + i.lastOutcome : "") + "\nPlans done " + i.completedPlans + ", failed " + i.failedPlans;
        }

        public string CommunitySummary(Person p)
        {
            Hut home = HomeById(p.home);
            Village v = home != null ? VillageById(home.village) : null;
            // The friends are sorted in a copy, highest affinity first, so the person's own list
            // keeps its order.
            var friends = new List<Bond>(p.friends); friends.Sort((a, b) => b.affinity.CompareTo(a.affinity));
            string names = "";
            // Takes at most the three closest friends, joined with commas.
            for (int i = 0; i < friends.Count && i < 3; i++) names += (i > 0 ? ", " : "") + friends[i].name;
            // A negative partner id means no partner.
            return "Village: " + (v?.name ?? "none") + "\nPartner: " + (p.partner >= 0 ? PersonName(p.partner) : "none")
                + "\nChildren: " + ChildrenOf(p.id).Count + "\nFriends: " + (names == "" ? "none yet" : names);
        }

        public string CultureSummary061(Person p)
        {
            Hut home = HomeById(p.home);
            // The nation is looked up through the home's village first.
            Nation n = home != null ? nations.Find(x => x.village == home.village) : null;
            // Without a home, or with no nation for that village, the nation at the person's
            // current cell is used. A homeless person inside a nation's land still gets a page.
            n = n ?? NationAt(GridCell(p.x, p.z));
            if (n == null) return "Not part of a civilization yet.";
            CivilizationState061 c = n.civilization061;
            // Each missing civilization field has its own fallback text. The customs line depends
            // only on the social genome, so it can appear even when the civilization record is
            // null.
            return n.name + (c == null ? "" : "\nLanguage: " + (c.language ?? "unnamed") + "\nBelief: " + (c.belief ?? "none") + "\nTradition: " + (c.tradition ?? "none")
                + "\nGovernment: " + c.government + " · policy " + c.policy) + (n.socialGenome != null ? "\nCustoms: " + n.socialGenome.Summary : "");
        }

        public string HeritageSummary(Person p)
        {
            Hut home = HomeById(p.home);
            return "Era " + p.themeEra + (string.IsNullOrEmpty(p.themeRole) ? "" : " · " + p.themeRole) + "\nClothing: " + HeritageName(p.garment, "plain")
                + (home != null ? "\nHome style: " + HeritageName(home.heritage, "local") : "");
        }

        public string EngineeringSummary(Person p)
        {
            Hut h = HomeById(p.home);
            // The copper axe is named only when the person holds at least one.
            string tools = "Tools: axe " + ToolState(p.axe) + ", hammer " + ToolState(p.hammer) + (p.copperAxe > 0 ? ", copper axe" : "");
            // A homeless person gets only the tools line, because the kiln, bloomery and archive
            // figures belong to the home.
            if (h == null) return tools;
            return tools + "\nHousehold: " + (h.kiln ? "kiln" : "no kiln") + (h.bloomery ? ", bloomery" : "")
                + "\nMade: copper tools " + h.copperTools + ", bronze tools " + h.bronzeTools + ", iron tools " + h.ironTools + "\nEngineering archive " + h.archiveEngineering;
        }

        public string CraftedDesignInfo(Person p)
        {
            // Only when all three shapes are zero does the page say there are no designs. If any
            // one is set, all three lines are shown.
            if (p.axeShape == 0 && p.hammerShape == 0 && p.vesselShape == 0) return "No designs of their own yet.";
            // VesselCapacity is 2 + shape % 4 + min(2, pottery × 0.5). Shape 5 with pottery 2
            // holds 2 + 1 + 1 = 4.
            return "Axe shape " + p.axeShape + " · reach " + ToolReach(p.axeShape).ToString("0.0") + "\nHammer shape " + p.hammerShape
                + "\nVessel shape " + p.vesselShape + " · holds " + VesselCapacity(p).ToString("0.#");
        }

        public string FishingRodState(Person p) => ToolState(p.Supply(Supply.FishingRod));

        public string FarmSummary(Person p)
        {
            // A negative tameOwner marks an untamed animal, so no keeper, bond or pen is shown.
            if (p.tameOwner < 0) return "Wild";
            Hut pen = HomeById(p.home);
            // For a tamed animal the home id is its pen. The keeper reads "Away" when
            // InspectPerson returns null for the owner id.
            return "Keeper: " + (InspectPerson(p.tameOwner)?.name ?? "Away") + "\nBond: " + p.animalBond.ToString("0") + (pen != null ? "\nKept at " + HutName(pen) : "");
        }

        public string MindSummary(Person p)
        {
            MindState m = p.mind;
            if (m == null) return "No mind record.";
            MindRelation best = null;
            // Keeps the relation with the highest trust. The comparison is strict, so on a tie the
            // earlier relation wins. An empty list leaves best null and drops the trust line.
            foreach (MindRelation r in m.relations) if (best == null || r.trust > best.trust) best = r;
            return "Happiness " + m.happiness.ToString("0") + " · loneliness " + m.loneliness.ToString("0") + " · boredom " + m.boredom.ToString("0")
                + "\nFear " + m.fear.ToString("0") + " · anger " + m.anger.ToString("0") + " · sadness " + m.sadness.ToString("0")
                + "\nAspiration: " + (m.aspiration == "" ? "none" : m.aspiration) + "\nReason: " + m.reason
                + (best != null ? "\nTrusts " + best.name + " most (" + best.trust.ToString("0") + ")" : "");
        }

        public string ReproductionSummary(Person p)
        {
            bool human = p.species == Species.Human;
            // The term depends on whether the person is human and on their profile. Pregnancy
            // progress is measured against it.
            float term = PregnancyTerm(human, Profile(p));
            // The checks run in order, and the first match decides the state. Progress is clamped
            // to 0..1, so a pregnancy of 30 in a term of 60 shows "Expecting: 50%".
            string state = p.pregnancy > 0 ? "Expecting: " + Pct(Mathf.Clamp01(p.pregnancy / term))
                : p.nursing > 0 ? "Nursing young" : !p.female ? "Male" : p.age < AdultAge(p) ? "Not yet mature" : PastFertility(p) ? "Past fertility" : "Fertile";
            // The pace is the world's reproduction scale after BiologicalPacing.SafeScale, shown
            // with up to two decimals.
            return state + "\nMature at " + AdultAge(p).ToString("0.#") + " years\nReproduction pace ×" + BiologicalPacing.SafeScale(biologicalPacing.reproductionScale).ToString("0.##");
        }

        public string TraitSummary(Person p)
        {
            var s = new StringBuilder();
            // The person's own traits come first, one per line. Any index outside the Traits table
            // is skipped without notice.
            foreach (int t in p.traits) if (t >= 0 && t < Traits.Length) s.Append(Traits[t].name).Append(": ").Append(TraitDescription(t)).Append('\n');
            LifeDesign d = Design(p);
            // Traits inherited from the species design follow, marked "(species)". They are read
            // from the design, so they can repeat one of the person's own traits.
            if (d != null) foreach (int t in d.traits) if (t >= 0 && t < Traits.Length) s.Append(Traits[t].name).Append(" (species): ").Append(TraitDescription(t)).Append('\n');
            // The perk line has no trailing newline and is added only for a valid perk index.
            if (p.perk >= 0 && p.perk < PersonalPerks.Length) s.Append("Perk: ").Append(PersonalPerks[p.perk].name);
            // TrimEnd removes the newline left after the last trait. An empty builder means
            // nothing was added.
            return s.Length == 0 ? "No traits." : s.ToString().TrimEnd();
        }

        public string FaithPersonSummary062(Person p)
        {
            FaithPersonState062 f = p.faith062;
            if (f == null) return "No faith record.";
            // An affiliation that matches no faith definition reads as "Unaffiliated".
            FaithDefinition062 d = FindFaith062(f.affiliation);
            return (d != null ? d.name : "Unaffiliated") + (f.decline ? " · declines participation" : "")
                + "\nObservance " + Pct(f.observance) + " · conviction " + Pct(f.conviction) + " · belonging " + Pct(f.belonging)
                + "\nTask: " + f.task + " · visits " + f.visits + " · services " + f.services;
        }

        public string ResearchRequirementsSummary059(Person p)
        {
            // The count of known topics is compared with the full topic table.
            var s = new StringBuilder("Known topics: ").Append(TopicKnownCount(p)).Append(" of ").Append(Topics.Length);
            // Requirements are listed only for topics the person does not know yet but is eligible
            // to research. Known topics and out-of-reach topics are both left out.
            foreach (ResearchTopic t in Topics)
                if (!Knows(p, t) && ResearchEligible(p, t)) s.Append('\n').Append(t.name).Append(": ").Append(t.requirements);
            return s.ToString();
        }

        public string ProbabilityLifeInfo(Person p)
        {
            LifeDesign d = Design(p);
            // Without a life design the person counts as a founding species. A generated design is
            // labelled procedural and shows its lineage and evolution generation.
            string origin = d == null ? "Founding species " + p.species : (d.generated ? "Procedural design " : "Designed species ") + d.name + " · lineage " + d.lineage + " · generation " + d.evolutionGeneration;
            // The world's probability switches are appended only when that settings object exists.
            return origin + (probability == null ? "" : "\nProcedural animals " + (probability.proceduralAnimals ? "on" : "off") + " · humans " + (probability.proceduralHumans ? "on" : "off") + " · evolution " + (probability.evolution ? "on" : "off"));
        }

        // Building pages; BusinessEconomySummary follows the building name, so it starts on a new line.

        public string BusinessEconomySummary(Hut h)
        {
            // The business record is fetched with the false argument. A null result gives the
            // placeholder, which also starts with a newline.
            BusinessEconomy059 b = Business(h, false);
            if (b == null) return "\nNo business yet.";
            // The loan line appears only when some principal is outstanding.
            return "\nEmployees " + b.employees + " · vacancies " + b.vacancies + "\nRevenue " + b.revenue.ToString("0.#") + " · expenses " + b.expenses.ToString("0.#") + " · wages " + b.wagesPaid.ToString("0.#")
                + (b.loanPrincipal > 0 ? "\nLoan " + b.loanPrincipal.ToString("0.#") : "") + "\nBottleneck: " + b.bottleneck;
        }

        public string FacilityOperationalSummary059(Hut h)
        {
            // The service counts come from the hut itself. Power and the bottleneck appear only
            // when a business record exists.
            BusinessEconomy059 b = Business(h, false);
            return Role(h) + " service · " + h.facilityUses + " visits · " + h.facilityProduced + " produced"
                + "\nFood " + h.facilityFood.ToString("0.#") + " · water " + h.facilityWater.ToString("0.#") + (b != null ? " · power " + b.powerReserve.ToString("0.#") + "\n" + b.bottleneck : "");
        }

        public string BuildingLightingSummary062(Hut h)
        {
            BuildingPresence062 b = PresenceForBuilding062(h);
            // A paid period that has not run out shows its energy: kind 2 reads electric and any
            // other kind lamp oil. The remaining days are (paidUntil − time) / DayLength, so 1.5
            // days' worth left shows "1.5 days". Without one, a hearth above zero reads "hearth
            // only", otherwise "unlit".
            return "Light " + Pct(BuildingLightLevel062(h)) + " · " + (h.windowPaidUntil062 > time ? (h.windowEnergyKind062 == 2 ? "electric" : "lamp oil") + " paid for " + ((h.windowPaidUntil062 - time) / DayLength).ToString("0.#") + " days" : h.hearth > 0 ? "hearth only" : "unlit")
                + "\nInside: " + b.occupants + " (" + b.awake + " awake, " + b.sleeping + " asleep)";
        }

        public string FaithBuildingSummary062(Hut h)
        {
            FaithInstitution062 i = FaithInstitution(h);
            // Buildings without a faith institution get this line instead of the faith page.
            if (i == null) return "Not a faith institution.";
            FaithDefinition062 d = FindFaith062(i.faithKey);
            // An unknown faith key is shown raw, and a faith without a steward title uses
            // "Steward". A negative steward id means the seat is empty.
            return (d?.name ?? i.faithKey) + " · " + (i.steward >= 0 ? (d?.stewardTitle ?? "Steward") + " " + PersonName(i.steward) : "no steward")
                + "\nVisits " + i.visits + " · services " + i.services + " · festivals " + i.festivalEvents
                + "\nDonated food " + i.donatedFood.ToString("0.#") + ", cash " + i.donatedCash.ToString("0.#") + " · seats " + Attendance(i) + "/" + FaithRules062.MaxSeats;
        }

        // World and nation reports.

        public string EcologySummary()
        {
            // Kinds are keyed as species × 1000 + designId. Species 3 with design 7 gives 3007, so
            // two designs of one species count as separate kinds.
            int humans = 0, animals = 0; var kinds = new HashSet<int>();
            // Dead bodies are skipped before counting. Only animals add to the kinds set; humans
            // are counted but never add a kind.
            foreach (Person p in life) { if (p.hp <= 0) continue; if (p.species == Species.Human) humans++; else { animals++; kinds.Add((int)p.species * 1000 + p.designId); } }
            float wood = 0, food = 0, fish = 0;
            // Wild stock is summed over every tile. Without tiles the three totals stay zero.
            if (tiles != null) foreach (Tile t in tiles) { wood += t.wood; food += t.food; fish += t.fishStock; }
            return "Humans " + humans + " · animals " + animals + " of " + kinds.Count + " kinds · limit " + LifeLimit
                + "\nWild stock: timber " + wood.ToString("0") + ", food " + food.ToString("0") + ", fish " + fish.ToString("0")
                + "\nWeather " + weather + " · surface water " + SurfaceWaterPercent() + "%";
        }

        public string CapabilitySummary(LifeDesign d)
        {
            // All nine capabilities come from the design's functional capabilities and are shown
            // with two decimals.
            AnatomyCapabilities c = d.FunctionalCapabilities;
            return "Locomotion " + c.locomotion.ToString("0.00") + " · flight " + c.flight.ToString("0.00") + " · senses " + c.senses.ToString("0.00")
                + "\nPlant feeding " + c.plantFeeding.ToString("0.00") + " · meat feeding " + c.meatFeeding.ToString("0.00") + " · digestion " + c.digestion.ToString("0.00")
                + "\nDefence " + c.defence.ToString("0.00") + " · attack " + c.attack.ToString("0.00") + " · metabolic cost " + c.metabolicCost.ToString("0.00");
        }

        public string ClimateSummary061(int cell)
        {
            // Cells outside the grid, or a world without tiles, get the placeholder instead of an
            // index error.
            if (tiles == null || !GridValid(cell)) return "No climate record.";
            Tile t = tiles[cell];
            // The biome name is used once a biome is set (a non-negative value); until then the
            // ground type stands in. The drainage target is shown only when it is a valid cell
            // index.
            return (t.biome061 >= 0 ? ((ClimateBiome061)t.biome061).ToString() : t.ground.ToString()) + " · " + t.climateTemperature061.ToString("0.#") + " °C"
                + "\nMoisture " + Pct(t.climateMoisture061) + " · runoff " + t.runoff061.ToString("0.00") + " · precipitation " + Pct(LocalPrecipitation061(cell))
                + "\n" + WaterDescription(cell) + (t.drainage061 >= 0 ? " · drains to cell " + t.drainage061 : "");
        }

        /// <summary>Fresh sources start with "Freshwater", which the inspector tests.</summary>
        public string WaterDescription(int cell)
        {
            // The same grid guard as the climate page, with "Unknown" as the fallback text.
            if (tiles == null || !GridValid(cell)) return "Unknown";
            Tile t = tiles[cell];
            // Open water returns here, so the flood suffix below is built only for land cells.
            if (t.ground == Ground.Water) return t.freshWater061 ? "Freshwater" : "Salt water";
            string flood = t.floodDepth061 > 0 ? " · flooded " + t.floodDepth061.ToString("0.0") + " deep" : "";
            // Land is checked in order: a drinking source nearby, then any wetness, then dry. A
            // flood depth above zero is appended to whichever text applies.
            return (DrinkingSource(cell) ? "Freshwater nearby" : t.wet > 0 ? "Damp ground" : "Dry land") + flood;
        }

        public string CivilizationSummary061(Nation n)
        {
            CivilizationState061 c = n.civilization061;
            // The headline needs only the nation itself, so it is shown even without a
            // civilization record.
            string head = n.name + " · " + EraName(n) + " · " + NationPopulation(n) + " citizens · treasury " + n.treasury.ToString("0.#");
            // Without a civilization record the page stops after the headline.
            if (c == null) return head;
            return head + "\n" + c.government + " · policy " + c.policy + " · legitimacy " + Pct(c.legitimacy) + " · cohesion " + Pct(c.cohesion) + " · literacy " + Pct(c.literacy)
                + "\nNeeds: food " + Pct(c.foodNeed) + ", water " + Pct(c.waterNeed) + ", care " + Pct(c.careNeed) + ", housing " + Pct(c.housingNeed) + ", education " + Pct(c.educationNeed)
                + "\nProjects completed " + c.completedProjects + " · elections " + c.elections;
        }

        public string JusticeSummary061(Nation n)
        {
            CivilizationState061 c = n.civilization061;
            // FindLast returns the newest case in list order that belongs to this nation. With no
            // civilization record the resolved count reads 0.
            CivicCase061 last = Cases.FindLast(k => k.nation == n.id);
            return "JUSTICE\nCases resolved: " + (c?.resolvedCases ?? 0) + (last == null ? "" : "\nLatest case: " + last.phase + (last.finding != null ? " · " + last.finding : ""));
        }

        public string SettlementEconomySummary(int villageId)
        {
            int jobs = 0, open = 0, residents = 0; float balance = 0;
            foreach (Hut h in huts)
            {
                // Only standing buildings of this village count.
                if (h.village != villageId || h.hp <= 0) continue;
                // Market balances are summed for every such building, whether or not it runs a
                // business.
                balance += h.marketBalance;
                BusinessEconomy059 b = Business(h, false);
                // Jobs and openings come only from buildings that have a business record.
                if (b != null) { jobs += b.employees; open += b.vacancies; }
            }
            // Residents are counted by the Citizen test, not by the buildings' occupants.
            foreach (Person p in life) if (Citizen(p, villageId)) residents++;
            Village v = VillageById(villageId);
            return residents + " residents · " + jobs + " jobs, " + open + " open\nBusiness balances " + balance.ToString("0.#") + (v != null ? " · shared food " + v.sharedFood.ToString("0.#") : "");
        }

        public string SettlementPlanSummary061(int villageId)
        {
            Village v = VillageById(villageId);
            // An unknown village id still produces the header with "No settlement", and no project
            // can match it.
            var s = new StringBuilder("PLAN\n").Append(v != null ? v.name + " · level " + v.level : "No settlement");
            // Progress is progress / max(1, requiredWork), clamped to 0..1. With 30 of 120 work
            // done it shows 25%, and a required work of 0 is treated as 1.
            foreach (CivicProject061 c in civicProjects061)
                if (c.village == villageId) s.Append('\n').Append(c.zone).Append(": ").Append(BuildingName((Tool)c.tool)).Append(" · ").Append(c.phase).Append(' ').Append(Pct(Mathf.Clamp01(c.progress / Math.Max(1, c.requiredWork))));
            return s.ToString();
        }

        public string ResilienceSummary061()
        {
            int displaced = 0, evacuating = 0, damaged = 0;
            // The two counters are independent, so one person may be both displaced and
            // evacuating.
            foreach (Person p in life) { if (p.displaced061) displaced++; if (p.evacuationTarget061 >= 0) evacuating++; }
            foreach (Hut h in huts) if (h.disasterDamaged061) damaged++;
            return "Active disasters " + disasters.Count + " · evacuating " + evacuating + " · displaced " + displaced + "\nDamaged buildings " + damaged;
        }

        public string LightingSummary062(int village)
        {
            // There is one slot per lamp kind: torch, oil and electric.
            int[] kinds = new int[3]; int lit = 0, unpaid = 0, dark = 0;
            foreach (StreetLamp062 l in streetLamps062)
            {
                // A negative village id means every village's lamps are counted.
                if (village >= 0 && l.village != village) continue;
                // A kind value outside 0..2 is clamped into the torch or electric slot, so the
                // table index stays in range.
                kinds[Mathf.Clamp((int)l.kind, 0, 2)]++;
                // A dark lamp counts as unpaid only once its payment has run out. A dark lamp that
                // is still paid falls into neither total.
                if (StreetLampLightLevel062(l) > 0) lit++; else if (l.paidUntil <= time) unpaid++;
            }
            // Dark homes are standing residential buildings in scope whose light level is zero.
            foreach (Hut h in huts) if (h.hp > 0 && (village < 0 || h.village == village) && IsResidential(h) && BuildingLightLevel062(h) <= 0) dark++;
            return "Street lamps: " + kinds[0] + " torch, " + kinds[1] + " oil, " + kinds[2] + " electric · " + lit + " lit, " + unpaid + " unpaid"
                + "\nDark homes " + dark + "\nAutomatic street lighting " + (automaticStreetLighting062 ? "on" : "off");
        }

        public string TransportServiceSummary059()
        {
            // With no vehicles at all, the services header is not printed.
            if (vehicles.Count == 0) return "No vehicles in service.";
            var s = new StringBuilder("SERVICES");
            // Vehicles are grouped by their index in VehicleNames, scanning the whole vehicle list
            // once per kind. Kinds with no vehicles are left out.
            for (int k = 0; k < VehicleNames.Length; k++)
            {
                int count = 0, trips = 0; float revenue = 0;
                foreach (TransportVehicle v in vehicles) if (v.kind == k) { count++; trips += v.passengerTrips; revenue += v.passengerRevenue; }
                if (count > 0) s.Append('\n').Append(VehicleNames[k]).Append(" ×").Append(count).Append(" · ").Append(trips).Append(" trips · fares ").Append(revenue.ToString("0.#"));
            }
            return s.ToString();
        }

        /// <summary>The newest eight freight orders (quantity, good, seller, buyer, status), then each freight truck or vehicle on an order.</summary>
        public string FreightSummary()
        {
            // Orders are read from the end of the list, newest first, and at most eight are shown.
            var s = new StringBuilder();
            for (int i = freightOrders059.Count - 1; i >= 0 && i >= freightOrders059.Count - 8; i--)
            {
                FreightOrder059 o = freightOrders059[i];
                // HutName shows "none" for a seller or buyer building that no longer exists.
                s.Append(o.quantity.ToString("0.#")).Append(' ').Append(o.good).Append(": ").Append(HutName(HomeById(o.source))).Append(" → ").Append(HutName(HomeById(o.destination))).Append(" · ").Append(o.status).Append('\n');
            }
            // Freight trucks (kind 9) are listed even when idle. Other vehicles are listed only
            // while they hold an order, and the kind is clamped to the name table.
            foreach (TransportVehicle v in vehicles)
                if (v.kind == 9 || v.freightOrder >= 0) s.Append(VehicleNames[Mathf.Clamp(v.kind, 0, VehicleNames.Length - 1)]).Append(" #").Append(v.id).Append(": ").Append(v.status)
                    .Append(" · ").Append(v.completedDeliveries).Append(" deliveries, ").Append(v.cargoDelivered.ToString("0.#")).Append(" units\n");
            // The empty-state text ends in a newline, matching the newline that ends each listed
            // line.
            return s.Length == 0 ? "No freight in progress.\n" : s.ToString();
        }

        public string FaithWorldSummary062()
        {
            var members = new Dictionary<string, int>(); int humans = 0;
            foreach (Person p in life)
            {
                // Only living humans count, both toward the total and toward any faith.
                if (p.hp <= 0 || p.species != Species.Human) continue;
                humans++;
                string key = p.faith062?.affiliation;
                // People with no faith record or an empty affiliation add to the total but to no
                // faith.
                if (!string.IsNullOrEmpty(key)) members[key] = members.TryGetValue(key, out int n) ? n + 1 : 1;
            }
            // The active profile count comes from FaithCatalog062(false) and is compared with the
            // full catalogue size.
            var s = new StringBuilder("Mode: ").Append(faith062.mode).Append(" · ").Append(FaithCatalog062(false).Count).Append(" of ").Append(faith062.catalog.Count).Append(" profiles active")
                .Append("\nInstitutions ").Append(faith062.institutions.Count).Append(" · memorials ").Append(faith062.memorials.Count).Append(" · marriages ").Append(faith062.marriages.Count);
            // Each share is divided by the living human total, so 12 members among 40 humans shows
            // 30%. The Math.Max guard keeps the divisor at least 1 when there are no humans.
            foreach (var m in members) s.Append('\n').Append(FindFaith062(m.Key)?.name ?? m.Key).Append(": ").Append(Pct(m.Value / (float)Math.Max(1, humans)));
            return s.ToString();
        }

        public string ObjectivesSummary062()
        {
            int earned = 0;
            // Counts the set bits 0 to 30 of the completed mask, so bit 31 is never counted. For
            // example, completed = 1011 in binary gives 3.
            for (int b = 0; b < 31; b++) if ((objectives062.completed & (1 << b)) != 0) earned++;
            var s = new StringBuilder("Objectives ").Append(objectives062.enabled ? "on" : "off").Append(" · stable for ").Append(objectives062.stableDays.ToString("0.#")).Append(" days")
                .Append("\nMilestones earned: ").Append(earned);
            // Every achievement in the chronicle is listed, in chronicle order.
            foreach (ChronicleEvent061 e in chronicle061) if (e.kind == ChronicleKind061.Achievement) s.Append('\n').Append(e.text);
            return s.ToString();
        }

        public string SpaceProgrammeSummary061()
        {
            Hut site = LaunchSite061();
            // Readiness is checked twice, once with false for launches and once with true for
            // colonies. When a check fails, its reason text is shown instead of "ready".
            string launch = SpaceReady061(site, false, out string reason) ? "ready" : reason;
            string colony = SpaceReady061(site, true, out string colonyReason) ? "ready" : colonyReason;
            // The stage is clamped to the name table, so an out-of-range stage shows the first or
            // last stage name.
            return "RESEARCH\n" + SpaceStageNames[Mathf.Clamp(spaceStage061, 0, SpaceStageNames.Length - 1)]
                + "\nLaunch site: " + (site != null ? HutName(site) : "none") + "\nLaunches: " + launch + "\nColonies: " + colony
                + "\nAutonomous expeditions " + (autonomousSpace061 ? "on" : "off");
        }
    }
}
