/*
 * Shows a banner ad inside the AdsBanner element on Android, using either an AdMob AdView or the
 * library's own internal ad view, depending on which service the priority selection picks. When
 * the element first attaches, one service is chosen and loading starts. If that service may not
 * load yet, the renderer subscribes to its "loading allowed" event and retries when the event
 * fires. The native control is set only after a load succeeds, so nothing is shown before then. A
 * failed load falls back once to the other service, and Dispose releases the listeners of any
 * views that were created.
 */
using Android.Content;
using Android.Gms.Ads;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using MideLor;
using MideLor.Listeners;
using MideLor.debug;
using System;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MideLor.AdsBanner), typeof(MideLor.AdsBannerRenderer))]

namespace MideLor
{
    class AdsBannerRenderer : ViewRenderer
    {
        Context context;
        AdView AdmobAdView;
        MideLor.ads.Adview InternalAdsBannerView;
        /// <summary>
        /// Service name picked on first attach. Both failure handlers compare against it, so a
        /// fallback happens only away from this first choice. It stays empty until OnElementChanged
        /// runs.
        /// </summary>
        string Last_Load_With_Prio = "";
        public AdsBannerRenderer(Context _context) : base(_context)
        {
            context = _context;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // Loading starts only on the first attach. If the selection returns neither service
            // constant, no banner is loaded.
            if (e.OldElement == null)
            {
                Last_Load_With_Prio = MideLor.ads.AdsSwitch.Load_With_Prio_Select(MideLor.ads.AdsSwitch.Type_Banner);

                if (Last_Load_With_Prio == MideLor.ads.AdsSwitch.Service_Admob)
                {
                    Banner_Admob_Show();
                }
                if (Last_Load_With_Prio == MideLor.ads.AdsSwitch.Service_InternalAds)
                {
                    Banner_InternalAds_Show();
                }
            }            
        }
        /// <summary>
        /// Disposes the listener of each ad view that was created; views that were never created
        /// are skipped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            CoreLog.debug("Ads AdsBanner Dispose",false);
            if(AdmobAdView!=null)
            {
                if(AdmobAdView.AdListener != null)
                {
                    AdmobAdView.AdListener.Dispose();
                }                
            }

