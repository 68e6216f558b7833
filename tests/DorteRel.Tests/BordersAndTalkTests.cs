/*
 * Tests of territory borders through WorldState: the daily claim raises the world's revision
 * (which redraws the borders) only when the territory changed.
 */
using System.Linq;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class BordersAndTalkTests
    {
        static WorldState GrassWorld()
        {
            var w = new WorldState { mapSize = 20, hasPlanet = true, seed = 7 };
            w.tiles = new Tile[w.mapSize * w.mapSize];
            for (int c = 0; c < w.tiles.Length; c++) w.tiles[c] = WorldState.MakeTile(Ground.Grass);
            w.rules.needs = false;
            return w;
        }

        [Fact]
        public void TheDailyClaimRaisesTheRevisionOnlyWhenTheTerritoryChanged()
        {
            WorldState w = GrassWorld();
            var village = new Village { id = 3, anchor = 210 };
            w.villages.Add(village);
            w.huts.Add(new Hut { id = 4, cell = 210, village = 3, hp = 100 });
            w.nations.Add(new Nation { id = 5, village = 3, name = "Vale", civilization061 = new CivilizationState061() });
            w.Step(1);
            int area = w.territory.Count(owner => owner == 5), revision = w.revision;
            Assert.True(area > 0);
            w.Step(w.DayLength);
            Assert.Equal(revision, w.revision);
            village.level = 3;
            w.Step(w.DayLength);
            Assert.True(w.territory.Count(owner => owner == 5) > area);
            Assert.Equal(revision + 1, w.revision);
        }
    }
}
