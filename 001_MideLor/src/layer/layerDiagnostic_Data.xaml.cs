/*
 * Asks the user whether diagnostic data may be sent, and stores the answer in a shared run-storage
 * flag. The accept button sets the flag to true and the cancel button sets it to false, and each
 * then closes this layer. Tapping the terms element opens the configured user-condition URL.
 */
using System;
using MideLor.helper;
using MideLor.debug;
using Xamarin.Essentials;
using MideLor.config;
using Xamarin.Forms.Xaml;
using static Android.Provider.Settings;
using Xamarin.Forms;

namespace MideLor.layer
{
    /// <summary>
    /// Layer to info diagnostic data 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerDiagnostic_Data : LayerPage
    {
        /// <summary>
        /// Generate new instance for <see cref="layerDiagnostic_Data"/>
        /// </summary>
        public layerDiagnostic_Data()
        {
            CoreLog.debug("layerDiagnostic_Data start");
            InitializeComponent();

            // The flag is written before Close, so the choice is already stored when the layer
            // navigation removes this page.
            Performance_Accept_Button.ButtonCommand = new Command(() => {

                CoreLog.debug("layerDiagnostic_Data Performance_Accept_Button Clicked");

                CoreViewmodel.CoreRun_Storage_Instance.App_Cache_Data_Diagnostic_Data_Send = true;

                CoreViewmodel.CoreLayerNavigation_Instance.Close(this );
            });


            Performance_Cancel_Button.ButtonCommand = new Command(() => {

                CoreLog.debug("layerDiagnostic_Data Performance_Cancel_Button Clicked");

                CoreViewmodel.CoreRun_Storage_Instance.App_Cache_Data_Diagnostic_Data_Send = false;

                CoreViewmodel.CoreLayerNavigation_Instance.Close(this );
            });
        }

        /// <summary>
        /// Listener for events on layer 
        /// </summary>
        /// <param name="sender">sender of event</param>
        /// <param name="e">eventargs</param>
        void OnTapped(object sender, EventArgs e)
        {

            CoreLog.debug("layerDiagnostic_Data click on " + sender);

            // The tap is logged for every sender, but only a tap on Terms_And_Condition opens the
            // URL.
            if (sender == Terms_And_Condition)
            {

                // The platform launcher opens the URL outside the app.
                Launcher.OpenAsync(CoreUserConfig.User_Condition_Url);
            }
        }
    }
}
