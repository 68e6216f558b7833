/*
 * Tracks every interplanetary expedition, orbital station and survey in the universe, and moves
 * people, goods and escrowed money between world runtimes. TryLaunch061 checks a request, reserves
 * goods, payment and crew, and creates a mission in the Boarding stage. TickSpace061 advances the
 * shared space clock, moves each live mission through boarding, flight, arrival or return, and
 * starts missions for worlds marked autonomous. Recalls and failed arrivals go through
 * BeginSpaceReturn061, which refunds escrow and hands the mission to RecoverSpaceMission061 to
 * unload at the origin. Crew and goods that cannot be stored yet stay in a Holding stage and are
 * retried every tick. ValidateSpace061 rejects loaded ledgers whose records contradict one
 * another.
 */
using System;
using System.Collections.Generic;

namespace DorteRel.Reborn
{
    [Serializable]
    public class UniverseData
    {
        /// <summary>
        /// Planets are addressed by their position in this list. Those indices are what missions
        /// store as origin and destination, what stations store as planet and ownerPlanet, and what
        /// surveys store as origin and target.
        /// </summary>
        public int format = SaveValidation.CurrentFormat; public int stars = 1; public string name = "New universe"; public ProbabilitySettings probability; public List<PlanetSlot> planets = new List<PlanetSlot>(); public Rules emptyRules = new Rules(); public int active; public float orbitalClock;
        /// <summary>
        /// Shared interplanetary ledger holding missions, stations, surveys, the space clock, the
        /// next mission id and unclaimed refunds. UpgradeSpace061 recreates it when a loaded
        /// universe has none.
        /// </summary>
        public SpaceNetwork061 space061 = new SpaceNetwork061();

        /// <summary>
        /// Bumps the asset revision whenever missions may change held assets. It stops at
        /// long.MaxValue instead of wrapping, so the validator's non-negative check keeps holding.
        /// </summary>
        void TouchSpaceAssets061()
        {
            if (space061.assetRevision < long.MaxValue) space061.assetRevision++;
        }

        /// <summary>
        /// Cross-checks one mission's crew, payment and goods against its stage. The reservations
        /// set is shared by every mission checked in one ValidateSpace061 pass, so one person
        /// booked on two missions is caught across records.
        /// </summary>
        void ValidateMissionAssets061(SpaceMission061 m, HashSet<string> reservations)
        {
            bool live = SpaceRules061.Live(m);
            // A launched mission must have spent its launch materials, which are cleared at
            // launch. An unlaunched one cannot be outbound or returning. Only colonies carry crew,
            // only freight carries payment, and only launched colony or freight missions may be
            // landed.
            if (m.launched && SpaceRules061.Total(m.launchMaterials) > .001f || !m.launched && (m.stage == SpaceMissionStage061.Outbound || m.stage == SpaceMissionStage061.Returning) || m.kind != SpaceMissionKind061.Colony && (m.crew.Count != 0 || m.crewIds.Count != 0) || m.kind != SpaceMissionKind061.Freight && (m.cashEscrow != 0 || m.goodsPayment != 0 || m.carriagePayment != 0) || m.landed && (!m.launched || m.kind != SpaceMissionKind061.Colony && m.kind != SpaceMissionKind061.Freight))
                throw new System.IO.InvalidDataException("Expedition assets do not match the recorded stage.");
            // A live freight mission still heading for delivery must name a receiver and hold
            // escrow equal to goods plus carriage, for example 40 + 4 = 44. Returning and unlanded
            // Holding missions are exempt because their escrow has already been refunded to zero.
            if (live && m.kind == SpaceMissionKind061.Freight && m.stage != SpaceMissionStage061.Returning && (m.stage != SpaceMissionStage061.Holding || m.landed) && (m.receiver <= 0 || Math.Abs(m.cashEscrow - m.goodsPayment - m.carriagePayment) > .001f))
                throw new System.IO.InvalidDataException("An interplanetary purchase does not balance its reserved payment.");
            var people = new HashSet<int>();
            foreach (int id in m.crewIds)
            {
                // Crew ids must be positive and not repeated within the roster.
                if (id <= 0 || !people.Add(id)) throw new System.IO.InvalidDataException("Duplicate expedition crew identifier.");
            }
            if (m.stage == SpaceMissionStage061.Boarding)
            {
                // While boarding, a colony must hold exactly two reservations. Each reserved
                // inhabitant must not be tied to a different mission, and each origin:boarding:id
                // key may appear only once across all missions.
                if (m.kind == SpaceMissionKind061.Colony && m.crewIds.Count != 2) throw new System.IO.InvalidDataException("A colony must reserve two people.");
                var origin = SpaceWorld061(m.origin);
                foreach (int id in m.crewIds)
                {
                    // A reserved person who is no longer living does not fail here. The boarding
                    // step in TickSpace061 aborts such a launch instead.
                    var p = origin?.Living(id);
                    if ((p != null && p.spaceMission061 >= 0 && p.spaceMission061 != m.id) || !reservations.Add(m.origin + ":boarding:" + id)) throw new System.IO.InvalidDataException("A boarding reservation has no matching inhabitant.");
                }
                // Until launch, the reserved materials must equal the fixed launch cost for this
                // kind within .001 per good.
                var expected = SpaceRules061.LaunchCost(m.kind);
                for (int i = 0; i < expected.Length; i++) if (Math.Abs(expected[i] - m.launchMaterials[i]) > .001f) throw new System.IO.InvalidDataException("Reserved launch materials do not balance.");
            }
            // Non-freight payloads are fixed per kind and stay untouched until arrival, so before
            // landing they must still match Payload exactly. Freight is skipped because its cargo
            // depends on the chosen good and quantity.
            if (m.stage == SpaceMissionStage061.Boarding || m.stage == SpaceMissionStage061.Outbound)
            {
                if (m.kind != SpaceMissionKind061.Freight)
                {
                    var expected = SpaceRules061.Payload(m.kind);
                    for (int i = 0; i < expected.Length; i++) if (Math.Abs(expected[i] - m.cargo[i]) > .001f) throw new System.IO.InvalidDataException("Reserved expedition payload does not balance.");
                }
            }
            if (m.crew.Count > 0)
            {
                // Passengers exist only between launch and landing, always as a pair, and every
                // passenger must appear in crewIds.
                if (!m.launched || m.landed || m.crew.Count != 2 || m.crewIds.Count != 2) throw new System.IO.InvalidDataException("Crew must be retained together inside an in-flight expedition.");
                foreach (var p in m.crew)
                {
                    if (p == null || !people.Contains(p.id)) throw new System.IO.InvalidDataException("Passenger identity does not match the expedition roster.");
                }
            }
            // A colony in flight cannot have lost its colonists, because they are only put down by
            // LandCrew061.
            if (m.kind == SpaceMissionKind061.Colony && m.stage == SpaceMissionStage061.Outbound && m.crew.Count != 2) throw new System.IO.InvalidDataException("An outbound colony has no crew.");
            // A landed colony must point at its founding hut and a landing cell that lies on the
            // destination grid.
            if (m.landed && m.kind == SpaceMissionKind061.Colony && (m.receiver <= 0 || !SpaceWorld061(m.destination).GridValid(m.landingCell))) throw new System.IO.InvalidDataException("Invalid colony landing record.");
            // Completed and cancelled missions clear crewIds, so a leftover reservation means the
            // record is inconsistent.
            if (!live && m.crewIds.Count != 0) throw new System.IO.InvalidDataException("A finished expedition retains a boarding reservation.");
        }

