/*
 * Tests of new worlds as the start pages make them: the era labels and the custom wizard's founding
 * people through the player, themed starts built from HistoricalStarts, and the Foundations
 * switches for procedural calendars and biological evolution.
 */
using System;
using System.Linq;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class NewWorldTests
    {
        /// <summary>
        /// Moves the incremental build's enumerator to its end, ignoring what it yields, then takes
        /// the finished world from the progress object passed to the build. Themed starts and
        /// custom setups both come through here.
        /// </summary>
        internal static WorldState Build(PlanetSetup p)
        {
            var progress = new PlanetBuildProgress();
            var steps = PlanetMaps.BuildIncremental(p, true, progress);
            while (steps.MoveNext()) { }
            return progress.Result;
        }

        /// <summary>
        /// Play turns each semicolon into a line break, so each segment is one player command. The
        /// script opens the custom world, configures the universe and reaches the ecosystem step,
        /// dumping the screen after each click.
        /// </summary>
        const string Ecosystem = "frames 60;screen;click Custom world;screen;click Configure universe;screen;click 4  ECOSYSTEM;screen";

        [Fact]
        public void AnEraLabelInTheWizardStartsThePopulationOfThatEra()
        {
            // Choosing Ice Age must set the starting population to 30. The Iron Age towns label
            // must still be shown as a button.
            string screen = PlayerTests.Play(Ecosystem + ";click Choose era;screen;click Ice Age;screen");
            Assert.Contains("Starting population: 30   ·   Starting era: Ice Age", screen);
            Assert.Contains("Button \"Iron Age towns\"", screen);
        }

        // Swift is the first trait tile; each click adds 10%.
        [Fact]
        public void AWizardWorldWithFoundingPeopleStartsWithTheirSettlement()
        {
            // Ten clicks on tile 15 at 10% each give the 100% checked below. The 12 typed
            // beforehand matches the 12 life expected once the universe is created.
            string swift = string.Concat(Enumerable.Repeat(";click 15;screen", 10));
            string screen = PlayerTests.Play(Ecosystem + ";type 15 12;click People, nations;screen" + swift + ";click Done;screen;click 5  REVIEW;screen;click Create universe;frames 300;screen");
            Assert.Contains("100% of people", screen);
            Assert.Contains("12 life · 6/", screen);
        }

        [Fact]
        public void ThemedStartsOpenWithWhatTheirDescriptionsName()
        {
            // Seed 11 on a 100-cell map for each of the three themed starts, so only the start
            // index differs between them.
            WorldState border = Build(HistoricalStarts.Create(7, 100, 11)), kingdoms = Build(HistoricalStarts.Create(5, 100, 11)), industry = Build(HistoricalStarts.Create(9, 100, 11));
            Assert.True(border.rules.wars);
            Assert.False(kingdoms.rules.wars);
            foreach (string role in new[] { "King", "Queen", "Soldier" }) Assert.Contains(kingdoms.life, p => p.themeRole == role);
            // Every palace must house a King or Queen, and the number of palaces must equal the
            // number of settlements.
            Assert.All(kingdoms.huts.Where(h => h.themeRole == "Palace"), h => Assert.Contains(kingdoms.life, p => p.home == h.id && (p.themeRole == "King" || p.themeRole == "Queen")));
            Assert.Equal(kingdoms.villages.Count, kingdoms.huts.Count(h => h.themeRole == "Palace"));
            // The topic index is found by name in WorldState.Topics, so the check holds whatever
            // order that table keeps.
            int railways = Array.FindIndex(WorldState.Topics, t => t.name == "Railways");
            Assert.Contains(industry.researchLedger, r => r.topic == railways);
            Assert.Contains(industry.huts, h => h.catalogTool == (int)Tool.StructureFactoryHall);
            Assert.Contains(industry.vehicles, v => v.kind == 2 && v.route.Count > 1);
        }

        /// <summary>
        /// One group with six founders on a 40-cell map, so Single must find exactly one calendar
        /// or the test fails.
        /// </summary>
        static CivilizationCalendar FirstCalendar(bool procedural)
        {
            var p = new PlanetSetup { seed = 7, mapSize = 40, map = 0, autoLivingStart = true, probability = new ProbabilitySettings { enabled = true, proceduralCalendars = procedural } };
            p.population[0] = 6; p.society.groups = 1;
            return Build(p).calendars.Single();
        }

        [Fact]
        public void ProceduralCalendarsAreDrawnWhileCulturalOnesKeepTheirTable()
        {
            CivilizationCalendar cultural = FirstCalendar(false), drawn = FirstCalendar(true);
            Assert.Equal(12, cultural.months.Length);
            Assert.Matches("^(Lunar|Solar) calendar of ", cultural.name);
            Assert.DoesNotMatch("^(Lunar|Solar) calendar of ", drawn.name);
            // A drawn calendar's month lengths must sum to 354 days when its kind is 0, and to 365
            // otherwise.
            Assert.Equal(drawn.kind == 0 ? 354 : 365, drawn.months.Sum());
            Assert.DoesNotContain(drawn.monthNames, n => n.StartsWith("Moon") || n.StartsWith("Month"));
        }

        // Two eggs of a designed deer hatch after the given number of years.
        static int[] Hatch(bool evolution, float years, out WorldState w)
        {
            // The clock is set to years × 365 days. A nest with .01 left hatches its two eggs
            // within the 0.1 step, and the design id of every living thing is returned, so the
            // grass world must hold no other life.
            w = WorldLifeTests.GrassWorld();
            w.SetupProbability(new ProbabilitySettings { enabled = true, evolution = evolution });
            LifeDesign d = w.RegisterDesign(LifeDesign.From(Species.Deer));
            w.time = years * 365 * w.DayLength;
            w.eggNests.Add(new EggNest { species = Species.Deer, designId = d.id, eggs = 2, remaining = .01f, mother = -1, father = -1 });
            w.Step(.1f);
            return w.life.Select(p => p.designId).ToArray();
        }

        [Fact]
        public void AfterAThousandYearsEvolutionGivesNewbornsTheNextGeneration()
        {
            // Evolution off at 1000 years and evolution on at 999 both keep design 1. Only
            // evolution on at 1000 years gives the newborns design 2, which must be generation 1
            // with lineage -1, be marked generated and differ in size from design 1.
            Assert.Equal(new[] { 1, 1 }, Hatch(false, 1000, out _));
            Assert.Equal(new[] { 1, 1 }, Hatch(true, 999, out _));
            int[] born = Hatch(true, 1000, out WorldState w);
            Assert.Equal(new[] { 2, 2 }, born);
            LifeDesign next = w.Design(2);
            Assert.Equal((1, -1, true), (next.evolutionGeneration, next.lineage, next.generated));
            Assert.NotEqual(w.Design(1).size, next.size);
        }
    }
}
