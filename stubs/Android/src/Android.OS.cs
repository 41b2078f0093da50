// Stand-in for Mono.Android's Android.OS namespace: Bundle, Build.VERSION, Environment and StrictMode as
// the project's Android files call them, for a headless host that reports itself as Android 13 (API 33).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    /// <summary>A key/value map of extras (android.os.Bundle).</summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle other)
        {
            if (other != null)
                foreach (var pair in other.values)
                    values[pair.Key] = pair.Value;
        }

        public bool IsEmpty => values.Count == 0;
        public ICollection<string> KeySet() => values.Keys.ToList();

        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;

        /// <summary>The value as a Java object (its ToString is the value's text), or null.</summary>
        public Java.Lang.Object Get(string key)
        {
            return values.TryGetValue(key, out var value) ? Java.Lang.Object.From_Value(value) : null;
        }

        public string GetString(string key) => GetString(key, null);

        public string GetString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
        }

        public int GetInt(string key) => GetInt(key, 0);

        public int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public override string ToString()
        {
            return "Bundle[{" + string.Join(", ", values.Select(p => p.Key + "=" + p.Value)) + "}]";
        }
    }

    /// <summary>Android API levels.</summary>
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    /// <summary>Information about the current build: the host runs as Android 13.</summary>
    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>
    /// Access to the shared ("external") storage. The host keeps it as the folder external_storage in the
    /// app's data folder, with the standard public directories below it.
    /// </summary>
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var root = System.IO.Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "external_storage");
                System.IO.Directory.CreateDirectory(root);
                return new Java.IO.File(root);
            }
        }

        /// <summary>
        /// The public directory of the given type (e.g. "Download"), or a path below it. The standard
        /// directory itself always exists, as on a phone.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var root = ExternalStorageDirectory.AbsolutePath;
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, type.Split('/')[0]));
            return new Java.IO.File(System.IO.Path.Combine(root, type));
        }
    }

    /// <summary>StrictMode: the policies the app sets. The host runs no violation checks, it only keeps them.</summary>
    public static class StrictMode
    {
        public static VmPolicy CurrentVmPolicy { get; private set; } = VmPolicy.Lax;

        public static void SetVmPolicy(VmPolicy policy)
        {
            CurrentVmPolicy = policy ?? throw new ArgumentNullException(nameof(policy));
        }

        public sealed class VmPolicy : Java.Lang.Object
        {
            /// <summary>The policy in force before the app sets one: nothing is detected.</summary>
            public static readonly VmPolicy Lax = new VmPolicy();

            public sealed class Builder : Java.Lang.Object
            {
                /// <summary>A policy with no detections (the builder's options are not called by the app).</summary>
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}
