/*
 * Transport and vehicles in WorldState. Tiles carry transport layers as bits (1 road, 2 rail,
 * 4 runway) and TransportConnections reads which neighbours share a layer. Vehicle kinds follow
 * VehicleCatalog062's families: VehicleNames names them, and AirVehicle, RoadVehicle and
 * PrivateVehicle sort them. A vehicle's saved model identity (generation and variant) is set once
 * by InitializeVehicleModel062 and changes only through a depot refit, which pays its materials
 * from the owner's home. Airports need an attached straight runway and flying cars designated pads.
 * Freight: a truck, train or ferry opens an order between two buildings beside its line (a truck
 * along its road, a train or ferry at its terminals) when one holds more of a good than it wants
 * and the other wants it and can reserve the price and carriage (TransportRules059); a truck also
 * needs a rested resident beside it to drive, who takes it back to its owning home after a
 * delivery. The goods are picked up and delivered at the buildings' route cells, and arrival
 * settles the escrow; a cut route, a lost building or an expired order refunds it. Passenger
 * services leave their terminals on TransportRules059's timetable, taking residents whose
 * destination lies nearer the far terminal for the Fare.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        /// <summary>In VehicleCatalog062 family order, one per family.</summary>
        public static readonly string[] VehicleNames = { "Car", "Bus", "Train", "Plane", "Horse carriage", "Bicycle", "Motorcycle", "Riding horse", "Flying car", "Freight truck", "Ferry" };
        /// <summary>Runway tiles an airport needs in one straight line beside it.</summary>
        const int RunwayLength = 4;
        /// <summary>Height above the ground at the top of a flight.</summary>
        const float CruiseHeight = 4f;

        public static bool AirVehicle(int kind) => kind == 3 || kind == 8;
        public static bool RoadVehicle(int kind) => kind == 0 || kind == 1 || kind == 4 || kind == 5 || kind == 6 || kind == 7 || kind == 9;
        public static bool PrivateVehicle(int kind) => kind == 0 || kind == 5 || kind == 6 || kind == 7 || kind == 8;

        /// <summary>Bit k is set when neighbour k (0 +z, 1 +x, 2 −z, 3 −x) has the layer.</summary>
        public int TransportConnections(int cell, int layer)
        {
            if (layer == 0 || tiles == null || !GridValid(cell)) return 0;
            int mask = 0;
            for (int k = 0; k < 4; k++) { int n = Neighbour(cell, k); if (n >= 0 && (tiles[n].transport & layer) != 0) mask |= 1 << k; }
            return mask;
        }

        /// <summary>Drops the route cache, so walkers and vehicles look their routes up again.</summary>
        public void InvalidateTransitCaches() { navigation?.Clear(); foreach (TransportVehicle v in vehicles) v.validatedStopEpoch = -1; }

        /// <summary>The airport at this cell has a straight run of RunwayLength runway tiles touching its footprint.</summary>
        public bool AirportReady(int cell)
        {
            Hut h = BuildingAt(cell);
            if (h == null || h.hp <= 0 || h.catalogTool != (int)Tool.StructureAirport) return false;
            int x0 = GridX(h.cell), z0 = GridZ(h.cell), w = Math.Max(1, h.footprintWidth), d = Math.Max(1, h.footprintDepth);
            for (int z = z0 - 1; z <= z0 + d; z++)
                for (int x = x0 - 1; x <= x0 + w; x++)
                {
                    if (x < 0 || z < 0 || x >= GridSize || z >= GridSize || (x >= x0 && x < x0 + w && z >= z0 && z < z0 + d)) continue;
                    if ((tiles[GridId(x, z)].transport & 4) != 0 && (Run(x, z, 1, 0) >= RunwayLength || Run(x, z, 0, 1) >= RunwayLength)) return true;
                }
            return false;
        }
        /// <summary>Length of the straight runway line through (x, z) along (dx, dz).</summary>
        int Run(int x, int z, int dx, int dz)
        {
            int n = 1;
            for (int s = -1; s <= 1; s += 2)
                for (int i = 1; ; i++)
                {
                    int px = x + dx * i * s, pz = z + dz * i * s;
                    if (px < 0 || pz < 0 || px >= GridSize || pz >= GridSize || (tiles[GridId(px, pz)].transport & 4) == 0) break;
                    n++;
                }
            return n;
        }

        /// <summary>A designated road pad, with at least one other pad to fly to.</summary>
        public bool FlyingPadReady(int cell)
        {
            if (tiles == null || !GridValid(cell) || !tiles[cell].flyingPad || (tiles[cell].transport & 1) == 0) return false;
            for (int c = 0; c < tiles.Length; c++) if (c != cell && tiles[c].flyingPad && (tiles[c].transport & 1) != 0) return true;
            return false;
        }
        public bool SetFlyingPad(int cell, bool designate, out string message)
        {
            if (tiles == null || !GridValid(cell) || (tiles[cell].transport & 1) == 0) { message = "Flying-car pads are designated on road tiles."; return false; }
            if (tiles[cell].flyingPad == designate) { message = designate ? "This road tile is already a pad." : "This road tile is not a pad."; return false; }
            tiles[cell].flyingPad = designate; revision++; InvalidateTransitCaches();
            message = designate ? (FlyingPadReady(cell) ? "Pad designated and ready." : "Pad designated; route not ready until another pad exists.") : "Pad removed.";
            return true;
        }

        /// <summary>World height of an air vehicle: on the ground, or along a cruise arc between the flight's ends.</summary>
        public float AircraftHeight(TransportVehicle v)
        {
            float ground = Height(GridCell(v.x, v.z)) + .05f;
            if (!v.airborne) return ground;
            float t = Mathf.Clamp01(v.flightProgress);
            return Mathf.Max(ground, Mathf.Lerp(v.flightStartY, v.flightEndY, t) + Mathf.Sin(t * Mathf.PI) * CruiseHeight);
        }

        /// <summary>Water a person's procedural vessel holds, about 4 for a typical one; 0 without a vessel.</summary>
        public float VesselCapacity(Person p) => p == null || p.vesselShape <= 0 ? 0 : 2 + p.vesselShape % 4 + Math.Min(2, p.pottery * .5f);

        public static int VehicleModelKey062(TransportVehicle v) => (v.kind * VehicleCatalog062.GenerationCount + v.visualGeneration062) * VehicleCatalog062.VariantsPerGeneration + v.visualVariant062;
        /// <summary>The modern topics known across the world's archives.</summary>
        int ModernResearchBits() { int bits = 0; foreach (Hut h in huts) if (h != null && h.hp > 0) bits |= h.archiveModern; return bits; }
        public int AvailableVehicleGeneration062(int kind) => VehicleCatalog062.AvailableGeneration(kind, ModernResearchBits(), spaceStage061);

        /// <summary>
        /// Gives a vehicle without one its saved model identity: a legacy vehicle keeps the look of
        /// its family's old model, a new one gets the newest available generation. Later calls
        /// change nothing.
        /// </summary>
        public void InitializeVehicleModel062(TransportVehicle v, bool legacy)
        {
            if (v == null || v.visualVersion062 > 0) return;
            int generation = legacy ? VehicleCatalog062.LegacyGeneration(v.kind) : AvailableVehicleGeneration062(v.kind);
            v.visualGeneration062 = Mathf.Clamp(generation, 0, VehicleCatalog062.GenerationCount - 1);
            v.visualVariant062 = VehicleCatalog062.Variant(seed, v.id, v.kind, v.visualGeneration062);
            v.visualVersion062 = 1;
        }

        /// <summary>Materials by MarketGood for refitting from one generation to another: steel and components per step, electronics from the third generation, doubled for aircraft.</summary>
        public static float[] VehicleUpgradeCost062(int kind, int fromGeneration, int toGeneration)
        {
            var cost = new float[FunctionalEconomyRules059.GoodsCount]; float scale = AirVehicle(kind) ? 2 : kind == 2 || kind == 10 ? 1.5f : 1;
            for (int g = Math.Max(0, fromGeneration) + 1; g <= toGeneration; g++)
            {
                cost[(int)MarketGood.Steel] += 2 * scale; cost[(int)MarketGood.Components] += 2 * scale;
                if (g >= 2) cost[(int)MarketGood.Electronics] += scale;
            }
            return cost;
        }

        public bool TryUpgradeVehicleModel062(int vehicleId, out string detail)
        {
            TransportVehicle v = vehicles.Find(x => x.id == vehicleId);
            if (v == null) { detail = "The vehicle no longer exists."; return false; }
            int available = AvailableVehicleGeneration062(v.kind);
            if (available <= v.visualGeneration062) { detail = "This vehicle already has the latest available design."; return false; }
            Hut home = v.ownerHome >= 0 ? HomeById(v.ownerHome) : null;
            if (home == null || home.hp <= 0) { detail = "A refit needs a standing home or depot that owns the vehicle."; return false; }
            if (!TryTakeFacilityStock(home, VehicleUpgradeCost062(v.kind, v.visualGeneration062, available))) { detail = "The owner lacks the refit materials."; return false; }
            v.visualGeneration062 = available; v.visualVariant062 = VehicleCatalog062.Variant(seed, v.id, v.kind, available); v.visualVersion062 = Math.Max(1, v.visualVersion062);
            detail = "Refitted as " + VehicleCatalog062.ModelName(v.kind, available, v.visualVariant062) + ".";
            return true;
        }

        public bool VehiclePresentationCargo062(TransportVehicle v) => v.passengers.Count > 0 || v.cargoDelivered > 0 || v.freightOrder >= 0;

        /// <summary>Most of a good one order carries.</summary>
        const float FreightLoad = 24f;
        /// <summary>Fatigue below which a resident is rested enough to drive.</summary>
        const float RestedFatigue = 50f;
        /// <summary>How near a vehicle a driver or passenger must stand.</summary>
        const float StopReach = 2f;
        /// <summary>Bus, train, plane, horse carriage and ferry run passenger services.</summary>
        static bool PassengerService(int kind) => !PrivateVehicle(kind) && kind != 9;
        static bool FreightVehicle(int kind) => kind == 9 || kind == 2 || kind == 10;

        /// <summary>
        /// After a transit cache drop: a vehicle without a route looks one up from where it stands;
        /// one whose route lost a cell keeps the unbroken stretch it is on, and gives up (refunds)
        /// its order when that no longer reaches the order's buildings.
        /// </summary>
        void RevalidateRoute(TransportVehicle v)
        {
            v.validatedStopEpoch = 0;
            if (v.route == null || v.route.Count < 2) { v.route = VehicleRoute(v.kind, GridCell(v.x, v.z)); v.routeIndex = 0; v.direction = 1; if (v.route.Count > 1) v.status = "In service"; return; }
            int i = Mathf.Clamp(v.routeIndex, 0, v.route.Count - 1), a = i, b = i;
            while (a > 0 && VehicleCell(v.kind, v.route[a - 1])) a--;
            while (b < v.route.Count - 1 && VehicleCell(v.kind, v.route[b + 1])) b++;
            if (a == 0 && b == v.route.Count - 1) return;
            v.route = v.route.GetRange(a, b - a + 1); v.routeIndex = i - a;
            if (v.route.Count < 2 || v.kind == 9 && v.freightOrder < 0) AlightAll(v);
            if (v.route.Count < 2) v.status = "Waiting for a route";
            FreightOrder059 o = FreightOrderOf(v);
            if (o != null && (o.stage == 0 && !v.route.Contains(o.sourceNode) || !v.route.Contains(o.destinationNode))) FailFreight(v, o, "Route cut; payment refunded");
        }

        FreightOrder059 FreightOrderOf(TransportVehicle v) => v.freightOrder < 0 ? null : freightOrders059.Find(o => o.id == v.freightOrder);

        /// <summary>
        /// Keeps a freight vehicle's order going: drops one whose buildings are gone or whose time
        /// ran out, finds a truck its driver and opens a new order when there is none. False while a
        /// truck stays parked.
        /// </summary>
        bool StepFreight(TransportVehicle v)
        {
            FreightOrder059 o = FreightOrderOf(v); bool truck = v.kind == 9;
            if (o == null) v.freightOrder = -1;
            else
            {
                Hut source = HomeById(o.source), destination = HomeById(o.destination);
                if (source == null || source.hp <= 0 || destination == null || destination.hp <= 0) { FailFreight(v, o, "A trading building is gone; payment refunded"); o = null; }
                else if (time > o.expiresAt) { FailFreight(v, o, "Not delivered in time; payment refunded"); o = null; }
            }
            bool driven = truck && v.passengers.Contains(v.assignedPerson);
            if (o == null && time < v.retryAt) return !truck || driven;
            Person driver = truck ? Driver(v) : null;
            if (truck && driver == null) { v.status = o == null ? "Waiting for a rested driver" : "Order waiting for a rested driver"; if (o == null) v.retryAt = time + 2; return false; }
            bool opened = o == null;
            if (opened && (o = OpenFreight(v)) == null) { v.retryAt = time + 5; if (truck) v.status = driven ? "Returning to its depot" : "Waiting for freight"; return !truck || driven; }
            if (driver != null) { if (driver.ridingVehicle != v.id) Board(v, driver); v.assignedPerson = o.driver = driver.id; }
            if (opened) FreightStop(v, GridCell(v.x, v.z));
            if (v.freightOrder < 0) return !truck;
            v.status = o.stage == 0 ? "Collecting " + o.good : "Carrying " + o.cargo.ToString("0.#") + " " + o.good;
            return true;
        }

        /// <summary>The truck's driver aboard, else a rested adult resident beside it, its own employee first.</summary>
        Person Driver(TransportVehicle v)
        {
            Person own = Living(v.assignedPerson), best = null; float bestD = StopReach * StopReach;
            if (own != null && own.ridingVehicle == v.id) return own;
            foreach (Person p in PeopleAt(v))
            {
                if (!Rider(p) || p.fatigue >= RestedFatigue) continue;
                if (p == own) return p;
                float d = (p.x - v.x) * (p.x - v.x) + (p.z - v.z) * (p.z - v.z); if (d < bestD) { bestD = d; best = p; }
            }
            return best;
        }
        List<Person> PeopleAt(TransportVehicle v)
        {
            if (nearby == null) nearby = new List<Person>();
            QueryLifeBounds(v.x - StopReach, v.z - StopReach, v.x + StopReach, v.z + StopReach, nearby);
            return nearby;
        }
        bool Rider(Person p) => p.species == Species.Human && !p.alienInvader && p.home >= 0 && p.age >= AdultAge(p) && p.ridingVehicle < 0 && p.carriedBy < 0 && p.spaceMission061 < 0;

        void Board(TransportVehicle v, Person p) { p.ridingVehicle = v.id; v.passengers.Add(p.id); p.route.Clear(); p.target = -1; p.x = v.x; p.z = v.z; }
        void AlightAll(TransportVehicle v)
        {
            foreach (int id in v.passengers) { Person p = Living(id); if (p != null) { p.ridingVehicle = -1; p.x = v.x; p.z = v.z; } }
            v.passengers.Clear();
        }

        /// <summary>
        /// Opens the first order the vehicle's line allows: a seller beside it with a good above
        /// half its capacity, a buyer at another cell of the line below half that reserves the
        /// price of the units it can pay for and the carriage for the distance between them. Null
        /// when none.
        /// </summary>
        FreightOrder059 OpenFreight(TransportVehicle v)
        {
            var sites = new List<Hut>(); var nodes = new List<int>();
            for (int i = 0; i < v.route.Count; i++)
                for (int k = -1; k < 4 && (v.kind == 9 || i == 0 || i == v.route.Count - 1); k++)
                {
                    Hut h = BuildingAt(k < 0 ? v.route[i] : Neighbour(v.route[i], k));
                    if (h != null && h.hp > 0 && !sites.Contains(h)) { sites.Add(h); nodes.Add(i); }
                }
            for (int s = 0; s < sites.Count; s++)
                for (int b = 0; b < sites.Count; b++)
                    for (int g = 0; g < FunctionalEconomyRules059.GoodsCount; g++)
                    {
                        Hut seller = sites[s], buyer = sites[b]; MarketGood good = (MarketGood)g;
                        if (v.route[nodes[s]] == v.route[nodes[b]] || good == MarketGood.Axe) continue;
                        float quantity = Mathf.Floor(Math.Min(FreightLoad, Math.Min(Stock(seller, good) - FacilityStockCapacity(seller, good) * .5f, FacilityStockCapacity(buyer, good) * .5f - Stock(buyer, good))));
                        if (quantity < 1) continue;
                        // The lot is cut to the whole units the buyer can pay for beside the carriage.
                        float unit = Quote(seller, good, true), carriage = TransportRules059.Fare(Math.Abs(nodes[b] - nodes[s]), v.kind, true);
                        if ((quantity = Math.Min(quantity, Mathf.Floor((buyer.marketBalance - carriage) / unit))) < 1) continue;
                        var o = new FreightOrder059 { id = nextId++, source = seller.id, destination = buyer.id, vehicle = v.id, carrier = v.ownerHome, sourceNode = v.route[nodes[s]], destinationNode = v.route[nodes[b]],
                            good = good, quantity = quantity, goodsPayment = unit * quantity, carriagePayment = carriage, createdAt = time, expiresAt = time + 2 * DayLength };
                        if (!TransportRules059.Reserve(ref buyer.marketBalance, ref o.escrow, o.goodsPayment + o.carriagePayment)) continue;
                        freightOrders059.Add(o); v.freightOrder = o.id;
                        // Finished orders beyond the newest 32 are dropped, oldest first.
                        if (freightOrders059.Count > 32) { int old = freightOrders059.FindIndex(x => x.stage >= 2); if (old >= 0) freightOrders059.RemoveAt(old); }
                        return o;
                    }
            return null;
        }

        /// <summary>
        /// At a route cell: the order trades there, and a truck left without one drops its driver
        /// at the route cell nearest its owning home (or where it is, without one).
        /// </summary>
        void FreightStop(TransportVehicle v, int cell)
        {
            FreightOrder059 o = FreightOrderOf(v);
            if (o != null) Trade(v, o, cell);
            if (v.kind != 9 || v.freightOrder >= 0 || v.passengers.Count == 0) return;
            Hut depot = HomeById(v.ownerHome); int stop = cell;
            if (depot != null) foreach (int c in v.route) if (Distance(c, depot.cell) < Distance(stop, depot.cell)) stop = c;
            if (stop == cell) AlightAll(v);
        }

        /// <summary>The goods are picked up at the seller's cell and delivered at the buyer's, where the escrow pays the seller and the carrier.</summary>
        void Trade(TransportVehicle v, FreightOrder059 o, int cell)
        {
            Hut source = HomeById(o.source), destination = HomeById(o.destination);
            if (o.stage == 0 && cell == o.sourceNode)
            {
                var take = new float[FunctionalEconomyRules059.GoodsCount]; take[(int)o.good] = o.quantity;
                if (!TryTakeFacilityStock(source, take)) { FailFreight(v, o, "Goods no longer available; payment refunded"); return; }
                o.cargo = o.quantity; o.stage = 1; o.status = "In transit";
            }
            else if (o.stage == 1 && cell == o.destinationNode)
            {
                if (!TryAddFacilityStock(destination, o.good, o.cargo)) { o.status = "Waiting for storage room"; return; }
                // The carriage goes to the vehicle's owning home, else to the driver, else back to the buyer.
                Hut carrier = HomeById(o.carrier); Person driver = Living(o.driver); float unpaid = 0;
                ref float carriage = ref unpaid;
                if (carrier != null) carriage = ref carrier.marketBalance; else if (driver != null) carriage = ref driver.money;
                TransportRules059.Settle(ref o.escrow, ref source.marketBalance, ref carriage, o.goodsPayment, o.carriagePayment);
                destination.marketBalance += unpaid;
                v.cargoDelivered += o.cargo; v.completedDeliveries++; o.cargo = 0; o.stage = 2; o.status = "Delivered";
                v.freightOrder = -1; v.status = "Delivered " + o.quantity.ToString("0.#") + " " + o.good;
            }
        }

        /// <summary>Gives up an order: the escrow goes back to the buyer and any cargo to the seller, room permitting.</summary>
        void FailFreight(TransportVehicle v, FreightOrder059 o, string reason)
        {
            Hut source = HomeById(o.source), destination = HomeById(o.destination);
            if (destination != null) TransportRules059.Refund(ref o.escrow, ref destination.marketBalance); else o.escrow = 0;
            if (o.cargo > 0 && source != null) TryAddFacilityStock(source, o.good, o.cargo);
            o.cargo = 0; o.stage = 3; o.status = reason;
            v.freightOrder = -1; v.status = reason;
            if (v.kind == 9) AlightAll(v);
        }

        /// <summary>
        /// At a terminal riders get off; a passenger service then waits for its next timetabled
        /// departure (every two hours of the day, after a short dwell), other vehicles briefly.
        /// </summary>
        void ReachTerminal(TransportVehicle v)
        {
            v.wait = 2;
            if (!PassengerService(v.kind)) return;
            AlightAll(v);
            v.nextDeparture = TransportRules059.Departure(time, 2, DayLength / 12f);
            v.wait = v.nextDeparture - time; v.terminalDwellScheduled = true;
        }

        /// <summary>
        /// At a departure, residents at the stop whose destination (their plan's next place, else
        /// home) lies nearer the far terminal get on, paying the Fare for the line to the
        /// vehicle's owning home when their household uses money.
        /// </summary>
        void BoardPassengers(TransportVehicle v)
        {
            int here = GridCell(v.x, v.z), far = v.direction > 0 ? v.route[v.route.Count - 1] : v.route[0];
            Hut owner = v.ownerHome >= 0 ? HomeById(v.ownerHome) : null;
            foreach (Person p in PeopleAt(v))
            {
                if (!Rider(p)) continue;
                HumanIntent intent = p.humanIntent; Hut home = HomeById(p.home);
                int goal = intent != null && intent.step < intent.steps.Count ? intent.steps[intent.step].cell : home != null ? home.cell : -1;
                if (!GridValid(goal) || Distance(far, goal) >= Distance(here, goal)) continue;
                float fare = owner != null ? TransportRules059.Fare(v.route.Count - 1, v.kind, Currency(p) != "Barter") : 0;
                if (fare > 0 && !FunctionalEconomyRules059.Transfer(ref p.money, ref owner.marketBalance, fare)) continue;
                v.passengerRevenue += fare; Board(v, p);
            }
        }
    }
}
