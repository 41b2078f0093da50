using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MideLor;
using MideLor.debug;
using EVTEREX.ic_db;
using EVTEREX.ic_tabmodel;
using EVTEREX.ic_viewmodel;
using Xamarin.Essentials;

namespace EVTEREX.evnetixmodel
{
    /// <summary>
    /// Data shared by the screens: the active children (filled by App.Refresh_Child_List), the tab
    /// lists of the three calendar models, the month of the next payout and whether the calendar
    /// holds pay dates for this year and for next year.
    /// </summary>
    public class Pagemodel_Global : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Listeners (Pagemodel_Child, Pagemodel_Calender_Month_Detail) update bound views, so a
        /// change made on a background task is raised on the main thread.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_Global OnPropertyChanged " + e.PropertyName);

            if (MainThread.IsMainThread)
            {
                PropertyChanged?.Invoke(this, e);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, e));
            }
        }

        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        private ObservableCollection<viewmodelChild_List_Row> child_List_OC = new ObservableCollection<viewmodelChild_List_Row>();
        /// <summary>
        /// Active children ordered by name. App.Refresh_Child_List replaces the whole collection, and
        /// each new collection raises "Child_List_OC".
        /// </summary>
        public ObservableCollection<viewmodelChild_List_Row> Child_List_OC
        {
            get { return child_List_OC; }
            set
            {
                CoreLog.debug("Pagemodel_Global Child_List_OC " + (value == null ? "null" : value.Count.ToString()));
                SetPropertyField(nameof(Child_List_OC), ref child_List_OC, value ?? new ObservableCollection<viewmodelChild_List_Row>());
            }
        }

        private Dictionary<string, tabmodelCalender_Month> tab_Calender_Month_List = new Dictionary<string, tabmodelCalender_Month>();
        /// <summary>
        /// Tabs of the month list keyed by tab header, set by Pagemodel_Calender_Month.Refresh_All_Tabs.
        /// </summary>
        public Dictionary<string, tabmodelCalender_Month> Tab_Calender_Month_List
        {
            get { return tab_Calender_Month_List; }
            set { SetPropertyField(nameof(Tab_Calender_Month_List), ref tab_Calender_Month_List, value ?? new Dictionary<string, tabmodelCalender_Month>()); }
        }

        private Dictionary<string, tabmodelCalender_Month_Detail> tab_Calender_Month_Detail_List = new Dictionary<string, tabmodelCalender_Month_Detail>();
        /// <summary>
        /// Tabs of the month detail keyed by tab header, set by
        /// Pagemodel_Calender_Month_Detail.Refresh_All_Tabs.
        /// </summary>
        public Dictionary<string, tabmodelCalender_Month_Detail> Tab_Calender_Month_Detail_List
        {
            get { return tab_Calender_Month_Detail_List; }
            set { SetPropertyField(nameof(Tab_Calender_Month_Detail_List), ref tab_Calender_Month_Detail_List, value ?? new Dictionary<string, tabmodelCalender_Month_Detail>()); }
        }

        private Dictionary<string, tabmodelCalender_Year> tab_Calender_Year = new Dictionary<string, tabmodelCalender_Year>();
        /// <summary>
        /// Tabs of the year list (one, or two once next year's dates are known), set by
        /// Pagemodel_Calender_Year.Refresh_All_Tabs.
        /// </summary>
        public Dictionary<string, tabmodelCalender_Year> Tab_Calender_Year
        {
            get { return tab_Calender_Year; }
            set { SetPropertyField(nameof(Tab_Calender_Year), ref tab_Calender_Year, value ?? new Dictionary<string, tabmodelCalender_Year>()); }
        }

        private int next_Pay_Month = 0;
        /// <summary>
        /// Zero-based month of the next payout (0 = January) from classSystem.SelectPayMonth; 0 also
        /// means "not looked up yet" to Pagemodel_Main.Change_List.
        /// </summary>
        public int Next_Pay_Month
        {
            get { return next_Pay_Month; }
            set { SetPropertyField(nameof(Next_Pay_Month), ref next_Pay_Month, value); }
        }

        private bool got_Pay_Date_Year_Now = false;
        /// <summary>
        /// True when pay_date_list has a row for the current year. Set by classDB_Manager.DB_Is_Startet;
        /// while false every read looks into pay_date_list again, so a calendar downloaded later
        /// (classSystem.Calendar_List_Force_Fill_Async) is seen by the next Change_List.
        /// </summary>
        public bool Got_Pay_Date_Year_Now
        {
            get
            {
                if (!got_Pay_Date_Year_Now)
                {
                    got_Pay_Date_Year_Now = Pay_Date_Year_Exists(CoreClock.DateTimeNow().Year);
                }
                return got_Pay_Date_Year_Now;
            }
            set { SetPropertyField(nameof(Got_Pay_Date_Year_Now), ref got_Pay_Date_Year_Now, value); }
        }

        private bool got_New_Pay_Date_New_Year = false;
        /// <summary>
        /// True from October on when pay_date_list already has next year's dates; the calendar models
        /// then build 16 month tabs (or two year tabs). Set by classDB_Manager.DB_Is_Startet; while
        /// false a read from October on looks into pay_date_list again.
        /// </summary>
        public bool Got_New_Pay_Date_New_Year
        {
            get
            {
                if (!got_New_Pay_Date_New_Year)
                {
                    DateTime DateTimeNow = CoreClock.DateTimeNow();
                    if (DateTimeNow.Month >= 10)
                    {
                        got_New_Pay_Date_New_Year = Pay_Date_Year_Exists(DateTimeNow.Year + 1);
                    }
                }
                return got_New_Pay_Date_New_Year;
            }
            set { SetPropertyField(nameof(Got_New_Pay_Date_New_Year), ref got_New_Pay_Date_New_Year, value); }
        }

        /// <summary>
        /// Same query as classDB_Manager.DB_Is_Startet. False while the database is not ready.
        /// </summary>
        private static bool Pay_Date_Year_Exists(int Pay_Date_Year)
        {
            try
            {
                if (CoreDB.CoreDB_Property == null || !CoreDB.CoreDB_Property.DB_Is_Perfect)
                {
                    return false;
                }

                List<table_pay_date_list> Pay_Date_List = CoreDB.Query<table_pay_date_list>("select * from pay_date_list where Pay_Date_Year=? limit 1", Pay_Date_Year.ToString());
                return Pay_Date_List.Count > 0;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
            return false;
        }
    }
}
