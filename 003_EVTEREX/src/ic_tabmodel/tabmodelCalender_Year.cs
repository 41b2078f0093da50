/*
 * Builds the year list for one year: the pay_date_list rows of that year for the stored end
 * number, each with its date, day, short month name and weekday. The row for the month after the
 * global Next_Pay_Month is shaded, but only in the year that the next payout falls in.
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

namespace EVTEREX.ic_tabmodel
{
    public class tabmodelCalender_Year
	{

        public int Calendar_Year     { get; set; }
        public ObservableCollection<viewmodelPay_Date_Year> Year_List_OC { get; set; }

        public tabmodelCalender_Year(int Calendar_Year_In)
        {

            Calendar_Year = Calendar_Year_In;

            try
            {
                string Child_Benefit_End_Number = "";
                if (!String.IsNullOrWhiteSpace(MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", (object)null, false)))
                {
                    Child_Benefit_End_Number = MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", (object)null, false);
                }

                ObservableCollection<viewmodelPay_Date_Year> Year_List_OC_Work = new ObservableCollection<viewmodelPay_Date_Year>();
                // An empty end number, or the value "50", skips the query, so the year list stays
                // empty.
                if (MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", (object)null, false) != "" && MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", (object)null, false)!="50")
                {
                    // The next pay month is this month or a later one, so a month before this
                    // one is next year's.
                    DateTime DateTimeNow = MideLor.CoreClock.DateTimeNow();
                    // For example, with Next_Pay_Month 2 in month 5, 3 < 5 gives next year. With
                    // Next_Pay_Month 6 in month 5, 7 is not below 5, so it gives this year.
                    int Next_Pay_Year = Pagemodel_Holder.Pagemodel_Global_Instance.Next_Pay_Month + 1 < DateTimeNow.Month ? DateTimeNow.Year + 1 : DateTimeNow.Year;
                    // The year and the end number are passed as strings, the same way the table
                    // stores them.
                    List<ic_db.table_pay_date_list> Child_Benefit_List_Work = MideLor.CoreDB.Query<ic_db.table_pay_date_list>("select * from pay_date_list where Pay_Date_Year=? and Child_Pay_Number=? order by Child_Pay_Number ASC", Calendar_Year.ToString(), MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", (object)null, false));
                    foreach (ic_db.table_pay_date_list Data in Child_Benefit_List_Work)
                    {
                        DateTime Date_Pay_Day_Work = DateTime.ParseExact(Data.Pay_Date, "yyyy-MM-dd", App.CultureInfoDE);
                        viewmodelPay_Date_Year Year_List_Row_Work = new viewmodelPay_Date_Year(MideLor.CoreClock.getDate(Date_Pay_Day_Work), Data.Pay_Date_Day, Data.Child_Pay_Number, MideLor.CoreClock.getShortMonthName(Date_Pay_Day_Work), "(" + MideLor.CoreClock.getDayName(Date_Pay_Day_Work) + ")");
                        // Highlights the month after Next_Pay_Month in the year of the next
                        // payout; a value of 12 gives 13, which no month equals, so nothing is
                        // highlighted.
                        if (Date_Pay_Day_Work.Month == Pagemodel_Holder.Pagemodel_Global_Instance.Next_Pay_Month + 1 && Date_Pay_Day_Work.Year == Next_Pay_Year)
                        {
                            Year_List_Row_Work.BackgroundColor_Year = Xamarin.Forms.Color.FromHex("e6e6e6");
                        }
                        else
                        {
                            Year_List_Row_Work.BackgroundColor_Year = Xamarin.Forms.Color.Transparent;
                        }
                        Year_List_OC_Work.Add(Year_List_Row_Work);
                    }

                }

                // Like the month list, this is assigned only after the loop, so an exception
                // leaves Year_List_OC null.
                Year_List_OC = Year_List_OC_Work;

            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(ex);
            }
        }


	}
}
