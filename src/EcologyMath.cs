/*
 * Number checks shared by the ecology and background-upkeep rules.
 */
namespace DorteRel.Reborn
{
    public static class EcologyMath
    {
        /// <summary>False for NaN and both infinities.</summary>
        public static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }
    }
}
