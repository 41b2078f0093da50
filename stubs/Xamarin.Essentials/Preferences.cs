// Stand-in for the Xamarin.Essentials package: Preferences, kept in Preferences.json in
// FileSystem.AppDataDirectory and written on each change. Each entry keeps its type
// (String, Boolean, Int32, Int64, Single, Double, DateTime).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unlike the library, this stub has no overloads that take a sharedName, so every entry lives
    /// in the single Preferences.json of the current data folder.
    /// </summary>
    public static class Preferences
    {
        private static readonly object Gate = new object();
        private static Dictionary<string, object> Values;
        private static string Loaded_Path;

        public static bool ContainsKey(string key)
        {
            lock (Gate)
            {
                return Current().ContainsKey(key);
            }
        }

        public static void Remove(string key)
        {
            lock (Gate)
            {
                if (Current().Remove(key))
                {
                    Save();
                }
            }
        }

        public static void Clear()
        {
            lock (Gate)
            {
                Current().Clear();
                Save();
            }
        }

        public static string Get(string key, string defaultValue) { return Read(key, defaultValue); }
        public static bool Get(string key, bool defaultValue) { return Read(key, defaultValue); }
        public static int Get(string key, int defaultValue) { return Read(key, defaultValue); }
        public static double Get(string key, double defaultValue) { return Read(key, defaultValue); }
        public static float Get(string key, float defaultValue) { return Read(key, defaultValue); }
        public static long Get(string key, long defaultValue) { return Read(key, defaultValue); }
        public static DateTime Get(string key, DateTime defaultValue) { return Read(key, defaultValue); }

        /// <summary>A null string removes the key, as on the phone.</summary>
        public static void Set(string key, string value) { Write(key, value); }
        public static void Set(string key, bool value) { Write(key, value); }
        public static void Set(string key, int value) { Write(key, value); }
        public static void Set(string key, double value) { Write(key, value); }
        public static void Set(string key, float value) { Write(key, value); }
        public static void Set(string key, long value) { Write(key, value); }
        public static void Set(string key, DateTime value) { Write(key, value); }

        /// <summary>A value stored with another type is converted when it can be, else the default is returned.</summary>
        private static T Read<T>(string key, T defaultValue)
        {
            lock (Gate)
            {
                if (!Current().TryGetValue(key, out object value) || value == null)
                {
                    return defaultValue;
                }
                if (value is T typed)
                {
                    return typed;
                }
                try
                {
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        private static void Write(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            lock (Gate)
            {
                if (value == null)
                {
                    Current().Remove(key);
                }
                else
                {
                    Current()[key] = value;
                }
                Save();
            }
        }

        private static string File_Path()
        {
            return Path.Combine(FileSystem.AppDataDirectory, "Preferences.json");
        }

        /// <summary>The entries of the current file; loaded again when the data folder has changed.</summary>
        private static Dictionary<string, object> Current()
        {
            string path = File_Path();
            // Reloads from disk whenever AppDataDirectory yields another path, for example after
            // EVTEREX_DATA_DIR changes between calls, so each data folder keeps its own entries.
            if (Values == null || Loaded_Path != path)
            {
                Values = Load(path);
                Loaded_Path = path;
            }
            return Values;
        }

        private static Dictionary<string, object> Load(string path)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return result;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllBytes(path)))
                {
                    foreach (JsonProperty entry in document.RootElement.EnumerateObject())
                    {
                        string type = entry.Value.GetProperty("Type").GetString();
                        JsonElement value = entry.Value.GetProperty("Value");
                        switch (type)
                        {
                            case "String": result[entry.Name] = value.GetString(); break;
                            case "Boolean": result[entry.Name] = value.GetBoolean(); break;
                            case "Int32": result[entry.Name] = value.GetInt32(); break;
                            case "Int64": result[entry.Name] = value.GetInt64(); break;
                            case "Single": result[entry.Name] = value.GetSingle(); break;
                            case "Double": result[entry.Name] = value.GetDouble(); break;
                            case "DateTime": result[entry.Name] = DateTime.Parse(value.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable file counts as empty, and the next Set or Clear overwrites it with
                // only the entries held from then on.
                Console.Error.WriteLine("Preferences: cannot read " + path + ", starting empty: " + ex.Message);
                result.Clear();
            }
            return result;
        }

        private static void Save()
        {
            string path = Loaded_Path;
            string temp = path + ".tmp";
            using (FileStream stream = new FileStream(temp, FileMode.Create, FileAccess.Write))
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> entry in Values)
                {
                    writer.WriteStartObject(entry.Key);
                    writer.WriteString("Type", entry.Value.GetType().Name);
                    switch (entry.Value)
                    {
                        case string s: writer.WriteString("Value", s); break;
                        case bool b: writer.WriteBoolean("Value", b); break;
                        case int i: writer.WriteNumber("Value", i); break;
                        case long l: writer.WriteNumber("Value", l); break;
                        case float f: writer.WriteNumber("Value", f); break;
                        case double d: writer.WriteNumber("Value", d); break;
                        case DateTime t: writer.WriteString("Value", t.ToString("O", CultureInfo.InvariantCulture)); break;
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndObject();
            }
            // Writing to the .tmp file first means an exception while writing leaves
            // Preferences.json as it was.
            File.Move(temp, path, true);
        }
    }
}
