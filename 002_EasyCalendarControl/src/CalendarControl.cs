/*
 * Draws a month calendar as a Monday-first grid of day cells inside a styled frame, with a header
 * that shows the month name between back and forward arrows. Setting Date, by code, binding or the
 * arrows, runs CreateDate, which fixes the first shown day and the month end, then
 * Calendar_Redraw, which rebuilds the cells through BindContent and records each drawn date's week
 * index and column. Calendar_Redraw_Marker then attaches items from Date_Marker_List to those
 * cells by a yyyy-MM-dd key. Cells render through bindings to per-week Calendar_Date_Week_Item
 * objects kept in CalendarControlModelMe, so changes go to those items rather than to views.
 * Nothing is drawn while Date holds its default DateTime.MinValue.
 */
using MideLor.helper;
using EasyCalendarControl.ic_viewmodel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace EasyCalendarControl
{
	/// <summary>
	/// Each bindable property except Date follows one pattern: the public setter stores the value
	/// and runs its side effect, and the static change callback assigns the new value back through
	/// that setter, so values from bindings or XAML reach the side effect too. The nested SetValue
	/// carries an equal value, which BindableObject does not report as a change, so the loop stops
	/// after one round.
	/// </summary>
	public class CalendarControl : ContentView, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by DTPropertyChanged after each Date change, once the grid and month label have
        /// been updated, so handlers see the redrawn state.
        /// </summary>
        public event EventHandler DateChanged;
        /// <summary>
        /// Raises DateChanged with empty arguments; it is virtual, so a subclass override that
        /// skips the base call stops the event.
        /// </summary>
        public virtual void MOn_Date_Changed()
        {
            DateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Created only in the constructor's header branch; DTPropertyChanged writes the month name
        /// into it on every Date change.
        /// </summary>
        Label Month_Name_Label;
        /// <summary>
        /// Holds the weekday header at row 0 and the week rows from row 1; Calendar_Redraw clears
        /// and refills it.
        /// </summary>
        Grid Content_Grid;
        private string Month_Name
        {
            get
            {
                
                // Month name for Date's month in the current culture; a culture that gives a blank
                // name falls back to the invariant culture's name.
                string Month_Name = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Date.Month);
                if (string.IsNullOrWhiteSpace(Month_Name))
                {
                    Month_Name = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(Date.Month);
                }
                return Month_Name;
            }
        }
        #region Date
        /// <summary>
        /// The default DateTime.MinValue is treated by CreateDate and Calendar_Redraw as no date,
        /// and both skip their work for it.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(
            "Date",
            typeof(DateTime),
            typeof(CalendarControl),
            DateTime.MinValue,
            BindingMode.TwoWay,
            null, DTPropertyChanged, null, null);

        public DateTime Date
        {
            get
            {
                return (DateTime)GetValue(DateProperty);
            }
            set
            {
                // SetValue raises DTPropertyChanged, which runs the redraw, the label update and
                // DateChanged once for each change.
                SetValue(DateProperty, value);
            }
        }


        /// <summary>
        /// A change made by code, a binding or XAML reaches the control through this callback, which
        /// runs the redraw side effects once for each change.
        /// </summary>
        private static void DTPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CalendarControl self = bindable as CalendarControl;
            if (self == null)
            {
                return;
            }
            if (newValue is DateTime)
            {
                // CreateDate runs first so the start day and month end are current before the grid
                // is rebuilt and before DateChanged handlers run.
                self.CreateDate();
                #region MonthChanged

                self.OnPropertyChanged(nameof(Date));
                // Month_Name reads the new Date, so the label follows month changes made by the
                // arrows or by code.
                self.Month_Name_Label.Text = self.Month_Name;
                self.MOn_Date_Changed();
                #endregion
            }
        }
        #endregion Date

        #region Date_Marker_List
        /// <summary>
        /// No default list; while Date_Marker_List is null or empty, Calendar_Redraw_Marker sets no
        /// markers.
        /// </summary>
        public static readonly BindableProperty Date_Marker_ListProperty = BindableProperty.Create(
            "Date_Marker_List",
            typeof(Calendar_Date_Marker_List),
            typeof(CalendarControl),
            null,
            BindingMode.TwoWay,
            null, DMLPropertyChanged, null, null);

        public Calendar_Date_Marker_List Date_Marker_List
        {
            get
            {
                return (Calendar_Date_Marker_List)GetValue(Date_Marker_ListProperty);
            }
            set
            {
                SetValue(Date_Marker_ListProperty, value);
                // Setting a new list from code runs Calendar_Redraw_Marker twice: once inside
                // SetValue, where the callback assigns the value back through this setter, and
                // once here.
                Calendar_Redraw_Marker();
            }
        }

        private static void DMLPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CalendarControl self = bindable as CalendarControl;
            if (self == null)
            {
                return;
            }
            // Only a non-null list passes this test, so a binding that sets null does not rerun
            // the markers, and the cells keep their markers until the next redraw or direct
            // assignment.
            if (newValue is Calendar_Date_Marker_List)
            {
                self.Date_Marker_List = (Calendar_Date_Marker_List)newValue;
            }
        }
        #endregion Date_Marker_List

        #region ShowMonthHeader
        /// <summary>
        /// Default true. The constructor reads it once when building the layout; afterwards the
        /// header grid's IsVisible is bound to it.
        /// </summary>
        public static BindableProperty ShowMonthHeaderProperty = BindableProperty.Create(
                "ShowMonthHeader",
                typeof(bool),
                typeof(CalendarControl),
                true,
                BindingMode.TwoWay,
                null, SHHPropertyChanged, null, null);
        public bool ShowMonthHeader
        {
            get
            {
                return (bool)GetValue(ShowMonthHeaderProperty);
            }
            set
            {
                SetValue(ShowMonthHeaderProperty, value);
                // Repeats the change notification that the IsVisible binding on Month_Grid listens
                // to.
                OnPropertyChanged(nameof(ShowMonthHeader));
            }
        }

        private static void SHHPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CalendarControl self = bindable as CalendarControl;
            if (self == null)
            {
                return;
            }
            if (newValue is bool)
            {
                self.ShowMonthHeader = (bool)newValue;
            }
        }
        #endregion

        #region MonthCanChange
        /// <summary>
        /// Default false, so the back and forward arrows start hidden through their IsVisible
        /// bindings.
        /// </summary>
        public static BindableProperty MonthCanChangeProperty = BindableProperty.Create(
                "MonthCanChange",
                typeof(bool),
                typeof(CalendarControl),
                false,
                BindingMode.TwoWay,
                null, MCCPropertyChanged, null, null);
        public bool MonthCanChange
        {
            get
            {
                return (bool)GetValue(MonthCanChangeProperty);
            }
            set
            {
                SetValue(MonthCanChangeProperty, value);
                OnPropertyChanged(nameof(MonthCanChange));
            }
        }

        private static void MCCPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CalendarControl self = bindable as CalendarControl;
            if (self == null)
            {
                return;
            }
            if (newValue is bool)
            {
                self.MonthCanChange = (bool)newValue;
            }
        }
        #endregion

        #region WithIcon
        /// <summary>
        /// When true, BindContent stacks an icon label under each day number; the setter redraws so
        /// existing cells are rebuilt with or without it.
        /// </summary>
        public static BindableProperty WithIconProperty = BindableProperty.Create(
                "WithIcon",
                typeof(bool),
                typeof(CalendarControl),
                false,
                BindingMode.TwoWay,
                null, WIPropertyChanged, null, null);
        public bool WithIcon
        {
            get
            {
                return (bool)GetValue(WithIconProperty);
            }
            set
            {
                SetValue(WithIconProperty, value);
                Calendar_Redraw();
            }
        }

        private static void WIPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CalendarControl self = bindable as CalendarControl;
            if (self == null)
            {
                return;
            }
            if (newValue is bool)
            {
                self.WithIcon = (bool)newValue;
            }
        }
        #endregion

        #region IsRange
        /// <summary>
        /// When true the grid shows consecutive dates from the Monday of Date's week for DrawLines
        /// weeks, crossing month ends; when false it shows only the days of Date's month.
        /// </summary>
        public static BindableProperty IsRangeProperty = BindableProperty.Create(
                "IsRange",
                typeof(bool),
                typeof(CalendarControl),
                false,
                BindingMode.TwoWay,
                null, IRPropertyChanged, null, null);
        public bool IsRange
        {
            get
            {
                return (bool)GetValue(IsRangeProperty);
            }
            set
            {
                SetValue(IsRangeProperty, value);
                // A plain redraw is not enough because the start day depends on IsRange: Date
                // itself in range mode, the 1st of the month otherwise.
                CreateDate();
            }
        }

        private static void IRPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CalendarControl self = bindable as CalendarControl;
            if (self == null)
            {
                return;
            }
            if (newValue is bool)
            {
                self.IsRange = (bool)newValue;
            }
        }
        #endregion IsRange

        #region DrawLines
        /// <summary>
        /// Number of week rows to draw. The default -1 means unset and is replaced by 7 on the
        /// first Calendar_Redraw; in month mode drawing also stops after the week that holds the
        /// month's last day.
        /// </summary>
        public static readonly BindableProperty DrawLinesProperty = BindableProperty.Create(
            "DrawLines",
            typeof(int),
            typeof(CalendarControl),
            -1,
            BindingMode.TwoWay,
            null, DLPropertyChanged, null, null);

        public int DrawLines
        {
            get
            {
                return (int)GetValue(DrawLinesProperty);
            }
            set
            {
                SetValue(DrawLinesProperty, value);
                // As with the other setters, a new value set from code redraws twice, once through
                // the change callback's nested assignment and once here.
                Calendar_Redraw();
            }
        }

        private static void DLPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CalendarControl self = bindable as CalendarControl;
            if (self == null)
            {
                return;
            }
            if (newValue is int)
            {
                self.DrawLines = (int)newValue;
            }
        }
        #endregion DrawLines

        /// <summary>
        /// Holds the week items the cells bind to and the lists that map each drawn date key to its
        /// week index and column.
        /// </summary>
        CalendarControlModel CalendarControlModelMe = new CalendarControlModel();

        /// <summary>
        /// These three are written by CreateDate and read by Calendar_Redraw. Any Date other than
        /// MinValue has passed through DTPropertyChanged, which calls CreateDate first, so they are
        /// set whenever Calendar_Redraw gets past its MinValue check.
        /// </summary>
        DateTime Start_Date_DateTime;
        DateTime endOfMonth;
        /// <summary>
        /// DayOfWeek value of the first shown date, with Sunday as 0 and Saturday as 6.
        /// </summary>
        int Calendar_Start_Day;
        public CalendarControl()
        {
            Console.WriteLine("CalendarControl start CalendarDate " + this.Date.ToString());

            // The frame style and the colors below are read from Application.Current.Resources by
            // key, so the app must define these keys before the control is created; the dictionary
            // indexer throws for a missing key.
            Frame MyFrame = new Frame { Style = (Style)Application.Current.Resources["Calender_Main"], IsClippedToBounds = true };


            Content_Grid = new Grid { BackgroundColor = Color.Transparent, Margin = 0, Padding = 0, ColumnSpacing = 0, RowSpacing = 0 };
            // Two fixed rows and seven equal star columns, one per weekday.
            Content_Grid.RowDefinitions = new RowDefinitionCollection
            {
                    new RowDefinition {Height=25 },
                    new RowDefinition {Height=60 }
            };
            Content_Grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                 new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) },
                 new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) },
                 new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) },
                 new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) },
                 new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) },
                 new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) },
                 new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) }
            };
            // Construction sees ShowMonthHeader at its default of true, so this branch builds the
            // header; hiding it later goes through the IsVisible binding on Month_Grid.
            if (ShowMonthHeader)
            {
                Console.WriteLine("CalendarControl start CalendarDate " + this.Date.ToString() + " show month header " + MonthCanChange.ToString());
                StackLayout MyStackLayout = new StackLayout();
                Grid Month_Grid = new Grid { BackgroundColor = Color.Transparent, Margin = 0, Padding = 0, ColumnSpacing = 0, RowSpacing = 0 };
                Month_Grid.SetBinding(VisualElement.IsVisibleProperty, "ShowMonthHeader");

                // Fixed 50-unit arrow columns at each end; the middle column keeps the default
                // star width and takes the remaining space for the month name.
                Month_Grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(50,GridUnitType.Absolute) },
                    new ColumnDefinition{ },
                    new ColumnDefinition { Width = new GridLength(50,GridUnitType.Absolute) }
                };
                #region Minus
                IconLabel Month_Minus_Label = new IconLabel { Text = "fas-backward", TextColor = (Color)Application.Current.Resources["Calender_Day_Text_Default_TextColor"], FontSize = 18, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
                Month_Minus_Label.SetBinding(VisualElement.IsVisibleProperty, "MonthCanChange");
                TapGestureRecognizer Month_Minus_TapGestureRecognizer = new TapGestureRecognizer();
                Month_Minus_TapGestureRecognizer.Tapped += (s, e) =>
                {
                    // AddMonths keeps the day when the target month has it and otherwise uses that
                    // month's last day, so stepping back from the 31st lands on the 30th or
                    // earlier. Assigning Date runs the full redraw through DTPropertyChanged.
                    Date = Date.AddMonths(-1);
                };
                Month_Minus_Label.GestureRecognizers.Add(Month_Minus_TapGestureRecognizer);
                Month_Grid.Children.Add(Month_Minus_Label, 0, 0);
                #endregion
                Month_Name_Label = new Label { Text = Month_Name, TextColor = (Color)Application.Current.Resources["Calender_Day_Text_Default_TextColor"], FontSize = 18, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.NoWrap };
                Month_Grid.Children.Add(Month_Name_Label, 1, 0);
                #region Plus
                IconLabel Month_Plus_Label = new IconLabel { Text = "fas-forward", TextColor = (Color)Application.Current.Resources["Calender_Day_Text_Default_TextColor"], FontSize = 18, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
                Month_Plus_Label.SetBinding(VisualElement.IsVisibleProperty, "MonthCanChange");
                TapGestureRecognizer Month_Plus_TapGestureRecognizer = new TapGestureRecognizer();
                Month_Plus_TapGestureRecognizer.Tapped += (s, e) =>
                {
                    // Same path as the back arrow, one month forward.
                    Date = Date.AddMonths(1);
                };
                Month_Plus_Label.GestureRecognizers.Add(Month_Plus_TapGestureRecognizer);
                Month_Grid.Children.Add(Month_Plus_Label, 2, 0);
                #endregion

                // The IsVisible bindings to ShowMonthHeader and MonthCanChange resolve against
                // this control through this context, which the arrow and name labels inherit.
                Month_Grid.BindingContext = this;
                MyStackLayout.Children.Add(Month_Grid);

                // With the header, the day cells go into this new grid placed below it in the
                // stack; the grid built above with its definitions is shown only in the else
                // branch.
                Content_Grid = new Grid { BackgroundColor = Color.Transparent, Margin = 0, Padding = 0, ColumnSpacing = 0, RowSpacing = 0 };
                MyStackLayout.Children.Add(Content_Grid);

                MyFrame.Content = MyStackLayout;
            }
            else
            {
                MyFrame.Content = Content_Grid;
            }
            Content = MyFrame;

            // Date is still MinValue here, so this call draws nothing; the first cells appear when
            // a Date is assigned.
            Calendar_Redraw();
        }

        private void CreateDate()
        {
            Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " CreateDate");
            if (Date > DateTime.MinValue)
            {
                if (IsRange)
                {
                    Start_Date_DateTime = Date;
                }
                else
                {
                    Start_Date_DateTime = new System.DateTime(Date.Year, Date.Month, 1);
                }
                // Last day of Date's month; in month mode Calendar_Redraw uses it to blank cells
                // after month end and to stop adding weeks, and in range mode it only appears in a
                // log line.
                endOfMonth = new DateTime(Date.Year, Date.Month, DateTime.DaysInMonth(Date.Year, Date.Month));

                Calendar_Start_Day = (int)Start_Date_DateTime.DayOfWeek;

                Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " CreateDate startOfMonth DayOfWeek " + Calendar_Start_Day);
                Calendar_Redraw();
            }
        }


        private void Calendar_Redraw()
        {
            if (Date > DateTime.MinValue)
            {
                // Every cell view is recreated on each redraw.
                Content_Grid.Children.Clear();

                Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw");

                string[] wDayNames = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
                // If the current culture gives a blank Sunday name, the invariant names are used
                // for the whole row.
                if (string.IsNullOrWhiteSpace(wDayNames[0]))
                {
                    wDayNames = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedDayNames;

                }
                // AbbreviatedDayNames puts Sunday at index 0, so fields 1 to 6 take indexes 1 to 6
                // and field 7 takes index 0, giving a Monday-first week.
                Calendar_Date_Week_Item CalendarDate_Week_Item_Header = new Calendar_Date_Week_Item(true)
                {
                    #region Content_Field_Text
                    Week_Field_1_Text = wDayNames[1],
                    Week_Field_2_Text = wDayNames[2],
                    Week_Field_3_Text = wDayNames[3],
                    Week_Field_4_Text = wDayNames[4],
                    Week_Field_5_Text = wDayNames[5],
                    Week_Field_6_Text = wDayNames[6],
                    Week_Field_7_Text = wDayNames[0],
                    #endregion
                };
                // Row 0 is the weekday header; all seven header cells bind to this one item, each
                // to its own field number.
                BindContent(CalendarDate_Week_Item_Header, 0, 0);
                BindContent(CalendarDate_Week_Item_Header, 1, 0);
                BindContent(CalendarDate_Week_Item_Header, 2, 0);
                BindContent(CalendarDate_Week_Item_Header, 3, 0);
                BindContent(CalendarDate_Week_Item_Header, 4, 0);
                BindContent(CalendarDate_Week_Item_Header, 5, 0);
                BindContent(CalendarDate_Week_Item_Header, 6, 0);
                CalendarControlModelMe.Calendar_Week_List_OC.Add(CalendarDate_Week_Item_Header);

                // A fresh list drops the positions marked in the previous draw, whose week items
                // are replaced below, so the marker clearing pass has nothing to visit after a
                // full redraw.
                CalendarControlModelMe.Marked_Day_Position_Dictonary = new List<Date_Position>();
                // Maps DayOfWeek to a Monday-first column: Monday 1 gives 0, Saturday 6 gives 5,
                // and Sunday 0 reaches the else and gets 6.
                int Calendar_Start_Day_Position = 0;
                if (Calendar_Start_Day == 1)
                {
                    Calendar_Start_Day_Position = 0;
                }
                else if (Calendar_Start_Day == 2)
                {
                    Calendar_Start_Day_Position = 1;
                }
                else if (Calendar_Start_Day == 3)
                {
                    Calendar_Start_Day_Position = 2;
                }
                else if (Calendar_Start_Day == 4)
                {
                    Calendar_Start_Day_Position = 3;
                }
                else if (Calendar_Start_Day == 5)
                {
                    Calendar_Start_Day_Position = 4;
                }
                else if (Calendar_Start_Day == 6)
                {
                    Calendar_Start_Day_Position = 5;
                }
                else
                {
                    Calendar_Start_Day_Position = 6;
                }
                // Becomes non-empty once the month's last day has been placed; only its emptiness
                // is tested.
                string Remove_Last_Line = "";
                // dayOfMonth is 1 in the start date's column and counts up across the rows.
                // Example: a month starting on Wednesday gives position 2 and dayOfMonth -1, so
                // the first row holds -1, 0, 1 up to 5 and day 1 falls in the Wednesday column.
                int dayOfMonth = 1 - Calendar_Start_Day_Position;
                Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw dayOfMonth " + dayOfMonth.ToString() + " endOfMonth " + endOfMonth.ToString());
                // Emptying the list, including the header item just added, makes week items
                // indexed from 0 in the order rows are drawn; Day_Position_Dictonary is rebuilt in
                // step with it.
                CalendarControlModelMe.Calendar_Week_List_OC.Clear();
                CalendarControlModelMe.Day_Position_Dictonary.Clear();
                if (DrawLines == -1)
                {
                    // Assigning through the property re-enters Calendar_Redraw, through the setter
                    // and change callback, which draws the full grid. Later passes see 7 and skip
                    // this branch, and this pass ends here.
                    DrawLines = 7;
                    return;
                }
                // Week_While is both the loop count and the grid row, because row 0 holds the
                // header.
                for (int Week_While = 1; Week_While <= DrawLines; Week_While++)
                {
                    Calendar_Date_Week_Item CalendarDate_Week_Item = new Calendar_Date_Week_Item(false);
                    List<string> Week_While_List = new List<string>();
                    for (int Week_Day_While = 0; Week_Day_While <= 6; Week_Day_While++)
                    {
                        Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw while Week_Day_While " + Week_Day_While.ToString() + " Week_While " + Week_While.ToString() + " dayOfMonth " + dayOfMonth.ToString());

                        // In range mode every cell is a day; in month mode only dayOfMonth values
                        // from 1 to the month's last day are, and the other cells get empty text.
                        bool IsDay = IsRange;
                        if (!IsRange && dayOfMonth > 0 && dayOfMonth <= endOfMonth.Day)
                        {
                            IsDay = true;
                        }
                        if (IsDay)
                        {
                            Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw while is day Week_Day_While " + Week_Day_While.ToString());
                            // dayOfMonth - 1 is the offset from the start date, negative for cells
                            // before it. Range example: Date on a Thursday gives position 3 and
                            // dayOfMonth -2, so the first cell is Start_Date_DateTime.AddDays(-3),
                            // the Monday of that week.
                            DateTime Date_Local = Start_Date_DateTime.AddDays(dayOfMonth - 1);
                            Week_While_List.Add(Date_Local.Day.ToString());

                            // Invariant yyyy-MM-dd key, so the lookup in Date_Marker_List does not
                            // depend on the current culture's format.
                            string Date_Key = Date_Local.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                            // The week index is the list's Count before this week item is added,
                            // which equals the index it gets at the end of this week; the column
                            // is the index just added to Week_While_List.
                            CalendarControlModelMe.Day_Position_Dictonary.Add(new Date_Position(Date_Key, CalendarControlModelMe.Calendar_Week_List_OC.Count, Week_While_List.Count - 1));
                        }
                        else
                        {
                            Week_While_List.Add("");
                        }
                        BindContent(CalendarDate_Week_Item, Week_Day_While, Week_While);
                        // In month mode this fires on the cell holding the last day; later cells
                        // of that week still get blanks, and the outer loop ends after this week.
                        // Example: 31 days starting Wednesday runs -1..5, 6..12, 13..19, 20..26,
                        // 27..33, so five rows are drawn even with DrawLines at 7.
                        if (dayOfMonth >= endOfMonth.Day && !IsRange)
                        {
                            Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw while Remove_Last_Line to true " + dayOfMonth.ToString());
                            Remove_Last_Line = "test";
                        }
                        dayOfMonth = dayOfMonth + 1;
                    }
                    #region Content_Field
                    // Text is set after all seven cells are bound; the cells read it through their
                    // bindings to this item.
                    CalendarDate_Week_Item.Week_Field_1_Text = Week_While_List[0];
                    CalendarDate_Week_Item.Week_Field_2_Text = Week_While_List[1];
                    CalendarDate_Week_Item.Week_Field_3_Text = Week_While_List[2];
                    CalendarDate_Week_Item.Week_Field_4_Text = Week_While_List[3];
                    CalendarDate_Week_Item.Week_Field_5_Text = Week_While_List[4];
                    CalendarDate_Week_Item.Week_Field_6_Text = Week_While_List[5];
                    CalendarDate_Week_Item.Week_Field_7_Text = Week_While_List[6];
                    #endregion Content_Field
                    CalendarControlModelMe.Calendar_Week_List_OC.Add(CalendarDate_Week_Item);
                    if (Remove_Last_Line != "")
                    {
                        // Pushing the counter past DrawLines ends the loop after this week has
                        // been added to the list.
                        Week_While = DrawLines + 1;
                    }
                }
                // Markers are applied last, once Day_Position_Dictonary and Calendar_Week_List_OC
                // describe the new grid.
                Calendar_Redraw_Marker();
            }
        }

        /// <summary>
        /// Builds one cell for column From_Left and grid row From_Top. Every visual value is bound
        /// by name to the item property for field number From_Left + 1, so column 0 binds
        /// Week_Field_1_Text, Week_Field_1_TextColor and so on, and the cell itself holds no
        /// values.
        /// </summary>
        internal void BindContent(Calendar_Date_Week_Item CalendarDate_Week_Item_In, int From_Left, int From_Top)
        {
            Frame Week_Frame = new Frame();
            Week_Frame.SetBinding(VisualElement.StyleProperty, "Week_Frame_Style");
            Week_Frame.SetBinding(VisualElement.BackgroundColorProperty, "Week_Field_" + (From_Left + 1).ToString() + "_BackgroundColor");

            Label Week_Label = new Label();
            Week_Label.FontSize = Renderers.EasyCalendarControl.FontSize;
            Week_Label.SetBinding(Label.StyleProperty, "Week_Label_Style");
            Week_Label.SetBinding(Label.TextColorProperty, "Week_Field_" + (From_Left + 1).ToString() + "_TextColor");
            Week_Label.SetBinding(Label.TextProperty, "Week_Field_" + (From_Left + 1).ToString() + "_Text");

            // WithIcon is read at build time, so changing it needs the redraw its setter runs.
            if (WithIcon)
            {
                StackLayout MyStackLayout = new StackLayout();
                IconLabel Icon1_Label = new IconLabel { Style = (Style)Application.Current.Resources["Calender_Day_Icon"] };
                #region Content_Field_Marker
                Icon1_Label.SetBinding(Label.TextProperty, "Week_Field_" + (From_Left + 1).ToString() + "_Icon");
                Icon1_Label.SetBinding(Label.TextColorProperty, "Week_Field_" + (From_Left + 1).ToString() + "_TextColor");
                #endregion Content_Field_Marker
                MyStackLayout.Children.Add(Week_Label);
                MyStackLayout.Children.Add(Icon1_Label);
                Week_Frame.Content = MyStackLayout;
            }
            else
            {
                Week_Frame.Content = Week_Label;
            }
            // Set on the frame, so the label and icon inside inherit the same item as their
            // binding source.
            Week_Frame.BindingContext = CalendarDate_Week_Item_In;
            Content_Grid.Children.Add(Week_Frame, From_Left, From_Top);
        }

        /// <summary>
        /// Works in two passes over Calendar_Week_List_OC: first it sets to null the marker of
        /// every cell listed in Marked_Day_Position_Dictonary, then it looks up each drawn date key
        /// in Date_Marker_List and puts any found marker on that date's cell, recording the
        /// position in the marked list.
        /// </summary>
        private void Calendar_Redraw_Marker()
        {
            Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw_Marker start Calendar_Week_List_OC " + CalendarControlModelMe.Calendar_Week_List_OC.Count);
            // IsChanged only decides whether the two log lines below are written.
            bool IsChanged = false;
            if (CalendarControlModelMe.Marked_Day_Position_Dictonary.Count > 0)
            {
                IsChanged = true;
                foreach (Date_Position Date_Position_Item in CalendarControlModelMe.Marked_Day_Position_Dictonary)
                {
                    Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw_Marker remove line " + Date_Position_Item.Calendar_Viewmodel_Position + " Position " + Date_Position_Item.Calendar_Day_Position);
                    // Calendar_Day_Position is the column 0 to 6 and selects which
                    // Week_Field_N_Marker to use; Calendar_Viewmodel_Position is the week item's
                    // index.
                    if (Date_Position_Item.Calendar_Day_Position == 0)
                    {
                        CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_1_Marker = null;
                    }
                    else
                    if (Date_Position_Item.Calendar_Day_Position == 1)
                    {
                        CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_2_Marker = null;
                    }
                    else
                    if (Date_Position_Item.Calendar_Day_Position == 2)
                    {
                        CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_3_Marker = null;
                    }
                    else
                    if (Date_Position_Item.Calendar_Day_Position == 3)
                    {
                        CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_4_Marker = null;
                    }
                    else
                    if (Date_Position_Item.Calendar_Day_Position == 4)
                    {
                        CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_5_Marker = null;
                    }
                    else
                    if (Date_Position_Item.Calendar_Day_Position == 5)
                    {
                        CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_6_Marker = null;
                    }
                    else
                    if (Date_Position_Item.Calendar_Day_Position == 6)
                    {
                        CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_7_Marker = null;
                    }
                }
            }
            if (CalendarControlModelMe.Day_Position_Dictonary.Count > 0)
            {
                foreach (Date_Position Date_Position_Item in CalendarControlModelMe.Day_Position_Dictonary)
                {
                    // A null or empty marker list skips every lookup, so this pass sets no marker.
                    if (Date_Marker_List != null && Date_Marker_List.Count > 0)
                    {
                        // GetByDate receives the yyyy-MM-dd key built in Calendar_Redraw; a null
                        // result leaves the cell without a marker.
                        Calendar_Date_Marker_Item Calendar_Date_Marker_Item_Out = Date_Marker_List.GetByDate(Date_Position_Item.Calendar_Date_US);
                        if (Calendar_Date_Marker_Item_Out != null)
                        {
                            IsChanged = true;
                            Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw_Marker Mark_Days_Dictonary contains " + Date_Position_Item.Calendar_Date_US);
                            if (Date_Position_Item.Calendar_Day_Position == 0)
                            {
                                CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_1_Marker = Calendar_Date_Marker_Item_Out;
                            }
                            else
                            if (Date_Position_Item.Calendar_Day_Position == 1)
                            {
                                CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_2_Marker = Calendar_Date_Marker_Item_Out;
                            }
                            else
                            if (Date_Position_Item.Calendar_Day_Position == 2)
                            {
                                CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_3_Marker = Calendar_Date_Marker_Item_Out;
                            }
                            else
                            if (Date_Position_Item.Calendar_Day_Position == 3)
                            {
                                CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_4_Marker = Calendar_Date_Marker_Item_Out;
                            }
                            else
                            if (Date_Position_Item.Calendar_Day_Position == 4)
                            {
                                CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_5_Marker = Calendar_Date_Marker_Item_Out;
                            }
                            else
                            if (Date_Position_Item.Calendar_Day_Position == 5)
                            {
                                CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_6_Marker = Calendar_Date_Marker_Item_Out;
                            }
                            else
                            if (Date_Position_Item.Calendar_Day_Position == 6)
                            {
                                CalendarControlModelMe.Calendar_Week_List_OC[Date_Position_Item.Calendar_Viewmodel_Position].Week_Field_7_Marker = Calendar_Date_Marker_Item_Out;
                            }
                            // Recorded so that a later call can clear this cell's marker before
                            // applying a new list.
                            CalendarControlModelMe.Marked_Day_Position_Dictonary.Add(Date_Position_Item);
                        }
                    }
                }
                if (IsChanged)
                {
                    Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw_Marker clear ItemsSource");
                    Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw_Marker clear ItemsSource finish");

                }
                Console.WriteLine("CalendarControl CalendarDate " + (Date).ToString() + " Calendar_Redraw_Marker finish");
            }
        }

        /// <summary>
        /// Static, so one dictionary is shared by every CalendarControl instance.
        /// </summary>
        private static readonly Dictionary<ListView, Dictionary<VisualElement, int>> _listViewHeightDictionary = new Dictionary<ListView, Dictionary<VisualElement, int>>();
    }
}
