/*
 * Tests of civic life and world objectives through WorldState: the stable days and milestones of
 * the world objectives.
 */
using System.Linq;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class CivicTests
    {
        // A grass world with one village at (10, 10): one hut for each two adults, and the children
        // given, all held still; needs are off so nobody strays after food or water.
        static WorldState Village(int adults, int children = 0)
        {
            var w = new WorldState { mapSize = 20, hasPlanet = true, seed = 7, nextId = 100 };
            w.tiles = new Tile[w.mapSize * w.mapSize];
            for (int c = 0; c < w.tiles.Length; c++) w.tiles[c] = WorldState.MakeTile(Ground.Grass);
            w.rules.needs = false;
            w.villages.Add(new Village { id = 1, anchor = w.GridId(10, 10), name = "Oak" });
            for (int i = 0; i < adults + children; i++)
            {
                Hut home = i % 2 == 0 ? w.Build(w.GridId(6 + i, 6), false, Tool.Hut) : w.huts[w.huts.Count - 1];
                w.life.Add(new Person { id = i + 1, name = "P" + (i + 1), species = Species.Human, hp = 100, age = i < adults ? 30 : 5, home = home.id, x = 6 + i, z = 6, wait = 1e6f });
            }
            return w;
        }

        [Fact]
        public void ObjectivesCountStableDaysWhileOnRestartAfterADisasterAndEarnNothingWhileOff()
        {
            WorldState w = Village(2);
            w.Step(w.DayLength * 3 + 1);
            Assert.Equal(3f, w.objectives062.stableDays, 1);
            w.objectives062.enabled = false;
            w.Step(w.DayLength * 2);
            Assert.Equal(3f, w.objectives062.stableDays, 1);
            w.EarnMilestone061(8, false, "A new home among the stars", "test");
            Assert.Equal(0, w.objectives062.completed);
            w.objectives062.enabled = true;
            w.disasters.Add(new WorldDisaster { kind = 0, cell = w.GridId(0, 0), duration = 200 });
            w.Step(w.DayLength);
            Assert.Equal(0f, w.objectives062.stableDays);
            w.EarnMilestone061(8, false, "A new home among the stars", "test");
            Assert.Equal(1 << 8, w.objectives062.completed);
        }
    }
}
