/*
 * Holds the state of the main calendar screen: which view is shown, its title, its tab headers and
 * the selected tab, with PropertyChanged raised for bindings. Change_List picks the view from
 * database readiness, the sync version, the pay date flag, the child count and the stored end
 * number. It then builds that view on the main thread and copies the tab headers from the matching
 * calendar tab model. Setting Tab_Page_Selected forwards the choice to that same tab model, found
 * through Calendar_List_Is_Open. A change of Child_Benefit_End_Number on the shared CoreRun
 * property instance refreshes every calendar tab model that has tabs, and Dispose ends that
 * subscription.
 */
#nullable enable
using MideLor;
using MideLor.config;
using static MideLor.CoreDB;
using MideLor.debug;
using MideLor.helper;
using EVTEREX.ic_class;
using EVTEREX.ic_db;
using EVTEREX.evnetix;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Essentials;
using Forms9Patch;
using EVTEREX.ic_helper;
using EVTEREX.ic_viewmodel;
using EVTEREX.ic_tabmodel;
using static MideLor.CoreViewmodel;
using static EVTEREX.evnetixmodel.Pagemodel_Holder;

namespace EVTEREX.evnetixmodel
{
    public class Pagemodel_Main : INotifyPropertyChanged
    {
        /// <summary>
        /// Per-instance flag that is false on construction, so the constructor's guarded block runs
        /// once for each new object.
        /// </summary>
        bool Initialized = false;

        /// <summary>
        /// Tab headers shown by the view; Change_List replaces it with a copy of the current tab
        /// model's list, so edits here do not reach that model.
        /// </summary>
        private ObservableCollection<EVTEREX.ic_helper.TabItem> tab_Page_List = new ObservableCollection<EVTEREX.ic_helper.TabItem>();
        private int tab_Page_Selected = 0;
        /// <summary>
        /// Starts as a loading view and keeps it until Change_List sets a sync, pay-date or
        /// calendar view.
        /// </summary>
        private ContentView tab_Page = new viewLoading();
        private string main_Title = "";
        /// <summary>
        /// Plain field with no change notification; Change_List sets it to one of four fixed
        /// strings that name the branch it took.
        /// </summary>
        public string Fragment_Open = "";

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                // The handler is copied to a local first, so an unsubscribe on another thread
                // between the null check and the call cannot leave a null delegate to invoke.
                PropertyChangedEventHandler changed = PropertyChanged;

                if (changed != null)
                {
                    changed(this, e);
                }
            }