        /// <summary>
        /// Called at the start of TryLaunch061 and TickSpace061, so both can assume space061
        /// exists. It also rebinds each loaded world to its current list index.
        /// </summary>
        public void UpgradeSpace061()
        {
            if (space061 == null) space061 = new SpaceNetwork061();
            for (int i = 0; i < planets.Count; i++) planets[i].runtime?.BindCivicLanguagePlanet061(i);
        }

        /// <summary>
        /// Returns null for an out-of-range index or a slot whose world is not loaded. Callers
        /// treat null as "world unavailable".
        /// </summary>
        WorldState SpaceWorld061(int index) { return index < 0 || index >= planets.Count ? null : planets[index].runtime; }
        /// <summary>
        /// A world always counts as surveyed from itself. Otherwise a record for the exact ordered
        /// pair is needed, so a survey from A to B does not cover B to A.
        /// </summary>
        public bool Surveyed061(int origin, int target) { return origin == target || (space061 != null && space061.surveys.Exists(s => s.origin == origin && s.target == target)); }
        /// <summary>
        /// The validator allows at most one station per planet, so the first match is the only one.
        /// </summary>
        public OrbitalStation061 Station061(int target) { return space061?.stations.Find(s => s.planet == target); }

        /// <summary>
        /// A colonist must be a healthy (hp at least 75) human adult aged 18 to 64 with designId 0.
        /// They must not be pregnant, nursing, caring for an infant, riding, already booked,
        /// hungry, thirsty, tired, carrying trade, working, displaced or recovering. They must not
        /// be a parent or guardian of a living child, and must have no living partner.
        /// </summary>
        static bool CrewEligible061(WorldState w, Person p, HashSet<int> dependents)
        {
            return p != null && p.hp >= 75 && p.species == Species.Human && p.designId == 0 && p.age >= 18 && p.age < 65 && p.pregnancy <= 0 && p.nursing <= 0 && p.careInfant < 0 && p.ridingVehicle < 0 && p.spaceMission061 < 0 && p.hunger < 50 && p.thirst < 50 && p.fatigue < 65 && !p.alienInvader && p.tradeCargo == 0 && p.careerWorkRemaining <= 0 && p.workRemaining <= 0 && !p.displaced061 && p.evacuationTarget061 < 0 && p.recoveryHome061 < 0 && p.recoveryRuin061 < 0 && !dependents.Contains(p.id) && (p.partner < 0 || w.Living(p.partner) == null);
        }
        List<Person> FindCrew061(WorldState w, Hut site)
        {
            // Every living human under 16 marks its parent, other parent and adoptive guardian as
            // having a dependent, which excludes those adults from crew.
            var dependents = new HashSet<int>();
            foreach (var p in w.life)
                if (p.hp > 0 && p.species == Species.Human && p.age < 16) { dependents.Add(p.parent); dependents.Add(p.otherParent); dependents.Add(p.adoptiveGuardian); }
            var crew = new List<Person>();
            // Candidates must stand within 36 grid cells (Manhattan distance) of the launch site.
            // The first eligible person is taken, then the first one whose female flag differs.
            // With eligible people female, female, male in list order, the crew is the first
            // female and the male.
            foreach (var p in w.life)
                if (CrewEligible061(w, p, dependents) && WorldStateDistance061(w, w.GridCell(p.x, p.z), site.cell) <= 36)
                {
                    if (crew.Count == 0 || p.female != crew[0].female) { crew.Add(p); if (crew.Count == 2) break; }
                }
            return crew;
        }
        /// <summary>
        /// Manhattan distance between two cell indices, measured in grid columns and rows.
        /// </summary>
        static int WorldStateDistance061(WorldState w, int a, int b) { return Math.Abs(w.GridX(a) - w.GridX(b)) + Math.Abs(w.GridZ(a) - w.GridZ(b)); }

