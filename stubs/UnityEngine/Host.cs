/* The stand-in engine's hook for the host program (not part of Unity): the player sets the data folder and
   the screen, feeds input, and runs the frames that Unity's own player loop would run. */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static bool quitRequested;
        public static bool QuitRequested => quitRequested;

        // Runs every frame after LateUpdate and before the end-of-frame coroutines, where Unity rebuilds its canvases.
        public static event Action BeforeRender;

        public static void SetPersistentDataPath(string path) { Directory.CreateDirectory(path); Application.persistentDataPath = path; }
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        // Calls the [RuntimeInitializeOnLoadMethod] statics of the given assembly, BeforeSceneLoad ones first.
        public static void Boot(Assembly game)
        {
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null).ToList();
            foreach (var load in new[] { RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad })
                foreach (var (m, a) in methods) if (a.loadType == load) m.Invoke(null, null);
        }

        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Engine.Frame(() => BeforeRender?.Invoke());
            Input.EndFrame();
        }

        public static void KeyDown(KeyCode key) => Input.Press(key, true);
        public static void KeyUp(KeyCode key) => Input.Press(key, false);
        public static void MouseButton(int button, bool down) => Input.Press(KeyCode.Mouse0 + button, down);
        public static void SetMousePosition(Vector2 position) => Input.mousePos = position;
        public static void Scroll(Vector2 delta) => Input.scroll += delta;
        public static void Quit() => Application.Quit();
        // The scene's root objects in hierarchy order, for the host to walk what the screen shows.
        public static GameObject[] Roots() => Transform.roots.Select(t => t.gameObject).ToArray();
    }
}
