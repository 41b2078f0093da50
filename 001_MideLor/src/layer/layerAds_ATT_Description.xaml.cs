/*
 * Shows an explanation page before the tracking-permission request: it shows the configured app
 * icon, builds a translated title that names the app, and wires the continue button to start the
 * request and then close this layer.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MideLor.debug;

using MideLor.config;
using MideLor.helper;


using MideLor.render;

namespace MideLor.layer
{
    /// <summary>
    /// Layer Ads_ATT_Description
    /// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerAds_ATT_Description : LayerPage
    {
        public layerAds_ATT_Description()
        {
			CoreLog.debug("layerAds_ATT_Description start", false);

            InitializeComponent();

            // An empty icon setting hides the image instead of loading an empty source.
            if (CoreConfig.App_Icon != "")
            {
                App_Icon_Image.Source = CoreConfig.App_Icon;
            }
            else
            {
                App_Icon_Image.IsVisible = false;
            }

            // The app name fills the placeholder in the translated title format.
            Ads_ATT_Title_Label.Text = string.Format(Translator.Instance["Ads_ATT_Title"], Translator.Instance["App_Name"]);

			// Button Continue
			Ads_ATT_Continue_Button.ButtonCommand = new Command(() => 
            {
				CoreLog.debug("layerAds_ATT_Description Button Clicked", false);

                CoreAdsHelper.Start_ATT_Request();

				// The page closes itself only after the request call returns.
				CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
			});
		}
	}
}
