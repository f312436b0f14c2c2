// Plain stand-in for Unity's PlayerPrefs (not the real engine): values in memory, written to a JSON
// file by Save() and read from it when FilePath is set (or at first use of the default path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static string path;
        private static Store store;

        /// <summary>Host setting (default AppContext.BaseDirectory/playerprefs.json); setting it reloads.</summary>
        public static string FilePath
        {
            get { return path ?? Path.Combine(AppContext.BaseDirectory, "playerprefs.json"); }
            set
            {
                path = value;
                store = null;
                store = S;
            }
        }

        private static Store S
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return S.Ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return S.Floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return S.Strings.TryGetValue(key, out string v) ? v : defaultValue; }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            S.Ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            S.Floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            S.Strings[key] = value;
        }

        public static bool HasKey(string key) { return S.Ints.ContainsKey(key) || S.Floats.ContainsKey(key) || S.Strings.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            S.Ints.Remove(key);
            S.Floats.Remove(key);
            S.Strings.Remove(key);
        }

        public static void DeleteAll() { store = new Store(); }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(S)); }
    }
}
