/*
 * Builds the general settings page by loading its XAML, showing a back button, making the
 * language-change control open a new language layer, and binding the page to the project storage
 * instance; setup exceptions go to CoreExceptionHandler rather than escaping the constructor.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor;
using AiForms.Renderers;
using MideLor.debug;

namespace EVTEREX.evnetix
{

	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class pageSettingsGeneral : ContentPage

	{
        public pageSettingsGeneral()
		{
            CoreLog.debug("pageSettingsGeneral start");
           
			try
			{
				InitializeComponent();
				NavigationPage.SetHasBackButton(this, true);

                // The string parameter is ignored, and each run opens a fresh layer.
                Command<string> arg = new Command<string>(async _ =>
								{
                                        CoreViewmodel.CoreLayerNavigation_Instance.Open(new MideLor.layer.layerLanguage_Change());
								});
					Language_Change.Command = arg;
					BindingContext = EVTEREX.ic_appsys.ProjectViewmodel.CoreRun_Storage_Project_Instance;

				
				
            }
			catch (Exception x)
			{
                CoreExceptionHandler.SentryException(x);
			}
		}
	}
}
