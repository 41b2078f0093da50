/*
 * Debug page that lists stored notification records from the core database and compares their
 * count with the notification plugin's own pending and delivered lists. The constructor runs one
 * search, writes the count summary and binds the page to the shared debug page model. One click
 * handler, shared by the page's buttons, can search again, schedule a test notification, cancel
 * all notifications or dump pending ones as JSON. Exceptions in both paths go to the exception
 * handler.
 */
using MideLor.helper;
using MideLor.manager;
using MideLor.render;
using MideLor.pagemodel;

using Plugin.LocalNotification;

using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.debug
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class pageDebug_Notification : ContentPage
	{
		public pageDebug_Notification()
		{
			InitializeComponent();

			try
            {
				Notification_Search();

                // Unfiltered query, so the "Core" count covers every row whatever the search
                // fields hold.
                var notification_local_core_list = CoreDB.Query<MideLor.db.table_notification_list>("select * from notification_list where 1 order by Notification_List_DateTime_Local ASC");

                // Result blocks until each plugin task finishes; "Local" sums pending and
                // delivered, e.g. 3 pending plus 2 delivered gives "Local 5".
                Notification_Local_Count.Text = "Core " + notification_local_core_list.Count.ToString() + " Local " + (LocalNotificationCenter.Current.GetPendingNotificationList().Result.Count + LocalNotificationCenter.Current.GetDeliveredNotificationList().Result.Count).ToString() + " ";

                this.BindingContext = Pagemodel_CoreHolder.Pagemodel_Debug_Instance;
            }
			catch (Exception ex)
            {
				CoreExceptionHandler.SentryMideLorException(ex);
            }
		}

		private void Button_Clicked(System.Object sender, EventArgs e)
        {
			try
            {
				// The action is chosen by comparing the sender with each button's reference; any
				// other sender does nothing.
				if (sender == Search_Button)
                {
					Notification_Search();
                }
				else if (sender == Notification_Test)
                {
					// Scheduled for the current time plus 15 seconds.
					CoreNotification_Center.Notification_Show("", Translator.Instance["App_Name"], "Test Nachricht, die in 15 Sekunden kommt. Tippen für Webseite", "Test", DateTime.Now.AddSeconds(15), true, "https://www.app-site.example");
                }
				else if (sender == Notification_Clean_All)
                {
                    CoreNotification_Manager.Cancel_All_Notification();
                }
				else if (sender == Notification_Readout_All)
                {
                    Notification_Readout_All_JSON.IsVisible = true;

                    Notification_Readout_All_JSON.Text = CoreCoding.SerializeToJson(LocalNotificationCenter.Current.GetPendingNotificationList().Result);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

		void Notification_Search()
        {
			// Clauses are appended after "where 1", so the statement stays valid when no filter is
			// set.
			string sql = "";
			List<object> sql_parameters = new List<object>();

			if (!string.IsNullOrWhiteSpace(Type_For_Search.Text))
            {
				sql = sql + " and Notification_List_Type like ? ";
				// Type matches as a prefix, while the message below matches anywhere in the text.
				sql_parameters.Add(Type_For_Search.Text + "%");
            }
			if (!string.IsNullOrWhiteSpace(Message_For_Search.Text))
            {
				sql = sql + " and Notification_List_Message like ? ";
				sql_parameters.Add("%" + Message_For_Search.Text + "%");
            }

			// Parameters are added in the same order as their placeholders, which the positional ?
			// binding needs.
			List<MideLor.db.table_notification_list> notification_list_data = CoreDB.Query<MideLor.db.table_notification_list>("select * from notification_list where 1 " + sql + " order by Notification_List_DateTime_Local ASC", sql_parameters.ToArray());

			// Each search replaces the items previously shown in the layout.
			BindableLayout.SetItemsSource(this.notification_list, notification_list_data);

			this.Notification_Count.Text = notification_list_data.Count.ToString() + " Notifications";
		}
	}
}
