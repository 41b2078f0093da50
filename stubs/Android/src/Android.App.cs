// Stand-in for Mono.Android's Android.App namespace: Activity (with the lifecycle the host drives), Application,
// notification channels and the notification manager, as the project's Android files call them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>Declares an activity; the host starts the one with MainLauncher = true.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>Result code of an activity started for a result.</summary>
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    /// <summary>
    /// A screen of the app. The host (the device) creates it and drives its lifecycle through the public
    /// Perform_* methods, as Android's activity manager does through the protected On* callbacks.
    /// </summary>
    public class Activity : Context
    {
        enum State { New, Created, Resumed, Paused, Destroyed }

        State state = State.New;

        public Activity()
        {
            Set_Package_From(GetType());
            Window = new Android.Views.Window(this);
            Intent = new Intent(Intent.ActionMain);
        }

        /// <summary>The intent that started the activity.</summary>
        public Intent Intent { get; set; }
        public Android.Views.Window Window { get; }
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        /// <summary>Back with nothing left to go back to: the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>Closes the activity: it is paused, stopped and destroyed.</summary>
        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Console.WriteLine("Activity: " + GetType().Name + " finished");
            Perform_Pause();
            state = State.Destroyed;
            OnDestroy();
        }

        /// <summary>
        /// Asks the user for permissions. The host grants them (see Context.CheckSelfPermission) and, as
        /// Android does, answers later on the main thread through OnRequestPermissionsResult.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = Array.ConvertAll(permissions, CheckSelfPermission);
            Android.Runtime.Host_Callback.Post_Later(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        // ---- host side: the lifecycle calls of Android's activity manager ----

        /// <summary>Launch: OnCreate, OnStart, OnResume.</summary>
        public void Perform_Create(Bundle savedInstanceState)
        {
            if (state != State.New) throw new InvalidOperationException("Activity already created");
            state = State.Created;
            OnCreate(savedInstanceState);
            if (IsFinishing) return;
            OnStart();
            OnResume();
            state = State.Resumed;
        }

        /// <summary>The app goes to the background: OnPause, OnStop.</summary>
        public void Perform_Pause()
        {
            if (state != State.Resumed) return;
            OnPause();
            OnStop();
            state = State.Paused;
        }

        /// <summary>The app comes back to the foreground: OnRestart, OnStart, OnResume.</summary>
        public void Perform_Resume()
        {
            if (state != State.Paused) return;
            OnRestart();
            OnStart();
            OnResume();
            state = State.Resumed;
        }

        /// <summary>A new intent for the running activity (e.g. a tapped notification): OnNewIntent.</summary>
        public void Perform_New_Intent(Intent intent)
        {
            OnNewIntent(intent);
        }

        /// <summary>An activity started for a result has answered: OnActivityResult.</summary>
        public void Perform_Activity_Result(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }

    /// <summary>The app's process-wide context.</summary>
    public class Application : Context
    {
        static readonly Application instance = new Application();

        /// <summary>The application context.</summary>
        public static Context Context => instance;
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    /// <summary>A notification channel (Android 8+): how notifications posted to it behave.</summary>
    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; }
        public bool Lights_Enabled { get; private set; }
        public bool Vibration_Enabled { get; private set; }
        public bool Shows_Badge { get; private set; } = true;
        public NotificationVisibility LockscreenVisibility { get; set; } = NotificationVisibility.Private;

        public void EnableLights(bool lights) => Lights_Enabled = lights;
        public void EnableVibration(bool vibration) => Vibration_Enabled = vibration;
        public void SetShowBadge(bool showBadge) => Shows_Badge = showBadge;

        public override string ToString() => "NotificationChannel " + Id + " \"" + Name + "\" " + Importance;
    }

    /// <summary>
    /// The notification service. It keeps the app's channels; the host shows no system notifications of
    /// its own, so a cancel is printed.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        /// <summary>Creates the channel; for an existing id only the name changes (the user's settings stay).</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                if (channels.TryGetValue(channel.Id, out var existing))
                    existing.Name = channel.Name;
                else
                    channels[channel.Id] = channel;
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels)
                return channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public IList<NotificationChannel> NotificationChannels
        {
            get { lock (channels) return new List<NotificationChannel>(channels.Values); }
        }

        public void Cancel(int id) => Cancel(null, id);

        public void Cancel(string tag, int id)
        {
            Console.WriteLine("NotificationManager: cancel notification " + id + (string.IsNullOrEmpty(tag) ? "" : " (tag " + tag + ")"));
        }
    }
}
