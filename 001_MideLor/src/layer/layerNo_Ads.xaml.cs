/*
 * Shows an offer to remove ads, saves the time it was shown, and on a tap either starts the no-ads
 * purchase or saves a hide-forever flag before closing itself.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.layer {
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class layerNo_Ads : MideLor.helper.LayerPage {

		public layerNo_Ads() {
			InitializeComponent ();
			
			// An empty icon setting hides the image rather than setting an empty source.
			if(MideLor.config.CoreConfig.App_Icon != "")
					App_Icon_Image.Source = MideLor.config.CoreConfig.App_Icon;
			else App_Icon_Image.IsVisible = false;
			
			// Both times are saved in UTC.
			CoreRun.Save<DateTime>("No_Ads_Layer_Last_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
			CoreRun.Save<DateTime>("Last_Layer_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
		}

		void OnTapped(object sender, EventArgs e) {
			MideLor.debug.CoreLog.debug("layerNo_Ads click on "+sender);
			
			// A tap from any other sender skips both branches and only closes the layer.
			if(sender == Remove_Ads_Click)
					CoreBilling.Purchase_No_Ads();
				else if(sender == Let_Ads_Click)
								CoreRun.Save<string>("No_Ads_Layer_Hide_Forever", "Yes");
								
			CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
		}
	}
}
