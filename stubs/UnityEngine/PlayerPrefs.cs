// Stand-in for the Unity engine's PlayerPrefs (UnityEngine); no engine on this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // One line a key: type letter (i, f, s), tab, escaped key, tab, escaped value.
        internal static Dictionary<string, object> s_prefs;

        static string FilePath
        {
            get { return Path.Combine(EngineLoop.DataFolder, "PlayerPrefs.txt"); }
        }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_prefs != null)
                    return s_prefs;
                s_prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length != 3)
                            continue;
                        string key = Uri.UnescapeDataString(parts[1]);
                        string value = Uri.UnescapeDataString(parts[2]);
                        if (parts[0] == "i")
                            s_prefs[key] = int.Parse(value, CultureInfo.InvariantCulture);
                        else if (parts[0] == "f")
                            s_prefs[key] = float.Parse(value, CultureInfo.InvariantCulture);
                        else
                            s_prefs[key] = value;
                    }
                }
                return s_prefs;
            }
        }

        static void Set(string p_key, object p_value)
        {
            Prefs[p_key] = p_value;
            // Each set rewrites the whole file here at once, while Unity keeps changes in memory
            // until Save is called or the application quits.
            Save();
        }

        static T Get<T>(string p_key, T p_defaultValue)
        {
            object value;
            return Prefs.TryGetValue(p_key, out value) && value is T ? (T)value : p_defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static void DeleteKey(string key)
        {
            if (Prefs.Remove(key))
                Save();
        }

        public static void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Prefs)
            {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string value = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                text.Append(type).Append('\t').Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(value)).Append('\n');
            }
            File.WriteAllText(FilePath, text.ToString());
        }
    }
}
