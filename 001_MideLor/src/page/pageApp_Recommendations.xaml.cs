/*
 * Lists recommended apps other than this one and sends a tap to the platform's app store.
 * Construction triggers Redraw_List, which copies the qualifying entries from the shared
 * CoreRun.App_Recommendation_List into a static observable collection and binds it to the list
 * view. A null shared list makes Check_Refresh_Needed post a request to the API, store the decoded
 * list and redraw. OnAppSelected turns the chosen item into an iOS or Android store URL and opens
 * it.
 */
using MideLor.config;
using MideLor.viewmodel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageApp_Recommendations : ContentPage
    {
        /// <summary>
        /// Held statically, so all instances of the page see the same collection; each redraw swaps
        /// in a fresh one.
        /// </summary>
        private static ObservableCollection<viewmodelApp_Recommendation_List> app_Recommendation_For_Listview = new ObservableCollection<viewmodelApp_Recommendation_List>();
        internal static ObservableCollection<viewmodelApp_Recommendation_List> App_Recommendation_For_Listview
        {
            get { return app_Recommendation_For_Listview; }
            set { app_Recommendation_For_Listview = value; }
        }
        public pageApp_Recommendations()
        {
            try
            {
                // A failure in layout loading, logging or the first redraw is caught and reported,
                // and the page is still constructed.
                InitializeComponent();
                debug.CoreLog.debug("pageApp_Recommendations start");
                CoreRun.Call_Stats("New_App_Recommendation_Page");
                Redraw_List();
            }
            catch (Exception ex)
            {
                debug.CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
        private void Redraw_List()
        {
            App_Recommendation_For_Listview = new ObservableCollection<viewmodelApp_Recommendation_List>();
            if (CoreRun.App_Recommendation_List != null)
            {
                List<viewmodelApp_Recommendation_List> list = CoreRun.App_Recommendation_List;
                for (int i = 0; i < list.Count; i++)
                {
                    viewmodelApp_Recommendation_List item = list[i];
                    // Both names must differ for the item to be shown; a match on either the App
                    // Store name or the Play Store name excludes it.
                    if (CoreConfig.APP_Store_Name != item.APP_Store_Name && CoreConfig.Play_Store_Name != item.Play_Store_Name)
                    {
                        App_Recommendation_For_Listview.Add(item);
                    }
                }
            }
            else
            {
                // After the fetch, the nested Redraw_List has already replaced the static
                // collection, so the assignment below binds the refreshed one.
                Check_Refresh_Needed();
            }
            saved_properties_list.ItemsSource = App_Recommendation_For_Listview;
        }
        private void Check_Refresh_Needed()
        {
            try
            {
                Dictionary<string, string> cm = new Dictionary<string, string>() {
                    { "page", "app_recommendation" }
                };
                var res = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, cm, true);
                // Without this key nothing is stored, and the list view is left bound to an empty
                // collection.
                if (res.ContainsKey("Recommendation_List"))
                {
                    debug.CoreLog.debug("pageApp_Recommendations Sync_User_Data sync contains Child_List_From_DB_Return");
                    CoreRun.App_Recommendation_List = CoreCoding.Convert<List<viewmodelApp_Recommendation_List>>(res["Recommendation_List"]);
                    Redraw_List();
                }
            }
            catch (Exception ex)
            {
                debug.CoreExceptionHandler.SentryMideLorException(ex);
            }
        }
        async void OnAppSelected(object sender, SelectedItemChangedEventArgs args)
        {
            CoreRun.Call_Stats("New_App_Recommendation_Page_Click");
            viewmodelApp_Recommendation_List item = args.SelectedItem as viewmodelApp_Recommendation_List;
            // Setting SelectedItem to null after launching fires this handler once more with no
            // item, which ends here.
            if (item == null)
            {
                return;
            }
            string url = string.Empty;
            if (Device.RuntimePlatform == Device.iOS)
            {
                url = "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=" + item.APP_Store_Name + "&amp;onlyLatestVersion=true&amp;pageNumber=0&amp;sortOrdering=1&amp;type=Purple+Software";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                url = "https://play.google.com/store/apps/details?id=" + item.Play_Store_Name;
            }
            // Reached with an empty URL only on platforms other than iOS and Android.
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            await Launcher.OpenAsync(url);
            // Deselects the row so tapping the same app again raises a new selection.
            saved_properties_list.SelectedItem = null;
        }
    }
}
