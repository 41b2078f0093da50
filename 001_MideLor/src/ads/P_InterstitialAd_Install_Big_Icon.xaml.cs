/*
 * Shows an interstitial ad as a full-screen layer page bound to the ad's inner Interstitial_Model,
 * starting its close interval and reporting opened to the optional listener. A close tap reports
 * closed and removes the page; an open tap, only when a page link is set, reports closed, launches
 * the link and then removes the page.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.helper;

namespace MideLor.ads
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class P_InterstitialAd_Install_Big_Icon : LayerPage
    {
        InterstitialAd InterstitialAd_Model;

        public P_InterstitialAd_Install_Big_Icon(InterstitialAd InterstitialAd_In)
        {
			InterstitialAd_Model = InterstitialAd_In;
			InitializeComponent();

			VerticalPosition = LayoutOptions.FillAndExpand;
			HorizontalPosition = LayoutOptions.FillAndExpand;

			// XAML bindings resolve against the inner Interstitial_Model, not the InterstitialAd
			// wrapper.
			BindingContext = InterstitialAd_Model.Interstitial_Model;
			InterstitialAd_Model.Interstitial_Model.Start_Close_Interval();

			// Callback Open
			if (InterstitialAd_Model.AdListener != null)
			{
				InterstitialAd_Model.AdListener.OnAdOpened();
			}
		}

		private void Close_Tapped(object sender, System.EventArgs e)
        {
			debug.CoreLog.debug("P_InterstitialAd_Install_Big_Icon Close_Tapped");

			// Callback Closed
			if (InterstitialAd_Model.AdListener != null)
			{
				InterstitialAd_Model.AdListener.OnAdClosed();
			}
			CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
        }

        private async void Open_Tapped(object sender, System.EventArgs e)
        {
			debug.CoreLog.debug("P_InterstitialAd_Install_Big_Icon Open_Tapped");

			// With a blank link the tap does nothing and the page stays open.
			if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.Interstitial_Model.Page_Link))
			{
				// Callback Closed
				if (InterstitialAd_Model.AdListener != null)
				{
					InterstitialAd_Model.AdListener.OnAdClosed();
				}

				if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.SubCode))
				{
					// For example, link "x?id=5" with SubCode "A" opens "x?id=5&SubCode=A".
					await Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link + "&SubCode=" + InterstitialAd_Model.SubCode);
				}
				else
				{
					await Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link);
				}
				// The page is removed only after the launch call completes.
				CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
			}
        }
    }
}
