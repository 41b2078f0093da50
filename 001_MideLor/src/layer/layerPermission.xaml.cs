/*
 * Shows a permission message with the app icon. The button click hands the stored permission to
 * CorePermissionCheck.Permission_Fix_State and then closes this page through the shared layer
 * navigation.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.layer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerPermission : helper.LayerPage
    {
        CorePermission Permission_To_Requested;

        public layerPermission(CorePermission permission_To_Requested, string permission_Text)
        {
            // Kept so the click handler can act on the same permission after construction.
            Permission_To_Requested = permission_To_Requested;

            debug.CoreLog.debug("layerPermission start", false);


            InitializeComponent();

            // With no configured icon, the image is hidden rather than given an empty source.
            if (config.CoreConfig.App_Icon != "")
            {
                App_Icon_Image.Source = config.CoreConfig.App_Icon;
            }
            else
            {
                App_Icon_Image.IsVisible = false;
            }

            Permission_Text.Text = permission_Text;
        }

        private void ButtonWithBusyIndicator_ButtonClicked(object sender, EventArgs e)
        {
            CorePermissionCheck.Permission_Fix_State(Permission_To_Requested);
                        
            // Runs after Permission_Fix_State, so the page closes only once that call returns.
            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
        }
    }
}
