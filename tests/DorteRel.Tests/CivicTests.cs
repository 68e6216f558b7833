/*
 * Tests of civic life and world objectives through WorldState: a nation's daily review (needs,
 * literacy, legitimacy, its culture genome), its leaders and elections, theft cases before a
 * court, the site of a civic project, and the stable days and milestones of the world objectives.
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
            WorldState w = WorldLifeTests.GrassWorld();
            // The people below get ids 1, 2, 3 and so on by hand. Starting nextId at 100 keeps it
            // clear of them.
            w.nextId = 100;
            w.villages.Add(new Village { id = 1, anchor = w.GridId(10, 10), name = "Oak" });
            for (int i = 0; i < adults + children; i++)
            {
                // Even indices build a new hut at (6 + i, 6), and odd ones move into the hut just
                // built. For Village(6), huts sit at (6,6), (8,6) and (10,6), and life[0] and
                // life[1] share the first. Children count in this pairing too.
                Hut home = i % 2 == 0 ? w.Build(w.GridId(6 + i, 6), false, Tool.Hut) : w.huts[w.huts.Count - 1];
                // life[k] always has id k + 1 and name "P" + (k + 1). The later tests rely on
                // this, for example when they treat life[3] as P4.
                w.life.Add(new Person { id = i + 1, name = "P" + (i + 1), species = Species.Human, hp = 100, age = i < adults ? 30 : 5, home = home.id, x = 6 + i, z = 6, wait = 1e6f });
            }
            return w;
        }

        [Fact]
        public void TheDailyReviewFormsANationWhoseNeedsLiteracyAndLegitimacyFollowItsCensus()
        {
            // Eight adults and two children share five huts.
            WorldState w = Village(8, 2);
            // A single step is enough for the test to expect the nation and its first review to
            // exist.
            w.Step(1);
            Nation n = Assert.Single(w.nations);
            CivilizationState061 c = n.civilization061;
            Assert.Equal(.2f, c.educationNeed, 3);
            Assert.Equal(0f, c.literacy);
            Assert.Equal(.6f, c.legitimacy, 3);
            Assert.NotNull(n.socialGenome);
            Assert.Equal(1, n.leader);
            // The schoolhouse must be placed before the next day. The test expects it to bring
            // educationNeed to 0 and to raise literacy and legitimacy by that day's review.
            Assert.NotNull(w.Build(w.GridId(12, 12), false, Tool.StructureSchoolhouse));
            w.Step(w.DayLength);
            Assert.Equal(0f, c.educationNeed);
            Assert.Equal(.025f, c.literacy, 3);
            Assert.Equal(.65f, c.legitimacy, 3);
        }

        [Fact]
        public void AnElectedAssemblyHoldsAnElectionEachYearAndAHereditaryCourtCrownsTheRulersChild()
        {
            WorldState w = Village(8);
            w.Step(1);
            Nation n = w.nations[0];
            Assert.True(w.SetGovernment061(n.id, Government061.ElectedAssembly, out _));
            // This gives P4 a bond to P1. The test expects P4 to win the one election held in the
            // seven days that follow.
            w.life[3].friends.Add(new Bond { name = "P1" });
            w.Step(w.DayLength * 7);
            Assert.Equal((1, 4), (n.civilization061.elections, n.leader));
            Assert.Contains(w.chronicle061, e => e.text == "Oak elects P4 to lead its assembly.");

            // Under the hereditary court, P7 (life[6]) is made the child of the ruler P4, and P4
            // dies. After a day P7 leads, and the election count stays at 1, so no new election
            // was held.
            Assert.True(w.SetGovernment061(n.id, Government061.HereditaryCourt, out _));
            w.life[6].parent = 4;
            w.life[3].hp = 0;
            w.Step(w.DayLength);
            Assert.Equal((1, 7), (n.civilization061.elections, n.leader));
        }

        // P1 steals 2 of the 5 food of P3's hut at the next review, with P2 beside the hut or far
        // away, then eats all but .5 of it before the court sits.
        static (CivilizationState061, Hut, WorldState) Theft(bool witnessed)
        {
            WorldState w = Village(6);
            w.Step(1);
            CivilizationState061 c = w.nations[0].civilization061;
            // huts[1] is the second hut, at (8,6), home of P3 and P4. huts[0] at (6,6) is the home
            // of P1 and P2.
            Hut robbed = w.huts[1];
            robbed.food = 5; w.huts[0].food = 3;
            // In the witnessed case P2 stands at (8,6), on the robbed hut's cell. Otherwise P2 is
            // at (19,19).
            w.life[1].x = witnessed ? 8 : 19; w.life[1].z = witnessed ? 6 : 19;
            // P3 to P6 are moved to row 19, away from the huts.
            for (int i = 2; i < 6; i++) w.life[i].z = 19;
            c.nextCrime = 1f;
            w.Step(w.DayLength);
            Assert.Equal((3f, 2f), (robbed.food, w.life[0].food));
            // After the theft P1 holds 2 food. Lowering it to .5 makes the repayment come partly
            // from elsewhere.
            w.life[0].food = .5f;
            w.Step(w.DayLength * 5);
            return (c, robbed, w);
        }

        [Fact]
        public void AWitnessedTheftIsRepaidAndResolvedAndAnUnwitnessedOneDismissed()
        {
            var (c, robbed, w) = Theft(true);
            Assert.Equal(1, c.resolvedCases);
            Assert.Equal(5f, robbed.food);
            // Repaying 2 takes all of P1's .5 and the other 1.5 from P1's own hut, which drops
            // from 3 to 1.5. The robbed hut goes back from 3 to 5.
            Assert.Equal((0f, 1.5f), (w.life[0].food, w.huts[0].food));
            Assert.EndsWith("Latest case: Resolved · P1 took 2 food from Hut and repaid 2", w.JusticeSummary061(w.nations[0]));

            (c, robbed, w) = Theft(false);
            Assert.Equal(0, c.resolvedCases);
            // A dismissed case returns nothing, so the robbed hut keeps the 3 food left after the
            // theft.
            Assert.Equal(3f, robbed.food);
            Assert.EndsWith("Latest case: Dismissed · Dismissed: no witness", w.JusticeSummary061(w.nations[0]));
        }

        [Fact]
        public void TwoNationsFormWithDifferentCulturesThatDriftYearly()
        {
            WorldState w = Village(6);
            // The second village, Elm, lies seven rows south at (10,17). Its six adults (ids 20 to
            // 25) live in huts at (6,17), (8,17) and (10,17).
            w.villages.Add(new Village { id = 2, anchor = w.GridId(10, 17), name = "Elm" });
            for (int i = 0; i < 6; i++)
            {
                Hut home = i % 2 == 0 ? w.Build(w.GridId(6 + i, 17), false, Tool.Hut) : w.huts[w.huts.Count - 1];
                w.life.Add(new Person { id = 20 + i, name = "E" + i, species = Species.Human, hp = 100, age = 30, home = home.id, x = 6 + i, z = 17, wait = 1e6f });
            }
            w.Step(1);
            CultureGenome a = w.nations[0].socialGenome, b = w.nations[1].socialGenome;
            Assert.NotEqual(a.Summary, b.Summary);
            float participation = a.participation;
            w.Step(w.DayLength * 7);
            Assert.Equal(1, w.nations[0].civilization061.cultureEvents);
            Assert.NotEqual(participation, a.participation);
        }

        [Fact]
        public void ACivicProjectIsBuiltWhereItsZoneScoresBestTwoCellsFromTheAnchorBesideARoad()
        {
            WorldState w = Village(2);
            // This puts a road on (10,7).
            w.tiles[w.GridId(10, 7)].transport = 1;
            // The project is anchored at (10,10). The test expects it to be built at (10,8): two
            // cells from the anchor and next to the road at (10,7).
            w.civicProjects061.Add(new CivicProject061 { id = 1, nation = -1, village = 1, cell = w.GridId(10, 10), tool = (int)Tool.StructureShrine, zone = CivicZone061.Civic, requiredWork = .1f });
            w.Step(1);
            Assert.Equal(CivicProjectPhase061.Completed, w.civicProjects061[0].phase);
            // The finished shrine is expected to be the last hut added.
            Assert.Equal(w.GridId(10, 8), w.huts.Last().cell);
        }

        [Fact]
        public void ObjectivesCountStableDaysWhileOnRestartAfterADisasterAndEarnNothingWhileOff()
        {
            WorldState w = Village(2);
            w.Step(w.DayLength * 3 + 1);
            Assert.Equal(3f, w.objectives062.stableDays, 1);
            // While objectives are off, stableDays stays at 3 across two more days and a milestone
            // earns nothing.
            w.objectives062.enabled = false;
            w.Step(w.DayLength * 2);
            Assert.Equal(3f, w.objectives062.stableDays, 1);
            w.EarnMilestone061(8, false, "A new home among the stars", "test");
            Assert.Equal(0, w.objectives062.completed);
            w.objectives062.enabled = true;
            // After a day with an active disaster, stableDays is reset to 0.
            w.disasters.Add(new WorldDisaster { kind = 0, cell = w.GridId(0, 0), duration = 200 });
            w.Step(w.DayLength);
            Assert.Equal(0f, w.objectives062.stableDays);
            w.EarnMilestone061(8, false, "A new home among the stars", "test");
            // Milestone 8 sets bit 8 of completed: 1 << 8 = 256.
            Assert.Equal(1 << 8, w.objectives062.completed);
        }
    }
}