            // Banner_InternalAds_Show assigns the listener right after creating this view, so the
            // listener is not null-checked here.
            if (InternalAdsBannerView != null)
            {                
                InternalAdsBannerView.AdListener.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Checks whether AdMob may load yet. If not, it subscribes On_Admob_Check_PropertyChanged
        /// so that this method runs again when loading becomes allowed.
        /// </summary>
        void Banner_Admob_Show()
        {
            //したのチェック遅延読み込みのため、準備できたらすいぐを開始
            if (CrossCoreAds.Admob_Loading_Allowed)
            {
                CoreLog.debug("Ads AdsBanner Banner_Admob_Show start", false);

                // The retry subscription is removed once loading is allowed, so a later event does
                // not start a second load.
                CrossCoreAds.Admob.On_Admob_Loading_Allowed -= On_Admob_Check_PropertyChanged;
            // With a blank ad unit id, nothing is loaded and no retry is registered, so the banner
            // stays empty.
            if (!string.IsNullOrWhiteSpace(config.CoreAdsConfig.Admob_Banner_AdUnitId_Android))
            {
                    CoreLog.debug("Ads AdsBanner Banner_Admob_Show Admob_Loading_Allowed is true", false);
                    // Android views must be created on the UI thread. Any exception while building
                    // or loading the view is reported instead of being thrown.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
                        try
                        {
                            var listener = new AdmobAdListener();
                            listener.AdFailedToLoad += AdmobBannerListener_OnAdFailedToLoad;
                            listener.AdLoaded += AdmobBannerListener_OnAdLoaded;
                          

                            // The view is kept in the field, so the load handler can show it and
                            // Dispose can release its listener.
                            AdmobAdView = new AdView(Context)
                            {

                                AdSize = GetAdSize(Context),
                                    AdUnitId = config.CoreAdsConfig.Admob_Banner_AdUnitId_Android,
                                AdListener = listener,
                                LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
                            };
                                // The ad is loaded asynchronously. The result arrives through the
                                // listener's AdLoaded or AdFailedToLoad event.
                                AdmobAdView.LoadAd(CoreAdmobImplementation.GetRequest().Build());
                        }
                        catch (Exception e)
                        {
                            CoreExceptionHandler.SentryMideLorException(e);
                        }
                        
                        });
                    }
                }
                else
                {
                    CrossCoreAds.Admob.On_Admob_Loading_Allowed += On_Admob_Check_PropertyChanged;
                    CoreLog.debug("Ads AdsBanner Banner_Admob_Show Admob_Loading_Allowed is false", false);
                }
        }
        /// <summary>
        /// Converts the main display's pixel width to density-independent units and asks for an
        /// anchored adaptive banner of that width. For example, 1080 px at density 2.625 gives 411
        /// (the fraction is truncated by the int cast). Only the width is used.
        /// </summary>
        AdSize GetAdSize(Context context)
        {           
                    var display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                    var screenWidth = new Xamarin.Forms.Size((int)(display.Width / display.Density), (int)(display.Height / display.Density));
            return AdSize.GetCurrentOrientationAnchoredAdaptiveBannerAdSize(context, (int)screenWidth.Width);
        }
        void On_Admob_Check_PropertyChanged(object sender, EventArgs e)
        {
            CoreLog.debug("Ads AdsBanner On_Admob_Check_PropertyChanged", false);
            //コンセントが変更されたのでロードは行われてなければ実施する
            Banner_Admob_Show();
        }
        /// <summary>
        /// The fallback to internal ads applies only if AdMob was the first choice and internal ads
        /// are allowed for banners. Because Last_Load_With_Prio never changes, a failure of the
        /// fallback does not switch back again.
        /// </summary>
        void AdmobBannerListener_OnAdFailedToLoad(object sender, AdsEventArgs e)
        {
            CoreLog.debugJSON("Ads AdsBanner AdmobBannerListener_OnAdFailedToLoad " + e.ErrorCode.ToString() + " " + Last_Load_With_Prio, MideLor.ads.AdsSwitch.Banner_Service_Allowed, false);
            if (Last_Load_With_Prio == MideLor.ads.AdsSwitch.Service_Admob && MideLor.ads.AdsSwitch.Banner_Service_Allowed.Contains(MideLor.ads.AdsSwitch.Service_InternalAds))
            {
                Banner_InternalAds_Show();
            }
        }
        /// <summary>
        /// Setting the native control here means the AdView is attached only after a successful
        /// load.
        /// </summary>
        void AdmobBannerListener_OnAdLoaded(object sender, System.EventArgs e)
        {
            CoreLog.debug("Ads AdsBanner AdmobBannerListener_OnAdLoaded", false);
           
                SetNativeControl(AdmobAdView);
        }

