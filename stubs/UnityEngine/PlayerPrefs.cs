// Stand-in for UnityEngine.PlayerPrefs: int, float and string preferences kept in a JSON file
// (PlayerPrefs.json) under Application.persistentDataPath, written at each change and at Save.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Entry
        {
            public string Kind;
            public string Value;
        }

        private static Dictionary<string, Entry> s_values;
        private static string s_file;

        private static Dictionary<string, Entry> Values()
        {
            string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (s_values == null || s_file != file)
            {
                s_file = file;
                s_values = null;
                if (File.Exists(file))
                {
                    try
                    {
                        s_values = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(file));
                    }
                    catch (JsonException e)
                    {
                        Debug.LogWarning("PlayerPrefs: " + file + " could not be read (" + e.Message + "); starting empty.");
                    }
                }
                s_values = s_values ?? new Dictionary<string, Entry>();
            }
            return s_values;
        }

        private static string Get(string key, string kind)
        {
            Entry e;
            return Values().TryGetValue(key, out e) && e.Kind == kind ? e.Value : null;
        }

        private static void Set(string key, string kind, string value)
        {
            Values()[key] = new Entry { Kind = kind, Value = value };
            // Every set rewrites the whole file at once, whereas Unity keeps changes in memory
            // until Save is called or the application quits.
            Save();
        }

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, "string") ?? defaultValue;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value);
        }

        public static int GetInt(string key)
        {
            string v = Get(key, "int");
            return v == null ? 0 : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key)
        {
            string v = Get(key, "float");
            return v == null ? 0f : float.Parse(v, CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static void Save()
        {
            Values();
            File.WriteAllText(s_file, JsonConvert.SerializeObject(s_values, Formatting.Indented));
        }
    }
}
