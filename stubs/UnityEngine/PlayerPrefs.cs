/* Stand-in for Unity's PlayerPrefs: int, float and string values kept in PlayerPrefs.json under
   Application.persistentDataPath, read on first use and written by Save() (and on quit). */
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        /// <summary>
        /// Unity keeps PlayerPrefs in a store that depends on the platform, such as the Windows
        /// registry, while this stub keeps them all in one JSON file under persistentDataPath.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // The file holds {"ints":{..},"floats":{..},"strings":{..}}, so each key keeps its type.
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                var root = JsonNode.Parse(File.ReadAllText(FilePath));
                foreach (var kv in root["ints"].AsObject()) values[kv.Key] = (int)kv.Value;
                foreach (var kv in root["floats"].AsObject()) values[kv.Key] = (float)kv.Value;
                foreach (var kv in root["strings"].AsObject()) values[kv.Key] = (string)kv.Value;
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static void Save()
        {
            if (values == null) return;
            JsonObject ints = new JsonObject(), floats = new JsonObject(), strings = new JsonObject();
            foreach (var kv in values)
                if (kv.Value is int i) ints[kv.Key] = i; else if (kv.Value is float f) floats[kv.Key] = f; else strings[kv.Key] = (string)kv.Value;
            Directory.CreateDirectory(Application.persistentDataPath);
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, new JsonObject { ["ints"] = ints, ["floats"] = floats, ["strings"] = strings }.ToJsonString());
            File.Move(tmp, FilePath, true);
        }
    }
}
