/*
 * Buildings and their economy in WorldState. Build places a structure and PreviewStructure makes
 * the same record without placing it; BuildingSize, FootprintIssue and the id and cell indexes
 * answer where a building stands. Names, roles and model keys come from StructureCatalog, with the
 * legacy shelter tools (GrassMat to TradingPost) and plain huts beside it. A facility holds goods
 * in its own stores (food, or facility food outside homes, timber, market stones, sticks and wool,
 * water, fuel, axes) and the rest in the inventory of its BusinessEconomy059; Stock,
 * FacilityStockCapacity and TryAddFacilityStock read and fill them, and Quote prices them through
 * FunctionalEconomyRules059. The economy's daily review (StepEconomy) hires residents into
 * vacancies, lends to businesses, connects workplaces to a Power House, lets markets trade with
 * the homes around them and moves a trading settlement through its money stages to a currency; a
 * kiln's batches (Fired) count its output and reinforce homes, and PayShift pays a worker's shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DorteRel.Reborn
{
    public partial class WorldState
    {
        [NonSerialized] Dictionary<int, Hut> hutById;
        [NonSerialized] Hut[] hutAtCell;
        [NonSerialized] List<Hut> indexedHuts;
        [NonSerialized] int indexedHutCount = -1, indexedHutRevision = -1;

        /// <summary>Rebuilds the id and cell indexes when the hut list, its size or the revision moved.</summary>
        void IndexHuts()
        {
            int cells = tiles != null ? GridSize * GridSize : 0;
            if (hutById != null && ReferenceEquals(indexedHuts, huts) && indexedHutCount == huts.Count && indexedHutRevision == revision && hutAtCell.Length == cells) return;
            // The storage is reused; the cell array is made anew only when the grid size changed.
            if (hutById == null) hutById = new Dictionary<int, Hut>(); else hutById.Clear();
            if (hutAtCell == null || hutAtCell.Length != cells) hutAtCell = new Hut[cells]; else Array.Clear(hutAtCell, 0, cells);
            indexedHuts = huts; indexedHutCount = huts.Count; indexedHutRevision = revision;
            foreach (Hut h in huts)
            {
                if (h == null) continue;
                hutById[h.id] = h;
                // Without tiles there are no cells to index.
                if (cells == 0 || !GridValid(h.cell)) continue;
                int x0 = GridX(h.cell), z0 = GridZ(h.cell);
                for (int z = z0; z < Math.Min(GridSize, z0 + Math.Max(1, h.footprintDepth)); z++)
                    for (int x = x0; x < Math.Min(GridSize, x0 + Math.Max(1, h.footprintWidth)); x++)
                    {
                        int c = GridId(x, z);
                        if (hutAtCell[c] == null || hutAtCell[c].hp <= 0) hutAtCell[c] = h;
                    }
            }
        }

        /// <summary>The building of any kind with this id, ruins included, or null.</summary>
        public Hut HomeById(int id) { IndexHuts(); return hutById.TryGetValue(id, out Hut h) ? h : null; }
        /// <summary>The building whose footprint covers the cell (a standing one before a ruin), or null.</summary>
        public Hut BuildingAt(int cell) { IndexHuts(); return cell >= 0 && cell < hutAtCell.Length ? hutAtCell[cell] : null; }
        public bool BuildingContains(Hut h, int cell)
        {
            if (h == null || !GridValid(cell)) return false;
            int x = GridX(cell) - GridX(h.cell), z = GridZ(cell) - GridZ(h.cell);
            return x >= 0 && z >= 0 && x < Math.Max(1, h.footprintWidth) && z < Math.Max(1, h.footprintDepth);
        }
        /// <summary>The centre of the footprint on the ground.</summary>
        public Vector3 BuildingPosition(Hut h) => new Vector3(GridX(h.cell) + (Math.Max(1, h.footprintWidth) - 1) * .5f, Height(h.cell), GridZ(h.cell) + (Math.Max(1, h.footprintDepth) - 1) * .5f);

        /// <summary>
        /// Footprint (width, depth) in tiles: shelters, walls and towers take one tile, houses and
        /// workshops two in a row, farms, halls, industry and public spaces two by two, the camps
        /// two by two, the airport three by two and the station three by one.
        /// </summary>
        public static Vector2Int BuildingSize(Tool t)
        {
            if (t == Tool.StructureAirport) return new Vector2Int(3, 2);
            if (t == Tool.StructureRailStation) return new Vector2Int(3, 1);
            StructureDefinition d = StructureCatalog.Get(t);
            if (d == null) return new Vector2Int(1, 1);
            switch (d.group)
            {
                case 2: case 3: return new Vector2Int(2, 1);
                case 5: case 6: case 9: case 10: return new Vector2Int(2, 2);
                case 7: return d.style >= 12 ? new Vector2Int(2, 2) : new Vector2Int(1, 1);
                default: return new Vector2Int(1, 1);
            }
        }

        public static string BuildingName(Tool t)
        {
            StructureDefinition d = StructureCatalog.Get(t);
            if (d != null) return d.name;
            if (t == Tool.Hut || t == Tool.Inspect) return "Hut";
            if (t < Tool.GrassMat || t > Tool.TradingPost) return "Structure";
            string name = System.Text.RegularExpressions.Regex.Replace(t.ToString(), "(?<=[a-z])([A-Z])", " $1");
            return name.Substring(0, 1) + name.Substring(1).ToLowerInvariant();
        }
        public static FacilityRole Role(Hut h)
        {
            Tool t = (Tool)h.catalogTool;
            if (t == Tool.ClayKiln) return FacilityRole.Workshop;
            if (t == Tool.TradingPost || t == Tool.StructureMarketHall || t == Tool.StructureMerchantGuild) return FacilityRole.Market;
            if (t == Tool.StructureSchoolhouse || t == Tool.StructureLibraryHall || t == Tool.StructureArchiveHouse || t == Tool.StructureLaboratory) return FacilityRole.Education;
            if (t == Tool.StructureClinic || t == Tool.StructureHospitalHall) return FacilityRole.Health;
            if (t == Tool.StructureWarehouse) return FacilityRole.Storage;
            StructureDefinition d = StructureCatalog.Get(t);
            if (d == null || d.residential) return FacilityRole.None;
            switch (d.group)
            {
                case 3: return FacilityRole.Workshop;
                case 5: return FacilityRole.Storage;
                case 6: return FacilityRole.Civic;
                case 7: return FacilityRole.Defence;
                case 8: return d.style <= 5 ? FacilityRole.Water : FacilityRole.Transit;
                case 9: return FacilityRole.Industry;
                case 10: return FacilityRole.Recreation;
                case 11: return FacilityRole.Transit;
                default: return FacilityRole.None;
            }
        }

        /// <summary>Null when a structure of tool t fits with its corner at cell, else the reason.</summary>
        public string FootprintIssue(Tool t, int cell)
        {
            if (tiles == null || !GridValid(cell)) return "Outside the map.";
            Vector2Int size = BuildingSize(t); int x0 = GridX(cell), z0 = GridZ(cell);
            if (x0 + size.x > GridSize || z0 + size.y > GridSize) return "The building does not fit on the map here.";
            int low = int.MaxValue, high = int.MinValue;
            for (int z = z0; z < z0 + size.y; z++)
                for (int x = x0; x < x0 + size.x; x++)
                {
                    int c = GridId(x, z); Tile tile = tiles[c];
                    if (!Land(c)) return "Buildings need dry land.";
                    if (BuildingAt(c) != null) return "Another building or ruin stands here.";
                    if (tile.burn > 0) return "The ground is burning.";
                    if (tile.transport != 0 && t != Tool.StructureBusStop && t != Tool.StructureRailStation) return "A road or track runs here.";
                    low = Math.Min(low, tile.elevation); high = Math.Max(high, tile.elevation);
                }
            return high - low > 1 ? "The ground is too uneven." : null;
        }

        /// <summary>The record Build would make, shared by Build and the placement preview.</summary>
        Hut MakeStructure(int cell, Tool t, int id)
        {
            Vector2Int size = BuildingSize(t);
            Hut h = new Hut { id = id, cell = cell, footprintWidth = size.x, footprintDepth = size.y, name = BuildingName(t), catalogTool = t == Tool.Hut ? 0 : (int)t, kiln = t == Tool.ClayKiln, market = t == Tool.TradingPost };
            int nearest = int.MaxValue;
            foreach (Village v in villages) { int d = Distance(v.anchor, cell); if (d <= 12 && d < nearest) { nearest = d; h.village = v.id; } }
            h.proceduralShape = HouseShape(h);
            return h;
        }

        /// <summary>
        /// Places a new structure of kind t with its corner at cell, or returns null when it does
        /// not fit. announce logs the new building in the news.
        /// </summary>
        public Hut Build(int cell, bool announce, Tool t)
        {
            if (FootprintIssue(t, cell) != null) return null;
            Hut h = MakeStructure(cell, t, nextId++);
            huts.Add(h); revision++; built++;
            FacilityRole role = Role(h);
            if (role == FacilityRole.Workshop || role == FacilityRole.Industry || role == FacilityRole.Market || role == FacilityRole.Storage) businesses059.Add(new BusinessEconomy059 { buildingId = h.id });
            Sound("build", GridX(cell), GridZ(cell));
            if (announce) Log(h.name + " built.");
            return h;
        }
        public Hut PreviewStructure(int cell, Tool tool, bool preview) => MakeStructure(cell, tool, nextId);
        public int PreviewHouseShape(int cell, Tool tool) => StructureVisualKey(PreviewStructure(cell, tool, true));
        /// <summary>The procedural house shape of a home, fixed by seed, id and heritage; 0 for none.</summary>
        public int HouseShape(Hut h)
        {
            if (!ProceduralCraft || !IsResidential(h)) return 0;
            unchecked { uint k = (uint)(seed * 73856093 ^ h.id * 19349663 ^ h.heritage * 83492791); k ^= k >> 15; k *= 2246822519u; return 1 + (int)(k % 997u); }
        }
        /// <summary>Changes whenever something that shapes a building's model changes.</summary>
        public static int StructureVisualKey(Hut h)
        {
            unchecked
            {
                int k = h.catalogTool;
                k = k * 31 + h.level; k = k * 31 + h.footprintWidth; k = k * 31 + h.footprintDepth; k = k * 31 + h.heritage;
                if (h.furnishings != null) foreach (int f in h.furnishings) k = k * 31 + f;
                k = k * 31 + h.proceduralShape; k = k * 31 + h.themeEra;
                return k * 31 + (h.kiln ? 1 : 0) + (h.market ? 2 : 0) + (h.bloomery ? 4 : 0) + (h.hp < 65 ? 8 : 0);
            }
        }
        public int StructureLimit => Math.Max(32, LifeLimitFor(GridSize) / 2);

        BusinessEconomy059 Business(Hut h, bool create)
        {
            BusinessEconomy059 b = businesses059.Find(x => x.buildingId == h.id);
            if (b == null && create) businesses059.Add(b = new BusinessEconomy059 { buildingId = h.id, ownerHome = IsResidential(h) ? h.id : -1 });
            return b;
        }
        static bool IsMarket(Hut h) => h.market || Role(h) == FacilityRole.Market;
        /// <summary>
        /// The hut's own store for a good, or null when the good is kept only in the business
        /// inventory: food and timber are a market's own market stock, otherwise food is a home's
        /// food and any other building's facility food. Axes are counted separately.
        /// </summary>
        static Func<Hut, float> StoreOf(MarketGood g, out Action<Hut, float> add)
        {
            switch (g)
            {
                case MarketGood.Food: add = (h, n) => { if (IsMarket(h)) h.marketFood += n; else if (IsResidential(h)) h.food += n; else h.facilityFood += n; }; return h => IsMarket(h) ? h.marketFood : IsResidential(h) ? h.food : h.facilityFood;
                case MarketGood.Timber: add = (h, n) => { if (IsMarket(h)) h.marketWood += n; else h.wood += n; }; return h => IsMarket(h) ? h.marketWood : h.wood;
                case MarketGood.Stone: add = (h, n) => h.marketStone += n; return h => h.marketStone;
                case MarketGood.Sticks: add = (h, n) => h.marketSticks += n; return h => h.marketSticks;
                case MarketGood.Wool: add = (h, n) => h.marketWool += n; return h => h.marketWool;
                case MarketGood.Water: add = (h, n) => h.facilityWater += n; return h => h.facilityWater;
                case MarketGood.Biofuel: add = (h, n) => h.transportFuel += n; return h => h.transportFuel;
                default: add = null; return null;
            }
        }
        public float Stock(Hut h, MarketGood good)
        {
            if (h == null) return 0;
            float own = good == MarketGood.Axe ? h.marketAxes?.Count ?? 0 : StoreOf(good, out _)?.Invoke(h) ?? 0;
            BusinessEconomy059 b = Business(h, false);
            return own + (b != null && (int)good < b.inventory.Length ? b.inventory[(int)good] : 0);
        }
        /// <summary>Storage holds most, then markets, transit, workshops and industry; homes hold little. Scales with level.</summary>
        public float FacilityStockCapacity(Hut h, MarketGood g)
        {
            if (h == null) return 0;
            FacilityRole role = Role(h);
            float size = role == FacilityRole.Storage ? 400 : role == FacilityRole.Market ? 200 : role == FacilityRole.Transit ? 150 : role == FacilityRole.Workshop || role == FacilityRole.Industry ? 120 : IsResidential(h) ? 40 : 60;
            return (g == MarketGood.Axe ? size / 20 : size) * Math.Max(1, h.level);
        }
        /// <summary>All or nothing: false for a non-finite or non-positive amount or one above capacity.</summary>
        public bool TryAddFacilityStock(Hut h, MarketGood good, float amount)
        {
            if (h == null || !FunctionalEconomyRules059.Finite(amount) || amount <= 0 || (int)good < 0 || (int)good >= FunctionalEconomyRules059.GoodsCount || Stock(h, good) + amount > FacilityStockCapacity(h, good)) return false;
            if (good == MarketGood.Axe)
            {
                if (amount != Mathf.Floor(amount)) return false;
                if (h.marketAxes == null) h.marketAxes = new List<float>();
                for (int i = 0; i < (int)amount; i++) h.marketAxes.Add(100);
                return true;
            }
            StoreOf(good, out Action<Hut, float> add);
            if (add != null) add(h, amount); else Business(h, true).inventory[(int)good] += amount;
            return true;
        }
        /// <summary>All or nothing: takes cost[good] of every good, own stores first, or nothing when any is short.</summary>
        bool TryTakeFacilityStock(Hut h, float[] cost)
        {
            if (h == null || cost == null) return false;
            for (int g = 0; g < cost.Length; g++) if (cost[g] > 0 && Stock(h, (MarketGood)g) < cost[g]) return false;
            BusinessEconomy059 b = Business(h, false);
            for (int g = 0; g < cost.Length; g++)
            {
                float need = cost[g]; if (need <= 0) continue;
                if ((MarketGood)g == MarketGood.Axe) { int n = Math.Min(h.marketAxes.Count, Mathf.CeilToInt(need)); h.marketAxes.RemoveRange(0, n); need -= n; }
                Func<Hut, float> own = StoreOf((MarketGood)g, out Action<Hut, float> add);
                if (own != null) { float take = Math.Min(own(h), need); add(h, -take); need -= take; }
                if (need > 0 && b != null) b.inventory[g] -= need;
            }
            return true;
        }
        /// <summary>Unit price at a site: scarcity against half its capacity, with its business's demand and delivered cost.</summary>
        public float Quote(Hut site, MarketGood good, bool buying)
        {
            BusinessEconomy059 b = site != null ? Business(site, false) : null; int i = (int)good;
            return FunctionalEconomyRules059.Price(good, Stock(site, good), FacilityStockCapacity(site, good) * .5f,
                b != null && i < b.demand.Length ? b.demand[i] : 0, b != null && i < b.deliveredCost.Length ? b.deliveredCost[i] : 0, buying);
        }
        /// <summary>A trading stall shows while a standing market building trades in the day and has goods or money.</summary>
        public bool MarketOpen(Hut h)
        {
            if (h == null || h.hp <= 0 || !h.market || h.catalogTool == (int)Tool.TradingPost || !rules.economy) return false;
            return LivingNightRules062.InWindow(DayPhase, .3f, .45f) && (h.marketFood + h.marketWood + h.marketStone + h.marketSticks + h.marketWool + h.marketAxes.Count > 0 || h.marketBalance > 0);
        }
        /// <summary>The money recorded in this world: facility balances, people's money and trade credit, nation treasuries, freight escrow, faith donations.</summary>
        public float RecordedEconomyCash059()
        {
            float sum = 0;
            foreach (Hut h in huts) sum += h.marketBalance;
            foreach (Person p in life) sum += p.money + p.tradeCredit;
            foreach (Nation n in nations) sum += n.treasury;
            foreach (FreightOrder059 o in freightOrders059) sum += o.escrow;
            foreach (FaithInstitution062 i in faith062.institutions) sum += i.donatedCash;
            return sum;
        }
        /// <summary>The money of p's household, or exactly "Barter" before it has one.</summary>
        public string Currency(Person p)
        {
            Hut home = p != null && p.home >= 0 ? HomeById(p.home) : null;
            return home != null && home.moneyReady && !string.IsNullOrEmpty(home.currencyName) ? home.currencyName : "Barter";
        }

        // The economy's daily review, markets, money and wages.

        /// <summary>Gross pay of one shift: a fetch of materials and a working moment at the workplace.</summary>
        const float ShiftWage = 1f;
        /// <summary>Trading days a settlement's markets need before its money is ready.</summary>
        const int MoneyStages = 3;
        /// <summary>Homes this many cells or nearer trade at a market; they sell food and timber above this reserve and buy back up to it below half of it.</summary>
        const int MarketReach = 12;
        const float FoodReserve = 6f, TimberReserve = 6f;
        /// <summary>Power a unit of charcoal or biofuel gives, the power one electric recipe run takes, and how far a Power House serves.</summary>
        const float PowerPerFuel = 10f, PowerPerRun = 10f;
        const int PowerHouseReach = 12;
        static readonly string[] CulturalCurrencies = { "Shell strings", "Cowries", "Copper rings", "Shekels", "Drachmae", "Obols", "Talents", "Denarii" };
        /// <summary>The raw goods a workplace's workers fetch from the land.</summary>
        static readonly MarketGood[] Materials = { MarketGood.Clay, MarketGood.CopperOre, MarketGood.TinOre, MarketGood.IronOre, MarketGood.Timber };
        [NonSerialized] float economyClock;

        /// <summary>A kiln, a workshop or an industry makes things from materials.</summary>
        static bool Makes(Hut h) { FacilityRole r = Role(h); return h.kiln || r == FacilityRole.Workshop || r == FacilityRole.Industry; }
        static bool Holds(Tile t, MarketGood g) => g == MarketGood.Clay ? t.clayStock >= 1 : g == MarketGood.CopperOre ? t.oreStock >= 1 : g == MarketGood.TinOre ? t.tinStock >= 1 : g == MarketGood.IronOre ? t.ironStock >= 1 : t.wood >= 2;

        /// <summary>The nearest cell within 10 of the workplace holding, of the materials found there, the one it has least of; -1 for none.</summary>
        int MaterialSource(Hut work, Person p)
        {
            int c = -1;
            foreach (MarketGood want in Materials.OrderBy(g => Stock(work, g)))
                if ((c = Nearest(work.cell, 10, x => Holds(tiles[x], want) && taskClaims.CanTake(2, x, p.id, time))) >= 0) break;
            return c;
        }

        /// <summary>
        /// A kiln's batch counts in its output (copper, bronze, iron from its bloomery, bricks,
        /// pottery and tools); a worker without one makes a copper axe from its copper; four bricks
        /// in stock reinforce the home of its settlement with the richest resident, who pays for
        /// them once the settlement has money.
        /// </summary>
        void Fired(Hut site, BusinessEconomy059 b, ProductionRecipe059 r, Person worker)
        {
            MarketGood made = r.outputs[0].good;
            if (made == MarketGood.Copper) site.copperProduced++;
            else if (made == MarketGood.Iron) { site.ironProduced++; site.bloomery = true; }
            else if (made == MarketGood.Bricks) site.bricksProduced += (int)r.outputs[0].amount;
            else if (r.name == "Bronze equipment") { site.bronzeProduced++; site.bronzeTools++; }
            else if (r.name == "Tool forging") site.ironTools++;
            else if (r.name == "Fired vessels") site.firedPottery = true;
            ref float copper = ref b.inventory[(int)MarketGood.Copper];
            if (worker.copperAxe <= 0 && copper >= 1) { copper -= 1; worker.copperAxe = 100; site.copperTools++; }
            Hut home = null; Person payer = null;
            foreach (Hut h in huts)
                if (h.hp > 0 && !h.brickReinforced && h.village == site.village && IsResidential(h) && Richest(h) is Person q && (payer == null || q.money > payer.money)) { home = h; payer = q; }
            float laid = 0, price = home != null && home.moneyReady ? 4 * Quote(site, MarketGood.Bricks, true) : 0;
            if (payer != null && ResilienceRules061.Purchase(ref payer.money, ref site.marketBalance, ref b.inventory[(int)MarketGood.Bricks], ref laid, 4, price, 4))
            { home.brickReinforced = true; b.revenue += price; }
        }

        Person Richest(Hut home)
        {
            Person best = null;
            foreach (Person p in life) if (p.home == home.id && p.hp > 0 && p.species == Species.Human && (best == null || p.money > best.money)) best = p;
            return best;
        }

        /// <summary>
        /// Once a simulated day: kilns and markets get a business, businesses hire, then borrow and
        /// connect to a Power House, the markets trade, and each settlement whose markets traded
        /// moves a money stage on.
        /// </summary>
        void StepEconomy(float dt)
        {
            if (!rules.economy) return;
            economyClock += dt;
            if (economyClock < DayLength) return;
            economyClock = 0;
            foreach (Hut h in huts) if (h.hp > 0 && (h.kiln || h.market)) Business(h, true);
            Hire();
            foreach (BusinessEconomy059 b in businesses059) { Finance(b); Connect(b); }
            var traded = new HashSet<int>();
            foreach (Hut m in huts) if (m.hp > 0 && IsMarket(m) && Market(m)) traded.Add(m.village);
            foreach (Village v in villages) AdvanceMoney(v, traded.Contains(v.id));
        }

        /// <summary>Each business counts its workers and fills its vacancies with idle adults whose home is in its settlement.</summary>
        void Hire()
        {
            var staff = new Dictionary<int, int>(); var idle = new List<Person>();
            foreach (Person p in life)
            {
                if (p.hp <= 0 || p.species != Species.Human || p.alienInvader) continue;
                if (p.employmentBuilding >= 0) staff[p.employmentBuilding] = staff.TryGetValue(p.employmentBuilding, out int n) ? n + 1 : 1;
                else if (p.home >= 0 && p.age >= AdultAge(p)) idle.Add(p);
            }
            foreach (BusinessEconomy059 b in businesses059)
            {
                Hut site = HomeById(b.buildingId);
                if (site == null || site.hp <= 0) continue;
                int posts = b.employees + b.vacancies; staff.TryGetValue(site.id, out int count);
                for (int i = 0; i < idle.Count && count < posts; i++)
                    if (HomeById(idle[i].home)?.village == site.village) { idle[i].employmentBuilding = site.id; idle.RemoveAt(i--); count++; }
                b.employees = count; b.vacancies = Math.Max(0, posts - count);
            }
        }

        /// <summary>
        /// Once its settlement has money, a business short of four shifts of wages for every post
        /// (and a market of a float to buy with) borrows from its nation's treasury up to LoanLimit,
        /// secured by its stock and revenue; with twice that in hand it pays the loan back.
        /// </summary>
        void Finance(BusinessEconomy059 b)
        {
            Hut site = HomeById(b.buildingId);
            Nation n = site != null && site.hp > 0 && site.moneyReady ? nations.Find(x => x.village == site.village) : null;
            if (n == null) return;
            float[] prices = FunctionalEconomyRules059.BasePrices;
            float need = (b.employees + b.vacancies) * ShiftWage * 4 + (IsMarket(site) ? 20 : 0);
            float collateral = 0;
            for (int g = 0; g < prices.Length; g++) collateral += Stock(site, (MarketGood)g) * prices[g];
            float loan = Math.Min(need - site.marketBalance, FunctionalEconomyRules059.LoanLimit(n.treasury, collateral, b.revenue)), repay = Math.Min(b.loanPrincipal, site.marketBalance - 2 * need);
            if (loan > 0 && FunctionalEconomyRules059.Transfer(ref n.treasury, ref site.marketBalance, loan)) b.loanPrincipal += loan;
            else if (repay > 0 && FunctionalEconomyRules059.Transfer(ref site.marketBalance, ref n.treasury, repay)) b.loanPrincipal -= repay;
        }

        /// <summary>
        /// A workshop or an industry, which can run a recipe needing electricity, connects to the
        /// nearest standing Power House of its settlement within PowerHouseReach, or to none.
        /// </summary>
        void Connect(BusinessEconomy059 b)
        {
            Hut site = HomeById(b.buildingId), plant = null; FacilityRole role = site != null ? Role(site) : FacilityRole.None;
            if (role != FacilityRole.Workshop && role != FacilityRole.Industry || site.catalogTool == (int)Tool.StructurePowerHouse) return;
            foreach (Hut h in huts)
                if (h.hp > 0 && h.catalogTool == (int)Tool.StructurePowerHouse && h.village == site.village && Distance(h.cell, site.cell) <= PowerHouseReach && (plant == null || Distance(h.cell, site.cell) < Distance(plant.cell, site.cell))) plant = h;
            b.utilitySource = plant?.id ?? -1;
        }

        /// <summary>
        /// The market m trades with every home within MarketReach: it takes in the food and timber
        /// a household has above its reserve and the stone, sticks and wool its residents carry, and
        /// sells food and timber to a household below half of it. True when anything was traded.
        /// </summary>
        bool Market(Hut m)
        {
            BusinessEconomy059 b = Business(m, true); int before = m.marketTrades;
            foreach (Hut home in huts)
            {
                if (home.hp <= 0 || !IsResidential(home) || Distance(home.cell, m.cell) > MarketReach) continue;
                Person head = Richest(home);
                if (head == null) continue;
                Trade(m, b, home, head, MarketGood.Food, ref home.food, ref m.marketFood, home.food - FoodReserve, false);
                Trade(m, b, home, head, MarketGood.Timber, ref home.wood, ref m.marketWood, home.wood - TimberReserve, false);
                if (home.food < FoodReserve / 2) Trade(m, b, home, head, MarketGood.Food, ref m.marketFood, ref home.food, Math.Min(FoodReserve - home.food, m.marketFood), true);
                if (home.wood < TimberReserve / 2) Trade(m, b, home, head, MarketGood.Timber, ref m.marketWood, ref home.wood, Math.Min(TimberReserve - home.wood, m.marketWood), true);
                foreach (Person p in life)
                    if (p.home == home.id && p.hp > 0)
                    {
                        Trade(m, b, home, p, MarketGood.Stone, ref p.stone, ref m.marketStone, p.stone, false);
                        Trade(m, b, home, p, MarketGood.Sticks, ref p.sticks, ref m.marketSticks, p.sticks, false);
                        Trade(m, b, home, p, MarketGood.Wool, ref p.wool, ref m.marketWool, p.wool, false);
                    }
            }
            b.bottleneck = m.marketTrades > before ? "Trading" : "Awaiting goods or buyers";
            return m.marketTrades > before;
        }

        /// <summary>
        /// One trade at market m through the Purchase rule: amount of good moves between the stores
        /// from and to, up to what the receiver holds and the whole units the payer can pay for, at
        /// the market's Price. Before both settlements have money it is barter, at no price; a
        /// household of another settlement pays or is paid in its own money, converted through the
        /// accounting credit by ExchangeQuote.
        /// </summary>
        void Trade(Hut m, BusinessEconomy059 b, Hut home, Person p, MarketGood good, ref float from, ref float to, float amount, bool householdBuys)
        {
            float capacity = FacilityStockCapacity(householdBuys ? home : m, good);
            amount = Math.Min(amount, capacity - to);
            if (!(amount > 0)) return;
            int g = (int)good;
            float unit = FunctionalEconomyRules059.Price(good, householdBuys ? from : to, FacilityStockCapacity(m, good) * .5f, b.demand[g], b.deliveredCost[g], householdBuys);
            bool money = m.moneyReady && home.moneyReady, convert = money && home.village != m.village;
            float wallet = convert ? FunctionalEconomyRules059.ExchangeQuote(p.money, UnitsPerCredit(home.village), UnitsPerCredit(m.village)) : p.money;
            if (convert && p.money > 0 && !(wallet > 0)) return;
            // A payer short of the whole lot takes the whole units it can pay for, at least one.
            float purse = householdBuys ? wallet : m.marketBalance;
            if (money && unit * amount > purse && (amount = Mathf.Floor(purse / unit)) < 1) return;
            float price = money ? unit * amount : 0;
            if (!(householdBuys ? ResilienceRules061.Purchase(ref wallet, ref m.marketBalance, ref from, ref to, amount, price, capacity)
                : ResilienceRules061.Purchase(ref m.marketBalance, ref wallet, ref from, ref to, amount, price, capacity))) return;
            p.money = convert ? FunctionalEconomyRules059.ExchangeQuote(wallet, UnitsPerCredit(m.village), UnitsPerCredit(home.village)) : wallet;
            m.marketTrades++; m.facilityUses++;
            if (householdBuys) b.revenue += price; else b.expenses += price;
        }

        /// <summary>A settlement's money units to one accounting credit, fixed by the seed.</summary>
        float UnitsPerCredit(int village) => 1 + LivingNightRules062.Hash(village, seed) % 4;

        /// <summary>
        /// A settlement whose markets traded today moves one money stage on; at MoneyStages its money
        /// is ready under its currency name. Every building of the settlement carries its stage and currency.
        /// </summary>
        void AdvanceMoney(Village v, bool traded)
        {
            int stage = 0;
            foreach (Hut h in huts) if (h.village == v.id) stage = Math.Max(stage, h.moneyStage);
            if (traded && stage < MoneyStages && ++stage == MoneyStages) Log((v.name ?? "A settlement") + " now trades in " + CurrencyName(v.id) + ".");
            if (stage == 0) return;
            foreach (Hut h in huts)
                if (h.village == v.id) { h.moneyStage = stage; h.moneyReady = stage >= MoneyStages; if (h.moneyReady) h.currencyName = CurrencyName(v.id); }
        }

        /// <summary>A settlement's currency: a cultural name, or with "Currency names: procedural" syllables drawn from the world's seed.</summary>
        string CurrencyName(int village)
        {
            uint h = LivingNightRules062.Hash(village, seed);
            if (!ProbabilityOn || !probability.proceduralEconomy) return CulturalCurrencies[h % CulturalCurrencies.Length];
            string name = NameSyllables[h % 16] + NameSyllables[h / 16 % 16] + NameSyllables[h / 256 % 16];
            return char.ToUpperInvariant(name[0]) + name.Substring(1);
        }

        /// <summary>
        /// The employer pays p's shift at site with PayWage once the settlement has money; the tax,
        /// at its nation's policy rate, goes to the nation's treasury. A failed payroll is counted.
        /// </summary>
        void PayShift(Person p, Hut site)
        {
            BusinessEconomy059 b = Business(site, false);
            if (b == null || p.employmentBuilding != site.id || !site.moneyReady) return;
            Nation n = nations.Find(x => x.village == site.village);
            float none = 0, rate = n != null ? CivilizationRules061.Tax(Civic(n).policy) : 0;
            ref float treasury = ref n != null ? ref n.treasury : ref none;
            float before = treasury;
            if (FunctionalEconomyRules059.PayWage(ref site.marketBalance, ref p.money, ref treasury, ShiftWage, rate)) { b.wagesPaid += ShiftWage; b.expenses += ShiftWage; b.taxPaid += treasury - before; b.lastPayroll = time; }
            else { b.failedPayrolls++; b.bottleneck = "Cannot pay wages"; }
        }
    }
}
