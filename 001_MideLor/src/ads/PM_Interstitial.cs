/*
 * Holds the display state of a full-screen ad for data binding: colors, header and icon images,
 * title and description text, three screenshot images, HTML for a web view, and a timer that
 * reveals the close control. Every bindable value lives in a static field, so all instances read
 * and write the same values, but the change notification goes only to listeners of the instance
 * whose setter ran. Setters raise a notification only when the new value differs from the stored
 * one. Setters whose field feeds a derived *_Visible property also raise that name, so a bound
 * view refreshes both.
 */
using MideLor.debug;
using MideLor.helper;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor.ads
{
    public class PM_Interstitial : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Logs each notification, then raises PropertyChanged only if a handler is attached; with
        /// no subscribers the setter has still stored the value.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            CoreLog.debug("PM_Interstitial OnPropertyChanged " + propertyName, false);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; a change made through one instance raises
        /// PropertyChanged only on that instance, and views bound to another instance are not told.
        /// </summary>
        static ImageSource banner_Url = null;
        public ImageSource Banner_Url
        {
            get
            {
                return banner_Url;
            }
            set
            {
                if (banner_Url != value)
                {
                    banner_Url = value;
                    OnPropertyChanged("Banner_Url");
                }
            }
        }
        /// <summary>
        /// Plain per-instance string set by callers, with no change notification, unlike the static
        /// ImageSource above.
        /// </summary>
        public string Banner_Url_Raw { get; set; }
        /// <summary>
        /// Always false; it has no setter and never raises a notification.
        /// </summary>
        public bool Banner_Url_IsAnimationPlaying { get { return false; } }

        /// <summary>
        /// Each static color keeps its default here until a setter changes it for all instances.
        /// </summary>
        static Color full_BackgroundColor = Color.White;
        public Color Full_BackgroundColor
        {
            get
            {
                return full_BackgroundColor;
            }
            set
            {
                if (full_BackgroundColor != value)
                {
                    full_BackgroundColor = value;
                    OnPropertyChanged("Full_BackgroundColor");
                }
            }
        }

        static Color full_BorderColor = Color.Gray;
        public Color Full_BorderColor
        {
            get
            {
                return full_BorderColor;
            }
            set
            {
                if (full_BorderColor != value)
                {
                    full_BorderColor = value;
                    OnPropertyChanged("Full_BorderColor");
                }
            }
        }

        static Color header_BackgroundColor = Color.White;
        public Color Header_BackgroundColor
        {
            get
            {
                return header_BackgroundColor;
            }
            set
            {
                if (header_BackgroundColor != value)
                {
                    header_BackgroundColor = value;
                    OnPropertyChanged("Header_BackgroundColor");
                }
            }
        }

        /// <summary>
        /// Null means no header image; Header_Background_Image_Visible reads this field directly.
        /// </summary>
        static ImageSource header_Background_Image = null;
        public ImageSource Header_Background_Image
        {
            get
            {
                return header_Background_Image;
            }
            set
            {
                if (header_Background_Image != value)
                {
                    header_Background_Image = value;
                    OnPropertyChanged("Header_Background_Image");
                    // Also raised because the visibility getter depends on this field and has no
                    // setter of its own to notify bindings.
                    OnPropertyChanged("Header_Background_Image_Visible");
                }
            }
        }
        public bool Header_Background_Image_Visible
        {
            get
            {
                if(header_Background_Image == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Starts false, so the close control is hidden until Start_Close_Interval finishes or a
        /// caller sets it.
        /// </summary>
        static bool close_Visible = false;
        public bool Close_Visible
        {
            get
            {
                return close_Visible;
            }
            set
            {
                if (close_Visible != value)
                {
                    close_Visible = value;
                    OnPropertyChanged("Close_Visible");
                }
            }
        }

        /// <summary>
        /// Shared counter: each call to Start_Close_Interval, from any instance, takes a new id,
        /// and only the timer holding the latest id may reveal the close control.
        /// </summary>
        static int close_Interval_Id = 0;
        public void Start_Close_Interval()
        {
            CoreLog.debug("PM_Interstitial Start_Close_Interval start", false);
            // Hidden first so the control stays hidden for the whole delay, even if an earlier
            // call had already shown it.
            Close_Visible = false;
            // Interlocked gives concurrent calls distinct ids. Example: calls at 0 s and 1 s get
            // ids 1 and 2; at 4 s the first timer sees 2 and returns, and at 5 s the second shows
            // the control.
            int id = Interlocked.Increment(ref close_Interval_Id);
            // The delay runs on a thread-pool thread, and Close_Visible is set on the main
            // thread, only by the most recent call. The task is not awaited, so the caller
            // returns at once.
            Task asyncFunction = Task.Run(async () =>
            {
                // Blocks the pool thread for 4000 ms, so the close control appears no sooner than
                // 4 seconds after the call.
                Thread.Sleep(4000);
                // Queued to the main thread because Close_Visible raises PropertyChanged, which
                // drives bound UI.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Volatile read so the main thread sees the latest id written by
                    // Interlocked.Increment on another thread.
                    if (id != Volatile.Read(ref close_Interval_Id))
                    {
                        return;
                    }
                    Close_Visible = true;
                    CoreLog.debug("PM_Interstitial Start_Close_Interval finish", false);
                });
            });
        }

        static ImageSource app_Icon_Image = null;
        public ImageSource App_Icon_Image
        {
            get
            {
                return app_Icon_Image;
            }
            set
            {
                // Null means no icon, which makes App_Icon_Image_Visible false.
                if (app_Icon_Image != value)
                {
                    app_Icon_Image = value;
                    OnPropertyChanged("App_Icon_Image");
                    OnPropertyChanged("App_Icon_Image_Visible");
                }
            }
        }
        public bool App_Icon_Image_Visible
        {
            get
            {
                if (app_Icon_Image == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Empty by default, so Title_Text_Visible starts false.
        /// </summary>
        static string title_Text = "";
        public string Title_Text
        {
            get
            {
                return title_Text;
            }
            set
            {
                if (title_Text != value)
                {
                    title_Text = value;
                    OnPropertyChanged("Title_Text");
                    OnPropertyChanged("Title_Text_Visible");
                }
            }
        }
        public bool Title_Text_Visible
        {
            get
            {
                // Null, empty or whitespace-only text such as "  " counts as no title.
                if (string.IsNullOrWhiteSpace(title_Text))
                {
                        return false;
                }
                return true;
            }
        }

        static Color title_TextColor = Color.White;
        public Color Title_TextColor
        {
            get
            {
                return title_TextColor;
            }
            set
            {
                if (title_TextColor != value)
                {
                    title_TextColor = value;
                    OnPropertyChanged("Title_TextColor");
                }
            }
        }

        static string description_Text = "";
        public string Description_Text
        {
            get
            {
                return description_Text;
            }
            set
            {
                if (description_Text != value)
                {
                    description_Text = value;
                    OnPropertyChanged("Description_Text");
                    OnPropertyChanged("Description_Text_Visible");
                }
            }
        }
        public bool Description_Text_Visible
        {
            get
            {
                // Same rule as the title: null, empty or whitespace-only description hides it.
                if (string.IsNullOrWhiteSpace(description_Text))
                {
                    return false;
                }
                return true;
            }
        }

        static Color description_TextColor = Color.White;
        public Color Description_TextColor
        {
            get
            {
                return description_TextColor;
            }
            set
            {
                if (description_TextColor != value)
                {
                    description_TextColor = value;
                    OnPropertyChanged("Description_TextColor");
                }
            }
        }

        static Color footer_BackgroundColor = Color.White;
        public Color Footer_BackgroundColor
        {
            get
            {
                return footer_BackgroundColor;
            }
            set
            {
                if (footer_BackgroundColor != value)
                {
                    footer_BackgroundColor = value;
                    OnPropertyChanged("Footer_BackgroundColor");
                }
            }
        }
        /// <summary>
        /// Computed on each read, with no backing field or notification. It picks the Apple store
        /// logo when CoreConfig.Operation_System equals CoreDevice.iOS and the Google logo
        /// otherwise, both loaded as embedded resources from the assembly that defines
        /// ImageResourceExtension.
        /// </summary>
        public ImageSource Store_Logo
        {
            get
            {
                if (MideLor.config.CoreConfig.Operation_System.Equals(CoreDevice.iOS))
                {
                    return ImageSource.FromResource("MideLor.images.apple_store_logo.png", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
                }
                return ImageSource.FromResource("MideLor.images.google_store_logo.png", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            }
        }

        static Color footer_Download_BackgroundColor = Color.White;
        public Color Footer_Download_BackgroundColor
        {
            get
            {
                return footer_Download_BackgroundColor;
            }
            set
            {
                if (footer_Download_BackgroundColor != value)
                {
                    footer_Download_BackgroundColor = value;
                    OnPropertyChanged("Footer_Download_BackgroundColor");
                }
            }
        }

        static Color footer_Download_TextColor = Color.Black;
        public Color Footer_Download_TextColor
        {
            get
            {
                return footer_Download_TextColor;
            }
            set
            {
                if (footer_Download_TextColor != value)
                {
                    footer_Download_TextColor = value;
                    OnPropertyChanged("Footer_Download_TextColor");
                }
            }
        }

        /// <summary>
        /// Each of the three screenshot slots keeps a static ImageSource for binding plus a
        /// per-instance raw string; only the ImageSource raises notifications.
        /// </summary>
        static ImageSource screen_1_Url = null;
        public ImageSource Screen_1_Url
        {
            get
            {
                return screen_1_Url;
            }
            set
            {
                if (screen_1_Url != value)
                {
                    screen_1_Url = value;
                    OnPropertyChanged("Screen_1_Url");
                }
            }
        }
        public string Screen_1_Url_Raw { get; set; }
        static ImageSource screen_2_Url = null;
        public ImageSource Screen_2_Url
        {
            get
            {
                return screen_2_Url;
            }
            set
            {
                if (screen_2_Url != value)
                {
                    screen_2_Url = value;
                    OnPropertyChanged("Screen_2_Url");
                }
            }
        }

        public string Screen_2_Url_Raw { get; set; }
        static ImageSource screen_3_Url = null;
        public ImageSource Screen_3_Url
        {
            get
            {
                return screen_3_Url;
            }
            set
            {
                if (screen_3_Url != value)
                {
                    screen_3_Url = value;
                    OnPropertyChanged("Screen_3_Url");
                }
            }
        }
        public string Screen_3_Url_Raw { get; set; }

        /// <summary>
        /// Empty by default. WebView_Html_Visible is false for null, empty or whitespace-only HTML,
        /// so the web view stays hidden until real markup is set.
        /// </summary>
        static string webView_Html = "";
        public string WebView_Html
        {
            get
            {
                return webView_Html;
            }
            set
            {
                if (webView_Html != value)
                {
                    webView_Html = value;
                    OnPropertyChanged("WebView_Html");
                    OnPropertyChanged("WebView_Html_Visible");
                }
            }
        }
        public bool WebView_Html_Visible
        {
            get
            {
                if (string.IsNullOrWhiteSpace(webView_Html))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Public per-instance field rather than a property, so assigning it raises no
        /// notification.
        /// </summary>
        public string Page_Link = "";
        /// <summary>
        /// Per-instance auto-properties, unlike the static display values above, and they raise no
        /// notifications.
        /// </summary>
        public string Hash { get; set; }
        public string Type { get; set; }
    }
}
