/*
 * Tests of the world's tick and edits: a simulated day moves time and needs (and not the needs
 * with rules.needs off), a hungry person walks to food and eats, the tick in slices marks itself
 * as stepping, Paint places structures where PlacementIssue allows, and a refit that the owner
 * cannot pay takes nothing.
 */
using System.Linq;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// Every world is 40 cells wide with a fixed seed, so the searches for cells below find the
        /// same ones each run.
        /// </summary>
        static WorldState World(int seed, bool living)
        {
            var w = new WorldState { seed = seed, mapSize = 40 };
            w.Generate(living);
            return w;
        }

        [Fact]
        public void ADayMovesTimeAndNeedsOnlyWhileNeedsAreOn()
        {
            // A fresh world with the same seed runs the day once with needs on and once with needs
            // off, so only that rule differs.
            foreach (bool needs in new[] { true, false })
            {
                WorldState w = World(7, true);
                w.rules.needs = needs;
                Person p = w.life.First(x => x.species == Species.Human);
                float time = w.time, hunger = p.hunger, thirst = p.thirst, fatigue = p.fatigue;
                w.Step(w.DayLength);
                // The clock advances by exactly one DayLength, within three decimal places.
                Assert.Equal(time + w.DayLength, w.time, 3);
                if (needs) Assert.True(p.hunger > hunger && p.thirst > thirst && p.fatigue > fatigue);
                else Assert.Equal((hunger, thirst, fatigue), (p.hunger, p.thirst, p.fatigue));
            }
        }

        [Fact]
        public void AHungryPersonWalksToFoodNearbyAndEats()
        {
            WorldState w = World(3, false);
            // All tile food is removed so the only food left is the 5 placed next to the person.
            foreach (Tile t in w.tiles) t.food = 0;
            // Cell c + 1 must also be land at the same height, so the person can step onto it.
            int cell = Enumerable.Range(0, w.tiles.Length).First(c => w.Land(c) && w.Land(c + 1) && w.BuildingAt(c) == null && w.tiles[c].elevation == w.tiles[c + 1].elevation);
            Person p = w.Spawn(Species.Human, cell);
            // With no carried food, the hunger can only fall by eating from the tile.
            p.hunger = 90; p.food = 0; w.tiles[cell + 1].food = 5;
            w.Step(2f);
            Assert.True(p.hunger < 90);
            Assert.True(w.tiles[cell + 1].food < 5);
            // Hunger falls and the tile loses food while carried food stays 0, so the person eats
            // on the spot rather than picking food up.
            Assert.Equal(0f, p.food);
        }

        [Fact]
        public void SteppingIsMarkedOnlyWhileATickRuns()
        {
            WorldState w = World(7, true);
            int slices = 0;
            // The second and third arguments slice one second of simulation. IsStepping must be
            // true at every yielded slice.
            foreach (int progress in w.SimulateStep(1f, 24, 1024)) { Assert.True(w.IsStepping); slices++; }
            Assert.True(slices > 1);
            // After the last slice the flag clears, and the clock has advanced by the one second
            // asked for.
            Assert.False(w.IsStepping);
            Assert.Equal(1f, w.time, 3);
            // Breaking out disposes the iterator after its first slice, and the flag must still
            // read false afterwards.
            foreach (int progress in w.SimulateStep(1f, 24, 1024)) break;
            Assert.False(w.IsStepping);
        }

        [Fact]
        public void PaintBuildsWherePlacementAllowsAndReportsWhyNot()
        {
            WorldState w = World(3, false);
            // A null PlacementIssue means the site is allowed, so the first such cell is used.
            int site = Enumerable.Range(0, w.tiles.Length).First(c => w.PlacementIssue(Tool.StructureGranary, c, 0) == null);
            int huts = w.huts.Count, revision = w.revision;
            Assert.True(w.Paint(Tool.StructureGranary, site));
            // The new building records the tool that placed it, adds one entry to huts, and
            // changes revision.
            Assert.Equal((int)Tool.StructureGranary, w.BuildingAt(site).catalogTool);
            Assert.Equal(huts + 1, w.huts.Count);
            Assert.NotEqual(revision, w.revision);
            // Once the site is occupied, PlacementIssue gives the reason and Paint refuses the
            // same site.
            Assert.Equal("Another building or ruin stands here.", w.PlacementIssue(Tool.StructureGranary, site, 0));
            Assert.False(w.Paint(Tool.StructureGranary, site));
            int water = Enumerable.Range(0, w.tiles.Length).First(c => !w.Land(c));
            Assert.Equal("Buildings need dry land.", w.PlacementIssue(Tool.StructureGranary, water, 0));
            Assert.False(w.Paint(Tool.StructureGranary, water));
            // Neither refused paint added a building.
            Assert.Equal(huts + 1, w.huts.Count);
        }

        [Fact]
        public void ARefitTheOwnerCannotPayTakesNothing()
        {
            WorldState w = World(3, false);
            // The cell must not be in the last column, so c + 1 is on the same row and the road
            // ends up beside the hut.
            int cell = Enumerable.Range(0, w.tiles.Length).First(c => c % w.GridSize < w.GridSize - 1 && w.FootprintIssue(Tool.Hut, c) == null && w.PlacementIssue(Tool.Road, c + 1, 0) == null && w.Land(c + 1));
            Hut home = w.Build(cell, false, Tool.Hut);
            // The car is painted on the road cell and belongs to the hut just built.
            Assert.True(w.Paint(Tool.Road, cell + 1) && w.Paint(Tool.Car, cell + 1));
            TransportVehicle v = w.vehicles[0];
            Assert.Equal((home.id, 0), (v.ownerHome, v.visualGeneration062));
            // Raising archiveModern to 1024 makes generation 1 available.
            home.archiveModern = 1024;
            Assert.Equal(1, w.AvailableVehicleGeneration062(0));
            Assert.True(w.TryAddFacilityStock(home, MarketGood.Steel, 2));
            Assert.False(w.TryUpgradeVehicleModel062(v.id, out _));
            // With 2 steel and no components the upgrade fails, and the steel is still 2, so
            // nothing is taken.
            Assert.Equal((0, 2f, 0f), (v.visualGeneration062, w.Stock(home, MarketGood.Steel), w.Stock(home, MarketGood.Components)));
            // An addition one above capacity is refused whole, leaving components at 0.
            Assert.False(w.TryAddFacilityStock(home, MarketGood.Components, w.FacilityStockCapacity(home, MarketGood.Components) + 1));
            Assert.Equal(0f, w.Stock(home, MarketGood.Components));
            Assert.True(w.TryAddFacilityStock(home, MarketGood.Components, 2));
            Assert.True(w.TryUpgradeVehicleModel062(v.id, out _));
            // With 2 components the upgrade succeeds. It uses up both the 2 steel and the 2
            // components and moves the car to generation 1.
            Assert.Equal((1, 0f, 0f), (v.visualGeneration062, w.Stock(home, MarketGood.Steel), w.Stock(home, MarketGood.Components)));
        }
    }
}
