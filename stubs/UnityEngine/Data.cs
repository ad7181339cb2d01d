// Stand-in for the Unity engine: PlayerPrefs, RemoteSettings and JsonUtility, kept in local JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath, written on each Set.</summary>
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store _store;
        private static string _storePath;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        /// <summary>The prefs of the data folder in force, read again when it changes.</summary>
        private static Store Data
        {
            get
            {
                UnityPlayer.MainThreadOnly("PlayerPrefs");
                if (_store != null && _storePath == FilePath) return _store;
                _store = null;
                _storePath = FilePath;
                try
                {
                    if (File.Exists(FilePath)) _store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath));
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs could not be read: " + e.Message);
                }

                return _store ?? (_store = new Store());
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out var value) ? value : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            Data.Strings.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            Data.Strings.Remove(key);
            Data.Ints[key] = value;
            Write();
        }

        public static void SetString(string key, string value)
        {
            Data.Ints.Remove(key);
            Data.Strings[key] = value;
            Write();
        }

        private static void Write() =>
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// No server: values come from the JSON object file that UNITY_REMOTE_SETTINGS names (read once).
    /// A missing file or key gives the default.
    /// </summary>
    public static class RemoteSettings
    {
        private static Dictionary<string, JsonElement> _values;

        private static bool TryGet(string key, out JsonElement value)
        {
            if (_values == null)
            {
                _values = new Dictionary<string, JsonElement>();
                var path = Environment.GetEnvironmentVariable("UNITY_REMOTE_SETTINGS");
                try
                {
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        using (var document = JsonDocument.Parse(File.ReadAllText(path)))
                        {
                            foreach (var p in document.RootElement.EnumerateObject()) _values[p.Name] = p.Value.Clone();
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Remote settings could not be read: " + e.Message);
                }
            }

            value = default(JsonElement);
            return key != null && _values.TryGetValue(key, out value);
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            TryGet(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            TryGet(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;

        /// <summary>A string value as is; any other value (object, number...) as its JSON text.</summary>
        public static string GetString(string key, string defaultValue = "") =>
            TryGet(key, out var v) ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : defaultValue;
    }

    /// <summary>Fields only, as Unity: public ones and [SerializeField] private ones; no properties.</summary>
    public static class JsonUtility
    {
        private static JsonSerializerOptions _compact;
        private static JsonSerializerOptions _pretty;

        private static JsonSerializerOptions Options(bool pretty)
        {
            if (_compact == null)
            {
                var resolver = new DefaultJsonTypeInfoResolver();
                resolver.Modifiers.Add(FieldsOnly);
                _compact = new JsonSerializerOptions
                {
                    IncludeFields = true, TypeInfoResolver = resolver,
                    NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
                };
                _pretty = new JsonSerializerOptions(_compact) { WriteIndented = true };
            }

            return pretty ? _pretty : _compact;
        }

        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                var field = info.Properties[i].AttributeProvider as FieldInfo;
                if (field == null || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || IsObjectReference(field)) info.Properties.RemoveAt(i);
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = info.Type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(flags))
                {
                    if (!field.IsDefined(typeof(SerializeField), true) || IsObjectReference(field)) continue;
                    var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    property.Get = field.GetValue;
                    property.Set = field.SetValue;
                    info.Properties.Add(property);
                }
            }
        }

        /// <summary>References to engine objects (Unity writes instance ids) are left out.</summary>
        private static bool IsObjectReference(FieldInfo field)
        {
            var type = field.FieldType;
            while (type.IsArray) type = type.GetElementType();
            if (type.IsGenericType) type = type.GetGenericArguments()[0];
            return typeof(Object).IsAssignableFrom(type);
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonSerializer.Deserialize(json, type, Options(false));
        }
    }
}
