/*
 * Builds a news detail page whose web view hands any http link to the system launcher instead of
 * following it, and which either shows an ad banner or collapses its grid, depending on a stored
 * flag. The constructor publishes its grid and banner in static fields, binds to a shared page
 * model, and sends failures to the exception handler.
 */
using MideLor;
using MideLor.debug;
using MideLor.helper;
using MideLor.render;
using EVTEREX.evnetixmodel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageNewsDetail : ContentPage
    {
        /// <summary>
        /// Static, so each new page overwrites these with its own controls.
        /// </summary>
        public static Xamarin.Forms.Grid Grid_Layout;
        public static Xamarin.Forms.StackLayout Banner_Layout;

        public pageNewsDetail()
        {
            CorePerformance.Track(nameof(pageNewsDetail));
            try
            {
                InitializeComponent();

                webView.Navigating += (s, e) => 
                {
                    // Also matches https; other schemes still load inside the web view.
                    if (e.Url.StartsWith("http"))
                    {
                        try
                        {
                            Xamarin.Essentials.Launcher.OpenAsync(e.Url);
                        }
                        catch (Exception) { }
                        // Cancelling keeps the web view on its current content while the link
                        // opens outside.
                        e.Cancel = true;
                    }
                };


                Grid_Layout = Main_Grid;
                Banner_Layout = AdBannerLayout;

                if (CoreRun.Get<bool>("Ads_Allowed_Show", null, false))
                {
                    // The banner is built off the UI thread, but it is added to the layout on the
                    // main thread.
                    Task.Run(async () =>
                    {
                    var banner = new MideLor.AdsBanner()
                    {
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        HeightRequest = 75,
                        BackgroundColor = Color.Transparent
                    };
                        Device.BeginInvokeOnMainThread(() => AdBannerLayout.Children.Add(banner));
                    });
                }
                else
                {
                    // Removing the banner and leaving a single star row lets the remaining content
                    // fill the page.
                    Grid_Layout.Children.Remove(Banner_Layout);
                    Grid_Layout.RowDefinitions.Clear();
                    Grid_Layout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
                }

                this.BindingContext = Pagemodel_Holder.Pagemodel_News_Detail_Instance;

            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
            // Placed after the catch, so this closing timing call runs even when construction
            // throws.
            CorePerformance.Track(nameof(pageNewsDetail), false);
        }
    }
}
