/*
 * Shows a layer page with an optional app icon, saving the UTC time it opened under a per-layer
 * key and a shared key. Its tap handler saves "Yes" under "Facebook_Layer_Hide_Forever" for the
 * two fan buttons, calls Launch_Facebook only for the get-fan ones, and then closes the page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MideLor.helper;


using SQLite;
using static MideLor.CoreClock;
using MideLor.config;

namespace MideLor.layer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerFacebook : LayerPage
    {
        public layerFacebook()
        {
            MideLor.debug.CoreLog.debug("layerFacebook start");
            InitializeComponent();
            
            // An empty icon setting hides the image instead of giving it an empty source.
            if (CoreConfig.App_Icon != "")
            {
                App_Icon_Image.Source = CoreConfig.App_Icon;
            }
            else
            {
                App_Icon_Image.IsVisible = false;
            }

            CoreRun.Save<DateTime>("Facebook_Layer_Last_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
            CoreRun.Save<DateTime>("Last_Layer_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
        }

        void OnTapped(object sender, EventArgs e)
        {
            MideLor.debug.CoreLog.debug("layerFacebook click on " + sender?.ToString());
            
            // The text control and its image act as one button.
            if (sender == Facebook_Get_Fan_Click || sender == Facebook_Get_Fan_Click_Image)
            {
                CoreRun.Save<string>("Facebook_Layer_Hide_Forever", "Yes");
                MideLor.manager.CoreLayer_Manager.Launch_Facebook();
            }
            else if (sender == Facebook_Is_Fan)
            {
                CoreRun.Save<string>("Facebook_Layer_Hide_Forever", "Yes");
            }

            // Any tap closes the layer, including one from an unmatched sender.
            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
        }
    }
}
