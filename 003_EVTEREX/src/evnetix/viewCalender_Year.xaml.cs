/*
 * Builds the year calendar view from its compiled XAML, binds it to the page model from
 * Pagemodel_Holder, and hands any construction exception to CoreExceptionHandler instead of
 * rethrowing it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EVTEREX.evnetixmodel;
using MideLor.debug;

namespace EVTEREX.evnetix {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class viewCalender_Year : ContentView {
        public viewCalender_Year() {
            CoreLog.debug ("viewCalender_Year start", false);
            try {
                InitializeComponent ();
                // If InitializeComponent throws, this assignment is skipped and the view has no
                // binding context.
                BindingContext = Pagemodel_Holder.Pagemodel_Calender_Year_Instance;
            } catch (Exception e) {
                CoreExceptionHandler.SentryException (e, true);
            }
        }
    }
}
