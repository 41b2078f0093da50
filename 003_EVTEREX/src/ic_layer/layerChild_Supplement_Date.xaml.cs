/*
 * Date picker layer for a child's supplement expiry date. The constructor builds the month and
 * year lists, picks a starting month and year from the current child row or from today's date, and
 * binds them to a view model. OnTapped writes the chosen month and year back to the shared child
 * page model as "MM.YYYY" text and closes the layer.
 */
using System;
using System.Collections.Generic;
using MideLor;
using MideLor.debug;

using MideLor.helper;
using MideLor.render;
using EVTEREX.evnetixmodel;
using EVTEREX.ic_viewmodel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.ic_layer
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class layerChild_Supplement_Date : LayerPage
    {
		public layerChild_Supplement_Date()
		{
			MideLor.debug.CoreLog.debug("layerChild_Supplement_Date open");
			// Any exception is reported through CoreExceptionHandler.SentryException and
			// swallowed, so the layer can still open without a binding context.
			try
			{
				InitializeComponent();

				// Month names are in month order because OnTapped turns the selected index back
				// into a month number by adding one.
				List<string> monthList = new List<string>() { 
					   CoreClock.getMonthName(1,App.CultureInfoDE),
					   CoreClock.getMonthName(2,App.CultureInfoDE),
					   CoreClock.getMonthName(3,App.CultureInfoDE),
					   CoreClock.getMonthName(4,App.CultureInfoDE),
					   CoreClock.getMonthName(5,App.CultureInfoDE),
					   CoreClock.getMonthName(6,App.CultureInfoDE),
					   CoreClock.getMonthName(7,App.CultureInfoDE),
					   CoreClock.getMonthName(8,App.CultureInfoDE),
					   CoreClock.getMonthName(9,App.CultureInfoDE),
					   CoreClock.getMonthName(10,App.CultureInfoDE),
					   CoreClock.getMonthName(11,App.CultureInfoDE),
					   CoreClock.getMonthName(12,App.CultureInfoDE) };

				List<string> yearList = new List<string>();
				// Years run newest first, from three years ahead down to 2017; in 2024 that gives
				// 2027 down to 2017, eleven entries.
				for (int year = DateTime.Now.Year + 3; year >= 2017; year--)
	            {
					yearList.Add(year.ToString());
				}

				// January of the current year is the default, and it is kept when a row exists but
				// its date is not set.
				var monthSelection = CoreClock.getMonthName(1,App.CultureInfoDE);
				var yearSelection = DateTime.Now.Year.ToString();
	            if (Pagemodel_Holder.Pagemodel_Child_Instance.Child_List_Row_Data != null)
	            {
	                // A year of 1970 or earlier counts as no stored date.
	                if (Pagemodel_Holder.Pagemodel_Child_Instance.Child_List_Row_Data.Child_Supplement_Valid_Till_DateTime.Year > 1970)
	                {
	                    monthSelection = CoreClock.getMonthName(Pagemodel_Holder.Pagemodel_Child_Instance.Child_List_Row_Data.Child_Supplement_Valid_Till_DateTime.Month, App.CultureInfoDE);
	                    yearSelection = Pagemodel_Holder.Pagemodel_Child_Instance.Child_List_Row_Data.Child_Supplement_Valid_Till_DateTime.Year.ToString();
	                }
	            }
				else
				{
	                // With no row, the current month name is used.
	                monthSelection = MideLor.CoreClock.getMonthName(DateTime.UtcNow, MideLor.CoreClockFormat.MonthName, App.CultureInfoDE);
	                yearSelection = DateTime.Now.Year.ToString();
	            }
	            CoreLog.debug("layerChild_Supplement_Date SelectedMonth2 " + monthSelection + " SelectedYear2 " + yearSelection);

				this.BindingContext = new viewmodelChild_Supplement_Date() {
					MonthList = monthList, 
					SelectedMonth = monthSelection, 
					YearList = yearList,
					SelectedYear = yearSelection
				};
			}
            #region error-handling
            catch (Exception ex) { MideLor.debug.CoreExceptionHandler.SentryException(ex); }
            #endregion
		}
		void OnTapped(object sender, EventArgs e)
		{
            #region error-handling
            try
            {
			#endregion
			if (sender == Child_Set_Date)
            {
				// SelectedIndex is zero-based, so index 2 becomes "03", giving "03.2025"; a
				// missing year leaves "03.".
				Pagemodel_Holder.Pagemodel_Child_Instance.Child_Supplement_Valid_Till_Entry = (Supplement_Valid_Date_Month.SelectedIndex+1).ToString("00") + "." + Supplement_Valid_Date_Year.SelectedItem?.ToString();
			}
				// The layer closes on every tap, so a tap from any control other than
				// Child_Set_Date closes it without saving.
				MideLor.CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
            #region error-handling
            }
            catch (Exception ex) { MideLor.debug.CoreExceptionHandler.SentryException(ex); }
            #endregion
		}
    }
}
