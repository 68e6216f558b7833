/*
 * Pure rules for a day cycle expressed as a phase in [0, 1) that wraps from 1 back to 0. They
 * cover deterministic per-person schedules seeded by hashing, a smooth night amount, lamp energy
 * rates with reserve drawdown, and detail-level budgets for lights, smoke and clouds. Schedule
 * builds a DailySchedule062 whose Sleeping and Working checks go through InWindow, so any window
 * may run past the end of the day.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DorteRel.Reborn
{
    public struct DailySchedule062
    {
        public float sleepStart; public float sleepLength;
        public float workStart; public float workLength;
        public bool nightShift;
        public bool Sleeping(float phase) { return LivingNightRules062.InWindow(phase, sleepStart, sleepLength); }
        public bool Working(float phase) { return LivingNightRules062.InWindow(phase, workStart, workLength); }
    }

    public static class LivingNightRules062
    {
        /// <summary>
        /// Upper bounds on counts; the detail budgets below never return more than
        /// NearbyLightLimit, SmokePuffLimit or CloudPuffLimit.
        /// </summary>
        public const int LampLimit = 1024;
        public const int BuildingBudget = 128;
        public const int LampBudget = 128;
        public const int NearbyLightLimit = 8;
        public const int VisibleLampLimit = 128;
        public const int SmokePuffLimit = 128;
        public const int CloudPuffLimit = 56;

        public static bool Finite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        public static float Clamp(float value, float low, float high)
        {
            return Math.Max(low, Math.Min(high, value));
        }

        /// <summary>
        /// Fractional part that also maps negatives into [0, 1), so -0.79 becomes 0.21.
        /// </summary>
        public static float Phase(float value) { return value - Mathf.Floor(value); }

        public static uint Hash(int value, int salt)
        {
            unchecked
            {
                // Integer overflow wraps inside the unchecked block, and the same value and salt
                // always give the same hash.
                uint x = (uint)(value * 1664525 + salt * 1013904223);
                x ^= x >> 16;
                x *= 2246822519u;
                x ^= x >> 13;
                return x;
            }
        }

        public static bool InWindow(float phase, float start, float length)
        {
            if (!Finite(phase) || !Finite(start) || !Finite(length) || length <= 0) return false;
            // Wrap-aware: with start 0.84, length 0.285 and phase 0.05, Phase(-0.79) is 0.21,
            // which is below 0.285, so the phase is inside. Lengths of 1 or more cover the whole
            // day, and non-finite input or a non-positive length is never inside.
            return Phase(phase - start) < Mathf.Min(1f, length);
        }

        public static DailySchedule062 Schedule(int personId, int homeId, int seed, bool child, bool essentialWorker)
        {
            // Members of one home share the household jitter, and a negative homeId falls back to
            // the person's own id. Both jitters lie in [0, 1].
            float household = (Hash(homeId >= 0 ? homeId : personId, seed ^ 621) % 1001) / 1000f;
            float individual = (Hash(personId, seed ^ 193) % 1001) / 1000f;
            // About one adult essential worker in four gets the night shift, whose 0.48 offset
            // moves both sleep and work.
            bool shift = !child && essentialWorker && Hash(personId, seed ^ 711) % 4 == 0u;
            float offset = shift ? 0.48f : 0f;
            // With both jitters at 0.5, an adult sleeps from 0.84 for 0.285 (ending at 0.125) and
            // works from 0.285 for 0.34. A child's sleep length stays 0.34, because the jitter
            // binds only to the adult branch of the conditional.
            return new DailySchedule062 {
                sleepStart = Phase((child ? 0.78f : 0.84f) + (household - .5f) * 0.065f + (individual - .5f) * 0.025f + offset),
                sleepLength = child ? 0.34f : 0.285f + (individual - .5f) * 0.025f,
                workStart = Phase(0.285f + (household - .5f) * 0.045f + offset),
                workLength = 0.34f + (individual - .5f) * 0.035f,
                nightShift = shift
            };
        }

        public static float NightAmount(float phase)
        {
            if (!Finite(phase)) return 0;
            // 0.25 is dawn, 0.75 is dusk, and twilight/nightfall are gradual rather than stepped.
            float day = Clamp((float)Math.Sin((phase - .25f) * Math.PI * 2) * .9f + .45f, 0, 1);
            // Examples: phase 0.5 gives a sine of 1, so day clamps to 1 and night is 0; phase 0.25
            // gives day 0.45 and night 0.55; phase 0 gives day 0 and night 1.
            return 1 - day;
        }

        public static float EnergyPerSecond(StreetLampKind062 kind, bool interior)
        {
            // Interior lamps draw less than outdoor ones, and any kind other than electric or oil
            // uses the middle rate.
            if (kind == StreetLampKind062.Electric) return interior ? .010f : .018f;
            if (kind == StreetLampKind062.Oil) return interior ? .0018f : .003f;
            return interior ? .003f : .006f;
        }

        /// <summary>
        /// Spends reserve for up to the given seconds of light and returns how many seconds were
        /// covered. Example: reserve 0.01 for 2 s at 0.018 per second uses 0.01, leaves 0 and
        /// returns about 0.556 s. Invalid or empty input returns 0 and leaves reserve untouched.
        /// </summary>
        public static float BuyInterval(ref float reserve, float seconds, float rate)
        {
            if (!Finite(reserve) || reserve <= 0 || !Finite(seconds) || seconds <= 0 || !Finite(rate) || rate <= 0) return 0;
            float before = reserve;
            float used = Mathf.Min(reserve, seconds * rate);
            reserve = Mathf.Max(0, reserve - used);
            return Mathf.Min(seconds, (before - reserve) / rate);
        }

        public static int RealLightBudget(int detail, bool enabled)
        {
            // Disabled, or a detail of 0 or below, gives 0; detail 1 gives 4; anything higher
            // gives 8.
            return enabled && detail > 0 ? (detail == 1 ? 4 : NearbyLightLimit) : 0;
        }

        /// <summary>
        /// Smoke and clouds keep a small floor, 24 and 20, even at the lowest detail.
        /// </summary>
        public static int SmokeBudget(int detail) { return detail > 0 ? (detail == 1 ? 72 : SmokePuffLimit) : 24; }

        public static int CloudBudget(int detail) { return detail > 0 ? (detail == 1 ? 36 : CloudPuffLimit) : 20; }

        /// <summary>
        /// Smoothstep falloff over the unit disc: 1 at the center and 0 at radius 1 and beyond. At
        /// (0.5, 0), r2 is 0.75 and the result is 0.84375.
        /// </summary>
        public static float SoftDisc(float x, float y)
        {
            float r2 = Clamp(1f - x * x - y * y, 0, 1);
            return r2 * r2 * (3f - 2f * r2);
        }
    }
}
