// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): not Unity's code. The values are kept
// in memory and written to <Engine.DataRoot>/PlayerPrefs.json on Save (and when the application
// quits); the file is read on first use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        private sealed class Entry
        {
            public string Type;
            public string Value;
        }

        /// <summary>
        /// The lock lets any thread read and write the values here; Unity allows PlayerPrefs calls
        /// only from the main thread.
        /// </summary>
        private static readonly object s_Lock = new object();
        private static Dictionary<string, Entry> s_Values;

        private static string FilePath
        {
            get { return Path.Combine(Engine.DataRoot, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, Entry> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = Read();
                }
                return s_Values;
            }
        }

        private static Dictionary<string, Entry> Read()
        {
            Dictionary<string, Entry> values = new Dictionary<string, Entry>();
            try
            {
                if (File.Exists(FilePath))
                {
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                    {
                        foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                        {
                            values[p.Name] = new Entry
                            {
                                Type = p.Value.GetProperty("type").GetString(),
                                Value = p.Value.GetProperty("value").GetString()
                            };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
            }
            return values;
        }

        /// <summary>Drops the values in memory (unsaved changes are lost); the file is read again on next use.</summary>
        internal static void Forget()
        {
            lock (s_Lock)
            {
                s_Values = null;
            }
        }

        private static void Set(string key, string type, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            lock (s_Lock)
            {
                Values[key] = new Entry { Type = type, Value = value };
            }
        }

        private static string Get(string key, string type)
        {
            lock (s_Lock)
            {
                Entry e;
                if (key != null && Values.TryGetValue(key, out e) && e.Type == type)
                {
                    return e.Value;
                }
                return null;
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, "int");
            return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, "float");
            return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value ?? string.Empty);
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, "string") ?? defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return key != null && Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                if (key != null)
                {
                    Values.Remove(key);
                }
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Values.Clear();
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Values == null)
                {
                    return;
                }
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
                        {
                            writer.WriteStartObject();
                            foreach (KeyValuePair<string, Entry> pair in s_Values)
                            {
                                writer.WriteStartObject(pair.Key);
                                writer.WriteString("type", pair.Value.Type);
                                writer.WriteString("value", pair.Value.Value);
                                writer.WriteEndObject();
                            }
                            writer.WriteEndObject();
                        }
                        File.WriteAllBytes(FilePath, stream.ToArray());
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message);
                }
            }
        }
    }
}
