/*
 * Holds the economy's goods table, its production recipes and the all-or-nothing money and stock
 * operations on them. Per-good float arrays are indexed by (int)MarketGood and sized to
 * GoodsCount. BasePrices, CanProduce and the BusinessEconomy059 arrays all depend on that layout.
 * Transfer, PayWage and Produce check every condition before changing anything, so a false return
 * leaves the caller's values as they were. Price, LoanLimit and ExchangeQuote are pure
 * calculations. The state classes at the end hold the values those calls read and change.
 */
using System;

namespace DorteRel.Reborn
{
    public struct EconomicAmount
    {
        public readonly MarketGood good; public readonly float amount;
        public EconomicAmount(MarketGood good, float amount) { this.good = good; this.amount = amount; }
    }

    public sealed class ProductionRecipe059
    {
        public readonly string name;
        public readonly EconomicAmount[] inputs, outputs;
        public readonly float seconds; public readonly int modernTopic; public readonly bool electricity;
        public ProductionRecipe059(string name, float seconds, int modernTopic, bool electricity, EconomicAmount[] inputs, EconomicAmount[] outputs)
        { this.name = name; this.seconds = seconds; this.modernTopic = modernTopic; this.electricity = electricity; this.inputs = inputs; this.outputs = outputs; }
    }

    public static class FunctionalEconomyRules059
    {
        /// <summary>
        /// Every per-good array and the BasePrices table must have exactly this many entries,
        /// matching the MarketGood values in use.
        /// </summary>
        public const int GoodsCount = 30;

        private static EconomicAmount A(MarketGood g, float n) { return new EconomicAmount(g, n); }
        private static EconomicAmount[] I(params EconomicAmount[] values) { return values; }

        /// <summary>
        /// Indexed by (int)MarketGood, so entry order must follow the enum.
        /// </summary>
        public static readonly float[] BasePrices = {
            2,3,3,1,4,
            8,2,2,3,3,
            7,5,8,4,8,
            12,5,4,10,8,
            6,5,1,1,8,
            5,3,3,14,3
        };

