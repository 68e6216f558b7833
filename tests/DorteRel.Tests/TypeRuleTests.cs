/*
 * Tests of the rules the game's record types carry: the society menu's Normalize, event cards
 * grouped and paged by six, the 13-bit notification mask and the alert queue, functional anatomy,
 * the space programme's rules and the supplies a person carries.
 */
using System;
using System.Collections.Generic;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class SocietySetupTests
    {
        [Fact]
        public void NormalizeClampsValuesAndKeepsOneRuleForEachKnownTrait()
        {
            // A setup with default values normalizes to a single group.
            Assert.Single(NewNormalized(new SocietySetup()).people);
            var s = NewNormalized(new SocietySetup { maxLife = -5, groups = 20, people = null });
            // maxLife of -5 clamps to 0 and 20 groups to 12. With people null, 12 groups are
            // created, the first named "Group 1".
            Assert.Equal((0, 12, 12, "Group 1"), (s.maxLife, s.groups, s.people.Count, s.people[0].name));
            StartingGroup g = s.people[0];
            // The group is changed after the first Normalize, so the second call must catch the
            // out-of-range perk and percent.
            g.perk = 99; g.perkPercent = 150;
            // The list has a duplicate trait 3, a null entry and trait 500.
            g.traits = new List<TraitDistribution> { new TraitDistribution { trait = 3, percent = 130 }, new TraitDistribution { trait = 3, percent = 10 }, null, new TraitDistribution { trait = 500 } };
            s.Normalize();
            // Only one trait 3 remains, at 100, which is the first entry clamped down from 130.
            // The null entry and trait 500 are dropped.
            Assert.Equal((3, 100), (Assert.Single(g.traits).trait, g.traits[0].percent));
            // An out-of-range perk resets to -1 and the percent clamps to 100.
            Assert.Equal((-1, 100), (g.perk, g.perkPercent));
        }

        static SocietySetup NewNormalized(SocietySetup s) { s.Normalize(); return s; }
    }

    public class EventPresentationTests
    {
        /// <summary>
        /// Records default to the Birth kind and always carry a time.
        /// </summary>
        static EventRecord063 Record(int id, float time, string text, ChronicleKind061 kind = ChronicleKind061.Birth) =>
            new EventRecord063 { id = id, time = time, hasTime = true, kind = kind, text = text };

        [Fact]
        public void GroupsMatchingRecordsWithinTheWindowUpToTheLimit()
        {
            // Ids 3 and 2 are 5 apart in time, and their texts differ only by a doubled space. Id
            // 1 is 55 earlier than id 2.
            var records = new List<EventRecord063> { Record(3, 100, "A born"), Record(2, 95, "A  born"), Record(1, 40, "A born") };
            List<EventCard063> cards = EventPresentationRules063.Group(records, 12, 720);
            Assert.Equal(2, cards.Count);
            // The first card takes id 3 as its latest and 95 as its earliest time, so the doubled
            // space still matched.
            Assert.Equal((3, 2, 95f), (cards[0].latest.id, cards[0].Count, cards[0].FirstTime));
            Assert.Equal(1, cards[1].Count);
            // With a last argument of 1, a single card comes back.
            Assert.Single(EventPresentationRules063.Group(records, 12, 1));
            records[1].kind = ChronicleKind061.Death;
            // Once the kinds differ the pair no longer merges, giving three cards.
            Assert.Equal(3, EventPresentationRules063.Group(records, 12, 720).Count);
        }

        [Fact]
        public void PagesOfSixAndTheNotificationMask()
        {
            // Six cards fit on a page and pages are zero-based: 6 cards still end on page 0, while
            // 7 reach page 1.
            Assert.Equal((0, 0, 1), (EventPresentationRules063.LastPage(0), EventPresentationRules063.LastPage(6), EventPresentationRules063.LastPage(7)));
            // 13 cards span pages 0 to 2, so page 5 clamps to 2 and page -1 clamps to 0.
            Assert.Equal((2, 0), (EventPresentationRules063.ClampPage(5, 13), EventPresentationRules063.ClampPage(-1, 13)));
            // 8191 is 2^13 - 1, every kind's bit set. Clearing the Death bit disables only Death.
            int mask = 8191 & ~(1 << (int)ChronicleKind061.Death);
            Assert.False(EventPresentationRules063.Enabled(mask, ChronicleKind061.Death));
            Assert.True(EventPresentationRules063.Enabled(mask, ChronicleKind061.Space));
        }

        [Fact]
        public void AlertQueueRaisesOnlyNewEventsAndDropsDisabledCards()
        {
            var chronicle = new List<ChronicleEvent061> { new ChronicleEvent061 { id = 1, time = 1, text = "Old news" } };
            var queue = new EventAlertQueue063();
            // Reset marks the existing chronicle as seen, so "Old news" is never raised.
            queue.Reset(chronicle);
            chronicle.Add(new ChronicleEvent061 { id = 2, time = 10, text = "Ann was born", kind = ChronicleKind061.Birth });
            chronicle.Add(new ChronicleEvent061 { id = 3, time = 12, text = "Ann was born", kind = ChronicleKind061.Birth });
            chronicle.Add(new ChronicleEvent061 { id = 4, time = 13, text = "Bo died", kind = ChronicleKind061.Death });
            queue.Observe(chronicle, 8191, 5);
            // A second Observe of the same chronicle must not queue its events again.
            queue.Observe(chronicle, 8191, 5);
            int noDeaths = 8191 & ~(1 << (int)ChronicleKind061.Death);
            EventCard063 card = queue.Take(noDeaths);
            // The two births at times 10 and 12 share one card, with id 3 as the latest and 10 as
            // the first time.
            Assert.Equal((3, 2, 10f), (card.latest.id, card.Count, card.FirstTime));
            // The death card was disabled when taken and is dropped, not kept, so even re-enabling
            // every kind returns nothing.
            Assert.Null(queue.Take(noDeaths));
            Assert.Null(queue.Take(8191));
        }
    }

    public class AnatomyTests
    {
        /// <summary>
        /// Height and reach default to 0 for parts where they play no part.
        /// </summary>
        static FunctionalPartSample Part(LifePartFunction f, float size, float height = 0, float reach = 0) => new FunctionalPartSample(f, size, height, reach);

        [Fact]
        public void PartsAddToTheirCapabilityAndFoodCost()
        {
            var parts = new List<FunctionalPartSample> { Part(LifePartFunction.Leg, .5f, 0, .125f), Part(LifePartFunction.Eye, .5f, 1.5f),
                Part(LifePartFunction.Leg, .5f, 2, .5f), Part(LifePartFunction.Decorative, 2), Part(LifePartFunction.OmnivoreMouth, 1) };
            // Two legs, an eye, a decorative part and an omnivore mouth give the expected
            // capability values.
            AnatomyCapabilities c = FunctionalAnatomy.Evaluate(parts, true);
            Assert.Equal(1.875f, c.locomotion, 3);
            Assert.Equal(1.25f, c.senses, 3);
            Assert.Equal((1.25f, 1.25f, 1f), (c.plantFeeding, c.meatFeeding, c.flight));
            Assert.Equal(1.25f, c.metabolicCost, 3);
            c = FunctionalAnatomy.Evaluate(new List<FunctionalPartSample> { Part(LifePartFunction.Armour, 10) }, false);
            // Armour of size 10 alone gives defence 3, metabolic cost 1, and no locomotion, since
            // no leg is present.
            Assert.Equal((3f, 0f, 1f), (c.defence, c.locomotion, c.metabolicCost));
        }
    }

    public class SpaceRuleTests
    {
        [Fact]
        public void LiveMissionsGoodsAndTravelTimes()
        {
            // null, a holding mission and a completed mission separate live missions from finished
            // ones.
            Assert.False(SpaceRules061.Live(null));
            Assert.True(SpaceRules061.Live(new SpaceMission061 { stage = SpaceMissionStage061.Holding }));
            Assert.False(SpaceRules061.Live(new SpaceMission061 { stage = SpaceMissionStage061.Completed }));
            var goods = new float[FunctionalEconomyRules059.GoodsCount];
            Assert.True(SpaceRules061.ValidGoods(goods));
            // Goods arrays must have exactly GoodsCount entries and contain neither negative
            // values nor NaN.
            Assert.False(SpaceRules061.ValidGoods(new float[FunctionalEconomyRules059.GoodsCount - 1]));
            goods[2] = -1;
            Assert.False(SpaceRules061.ValidGoods(goods));
            goods[2] = float.NaN;
            Assert.False(SpaceRules061.ValidGoods(goods));
            // Expected values for the three mission kinds: 72, 15 and 180.
            Assert.Equal((72f, 15f, 180f), (SpaceRules061.TravelSeconds(10, 30, SpaceMissionKind061.Survey),
                SpaceRules061.TravelSeconds(10, 10, SpaceMissionKind061.Station), SpaceRules061.TravelSeconds(3, 50, SpaceMissionKind061.Colony)));
        }
    }

    public class PersonTests
    {
        [Fact]
        public void SuppliesAndKeyedHoldingsAreSummedByKind()
        {
            var p = new Person();
            p.supplies.Add(new SupplyStack { kind = Supply.FishingRod, amount = 2 });
            p.supplies.Add(new SupplyStack { kind = Supply.Basket, amount = 5 });
            p.supplies.Add(new SupplyStack { kind = Supply.FishingRod, amount = 1.5f });
            // The two fishing-rod stacks add up to 2 + 1.5 = 3.5, and a kind with no stack gives
            // 0.
            Assert.Equal((3.5f, 0f), (WorldState.ItemCount(p, Supply.FishingRod), p.Supply(Supply.Cord)));
            p.economicGoods[29] = 4;
            // "manifest_29" reads economicGoods index 29, while unset index 30 and "money" on a
            // fresh person read 0.
            Assert.Equal((4f, 0f, 0f), (p.BehaviourMoney("manifest_29"), p.BehaviourMoney("manifest_30"), p.BehaviourMoney("money")));
        }
    }
}
