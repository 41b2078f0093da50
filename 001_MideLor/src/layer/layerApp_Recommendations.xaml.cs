/*
 * Shows a recommendations layer that records when it was opened, and on a tap either opens the
 * recommendations menu or saves a hide-forever flag, then closes itself.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MideLor.debug;
using MideLor.helper;

namespace MideLor.layer;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class layerApp_Recommendations : LayerPage {
	public layerApp_Recommendations () {
		CoreLog.debug("layerApp_Recommendations start");
		InitializeComponent ();

		// Save date for Layer layerApp_Recommendations    
		CoreRun.Save<DateTime>("App_Recommendations_Layer_Last_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));        
		// Each timestamp comes from its own clock call, so the two saved values may differ
		// slightly.
		CoreRun.Save<DateTime>("Last_Layer_DateTime", CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC));
	}
    
	void OnTapped(object sender, EventArgs e) {
		CoreLog.debug("layerApp_Recommendations click on " + sender);
	    if(sender == User_Add_Click) {
	        CoreMenu.Navigate_To("menu_app_recommendations");
	    } else if(sender == User_Not_Add_Click) {
            CoreRun.Save<string>("App_Recommendations_Layer_Hide_Forever", "Yes");
	    }       
	    // This runs for every tap, including senders matching neither button.
	    CoreViewmodel.CoreLayerNavigation_Instance.Close(this); // Close Layer
	} 
		       
}
