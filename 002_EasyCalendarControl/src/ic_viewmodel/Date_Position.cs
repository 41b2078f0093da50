namespace EasyCalendarControl.ic_viewmodel
{
    /// <summary>
    /// Where one day of the shown month sits in the grid: its date, its week row and its column.
    /// </summary>
    public class Date_Position
    {
        /// <summary>
        /// The day as "yyyy-MM-dd".
        /// </summary>
        public string Calendar_Date_US { get; }

        /// <summary>
        /// Index of the week row in Calendar_Week_List_OC.
        /// </summary>
        public int Calendar_Viewmodel_Position { get; }

        /// <summary>
        /// Column of the day, 0 = Monday to 6 = Sunday.
        /// </summary>
        public int Calendar_Day_Position { get; }

        public Date_Position(string Date_US, int Viewmodel_Position, int Day_Position)
        {
            Calendar_Date_US = Date_US;
            Calendar_Viewmodel_Position = Viewmodel_Position;
            Calendar_Day_Position = Day_Position;
        }
    }
}
