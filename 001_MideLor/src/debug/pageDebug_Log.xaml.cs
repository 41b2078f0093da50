/*
 * Shows the lines of CoreLog.Error_Step_Log as a searchable list on a debug page. The constructor
 * splits the log into lines once, and each search, from the button or the tap shortcut, filters a
 * copy of those lines and rebinds the list and its count label.
 */
using Forms9Patch;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.debug
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class pageDebug_Log : ContentPage
	{
		List<string> Error_Step_Log_List = new();
		public pageDebug_Log()
		{
			this.InitializeComponent();
			try
			{
				// CRLF is listed before single CR or LF, so Windows line endings split once
				// instead of leaving empty lines.
				Error_Step_Log_List = Regex.Split(CoreLog.Error_Step_Log, "\r\n|\r|\n").ToList();
				Log_Search();
				this.BindingContext = MideLor.pagemodel.Pagemodel_CoreHolder.Pagemodel_Debug_Instance;
			}
			catch (Exception ex) { CoreExceptionHandler.SentryMideLorException(ex); }
		}

		private void Button_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (sender == Search_Button)
				{
					Log_Search();
				}
			}
			catch (Exception ex) { CoreExceptionHandler.SentryMideLorException(ex); }
		}

		private void Log_Search()
		{
			// Filtering a copy keeps the full line list intact for later searches.
			List<string> _Output_List = new List<string>(Error_Step_Log_List);
			if (!string.IsNullOrWhiteSpace(Text_For_Search.Text))
			{
				if (Text_Contants_Search.IsToggled)
				{
					_Output_List = _Output_List.Where(x => x.Contains(Text_For_Search.Text)).ToList();
				}

				// If both toggles are on, the filters stack, so a line must pass both.
				if (Text_Starts_With_Search.IsToggled)
				{
					// The length check stops Substring from throwing on short lines; matching
					// ignores each line's first 24 characters.
					_Output_List = _Output_List.Where(x => x.Length >= 24 && x.Substring(24).StartsWith(Text_For_Search.Text)).ToList();
				}
			}

			//Damit wird die Anzeige erstellt
			BindableLayout.SetItemsSource(log_list, _Output_List);
			Log_Count.Text = _Output_List.Count.ToString() + " entries";
		}

		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// This preset shows only lines whose text after 24 characters begins with this prefix.
			Text_For_Search.Text = "MideLor.Performance";
			Text_Contants_Search.IsToggled = false;
			Text_Starts_With_Search.IsToggled = true;
			Log_Search();
		}
	}
}
