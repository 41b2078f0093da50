/*
 * Code-behind for a XAML page that binds to a shared page model and passes a Completed event on to
 * that model's command, with paired Track calls around construction.
 */
using System;
using MideLor.debug;
using EVTEREX.evnetixmodel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageFirst_Start : ContentPage
    {
         
        public pageFirst_Start()
        {
            CorePerformance.Track(nameof(pageFirst_Start), true);
            try
            {
                InitializeComponent();
                BindingContext = Pagemodel_Holder.Pagemodel_First_Start_Instance;

            }
            catch (Exception ex)
            {
                // Errors are reported and swallowed, so the page is still built, possibly without
                // a BindingContext.
                CoreExceptionHandler.SentryException(ex, true);
            }
            // Runs even after a failure, so the second Track call always follows the first.
            CorePerformance.Track(nameof(pageFirst_Start), false);
        }
        private void Child_Benefit_End_Number_Completed(object sender, EventArgs e)
        {
            // Uses the same holder instance as the BindingContext and runs the command with a null
            // parameter.
            EVTEREX.evnetixmodel.Pagemodel_Holder.Pagemodel_First_Start_Instance.Child_Benefit_End_Number_Set_Command.Execute(null);
        }
        
    }
}
