/*
 * Shows a news list page bound to a shared news view model, and on selection hands the chosen item
 * to the shared detail view model before navigating to the detail menu entry.
 */
using EVTEREX.evnetixmodel;
using EVTEREX.ic_viewmodel;
using MideLor;
using MideLor.debug;
using MideLor.manager;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageNews : ContentPage
	{
        public pageNews()
        {
            // Paired with the false call at the end, so both tracking calls run even when
            // initialization throws.
            CorePerformance.Track("pageNews", true);

            try
            {
                InitializeComponent();

                if (MideLor.CorePreferences.ContainsKey("News_List"))
                {
                    MideLor.CoreRun.Remove("News_List");
                }

                // ViewModel Binding Declaration !
                this.BindingContext = Pagemodel_Holder.Pagemodel_News_Instance;
            }
           catch (Exception error)
            {
                // The error is reported, not rethrown, so the page is still created.
                CoreExceptionHandler.SentryException(error, true);
            }

            CorePerformance.Track("pageNews", false);
        }

        // Pop-Up - News - selected - send info to Pageview
        private async void OnNewsSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as viewmodelNews;
            // Also catches the null selection raised by the manual deselect below.
            if (item == null)
                return;

            // Assigned before navigating so the detail page finds its data.
            Pagemodel_Holder.Pagemodel_News_Detail_Instance.News_Data = item;
            CoreMenu.Navigate_To("menu_news_detail", false);

            // Manually deselect item.
            ((ListView)sender).SelectedItem = null;
        }

        void OnTapped(object sender, EventArgs e)
        {
            CoreLog.debug( "pageNews click on " + sender, false );
            // Any tap logs the sender, then launches Facebook.
            CoreLayer_Manager.Launch_Facebook();
        }
    }
}
