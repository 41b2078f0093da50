/*
 * Computes what the month detail view shows for one month, based on the user's stored end number.
 * It looks up that number's pay date in the month, marks it in the calendar and derives the
 * account date: the next day, moved past a weekend. It then has classCalculateChildBenefit compute
 * the month's sums, stores them in CoreRun and reads them back to build the amount text. When the
 * bonus sum is not "0" or empty, it also builds a highlighted bonus notice with a bonus date,
 * which can come from ConfigProject.Child_Bonus_Payout_List.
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
using EVTEREX.ic_appsys;
using MideLor.helper;

namespace EVTEREX.ic_tabmodel
{
    public class tabmodelCalender_Month_Detail
	{

        public DateTime Calendar_Date     { get; set; }
        public string Calendar_Date_Short      { get; set; }

        public DateTime Calendar_Detail_Child_Pay_Date { get; set; }
        public string       Child_Pay_Amount_Text      { get; set; }
        public string       Child_Pay_Date_Text        { get; set; }
        public string       Child_Pay_Date_Account_Text{ get; set; }
        public string       Child_Bonus_HtmlText        { get; set; }
        public bool         Child_Bonus_Visible         { get; set; }
        public Calendar_Date_Marker_List Calendar_Detail_Marker_List_Prepare { get; set; }

        public tabmodelCalender_Month_Detail(DateTime Calendar_Date_In)
        {

            Calendar_Date = Calendar_Date_In;
            Calendar_Date_Short = Calendar_Date.ToString("yyyy-MM", App.CultureInfoDE);

            try
            {
                string Child_Benefit_End_Number = "";
                if (!String.IsNullOrWhiteSpace(MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", (object)null, false)))
                {
                    Child_Benefit_End_Number = MideLor.CoreRun.Get<string>("Child_Benefit_End_Number", (object)null, false);
                }

                // Takes the earliest pay day in the month for the stored end number. With no
                // match, the marker list and both date texts stay unset and
                // Calendar_Detail_Child_Pay_Date keeps its default value.
                List<ic_db.table_pay_date_list> Pay_Date_List_Work = MideLor.CoreDB.Query<ic_db.table_pay_date_list>("select * from pay_date_list where Pay_Date like ? and Child_Pay_Number=? order by Pay_Date_Day ASC limit 1", Calendar_Date_Short + "%", Child_Benefit_End_Number);
                if (Pay_Date_List_Work.Count > 0)
                {
                    Calendar_Detail_Child_Pay_Date = DateTime.ParseExact(Pay_Date_List_Work[0].Pay_Date, "yyyy-MM-dd", App.CultureInfoDE);
                   
                    DateTime Pay_Date_At_Market = Calendar_Detail_Child_Pay_Date;
                    Calendar_Date_Marker_List Calendar_Marker_List_Work_Prepare = new Calendar_Date_Marker_List();
                    Calendar_Date_Marker_List calendarDayMarkers = Calendar_Marker_List_Work_Prepare;
                    Calendar_Date_Marker_Item newItem = new Calendar_Date_Marker_Item { Date = Pay_Date_At_Market };
                    newItem.BackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["calendar_payout_1"] ;
                    calendarDayMarkers.Add(newItem);
                    Calendar_Detail_Marker_List_Prepare = Calendar_Marker_List_Work_Prepare;

                    Child_Pay_Date_Text = MideLor.CoreClock.getDate(Calendar_Detail_Child_Pay_Date);

                    // The account date is the day after the pay date, moved to Monday when it
                    // falls on a weekend. A Friday payment gives Saturday, plus 2, which is
                    // Monday, and a Saturday payment gives Sunday, plus 1, which is also Monday.
                    Calendar_Detail_Child_Pay_Date = Calendar_Detail_Child_Pay_Date.AddDays(+1);
                    if (Calendar_Detail_Child_Pay_Date.DayOfWeek == DayOfWeek.Saturday)
                    {
                        Calendar_Detail_Child_Pay_Date = Calendar_Detail_Child_Pay_Date.AddDays(2);
                    }
                    else if (Calendar_Detail_Child_Pay_Date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        Calendar_Detail_Child_Pay_Date = Calendar_Detail_Child_Pay_Date.AddDays(1);
                    }
                    Child_Pay_Date_Account_Text = MideLor.CoreClock.getDate(Calendar_Detail_Child_Pay_Date);
                }

                // The global child list is copied into a new collection before enrichment. The
                // account date passed in is the shifted date, or the default value when no pay
                // date was found.
                Dictionary<string, Object> Child_Benefit_Calculated = classCalculateChildBenefit.Child_List_Enrich(new ObservableCollection<viewmodelChild_List_Row>(Pagemodel_Holder.Pagemodel_Global_Instance.Child_List_OC), Calendar_Date.Year, Calendar_Date.Month, Calendar_Detail_Child_Pay_Date);
                // The sums are stored under month-specific keys, such as
                // Child_Benefit_2025-03_Sum, and the texts below read them back from CoreRun, not
                // from the dictionary.
                CoreRun.Save<string>("Child_Benefit_" + Calendar_Date_Short + "_Sum", Child_Benefit_Calculated["Child_Benefit_Sum"].ToString());
                CoreRun.Save<string>("Child_Benefit_" + Calendar_Date_Short + "_Bonus_Sum", Child_Benefit_Calculated["Child_Benefit_Bonus_Sum"].ToString());
  
                Child_Pay_Amount_Text = CoreRun.Get<string>("Child_Benefit_" + Calendar_Date_Short + "_Sum", (object)null, false) + " " + Translator.Instance["Cent"];

                if (CoreRun.Get<string>("Child_Benefit_" + Calendar_Date_Short + "_Bonus_Sum", (object)null, false)!="0" && CoreRun.Get<string>("Child_Benefit_" + Calendar_Date_Short + "_Bonus_Sum", (object)null, false) != "")
                {
                    // The default bonus date is one day after the account date, with the same
                    // weekend shift. An account date on Friday gives Saturday, which becomes
                    // Monday.
                    DateTime Child_Benefit_Bonus_Job_Pay_Date = Calendar_Detail_Child_Pay_Date.AddDays(+1);
                    if (Child_Benefit_Bonus_Job_Pay_Date.DayOfWeek == DayOfWeek.Saturday)
                    {
                        Child_Benefit_Bonus_Job_Pay_Date = Child_Benefit_Bonus_Job_Pay_Date.AddDays(2);
                    }
                    else if (Child_Benefit_Bonus_Job_Pay_Date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        Child_Benefit_Bonus_Job_Pay_Date = Child_Benefit_Bonus_Job_Pay_Date.AddDays(1);
                    }
                    string Child_Benefit_Bonus_Job_Pay_Date_Text = MideLor.CoreClock.getDate(Child_Benefit_Bonus_Job_Pay_Date);

                    // A configured month overrides the default date. The entry for that month is
                    // indexed by the end number parsed as an integer, so an end number that does
                    // not parse throws and the notice is not built.
                    if (ConfigProject.Child_Bonus_Payout_List.ContainsKey(Calendar_Date_Short))
                    {
                        Child_Benefit_Bonus_Job_Pay_Date = DateTime.ParseExact(ConfigProject.Child_Bonus_Payout_List[Calendar_Date_Short][int.Parse(Child_Benefit_End_Number)], "yyyy-MM-dd", App.CultureInfoDE);
                        Child_Benefit_Bonus_Job_Pay_Date_Text = MideLor.CoreClock.getDate(Child_Benefit_Bonus_Job_Pay_Date);
                    }

                    Child_Bonus_Visible = true;

                    // The notice puts the translated Attention_ label in a red span, then fills
                    // Attention_Text_Bonus2 with the stored bonus sum and the bonus date text.
                    Child_Bonus_HtmlText = "<span style=\"color:#ca020d;\">" + Translator.Instance["Attention_"] + "</span> " + String.Format(Translator.Instance["Attention_Text_Bonus2"], CoreRun.Get<string>("Child_Benefit_" + Calendar_Date_Short + "_Bonus_Sum", (object)null, false), Child_Benefit_Bonus_Job_Pay_Date_Text ?? "");
                }
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(ex);
            }
        }


	}
}
