// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts a Xamarin.Forms
// Application, headless. LoadApplication makes the app current and starts it; the activity lifecycle that
// the host drives (Activity.Perform_*) becomes the app's OnSleep / OnResume; the back key goes to the
// modal page or the main page first.
using System;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Application application;
        bool started;
        bool restarting;

        /// <summary>
        /// Makes the app Application.Current and starts it (its OnStart runs, once). Forms.Init must have
        /// been called.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            if (!started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            restarting = true;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (restarting)
            {
                restarting = false;
                application?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        /// <summary>
        /// Back: the top modal page handles it or is popped; else the main page handles it (a navigation
        /// page pops); else the activity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            if (Send_Back_Button_Pressed()) return;
            base.OnBackPressed();
        }

        bool Send_Back_Button_Pressed()
        {
            var mainPage = (application ?? Application.Current)?.MainPage;
            if (mainPage == null) return false;
            var modalStack = mainPage.Navigation.ModalStack;
            if (modalStack.Count > 0)
            {
                var top = modalStack[modalStack.Count - 1];
                if (!top.SendBackButtonPressed())
                    mainPage.Navigation.PopModalAsync();
                return true;
            }
            return mainPage.SendBackButtonPressed();
        }
    }
}
