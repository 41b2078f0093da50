/*
 * Collects a name and email address for sending error logs. The click handler validates both
 * fields and shows every problem in one dialog. If both are valid, it passes them to
 * CoreExceptionHandler.Send_Error_Log_List on a worker thread and closes the page when that
 * returns true; Cancel just closes the page.
 */
using MideLor.debug;
using MideLor.render;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageError_List : ContentPage
    {

        Entry Name_Entry;
        Entry Email_Adress_Entry;

        public pageError_List()
        {
            CoreLog.debug("pageError_List open");
            try
            {
                InitializeComponent();

                Name_Entry = Name;
                Email_Adress_Entry = Email_Adress;

            }
            catch (Exception ex)
            {
                // Construction failures are reported and swallowed, so the constructor returns
                // normally.
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }



        private async void ButtonWithBusyIndicator_Clicked(object sender, EventArgs e)
        {
            helper.ButtonWithBusyIndicator btn = sender as helper.ButtonWithBusyIndicator;
            btn.ButtonClickStart();
            if (sender == Send_Now)
            {
                // Each problem is prepended with a newline; with both fields empty, msg is
                // "\n"+name error+"\n"+mail error, and Substring(1) drops only the first newline.
                string msg = "";
                if (string.IsNullOrWhiteSpace(Name_Entry.Text))
                {
                    msg += "\n" + helper.Translator.Instance["Error_Name_Missing"];
                }
                if (string.IsNullOrWhiteSpace(Email_Adress_Entry.Text))
                {
                    msg += "\n" + helper.Translator.Instance["Error_User_Mail_Missing"];
                }
                // Format is checked only for a non-blank address, so a missing address yields one
                // mail message, not two.
                if (!(string.IsNullOrWhiteSpace(Email_Adress_Entry.Text)))
                {
                    if (!CoreValue.IsValidMail(Email_Adress_Entry.Text))
                    {
                        msg += "\n" + helper.Translator.Instance["Error_User_Mail_Wrong_Format"];
                    }
                }

                if (string.IsNullOrWhiteSpace(msg)) //OK Gesendet
                {
                    // Sending runs off the UI thread, so removing the page is marshalled back to
                    // the main thread.
                    await Task.Run(async () =>
                    {
                        if (CoreExceptionHandler.Send_Error_Log_List(Name_Entry.Text, Email_Adress_Entry.Text))
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                CoreViewmodel.CoreNavigation_Instance.Remove_Page(this);
                            });
                        }
                    });
                }
                else
                {
                    CoreAlert.Dialog(msg.Substring(1));
                }
                // Reached after sending finishes or errors are reported, so the button is reset
                // whether or not sending succeeded.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    btn.ButtonClickEnd();
                });

            }
            else if (sender == Cancel)
            {
                CoreViewmodel.CoreNavigation_Instance.Remove_Page(this);
                btn.ButtonClickEnd();
            }
        }
    }
}
