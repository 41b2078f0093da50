/*
 * Builds the rows of the month list for one month: every pay_date_list row whose date begins with
 * the month's yyyy-MM text, for all pay numbers, sorted by pay number. Each row shows the date in
 * local format, the day and the weekday in parentheses. viewmodelPay_Date then highlights the row
 * that matches the stored end number.
 */
using MideLor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EasyCalendarControl;
using EVTEREX.ic_viewmodel;
using static MideLor.CoreRun;
using EVTEREX.evnetixmodel;
using EVTEREX.ic_class;
using MideLor.helper;
using System.Globalization;

namespace EVTEREX.ic_tabmodel
{
    public class tabmodelCalender_Month
	{

        public DateTime Calendar_Date     { get; set; }
        public string Calendar_Date_Short      { get; set; }
        public ObservableCollection<viewmodelPay_Date> Month_List_OC { get; set; }

        public tabmodelCalender_Month(DateTime Calendar_Date_In)
        {

            Calendar_Date = Calendar_Date_In;
            // The yyyy-MM text is formatted with the German culture so that it matches the stored
            // Pay_Date strings, for example "2025-03" matches "2025-03-10".
            Calendar_Date_Short = Calendar_Date.ToString("yyyy-MM", App.CultureInfoDE);

            try
            {
                string Child_Benefit_End_Number = "";
                if (!String.IsNullOrWhiteSpace(MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", (object)null, false)))
                {
                    Child_Benefit_End_Number = MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", (object)null, false);
                }

                ObservableCollection<viewmodelPay_Date> Month_List_OC_Work = new ObservableCollection<viewmodelPay_Date>();
                List <ic_db.table_pay_date_list> Child_Benefit_List_Work = MideLor.CoreDB.Query<ic_db.table_pay_date_list>("select * from pay_date_list where Pay_Date like ? order by Child_Pay_Number ASC", Calendar_Date_Short + "%");
                foreach (ic_db.table_pay_date_list Data in Child_Benefit_List_Work)
                {
                    // Pay_Date must be exactly yyyy-MM-dd. A row in any other form throws, and the
                    // catch below then leaves Month_List_OC null.
                    DateTime Date_Pay_Day_Work = DateTime.ParseExact(Data.Pay_Date, "yyyy-MM-dd", App.CultureInfoDE);
                    Month_List_OC_Work.Add(new viewmodelPay_Date(MideLor.CoreClock.getDate(Date_Pay_Day_Work, CoreClockFormat.Local, App.CultureInfoDE),Data.Pay_Date_Day, Data.Child_Pay_Number,"(" + MideLor.CoreClock.getDayName(Date_Pay_Day_Work, CoreClockFormat.Local, CultureInfo.CurrentCulture, App.CultureInfoDE) +")"  ));
                }

                // The list is assigned only after every row has been built, so an exception never
                // exposes a half-filled list.
                Month_List_OC = Month_List_OC_Work;

            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(ex);
            }
        }


	}
}
