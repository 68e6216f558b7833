/*
 * Prepares the world for saving and brings loaded worlds up to date. SaveShell062 gives the
 * shallow copy that ChunkedSave062.WriteWorld empties and writes. UpgradeStories runs after every
 * read, replaces missing lists and drops the runtime caches. The ValidateCombinedUpdate checks
 * throw InvalidDataException at a record that breaks the rules of the 0.59, 0.61 or 0.62 layer
 * and repair only references to records that are gone. UpgradeCombinedUpdate062 fills in the 0.62
 * state and runs on every entry into the world. Log writes the newest-first news list and
 * RecordChronicle061 the structured history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        public const int NewsLimit = 200;

        public WorldState SaveShell062()
        {
            var shell = (WorldState)MemberwiseClone();
            shell.LocalAudioEvent = null;
            return shell;
        }

        public void InvalidateLifeSpatialIndex() { lifeIndex = null; lifeBlocks = null; }
        public void InvalidateHouseholdIndex() { presence = null; }

        /// <summary>
        /// Idempotent. Lists missing from older saves become empty, each person's lists exist and
        /// hold at most 128 story lines, and runtime state starts again.
        /// </summary>
        public void UpgradeStories()
        {
            if (rules == null) rules = new Rules();
            if (life == null) life = new List<Person>();
            if (huts == null) huts = new List<Hut>();
            if (villages == null) villages = new List<Village>();
            if (nations == null) nations = new List<Nation>();
            if (treaties == null) treaties = new List<Treaty>();
            if (news == null) news = new List<Chronicle>();
            if (chronicle061 == null) chronicle061 = new List<ChronicleEvent061>();
            if (designs == null) designs = new List<LifeDesign>();
            if (vehicles == null) vehicles = new List<TransportVehicle>();
            if (eggNests == null) eggNests = new List<EggNest>();
            if (disasters == null) disasters = new List<WorldDisaster>();
            if (ancestry == null) ancestry = new List<AncestorRecord>();
            if (calendars == null) calendars = new List<CivilizationCalendar>();
            if (civicProjects061 == null) civicProjects061 = new List<CivicProject061>();
            if (businesses059 == null) businesses059 = new List<BusinessEconomy059>();
            if (freightOrders059 == null) freightOrders059 = new List<FreightOrder059>();
            if (researchLedger == null) researchLedger = new List<ResearchRecord>();
            if (favorites061 == null) favorites061 = new List<FavoriteObject061>();
            if (streetLamps062 == null) streetLamps062 = new List<StreetLamp062>();
            foreach (Person p in life) if (p != null) UpgradePerson(p);
            foreach (AncestorRecord a in ancestry) if (a?.person != null) UpgradePerson(a.person);
            actionVisuals = new Queue<ActionVisual>();
            territory = null;
            InvalidateLifeSpatialIndex(); InvalidateHouseholdIndex(); InvalidateTransitCaches();
            waterPercentRevision = -1;
        }
        static void UpgradePerson(Person p)
        {
            if (p.name == null) p.name = "";
            if (p.story == null) p.story = new List<string>();
            if (p.story.Count > 128) p.story.RemoveRange(128, p.story.Count - 128);
            if (p.memories == null) p.memories = new List<PlaceMemory>();
            if (p.dialogue == null) p.dialogue = new List<VillageMessage>();
            if (p.heardDialogue == null) p.heardDialogue = new List<string>();
            if (p.friends == null) p.friends = new List<Bond>();
            if (p.supplies == null) p.supplies = new List<SupplyStack>();
            if (p.route == null) p.route = new List<int>();
            if (p.traits == null) p.traits = new List<int>();
        }

        public void UpgradeCombinedUpdate062()
        {
            if (faith062 == null) faith062 = new FaithWorldState062();
            UpgradeFaith062();
            if (objectives062 == null) objectives062 = new ObjectiveProgress062();
            if (biologicalPacing == null) biologicalPacing = new BiologicalPacing();
            biologicalPacing.Normalize();
            if (streetLamps062 == null) streetLamps062 = new List<StreetLamp062>();
            if (vehicles != null) foreach (TransportVehicle v in vehicles) if (v != null) InitializeVehicleModel062(v, true);
        }

        /// <summary>
        /// Businesses: a business whose building is gone is dropped, a missing owner home or
        /// utility source becomes -1, and every amount must be finite with per-good arrays of
        /// GoodsCount.
        /// </summary>
        public void ValidateCombinedUpdate059()
        {
            if (businesses059 == null) businesses059 = new List<BusinessEconomy059>();
            var ids = new HashSet<int>(); foreach (Hut h in huts) ids.Add(h.id);
            businesses059.RemoveAll(b => b == null || !ids.Contains(b.buildingId));
            var seen = new HashSet<int>();
            foreach (BusinessEconomy059 b in businesses059)
            {
                if (!seen.Add(b.buildingId) || !Goods(b.inventory) || !Goods(b.demand) || !Goods(b.deliveredCost) ||
                    !ExperienceRules061.Finite(b.loanPrincipal + b.loanInterest + b.revenue + b.expenses + b.wagesPaid + b.taxPaid + b.produced + b.services + b.powerReserve + b.maintenance + b.researchSupport + b.educationSupport + b.sanitation + b.transportSupport + b.quality + b.lastActive + b.lastPayroll + b.closedUntil + b.lastEconomyAt059 + b.lastUtilityAt059))
                    throw new InvalidDataException("Invalid business record.");
                if (!ids.Contains(b.ownerHome)) b.ownerHome = -1;
                if (!ids.Contains(b.utilitySource)) b.utilitySource = -1;
            }
        }
        static bool Goods(float[] values)
        {
            if (values == null || values.Length != FunctionalEconomyRules059.GoodsCount) return false;
            foreach (float v in values) if (!ExperienceRules061.Finite(v)) return false;
            return true;
        }

        /// <summary>
        /// Chronicle (at most 512 valid events below nextChronicleId061), favourites (at most 32),
        /// civic projects and disasters (kinds 0 to 3 on the grid).
        /// </summary>
        public void ValidateCombinedUpdate061()
        {
            if (chronicle061 == null) chronicle061 = new List<ChronicleEvent061>();
            if (favorites061 == null) favorites061 = new List<FavoriteObject061>();
            if (civicProjects061 == null) civicProjects061 = new List<CivicProject061>();
            if (disasters == null) disasters = new List<WorldDisaster>();
            int cells = tiles != null ? tiles.Length : 0;
            if (chronicle061.Count > ExperienceRules061.ChronicleLimit || nextChronicleId061 < 1) throw new InvalidDataException("Invalid chronicle.");
            foreach (ChronicleEvent061 e in chronicle061)
                if (!ExperienceRules061.ValidEvent(e, cells) || e.id >= nextChronicleId061) throw new InvalidDataException("Invalid chronicle event.");
            favorites061.RemoveAll(f => f == null);
            if (favorites061.Count > ExperienceRules061.FavoriteLimit) throw new InvalidDataException("Too many favourites.");
            civicProjects061.RemoveAll(c => c == null);
            disasters.RemoveAll(d => d == null);
            foreach (WorldDisaster d in disasters)
                if (d.kind < 0 || d.kind > 3 || !GridValid(d.cell) || !ExperienceRules061.Finite(d.age + d.duration + d.angle + d.pulse)) throw new InvalidDataException("Invalid disaster record.");
        }

        /// <summary>
        /// Faith within the FaithRules062 limits, street lamps (at most 1024, on the grid),
        /// objectives and biological pacing.
        /// </summary>
        public void ValidateCombinedUpdate062()
        {
            if (faith062 == null) faith062 = new FaithWorldState062();
            if (faith062.catalog == null) faith062.catalog = new List<FaithDefinition062>();
            if (faith062.institutions == null) faith062.institutions = new List<FaithInstitution062>();
            if (faith062.memorials == null) faith062.memorials = new List<FaithMemorial062>();
            if (faith062.marriages == null) faith062.marriages = new List<FaithMarriage062>();
            if (faith062.catalog.Count > FaithRules062.MaxDefinitions || faith062.institutions.Count > FaithRules062.MaxInstitutions ||
                faith062.memorials.Count > FaithRules062.MaxMemorials || faith062.marriages.Count > FaithRules062.MaxMarriages) throw new InvalidDataException("Invalid faith state.");
            if (streetLamps062 == null) streetLamps062 = new List<StreetLamp062>();
            if (streetLamps062.Count > LivingNightRules062.LampLimit) throw new InvalidDataException("Too many street lamps.");
            foreach (StreetLamp062 lamp in streetLamps062) if (lamp == null || !GridValid(lamp.cell)) throw new InvalidDataException("Invalid street lamp.");
            if (objectives062 == null) objectives062 = new ObjectiveProgress062();
            if (!ExperienceRules061.Finite(objectives062.stableDays + objectives062.lastReviewTime)) throw new InvalidDataException("Invalid objectives.");
            if (biologicalPacing == null) biologicalPacing = new BiologicalPacing();
            biologicalPacing.Normalize();
        }

        /// <summary>
        /// Newest first, at most NewsLimit entries.
        /// </summary>
        public void Log(string message)
        {
            news.Insert(0, new Chronicle { time = time, message = message });
            if (news.Count > NewsLimit) news.RemoveRange(NewsLimit, news.Count - NewsLimit);
        }

        /// <summary>
        /// Oldest first; the oldest events go once there are more than 512.
        /// </summary>
        public void RecordChronicle061(ChronicleKind061 kind, string text, int actor = -1, int related = -1, int village = -1, int cell = -1)
        {
            chronicle061.Add(new ChronicleEvent061 { id = nextChronicleId061++, time = time, kind = kind, text = ExperienceRules061.Plain(text, 640), actor = actor, related = related, village = village, cell = cell });
            if (chronicle061.Count > ExperienceRules061.ChronicleLimit) chronicle061.RemoveRange(0, chronicle061.Count - ExperienceRules061.ChronicleLimit);
        }
    }
}
