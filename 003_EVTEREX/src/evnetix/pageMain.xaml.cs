/*
 * Builds the app's main page: a tab control fills the page, the page and two of its layouts are
 * published through static fields, and either ads are hidden or an ad banner is built in the
 * background. Each time the page appears it sets up a layer manager, may open a missing-child
 * layer when a stored timestamp passes a day check, and starts a background check. When the tab
 * control changes size, it is rescrolled after a short delay. When its position changes, the new
 * index is written into the shared page model, which is also the page's binding context.
 */
using System;
using System.Threading.Tasks;
using MideLor;
using MideLor.debug;
using MideLor.manager;
using EVTEREX.ic_layer;
using EVTEREX.evnetixmodel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class pageMain : ContentPage
	{
        /// <summary>
        /// These statics are assigned only inside the constructor's try block, after
        /// InitializeComponent succeeds. They stay null, or keep an earlier page's values, if that
        /// call throws. A second pageMain overwrites them.
        /// </summary>
        public static pageMain thisMain;
        public static Grid Grid_Layout;
        public static StackLayout Banner_Layout;
        public pageMain()
        {
            CorePerformance.Track("pageMain", true);

            try
            {
                CoreDebugPerformance.Track("pageMain InitializeComponent", true);
                InitializeComponent();
                CoreDebugPerformance.Track("pageMain InitializeComponent", false);

                CoreDebugPerformance.Track("pageMain theSl", true);

                theSl.VerticalOptions = LayoutOptions.FillAndExpand;
                // Every size change of the tab control queues a delayed rescroll through
                // c_ThresholdReached.
                theSl.SizeChanged += c_ThresholdReached;

                theSl.TabSizeOption = GridLength.Auto;
                CoreDebugPerformance.Track("pageMain theSl", false);

                thisMain = this;
                Grid_Layout = Main_Grid;
                Banner_Layout = AdBannerLayout;

                if (CrossCoreAds.HideAds())
                {
                    DependencyService.Get<MideLor.interfaces.IPage_Manager>().Hide_All_Ads(false);
                }

                if (CrossCoreAds.HideToolbarAndMenu())
                {
                    // thisMain was assigned this just above, so this clears the toolbar of the
                    // page being built.
                    thisMain.ToolbarItems.Clear();
                }
                
                if (!CrossCoreAds.HideAds()) {                   
                    // The banner is built on a thread-pool thread and added to AdBannerLayout on
                    // the UI thread; the constructor returns without waiting, so the banner may
                    // appear after the page is shown.
                    Task.Run(async () =>
                    {
                        CorePerformance.Track("pageMain Ads Banner Background", true);
                        AdsBanner AdBanner = new AdsBanner { VerticalOptions = LayoutOptions.StartAndExpand, HeightRequest = 75, BackgroundColor = Color.Transparent };

                        // Children of a layout must be changed on the UI thread, so the add is
                        // marshalled there from the Task.Run worker.
                        MainThread.BeginInvokeOnMainThread(() => AdBannerLayout.Children.Add(AdBanner));
                        CorePerformance.Track("pageMain Ads Banner Background", false);
                    });
                }                
                
                CoreDebugPerformance.Track("pageMain BindingContext", true);
                // This is the same instance that theSl_PositionChanged updates.
                BindingContext = Pagemodel_Holder.Pagemodel_Main_Instance;
                CoreDebugPerformance.Track("pageMain BindingContext", false);

            }
            catch (Exception e)
            {
                // The exception is reported and then swallowed. The page can be left half set up,
                // and the closing performance track below still runs.
                CoreExceptionHandler.SentryException(e, true);
            }

            CorePerformance.Track("pageMain", false);
        }
        
        protected override void OnAppearing()
        {
            CoreLog.debug("pageMain OnAppearing", false);

            base.OnAppearing();

            // Check Layer
            CoreLayer_Manager Layer = new CoreLayer_Manager
            {
                Layer_Rating_Show = true,
                Layer_User_Reg_Show = true,
                Layer_Facebook_Show = true,
                Layer_App_Recommendations_Show = true,
                Layer_Interstitial_Show = true,
                Layer_No_Ads_Show = true
            };

            // A new manager is created and initialized on every appearance, not once per page.
            Layer.Init();
            if (App.Show_Child_Missing_Case_Layer)
            {
                DateTime LastLayerCall = CoreRun.Get<DateTime>("Child_Case_Missing_Layer_Last_DateTime");

                if (CoreClock.checkDaysDiffs(LastLayerCall, CoreClockFormat.LongDateTime, 1))
                {
                    // The timestamp is saved before the layer opens, so the next appearance is
                    // checked against this moment.
                    CoreRun.Save<DateTime>("Child_Case_Missing_Layer_Last_DateTime", CoreClock.DateTimeNow());
                    CoreViewmodel.CoreLayerNavigation_Instance.Open(new layerChild_Case_Missing());
                }
            }

            // OnAppearing does not wait for this task, so any exception from Check_Kinderbonus
            // never reaches this method.
            Task.Run(async () =>
            {
                CoreLog.debug("pageMain OnAppearing trigger", false);

                App.Check_Kinderbonus();
            });
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Only logs. If Purchase_No_Ads() returns null, the ?. yields null and just the prefix
            // text is logged.
            CoreLog.debug("Purchase_No_Ads_State " + CoreBilling.Purchase_No_Ads()?.ToString(), false);
        }

        public async void c_ThresholdReached(object sender, EventArgs e)
        {
            CoreLog.debug("pageMain c_ThresholdReached", false);

            // The handler returns at once. Each size change schedules its own Rescroll on the UI
            // thread about 200 ms later, so quick successive changes cause several rescrolls.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(200);
                theSl.Rescroll();
            });
        }
        
        private void theSl_PositionChanged(object sender, EVTEREX.ic_helper.PositionChangedEventArgs e)
        {
            CoreLog.debug("pageMain theSl_PositionChanged trigger " + e.NewPosition.ToString(), false);
            Pagemodel_Holder.Pagemodel_Main_Instance.Tab_Page_Selected = e.NewPosition;          
        }
    }
}
