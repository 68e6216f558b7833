/*
 * Tests of the world's economy through WorldState: a kiln and a market placed in a living
 * settlement give workshop output, market stock and trades, jobs with paid wages and a named
 * currency in the residents' money; "Currency names: procedural" names it from the seed instead.
 * A Factory Hall makes electronics only with power from a fuelled Power House; a market short of
 * money buys the part of a surplus it can pay for. Then the trade and credit rules' refusals that
 * the economy's tick branches on.
 */
using System;
using System.Linq;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class EconomyWorldTests
    {
        // A quick living world (one settlement of founders) with a clay kiln on the free cell
        // nearest its anchor and a trading stall on its first home, stepped for some days.
        static (WorldState, Hut kiln, Hut market) Trading(bool procedural, int days)
        {
            var w = new WorldState { seed = 5, hasStar = true };
            w.Generate(true);
            if (procedural) w.SetupProbability(new ProbabilitySettings { enabled = true, proceduralEconomy = true });
            int site = NearAnchor(w, Tool.ClayKiln);
            Hut home = w.huts.First(h => h.village == w.villages[0].id);
            Assert.True(w.Paint(Tool.ClayKiln, site));
            Assert.True(w.Paint(Tool.TradingPost, home.cell));
            w.Step(days * w.DayLength);
            return (w, w.BuildingAt(site), home);
        }

        /// <summary>The free cell for a structure of tool t nearest the first settlement's anchor.</summary>
        static int NearAnchor(WorldState w, Tool t)
        {
            int anchor = w.villages[0].anchor;
            return Enumerable.Range(0, w.tiles.Length).Where(c => w.FootprintIssue(t, c) == null)
                .OrderBy(c => Math.Abs(w.GridX(c) - w.GridX(anchor)) + Math.Abs(w.GridZ(c) - w.GridZ(anchor))).First();
        }

        // A Factory Hall of a living settlement that knows electronics, holding copper, components
        // and glass, and with plant a Power House beside it holding charcoal, stepped three days:
        // the electronics it holds then.
        static float Electronics(bool plant)
        {
            var w = new WorldState { seed = 5, hasStar = true };
            w.Generate(true);
            Hut factory = w.Build(NearAnchor(w, Tool.StructureFactoryHall), false, Tool.StructureFactoryHall);
            factory.archiveModern |= 1 << 10;
            foreach (MarketGood g in new[] { MarketGood.Copper, MarketGood.Components, MarketGood.Glass }) Assert.True(w.TryAddFacilityStock(factory, g, 5));
            if (plant) Assert.True(w.TryAddFacilityStock(w.Build(NearAnchor(w, Tool.StructurePowerHouse), false, Tool.StructurePowerHouse), MarketGood.Charcoal, 5));
            w.Step(3 * w.DayLength);
            Assert.Equal(plant ? 1 : -1, Math.Sign(w.businesses059.First(b => b.buildingId == factory.id).utilitySource));
            return w.Stock(factory, MarketGood.Electronics);
        }

        [Fact]
        public void AFactoryHallMakesElectronicsOnlyWithPowerFromAFuelledPowerHouse()
        {
            Assert.True(Electronics(true) > 0);
            Assert.Equal(0f, Electronics(false));
        }

        [Fact]
        public void AKilnAndAMarketBringOutputTradesPaidJobsAndACurrency()
        {
            var (w, kiln, market) = Trading(false, 8);
            Assert.True(kiln.bricksProduced > 0 && kiln.firedPottery && kiln.productionHeatUntil062 > 0);
            Assert.True(market.marketTrades > 0 && market.marketStone + market.marketSticks + market.marketFood > 0);
            BusinessEconomy059 b = w.businesses059.First(x => x.buildingId == kiln.id);
            Assert.True(b.employees == 2 && b.wagesPaid > 0 && b.loanPrincipal > 0);
            Assert.Contains("4 jobs", w.SettlementEconomySummary(w.villages[0].id));
            Person worker = w.life.First(p => p.employmentBuilding == kiln.id);
            string cultural = w.Currency(worker);
            Assert.NotEqual("Barter", cultural);
            Assert.True(worker.money > 0);
            var (procedural, _, _) = Trading(true, 3);
            string named = procedural.Currency(procedural.life.First(p => p.species == Species.Human));
            Assert.NotEqual("Barter", named);
            Assert.NotEqual(cultural, named);
        }
    }

    public class MarketShortageTests
    {
        [Fact]
        public void AMarketShortOfMoneyBuysTheWholeUnitsItCanPayFor()
        {
            WorldState w = WorldLifeTests.GrassWorld();
            Hut market = w.Build(0, false, Tool.StructureMarketHall), home = w.Build(w.GridId(4, 0), false, Tool.Hut);
            Person seller = w.Spawn(Species.Human, home.cell);
            seller.home = home.id; seller.wait = 90;
            market.moneyReady = home.moneyReady = true; market.marketBalance = 10; home.wood = 30;
            w.Step(w.DayLength);
            Assert.Equal(2f, market.marketWood);
            Assert.Equal(10f, market.marketBalance + seller.money, 3);
            Assert.True(market.marketBalance < w.Quote(market, MarketGood.Timber, false));
        }
    }

    public class TradeRuleTests
    {
        [Fact]
        public void PurchasesQuotesAndLoansRefuseWhatTheyCannotCover()
        {
            float payer = 3, merchant = 0, stock = 5, carried = 0;
            Assert.False(ResilienceRules061.Purchase(ref payer, ref merchant, ref stock, ref carried, 2, 4, 10));
            Assert.False(ResilienceRules061.Purchase(ref payer, ref merchant, ref stock, ref carried, 2, 1, 1));
            Assert.Equal((3f, 0f, 5f, 0f), (payer, merchant, stock, carried));
            Assert.True(ResilienceRules061.Purchase(ref payer, ref merchant, ref stock, ref carried, 2, 0, 10));
            Assert.Equal((3f, 0f, 3f, 2f), (payer, merchant, stock, carried));
            Assert.Equal(0f, FunctionalEconomyRules059.ExchangeQuote(10, 0, 3));
            Assert.Equal(0f, FunctionalEconomyRules059.LoanLimit(30, 0, -5));
            Assert.Equal(2f, FunctionalEconomyRules059.LoanLimit(4, 100, 10));
            float employer = 10, worker = 0, treasury = 0;
            Assert.False(FunctionalEconomyRules059.PayWage(ref employer, ref worker, ref treasury, 1, 1.5f));
            Assert.Equal((10f, 0f, 0f), (employer, worker, treasury));
        }
    }
}
