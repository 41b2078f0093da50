/*
 * Builds the slide-out menu page and turns taps on menu rows into navigation. The constructor
 * creates the menu through a dependency service, gives the shared CoreMenu_Instance view model
 * this page's MenuItemList, and binds the page to that view model, with CorePerformance timing the
 * work. A tap reads the row's bound Menu_Item, clears the shared list's selection and navigates by
 * the item's Id.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.debug;
using MideLor.viewmodel;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class menuSlideDefault : ContentPage
    {
        /// <summary>
        /// Set while a tap is being handled, so a tap that arrives before navigation returns is
        /// ignored.
        /// </summary>
        private bool Menu_Has_Click_Right_Now = false;
        public menuSlideDefault()
        {
            CorePerformance.Track("menuSlideDefault", true);
            try
            {
                DependencyService.Get<interfaces.IPage_Manager>().Create_Menu();
                InitializeComponent();
                // The view model keeps this list control so that the tap handler can reach it
                // through CoreMenu_Instance.
                CoreViewmodel.CoreMenu_Instance.Menu_CollectionView = this.MenuItemList;
                BindingContext = CoreViewmodel.CoreMenu_Instance;
            }
            catch (Exception ex)
            {
                // The exception is reported and not rethrown, so the page is still constructed.
                CoreExceptionHandler.SentryException(ex, true);
            }
            CorePerformance.Track("menuSlideDefault", false);
        }
        private async void OnMenuSelected(object sender, EventArgs e)
        {
            try
            {
                if (!Menu_Has_Click_Right_Now)
                {
                    Menu_Has_Click_Right_Now = true;
                    CoreLog.debug("menuSlideDefault OnMenuSelectedstart ");
                    // The sender is the tapped row's StackLayout, whose BindingContext is the
                    // Menu_Item that the row shows.
                    if (((StackLayout)sender).BindingContext is Menu_Item item)
                    {
                        String menu_id = item.Id;
                        CoreViewmodel.CoreMenu_Instance.Menu_CollectionView.SelectedItem = null;
                        CoreLog.debug("menuSlideDefault OnMenuSelected open " + menu_id);
                        CoreMenu.Navigate_To(menu_id);
                        
                        CoreLog.debug("menuSlideDefault OnMenuSelected end");
                        Menu_Has_Click_Right_Now = false;
                    }
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }
        private void MenuItemList_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            CoreLog.debug("menuSlideDefault MenuItemList_RemainingItemsThresholdReached");
            Task.Delay(200);
        }
    }
}
