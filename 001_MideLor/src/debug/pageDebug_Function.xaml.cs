/*
 * Debug page bound to the shared debug pagemodel, with one click handler that picks its action by
 * which button raised the event. Each branch stores a setting, clears a cached value or timestamp,
 * or starts a diagnostic action: mailing the database files, building a clean copy database,
 * forcing a user sync or posting a test API request. Any exception from the binding or from a
 * branch goes to the core exception handler instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MideLor.config;
using MideLor.interfaces;
using MideLor.pagemodel;
using MideLor.render;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.debug
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class pageDebug_Function : ContentPage
	{
		public pageDebug_Function()
		{
			InitializeComponent();

			try
			{
				// The context is wrapped in its own try, so a failing holder lookup is reported
				// and the page still opens without a binding context.
				this.BindingContext = Pagemodel_CoreHolder.Pagemodel_Debug_Instance;
			}
			catch (Exception ex)
			{
				CoreExceptionHandler.SentryMideLorException(ex);
			}
		}

		void Button_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (sender == Ad_Activate)
				{
					CoreRun.Save<bool>("Ads_Allowed_Show", true);
					// Called after the save in both ad branches, so the change notification
					// follows the new stored value.
					CrossCoreAds.MOn_NoAds_Change();
				}
				else if (sender == Ad_Deactivate)
				{
					CoreRun.Save<bool>("Ads_Allowed_Show", false);
					CrossCoreAds.MOn_NoAds_Change();
				}
				else if (sender == Internel_Banner_Reset)
				{
					CoreRun.Save<string>("IADSBanner", "");
					CoreRun.Save<string>("banner.png", "");
				}
				else if (sender == Internel_Textlink_Reset)
				{
					CoreRun.Save<string>("IADSTextlink", "");
				}
				else if (sender == Activate_Debug)
				{
					// The marker file is created only when absent, while the in-memory flag is set
					// either way.
					if (!File.Exists(CoreLog.Debug_Log_Activate_Path))
						File.Create(CoreLog.Debug_Log_Activate_Path);

					CoreLog.Debug_Log_Active = true;
				}
				else if (sender == Backup_DB_Send)
				{
					EmailMessage message = new EmailMessage();
					message.Subject = "Datenbank Backup AV" + AppInfo.VersionString + " DBV" + CoreDB.DB_Version_Now.ToString();
					message.Body = "Datenbank Backup AV" + AppInfo.VersionString + " DBV" + CoreDB.DB_Version_Now.ToString();
					message.To = new List<string>{"backup@devteam.example"};
					var Path_Now = CoreDB.Get_Path_Right_Now();
					message.Attachments.Add(new EmailAttachment(Path_Now));
					// The database path plus its -shm and -wal companions are attached so the
					// SQLite write-ahead files are sent along with it.
					message.Attachments.Add(new EmailAttachment(Path_Now + "-shm"));
					message.Attachments.Add(new EmailAttachment(Path_Now + "-wal"));

					Xamarin.Essentials.Email.ComposeAsync(message);
				}
				else if (sender == Clean_DB_Create)
				{
					CoreDB.Create_Clean_DB_For_Copy();
				}
				else if (sender == Reset_User_Sync_DateTime)
				{
					// MinValue is stored before the forced sync, so the last sync time reads
					// earlier than any real date.
					CoreRun.Save<DateTime>("User_Last_Sync_DateTime", DateTime.MinValue);

					DependencyService.Get<IUser_Manager>().Sync_User_Data(true);
				}
				else if (sender == Reset_Billing_Check_DateTime)
				{
					CoreRun.Save<DateTime>("Ads_Allowed_Show_Last_DateTime", DateTime.MinValue);
				}
				else if (sender == Sentry_Test_Event)
				{
					Sentry_Test_Event_Throw();
				}
				else if (sender == Test_API)
				{
					Dictionary<string, string> Derp = new Dictionary<string, string>();
					Derp["page"] = "test_api";
					// The payload has a single entry, page set to test_api.
					CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, Derp, true);
				}
			}
			catch (Exception ex)
			{
				CoreExceptionHandler.SentryMideLorException(ex);
			}
		}

		void Sentry_Test_Event_Throw()
		{
			try
			{
				// Thrown and caught at once, so the handler gets a real exception with a stack
				// trace, passing true as its second argument.
				throw new Exception("Test Event");
			}
			catch (Exception ex)
			{
				CoreExceptionHandler.SentryException(ex, true);
			}
		}
	}
}
