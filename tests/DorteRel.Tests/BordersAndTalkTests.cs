/*
 * Tests of territory borders and typed requests through WorldState: the daily claim raises the
 * world's revision (which redraws the borders) only when the territory changed, and a request word
 * counts only as a whole word.
 */
using System.Linq;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class BordersAndTalkTests
    {
        static WorldState GrassWorld() => WorldLifeTests.GrassWorld();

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

        [Fact]
        public void ARequestWordCountsOnlyAsAWholeWord()
        {
            WorldState w = GrassWorld();
            var p = new Person { id = 1, name = "Ada", species = Species.Human, hp = 100, age = 30 };
            w.life.Add(p);
            Assert.False(w.TryVillageRequest(p, "What are your interests?", out string none));
            Assert.Null(none);
            Assert.True(w.TryVillageRequest(p, "Please get some REST.", out string answer));
            Assert.Equal("I'll rest for a while.", answer);
            Assert.Equal(HumanGoal.Rest, p.humanIntent.requested);
        }
    }
}
