/*
 * Gives every screen one shared page model per type and lets a language change swap them for fresh
 * ones. Each getter builds its model on first read and then keeps handing out that instance.
 * Reset_All disposes and nulls all the screen models, empties the calendar tab dictionaries on the
 * global model and clears the cached menu pages. It then leaves a one-shot handler on the CoreRun
 * property object. When "Language_Selected" changes, that handler rebuilds the main model on the
 * main thread and reopens the list used last. For the rebuild to happen, Reset_All must run before
 * the language property changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MideLor;
using MideLor.debug;
using EVTEREX.ic_class;
using EVTEREX.ic_tabmodel;
using Xamarin.Essentials;

namespace EVTEREX.evnetixmodel
{
    /// <summary>
    /// Holds one lazily created page model per screen of the app. Each getter uses a double-checked
    /// lock, so only one instance per type is built even if two threads ask at once. Reset_All drops
    /// the page models (e.g. before a language change), the next read builds them again.
    /// </summary>
    public static class Pagemodel_Holder
    {
        /// <summary>
        /// Each model has its own lock object, so building one model never waits on another.
        /// Reset_All takes the same lock for a model while it disposes and drops it.
        /// </summary>
        private static readonly object Pagemodel_Global_Instance_Lock = new object();
        /// <summary>
        /// Nothing in this class sets it back to null, so once built, the same global model serves
        /// every screen across language changes.
        /// </summary>
        private static Pagemodel_Global pagemodel_Global_Instance = null;
        /// <summary>
        /// The data shared by the screens (child list, tab lists, pay-date flags). It is not dropped
        /// by Reset_All, only its tab lists are emptied there.
        /// </summary>
        public static Pagemodel_Global Pagemodel_Global_Instance
        {
            get
            {
                // This null check runs without the lock, so reads after the first build never take
                // it.
                if (pagemodel_Global_Instance == null)
                {
                    lock (Pagemodel_Global_Instance_Lock)
                    {
                        // This second check runs inside the lock. A thread that waited behind the
                        // builder finds the field already set and returns that instance instead of
                        // building a second one.
                        if (pagemodel_Global_Instance == null)
                        {
                            pagemodel_Global_Instance = new Pagemodel_Global();
                        }
                        return pagemodel_Global_Instance;
                    }
                }
                else
                {
                    return pagemodel_Global_Instance;
                }
            }
        }

        /// <summary>
        /// The remaining models use the same build-once pattern as the global one. Unlike the
        /// global model, Reset_All sets these fields back to null, so the next read builds a new
        /// instance.
        /// </summary>
        private static readonly object Pagemodel_Main_Instance_Lock = new object();
        private static Pagemodel_Main pagemodel_Main_Instance = null;
        public static Pagemodel_Main Pagemodel_Main_Instance
        {
            get
            {
                if (pagemodel_Main_Instance == null)
                {
                    lock (Pagemodel_Main_Instance_Lock)
                    {
                        if (pagemodel_Main_Instance == null)
                        {
                            pagemodel_Main_Instance = new Pagemodel_Main();
                        }
                        return pagemodel_Main_Instance;
                    }
                }
                else
                {
                    return pagemodel_Main_Instance;
                }
            }
        }

        private static readonly object Pagemodel_Calender_Month_Instance_Lock = new object();
        private static Pagemodel_Calender_Month pagemodel_Calender_Month_Instance = null;
        public static Pagemodel_Calender_Month Pagemodel_Calender_Month_Instance
        {
            get
            {
                if (pagemodel_Calender_Month_Instance == null)
                {
                    lock (Pagemodel_Calender_Month_Instance_Lock)
                    {
                        if (pagemodel_Calender_Month_Instance == null)
                        {
                            pagemodel_Calender_Month_Instance = new Pagemodel_Calender_Month();
                        }
                        return pagemodel_Calender_Month_Instance;
                    }
                }
                else
                {
                    return pagemodel_Calender_Month_Instance;
                }
            }
        }

        private static readonly object Pagemodel_Calender_Month_Detail_Instance_Lock = new object();
        private static Pagemodel_Calender_Month_Detail pagemodel_Calender_Month_Detail_Instance = null;
        public static Pagemodel_Calender_Month_Detail Pagemodel_Calender_Month_Detail_Instance
        {
            get
            {
                if (pagemodel_Calender_Month_Detail_Instance == null)
                {
                    lock (Pagemodel_Calender_Month_Detail_Instance_Lock)
                    {
                        if (pagemodel_Calender_Month_Detail_Instance == null)
                        {
                            pagemodel_Calender_Month_Detail_Instance = new Pagemodel_Calender_Month_Detail();
                        }
                        return pagemodel_Calender_Month_Detail_Instance;
                    }
                }
                else
                {
                    return pagemodel_Calender_Month_Detail_Instance;
                }
            }
        }

        private static readonly object Pagemodel_Calender_Year_Instance_Lock = new object();
        private static Pagemodel_Calender_Year pagemodel_Calender_Year_Instance = null;
        public static Pagemodel_Calender_Year Pagemodel_Calender_Year_Instance
        {
            get
            {
                if (pagemodel_Calender_Year_Instance == null)
                {
                    lock (Pagemodel_Calender_Year_Instance_Lock)
                    {
                        if (pagemodel_Calender_Year_Instance == null)
                        {
                            pagemodel_Calender_Year_Instance = new Pagemodel_Calender_Year();
                        }
                        return pagemodel_Calender_Year_Instance;
                    }
                }
                else
                {
                    return pagemodel_Calender_Year_Instance;
                }
            }
        }

        private static readonly object Pagemodel_Child_Instance_Lock = new object();
        private static Pagemodel_Child pagemodel_Child_Instance = null;
        public static Pagemodel_Child Pagemodel_Child_Instance
        {
            get
            {
                if (pagemodel_Child_Instance == null)
                {
                    lock (Pagemodel_Child_Instance_Lock)
                    {
                        if (pagemodel_Child_Instance == null)
                        {
                            pagemodel_Child_Instance = new Pagemodel_Child();
                        }
                        return pagemodel_Child_Instance;
                    }
                }
                else
                {
                    return pagemodel_Child_Instance;
                }
            }
        }

        private static readonly object Pagemodel_News_Instance_Lock = new object();
        private static Pagemodel_News pagemodel_News_Instance = null;
        public static Pagemodel_News Pagemodel_News_Instance
        {
            get
            {
                if (pagemodel_News_Instance == null)
                {
                    lock (Pagemodel_News_Instance_Lock)
                    {
                        if (pagemodel_News_Instance == null)
                        {
                            pagemodel_News_Instance = new Pagemodel_News();
                        }
                        return pagemodel_News_Instance;
                    }
                }
                else
                {
                    return pagemodel_News_Instance;
                }
            }
        }

        private static readonly object Pagemodel_News_Detail_Instance_Lock = new object();
        private static Pagemodel_News_Detail pagemodel_News_Detail_Instance = null;
        public static Pagemodel_News_Detail Pagemodel_News_Detail_Instance
        {
            get
            {
                if (pagemodel_News_Detail_Instance == null)
                {
                    lock (Pagemodel_News_Detail_Instance_Lock)
                    {
                        if (pagemodel_News_Detail_Instance == null)
                        {
                            pagemodel_News_Detail_Instance = new Pagemodel_News_Detail();
                        }
                        return pagemodel_News_Detail_Instance;
                    }
                }
                else
                {
                    return pagemodel_News_Detail_Instance;
                }
            }
        }

        private static readonly object Pagemodel_First_Start_Instance_Lock = new object();
        private static Pagemodel_First_Start pagemodel_First_Start_Instance = null;
        public static Pagemodel_First_Start Pagemodel_First_Start_Instance
        {
            get
            {
                if (pagemodel_First_Start_Instance == null)
                {
                    lock (Pagemodel_First_Start_Instance_Lock)
                    {
                        if (pagemodel_First_Start_Instance == null)
                        {
                            pagemodel_First_Start_Instance = new Pagemodel_First_Start();
                        }
                        return pagemodel_First_Start_Instance;
                    }
                }
                else
                {
                    return pagemodel_First_Start_Instance;
                }
            }
        }

        /// <summary>
        /// Drops every page model (after Dispose, so none of them stays subscribed to the shared
        /// events) and empties the shared tab lists, whose keys and rows hold translated month and
        /// day names. The cached pages are dropped too, as they are bound to the old models. Called
        /// by classPage_Manager.Lang_Changed_Before, i.e. before the new language is set; once
        /// "Language_Selected" is raised the main model is built again with the list that was open,
        /// so the main page made next by Check_Flyout_Default_Page(true) shows the calendar in the
        /// new language.
        /// </summary>
        public static void Reset_All()
        {
            CoreLog.debug("Pagemodel_Holder Reset_All");
            try
            {
                // Dispose comes before the null so the old instance is released while it is still
                // reachable here. A getter blocked on this lock builds a fresh model once the lock
                // is freed.
                lock (Pagemodel_Main_Instance_Lock)
                {
                    // A model that was never built is null, so there is nothing to dispose, and
                    // setting it to null again changes nothing.
                    pagemodel_Main_Instance?.Dispose();
                    pagemodel_Main_Instance = null;
                }
                lock (Pagemodel_Calender_Month_Instance_Lock)
                {
                    pagemodel_Calender_Month_Instance?.Dispose();
                    pagemodel_Calender_Month_Instance = null;
                }
                lock (Pagemodel_Calender_Month_Detail_Instance_Lock)
                {
                    pagemodel_Calender_Month_Detail_Instance?.Dispose();
                    pagemodel_Calender_Month_Detail_Instance = null;
                }
                lock (Pagemodel_Calender_Year_Instance_Lock)
                {
                    pagemodel_Calender_Year_Instance?.Dispose();
                    pagemodel_Calender_Year_Instance = null;
                }
                lock (Pagemodel_Child_Instance_Lock)
                {
                    pagemodel_Child_Instance?.Dispose();
                    pagemodel_Child_Instance = null;
                }
                lock (Pagemodel_News_Instance_Lock)
                {
                    pagemodel_News_Instance?.Dispose();
                    pagemodel_News_Instance = null;
                }
                lock (Pagemodel_News_Detail_Instance_Lock)
                {
                    pagemodel_News_Detail_Instance?.Dispose();
                    pagemodel_News_Detail_Instance = null;
                }
                lock (Pagemodel_First_Start_Instance_Lock)
                {
                    pagemodel_First_Start_Instance = null;
                }

                // The calendar models build their tabs only while these lists are empty
                Pagemodel_Global_Instance.Tab_Calender_Month_List = new Dictionary<string, tabmodelCalender_Month>();
                // Reading Pagemodel_Global_Instance builds the global model if no screen has asked
                // for it yet, so these assignments never run on null.
                Pagemodel_Global_Instance.Tab_Calender_Month_Detail_List = new Dictionary<string, tabmodelCalender_Month_Detail>();
                Pagemodel_Global_Instance.Tab_Calender_Year = new Dictionary<string, tabmodelCalender_Year>();

                CoreMenu.Menu_Page_List.Clear();

                // Removing before adding keeps exactly one subscription when Reset_All runs twice
                // before the language is set. Removing a handler that is not subscribed does
                // nothing.
                CoreViewmodel.CoreRun_Property_Instance.PropertyChanged -= Language_Selected_Changed;
                CoreViewmodel.CoreRun_Property_Instance.PropertyChanged += Language_Selected_Changed;
            }
            catch (Exception ex)
            {
                // The exception is reported and not rethrown. If a step throws, the models reset
                // before it stay reset and the later steps do not run, which can leave the handler
                // unsubscribed.
                CoreExceptionHandler.SentryException(ex);
            }
        }

        /// <summary>
        /// Runs once after Reset_All, when the new language is set: fills the new main model with
        /// the list opened last ("Month", "Year", else the month detail), as at the app start.
        /// </summary>
        private static void Language_Selected_Changed(object sender, PropertyChangedEventArgs e)
        {
            // Changes to other properties of the same object are ignored, and the handler stays
            // subscribed until the language change arrives.
            if (e.PropertyName != "Language_Selected")
            {
                return;
            }

            CoreLog.debug("Pagemodel_Holder Language_Selected_Changed");
            // The handler unsubscribes itself at once, so it runs only once per Reset_All even if
            // the language changes again later.
            CoreViewmodel.CoreRun_Property_Instance.PropertyChanged -= Language_Selected_Changed;

            // The work is queued, so this handler returns before the list changes. Building the
            // model and switching its list then run on the main thread, whatever thread raised the
            // event.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Both checks run, but the stored value can match at most one. For example,
                    // "Year" selects Calendar_Year_List, "Month" selects Calendar_Month_List, and
                    // null or any other value keeps the month detail.
                    TabType Change_To_List = TabType.Calendar_Month_Detail;
                    if (CoreRun.Get<string>("Tab_List_Last_Open") == "Month")
                    {
                        Change_To_List = TabType.Calendar_Month_List;
                    }
                    if (CoreRun.Get<string>("Tab_List_Last_Open") == "Year")
                    {
                        Change_To_List = TabType.Calendar_Year_List;
                    }

                    // Reset_All nulled the main model, so unless a screen read it in between, this
                    // read builds a new one before Change_List runs.
                    Pagemodel_Main_Instance.Change_List(Change_To_List);
                }
                catch (Exception ex)
                {
                    // The queued work runs after the handler has returned, so its exceptions can
                    // only be caught here.
                    CoreExceptionHandler.SentryException(ex);
                }
            });
        }
    }
}
