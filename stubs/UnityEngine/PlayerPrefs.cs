// Stand-in for the Unity engine's PlayerPrefs: a case-sensitive key store kept in <persistentDataPath>/PlayerPrefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        public class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object gate = new object();
        static Store store;
        static string storePath;

        static Store Current
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (store == null || path != storePath)
                {
                    storePath = path;
                    store = null;
                    if (File.Exists(path))
                    {
                        try { store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)); }
                        catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message); }
                    }
                    if (store == null) store = new Store();
                }
                return store;
            }
        }

        static void Write()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(storePath));
                File.WriteAllText(storePath, JsonSerializer.Serialize(store));
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot write " + storePath + ": " + e.Message); }
        }

        static void Remove(Store s, string key)
        {
            s.Ints.Remove(key);
            s.Floats.Remove(key);
            s.Strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            // Each Set call here writes the whole file to disk straight away, while Unity keeps
            // changes in memory and writes them only on Save or when the application quits.
            lock (gate) { Store s = Current; Remove(s, key); s.Ints[key] = value; Write(); }
        }

        public static void SetFloat(string key, float value)
        {
            lock (gate) { Store s = Current; Remove(s, key); s.Floats[key] = value; Write(); }
        }

        public static void SetString(string key, string value)
        {
            lock (gate) { Store s = Current; Remove(s, key); s.Strings[key] = value ?? ""; Write(); }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate) { int v; return Current.Ints.TryGetValue(key, out v) ? v : defaultValue; }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (gate) { float v; return Current.Floats.TryGetValue(key, out v) ? v : defaultValue; }
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate) { string v; return Current.Strings.TryGetValue(key, out v) ? v : defaultValue; }
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                Store s = Current;
                return s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key) || s.Strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate) { Remove(Current, key); Write(); }
        }

        public static void DeleteAll()
        {
            lock (gate) { Current.Ints.Clear(); store.Floats.Clear(); store.Strings.Clear(); Write(); }
        }

        public static void Save()
        {
            lock (gate) { if (Current != null) Write(); }
        }
    }
}
