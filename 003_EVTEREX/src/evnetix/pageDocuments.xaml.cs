using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Forms9Patch;

using MideLor;
using static MideLor.CoreRun;

#if BUILD_OPTION_USE_EASYCALENDAR
using EasyCalendar.Control;
#endif

using static MideLor.debug.CorePerformance;
using static MideLor.debug.CoreExceptionHandler;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageDocuments : ContentPage
    {
        internal ObservableCollection<ic_viewmodel.viewmodelNews> Items;

        public pageDocuments()
        {
            Track(nameof(pageDocuments), true);
            try
            {
                InitializeComponent();

                /******************
                * Tracking
                ******************/
                Call_Stats("New_Documents_Page");

                /******************
                * Ad Banner
                ******************/
                if (Get<bool>("Ads_Allowed_Show"))
                {
                    MainThread.BeginInvokeOnMainThread(() => {
                        var ScreenAdsBanner = new MideLor.AdsBanner() {
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            HeightRequest = 75,
                            BackgroundColor = Color.Transparent
                        };

                        AdBannerLayout.Children.Add(ScreenAdsBanner);
                    });
                }
                else
                {
                    AdBannerLayout.IsVisible = false;
                }
                Refresh_Ad_View();

                //Subscripe to event
                CrossCoreAds.On_NoAds_Change += Ad_List_PropertyChanged;
            }
            catch (Exception e)
            {
                SentryException(e);
            }
            Track(nameof(pageDocuments), false);
        }

        void Ad_List_PropertyChanged(object sender, EventArgs e)
        {
            Refresh_Ad_View();
        }

        void Refresh_Ad_View()
        {
            Task.Run(async () => {
                if (MideLor.CoreRun.Get<bool>("Ads_Allowed_Show"))
                {

                    MainThread.BeginInvokeOnMainThread(() => {
                        Ad_Textlink_StackLayout.IsVisible = true;
                    });

                    /******************
                    * Internal Ads Frame
                    ******************/
                    var InternalAdsTextlinkView = new MideLor.ads.Textview
                    {
                        Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_iOS,
                        SubCode = "Documents"
                    };

                    if (Device.RuntimePlatform == "iOS")
                    {
                        InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_iOS;
                    }
                    else
                    {
                        InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_Android;
                    }

                    InternalAdsTextlinkView.LoadAd(0);

                    //We need to change something on the layout so it needs to run on the main thread
                    MainThread.BeginInvokeOnMainThread(() => {
                        Ad_Textlink_StackLayout.Children.Add(InternalAdsTextlinkView);
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() => {
                        Ad_Textlink_StackLayout.IsVisible = false;
                    });
                }
            });
        }

        private void Button_ButtonClicked(object sender, EventArgs e)
        {
            /******************
             * Track Usage
             ******************/
            Call_Stats("New_Documents_Page_Click");
            
            /******************
             * Check what the user has clicked
             ******************/
            if (sender == Antrag_Geburt)
            {
                Launcher.OpenAsync("https://www.forms-portal.example/app_link.php?link_to=kindergeld-geburt");
                return;
            }

            if (sender == Antrag_Ab_18)
            {
                Launcher.OpenAsync("https://www.forms-portal.example/app_link.php?link_to=kindergeld-ab-18");
                return;
            }

            if (sender == Antrag_Change)
            {
                Launcher.OpenAsync("https://www.forms-portal.example/app_link.php?link_to=veraenderungsmitteilung");
                return;
            }

            if (sender == Kinderzuschlag)
            {
                Launcher.OpenAsync("https://www.forms-portal.example/app_link.php?link_to=kinderzuschlag");
                return;
            }
        }
    }
}
