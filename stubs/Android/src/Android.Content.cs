// Stand-in for Mono.Android's Android.Content namespaces (Context, Intent, BroadcastReceiver, ContentResolver,
// Android.Content.PM and Android.Content.Res) as the project's Android files call them. All contexts of the
// headless app share one set of app-level services, as contexts of one process do on a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    /// <summary>Access to the app's environment (android.content.Context).</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";

        static readonly object services_lock = new object();
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        static readonly Resources resources = new Resources();
        static readonly ContentResolver content_resolver = new ContentResolver();
        static readonly AssetManager assets = new AssetManager();
        static string package_name;

        /// <summary>
        /// The app's package name: the name of the assembly that holds the launcher activity (set when the
        /// first activity is created), lower case.
        /// </summary>
        public string PackageName => package_name ?? (System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();

        internal static void Set_Package_From(Type activityType)
        {
            if (package_name == null)
                package_name = activityType.Assembly.GetName().Name.ToLowerInvariant();
        }

        public Resources Resources => resources;
        public ContentResolver ContentResolver => content_resolver;
        public AssetManager Assets => assets;

        /// <summary>The app's private files folder: Xamarin.Essentials' app data folder, as on Android.</summary>
        public Java.IO.File FilesDir => new Java.IO.File(Xamarin.Essentials.FileSystem.AppDataDirectory);

        /// <summary>The system service of the given name (NotificationService, TelephonyService), or null.</summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            lock (services_lock)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    switch (name)
                    {
                        case NotificationService: service = new Android.App.NotificationManager(); break;
                        case TelephonyService: service = new Android.Telephony.TelephonyManager(); break;
                        default: return null;
                    }
                    services[name] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// Runtime permissions: the host grants every permission the app asks for (as Xamarin.Essentials'
        /// Permissions stand-in does), so each check answers Granted.
        /// </summary>
        public Permission CheckSelfPermission(string permission)
        {
            if (string.IsNullOrEmpty(permission)) throw new ArgumentException("permission is null or empty");
            return Permission.Granted;
        }

        /// <summary>Starting another activity: the host has no other activity, it prints the request.</summary>
        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("StartActivity: " + intent);
        }
    }

    /// <summary>A description of an operation (android.content.Intent): an action and extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";

        Android.OS.Bundle extras;

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        /// <summary>A copy of the extras, or null when there are none (as on Android).</summary>
        public Android.OS.Bundle Extras => extras == null ? null : new Android.OS.Bundle(extras);

        public Intent PutExtra(string name, string value)
        {
            (extras ??= new Android.OS.Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            (extras ??= new Android.OS.Bundle()).PutInt(name, value);
            return this;
        }

        public bool HasExtra(string name) => extras != null && extras.KeySet().Contains(name);

        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);

        public string GetStringExtra(string name) => extras?.GetString(name);

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (extras != null && !extras.IsEmpty) parts.Add("(has extras)");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    /// <summary>Receives broadcast intents; the host calls OnReceive when it delivers one.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Declares a broadcast receiver in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The app's access to content providers. It holds the system settings table that
    /// Android.Provider.Settings reads (empty on this host: no setting such as "firebase.test.lab" is set).
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> System_Settings = new Dictionary<string, string>();
    }
}

namespace Android.Content.PM
{
    /// <summary>Result of a permission check.</summary>
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    /// <summary>Configuration changes an activity handles itself.</summary>
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources. Compiled Android resources do not exist on this host; a resource is a file
    /// Resources/&lt;type&gt;/&lt;name&gt;.&lt;ext&gt; next to the app, given an id on first lookup.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        readonly Dictionary<int, string> files = new Dictionary<int, string>();
        int next_id = 0x7f020001;

        public Android.Util.DisplayMetrics DisplayMetrics => Android.Util.DisplayMetrics.Of_Main_Display();

        /// <summary>The id of the named resource of the given type, or 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", defType ?? "");
            if (string.IsNullOrEmpty(name) || !Directory.Exists(dir)) return 0;
            var file = Directory.EnumerateFiles(dir, name + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return 0;
            lock (ids)
            {
                if (!ids.TryGetValue(file, out var id))
                {
                    id = next_id++;
                    ids[file] = id;
                    files[id] = file;
                }
                return id;
            }
        }

        internal string File_Of(int id)
        {
            lock (ids)
            {
                if (files.TryGetValue(id, out var file)) return file;
            }
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        /// <summary>The drawable of the given resource id; throws NotFoundException for an unknown id.</summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            if (id == Android.Resource.Color.Transparent)
                return new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent);
            var bitmap = Android.Graphics.BitmapFactory.DecodeFile(File_Of(id));
            if (bitmap == null) throw new NotFoundException("Resource ID #0x" + id.ToString("x") + " is not a decodable image");
            return new Android.Graphics.Drawables.BitmapDrawable(this, bitmap);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    /// <summary>The app's assets: the files in the Assets folder next to the app.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static string Path_Of(string fileName) => Path.Combine(AppContext.BaseDirectory, "Assets", fileName);

        /// <summary>Opens an asset for reading; throws FileNotFoundException when there is none.</summary>
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path_Of(fileName));
        }
    }
}
