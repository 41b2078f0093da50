/*
 * Builds the page from its compiled XAML and binds it to the page model held by
 * Pagemodel_CoreHolder, with start and stop tracking calls around the work.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MideLor.debug;
using MideLor.pagemodel;
using MideLor.render;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageUser_Forgotten_Select : ContentPage
    {
        public pageUser_Forgotten_Select()
        {
            CorePerformance.Track("UserWELSATRA pageUser_Forgotten_Select", true);

            try
            {
                InitializeComponent();

                this.BindingContext = Pagemodel_CoreHolder.Pagemodel_User_Forgotten_Select_Instance;
            }
            catch (Exception exception)
            {
                // The failure is reported rather than rethrown, so the page is still built and the
                // closing tracking call still runs.
                CoreExceptionHandler.SentryMideLorException(exception);
            }

            CorePerformance.Track("UserWELSATRA pageUser_Forgotten_Select", false);
        }
    }
}
