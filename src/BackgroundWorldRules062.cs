/*
 * Stateless checks for background upkeep. Calm requires good vitals and no travel, work or
 * dependency. Accumulate adds a step to a time debt and throws on negative or non-finite input.
 * Ready decides when the debt must be settled.
 */
namespace DorteRel.Reborn
{
    using System;

    /// <summary>Pure bounds for inspected background ecology.</summary>
    public static class BackgroundWorldRules062
    {
        public const float MaximumBatch = 1f;
        public static bool Calm(float health, float hunger,
            float thirst, float fatigue, bool travelling, bool working, bool dependent)
        {
            return health >= 80f && hunger <= 40f && thirst <= 40f &&
                fatigue <= 45f && !travelling && !working && !dependent;
        }
        public static float Accumulate(float debt, float step)
        {
            if (!EcologyMath.Finite(debt) || !EcologyMath.Finite(step) ||
                debt < 0f || step < 0f)
                throw new ArgumentOutOfRangeException("Invalid background clock.");
            return debt + step;
        }
        public static bool Ready(float debt, bool active, bool safe, bool enabled)
        {
            // Processing is due at once when active, unsafe or disabled. Otherwise it waits until
            // the debt reaches one unit, and the small tolerance lets 0.99999 count.
            return active || !safe || !enabled || debt + .00001f >= MaximumBatch;
        }
    }
}