        /// <summary>
        /// Validates a launch request, then reserves payload, launch materials, freight payment and
        /// crew before creating a Boarding mission. Every refusal returns false with a reason, and
        /// nothing beyond UpgradeSpace061 changes before the goods are taken. The good and quantity
        /// arguments are used only for freight.
        /// </summary>
        public bool TryLaunch061(int origin, int destination, SpaceMissionKind061 kind, out string reason, MarketGood good = MarketGood.Food, float quantity = 8)
        {
            reason = "";
            UpgradeSpace061();
            var from = SpaceWorld061(origin); var target = SpaceWorld061(destination);
            if (from == null || target == null || !Enum.IsDefined(typeof(SpaceMissionKind061), kind)) { reason = "Both worlds must be loaded and valid."; return false; }
            // Station and resupply missions may target their own world, which the autonomous
            // review relies on when it launches from n to n.
            if (origin == destination && kind != SpaceMissionKind061.Station && kind != SpaceMissionKind061.Resupply) { reason = "Choose another world."; return false; }
            // Caps live expeditions at 12, the same limit ValidateSpace061 enforces on load.
            if (space061.missions.FindAll(SpaceRules061.Live).Count >= 12) { reason = "The expedition queue is full."; return false; }
            var site = from.LaunchSite061();
            if (!from.SpaceReady061(site, kind == SpaceMissionKind061.Colony, out reason)) return false;
            if (kind != SpaceMissionKind061.Survey && !Surveyed061(origin, destination)) { reason = "Survey the destination first."; return false; }
            // Each ordered pair is surveyed at most once, which matches the one-survey-per-pair
            // rule in the validator.
            if (kind == SpaceMissionKind061.Survey && Surveyed061(origin, destination)) { reason = "This destination has already been surveyed."; return false; }
            if (kind == SpaceMissionKind061.Station && Station061(destination) != null) { reason = "An orbital station already exists here."; return false; }
            if (kind == SpaceMissionKind061.Resupply && Station061(destination) == null) { reason = "There is no station to resupply."; return false; }
            // Station fuel is capped at 10000, and arrival refuses a resupply that would exceed
            // that cap.
            if (kind == SpaceMissionKind061.Resupply && Station061(destination).fuel > 9988) { reason = "The station has no room for more fuel."; return false; }
            // Only one live mission of a given kind may fly the same origin-to-destination route.
            if (space061.missions.Exists(m => SpaceRules061.Live(m) && m.origin == origin && m.destination == destination && m.kind == kind)) { reason = "That expedition is already underway."; return false; }
            if (kind == SpaceMissionKind061.Colony && (Station061(destination)?.Operational != true || !target.PlanetSupportsLife(null))) { reason = "A colony needs an operational destination station and a world compatible with human life."; return false; }
            var crew = kind == SpaceMissionKind061.Colony ? FindCrew061(from, site) : new List<Person>();
            // FindCrew061 returns fewer than two people when no suitable pair of differing sexes
            // is near the site.
            if (kind == SpaceMissionKind061.Colony && crew.Count < 2) { reason = "Two healthy, unattached adults without dependent children must be available near the launch site."; return false; }
            if (kind == SpaceMissionKind061.Colony && crew.Exists(p => !target.PlanetSupportsLife(p.originNeeds))) { reason = "The destination does not meet a colonist's life requirements."; return false; }
            var payload = SpaceRules061.Payload(kind); var launch = SpaceRules061.LaunchCost(kind);
            Hut receiver = null; float price = 0, freight = 0;
            // Freight is a purchase. The destination launch site pays the origin's quoted price
            // plus carriage up front, the money is held on the mission, and the origin source site
            // receives it on delivery.
            if (kind == SpaceMissionKind061.Freight)
            {
                receiver = target.LaunchSite061();
                if (receiver == null || receiver.hp <= 0) { reason = "Freight requires launch sites and operational stations at both worlds."; return false; }
                if (Station061(origin)?.Operational != true || Station061(destination)?.Operational != true) { reason = "Freight requires launch sites and operational stations at both worlds."; return false; }
                // Quantity must be finite and between 1 and 24, and Axe cannot be shipped.
                if (!Enum.IsDefined(typeof(MarketGood), good) || good == MarketGood.Axe || !ExperienceRules061.Finite(quantity) || quantity < 1 || quantity > 24) { reason = "Choose 1 to 24 units of a bulk commodity."; return false; }
                // Refuses cargo the destination facility could not hold today. Arrival checks
                // capacity again, because stock may change during flight.
                if (target.Stock(receiver, good) + quantity > target.FacilityStockCapacity(receiver, good)) { reason = "The destination cannot hold this cargo."; return false; }
                payload[(int)good] = quantity;
                price = from.Quote(site, good, true) * quantity;
                // Carriage is 2 plus 15% of the quantity, rounded up. For 8 units that is 2 +
                // ceil(1.2) = 4; for 24 units it is 2 + ceil(3.6) = 6.
                freight = 2 + UnityEngine.Mathf.Ceil(quantity * .15f);
                if (!ExperienceRules061.Finite(price + freight) || receiver.marketBalance < price + freight) { reason = "The receiving facility cannot reserve the purchase and freight payment."; return false; }
            }
            var required = new float[FunctionalEconomyRules059.GoodsCount];
            // Payload and launch materials are taken from the origin site in one combined request,
            // so both must be in stock together.
            for (int i = 0; i < required.Length; i++) required[i] = payload[i] + launch[i];
            // Mission ids must stay positive and below nextId, and the validator enforces the same
            // range.
            if (space061.nextId <= 0 || space061.nextId >= int.MaxValue - 1) { reason = "No more expedition identifiers are available."; return false; }
            // The first step that changes stock. The receiver is charged only after the goods are
            // secured, so a failed take leaves its balance untouched.
            if (!from.TakeSpaceGoods061(site, required, out reason)) return false;
            if (receiver != null) receiver.marketBalance -= price + freight;
            // Boarding must finish within 120 seconds of space-clock time. Flight duration comes
            // from the two worlds' orbit settings. cashEscrow is stored as goodsPayment plus
            // carriagePayment, which is the balance the validator checks.
            var mission = new SpaceMission061 { id = space061.nextId++, origin = origin, destination = destination, source = site.id, receiver = receiver != null ? receiver.id : -1, kind = kind, stage = SpaceMissionStage061.Boarding, createdAt = space061.clock, boardingDeadline = space061.clock + 120, duration = SpaceRules061.TravelSeconds(planets[origin].setup.orbitTenths, planets[destination].setup.orbitTenths, kind), cargo = payload, launchMaterials = launch, cashEscrow = price + freight, goodsPayment = price, carriagePayment = freight, status = crew.Count == 0 ? "Launch materials reserved" : "Colonists are walking to the launch site" };
            // Each colonist's id goes on the roster, and the origin world reserves that person for
            // this mission at the launch site cell.
            foreach (var p in crew) { mission.crewIds.Add(p.id); from.ReserveSpaceTraveller061(p, mission.id, site.cell); }
            space061.missions.Add(mission); TrimSpaceHistory061();
            TouchSpaceAssets061(); from.RecordChronicle061(ChronicleKind061.Space, kind + " expedition to " + target.title + " is preparing at " + site.name + ".", village: site.village, cell: site.cell); return true;
        }
        /// <summary>
        /// Removes finished missions from the front of the list, oldest first, until at most 64
        /// remain. Live missions are never removed, so the loop stops early if only live ones are
        /// left.
        /// </summary>
        void TrimSpaceHistory061()
        {
            while (space061.missions.Count > 64)
            {
                int old = space061.missions.FindIndex(m => !SpaceRules061.Live(m));
                if (old < 0) break;
                space061.missions.RemoveAt(old);
            }
        }