        /// <summary>
        /// Same flow as Banner_Admob_Show, but for internal ads: it checks whether loading is
        /// allowed, subscribes a retry if not, and skips loading when no placement id is
        /// configured.
        /// </summary>
        internal void Banner_InternalAds_Show()
        {
            //したのチェック遅延読み込みのため、準備できたらすいぐを開始
            if (CrossCoreAds.InternalAds_Loading_Allowed)
            {
                CoreLog.debug("Ads AdsBanner Banner_InternalAds_Show start",false);
                CrossCoreAds.InternalAds.On_InternalAds_Loading_Allowed -= On_InternalAds_Check_PropertyChanged;
            if (!string.IsNullOrWhiteSpace(config.CoreAdsConfig.InternalAds_Banner_Placement_ID_Android))
            {
                    CoreLog.debug("Ads AdsBanner Banner_InternalAds_Show InternalAds_Loading_Allowed is true", false);

                    // The view is created before its listener is attached. The load is started
                    // only after the listener is set, so the load events are not missed.
                    InternalAdsBannerView = new ads.Adview(75) 
                        { Placement_ID = config.CoreAdsConfig.InternalAds_Banner_Placement_ID_Android };
                var listener = new ads.AdsListener();
                listener.AdFailedToLoad += InternalAdsBannerListener_OnAdFailedToLoad;
                listener.AdLoaded += InternalAdsBannerListener_OnAdLoaded;
                InternalAdsBannerView.AdListener = listener;
                    InternalAdsBannerView.LoadAd(0);
                }                
            }
            else
            {
                // Each call made while loading is not yet allowed adds this handler again.
                CrossCoreAds.InternalAds.On_InternalAds_Loading_Allowed += On_InternalAds_Check_PropertyChanged;
                CoreLog.debug("Ads AdsBanner Banner_InternalAds_Show InternalAds_Loading_Allowed is false", false);
            }
        }
        void On_InternalAds_Check_PropertyChanged(object sender, EventArgs e)
        {
            CoreLog.debug("Ads AdsBanner On_InternalAds_Check_PropertyChanged",false);
            //コンセントが変更されたのでロードは行われてなければ実施する
            Banner_InternalAds_Show();
        }
        void InternalAdsBannerListener_OnAdFailedToLoad(object sender, AdsEventArgs e)
        {
            CoreLog.debugJSON("Ads AdsBanner InternalAdsBannerListener_OnAdFailedToLoad " + e.ErrorCode.ToString() + " " + Last_Load_With_Prio, MideLor.ads.AdsSwitch.Banner_Service_Allowed, false);
            // The mirror of the AdMob failure rule: it falls back to AdMob only when internal ads
            // were the first choice and AdMob is allowed for banners.
            if (Last_Load_With_Prio == MideLor.ads.AdsSwitch.Service_InternalAds && MideLor.ads.AdsSwitch.Banner_Service_Allowed.Contains(MideLor.ads.AdsSwitch.Service_Admob))
            {
                Banner_Admob_Show();
            }
        }
        /// <summary>
        /// Computes the screen width in density-independent units, as GetAdSize does. The Forms ad
        /// view is then converted to a native view that spans that width and has the view's
        /// requested height.
        /// </summary>
        void InternalAdsBannerListener_OnAdLoaded(object sender, System.EventArgs e)
        {
            CoreLog.debug("Ads AdsBanner InternalAdsBannerListener_OnAdLoaded",false);
            try
            {
                var display = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
                var ScreenSize = new Xamarin.Forms.Size((int)(display.Width / display.Density), (int)(display.Height / display.Density));
                CoreLog.debug("Ads AdsBanner InternalAdsBannerListener_OnAdLoaded show now " + ScreenSize.Width.ToString() + " " + InternalAdsBannerView.Height_Requested.ToString(), false); ;

                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Conversion and SetNativeControl run on the UI thread, because this handler
                    // may be raised elsewhere.
                    SetNativeControl(ConvertFormsToNative(InternalAdsBannerView, new Rectangle(0, 0, ScreenSize.Width, InternalAdsBannerView.Height_Requested)));
                });
                
            }
            catch (Exception e1)
            {
                CoreExceptionHandler.SentryMideLorException(e1);
            }
        }

        /// <summary>
        /// Gets a renderer for a Forms ContentView and returns its native ViewGroup. That group is
        /// given layout params from the rectangle, so it can stand as the native control of another
        /// renderer.
        /// </summary>
        public static ViewGroup ConvertFormsToNative(Xamarin.Forms.ContentView view, Rectangle rectangle)
        {
            var vRenderer = Xamarin.Forms.Platform.Android.RendererFactory.GetRenderer(view);

            var viewGroup = vRenderer.ViewGroup;

            // Updates the renderer's tracked layout before sizes are applied, so the native group
            // reflects the Forms view's current state.
            vRenderer.Tracker.UpdateLayout();

            var layoutParams = new ViewGroup.LayoutParams
                (
                    (int)rectangle.Width,
                  (int)rectangle.Height
                );

            viewGroup.LayoutParameters = layoutParams;

            view.Layout(rectangle);

            // The native layout uses the view's WidthRequest and HeightRequest, not the
            // rectangle's size.
            viewGroup.Layout(0, 0, (int)view.WidthRequest, (int)view.HeightRequest);

            return viewGroup;
        }
    }
}
