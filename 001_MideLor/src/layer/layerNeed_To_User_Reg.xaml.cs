/*
 * Handles taps on a layer page: each tap is logged, a tap on User_Add_Click opens the user login
 * menu, and every tap then closes the layer.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.render;
using MideLor.helper;
using MideLor.debug;
using System.Runtime.ExceptionServices;

namespace MideLor.layer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerNeed_To_User_Reg : LayerPage
    {
        public layerNeed_To_User_Reg()
        {
            InitializeComponent();
        }
       
        void OnTapped(object sender, EventArgs e)
        {
            CoreLog.debug("layerNeed_To_User_Reg click on " + sender?.ToString(), false);
            if (sender == User_Add_Click)
            {
                // go navigate to Login

                CoreMenu.Navigate_To("menu_user_login", false);
            }
            // This runs for any sender, so the layer closes after navigating to login and also on
            // any other tap.
            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);

        }
    }
}
