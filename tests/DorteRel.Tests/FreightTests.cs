/*
 * Tests of freight and passenger service on a road line with a warehouse beside each end: a truck
 * with a rested resident carries surplus timber to the buyer, who pays on arrival, and an order
 * is cut to what a buyer can reserve; a Market Hall's food is its market stock, sold and bought
 * by freight; cutting the road refunds the order; a truck stays parked
 * without a rested driver or a buyer who can pay at another cell of the line; a bus takes a
 * resident bound for the far end and earns the fare.
 */
using System.Linq;
using DorteRel.Reborn;
using Xunit;

namespace DorteRel.Tests
{
    public class FreightTests
    {
        /// <summary>A straight road of 11 cells, a building beside each end (warehouses unless named), and a vehicle at the west end.</summary>
        static (WorldState w, Hut west, Hut east, TransportVehicle v, int start) Line(Tool vehicle, Tool westTool = Tool.StructureWarehouse, Tool eastTool = Tool.StructureWarehouse)
        {
            var w = new WorldState { seed = 3, mapSize = 40 };
            w.Generate(false);
            int n = w.GridSize;
            int start = Enumerable.Range(0, w.tiles.Length).First(c => c % n < n - 12 && c / n < n - 3 && Enumerable.Range(0, 11).All(i => w.PlacementIssue(Tool.Road, c + i, 0) == null && w.Land(c + i))
                && w.FootprintIssue(Tool.StructureWarehouse, c + n) == null && w.FootprintIssue(Tool.StructureWarehouse, c + n + 9) == null && w.FootprintIssue(Tool.StructureWarehouse, c - 2 * n) == null);
            Hut west = w.Build(start + n, false, westTool), east = w.Build(start + n + 9, false, eastTool);
            for (int i = 0; i < 11; i++) Assert.True(w.Paint(Tool.Road, start + i));
            Assert.True(w.Paint(vehicle, start));
            return (w, west, east, w.vehicles.Single(), start);
        }

        static Person Resident(WorldState w, int cell, Hut home)
        {
            Person p = w.Spawn(Species.Human, cell);
            p.home = home.id; p.wait = 60;
            return p;
        }

        /// <summary>A truck line whose west warehouse holds 300 timber, the east one 200 money to buy with, and a driver beside the truck.</summary>
        static (WorldState, Hut west, Hut east, TransportVehicle, Person driver, int start) Loaded()
        {
            var (w, west, east, truck, start) = Line(Tool.FreightTruck);
            Assert.True(w.TryAddFacilityStock(west, MarketGood.Timber, 300));
            east.marketBalance = 200;
            return (w, west, east, truck, Resident(w, start, west), start);
        }

        [Fact]
        public void ATruckCarriesSurplusToTheBuyerWhoPaysOnArrival()
        {
            var (w, west, east, truck, driver, start) = Loaded();
            w.Step(6);
            FreightOrder059 o = w.freightOrders059[0];
            Assert.Equal((2, "Delivered", 24f, 0f), (o.stage, o.status, o.quantity, o.escrow));
            Assert.Equal((1, 24f), (truck.completedDeliveries, truck.cargoDelivered));
            Assert.Equal((276f, 24f), (w.Stock(west, MarketGood.Timber), w.Stock(east, MarketGood.Timber)));
            Assert.Equal((o.goodsPayment, o.carriagePayment), (west.marketBalance, driver.money));
            Assert.Equal(200 - o.goodsPayment - o.carriagePayment, east.marketBalance + w.freightOrders059.Sum(x => x.escrow), 3);
            Assert.Equal(200f, w.RecordedEconomyCash059(), 3);
            Assert.Contains("24 Timber: Warehouse → Warehouse · Delivered", w.FreightSummary());
        }

