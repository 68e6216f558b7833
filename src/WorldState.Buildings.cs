/*
 * Buildings and their economy in WorldState. Build places a structure and PreviewStructure makes
 * the same record without placing it; BuildingSize, FootprintIssue and the id and cell indexes
 * answer where a building stands. Names, roles and model keys come from StructureCatalog, with the
 * legacy shelter tools (GrassMat to TradingPost) and plain huts beside it. A facility holds goods
 * in its own stores (food, timber, market stones, sticks and wool, water, fuel, axes) and the rest
 * in the inventory of its BusinessEconomy059; Stock, FacilityStockCapacity and TryAddFacilityStock
 * read and fill them, and Quote prices them through FunctionalEconomyRules059.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// The hut's own store for a good, or null when the good is kept only in the business
        /// inventory. Axes are counted separately.
        /// </summary>
        static Func<Hut, float> StoreOf(MarketGood g, out Action<Hut, float> add)
        {
            switch (g)
            {
                case MarketGood.Food: add = (h, n) => h.food += n; return h => h.food;
                case MarketGood.Timber: add = (h, n) => h.wood += n; return h => h.wood;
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
        /// <summary>The money recorded in this world: facility balances, people's money and trade credit, nation treasuries, freight escrow.</summary>
        public float RecordedEconomyCash059()
        {
            float sum = 0;
            foreach (Hut h in huts) sum += h.marketBalance;
            foreach (Person p in life) sum += p.money + p.tradeCredit;
            foreach (Nation n in nations) sum += n.treasury;
            foreach (FreightOrder059 o in freightOrders059) sum += o.escrow;
            return sum;
        }
        /// <summary>The money of p's household, or exactly "Barter" before it has one.</summary>
        public string Currency(Person p)
        {
            Hut home = p != null && p.home >= 0 ? HomeById(p.home) : null;
            return home != null && home.moneyReady && !string.IsNullOrEmpty(home.currencyName) ? home.currencyName : "Barter";
        }
    }
}
