/*
 * Lists the goods a market can trade, from raw food and ore to electronics and paper; Food is 0
 * and the default.
 */
namespace DorteRel.Reborn
{
    public enum MarketGood
    {
        Food, Timber, Stone, Sticks, Wool, Axe, Fibre, Clay, CopperOre, Charcoal,
        Copper, TinOre, Tin, IronOre, Iron, Steel, Biofuel, Bricks, Components,
        Medicine, Textiles, Meals, Water, Seeds, Tools, Glass, Flour, Fertilizer,
        Electronics, Paper
    }
}
