/*
 * Shows a confirmation page after a forgotten-login, forgotten-password or lost-confirmation-link
 * request, picking the translated title and text from the area string passed in. The constructor
 * wraps its setup in performance tracking and reports any failure to the exception handler instead
 * of throwing. The button handler only starts the sender's busy indicator.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MideLor.debug;
using MideLor.helper;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageUserForgottenDone : ContentPage
    {
        /// <summary>
        /// Holds the constructor argument. Only "user_login" and "password" are given their own
        /// texts.
        /// </summary>
        internal string Forgot_Area;

        public pageUserForgottenDone(string Forgot_Area_In)
        {
            CorePerformance.Track("UserWELSATRA pageUserForgottenDone", true);
            try
            {
                InitializeComponent();

                NavigationPage.SetHasBackButton(this, true);

                // set for later use
                Forgot_Area = Forgot_Area_In;

                // Any other value, including null, falls through to the lost-confirmation-link
                // texts.
                if (Forgot_Area == "user_login")
                {
                    Content_Title.Text = Translator.Instance["User_Forgot_Login"];
                    Content_Text.Text = Translator.Instance["Successfully_Forgotten_User_Login_Send"];
                }
                else if (Forgot_Area == "password")
                {
                    Content_Title.Text = Translator.Instance["User_Forgot_Password"];
                    Content_Text.Text = Translator.Instance["Successfully_Forgotten_User_Password_Send"];
                }
                else
                {
                    Content_Title.Text = Translator.Instance["User_Confirmation_Link_Lost"];
                    Content_Text.Text = Translator.Instance["Successfully_Forgotten_User_Confirmation_Link_Send"];
                }
            }
            catch (System.Exception Ex)
            {
                CoreExceptionHandler.SentryMideLorException(Ex);
            }
            // Runs even after a caught exception, so the tracking started above is always closed.
            CorePerformance.Track("UserWELSATRA pageUserForgottenDone", false);
        }

        private async void ButtonOnClicked(object sender, System.EventArgs e)
        {
            CoreLog.debug("UserWELSATRA pageUserForgottenDone ButtonOnClicked tigger", false);
            // The cast throws if sender is not a ButtonWithBusyIndicator. That failure is
            // reported, not rethrown.
            try
            {
                ((ButtonWithBusyIndicator)sender).ButtonClickStart();
            }
            catch (System.Exception Ex)
            {
                CoreExceptionHandler.SentryMideLorException(Ex);
            }
        }
    }
}