        /// <summary>
        /// Produce takes each recipe's inputs from stock and adds its outputs; seconds, modernTopic
        /// and electricity are not read here.
        /// </summary>
        public static readonly ProductionRecipe059[] Recipes = {
            new ProductionRecipe059("Charcoal firing",7,-1,false,I(A(MarketGood.Timber,2)),I(A(MarketGood.Charcoal,1))),
            new ProductionRecipe059("Copper smelting",8,-1,false,I(A(MarketGood.CopperOre,2),A(MarketGood.Charcoal,1)),I(A(MarketGood.Copper,1))),
            new ProductionRecipe059("Iron reduction",9,-1,false,I(A(MarketGood.IronOre,2),A(MarketGood.Charcoal,2)),I(A(MarketGood.Iron,1))),
            new ProductionRecipe059("Steelmaking",10,2,false,I(A(MarketGood.Iron,2),A(MarketGood.Charcoal,1)),I(A(MarketGood.Steel,1))),
            new ProductionRecipe059("Brick firing",7,-1,false,I(A(MarketGood.Clay,2),A(MarketGood.Charcoal,1)),I(A(MarketGood.Bricks,2))),
            new ProductionRecipe059("Timber cutting",5,-1,false,I(A(MarketGood.Timber,1)),I(A(MarketGood.Sticks,2))),
            new ProductionRecipe059("Textile weaving",6,-1,false,I(A(MarketGood.Wool,1),A(MarketGood.Fibre,1)),I(A(MarketGood.Textiles,1))),
            new ProductionRecipe059("Bread baking",6,-1,false,I(A(MarketGood.Flour,2),A(MarketGood.Water,1),A(MarketGood.Charcoal,.25f)),I(A(MarketGood.Meals,2))),
            new ProductionRecipe059("Food preservation",6,-1,false,I(A(MarketGood.Food,2),A(MarketGood.Charcoal,.5f)),I(A(MarketGood.Meals,2))),
            new ProductionRecipe059("Mechanical components",8,0,false,I(A(MarketGood.Iron,1),A(MarketGood.Copper,.5f)),I(A(MarketGood.Components,1))),
            new ProductionRecipe059("Tool forging",7,-1,false,I(A(MarketGood.Iron,1),A(MarketGood.Timber,.5f)),I(A(MarketGood.Tools,1))),
            new ProductionRecipe059("Medical supplies",7,0,false,I(A(MarketGood.Fibre,1),A(MarketGood.Food,.5f),A(MarketGood.Water,1)),I(A(MarketGood.Medicine,1))),
            new ProductionRecipe059("Fuel distillation",8,3,false,I(A(MarketGood.Timber,2),A(MarketGood.Water,1)),I(A(MarketGood.Biofuel,2))),
            new ProductionRecipe059("Glassmaking",8,-1,false,I(A(MarketGood.Stone,2),A(MarketGood.Charcoal,1)),I(A(MarketGood.Glass,1))),
            new ProductionRecipe059("Grain milling",5,-1,false,I(A(MarketGood.Food,2)),I(A(MarketGood.Flour,2))),
            new ProductionRecipe059("Compost preparation",6,-1,false,I(A(MarketGood.Food,1),A(MarketGood.Fibre,1)),I(A(MarketGood.Fertilizer,1))),
            new ProductionRecipe059("Durable equipment",9,2,false,I(A(MarketGood.Steel,1),A(MarketGood.Textiles,.5f)),I(A(MarketGood.Tools,1))),
            new ProductionRecipe059("Electronic assembly",10,10,true,I(A(MarketGood.Copper,1),A(MarketGood.Components,1),A(MarketGood.Glass,.5f)),I(A(MarketGood.Electronics,1))),
            new ProductionRecipe059("Paper production",6,-1,false,I(A(MarketGood.Timber,.5f),A(MarketGood.Fibre,.5f),A(MarketGood.Water,1)),I(A(MarketGood.Paper,1))),
            new ProductionRecipe059("Bronze equipment",8,-1,false,I(A(MarketGood.Copper,1),A(MarketGood.Tin,1),A(MarketGood.Charcoal,1)),I(A(MarketGood.Tools,1))),
            new ProductionRecipe059("Fired vessels",7,-1,false,I(A(MarketGood.Clay,2),A(MarketGood.Charcoal,1)),I(A(MarketGood.Tools,1))),
            new ProductionRecipe059("Woven containers",5,-1,false,I(A(MarketGood.Timber,.5f),A(MarketGood.Fibre,.5f)),I(A(MarketGood.Tools,1))),
            new ProductionRecipe059("Coopered containers",6,-1,false,I(A(MarketGood.Timber,1),A(MarketGood.Iron,.25f)),I(A(MarketGood.Tools,1))),
            new ProductionRecipe059("Household furnishings",7,-1,false,I(A(MarketGood.Timber,2),A(MarketGood.Textiles,.5f)),I(A(MarketGood.Tools,1))),
            new ProductionRecipe059("Sail making",7,-1,false,I(A(MarketGood.Textiles,1),A(MarketGood.Fibre,.5f)),I(A(MarketGood.Components,1))),
            new ProductionRecipe059("Tin smelting",8,-1,false,I(A(MarketGood.TinOre,2),A(MarketGood.Charcoal,1)),I(A(MarketGood.Tin,1)))
        };

        public static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }
        public static bool Transfer(ref float from, ref float to, float amount)
        {
            // Rejects zero or negative amounts, overdrafts, a negative destination and a sum that
            // would reach infinity. For example, from 5, to 2 and amount 3 becomes 2 and 5; amount
            // 6 returns false and changes nothing.
            if (!Finite(from) || !Finite(to) || !Finite(amount) || amount <= 0 ||
                from < amount || to < 0 || !Finite(to + amount)) return false;
            from -= amount; to += amount; return true;
        }

