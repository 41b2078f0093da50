/*
 * Shows the slide-out menu page for when no user is signed in and turns item taps into navigation.
 * The constructor asks the platform page manager to create the menu before InitializeComponent. It
 * then stores MenuItemList on the shared CoreMenu_Instance and binds the page to that instance.
 * Taps read the tapped StackLayout's Menu_Item, clear the selection and navigate by its Id.
 */
using MideLor.helper;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class menuSlideNoUser : ContentPage
    {
        /// <summary>
        /// Set while a tap is being handled, so a second tap that arrives in that time returns at
        /// once.
        /// </summary>
        bool Menu_Has_Click_Right_Now = false;

        public menuSlideNoUser()
        {
            debug.CorePerformance.Track("menuSlideNoUser", true);
            try
            {
                DependencyService.Get<interfaces.IPage_Manager>().Create_Menu();

                InitializeComponent();

                // Stored so OnMenuSelected can clear the selection through the shared view model.
                CoreViewmodel.CoreMenu_Instance.Menu_CollectionView = MenuItemList;

                BindingContext = CoreViewmodel.CoreMenu_Instance;
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(ex, true);
            }
            debug.CorePerformance.Track("menuSlideNoUser", false);
        }

        private async void OnMenuSelected(object sender, EventArgs e)
        {
            try
            {
                if (Menu_Has_Click_Right_Now)
                {
                    return;
                }
                Menu_Has_Click_Right_Now = true;

                debug.CoreLog.debugJSON("menuSlideNoUser OnMenuSelected", e, false);
                var view = (StackLayout)sender;

                viewmodel.Menu_Item _selectedMenuItem = view.BindingContext as viewmodel.Menu_Item;

                if (_selectedMenuItem == null)
                {
                    return;
                }

                string Id = _selectedMenuItem.Id;

                ((SelectableItemsView)CoreViewmodel.CoreMenu_Instance.Menu_CollectionView).SelectedItem = null;

                debug.CoreLog.debug("menuSlideNoUser OnMenuSelected open " + Id, false);

                CoreMenu.Navigate_To(Id, false);

                // Cleared once Navigate_To returns, which lets later taps through again.
                Menu_Has_Click_Right_Now = false;
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(ex, true);
            }
        }

    }
}
