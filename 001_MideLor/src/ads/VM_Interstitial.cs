/*
 * Interstitial ad payload with string colors for the full view, the header and the footer download
 * button, header and icon images, title and description text with their colors, three fixed screen
 * slots, optional HTML and a page link. Unlike VM_Banner and VM_Textlink it has no Last_DateTime,
 * so nothing in it records when it was fetched.
 */
using System;

namespace MideLor.ads
{
    public class VM_Interstitial
    {
        public String Hash { get; set; }
        public String Type { get; set; }
        public String Banner_Url { get; set; }
        public String Full_BackgroundColor { get; set; }
        public String Full_BorderColor { get; set; }
        public String Header_BackgroundColor { get; set; }
        public String Header_Background_Image { get; set; }
        public String App_Icon_Image { get; set; }
        public String Title_Text { get; set; }
        public String Title_TextColor { get; set; }
        public String Description_Text { get; set; }
        public String Description_TextColor { get; set; }
        public String WebView_Html { get; set; }
        public String Screen_1 { get; set; }
        public String Screen_2 { get; set; }
        public String Screen_3 { get; set; }
        public String Page_Link { get; set; }
        public String Footer_BackgroundColor { get; set; }
        public String Footer_Download_BackgroundColor { get; set; }
        public String Footer_Download_TextColor { get; set; }
    }
}
