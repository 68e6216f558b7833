/*
 * Tests of farms and hearths through WorldState: households of a farming start sow and grow lots
 * beside their homes, only households that know cultivation farm, a channel waters the farm beside
 * it, a kill leaves a hide, and at night occupied homes burn their hearths and a paid lamp burns,
 * but not by day.
 */
using System.Linq;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class FarmAndHearthTests
    {
        // "First farming communities" on a 40-cell map.
        static WorldState FarmingStart() => NewWorldTests.Build(HistoricalStarts.Create(2, 40, 11));

        /// <summary>
        /// Switches needs on and weather off, so the channel test's comparison of two farms is run
        /// without weather.
        /// </summary>
        static WorldState Grass()
        {
            WorldState w = WorldLifeTests.GrassWorld();
            w.rules.needs = true; w.rules.weather = false;
            return w;
        }

        [Fact]
        public void FarmingHouseholdsSowAndGrowLotsBesideTheirHomes()
        {
            // One day is enough for a farming start to mark farm tiles. Each farm's farmHome must
            // name a hut that knows cultivation, at least one lot must already carry a crop, and a
            // channel must exist somewhere.
            WorldState w = FarmingStart();
            w.Step(w.DayLength);
            Tile[] farms = w.tiles.Where(t => t.farm).ToArray();
            Assert.NotEmpty(farms);
            Assert.All(farms, t => Assert.Contains(w.huts, h => h.id == t.farmHome && h.archiveCultivation));
            Assert.Contains(farms, t => t.crop > 0);
            Assert.Contains(w.tiles, t => t.channel);
        }

        [Fact]
        public void OnlyHouseholdsThatKnowCultivationFarm()
        {
            var w = new WorldState { seed = 7, mapSize = 40 };
            w.Generate(true);
            w.Step(w.DayLength);
            // A fresh seed-7 world makes no farm in its first day. Setting the lowest sectorKnown
            // bit on every person then lets the next day produce a farm owned by one of their
            // homes.
            Assert.DoesNotContain(w.tiles, t => t.farm);
            foreach (Person p in w.life) p.sectorKnown |= 1;
            w.Step(w.DayLength);
            Assert.Contains(w.tiles, t => t.farm && w.life.Any(p => p.home == t.farmHome));
        }

        [Fact]
        public void AChannelWatersTheFarmBesideItInDryWeather()
        {
            WorldState w = Grass();
            // Tile 45 gets the channel on tile 46 while tile 145 gets none. After 20 time units
            // the watered farm must lead in both moisture and crop.
            Tile irrigated = w.tiles[45], dry = w.tiles[145];
            irrigated.farm = dry.farm = w.tiles[46].channel = true;
            w.Step(20);
            Assert.True(irrigated.moisture > dry.moisture && irrigated.crop > dry.crop);
        }

        [Fact]
        public void APredatorsKillLeavesAHide()
        {
            WorldState w = Grass();
            Person wolf = w.Spawn(Species.Wolf, 44), rabbit = w.Spawn(Species.Rabbit, 46);
            // A hungry wolf and a one-hit-point rabbit, so the kill happens within the three units
            // stepped. The hide is looked for on the rabbit's tile, 46.
            wolf.hunger = 90; rabbit.hp = 1; rabbit.wait = 10;
            w.Step(3);
            Assert.DoesNotContain(w.life, p => p.id == rabbit.id);
            Assert.True(w.tiles[46].hideStock >= 1);
        }

        [Fact]
        public void OccupiedHomesBurnTheirHearthsAndPaidLampsBurnAtNightButNotByDay()
        {
            WorldState w = FarmingStart();
            Village v = w.villages[0];
            // Takes the land cell nearest the anchor by Manhattan distance where a dirt road may
            // go. OrderBy is stable, so ties fall to the lowest cell index.
            int road = Enumerable.Range(0, w.tiles.Length).Where(c => w.Land(c) && w.PlacementIssue(Tool.DirtRoad, c, 0) == null)
                .OrderBy(c => System.Math.Abs(w.GridX(c) - w.GridX(v.anchor)) + System.Math.Abs(w.GridZ(c) - w.GridZ(v.anchor))).First();
            Assert.True(w.Paint(Tool.DirtRoad, road) && w.TryPlaceStreetLamp062(road, v.id, out _));
            StreetLamp062 lamp = w.streetLamps062[0];
            // The test relies on 3.5 days from the farming start landing at night, and on 4.2 days
            // (after the further 0.7) landing by day.
            w.Step(w.DayLength * 3.5f);
            Assert.Contains(w.huts, h => h.hearth > 0 && w.BuildingSmokeActivity062(h) > 0);
            Assert.Contains(w.huts, h => w.BuildingLightLevel062(h) > 0);
            Assert.True(w.StreetLampLightLevel062(lamp) > 0);
            w.Step(w.DayLength * .7f);
            // By day every hut's hearth must be out and every hut unlit, not just most of them.
            Assert.All(w.huts, h => Assert.True(h.hearth <= 0 && w.BuildingLightLevel062(h) <= 0));
            Assert.Equal(0f, w.StreetLampLightLevel062(lamp));
        }
    }
}
