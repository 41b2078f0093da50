/*
 * Each Set writes the value through Preferences and then records the key with its type name in a
 * JSON dictionary that is saved under one extra preference key; Remove drops both the value and
 * the record. GetAll walks that registry and reads each key with the overload that matches its
 * recorded type, skipping keys that are no longer stored. Get and ContainsKey go straight to
 * Preferences and never touch the registry. The registry is loaded lazily and shared by all
 * callers under a lock on the registry key string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideLor.debug;
using Xamarin.Essentials;

namespace MideLor
{
    /// <summary>
    /// The preference store of the core over Xamarin.Essentials Preferences, with a registry of
    /// the written keys and their types (Preferences itself cannot list its keys).
    /// </summary>
    public static class CorePreferences
    {
        /// <summary>
        /// The registry is saved in Preferences under this key but never through Set, so it does
        /// not list itself. The same constant string also serves as the lock object.
        /// </summary>
        private const string Key_Registry = "CorePreferences_Key_Registry";

        private static Dictionary<string, string> key_Types;

        private static Dictionary<string, string> Key_Types
        {
            get
            {
                // The registry is read from storage once per run; afterwards every change works on
                // this in-memory copy and writes it back whole. A missing entry, read as "", gives
                // an empty registry.
                if (key_Types == null)
                {
                    string stored = Preferences.Get(Key_Registry, "");
                    key_Types = stored == "" ? new Dictionary<string, string>() : CoreCoding.DeserializeFromJson<Dictionary<string, string>>(stored);
                }
                return key_Types;
            }
        }

        /// <summary>
        /// The JSON is rewritten only when the key is new or its type changed. For example,
        /// Set("a", 1) then Set("a", 2) saves the registry once, while a later Set("a", "x") saves
        /// it again with String.
        /// </summary>
        private static void Register(string key, Type type)
        {
            lock (Key_Registry)
            {
                if (!Key_Types.TryGetValue(key, out string name) || name != type.Name)
                {
                    Key_Types[key] = type.Name;
                    Preferences.Set(Key_Registry, CoreCoding.SerializeToJson(Key_Types));
                }
            }
        }

        public static bool ContainsKey(string key)
        {
            return Preferences.ContainsKey(key);
        }

        public static void Remove(string key)
        {
            // The value is removed first; the registry is rewritten only if the key was listed in
            // it.
            Preferences.Remove(key);
            lock (Key_Registry)
            {
                if (Key_Types.Remove(key))
                {
                    Preferences.Set(Key_Registry, CoreCoding.SerializeToJson(Key_Types));
                }
            }
        }

        /// <summary>
        /// Reads pass the caller's default straight to Preferences; the recorded type is not
        /// checked.
        /// </summary>
        public static bool Get(string key, bool defaultValue) => Preferences.Get(key, defaultValue);
        public static double Get(string key, double defaultValue) => Preferences.Get(key, defaultValue);
        public static int Get(string key, int defaultValue) => Preferences.Get(key, defaultValue);
        public static float Get(string key, float defaultValue) => Preferences.Get(key, defaultValue);
        public static long Get(string key, long defaultValue) => Preferences.Get(key, defaultValue);
        public static string Get(string key, string defaultValue) => Preferences.Get(key, defaultValue);
        public static DateTime Get(string key, DateTime defaultValue) => Preferences.Get(key, defaultValue);

        public static void Set(string key, bool value) { Preferences.Set(key, value); Register(key, typeof(bool)); }
        public static void Set(string key, double value) { Preferences.Set(key, value); Register(key, typeof(double)); }
        public static void Set(string key, int value) { Preferences.Set(key, value); Register(key, typeof(int)); }
        public static void Set(string key, float value) { Preferences.Set(key, value); Register(key, typeof(float)); }
        public static void Set(string key, long value) { Preferences.Set(key, value); Register(key, typeof(long)); }
        public static void Set(string key, string value) { Preferences.Set(key, value); Register(key, typeof(string)); }
        public static void Set(string key, DateTime value) { Preferences.Set(key, value); Register(key, typeof(DateTime)); }

        /// <summary>
        /// Every stored key with its value, read with the type it was written with.
        /// </summary>
        public static Dictionary<string, object> GetAll()
        {
            CoreLog.debug("CorePreferences GetAll");
            var all = new Dictionary<string, object>();
            lock (Key_Registry)
            {
                // The loop runs over a list copy of the entries.
                foreach (var entry in Key_Types.ToList())
                {
                    // A key removed through Preferences directly, outside this class, stays in the
                    // registry and is skipped here.
                    if (!Preferences.ContainsKey(entry.Key))
                    {
                        continue;
                    }
                    switch (entry.Value)
                    {
                        // The cases match Type.Name as Register stores it: bool is Boolean, int is
                        // Int32, float is Single, long is Int64.
                        case nameof(Boolean): all[entry.Key] = Preferences.Get(entry.Key, false); break;
                        case nameof(Double): all[entry.Key] = Preferences.Get(entry.Key, 0d); break;
                        case nameof(Int32): all[entry.Key] = Preferences.Get(entry.Key, 0); break;
                        case nameof(Single): all[entry.Key] = Preferences.Get(entry.Key, 0f); break;
                        case nameof(Int64): all[entry.Key] = Preferences.Get(entry.Key, 0L); break;
                        case nameof(DateTime): all[entry.Key] = Preferences.Get(entry.Key, DateTime.MinValue); break;
                        // String and any unrecognised type name are read as strings with an empty
                        // default.
                        default: all[entry.Key] = Preferences.Get(entry.Key, ""); break;
                    }
                }
            }
            return all;
        }
    }
}
