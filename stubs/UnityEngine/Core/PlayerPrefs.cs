// Stand-in for UnityEngine.PlayerPrefs: kept in memory, written to a file under Application.persistentDataPath on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                    {
                        values[p.Name] = p.Value.Type switch
                        {
                            JTokenType.Integer => (object)(int)p.Value,
                            JTokenType.Float => (float)p.Value,
                            _ => (string)p.Value
                        };
                    }
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        /// <summary>
        /// Values reach the file only when this is called. Unity also writes its preferences out
        /// when the application quits, but this stub never does, so anything set after the last
        /// Save is lost.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var o = new JObject();
            foreach (var kv in Values)
            {
                o[kv.Key] = kv.Value switch
                {
                    int i => new JValue(i),
                    float f => new JValue((double)f),
                    _ => new JValue((string)kv.Value)
                };
            }
            File.WriteAllText(FilePath, o.ToString(Formatting.Indented));
        }
    }
}
