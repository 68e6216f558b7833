/* Stand-in for Unity.Profiling's ProfilerMarker: a named marker whose Auto() scope measures nothing. */
using System;

namespace Unity.Profiling
{
    public struct ProfilerMarker
    {
        public string name { get; }
        public ProfilerMarker(string name) { this.name = name; }
        public AutoScope Auto() => new AutoScope();
        public struct AutoScope : IDisposable { public void Dispose() { } }
    }
}

namespace UnityEngine.SceneManagement
{
    // The game imports this namespace but calls nothing in it; the type keeps the namespace present.
    public static class SceneManager { }
}
