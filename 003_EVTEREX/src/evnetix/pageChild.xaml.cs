/*
 * Code-behind for the child page, bound to Pagemodel_Holder.Pagemodel_Child_Instance. The
 * constructor builds the XAML, gives the child list a card template whose taps return to
 * OnChildSelected, and makes the supplement date entry open a date layer instead of taking input.
 * A tapped card's row goes to Child_Edit_Show, then the page scrolls to the top. Exceptions are
 * reported through CoreExceptionHandler.SentryException rather than thrown.
 */
using MideLor;
using MideLor.debug;
using EVTEREX.ic_layer;
using EVTEREX.evnetixmodel;
using EVTEREX.ic_viewmodel;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class pageChild : ContentPage
	{
		public pageChild()
		{
			try
			{
				this.InitializeComponent();
				CoreLog.debug("pageChild start", false);

                NavigationPage.SetHasBackButton(this, true);

				// Each child card is built by ChildItemTemplate; its taps come back to OnChildSelected.
				BindableLayout.SetItemTemplate(Child_List_Layout, new DataTemplate(() => new ChildItemTemplate { root = this }.LoadDataTemplate()));

				// Focus is dropped on the main thread so the entry is never typed into; the date
				// is picked in the opened layer.
				Child_Supplement_Valid_Till_Entry.Focused += async (sender, e) =>
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						Child_Supplement_Valid_Till_Entry.Unfocus();
					});

					MideLor.CoreViewmodel.CoreLayerNavigation_Instance.Open(new layerChild_Supplement_Date());
				};

				Refresh_Listview();
				this.BindingContext = Pagemodel_Holder.Pagemodel_Child_Instance;
			}
			catch (Exception ex)
			{
				CoreExceptionHandler.SentryException(ex, true);
			}
		}

		void Refresh_Listview()
		{
			CoreLog.debug("pageChild Refresh_Listview start " + Pagemodel_Holder.Pagemodel_Global_Instance.Child_List_OC.Count.ToString(), false);

			try
			{
                CoreLog.debug("pageChild Refresh_Listview start 2", false);

				string Child_Benefit_End_Number = "";
				// The key is checked first so CoreRun.Get runs only when a stored value exists;
				// otherwise the string stays empty.
				if (CorePreferences.ContainsKey("Child_Benefit_End_Number"))
				{
					Child_Benefit_End_Number = CoreRun.Get<string>("Child_Benefit_End_Number", null, false);
				}

				CoreLog.debug("pageChild Refresh_Listview start 4", false);
			}
			catch (Exception ex)
			{
				CoreExceptionHandler.SentryException(ex, true);
			}
		}

		private async void OnChildSelected(object sender, EventArgs e)
		{
			CoreLog.debugJSON("pageChild OnChildSelected", e, false);

			try
			{
				// A sender that is not a StackLayout throws and is reported by the catch; a
				// context that is not a row gives null and nothing happens.
				var selectedRow = ((StackLayout)sender).BindingContext as viewmodelChild_List_Row;

				if (selectedRow != null)
				{
					Pagemodel_Holder.Pagemodel_Child_Instance.Child_Edit_Show(selectedRow);
					// The jump to the top is immediate, without animation.
					await this.Content_Scroll.ScrollToAsync(0, 0, false);
				}
			}
			catch (Exception ex)
			{
				CoreExceptionHandler.SentryException(ex, true);
			}
		}

		private void FFK_Tapped(object sender, EventArgs e)
		{
			string appId = "YOUR_ANDROID_APP_ID"; //Android

			// Every platform other than iOS keeps the Android id.
			if (Device.RuntimePlatform == "iOS")
			{
				appId = "YOUR_IOS_APP_ID"; //iOS
			}

			CrossCoreStore.Current.Open_Store(appId);
		}
	}
}
