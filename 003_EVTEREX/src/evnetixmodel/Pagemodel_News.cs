/*
 * Keeps the news list for the news page: rows of the local news_list table, newest first, wrapped
 * as viewmodelNews items in an observable collection. The constructor loads that table at once. On
 * a background task it then asks the server for fresh news when a day or more has passed since the
 * stored News_Last_Update_DateTime. A successful reply replaces the whole table and reloads the
 * list, so the list is always rebuilt from the table.
 */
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
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Forms9Patch;
using EVTEREX.ic_helper;
using EVTEREX.ic_viewmodel;

namespace EVTEREX.evnetixmodel
{
    public class Pagemodel_News : INotifyPropertyChanged
    {
        bool Initialized = false;

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                CoreLog.debug("Pagemodel_News OnPropertyChanged " + e.PropertyName);
                PropertyChangedEventHandler changed = PropertyChanged;

                if (changed != null)
                {
                    changed(this, e);
                }
            }

            //                                             equality check    update           notify
            protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
            {
                // Raises PropertyChanged only when the default comparer sees a change.
                if (!EqualityComparer<T>.Default.Equals(field, newValue))
                {
                    field = newValue;
                    OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
                }
            }

            public void Dispose()
            {

            }

        private ObservableCollection<viewmodelNews> news_List_OC = new ObservableCollection<viewmodelNews>();
        

        public Pagemodel_News()
            {
                try
                {
                    if (!Initialized)
                    {
                        Initialized = true;
                        CoreLog.debug("Pagemodel_News init");
                        // Refresh_News_List contains no await, so it runs to completion here
                        // before the task starts. When the table is empty it has already moved the
                        // timestamp back two days, which makes the background check download at
                        // once.
                        Refresh_News_List();
                        Task.Run(async () =>
                        {
                            Check_Refresh_Content();
                        });
                    }
                }
                catch (Exception e) { CoreExceptionHandler.SentryException(e); }
            }

        public ObservableCollection<viewmodelNews> News_List_OC
        {
            get { return news_List_OC; }
            set
            {
                // Unlike SetPropertyField, this always notifies, even when the same instance is
                // assigned.
                news_List_OC = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(News_List_OC)));
            }

        }

        private async Task<Boolean> Refresh_News_List()
        {
            try
            {
                CoreLog.debug("Pagemodel_News Refresh_News_List");
                // The list is built in a local that shadows the property, then swapped in on the
                // main thread in one assignment, so bindings see one replacement instead of one
                // event per item.
                var News_List_OC = new ObservableCollection<viewmodelNews>();

                // The condition is always true, so every row is read, newest News_DateTime first.
                string SQL_Query = "SELECT * FROM news_list where 1 order by News_DateTime DESC";

                List<table_news_list> tempResult = CoreDB.Query<table_news_list>(SQL_Query);

                if (tempResult.Count > 0)
                {
                    foreach (var v in tempResult)
                    {
                        News_List_OC.Add(new viewmodelNews(v));
                    }
                }
                else
                {
                    // An empty table backdates the last update by two days, so the next check
                    // finds a difference of at least one day and downloads.
                    CoreRun.Save<DateTime>("News_Last_Update_DateTime", CoreClock.DateTimeNow().AddDays(-2));
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.News_List_OC = News_List_OC;
                });
                return true;
            }
            catch (Exception e) { CoreExceptionHandler.SentryException(e); }
            // Returns true on success and on failure alike; errors are reported and swallowed.
            return true;
        }

        private void Check_Refresh_Content()
        {
            CoreLog.debug("Pagemodel_News Check_Refresh_Content start");
            try
            {
                // A first run has no stored time, so it is backdated two days to force a download.
                if (!CorePreferences.ContainsKey("News_Last_Update_DateTime"))
                {
                    CoreRun.Save<DateTime>("News_Last_Update_DateTime", CoreClock.DateTimeNow().AddDays(-2));
                }
                DateTime LastUpdate = CoreRun.Get<DateTime>("News_Last_Update_DateTime");
                CoreLog.debug("News_Last_Update_DateTime is " + LastUpdate);

                if (CoreClock.getDaysDiffs(LastUpdate) >= 1)
                {
                    // The new time is saved before the request, so a failed or rejected download
                    // is not retried until the day check passes again.
                    CoreRun.Save<DateTime>("News_Last_Update_DateTime", CoreClock.DateTimeNow());
                    //--> Download News set and refresh view
                    Dictionary<string, object> API_Return = new Dictionary<string, object>();

                    Dictionary<string, string> postData = new Dictionary<string, string>
                    {
                        { "page", "kg_news" }
                    };

                    // Posts page=kg_news to the configured API address and reads the reply as a
                    // key-value map.
                    API_Return = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, postData);
                    
                    if (API_Return.ContainsKey("Status"))
                    {
                        switch (API_Return["Status"].ToString())
                        {
                            // Only status "1" changes anything: all rows are deleted, the
                            // News_List entry is converted to table rows and inserted, and the
                            // list is rebuilt. Any other status, or a reply without Status, leaves
                            // the table as it was.
                            case "1":
                                CoreDB.Execute("delete from news_list where 1");
                                List<table_news_list> tempResult = CoreCoding.Convert<List<table_news_list>>(API_Return["News_List"]);
                                CoreDB.InsertAll(tempResult, true);
                                Refresh_News_List();
                                break;
                        }
                    }
                }
            }
            catch (Exception e) { CoreExceptionHandler.SentryException(e); }

        }
    }
}
