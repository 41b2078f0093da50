/*
 * Builds the root flyout page: the side menu is picked from the User_Can_Register flag, and the
 * given main page is wrapped in a navigation stack with the header bar colour. Each time the page
 * appears, it stores itself in the shared navigation object's FlyoutPage_Navigation.
 */
using MideLor.config;
using MideLor.debug;
using MideLor.render;
using Xamarin.Forms;

namespace MideLor.page
{
	public class indexDefault : FlyoutPage
	{
		public indexDefault(ContentPage Page_Main)
		{
			// The paired Track calls, the second with false, bracket the construction work.
			CorePerformance.Track("indexDefault");
			if (CoreUserConfig.User_Can_Register)
				Flyout = new menuSlideDefault(); //Menú lateral logeado
			else
				Flyout = new menuSlideNoUser(); //Menú lateral no logeado
			
			Detail = new NavigationPage(Page_Main)
			{
				BarBackgroundColor = CoreColor.HeaderBackgroundColor
			}; //Contenido
			
			FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
			IsGestureEnabled = CoreNavigationConfig.IsGestureEnabled;
			
			CorePerformance.Track("indexDefault", false);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// On iOS swipe-to-open is switched off on every appearance, replacing the configured
			// value set in the constructor.
			if (Device.RuntimePlatform == Device.iOS)
				IsGestureEnabled = false;

			CoreViewmodel.CoreNavigation_Instance.FlyoutPage_Navigation = this;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
	}
}
