/*
 * Xamarin.Forms page whose constructor loads its compiled XAML layout and binds it to the value of
 * ProjectViewmodel.CoreRun_Storage_Project_Instance.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.helper;
using EVTEREX.ic_appsys;
using Plugin.LocalNotification;
using MideLor.render;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageSettingsNotification : ContentPage
    {
        public pageSettingsNotification()
        {
            try
            {
                MideLor.debug.CoreLog.debug($"pageSettingsNotification initial");
                InitializeComponent();
                BindingContext = ProjectViewmodel.CoreRun_Storage_Project_Instance;
            }
            catch (Exception ex)
            {
                // Failures here are reported instead of rethrown, so the page object is still
                // created even if layout loading or binding failed partway.
                MideLor.debug.CoreExceptionHandler.SentryException(ex , true);
            }
        }
    }
}
