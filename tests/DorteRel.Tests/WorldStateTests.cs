/*
 * Tests of the saved world: a planet built step by step from its setup, a quick living world,
 * and a world written by the chunked saver and read back through the save checks.
 */
using System;
using System.IO;
using System.Linq;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class WorldGenerationTests
    {
        [Fact]
        public void BuiltPlanetHasTheLandWaterGeographyAndPeopleItsSetupAsksFor()
        {
            var p = new PlanetSetup { seed = 7, mapSize = 40, map = 0, autoLivingStart = true };
            p.population[0] = 6; p.population[1] = 4;
            var progress = new PlanetBuildProgress();
            var steps = PlanetMaps.BuildIncremental(p, true, progress);
            // BuildIncremental hands back an enumerator whose steps do the building, so the loop
            // drains it completely before progress.Result is read.
            while (steps.MoveNext()) { }
            WorldState w = progress.Result;
            // ReferenceEquals checks that the world keeps the very setup object it was built from.
            Assert.True(w.hasPlanet && w.configuredPlanet && ReferenceEquals(w.planetConditions, p));
            // A mapSize of 40 gives a square map of 40 × 40 = 1600 tiles.
            Assert.Equal(1600, w.tiles.Length);
            Assert.Contains(w.tiles, t => t.ground == Ground.Water);
            Assert.Contains(w.tiles, t => t.ground != Ground.Water);
            Assert.All(w.tiles, t => Assert.True(t.climateReady061 && t.biome061 >= 0));
            // The measured water share must match exactly the figure PlanetMaps.WaterPercent
            // derives from the same setup.
            Assert.Equal(PlanetMaps.WaterPercent(p), w.SurfaceWaterPercent());
            // The two population entries set above must come out as exactly 6 humans and 4 deer.
            Assert.Equal((6, 4), (w.life.Count(x => x.species == Species.Human), w.life.Count(x => x.species == Species.Deer)));
            Assert.Single(w.villages);
            // Each human's home id must match the id of an existing hut.
            Assert.All(w.life.Where(x => x.species == Species.Human), x => Assert.Contains(w.huts, h => h.id == x.home));
            Assert.Equal("A new world is ready.", w.news[0].message);
        }

        [Fact]
        public void QuickLivingWorldHasPeopleWithHomes()
        {
            var g = new WorldState { seed = 5, title = "Living island", hasStar = true };
            g.Generate(true);
            var humans = g.life.Where(x => x.species == Species.Human).ToList();
            Assert.NotEmpty(humans);
            Assert.All(humans, x => Assert.True(g.IsLiving(x.id)));
            // There is one hut for every two humans, rounded up: for example, 5 humans give (5 +
            // 1) / 2 = 3 huts.
            Assert.Equal((humans.Count + 1) / 2, g.huts.Count);
            Assert.Single(g.villages);
            var empty = new WorldState { seed = 5 };
            // Generating with false still makes a planet, but puts no life on it.
            empty.Generate(false);
            Assert.True(empty.hasPlanet);
            Assert.Empty(empty.life);
        }
    }

    public class WorldSaveTests
    {
        static WorldState Living()
        {
            // The fixed seed makes each call build the same world, so every save test starts from
            // identical state.
            var g = new WorldState { seed = 5, title = "Living island", hasStar = true };
            g.Generate(true);
            return g;
        }

        static WorldState RoundTrip(WorldState w)
        {
            // The world is written into memory through the chunked saver and then parsed back by
            // the legacy reader.
            var writer = new StringWriter();
            ChunkedSave062.WriteWorld(writer, w);
            return SaveValidation.ReadLegacyWorld(writer.ToString());
        }

        [Fact]
        public void WrittenWorldReadsBackWithItsPeopleAndTiles()
        {
            WorldState g = Living();
            int people = g.life.Count;
            WorldState b = RoundTrip(g);
            // Saving must leave the source world's life list unchanged.
            Assert.Equal(people, g.life.Count);
            Assert.Equal(g.life.Select(x => (x.id, x.home)), b.life.Select(x => (x.id, x.home)));
            Assert.Equal(g.tiles.Select(t => t.ground), b.tiles.Select(t => t.ground));
            Assert.Equal(g.huts.Select(h => h.id), b.huts.Select(h => h.id));
        }

        [Fact]
        public void OutOfRangeValuesAreRefusedOrRepaired()
        {
            WorldState g = Living();
            g.life[0].home = 999999;
            // A home id that points at no hut is repaired to -1 instead of refusing the save.
            Assert.Equal(-1, RoundTrip(g).life[0].home);
            g.tiles[3].cropKind = 7;
            // A bad crop value on one tile makes the whole read fail with this exact message.
            Assert.Equal("Invalid terrain record.", Assert.Throws<InvalidDataException>(() => RoundTrip(g)).Message);
        }
    }
}
