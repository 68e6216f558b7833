/*
 * Holds the editable settings for a new planet, checks them against a life profile, and turns them
 * into a finished world. PlanetSetup clamps and normalizes its own values, and it reports whether
 * the atmosphere, temperature, pressure and water suit life. PlanetMaps picks one of 24 map shapes
 * and classifies every tile through Sample. WaterPercent runs a reduced copy of that map through
 * the geography pass and caches the result. BuildIncremental yields between batches and writes its
 * stage and fraction into a shared PlanetBuildProgress, which holds the world once the last step
 * ends. PlanetSlot stores a world as JSON and restores it on first access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    [Serializable]
    public class PlanetSetup
    {
        /// <summary>
        /// Map side lengths in tiles, offered as presets. GridSize reads mapSize, not this array.
        /// </summary>
        public static readonly int[] MapSizes = { 50, 100, 250, 400, 500, 1000 };
        public static readonly string[] GasNames = { "Oxygen (O2)", "Nitrogen (N2)", "Carbon dioxide (CO2)", "Argon (Ar)", "Hydrogen (H2)", "Helium (He)", "Methane (CH4)" };
        public static readonly string[] MineralNames = { "Oxygen (O)", "Silicon (Si)", "Aluminium (Al)", "Iron (Fe)", "Calcium (Ca)", "Magnesium (Mg)", "Copper (Cu)", "Other elements" };
        public bool historicalStart;
        public bool autoLivingStart;
        public ProbabilitySettings probability;
        public int star;
        public bool freshwaterOnly;
        public int moons;
        public int eraPreset;

        /// <summary>
        /// Any value of zero or below falls back to 40. Positive values pass through unchanged,
        /// even when ValidMapSize would reject them.
        /// </summary>
        public static int NormalizeMapSize(int value) =>
            value > 0 ? value : 40;

        /// <summary>
        /// The product is taken in long, so the full tile count must fit an int index. For example,
        /// 46340 passes (2147395600 tiles), but 46341 fails at 2147488281.
        /// </summary>
        public static bool ValidMapSize(int value) =>
            value >= 8 && (long)value * value <= int.MaxValue;
        public int GridSize => NormalizeMapSize(mapSize);

        /// <summary>
        /// Zero counts as unset and becomes the default before clamping. For example, radiusPercent
        /// 0 becomes 100, and 400 clamps to 250. Pressure and moons have no default, so 0 stays 0.
        /// </summary>
        public void ValidateDynamics()
        {
            radiusPercent = Mathf.Clamp(radiusPercent == 0 ? 100 : radiusPercent, 30, 250);
            gravityPercent = Mathf.Clamp(gravityPercent == 0 ? 100 : gravityPercent, 20, 300);
            pressureKpa = Mathf.Clamp(pressureKpa, 0, 1000);
            moons = Mathf.Clamp(moons, 0, 3);
            orbitTenths = Mathf.Clamp(orbitTenths == 0 ? 10 : orbitTenths, 3, 50);
            daySeconds = Mathf.Clamp(daySeconds == 0 ? 60 : daySeconds, 20, 240);
            seasonSeconds = Mathf.Clamp(seasonSeconds == 0 ? 90 : seasonSeconds, 45, 360);
            requirements?.Validate();
        }

        /// <summary>
        /// Rescales in place so the entries sum to exactly 100. Integer division rounds each share
        /// down, and the shortfall goes to the first largest entry. For example, {1,1,1} gives 33
        /// each (total 99), then index 0 becomes 34. If every entry clamps to 0, only a[0] becomes
        /// 100 and the rest stay 0.
        /// </summary>
        public static void Normalize(int[] a)
        {
            if (a == null || a.Length == 0) return;
            int sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = Mathf.Clamp(a[i], 0, 100);
                sum += a[i];
            }
            if (sum == 0)
            {
                a[0] = 100;
                return;
            }
            int total = 0;
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = a[i] * 100 / sum;
                total += a[i];
            }
            int largest = Array.IndexOf(a, a.Max());
            a[largest] += 100 - total;
        }

        public SocietySetup society = new SocietySetup();
        public int mapSize = 40;
        public int historicalScenario = -1;
        public int scenarioGroups = 1;
        public string name = "New planet";
        public int seed = 125;
        public int map = -1;
        public int[] gases = { 21, 78, 0, 1, 0, 0, 0 };
        public int[] minerals = { 46, 28, 8, 5, 4, 3, 1, 5 };
        public int[] population = new int[59];
        public int temperature = 22;
        public bool habitable = true;
        public int radiusPercent = 100;
        public int gravityPercent = 100;
        public int pressureKpa = 101;
        public int orbitTenths = 10;
        public int daySeconds = 60;
        public int seasonSeconds = 90;
        public LifeRequirements requirements = new LifeRequirements();
        public FaithMode062 faithMode062 = FaithMode062.Procedural;

        /// <summary>
        /// Rebuilds the atmosphere with the smallest amounts the profile accepts. Pressure and
        /// temperature move to the nearest allowed value to 101 kPa and 22 C. Oxygen gets its
        /// minimum, the required gas at least its minimum, and nitrogen absorbs the rest. If the
        /// minimums already exceed 100, Normalize scales them down instead.
        /// </summary>
        public void MatchLife()
        {
            requirements.Validate();
            pressureKpa = Mathf.Clamp(101, requirements.pressureMin, requirements.pressureMax);
            temperature = Mathf.Clamp(22, requirements.tempMin, requirements.tempMax);
            gases = new int[7];
            gases[0] = requirements.oxygenMin;
            int gasIndex = requirements.requiredGas;
            gases[gasIndex] = Mathf.Max(gases[gasIndex], requirements.requiredGasMin);
            int remainder = 100 - gases.Sum();
            if (remainder >= 0)
            {
                int fillerGasIndex = 1;
                gases[fillerGasIndex] += remainder;
            }
            else
            {
                Normalize(gases);
            }
            habitable = true;
        }

        /// <summary>
        /// Life may use a profile other than this planet's own. Every condition must hold together:
        /// the gases sum to exactly 100, oxygen and the required gas meet their minimums, CO2 stays
        /// under its cap, and pressure and temperature sit inside their inclusive ranges.
        /// </summary>
        public bool AirOK(LifeRequirements profile = null)
        {
            var p = profile ?? requirements;
            return habitable && p != null && gases != null && gases.Length == 7 &&
                   gases.Sum() == 100 &&
                   gases[0] >= p.oxygenMin &&
                   gases[2] <= p.carbonMax &&
                   gases[Mathf.Clamp(p.requiredGas, 0, 6)] >= p.requiredGasMin &&
                   pressureKpa >= p.pressureMin && pressureKpa <= p.pressureMax &&
                   temperature >= p.tempMin && temperature <= p.tempMax;
        }

        /// <summary>
        /// Water exactly 100 fails, because the planet would have no land.
        /// </summary>
        public bool Compatible(int waterPercent, LifeRequirements profile = null)
        {
            var p = profile ?? requirements;
            return p != null && AirOK(p) && waterPercent >= p.waterMin && waterPercent < 100;
        }

        /// <summary>
        /// These checks mirror AirOK and Compatible, but collect a readable message for each
        /// failure instead of stopping at the first. A missing profile or a malformed gas array
        /// returns early, since the remaining checks would index into it.
        /// </summary>
        public List<string> CompatibilityIssues(int water, LifeRequirements profile = null)
        {
            var issues = new List<string>();
            var p = profile ?? requirements;
            if (!habitable) issues.Add("Habitability disabled");
            if (p == null)
            {
                issues.Add("No life profile");
                return issues;
            }
            if (gases == null || gases.Length != 7)
            {
                issues.Add("Invalid gas composition");
                return issues;
            }
            if (gases.Sum() != 100) issues.Add($"Atmosphere totals {gases.Sum()}%, needs 100%");
            // When randomElements is set, the probability settings supply the element labels.
            // Otherwise, fixed names are used.
            if (gases[0] < p.oxygenMin) issues.Add((probability != null && probability.randomElements ? probability.ElementName(0) : "Oxygen") + $" {gases[0]}% < {p.oxygenMin}% required");
            if (gases[2] > p.carbonMax) issues.Add((probability != null && probability.randomElements ? probability.ElementName(2) : "CO2") + $" {gases[2]}% > {p.carbonMax}% limit");
            int required = Mathf.Clamp(p.requiredGas, 0, 6);
            if (gases[required] < p.requiredGasMin) issues.Add((probability != null ? probability.ElementName(required) : GasNames[required]) + $" {gases[required]}% < {p.requiredGasMin}% required");
            if (temperature < p.tempMin || temperature > p.tempMax) issues.Add($"Temperature {temperature} C outside {p.tempMin} to {p.tempMax} C");
            if (pressureKpa < p.pressureMin || pressureKpa > p.pressureMax) issues.Add($"Pressure {pressureKpa} kPa outside {p.pressureMin}–{p.pressureMax} kPa");
            if (water < p.waterMin) issues.Add($"Water {water}% < {p.waterMin}% required");
            if (water >= 100) issues.Add("No dry land");
            return issues;
        }

        public string CompatibilityReport(int water)
        {
            var issues = CompatibilityIssues(water, null);
            return issues.Count == 0 ? "Compatible with life" : string.Join("; ", issues);
        }

        /// <summary>
        /// Forces exactly 59 non-negative entries. Resize keeps the existing leading counts and
        /// pads with zeros.
        /// </summary>
        public void NormalizePopulation()
        {
            if (population == null) population = new int[59];
            else if (population.Length != 59) Array.Resize(ref population, 59);
            for (int i = 0; i < population.Length; i++) population[i] = Mathf.Max(0, population[i]);
        }

        /// <summary>
        /// The sum is taken in long and capped at int.MaxValue, so it cannot wrap. Reading this
        /// property normalizes the population array as a side effect.
        /// </summary>
        public int Total
        {
            get
            {
                NormalizePopulation();
                long sum = 0;
                foreach (var count in population) sum += count;
                return (int)Math.Min(int.MaxValue, sum);
            }
        }

        /// <summary>
        /// The same seed and nonce always give the same chemistry, because one seeded Random drives
        /// every draw in a fixed order. A habitable planet then overwrites the random air through
        /// MatchLife, so the random gases only survive on uninhabitable planets.
        /// </summary>
        public void RandomChemistry(int nonce = 0)
        {
            var rng = new System.Random(seed + nonce);
            for (int i = 0; i < gases.Length; i++) gases[i] = rng.Next(1, 100);
            for (int i = 0; i < minerals.Length; i++) minerals[i] = rng.Next(1, 100);
            Normalize(gases); Normalize(minerals);
            temperature = rng.Next(-80, 91);
            if (!habitable) pressureKpa = rng.Next(0, 401);
            if (habitable)
            {
                MatchLife();
                // Profiles that need no extra gas and at most 30% oxygen get a simple
                // oxygen–nitrogen mix with 1% argon. For example, an oxygen minimum of 19 draws
                // oxygen from 19 to 30 and nitrogen fills the rest up to 99.
                if (requirements.requiredGasMin == 0 && requirements.oxygenMin <= 30)
                {
                    int optionalOxygen = rng.Next(requirements.oxygenMin, Mathf.Min(100, Mathf.Max(requirements.oxygenMin, 30)) + 1);
                    gases = new[] { optionalOxygen, 99 - optionalOxygen, 0, 1, 0, 0, 0 };
                }
                // The temperature is drawn from 12 to 35 C and then forced into the profile's
                // range.
                temperature = Mathf.Clamp(rng.Next(12, 36), requirements.tempMin, requirements.tempMax);
            }
        }
    }

    [Serializable]
    public class PlanetSlot
    {
        public PlanetSetup setup = new PlanetSetup();
        public string snapshot = "";
        /// <summary>
        /// Excluded from serialization, so a saved slot carries the world only in snapshot.
        /// </summary>
        [NonSerialized] public WorldState runtime;

        /// <summary>
        /// Deserializes lazily on first access, then empties the snapshot so later calls reuse the
        /// live object. Returns null when neither a runtime world nor a snapshot exists.
        /// </summary>
        public WorldState State()
        {
            if (runtime == null && !string.IsNullOrEmpty(snapshot))
            {
                runtime = JsonUtility.FromJson<WorldState>(snapshot);
                runtime.UpgradeStories();
                snapshot = "";
            }
            return runtime;
        }

        /// <summary>
        /// Has no effect until State has produced a world. It also syncs setup back from the
        /// world's own conditions when the world was built from a configured planet.
        /// </summary>
        public void Capture()
        {
            if (runtime != null)
            {
                runtime.CaptureResearch(false);
                snapshot = JsonUtility.ToJson(runtime);
                if (runtime.configuredPlanet && runtime.planetConditions != null) setup = runtime.planetConditions;
            }
        }
    }

    /// <summary>
    /// Written by BuildIncremental and read by the caller between iterations. Result stays null
    /// until the final step. PhaseBoundary marks the first report of each major stage.
    /// </summary>
    public sealed class PlanetBuildProgress
    {
        public WorldState Result { get; internal set; }
        public string Stage { get; internal set; }
        public float Fraction { get; internal set; }
        public bool PhaseBoundary { get; internal set; }

        internal void Report(string stage, float fraction, bool boundary = false)
        {
            Stage = stage;
            Fraction = fraction;
            PhaseBoundary = boundary;
        }
    }

    public static class PlanetMaps
    {
        public static readonly string[] Names = {
            "Green cradle","Great continent","Twin continents","Archipelago","Ring lagoon","River valley",
            "Lake country","Forest refuge","Highland basin","Snowbound isle","Desert oasis","Volcanic ridge",
            "Coastal plains","Broken coast","Northern tundra","Southern delta","Four islands","Crescent bay",
            "Mountain spine","Inland sea","Wetlands","Dry plateau","Ocean outposts","Barren moon"
        };
        /// <summary>
        /// Keyed by every input WaterPercent reads, and shared by all planets in the process.
        /// </summary>
        static readonly Dictionary<string, int> waterCache = new Dictionary<string, int>();

        /// <summary>
        /// A map outside the 24 shapes falls back to one chosen by seed. Abs keeps negative seeds
        /// in range. For example, seed 125 gives 125 % 24 = 5.
        /// </summary>
        public static int Resolve(PlanetSetup p) => p.map < 0 || p.map >= Names.Length ? Math.Abs(p.seed % Names.Length) : p.map;

        public static Ground Sample(PlanetSetup p, int x, int z, out int elev)
        {
            int id = Resolve(p);
            // Maps the grid to roughly -1..1 around the centre. On a 40-tile grid, x = 0 gives (0
            // − 19.5) / 20 = −0.975.
            float nx = (x - (p.GridSize - 1) * .5f) / (p.GridSize * .5f), nz = (z - (p.GridSize - 1) * .5f) / (p.GridSize * .5f);
            // Historical starts rotate the map by the seed's angle and add a sine wobble, so the
            // same shape looks different for each seed.
            if (p.historicalStart)
            {
                float angle = (p.seed % 360) * Mathf.Deg2Rad;
                float ox = nx;
                nx = ox * Mathf.Cos(angle) - nz * Mathf.Sin(angle);
                nz = ox * Mathf.Sin(angle) + nz * Mathf.Cos(angle);
                nx += .07f * Mathf.Sin(nz * 5f + p.seed % 19);
                nz += .05f * Mathf.Sin(nx * 6f + p.seed % 23);
            }
            float n = Mathf.PerlinNoise(x * .14f + p.seed * .011f, z * .14f + p.seed * .019f);
            // f is a land score, where higher means land. Its default is a noisy radial island,
            // which map 0 keeps because it has no case. d is distance from the centre, and river
            // is distance from a sine-shaped channel.
            float d = Mathf.Sqrt(nx * nx + nz * nz), f = 1 - d + .45f * (n - .5f), river = Mathf.Abs(nx - .18f * Mathf.Sin(nz * 7f));
            elev = 0;
            switch (id)
            {
                case 1: f = 1.3f - d + .25f * n; break;
                case 2: f = .68f - Math.Min(Vector2.Distance(new Vector2(nx, nz), new Vector2(-.49f,0)), Vector2.Distance(new Vector2(nx, nz), new Vector2(.49f,0))) + .2f * n; break;
                case 3: f = n - .48f - d * .15f; break;
                case 4: f = .42f - Mathf.Abs(d - .62f) + .16f * (n - .5f); break;
                case 5: f = river < .08f ? -.2f : .7f - d * .42f; break;
                case 6: f = n > .56f && d < .8f ? -.15f : 1 - d; break;
                case 7: f = 1 - d * .9f; break;
                case 8: f = .95f - d; break;
                case 9: f = 1 - d; break;
                case 10: f = 1 - d * .8f; break;
                case 11: f = .85f - d + .25f * n; break;
                case 12: f = .6f - nz + .2f * n; break;
                case 13: f = 1 - d + .8f * (n - .5f); break;
                case 14: f = .8f - d * .75f; break;
                case 15: f = river < .05f + Mathf.Max(0, nz) * .22f ? -.2f : .9f - d * .65f; break;
                case 16: f = .44f - Math.Min(Mathf.Sqrt(Mathf.Pow(Mathf.Abs(nx) - .45f, 2) + Mathf.Pow(Mathf.Abs(nz) - .45f, 2)), 1) + .12f * n; break;
                case 17: f = .94f - d; if (Vector2.Distance(new Vector2(nx, nz), new Vector2(.52f, 0)) < .67f) f = -.2f; break;
                case 18: f = .92f - d * .8f; break;
                case 19: f = d < .42f ? -.2f : 1.1f - d; break;
                case 20: f = n - .4f - d * .12f; break;
                case 21: f = 1.18f - d * .8f; break;
                case 22: f = n - .62f; break;
                case 23: f = 1.5f - d * .5f; break;
            }
            // Scores below 0.09 are water and below 0.17 are sand. Both return with elevation 0.
            if (f < .09f) return Ground.Water;
            if (f < .17f) return Ground.Sand;
            float raw = (n - .28f) * 5f;
            // Elevation steps are 0 to 5. Maps 8, 11, 18 and 21 are raised by two steps. For
            // example, n = 0.6 gives raw 1.6, which becomes 1, or 3 on those maps.
            elev = Mathf.Clamp(Mathf.FloorToInt(raw + ((id == 8 || id == 11 || id == 18 || id == 21) ? 2 : 0)), 0, 5);
            // The tests run in order, so cold planets and the snowy maps win over every later
            // biome rule.
            if (p.temperature < 0 || id == 9 || id == 14) return n > .33f ? Ground.Snow : Ground.Stone;
            if (id == 23 || id == 11 || p.temperature > 65) return Ground.Stone;
            if (id == 10 || id == 21) return n > .7f ? Ground.Grass : (n > .43f ? Ground.Sand : Ground.Stone);
            if (id == 7) return n > .36f ? Ground.Forest : Ground.Grass;
            if (id == 18 && Mathf.Abs(nx) < .24f) return Ground.Stone;
            return n > .58f ? Ground.Forest : (n < .25f ? Ground.Stone : Ground.Grass);
        }

        // Cheap cached estimate. A coarse bounded sample is used,
        // so the preview remains immediate even for 1 M tiles.
        public static int WaterPercent(PlanetSetup p)
        {
            // The key covers the inputs that Sample and the geography kernel read here. Other
            // settings, such as gases, do not affect the cached figure.
            string key = p.seed + ":" + Resolve(p) + ":" + p.GridSize + ":" + p.temperature + ":" + p.pressureKpa + ":" + p.historicalStart;
            if (waterCache.TryGetValue(key, out int cached)) return cached;
            // Sampling is capped at 240×240 tiles, taken at evenly spaced tile centres. On a 1000
            // grid, sample x = 0 reads tile (0.5 × 1000 / 240) = 2.
            int sampleSize = Mathf.Min(p.GridSize, 240);
            int count = sampleSize * sampleSize;
            int[] sampledGround = new int[count];
            int[] sampledElevation = new int[count];
            for (int z = 0; z < sampleSize; z++)
                for (int x = 0; x < sampleSize; x++)
                {
                    int index = z * sampleSize + x;
                    sampledGround[index] = (int)Sample(p,
                        (int)((x + .5) * p.GridSize / sampleSize),
                        (int)((z + .5) * p.GridSize / sampleSize),
                        out sampledElevation[index]);
                }
            // This rough biosphere test only feeds the geography kernel. It does not use the life
            // profile.
            bool biosphere = p.pressureKpa >= 10 && p.temperature > -70 && p.temperature < 75;
            var geography = new GeographyKernel061(sampleSize, p.seed, Resolve(p), p.temperature, biosphere,
                sampledGround, sampledElevation);
            // The enumeration is drained only to run every step. The kernel's ground array is then
            // read after it finishes.
            foreach (GeographyProgress061 _ in geography.Build(8192)) { }
            int water = 0;
            foreach (int ground in geography.ground)
                if (ground == (int)Ground.Water) water++;
            int percent = Mathf.RoundToInt(water * 100f / count);
            // The whole cache is dropped once it reaches 128 entries, so its size stays bounded.
            if (waterCache.Count >= 128) waterCache.Clear();
            waterCache[key] = percent;
            return percent;
        }

        /// <summary>
        /// A blocking wrapper that runs every step of the incremental build at once.
        /// </summary>
        public static WorldState Build(PlanetSetup p, bool star)
        {
            var progress = new PlanetBuildProgress();
            var enumerator = BuildIncremental(p, star, progress);
            while (enumerator.MoveNext()) { }
            return progress.Result;
        }

        /// <summary>
        /// Because this is an iterator, the argument checks run only on the first MoveNext.
        /// Progress runs from 0.02 to 0.37 for terrain, 0.37 to 0.70 for geography, 0.70 to 0.85
        /// for resources, and 0.85 to 1 for inhabitants. The caller must keep advancing until
        /// MoveNext returns false before Result is set.
        /// </summary>
        public static IEnumerator BuildIncremental(PlanetSetup p, bool star,
            PlanetBuildProgress progress, int tileBatch = 2048)
        {
            if (p == null) throw new ArgumentNullException(nameof(p));
            if (progress == null) throw new ArgumentNullException(nameof(progress));
            if (!PlanetSetup.ValidMapSize(p.GridSize)) throw new ArgumentException("Map dimensions exceed the indexed grid representation.");
            tileBatch = Mathf.Clamp(tileBatch, 1, 8192);
            progress.Result = null;
            progress.Report("Allocating the map", 0f, true);
            yield return null;
            // Planet values are clamped before the world copies them. planetConditions refers to
            // this same setup object.
            p.ValidateDynamics();
            p.NormalizePopulation();
            var w = new WorldState { mapSize = p.GridSize, seed = p.seed, title = p.name, hasStar = star,
                planetConditions = p, configuredPlanet = true };
            w.SetupProbability(p.probability);
            w.InitializeSurface();
            var land = new List<int>();
            int total = w.tiles.Length;
            int completed = 0;
            progress.Report("Shaping terrain", 0.02f, true);
            yield return null;
            for (int z = 0; z < p.GridSize; z++)
                for (int x = 0; x < p.GridSize; x++)
                {
                    int id = w.GridId(x, z);
                    Ground g = Sample(p, x, z, out int h);
                    w.tiles[id] = WorldState.MakeTile(g);
                    w.tiles[id].elevation = h;
                    if (w.Land(id)) land.Add(id);
                    // Yields once every tileBatch tiles. For example, 2048 gives about 782 pauses
                    // on a 40000-tile map... no: 20 pauses on a 200×200 map.
                    if (++completed % tileBatch == 0)
                    {
                        progress.Report("Shaping terrain", 0.02f + 0.35f * completed / total);
                        yield return null;
                    }
                }
            progress.Report("Building climate and drainage basins", 0.37f, true);
            yield return null;
            foreach (var geographyProgress in w.GenerateGeography061(Resolve(p), tileBatch))
            {
                progress.Report(geographyProgress.stage, 0.37f + geographyProgress.fraction * 0.33f);
                yield return null;
            }
            // The terrain-pass land list is discarded and rebuilt from tiles as they stand after
            // geography. Only the second list reaches PrepareLivingRegions.
            land.Clear();
            progress.Report("Placing loose resources and minerals", 0.7f, true);
            yield return null;
            for (int id = 0; id < total; id++)
            {
                w.ScatterLoose(id);
                w.ApplyPlanetMinerals(id);
                if (w.Land(id)) land.Add(id);
                if ((id + 1) % tileBatch == 0)
                {
                    progress.Report("Placing loose resources and minerals", 0.7f + 0.15f * (id + 1) / total);
                    yield return null;
                }
            }
            w.revision++;
            w.Log("A new world is ready.");
            // A planet with no land tiles skips inhabitants, societies and wildlife entirely.
            if (land.Count > 0)
            {
                progress.Report("Creating inhabitants and historical settlements", 0.85f, true);
                yield return null;
                w.PrepareLivingRegions(p, land);
                progress.Report("Setting up people and societies", 0.94f, true);
                yield return null;
                w.ApplySocietyStart();
                progress.Report("Settling wildlife into habitats", 0.98f, true);
                yield return null;
                w.RehomeStartingWildlife();
            }
            progress.Result = w;
            progress.Report("World ready", 1f);
        }
    }
}
