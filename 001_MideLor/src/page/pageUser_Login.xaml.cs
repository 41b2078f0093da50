/*
 * Login page whose entries bind to a shared page model; pressing Completed in the login entry
 * moves focus to the password entry, and in the password entry runs the model's login command.
 */
using MideLor.debug;
using MideLor.helper;
using MideLor.pagemodel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageUser_Login : ContentPage
    {
        public pageUser_Login()
        {
            // The true and false calls bracket construction, and the catch lets the closing call
            // run even if setup throws.
            CorePerformance.Track("UserWELSATRA pageUser_Login", true);
            try
            {
                InitializeComponent();
                // Uses the holder's shared instance, the same one the Completed handler executes
                // against.
                BindingContext = Pagemodel_CoreHolder.Pagemodel_User_Login_Instance;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
            CorePerformance.Track("UserWELSATRA pageUser_Login", false);
        }

        private void User_Login_Completed(object sender, System.EventArgs e)
        {
            try
            {
                // Senders are compared by reference; any other sender does nothing.
                if (sender == User_Login_Entry)
                    User_Password_Entry.Focus();
                else if (sender == User_Password_Entry)
                    Pagemodel_CoreHolder.Pagemodel_User_Login_Instance.User_Login_Command.Execute(null);
            }
            catch (Exception ex) { CoreExceptionHandler.SentryMideLorException(ex); }
        }
    }

}
