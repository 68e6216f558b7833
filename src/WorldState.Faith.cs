/*
 * Faith in the world: the profile catalog (seeded with the real presets and one procedural
 * profile, filtered by the world's faith mode through FaithRules062.Allows), JSON import and export
 * through FaithJson062, custom profiles, personal affiliation and practice, dedicated institutions
 * with their render snapshot, and sanctuary commissions as civic projects. StepFaith runs each
 * resident's practice a few times a day: the unaffiliated may join a faith whose institution stands
 * in their settlement, and members attend it every gatheringDays, holding a seat for a while and
 * donating up to one unit of the food and of the money they carry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        /// <summary>
        /// Keeps a catalog of faith definitions, links buildings to faith keys as institutions, and
        /// runs residents' practice on a periodic pass. UpgradeFaith062 creates the world faith
        /// state and seeds the catalog; most other members dereference faith062 without a null
        /// check, so it must run first. Institutions hold the seats StepFaith fills and expires,
        /// and FaithBuildingVisual062, Attendance and FaithVisualKey062 read that same state for
        /// rendering. faithClock accumulates step time until a quarter day has passed; it is not
        /// serialized, so after loading the next pass waits a full quarter day again.
        /// </summary>
        [NonSerialized] float faithClock;

        /// <summary>
        /// Seeding happens only on an empty catalog, so existing and custom profiles survive
        /// repeated calls, and the planet's faith mode is copied only at that first seed.
        /// </summary>
        public void UpgradeFaith062()
        {
            if (faith062 == null) faith062 = new FaithWorldState062();
            if (faith062.catalog.Count == 0)
            {
                if (configuredPlanet && planetConditions != null) faith062.mode = planetConditions.faithMode062;
                faith062.catalog.AddRange(FaithCatalogData062.RealProfiles());
                faith062.catalog.Add(FaithCatalogData062.Procedural(seed));
            }
            // Drops institutions whose key is empty or whose building is gone; one whose key no
            // longer matches any profile is kept and simply shows as inactive.
            faith062.institutions.RemoveAll(i => i == null || string.IsNullOrEmpty(i.faithKey) || HomeById(i.building) == null);
        }

        public FaithDefinition062 FindFaith062(string key)
        {
            // Null faith state or an empty key gives null; otherwise the first profile with that
            // key.
            return string.IsNullOrEmpty(key) || faith062 == null ? null : faith062.catalog.Find(d => d.key == key);
        }

        /// <summary>
        /// A missing profile counts as inactive, so callers can pass an unchecked lookup.
        /// </summary>
        bool FaithActive(FaithDefinition062 d) { return d != null && FaithRules062.Allows(faith062.mode, d.kind); }

        public List<FaithDefinition062> FaithCatalog062(bool includeInactive)
        {
            // With includeInactive true every profile is returned whatever the mode.
            return faith062.catalog.FindAll(d => includeInactive || FaithActive(d));
        }

        /// <summary>
        /// Nothing is added to the catalog; nonce 0 gives seed ^ 0 = seed and reproduces the seeded
        /// procedural profile.
        /// </summary>
        public FaithDefinition062 GenerateFaithPreview062(int nonce) { return FaithCatalogData062.Procedural(seed ^ nonce); }

        public bool TryAddFaithDefinition062(FaithDefinition062 draft, out string key, out string message)
        {
            key = null;
            // Capacity is checked before validation, so a full catalog reports fullness even for
            // an invalid draft.
            if (faith062.catalog.Count >= FaithRules062.MaxDefinitions) { message = "The faith catalog is full."; return false; }
            if (!FaithRules062.ValidDefinition(draft, out message, false)) return false;
            FaithDefinition062 copy = FaithRules062.Copy(draft);
            // The draft is copied, not stored; its old key survives only as parentKey.
            copy.kind = FaithProfileKind062.Custom; copy.parentKey = draft.key; copy.foundingDay = AbsoluteDay; copy.revision = 1;
            // Keys are probed upward on collision: if custom.0000002a exists, custom.0000002b is
            // tried next.
            uint hash = FaithRules062.Hash(copy.name + ":" + seed);
            while (FindFaith062("custom." + hash.ToString("x8")) != null) hash++;
            copy.key = key = "custom." + hash.ToString("x8");
            faith062.catalog.Add(copy);
            message = copy.name + " was added as a custom profile.";
            return true;
        }

        public bool ImportFaithJson062(string json, out string key, out string reason)
        {
            key = null;
            // Adding runs only after a successful parse; reason comes from whichever step failed.
            return FaithJson062.TryParse(json, out FaithDefinition062 definition, out reason) && TryAddFaithDefinition062(definition, out key, out reason);
        }

        public string ExportFaithJson062(string key)
        {
            FaithDefinition062 d = FindFaith062(key);
            // Unlike the other members this throws instead of returning false.
            if (d == null) throw new InvalidOperationException("Choose a faith profile to export.");
            return FaithJson062.Export(d);
        }

        public bool SetFaithMode062(FaithMode062 mode, out string reason)
        {
            // Rejects integers cast to FaithMode062 that name no member.
            if (!Enum.IsDefined(typeof(FaithMode062), mode)) { reason = "Unknown faith mode."; return false; }
            faith062.mode = mode;
            // The count is taken after the mode change, so it describes the new mode.
            reason = "Faith mode: " + mode + ". " + FaithCatalog062(false).Count + " profiles are active.";
            return true;
        }

        /// <summary>
        /// Living humans of any age; StepFaith adds its own age limit of 12.
        /// </summary>
        static bool Resident(Person p) { return p != null && p.hp > 0f && p.species == Species.Human; }

        public bool SetFaithPractice062(Person p, float observance, bool decline, out string reason)
        {
            // NaN or infinite observance is rejected under the same message as a missing resident.
            if (!Resident(p) || !FaithRules062.Finite(observance)) { reason = "Select a living resident first."; return false; }
            if (p.faith062 == null) p.faith062 = new FaithPersonState062();
            // Out-of-range values are clamped: 1.4 becomes 1 and reports 100%.
            p.faith062.observance = Mathf.Clamp01(observance); p.faith062.decline = decline;
            // Declining clears the current task but keeps the affiliation.
            if (decline) p.faith062.task = FaithTask062.None;
            reason = p.name + (decline ? " declines participation." : " observes at " + Mathf.RoundToInt(p.faith062.observance * 100f) + "%.");
            return true;
        }

        public bool SetPersonalFaith062(Person p, string key, out string reason)
        {
            if (!Resident(p)) { reason = "Select a living resident first."; return false; }
            FaithDefinition062 d = FindFaith062(key);
            // Null or empty key means leaving any faith; a non-empty key must name an active
            // profile.
            if (!string.IsNullOrEmpty(key) && !FaithActive(d)) { reason = "That faith profile is not active in this world."; return false; }
            if (p.faith062 == null) p.faith062 = new FaithPersonState062();
            FaithPersonState062 f = p.faith062;
            // Only a real change counts and resets building and task; repeating the same key just
            // fixes the choice.
            if (f.affiliation != (key ?? "")) { f.affiliation = key ?? ""; f.changes++; f.lastChange = time; f.building = -1; f.task = FaithTask062.None; }
            // A fixed choice keeps StepFaith from adopting a faith for this resident.
            f.choiceFixed = true;
            reason = p.name + (d == null ? " is unaffiliated." : " follows " + d.name + ".");
            return true;
        }

        public void SetFaithChoiceFixed062(Person p, bool fixedChoice)
        {
            if (p == null) return;
            if (p.faith062 == null) p.faith062 = new FaithPersonState062();
            p.faith062.choiceFixed = fixedChoice;
        }

        /// <summary>
        /// First institution whose building id matches; null hut gives null.
        /// </summary>
        FaithInstitution062 FaithInstitution(Hut h) { return h == null ? null : faith062.institutions.Find(i => i.building == h.id); }

        public bool IsFaithInstitution062(Hut h) { return FaithInstitution(h) != null; }

        public bool DedicateFaithBuilding062(Hut h, string faithKey, out string reason)
        {
            if (h == null || h.hp <= 0f) { reason = "Select a standing shrine, temple or civic building first."; return false; }
            if (IsResidential(h)) { reason = "Homes cannot be dedicated; choose a shrine, temple or civic building."; return false; }
            FaithDefinition062 d = FindFaith062(faithKey);
            if (!FaithActive(d)) { reason = "Choose a faith profile that is active in this world."; return false; }
            FaithInstitution062 inst = FaithInstitution(h);
            if (inst == null)
            {
                // The cap applies only to new institutions; rededicating an existing one always
                // passes.
                if (faith062.institutions.Count >= FaithRules062.MaxInstitutions) { reason = "No more faith institutions can be founded."; return false; }
                faith062.institutions.Add(inst = new FaithInstitution062 { building = h.id, faithKey = d.key });
            }
            else { inst.faithKey = d.key; inst.revision++; inst.seats.Clear(); }
            revision++;
            reason = (h.name ?? "The building") + " is now a " + d.institutionName + " of " + d.name + ".";
            return true;
        }

        public FaithRenderMetadata062 FaithBuildingVisual062(Hut h)
        {
            FaithInstitution062 inst = FaithInstitution(h);
            // Buildings without an institution get no metadata at all.
            if (inst == null) return null;
            FaithDefinition062 d = FindFaith062(inst.faithKey);
            // A destroyed building or an inactive or missing faith renders inactive; a missing
            // profile also falls back to the Sanctuary label, Lantern symbol and MeetingHall.
            bool active = h.hp > 0f && FaithActive(d);
            return new FaithRenderMetadata062
            {
                active = active, festival = active && FaithRules062.Festival(AbsoluteDay, d), key = inst.faithKey,
                label = d != null ? d.institutionName : "Sanctuary", symbol = d != null ? d.symbol : FaithSymbol062.Lantern,
                architecture = d != null ? d.architecture : FaithArchitecture062.MeetingHall, palette = d != null ? d.palette : 0,
                revision = inst.revision, attendance = Attendance(inst), capacity = FaithRules062.MaxSeats
            };
        }

        /// <summary>Seats still held: a seat counts until it expires, though StepFaith clears expired ones only a few times a day.</summary>
        int Attendance(FaithInstitution062 inst) => inst.seats.FindAll(s => s.expiresAt > time).Count;

        /// <summary>Changes with the faith, revision, active and festival of FaithBuildingVisual062, without building it.</summary>
        public int FaithVisualKey062(Hut h)
        {
            // Mirrors the fields FaithBuildingVisual062 derives so callers can detect change
            // cheaply.
            FaithInstitution062 inst = FaithInstitution(h);
            if (inst == null) return 0;
            FaithDefinition062 d = FindFaith062(inst.faithKey);
            bool active = h.hp > 0f && FaithActive(d), festival = active && FaithRules062.Festival(AbsoluteDay, d);
            // E.g. revision 2, active, no festival: Hash(key) * 31 + 8 + 1; unchecked lets the
            // product wrap instead of throwing.
            unchecked { return (int)FaithRules062.Hash(inst.faithKey) * 31 + inst.revision * 4 + (active ? 1 : 0) + (festival ? 2 : 0); }
        }

        /// <summary>Funds a sanctuary of the resident's faith in their settlement as a civic project.</summary>
        public bool RequestFaithInstitution062(Person p, Tool tool, out string reason)
        {
            // The null-conditional chain lets a null person fall through to the rejection below.
            FaithDefinition062 d = FindFaith062(p?.faith062?.affiliation);
            if (!Resident(p) || d == null) { reason = "Select a living resident who follows a faith."; return false; }
            Hut home = HomeById(p.home);
            Village v = home == null ? null : VillageById(home.village);
            if (v == null) { reason = p.name + " needs a home in a settlement."; return false; }
            // Only one unfinished sanctuary per settlement and faith; once completed, another can
            // be commissioned.
            if (civicProjects061.Exists(c => c.village == v.id && c.faithKey062 == d.key && c.phase < CivicProjectPhase061.Completed)) { reason = "A sanctuary for " + d.name + " is already planned here."; return false; }
            // The nation whose village is this settlement, or -1 when none matches.
            Nation n = nations.Find(x => x.village == v.id);
            civicProjects061.Add(new CivicProject061 { id = nextId++, nation = n != null ? n.id : -1, village = v.id, cell = v.anchor, source = p.id, tool = (int)tool, zone = CivicZone061.Civic, createdAt = time, reason = "Sanctuary for " + d.name, faithKey062 = d.key });
            reason = "A " + d.institutionName + " for " + d.name + " was commissioned in " + (v.name ?? "the settlement") + ".";
            return true;
        }

        void StepFaith(float dt)
        {
            // Off without community rules or in mode None; the clock does not advance then.
            if (!rules.community || faith062 == null || faith062.mode == FaithMode062.None) return;
            faithClock += dt;
            // At most one pass per quarter day; leftover time beyond the threshold is discarded.
            if (faithClock < DayLength * .25f) return;
            faithClock = 0f;
            // Seats taken during the pass belong to those who take them, so who is seated can be read once.
            var seated = new HashSet<int>();
            // Expired seats go before the seated set is built, so only live seats count.
            foreach (FaithInstitution062 inst in faith062.institutions)
            {
                inst.seats.RemoveAll(s => s.expiresAt <= time);
                foreach (FaithSeat062 s in inst.seats) seated.Add(s.person);
            }
            // Standing and of an active faith, in institution order.
            var open = faith062.institutions.FindAll(i => { Hut b = HomeById(i.building); return b != null && b.hp > 0f && FaithActive(FindFaith062(i.faithKey)); });
            // Iterates life in order, so earlier residents take seats first when an institution is
            // near MaxSeats.
            foreach (Person p in life)
            {
                // Under-12s are skipped entirely, including task reset and conversion.
                if (!Resident(p) || p.age < 12f) continue;
                if (p.faith062 == null) p.faith062 = new FaithPersonState062();
                FaithPersonState062 f = p.faith062;
                // Seats last a tenth of a day and passes are a quarter day apart, so a seat taken
                // on one pass has expired by the next and its task is cleared here.
                if (f.task != FaithTask062.None && !seated.Contains(p.id)) f.task = FaithTask062.None;
                // Declining or sleeping residents keep their state but neither convert nor attend
                // this pass.
                if (f.decline || Asleep(p)) continue;
                Hut home = HomeById(p.home);
                // HomeById on the institution cannot be null here because open holds only standing
                // buildings; the unaffiliated match the first open institution in their
                // settlement.
                FaithInstitution062 inst = home == null ? null : open.Find(i => HomeById(i.building).village == home.village && (f.affiliation == "" || f.affiliation == i.faithKey));
                if (inst == null) continue;
                if (f.affiliation == "")
                {
                    // Unaffiliated residents with a fixed choice never convert.
                    if (f.choiceFixed) continue;
                    if (f.considered != inst.faithKey) { f.considered = inst.faithKey; f.consideredVisits = 0; }
                    // Adoption on the third pass reaching the same institution; meeting a
                    // different one first restarts the count at 1.
                    if (++f.consideredVisits >= 3) { f.affiliation = inst.faithKey; f.changes++; f.lastChange = time; }
                    continue;
                }
                FaithDefinition062 d = FindFaith062(inst.faithKey);
                // d is non-null because open holds only active faiths; first visits pass, later
                // ones wait gatheringDays full days (2 means 2 * DayLength), and a full
                // institution turns everyone away.
                if (f.visits > 0 && time - f.lastVisit < d.gatheringDays * DayLength || inst.seats.Count >= FaithRules062.MaxSeats) continue;
                bool festival = FaithRules062.Festival(AbsoluteDay, d);
                inst.seats.Add(new FaithSeat062 { person = p.id, expiresAt = time + DayLength * .1f });
                f.building = inst.building; f.task = festival ? FaithTask062.Festival : FaithTask062.Attend; f.lastVisit = time; f.visits++; inst.visits++;
                if (festival) inst.festivalEvents++;
                // The first attendee after the steward dies or is unset becomes steward.
                if (inst.steward < 0 || FindLivingPerson(inst.steward) == null) inst.steward = p.id;
                // At most one unit each: food 0.4 and money 5 donate 0.4 food and 1 money.
                float food = Mathf.Min(1f, p.food), cash = Mathf.Min(1f, p.money);
                p.food -= food; p.money -= cash; inst.donatedFood += food; inst.donatedCash += cash;
                f.observance = Mathf.Clamp01(f.observance + .02f); f.belonging = Mathf.Clamp01(f.belonging + .05f);
                // Conviction moves at most .05 toward observance: conviction .3 and observance .52
                // give .35.
                f.conviction = Mathf.MoveTowards(f.conviction, f.observance, .05f);
            }
        }
    }
}
