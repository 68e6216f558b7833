/*
 * Returns 0 or 1 for a side with treasury of at least 2 and strength above the other's plus 1,
 * checking the first side first, else -1.
 */
namespace DorteRel.Reborn
{
    public static class BorderConflictRules
    {
        public static int ChooseAttacker(float firstStrength, float firstTreasury, float secondStrength, float secondTreasury)
        {
            if (firstTreasury >= 2f && firstStrength > secondStrength + 1f) return 0;
            if (secondTreasury >= 2f && secondStrength > firstStrength + 1f) return 1;
            return -1;
        }
    }
}
