/*
 * The edits a player makes with the tools of the dock, one cell at a time. PlacementIssue says why
 * a tool cannot act on a cell (null when it can); Paint applies it and returns whether anything
 * changed, bumping revision when tiles or buildings changed. Life tools place founders, building
 * tools build or fit a kiln or stall to a standing building, transport tools lay or lift roads,
 * rails and runways and place vehicles, landscape tools shape the ground and the weather, and
 * powers (PowerCatalog, trait tools included) act on the tile and on every creature within reach.
 * The game keeps its own undo records of the tile fields Paint changes (TileEditChange).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        /// <summary>Reach of powers that act on creatures around the painted cell.</summary>
        const float PowerReach = 1.5f;

        /// <summary>
        /// The four road tools differ only in the surface that RoadSurface gives them.
        /// </summary>
        static bool RoadTool(Tool t) => t == Tool.Road || t == Tool.DirtRoad || t == Tool.StoneRoad || t == Tool.GravelRoad;
        /// <summary>The VehicleNames kind a vehicle tool places, or -1.</summary>
        static int VehicleKind(Tool t)
        {
            // The kinds match VehicleNames. VehicleCell treats 2 (train), 3 (plane) and 10 (ferry)
            // specially and every other kind as a road vehicle.
            switch (t)
            {
                case Tool.Car: return 0; case Tool.Bus: return 1; case Tool.Train: return 2; case Tool.Plane: return 3; case Tool.HorseCarriage: return 4;
                case Tool.Bicycle: return 5; case Tool.Motorcycle: return 6; case Tool.RidingHorse: return 7; case Tool.FlyingCar: return 8;
                case Tool.FreightTruck: return 9; case Tool.Ferry: return 10; default: return -1;
            }
        }
        /// <summary>Whether a vehicle of this kind may stand on or travel through the cell.</summary>
        bool VehicleCell(int kind, int cell)
        {
            Tile t = tiles[cell];
            // Trains need transport bit 2, planes need bit 4, ferries need water ground, and all
            // other kinds need road bit 1.
            return kind == 2 ? (t.transport & 2) != 0 : kind == 3 ? (t.transport & 4) != 0 : kind == 10 ? t.ground == Ground.Water : (t.transport & 1) != 0;
        }

        public string PlacementIssue(Tool tool, int cell, int designId)
        {
            // Every later check reads tiles[cell], so it needs a grid and a valid cell.
            if (tiles == null || !GridValid(cell)) return "Outside the map.";
            Tile t = tiles[cell]; Hut h = BuildingAt(cell);
            if (IsLifeTool(tool))
            {
                // CustomLife is checked against the design, but Paint still refuses this tool.
                if (tool == Tool.CustomLife && Design(designId) == null) return "Choose or create a species design first.";
                if (life.Count >= LifeLimit) return "The population limit of this world is reached.";
                Species s = tool == Tool.CustomLife ? Design(designId).basis : SpeciesForTool(tool);
                // Creatures that swim or fly may be placed off dry land.
                if (!Land(cell) && !CreatureMobilityRules062.SwimmingSpecies(s) && !CreatureMobilityRules062.FlyingSpecies(s)) return "Land creatures need dry land.";
                return null;
            }
            if (tool == Tool.Hut || IsBuildingTool(tool))
            {
                // A kiln or trading post on a standing building is a fit-out. It skips the
                // structure limit and the footprint and is refused only when already present.
                if (h != null && h.hp > 0 && (tool == Tool.ClayKiln || tool == Tool.TradingPost))
                    return tool == Tool.ClayKiln ? (h.kiln ? "This building already has a kiln." : null) : (h.market ? "This building already trades." : null);
                // New buildings must stay within the structure limit and then pass FootprintIssue.
                if (huts.Count >= StructureLimit) return "The structure limit of this world is reached.";
                return FootprintIssue(tool, cell);
            }
            if (RoadTool(tool) || tool == Tool.RailTrack || tool == Tool.Runway)
            {
                if (h != null) return "A building stands here.";
                // Roads may go onto water only when one of the four neighbours is land, which
                // makes them bridges. Tracks and runways always need land.
                if (!Land(cell) && (!RoadTool(tool) || !NearLand(cell))) return RoadTool(tool) ? "Roads cross water only as bridges from the shore." : "Tracks and runways need dry land.";
                int layer = TransportLayer(tool);
                // A road counts as already present only with the same surface. Example: a stone
                // road tool on a dirt road returns null, so the road is resurfaced.
                return (t.transport & layer) != 0 && (layer != 1 || t.roadSurface == RoadSurface(tool)) ? "This transport is already here." : null;
            }
            if (tool == Tool.RemoveTransport) return t.transport == 0 ? "There is no road, track or runway here." : null;
            int kind = VehicleKind(tool);
            if (kind >= 0)
            {
                if (VehicleCell(kind, cell)) return null;
                return kind == 2 ? "Place trains on a railway track." : kind == 3 ? "Place aircraft on a runway." : kind == 10 ? "Ferries need open water." : "Place road vehicles on a road.";
            }
            // Fuel needs a building or at least one vehicle on the cell.
            if (tool == Tool.TransportFuel) return h != null || vehicles.Exists(v => GridCell(v.x, v.z) == cell) ? null : "Fuel goes to a vehicle or a building.";
            // Raise and Lower are kept within elevation 0 to 5. PaintLand relies on this check and
            // does not repeat it.
            if (tool == Tool.Raise && t.elevation >= 5) return "The ground is already at its highest.";
            if (tool == Tool.Lower && t.elevation <= 0) return "The ground is already at its lowest.";
            if ((tool == Tool.Water || tool == Tool.FillPond) && h != null) return "A building stands here.";
            if (tool == Tool.FishBlessing && Land(cell)) return "Fish live in water.";
            return null;
        }

        /// <summary>The transport bit a road (1), rail track (2) or runway (4) tool lays.</summary>
        static int TransportLayer(Tool t) => t == Tool.RailTrack ? 2 : t == Tool.Runway ? 4 : 1;
        /// <summary>
        /// A plain Road tool gives surface 0.
        /// </summary>
        static int RoadSurface(Tool t) => t == Tool.DirtRoad ? 1 : t == Tool.StoneRoad ? 2 : t == Tool.GravelRoad ? 3 : 0;
        /// <summary>
        /// Looks at the four neighbours; Neighbour gives a negative value off the map.
        /// </summary>
        bool NearLand(int cell) { for (int k = 0; k < 4; k++) { int n = Neighbour(cell, k); if (n >= 0 && Land(n)) return true; } return false; }
        /// <summary>
        /// Searches by name in order and returns -1 when no trait matches.
        /// </summary>
        static int TraitId(string name) { for (int i = 0; i < Traits.Length; i++) if (Traits[i].name == name) return i; return -1; }

        /// <summary>Applies one tool to one cell; true when something changed.</summary>
        public bool Paint(Tool tool, int cell)
        {
            // Every tool must pass PlacementIssue, here called with design 0, before anything
            // changes. CustomLife is never painted here.
            if (tool == Tool.None || tool == Tool.Inspect || tool == Tool.CustomLife || PlacementIssue(tool, cell, 0) != null) return false;
            Tile t = tiles[cell]; Hut h = BuildingAt(cell); int before = revision;
            if (IsLifeTool(tool))
            {
                Species s = SpeciesForTool(tool); LifeDesign draft = FounderDraft(s);
                // A founder draft is registered first so that the spawned creature can carry its
                // design id. Without a draft the id is 0.
                if (draft != null) draft = RegisterDesign(draft);
                return Spawn(s, cell, draft?.id ?? 0) != null;
            }
            if (tool == Tool.Hut || IsBuildingTool(tool))
            {
                // Fit-outs only set a flag on the existing building.
                if (h != null && h.hp > 0 && tool == Tool.ClayKiln) { h.kiln = true; revision++; return true; }
                if (h != null && h.hp > 0 && tool == Tool.TradingPost) { h.market = true; revision++; return true; }
                return Build(cell, true, tool) != null;
            }
            if (RoadTool(tool) || tool == Tool.RailTrack || tool == Tool.Runway)
            {
                // OR-ing keeps other layers, so laying a road on a rail track keeps the track.
                t.transport |= TransportLayer(tool);
                // A road laid on water is marked as a bridge.
                if (RoadTool(tool)) { t.roadSurface = RoadSurface(tool); if (!Land(cell)) t.transportBridge = true; }
                revision++; InvalidateTransitCaches(); return true;
            }
            // Clears every layer, the surface, the bridge flag and the flying pad at once.
            // PlacementIssue has already ensured there is transport here.
            if (tool == Tool.RemoveTransport) { t.transport = 0; t.roadSurface = 0; t.transportBridge = false; t.flyingPad = false; revision++; InvalidateTransitCaches(); return true; }
            int kind = VehicleKind(tool);
            if (kind >= 0) return PlaceVehicle(kind, cell) != null;
            if (DisasterTool(tool))
            {
                // Tsunami maps to 0, Hurricane to 1 and VolcanicEruption to 2; every other
                // disaster tool maps to 3. Each disaster takes the next shared id and a random
                // angle.
                var d = new WorldDisaster { id = nextId++, kind = tool == Tool.Tsunami ? 0 : tool == Tool.Hurricane ? 1 : tool == Tool.VolcanicEruption ? 2 : 3, cell = cell, angle = Chance * Mathf.PI * 2 };
                // An eruption raises the ground by one, capped at 5, and sets the tile burning.
                if (d.kind == 2) { t.elevation = Math.Min(5, t.elevation + 1); t.burn = 1; revision++; }
                disasters.Add(d); Log(PowerCatalog.Get(tool).title + " began.");
                return true;
            }
            if (PowerCatalog.TryTraitTool(tool, out int traitId, out bool remove))
                return Creatures(cell, p => { bool had = HasTrait(p, traitId); SetPersonalTrait(p, traitId, !remove); return had != HasTrait(p, traitId); });
            // PaintCreatures runs only when PaintLand returns false, which includes every tool
            // PaintLand does not handle.
            bool changed = PaintLand(tool, cell, t, h) || PaintCreatures(tool, cell);
            // Branches that bump revision themselves, such as Meteor or Repair, are not bumped
            // twice. Creature-only tools never bump it.
            if (changed && revision == before && UsesTileFields(tool)) revision++;
            return changed;
        }

        /// <summary>Tools that change tile fields the landscape meshes show.</summary>
        static bool UsesTileFields(Tool t) => t == Tool.Grass || t == Tool.Forest || t == Tool.Water || t == Tool.Sand || t == Tool.Stone || t == Tool.Snow || t == Tool.Raise || t == Tool.Lower || t == Tool.Smooth
            || t == Tool.Fire || t == Tool.Extinguish || t == Tool.Meteor || t == Tool.GrowForest || t == Tool.FillPond || t == Tool.DryGround || t == Tool.ClearAsh || t == Tool.Frost || t == Tool.Bloom || t == Tool.HarvestBlessing || t == Tool.Blight || t == Tool.ReforestSeed || t == Tool.Lightning;

        /// <summary>Places a vehicle and gives it a route along the cells its kind can use.</summary>
        TransportVehicle PlaceVehicle(int kind, int cell)
        {
            // The vehicle starts at the cell's grid coordinates.
            var v = new TransportVehicle { id = nextVehicleId++, kind = kind, x = GridX(cell), z = GridZ(cell) };
            v.route = VehicleRoute(kind, cell);
            // A route of a single cell means no usable neighbour was found.
            v.status = v.route.Count > 1 ? "In service" : "Waiting for a route";
            // The owner is the nearest standing residential building, found by Nearest with a
            // radius of 8. The vehicle stays unowned if there is none.
            int home = Nearest(cell, 8, c => { Hut b = BuildingAt(c); return b != null && b.hp > 0 && IsResidential(b); });
            if (home >= 0) v.ownerHome = BuildingAt(home).id;
            InitializeVehicleModel062(v, false);
            vehicles.Add(v);
            return v;
        }
        /// <summary>The path from cell to the farthest cell reachable for this kind, at most 64 steps away.</summary>
        List<int> VehicleRoute(int kind, int cell)
        {
            var parent = new Dictionary<int, int> { { cell, -1 } }; var queue = new Queue<int>(); queue.Enqueue(cell); int last = cell;
            // The search stops once 4096 cells have been discovered, which bounds the cost on
            // large networks.
            while (queue.Count > 0 && parent.Count < 4096)
            {
                // In breadth-first order, the last cell dequeued is the farthest explored one in
                // steps.
                int c = queue.Dequeue(); last = c;
                for (int k = 0; k < 4; k++) { int n = Neighbour(c, k); if (n >= 0 && !parent.ContainsKey(n) && VehicleCell(kind, n)) { parent[n] = c; queue.Enqueue(n); } }
            }
            var route = new List<int>();
            // Follows parents from the farthest cell back to the start, then reverses the list.
            for (int c = last; c >= 0; c = parent[c]) route.Add(c);
            route.Reverse();
            // Keeps the 64 cells nearest the start along the path. Example: a farthest cell 100
            // steps away gives 101 cells, which are cut to 64.
            if (route.Count > 64) route.RemoveRange(64, route.Count - 64);
            return route;
        }

        /// <summary>Tools that change the tile, its building or the weather.</summary>
        bool PaintLand(Tool tool, int cell, Tile t, Hut h)
        {
            // Read before any change, so a Water tool on land still sees land.
            bool land = Land(cell);
            switch (tool)
            {
                case Tool.Grass: case Tool.Forest: case Tool.Water: case Tool.Sand: case Tool.Stone: case Tool.Snow:
                    {
                        Ground g = tool == Tool.Grass ? Ground.Grass : tool == Tool.Forest ? Ground.Forest : tool == Tool.Water ? Ground.Water : tool == Tool.Sand ? Ground.Sand : tool == Tool.Stone ? Ground.Stone : Ground.Snow;
                        // Painting the same ground counts as no change.
                        if (t.ground == g) return false;
                        t.ground = g;
                        // New forest holds at least 8 wood.
                        if (g == Ground.Forest) t.wood = Math.Max(t.wood, 8);
                        // Water flattens the tile and makes it fresh water. It clears the farm,
                        // crop and fire and keeps only the road layer, which becomes a bridge.
                        // Example: transport 3 becomes 1 with transportBridge true.
                        if (g == Ground.Water) { t.elevation = 0; t.freshWater061 = true; t.farm = t.farmReady = false; t.crop = 0; t.burn = 0; if (t.transport != 0) t.transportBridge = (t.transport & 1) != 0; t.transport &= 1; }
                        else t.freshWater061 = false;
                        return true;
                    }
                // Raising water turns it into sand. PlacementIssue has already kept the elevation
                // below 5.
                case Tool.Raise: t.elevation++; if (t.ground == Ground.Water) t.ground = Ground.Sand; return true;
                case Tool.Lower: t.elevation--; return true;
                case Tool.Smooth:
                    {
                        // Sets the cell to the rounded mean of its on-map neighbours. Example:
                        // neighbours at 1, 2, 2 and 3 give 2.
                        int sum = 0, n = 0; for (int k = 0; k < 4; k++) { int o = Neighbour(cell, k); if (o >= 0) { sum += tiles[o].elevation; n++; } }
                        int level = n > 0 ? Mathf.RoundToInt((float)sum / n) : t.elevation; if (level == t.elevation) return false; t.elevation = level; return true;
                    }
                case Tool.Rain: case Tool.Snowfall: case Tool.Sunshine:
                    {
                        WeatherKind w = tool == Tool.Rain ? WeatherKind.Rain : tool == Tool.Snowfall ? WeatherKind.Snow : WeatherKind.Clear;
                        // Weather is world-wide, so the cell is ignored.
                        if (weather == w) return false; weather = w; return true;
                    }
                case Tool.Fire:
                    // Fire is refused on water, on a tile already burning, on wet ground, in rain,
                    // or where nothing can burn: at most 1 wood and 1 food and no standing
                    // building.
                    if (!land || t.burn > 0 || t.wet >= .5f || weather == WeatherKind.Rain || t.wood <= 1 && t.food <= 1 && (h == null || h.hp <= 0)) return false;
                    t.burn = 1; return true;
                case Tool.Lightning:
                    Visual("Strike", cell); Sound("thunder", GridX(cell), GridZ(cell));
                    // Lightning counts as a change even when no one is hit. Ignition needs land,
                    // more than 1 wood and dry ground.
                    Creatures(cell, p => Hurt(p, 60, "Died from lightning"), .8f);
                    if (land && t.wood > 1 && t.wet < .5f) t.burn = 1;
                    return true;
                case Tool.Food: t.food += 4; return true;
                case Tool.Bloom: if (!land) return false; t.food += 3; t.fertility = Math.Min(1, t.fertility + .2f); return true;
                case Tool.Erase:
                    {
                        // Kills everything in reach. The dead are removed later, and the building
                        // on the cell is taken off the map.
                        bool any = Creatures(cell, p => { p.hp = 0; p.action = "Died: erased"; return true; }, .8f);
                        if (h != null) { RemoveBuilding(h); any = true; }
                        return any;
                    }
                case Tool.Extinguish: if (t.burn <= 0 && t.heat <= 0) return false; t.burn = 0; t.heat = 0; return true;
                case Tool.Repair: if (h == null || h.hp >= 100) return false; h.hp = 100; h.disasterDamaged061 = false; revision++; return true;
                case Tool.GiftMaterials: if (!land) return false; t.stones += 3; t.sticks += 3; t.fibre += 3; t.looseReady = true; return true;
                case Tool.Meteor:
                    Creatures(cell, p => Hurt(p, 80, "Died in a meteor strike"), 2f);
                    // 70 damage collapses a building at or below 70 hp.
                    if (h != null && h.hp > 0 && (h.hp -= 70) <= 0) Collapse(h);
                    // Only land tiles catch fire and gather ash, capped at 3. The ground drops by
                    // one either way, never below 0.
                    t.elevation = Math.Max(0, t.elevation - 1); if (land) { t.burn = 1; t.ash = Math.Min(3, t.ash + 1); }
                    revision++; return true;
                case Tool.Tremor:
                    Creatures(cell, p => Hurt(p, 25, "Died in a tremor"), 2f);
                    // Every standing building within distance 2 loses 30 hp and collapses at 0.
                    foreach (Hut b in huts) if (b.hp > 0 && Distance(b.cell, cell) <= 2 && (b.hp -= 30) <= 0) Collapse(b);
                    revision++; return true;
                case Tool.BlessGrowth: if (!land) return false; t.fertility = Math.Min(1, t.fertility + .3f); t.seedStock += 3; return true;
                // Forest grows only on free land that is not already forest and has fertility or
                // grass.
                case Tool.GrowForest: if (!land || h != null || t.ground == Ground.Forest || t.fertility <= 0 && t.ground != Ground.Grass) return false; t.ground = Ground.Forest; t.wood = Math.Max(t.wood, 8); return true;
                // Unlike the Water tool, this clears all transport, roads included.
                case Tool.FillPond: if (!land) return false; t.ground = Ground.Water; t.elevation = 0; t.freshWater061 = true; t.farm = t.farmReady = false; t.transport = 0; return true;
                case Tool.DryGround:
                    // Drying a water tile turns it into grass and removes its fish. On land it
                    // only clears moisture.
                    if (!land) { t.ground = Ground.Grass; t.freshWater061 = false; t.fishStock = 0; return true; }
                    if (t.moisture <= 0 && t.wet <= 0) return false; t.moisture = 0; t.wet = 0; return true;
                case Tool.HarvestBlessing: if (!t.farm || t.farmReady) return false; t.crop = 1; t.farmReady = true; return true;
                case Tool.SeedRain: if (!land) return false; t.seedStock += 3; return true;
                case Tool.FishBlessing: t.fishStock += 5; return true;
                case Tool.ClearAsh: if (t.ash <= 0 && t.heat <= 0) return false; t.ash = 0; t.heat = 0; return true;
                // Frost always counts as a change. It wets the tile, puts out fire and halves any
                // farm crop.
                case Tool.Frost: Creatures(cell, p => Hurt(p, 15, "Died of cold"), PowerReach); t.wet = 1; t.burn = 0; if (t.farm) t.crop *= .5f; return true;
                case Tool.Heatwave: t.moisture = 0; t.wet = 0; Creatures(cell, p => { p.thirst = Math.Min(100, p.thirst + 30); return true; }, PowerReach); return true;
                case Tool.Famine: t.food = 0; Creatures(cell, p => { p.hunger = Math.Min(100, p.hunger + 30); return true; }, PowerReach); return true;
                case Tool.Drought: t.moisture = 0; t.wet = 0; t.runoff061 = 0; Creatures(cell, p => { p.thirst = Math.Min(100, p.thirst + 25); return true; }, PowerReach); return true;
                // Ruin bumps revision only when the building survives; otherwise the change comes
                // through Collapse.
                case Tool.Ruin: if (h == null || h.hp <= 0) return false; if ((h.hp -= 65) <= 0) Collapse(h); else revision++; return true;
                case Tool.GiftOre: if (!land) return false; t.oreStock += 4; t.ironStock += 4; t.ironSeeded = true; return true;
                case Tool.TimberGift: if (!land) return false; t.sticks += 4; return true;
                case Tool.StoneGift: if (!land) return false; t.stones += 4; return true;
                case Tool.FibreGift: if (!land) return false; t.fibre += 4; return true;
                case Tool.ClayGift: if (!land) return false; t.clayStock += 4; return true;
                case Tool.TinGift: if (!land) return false; t.tinStock += 4; return true;
                case Tool.MeatGift: if (!land) return false; t.meat += 4; return true;
                case Tool.IrrigateGift: if (!land) return false; t.moisture = 1; t.wet = 1; return true;
                case Tool.Blight: if (!t.farm || t.crop <= 0) return false; t.crop = 0; t.farmReady = false; return true;
                case Tool.StripResources: t.stones = t.sticks = t.fibre = t.oreStock = t.ironStock = t.tinStock = t.clayStock = 0; t.looseReady = false; return true;
                case Tool.ReforestSeed: if (t.ground != Ground.Forest) return false; t.wood = Math.Max(t.wood, 8); t.seedStock += 2; return true;
                case Tool.TransportFuel:
                    {
                        bool fuelled = false;
                        // Every vehicle on the cell is filled to 100, and a building here also
                        // gains 20 fuel.
                        foreach (TransportVehicle v in vehicles) if (GridCell(v.x, v.z) == cell) { v.fuel = 100; fuelled = true; }
                        if (h != null) { h.transportFuel += 20; fuelled = true; }
                        return fuelled;
                    }
            }
            return false;
        }

        /// <summary>Powers that act on the creatures within reach of the cell.</summary>
        bool PaintCreatures(Tool tool, int cell)
        {
            switch (tool)
            {
                // Only creatures below 100 hp count as changed.
                case Tool.Heal: return Creatures(cell, p => { if (p.hp >= 100) return false; p.hp = 100; return true; }, PowerReach);
                case Tool.Soothe: return Creatures(cell, p => { if (p.mind == null) return false; p.mind.fear = p.mind.anger = p.mind.sadness = 0; return true; }, PowerReach);
                case Tool.RestoreNeeds: return Creatures(cell, p => { p.hunger = p.thirst = p.fatigue = 0; return true; }, PowerReach);
                case Tool.Inspire: return Creatures(cell, p => { if (p.intelligence >= 100) return false; p.intelligence = Math.Min(100, p.intelligence + 10); return true; }, PowerReach);
                case Tool.Smite: return Creatures(cell, p => Hurt(p, 100, "Died: smitten"), .8f);
                case Tool.Wound: return Creatures(cell, p => Hurt(p, 35, "Died of wounds"), .8f);
                // Returns creatures past adulthood to their adult age. Young creatures, and
                // species with no adult age, are left alone.
                case Tool.Rejuvenate: return Creatures(cell, p => { float adult = AdultAge(p); if (adult <= 0 || p.age <= adult) return false; p.age = adult; return true; }, PowerReach);
                case Tool.AgeLife: return Creatures(cell, p => { p.age += 10; return true; }, PowerReach);
                case Tool.GiftFood: return Creatures(cell, p => { if (p.species == Species.Human) p.food += 3; else p.hunger = 0; return true; }, PowerReach);
                // Creatures with a bucket or vessel get at least 1 water, or their vessel capacity
                // if that is higher.
                case Tool.GiftWater: return Creatures(cell, p => { p.thirst = 0; if (p.bucket || p.vesselShape > 0) p.water = Math.Max(p.water, Math.Max(1, VesselCapacity(p))); return true; }, PowerReach);
                // Only adult humans lacking an axe or a knife receive tools. Both tools are raised
                // to at least 100.
                case Tool.GiftTools: return Creatures(cell, p => { if (p.species != Species.Human || p.age < AdultAge(p) || p.axe > 0 && p.knife > 0) return false; p.axe = Math.Max(p.axe, 100); p.knife = Math.Max(p.knife, 100); return true; }, PowerReach);
                // Drops the route, the target and any planned goal, and waits two.
                case Tool.Confusion: return Creatures(cell, p => { p.route.Clear(); p.target = -1; p.wait = 2; if (p.humanIntent != null) { p.humanIntent.goal = HumanGoal.None; p.humanIntent.steps.Clear(); p.humanIntent.step = 0; } p.action = "Confused"; return true; }, PowerReach);
                case Tool.RestBlessing: return Creatures(cell, p => { if (p.fatigue <= 0) return false; p.fatigue = 0; return true; }, PowerReach);
                // The Mind powers count every creature with a mind as changed, even if the value
                // was already 100.
                case Tool.CourageGift: return Mind(cell, m => m.courage = 100);
                case Tool.Terror: return Mind(cell, m => m.fear = 100);
                case Tool.Joy: return Mind(cell, m => { m.happiness = 100; m.sadness = 0; });
                case Tool.Rage: return Mind(cell, m => m.anger = 100);
                case Tool.CuriosityGift: return Mind(cell, m => m.curiosity = 100);
                case Tool.GenerosityGift: return Mind(cell, m => m.generosity = 100);
                case Tool.AmbitionGift: return Mind(cell, m => m.ambition = 100);
                case Tool.SociabilityGift: return Mind(cell, m => m.sociability = 100);
                // Grant with true adds the named traits; with false, as in Mortalize and below, it
                // removes them.
                case Tool.Haste: return Grant(cell, true, "Swift");
                case Tool.GiantBlessing: return Grant(cell, true, "Giant");
                case Tool.TinyBlessing: return Grant(cell, true, "Tiny");
                case Tool.ColossusGift: return Grant(cell, true, "Colossus");
                case Tool.ImmortalBlessing: return Grant(cell, true, "Immortal");
                case Tool.InvulnerableBlessing: return Grant(cell, true, "Invulnerable");
                case Tool.FireproofBlessing: return Grant(cell, true, "Fireproof");
                case Tool.RegenerationBlessing: return Grant(cell, true, "Regenerate");
                case Tool.EverfedGift: return Grant(cell, true, "Everfed");
                case Tool.WaterlessGift: return Grant(cell, true, "Waterless");
                case Tool.SleeplessGift: return Grant(cell, true, "Sleepless");
                case Tool.StrengthGift: return Grant(cell, true, "Strong");
                case Tool.ScholarGift: return Grant(cell, true, "Quick learner");
                case Tool.Mortalize: return Grant(cell, false, "Immortal", "Invulnerable");
                case Tool.NormalSize: return Grant(cell, false, "Giant", "Tiny", "Colossus");
                case Tool.RestoreNeedsLaw: return Grant(cell, false, "Everfed", "Waterless", "Sleepless");
                case Tool.ClearDivine: return Grant(cell, false, "Giant", "Tiny", "Immortal", "Invulnerable", "Fireproof", "Regenerate", "Colossus", "Everfed", "Waterless", "Sleepless");
            }
            return false;
        }

        /// <summary>
        /// Runs act on every living creature within reach of the cell; true when any changed. act
        /// must not add to or remove from life (the dead stay until ResolveDeaths).
        /// </summary>
        bool Creatures(int cell, Func<Person, bool> act, float reach = PowerReach)
        {
            // Distances are compared squared. Example: with reach 1.5 the limit is 2.25, so an
            // offset of (1, 1) is inside and (1.5, .5) is outside.
            float x = GridX(cell), z = GridZ(cell); bool any = false;
            foreach (Person p in life)
                if (p != null && p.hp > 0 && (p.x - x) * (p.x - x) + (p.z - z) * (p.z - z) <= reach * reach && act(p)) any = true;
            return any;
        }
        /// <summary>
        /// Creatures without a mind are skipped.
        /// </summary>
        bool Mind(int cell, Action<MindState> act) => Creatures(cell, p => { if (p.mind == null) return false; act(p.mind); return true; });
        bool Grant(int cell, bool present, params string[] names) => Creatures(cell, p =>
        {
            bool changed = false;
            // Unknown names and traits already in the wanted state are skipped. A change counts
            // only if SetPersonalTrait actually set the trait.
            foreach (string name in names) { int id = TraitId(name); if (id < 0 || HasTrait(p, id) == present) continue; SetPersonalTrait(p, id, present); changed |= HasTrait(p, id) == present; }
            return changed;
        });
        /// <summary>Damage that Invulnerable survives; the cause is kept for the ancestry record.</summary>
        bool Hurt(Person p, float damage, string cause)
        {
            // Invulnerable creatures take no damage. Others always report a change, but the cause
            // is written only when hp falls to 0 or below.
            if (HasTrait(p, InvulnerableTrait)) return false;
            if ((p.hp -= damage) <= 0) p.action = cause;
            return true;
        }

        /// <summary>Takes a building off the map; residents and workers lose it.</summary>
        void RemoveBuilding(Hut h)
        {
            // Businesses in the building go too. Evict then removes it from residents and workers,
            // and vehicles owned from it become unowned.
            huts.Remove(h); businesses059.RemoveAll(b => b.buildingId == h.id); revision++;
            Evict(h);
            foreach (TransportVehicle v in vehicles) if (v.ownerHome == h.id) v.ownerHome = -1;
        }
    }
}
