/*
 * Holds the world's square grid and its tiles. Cells are numbered z * GridSize + x, the layout
 * PlanetMaps and GeographyKernel061 use, and a cell's centre sits on integer map coordinates.
 * MakeTile gives a fresh tile with the starting stocks of its ground, and Height turns the
 * elevation steps 0 to 5 into world height. The crop, water and disaster lookups read the tiles
 * and the live disasters; travelling disasters (tsunami, hurricane) drift along their angle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        [NonSerialized] private int waterPercent = -1, waterPercentRevision = -1;

        public int GridSize => PlanetSetup.NormalizeMapSize(mapSize);
        public int GridId(int x, int z) => z * GridSize + x;
        public int GridX(int cell) => cell % GridSize;
        public int GridZ(int cell) => cell / GridSize;
        public bool GridValid(int cell) => cell >= 0 && cell < (long)GridSize * GridSize;
        /// <summary>
        /// Rounds to the nearest cell and clamps into the grid, so positions off the map give an
        /// edge cell.
        /// </summary>
        public int GridCell(float x, float z) => GridId(Mathf.Clamp(Mathf.FloorToInt(x + .5f), 0, GridSize - 1), Mathf.Clamp(Mathf.FloorToInt(z + .5f), 0, GridSize - 1));
        public float Height(int cell) => tiles[cell].elevation * .4f;
        public bool Land(int cell) => GridValid(cell) && tiles[cell].ground != Ground.Water;
        /// <summary>
        /// True where an owned cell's neighbour on this side (0 = x-1, 1 = x+1, 2 = z-1, 3 = z+1)
        /// is off the grid or belongs to another owner.
        /// </summary>
        public bool BorderEdge(int cell, int edge)
        {
            if (territory == null || !GridValid(cell) || cell >= territory.Length || territory[cell] == 0) return false;
            int x = GridX(cell) + (edge == 0 ? -1 : edge == 1 ? 1 : 0), z = GridZ(cell) + (edge == 2 ? -1 : edge == 3 ? 1 : 0);
            return x < 0 || z < 0 || x >= GridSize || z >= GridSize || territory[GridId(x, z)] != territory[cell];
        }

        /// <summary>
        /// Starting stocks by ground; the caller sets the elevation.
        /// </summary>
        public static Tile MakeTile(Ground g)
        {
            var t = new Tile { ground = g };
            switch (g)
            {
                case Ground.Water: t.fishStock = 30; t.moisture = 1; break;
                case Ground.Forest: t.wood = 40; t.food = 4; t.seedStock = 4; t.fertility = .6f; t.moisture = .5f; break;
                case Ground.Grass: t.food = 10; t.seedStock = 3; t.fertility = .7f; t.moisture = .45f; break;
                case Ground.Sand: t.fertility = .15f; t.moisture = .15f; break;
                case Ground.Stone: t.fertility = .1f; t.moisture = .2f; break;
                default: t.fertility = .05f; t.moisture = .6f; break;
            }
            return t;
        }

        /// <summary>
        /// Loose stones, sticks, fibre and seeds on a land tile, the same for the same seed and cell.
        /// </summary>
        public void ScatterLoose(int cell)
        {
            if (!Land(cell)) return;
            Tile t = tiles[cell]; int x = GridX(cell), z = GridZ(cell);
            float a = GeographyKernel061.Hash(x, z, seed + 11), b = GeographyKernel061.Hash(x, z, seed + 12), c = GeographyKernel061.Hash(x, z, seed + 13);
            t.stones = Mathf.Round(a * (t.ground == Ground.Stone ? 6 : 2));
            t.sticks = t.ground == Ground.Forest ? Mathf.Round(2 + b * 4) : t.ground == Ground.Grass ? Mathf.Round(b * 2) : 0;
            t.fibre = t.ground == Ground.Grass ? Mathf.Round(1 + c * 3) : t.ground == Ground.Forest ? Mathf.Round(c * 2) : 0;
            if (t.ground == Ground.Grass || t.ground == Ground.Forest) t.seedStock += Mathf.Round(a * 2);
            t.looseReady = true;
        }

        /// <summary>
        /// Ore, iron, clay and tin on a land tile, scaled by the planet's mineral shares (O, Si, Al,
        /// Fe, Ca, Mg, Cu, other). A world without conditions uses the default shares.
        /// </summary>
        public void ApplyPlanetMinerals(int cell)
        {
            if (!Land(cell)) return;
            Tile t = tiles[cell]; int x = GridX(cell), z = GridZ(cell);
            int[] m = (planetConditions ?? new PlanetSetup()).minerals;
            bool rock = t.ground == Ground.Stone || t.elevation >= 3;
            if (rock && GeographyKernel061.Hash(x, z, seed + 21) < .12f) t.oreStock = m[6] * 4f;
            if (rock && GeographyKernel061.Hash(x, z, seed + 22) < .15f) t.ironStock = m[3] * 2f;
            if ((t.ground == Ground.Grass || t.ground == Ground.Sand) && GeographyKernel061.Hash(x, z, seed + 23) < .2f) t.clayStock = (m[2] + m[1] * .25f) * .5f;
            if (rock && GeographyKernel061.Hash(x, z, seed + 24) < .06f) t.tinStock = m[7] * 2f;
            t.ironSeeded = true;
        }

        /// <summary>
        /// After an undo rewrote tile fields: dry land loses its water flags, the water share is
        /// counted again and the routes are rebuilt.
        /// </summary>
        public void RefreshTileEditCaches(IEnumerable<int> cells)
        {
            foreach (int cell in cells)
                if (GridValid(cell) && tiles[cell].ground != Ground.Water) { tiles[cell].freshWater061 = false; tiles[cell].floodDepth061 = 0; }
            InvalidateTransitCaches();
            revision++;
        }

        /// <summary>
        /// Share of water tiles, 0 to 100, counted again only when revision moves.
        /// </summary>
        public int SurfaceWaterPercent()
        {
            if (tiles == null || tiles.Length == 0) return 0;
            if (waterPercentRevision == revision && waterPercent >= 0) return waterPercent;
            int water = 0;
            foreach (Tile t in tiles) if (t != null && t.ground == Ground.Water) water++;
            waterPercentRevision = revision;
            return waterPercent = Mathf.RoundToInt(water * 100f / tiles.Length);
        }

        public float LocalPrecipitation061(int cell)
        {
            if (tiles == null || !GridValid(cell)) return 0;
            Tile t = tiles[cell];
            return Mathf.Clamp01(t.climateMoisture061 + t.wet * .25f);
        }

        /// <summary>
        /// Fresh water on the cell or beside it, or a water facility on it.
        /// </summary>
        public bool DrinkingSource(int cell)
        {
            if (tiles == null || !GridValid(cell)) return false;
            if (FreshWater(cell)) return true;
            for (int k = 0; k < 4; k++) { int n = Neighbour(cell, k); if (n >= 0 && FreshWater(n)) return true; }
            Hut h = BuildingAt(cell);
            return h != null && h.hp > 0 && Role(h) == FacilityRole.Water;
        }

        bool FreshWater(int cell) => tiles[cell].ground == Ground.Water && tiles[cell].freshWater061;

        public string CropName059(int cell) => CropRules059.Names[Mathf.Clamp(tiles[cell].cropKind, 0, CropRules059.Names.Length - 1)];

        public bool CycleCropKind059(int cell, out string message)
        {
            if (tiles == null || !GridValid(cell) || !tiles[cell].farm) { message = "Only a farm tile has a crop to change."; return false; }
            Tile t = tiles[cell];
            t.cropKind = CropRules059.NextCrop(t.cropKind, true, cell, t.farmHome);
            revision++;
            message = CropName059(cell);
            return true;
        }

        public static bool DisasterTool(Tool t) => t == Tool.Tsunami || t == Tool.Hurricane || t == Tool.VolcanicEruption || t == Tool.AlienInvasion;

        /// <summary>
        /// Map x in .x and map z in .y. A tsunami moves 1.2 cells a second and a hurricane 0.6
        /// along angle (radians); the other kinds stay where they began.
        /// </summary>
        public Vector2 DisasterCenter(WorldDisaster d)
        {
            var start = new Vector2(GridX(d.cell), GridZ(d.cell));
            float speed = d.kind == 0 ? 1.2f : d.kind == 1 ? .6f : 0;
            return start + new Vector2(Mathf.Cos(d.angle), Mathf.Sin(d.angle)) * speed * d.age;
        }

        /// <summary>
        /// The strongest hazard of the live disasters at the cell, with reach 6, 5 and 4 cells for
        /// kinds 0 to 2.
        /// </summary>
        public float DisasterRisk061(int cell)
        {
            if (disasters == null || tiles == null || !GridValid(cell)) return 0;
            float risk = 0;
            foreach (WorldDisaster d in disasters)
                if (d != null) risk = Mathf.Max(risk, DisasterHazard(d, cell));
            return risk;
        }
    }
}
