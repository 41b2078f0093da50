/*
 * Loads one full-screen ad through AdsLoader and opens it as a page. LoadAd subscribes to the
 * static On_Interstitial_Finish event and starts the request on a thread-pool thread. The handler
 * converts the VM_Interstitial strings into Colors and Uri-based ImageSources on
 * Interstitial_Model, then sets IsLoaded. Show picks a page class by Type on the main thread and
 * passes this instance, so the page can read the model. Calling Show before the handler has run
 * opens nothing, or fails inside its own catch.
 */
using MideLor.config;
using MideLor.debug;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor.ads
{
    public class InterstitialAd
    {
        /// <summary>
        /// Static, so setting these through any instance changes them for every InterstitialAd;
        /// they are separate from Adview's fields of the same names.
        /// </summary>
        private static string placement_ID = "";
        private static AdsListener adListener = null;
        private static string subCode = "";

        /// <summary>
        /// LoadAd replaces this before the request starts, and the finish handler fills it; pages
        /// reach it through the instance passed to them.
        /// </summary>
        public PM_Interstitial Interstitial_Model;
        /// <summary>
        /// Only the finish handler sets this, and only after a non-null result. LoadAd does not
        /// reset it, so it stays true from an earlier load.
        /// </summary>
        public bool IsLoaded;

        /// <summary>
        /// The constructor only logs; configuration comes through the static properties.
        /// </summary>
        public InterstitialAd()
        {
            CoreLog.debug("InterstitialAd start");
        }
        public string Placement_ID
        {
            get { return placement_ID; }
            set
            {
                if (placement_ID != value)
                {
                    placement_ID = value;
                }
            }
        }
        public AdsListener AdListener
        {
            get { return adListener; }
            set
            {
                if (adListener != value)
                {
                    adListener = value;
                }
            }
        }
        public string SubCode
        {
            get { return subCode; }
            set
            {
                if (subCode != value)
                {
                    subCode = value;
                }
            }
        }
        /// <summary>
        /// Starts loading on a background thread. Each call attaches one handler to the static
        /// On_Interstitial_Finish event, which detaches itself when the event fires. Nothing happens
        /// while Placement_ID is blank.
        /// </summary>
        public void LoadAd(int Ads_ID = 0)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Placement_ID))
                {
                    // The fresh model stays empty until the handler runs, so a Show in between
                    // finds a null Type and opens nothing.
                    Interstitial_Model = new PM_Interstitial();
                    AdsLoader.On_Interstitial_Finish -= AdsLoaded_PropertyChanged;
                    AdsLoader.On_Interstitial_Finish += AdsLoaded_PropertyChanged;
                    // The loader runs on a thread-pool thread, so the handler may run off the UI
                    // thread; it only fills the model, and Show dispatches to the main thread
                    // itself. Exceptions thrown inside the task do not reach the catch below.
                    System.Threading.Tasks.Task.Run(() => AdsLoader.Load_Interstitial_Ads(Placement_ID, SubCode, AdListener, Ads_ID));
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
        /// <summary>
        /// Detaches first, so one LoadAd yields at most one handled result. A null object changes
        /// nothing. There is no try here: new Uri throws UriFormatException for a relative or
        /// malformed image string, that exception goes back to whoever raised the event, and
        /// IsLoaded is not set by this call.
        /// </summary>
        private void AdsLoaded_PropertyChanged(object sender, VM_Interstitial Ad_Interstitial_Object)
        {
            AdsLoader.On_Interstitial_Finish -= AdsLoaded_PropertyChanged;
            if (Ad_Interstitial_Object != null)
            {
                Interstitial_Model.Type = Ad_Interstitial_Object.Type;

                Interstitial_Model.Banner_Url_Raw = Ad_Interstitial_Object.Banner_Url;
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Banner_Url))
                {
                    // Images are only wrapped as Uri sources here and are fetched when a page
                    // displays them; the raw string is kept beside each one.
                    Interstitial_Model.Banner_Url = ImageSource.FromUri(new Uri(Ad_Interstitial_Object.Banner_Url));
                }
                else
                {
                    // Blank image strings are set to null explicitly, so no source from elsewhere
                    // stays in place.
                    Interstitial_Model.Banner_Url = null;
                }

                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Full_BackgroundColor))
                {
                    Interstitial_Model.Full_BackgroundColor = Color.FromHex(Ad_Interstitial_Object.Full_BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Full_BorderColor))
                {
                    Interstitial_Model.Full_BorderColor = Color.FromHex(Ad_Interstitial_Object.Full_BorderColor);
                }

                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Header_BackgroundColor))
                {
                    Interstitial_Model.Header_BackgroundColor = Color.FromHex(Ad_Interstitial_Object.Header_BackgroundColor);
                }
                // Unlike the other images, a blank header image is not set to null, so the model
                // keeps its own initial value.
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Header_Background_Image))
                {
                    Interstitial_Model.Header_Background_Image = ImageSource.FromUri(new Uri(Ad_Interstitial_Object.Header_Background_Image));
                }
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.App_Icon_Image))
                {
                    Interstitial_Model.App_Icon_Image = ImageSource.FromUri(new Uri(Ad_Interstitial_Object.App_Icon_Image));
                }
                else
                {
                    Interstitial_Model.App_Icon_Image = null;
                }
                Interstitial_Model.Title_Text = Ad_Interstitial_Object.Title_Text;
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Title_TextColor))
                {
                    Interstitial_Model.Title_TextColor = Color.FromHex(Ad_Interstitial_Object.Title_TextColor);
                }
                Interstitial_Model.Description_Text = Ad_Interstitial_Object.Description_Text;
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Description_TextColor))
                {
                    Interstitial_Model.Description_TextColor = Color.FromHex(Ad_Interstitial_Object.Description_TextColor);
                }
                Interstitial_Model.WebView_Html = Ad_Interstitial_Object.WebView_Html;

                Interstitial_Model.Screen_1_Url_Raw = Ad_Interstitial_Object.Screen_1;
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Screen_1))
                {
                    Interstitial_Model.Screen_1_Url = ImageSource.FromUri(new Uri(Ad_Interstitial_Object.Screen_1));
                }
                else
                {
                    Interstitial_Model.Screen_1_Url = null;
                }
                Interstitial_Model.Screen_2_Url_Raw = Ad_Interstitial_Object.Screen_2;
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Screen_2))
                {
                    Interstitial_Model.Screen_2_Url = ImageSource.FromUri(new Uri(Ad_Interstitial_Object.Screen_2));
                }
                else
                {
                    Interstitial_Model.Screen_2_Url = null;
                }
                Interstitial_Model.Screen_3_Url_Raw = Ad_Interstitial_Object.Screen_3;
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Screen_3))
                {
                    Interstitial_Model.Screen_3_Url = ImageSource.FromUri(new Uri(Ad_Interstitial_Object.Screen_3));
                }
                else
                {
                    Interstitial_Model.Screen_3_Url = null;
                }

                // The pages append "&SubCode=" when they open the link.
                Interstitial_Model.Page_Link = Ad_Interstitial_Object.Page_Link;

                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Footer_BackgroundColor))
                {
                    Interstitial_Model.Footer_BackgroundColor = Color.FromHex(Ad_Interstitial_Object.Footer_BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Footer_Download_BackgroundColor))
                {
                    Interstitial_Model.Footer_Download_BackgroundColor = Color.FromHex(Ad_Interstitial_Object.Footer_Download_BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(Ad_Interstitial_Object.Footer_Download_TextColor))
                {
                    Interstitial_Model.Footer_Download_TextColor = Color.FromHex(Ad_Interstitial_Object.Footer_Download_TextColor);
                }
                // Set last, after every conversion above has succeeded.
                IsLoaded = true;
            }
        }

        /// <summary>
        /// BeginInvokeOnMainThread returns at once, so the page opens later, and any exception is
        /// caught inside the action rather than by the caller.
        /// </summary>
        public void Show()
        {
            MainThread.BeginInvokeOnMainThread(
                 new Action(() =>
                 {
                     try
                     {
                         // Type is compared exactly against five names, each with its own page
                         // class; any other value, or null, opens nothing. If LoadAd never ran,
                         // Interstitial_Model is null, so this line throws and the exception is
                         // only reported.
                         if (Interstitial_Model.Type == "App_Install")
                         {
                             CoreViewmodel.CoreLayerNavigation_Instance.Open(new P_InterstitialAd_Install(this));
                         }
                         else if (Interstitial_Model.Type == "App_Install_With_Screens")
                         {
                             CoreViewmodel.CoreLayerNavigation_Instance.Open(new P_InterstitialAd_Install_With_Screens(this));
                         }
                         else if (Interstitial_Model.Type == "App_Install_Big_Icon")
                         {
                             CoreViewmodel.CoreLayerNavigation_Instance.Open(new P_InterstitialAd_Install_Big_Icon(this));
                         }
                         else if (Interstitial_Model.Type == "Banner")
                         {
                             CoreViewmodel.CoreLayerNavigation_Instance.Open(new P_InterstitialAd_Banner(this));
                         }
                         else if (Interstitial_Model.Type == "WebView")
                         {
                             CoreViewmodel.CoreLayerNavigation_Instance.Open(new P_InterstitialAd_WebView(this));
                         }
                     }
                     catch (Exception ex)
                     {
                         CoreExceptionHandler.SentryMideLorException(ex);
                     }
                 })
             );
        }
    }
}
