/*
 * Finds and describes the people and animals of the world. FindLivingPerson looks ids up in an
 * index that is rebuilt when life changes its size or last entry, or when
 * InvalidateLifeSpatialIndex drops it; Living is the same lookup under the name the space code
 * uses. InspectPerson also finds the archived dead in ancestry. Spawn adds one grown creature on
 * a cell with the next id. Trait folds the person's traits and perk and those of its design into
 * a multiplier the way LifeDesign.Effect does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        [NonSerialized] private Dictionary<int, Person> lifeIndex;
        [NonSerialized] private int lifeIndexCount = -1, lifeIndexLast;
        /// <summary>Living people by 8×8-cell block, rebuilt when time or the head count moves.</summary>
        [NonSerialized] private List<Person>[] lifeBlocks;
        [NonSerialized] private float lifeBlocksTime;
        [NonSerialized] private int lifeBlocksCount;
        static readonly string[] NameSyllables = { "ka", "lo", "mi", "ra", "te", "su", "na", "vi", "do", "el", "an", "ro", "sa", "ben", "tor", "li" };

        public Person FindLivingPerson(int id)
        {
            if (id <= 0 || life == null) return null;
            int last = life.Count > 0 && life[life.Count - 1] != null ? life[life.Count - 1].id : 0;
            if (lifeIndex == null || lifeIndexCount != life.Count || lifeIndexLast != last)
            {
                lifeIndex = new Dictionary<int, Person>();
                foreach (Person p in life) if (p != null) lifeIndex[p.id] = p;
                lifeIndexCount = life.Count; lifeIndexLast = last;
            }
            Person found;
            return lifeIndex.TryGetValue(id, out found) && found.id == id && found.hp > 0 ? found : null;
        }
        public Person Living(int id) => FindLivingPerson(id);
        public bool IsLiving(int id) => FindLivingPerson(id) != null;

        /// <summary>
        /// Living first, then anyone still in life (the index FindLivingPerson keeps holds the dead
        /// too), then the archived dead.
        /// </summary>
        public Person InspectPerson(int id)
        {
            Person p = FindLivingPerson(id);
            if (p != null || id <= 0) return p;
            if (lifeIndex.TryGetValue(id, out p)) return p;
            AncestorRecord a = ancestry?.Find(x => x != null && x.person != null && x.person.id == id);
            return a?.person;
        }

        public List<Person> ChildrenOf(int id)
        {
            var children = new List<Person>();
            if (id <= 0) return children;
            foreach (Person p in life) if (p != null && (p.parent == id || p.otherParent == id)) children.Add(p);
            if (ancestry != null) foreach (AncestorRecord a in ancestry) if (a?.person != null && (a.person.parent == id || a.person.otherParent == id)) children.Add(a.person);
            return children;
        }

        public void QueryLifeBounds(float minX, float minZ, float maxX, float maxZ, List<Person> results)
        {
            results.Clear();
            int side = (GridSize + 7) / 8;
            if (lifeBlocks == null || lifeBlocksTime != time || lifeBlocksCount != life.Count)
            {
                lifeBlocks = new List<Person>[side * side]; lifeBlocksTime = time; lifeBlocksCount = life.Count;
                foreach (Person p in life)
                    if (p != null && p.hp > 0) { int b = LifeBlock(p.x, side) + LifeBlock(p.z, side) * side; (lifeBlocks[b] ?? (lifeBlocks[b] = new List<Person>())).Add(p); }
            }
            for (int bz = LifeBlock(minZ, side); bz <= LifeBlock(maxZ, side); bz++)
                for (int bx = LifeBlock(minX, side); bx <= LifeBlock(maxX, side); bx++)
                {
                    List<Person> block = lifeBlocks[bx + bz * side];
                    if (block != null) foreach (Person p in block) if (p.hp > 0 && p.x >= minX && p.x <= maxX && p.z >= minZ && p.z <= maxZ) results.Add(p);
                }
        }
        static int LifeBlock(float v, int side) => Mathf.Clamp(Mathf.FloorToInt((v + .5f) / 8f), 0, side - 1);

        public string PersonName(int personId)
        {
            if (personId < 0) return "None";
            return InspectPerson(personId)?.name ?? "Unknown";
        }

        public float AdultAge(Person p)
        {
            if (p.species == Species.Human) return 18;
            return Profile(p).maturity * Trait(p, "Maturity");
        }
        public bool IsInfant(Person p) => p.species == Species.Human && p.age < 2;

        public string InspectLifeStage(Person p)
        {
            float adult = AdultAge(p);
            if (p.species == Species.Human) return IsInfant(p) ? "Infant" : p.age < 12 ? "Child" : p.age < adult ? "Youth" : p.age < 60 ? "Adult" : "Elder";
            return p.age < adult ? "Young" : p.age > Profile(p).lifespan * .8f ? "Old" : "Adult";
        }
        public string AnimalLifeStage(Person p)
        {
            float adult = AdultAge(p);
            string breeding = p.pregnancy > 0 ? "expecting young" : p.nursing > 0 ? "nursing young" : p.age >= adult ? "able to breed" : "not yet breeding";
            return InspectLifeStage(p) + " · " + p.age.ToString("0.0") + " years · mature at " + adult.ToString("0.0") + "\n" + char.ToUpperInvariant(breeding[0]) + breeding.Substring(1);
        }

        public bool HasTrait(Person p, int id) => p.traits != null && p.traits.Contains(id);
        /// <summary>
        /// Same exclusions as LifeDesign.Normalize: Colossus removes Giant and Tiny, and Giant and
        /// Tiny remove each other.
        /// </summary>
        public void SetPersonalTrait(Person p, int traitId, bool present)
        {
            if (traitId < 0 || traitId >= Traits.Length) return;
            if (p.traits == null) p.traits = new List<int>();
            if (!present) { p.traits.RemoveAll(i => i == traitId); return; }
            if (!p.traits.Contains(traitId)) p.traits.Add(traitId);
            if (p.traits.Contains(72)) p.traits.RemoveAll(i => i == 16 || i == 17);
            else if (traitId == 16 || traitId == 17) p.traits.RemoveAll(i => i == 33 - traitId);
        }
        /// <summary>
        /// 1 plus the modifiers for the stat from the person's traits and perk and its design's
        /// traits and perk, clamped to 0.25–3.
        /// </summary>
        public float Trait(Person p, string stat)
        {
            float n = 0;
            if (p.traits != null) foreach (int i in p.traits) if (i >= 0 && i < Traits.Length && Traits[i].stat == stat) n += Traits[i].modifier;
            if (p.perk >= 0 && p.perk < PersonalPerks.Length && PersonalPerks[p.perk].stat == stat) n += PersonalPerks[p.perk].modifier;
            LifeDesign d = Design(p);
            return Mathf.Clamp(1 + n + (d != null ? d.Effect(stat) - 1 : 0), .25f, 3);
        }

        public static string CareerFamily(Person p) => (CareerCatalog.ForAction(p.action) ?? CareerCatalog.ForAction(p.workAction))?.family ?? "";
        public string CurrentJob(Person p)
        {
            CareerDefinition c = CareerCatalog.ForAction(p.action) ?? CareerCatalog.ForAction(p.workAction);
            Hut h = p.employmentBuilding >= 0 ? HomeById(p.employmentBuilding) : null;
            string place = h == null ? "" : string.IsNullOrEmpty(h.name) ? BuildingName((Tool)h.catalogTool) : h.name;
            if (c != null) return c.title + (h != null ? " at " + place : "");
            if (h != null) return "Works at " + place;
            return p.home >= 0 ? "Household work" : "Unemployed";
        }
        public static float ItemCount(Person p, Supply s) => p.Supply(s);
        public bool CanDevelopClothing(Person p) => p.species == Species.Human && rules.invention && Heritage(p.garment) != null;
        public float ToolReach(int axeShape) => .8f + Math.Abs(axeShape) % 6 * .1f;

        /// <summary>
        /// A grown creature of the species on the cell, with the next id; null off the grid or at
        /// the life limit.
        /// </summary>
        public Person Spawn(Species s, int cell, int designId = 0)
        {
            if (!GridValid(cell) || life.Count >= LifeLimit) return null;
            int id = nextId++;
            float h = GeographyKernel061.Hash(id, cell, seed);
            var p = new Person { id = id, species = s, designId = designId, x = GridX(cell), z = GridZ(cell), female = h < .5f, heading = h * 360 };
            LifeDesign d = Design(designId);
            p.intelligence = d != null ? d.intelligence : AnimalIntelligence(s);
            if (s == Species.Human) { p.mind = new MindState(); p.humanIntent = new HumanIntent(); p.garment = 14 + id % 4; }
            p.age = AdultAge(p) + h * (s == Species.Human ? 22 : Mathf.Max(1, Profile(p).lifespan * .3f));
            p.name = GeneratedName(p);
            life.Add(p);
            return p;
        }
        /// <summary>
        /// Humans get two or three syllables from their id and the seed; animals the species name.
        /// </summary>
        string GeneratedName(Person p)
        {
            if (p.species != Species.Human) return SpeciesName(p);
            var rng = new System.Random(seed * 31 + p.id);
            string name = "";
            for (int i = 2 + rng.Next(2); i > 0; i--) name += NameSyllables[rng.Next(NameSyllables.Length)];
            return char.ToUpperInvariant(name[0]) + name.Substring(1);
        }
    }
}
