using Android.App;
using Android.Content.PM;
using Android.OS;
using EVTEREX.ic_appsys;
using MideLor;
using MideLor.debug;

[assembly: Xamarin.Forms.Dependency(typeof(EVTEREX.ic_service.classPage_Manager))]
[assembly: Xamarin.Forms.Dependency(typeof(EVTEREX.ic_service.classUser_Manager))]
[assembly: Xamarin.Forms.Dependency(typeof(EVTEREX.ic_service.classList_Data_Manager))]
[assembly: Xamarin.Forms.Dependency(typeof(EVTEREX.ic_service.classDB_Manager))]
[assembly: Xamarin.Forms.Dependency(typeof(EVTEREX.ic_service.classNotification_Manager))]

namespace EVTEREX
{
    /// <summary>
    /// The Android start of the app: platform init, master config, core start, then the App.
    /// </summary>
    [Activity(MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : AppStartActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            CoreLog.debug("MainActivity OnCreate");
            base.OnCreate(bundle);

            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);

            Config.OverwriteMaster();
            CorePerformance.Initialize();
            new CoreRun();
            CorePushStart.Start_Android();

            LoadApplication(new App());
            // The old store is read through Application.Current, which exists from here on.
            CoreRunMigration.Initialize();
            CorePerformance.Performance_Complete();
        }
    }
}
