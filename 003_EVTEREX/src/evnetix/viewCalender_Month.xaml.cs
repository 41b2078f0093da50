/*
 * Content view that loads its compiled XAML layout and binds it to the page model from
 * Pagemodel_Holder, passing any construction exception to CoreExceptionHandler instead of
 * throwing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MideLor.debug;

using EVTEREX.evnetixmodel;

using System;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class viewCalender_Month : ContentView
    {
        public viewCalender_Month()
        {
            CoreLog.debug("viewCalender_Month start");
            try
            {
                InitializeComponent();
                // Skipped when InitializeComponent throws, so a failed layout leaves the view
                // without a binding context.
                BindingContext = Pagemodel_Holder.Pagemodel_Calender_Month_Instance;
            }
            catch(Exception e)
            {
                // The exception is reported and not rethrown, so the caller gets a partly built
                // view instead of an error.
                CoreExceptionHandler.SentryException(e);
            }
        }
    }
}
