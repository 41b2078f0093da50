// Example of the calendar control: a month grid of this month with the month header and its arrows,
// two marked days (one with an icon), in a small app that provides the styles and colours the
// control reads from Application.Current.Resources. The device shows it with: --example calendar
using System;
using MideLor.helper;
using Xamarin.Forms;

namespace EasyCalendarControl.Example
{
    /// <summary>The host app of the example: the control's resource keys, and the example page.</summary>
    public class CalendarExampleApp : Application
    {
        public CalendarExampleApp()
        {
            // Each of the title_background, title_text and day_text colours goes both into its own
            // colour key and into the matching style setter below, so changing one of them here
            // changes both. day_background goes only into its colour key.
            Color title_background = Color.FromHex("#9ED034");
            Color title_text = Color.FromHex("#454545");
            Color day_background = Color.White;
            Color day_text = Color.Black;

            // Resources is filled before MainPage is assigned, so every key exists when
            // CalendarExamplePage builds its control. The key strings must match the names the
            // control looks up, spelling included.
            Resources = new ResourceDictionary
            {
                { "Calender_Day_Title_Default_BackgroundColor", title_background },
                { "Calender_Day_Text_Title_Default_TextColor", title_text },
                { "Calender_Day_Default_BackgroundColor", day_background },
                { "Calender_Day_Text_Default_TextColor", day_text },
                { "Calender_Main", Style_Of<Frame>(
                    (Frame.MarginProperty, new Thickness(5)),
                    (Frame.PaddingProperty, new Thickness(0)),
                    (Frame.HasShadowProperty, false),
                    (Frame.CornerRadiusProperty, 5f),
                    (Frame.IsClippedToBoundsProperty, true)) },
                { "Calender_Day_Title", Style_Of<Frame>(
                    (Frame.CornerRadiusProperty, 3f),
                    (Frame.MarginProperty, new Thickness(1)),
                    (Frame.PaddingProperty, new Thickness(3)),
                    (Frame.HasShadowProperty, false),
                    (VisualElement.BackgroundColorProperty, title_background)) },
                { "Calender_Day", Style_Of<Frame>(
                    (Frame.CornerRadiusProperty, 3f),
                    (Frame.MarginProperty, new Thickness(1)),
                    (Frame.PaddingProperty, new Thickness(3)),
                    (Frame.HasShadowProperty, false)) },
                { "Calender_Day_Title_Text", Style_Of<Label>(
                    (Label.FontAttributesProperty, FontAttributes.Bold),
                    (Label.TextColorProperty, title_text),
                    (Label.HorizontalTextAlignmentProperty, TextAlignment.Center),
                    (Label.VerticalTextAlignmentProperty, TextAlignment.Center),
                    (Label.LineBreakModeProperty, LineBreakMode.NoWrap)) },
                { "Calender_Day_Text", Style_Of<Label>(
                    (Label.FontAttributesProperty, FontAttributes.Bold),
                    (Label.TextColorProperty, day_text),
                    (Label.HorizontalTextAlignmentProperty, TextAlignment.Center),
                    (Label.VerticalTextAlignmentProperty, TextAlignment.Center),
                    (Label.LineBreakModeProperty, LineBreakMode.NoWrap)) },
                { "Calender_Day_Icon", Style_Of<IconLabel>(
                    (Label.FontSizeProperty, 12d),
                    (Label.HorizontalTextAlignmentProperty, TextAlignment.Center)) },
            };

            // Assigned last, after the dictionary, so the page's constructor runs with the styles
            // and colours already in place.
            MainPage = new CalendarExamplePage();
        }

        /// <summary>
        /// Builds a Style for type T with one Setter per (property, value) pair, in the given
        /// order. With no pairs, the style has no setters. Values are stored as passed, which is
        /// why the callers write 5f and 12d to match the float CornerRadius and the double
        /// FontSize.
        /// </summary>
        static Style Style_Of<T>(params (BindableProperty Property, object Value)[] setters)
        {
            Style style = new Style(typeof(T));
            // Each tuple is split into its property and value. A later pair for the same property
            // is still added as its own setter.
            foreach ((BindableProperty property, object value) in setters)
            {
                style.Setters.Add(new Setter { Property = property, Value = value });
            }
            return style;
        }
    }

    /// <summary>
    /// The calendar of this month with two markers, the 10th in red and the 20th in blue with a bell.
    /// The markers hold dates of one month, so the page sets them again for each month shown.
    /// </summary>
    public class CalendarExamplePage : ContentPage
    {
        /// <summary>
        /// Kept in a field so Set_Markers can read the shown month from Date and replace the marker
        /// list.
        /// </summary>
        readonly CalendarControl calendar;

        public CalendarExamplePage()
        {
            Title = "EasyCalendarControl";
            // Date = DateTime.Today opens the grid on this month. MonthCanChange together with
            // ShowMonthHeader gives the arrows that move to other months.
            calendar = new CalendarControl
            {
                ShowMonthHeader = true,
                MonthCanChange = true,
                WithIcon = true,
                Date = DateTime.Today
            };
            // Each DateChanged rebuilds the markers for the newly shown month. After an arrow
            // moves from March to April, the markers become April 10 and April 20.
            calendar.DateChanged += (sender, e) => Set_Markers();
            // The handler was attached after Date was set in the initializer, so this call marks
            // the first month by hand.
            Set_Markers();

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10),
                    Children =
                    {
                        new Label { Text = "Month grid with header arrows and two markers:", FontAttributes = FontAttributes.Bold },
                        calendar,
                        new Label { Text = "the 10th: red marker" },
                        new Label { Text = "the 20th: blue marker with a bell icon" }
                    }
                }
            };
        }

        /// <summary>
        /// Days 10 and 20 exist in every month, so the DateTime constructor cannot fail for any
        /// shown Year and Month.
        /// </summary>
        void Set_Markers()
        {
            DateTime month = calendar.Date;
            // A fresh list is built on each call, so markers from the previous month never carry
            // over.
            Calendar_Date_Marker_List markers = new Calendar_Date_Marker_List();
            markers.Add(new Calendar_Date_Marker_Item { Date = new DateTime(month.Year, month.Month, 10), BackgroundColor = Color.FromHex("#E53935") });
            markers.Add(new Calendar_Date_Marker_Item { Date = new DateTime(month.Year, month.Month, 20), BackgroundColor = Color.FromHex("#1E88E5"), Icon = "fas-bell" });
            // The list is assigned only after both items are added, so the control receives it
            // complete.
            calendar.Date_Marker_List = markers;
        }
    }
}