            //                                             equality check    update           notify
            protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
            {
                // Both values are logged before the comparison, so every set is logged, including
                // sets that change nothing.
                CoreLog.debug("Pagemodel_Main OnPropertyChanged " + propertyName + " from " + (field?.ToString()) + " to " + (newValue?.ToString()));
                // PropertyChanged is raised only when the default comparer sees a difference; for
                // a reference type such as ObservableCollection that means a different instance,
                // not different contents.
                if (!EqualityComparer<T>.Default.Equals(field, newValue))
                {
                    CoreLog.debug("Pagemodel_Main OnPropertyChanged " + propertyName + " is update");
                    field = newValue;
                    OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Subscribes to the shared CoreRun property instance, which then holds a reference to
            /// this object until Dispose removes the handler.
            /// </summary>
            public Pagemodel_Main()
            {
                try
                {
                    CoreLog.debug("Pagemodel_Main init start");
                    if (!Initialized)
                    {
                        Initialized = true;
                        CoreLog.debug("Pagemodel_Main init real");

                        //Property change
                        MideLor.CoreViewmodel.CoreRun_Property_Instance.PropertyChanged += CoreRun_Instance_PropertyChanged;
                    }
                }
                catch (Exception e) { CoreExceptionHandler.SentryException(e); }
            }

            /// <summary>
            /// Only Child_Benefit_End_Number is handled; other property names fall through the
            /// switch and do nothing. Exceptions are reported and swallowed.
            /// </summary>
            private void CoreRun_Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                try
                {
                    CoreLog.debug("Pagemodel_Main CoreRun_Instance_PropertyChanged " + e.PropertyName);
                    switch (e.PropertyName)
                    {
                        case "Child_Benefit_End_Number":
                            // Refreshing updates tab models bound to views, so it is queued on the
                            // main thread whatever thread raised the change. The next pay month
                            // depends on the end number, so it is looked up again first.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Pagemodel_Global_Instance.Next_Pay_Month = classSystem.SelectPayMonth();
                                Refresh_All_Tabs();
                            });
                            break;
                    }
                }
                catch (Exception e1) { CoreExceptionHandler.SentryException(e1); }
            }

            /// <summary>
            /// Each calendar tab model is refreshed only when the matching list on the global model
            /// has entries, so models never filled are skipped. The three checks are independent,
            /// so any combination of them may run.
            /// </summary>
            private void Refresh_All_Tabs()
            {
                CoreLog.debug("Pagemodel_Main Refresh_All_Tabs");

                if (Pagemodel_Global_Instance.Tab_Calender_Year.Count > 0)
                {
                    CoreLog.debug("Pagemodel_Main Refresh_All_Tabs Tab_Calender_Year");
                    Pagemodel_Calender_Year_Instance.Refresh_All_Tabs();
                }

                if (Pagemodel_Global_Instance.Tab_Calender_Month_List.Count > 0)
                {
                    CoreLog.debug("Pagemodel_Main Refresh_All_Tabs Tab_Calender_Month_List");
                    Pagemodel_Calender_Month_Instance.Refresh_All_Tabs();
                }

                if (Pagemodel_Global_Instance.Tab_Calender_Month_Detail_List.Count > 0)
                {
                    CoreLog.debug("Pagemodel_Main Refresh_All_Tabs Tab_Calender_Month_Detail_List");
                    Pagemodel_Calender_Month_Detail_Instance.Refresh_All_Tabs();
                }
            }



            public ObservableCollection<EVTEREX.ic_helper.TabItem> Tab_Page_List
            {
                get { return tab_Page_List; }
                set
                {
                    CoreLog.debug("Pagemodel_Main Tab_Page_List " + value.Count.ToString());
                    SetPropertyField(nameof(Tab_Page_List), ref tab_Page_List, value);
                }

            }

            public int Tab_Page_Selected
            {
                get { return tab_Page_Selected; }
                set
                {
                    // Two steps: store and notify the new index, then hand the tab it names to the
                    // calendar model that Calendar_List_Is_Open marks as shown.
                    // Calendar_Month_Detail, Calendar_Month_List and Calendar_Year_List each map
                    // to their own model and global list; any other value only stores the index.
                    CoreLog.debug("Pagemodel_Main Tab_Page_Selected from " + tab_Page_Selected.ToString() + " to " + value.ToString() + " open is " + Calendar_List_Is_Open.ToString());
                    SetPropertyField(nameof(Tab_Page_Selected), ref tab_Page_Selected, value);
                    if (Calendar_List_Is_Open.Equals(TabType.Calendar_Month_Detail))
                    {
                        if (Pagemodel_Global_Instance.Tab_Calender_Month_Detail_List.Count > 0)
                        {
                            // An index past the end falls back to the first entry. With 12
                            // entries, index 12 gives 13 > 12 and selects element 0, while index
                            // 11 selects element 11. Nothing is handed on when the list is empty.
                            if (Tab_Page_Selected + 1 > Pagemodel_Global_Instance.Tab_Calender_Month_Detail_List.Count)
                                Pagemodel_Calender_Month_Detail_Instance.Selected_Tab = Pagemodel_Global_Instance.Tab_Calender_Month_Detail_List.ElementAt(0).Value;
                            else
                                Pagemodel_Calender_Month_Detail_Instance.Selected_Tab = Pagemodel_Global_Instance.Tab_Calender_Month_Detail_List.ElementAt(Tab_Page_Selected).Value;
                        }
                    }
                    else if (Calendar_List_Is_Open.Equals(TabType.Calendar_Month_List))
                    {
                        if (Pagemodel_Global_Instance.Tab_Calender_Month_List.Count > 0)
                        {
                            if (Tab_Page_Selected + 1 > Pagemodel_Global_Instance.Tab_Calender_Month_List.Count)
                                Pagemodel_Calender_Month_Instance.Selected_Tab = Pagemodel_Global_Instance.Tab_Calender_Month_List.ElementAt(0).Value;
                            else
                                Pagemodel_Calender_Month_Instance.Selected_Tab = Pagemodel_Global_Instance.Tab_Calender_Month_List.ElementAt(Tab_Page_Selected).Value;
                        }

                    }
                    else if (Calendar_List_Is_Open.Equals(TabType.Calendar_Year_List))
                    {
                        if (Pagemodel_Global_Instance.Tab_Calender_Year.Count > 0)
                        {
                            if (Tab_Page_Selected + 1 > Pagemodel_Global_Instance.Tab_Calender_Year.Count)
                                Pagemodel_Calender_Year_Instance.Selected_Tab = Pagemodel_Global_Instance.Tab_Calender_Year.ElementAt(0).Value;
                            else
                                Pagemodel_Calender_Year_Instance.Selected_Tab = Pagemodel_Global_Instance.Tab_Calender_Year.ElementAt(Tab_Page_Selected).Value;
                        }

                    }
                }

            }

            public ContentView Tab_Page
            {
                get { return tab_Page; }
                set { SetPropertyField(nameof(Tab_Page), ref tab_Page, value); }
            }

            public string Main_Title
            {
                get { return main_Title; }
                set
                {
                    SetPropertyField(nameof(Main_Title), ref main_Title, value);
                }

            }

        /// <summary>
        /// Public backing field. Assigning it directly sets the view kind without a notification,
        /// while the property below raises one. It holds the view kind asked for, which Change_List
        /// may override.
        /// </summary>
        public TabType calendar_List_Selected;

        public TabType Calendar_List_Selected
        {
            get { return calendar_List_Selected; }
            set
            {
                SetPropertyField(nameof(Calendar_List_Selected), ref calendar_List_Selected, value);
            }

        }

        /// <summary>
        /// Change_List sets this inside its main-thread blocks, so it names the view actually built
        /// and can lag behind Calendar_List_Selected until that block runs.
        /// </summary>
        public TabType calendar_List_Is_Open;
        public TabType Calendar_List_Is_Open
        {
            get { return calendar_List_Is_Open; }
            set
            {
                SetPropertyField(nameof(Calendar_List_Is_Open), ref calendar_List_Is_Open, value);
            }

        }

        /// <summary>
        /// Branches in order: a database that is not ready, then Calendar_Version 0 shows the sync
        /// view, then a missing pay date for the current year shows the pay-date-needed view, and
        /// otherwise a calendar view is chosen. Calendar_None keeps the previous selection, so a
        /// call with it applies the last choice again. Exceptions are reported and swallowed.
        /// </summary>
        public void Change_List(TabType TabType_In)
        {
            CoreLog.debug("Pagemodel_Main Change_List " + TabType_In.ToString());
            try
            {
                if (CoreDB_Property.DB_Is_Perfect)
                {

                    // A value of 0 counts as not loaded, so the pay month is fetched here; the
                    // end-number handler looks it up again later.
                    if (Pagemodel_Global_Instance.Next_Pay_Month == 0)
                        Pagemodel_Global_Instance.Next_Pay_Month = classSystem.SelectPayMonth();

                    CoreLog.debug("Pagemodel_Main Change_List Child_List_OC Count");

                    if (!TabType_In.Equals(TabType.Calendar_None))
                        Calendar_List_Selected = TabType_In;

                    CoreLog.debug("Pagemodel_Main Change_List Child_List_OC Count2");
                    CoreLog.debug("Pagemodel_Main Change_List Child_List_OC Count3");

                    // Checked before the pay date flag, so a zero version shows the sync view even
                    // when pay dates exist.
                    if (CoreRun.Get<int>("Calendar_Version") == 0)
                    {
                        CoreLog.debug("Pagemodel_Main Change_List load Sync_Text");
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Tab_Page = new viewSync();
                            Fragment_Open = "Termin";
                        });
                    }
                    else if (!Pagemodel_Global_Instance.Got_Pay_Date_Year_Now)
                    {
                        CoreLog.debug("Pagemodel_Main Change_List load Termine_Needed_Title Got_Pay_Date_Year_Now " + Pagemodel_Global_Instance.Got_Pay_Date_Year_Now);
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Main_Title = Translator.Instance["Termine_Needed_Title"];
                            Tab_Page = new viewTermine_Needed();
                            Fragment_Open = "Termine_Needed";
                        });
                    }
                    else
                    {
                        // These three rules act only when the detail view is asked for and there
                        // are no children, and their order matters. The first rule switches an
                        // empty end number to the month list, and the third rule, which tests for
                        // Month_Detail, then no longer sends it to the year list. With no
                        // children, any end number other than "" or "50" lands on the year list.
                        if (Calendar_List_Selected == TabType.Calendar_Month_Detail && Pagemodel_Global_Instance.Child_List_OC.Count == 0 && CoreRun.Get<string>("Child_Benefit_End_Number") == "")
                        {
                            //Force list view on no children
                            Calendar_List_Selected = TabType.Calendar_Month_List;
                        }

                        if (Calendar_List_Selected == TabType.Calendar_Month_Detail && Pagemodel_Global_Instance.Child_List_OC.Count == 0 && CoreRun.Get<string>("Child_Benefit_End_Number") == "50")
                        {
                            //Force list view on state 50, no children
                            Calendar_List_Selected = TabType.Calendar_Month_List;
                        }

                        if (Calendar_List_Selected == TabType.Calendar_Month_Detail && Pagemodel_Global_Instance.Child_List_OC.Count == 0 && CoreRun.Get<string>("Child_Benefit_End_Number") != "50")
                        {
                            //Force year list view on no children, and not state 50
                            Calendar_List_Selected = TabType.Calendar_Year_List;
                        }

                        // Set at once here, unlike the other branches, which set it inside their
                        // main-thread blocks.
                        Fragment_Open = "Other";

                        // The detail view needs children and an end number other than "50"; a
                        // detail request with children and "50" falls through to the month list in
                        // the final else.
                        if (Calendar_List_Selected == TabType.Calendar_Month_Detail && Pagemodel_Global_Instance.Child_List_OC.Count > 0 && CoreRun.Get<string>("Child_Benefit_End_Number") != "50")
                        {
                            CoreLog.debug("Pagemodel_Main Change_List load Detail");
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Calendar_List_Is_Open = TabType.Calendar_Month_Detail;
                                // Tab_List_Last_Open is saved with each view choice, as
                                // Month_Detail, Year or Month.
                                CoreRun.Save<String>("Tab_List_Last_Open", "Month_Detail");
                                Main_Title = Translator.Instance["Calendar_Detail_Title"];
                                Tab_Page = new viewCalender_Month_Detail();

                                // The headers are copied into a new collection, so the
                                // Tab_Page_List setter sees a new instance and always notifies.
                                Tab_Page_List = new ObservableCollection<EVTEREX.ic_helper.TabItem>(Pagemodel_Calender_Month_Detail_Instance.Tab_Page_List);
                            });
                        }
                        else if (Calendar_List_Selected == TabType.Calendar_Year_List)
                        {
                            CoreLog.debug("Pagemodel_Main Change_List load Year_List");
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Calendar_List_Is_Open = TabType.Calendar_Year_List;
                                CoreRun.Save<String>("Tab_List_Last_Open", "Year");
                                Main_Title = Translator.Instance["Calendar_List_Title"];
                                Tab_Page = new viewCalender_Year();
                                Tab_Page_List = new ObservableCollection<EVTEREX.ic_helper.TabItem>(Pagemodel_Calender_Year_Instance.Tab_Page_List);
                            });
                        }
                        else
                        {

                            CoreLog.debug("Pagemodel_Main Change_List load List");
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                Calendar_List_Is_Open = TabType.Calendar_Month_List;
                                CoreRun.Save<String>("Tab_List_Last_Open", "Month");
                                Main_Title = Translator.Instance["Calendar_List_Title"];
                                Tab_Page = new viewCalender_Month();
                                Tab_Page_List = new ObservableCollection<EVTEREX.ic_helper.TabItem>(Pagemodel_Calender_Month_Instance.Tab_Page_List);
                            });

                        }

                        // The starting tab comes from Next_Pay_Month and the tab count. With 12
                        // tabs it is Next_Pay_Month itself. With 16 tabs it is Next_Pay_Month plus
                        // 4 up to 8 and minus 8 above, so 3 gives 7 and 10 gives 2. Any other
                        // count, and the year list, start at 0.
                        if (!Calendar_List_Selected.Equals(TabType.Calendar_Year_List))
                        {
                            if (Tab_Page_List.Count == 12)
                                Tab_Page_Selected = Pagemodel_Global_Instance.Next_Pay_Month;
                            else if (Tab_Page_List.Count == 16)
                            {
                                if (Pagemodel_Global_Instance.Next_Pay_Month <= 8)
                                    Tab_Page_Selected = Pagemodel_Global_Instance.Next_Pay_Month + 4;
                                else
                                    Tab_Page_Selected = Pagemodel_Global_Instance.Next_Pay_Month - 8;
                            }
                            else
                            {
                                Tab_Page_Selected = 0;
                            }
                        }
                        else
                        {
                            Tab_Page_Selected = 0;
                        }
                    }

                    CoreLog.debug("Pagemodel_Main Change_List finish");
                }
                else
                {
                    // Without a ready database only the title and fragment flag change, and
                    // Tab_Page keeps its current view, the loading view at first.
                    Main_Title = Translator.Instance["App_Name"];
                    Fragment_Open = "App_Loading_Right_Now";
                }
            }
            catch (Exception e) { CoreExceptionHandler.SentryException(e); }
        }

        /// <summary>
        /// Empties the current collection in place, which raises its own collection events rather
        /// than a Tab_Page_List property change; the tab model lists it was copied from are
        /// untouched.
        /// </summary>
        public void Clear_Tabs()
        {
            Tab_Page_List.Clear();
        }

        /// <summary>
        /// Removes the handler added in the constructor; without this the shared CoreRun property
        /// instance keeps calling this object on end-number changes.
        /// </summary>
        public void Dispose()
        {
            CoreLog.debug("Pagemodel_Main Dispose");
            //Property change
            MideLor.CoreViewmodel.CoreRun_Property_Instance.PropertyChanged -= CoreRun_Instance_PropertyChanged;
        }
    }
}
