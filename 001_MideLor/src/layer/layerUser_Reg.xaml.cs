using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.config;
using MideLor.debug;
using MideLor.helper;

namespace MideLor.layer
{
    /// <summary>
    /// Invites a user without an account to register. CoreLayer_Manager opens it; building it
    /// counts as a showing, so the reshow interval starts now.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerUser_Reg : LayerPage
    {
        public layerUser_Reg()
        {
            CoreLog.debug("layerUser_Reg start", false);
            InitializeComponent();

            // With no configured icon the image is hidden so it takes no space.
            if (CoreConfig.App_Icon != "")
            {
                App_Icon_Image.Source = CoreConfig.App_Icon;
            }
            else
            {
                App_Icon_Image.IsVisible = false;
            }

            CoreRun.Save<DateTime>("User_Reg_Layer_Last_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
            CoreRun.Save<DateTime>("Last_Layer_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
        }

        /// <summary>
        /// Register opens the register page, never stops the prompt for good, later only closes.
        /// Every tap closes the layer.
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {
            CoreLog.debug("layerUser_Reg click on " + sender?.ToString(), false);

            if (sender == User_Reg_Click)
            {
                CoreMenu.Navigate_To("menu_user_add", false);
            }
            else if (sender == User_Reg_Never_Click)
            {
                CoreRun.Save<string>("User_Reg_Layer_Hide_Forever", "Yes");
            }

            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
        }
    }
}
