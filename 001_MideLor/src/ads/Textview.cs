/*
 * Shows one text-link ad as a tappable framed label. The ad comes either from a JSON copy stored
 * through CoreRun under the IADSTextlink key or from a fresh request through AdsLoader. LoadAd
 * checks that stored copy and either copies it into Textlink_Model with WorkAd and shows it, or
 * calls LoadNewAd, whose one-shot handler takes the loaded VM_Textlink and does the same. Show
 * must follow WorkAd because it reads Textlink_Model, and both paths queue it on the main thread.
 * Placement, listener and sub code live in static fields that every instance shares.
 */
using MideLor.debug;
using MideLor.helper;
using Forms9Patch;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor.ads
{
    public class Textview : ContentView
    {
        /// <summary>
        /// Static backing field: setting Placement_ID on any Textview changes it for all of them,
        /// and LoadAd does nothing while it is null, empty or whitespace.
        /// </summary>
        private static string placement_ID = "";
        /// <summary>
        /// Shared listener, handed to AdsLoader for fresh loads; on the cached path LoadAd calls
        /// its OnAdLoaded itself.
        /// </summary>
        private static AdsListener adListener = null;
        /// <summary>
        /// Shared sub code, forwarded to AdsLoader and appended to the click URL on tap.
        /// </summary>
        private static string subCode = "";

        /// <summary>
        /// Each LoadAd that has a placement recreates this empty, and WorkAd then fills it; Show
        /// and the tap handler read it, so a load must have run first.
        /// </summary>
        public PM_Textlink Textlink_Model;
        private bool Load_Request_Running = false;

        /*Ads set loading finish*/
        public event EventHandler On_InternalAds_Textview_Loading_Finish;

        private void MOn_InternalAds_Textview_Loading_Finish()
        {
            On_InternalAds_Textview_Loading_Finish?.Invoke(this, EventArgs.Empty);
        }

        /*Construct*/
        public Textview()
        {
            CoreLog.debug("Textview start");
        }

        /// <summary>
        /// Requests a fresh ad when checkHoursDiffs returns true for the current ad's Last_DateTime
        /// with the value 2; before any load the model is null and nothing happens.
        /// </summary>
        private void CurrentPage_Appearing(object sender, EventArgs e)
        {
            CoreLog.debug("Textview CurrentPage_Appearing");
            if (Textlink_Model != null)
            {
                if (CoreClock.checkHoursDiffs(Textlink_Model.Last_DateTime, CoreClockFormat.Clock_Format_UTC, 2))
                {
                    LoadNewAd();
                }
            }
        }

        public string Placement_ID
        {
            get
            {
                return placement_ID;
            }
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
            get
            {
                return adListener;
            }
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
            get
            {
                return subCode;
            }
            set
            {
                if (subCode != value)
                {
                    subCode = value;
                }
            }
        }

        /*Load Ad*/
        public void LoadAd(int Ads_ID = 0)
        {
            CoreLog.debug("Textview LoadAd start");
            try
            {
                // A positive Ads_ID blanks the stored entry, which steers this call toward
                // LoadNewAd with that ID instead of the cached ad; the default 0 leaves the cache
                // in play.
                if (Ads_ID > 0)
                {
                    CoreRun.Save<string>("IADSTextlink", "");
                }

                if (!String.IsNullOrWhiteSpace(Placement_ID))
                {
                    CoreLog.debug("Textview LoadAd run " + CoreRun.Get<string>("IADSTextlink", null, false));
                    Textlink_Model = new PM_Textlink();

                    // The checks below drop the stored entry when it lacks the text Hash, contains
                    // the text :null, or fails to parse as VM_Textlink; the parsed value is then
                    // discarded. The entry is read again afterwards, so a bad cache leads to a
                    // fresh load rather than a broken display.
                    if (!String.IsNullOrWhiteSpace(CoreRun.Get<string>("IADSTextlink", null, false)))
                    {
                        if (!CoreRun.Get<string>("IADSTextlink", null, false).Contains("Hash"))
                        {
                            CoreRun.Remove("IADSTextlink");
                        }

                        if (CoreRun.Get<string>("IADSTextlink", null, false).Contains(":null"))
                        {
                            CoreRun.Remove("IADSTextlink");
                        }

                        try
                        {
                            VM_Textlink Cache_Model_JSON_Check = CoreCoding.DeserializeFromJson<VM_Textlink>(CoreRun.Get<string>("IADSTextlink", null, false));
                        }
                        catch (Exception Exception_Data)
                        {
                            CoreRun.Remove("IADSTextlink");
                        }
                    }

                    if (!String.IsNullOrWhiteSpace(CoreRun.Get<string>("IADSTextlink", null, false)))
                    {
                        CoreLog.debug("Textview LoadAd has cache");
                        VM_Textlink Cache_Model = CoreCoding.DeserializeFromJson<VM_Textlink>(CoreRun.Get<string>("IADSTextlink", null, false));
                        CoreLog.debugJSON("Textview LoadAd Cache", Cache_Model);
                        // When checkHoursDiffs returns true with 2 for the cached Last_DateTime,
                        // the cache is treated as stale and a new ad is requested with the same
                        // Ads_ID; otherwise the stored ad is shown without any request.
                        if (CoreClock.checkHoursDiffs(Cache_Model.Last_DateTime, CoreClockFormat.Clock_Format_UTC, 2))
                        {
                            LoadNewAd(Ads_ID);
                        }
                        else
                        {
                            WorkAd(Cache_Model);
                            // The cached path makes no AdsLoader request, so the listener is told
                            // here directly.
                            if (AdListener != null)
                            {
                                AdListener.OnAdLoaded();
                            }

                            // Show builds Xamarin.Forms views, so it is queued on the main thread
                            // whatever thread LoadAd runs on.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Show();
                            });
                        }
                    }
                    else
                    {
                        LoadNewAd(Ads_ID);
                    }
                }
            }
            catch (Exception Ex)
            {
                CoreExceptionHandler.SentryMideLorException(Ex);
            }
        }

        /*Load Ad*/
        private void LoadNewAd(int Ads_ID = 0)
        {
            CoreLog.debug("Textview LoadNewAd start");
            try
            {
                // Removing the handler before adding it keeps at most one copy of it on
                // AdsLoader's event, even if LoadNewAd runs again before a result arrives.
                AdsLoader.On_Textlink_Finish -= AdsLoaded_PropertyChanged;
                AdsLoader.On_Textlink_Finish += AdsLoaded_PropertyChanged;
                AdsLoader.Load_Textlink_Ads(Placement_ID, SubCode, AdListener, Ads_ID);
            }
            catch (Exception Ex)
            {
                CoreExceptionHandler.SentryMideLorException(Ex);
            }
        }

        /*Loaded Ad*/
        private void AdsLoaded_PropertyChanged(object sender, VM_Textlink Ad_Return)
        {
            // The handler is one-shot and detaches on its first result; a null result leaves the
            // current Content untouched.
            AdsLoader.On_Textlink_Finish -= AdsLoaded_PropertyChanged;

            if (Ad_Return != null)
            {
                WorkAd(Ad_Return);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Show();
                });
            }
        }

        /*Loaded Ad*/
        private async void AdsLoaded_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                CoreLog.debug("Textview AdsLoaded_PropertyChanged " + e.PropertyName);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }

        /*Ad work*/
        private void WorkAd(VM_Textlink VM_Textlink_Data)
        {
            // Copies the four fields one by one into the existing Textlink_Model; any exception
            // here, such as one from a model that was never created, is reported to
            // CoreExceptionHandler instead of thrown.
            CoreLog.debug("Textview WorkAd start");
            try
            {
                Textlink_Model.Hash = VM_Textlink_Data.Hash;
                Textlink_Model.Text = VM_Textlink_Data.Text;
                Textlink_Model.Click_Url = VM_Textlink_Data.Click_Url;
                Textlink_Model.Last_DateTime = VM_Textlink_Data.Last_DateTime;
            }
            catch (Exception Ex)
            {
                CoreExceptionHandler.SentryMideLorException(Ex);
            }
        }

        /*Show Ad*/
        public void Show()
        {
            CoreLog.debug("Textview Show start");
            try
            {
                // Each Show builds a new view tree and replaces Content at the end, so repeated
                // calls do not stack ads.
                Xamarin.Forms.Frame Frame_Element = new Xamarin.Forms.Frame
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                };

                // An app-wide Ads_Frame_Element style, when defined, replaces all the defaults
                // below; otherwise the frame is white with padding 10, square corners and a gray
                // border.
                if (Application.Current.Resources.ContainsKey("Ads_Frame_Element"))
                {
                    Frame_Element.Style = (Style)Application.Current.Resources["Ads_Frame_Element"];
                }
                else
                {
                    /*Default*/
                    Frame_Element.BackgroundColor = Color.White;
                    Frame_Element.Padding = 10;
                    Frame_Element.CornerRadius = 0;
                    Frame_Element.BorderColor = Color.Gray;
                }

                CoreLog.debug("Textview Show Text");

                /*Text*/
                var Click_StackLayout_Text = new StackLayout { Padding = new Thickness(0, 0, 0, 0) };
                var Recognizer = new TapGestureRecognizer();
                Recognizer.Tapped += (sender, e) => {
                    // When SubCode is set it is appended as a parameter: a Click_Url of X?id=7
                    // with SubCode s1 opens X?id=7&SubCode=s1. The suffix starts with &, so it
                    // only forms a proper parameter when Click_Url already contains a ?.
                    if (!String.IsNullOrWhiteSpace(SubCode))
                    {
                        Launcher.OpenAsync(Textlink_Model.Click_Url + "&SubCode=" + SubCode);
                    }
                    else
                    {
                        Launcher.OpenAsync(Textlink_Model.Click_Url);
                    }
                };
                Click_StackLayout_Text.GestureRecognizers.Add(Recognizer);

                // The caption text comes from Translator under the key Advertice and is shown
                // small, gray and right-aligned above the ad text.
                Xamarin.Forms.Label Label_Advertise = new Xamarin.Forms.Label
                {
                    Text = Translator.Instance["Advertice"],
                    TextColor = Color.Gray,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                };

                // Forms9Patch label kept to one line and auto-fitted to the width, so long ad text
                // is scaled to fit rather than wrapped.
                Forms9Patch.Label Label_Text = new Forms9Patch.Label
                {
                    Text = Textlink_Model.Text,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Lines = 1,
                    AutoFit = AutoFit.Width,
                    FontAttributes = FontAttributes.Bold
                };

                // An Ads_Label_Element resource style takes over from the default black text; the
                // font sizes are set afterwards, so they apply in both cases.
                if (Application.Current.Resources.ContainsKey("Ads_Label_Element"))
                {
                    Label_Text.Style = (Style)Application.Current.Resources["Ads_Label_Element"];
                }
                else
                {
                    /*Default*/
                    Label_Text.TextColor = Color.Black;
                }

                // Tablets get sizes 22 and 44, other idioms 13 and 24, for the caption and the ad
                // text.
                if(Device.Idiom == TargetIdiom.Tablet)
                {
                    Label_Advertise.FontSize = 22;
                    Label_Text.FontSize = 44;
                }
                else
                {
                    Label_Advertise.FontSize = 13;
                    Label_Text.FontSize = 24;
                }

                /*Complate*/
                Click_StackLayout_Text.Children.Add(Label_Advertise);
                Click_StackLayout_Text.Children.Add(Label_Text);
                Frame_Element.Content = Click_StackLayout_Text;
                Content = Frame_Element;
            }
            catch (Exception Ex)
            {
                CoreExceptionHandler.SentryMideLorException(Ex);
            }
        }
    }
}
