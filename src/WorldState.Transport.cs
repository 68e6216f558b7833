/*
 * Transport and vehicles in WorldState. Tiles carry transport layers as bits (1 road, 2 rail,
 * 4 runway) and TransportConnections reads which neighbours share a layer. Vehicle kinds follow
 * VehicleCatalog062's families: VehicleNames names them, and AirVehicle, RoadVehicle and
 * PrivateVehicle sort them. A vehicle's saved model identity (generation and variant) is set once
 * by InitializeVehicleModel062 and changes only through a depot refit, which pays its materials
 * from the owner's home. Airports need an attached straight runway and flying cars designated pads.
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
    }
}
