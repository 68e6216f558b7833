/* Stand-in for Unity's Resources and TextAsset: assets are files in the folder "Resources" beside the game's
   assembly. Load<TextAsset>("a/b") reads a/b.* (any extension), Texture2D and Sprite read a/b.png, a Shader is
   there when a/b.shader is; anything else, or a missing file, gives null as in Unity. GetBuiltinResource gives
   the engine's own assets, which are always there. */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data);
    }

    public static class Resources
    {
        static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        static string File(string path, string ext)
        {
            string full = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            return Directory.EnumerateFiles(dir, Path.GetFileName(full) + ".*")
                .Where(f => ext == null ? !f.EndsWith(".meta") : f.EndsWith(ext, StringComparison.OrdinalIgnoreCase)).OrderBy(f => f).FirstOrDefault();
        }

        // Loading the same asset again gives the same object, as long as it is not destroyed.
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (loaded.TryGetValue((path, typeof(T)), out var known) && known) return (T)known;
            Object o = null; string f;
            if (typeof(T) == typeof(TextAsset) && (f = File(path, null)) != null) o = new TextAsset(System.IO.File.ReadAllBytes(f));
            else if ((typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Sprite)) && (f = File(path, ".png")) != null)
            {
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(System.IO.File.ReadAllBytes(f))) o = typeof(T) == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
            }
            else if (typeof(T) == typeof(Shader) && File(path, ".shader") != null) o = new Shader(Path.GetFileName(path));
            if (o != null) { o.name = Path.GetFileName(path); if (o is Sprite s) s.texture.name = o.name; loaded[(path, typeof(T))] = o; }
            return (T)o;
        }

        // The engine's built-in assets (the default font among them) are always there.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            T o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = Path.GetFileNameWithoutExtension(path);
            return o;
        }
    }
}
