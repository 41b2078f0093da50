/*
 * Xamarin.Forms view that loads its compiled XAML and binds it to the page model read from
 * Pagemodel_Holder; any exception during setup is caught and handed to CoreExceptionHandler within
 * the constructor.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class viewCalender_Month_Detail : ContentView
    {
        public viewCalender_Month_Detail()
        {
            MideLor.debug.CoreLog.debug("viewCalender_Month_Detail start", false);
            try
            {
                InitializeComponent();
                this.BindingContext = evnetixmodel.Pagemodel_Holder.Pagemodel_Calender_Month_Detail_Instance;
            }
            catch (Exception e)
            {
                // If InitializeComponent throws, the BindingContext assignment is skipped and the
                // view stays unbound.
                MideLor.debug.CoreExceptionHandler.SentryException(e, true);
            }
        }
    }
}
