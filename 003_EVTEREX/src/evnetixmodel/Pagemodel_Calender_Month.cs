/*
 * Supplies the monthly calendar page with one tab per month and a text-link ad slot, and raises
 * PropertyChanged for bound views. The constructor hooks the no-ads event and starts an ad refresh
 * on a background task. It builds tabs only while the shared Tab_Calender_Month_List on
 * Pagemodel_Global_Instance is empty. Refresh_All_Tabs writes its tab dictionary back to that
 * shared list and picks Selected_Tab from the index held by Pagemodel_Main_Instance. Dispose has
 * to be called to detach the ad event handler.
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
using MideLor.helper;

using Xamarin.Essentials;
using Xamarin.Forms;

using MideLor.ads;
using MideLor.debug;

using EVTEREX.ic_helper;
using EVTEREX.ic_tabmodel;



namespace EVTEREX.evnetixmodel
{
    public class Pagemodel_Calender_Month : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_Calender_Month OnPropertyChanged " + e.PropertyName);
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Assigns and notifies only when EqualityComparer&lt;T&gt;.Default sees a difference, so
        /// writing Ad_Textlink_Visible true while it is already true sends nothing.
        /// </summary>
        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                CoreLog.debug("Pagemodel_Calender_Month SetPropertyField " + propertyName);
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        bool Initialized = false;

        public void Dispose()
        {
            // While the handler is attached, the event source holds a delegate to this instance,
            // which keeps it reachable and still refreshing its ad slot on each change.
            MideLor.CrossCoreAds.On_NoAds_Change -= Ad_List_PropertyChanged;
        }

        public ObservableCollection<TabItem> Tab_Page_List = new ObservableCollection<TabItem>();
        tabmodelCalender_Month selected_Tab;

        ContentView ad_Textlink_Content;
        bool ad_Textlink_Visible = true;

        public Pagemodel_Calender_Month()
        {
            try
            {
                if (!Initialized)
                {
                    Initialized = true;

                    CoreLog.debug("Pagemodel_Calender_Month init");

                    MideLor.CrossCoreAds.On_NoAds_Change += Ad_List_PropertyChanged;

                    Refresh_Ad_View();

                    // When an earlier instance already filled the shared list, this one skips the
                    // rebuild and keeps an empty Tab_Page_List and a null Selected_Tab until
                    // Refresh_All_Tabs is called.
                    if (Pagemodel_Holder.Pagemodel_Global_Instance.Tab_Calender_Month_List.Count == 0)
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

        public void Refresh_All_Tabs()
        {
            CoreLog.debug("Pagemodel_Calender_Month Refresh_All_Tabs");

            try
            {
                // Keys are the tab captions, and the ContainsKey checks skip a caption already
                // added, so each caption appears once.
                Dictionary<string, tabmodelCalender_Month> oTabs = new Dictionary<string, tabmodelCalender_Month>();

                DateTime oDateToCheck = MideLor.CoreClock.DateTimeNow(MideLor.CoreClockFormat.Date);

                string sTab_Year_Ext = "";
                string sTabKey = "";

                // With the flag set, September to December of this year come first with a year
                // suffix, then all twelve months of next year with its suffix, 4 + 12 = 16 tabs;
                // without it, the result is twelve unsuffixed tabs for this year.
                if (Pagemodel_Holder.Pagemodel_Global_Instance.Got_New_Pay_Date_New_Year == true)
                {
                    sTab_Year_Ext = " " + oDateToCheck.Year.ToString();

                    for (int iMonth = 9; iMonth <= 12; iMonth++)
                    {
                        sTabKey = MideLor.CoreClock.getMonthName(iMonth, CultureInfo.CurrentCulture, App.CultureInfoDE) + sTab_Year_Ext;

                        if (oTabs.ContainsKey(sTabKey) == false)
                        { oTabs.Add(sTabKey, new tabmodelCalender_Month(new DateTime(oDateToCheck.Year, iMonth, 1))); }
                    }

                    oDateToCheck = oDateToCheck.AddYears(1);
                    sTab_Year_Ext = " " + oDateToCheck.Year.ToString();
                }

                for (int iMonth = 1; iMonth <= 12; iMonth++)
                {
                    sTabKey = MideLor.CoreClock.getMonthName(iMonth, CultureInfo.CurrentCulture, App.CultureInfoDE) + sTab_Year_Ext;

                    if (oTabs.ContainsKey(sTabKey) == false)
                    { oTabs.Add(sTabKey, new tabmodelCalender_Month(new DateTime(oDateToCheck.Year, iMonth, 1))); }
                }

                ObservableCollection<TabItem> oTabs2 = new ObservableCollection<TabItem>();
                foreach (var oTab2 in oTabs)
                { oTabs2.Add(new TabItem(oTab2.Key)); }
                Tab_Page_List = oTabs2;

                // Reuses the main page model's index when it fits: with 12 tabs, index 5 passes
                // (11 >= 5) and picks the sixth entry, while index 14 falls back to the first.
                // ElementAt walks the same dictionary that produced oTabs2, so the model matches
                // the caption at that position.
                if ((oTabs2.Count - 1) >= Pagemodel_Holder.Pagemodel_Main_Instance.Tab_Page_Selected)
                {
                    Selected_Tab = oTabs.ElementAt(Pagemodel_Holder.Pagemodel_Main_Instance.Tab_Page_Selected).Value;
                }
                else
                {
                    Selected_Tab = oTabs.ElementAt(0).Value;
                }

                // Published last, so an exception earlier leaves the shared list unchanged.
                Pagemodel_Holder.Pagemodel_Global_Instance.Tab_Calender_Month_List = oTabs;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }

        // --------------------------------------------------------
        // Selected_Tab
        // --------------------------------------------------------
        public tabmodelCalender_Month Selected_Tab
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
            // Runs off the UI thread and posts each property write to the main thread, so
            // visibility can turn true before the content view arrives.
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
                    InternalAdsTextlinkView.SubCode = "Calendar_Month";
                    if (Device.RuntimePlatform == Device.iOS)
                    { InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_iOS; }
                    else
                    { InternalAdsTextlinkView.Placement_ID = MideLor.config.CoreAdsConfig.InternalAds_Textlink_Placement_ID_Android; }
                    InternalAdsTextlinkView.LoadAd();

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Each refresh that allows ads replaces the content with a new Textview;
                        // the hide branch only clears visibility and leaves the last view in
                        // place.
                        Ad_Textlink_Content = InternalAdsTextlinkView;
                    });
                }
                else
                {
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

        public bool Child_Benefit_End_Number_Change_Box_Visible
        {
            get
            {
                // Shows the box when the stored Child_Benefit_End_Number is empty or exactly "50"
                // and hides it for any other value. The value is read on every get, and this class
                // never raises a change notification for it.
                if (MideLor.CoreRun.Get<string>("Child_Benefit_End_Number") != "" && MideLor.CoreRun.Get<string>("Child_Benefit_End_Number") != "50")
                { return false; }
                else
                { return true; }
            }
        }

        /// <summary>
        /// The expression body builds a new Command on every read; running it navigates by the name
        /// pageChild_Benefit_Number.
        /// </summary>
        public ICommand Child_Benefit_End_Number_Change_Command => new Command(() =>
        {
            MideLor.CoreMenu.Navigate_To("pageChild_Benefit_Number");
        });
    }
}
