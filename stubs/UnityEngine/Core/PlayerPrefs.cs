// Stand-in for the Unity engine (headless): PlayerPrefs, kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static string _loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        /// <summary>The values, read from the file the first time (again when the data folder moves).</summary>
        static Dictionary<string, object> Values
        {
            get
            {
                // Unlike Unity, when Application.persistentDataPath changes, the values are
                // reloaded from the file in the new folder, and values set but not saved are
                // dropped.
                if (_values != null && _loadedFrom == FilePath) return _values;
                _loadedFrom = FilePath;
                _values = new Dictionary<string, object>();
                if (File.Exists(_loadedFrom))
                    foreach (var line in File.ReadAllLines(_loadedFrom))
                    {
                        var p = line.Split('\t');
                        if (p.Length != 3) continue;
                        var key = Unescape(p[1]);
                        if (p[0] == "i") _values[key] = int.Parse(p[2], CultureInfo.InvariantCulture);
                        else if (p[0] == "f") _values[key] = float.Parse(p[2], CultureInfo.InvariantCulture);
                        else if (p[0] == "s") _values[key] = Unescape(p[2]);
                    }
                return _values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) { c = s[++i]; sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c); }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string t ? t : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;

        /// <summary>Writes every value to the file.</summary>
        public static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in Values)
                lines.Add(kv.Value is string t ? "s\t" + Escape(kv.Key) + "\t" + Escape(t)
                    : (kv.Value is int ? "i" : "f") + "\t" + Escape(kv.Key) + "\t" + ((System.IFormattable)kv.Value).ToString(null, CultureInfo.InvariantCulture));
            File.WriteAllLines(FilePath, lines);
        }
    }
}
