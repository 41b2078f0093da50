/*
 * A debug page binds to the shared debug page model and lets the user ask the server for a test
 * push. Each button builds a small key-value payload naming this page, a push category and a
 * stored notification hash, then posts it to the configured API URL.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.InAppBilling;
using Plugin.LocalNotification;
using MideLor.config;
using MideLor.pagemodel;
using MideLor.debug;
using MideLor.helper;

namespace MideLor.debug
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageDebug_Push_Me : ContentPage
    {
        public pageDebug_Push_Me()
        {
            InitializeComponent();
            try
            {
                // The page model is one shared instance, so this page sees the same debug state as
                // other holders of it; any failure is reported instead of stopping the page from
                // building.
                BindingContext = MideLor.pagemodel.Pagemodel_CoreHolder.Pagemodel_Debug_Instance;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryMideLorException(ex);
            }
        }

        /// <summary>
        /// Several buttons share this handler. The sender picks the category, and a sender not
        /// matched below keeps the default "All".
        /// </summary>
        void Button_Clicked(object sender, EventArgs e) 
        {
            try
            {
                Dictionary<string, string> PushLanResult = new Dictionary<string, string>();
                PushLanResult["page"] = "debug_push_to_me";
                PushLanResult["Push_Cat"] = "All";
                PushLanResult["MDFID"] = CoreRun.Get<string>("Notification_UID_Hash");
                if (sender == Push_Advertise)
                {
                    PushLanResult["Push_Cat"] = "Advertise";
                }
                else if (sender == Push_Notification_Lang)
                {
                    PushLanResult["Push_Cat"] = "Notification_Lang";
                }
                else if (sender == Push_Notification_Version)
                {
                    PushLanResult["Push_Cat"] = "Notification_Version";
                }
                else if (sender == Push_Notify_Just_Show)
                {
                    PushLanResult["Push_Cat"] = "Notify_Just_Show";
                }
                else if (sender == Push_Notify_New_News)
                {
                    PushLanResult["Push_Cat"] = "Notify_New_News";
                }
                // The payload goes to the configured API URL.
                CoreAPP_API.PostJSONObjectToURL(MideLor.config.CoreConfig.API_URL, PushLanResult,true);
            }
            catch (Exception ex) { CoreExceptionHandler.SentryMideLorException(ex); }
        }
    }
}
