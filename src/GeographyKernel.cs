/*
 * Turns a coarse grid of ground and height codes into finished geography, and also holds the
 * game's power catalogue, historical start presets, carriage animation and small records for
 * simulated people. GeographyKernel061 copies the source grids, and Build then runs as an iterator
 * through fixed phases: climate, sea detection, a priority-flood drainage pass, runoff
 * accumulation, and carving waterways and assigning biomes. Each phase reads the arrays left by
 * the one before it, so Build must be run to the end before Complete is true. PowerCatalog merges
 * the hand-written power entries with two generated tools per trait into one lookup.
 */
#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 0414
#pragma warning disable 0108
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Each instance builds one world exactly once; all per-cell arrays are indexed by c = z * side
    /// + x over a square grid.
    /// </summary>
    public sealed class GeographyKernel061
    {
        /// <summary>
        /// preset selects the climate, moisture and biome overrides tested by number inside Build.
        /// </summary>
        public readonly int side, seed, preset;
        public readonly float meanTemperature;
        public readonly bool wetWorld;
        public bool Complete { get; private set; }
        /// <summary>
        /// receiver holds the downstream cell each land cell drains into, or -1 for drainage
        /// outlets and cells never reached; biome holds the integer code written in the last phase
        /// of Build.
        /// </summary>
        public readonly int[] ground, elevation, receiver, biome;
        /// <summary>
        /// filledHeight is the original height raised just enough that every cell drains to an
        /// outlet; the gap between it and originalHeight is the pit depth used for lake placement.
        /// </summary>
        public readonly float[] temperature, moisture, runoff, filledHeight;
        /// <summary>
        /// ocean marks water connected to the map border; freshWater marks inland water plus carved
        /// rivers and lakes.
        /// </summary>
        public readonly bool[] ocean, freshWater;
        readonly float[] originalHeight;
        /// <summary>
        /// visited, queue, order and heap are work buffers of one slot per cell, enough because
        /// Build enqueues or pushes each cell at most once.
        /// </summary>
        readonly bool[] visited;
        /// <summary>
        /// order records cells in the sequence the drainage flood settled them, so every cell
        /// appears after its receiver.
        /// </summary>
        readonly int[] queue, order, heap;
        int heapCount, orderCount;
        bool started;
        /// <summary>
        /// Minimum catchment for a river cell, growing with map size: side 16 gives 10, side 64
        /// gives 32.
        /// </summary>
        public float RiverThreshold { get { return Math.Max(10f, side * 0.5f); } }
        /// <summary>
        /// The input arrays are cloned, so Build rewrites its own copies of ground and elevation
        /// and leaves the caller's arrays unchanged.
        /// </summary>
        public GeographyKernel061(int size, int worldSeed, int mapPreset, float averageTemperature, bool hasWater, int[] baseGround, int[] baseElevation)
        {
            // The long multiplication is checked before any size * size comparison, so a side
            // large enough to overflow is rejected rather than compared against a wrapped length.
            if (size < 2 || (long)size * size > int.MaxValue || baseGround == null || baseElevation == null || baseGround.Length != size * size || baseElevation.Length != baseGround.Length || !Finite(averageTemperature)) throw new ArgumentException("The drainage grid dimensions do not match.");
            side = size; seed = worldSeed; preset = mapPreset; meanTemperature = averageTemperature; wetWorld = hasWater;
            ground = (int[])baseGround.Clone(); elevation = (int[])baseElevation.Clone();
            int count = ground.Length;
            receiver = new int[count]; biome = new int[count]; temperature = new float[count]; moisture = new float[count]; runoff = new float[count]; filledHeight = new float[count]; originalHeight = new float[count];
            ocean = new bool[count]; freshWater = new bool[count]; visited = new bool[count]; queue = new int[count]; order = new int[count]; heap = new int[count];
        }
        public static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }
        public static float Clamp(float value, float minimum, float maximum) { return Math.Max(minimum, Math.Min(maximum, value)); }
        static float Smooth(float v) { return v * v * (3f - 2f * v); }
        static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        /// <summary>
        /// Mixes the coordinates and seed into 24 bits and scales them to a float in 0 to 1
        /// inclusive; the same inputs always give the same value.
        /// </summary>
        public static float Hash(int x, int z, int seed)
        {
            int h = x * 73856093 ^ z * 19349663 ^ seed * 83492791;
            h = (h ^ (int)((uint)h >> 16)) * unchecked((int)0x85EBCA77);
            return ((uint)(h ^ (int)((uint)h >> 13)) & 0x00FFFFFF) / 16777215f;
        }
        /// <summary>
        /// Value noise: the four hashed lattice corners around (x, z) are blended with smoothstep
        /// weights, so the result stays in 0 to 1 and is continuous across cell borders.
        /// </summary>
        public static float Noise(float x, float z, int seed)
        {
            int x0 = (int)Math.Floor(x), z0 = (int)Math.Floor(z); float sx = Smooth(x - x0), sz = Smooth(z - z0);
            return Lerp(Lerp(Hash(x0, z0, seed), Hash(x0 + 1, z0, seed), sx), Lerp(Hash(x0, z0 + 1, seed), Hash(x0 + 1, z0 + 1, seed), sx), sz);
        }
        /// <summary>
        /// True for cells in the first or last row or column of the grid.
        /// </summary>
        bool Edge(int c) { return c < side || c >= ground.Length - side || c % side == 0 || c % side == side - 1; }
        /// <summary>
        /// Directions 0 to 3 step to x-1, x+1, z-1 and z+1; the column checks stop a step from
        /// wrapping onto the next row, and -1 means off the grid.
        /// </summary>
        int Neighbor(int c, int direction)
        {
            switch (direction)
            {
                case 0: return c % side > 0 ? c - 1 : -1; case 1: return c % side < side - 1 ? c + 1 : -1;
                case 2: return c >= side ? c - side : -1; default: return c + side < ground.Length ? c + side : -1;
            }
        }
        /// <summary>
        /// Ties on equal height are broken by cell index, which keeps the pop order, and thus
        /// drainage, deterministic for a given input.
        /// </summary>
        bool Before(int a, int b) { return filledHeight[a] < filledHeight[b] || (filledHeight[a] == filledHeight[b] && a < b); }
        /// <summary>
        /// Binary min-heap sift-up; the caller must never push more than count cells, which Build
        /// guarantees by marking cells visited before pushing.
        /// </summary>
        void Push(int c)
        {
            int i = heapCount++; while (i > 0) { int p = (i - 1) / 2; if (!Before(c, heap[p])) break; heap[i] = heap[p]; i = p; } heap[i] = c;
        }
        /// <summary>
        /// Removes the lowest cell by moving the last element down from the root; must only be
        /// called while heapCount is above zero, and when the heap empties the write is skipped.
        /// </summary>
        int Pop()
        {
            int first = heap[0]; int last = heap[--heapCount]; int i = 0;
            while (i * 2 + 1 < heapCount) { int child = i * 2 + 1; if (child + 1 < heapCount && Before(heap[child + 1], heap[child])) child++; if (!Before(heap[child], last)) break; heap[i] = heap[child]; i = child; }
            if (heapCount > 0) heap[i] = last;
            return first;
        }
        /// <summary>
        /// Work is split so a progress record is yielded every batch operations, with one counter
        /// shared by all phases; the yielded fraction climbs from 0 to 1 across the phases.
        /// </summary>
        public System.Collections.Generic.IEnumerable<GeographyProgress061> Build(int batch = 2048)
        {
            if (started) throw new InvalidOperationException("A geography builder can run only once.");
            // batch is clamped to 1 through 8192, so zero or negative values still make progress
            // instead of dividing by zero in the modulo.
            started = true; batch = Math.Max(1, Math.Min(8192, batch));
            int count = ground.Length, operations = 0;
            for (int c = 0; c < count; c++)
            {
                // Validation happens lazily inside the iterator, so a bad cell throws on
                // enumeration, possibly after earlier cells were already processed.
                if (ground[c] < 0 || ground[c] > 5 || elevation[c] < 0 || elevation[c] > 5) throw new ArgumentException("The source terrain is outside the supported ground or height range.");
                // ny is the distance from the middle row scaled to 0 to 1: rows 0 and side-1 give
                // 1, the centre row gives 0.
                receiver[c] = -1; int x = c % side, z = c / side; float ny = Math.Abs(2f * z / Math.Max(1, side - 1) - 1f);
                // The noise period is side * 0.09 cells but never below 4; side 100 gives about 9
                // cells per lattice step.
                float noise = Noise(x / Math.Max(4f, side * 0.09f), z / Math.Max(4f, side * 0.09f), seed + 71);
                // Water cells get height -1 so they sit below every land cell and act as drainage
                // sinks.
                originalHeight[c] = ground[c] == 0 ? -1f : elevation[c] + noise * 0.9f;
                // Example: mean 15, centre row, elevation 0 and noise 0.5 gives 27; the same cell
                // on the top or bottom row gives -1, and each height level costs 3.2 more.
                float t = meanTemperature + 12f - ny * 28f - elevation[c] * 3.2f + (noise - 0.5f) * 5f;
                if (preset == 9) t -= 20f; if (preset == 14) t -= 10f;
                temperature[c] = Clamp(t, -150f, 150f);
                float m = 0.22f + Noise(x / Math.Max(5f, side * 0.13f), z / Math.Max(5f, side * 0.13f), seed + 113) * 0.6f;
                // A rain-shadow term: when the cell three columns to the west is higher, moisture
                // drops by 0.065 per level, so 4 against 1 removes 0.195.
                if (x >= 3) m -= Math.Max(0, elevation[c - 3] - elevation[c]) * 0.065f;
                if (preset == 10 || preset == 21) m *= 0.28f; if (preset == 7 || preset == 20) m += 0.22f;
                if (!wetWorld || preset == 23) m = 0f;
                // Water cells start visited, so only land cells can be claimed by the drainage
                // flood later; water starts with zero runoff.
                moisture[c] = Clamp(m, 0f, 1f); runoff[c] = ground[c] == 0 ? 0f : moisture[c]; filledHeight[c] = originalHeight[c]; visited[c] = ground[c] == 0;
                if (++operations % batch == 0) yield return new GeographyProgress061("Computing local climate", 0.18f * (c + 1) / count);
            }
            int read = 0, write = 0;
            // Seeds a breadth-first search with every border water cell; the queue cannot overflow
            // because each cell is marked ocean before it is enqueued.
            for (int c = 0; c < count; c++) { if (ground[c] == 0 && Edge(c)) { ocean[c] = true; queue[write++] = c; } if (++operations % batch == 0) yield return new GeographyProgress061("Finding coastlines", 0.18f + 0.06f * c / count); }
            // Water reachable from the border through 4-neighbour water becomes ocean; enclosed
            // water stays non-ocean and later counts as fresh.
            while (read < write) { int c = queue[read++]; for (int d = 0; d < 4; d++) { int n = Neighbor(c, d); if (n >= 0 && ground[n] == 0 && !ocean[n]) { ocean[n] = true; queue[write++] = n; } } if (++operations % batch == 0) yield return new GeographyProgress061("Finding connected seas", 0.24f + 0.09f * read / count); }
            for (int c = 0; c < count; c++)
            {
                bool shore = false;
                // Any water cell touching land is an outlet, including enclosed ponds, so land can
                // drain into inland water as well as the sea.
                if (ground[c] == 0) for (int d = 0; d < 4; d++) { int n = Neighbor(c, d); if (n >= 0 && ground[n] != 0) { shore = true; break; } }
                // Border land is also an outlet so an all-land map still has somewhere to drain;
                // these outlet cells keep receiver -1.
                if (shore || (Edge(c) && ground[c] != 0)) { visited[c] = true; Push(c); }
                if (++operations % batch == 0) yield return new GeographyProgress061("Seeding drainage outlets", 0.33f + 0.07f * c / count);
            }
            // Priority flood: the lowest settled cell is expanded next, so every land cell is
            // reached from its lowest route to an outlet.
            while (heapCount > 0)
            {
                int current = Pop(); order[orderCount++] = current;
                for (int d = 0; d < 4; d++)
                {
                    int n = Neighbor(current, d); if (n < 0 || visited[n]) continue;
                    // A neighbour below the current level is lifted to just above it, filling pits
                    // so each cell stays strictly higher than its receiver; e.g. a cell at 1.2
                    // reached from one filled to 2.0 becomes 2.0001.
                    visited[n] = true; receiver[n] = current; filledHeight[n] = Math.Max(originalHeight[n], filledHeight[current] + 0.0001f); Push(n);
                }
                if (++operations % batch == 0) yield return new GeographyProgress061("Resolving drainage basins", 0.40f + 0.27f * orderCount / count);
            }
            // Walking order backwards visits every cell before its receiver, so each cell's runoff
            // is final when it is added downstream.
            for (int i = orderCount - 1; i >= 0; i--) { int c = order[i]; if (receiver[c] >= 0) runoff[receiver[c]] += runoff[c]; if (++operations % batch == 0) yield return new GeographyProgress061("Accumulating river catchments", 0.67f + 0.13f * (orderCount - i) / Math.Max(1, orderCount)); }
            // Lakes are capped at 3 percent of cells, e.g. 122 on a 64 by 64 grid; cells are
            // scanned by index, so earlier rows claim the cap first.
            int lakes = 0, lakeLimit = count * 3 / 100;
            for (int c = 0; c < count; c++)
            {
                // Land cells reached by the flood always have a receiver and outlet land is on the
                // border, so on land the catchment test decides river placement.
                bool river = wetWorld && preset != 23 && ground[c] != 0 && (receiver[c] >= 0 || Edge(c)) && runoff[c] >= RiverThreshold;
                // A lake needs a filled pit deeper than 1.35, at least half the river catchment
                // and moisture above 0.35, and is never placed where a river already qualifies.
                bool lake = !river && wetWorld && preset != 23 && ground[c] != 0 && lakes < lakeLimit && filledHeight[c] - originalHeight[c] > 1.35f && runoff[c] >= RiverThreshold * 0.5f && moisture[c] > 0.35f;
                if (lake) lakes++;
                // Rivers and lakes become water cells at elevation 0; the later branches are
                // tested in order, so the first matching rule sets the biome and ground codes.
                if (river || lake) { ground[c] = 0; elevation[c] = 0; freshWater[c] = true; biome[c] = river ? 2 : 1; }
                else if (ground[c] == 0) { freshWater[c] = !ocean[c]; biome[c] = ocean[c] ? 0 : 1; }
                else if (!wetWorld || preset == 23) { biome[c] = 11; ground[c] = 4; }
                else if (preset == 11) { biome[c] = 10; ground[c] = 4; }
                else if (temperature[c] < -3f) { biome[c] = 8; ground[c] = 5; }
                else if (elevation[c] >= 4) { biome[c] = 9; ground[c] = temperature[c] < 3f ? 5 : 4; }
                else if (moisture[c] < 0.24f) { biome[c] = 3; ground[c] = 1; }
                else if (moisture[c] > 0.72f && elevation[c] <= 1) { biome[c] = 7; ground[c] = 2; }
                else if (moisture[c] > 0.68f && temperature[c] > 20f) { biome[c] = 6; ground[c] = 3; }
                else if (moisture[c] > 0.50f) { biome[c] = 5; ground[c] = 3; }
                else { biome[c] = 4; if (ground[c] != 4) ground[c] = 2; }
                // The final progress value reaches exactly 1 only on the last cell of this loop.
                if (++operations % batch == 0) yield return new GeographyProgress061("Carving waterways and placing biomes", 0.80f + 0.20f * (c + 1) / count);
            }
            // Complete is set before the last yield, so a caller that stops after seeing fraction
            // 1 still finds the arrays finished.
            Complete = true; yield return new GeographyProgress061("Geography ready", 1f);
        }
    }
    /// <summary>
    /// group indexes PowerCatalog.Groups; icon and sound are lookup keys passed as plain strings.
    /// </summary>
    public sealed class PowerDefinition
    {
        public readonly Tool tool;
        public readonly string title, hint, icon, sound;
        public readonly int group;
        public PowerDefinition(Tool t, string n, int g, string h, string i, string s) { tool = t; title = n; group = g; hint = h; icon = i; sound = s; }
    }
    public static class PowerCatalog
    {
        /// <summary>
        /// Groups 5 and 6 are never used by Entries; they hold the generated trait grant and trait
        /// removal tools.
        /// </summary>
        public static readonly string[] Groups = { "Life", "Nature", "Disasters", "Gifts", "Blessings", "Grant trait", "Remove trait" };
        public static readonly PowerDefinition[] Entries =
        {
            new PowerDefinition(Tool.Tsunami,"Tsunami",2,"A moving coastal wave floods low ground","wave","water"),
            new PowerDefinition(Tool.Hurricane,"Hurricane",2,"A travelling storm damages crops and structures","spiral","rain"),
            new PowerDefinition(Tool.VolcanicEruption,"Volcanic eruption",2,"Raise a vent, eject cinders and ignite nearby ground","flame","quake"),
            new PowerDefinition(Tool.AlienInvasion,"Alien invasion",2,"A spacecraft lands a hostile raiding party","star","thunder"),
            new PowerDefinition(Tool.Food,"Food blessing",3,"Replenish tile food","basket","grass"),new PowerDefinition(Tool.Heal,"Heal",0,"Restore nearby health","heartplus","heal"),
            new PowerDefinition(Tool.Lightning,"Lightning",2,"Strike nearby life with lightning","bolt","thunder"),new PowerDefinition(Tool.Fire,"Fire",2,"Ignite dry vegetation or buildings","flame","fire"),
            new PowerDefinition(Tool.Rain,"Rain",1,"Bring rain to the planet","rain","rain"),new PowerDefinition(Tool.Snowfall,"Snowfall",1,"Bring snow to the planet","snow","snow"),
            new PowerDefinition(Tool.Sunshine,"Sunshine",1,"Clear planetary weather","sun","heal"),new PowerDefinition(Tool.Bloom,"Bloom",1,"Boost vegetation and food","flower","forest"),
            new PowerDefinition(Tool.Erase,"Erase",2,"Remove life and buildings directly","erase","erase"),new PowerDefinition(Tool.Soothe,"Calm",0,"Reduce fear, anger and sadness","heart","heal"),
            new PowerDefinition(Tool.RestoreNeeds,"Revitalize",0,"Restore hunger, thirst and rest","spark","water"),new PowerDefinition(Tool.Extinguish,"Extinguish",1,"Put out local fire","drop","water"),
            new PowerDefinition(Tool.Repair,"Repair",3,"Restore building health","hammer","wood"),new PowerDefinition(Tool.GiftMaterials,"Materials",3,"Add loose stones, sticks and fibre","ore","stone"),
            new PowerDefinition(Tool.Inspire,"Wisdom",0,"Increase intelligence, not learned knowledge","brain","heal"),new PowerDefinition(Tool.Meteor,"Meteor",2,"Impact damages life, buildings and terrain","meteor","meteor"),
            new PowerDefinition(Tool.Tremor,"Tremor",2,"Damage life and structures","quake","quake"),new PowerDefinition(Tool.BlessGrowth,"Fertility",1,"Enrich soil and replenish seeds","leaf","forest"),
            new PowerDefinition(Tool.GrowForest,"Grow forest",1,"Restore woodland on empty fertile ground","tree","forest"),new PowerDefinition(Tool.FillPond,"Create pond",1,"Convert empty ground to water","wave","water"),
            new PowerDefinition(Tool.DryGround,"Dry ground",1,"Drain water or dry wet land","sun","dig"),new PowerDefinition(Tool.HarvestBlessing,"Ripen crops",1,"Ripen an existing farm","wheat","grass"),
            new PowerDefinition(Tool.SeedRain,"Seeds",1,"Add seed stock on fertile ground","seed","grass"),new PowerDefinition(Tool.FishBlessing,"Fish shoal",1,"Replenish fish in water","fish","water"),
            new PowerDefinition(Tool.ClearAsh,"Cleanse land",1,"Remove ash and heat","spark","heal"),new PowerDefinition(Tool.Frost,"Frost",2,"Chill ground and damage local life","snow","snow"),
            new PowerDefinition(Tool.Heatwave,"Heatwave",2,"Dry ground and increase thirst","sun","fire"),new PowerDefinition(Tool.Famine,"Famine",2,"Remove local food and increase hunger","wheatx","erase"),
            new PowerDefinition(Tool.Drought,"Drought",2,"Dry soil and increase thirst","dropx","dig"),new PowerDefinition(Tool.Smite,"Smite",2,"Deal 100 damage to life; invulnerability still applies","bolt","thunder"),
            new PowerDefinition(Tool.Ruin,"Ruin",2,"Damage structures by 65","ruin","quake"),new PowerDefinition(Tool.Rejuvenate,"Youth",0,"Return adults to their maturity age","clock","heal"),
            new PowerDefinition(Tool.AgeLife,"Age life",0,"Advance biological age by ten years","clockplus","heal"),new PowerDefinition(Tool.Haste,"Haste",4,"Grant Swift to local life","speed","heal"),
            new PowerDefinition(Tool.GiantBlessing,"Giant",4,"Grant Giant size trait","giant","heal"),new PowerDefinition(Tool.TinyBlessing,"Tiny",4,"Grant Tiny size trait","tiny","heal"),
            new PowerDefinition(Tool.ImmortalBlessing,"Immortal",4,"Prevent death from old age only","infinity","heal"),new PowerDefinition(Tool.InvulnerableBlessing,"Invulnerable",4,"Prevent ordinary lethal damage; Erase still removes","shield","heal"),
            new PowerDefinition(Tool.FireproofBlessing,"Fireproof",4,"Grant immunity to fire damage","flameShield","heal"),new PowerDefinition(Tool.RegenerationBlessing,"Regenerate",4,"Grant faster natural healing","heartplus","heal"),
            new PowerDefinition(Tool.GiftFood,"Provisions",3,"Give edible food to humans and relieve animal hunger","basket","grass"),new PowerDefinition(Tool.GiftWater,"Water gift",3,"Relieve thirst and refill existing vessels","drop","water"),
            new PowerDefinition(Tool.GiftTools,"Tools",3,"Give basic stone tools to adult humans","axe","wood"),new PowerDefinition(Tool.GiftOre,"Ore deposit",3,"Add copper and iron ore on land","ore","stone"),
            new PowerDefinition(Tool.Confusion,"Confusion",0,"Interrupt current movement and activity","spiral","select"),new PowerDefinition(Tool.RestBlessing,"Deep rest",0,"Remove fatigue","RestBlessing","heal"),
            new PowerDefinition(Tool.Wound,"Wound",2,"Inflict 35 damage, respecting resistance","Wound","hit"),new PowerDefinition(Tool.CourageGift,"Courage",0,"Raise courage to 100","CourageGift","heal"),
            new PowerDefinition(Tool.Terror,"Terror",2,"Raise fear to 100","Terror","thunder"),new PowerDefinition(Tool.Joy,"Joy",0,"Raise happiness, clear sadness","Joy","heal"),
            new PowerDefinition(Tool.Rage,"Rage",2,"Raise anger to 100","Rage","hit"),new PowerDefinition(Tool.CuriosityGift,"Curiosity",0,"Raise curiosity to 100","CuriosityGift","heal"),
            new PowerDefinition(Tool.GenerosityGift,"Generosity",0,"Raise generosity to 100","GenerosityGift","heal"),new PowerDefinition(Tool.AmbitionGift,"Ambition",0,"Raise ambition to 100","AmbitionGift","heal"),
            new PowerDefinition(Tool.SociabilityGift,"Sociability",0,"Raise sociability to 100","SociabilityGift","heal"),new PowerDefinition(Tool.Mortalize,"Mortalize",4,"Remove immortality and invulnerability","Mortalize","select"),
            new PowerDefinition(Tool.NormalSize,"Normal size",4,"Remove Giant, Tiny and Colossus","NormalSize","select"),new PowerDefinition(Tool.ColossusGift,"Colossus",4,"Grant Colossus: 250% base size","ColossusGift","heal"),
            new PowerDefinition(Tool.EverfedGift,"Everfed",4,"Grant freedom from hunger","EverfedGift","heal"),new PowerDefinition(Tool.WaterlessGift,"Waterless",4,"Grant freedom from thirst","WaterlessGift","water"),
            new PowerDefinition(Tool.SleeplessGift,"Sleepless",4,"Grant freedom from fatigue","SleeplessGift","heal"),new PowerDefinition(Tool.RestoreNeedsLaw,"Restore needs law",4,"Remove Everfed, Waterless and Sleepless","RestoreNeedsLaw","select"),
            new PowerDefinition(Tool.ClearDivine,"Remove divine traits",4,"Remove supernatural traits only","ClearDivine","select"),new PowerDefinition(Tool.StrengthGift,"Strength",4,"Grant Strong","StrengthGift","heal"),
            new PowerDefinition(Tool.ScholarGift,"Scholar",4,"Grant Quick learner","ScholarGift","heal"),new PowerDefinition(Tool.TimberGift,"Sticks cache",3,"Deposit loose sticks on land","TimberGift","wood"),
            new PowerDefinition(Tool.StoneGift,"Stone cache",3,"Deposit loose stones","StoneGift","stone"),new PowerDefinition(Tool.FibreGift,"Fibre cache",3,"Deposit loose fibre","FibreGift","grass"),
            new PowerDefinition(Tool.ClayGift,"Clay deposit",3,"Deposit clay stock","ClayGift","dig"),new PowerDefinition(Tool.TinGift,"Tin deposit",3,"Deposit tin stock","TinGift","stone"),
            new PowerDefinition(Tool.IrrigateGift,"Irrigate",1,"Moisten ground and wet it temporarily","IrrigateGift","water"),new PowerDefinition(Tool.Blight,"Crop blight",2,"Destroy crop yield without removing the farm","Blight","erase"),
            new PowerDefinition(Tool.StripResources,"Resource depletion",2,"Remove loose resources and ore stock","StripResources","erase"),new PowerDefinition(Tool.ReforestSeed,"Restore woodland",1,"Restore timber and seeds on forest tiles","ReforestSeed","forest"),
            new PowerDefinition(Tool.MeatGift,"Wild provisions",3,"Deposit meat for meat-eating wildlife","MeatGift","grass")
        };
        /// <summary>
        /// Declared after Entries so that static initialisation fills Entries before MakeIndex
        /// reads it.
        /// </summary>
        static readonly Dictionary<Tool, PowerDefinition> lookup = MakeIndex();
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each Tool may appear once in Entries and no
        /// entry may use a value in the trait tool ranges.
        /// </summary>
        static Dictionary<Tool, PowerDefinition> MakeIndex()
        {
            var value = new Dictionary<Tool, PowerDefinition>();
            foreach (var d in Entries) value.Add(d.tool, d);
            for (int id = 0; id < WorldState.Traits.Length; id++) foreach (bool remove in new[] { false, true })
            {
                Tool t = TraitTool(id, remove);
                // Trait tools get titles prefixed with plus or minus, and icon keys padded to
                // three digits, e.g. trait 7 gives Trait007.
                value.Add(t, new PowerDefinition(t, (remove ? "− " : "+ ") + WorldState.Traits[id].name, remove ? 6 : 5,
                    (remove ? "Remove: " : "Grant: ") + WorldState.TraitDescription(id), "Trait" + id.ToString("D3"), remove ? "select" : "heal"));
            }
            return value;
        }
        /// <summary>
        /// Returns null for any tool not registered, rather than throwing.
        /// </summary>
        public static PowerDefinition Get(Tool t) { PowerDefinition value; return lookup.TryGetValue(t, out value) ? value : null; }
        /// <summary>
        /// Grant tools are 10000 + id and removal tools 20000 + id.
        /// </summary>
        public static Tool TraitTool(int id, bool remove) { return remove ? (Tool)(20000 + id) : (Tool)(10000 + id); }
        /// <summary>
        /// Reverses TraitTool: 20003 gives remove true and id 3, while any value under 10000 yields
        /// a negative id and returns false.
        /// </summary>
        public static bool TryTraitTool(Tool t, out int id, out bool remove)
        {
            int value = (int)t; remove = value >= 20000; id = value - (remove ? 20000 : 10000);
            return id >= 0 && id < WorldState.Traits.Length;
        }
        /// <summary>
        /// Trait tools share one icon per trait for grant and removal; every other tool uses its
        /// enum name.
        /// </summary>
        public static string IconKey(Tool t) { int id; bool remove; return TryTraitTool(t, out id, out remove) ? "Trait" + id.ToString("D3") : t.ToString(); }
        /// <summary>
        /// True for tool values 210 through 267 inclusive and for any valid trait tool.
        /// </summary>
        public static bool IsExtended(Tool t) { int id; bool remove; return ((int)t >= 210 && (int)t <= 267) || TryTraitTool(t, out id, out remove); }
        /// <summary>
        /// A negative group returns every tool: all entries in catalogue order, then each trait's
        /// grant and removal tools in pairs.
        /// </summary>
        public static Tool[] Tools(int group)
        {
            var list = new List<Tool>();
            foreach (var d in Entries) if (group < 0 || d.group == group) list.Add(d.tool);
            for (int id = 0; id < WorldState.Traits.Length; id++) { if (group < 0 || group == 5) list.Add(TraitTool(id, false)); if (group < 0 || group == 6) list.Add(TraitTool(id, true)); }
            return list.ToArray();
        }
    }

    public sealed class HeritageDesign
    {
        public readonly int id, kind, tier, shape, stone, sticks, fibre, wood, hide, wool;
        public readonly string name;
        public HeritageDesign(int i, string n, int k, int t, int sh, int s, int b, int f, int w, int h, int l)
        { id=i; name=n; kind=k; tier=t; shape=sh; stone=s; sticks=b; fibre=f; wood=w; hide=h; wool=l; }
        /// <summary>
        /// Lists all six material amounts in a fixed order, including zero amounts.
        /// </summary>
        public string Cost { get { return stone + " stone / " + sticks + " sticks / " + fibre + " fibre / " + wood + " timber / " + hide + " hide / " + wool + " wool"; } }
    }
    public static class HistoricalStarts
    {
        /// <summary>
        /// Names, Descriptions and the era and maps tables in Create are parallel arrays indexed by
        /// scenario, fifteen entries each.
        /// </summary>
        public static readonly string[] Names = {"Jurassic wilderness","Ice Age migration","First farming communities","River valley civilization","Bronze Age city-states","Iron Age kingdoms","Mediterranean trading towns","Borderland rival settlements","Age of discovery","Industrial revolution","Electric city","Aviation network","Digital society","Solarpunk commons","Frontier colony"};
        public static readonly string[] Descriptions = {"Dinosaur populations and a wild ecosystem.","Mammoths, predators and small human groups.","Established farms and households along a river.","Copper tools, pottery and riverside villages.","Independent bronze-working communities.","Royal courts, palaces, soldiers and ironworking towns.","Coastal markets and ironworking communities.","Ironworking rivals with conflict enabled.","Scientific communities, libraries and connected roads.","Steel, steam, factories and rail transport.","Electric power, motor vehicles and public buses.","Airports, transport hubs and modern science.","Computing, electronics, medicine and advanced infrastructure.","Future-inspired green communities with digital knowledge.","Future-inspired planned habitats with advanced knowledge and transport."};
        /// <summary>
        /// Out-of-range indexes are clamped rather than rejected, so any integer yields one of the
        /// fifteen starts.
        /// </summary>
        public static PlanetSetup Create(int index, int size, int seed, ProbabilitySettings probability = null)
        {
            index = Mathf.Clamp(index, 0, Names.Length - 1);
            var setup = new PlanetSetup { name = Names[index], seed = seed, mapSize = PlanetSetup.NormalizeMapSize(size), historicalStart = true, historicalScenario = index, probability = probability, habitable = true };
            int[] era = { 1, 3, 7, 8, 9, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10 };
            int[][] maps = { new[] { 1, 7 }, new[] { 9, 14 }, new[] { 5, 15 }, new[] { 5, 15 }, new[] { 2, 6, 17 }, new[] { 1, 18, 8 }, new[] { 12, 17 }, new[] { 18, 8, 1 }, new[] { 2, 12, 17 }, new[] { 1, 6, 12 }, new[] { 1, 12, 6 }, new[] { 12, 1 }, new[] { 1, 6, 12 }, new[] { 5, 6, 17 }, new[] { 8, 21, 1 } };
            // The candidate map is chosen with a Random seeded by the world seed, so the same seed
            // always picks the same map for a scenario.
            setup.map = maps[index][new System.Random(seed).Next(maps[index].Length)];
            setup.requirements.waterMin = 5; setup.MatchLife();
            // Runs after MatchLife, and the scenario overrides below are assigned after this call.
            WorldState.ConfigureEra(setup, era[index]);
            if (index == 1) { setup.temperature = -8; setup.requirements.tempMin = -25; }
            if (index >= 4) setup.population[12] = 12;
            if (index >= 2)
            {
                // Grids of size 40 always get two groups; otherwise scenarios from index 4 get
                // three, e.g. three groups set population[0] to 45 before scaling.
                setup.scenarioGroups = setup.GridSize == 40 ? 2 : (index >= 4 ? 3 : 2);
                setup.population[0] = setup.scenarioGroups * 15;
            }
            // Falls back to map 0 when the chosen map cannot meet the minimum water share of 5.
            if (PlanetMaps.WaterPercent(setup) < setup.requirements.waterMin) setup.map = 0;
            setup.autoLivingStart = true;
            // Scaling is applied last, so it covers the scenario group counts set above.
            setup.population = WorldState.ScaleStartingPopulation(setup.population, setup.GridSize);
            return setup;
        }
    }
    /// <summary>
    /// Moves horse legs and wheels by distance travelled, or hands the whole step to a vehicle rig
    /// when one is assigned.
    /// </summary>
    public sealed class CarriageAnimation : MonoBehaviour
    {
        public VehicleRig062 rig062;
        public Transform[] legs = System.Array.Empty<Transform>();
        public Transform[] wheels = System.Array.Empty<Transform>();
        float phase;
        public void StepDistance061(float distance)
        {
            // A rig takes over entirely and receives unscaled frame time capped at 0.1 seconds;
            // the leg and wheel code below is then skipped.
            if (rig062 != null) { rig062.Step062(distance, Mathf.Min(Time.unscaledDeltaTime, .1f), false); return; }
            phase = VehicleMotion062.Advance(phase, distance, .9f);
            // Legs cycle through four gait slots by index, so a fifth leg repeats the first leg's
            // pose.
            for (int i = 0; i < legs.Length; i++) if (legs[i] != null) legs[i].localRotation = Quaternion.Euler(VehicleMotion062.HorseLeg(i % 4, phase, distance > .0001f, 1, 0f, 1f).hip, 0f, 0f);
            // Wheels turn only for positive distance, so a stop or reverse input leaves them
            // still.
            foreach (var wheel in wheels) if (wheel != null && distance > 0f) wheel.Rotate(Vector3.right, VehicleMotion062.WheelDegrees(distance, .24f), Space.Self);
        }
        /// <summary>
        /// Converts a moving flag into a distance of 0.9 per second with frame time capped at 0.1,
        /// so dt 0.05 gives 0.045.
        /// </summary>
        public void Step(bool moving, float dt) { StepDistance061(moving ? Mathf.Min(dt, .1f) * .9f : 0f); }
    }
    /// <summary>
    /// Destroys the assigned mesh with its owner, since a Mesh object is not destroyed together
    /// with the GameObject that uses it.
    /// </summary>
    public sealed class GardenMeshLifetime : MonoBehaviour
    {
        public Mesh mesh;
        void OnDestroy() { if (mesh != null) UnityEngine.Object.Destroy(mesh); }
    }
    /// <summary>
    /// One step in a person's plan; cell, person and home default to -1 and amount to 2.
    /// </summary>
    [Serializable]
    public sealed class HumanPlanStep
    {
        public HumanPlanAction action;
        public string label;
        public int cell = -1, person = -1, home = -1;
        public float amount = 2f;
    }

    /// <summary>
    /// A person's remembered record for one goal: success and failure counts, a value, the time of
    /// the last attempt, the retry time and an outcome text.
    /// </summary>
    [Serializable]
    public sealed class HumanExperience
    {
        public HumanGoal goal;
        public int successes, failures, cell = -1, person = -1;
        public float value, lastAt, retryAfter;
        public string outcome;
    }
}
