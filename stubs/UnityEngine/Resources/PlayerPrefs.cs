// Stand-in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's PlayerPrefs, there is no SetFloat, GetFloat, DeleteAll or one-argument
    /// GetString here.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_File;

        static Dictionary<string, object> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Values != null && s_File == file) return s_Values;
                s_File = file;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(file))
                {
                    try
                    {
                        var read = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file));
                        if (read != null)
                            foreach (var pair in read)
                                s_Values[pair.Key] = pair.Value is long l ? (object)(int)l : pair.Value;
                    }
                    catch (JsonException) { }
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) { lock (typeof(PlayerPrefs)) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (typeof(PlayerPrefs)) Values.Remove(key); }
        public static void SetInt(string key, int value) { lock (typeof(PlayerPrefs)) Values[key] = value; }
        public static void SetString(string key, string value) { lock (typeof(PlayerPrefs)) Values[key] = value ?? ""; }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
        {
            lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        /// <summary>Writes the values to the file (Unity also does this on quitting).</summary>
        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                var values = Values;
                File.WriteAllText(s_File, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }
}
