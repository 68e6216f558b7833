/* Stand-in for Unity's Time: scaled and unscaled frame time advanced by EngineHost.RunFrame, and the real clock. */
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; unscaledTime += dt;
            // Unlike Unity, which caps deltaTime at maximumDeltaTime, any dt passes through whole.
            deltaTime = dt * timeScale; time += deltaTime;
            frameCount++;
        }
    }
}
