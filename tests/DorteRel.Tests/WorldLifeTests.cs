/*
 * Tests of the world's life through WorldState: research trials and discoveries, faith profiles in
 * JSON, diplomacy between two nations, the conversation key, what a villager knows of space and
 * flying cars, and the daily schedule of a worker.
 */
using System;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class WorldLifeTests
    {
        // A small grass world that ticks; needs are off so nobody strays after food or water.
        internal static WorldState GrassWorld()
        {
            // The tiles are filled by hand with grass instead of by Generate, so nothing else
            // stands on this world.
            var w = new WorldState { mapSize = 20, hasPlanet = true, seed = 7 };
            w.tiles = new Tile[w.mapSize * w.mapSize];
            for (int c = 0; c < w.tiles.Length; c++) w.tiles[c] = WorldState.MakeTile(Ground.Grass);
            w.rules.needs = false;
            return w;
        }

        static Person Adult(WorldState w, int id, string name)
        {
            // The person is added to life directly rather than spawned, with fixed health, age and
            // intelligence.
            var p = new Person { id = id, name = name, species = Species.Human, hp = 100, age = 30, intelligence = 100 };
            w.life.Add(p);
            return p;
        }

        [Fact]
        public void FourDaysOfTrialsTeachATopicAndTheLedgerRecordsIt()
        {
            WorldState w = GrassWorld();
            Person p = Adult(w, 1, "Ada");
            ResearchTopic first = WorldState.Topics[0];
            // Three days and one more second give three trials on the first topic, which is not
            // yet enough to know it.
            w.Step(w.DayLength * 3 + 1);
            Assert.Equal(3, w.TopicTrials(p, first));
            Assert.False(w.Knows(p, first));
            // A fourth day teaches the topic, and the ledger credits topic 0 to Ada.
            w.Step(w.DayLength);
            Assert.True(w.Knows(p, first));
            Assert.Contains(w.researchLedger, r => r.topic == 0 && r.inventor == "Ada");
        }

        [Fact]
        public void AnExportedFaithImportsAsTheSameProfileAndABadOneIsRefused()
        {
            WorldState w = GrassWorld();
            // UpgradeFaith062 runs before the catalog is read.
            w.UpgradeFaith062();
            string json = w.ExportFaithJson062(w.FaithCatalog062(true)[0].key);
            // Import stores the profile under a new key prefixed "custom.", and exporting that key
            // reproduces the same JSON exactly.
            Assert.True(w.ImportFaithJson062(json, out string key, out _));
            Assert.StartsWith("custom.", key);
            Assert.Equal(json, w.ExportFaithJson062(key));
            int count = w.FaithCatalog062(true).Count;
            // The replacement depends on the export writing "schema": 1 with a space. Schema 2 is
            // refused, gives a null key, and leaves the catalog size unchanged.
            Assert.False(w.ImportFaithJson062(json.Replace("\"schema\": 1", "\"schema\": 2"), out string bad, out _));
            Assert.Null(bad);
            Assert.Equal(count, w.FaithCatalog062(true).Count);
        }

        // Nation 1 asks nation 2, at war with it, for peace; the envoy arrives within six seconds.
        static (Treaty, float) AskPeace(float weariness)
        {
            WorldState w = GrassWorld();
            w.nations.Add(new Nation { id = 1, name = "East", treasury = 5, civilization061 = new CivilizationState061() });
            w.nations.Add(new Nation { id = 2, name = "West", treasury = 5, civilization061 = new CivilizationState061 { warWeariness = weariness } });
            var t = new Treaty { a = 1, b = 2, trust = -.6f, status061 = DiplomaticStatus061.War };
            w.treaties.Add(t);
            Assert.True(w.RequestDiplomacy061(1, 2, DiplomaticAction061.Peace, out _));
            // The treasury is read right after the request. The test later expects 4 from a start
            // of 5, so the request costs 1.
            float treasury = w.nations[0].treasury;
            // Six seconds give the envoy time to arrive.
            w.Step(6);
            return (t, treasury);
        }

        [Fact]
        public void PeaceIsAcceptedByAWearyNationAndRefusedByAFreshOne()
        {
            var (weary, treasury) = AskPeace(.3f);
            Assert.Equal(4f, treasury);
            // A war weariness of .3 accepts peace: the status becomes Armistice and trust rises
            // from -.6 to -.5.
            Assert.Equal(DiplomaticStatus061.Armistice, weary.status061);
            Assert.Equal(-.5f, weary.trust, 3);
            var (fresh, _) = AskPeace(0f);
            Assert.Equal(DiplomaticStatus061.War, fresh.status061);
            // With no weariness the war goes on, and trust falls from -.6 to -.65.
            Assert.Equal(-.65f, fresh.trust, 3);
        }

        [Fact]
        public void TheConversationKeyHoldsUntilThePersonChanges()
        {
            WorldState w = GrassWorld();
            // Needs are switched on so that the hunger set below counts in the facts.
            w.rules.needs = true;
            Person p = Adult(w, 1, "Ada");
            string key = w.ConversationFacts(p).Key;
            // Two reads with nothing changed give the same key.
            Assert.Equal(key, w.ConversationFacts(p).Key);
            p.hunger = 90;
            ConversationFacts063 hungry = w.ConversationFacts(p);
            // A hunger of 90 changes the key and sets the scene to Hunger.
            Assert.NotEqual(key, hungry.Key);
            Assert.Equal(ConversationScene063.Hunger, hungry.scene);
        }

        [Fact]
        public void VillagersKnowOfSpaceAndFlyingCarsOnceTheWorldHasThem()
        {
            WorldState w = GrassWorld();
            Person p = Adult(w, 1, "Ada");
            ConversationFacts063 early = w.ConversationFacts(p);
            Assert.False(early.knowsSpace || early.knowsFlyingCar);
            // Before the world has rockets, a sentence about one is refused.
            Assert.False(ConversationRules063.TechnologyAllowed(early, "A rocket needs careful preparation."));
            // The flying car is painted on a road at cell 30, and spaceStage061 moves to 1.
            Assert.True(w.Paint(Tool.Road, 30) && w.Paint(Tool.FlyingCar, 30));
            w.spaceStage061 = 1;
            ConversationFacts063 later = w.ConversationFacts(p);
            Assert.True(later.knowsSpace && later.knowsFlyingCar);
            Assert.True(ConversationRules063.TechnologyAllowed(later, "A rocket needs careful preparation."));
            // The character context then mentions space travel.
            Assert.Contains("space travel; walking", DorteRelGame.CharacterContext(w, p));
        }

        [Fact]
        public void AWorkerIsAtWorkByDayAndAsleepAtHomeByNight()
        {
            WorldState w = GrassWorld();
            // On this 20-wide grid the home at cell 22 is on row 1 and the work building at cell
            // 44 is on row 2.
            Hut home = new Hut { id = 10, cell = 22 }, work = new Hut { id = 11, cell = 44 };
            w.huts.Add(home); w.huts.Add(work);
            // Ids are tried from 1 upward until the schedule for these arguments is not a night
            // shift, so the worker works by day.
            int id = 1;
            while (LivingNightRules062.Schedule(id, 10, w.seed, false, true).nightShift) id++;
            Person p = Adult(w, id, "Ada");
            p.home = 10; p.employmentBuilding = 11;
            // Schedule is called again with the same arguments, so it returns the same day
            // schedule found above.
            DailySchedule062 s = LivingNightRules062.Schedule(id, 10, w.seed, false, true);
            float dawn = w.DayPhase; // the phase at time 0
            // The dawn phase is subtracted so the world's phase lands .05 after workStart; Phase
            // turns the difference into a fraction of the day.
            w.time = LivingNightRules062.Phase(s.workStart + .05f - dawn) * w.DayLength;
            Assert.Equal(1, w.PresenceForBuilding062(work).workers);
            Assert.EndsWith("Now: Working hours", w.LivingScheduleSummary062(p));
            // Placing the time .05 after sleepStart puts the worker asleep at home.
            w.time = LivingNightRules062.Phase(s.sleepStart + .05f - dawn) * w.DayLength;
            Assert.Equal(1, w.PresenceForBuilding062(home).sleeping);
            Assert.EndsWith("Now: Asleep", w.LivingScheduleSummary062(p));
            // An asleep worker cannot be drawn into ambient talk.
            Assert.False(w.CanAmbientTalk063(p));
        }
    }
}
