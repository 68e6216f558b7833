/*
 * Holds plain data and rule types that the simulation stores and serializes, plus a few standalone
 * rule helpers. LabelBox062 and NameLayoutRules062 decide which resident name labels get drawn in
 * each layout pass. A box must fit inside the screen margins and clear every box accepted earlier
 * in the pass, so callers must Clear before each pass and offer the labels they most want kept
 * first. ProbabilitySettings builds a seeded list of fifteen element names and stats, and its
 * accessors regenerate that list on demand. ResilienceRules061 validates every money, goods and
 * hazard input before it changes any state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DorteRel.Reborn;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Screen rectangle whose x and y are the corner that width and height extend from, since both
    /// Overlaps and Inside add the size to that corner.
    /// </summary>
    public struct LabelBox062
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public LabelBox062(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Boxes count as separate only when at least gap units lie between them on one axis. For
        /// example, with x=0, width 10 and the other box at x=14, 10+5=15 is greater than 14, so
        /// the x ranges still clash despite the 4-unit space, and the boxes overlap if their y
        /// ranges clash too.
        /// </summary>
        public bool Overlaps(LabelBox062 other, float gap = 5f)
        {
            return x < other.x + other.width + gap && x + width + gap > other.x &&
                   y < other.y + other.height + gap && y + height + gap > other.y;
        }

        /// <summary>
        /// The width and height parameters are the screen size and shadow the fields, which is why
        /// the box's own size needs this. The horizontal margin is fixed at 8 on each side, and
        /// bottom and top are the vertical margins. On a screen 800 wide, a box 100 wide fits only
        /// for x from 8 to 692.
        /// </summary>
        public bool Inside(float width, float height, float bottom, float top)
        {
            return x >= 8f && x + this.width <= width - 8f && y >= bottom && y + this.height <= height - top;
        }
    }

    /// <summary>
    /// Greedy placement: an accepted box is never removed during a pass, so any later box that
    /// conflicts with it loses.
    /// </summary>
    public sealed class NameLayoutRules062
    {
        /// <summary>
        /// Scanned linearly on every Place, so each placement costs one overlap test per box
        /// already accepted.
        /// </summary>
        readonly List<LabelBox062> accepted = new List<LabelBox062>();

        public int Count => accepted.Count;
        /// <summary>
        /// Counts refusals of every kind since the last Clear: off-screen, overlapping or over the
        /// cap.
        /// </summary>
        public int Rejected { get; private set; }

        /// <summary>
        /// Must run at the start of each pass, or the previous pass's boxes keep blocking new ones
        /// and the cap stays reached.
        /// </summary>
        public void Clear()
        {
            accepted.Clear();
            Rejected = 0;
        }

        /// <summary>
        /// Checks run in a fixed order: screen bounds, then overlap with every accepted box, then
        /// the cap. Priority only bypasses the cap, so a priority box still fails if it is
        /// off-screen or touches an earlier box.
        /// </summary>
        public bool Place(LabelBox062 box, float screenWidth, float screenHeight, float bottom, float top, bool priority)
        {
            if (!box.Inside(screenWidth, screenHeight, bottom, top))
            {
                Rejected++;
                return false;
            }
            foreach (LabelBox062 placed in accepted)
            {
                if (box.Overlaps(placed, 5f))
                {
                    Rejected++;
                    return false;
                }
            }
            // The count includes priority boxes. Once 18 boxes of any kind are accepted, a
            // non-priority box is refused even if it fits and clears all the others.
            if (!priority && accepted.Count >= 18)
            {
                Rejected++;
                return false;
            }
            accepted.Add(box);
            return true;
        }

        /// <summary>
        /// Off hides every label, even the selected resident's. Otherwise a selected resident
        /// always qualifies, Hover also admits the hovered resident, Nearby also admits nearby
        /// ones, and any other mode admits only the selected one.
        /// </summary>
        public static bool Candidate(ResidentNameMode062 mode, bool selected, bool hovered, bool nearby)
        {
            return mode != ResidentNameMode062.Off &&
                   (selected || (mode == ResidentNameMode062.Hover && hovered) || (mode == ResidentNameMode062.Nearby && nearby));
        }
    }

    /// <summary>
    /// One generated element. GenerateElements gives strength and reactivity values in the range
    /// 0.55 up to but not including 1.75.
    /// </summary>
    [Serializable]
    public class UniverseElement
    {
        public string name;
        public string role;
        public float strength;
        public float reactivity;
    }

    [Serializable]
    public class ProbabilitySettings
    {
        public bool enabled;
        public bool randomElements;
        public bool proceduralAnimals;
        public bool proceduralHumans;
        public bool proceduralCraft;
        public bool evolution;
        public bool proceduralCalendars;
        public bool proceduralEconomy;
        /// <summary>
        /// GenerateElements seeds System.Random from this, so the same seed always gives the same
        /// names and stats. Changing the seed does not regenerate an existing list, because Ensure
        /// checks only the list's length.
        /// </summary>
        public int seed = 125;
        public List<UniverseElement> elements = new List<UniverseElement>();
        /// <summary>
        /// In ElementName's fallback, indices below 7 read PlanetSetup.GasNames, and the rest read
        /// MineralNames at the index minus 7.
        /// </summary>
        public const int GasCount = 7;

        /// <summary>
        /// Also requires enabled, so all seven feature flags without enabled still reads false.
        /// </summary>
        public bool AllProcedural =>
            enabled && randomElements && proceduralAnimals && proceduralHumans &&
            proceduralCraft && evolution && proceduralCalendars && proceduralEconomy;

        /// <summary>
        /// Sets enabled to true even when turning everything off, so afterwards AllProcedural
        /// depends only on the other flags. Ensure runs last so that switching on fills elements at
        /// once; switching off leaves the existing list in place.
        /// </summary>
        public void SetAllProcedural(bool on)
        {
            enabled = true;
            proceduralAnimals = proceduralHumans = proceduralCraft = evolution =
                proceduralCalendars = proceduralEconomy = on;
            randomElements = on;
            Ensure();
        }

        /// <summary>
        /// For each of the 15 roles, draws a start and an end syllable and redraws until the name
        /// is new. With 12×8=96 possible names, a free one always exists. The draw order (name
        /// syllables, then strength, then reactivity, per role) fixes the output for a seed, so
        /// reordering these calls changes every seed's elements.
        /// </summary>
        public void GenerateElements()
        {
            elements = new List<UniverseElement>();
            var r = new System.Random(seed);
            string[] starts = { "Ael", "Vyr", "Kor", "Nex", "Sol", "Zin", "Thal", "Or", "Myr", "Esh", "Dra", "Kel" };
            string[] ends = { "ium", "on", "ite", "ene", "ar", "yx", "el", "os" };
            string[] roles = {
                "Respiration", "Atmospheric buffer", "Waste gas", "Inert gas", "Light gas",
                "Buoyant inert gas", "Fuel gas", "Life chemistry", "Rock former", "Clay former",
                "Structural metal", "Mineral nutrient", "Light alloy", "Conductive metal", "Mixed trace materials"
            };
            // HashSet.Add returns false for a name already used, which drives the redraw loop.
            var seen = new HashSet<string>();
            for (int i = 0; i < roles.Length; i++)
            {
                string name;
                do name = (starts[r.Next(starts.Length)]) + ends[r.Next(ends.Length)];
                while (!seen.Add(name));
                elements.Add(new UniverseElement
                {
                    name = name,
                    role = roles[i],
                    strength = 0.55f + (float)r.NextDouble() * 1.2f,
                    reactivity = 0.55f + (float)r.NextDouble() * 1.2f
                });
            }
        }

        /// <summary>
        /// Regenerates only when random elements are on and the list is missing or not exactly 15
        /// long, matching the role count. A loaded list of 15 is kept as it is.
        /// </summary>
        public void Ensure()
        {
            if (randomElements && (elements == null || elements.Count != 15)) GenerateElements();
        }

        /// <summary>
        /// With random elements on, indices 0 to 14 give "name (role)". Otherwise it falls back to
        /// the fixed tables: index 3 reads GasNames[3] and index 9 reads MineralNames[2]. The
        /// fallback does no range check of its own, and a negative index takes the gas branch.
        /// </summary>
        public string ElementName(int i)
        {
            Ensure();
            return randomElements && i >= 0 && i < elements.Count
                ? elements[i].name + " (" + elements[i].role + ")"
                : (i < GasCount ? PlanetSetup.GasNames[i] : PlanetSetup.MineralNames[i - GasCount]);
        }

        /// <summary>
        /// Returns 1 when random elements are off or the index is out of range, which leaves any
        /// value multiplied by it unchanged. Reactivity follows the same rule.
        /// </summary>
        public float Strength(int i)
        {
            Ensure();
            return randomElements && i >= 0 && i < elements.Count ? elements[i].strength : 1f;
        }

        public float Reactivity(int i)
        {
            Ensure();
            return randomElements && i >= 0 && i < elements.Count ? elements[i].reactivity : 1f;
        }
    }

    [Serializable]
    public class CultureGenome
    {
        public float participation;
        public float centralization;
        public float tradition;
        public float sharing;
        public float openness;
        public float innovation;
        public float clock;
        public float tenure;
        public int transitions;

        /// <summary>
        /// Rules are checked from top to bottom and the first match wins, so later ones only see
        /// what earlier ones let through. Centralization .8, participation .2 and tradition .5
        /// gives Dictatorship. Participation .7 with centralization .4 gives Participatory
        /// democracy. Every comparison is strict, so centralization of exactly .75 is not high.
        /// </summary>
        public string Government
        {
            get
            {
                if (centralization > .75f && participation < .3f)
                    return tradition > .65f ? "Hereditary autocracy" : "Dictatorship";
                if (participation > .65f) return centralization > .5f ? "Representative democracy" : "Participatory democracy";
                if (centralization < .28f) return "Decentralized communes";
                if (tradition > .65f) return "Traditional council";
                if (participation < .4f) return "Oligarchy";
                return "Mixed council";
            }
        }

        /// <summary>
        /// Each trait splits at .35 and .65 into three words, and a value of exactly .35 or .65
        /// falls into the middle word. The parts are joined after Government with spaced middle
        /// dots.
        /// </summary>
        public string Summary =>
            Government + " · " + (sharing > .65f ? "Communal" : sharing < .35f ? "Individualist" : "Mixed economy") +
            " · " + (openness > .65f ? "Open" : openness < .35f ? "Insular" : "Selective") +
            " · " + (innovation > .65f ? "Experimental" : innovation < .35f ? "Conservative" : "Adaptive");
    }

    [Serializable]
    public class ThemeDistrict
    {
        public int center, village, half, buildings;
        public string name, layout;
        /// <summary>
        /// Each starts at -1, outside the range of any valid list index.
        /// </summary>
        public int station = -1, railStop = -1, airport = -1;
        /// <summary>
        /// Not saved with the district, while streets is saved. After loading, the set has to be
        /// refilled from streets before any lookup relies on it.
        /// </summary>
        [NonSerialized] public HashSet<int> streetIndex = new HashSet<int>();
        public List<int> streets = new List<int>();
    }

    public readonly struct ReproductiveProfile
    {
        public readonly float days, layDays, recoveryDays, maturity, dependentDays, fertilityEnd;
        public readonly int minYoung, maxYoung;
        public readonly bool estimated;
        /// <summary>
        /// Decided only by a positive lay time, so a profile with layDays 0 does not count as
        /// laying eggs.
        /// </summary>
        public bool EggLayer => layDays > 0;

        /// <summary>
        /// The short parameter names map in order to layDays, recoveryDays, fertilityEnd, minYoung
        /// and maxYoung. Nothing is validated, so min greater than max is stored as given.
        /// </summary>
        public ReproductiveProfile(float days, float lay, float recovery, float maturity,
            float dependent, float end, int min, int max, bool estimated = false)
        {
            this.days = days;
            layDays = lay;
            recoveryDays = recovery;
            this.maturity = maturity;
            dependentDays = dependent;
            fertilityEnd = end;
            minYoung = min;
            maxYoung = max;
            this.estimated = estimated;
        }
    }

    [Serializable]
    public class EggNest
    {
        public int id;
        public int cell;
        public int mother;
        public int father;
        public int designId;
        public int eggs;
        public Species species;
        public string motherName;
        public string fatherName;
        public float remaining;
        public float total;
        /// <summary>
        /// Starts at -1, outside the range of any valid index.
        /// </summary>
        public int tameOwner = -1;
    }

    public sealed class ResearchRequirement059
    {
        public readonly string knowledge;
        public readonly ResearchSite059 site;
        /// <summary>
        /// Holds the params array itself, not a copy, so later changes to an array the caller
        /// passed in show through here.
        /// </summary>
        public readonly EconomicAmount[] inputs;
        public ResearchRequirement059(string knowledge, ResearchSite059 site, params EconomicAmount[] inputs)
        {
            this.knowledge = knowledge;
            this.site = site;
            this.inputs = inputs;
        }
    }

    public static class ResearchRequirements059
    {
        static EconomicAmount A(MarketGood good, float amount)
        {
            return new EconomicAmount(good, amount);
        }

        /// <summary>
        /// Builds "knowledge; site; amount good; ..." with one entry per input. PoweredLab becomes
        /// "powered laboratory", and other sites use their ToString in lower case. Amounts keep at
        /// most two decimals, so .5 prints as 0.5 and 2 as 2, with the decimal separator taken from
        /// the current culture.
        /// </summary>
        public static string Describe(ResearchRequirement059 r)
        {
            StringBuilder sb = new StringBuilder(r.knowledge);
            sb.Append("; ").Append(r.site == ResearchSite059.PoweredLab ? "powered laboratory" : r.site.ToString().ToLowerInvariant());
            foreach (EconomicAmount input in r.inputs) sb.Append("; ").Append(input.amount.ToString("0.##")).Append(' ').Append(input.good);
            return sb.ToString();
        }

        /// <summary>
        /// Several rows share the same knowledge text but differ in site and inputs, as the two
        /// "Steam engines" rows do, so the text alone does not identify a row.
        /// </summary>
        public static readonly ResearchRequirement059[] Modern = new ResearchRequirement059[]
        {
            new ResearchRequirement059("Iron tools and recorded market experience", ResearchSite059.Home, A(MarketGood.Fibre, 1), A(MarketGood.Sticks, 1)),
            new ResearchRequirement059("Scientific method", ResearchSite059.Home, A(MarketGood.Stone, 2), A(MarketGood.Timber, .5f)),
            new ResearchRequirement059("Scientific method and iron tools", ResearchSite059.Workshop, A(MarketGood.Iron, 1), A(MarketGood.Charcoal, 1)),
            new ResearchRequirement059("Steelmaking", ResearchSite059.Workshop, A(MarketGood.Steel, 1), A(MarketGood.Water, 1), A(MarketGood.Timber, 1)),
            new ResearchRequirement059("Steam engines", ResearchSite059.Workshop, A(MarketGood.Steel, 1), A(MarketGood.Components, 1)),
            new ResearchRequirement059("Steam engines", ResearchSite059.Lab, A(MarketGood.Copper, 1), A(MarketGood.Iron, .5f)),
            new ResearchRequirement059("Steelmaking and steam engines", ResearchSite059.Lab, A(MarketGood.Steel, 1), A(MarketGood.Biofuel, .5f)),
            new ResearchRequirement059("Combustion engines and road engineering", ResearchSite059.Workshop, A(MarketGood.Steel, 2), A(MarketGood.Components, 1)),
            new ResearchRequirement059("Motor cars", ResearchSite059.Workshop, A(MarketGood.Textiles, 1), A(MarketGood.Steel, 1), A(MarketGood.Paper, .5f)),
            new ResearchRequirement059("Combustion engines", ResearchSite059.Lab, A(MarketGood.Steel, 1), A(MarketGood.Textiles, 1), A(MarketGood.Biofuel, 1)),
            new ResearchRequirement059("Electric power", ResearchSite059.PoweredLab, A(MarketGood.Copper, 1), A(MarketGood.Components, 1), A(MarketGood.Glass, .5f)),
            new ResearchRequirement059("Electronics", ResearchSite059.PoweredLab, A(MarketGood.Electronics, 1), A(MarketGood.Paper, .5f)),
            new ResearchRequirement059("Scientific method and electric power", ResearchSite059.PoweredLab, A(MarketGood.Medicine, 1), A(MarketGood.Fibre, 1), A(MarketGood.Water, 1))
        };

        /// <summary>
        /// 24 rows in six blocks of four, separated by blank lines, and each block keeps the same
        /// site family apart from its PoweredLab or Workshop rows.
        /// </summary>
        public static readonly ResearchRequirement059[] Sectors = new ResearchRequirement059[]
        {
            new ResearchRequirement059("Cultivation and three successful harvests", ResearchSite059.Farm, A(MarketGood.Seeds, 1), A(MarketGood.Food, .5f)),
            new ResearchRequirement059("Crop rotation, a container and water experience", ResearchSite059.Farm, A(MarketGood.Water, 2), A(MarketGood.Clay, 1)),
            new ResearchRequirement059("Managed irrigation and steam engines", ResearchSite059.Farm, A(MarketGood.Tools, .5f), A(MarketGood.Biofuel, .5f)),
            new ResearchRequirement059("Farm mechanization and computing", ResearchSite059.PoweredLab, A(MarketGood.Electronics, .5f), A(MarketGood.Seeds, 1)),

            new ResearchRequirement059("Pottery and workshop practice", ResearchSite059.Workshop, A(MarketGood.Clay, 1), A(MarketGood.Timber, 1)),
            new ResearchRequirement059("Workshop standards and iron tools", ResearchSite059.Workshop, A(MarketGood.Iron, 1), A(MarketGood.Charcoal, 1)),
            new ResearchRequirement059("Advanced forging and steam engines", ResearchSite059.Workshop, A(MarketGood.Components, 1), A(MarketGood.Steel, .5f)),
            new ResearchRequirement059("Assembly production and computing", ResearchSite059.PoweredLab, A(MarketGood.Electronics, 1), A(MarketGood.Tools, .5f)),

            new ResearchRequirement059("Wheeled-carriage practice", ResearchSite059.Transport, A(MarketGood.Textiles, 1), A(MarketGood.Timber, 1)),
            new ResearchRequirement059("Harness practice and steelmaking", ResearchSite059.Workshop, A(MarketGood.Steel, 1), A(MarketGood.Tools, .25f)),
            new ResearchRequirement059("Bicycle engineering, engines and public buses", ResearchSite059.Transport, A(MarketGood.Biofuel, 1), A(MarketGood.Paper, 1)),
            new ResearchRequirement059("Freight systems, aviation and computing", ResearchSite059.PoweredLab, A(MarketGood.Electronics, 1), A(MarketGood.Steel, 1), A(MarketGood.Biofuel, 1)),

            new ResearchRequirement059("A real garrison and carried spear", ResearchSite059.Military, A(MarketGood.Food, 1), A(MarketGood.Timber, .5f)),
            new ResearchRequirement059("Organized drill and iron tools", ResearchSite059.Military, A(MarketGood.Iron, 1), A(MarketGood.Textiles, .5f)),
            new ResearchRequirement059("Iron-age tactics and steam engines", ResearchSite059.Military, A(MarketGood.Charcoal, 1), A(MarketGood.Paper, .5f)),
            new ResearchRequirement059("Military logistics, engines and electronics", ResearchSite059.Military, A(MarketGood.Steel, 1), A(MarketGood.Components, 1)),

            new ResearchRequirement059("Bandage-making experience", ResearchSite059.Clinic, A(MarketGood.Fibre, 1), A(MarketGood.Water, 1)),
            new ResearchRequirement059("First aid and scientific method", ResearchSite059.Clinic, A(MarketGood.Water, 2), A(MarketGood.Clay, .5f)),
            new ResearchRequirement059("Sanitation and modern medicine", ResearchSite059.Clinic, A(MarketGood.Medicine, 1), A(MarketGood.Paper, .5f)),
            new ResearchRequirement059("Clinical medicine and computing", ResearchSite059.PoweredLab, A(MarketGood.Electronics, .5f), A(MarketGood.Medicine, 1)),

            new ResearchRequirement059("Recorded trade and administration practice", ResearchSite059.Civic, A(MarketGood.Paper, 1), A(MarketGood.Fibre, .5f)),
            new ResearchRequirement059("Local administration and road engineering", ResearchSite059.Civic, A(MarketGood.Paper, 1), A(MarketGood.Stone, 1)),
            new ResearchRequirement059("City planning and electric power", ResearchSite059.Civic, A(MarketGood.Copper, .5f), A(MarketGood.Water, 1), A(MarketGood.Paper, .5f)),
            new ResearchRequirement059("Public services and computing", ResearchSite059.PoweredLab, A(MarketGood.Electronics, .5f), A(MarketGood.Paper, 1))
        };
    }

    [Serializable]
    public class ResearchRecord
    {
        public int topic;
        public float day;
        public string inventor;
        public bool imported;
    }

    public sealed class ResearchTopic
    {
        public string name;
        public string branch, requirements;
        public int type, index, iq;

        /// <summary>
        /// The single-letter parameters map in order to name, branch, requirements, type, index and
        /// iq.
        /// </summary>
        public ResearchTopic(string n, string b, string r, int t, int i, int q)
        {
            name = n;
            branch = b;
            requirements = r;
            type = t;
            index = i;
            iq = q;
        }
    }

    [Serializable]
    public sealed class RebuildSite061
    {
        public int id, originalHome, cell, tool, heritage, level;
        public string name;
        public float createdAt, timber, stone;
        public int village = -1;
        /// <summary>
        /// 1 is the smallest footprint that RebuildTimber and RebuildStone use without raising it.
        /// </summary>
        public int footprint = 1;
        public List<int> residents = new List<int>();
    }

    public static class ResilienceRules061
    {
        /// <summary>
        /// Rejects NaN and both infinities, which would otherwise pass the sign comparisons used
        /// below.
        /// </summary>
        public static bool Finite(float n) { return !float.IsNaN(n) && !float.IsInfinity(n); }
        /// <summary>
        /// The footprint is clamped to 1 to 32, then halved with integer division. Footprint 1
        /// gives 2+0=2, footprint 10 gives 7, and footprint 100 is clamped to 32 and gives 18.
        /// </summary>
        public static int RebuildTimber(int footprint) { return 2 + Math.Min(32, Math.Max(1, footprint)) / 2; }
        /// <summary>
        /// Same clamp, divided by four instead. Footprint 1 gives 1, footprint 10 gives 3, and 32
        /// or more gives 9.
        /// </summary>
        public static int RebuildStone(int footprint) { return 1 + Math.Min(32, Math.Max(1, footprint)) / 4; }

        /// <summary>
        /// All or nothing: it returns false and changes nothing unless every check passes. Price is
        /// the total for the whole amount. With payer 10, price 4, stock 5, amount 2, carried 1 and
        /// capacity 3, the check 1+2=3≤3 passes, giving payer 6, merchant plus 4, stock 3 and
        /// carried 3. A price of zero is allowed.
        /// </summary>
        public static bool Purchase(ref float payer, ref float merchant, ref float stock, ref float carried,
                                    float amount, float price, float capacity)
        {
            // The sums merchant+price and carried+amount are tested because two large finite
            // floats can add up to infinity, which would otherwise be written back.
            if (!Finite(payer) || !Finite(merchant) || !Finite(stock) || !Finite(carried) || !Finite(amount) || !Finite(price) || !Finite(capacity)
                || payer < 0 || merchant < 0 || stock < 0 || carried < 0 || amount <= 0 || price < 0
                || stock < amount || payer < price || carried + amount > capacity || !Finite(merchant + price) || !Finite(carried + amount))
                return false;
            // All four updates come after every check, so a false return never leaves a partial
            // transfer.
            payer -= price; merchant += price; stock -= amount; carried += amount;
            return true;
        }

        /// <summary>
        /// Moves only what the site still lacks, capped by what is carried. Carried 5, site 3 and
        /// required 6 moves 3, leaving carried 2 and site 6. A site already at or above required
        /// moves 0 because of the clamp, and invalid input returns 0 without touching either value.
        /// </summary>
        public static float Deposit(ref float carried, ref float site, float required)
        {
            if (!Finite(carried) || !Finite(site) || !Finite(required) || carried < 0 || site < 0 || required < 0) return 0;
            float m = Math.Min(carried, Math.Max(0, required - site));
            carried -= m; site += m;
            return m;
        }

        /// <summary>
        /// Strength depends only on kind, not on distance, anywhere inside the radius: kind 0 gives
        /// .9, kind 1 gives .7 and kind 2 gives 1. Distance is compared squared, so a point exactly
        /// on the edge still counts. Kind 0 has no effect above elevation 1, and remaining ≤ 0 or a
        /// kind outside 0 to 2 gives 0.
        /// </summary>
        public static float Hazard(float distanceSquared, float radius, float remaining, int kind, int elevation)
        {
            if (!Finite(distanceSquared) || !Finite(radius) || !Finite(remaining) || distanceSquared < 0 ||
                remaining <= 0 || radius <= 0 || kind < 0 || kind > 2 || distanceSquared > radius * radius ||
                (kind == 0 && elevation > 1)) return 0;
            return kind == 2 ? 1f : kind == 0 ? .9f : .7f;
        }
    }

    [Serializable]
    public sealed class SpeciesLibraryFile
    {
        /// <summary>
        /// Saved alongside the species list and starts at 1.
        /// </summary>
        public int format = 1;
        public List<LifeDesign> species = new List<LifeDesign>();
    }
}
