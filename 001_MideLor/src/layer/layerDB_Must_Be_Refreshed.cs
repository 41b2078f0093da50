/*
 * Page shown when the database must be refreshed; its button swaps the visible panels, starts
 * filling the empty database through the platform's IDB_Manager service on the main thread, and
 * closes the page.
 */
namespace MideLor.layer
{
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class layerDB_Must_Be_Refreshed : MideLor.helper.LayerPage
	{
		public layerDB_Must_Be_Refreshed ()
		{
			MideLor.debug.CoreLog.debug("layerDB_Must_Be_Refreshed start", false);
			// A failure while building the page is reported through SentryException, not thrown to
			// the caller.
			try {
				InitializeComponent();

				DB_Must_Be_Refreshed_Button.ButtonCommand = new Xamarin.Forms.Command(() => {
					Need_To_Getting_Content.IsVisible = false;
					Getting_Content.IsVisible = true;
					Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => Xamarin.Forms.DependencyService.Get<MideLor.interfaces.IDB_Manager>().Fill_Empty_DB_By_User());
					// The page closes itself through the shared layer navigation.
					CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
				});

			} catch (System.Exception ex) { MideLor.debug.CoreExceptionHandler.SentryException(ex, true); }
		}
	}
}
