// Stand-in for smaller parts of Mono.Android the project's Android files name: Android.Manifest, Android.Resource,
// Android.Provider.Settings, Android.Net.Uri, Android.Util, Android.Telephony, Android.Database, Android.Drm
// and Android.Webkit.
using System;
using System.Globalization;

namespace Android
{
    /// <summary>Manifest constants.</summary>
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>The framework's own resource ids.</summary>
    public static class Resource
    {
        public static class Color
        {
            public const int Transparent = 17170445;
        }
    }
}

namespace Android.Provider
{
    /// <summary>The system settings tables, read through a ContentResolver.</summary>
    public static class Settings
    {
        public static class System
        {
            /// <summary>The named system setting, or null when it is not set.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (resolver == null) throw new global::System.ArgumentNullException(nameof(resolver));
                lock (resolver.System_Settings)
                    return resolver.System_Settings.TryGetValue(name, out var value) ? value : null;
            }

            public static bool PutString(Android.Content.ContentResolver resolver, string name, string value)
            {
                if (resolver == null) throw new global::System.ArgumentNullException(nameof(resolver));
                lock (resolver.System_Settings)
                    resolver.System_Settings[name] = value;
                return true;
            }
        }
    }
}

namespace Android.Net
{
    /// <summary>An immutable URI reference (android.net.Uri).</summary>
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        /// <summary>A "file://" URI for the file's path.</summary>
        public static Uri FromFile(Java.IO.File file)
        {
            var path = file.AbsolutePath.Replace('\\', '/');
            return new Uri("file://" + (path.StartsWith("/") ? "" : "/") + path);
        }

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Util
{
    /// <summary>Size and density of the display, taken from Xamarin.Essentials' DeviceDisplay.MainDisplayInfo.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int DensityDpi { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }

        internal static DisplayMetrics Of_Main_Display()
        {
            var info = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            var density = info.Density > 0 ? info.Density : 1;
            return new DisplayMetrics
            {
                Density = (float)density,
                DensityDpi = (int)Math.Round(density * 160),
                WidthPixels = (int)info.Width,
                HeightPixels = (int)info.Height,
            };
        }
    }
}

namespace Android.Telephony
{
    /// <summary>Telephony information: the network and SIM country are the region the host runs in.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        public string NetworkCountryIso => RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLowerInvariant();
    }
}

namespace Android.Database
{
    /// <summary>Database helpers (android.database.DatabaseUtils).</summary>
    public static class DatabaseUtils
    {
        /// <summary>The string as an SQL literal: quoted, with inner quotes doubled.</summary>
        public static string SqlEscapeString(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }
    }
}

namespace Android.Drm
{
    /// <summary>Constants of the DRM framework (android.drm.DrmStore).</summary>
    public class DrmStore : Java.Lang.Object
    {
        public static class RightsStatus
        {
            public const int RightsValid = 0;
            public const int RightsInvalid = 1;
            public const int RightsExpired = 2;
            public const int RightsNotAcquired = 3;
        }
    }
}

namespace Android.Webkit
{
    /// <summary>URL helpers (android.webkit.URLUtil).</summary>
    public static class URLUtil
    {
        public static bool IsHttpsUrl(string url) => url != null && url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        public static bool IsValidUrl(string url) => !string.IsNullOrEmpty(url) && global::System.Uri.TryCreate(url, UriKind.Absolute, out _);
    }
}
