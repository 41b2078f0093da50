using System;
using Xamarin.Forms;

namespace MideLor.ads
{
    /// <summary>
    /// Data of the banner an Adview shows, filled from VM_Banner by Adview.WorkAd.
    /// </summary>
    public class PM_Banner
    {
        public string Hash { get; set; }
        public string Type { get; set; }
        public string Image_Url_Raw { get; set; }
        public ImageSource Image_Url { get; set; }

        /// <summary>
        /// True when an image is there to show.
        /// </summary>
        public bool Image_Url_Visible
        {
            get { return Image_Url != null; }
        }

        public string Text { get; set; }
        public string Button_Text { get; set; }
        public string WebView_Html { get; set; }
        public string Click_Url { get; set; }
        public Color Full_BackgroundColor { get; set; }
        public Color Full_BorderColor { get; set; }
        public Color TextColor { get; set; }
        public Color ButtonColor { get; set; }
        public Color Button_TextColor { get; set; }
        public DateTime Last_DateTime { get; set; }
    }
}
