// Stand-in for the start-up part of Xamarin.Forms.Platform.Android (Forms.Init, Forms.IsInitialized,
// [assembly: ExportRenderer]) for a headless host: Forms.Init installs a platform without a screen
// (Device.PlatformServices, Device.Info, the system styles, the Application.Properties store), registers the exported renderers and the
// [assembly: Dependency] classes, and keeps the renderer table the host (the device) asks with
// Forms.Get_Renderer_Type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// [assembly: ExportRenderer(typeof(Element), typeof(Renderer))]: the renderer that shows the element type
    /// (and the types derived from it) on Android.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            Element_Type = handler;
            Renderer_Type = target;
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
            Element_Type = handler;
            Renderer_Type = target;
        }

        internal Type Element_Type { get; }
        internal Type Renderer_Type { get; }
    }

    /// <summary>Start of Xamarin.Forms on Android.</summary>
    public static class Forms
    {
        static readonly object init_lock = new object();
        static readonly Dictionary<Type, Type> renderer_types = new Dictionary<Type, Type>();

        public static bool IsInitialized { get; private set; }

        /// <summary>The context Forms was started with (the activity, or the application context).</summary>
        public static Context Context { get; private set; }

        /// <summary>
        /// Starts Xamarin.Forms: a headless Device.PlatformServices (RuntimePlatform "Android", main thread
        /// and timers through Xamarin.Essentials.MainThread), Device.Info, Device.Idiom Phone, the system
        /// styles, and the registration of the [assembly: ExportRenderer] and [assembly: Dependency] types
        /// of the loaded assemblies. activity and bundle may be null.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            lock (init_lock)
            {
                Context = activity ?? Android.App.Application.Context;
                if (IsInitialized) return;

                Device.PlatformServices = new Headless_Platform_Services();
                Device.Info = new Headless_Device_Info();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, Headless_System_Resources>();
                DependencyService.Register<IDeserializer, Xamarin.Forms.Platform.Android.Deserializer>();

                // What Xamarin.Forms does on every platform: renderers into Registrar.Registered, and the
                // [assembly: Dependency] classes into DependencyService.
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

                foreach (var assembly in Device.GetAssemblies())
                {
                    object[] attributes;
                    try
                    {
                        attributes = assembly.GetCustomAttributes(typeof(ExportRendererAttribute), false);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    foreach (ExportRendererAttribute attribute in attributes)
                        if (attribute.ShouldRegister())
                            renderer_types[attribute.Element_Type] = attribute.Renderer_Type;
                }

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Host hook: the renderer type exported for the element type or, failing that, for its nearest base
        /// type; null when none is exported (the element is then shown by Xamarin.Forms alone).
        /// </summary>
        public static Type Get_Renderer_Type(Type elementType)
        {
            lock (init_lock)
            {
                for (var type = elementType; type != null; type = type.BaseType)
                    if (renderer_types.TryGetValue(type, out var renderer))
                        return renderer;
            }
            return null;
        }
    }

    /// <summary>The platform Xamarin.Forms runs on, without a screen: Android's answers, the host's UI loop.</summary>
    sealed class Headless_Platform_Services : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !Xamarin.Essentials.MainThread.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(action);

        public Ticker CreateTicker() => new Headless_Ticker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>Android's text sizes (sp).</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>The platform has no named system colours.</summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Log.Warning("HTTP Request", $"Could not retrieve {uri}, status code {response.StatusCode}");
                return null;
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new Headless_Isolated_Storage(Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, ".config", ".isolated-storage"));
        }

        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri);

        /// <summary>Calls the callback on the main thread every interval until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                bool again;
                try
                {
                    again = callback();
                }
                catch
                {
                    timer.Dispose();
                    throw;
                }
                if (again)
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            Log.Warning(nameof(Headless_Platform_Services), "Platform doesn't implement QuitApp");
        }

        /// <summary>
        /// The size the element asks for: text is measured as about 0.55 em a character and 1.35 em a line,
        /// wrapped at the width constraint; other elements ask for 40 x 40.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var type = view.GetType();
            var text = type.GetProperty("Text")?.GetValue(view) as string;
            if (text == null)
                return new SizeRequest(new Size(Math.Min(40, widthConstraint), Math.Min(40, heightConstraint)));

            var fontSize = type.GetProperty("FontSize")?.GetValue(view) is double fs && fs > 0 ? fs : 14;
            var lines = text.Split('\n');
            double width = 0;
            int lineCount = 0;
            foreach (var line in lines)
            {
                var lineWidth = line.Length * fontSize * 0.55;
                var wrapped = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? 1 : Math.Max(1, (int)Math.Ceiling(lineWidth / widthConstraint));
                lineCount += wrapped;
                width = Math.Max(width, wrapped > 1 ? widthConstraint : lineWidth);
            }
            var height = Math.Min(lineCount * fontSize * 1.35, heightConstraint);
            return new SizeRequest(new Size(width, height), new Size(Math.Min(width, fontSize), Math.Min(height, fontSize * 1.35)));
        }
    }

    /// <summary>Animation ticks (about 60 a second) on the main thread while animations run.</summary>
    sealed class Headless_Ticker : Ticker
    {
        Timer timer;
        int pending;

        protected override void EnableTimer()
        {
            timer ??= new Timer(_ =>
            {
                if (Interlocked.Exchange(ref pending, 1) == 1) return;
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    Volatile.Write(ref pending, 0);
                    SendSignals(-1);
                });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>The display as Xamarin.Forms sees it, from the host's display metrics.</summary>
    sealed class Headless_Device_Info : DeviceInfo
    {
        public override Size PixelScreenSize
        {
            get
            {
                var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
                return new Size(metrics.WidthPixels, metrics.HeightPixels);
            }
        }

        public override Size ScaledScreenSize
        {
            get
            {
                var pixels = PixelScreenSize;
                return new Size(pixels.Width / ScalingFactor, pixels.Height / ScalingFactor);
            }
        }

        public override double ScalingFactor => Android.App.Application.Context.Resources.DisplayMetrics.Density;
    }

    /// <summary>The system styles of Device.Styles (Title, Subtitle, Body, Caption, list item texts) for labels.</summary>
    sealed class Headless_System_Resources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            void Add(string key, NamedSize size)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
                dictionary[key] = style;
            }
            Add(Device.Styles.TitleStyleKey, NamedSize.Title);
            Add(Device.Styles.SubtitleStyleKey, NamedSize.Subtitle);
            Add(Device.Styles.BodyStyleKey, NamedSize.Body);
            Add(Device.Styles.CaptionStyleKey, NamedSize.Caption);
            Add(Device.Styles.ListItemTextStyleKey, NamedSize.Medium);
            Add(Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small);
            return dictionary;
        }
    }

    /// <summary>Xamarin.Forms' private file store (image cache), a folder in the app's files.</summary>
    sealed class Headless_Isolated_Storage : IIsolatedStorageFile
    {
        readonly string root;

        public Headless_Isolated_Storage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path)), TimeSpan.Zero));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