        /// <summary>Transfers gross wages, withheld taxes and net wages as one indivisible state transition.</summary>
        public static bool PayWage(ref float employer, ref float worker, ref float treasury,
            float gross, float taxRate)
        {
            if (!Finite(employer) || !Finite(worker) || !Finite(treasury) || !Finite(gross) || !Finite(taxRate) ||
                gross <= 0 || taxRate < 0 || taxRate > 1 || employer < gross || worker < 0 || treasury < 0) return false;
            // For example, gross 10 at taxRate .1 gives tax 1 and net 9. The employer loses 10,
            // the worker gains 9 and the treasury gains 1, so the total is conserved.
            float tax = gross * taxRate, net = gross - tax;
            // Overflow is checked before any assignment, so a failure leaves all three balances
            // untouched.
            if (!Finite(worker + net) || !Finite(treasury + tax)) return false;
            employer -= gross; worker += net; treasury += tax; return true;
        }

        public static float Price(MarketGood good, float stock, float desired, float demand,
            float deliveredUnitCost, bool buying)
        {
            // An out-of-range good is priced at 0 rather than throwing.
            int index = (int)good; if (index < 0 || index >= GoodsCount) return 0;
            // Scarcity is clamped to [-0.4, 1]. desired is floored at 1 so a zero target cannot
            // divide by zero. For example, stock 5 and desired 10 give 0.5; surplus stock can cut
            // the price by at most 26%.
            float scarcity = Math.Max(-.4f, Math.Min(1f, (desired - stock) / Math.Max(1f, desired)));
            // demand is clamped to [0, 1], and a negative delivered cost counts as 0. For example,
            // base 2, scarcity 0.5, demand 0.4 and delivered cost 1 give 2 × 1.425 + 1 = 3.85.
            float price = BasePrices[index] * (1 + scarcity * .65f + Math.Max(0f, Math.Min(1f, demand)) * .25f) +
                          Math.Max(0f, deliveredUnitCost);
            // Buyers pay 12% above the mid price and sellers get 18% below it, so 3.85 becomes
            // 4.312 buying or 3.157 selling. The result never drops below 0.25.
            return Math.Max(.25f, price * (buying ? 1.12f : .82f));
        }

        public static bool CanProduce(float[] stock, float[] capacity, ProductionRecipe059 recipe)
        {
            // Arrays may be longer than GoodsCount, but only the first GoodsCount entries are
            // read.
            if (stock == null || capacity == null || stock.Length < GoodsCount || capacity.Length < GoodsCount ||
                recipe == null || recipe.inputs == null || recipe.outputs == null || recipe.inputs.Length == 0 ||
                recipe.outputs.Length == 0) return false;
            for (int i = 0; i < recipe.inputs.Length; i++) if ((int)recipe.inputs[i].good < 0 ||
                (int)recipe.inputs[i].good >= GoodsCount || !Finite(recipe.inputs[i].amount) || recipe.inputs[i].amount <= 0) return false;
            for (int i = 0; i < recipe.outputs.Length; i++) if ((int)recipe.outputs[i].good < 0 ||
                (int)recipe.outputs[i].good >= GoodsCount || !Finite(recipe.outputs[i].amount) || recipe.outputs[i].amount <= 0) return false;
            // Net amounts are summed per good, so a good listed twice is checked against its
            // total, and a good in both inputs and outputs is judged on its net change.
            for (int good = 0; good < GoodsCount; good++)
            {
                float input = 0, output = 0;
                foreach (var value in recipe.inputs) if ((int)value.good == good) input += value.amount;
                foreach (var value in recipe.outputs) if ((int)value.good == good) output += value.amount;
                // Goods the recipe does not touch are skipped, so their stock and capacity values
                // are never checked.
                if (input <= 0 && output <= 0) continue;
                if (!Finite(input) || !Finite(output) || !Finite(stock[good]) || !Finite(capacity[good]) ||
                    stock[good] < input || stock[good] < 0 || capacity[good] < 0) return false;
                float after = stock[good] - input + output;
                // Output must fit under capacity after inputs are removed. For example, Charcoal
                // firing with charcoal stock 9.5 and capacity 10 gives 10.5 and fails.
                if (!Finite(after) || after > capacity[good]) return false;
            }
            return true;
        }

