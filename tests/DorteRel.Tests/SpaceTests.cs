/*
 * Tests of the space programme through UniverseData and WorldState: a colony crew carried with its
 * goods from one planet to another, a recalled boarding, and a summary that follows the world's
 * stocks.
 */
using System;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets fresh planets, buildings and
    /// crew from the constructor.
    /// </summary>
    public class SpaceTests
    {
        UniverseData u = new UniverseData();
        WorldState a = new WorldState { seed = 3, mapSize = 40 }, b = new WorldState { seed = 5, mapSize = 40 };
        Hut site, home;
        Person[] crew = new Person[2];

        // Planet 0 has a stocked launch site at crewed spaceflight, a home and two adults of either
        // sex at the site; planet 1 is surveyed and has an operational station.
        public SpaceTests()
        {
            a.Generate(false); b.Generate(false);
            // Planet index 0 is world a and index 1 is world b; the launches and ticks below use
            // these indices.
            u.planets.Add(new PlanetSlot { runtime = a }); u.planets.Add(new PlanetSlot { runtime = b });
            site = BuildAnywhere(Tool.StructureAirport);
            home = BuildAnywhere(Tool.Hut);
            site.launchSite061 = true; a.spaceStage061 = 2;
            // The site holds 20 food, which the launch must take in full and the landing must
            // deliver in full.
            a.TryAddFacilityStock(site, MarketGood.Timber, 8); a.TryAddFacilityStock(site, MarketGood.Stone, 6);
            a.TryAddFacilityStock(site, MarketGood.Components, 1); a.TryAddFacilityStock(site, MarketGood.Tools, 1);
            a.TryAddFacilityStock(site, MarketGood.Food, 20); a.TryAddFacilityStock(site, MarketGood.Biofuel, 12);
            u.space061.surveys.Add(new SpaceSurvey061 { origin = 0, target = 1 });
            u.space061.stations.Add(new OrbitalStation061 { planet = 1, fuel = 50 });
            for (int i = 0; i < 2; i++)
            {
                // Both crew members start at the launch site's cell and belong to the same home.
                crew[i] = a.Spawn(Species.Human, site.cell);
                crew[i].female = i == 0; crew[i].age = 30; crew[i].home = home.id;
            }
        }

        /// <summary>
        /// The first land cell with a free footprint is built on. If there is none, the test fails
        /// with an exception naming the tool.
        /// </summary>
        Hut BuildAnywhere(Tool tool)
        {
            for (int c = 0; c < a.tiles.Length; c++)
                if (a.Land(c) && a.FootprintIssue(tool, c) == null) return a.Build(c, false, tool);
            throw new InvalidOperationException("No room for " + tool);
        }

        SpaceMission061 Launch()
        {
            // The refusal reason becomes the assertion message if the launch fails.
            Assert.True(u.TryLaunch061(0, 1, SpaceMissionKind061.Colony, out string reason), reason);
            // The new mission is taken as the last in the list.
            SpaceMission061 m = u.space061.missions[u.space061.missions.Count - 1];
            Assert.All(crew, p => Assert.Equal(m.id, p.spaceMission061));
            // Launching loads the site's 20 food, leaving none behind.
            Assert.Equal(0f, a.Stock(site, MarketGood.Food));
            return m;
        }

        [Fact]
        public void AColonyCrewArrivesOnTheOtherPlanetWithItsGoods()
        {
            SpaceMission061 m = Launch();
            u.TickSpace061(1);
            Assert.Equal(SpaceMissionStage061.Outbound, m.stage);
            // After one tick the mission is outbound and no life remains on planet 0, since the
            // crew left with it.
            Assert.Empty(a.life);
            // Ticks of 10 continue until the mission stops being live, with at most 100 of them.
            for (int i = 0; i < 100 && SpaceRules061.Live(m); i++) u.TickSpace061(10);
            Assert.Equal(SpaceMissionStage061.Completed, m.stage);
            Assert.Equal(2, b.life.Count);
            foreach (Person p in crew)
            {
                // Each crew member's home id now refers to a landing settlement on planet 1, which
                // holds the 20 food carried over.
                Hut landing = b.HomeById(p.home);
                Assert.Equal("New world landing settlement", landing.name);
                Assert.Equal(20f, b.Stock(landing, MarketGood.Food));
                // Arrival clears the mission link, back to -1.
                Assert.Equal(-1, p.spaceMission061);
            }
        }

        [Fact]
        public void ACancelledBoardingLeavesTheTravellerAtHome()
        {
            SpaceMission061 m = Launch();
            // The cancel comes right after launch, before any tick.
            Assert.True(u.CancelSpaceMission061(m.id, out _));
            Assert.Equal(SpaceMissionStage061.Cancelled, m.stage);
            foreach (Person p in crew)
            {
                Assert.Equal(-1, p.spaceMission061);
                Assert.Equal(home.id, p.home);
                // Cancelling restores the crew's link, their home and their place on planet 0, and
                // puts the 20 food back at the site.
                Assert.Contains(p, a.life);
            }
            Assert.Equal(20f, a.Stock(site, MarketGood.Food));
        }

        [Fact]
        public void TheEconomySummaryFollowsTheHomeStores()
        {
            string before = a.EconomySummary(crew[0]);
            // Adding 15 to the home's food must show up in the summary text as exactly 15.
            home.food += 15;
            string after = a.EconomySummary(crew[0]);
            Assert.NotEqual(before, after);
            Assert.Contains("Home stores: food 15", after);
        }
    }
}
