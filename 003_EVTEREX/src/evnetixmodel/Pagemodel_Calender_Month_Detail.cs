/*
 * Supplies the month detail calendar page with one tab per month and a text-link ad slot, and
 * raises PropertyChanged for bound views. The constructor hooks both the no-ads event and
 * PropertyChanged on Pagemodel_Global_Instance, then starts a background ad refresh. It builds
 * tabs only while the shared Tab_Calender_Month_Detail_List is empty. A Child_List_OC change on
 * the global model rebuilds all tabs, which rewrites that shared list and reselects a tab from the
 * index on Pagemodel_Main_Instance. Dispose detaches both handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;

using MideLor.ads;
using MideLor.debug;
using MideLor.helper;

using EVTEREX.ic_helper;
using EVTEREX.ic_tabmodel;



namespace EVTEREX.evnetixmodel
{
    public class Pagemodel_Calender_Month_Detail : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_Calender_Month_Detail OnPropertyChanged " + e.PropertyName);
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Repeat writes of an equal value, such as the same Selected_Tab instance again, raise
        /// nothing.
        /// </summary>
        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        bool Initialized = false;

        public void Dispose()
        {
            MideLor.CrossCoreAds.On_NoAds_Change -= Ad_List_PropertyChanged;
            // Both detachments matter: the global model's handler list holds a delegate to this
            // instance, so without this line Child_List_OC changes would keep rebuilding this
            // instance's tabs and keep it reachable.
            Pagemodel_Holder.Pagemodel_Global_Instance.PropertyChanged -= Global_PropertyChanged;
        }

        public ObservableCollection<TabItem> Tab_Page_List = new ObservableCollection<TabItem>();
        tabmodelCalender_Month_Detail selected_Tab;

        ContentView ad_Textlink_Content;
        bool ad_Textlink_Visible = true;

        public Pagemodel_Calender_Month_Detail()
        {
            try
            {
                if (!Initialized)
                {
                    Initialized = true;

                    CoreLog.debug("Pagemodel_Calender_Month_Detail init");

                    MideLor.CrossCoreAds.On_NoAds_Change += Ad_List_PropertyChanged;

                    Pagemodel_Holder.Pagemodel_Global_Instance.PropertyChanged += Global_PropertyChanged;

                    Refresh_Ad_View();

                    // Skipped when the shared list already has entries, which leaves Tab_Page_List
                    // empty and Selected_Tab null here until a Child_List_OC change or an explicit
                    // Refresh_All_Tabs call.
                    if (Pagemodel_Holder.Pagemodel_Global_Instance.Tab_Calender_Month_Detail_List.Count == 0)
                    {
                        Refresh_All_Tabs();
                    }
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }

        private void Global_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_Calender_Month Global_PropertyChanged " + e.PropertyName);
            // Only this property name triggers a rebuild. The handler runs on whatever thread
            // raised the event, and each rebuild replaces Tab_Page_List and may change
            // Selected_Tab.
            if (e.PropertyName == "Child_List_OC")
            {
                Refresh_All_Tabs();
            }
        }

        public void Refresh_All_Tabs()
        {
            CoreLog.debug("Pagemodel_Calender_Month_Detail Refresh_All_Tabs");

            try
            {
                // Captions are keys, so the ContainsKey checks keep one tab per caption.
                Dictionary<string, tabmodelCalender_Month_Detail> oTabs = new Dictionary<string, tabmodelCalender_Month_Detail>();

                DateTime oDateToCheck = MideLor.CoreClock.DateTimeNow(MideLor.CoreClockFormat.Date);

                string sTab_Year_Ext = "";
                string sTabKey = "";

                // With the flag set, September to December of this year get a year suffix, then
                // January to December of next year get its suffix, 16 tabs in all. With the flag
                // clear, the result is twelve tabs for this year with no suffix.
                if (Pagemodel_Holder.Pagemodel_Global_Instance.Got_New_Pay_Date_New_Year == true)
                {
                    sTab_Year_Ext = " " + oDateToCheck.Year.ToString();

                    for (int iMonth = 9; iMonth <= 12; iMonth++)
                    {
                        sTabKey = MideLor.CoreClock.getMonthName(iMonth, CultureInfo.CurrentCulture, App.CultureInfoDE) + sTab_Year_Ext;

                        // Each detail model gets day 1 of its month; for example, iMonth 10 yields
                        // the first of October of the current year.
                        if (oTabs.ContainsKey(sTabKey) == false)
                        { oTabs.Add(sTabKey, new tabmodelCalender_Month_Detail(new DateTime(oDateToCheck.Year, iMonth, 1))); }
                    }

                    oDateToCheck = oDateToCheck.AddYears(1);
                    sTab_Year_Ext = " " + oDateToCheck.Year.ToString();
                }

                for (int iMonth = 1; iMonth <= 12; iMonth++)
                {
                    sTabKey = MideLor.CoreClock.getMonthName(iMonth, CultureInfo.CurrentCulture, App.CultureInfoDE) + sTab_Year_Ext;

                    if (oTabs.ContainsKey(sTabKey) == false)
                    { oTabs.Add(sTabKey, new tabmodelCalender_Month_Detail(new DateTime(oDateToCheck.Year, iMonth, 1))); }
                }

                ObservableCollection<TabItem> oTabs2 = new ObservableCollection<TabItem>();
                foreach (var oTab2 in oTabs)
                { oTabs2.Add(new TabItem(oTab2.Key)); }
                Tab_Page_List = oTabs2;

                // Keeps the main page model's index if it is within range: with 16 tabs, index 15
                // passes (15 >= 15) and index 16 falls back to the first tab. ElementAt uses the
                // same enumeration that built oTabs2, so caption and model stay aligned.
                if ((oTabs2.Count - 1) >= Pagemodel_Holder.Pagemodel_Main_Instance.Tab_Page_Selected)
                {
                    Selected_Tab = oTabs.ElementAt(Pagemodel_Holder.Pagemodel_Main_Instance.Tab_Page_Selected).Value;
                }
                else
                {
                    Selected_Tab = oTabs.ElementAt(0).Value;
                }

                // Written only after selection succeeded; on an exception, the shared list keeps
                // its earlier content.
                Pagemodel_Holder.Pagemodel_Global_Instance.Tab_Calender_Month_Detail_List = oTabs;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }

        // --------------------------------------------------------
        // Selected_Tab
        // --------------------------------------------------------
        public tabmodelCalender_Month_Detail Selected_Tab
        {
            get { return selected_Tab; }
            set { SetPropertyField("Selected_Tab", ref selected_Tab, value); }
        }

        private void Ad_List_PropertyChanged(object sender, EventArgs e)
        {
            Refresh_Ad_View();
        }

        void Refresh_Ad_View()
        {
            // Work runs on a pool thread, and each property write is posted to the main thread;
            // visibility is set before the ad is built and loaded.
            Task.Run(async () =>
            {
                if (MideLor.CoreRun.Get<bool>("Ads_Allowed_Show"))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Ad_Textlink_Visible = true;
                    });

                    Textview InternalAdsTextlinkView = new Textview();

                    InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_iOS;
                    InternalAdsTextlinkView.SubCode = "Calendar_Month_Detail";
                    // The platform check sets the final Placement_ID, and SubCode tags the ad with
                    // this page.
                    if (Device.RuntimePlatform == Device.iOS)
                    { InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_iOS; }
                    else
                    { InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_Android; }
                    InternalAdsTextlinkView.LoadAd();

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Ad_Textlink_Content = InternalAdsTextlinkView;
                    });
                }
                else
                {
                    // The hide path only clears visibility and leaves any earlier
                    // Ad_Textlink_Content in place.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Ad_Textlink_Visible = false;
                    });
                }
            });
        }

        public bool Ad_Textlink_Visible
        {
            get { return ad_Textlink_Visible; }
            set { SetPropertyField("Ad_Textlink_Visible", ref ad_Textlink_Visible, value); }
        }

        public ContentView Ad_Textlink_Content
        {
            get { return ad_Textlink_Content; }
            set { SetPropertyField("Ad_Textlink_Content", ref ad_Textlink_Content, value); }
        }
    }
}
