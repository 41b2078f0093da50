/*
 * Shows one of two sections, a login prompt or the signed-in account controls, depending on
 * whether a positive user ID is stored, and wires three commands to its buttons. Logout and a
 * confirmed, successful account delete both end by re-picking the section. Any exception thrown
 * while building the page is sent to the exception reporter instead of propagating.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AiForms.Renderers;

using MideLor.helper;
using MideLor.debug;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageSettingsAccount : ContentPage
    {
        public ICommand UserLoginCommand { get; private set; }
        public ICommand UserLogoutCommand { get; private set; }
        public ICommand UserDeleteCommand { get; private set; }

        public pageSettingsAccount()
        {
            try
            {
                InitializeComponent();

                UserLoginCommand = new Command<string>(async (_) =>
               {
                   CoreMenu.Navigate_To("menu_user_login", false);
               });
                UserLoginButton.Command = UserLoginCommand;

                UserLogoutCommand = new Command<string>(async (_) =>
               {
                   CoreUserMaster.User_Logout();
                   // The section is re-picked here because OnAppearing does not run again while
                   // the user stays on this page.
                   Refresh_View();
               });
                UserLogoutButton.Command = UserLogoutCommand;

                UserDeleteCommand = new Command<string>(async (_) =>
               {
                   if (await DisplayAlert(Translator.Instance["Are_You_Sure"], Translator.Instance["User_Delete_Sure_Text"], Translator.Instance["Yes"], Translator.Instance["No"]))
                   {
                       // Logout and refresh run only when the delete reports success; answering
                       // "No" or a failed delete leaves the view as it was.
                       if (CoreUserMaster.User_Delete())
                       {
                           CoreUserMaster.User_Logout();
                           Refresh_View();
                       }
                   }
               });
                UserAccountDeleteButton.Command = UserDeleteCommand;

                // This must come after InitializeComponent, which creates the two named sections
                // it toggles.
                Refresh_View();
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The page is kept in the menu's page list, so the section is picked again each time
            // it is shown (the user may have logged in or out elsewhere).
            Refresh_View();
        }

        public void Refresh_View()
        {
            // A stored ID of 0 or below counts as logged out, so exactly one of the two sections
            // is visible.
            if (CoreRun.Get<int>("User_ID", null, false) > 0)
            {
                UserNeedLogin.IsVisible = false;
                UserIsLogin.IsVisible = true;
            }
            else
            {
                UserNeedLogin.IsVisible = true;
                UserIsLogin.IsVisible = false;
            }
        }
    }
}