        /// <summary>
        /// Advances space time by dt and moves every live mission one step through its stage. Every
        /// 20 seconds of space time it also gives one world, in rotation, a chance to launch on its
        /// own.
        /// </summary>
        public void TickSpace061(float dt)
        {
            // Non-finite, non-positive or over-10-second steps are ignored entirely rather than
            // partly applied.
            if (!ExperienceRules061.Finite(dt) || dt <= 0 || dt > 10) return;
            UpgradeSpace061();
            space061.clock += dt;
            if (space061.missions.Exists(SpaceRules061.Live)) TouchSpaceAssets061();
            // Station fuel drains by one unit per 120 seconds and never goes below zero. A
            // half-second step removes about 0.0042.
            foreach (var st in space061.stations) { st.age += dt; st.fuel = UnityEngine.Mathf.Max(0, st.fuel - dt / 120f); }
            foreach (var m in space061.missions)
            {
                if (!SpaceRules061.Live(m)) continue;
                var origin = SpaceWorld061(m.origin); var target = SpaceWorld061(m.destination);
                if (origin == null || target == null) { m.status = "Waiting for the recorded worlds to become available"; continue; }
                // The launch site may have been demolished, in which case site is null and
                // boarding aborts.
                var site = origin.HomeById(m.source);
                if (m.stage == SpaceMissionStage061.Boarding)
                {
                    // A damaged or hazardous site, disabled world rules, unfit crew or an
                    // expired deadline cancel the launch rather than waiting forever.
                    bool abort = site == null || site.hp < 60 || !origin.rules.motion || !origin.rules.towns || !origin.rules.economy || (site != null && origin.DisasterRisk061(site.cell) >= .3f) || space061.clock > m.boardingDeadline;
                    // The launch waits until every colonist stands on the site cell and is not
                    // riding a vehicle. If the boarding deadline passes first, the abort path
                    // runs.
                    bool assembled = true;
                    foreach (int id in m.crewIds)
                    {
                        var p = origin.Living(id);
                        // These limits are looser than the eligibility rules (hp 70 against 75,
                        // hunger and thirst 70 against 50), so a small decline while walking does
                        // not cancel the launch.
                        if (p == null || p.spaceMission061 != m.id || p.hp < 70 || p.hunger > 70 || p.thirst > 70 || p.evacuationTarget061 >= 0) abort = true;
                        else
                        {
                            int c = origin.GridCell(p.x, p.z);
                            if (c != site?.cell || p.ridingVehicle >= 0) assembled = false;
                        }
                    }
                    // Abort takes priority, so a fully assembled crew still returns when any abort
                    // condition holds.
                    if (abort) BeginSpaceReturn061(m, "Launch cancelled; reserved assets are being returned");
                    else if (assembled)
                    {
                        foreach (int id in m.crewIds)
                        {
                            var p = origin.Living(id);
                            origin.PrepareSpaceTraveller061(p);
                            // The origin identity is stamped only on a traveller's first launch,
                            // so a later expedition keeps the world they originally came from.
                            if (p.originPersonId061 < 0)
                            {
                                p.originPlanetId061 = m.origin; p.originPersonId061 = p.id; p.originWorld061 = origin.title;
                            }
                            // Travellers leave the world's life list and live only in the mission
                            // until they land.
                            origin.life.Remove(p); m.crew.Add(p);
                        }
                        // The life list has changed, so the origin world's spatial index must be
                        // rebuilt.
                        origin.InvalidateLifeSpatialIndex();
                        // Launch materials are used up at launch. ValidateMissionAssets061
                        // requires them to be zero once launched is set.
                        m.launched = true; m.stage = SpaceMissionStage061.Outbound; Array.Clear(m.launchMaterials, 0, m.launchMaterials.Length);
                        m.status = "Travelling to " + target.title; origin.RecordChronicle061(ChronicleKind061.Space, m.kind + " expedition launched for " + target.title + ".", village: site.village, cell: site.cell);
                    }
                }
                else if (m.stage == SpaceMissionStage061.Outbound || m.stage == SpaceMissionStage061.Returning)
                {
                    // Elapsed time is clamped to duration, so the validator's
                    // elapsed-not-above-duration rule holds.
                    m.elapsed = Math.Min(m.duration, m.elapsed + dt);
                    if (m.elapsed >= m.duration)
                    {
                        // A returning flight unloads at its origin, while an outbound flight
                        // performs its arrival.
                        if (m.stage == SpaceMissionStage061.Returning) RecoverSpaceMission061(m); else CompleteSpaceArrival061(m);
                    }
                }
                else if (m.stage == SpaceMissionStage061.Holding)
                {
                    // Holding missions are retried every tick. Landed ones, meaning colonies or
                    // freight waiting for storage, retry the arrival, and the rest retry recovery
                    // at the origin.
                    if (m.landed) CompleteSpaceArrival061(m); else RecoverSpaceMission061(m);
                }
            }
            if (space061.clock >= space061.nextReview && planets.Count > 0)
            {
                space061.nextReview = space061.clock + 20;
                // Round-robin cursor; the modulo keeps it in range even if the planet list has
                // shrunk since the last review.
                int n = space061.autoCursor % planets.Count; space061.autoCursor = (n + 1) % planets.Count;
                var w = SpaceWorld061(n); var site = w?.LaunchSite061();
                if (w != null && w.autonomousSpace061 && site != null)
                {
                    w.AdvanceSpaceResearch061(out _);
                    // A world acts only when it has no live mission of its own. Its priorities
                    // are: build its own station, refuel below 3 fuel, then walk the other worlds
                    // starting from the next index.
                    if (!space061.missions.Exists(m => SpaceRules061.Live(m) && m.origin == n))
                    {
                        var station = Station061(n); string ignored;
                        if (station == null) TryLaunch061(n, n, SpaceMissionKind061.Station, out ignored);
                        else if (station.fuel < 3) TryLaunch061(n, n, SpaceMissionKind061.Resupply, out ignored);
                        else for (int offset = 1; offset < planets.Count; offset++)
                        {
                            // For each destination it surveys, then builds a station, then
                            // colonises an empty habitable world, then ships food when the target
                            // holds under 8 and this world over 24. Only the first matching action
                            // is tried, even if the launch is refused.
                            int destination = (n + offset) % planets.Count; var target = SpaceWorld061(destination); if (target == null) continue;
                            if (!Surveyed061(n, destination)) { TryLaunch061(n, destination, SpaceMissionKind061.Survey, out ignored); break; }
                            if (Station061(destination) == null) { TryLaunch061(n, destination, SpaceMissionKind061.Station, out ignored); break; }
                            if (target.life.Count == 0 && target.PlanetSupportsLife(null)) { TryLaunch061(n, destination, SpaceMissionKind061.Colony, out ignored); break; }
                            var targetSite = target.LaunchSite061();
                            if (targetSite != null && target.autonomousSpace061 && target.Stock(targetSite, MarketGood.Food) < 8 && w.Stock(site, MarketGood.Food) > 24)
                            { TryLaunch061(n, destination, SpaceMissionKind061.Freight, out ignored); break; }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only live missions can be recalled. The crew and cargo then follow the normal return
        /// path.
        /// </summary>
        public bool CancelSpaceMission061(int id, out string reason)
        {
            var m = space061?.missions.Find(x => x.id == id); reason = "";
            if (!SpaceRules061.Live(m)) { reason = "That expedition has already finished."; return false; }
            BeginSpaceReturn061(m, "Expedition recalled; crew and remaining cargo are returning"); return true;
        }
        /// <summary>
        /// Returns escrowed money to the paying destination facility. If that facility is gone, or
        /// the sum would not be finite, the money goes to orphanedCash, so the universe total
        /// counted by RecordedUniverseCash061 is unchanged.
        /// </summary>
        void RefundSpacePayment061(SpaceMission061 m)
        {
            if (m.cashEscrow <= 0) return;
            var dest = SpaceWorld061(m.destination)?.HomeById(m.receiver);
            // The cashEscrow reset on the next line runs after either branch, not only after the
            // else.
            if (dest != null && ExperienceRules061.Finite(dest.marketBalance + m.cashEscrow)) dest.marketBalance += m.cashEscrow;
            else space061.orphanedCash += m.cashEscrow; m.cashEscrow = 0;
        }
        /// <summary>
        /// Used for recalls, aborted boardings and failed arrivals. It refunds payment and releases
        /// boarding reservations. A launched mission then flies back for its full duration from
        /// zero, while an unlaunched one is recovered at once.
        /// </summary>
        void BeginSpaceReturn061(SpaceMission061 m, string reason)
        {
            TouchSpaceAssets061();
            RefundSpacePayment061(m);
            var origin = SpaceWorld061(m.origin);
            // Runs for every reserved id, even when that person is no longer living, and is
            // skipped when the origin world is unavailable.
            foreach (int id in m.crewIds) origin?.CancelSpaceBoarding061(origin.Living(id), m.id);
            m.status = reason; m.landed = false;
            if (m.launched) { m.stage = SpaceMissionStage061.Returning; m.elapsed = 0; }
            else { m.stage = SpaceMissionStage061.Holding; RecoverSpaceMission061(m); }
        }
        /// <summary>
        /// Moves as much of each good as the facility can still store and leaves the rest in the
        /// array. The flag selects launch materials instead of cargo. With 10 carried, capacity 20
        /// and stock 15, it moves 5 and keeps 5.
        /// </summary>
        static void Unload061(SpaceMission061 mission, WorldState w, Hut h, bool materials)
        {
            var cargo = materials ? mission.launchMaterials : mission.cargo;
            for (int i = 0; i < cargo.Length; i++)
            {
                if (cargo[i] <= 0) continue;
                float fit = UnityEngine.Mathf.Min(cargo[i], UnityEngine.Mathf.Max(0, w.FacilityStockCapacity(h, (MarketGood)i) - w.Stock(h, (MarketGood)i)));
                if (fit > 0 && w.TryAddFacilityStock(h, (MarketGood)i, fit)) cargo[i] -= fit;
            }
        }
        /// <summary>
        /// Unloads a returning or never-launched mission at its source site, or failing that at any
        /// standing residence on the origin world. With no such home, or with goods still unstored,
        /// it stays in Holding and is retried each tick; otherwise it becomes Cancelled.
        /// </summary>
        void RecoverSpaceMission061(SpaceMission061 mission)
        {
            var origin = SpaceWorld061(mission.origin); if (origin == null) return;
            var home = origin.HomeById(mission.source);
            if (home == null || home.hp <= 0) home = origin.huts.Find(x => x.hp > 0 && WorldState.IsResidential(x));
            if (home == null) { mission.stage = SpaceMissionStage061.Holding; mission.status = "Return capsule retained; restore a safe home or launch site on the origin world"; return; }
            if (mission.crew.Count > 0) LandCrew061(mission, origin, home, false);
            Unload061(mission, origin, home, false); Unload061(mission, origin, home, true);
            if (SpaceRules061.Total(mission.cargo) + SpaceRules061.Total(mission.launchMaterials) > .001f) { mission.stage = SpaceMissionStage061.Holding; mission.status = "Returned cargo retained until storage space is available"; }
            else { mission.stage = SpaceMissionStage061.Cancelled; mission.crewIds.Clear(); mission.status = "Returned; remaining goods recovered and payment refunded"; }
        }
        /// <summary>
        /// Picks a colony site deterministically from the seed. It probes up to 4096 cells with a
        /// stride that shares no factor with the tile count, so no cell is tested twice. With 10000
        /// tiles the first stride is 2, which shares a factor with 10000, so the stride becomes 3.
        /// </summary>
        int ColonyCell061(WorldState w, int seed)
        {
            if (w.tiles == null || w.tiles.Length == 0) return -1;
            // The unsigned cast keeps the start index non-negative even when the seed is negative.
            long start = (uint)seed % (uint)w.tiles.Length;
            int tested = Math.Min(4096, w.tiles.Length), stride = Math.Max(1, w.tiles.Length / tested); while (GreatestCommonDivisor061(stride, w.tiles.Length) != 1) stride++;
            for (int tries = 0; tries < tested; tries++)
            {
                // The multiplication is done in long so that tries times stride cannot overflow
                // int.
                int c = (int)((start + tries * (long)stride) % w.tiles.Length);
                // A site must be land, not burning, below heat 2, and have room for a hut
                // footprint.
                if (w.Land(c) && w.tiles[c].burn <= 0 && w.tiles[c].heat < 2 && w.FootprintIssue(Tool.Hut, c) == null) return c;
            }
            return -1;
        }
        /// <summary>
        /// Euclid's algorithm; the stride loop uses it to find a stride coprime with the tile
        /// count.
        /// </summary>
        static int GreatestCommonDivisor061(int a, int b) { while (b != 0) { int t = a % b; a = b; b = t; } return a; }
        /// <summary>
        /// Puts the crew into world w. migrate is true for colonists settling a new world and false
        /// for travellers returning to their origin.
        /// </summary>
        void LandCrew061(SpaceMission061 m, WorldState w, Hut home, bool migrate)
        {
            foreach (var p in m.crew)
            {
                // Migrants always get a fresh id from the destination. Returning travellers keep
                // theirs unless it now clashes with a living person or an ancestry record. nextId
                // is then kept above every id in use.
                if (migrate || w.life.Exists(a => a.id == p.id) || w.ancestry.Exists(a => a.person != null && a.person.id == p.id))
                    p.id = w.nextId++;
                w.nextId = Math.Max(w.nextId, p.id + 1);
                if (migrate)
                {
                    w.ImportTravellerFaith062(p, SpaceWorld061(m.origin));
                    w.ClearFaithLocalReferences062(p);
                    w.ClearSpaceLocalReferences061(p);
                    // Personal ties are recorded as origin-world identifiers.  Preserving
                    // those numbers after a world change would wrongly make neighbouring or
                    // newly established destination people appear to be this traveller's
                    // parents, partner, children, or friends.
                    p.parent = p.otherParent = p.formerPartner = p.partner = p.expectantPartner = -1;
                    p.memories.Clear(); p.friends.Clear();
                    if (p.mind != null) { p.mind.events.Clear(); p.mind.relations.Clear(); }
                }
                // Return to the recorded departure home if it still stands; otherwise use the
                // landing home or any standing residence.
                var dwelling = migrate ? home : w.HomeById(p.spaceDepartureHome061);
                // The landing home is chosen if it is residential; otherwise the first standing
                // residence is used, and the person may end up homeless.
                if (dwelling == null || dwelling.hp <= 0 || !WorldState.IsResidential(dwelling)) dwelling = WorldState.IsResidential(home) ? home : w.huts.Find(h => h.hp > 0 && WorldState.IsResidential(h));
                p.home = dwelling != null ? dwelling.id : -1; p.spaceDepartureHome061 = -1;
                // The traveller appears at the landing hut's cell, even when their assigned
                // dwelling is elsewhere.
                p.x = w.GridX(home.cell); p.z = w.GridZ(home.cell); p.action = migrate ? "Settling on a new world" : "Returned from an expedition";
                w.ResetSpaceNavigation061(p);
                p.wait = 1;
                p.transitJourneyGoal = p.transitDestination = -1;
                if (p.mind != null)
                {
                    p.mind.previousHome = p.home;
                    if (migrate) p.mind.favoriteCell = p.mind.target = -1;
                }
                w.life.Add(p);
                w.RecordChronicle061(ChronicleKind061.Migration, p.name + (migrate ? " arrived from " + (p.originWorld061 ?? "another world") : " returned home") + ".", p.id, village: home.village, cell: home.cell);
            }
            // Clearing crewIds with the crew keeps the validator's rule that finished and landed
            // missions hold no reservations.
            m.crew.Clear(); m.crewIds.Clear();
            w.InvalidateLifeSpatialIndex();
            w.InvalidateHouseholdIndex();
        }
        /// <summary>
        /// Applies a mission's effect at its destination. Any blocking condition sends the mission
        /// back or parks it in Holding and returns early; otherwise it falls through to Completed.
        /// </summary>
        void CompleteSpaceArrival061(SpaceMission061 m)
        {
            var origin = SpaceWorld061(m.origin); var target = SpaceWorld061(m.destination); var home = origin.HomeById(m.source);
            if (m.kind == SpaceMissionKind061.Survey)
            {
                // A second survey of the same pair still completes but adds no duplicate record.
                if (!Surveyed061(m.origin, m.destination))
                {
                    space061.surveys.Add(new SpaceSurvey061 { origin = m.origin, target = m.destination, at = space061.clock, report = target.title + ": " + (target.PlanetSupportsLife(null) ? "compatible surface" : "life-support requirements unmet") + ", " + target.SurfaceWaterPercent() + "% surface water, " + target.life.Count + " inhabitants" });
                }
            }
            else if (m.kind == SpaceMissionKind061.Station)
            {
                // Only one station may orbit a planet, so a station built meanwhile by another
                // mission sends this kit home.
                if (Station061(m.destination) != null) { BeginSpaceReturn061(m, "Another station already occupies this orbit; cargo returning"); return; }
                if (m.cargo[(int)MarketGood.Steel] < 8 || m.cargo[(int)MarketGood.Components] < 6 || m.cargo[(int)MarketGood.Electronics] < 3 || m.cargo[(int)MarketGood.Biofuel] < 8) { BeginSpaceReturn061(m, "The station kit is incomplete; remaining materials returning"); return; }
                // The whole cargo[16] amount becomes the new station's starting fuel.
                space061.stations.Add(new OrbitalStation061 { planet = m.destination, ownerPlanet = m.origin, ownerVillage = home?.village ?? -1, name = target.title + " orbital station", fuel = m.cargo[(int)MarketGood.Biofuel] });
                // Clearing the cargo consumes the whole kit, including any amount above the
                // required minimums.
                Array.Clear(m.cargo, 0, m.cargo.Length);
            }
            else if (m.kind == SpaceMissionKind061.Resupply)
            {
                var site = Station061(m.destination);
                if (site == null) { BeginSpaceReturn061(m, "Station missing; supplies returning"); return; }
                // Fuel delivery is all or nothing, and a delivery that would pass the 10000 cap
                // returns home unchanged.
                if (site.fuel + m.cargo[(int)MarketGood.Biofuel] > 10000) { BeginSpaceReturn061(m, "Station storage is full; fuel returning"); return; }
                site.fuel += m.cargo[(int)MarketGood.Biofuel];
                m.cargo[(int)MarketGood.Biofuel] = 0;
            }
            else if (m.kind == SpaceMissionKind061.Colony)
            {
                // Founding happens once. After that, landed is set, so Holding retries only unload
                // the remaining supplies.
                if (!m.landed)
                {
                    if (!target.PlanetSupportsLife(null) || Station061(m.destination)?.Operational != true || m.crew.Exists(p => !target.PlanetSupportsLife(p.originNeeds))) { BeginSpaceReturn061(m, "Landing conditions changed; colonists are returning safely"); return; }
                    if (m.crew.Count != 2 || m.cargo[(int)MarketGood.Timber] < 8 || m.cargo[(int)MarketGood.Stone] < 6 || m.cargo[(int)MarketGood.Tools] < 1 || m.cargo[(int)MarketGood.Components] < 1 || target.life.Count + m.crew.Count > target.LifeLimit) { BeginSpaceReturn061(m, "The colony kit or population capacity is unavailable; expedition returning"); return; }
                    // Seeding from the mission id and the world seed gives each mission a
                    // repeatable, distinct search start.
                    int site = ColonyCell061(target, m.id * 31 + target.seed); var landing = site < 0 ? null : target.Build(site, false, Tool.Hut);
                    if (landing == null) { BeginSpaceReturn061(m, "No safe founding site; colonists and kit are returning"); return; }
                    landing.name = target.title + " landing settlement";
                    m.receiver = landing.id; m.landingCell = site;
                    // The kit is consumed, and up to 12 of cargo[0] goes directly into the landing
                    // hut's food. With 20 carried, 12 is added and 8 stays for unloading.
                    m.cargo[(int)MarketGood.Timber] -= 8; m.cargo[(int)MarketGood.Stone] -= 6; m.cargo[(int)MarketGood.Tools]--; m.cargo[(int)MarketGood.Components]--; float food = UnityEngine.Mathf.Min(12, m.cargo[(int)MarketGood.Food]); landing.food += food; m.cargo[(int)MarketGood.Food] -= food;
                    LandCrew061(m, target, landing, true);
                    m.landed = true;
                    target.EarnMilestone061(8, true, "A new home among the stars", "An expedition founded a settlement using transported people and materials.");
                }
                // The founding hut is also the colony's store; if it has been lost, the remaining
                // cargo goes back to the origin.
                var dest = target.HomeById(m.receiver);
                if (dest == null || dest.hp <= 0) { BeginSpaceReturn061(m, "Landing store lost; remaining cargo returning"); return; }
                Unload061(m, target, dest, false);
                if (SpaceRules061.Total(m.cargo) > .001f) { m.stage = SpaceMissionStage061.Holding; m.status = "Colony established; remaining supplies await storage capacity"; return; }
            }
            else if (m.kind == SpaceMissionKind061.Freight)
            {
                var dest = target.HomeById(m.receiver);
                if (dest == null || dest.hp <= 0 || home == null) { BeginSpaceReturn061(m, "Trade terminal missing; cargo and payment returning"); return; }
                // Delivery is all or nothing. If any good would overflow, the mission waits as
                // landed Holding and retries the arrival every tick.
                for (int i = 0; i < m.cargo.Length; i++)
                    if (m.cargo[i] > 0 && target.Stock(dest, (MarketGood)i) + m.cargo[i] > target.FacilityStockCapacity(dest, (MarketGood)i)) { m.stage = SpaceMissionStage061.Holding; m.landed = true; m.status = "At destination; waiting for storage capacity"; return; }
                // Payment is released only when the seller's balance can take it without becoming
                // non-finite.
                if (!ExperienceRules061.Finite(home.marketBalance + m.cashEscrow)) { m.stage = SpaceMissionStage061.Holding; m.landed = true; m.status = "Payment account unavailable"; return; }
                // The total is measured before unloading because unloading empties the cargo
                // array.
                float total = SpaceRules061.Total(m.cargo);
                Unload061(m, target, dest, false);
                // The seller at the origin source site receives both the goods price and the
                // carriage.
                home.marketBalance += m.cashEscrow; m.cashEscrow = 0;
                target.RecordChronicle061(ChronicleKind061.Economy, total.ToString("0.#") + " units arrived by interplanetary freight from " + origin.title + ".", village: dest.village, cell: dest.cell);
            }
            // Reached only when nothing remains to deliver.
            m.stage = SpaceMissionStage061.Completed; m.status = "Arrived and completed"; m.crewIds.Clear();
            origin.RecordChronicle061(ChronicleKind061.Space, m.kind + " expedition completed at " + target.title + ".", village: home != null ? home.village : -1);
        }
        /// <summary>
        /// Adds up money in every place this code can keep it: unclaimed refunds, each world's
        /// recorded economy cash, mission escrow, and trade credit carried by travellers who are
        /// not in any world's life list.
        /// </summary>
        public float RecordedUniverseCash061()
        {
            float sum = space061?.orphanedCash ?? 0;
            foreach (var p in planets) if (p.runtime != null) sum += p.runtime.RecordedEconomyCash059();
            if (space061 != null)
                foreach (var m in space061.missions) { sum += m.cashEscrow; foreach (var p in m.crew) sum += p.tradeCredit; }
            return sum;
        }
        /// <summary>
        /// Run on load. It throws InvalidDataException at the first inconsistency and repairs
        /// nothing. A missing ledger passes because UpgradeSpace061 recreates it.
        /// </summary>
        public void ValidateSpace061()
        {
            if (space061 == null) return;
            var n = space061;
            // Ledger limits are at most 64 missions, 8 stations and 64 surveys, with a finite
            // non-negative clock, review time and orphaned cash.
            if (n.version != 1 || n.nextId <= 0 || n.nextId >= int.MaxValue || n.autoCursor < 0 || n.assetRevision < 0 || !ExperienceRules061.Finite(n.clock + n.nextReview + n.orphanedCash) || n.clock < 0 || n.nextReview < 0 || n.orphanedCash < 0 || n.missions == null || n.missions.Count > 64 || n.stations == null || n.stations.Count > 8 || n.surveys == null || n.surveys.Count > 64) throw new System.IO.InvalidDataException("Invalid interplanetary ledger.");
            // The reservations set is shared by all missions, so the same boarding person or
            // passenger cannot appear in two records.
            var ids = new HashSet<int>(); var reservations = new HashSet<string>(); int live = 0;
            foreach (var m in n.missions)
            {
                // Each mission must have a unique id below nextId, valid world indices, a duration
                // of 12 to 180 seconds and finite non-negative money. Finished missions must hold
                // no crew, escrow, cargo or materials.
                if (m == null || m.id <= 0 || m.id >= n.nextId || !ids.Add(m.id) || m.origin < 0 || m.origin >= planets.Count || m.destination < 0 || m.destination >= planets.Count || m.source <= 0 || !Enum.IsDefined(typeof(SpaceMissionKind061), m.kind) || !Enum.IsDefined(typeof(SpaceMissionStage061), m.stage) || !SpaceRules061.ValidGoods(m.cargo) || !SpaceRules061.ValidGoods(m.launchMaterials) || !ExperienceRules061.Finite(m.elapsed + m.duration + m.createdAt + m.boardingDeadline + m.cashEscrow + m.goodsPayment + m.carriagePayment) || m.elapsed < 0 || m.elapsed > m.duration || m.duration < 12 || m.duration > 180 || m.createdAt < 0 || m.boardingDeadline < m.createdAt || m.cashEscrow < 0 || m.goodsPayment < 0 || m.carriagePayment < 0 || m.crew == null || m.crewIds == null || m.crew.Count > 2 || m.crewIds.Count > 2 || m.status == null || m.status.Length > 240 || (!SpaceRules061.Live(m) && (m.crew.Count != 0 || m.cashEscrow != 0 || SpaceRules061.Total(m.cargo) + SpaceRules061.Total(m.launchMaterials) > .001f))) throw new System.IO.InvalidDataException("Invalid expedition record.");
                if (SpaceRules061.Live(m)) live++;
                if (m.stage == SpaceMissionStage061.Boarding && (m.launched || m.crew.Count != 0)) throw new System.IO.InvalidDataException("Invalid boarding state.");
                ValidateMissionAssets061(m, reservations);
                foreach (var p in m.crew)
                {
                    // A passenger must be a living human with no route, home or job, listed only
                    // once across all missions, and absent from its origin world's life list.
                    if (p == null || p.id <= 0 || p.species != Species.Human || p.hp <= 0 || p.route == null || p.route.Count != 0 || p.home != -1 || p.employmentBuilding != -1 || !reservations.Add(m.origin + ":" + p.id) || (SpaceWorld061(m.origin)?.life.Exists(x => x.id == p.id) ?? false)) throw new System.IO.InvalidDataException("Duplicate or invalid expedition passenger.");
                    // Uses reflection to check every public float field on the passenger for NaN
                    // or infinity.
                    foreach (var r in typeof(Person).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)) if (r.FieldType == typeof(float) && !ExperienceRules061.Finite((float)r.GetValue(p))) throw new System.IO.InvalidDataException("Invalid passenger number.");
                    var passengerOrigin = SpaceWorld061(m.origin); string faithError;
                    if (passengerOrigin == null) throw new System.IO.InvalidDataException("Missing passenger origin world.");
                    if (!passengerOrigin.ValidateFaithTraveller062(p, out faithError)) throw new System.IO.InvalidDataException("Invalid passenger faith state: " + faithError);
                    // Inventory, text lengths, needs in the 0 to 100 range, and the recorded
                    // origin world and person id must all be within the stated limits.
                    if (!SpaceRules061.ValidGoods(p.economicGoods) || p.tradeCredit < 0 || p.supplies == null || p.supplies.Count > 32 || p.name == null || p.name.Length > 180 || p.age < 0 || p.hp > 100 || p.hunger < 0 || p.hunger > 100 || p.thirst < 0 || p.thirst > 100 || p.friends == null || p.friends.Count > 32 || p.memories == null || p.memories.Count > 128 || p.story == null || p.story.Count > 128 || p.spaceDepartureHome061 < -1 || p.originPlanetId061 < 0 || p.originPlanetId061 >= planets.Count || p.originPersonId061 <= 0) throw new System.IO.InvalidDataException("Invalid passenger inventory or identity.");
                }
            }
            // Matches the 12-mission launch limit in TryLaunch061.
            if (live > 12) throw new System.IO.InvalidDataException("Too many active expeditions.");
            var stationIds = new HashSet<int>();
            // There may be at most one station per planet, with finite fuel between 0 and 10000
            // and a non-negative age.
            foreach (var s in n.stations) if (s == null || s.planet < 0 || s.planet >= planets.Count || s.ownerPlanet < 0 || s.ownerPlanet >= planets.Count || !stationIds.Add(s.planet) || !ExperienceRules061.Finite(s.fuel + s.age) || s.fuel < 0 || s.fuel > 10000 || s.age < 0 || s.name == null || s.name.Length > 180) throw new System.IO.InvalidDataException("Invalid orbital station.");
            var surveyIds = new HashSet<string>();
            // Each ordered origin-to-target pair may be surveyed only once, and reports are
            // limited to 640 characters.
            foreach (var s in n.surveys) if (s == null || s.origin < 0 || s.target < 0 || s.origin >= planets.Count || s.target >= planets.Count || !surveyIds.Add(s.origin + ":" + s.target) || !ExperienceRules061.Finite(s.at) || s.at < 0 || s.report == null || s.report.Length > 640) throw new System.IO.InvalidDataException("Invalid planetary survey.");
        }
    }
}
