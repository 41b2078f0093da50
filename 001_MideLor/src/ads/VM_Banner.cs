/*
 * Banner ad payload whose appearance values (colors, image, text, button), optional HTML and click
 * target are all plain strings.
 */
using System;

namespace MideLor.ads
{
    public class VM_Banner
    {
        public String Hash { get; set; }
        public String Type { get; set; }
        public String Image_Url { get; set; }
        public String Full_BackgroundColor { get; set; }
        public String Full_BorderColor { get; set; }
        public String Text { get; set; }
        public String TextColor { get; set; }
        public String ButtonColor { get; set; }
        public String Button_Text { get; set; }
        public String Button_TextColor { get; set; }
        public String WebView_Html { get; set; }
        public String Click_Url { get; set; }
        /// <summary>
        /// Set to CoreClock's current UTC time when an instance is created, so it reads as fresh
        /// unless a value is assigned.
        /// </summary>
        public DateTime Last_DateTime { get; set; } = CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC);
    }
}
