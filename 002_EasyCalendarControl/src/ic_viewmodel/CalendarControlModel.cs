using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;


//it turns out that the ViewModel needs to be public and the UIPropertys need to be public and probably should have the same name
//It would be nice to restructure this, to make it visible, especially the public properties

namespace EasyCalendarControl.ic_viewmodel
{
    //note that the viewmodel itself does not need to be registered. it's the UIPropertys that need to be registered.
    class CalendarControlModel : INotifyPropertyChanged
    {
        //declare the event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// you need to monitor whenever one of these properties changes whether it was an observable collection
        /// or not. * Monitor all observable CHANGES and non-observable properties with OnPropertyChanged function.
        /// when calendar_Week_List_OC is replaced in the call below, it uses the backers version to set
        /// the mainPageModel privates variables. e.g., setting the calendar_Week_List_OC with a new collection
        /// does not trigger a notificatoin, because the collection itself is not observable. THERE IS NO BINDING
        /// made to calendar_Week_List_OC in the listview, the binding is to the calendar_Week_List_OC.CalendarItemCollectionHost
        /// if we want an event to occur when the calendar_Week_List_OC is actually refreshed from the backend, we need to 
        /// set this OnPropertyChanged to the refresh code.  
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged(string propertyName)
        {
            Console.WriteLine("CalendarControlModel OnPropertyChanged " + propertyName);
            // The event is null until something subscribes; calling it unchecked would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Every assignment raises the notification, even when the same instance is set again. The
        /// string passed must match the property name exactly, or bound views will not refresh.
        /// </summary>
        public ObservableCollection<Calendar_Date_Week_Item> Calendar_Week_List_OC { get { return calendar_Week_List_OC; } set { calendar_Week_List_OC = value; OnPropertyChanged("Calendar_Week_List_OC"); } }
        /// <summary>
        /// A List does not report adds or removes, so only replacing the whole list reaches the
        /// screen; edit a copy and assign it.
        /// </summary>
        public List<Date_Position> Day_Position_Dictonary { get { return day_Position_Dictonary; } set { day_Position_Dictonary = value; OnPropertyChanged("Day_Position_Dictonary"); } }
        public List<Date_Position> Marked_Day_Position_Dictonary { get { return marked_Day_Position_Dictonary; } set { marked_Day_Position_Dictonary = value; OnPropertyChanged("Marked_Day_Position_Dictonary"); } }

        /// <summary>
        /// Writing these fields directly raises no notification, so assign through the properties
        /// above. They start empty so readers never get null before the first assignment.
        /// </summary>
        public ObservableCollection<Calendar_Date_Week_Item> calendar_Week_List_OC = new ObservableCollection<Calendar_Date_Week_Item>();
        public List<Date_Position> day_Position_Dictonary = new List<Date_Position>();
        public List<Date_Position> marked_Day_Position_Dictonary = new List<Date_Position>();

        public CalendarControlModel(){}
    }
}
