using System;
using System.Globalization;
using Xamarin.Forms;

namespace EasyCalendarControl
{
    /// <summary>
    /// Calendar items on Calendar
    /// </summary>
    public class Calendar_Date_Marker_Item
    {
        /// <summary>
        /// When creating a new Calendar_Date_Marker_Item, this must be set.
        /// </summary>
        private DateTime date; public DateTime Date { get => date; set { date = value; Date_US = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); } }
        /// <summary>
        /// Internal Date. Should not be set from outside the library
        /// </summary>
        internal String Date_US { get; private set; }
        /// <summary>
        /// Background color of the control on calendar
        /// </summary>
        public Color BackgroundColor { get; set; }
        /// <summary>
        /// Control used when the Icon is not used
        /// </summary>
        public View Content { get; set; }
        /// <summary>
        /// When using default render, uses an unicode character to display the icon.
        /// </summary>
        public String Icon { get; set; }
        /// <summary>
        /// Text color of the icon, when use in Platform Font Icon
        /// </summary>
        public Color TextColor { get; set; } = Color.White;

        /// <summary>
        /// Creates a Calendar_Date_Marker_Item
        /// </summary>
        public Calendar_Date_Marker_Item() { }
    }
}
