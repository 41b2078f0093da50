/*
 * Builds the about page: after loading the XAML layout, it shows the app version and binds three
 * commands. Tapping the version cell opens debug info, the contact button routes to a contact
 * menu, and the error list button opens the error list. All setup runs in one try block, so a
 * failure is reported instead of thrown.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AiForms.Renderers;

using FormsTextAlignment = Xamarin.Forms.TextAlignment;
using MideLor.config;
using MideLor.debug;
using MideLor.render;
using MideLor.helper;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageSettingsAboutUs : ContentPage
    {
	    public System.Windows.Input.ICommand ShowMDID { get; private set; }
		public System.Windows.Input.ICommand SendContact { get; private set; }
        public System.Windows.Input.ICommand SendError_List { get; private set; }

        public pageSettingsAboutUs()
        {
            try
            {
                InitializeComponent();

                CoreLog.debug("pageSettingsAboutUs pageSettingsAboutUs start");

                // The version text comes from the installed package's version string, as reported
                // by Xamarin.Essentials.
                App_Version.ValueText = AppInfo.VersionString;

                ShowMDID = new Command<string>(async (key) =>
                {
                    CoreMaster.Show_Debug_Info();
                });
                App_Version.Command = ShowMDID;

                SendContact = new Command<string>(async (key) =>
                {
                    // Only the KG project goes to the contact info menu; any other project value
                    // opens the general contact menu.
                    if (CoreConfig.Project == "KG")
                    {
                        CoreMenu.Navigate_To("menu_contact_info");
                    }
                    else
                    {
                        CoreMenu.Navigate_To("menu_contact");
                    }
                });
                ContactButton.Command = SendContact;

                SendError_List = new Command<string>(async (key) =>
                {
                    CoreMenu.Navigate_To("error_list");
                });
                Error_ListButton.Command = SendError_List;

            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the page is still constructed, though bindings
                // after the failing step are left unset.
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
    }
}
