/*
 * Tests of the game's standalone rules: path finding, transport escrow and fares, the economy's
 * all-or-nothing transfers, day schedules and night light, the local model's reply protocol and
 * endpoint guard, conversation checks, paging, habitat limits, border conflicts, the structure
 * catalog and the Spanish interface table shipped beside the code.
 */
using System;
using System.Collections.Generic;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    /// <summary>
    /// Each test builds its own BudgetedGridNavigation, so retained searches and LastStatus never
    /// carry over between tests.
    /// </summary>
    public class NavigationTests
    {
        // An open square grid with a wall down column 2 that leaves row 0 free, so the path must
        // go round the top.
        sealed class WallGrid : INavigationGrid
        {
            /// <summary>
            /// With Side 5 a cell index is row * 5 + column, so cells 0 to 24 form the grid and
            /// cell 20 is the bottom-left corner.
            /// </summary>
            public int Side => 5;
            public bool CanStart(int cell) => cell >= 0 && cell < 25;
            /// <summary>
            /// The wall is cells 7, 12, 17 and 22: column 2 below row 0. Cell 2 stays open as the
            /// only gap between the left and right halves.
            /// </summary>
            public bool CanEnter(int cell) => CanStart(cell) && !(cell % 5 == 2 && cell / 5 > 0);
            /// <summary>
            /// Only the destination is checked, so any step into an enterable cell is allowed,
            /// whatever cell it comes from.
            /// </summary>
            public bool CanTraverse(int from, int to) => CanEnter(to);
        }

        [Fact]
        public void FindsAPathAroundAWallAcrossSeveralSlices()
        {
            var nav = new BudgetedGridNavigation(new WallGrid());
            // Start 20 and goal 24 sit on opposite sides of the wall. With a final argument of 1,
            // the first call cannot finish and must report Deferred.
            List<int> path = nav.Find(20, 24, 0, 0f, 1);
            Assert.Equal(NavigationStatus.Deferred, nav.LastStatus);
            // The same start and goal are asked again, with the fourth argument rising by .01 per
            // call, until the search finishes or 99 more calls pass.
            for (int i = 1; i < 100 && nav.LastStatus == NavigationStatus.Deferred; i++) path = nav.Find(20, 24, 0, i * .01f, 1);
            Assert.Equal(NavigationStatus.Found, nav.LastStatus);
            // The returned list ends at the goal. The wall forces it through cell 2 and keeps it
            // out of cell 12.
            Assert.Equal(24, path[path.Count - 1]);
            Assert.Contains(2, path);
            Assert.DoesNotContain(12, path);
        }

        [Fact]
        public void ReportsUnreachableGoalsAndDefersPastFourSearches()
        {
            var nav = new BudgetedGridNavigation(new WallGrid());
            // Goal 12 is a wall cell that CanEnter refuses, so the search ends at once with an
            // empty list rather than a deferral.
            Assert.Empty(nav.Find(0, 12, 0, 0f));
            Assert.Equal(NavigationStatus.Unreachable, nav.LastStatus);
            // Three deferred searches start from cell 4, to goals 20, 21 and 23. Goal 22 is
            // skipped because it is a wall cell and would be reported unreachable at once.
            for (int goal = 20; goal < 24; goal++) if (goal != 22) nav.Find(4, goal, 0, 0f, 1);
            // A fourth search with a different start makes four unfinished searches held at the
            // same time.
            nav.Find(3, 20, 0, 0f, 1);
            Assert.Equal(4, nav.RetainedSearchCount);
            // A fifth distinct search is deferred while the retained count stays at 4, so no more
            // than four searches are kept.
            nav.Find(9, 20, 0, 0f, 1);
            Assert.Equal(NavigationStatus.Deferred, nav.LastStatus);
            Assert.Equal(4, nav.RetainedSearchCount);
        }
    }

    public class TransportTests
    {
        [Fact]
        public void EscrowReservesThenSettlesOrRefunds()
        {
            float balance = 10, escrow = 0, seller = 0, carrier = 0;
            // Reserving 6 of 10 leaves a balance of 4 and puts 6 in escrow.
            Assert.True(TransportRules059.Reserve(ref balance, ref escrow, 6));
            // The balance of 4 would cover 1, yet the reserve fails while escrow still holds 6. A
            // later reserve of 3 from the same balance succeeds once escrow is empty.
            Assert.False(TransportRules059.Reserve(ref balance, ref escrow, 1));
            // A split of 4 plus 1 against the 6 held is refused, and the escrow and both payees
            // stay as they were.
            Assert.False(TransportRules059.Settle(ref escrow, ref seller, ref carrier, 4, 1));
            Assert.Equal(6, escrow);
            // A split of 4 plus 2 matches the 6 held exactly, so escrow empties into the seller
            // and the carrier.
            Assert.True(TransportRules059.Settle(ref escrow, ref seller, ref carrier, 4, 2));
            Assert.Equal((4f, 2f, 0f, 4f), (seller, carrier, escrow, balance));
            Assert.True(TransportRules059.Reserve(ref balance, ref escrow, 3));
            // The refund returns the 3 just reserved, restoring the balance to 4 and leaving
            // escrow at 0.
            Assert.True(TransportRules059.Refund(ref escrow, ref balance));
            Assert.Equal((4f, 0f), (balance, escrow));
            // The balance is 4 and escrow is empty, so this reserve fails only because 5 exceeds
            // the balance.
            Assert.False(TransportRules059.Reserve(ref balance, ref escrow, 5));
        }

        [Fact]
        public void FaresDeparturesAndClearances()
        {
            // Expected values are fixed by these cases: 2 for (1, 0), 370 for (5000, 3), and 0
            // whenever the third argument is false.
            Assert.Equal(2, TransportRules059.Fare(1, 0, true));
            Assert.Equal(370, TransportRules059.Fare(5000, 3, true));
            Assert.Equal(0, TransportRules059.Fare(50, 3, false));
            Assert.Equal(10f, TransportRules059.Departure(7, 2, 5));
            Assert.True(TransportRules059.SweptOverlap(0, 0, 10, 0, 5, .5f));
            Assert.False(TransportRules059.SweptOverlap(0, 0, 10, 0, 5, .9f));
            // Only cell 5, the last cell of the route, counts as a boundary here.
            Func<int, bool> boundary = c => c == 5;
            var route = new[] { 1, 2, 3, 4, 5 };
            // The same route and boundary give opposite answers when the fifth argument changes
            // from 2 to 4.
            Assert.True(TransportRules059.OppositeInBlock(route, 0, 1, 3, 2, boundary));
            Assert.False(TransportRules059.OppositeInBlock(route, 0, 1, 3, 4, boundary));
        }
    }

    public class EconomyTests
    {
        [Fact]
        public void TransfersAndWagesAreAllOrNothing()
        {
            float from = 5, to = 2;
            // Moving 3 from 5 leaves 2 and raises the receiver from 2 to 5.
            Assert.True(FunctionalEconomyRules059.Transfer(ref from, ref to, 3));
            Assert.Equal((2f, 5f), (from, to));
            // Asking for 6 when only 2 is left fails, and neither side changes, so there is no
            // partial transfer.
            Assert.False(FunctionalEconomyRules059.Transfer(ref from, ref to, 6));
            Assert.Equal((2f, 5f), (from, to));
            float employer = 10, worker = 0, treasury = 0;
            // A wage of 10 at rate .1 takes all 10 from the employer: 9 goes to the worker and 1
            // to the treasury.
            Assert.True(FunctionalEconomyRules059.PayWage(ref employer, ref worker, ref treasury, 10, .1f));
            Assert.Equal((0f, 9f, 1f), (employer, worker, treasury));
            // The employer now has 0, so even a wage of 1 is refused.
            Assert.False(FunctionalEconomyRules059.PayWage(ref employer, ref worker, ref treasury, 1, .1f));
        }

        [Fact]
        public void ProductionNeedsInputsAndRoomAndPricesFollowScarcity()
        {
            // The recipe consumes 2 of good 0 and yields 3 of good 1.
            var recipe = new ProductionRecipe059("Test", 1, 0, false, new[] { new EconomicAmount((MarketGood)0, 2) }, new[] { new EconomicAmount((MarketGood)1, 3) });
            // Both arrays are sized to GoodsCount so each good has a stock slot and a room slot.
            float[] stock = new float[FunctionalEconomyRules059.GoodsCount], room = new float[FunctionalEconomyRules059.GoodsCount];
            for (int i = 0; i < room.Length; i++) room[i] = 10;
            stock[0] = 1;
            // Only 1 of the 2 required inputs is present, so production fails.
            Assert.False(FunctionalEconomyRules059.Produce(stock, room, recipe));
            stock[0] = 2; stock[1] = 8;
            // Inputs are present, but 8 + 3 = 11 would exceed the room of 10 for good 1. The run
            // is refused and nothing is consumed.
            Assert.False(FunctionalEconomyRules059.Produce(stock, room, recipe));
            Assert.Equal((2f, 8f), (stock[0], stock[1]));
            stock[1] = 7;
            // With 7 + 3 = 10 the output fits exactly, so both inputs go and good 1 reaches its
            // room.
            Assert.True(FunctionalEconomyRules059.Produce(stock, room, recipe));
            Assert.Equal((0f, 10f), (stock[0], stock[1]));
            MarketGood good = (MarketGood)0;
            // The second argument is the only one that differs: 0 gives a higher price than 20
            // with 10 held fixed.
            Assert.True(FunctionalEconomyRules059.Price(good, 0, 10, 0, 0, true) > FunctionalEconomyRules059.Price(good, 20, 10, 0, 0, true));
            // With all other arguments equal, a true final flag gives the higher price.
            Assert.True(FunctionalEconomyRules059.Price(good, 5, 10, 0, 0, true) > FunctionalEconomyRules059.Price(good, 5, 10, 0, 0, false));
            Assert.Equal(15f, FunctionalEconomyRules059.LoanLimit(30, 20, 5));
            Assert.Equal(15f, FunctionalEconomyRules059.ExchangeQuote(10, 2, 3));
        }
    }

    public class NightTests
    {
        [Fact]
        public void ScheduleSeparatesWorkAndSleep()
        {
            // Twenty ids are tried with the same other arguments, so no id among them may produce
            // a night shift.
            for (int id = 0; id < 20; id++)
            {
                DailySchedule062 s = LivingNightRules062.Schedule(id, 3, 7, false, false);
                Assert.False(s.nightShift);
                // A time .01 after workStart must be working and not sleeping, and a time just
                // after sleepStart the reverse, so the two periods do not overlap at those points.
                Assert.True(s.Working(s.workStart + .01f));
                Assert.False(s.Sleeping(s.workStart + .01f));
                Assert.True(s.Sleeping(s.sleepStart + .01f));
                Assert.False(s.Working(s.sleepStart + .01f));
            }
            // The window runs from .84 to .285 and still contains .05 but not .5, so it wraps past
            // the end of the day.
            Assert.True(LivingNightRules062.InWindow(.05f, .84f, .285f));
            Assert.False(LivingNightRules062.InWindow(.5f, .84f, .285f));
        }

        [Fact]
        public void NightAndLampReserve()
        {
            // Phase .5 gives no night and phase 0 gives full night.
            Assert.Equal(0f, LivingNightRules062.NightAmount(.5f));
            Assert.Equal(1f, LivingNightRules062.NightAmount(0f));
            float reserve = .01f;
            // The expected .5556 equals .01 / .018 to three places, and the call uses up the whole
            // reserve.
            Assert.Equal(.5556f, LivingNightRules062.BuyInterval(ref reserve, 2, .018f), 3);
            Assert.Equal(0f, reserve);
            // With the reserve at 0 the interval is 0.
            Assert.Equal(0f, LivingNightRules062.BuyInterval(ref reserve, 2, .018f));
        }
    }

    public class LocalModelTests
    {
        [Fact]
        public void ReplyProtocolAcceptsOnlyTheFlatSchema()
        {
            // The accepted reply is a flat object with schema 1, speech, intent and
            // targetPersonId, where -1 means no target.
            Assert.True(VillageReplyProtocol059.TryParse("{\"schema\":1,\"speech\":\"Hi\",\"intent\":\"rest\",\"targetPersonId\":-1}", out var reply, out var error));
            Assert.Equal(("Hi", "rest", -1), (reply.speech, reply.intent, reply.targetPersonId));
            Assert.Null(error);
            // The refused cases, in order: rest with a target, an unknown intent, text after the
            // object, an extra field without targetPersonId, a repeated schema key, and schema
            // given as a string.
            string[] refused = {
                "{\"schema\":1,\"speech\":\"Hi\",\"intent\":\"rest\",\"targetPersonId\":3}",
                "{\"schema\":1,\"speech\":\"Hi\",\"intent\":\"fly\",\"targetPersonId\":-1}",
                "{\"schema\":1,\"speech\":\"Hi\",\"intent\":\"rest\",\"targetPersonId\":-1} x",
                "{\"schema\":1,\"speech\":\"Hi\",\"intent\":\"rest\",\"mood\":\"ok\"}",
                "{\"schema\":1,\"schema\":1,\"speech\":\"Hi\",\"intent\":\"rest\"}",
                "{\"schema\":\"1\",\"speech\":\"Hi\",\"intent\":\"rest\",\"targetPersonId\":-1}",
            };
            // A refused parse must also leave reply null, so callers cannot use a half-read
            // object.
            foreach (string json in refused) { Assert.False(VillageReplyProtocol059.TryParse(json, out reply, out error)); Assert.Null(reply); }
            // Intent help accepts target 3 where rest refused it, so whether a target is allowed
            // depends on the intent.
            Assert.True(VillageReplyProtocol059.TryParse("{\"schema\":1,\"speech\":\"Hi\",\"intent\":\"help\",\"targetPersonId\":3}", out reply, out error));
        }

        [Fact]
        public void RequestsReachOnlyTheLocalModel()
        {
            using (new LocalModelRequest("http://127.0.0.1:8080/v1/chat/completions", "POST")) { }
            using (LocalModelRequest.Get("http://127.0.0.1:8080/v1/models")) { }
            // The constructor throws ArgumentException for another host, another port, or POST to
            // the models path.
            Assert.Throws<ArgumentException>(() => new LocalModelRequest("http://10.0.0.5:8080/v1/chat/completions", "POST"));
            Assert.Throws<ArgumentException>(() => new LocalModelRequest("http://127.0.0.1:9090/v1/models", "GET"));
            Assert.Throws<ArgumentException>(() => new LocalModelRequest("http://127.0.0.1:8080/v1/models", "POST"));
        }
    }

    public class ConversationRuleTests
    {
        [Fact]
        public void TopicsFollowUpsAndCleaning()
        {
            // A question about prayer maps to Beliefs.
            Assert.Equal(ConversationTopic063.Beliefs, ConversationRules063.Topic("Does your family pray?"));
            // Text with no topic word keeps the previous topic passed in, here Family.
            Assert.Equal(ConversationTopic063.Family, ConversationRules063.Topic("WHY!!", ConversationTopic063.Family));
            // Without a topic word or a previous topic, the result is Today.
            Assert.Equal(ConversationTopic063.Today, ConversationRules063.Topic("hello"));
            // With a limit of 10 only the whole word that fits is kept, and "..." marks the cut.
            Assert.Equal("hello...", ConversationRules063.Clean("hello wonderful world", 10));
            // Spaces, newlines and tabs collapse to single spaces and are trimmed from both ends.
            Assert.Equal("a b", ConversationRules063.Clean("  a \n\t b  ", 40));
        }

        [Fact]
        public void ModelSpeechRefusesMarkupAndInventedDeeds()
        {
            // partnerId -1 gives a speaker with no partner, so a mention of a wife is refused.
            var facts = new ConversationFacts063 { partnerId = -1 };
            // Plain talk about the surroundings passes, while braces, claimed recent deeds and an
            // invented past are refused.
            Assert.True(ConversationRules063.SafeModelSpeech(facts, "The river is calm today.", 280));
            Assert.False(ConversationRules063.SafeModelSpeech(facts, "I built a house {ok}", 280));
            Assert.False(ConversationRules063.SafeModelSpeech(facts, "I just built a house.", 280));
            Assert.False(ConversationRules063.SafeModelSpeech(facts, "My wife is well.", 280));
            Assert.False(ConversationRules063.SafeModelSpeech(facts, "I grew up by the sea.", 280));
        }

        [Fact]
        public void MemoryKeepsTheLastThreeLines()
        {
            var memory = new ConversationMemory063();
            // Four lines are remembered for person 1, one more than the three kept.
            foreach (string line in new[] { "a", "b", "c", "d" }) memory.Remember(1, line);
            // The oldest line, a, has been pushed out while the newest, d, is still held.
            Assert.False(memory.RecentlyUsed(1, "a"));
            Assert.True(memory.RecentlyUsed(1, "d"));
            memory.NoteQuestion(1, "Where is the market work?");
            // A question about work sets person 1's previous topic to Work.
            Assert.Equal(ConversationTopic063.Work, memory.PreviousTopic(1));
        }
    }

    public class SmallRuleTests
    {
        [Fact]
        public void PagingClampsToTheLastPage()
        {
            // 25 items at 12 per page fill pages of 12, 12 and 1, giving 3.
            Assert.Equal(3, InspectorPresentation063.PageCount(25, 12));
            // No items still counts as one page.
            Assert.Equal(1, InspectorPresentation063.PageCount(0, 12));
            // Pages are zero-based, so page 5 clamps to 2, the last of three.
            Assert.Equal(2, InspectorPresentation063.ClampPage(5, 25, 12));
            // Page 2 holds the single item left after 24.
            Assert.Equal(1, InspectorPresentation063.PageLength(2, 25, 12));
            // A page size of 0 throws rather than dividing by zero.
            Assert.Throws<ArgumentOutOfRangeException>(() => InspectorPresentation063.PageCount(5, 0));
        }

        [Fact]
        public void HabitatLimitsKeepMaximaAboveMinima()
        {
            var r = new LifeRequirements { pressureMin = 300, pressureMax = 200, tempMin = 200, tempMax = -10, requiredGas = 9 };
            // Validate changes the fields in place.
            r.Validate();
            // pressureMax is raised to the 300 minimum. tempMin of 200 comes down to 150, and
            // tempMax of -10 is raised to match it. requiredGas of 9 falls to 6.
            Assert.Equal((300, 300, 150, 150, 6), (r.pressureMin, r.pressureMax, r.tempMin, r.tempMax, r.requiredGas));
        }

        [Fact]
        public void BorderConflictNeedsTreasuryAndStrength()
        {
            // With (5, 2, 3, 9) side 0 attacks, and swapping the two pairs makes side 1 attack.
            Assert.Equal(0, BorderConflictRules.ChooseAttacker(5, 2, 3, 9));
            Assert.Equal(1, BorderConflictRules.ChooseAttacker(3, 9, 5, 9));
            // Lowering the second argument from 2 to 1 leaves no attacker, and 4 against 3.5 gives
            // none either.
            Assert.Equal(-1, BorderConflictRules.ChooseAttacker(5, 1, 3, 9));
            Assert.Equal(-1, BorderConflictRules.ChooseAttacker(4, 9, 3.5f, 9));
        }

        [Fact]
        public void CatalogFindsStructuresByTool()
        {
            StructureDefinition barn = StructureCatalog.Get(Tool.StructureBarn);
            // The barn maps to group 5, style 1, and is not residential.
            Assert.Equal((5, 1, false), (barn.group, barn.style, barn.residential));
            // A tool with no structure returns null instead of throwing.
            Assert.Null(StructureCatalog.Get(Tool.Inspect));
        }
    }

    public class LocaleTests
    {
        [Fact]
        public void SpanishComesFromTheShippedTableAndOtherLanguagesFallBackToEnglish()
        {
            // Load changes shared static state, so the later lines here depend on running in this
            // order.
            Locale061.Load("es");
            Assert.Equal("es", Locale061.Language);
            Assert.Equal("Cerrar la visita", Locale061.Text("Close tour"));
            // A key missing from the Spanish table comes back unchanged.
            Assert.Equal("No entry here", Locale061.Text("No entry here"));
            Locale061.Load("fr");
            // Loading a language with no shipped table falls back to English, both in Language and
            // in the text returned.
            Assert.Equal(("en", "Close tour"), (Locale061.Language, Locale061.Text("Close tour")));
        }
    }
}