        [Fact]
        public void AnOrderIsCutToTheWholeUnitsTheBuyerCanReserve()
        {
            var (w, west, east, truck, driver, start) = Loaded();
            east.marketBalance = 30;
            w.Step(1);
            FreightOrder059 o = w.freightOrders059.Single();
            float unit = o.goodsPayment / o.quantity;
            Assert.InRange(o.quantity, 1, 23);
            Assert.InRange(o.escrow, 30 - unit, 30);
        }

        [Fact]
        public void AMarketHallSellsItsFoodToAHomeDownTheLine()
        {
            var (w, market, home, truck, start) = Line(Tool.FreightTruck, Tool.StructureMarketHall, Tool.StructureMudbrickHouse);
            Assert.True(w.TryAddFacilityStock(market, MarketGood.Food, 150));
            home.marketBalance = 30;
            Resident(w, start, market);
            w.Step(1);
            FreightOrder059 o = w.freightOrders059.Single();
            Assert.Equal((MarketGood.Food, market.id, home.id), (o.good, o.source, o.destination));
            Assert.Equal(150 - o.quantity, market.marketFood);
        }

        [Fact]
        public void FoodDeliveredToAMarketIsItsMarketStock()
        {
            var (w, west, market, truck, start) = Line(Tool.FreightTruck, eastTool: Tool.StructureMarketHall);
            Assert.True(w.TryAddFacilityStock(west, MarketGood.Food, 300));
            market.marketBalance = 200;
            Resident(w, start, west);
            w.Step(6);
            Assert.Equal((24f, 0f), (market.marketFood, market.facilityFood));
        }

        [Fact]
        public void CuttingTheRoadRefundsTheOrderAndReturnsTheGoods()
        {
            var (w, west, east, truck, driver, start) = Loaded();
            w.Step(1);
            FreightOrder059 o = w.freightOrders059.Single();
            Assert.Equal((1, 276f), (o.stage, w.Stock(west, MarketGood.Timber)));
            Assert.True(w.Paint(Tool.RemoveTransport, start + 5));
            w.Step(1);
            Assert.Equal((3, 0f, -1, -1), (o.stage, o.escrow, truck.freightOrder, driver.ridingVehicle));
            Assert.StartsWith("Route cut", o.status);
            Assert.Equal((200f, 300f, 0f), (east.marketBalance, w.Stock(west, MarketGood.Timber), w.Stock(east, MarketGood.Timber)));
        }

        [Fact]
        public void ATruckStaysParkedWithoutARestedDriverOrABuyerWhoCanPayAlongTheLine()
        {
            var (w, west, east, truck, start) = Line(Tool.FreightTruck);
            Assert.True(w.TryAddFacilityStock(west, MarketGood.Timber, 300));
            // The only buyer with money stands across the road from the seller, at the same route cell.
            w.Build(start - 2 * w.GridSize, false, Tool.StructureWarehouse).marketBalance = 200;
            Person tired = Resident(w, start, west);
            tired.fatigue = 90;
            w.Step(1);
            Assert.Equal(("Waiting for a rested driver", -1), (truck.status, tired.ridingVehicle));
            tired.fatigue = 0;
            w.Step(3);
            Assert.Equal(("Waiting for freight", -1), (truck.status, tired.ridingVehicle));
            Assert.Empty(w.freightOrders059);
            Assert.Equal(w.GridX(start), truck.x);
        }

        [Fact]
        public void ABusTakesAResidentBoundForTheFarEndForTheFare()
        {
            var (w, west, east, bus, start) = Line(Tool.Bus);
            bus.ownerHome = west.id;
            east.moneyReady = true; east.currencyName = "Shells";
            Person rider = Resident(w, start, east);
            rider.money = 10;
            w.Step(30);
            int fare = TransportRules059.Fare(10, 1, true);
            Assert.Equal((fare, 10f - fare, (float)fare), (bus.passengerRevenue, rider.money, west.marketBalance));
            Assert.Equal((-1, start + 10), (rider.ridingVehicle, w.GridCell(rider.x, rider.z)));
            Assert.Contains("fares " + fare, w.TransportServiceSummary059());
        }
    }
}
