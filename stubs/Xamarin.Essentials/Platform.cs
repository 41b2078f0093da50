// Stand-in for the Xamarin.Essentials package: Platform (the Android part). This assembly cannot
// reference the Android stand-in (which references it), so the activity comes in as object and
// goes out as dynamic: callers use it as an Android Activity/Context, bound at run time.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>The activity given to Init (an Android.App.Activity).</summary>
        public static dynamic CurrentActivity { get; private set; }

        /// <summary>The app's Context: the activity given to Init.</summary>
        public static dynamic AppContext { get; private set; }

        /// <summary>Called from the activity's OnCreate: keeps the activity (activity: Activity, bundle: Bundle).</summary>
        public static void Init(object activity, object bundle)
        {
            CurrentActivity = activity;
            AppContext = activity;
        }

        /// <summary>
        /// Forwards the activity's permission results. Permissions here are granted at once
        /// (RequestAsync completes immediately), so no request is ever left waiting for one.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
