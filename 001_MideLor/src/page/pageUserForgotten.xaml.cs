/*
 * A Xamarin.Forms page that lets a user ask for help in one of three cases, chosen by the
 * constructor argument: a forgotten login, a forgotten password, or a lost confirmation link. The
 * constructor fills the title, texts and button label from translator keys, and it shows or hides
 * the login field for that case. Both the button handler and the completed handler send the stored
 * case, the login text and the mail text to CoreUserMaster.User_Forget on a background task. When
 * that call returns true, they remove the page on the main thread.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

using System.Threading.Tasks;

using welsatra = MideLor;

using System.Security.Cryptography.X509Certificates;

using System.Runtime.Serialization.Json;


namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageUserForgotten : ContentPage
    {

        /// <summary>
        /// Holds the case passed to the constructor. The handlers later pass it unchanged to
        /// User_Forget.
        /// </summary>
        internal string Forgot_Area;

        public pageUserForgotten(string Forgot_Area_In)
        {

            // The timing starts with true here and ends with false after the try. The catch
            // swallows setup errors, so the closing call is still reached.
            MideLor.debug.CorePerformance.Track("UserWELSATRA pageUserForgotten", true);

            try
            {

                InitializeComponent();

                // An empty icon path hides the image instead of assigning it.
                if (MideLor.config.CoreConfig.App_Icon != "")
                {
                    // Zuweisung App-Icon
                    App_Icon_Image.Source = MideLor.config.CoreConfig.App_Icon;
                }
                else
                {
                    // hide the "App Image" when not needed
                    App_Icon_Image.IsVisible = false;
                }

                // Oberfläche übersetzen
                Forgot_Area = Forgot_Area_In;
                // Only "user_login" and "password" have their own branches. Any other value, null
                // included, falls to the confirmation-link case.
                if (Forgot_Area == "user_login")
                {
                    // NavigationPage Titel
                    this.Title = helper.Translator.Instance["User_Forgot_Login"];

                    // User-Benutzer-Login vergessen
                    Content_Title.Text = helper.Translator.Instance["User_Forgot_Login"];
                    Content_Text.Text = helper.Translator.Instance["User_Forgot_Login_Text"];
                    User_Forgot_Do.Text = helper.Translator.Instance["User_Apply_For_Login_Now"];

                    // The login field is hidden in this case. The handlers still read its Text and
                    // pass it to User_Forget.
                    User_Login_Label.IsVisible = false;
                    User_Login_Entry.IsVisible = false;
                }
                else if (Forgot_Area == "password")
                {
                    // NavigationPage Titel
                    this.Title = helper.Translator.Instance["User_Forgot_Password"];

                    // User-Password vergessen
                    Content_Title.Text = helper.Translator.Instance["User_Forgot_Password"];
                    Content_Text.Text = helper.Translator.Instance["User_Forgot_Password_Text"];
                    User_Forgot_Do.Text = helper.Translator.Instance["User_Apply_For_A_New_Password_Now"];

                    User_Login_Label.IsVisible = true;
                    User_Login_Entry.IsVisible = true;
                }
                else
                {
                    // NavigationPage Titel
                    this.Title = helper.Translator.Instance["User_Confirmation_Link_Lost"];

                    // Bestätigungslink verloren
                    Content_Title.Text = helper.Translator.Instance["User_Confirmation_Link_Lost"];
                    Content_Text.Text = helper.Translator.Instance["User_Confirmation_Link_Lost_Text"];
                    User_Forgot_Do.Text = helper.Translator.Instance["User_Request_A_Confirmation_Link_Now"];

                    User_Login_Label.IsVisible = true;
                    User_Login_Entry.IsVisible = true;
                }

            }
            catch (Exception e)
            {
                // Setup errors are reported and not rethrown, so the page may open only partly
                // translated.
                debug.CoreExceptionHandler.SentryMideLorException(e);
            }

            MideLor.debug.CorePerformance.Track("UserWELSATRA pageUserForgotten", false);

        }

        async void ButtonOnClicked(object sender, EventArgs e)
        {
            debug.CoreLog.debug("UserWELSATRA pageUserForgotten ButtonOnClicked tigger", false);

            try
            {
                // The busy indicator starts before the request. It is ended on the main thread
                // after User_Forget returns.
                helper.ButtonWithBusyIndicator btn = sender as helper.ButtonWithBusyIndicator;
                btn.ButtonClickStart();

                // Only the User_Forgot_Do button sends the request.
                if (sender == User_Forgot_Do)
                {

                    // User_Forget runs synchronously and returns a bool, so Task.Run keeps it off
                    // the UI thread. The await passes exceptions from the task to the catch below.
                    await Task.Run(async () =>
                    {

                        bool User_Login_Status = CoreUserMaster.User_Forget(Forgot_Area, User_Login_Entry.Text, User_Mail_Entry.Text);

                        // create for UI-Thread
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // On false the page stays open, so the user can correct the input and
                            // try again.
                            if (User_Login_Status == true)
                            {
                                // Close Page
                                CoreViewmodel.CoreNavigation_Instance.Remove_Page(this);
                            }

                            // Runs after both outcomes, and after the page is removed on success.
                            btn.ButtonClickEnd();

                        });

                    });

                }

            }
            catch (Exception exception)
            {
                debug.CoreExceptionHandler.SentryMideLorException(exception);
            }

        }

        /// <summary>
        /// Sends the same request as the button path but has no busy indicator. The task is not
        /// awaited, so the catch here only covers starting it.
        /// </summary>
        void User_Forgotten_Completed(object sender, EventArgs e)
        {

            try
            {
                Task task = Task.Run(async () =>
                {

                    bool User_Login_Status = CoreUserMaster.User_Forget(Forgot_Area, User_Login_Entry.Text, User_Mail_Entry.Text);

                    // create for UI-Thread
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // The UI change is made through BeginInvokeOnMainThread because this code
                        // runs on the background task.
                        if (User_Login_Status == true)
                        {
                            // Close Page
                            CoreViewmodel.CoreNavigation_Instance.Remove_Page(this);
                        }
                    });

                });

            }
            catch (Exception exception)
            {
                debug.CoreExceptionHandler.SentryMideLorException(exception);
            }

        }

    }

}
