/*
 * Shows an interstitial ad as a full-size layer page bound to the ad's inner model, and reports
 * open and close events to the ad's optional listener. The constructor starts the close interval
 * and reports the opening. A close tap reports closing and removes the page from layer navigation.
 * An open tap does the same only when a link exists, launching that link before the page is
 * removed.
 */
using System;
using MideLor.debug;
using MideLor.helper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.ads;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class P_InterstitialAd_Install : LayerPage
{
    private InterstitialAd InterstitialAd_Model;

    public P_InterstitialAd_Install(InterstitialAd InterstitialAd_In)
    {
        InterstitialAd_Model = InterstitialAd_In;

        InitializeComponent();

        VerticalPosition = LayoutOptions.FillAndExpand;
        HorizontalPosition = LayoutOptions.FillAndExpand;

        // XAML bindings resolve against the inner Interstitial_Model, not against the wrapper ad
        // object.
        BindingContext = InterstitialAd_Model.Interstitial_Model;

        InterstitialAd_Model.Interstitial_Model.Start_Close_Interval();

        // Ao Abrir - Open
        // When Open 
        if (InterstitialAd_Model.AdListener != null) InterstitialAd_Model.AdListener.OnAdOpened();
    }

    private void Close_Tapped(object sender, EventArgs e)
    {
        CoreLog.debug("P_InterstitialAd_Install Close_Tapped", false);

        // Ao Fechar - Close
        // When Close
        if (InterstitialAd_Model.AdListener != null) InterstitialAd_Model.AdListener.OnAdClosed();

        CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
    }

    private async void Open_Tapped(object sender, EventArgs e)
    {
        CoreLog.debug("P_InterstitialAd_Install Open_Tapped", false);

        // When the link is blank, the tap does nothing: no listener call is made and the page
        // stays open.
        if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.Interstitial_Model.Page_Link))
        {
            // Ao Fechar - Close
            // When Close
            if (InterstitialAd_Model.AdListener != null) InterstitialAd_Model.AdListener.OnAdClosed();

            if (!string.IsNullOrWhiteSpace(InterstitialAd_Model.SubCode))
            {
                // SubCode is appended as-is, so link "x?a=1" with SubCode "7" opens
                // "x?a=1&SubCode=7".
                await Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link + "&SubCode=" + InterstitialAd_Model.SubCode);
            }
            else await Launcher.OpenAsync(InterstitialAd_Model.Interstitial_Model.Page_Link);

            // Runs only after the launch await completes.
            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
        }
    }
}
