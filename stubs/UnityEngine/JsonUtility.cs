/* Stand-in for Unity's JsonUtility, keeping Unity's rules: public fields and [SerializeField] fields (base class
   first), nested [Serializable] classes and structs, List<T> and arrays, enums as numbers; no properties,
   dictionaries, statics, readonly or [NonSerialized] fields. Reading and writing go through System.Text.Json. */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldsOf = new ConcurrentDictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type t) => fieldsOf.GetOrAdd(t, type =>
        {
            var chain = new List<Type>(); for (var b = type; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
            var list = new List<FieldInfo>();
            foreach (var b in chain)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Supported(f.FieldType, true)) list.Add(f);
            return list.ToArray();
        });

        static bool Primitive(Type t) => t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal);
        /// <summary>
        /// UnityEngine.Object types are rejected here, so such fields are left out of the JSON
        /// entirely; Unity's JsonUtility writes them as an object holding an instanceID.
        /// </summary>
        static bool Composite(Type t) => !t.IsAbstract && !t.IsInterface && !typeof(IEnumerable).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System") && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t);
        static Type Element(Type t) => t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        static bool Supported(Type t, bool allowList)
        {
            if (Primitive(t) || Composite(t)) return true;
            var e = Element(t); return allowList && e != null && Supported(e, false);
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, SkipValidation = true }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth <= MaxDepth)
                foreach (var f in Fields(obj.GetType())) { w.WritePropertyName(f.Name); WriteValue(w, f.FieldType, f.GetValue(obj), depth); }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t == typeof(decimal)) w.WriteNumberValue((decimal)v);
            else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
            else if (t.IsEnum || t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
            else if (Element(t) is Type e)
            {
                w.WriteStartArray();
                if (v != null) foreach (var item in (IEnumerable)v) WriteValue(w, e, item, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? New(t), depth + 1);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            JsonNode root;
            try { root = JsonNode.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (!(root is JsonObject o)) throw new ArgumentException("JSON must represent an object type.");
            // There is no type check before the target is made, so any type gets an instance;
            // Unity throws an ArgumentException instead of creating a new MonoBehaviour or
            // ScriptableObject from JSON.
            return ReadObject(o, New(type));
        }

        static object ReadObject(JsonObject o, object target)
        {
            foreach (var f in Fields(target.GetType()))
                if (o.TryGetPropertyValue(f.Name, out var node) && node != null) f.SetValue(target, ReadValue(node, f.FieldType, f.GetValue(target)));
            return target;
        }

        static object ReadValue(JsonNode node, Type t, object current)
        {
            if (t == typeof(string)) return node is JsonValue sv && sv.TryGetValue(out string s) ? s : node.ToJsonString();
            if (t == typeof(bool)) return node.GetValue<bool>();
            if (t.IsEnum) return Enum.ToObject(t, node.GetValue<long>());
            if (t == typeof(long)) return node.GetValue<long>();
            if (t == typeof(ulong)) return node.GetValue<ulong>();
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(node.GetValue<double>(), t);
            if (Element(t) is Type e)
            {
                var items = new List<object>();
                if (node is JsonArray a) foreach (var n in a) items.Add(n == null ? Default(e) : ReadValue(n, e, null));
                if (t.IsArray) { var arr = Array.CreateInstance(e, items.Count); for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i); return arr; }
                var list = (IList)Activator.CreateInstance(t); foreach (var i in items) list.Add(i); return list;
            }
            return node is JsonObject o ? ReadObject(o, current ?? New(t)) : current;
        }

        static object Default(Type t) => t == typeof(string) ? "" : New(t);
        // As Unity, a class without a parameterless constructor is still made, with no constructor run.
        static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
    }
}
