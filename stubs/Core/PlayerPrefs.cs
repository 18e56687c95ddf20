// Stand-in for the Unity engine (not the engine): PlayerPrefs, kept in memory and written to a file on Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public partial class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string filePath;
        static bool loaded;

        // Host part: the file Save writes and start-up reads (default: a file in the temp folder).
        // Setting it reads that file back, as a new start-up would.
        public static string FilePath
        {
            get => filePath ??= Path.Combine(Path.GetTempPath(), "unity-standin-playerprefs.txt");
            set { filePath = value; loaded = false; Load(); }
        }

        static void Load()
        {
            if (loaded) return;
            loaded = true;
            values.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                if (p[0] == "i" && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) values[key] = i;
                else if (p[0] == "f" && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) values[key] = f;
                else if (p[0] == "s") values[key] = v;
            }
        }

        static T Get<T>(string key, T defaultValue) { Load(); return values.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }
        static void Set(string key, object value) { Load(); values[key] = value; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { Load(); return values.ContainsKey(key); }
        public static void DeleteKey(string key) { Load(); values.Remove(key); }
        public static void DeleteAll() { Load(); values.Clear(); }

        /// <summary>
        /// Values reach the file only through this call; Unity also writes them when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            Load();
            var lines = new List<string>();
            foreach (var kv in values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                lines.Add(type + "\t" + Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(v));
            }
            string dir = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllLines(FilePath, lines);
        }
    }
}