        public static bool Produce(float[] stock, float[] capacity, ProductionRecipe059 recipe)
        {
            // Nothing is changed unless the full check passes, so stock never ends up half
            // updated.
            if (!CanProduce(stock, capacity, recipe)) return false;
            foreach (var value in recipe.inputs) stock[(int)value.good] -= value.amount;
            foreach (var value in recipe.outputs) stock[(int)value.good] += value.amount;
            return true;
        }

        /// <summary>Secured lending is limited by reported revenue and remaining treasury reserve.</summary>
        public static float LoanLimit(float reserve, float collateral, float revenue)
        {
            // The limit is the smallest of half the reserve, a flat 40, and half the collateral
            // plus twice the revenue. Negative revenue counts as 0 and the result is never
            // negative. For example, reserve 30, collateral 20 and revenue 5 give min(15, 40, 20)
            // = 15.
            return Math.Max(0, Math.Min(reserve * .5f, Math.Min(40f, collateral * .5f + Math.Max(0f, revenue) * 2f)));
        }

        /// <summary>Converts shell units at a village's recorded rate without a fixed national cap.</summary>
        public static float ExchangeQuote(float units, float fromUnitsPerCredit, float toUnitsPerCredit)
        {
            if (!Finite(units) || !Finite(fromUnitsPerCredit) || !Finite(toUnitsPerCredit) ||
                units < 0 || fromUnitsPerCredit <= 0 || toUnitsPerCredit <= 0) return 0;
            // Converts units to credits and then to the target currency. For example, 10 units at
            // 2 per credit is 5 credits, which becomes 15 at 3 per credit.
            float value = units / fromUnitsPerCredit * toUnitsPerCredit;
            // Invalid input or an overflowing result gives 0, so 0 cannot be told apart from a
            // real zero quote.
            return Finite(value) ? value : 0;
        }
    }

    [Serializable] public sealed class BusinessEconomy059
    {
        public int buildingId, ownerHome = -1, employees = 0, vacancies = 2, failedPayrolls = 0;
        /// <summary>
        /// The per-good arrays are sized to GoodsCount so they fit CanProduce and Produce.
        /// </summary>
        public float[] inventory = new float[FunctionalEconomyRules059.GoodsCount];
        public float[] demand = new float[FunctionalEconomyRules059.GoodsCount];
        public float[] deliveredCost = new float[FunctionalEconomyRules059.GoodsCount];
        public float loanPrincipal, loanInterest, revenue, expenses, wagesPaid, taxPaid, produced, services;
        public float powerReserve, maintenance = 100, researchSupport, educationSupport, sanitation, transportSupport;
        public float quality, lastActive, lastPayroll, closedUntil;
        public float lastEconomyAt059, lastUtilityAt059; // Independent throughput, upkeep and support checkpoints.
        public int utilitySource = -1;
        public string bottleneck = "Awaiting workers";
    }

    [Serializable] public sealed class SettlementEconomy059
    {
        public int village; public bool currencyInitialized;
        public float issuedCurrency, legacyCurrency, treasury, bankCash, depositLiabilities;
        public float loanAssets, taxCollected, publicSpent, defaults, nextReview;
        /// <summary>
        /// The defaults fit the checks elsewhere: a tax rate of .10 lies within PayWage's 0 to 1
        /// range, and one unit per credit is the positive rate ExchangeQuote requires.
        /// </summary>
        public float taxRate = .10f; public float unitsPerCredit = 1, powerSupplied, powerRequested;
        public float priceIndex = 1, foodPerResident, unemployment;
        public string crisis = "Stable";
    }

    [Serializable] public sealed class HouseholdEconomy059
    {
        public int home;
        public float income, expenses, savings, foodConsumed, materialConsumed;
        public int completedShifts;
    }
}
