/*
 * Code-behind for a XAML page that binds to a shared page model held in a static holder, and runs
 * that model's command when the Completed event fires.
 */
using System;
using MideLor.debug;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageChild_Benefit_Number : ContentPage
    {
        public pageChild_Benefit_Number()
        {
            // The matching false call comes last, so it still runs if setup throws, because the
            // exception is caught.
            CorePerformance.Track("pageChild_Benefit_Number", true);

            try
            {
                InitializeComponent();

                this.BindingContext = evnetixmodel.Pagemodel_Holder.Pagemodel_First_Start_Instance;
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryException(e, true);
            }

            CorePerformance.Track("pageChild_Benefit_Number", false);
        }

        void Child_Benefit_End_Number_Completed(object sender, EventArgs e)
        {
            // Reads the holder again rather than BindingContext, so it acts on whichever instance
            // the holder holds now.
            evnetixmodel.Pagemodel_Holder.Pagemodel_First_Start_Instance.Child_Benefit_End_Number_Set_Command.Execute(null);
        }
    }
}
