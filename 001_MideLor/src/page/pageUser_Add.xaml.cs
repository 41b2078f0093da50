/*
 * Code-behind for a Xamarin.Forms add-user page that binds to a shared page model and chains the
 * entries' Completed events: login moves focus to the new password, the password to mail, and mail
 * runs the model's add command.
 */
using MideLor.debug;
using MideLor.pagemodel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.page
{
    //User View
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageUser_Add : ContentPage
    {

        public pageUser_Add()
        {
            CorePerformance.Track("UserWELSATRA pageUser_Add", true);
            try
            {
                InitializeComponent();
                // The same holder instance is used in the handler below, so the command acts on
                // the model these bindings fill.
                BindingContext = Pagemodel_CoreHolder.Pagemodel_User_Add_Instance;                
            }
            catch (Exception e)
            {
                // Handle exception that may have occurred in this method
                CoreExceptionHandler.SentryMideLorException(e);
            }
            // This still runs when initialization throws, because the catch swallows the
            // exception, so the start mark always gets its end.
            CorePerformance.Track("UserWELSATRA pageUser_Add", false);

        }

        /// <summary>
        /// One handler serves all three entries, and the sender picks the step; any other sender
        /// does nothing.
        /// </summary>
        private void User_Add_Completed(object sender, EventArgs e)
        {
            try
            {
                if (sender == User_Login_Entry)
                {
                    User_Password_New_Entry.Focus();
                }
                else if (sender == User_Password_New_Entry)
                {
                    User_Mail_Entry.Focus();
                }
                else if (sender == User_Mail_Entry)
                {
                    Pagemodel_CoreHolder.Pagemodel_User_Add_Instance.User_Add_Command.Execute(null);
                }


            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
    }
}
