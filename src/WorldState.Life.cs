/*
 * Holds the catalogs of life: one fauna row per species (body basis, animal profile, colour, size
 * and feature word), the heritable traits and personal perks, the heritage designs of buildings,
 * furnishings and garments, and the starting-era presets. FaunaOf shows only the extended species
 * from Horse on; Profile reads the same rows for every species. Profile values are per second of
 * simulated time for speed (cells) and hunger, in years for maturity, lifespan and birth interval.
 * Trait ids come in pairs; 16 Giant, 17 Tiny, 18 Immortal, 19 Invulnerable, 20 Fireproof, 21
 * Regenerate, 72 Colossus, 73 Everfed, 74 Waterless and 75 Sleepless are the divine traits. The
 * player's species designs live in designs, at most 48 that are not generated; with evolution on,
 * a lineage's newborns take a varied next generation once its newest has lived 1,000 years.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        /// <summary>
        /// Counts only designs whose generated flag is false. Founder drafts and evolved
        /// generations are generated, so RegisterDesign adds them beyond this number.
        /// </summary>
        public const int DesignLimit = 48;
        /// <summary>
        /// Builds one catalog row from: the species, its body basis, the ten AnimalProfile values
        /// in constructor order (diet, speed, hunger, hunt, damage, maturity, lifespan, birth
        /// interval, meat, social), then colour, size scale and feature word.
        /// </summary>
        static FaunaEntry F(Species s, Species b, Diet d, float speed, float hunger, float hunt, float damage, float maturity, float life, float birth, float meat, bool social, int rgb, float size, string feature) =>
            new FaunaEntry(s, b, new AnimalProfile(d, speed, hunger, hunt, damage, maturity, life, birth, meat, social), rgb, size, feature);
        /// <summary>
        /// FaunaOf and Profile find a row by casting the Species to int, so the row order must
        /// match the Species values exactly. The first twelve rows are their own basis, with size 1
        /// and an empty feature word.
        /// </summary>
        static readonly FaunaEntry[] Fauna = {
            F(Species.Human, Species.Human, Diet.Omnivore, 1f, .5f, 60, 8, 18, 80, 3, 20, true, 0xC89A78, 1, ""),
            F(Species.Deer, Species.Deer, Diet.Herbivore, 1.4f, .6f, 0, 3, 2, 15, 1, 30, true, 0x9A6B3F, 1, ""),
            F(Species.Wolf, Species.Wolf, Diet.Carnivore, 1.5f, .7f, 45, 14, 2, 13, 1, 20, true, 0x7D7D7D, 1, ""),
            F(Species.Sheep, Species.Sheep, Diet.Herbivore, .9f, .5f, 0, 2, 1, 12, 1, 25, true, 0xE8E4D8, 1, ""),
            F(Species.Chicken, Species.Chicken, Diet.Omnivore, .7f, .4f, 0, 1, .5f, 8, .5f, 5, true, 0xF2EEE2, 1, ""),
            F(Species.Rabbit, Species.Rabbit, Diet.Herbivore, 1.3f, .5f, 0, 1, .5f, 9, .5f, 4, false, 0xA08C72, 1, ""),
            F(Species.Bear, Species.Bear, Diet.Omnivore, 1.1f, .8f, 55, 22, 4, 25, 2, 60, false, 0x5B4130, 1, ""),
            F(Species.Boar, Species.Boar, Diet.Omnivore, 1.1f, .6f, 0, 9, 2, 15, 1, 35, true, 0x5E4A3C, 1, ""),
            F(Species.Dinosaur, Species.Dinosaur, Diet.Carnivore, 1.3f, .9f, 45, 30, 6, 30, 2, 80, false, 0x6F7F4F, 1, ""),
            F(Species.Turtle, Species.Turtle, Diet.Herbivore, .3f, .2f, 0, 2, 8, 80, 2, 10, false, 0x5F7A45, 1, ""),
            F(Species.Fox, Species.Fox, Diet.Carnivore, 1.3f, .6f, 45, 7, 1, 10, 1, 8, false, 0xC4622D, 1, ""),
            F(Species.Cow, Species.Cow, Diet.Herbivore, .8f, .7f, 0, 5, 2, 20, 1, 60, true, 0x8B5A3C, 1, ""),
            F(Species.Horse, Species.Deer, Diet.Herbivore, 1.7f, .7f, 0, 5, 3, 28, 1, 50, true, 0x7A5230, 1.3f, "mane"),
            F(Species.Goat, Species.Sheep, Diet.Herbivore, 1f, .5f, 0, 3, 1, 15, 1, 20, true, 0xB8A98F, .9f, "horns"),
            F(Species.Elephant, Species.Cow, Diet.Herbivore, .9f, 1f, 0, 25, 12, 65, 4, 150, true, 0x8C8C8C, 2.2f, "trunk"),
            F(Species.Giraffe, Species.Deer, Diet.Herbivore, 1.2f, .8f, 0, 8, 4, 25, 2, 80, true, 0xD9A441, 1.6f, "neck"),
            F(Species.Zebra, Species.Deer, Diet.Herbivore, 1.6f, .6f, 0, 5, 3, 25, 1, 45, true, 0xEEEEEE, 1.2f, "stripes"),
            F(Species.Bison, Species.Cow, Diet.Herbivore, 1f, .8f, 0, 12, 3, 20, 1, 90, true, 0x5A3D26, 1.4f, "hump"),
            F(Species.Lion, Species.Wolf, Diet.Carnivore, 1.5f, .8f, 50, 24, 3, 15, 2, 50, true, 0xC8963E, 1.3f, "mane"),
            F(Species.Tiger, Species.Wolf, Diet.Carnivore, 1.5f, .8f, 50, 26, 3, 16, 2, 55, false, 0xE07B22, 1.35f, "stripes"),
            F(Species.Leopard, Species.Wolf, Diet.Carnivore, 1.6f, .7f, 45, 18, 2, 15, 2, 30, false, 0xD8A84E, 1.1f, "spots"),
            F(Species.Hyena, Species.Wolf, Diet.Carnivore, 1.4f, .7f, 40, 14, 2, 14, 1, 25, true, 0x9A8060, 1f, "spots"),
            F(Species.Mammoth, Species.Cow, Diet.Herbivore, .9f, 1f, 0, 28, 12, 60, 4, 160, true, 0x6B4A2E, 2.4f, "trunk"),
            F(Species.Smilodon, Species.Wolf, Diet.Carnivore, 1.4f, .8f, 50, 28, 3, 18, 2, 50, false, 0xB58A52, 1.3f, "fangs"),
            F(Species.Ostrich, Species.Chicken, Diet.Omnivore, 1.8f, .6f, 0, 6, 2, 40, 1, 30, true, 0x3A3A3A, 1.7f, "neck"),
            F(Species.Duck, Species.Chicken, Diet.Omnivore, .8f, .4f, 0, 1, 1, 8, 1, 4, true, 0x5C7A3A, .6f, "bill"),
            F(Species.Goose, Species.Chicken, Diet.Herbivore, .8f, .4f, 0, 2, 1, 15, 1, 6, true, 0xE8E8E0, .7f, "bill"),
            F(Species.Eagle, Species.Chicken, Diet.Carnivore, 1.8f, .5f, 45, 6, 3, 25, 1, 4, false, 0x5A3F28, .8f, "wings"),
            F(Species.Owl, Species.Chicken, Diet.Carnivore, 1.4f, .4f, 45, 3, 1, 15, 1, 2, false, 0x8A6D4B, .6f, "feathers"),
            F(Species.Raven, Species.Chicken, Diet.Omnivore, 1.5f, .4f, 0, 2, 2, 15, 1, 1, true, 0x222222, .55f, "wings"),
            F(Species.Parrot, Species.Chicken, Diet.Herbivore, 1.4f, .4f, 0, 1, 2, 40, 1, 1, true, 0x2DB34A, .5f, "feathers"),
            F(Species.Triceratops, Species.Dinosaur, Diet.Herbivore, .9f, 1f, 0, 24, 8, 40, 3, 140, true, 0x6E7A4A, 1.8f, "frill"),
            F(Species.Stegosaurus, Species.Dinosaur, Diet.Herbivore, .7f, .9f, 0, 20, 8, 40, 3, 130, true, 0x6B8A5A, 1.8f, "plates"),
            F(Species.Brachiosaurus, Species.Dinosaur, Diet.Herbivore, .7f, 1.2f, 0, 30, 15, 80, 4, 300, true, 0x7D8B6A, 3f, "neck"),
            F(Species.Velociraptor, Species.Dinosaur, Diet.Carnivore, 1.9f, .7f, 40, 12, 2, 15, 1, 10, true, 0x9C7A4A, .8f, "feathers"),
            F(Species.Allosaurus, Species.Dinosaur, Diet.Carnivore, 1.4f, .9f, 45, 30, 7, 30, 2, 110, false, 0x8A5A3A, 1.7f, "crest"),
            F(Species.Ankylosaurus, Species.Dinosaur, Diet.Herbivore, .6f, .9f, 0, 22, 8, 45, 3, 120, false, 0x6F6A4F, 1.6f, "club"),
            F(Species.Tyrannosaurus, Species.Dinosaur, Diet.Carnivore, 1.3f, 1.1f, 50, 40, 10, 30, 3, 180, false, 0x5E4B3A, 2.2f, "fangs"),
            F(Species.Archaeopteryx, Species.Dinosaur, Diet.Carnivore, 1.4f, .4f, 40, 2, 1, 10, 1, 2, false, 0x4A6A8A, .5f, "feathers"),
            F(Species.Rhinoceros, Species.Cow, Diet.Herbivore, 1.1f, .9f, 0, 24, 6, 40, 3, 120, false, 0x8E8A84, 1.6f, "horns"),
            F(Species.Hippopotamus, Species.Cow, Diet.Herbivore, .8f, 1f, 0, 26, 6, 40, 2, 130, true, 0x7A6A70, 1.7f, "fangs"),
            F(Species.Camel, Species.Cow, Diet.Herbivore, 1.1f, .5f, 0, 6, 4, 40, 2, 80, true, 0xC9A66B, 1.5f, "hump"),
            F(Species.Moose, Species.Deer, Diet.Herbivore, 1.3f, .8f, 0, 14, 2, 20, 1, 90, false, 0x4A3526, 1.6f, "horns"),
            F(Species.Antelope, Species.Deer, Diet.Herbivore, 1.8f, .6f, 0, 4, 1, 15, 1, 30, true, 0xC08A50, 1f, "horns"),
            F(Species.Cheetah, Species.Wolf, Diet.Carnivore, 2.1f, .8f, 45, 16, 2, 12, 2, 25, false, 0xE0B050, 1.1f, "spots"),
            F(Species.Jaguar, Species.Wolf, Diet.Carnivore, 1.5f, .8f, 45, 22, 3, 15, 2, 40, false, 0xC89040, 1.15f, "spots"),
            F(Species.RedPanda, Species.Fox, Diet.Herbivore, 1f, .4f, 0, 2, 1, 12, 1, 3, false, 0xB5532A, .6f, "stripes"),
            F(Species.Penguin, Species.Chicken, Diet.Carnivore, .6f, .5f, 0, 2, 3, 20, 1, 10, true, 0x1E1E24, .7f, "bill"),
            F(Species.Flamingo, Species.Chicken, Diet.Omnivore, 1f, .4f, 0, 1, 3, 40, 1, 5, true, 0xF28DA0, .9f, "neck"),
            F(Species.Peacock, Species.Chicken, Diet.Omnivore, .9f, .4f, 0, 2, 2, 20, 1, 5, true, 0x2A6FB0, .8f, "fan"),
            F(Species.Falcon, Species.Chicken, Diet.Carnivore, 2.2f, .5f, 40, 5, 2, 15, 1, 2, false, 0x6B5A4A, .5f, "wings"),
            F(Species.Pelican, Species.Chicken, Diet.Carnivore, 1.2f, .5f, 0, 2, 3, 25, 1, 6, true, 0xF0EEE6, .9f, "bill"),
            F(Species.Woodpecker, Species.Chicken, Diet.Insectivore, 1.3f, .4f, 0, 1, 1, 8, 1, 1, false, 0x2A2A2A, .4f, "crest"),
            F(Species.Diplodocus, Species.Dinosaur, Diet.Herbivore, .7f, 1.2f, 0, 28, 15, 80, 4, 280, true, 0x7A7F60, 3f, "neck"),
            F(Species.Parasaurolophus, Species.Dinosaur, Diet.Herbivore, 1.1f, .9f, 0, 10, 6, 40, 2, 100, true, 0x6F8F5F, 1.8f, "crest"),
            F(Species.Pachycephalosaurus, Species.Dinosaur, Diet.Herbivore, 1.1f, .7f, 0, 14, 4, 30, 2, 50, true, 0x8A7A5A, 1.2f, "dome"),
            F(Species.Carnotaurus, Species.Dinosaur, Diet.Carnivore, 1.6f, .9f, 45, 28, 6, 30, 2, 100, false, 0x9A4A3A, 1.8f, "horns"),
            F(Species.Spinosaurus, Species.Dinosaur, Diet.Carnivore, 1.2f, 1f, 45, 32, 8, 35, 3, 150, false, 0x6A5A4A, 2.2f, "sail"),
            F(Species.Iguanodon, Species.Dinosaur, Diet.Herbivore, 1f, .9f, 0, 14, 6, 40, 2, 110, true, 0x6E8060, 1.8f, "")
        };

        /// <summary>
        /// Species.Horse returns its row, whose basis is Deer. Species.Wolf, which lies below
        /// Horse, returns null, as does any value past the end of the table.
        /// </summary>
        public static FaunaEntry FaunaOf(Species s) => (int)s >= (int)Species.Horse && (int)s < Fauna.Length ? Fauna[(int)s] : null;
        /// <summary>
        /// Unlike FaunaOf, this never returns null. An out-of-range value is clamped, so a negative
        /// one reads the first row and one past the end reads the last.
        /// </summary>
        public static AnimalProfile Profile(Species s) => Fauna[Mathf.Clamp((int)s, 0, Fauna.Length - 1)].profile;
        /// <summary>
        /// The species profile with the person's design applied: its diet, sociality and scales.
        /// </summary>
        public AnimalProfile Profile(Person p)
        {
            AnimalProfile a = Profile(p.species); LifeDesign d = Design(p);
            // With no design, the plain species profile comes back unchanged.
            if (d == null) return a;
            // The hunt threshold is kept as it is, meat scales with the design's size, and diet
            // and sociality come wholly from the design. Example: a Wolf with design speed 1.1
            // moves at 1.5 × 1.1 = 1.65.
            return new AnimalProfile(d.diet, a.speed * d.speed, a.hungerRate * d.appetiteScale, a.huntAt, a.damage * d.attackScale, a.maturity * d.maturityScale, a.lifespan * d.lifespanScale, a.birthInterval * d.birthScale, a.meat * d.size, d.social);
        }
        /// <summary>
        /// Base species have no FaunaOf row and so count as their own basis: Deer gives Deer, and
        /// Horse gives Deer.
        /// </summary>
        public static Species BodyBasis(Species s) => FaunaOf(s)?.basis ?? s;
        /// <summary>
        /// True for Chicken itself and for every row built on it, such as Ostrich, Penguin or
        /// Eagle. Archaeopteryx is built on Dinosaur, so it is not a bird here.
        /// </summary>
        public static bool Bird(Species s) => BodyBasis(s) == Species.Chicken;
        public static bool FlightDisplay(Species s) => CreatureMobilityRules062.FlyingSpecies(s);
        /// <summary>
        /// The checks run in order: Human scores 50; Raven, Parrot and Elephant score 30; anything
        /// on the Dinosaur basis, including Dinosaur itself, and Turtle score 10; every other
        /// species scores 22. Mammoth, built on Cow, therefore gets 22.
        /// </summary>
        public static float AnimalIntelligence(Species s) => s == Species.Human ? 50 : s == Species.Raven || s == Species.Parrot || s == Species.Elephant ? 30 : BodyBasis(s) == Species.Dinosaur || s == Species.Turtle ? 10 : 22;

        /// <summary>
        /// Relies on Tool having the same two runs of life entries in the same order as Species,
        /// split where Horse begins, plus CustomLife.
        /// </summary>
        public static bool IsLifeTool(Tool t) => (t >= Tool.Human && t <= Tool.Cow) || (t >= Tool.Horse && t <= Tool.Iguanodon) || t == Tool.CustomLife;
        /// <summary>
        /// Maps by enum name, so each species needs a Tool member spelled exactly the same.
        /// Enum.Parse throws if there is none.
        /// </summary>
        public static Tool SpeciesTool(Species s) => (Tool)Enum.Parse(typeof(Tool), s.ToString());
        /// <summary>
        /// The reverse lookup, also by name. A tool with no same-named species falls back to Human
        /// instead of failing.
        /// </summary>
        public static Species SpeciesForTool(Tool t) { Species s; return Enum.TryParse(t.ToString(), out s) ? s : Species.Human; }
        /// <summary>
        /// A design's own name wins. Without a design, RedPanda is the only species whose enum name
        /// is respelled.
        /// </summary>
        public string SpeciesName(Person p) => Design(p)?.name ?? (p.species == Species.RedPanda ? "Red panda" : p.species.ToString());

        /// <summary>
        /// Ids of zero or below mean no design and return null without scanning. Otherwise the
        /// first non-null entry with that id is returned.
        /// </summary>
        public LifeDesign Design(int id) { if (id <= 0) return null; foreach (LifeDesign d in designs) if (d != null && d.id == id) return d; return null; }
        public LifeDesign Design(Person p) => Design(p.designId);

        /// <summary>
        /// A procedural variant of the species for the next founder when the probability settings
        /// ask for one, otherwise null. It depends only on seed and nextId.
        /// </summary>
        public LifeDesign FounderDraft(Species s)
        {
            // Returns null when probability is off, or when the matching switch is off:
            // proceduralHumans for humans, proceduralAnimals for every other species.
            if (!ProbabilityOn || !(s == Species.Human ? probability.proceduralHumans : probability.proceduralAnimals)) return null;
            // The same seed and nextId always give the same draft, so two calls before nextId
            // advances return identical variants.
            var rng = new System.Random(seed * 7919 + nextId);
            LifeDesign d = LifeDesign.From(s);
            // Being generated lets the draft past DesignLimit in RegisterDesign. Its lineage is
            // nextId, the same value that seeds it.
            d.generated = true; d.lineage = nextId;
            // Size runs from .8 to just under 1.2, speed from .85 to just under 1.15, and colour
            // is an index from 0 to 6.
            d.size = .8f + (float)rng.NextDouble() * .4f; d.speed = .85f + (float)rng.NextDouble() * .3f; d.color = rng.Next(7);
            d.bodyWidth = .85f + (float)rng.NextDouble() * .3f; d.bodyLength = .85f + (float)rng.NextDouble() * .3f; d.legLength = .85f + (float)rng.NextDouble() * .3f;
            // The draft is returned without being added to designs; it gets an id only when passed
            // to RegisterDesign.
            d.Normalize();
            return d;
        }

        /// <summary>
        /// The design a newborn of this design takes: its lineage's newest generation. With
        /// evolution on, once that generation has lived 1,000 years of 365 days, the lineage gets
        /// a next generation varied from the seed, as FounderDraft varies a founder, which the
        /// newborn takes. A player's design (lineage 0) passes its lineage on as minus its id.
        /// </summary>
        int NewbornDesign(int designId)
        {
            LifeDesign d = Design(designId);
            // If the design is missing, or probability or evolution is off, the newborn keeps the
            // parent's design id unchanged.
            if (d == null || !ProbabilityOn || !probability.evolution) return designId;
            // Example: player design 5 has lineage 0, so its lineage key is −5. Its evolved
            // generations are stored with lineage −5, and the loop below finds them.
            int lineage = d.lineage != 0 ? d.lineage : -d.id;
            // Picks the highest generation in the lineage, so a newborn of an older generation
            // still joins the newest one.
            foreach (LifeDesign x in designs) if (x != null && x.lineage == lineage && x.evolutionGeneration > d.evolutionGeneration) d = x;
            float year = Days / 365f;
            // Example: if the newest generation began in year 300, a newborn at year 1,299 joins
            // it, while at year 1,300 a new generation is bred.
            if (year - d.evolutionYear < 1000f) return d.id;
            // Seeded from the world seed, the lineage and the generation, so a lineage evolves the
            // same way in every world with that seed.
            var rng = new System.Random(seed * 7919 + lineage * 31 + d.evolutionGeneration);
            // The JSON round trip gives a separate object holding the serialized fields, so
            // changing next leaves d and its stored entry as they were.
            LifeDesign next = JsonUtility.FromJson<LifeDesign>(JsonUtility.ToJson(d));
            next.generated = true; next.lineage = lineage; next.evolutionGeneration++; next.evolutionYear = year; next.color = rng.Next(7);
            // Each scale is multiplied by a factor from .9 to just under 1.1. Because it starts
            // from the previous generation rather than the species, changes build up over
            // generations.
            next.size *= .9f + (float)rng.NextDouble() * .2f; next.speed *= .9f + (float)rng.NextDouble() * .2f;
            next.bodyWidth *= .9f + (float)rng.NextDouble() * .2f; next.bodyLength *= .9f + (float)rng.NextDouble() * .2f; next.legLength *= .9f + (float)rng.NextDouble() * .2f;
            // Next is generated, so RegisterDesign never refuses it. The returned copy carries the
            // new id that the newborn takes.
            next = RegisterDesign(next);
            Log(d.name + " evolves: generation " + next.evolutionGeneration + " is born.");
            return next.id;
        }

        /// <summary>
        /// Stores a normalized copy under the next design id and returns it; null once 48 player
        /// designs exist.
        /// </summary>
        public LifeDesign RegisterDesign(LifeDesign draft)
        {
            // Only player designs count toward the limit. A generated draft is always accepted,
            // and a null draft gives null.
            if (draft == null || (!draft.generated && designs.FindAll(d => d != null && !d.generated).Count >= DesignLimit)) return null;
            // The stored object is a fresh copy, so later edits to the caller's draft do not reach
            // the catalog.
            LifeDesign copy = JsonUtility.FromJson<LifeDesign>(JsonUtility.ToJson(draft));
            // The new id is one past the largest present: with ids 1, 2 and 5 stored, the copy
            // gets 6; with none stored, it gets 1.
            int id = 0; foreach (LifeDesign d in designs) if (d != null) id = Math.Max(id, d.id);
            copy.id = id + 1; copy.Normalize();
            designs.Add(copy);
            return copy;
        }

        /// <summary>
        /// Spawns the design's basis species tagged with the design id. Returns null if the design
        /// is missing or the cell is not land, and otherwise whatever Spawn returns.
        /// </summary>
        public Person SpawnCustom(int designId, int cell)
        {
            LifeDesign d = Design(designId);
            if (d == null || !Land(cell)) return null;
            return Spawn(d.basis, cell, designId);
        }

        /// <summary>
        /// A quarter of the cell count, kept between 100 and 5,000. Grid 40 gives 400; grid 10
        /// gives 25, raised to 100; grid 200 gives 10,000, cut to 5,000.
        /// </summary>
        public static int LifeLimitFor(int gridSize) => Mathf.Clamp(gridSize * gridSize / 4, 100, 5000);
        /// <summary>
        /// A positive society maxLife can only lower the grid limit, never raise it. Zero, or
        /// missing conditions, leaves the grid limit as it is.
        /// </summary>
        public int LifeLimit { get { int limit = LifeLimitFor(GridSize); int cap = planetConditions?.society?.maxLife ?? 0; return cap > 0 ? Math.Min(limit, cap) : limit; } }

        /// <summary>
        /// Counts scaled by map area from the base map of 40, a set species keeping at least one,
        /// then lowered together to fit LifeLimitFor.
        /// </summary>
        public static int[] ScaleStartingPopulation(int[] population, int gridSize)
        {
            // There are 59 slots, one per species index. Area is measured against the 40 by 40
            // base map, so grid 80 gives an area of 4.
            var result = new int[59]; float area = gridSize * gridSize / 1600f; long total = 0;
            // Null or short input leaves the remaining slots at zero, and entries past index 58
            // are ignored.
            for (int i = 0; i < 59 && population != null && i < population.Length; i++)
                if (population[i] > 0) total += result[i] = Math.Max(1, Mathf.RoundToInt(population[i] * area));
            int limit = LifeLimitFor(gridSize);
            // Every kept count shrinks by limit/total, floored and never below 1. The long cast
            // keeps the product from overflowing. Example: on grid 40 the limit is 400, so with a
            // total of 800 a count of 12 becomes 6.
            if (total > limit) for (int i = 0; i < 59; i++) if (result[i] > 0) result[i] = Math.Max(1, (int)(result[i] * (long)limit / total));
            return result;
        }

        /// <summary>
        /// Keywords are tried in list order, not in their order in the text, so earlier entries
        /// win: "repair the wood wall" matches "wood" before "repair" and gives Chop. Stems such as
        /// "forag" and "nurs" match any word that contains them.
        /// </summary>
        static readonly string[] GestureWords = { "chop", "timber", "wood", "mine", "ore", "quarr", "stone", "build", "construct", "repair", "gather", "forag", "collect", "farm", "plant", "harvest", "sow", "fish", "craft", "make", "forge", "smelt", "pottery", "eating", "drink", "water", "care", "nurs", "heal", "tend", "study", "research", "learn", "teach", "trade", "sell", "buy", "market" };
        /// <summary>
        /// Matched to GestureWords by index, so both arrays must keep the same length and order: 38
        /// entries each.
        /// </summary>
        static readonly WorkGesture[] GestureOf = { WorkGesture.Chop, WorkGesture.Chop, WorkGesture.Chop, WorkGesture.Mine, WorkGesture.Mine, WorkGesture.Mine, WorkGesture.Mine, WorkGesture.Build, WorkGesture.Build, WorkGesture.Build, WorkGesture.Gather, WorkGesture.Gather, WorkGesture.Gather, WorkGesture.Farm, WorkGesture.Farm, WorkGesture.Farm, WorkGesture.Farm, WorkGesture.Fish, WorkGesture.Craft, WorkGesture.Craft, WorkGesture.Craft, WorkGesture.Craft, WorkGesture.Craft, WorkGesture.Eat, WorkGesture.Drink, WorkGesture.Drink, WorkGesture.Care, WorkGesture.Care, WorkGesture.Care, WorkGesture.Care, WorkGesture.Study, WorkGesture.Study, WorkGesture.Study, WorkGesture.Study, WorkGesture.Trade, WorkGesture.Trade, WorkGesture.Trade, WorkGesture.Trade };
        /// <summary>
        /// The first keyword found in the text, ignoring case, picks the gesture; no keyword gives
        /// None.
        /// </summary>
        public static WorkGesture Gesture(string action)
        {
            if (string.IsNullOrEmpty(action)) return WorkGesture.None;
            // A case-insensitive ordinal substring search, so "Harvesting" matches "harvest".
            for (int i = 0; i < GestureWords.Length; i++) if (action.IndexOf(GestureWords[i], StringComparison.OrdinalIgnoreCase) >= 0) return GestureOf[i];
            return WorkGesture.None;
        }

        /// <summary>
        /// Each locus carries one allele from each parent, drawn from the parent's id and the
        /// world seed, so siblings share their alleles; founders draw both from their own id.
        /// </summary>
        public string GeneSummary(Person p)
        {
            var s = new System.Text.StringBuilder();
            // A parent value below zero means no parent. A founder then draws the first allele
            // from its own id and the second from id*3+1, so its two alleles come from different
            // sources.
            int a = p.parent >= 0 ? p.parent : p.id, b = p.otherParent >= 0 ? p.otherParent : p.id * 3 + 1;
            foreach (GeneLocus locus in Enum.GetValues(typeof(GeneLocus)))
            {
                // Each allele is .85 plus .3 times the hash of its source id, locus and seed.
                // Adding 16 to the locus for the second allele keeps it from repeating the first
                // when both sources are the same id.
                float x = .85f + .3f * GeographyKernel061.Hash(a, (int)locus, seed), y = .85f + .3f * GeographyKernel061.Hash(b, (int)locus + 16, seed);
                if (s.Length > 0) s.Append('\n');
                // Writes one line per locus in enum order, with a newline only between lines,
                // never at the end.
                s.Append(locus).Append(": ").Append(x.ToString("0.00")).Append(" / ").Append(y.ToString("0.00"));
            }
            return s.ToString();
        }

        /// <summary>
        /// Seventeen rows of three strings: good name, poor name, stat. BuildTraits reads entry
        /// row*3+k, so only whole rows may be added, and adding one shifts later trait ids.
        /// </summary>
        static readonly string[] TraitPairs = {
            "Swift", "Sluggish", "Speed", "Frugal", "Ravenous", "Hunger", "Strong", "Feeble", "Attack", "Brutal", "Gentle", "Damage",
            "Long-lived", "Short-lived", "Lifespan", "Fertile", "Slow breeder", "Birth interval", "Quick learner", "Slow learner", "Learning",
            "Fire-hardy", "Flammable", "Fire damage", "Dry-adapted", "Thirsty", "Thirst", "Tireless", "Weary", "Fatigue",
            "Deep sleeper", "Light sleeper", "Rest recovery", "Resilient", "Frail", "Recovery", "Early bloomer", "Late bloomer", "Maturity",
            "Inventive", "Unimaginative", "Research", "Calm", "Anxious", "Stress", "Mentor", "Aloof", "Teaching", "Explorer", "Homebody", "Exploration" };
        /// <summary>
        /// Good traits raise a stat by 20% and their partners lower it; for Hunger, Thirst,
        /// Fatigue, Birth interval, Maturity, Stress and Fire damage the good one lowers it. Ids 40
        /// to 71 are "Very" versions, at 40%, of the first sixteen pairs.
        /// </summary>
        public static readonly LifeTrait[] Traits = BuildTraits();
        /// <summary>
        /// Runs from the Traits initializer. TraitPairs is declared earlier in this file, so static
        /// initializer order sets it up first.
        /// </summary>
        static LifeTrait[] BuildTraits()
        {
            var list = new List<LifeTrait>();
            Action<int, float, string> pair = (row, amount, prefix) => {
                // The stats for which a smaller value is better.
                string stat = TraitPairs[row * 3 + 2]; bool lower = stat == "Hunger" || stat == "Thirst" || stat == "Fatigue" || stat == "Birth interval" || stat == "Maturity" || stat == "Stress" || stat == "Fire damage";
                // The good name (k 0) gets +amount unless its stat is in the list above. So Swift
                // gives +.2 speed, Frugal −.2 hunger and Ravenous +.2 hunger. A prefix gives names
                // such as "Very swift".
                for (int k = 0; k < 2; k++) { string name = TraitPairs[row * 3 + k]; list.Add(new LifeTrait(prefix == "" ? name : prefix + name.ToLowerInvariant(), stat, (k == 0) != lower ? amount : -amount)); }
            };
            // Rows 0 to 7 give ids 0 to 15.
            for (int row = 0; row < 8; row++) pair(row, .2f, "");
            // The divine ids 16 to 21 sit between the ordinary pairs, so reordering these lines
            // renumbers every later trait id.
            list.Add(new LifeTrait("Giant", "Size", .5f)); list.Add(new LifeTrait("Tiny", "Size", -.4f));
            list.Add(new LifeTrait("Immortal", "Immortal", 0)); list.Add(new LifeTrait("Invulnerable", "Invulnerable", 0));
            // Regenerate is an ordinary Recovery modifier of +100%, not a flag.
            list.Add(new LifeTrait("Fireproof", "Fireproof", 0)); list.Add(new LifeTrait("Regenerate", "Recovery", 1));
            // Rows 8 to 16 give ids 22 to 39.
            for (int row = 8; row < 17; row++) pair(row, .2f, "");
            // Covers rows 0 to 15 only, so Explorer and Homebody (row 16) have no Very form.
            for (int row = 0; row < 16; row++) pair(row, .4f, "Very ");
            // Colossus adds +150% size; the three flag traits after it carry a zero modifier.
            list.Add(new LifeTrait("Colossus", "Size", 1.5f)); list.Add(new LifeTrait("Everfed", "Everfed", 0));
            list.Add(new LifeTrait("Waterless", "Waterless", 0)); list.Add(new LifeTrait("Sleepless", "Sleepless", 0));
            return list.ToArray();
        }
        /// <summary>
        /// Kept apart from Traits and its ids. Each perk is a ±15% step using the same
        /// lower-is-better signs, so Forager, Nurturer and Firekeeper are negative.
        /// </summary>
        public static readonly LifeTrait[] PersonalPerks = {
            new LifeTrait("Runner", "Speed", .15f), new LifeTrait("Forager", "Hunger", -.15f), new LifeTrait("Fighter", "Attack", .15f),
            new LifeTrait("Hunter", "Damage", .15f), new LifeTrait("Hale", "Lifespan", .15f), new LifeTrait("Nurturer", "Birth interval", -.15f),
            new LifeTrait("Scholar", "Learning", .15f), new LifeTrait("Inventor", "Research", .15f), new LifeTrait("Firekeeper", "Fire damage", -.15f),
            new LifeTrait("Wanderer", "Exploration", .15f) };
        public static string TraitDescription(int id)
        {
            // An out-of-range id gives an empty string.
            if (id < 0 || id >= Traits.Length) return "";
            // The six flag traits get fixed text, because their zero modifier would otherwise read
            // "+0%".
            switch (id)
            {
                case ImmortalTrait: return "Never dies of old age";
                case InvulnerableTrait: return "Survives ordinary lethal damage";
                case FireproofTrait: return "Immune to fire damage";
                case EverfedTrait: return "Never hungry";
                case WaterlessTrait: return "Never thirsty";
                case SleeplessTrait: return "Never tired";
            }
            LifeTrait t = Traits[id];
            // Other traits show a sign, a rounded percent and the stat in lower case: Frugal gives
            // "−20% hunger", Giant "+50% size", Regenerate "+100% recovery". The minus is the
            // Unicode minus sign, not a hyphen.
            return (t.modifier >= 0 ? "+" : "−") + Mathf.RoundToInt(Mathf.Abs(t.modifier) * 100) + "% " + t.stat.ToLowerInvariant();
        }

        public static readonly string[] SupplyNames = { "Cord", "Basket", "Satchel", "Waterskin", "Bandage", "Dried ration", "Fish hook", "Fishing rod", "Fish", "Clay flask" };
        /// <summary>
        /// Zero or below is None; 24.9 is Worn, 25 is Used, and 70 or more is Sound.
        /// </summary>
        public static string ToolState(float durability) => durability <= 0 ? "None" : durability < 25 ? "Worn" : durability < 70 ? "Used" : "Sound";

        /// <summary>
        /// Null settings count as off, so every feature gated here stays off until SetupProbability
        /// runs.
        /// </summary>
        public bool ProbabilityOn => probability != null && probability.enabled;
        public bool ProceduralCraft => ProbabilityOn && probability.proceduralCraft;
        /// <summary>
        /// Null gives fresh default settings; Ensure runs on the settings in either case.
        /// </summary>
        public void SetupProbability(ProbabilitySettings settings) { probability = settings ?? new ProbabilitySettings(); probability.Ensure(); }
        public void SetBiologicalPacing(float ageScale, float reproductionScale)
        {
            // Created on first use. Normalize runs after both values are set, so the stored values
            // may differ from those passed.
            if (biologicalPacing == null) biologicalPacing = new BiologicalPacing();
            biologicalPacing.ageScale = ageScale; biologicalPacing.reproductionScale = reproductionScale; biologicalPacing.Normalize();
        }
        /// <summary>
        /// Without a configured planet or its conditions, any needs are accepted. Otherwise
        /// Compatible decides, using the current surface-water percent.
        /// </summary>
        public bool PlanetSupportsLife(LifeRequirements needs) => !configuredPlanet || planetConditions == null || planetConditions.Compatible(SurfaceWaterPercent(), needs);

        /// <summary>
        /// An empty name restores the generated one.
        /// </summary>
        public void SetAnimalName(Person p, string name)
        {
            // Null is treated as empty, and trimming comes after Plain, so a name of only spaces
            // counts as empty.
            string text = ExperienceRules061.Plain(name ?? "", 28).Trim();
            // Records whether the player chose the name, so the generated one can be used when
            // they did not.
            p.givenName = text.Length > 0;
            p.name = p.givenName ? text : GeneratedName(p);
        }

        /// <summary>
        /// True for tools in the contiguous range from GrassMat to TradingPost, or for any tool
        /// with a catalog row.
        /// </summary>
        public static bool IsBuildingTool(Tool t) => (t >= Tool.GrassMat && t <= Tool.TradingPost) || StructureCatalog.Get(t) != null;
        /// <summary>
        /// Catalog buildings say so themselves; a hut without a catalog row is a home unless it is
        /// the clay kiln or the trading post.
        /// </summary>
        public static bool IsResidential(Hut h)
        {
            StructureDefinition d = StructureCatalog.Get((Tool)h.catalogTool);
            // Example: a hut whose catalogTool is ClayKiln and which has no catalog row is not
            // residential; any other hut without a row is.
            return d != null ? d.residential : h.catalogTool != (int)Tool.ClayKiln && h.catalogTool != (int)Tool.TradingPost;
        }

        /// <summary>
        /// Kind 0 dwellings, 1 furnishings, 2 garments. Id 0 is none.
        /// </summary>
        static readonly HeritageDesign[] HeritageDesigns = {
            new HeritageDesign(1, "Grass bed", 0, 0, 0, 0, 2, 4, 0, 0, 0), new HeritageDesign(2, "Rock shelter", 0, 0, 1, 6, 0, 0, 0, 0, 0),
            new HeritageDesign(3, "Lean-to", 0, 0, 2, 0, 6, 2, 0, 0, 0), new HeritageDesign(4, "Brush hut", 0, 1, 2, 0, 8, 4, 0, 0, 0),
            new HeritageDesign(5, "Hide tent", 0, 1, 3, 0, 6, 0, 0, 4, 0), new HeritageDesign(6, "Reed house", 0, 2, 4, 0, 6, 8, 0, 0, 0),
            new HeritageDesign(7, "Stone house", 0, 3, 5, 12, 0, 0, 6, 0, 0), new HeritageDesign(8, "Hide dome", 0, 2, 3, 0, 8, 0, 0, 6, 0),
            new HeritageDesign(9, "Bench", 1, 0, 0, 0, 0, 0, 2, 0, 0), new HeritageDesign(10, "Storage basket", 1, 0, 1, 0, 1, 3, 0, 0, 0),
            new HeritageDesign(11, "Sleeping mat", 1, 0, 2, 0, 0, 3, 0, 0, 0), new HeritageDesign(12, "Drying rack", 1, 1, 3, 0, 4, 1, 0, 0, 0),
            new HeritageDesign(13, "Clay oven", 1, 3, 4, 4, 0, 0, 0, 0, 0), new HeritageDesign(14, "Grass skirt", 2, 0, 1, 0, 0, 3, 0, 0, 0),
            new HeritageDesign(15, "Hide wrap", 2, 1, 2, 0, 0, 1, 0, 2, 0), new HeritageDesign(16, "Fibre tunic", 2, 2, 4, 0, 0, 4, 0, 0, 0),
            new HeritageDesign(17, "Wool cloak", 2, 3, 6, 0, 0, 1, 0, 0, 3) };
        /// <summary>
        /// Looks a design up by position, so the entry at index n−1 must carry id n. Id 0 and ids
        /// past the table give null.
        /// </summary>
        public static HeritageDesign Heritage(int id) => id >= 1 && id <= HeritageDesigns.Length ? HeritageDesigns[id - 1] : null;
        /// <summary>
        /// The fallback covers both id 0 and unknown ids.
        /// </summary>
        public static string HeritageName(int id, string fallback) => Heritage(id)?.name ?? fallback;

        /// <summary>
        /// Starting life per era, as species and count pairs: 0 present-day wildlife, 1 Jurassic,
        /// 2 herders, 3 Ice Age, 4 to 6 hunter-gatherers, 7 first farms, 8 river villages, 9
        /// bronze and 10 iron towns.
        /// </summary>
        static readonly int[][] EraLife = {
            new[] { 1, 12, 3, 10, 4, 8, 5, 8, 10, 4, 2, 2 },
            new[] { 31, 6, 32, 4, 33, 2, 34, 6, 37, 1, 38, 4, 54, 6, 58, 6 },
            new[] { 0, 10, 1, 14, 13, 10, 16, 8, 2, 3 },
            new[] { 0, 8, 22, 6, 23, 2, 1, 10, 2, 4 },
            new[] { 0, 12, 1, 12, 6, 2, 7, 6 },
            new[] { 0, 14, 1, 10, 5, 8, 10, 3 },
            new[] { 0, 16, 1, 10, 3, 6, 7, 4 },
            new[] { 0, 18, 3, 10, 4, 10, 11, 6 },
            new[] { 0, 24, 3, 10, 4, 10, 11, 8, 25, 6 },
            new[] { 0, 30, 3, 10, 11, 10, 12, 6, 4, 10 },
            new[] { 0, 36, 3, 12, 11, 12, 12, 8, 4, 12 } };
        /// <summary>
        /// Replaces only the starting population; atmosphere and map stay.
        /// </summary>
        public static void ConfigureEra(PlanetSetup p, int era)
        {
            // An era out of range is clamped: 15 becomes 10, and −1 becomes 0.
            era = Mathf.Clamp(era, 0, EraLife.Length - 1);
            // A fresh 59-slot array, so species not listed for the era drop to zero instead of
            // keeping earlier counts. Every species index in EraLife must be below 59.
            p.eraPreset = era; p.population = new int[59];
            // Even positions hold a species index and the following odd position holds its count.
            for (int i = 0; i < EraLife[era].Length; i += 2) p.population[EraLife[era][i]] = EraLife[era][i + 1];
        }
        /// <summary>
        /// An era outside the name table is clamped to its first or last entry.
        /// </summary>
        public static string EraName(Nation n) => ConversationRules063.EraNames[Mathf.Clamp(n.era, 0, ConversationRules063.EraNames.Length - 1)];
    }
}
