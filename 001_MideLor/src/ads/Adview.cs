/*
 * Shows one banner ad inside a ContentView. LoadAd either rebuilds the ad from a JSON string
 * stored in CoreRun under "IADSBanner", or asks AdsLoader for a new one, which comes back through
 * the static On_Banner_Finish event. Either way, WorkAd copies the VM_Banner data into
 * Banner_Model, turning hex strings into Colors and keeping the image as a Base64 string under
 * "banner.png". Show then builds a Frame for the "Banner", "Text" or "WebView" type. Placement_ID
 * must be set before LoadAd does anything, and Show needs a filled Banner_Model.
 */
using MideLor.config;
using MideLor.debug;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.ads
{
    public class Adview : ContentView
    {
        /// <summary>
        /// These four fields are static, so the instance properties below read and write one value
        /// shared by every Adview; setting SubCode on one banner changes the tap URLs of all of
        /// them.
        /// </summary>
        private static string placement_ID = "";
        private static int height_Requested = 0;
        private static AdsListener adListener = null;
        private static string subCode = "";
        /// <summary>
        /// LoadAd creates this anew whenever Placement_ID is non-blank; WorkAd fills it, and Show
        /// and the tap handlers read it. While it is null, Show fails inside its own catch and
        /// leaves Content unchanged.
        /// </summary>
        public PM_Banner Banner_Model;
        /// <summary>
        /// One HttpClient instance, shared by all Adview objects, serves every image download.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Only the height is taken here, and it is stored statically, so each new Adview also
        /// changes the height used by earlier ones.
        /// </summary>
        public Adview(int Height_Requested_In)
        {
            CoreLog.debug("Adview start");
            this.Height_Requested = Height_Requested_In;
        }

        /// <summary>
        /// Reloads from AdsLoader when a model exists and CoreClock.checkHoursDiffs returns true
        /// for its Last_DateTime with the argument 2; with no model it does nothing.
        /// </summary>
        private void CurrentPage_Appearing(object sender, EventArgs e)
        {
            CoreLog.debug("Adview CurrentPage_Appearing");
            if (Banner_Model != null)
            {
                if (CoreClock.checkHoursDiffs(Banner_Model.Last_DateTime, CoreClockFormat.Clock_Format_UTC, 2))
                {
                    LoadNewAd();
                }
            }
        }

        /// <summary>
        /// Within this class it is set only on the LoadAd path that shows the stored JSON copy.
        /// </summary>
        public bool IsLoaded { get; set; }
        public string Placement_ID
        {
            get { return placement_ID; }
            set
            {
                // The inequality check only skips assigning the same value; no change notification
                // is raised.
                if (placement_ID != value)
                {
                    placement_ID = value;
                }
            }
        }
        public int Height_Requested
        {
            get { return height_Requested; }
            set
            {
                if (height_Requested != value)
                {
                    height_Requested = value;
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
        /// An Ads_ID above zero first wipes both stored strings. The JSON checks then find nothing,
        /// so LoadNewAd runs with that ID, and WorkAd downloads the image again. Zero or a negative
        /// ID keeps whatever is stored.
        /// </summary>
        public void LoadAd(int Ads_ID = 0)
        {
            CoreLog.debug("Adview LoadAd start");
            
            try
            {
                if (Ads_ID > 0)
                {
                    CoreRun.Save<string>("IADSBanner", "");
                    CoreRun.Save<string>("banner.png", "");
                }
                // With a blank Placement_ID the call does nothing at all: no model is created and
                // no request is made.
                if (!string.IsNullOrWhiteSpace(Placement_ID))
                {
                    CoreLog.debug("Adview LoadAd run " + CoreRun.Get<string>("IADSBanner"));
                    // Each run replaces the model, so any field WorkAd skips, such as a blank
                    // color, falls back to PM_Banner's own initial value rather than the previous
                    // ad's.
                    Banner_Model = new PM_Banner();
                    // The stored JSON is discarded if it lacks "Hash", contains ":null", or fails
                    // to deserialize into VM_Banner. The trial deserialization result is thrown
                    // away; it only tests the string.
                    if (!string.IsNullOrWhiteSpace(CoreRun.Get<string>("IADSBanner")))
                    {
                        if (!CoreRun.Get<string>("IADSBanner").Contains("Hash"))
                        {
                            CoreRun.Remove("IADSBanner");
                        }
                        if (CoreRun.Get<string>("IADSBanner").Contains(":null"))
                        {
                            CoreRun.Remove("IADSBanner");
                        }
                        try
                        {
                            CoreCoding.DeserializeFromJson<VM_Banner>(CoreRun.Get<string>("IADSBanner"));
                        }
                        catch (Exception)
                        {
                            CoreRun.Remove("IADSBanner");
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(CoreRun.Get<string>("IADSBanner")))
                    {
                        CoreLog.debug("Adview LoadAd has cache");
                        VM_Banner Ad_Banner_Object = CoreCoding.DeserializeFromJson<VM_Banner>(CoreRun.Get<string>("IADSBanner"));
                        CoreLog.debugJSON("Adview LoadAd Cache", Ad_Banner_Object);
                        // A true result with the argument 2 treats the stored ad as due for
                        // replacement: a fresh load runs on a thread-pool thread and nothing is
                        // shown from the stored copy now. A false result shows the stored ad at
                        // once and signals OnAdLoaded.
                        if (CoreClock.checkHoursDiffs(Ad_Banner_Object.Last_DateTime, CoreClockFormat.Clock_Format_UTC, 2))
                        {
                            System.Threading.Tasks.Task.Run(() => LoadNewAd(Ads_ID));
                        }
                        else
                        {
                            WorkAd(Ad_Banner_Object);
                            IsLoaded = true;
                            if (AdListener != null)
                            {
                                AdListener.OnAdLoaded();
                            }
                            Show();
                        }
                    }
                    else
                    {
                        // With no usable stored ad, the request starts on the calling thread, and
                        // the view stays as it is until On_Banner_Finish delivers a result.
                        LoadNewAd(Ads_ID);

                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only reported to CoreExceptionHandler and are not rethrown to the
                // caller.
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Subscribes to the static loader event and starts the request. The handler is added at
        /// most once and is removed when the next finish event arrives.
        /// </summary>
        private void LoadNewAd(int Ads_ID = 0)
        {
            CoreLog.debug("Adview LoadNewAd start");
            try
            {
                AdsLoader.On_Banner_Finish -= AdsLoaded_PropertyChanged;
                AdsLoader.On_Banner_Finish += AdsLoaded_PropertyChanged;
                // The ad is not returned here; it arrives through On_Banner_Finish and is handled
                // by AdsLoaded_PropertyChanged. Ads_ID is forwarded unchanged.
                AdsLoader.Load_Banner_Ads(Placement_ID, SubCode,AdListener, Ads_ID);
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Detaching first means each LoadNewAd delivers at most one result to this view. A null
        /// object leaves the current Content as it is. WorkAd writes into Banner_Model, which both
        /// callers of LoadNewAd in this class ensure exists.
        /// </summary>
        private void AdsLoaded_PropertyChanged(object sender, VM_Banner Ad_Banner_Object)
        {
            AdsLoader.On_Banner_Finish -= AdsLoaded_PropertyChanged;
            if (Ad_Banner_Object != null)
            {
                WorkAd(Ad_Banner_Object);
                Show();
            }
        }

        /// <summary>
        /// Copies VM_Banner_Data into Banner_Model field by field. Each hex color goes through
        /// Color.FromHex only when non-blank, so a blank string keeps the model's current color.
        /// </summary>
        private void WorkAd(VM_Banner VM_Banner_Data)
        {
            CoreLog.debug("Adview WorkAd start");
            try
            {
                Banner_Model.Hash = VM_Banner_Data.Hash;
                Banner_Model.Type = VM_Banner_Data.Type;
                Banner_Model.Image_Url_Raw = VM_Banner_Data.Image_Url;

                if (!string.IsNullOrWhiteSpace(VM_Banner_Data.Image_Url))
                {
                    // The image is fetched only when nothing is stored under "banner.png", and
                    // .Result blocks the current thread until the download finishes. The stored
                    // image is then used whatever Image_Url now holds; in this class only LoadAd
                    // with a positive Ads_ID clears it.
                    if (string.IsNullOrWhiteSpace(CoreRun.Get<string>("banner.png")))
                    {
                        // If DownloadImage throws, as it does for a plain-http URL outside the ad
                        // server, the catch below ends WorkAd here, so the text, colors, Click_Url
                        // and Last_DateTime are not copied.
                        SaveToDisk(DownloadImage(VM_Banner_Data.Image_Url).Result);
                    }
                    Banner_Model.Image_Url = GetFromDisk();
                }
                else
                {
                    // A blank Image_Url clears the image source, and nothing is downloaded or read
                    // from storage.
                    Banner_Model.Image_Url = null;
                }


                if (!string.IsNullOrWhiteSpace(VM_Banner_Data.Full_BackgroundColor))
                {
                    Banner_Model.Full_BackgroundColor = Color.FromHex(VM_Banner_Data.Full_BackgroundColor);
                }
                if (!string.IsNullOrWhiteSpace(VM_Banner_Data.Full_BorderColor))
                {
                    Banner_Model.Full_BorderColor = Color.FromHex(VM_Banner_Data.Full_BorderColor);
                }
                Banner_Model.Text = VM_Banner_Data.Text;
                if (!string.IsNullOrWhiteSpace(VM_Banner_Data.TextColor))
                {
                    Banner_Model.TextColor = Color.FromHex(VM_Banner_Data.TextColor);
                }
                if (!string.IsNullOrWhiteSpace(VM_Banner_Data.ButtonColor))
                {
                    Banner_Model.ButtonColor = Color.FromHex(VM_Banner_Data.ButtonColor);
                }
                Banner_Model.Button_Text = VM_Banner_Data.Button_Text;
                if (!string.IsNullOrWhiteSpace(VM_Banner_Data.Button_TextColor))
                {
                    Banner_Model.Button_TextColor = Color.FromHex(VM_Banner_Data.Button_TextColor);
                }
                Banner_Model.WebView_Html = VM_Banner_Data.WebView_Html;

                Banner_Model.Click_Url = VM_Banner_Data.Click_Url;
                // CurrentPage_Appearing later passes this Last_DateTime to checkHoursDiffs to
                // decide whether to reload.
                Banner_Model.Last_DateTime = VM_Banner_Data.Last_DateTime;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Rebuilds Content from Banner_Model on each call. Every layout opens Click_Url on tap; a
        /// non-blank SubCode is appended as "&amp;SubCode=" plus its value, so a Click_Url ending
        /// in "?id=5" with SubCode "A1" opens "...?id=5&amp;SubCode=A1". The Launcher task is not
        /// awaited.
        /// </summary>
        public void Show()
        {
            CoreLog.debug("Adview Show start");
            try
            {
                Frame mainFrame = new Frame
                {
                    BackgroundColor = Banner_Model.Full_BackgroundColor,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    CornerRadius = 0,
                    BorderColor = Banner_Model.Full_BorderColor,
                    Padding = 0,
                    HasShadow = false
                };


                // Type matching is exact and case-sensitive. Any other value, including null,
                // leaves the frame empty, and that empty frame still replaces the current Content
                // below.
                if (Banner_Model.Type == "Banner")
                {
                    CoreLog.debug("Adview Show Image Banner");
                    Image img_Banner = new Image
                    {
                        Source = Banner_Model.Image_Url,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    TapGestureRecognizer tapImage = new TapGestureRecognizer();
                    tapImage.Tapped += (s, e) =>
                    {
                        if (!string.IsNullOrWhiteSpace(SubCode))
                        {
                            Launcher.OpenAsync(Banner_Model.Click_Url+"&SubCode="+SubCode);
                        }
                        else
                        {
                            Launcher.OpenAsync(Banner_Model.Click_Url);
                        }
                    };
                    img_Banner.GestureRecognizers.Add(tapImage);
                    mainFrame.Content = img_Banner;
                }
                else if (Banner_Model.Type == "Text")
                {
                    CoreLog.debug("Adview Show Text Banner");
                    // The Text layout is an optional icon, then a label that takes the spare
                    // width, then a button pushed to the right end, with 5 units of padding on
                    // each side.
                    StackLayout stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(5, 0, 5, 0),
                        Spacing = 5,
                    };
                    TapGestureRecognizer tapBanner = new TapGestureRecognizer();
                    tapBanner.Tapped += (s, e) =>
                    {
                        if (!string.IsNullOrWhiteSpace(SubCode))
                        {
                            Launcher.OpenAsync(Banner_Model.Click_Url + "&SubCode=" + SubCode);
                        }
                        else
                        {
                            Launcher.OpenAsync(Banner_Model.Click_Url);
                        }
                    };
                    stackLayout.GestureRecognizers.Add(tapBanner);

                    if (Banner_Model.Image_Url_Visible)
                    {
                        // The icon height is the shared static Height_Requested minus 20, so a
                        // request of 70 gives a 50-unit image.
                        Image img_Banner = new Image
                        {
                            Source = Banner_Model.Image_Url,
                            Aspect = Aspect.AspectFit,
                            HeightRequest = (Height_Requested - 20)
                        };
                        stackLayout.Children.Add(img_Banner);
                    }
                    Label lbl_Text = new Label
                    {
                        Text = Banner_Model.Text,
                        TextColor = Banner_Model.TextColor,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        FontSize = 17,
                    };
                    stackLayout.Children.Add(lbl_Text);
                    // The button opens the same URL through a Command rather than a tap
                    // recognizer, and its border uses the button's text color.
                    Button btn_Ok = new Button
                    {
                        Text = Banner_Model.Button_Text,
                        TextColor = Banner_Model.Button_TextColor,
                        BackgroundColor = Banner_Model.ButtonColor,
                        BorderColor = Banner_Model.Button_TextColor,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        FontSize = 14,
                        Padding = new Thickness(5, 0, 5, 0),
                        Command = new Command(() =>
                        {
                            if (!string.IsNullOrWhiteSpace(SubCode))
                            {
                                Launcher.OpenAsync(Banner_Model.Click_Url + "&SubCode=" + SubCode);
                            }
                            else
                            {
                                Launcher.OpenAsync(Banner_Model.Click_Url);
                            }
                        }),
                    };
                    stackLayout.Children.Add(btn_Ok);
                    mainFrame.Content = stackLayout;
                }
                else if (Banner_Model.Type == "WebView")
                {
                    CoreLog.debug("Adview Show Image WebView");
                    // The WebView fills a zero-spacing stack, which also carries a tap recognizer
                    // for the same link.
                    StackLayout stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(0, 0, 0, 0),
                        Spacing = 0,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    TapGestureRecognizer tapWebview = new TapGestureRecognizer();
                    tapWebview.Tapped += (s, e) =>
                    {
                        if (!string.IsNullOrWhiteSpace(SubCode))
                        {
                            Launcher.OpenAsync(Banner_Model.Click_Url + "&SubCode=" + SubCode);
                        }
                        else
                        {
                            Launcher.OpenAsync(Banner_Model.Click_Url);
                        }
                    };
                    stackLayout.GestureRecognizers.Add(tapWebview);
                    WebView webview_ = new WebView
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = 0
                    };

                    // The page wraps WebView_Html in three nested divs whose classes are styled by
                    // CoreAdsConfig.WebView_CSS, which comes after the body rules in the same
                    // style block. The body gets the full background color and a 17px black font.
                    HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                    string CSS_Format = "";
                    CSS_Format += "<html><head><meta charset=\"UTF-8\"><meta name=\"viewport\" content=\"width=device-width\"/><style>body,html{height:100%;margin:0px;padding:0px;color:black;font-size:17px;background-color:#" + Banner_Model.Full_BackgroundColor.ToString() + ";}" + CoreAdsConfig.WebView_CSS + "</style></head>";
                    CSS_Format += "<body><div class=\"Ads_Div_Main6\"><div class=\"Ads_Div_Main_Outer6\"><div class=\"Ads_Div_Main_Inner6\">" + Banner_Model.WebView_Html + "</div></div></div></body></html>";
                    htmlSource.Html = CSS_Format;
                    webview_.Source = htmlSource;
                    // When the WebView gains focus it opens the click URL; calling Unfocus
                    // afterwards lets a later focus raise the event again.
                    webview_.Focused += (s, e) =>
                    {
                        CoreLog.debug("Adview Focused");
                        if (!string.IsNullOrWhiteSpace(SubCode))
                        {
                            Launcher.OpenAsync(Banner_Model.Click_Url + "&SubCode=" + SubCode);
                        }
                        else
                        {
                            Launcher.OpenAsync(Banner_Model.Click_Url);
                        }
                        webview_.Unfocus();
                    };
                    stackLayout.Children.Add(webview_);
                    mainFrame.Content = stackLayout;
                }
                // Assigned last, so a failure anywhere above is caught before the old Content is
                // replaced.
                this.Content = mainFrame;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Rejects any URL that does not start with "https", ignoring case and surrounding
        /// whitespace, by throwing before a request is made; only the ad server set in
        /// EVTEREX_ADS_URL may serve its images over its own scheme. A null URL throws
        /// NullReferenceException on Trim.
        /// </summary>
        public static Task<byte[]> DownloadImage(string imageUrl)
        {
            CoreLog.debug("Adview WorkAd DownloadImage");
            
            // The variable is read on every call. A set value must parse as an absolute Uri, or
            // the constructor throws. GetLeftPart(Authority) keeps only the scheme, host and port,
            // so a value with path "/api" loses the path. The appended "/" stops a longer host
            // name that merely begins with the same text from matching.
            string Ads_Url = Environment.GetEnvironmentVariable("EVTEREX_ADS_URL");
            if (!imageUrl.Trim().StartsWith("https", StringComparison.OrdinalIgnoreCase) && !(Ads_Url != null && imageUrl.Trim().StartsWith(new Uri(Ads_Url).GetLeftPart(UriPartial.Authority) + "/", StringComparison.OrdinalIgnoreCase)))
            {
                throw new Exception("iOS and Android Require Https");
            }
            // The task is returned unawaited; WorkAd waits on it through .Result.
            return _client.GetByteArrayAsync(imageUrl);
        }

        /// <summary>
        /// Despite its name, the parameter holds raw image bytes. They are Base64-encoded here so
        /// CoreRun stores a string under "banner.png", which GetFromDisk reverses.
        /// </summary>
        public static void SaveToDisk(byte[] imageAsBase64String)
        {
            CoreLog.debug("Adview WorkAd SaveToDisk");
            CoreRun.Save<string>("banner.png", Convert.ToBase64String(imageAsBase64String));
        }

        /// <summary>
        /// The stored string is read once, but decoding runs inside the stream factory. Each time
        /// Forms opens the source it gets a new MemoryStream, and malformed Base64 fails at that
        /// point rather than here.
        /// </summary>
        public static ImageSource GetFromDisk()
        {
            CoreLog.debug("Adview WorkAd GetFromDisk");
            var imageAsBase64String = CoreRun.Get<string>("banner.png");
            return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(imageAsBase64String)));
        }
    }
}
