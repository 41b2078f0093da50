/*
 * Supplies the yearly calendar page with one tab per year, a text-link ad slot and payout text
 * driven by the stored Child_Benefit_End_Number, and raises PropertyChanged for bound views. The
 * constructor hooks the no-ads event, starts a background ad refresh and builds tabs only while
 * the shared Tab_Calender_Year on Pagemodel_Global_Instance is empty. Refresh_All_Tabs writes its
 * dictionary back to that shared member and picks Selected_Tab from the index on
 * Pagemodel_Main_Instance. Dispose detaches the ad handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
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
    public class Pagemodel_Calender_Year : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_Calender_Year OnPropertyChanged " + e.PropertyName);
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises PropertyChanged only when EqualityComparer&lt;T&gt;.Default sees a difference, so
        /// repeating a value is silent.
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
            // Until this runs, the event source keeps a delegate to this instance and re-runs its
            // ad refresh on every change.
            MideLor.CrossCoreAds.On_NoAds_Change -= Ad_List_PropertyChanged;
        }

        public ObservableCollection<TabItem> Tab_Page_List = new ObservableCollection<TabItem>();
        tabmodelCalender_Year selected_Tab;

        ContentView ad_Textlink_Content;
        bool ad_Textlink_Visible = true;

        public Pagemodel_Calender_Year()
        {
            try
            {
                if (!Initialized)
                {
                    Initialized = true;

                    CoreLog.debug("Pagemodel_Calender_Year init");

                    MideLor.CrossCoreAds.On_NoAds_Change += Ad_List_PropertyChanged;

                    Refresh_Ad_View();

                    // With the shared member already filled, this instance keeps an empty
                    // Tab_Page_List and a null Selected_Tab until Refresh_All_Tabs is called.
                    if (Pagemodel_Holder.Pagemodel_Global_Instance.Tab_Calender_Year.Count == 0)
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
            CoreLog.debug("Pagemodel_Calender_Year Refresh_All_Tabs");

            try
            {
                Dictionary<string, tabmodelCalender_Year> oTabs = new Dictionary<string, tabmodelCalender_Year>();

                DateTime oDateToCheck = MideLor.CoreClock.DateTimeNow(MideLor.CoreClockFormat.Date);

                string sTab_Year_Ext = "";
                string sTabKey = "";

                // With the flag set, there is a tab for this year and one for next year, both
                // captioned with the translated Nav_Year_List text plus the year. With the flag
                // clear, there is one tab for this year with no year in its caption.
                if (Pagemodel_Holder.Pagemodel_Global_Instance.Got_New_Pay_Date_New_Year == true)
                {
                    sTab_Year_Ext = " " + oDateToCheck.Year.ToString();
                    sTabKey = MideLor.helper.Translator.Instance["Nav_Year_List"] + sTab_Year_Ext;
                    // The dictionary is still empty at this point, so this check always adds; next
                    // year's caption differs by its suffix.
                    if (oTabs.ContainsKey(sTabKey) == false)
                    { oTabs.Add(sTabKey, new tabmodelCalender_Year(oDateToCheck.Year)); }

                    oDateToCheck = oDateToCheck.AddYears(1);
                    sTab_Year_Ext = " " + oDateToCheck.Year.ToString();
                }

                // Runs in both cases; after the flag branch, oDateToCheck has moved one year
                // ahead.
                sTabKey = MideLor.helper.Translator.Instance["Nav_Year_List"] + sTab_Year_Ext;
                if (oTabs.ContainsKey(sTabKey) == false)
                { oTabs.Add(sTabKey, new tabmodelCalender_Year(oDateToCheck.Year)); }
                    
                ObservableCollection<TabItem> oTabs2 = new ObservableCollection<TabItem>();
                foreach (var oTab2 in oTabs)
                { oTabs2.Add(new TabItem(oTab2.Key)); }
                Tab_Page_List = oTabs2;

                // With the flag set there are 2 tabs: index 1 passes (1 >= 1) and selects next
                // year, while index 2 falls back to the first tab. Without the flag there is one
                // tab, and any larger index also selects it.
                if ((oTabs2.Count - 1) >= Pagemodel_Holder.Pagemodel_Main_Instance.Tab_Page_Selected)
                {
                    Selected_Tab = oTabs.ElementAt(Pagemodel_Holder.Pagemodel_Main_Instance.Tab_Page_Selected).Value;
                }
                else
                {
                    Selected_Tab = oTabs.ElementAt(0).Value;
                }

                // Written last, so an exception earlier leaves the shared member unchanged.
                Pagemodel_Holder.Pagemodel_Global_Instance.Tab_Calender_Year = oTabs;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }

        // --------------------------------------------------------
        // Selected_Tab
        // --------------------------------------------------------
        public tabmodelCalender_Year Selected_Tab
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
            // Runs off the UI thread, and each property write is posted to the main thread; the
            // hide branch leaves any earlier Ad_Textlink_Content in place.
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
                    InternalAdsTextlinkView.SubCode = "Calendar_Year";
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
                // Visible when the stored number is empty or exactly "50"; any other value hides
                // the box. No change notification is raised for it.
                if (MideLor.CoreRun.Get<string>("Child_Benefit_End_Number") != "" && MideLor.CoreRun.Get<string>("Child_Benefit_End_Number") != "50")
                { return false; }
                else
                { return true; }
            }
        }

        /// <summary>
        /// Each read of the property builds a new Command that navigates by the name
        /// pageChild_Benefit_Number.
        /// </summary>
        public ICommand Child_Benefit_End_Number_Change_Command => new Command(() =>
        {
            MideLor.CoreMenu.Navigate_To("pageChild_Benefit_Number");
        });

        public bool Year_Payout_Text_Box_Text_Visible
        {
            get
            {
                // Exact inverse of Child_Benefit_End_Number_Change_Box_Visible: true only for a
                // stored value that is neither empty nor "50".
                if (MideLor.CoreRun.Get<string>("Child_Benefit_End_Number") != "" && MideLor.CoreRun.Get<string>("Child_Benefit_End_Number") != "50")
                { return true; }
                else
                { return false; }
            }
        }

        public string Year_Payout_Text_Box_Text
        {
            get
            {
                // Inserts the stored Child_Benefit_End_Number as argument 0 into the translated
                // Year_Payout_Text; the text is rebuilt on each get.
                return string.Format(MideLor.helper.Translator.Instance["Year_Payout_Text"], MideLor.CoreRun.Get<string>("Child_Benefit_End_Number"));
            }
        }
    }
}
