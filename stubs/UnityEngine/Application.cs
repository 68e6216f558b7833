/* Stand-in for Unity's Application, Screen, Cursor, QualitySettings, RenderSettings, SystemInfo and ScreenCapture.
   Paths, screen size and quitting are driven by the host program through EngineHost. */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        internal static void Logged(string text, string stack, LogType type) => logMessageReceived?.Invoke(text, stack, type);

        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// A fixed string, whereas Unity reports the version of the engine that is actually
        /// running.
        /// </summary>
        public static string unityVersion => "6000.3.0f1";
        public static int targetFrameRate { get; set; } = -1;
        public static string dataPath { get; } = Path.Combine(AppContext.BaseDirectory, "Data");
        public static string persistentDataPath { get; internal set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorteRel");

        // Any wantsToQuit handler returning false cancels; otherwise quitting is raised, the scene is torn down
        // (OnDisable/OnDestroy), the prefs are saved and the host stops.
        public static void Quit()
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            Engine.SendToAll("OnApplicationQuit");
            quitting?.Invoke();
            foreach (var root in Transform.roots.ToArray()) root.gameObject.DestroyNow();
            PlayerPrefs.Save();
            EngineHost.quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception e) { Debug.LogWarning("Could not open " + url + ": " + e.Message); }
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
    public struct Resolution { public int width, height; public override string ToString() => width + " x " + height; }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        /// <summary>
        /// Lists only the current window size, unlike Unity, which lists every full-screen mode the
        /// monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[] { new Resolution { width = width, height = height } };
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static void SetResolution(int width, int height, FullScreenMode mode) { Screen.width = width; Screen.height = height; fullScreenMode = mode; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public sealed class QualitySettings : Object
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }

    public sealed class RenderSettings : Object
    {
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f);
    }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        /// <summary>
        /// Reports the process architecture and core count, not a processor name as Unity does.
        /// </summary>
        public static string processorType => RuntimeInformation.ProcessArchitecture + " (" + Environment.ProcessorCount + " cores)";
        /// <summary>
        /// Gives the memory the .NET garbage collector reports as available, in megabytes; a
        /// container or process limit can make this smaller than the installed memory Unity
        /// reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        // What Unity reports when it runs without a graphics device.
        public static string graphicsDeviceName => "Null Device";
    }

    public static class ScreenCapture
    {
        // Nothing is drawn, so the capture is a blank image of the screen's size.
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int s = Math.Max(1, superSize);
            var t = new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGB24, false);
            File.WriteAllBytes(filename, t.EncodeToPNG());
        }
    }
}
