/*
 * Holds the display state of one seven-cell calendar row for data binding. Each cell has a text,
 * an icon string, a background color and a text color, and each change is announced through
 * INotifyPropertyChanged. A flag passed to the constructor makes the row either a title row or a
 * day row, and that flag decides which styles and default colors are read from the application
 * resource dictionary. The constructor stores the flag and then paints all seven cells with those
 * default colors. After that, callers fill the texts directly and assign one marker object per
 * cell; the marker's colors and icon are copied into the cell, or the cell is reset to the
 * defaults when the marker is null.
 */
using System;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace EasyCalendarControl.ic_viewmodel
{
    /// <summary>
    /// The seven cells are numbered 1 to 7, and each has its own identical group of backing fields
    /// and properties. A change to how one cell behaves has to be repeated in the other six regions
    /// to keep the row consistent.
    /// </summary>
    class Calendar_Date_Week_Item : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only when a setter actually changes a value. It stays null until something
        /// subscribes, so notifications raised during construction reach no one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter calls this with its property's public name, taken with nameof, so listeners
        /// refresh just that one cell attribute. Because it is public, outside code can also force
        /// a refresh by passing a property name.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            // Logs each request to the console, including those raised during construction before
            // any handler is attached.
            Console.WriteLine("Calendar_Date_Week_Item OnPropertyChanged " + propertyName);
            // The null test skips the invocation when no handler is attached, as happens during
            // the constructor's Draw_All call.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Text and icon start empty, and Draw_All never touches them, so a new row shows blank
        /// cells until texts are assigned. The White and Black colors last only until the
        /// constructor's Draw_All call overwrites them with the resource colors.
        /// </summary>
        private string week_Field_1_Text = "";
        private string week_Field_1_Icon = "";
        private Color week_Field_1_BackgroundColor = Color.White;
        private Color week_Field_1_TextColor = Color.Black;

        /// <summary>
        /// Cells 2 to 7 repeat cell 1's four fields with the same starting values, and the same
        /// constructor step replaces their colors.
        /// </summary>
        private string week_Field_2_Text = "";
        private string week_Field_2_Icon = "";
        private Color week_Field_2_BackgroundColor = Color.White;
        private Color week_Field_2_TextColor = Color.Black;

        private string week_Field_3_Text = "";
        private string week_Field_3_Icon = "";
        private Color week_Field_3_BackgroundColor = Color.White;
        private Color week_Field_3_TextColor = Color.Black;

        private string week_Field_4_Text = "";
        private string week_Field_4_Icon = "";
        private Color week_Field_4_BackgroundColor = Color.White;
        private Color week_Field_4_TextColor = Color.Black;

        private string week_Field_5_Text = "";
        private string week_Field_5_Icon = "";
        private Color week_Field_5_BackgroundColor = Color.White;
        private Color week_Field_5_TextColor = Color.Black;

        private string week_Field_6_Text = "";
        private string week_Field_6_Icon = "";
        private Color week_Field_6_BackgroundColor = Color.White;
        private Color week_Field_6_TextColor = Color.Black;

        private string week_Field_7_Text = "";
        private string week_Field_7_Icon = "";
        private Color week_Field_7_BackgroundColor = Color.White;
        private Color week_Field_7_TextColor = Color.Black;

        /// <summary>
        /// The flag must be stored before Draw_All runs, because Draw_All reads it to choose
        /// between title and day colors. If the two lines were swapped, every row would get day
        /// colors, since a bool property starts as false.
        /// </summary>
        public Calendar_Date_Week_Item(bool Week_Is_Title_In)
        {
            Week_Is_Title = Week_Is_Title_In;
            // Requires Application.Current and its resource dictionary to be ready before any row
            // is built; otherwise the color lookups fail and the row is never constructed.
            Draw_All();
        }

        /// <summary>
        /// Private and without change notification. Only the constructor assigns it, so the styles
        /// and default colors of a row stay fixed for its whole lifetime.
        /// </summary>
        bool Week_Is_Title { get; set; }

        /// <summary>
        /// Looked up in the application resources on every read rather than cached, so it returns
        /// whatever style the dictionary holds at that moment. No notification is raised for it,
        /// because the flag it depends on never changes after construction.
        /// </summary>
        public Style Week_Frame_Style
        {
            get
            {
                // Title rows use the Calender_Day_Title key and day rows use Calender_Day. The
                // keys must match the resource names exactly as spelled here, and the cast needs
                // the stored value to be a Style.
                if (Week_Is_Title)
                {
                    return (Style)(Application.Current.Resources["Calender_Day_Title"]);
                }
                else
                {
                    return (Style)(Application.Current.Resources["Calender_Day"]);
                }
            }
        }

        /// <summary>
        /// Works like Week_Frame_Style, but for the label inside each cell; it chooses between the
        /// title text style and the day text style by the same flag.
        /// </summary>
        public Style Week_Label_Style
        {
            get
            {
                if (Week_Is_Title)
                {
                    return (Style)(Application.Current.Resources["Calender_Day_Title_Text"]);
                }
                else
                {
                    return (Style)(Application.Current.Resources["Calender_Day_Text"]);
                }
            }
        }







        #region "Week_Field_1"

        /// <summary>
        /// Cell 1's displayed text. Assigning an equal string raises nothing, because string !=
        /// compares contents: setting "5" twice fires one notification, not two.
        /// </summary>
        public string Week_Field_1_Text
        {

            get
            {
                return week_Field_1_Text;
            }

            set
            {
                if (week_Field_1_Text != value)
                {
                    week_Field_1_Text = value;
                    OnPropertyChanged(nameof(Week_Field_1_Text));
                }
            }
        }

        /// <summary>
        /// The icon is a plain string passed through unchanged. The marker setter below never
        /// leaves it null and writes an empty string when the marker has no icon.
        /// </summary>
        public string Week_Field_1_Icon
        {

            get
            {
                return week_Field_1_Icon;
            }

            set
            {
                if (week_Field_1_Icon != value)
                {
                    week_Field_1_Icon = value;
                    OnPropertyChanged(nameof(Week_Field_1_Icon));
                }
            }
        }

        /// <summary>
        /// Color is compared by value, so assigning an equal color raises no notification. For
        /// example, a second Draw_All call with unchanged resources stays silent for this cell.
        /// </summary>
        public Color Week_Field_1_BackgroundColor
        {

            get
            {
                return week_Field_1_BackgroundColor;
            }

            set
            {
                if (week_Field_1_BackgroundColor != value)
                {
                    week_Field_1_BackgroundColor = value;
                    OnPropertyChanged(nameof(Week_Field_1_BackgroundColor));
                }
            }
        }

        /// <summary>
        /// Cell 1's text color. Draw_All, the marker setter or a direct assignment can set it, and
        /// each real change raises its own notification.
        /// </summary>
        public Color Week_Field_1_TextColor
        {

            get
            {
                return week_Field_1_TextColor;
            }

            set
            {
                if (week_Field_1_TextColor != value)
                {
                    week_Field_1_TextColor = value;
                    OnPropertyChanged(nameof(Week_Field_1_TextColor));
                }
            }
        }

        /// <summary>
        /// Write-only: there is no getter, and the marker object itself is not kept. Assigning a
        /// marker copies its colors and icon into the cell 1 properties through their setters, so
        /// each changed attribute raises its own notification. The cell text is never touched here.
        /// </summary>
        public Calendar_Date_Marker_Item Week_Field_1_Marker
        {
            set
            {
                // A non-null marker supplies the colors. Null means the cell has no marker and
                // should return to the row's default look.
                if (value != null)
                {
                    // Logs whatever the marker type's ToString returns.
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_1_Marker to " + value.ToString());
                    Week_Field_1_BackgroundColor = value.BackgroundColor;
                    Week_Field_1_TextColor = value.TextColor;
                    // The icon is cleared first and then set. Example: if the current icon is "a"
                    // and the marker's icon is "b", Week_Field_1_Icon goes from "a" to "" to "b"
                    // and raises two notifications. If the marker's icon is null or "", the icon
                    // ends as "", with one notification only if it was not already empty.
                    Week_Field_1_Icon = "";
                    // This null check keeps a marker from ever putting null into the icon
                    // property, so listeners always read a string.
                    if(value.Icon != null)
                    {
                        Week_Field_1_Icon = value.Icon;
                    }
                    else
                    {
                        Week_Field_1_Icon = "";
                    }
                }
                else
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_1_Marker to null");
                    // Uses the same title or day resource keys as Draw_All. Clearing a marker
                    // therefore gives the cell the colors and empty icon it had right after
                    // construction, while its text stays as it is.
                    if (Week_Is_Title)
                    {
                        // Title defaults. The text color key puts Text before Title, unlike the
                        // background key, so the resource names have to follow that exact order.
                        Week_Field_1_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                        Week_Field_1_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                    }
                    else
                    {
                        // Day defaults. The cast fails if the dictionary holds anything other than
                        // a Color under these keys.
                        Week_Field_1_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                        Week_Field_1_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);

                    }
                    // Clears any icon left by an earlier marker, so an unmarked cell never keeps a
                    // stale icon.
                    Week_Field_1_Icon = "";
                }
            }
        }
        #endregion "Week_Field_1"


        #region "Week_Field_2"
        /// <summary>
        /// Cell 2's properties behave exactly like cell 1's: each setter checks for a real change
        /// and then raises one notification under its own name.
        /// </summary>
        public string Week_Field_2_Text
        {

            get
            {
                return week_Field_2_Text;
            }

            set
            {
                if (week_Field_2_Text != value)
                {
                    week_Field_2_Text = value;
                    OnPropertyChanged(nameof(Week_Field_2_Text));
                }
            }
        }

        public string Week_Field_2_Icon
        {

            get
            {
                return week_Field_2_Icon;
            }

            set
            {
                if (week_Field_2_Icon != value)
                {
                    week_Field_2_Icon = value;
                    OnPropertyChanged(nameof(Week_Field_2_Icon));
                }
            }
        }

        public Color Week_Field_2_BackgroundColor
        {

            get
            {
                return week_Field_2_BackgroundColor;
            }

            set
            {
                if (week_Field_2_BackgroundColor != value)
                {
                    week_Field_2_BackgroundColor = value;
                    OnPropertyChanged(nameof(Week_Field_2_BackgroundColor));
                }
            }
        }

        public Color Week_Field_2_TextColor
        {

            get
            {
                return week_Field_2_TextColor;
            }

            set
            {
                if (week_Field_2_TextColor != value)
                {
                    week_Field_2_TextColor = value;
                    OnPropertyChanged(nameof(Week_Field_2_TextColor));
                }
            }
        }

        /// <summary>
        /// Same steps as Week_Field_1_Marker, but it writes only cell 2's properties. The other
        /// cells are unaffected, so markers are applied one cell at a time.
        /// </summary>
        public Calendar_Date_Marker_Item Week_Field_2_Marker
        {
            set
            {
                if (value != null)
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_2_Marker to " + value.ToString());
                    Week_Field_2_BackgroundColor = value.BackgroundColor;
                    Week_Field_2_TextColor = value.TextColor;
                    Week_Field_2_Icon = "";
                    if (value.Icon != null)
                    {
                        Week_Field_2_Icon = value.Icon;
                    }
                    else
                    {
                        Week_Field_2_Icon = "";
                    }
                }
                else
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_2_Marker to null");
                    if (Week_Is_Title)
                    {
                        Week_Field_2_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                        Week_Field_2_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                    }
                    else
                    {
                        Week_Field_2_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                        Week_Field_2_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);

                    }
                    Week_Field_2_Icon = "";
                }
            }
        }
        #endregion "Week_Field_2"


        #region "Week_Field_3"
        /// <summary>
        /// Cell 3 follows the same pattern: text, icon and two colors, each notifying only when its
        /// value changes.
        /// </summary>
        public string Week_Field_3_Text
        {

            get
            {
                return week_Field_3_Text;
            }

            set
            {
                if (week_Field_3_Text != value)
                {
                    week_Field_3_Text = value;
                    OnPropertyChanged(nameof(Week_Field_3_Text));
                }
            }
        }

        public string Week_Field_3_Icon
        {

            get
            {
                return week_Field_3_Icon;
            }

            set
            {
                if (week_Field_3_Icon != value)
                {
                    week_Field_3_Icon = value;
                    OnPropertyChanged(nameof(Week_Field_3_Icon));
                }
            }
        }

        public Color Week_Field_3_BackgroundColor
        {

            get
            {
                return week_Field_3_BackgroundColor;
            }

            set
            {
                if (week_Field_3_BackgroundColor != value)
                {
                    week_Field_3_BackgroundColor = value;
                    OnPropertyChanged(nameof(Week_Field_3_BackgroundColor));
                }
            }
        }

        public Color Week_Field_3_TextColor
        {

            get
            {
                return week_Field_3_TextColor;
            }

            set
            {
                if (week_Field_3_TextColor != value)
                {
                    week_Field_3_TextColor = value;
                    OnPropertyChanged(nameof(Week_Field_3_TextColor));
                }
            }
        }

        /// <summary>
        /// Marker for cell 3. A non-null marker copies its colors and icon, and null resets the
        /// cell to the row's default colors with an empty icon.
        /// </summary>
        public Calendar_Date_Marker_Item Week_Field_3_Marker
        {
            set
            {
                if (value != null)
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_3_Marker to " + value.ToString());
                    Week_Field_3_BackgroundColor = value.BackgroundColor;
                    Week_Field_3_TextColor = value.TextColor;
                    Week_Field_3_Icon = "";
                    if (value.Icon != null)
                    {
                        Week_Field_3_Icon = value.Icon;
                    }
                    else
                    {
                        Week_Field_3_Icon = "";
                    }
                }
                else
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_3_Marker to null");
                    if (Week_Is_Title)
                    {
                        Week_Field_3_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                        Week_Field_3_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                    }
                    else
                    {
                        Week_Field_3_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                        Week_Field_3_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);

                    }
                    Week_Field_3_Icon = "";
                }
            }
        }
        #endregion "Week_Field_3"


        #region "Week_Field_4"
        /// <summary>
        /// Cell 4's text, with the same change check as the other cells.
        /// </summary>
        public string Week_Field_4_Text
        {

            get
            {
                return week_Field_4_Text;
            }

            set
            {
                if (week_Field_4_Text != value)
                {
                    week_Field_4_Text = value;
                    OnPropertyChanged(nameof(Week_Field_4_Text));
                }
            }
        }

        public string Week_Field_4_Icon
        {

            get
            {
                return week_Field_4_Icon;
            }

            set
            {
                if (week_Field_4_Icon != value)
                {
                    week_Field_4_Icon = value;
                    OnPropertyChanged(nameof(Week_Field_4_Icon));
                }
            }
        }

        public Color Week_Field_4_BackgroundColor
        {

            get
            {
                return week_Field_4_BackgroundColor;
            }

            set
            {
                if (week_Field_4_BackgroundColor != value)
                {
                    week_Field_4_BackgroundColor = value;
                    OnPropertyChanged(nameof(Week_Field_4_BackgroundColor));
                }
            }
        }

        public Color Week_Field_4_TextColor
        {

            get
            {
                return week_Field_4_TextColor;
            }

            set
            {
                if (week_Field_4_TextColor != value)
                {
                    week_Field_4_TextColor = value;
                    OnPropertyChanged(nameof(Week_Field_4_TextColor));
                }
            }
        }

        /// <summary>
        /// Marker for cell 4. Like the other marker setters, a marker with a non-empty icon can
        /// raise two icon notifications, one for the clear and one for the new value.
        /// </summary>
        public Calendar_Date_Marker_Item Week_Field_4_Marker
        {
            set
            {
                if (value != null)
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_4_Marker to " + value.ToString());
                    Week_Field_4_BackgroundColor = value.BackgroundColor;
                    Week_Field_4_TextColor = value.TextColor;
                    Week_Field_4_Icon = "";
                    if (value.Icon != null)
                    {
                        Week_Field_4_Icon = value.Icon;
                    }
                    else
                    {
                        Week_Field_4_Icon = "";
                    }
                }
                else
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_4_Marker to null");
                    if (Week_Is_Title)
                    {
                        Week_Field_4_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                        Week_Field_4_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                    }
                    else
                    {
                        Week_Field_4_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                        Week_Field_4_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);

                    }
                    Week_Field_4_Icon = "";
                }
            }
        }
        #endregion "Week_Field_4"


        #region "Week_Field_5"
        /// <summary>
        /// Cell 5's properties match the other cells' layout and notification rules.
        /// </summary>
        public string Week_Field_5_Text
        {

            get
            {
                return week_Field_5_Text;
            }

            set
            {
                if (week_Field_5_Text != value)
                {
                    week_Field_5_Text = value;
                    OnPropertyChanged(nameof(Week_Field_5_Text));
                }
            }
        }

        public string Week_Field_5_Icon
        {

            get
            {
                return week_Field_5_Icon;
            }

            set
            {
                if (week_Field_5_Icon != value)
                {
                    week_Field_5_Icon = value;
                    OnPropertyChanged(nameof(Week_Field_5_Icon));
                }
            }
        }

        public Color Week_Field_5_BackgroundColor
        {

            get
            {
                return week_Field_5_BackgroundColor;
            }

            set
            {
                if (week_Field_5_BackgroundColor != value)
                {
                    week_Field_5_BackgroundColor = value;
                    OnPropertyChanged(nameof(Week_Field_5_BackgroundColor));
                }
            }
        }

        public Color Week_Field_5_TextColor
        {

            get
            {
                return week_Field_5_TextColor;
            }

            set
            {
                if (week_Field_5_TextColor != value)
                {
                    week_Field_5_TextColor = value;
                    OnPropertyChanged(nameof(Week_Field_5_TextColor));
                }
            }
        }

        /// <summary>
        /// Marker for cell 5. The text is left alone, so a marked day keeps its number.
        /// </summary>
        public Calendar_Date_Marker_Item Week_Field_5_Marker
        {
            set
            {
                if (value != null)
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_5_Marker to " + value.ToString());
                    Week_Field_5_BackgroundColor = value.BackgroundColor;
                    Week_Field_5_TextColor = value.TextColor;
                    Week_Field_5_Icon = "";
                    if (value.Icon != null)
                    {
                        Week_Field_5_Icon = value.Icon;
                    }
                    else
                    {
                        Week_Field_5_Icon = "";
                    }
                }
                else
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_5_Marker to null");
                    if (Week_Is_Title)
                    {
                        Week_Field_5_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                        Week_Field_5_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                    }
                    else
                    {
                        Week_Field_5_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                        Week_Field_5_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);

                    }
                    Week_Field_5_Icon = "";
                }
            }
        }
        #endregion "Week_Field_5"


        #region "Week_Field_6"
        /// <summary>
        /// Cell 6's text, icon and colors, each with its own backing field declared at the top of
        /// the class.
        /// </summary>
        public string Week_Field_6_Text
        {

            get
            {
                return week_Field_6_Text;
            }

            set
            {
                if (week_Field_6_Text != value)
                {
                    week_Field_6_Text = value;
                    OnPropertyChanged(nameof(Week_Field_6_Text));
                }
            }
        }

        public string Week_Field_6_Icon
        {

            get
            {
                return week_Field_6_Icon;
            }

            set
            {
                if (week_Field_6_Icon != value)
                {
                    week_Field_6_Icon = value;
                    OnPropertyChanged(nameof(Week_Field_6_Icon));
                }
            }
        }

        public Color Week_Field_6_BackgroundColor
        {

            get
            {
                return week_Field_6_BackgroundColor;
            }

            set
            {
                if (week_Field_6_BackgroundColor != value)
                {
                    week_Field_6_BackgroundColor = value;
                    OnPropertyChanged(nameof(Week_Field_6_BackgroundColor));
                }
            }
        }

        public Color Week_Field_6_TextColor
        {

            get
            {
                return week_Field_6_TextColor;
            }

            set
            {
                if (week_Field_6_TextColor != value)
                {
                    week_Field_6_TextColor = value;
                    OnPropertyChanged(nameof(Week_Field_6_TextColor));
                }
            }
        }

        /// <summary>
        /// Marker for cell 6. On null it reads the title or day defaults from the resource
        /// dictionary again, so it follows any resource change made since construction.
        /// </summary>
        public Calendar_Date_Marker_Item Week_Field_6_Marker
        {
            set
            {
                if (value != null)
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_6_Marker to " + value.ToString());
                    Week_Field_6_BackgroundColor = value.BackgroundColor;
                    Week_Field_6_TextColor = value.TextColor;
                    Week_Field_6_Icon = "";
                    if (value.Icon != null)
                    {
                        Week_Field_6_Icon = value.Icon;
                    }
                    else
                    {
                        Week_Field_6_Icon = "";
                    }
                }
                else
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_6_Marker to null");
                    if (Week_Is_Title)
                    {
                        Week_Field_6_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                        Week_Field_6_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                    }
                    else
                    {
                        Week_Field_6_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                        Week_Field_6_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);

                    }
                    Week_Field_6_Icon = "";
                }
            }
        }
        #endregion "Week_Field_6"


        #region "Week_Field_7"
        /// <summary>
        /// Cell 7 is the last cell of the row and has the same four change-checked properties.
        /// </summary>
        public string Week_Field_7_Text
        {

            get
            {
                return week_Field_7_Text;
            }

            set
            {
                if (week_Field_7_Text != value)
                {
                    week_Field_7_Text = value;
                    OnPropertyChanged(nameof(Week_Field_7_Text));
                }
            }
        }

        public string Week_Field_7_Icon
        {

            get
            {
                return week_Field_7_Icon;
            }

            set
            {
                if (week_Field_7_Icon != value)
                {
                    week_Field_7_Icon = value;
                    OnPropertyChanged(nameof(Week_Field_7_Icon));
                }
            }
        }

        public Color Week_Field_7_BackgroundColor
        {

            get
            {
                return week_Field_7_BackgroundColor;
            }

            set
            {
                if (week_Field_7_BackgroundColor != value)
                {
                    week_Field_7_BackgroundColor = value;
                    OnPropertyChanged(nameof(Week_Field_7_BackgroundColor));
                }
            }
        }

        public Color Week_Field_7_TextColor
        {

            get
            {
                return week_Field_7_TextColor;
            }

            set
            {
                if (week_Field_7_TextColor != value)
                {
                    week_Field_7_TextColor = value;
                    OnPropertyChanged(nameof(Week_Field_7_TextColor));
                }
            }
        }

        /// <summary>
        /// Marker for cell 7, with the same copy-or-reset steps as the six markers before it.
        /// </summary>
        public Calendar_Date_Marker_Item Week_Field_7_Marker
        {
            set
            {
                if (value != null)
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_7_Marker to " + value.ToString());
                    Week_Field_7_BackgroundColor = value.BackgroundColor;
                    Week_Field_7_TextColor = value.TextColor;
                    Week_Field_7_Icon = "";
                    if (value.Icon != null)
                    {
                        Week_Field_7_Icon = value.Icon;
                    }
                    else
                    {
                        Week_Field_7_Icon = "";
                    }
                }
                else
                {
                    Console.WriteLine("CalendarControl viewmodelWeek Week_Field_7_Marker to null");
                    if (Week_Is_Title)
                    {
                        Week_Field_7_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                        Week_Field_7_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                    }
                    else
                    {
                        Week_Field_7_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                        Week_Field_7_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);

                    }
                    Week_Field_7_Icon = "";
                }
            }
        }
        #endregion "Week_Field_7"





        /// <summary>
        /// Resets the background and text colors of all seven cells to the row's default resource
        /// colors, choosing title or day keys once from the flag. Texts and icons are not touched,
        /// so marker icons stay in place after a call. Because the setters compare values, a repeat
        /// call with unchanged resources raises no notifications, and a call after one resource
        /// color has changed raises seven, one per cell.
        /// </summary>
        public void Draw_All()
        {
            // Title branch: every cell gets the title background and title text color. Each
            // assignment does its own dictionary lookup, so a call makes fourteen reads.
            if (Week_Is_Title)
            {
                Week_Field_1_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                Week_Field_1_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                Week_Field_2_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                Week_Field_2_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                Week_Field_3_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                Week_Field_3_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                Week_Field_4_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                Week_Field_4_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                Week_Field_5_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                Week_Field_5_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                Week_Field_6_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                Week_Field_6_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
                Week_Field_7_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Title_Default_BackgroundColor"]);
                Week_Field_7_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Title_Default_TextColor"]);
            }
            else
            {
                // Day branch: the same fourteen assignments with the day keys. A missing key or a
                // non-Color value stops the call partway through, and the cells already assigned
                // keep their new colors.
                Week_Field_1_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                Week_Field_1_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);
                Week_Field_2_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                Week_Field_2_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);
                Week_Field_3_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                Week_Field_3_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);
                Week_Field_4_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                Week_Field_4_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);
                Week_Field_5_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                Week_Field_5_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);
                Week_Field_6_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                Week_Field_6_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);
                Week_Field_7_BackgroundColor = (Color)(Application.Current.Resources["Calender_Day_Default_BackgroundColor"]);
                Week_Field_7_TextColor = (Color)(Application.Current.Resources["Calender_Day_Text_Default_TextColor"]);
            }
        }





    }
}
