/*
 * Builds a Xamarin.Forms page from its compiled XAML and binds it to a shared page model, timing
 * construction and reporting failures instead of letting the constructor throw.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageUser_Self_Edit : ContentPage
    {
        public pageUser_Self_Edit()
        {
            MideLor.debug.CorePerformance.Track("UserWELSATRA pageUser_Self_Edit", true);
            try
            {
                InitializeComponent();
                BindingContext = MideLor.pagemodel.Pagemodel_CoreHolder.Pagemodel_User_Self_Edit_Instance;
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryMideLorException(ex);
            }
            // Also runs after a caught failure, closing the timing opened above under the same
            // label.
            MideLor.debug.CorePerformance.Track("UserWELSATRA pageUser_Self_Edit", false);
        }
    }
}
