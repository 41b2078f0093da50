/*
 * A view whose busy-indicator button, when clicked, awaits a forced refill of the calendar list
 * and then switches the main page model to the month-detail tab. Start and end calls on the button
 * bracket that work, and any exception goes to the Sentry handler.
 */
using MideLor.debug;
using EVTEREX.evnetixmodel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EVTEREX.ic_class;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class viewTermine_Needed : ContentView
    {
        public viewTermine_Needed()
        {
            InitializeComponent();
        }

        //---ButtonWithBusyIndicator_Clicked-----------------------------------------------------
        private async void ButtonWithBusyIndicator_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The sender is cast to the button type so its start and end calls can wrap the
                // work.
                MideLor.helper.ButtonWithBusyIndicator btn = sender as MideLor.helper.ButtonWithBusyIndicator;
                btn.ButtonClickStart();
                CoreLog.debug("viewTermine_Needed ButtonWithBusyIndicator_Clicked", false);

                // This is awaited so that Change_List runs only after the forced fill has
                // finished.
                await classSystem.Calendar_List_Force_Fill_Async();
                Pagemodel_Holder.Pagemodel_Main_Instance.Change_List(TabType.Calendar_Month_Detail);

                CoreLog.debug("viewTermine_Needed ButtonWithBusyIndicator_Clicked end " + btn.Id.ToString(), false);
                btn.ButtonClickEnd();
            }
            catch (Exception ex) { MideLor.debug.CoreExceptionHandler.SentryException(ex, true); }
        }
    }
}
