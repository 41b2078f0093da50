/*
 * Android activity base that forwards platform callbacks to the app's shared services. New intents
 * go to the notification handlers, the back button goes to CoreLayer, permission results go to
 * Xamarin.Essentials, and activity results go to the ZXPlatform handler.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using MideLor;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MideLor.debug;
using MideLor.push;

namespace MideLor
{
    public class AppStartActivity : FormsAppCompatActivity
    {
        public void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            CoreLog.debug("CoreExceptionHandler AndroidEnvironment_UnhandledExceptionRaiser", false);
        }

        protected override void OnNewIntent(Intent intent)
        {
            CoreLog.debug("MainActivity OnNewIntent " + intent.ToString(),false);

            try
            {
                // A tapped notification is handed to both the local notification center and the
                // push manager before the base class processes the intent. A failure in either is
                // reported instead of crashing the activity.
                LocalNotificationCenter.NotifyNotificationTapped(intent);
                SwitchPushNotificationManager.ProcessIntent(this, intent,true);
                base.OnNewIntent(intent);
            }
            catch (System.Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }

        public override void OnBackPressed()
        {
            // The default back behaviour is passed in as a callback, so CoreLayer decides whether
            // it runs.
            CoreLayer.SendBackPressed(base.OnBackPressed);
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials needs this callback to complete the permission requests it
            // started.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent intent)
        {
            CoreLog.debug("MainActivity OnActivityResult " + requestCode.ToString() + " resultCode " + resultCode.ToString(), false);
            base.OnActivityResult(requestCode, resultCode, intent);
            // Runs after the base class, so every activity result also reaches the ZXPlatform
            // handler.
            MideLor.ZXPlatform.Droid.Droid.OnActivityResult(requestCode, resultCode, intent);
        }
    }
}
