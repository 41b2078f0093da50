/*
 * Shows a layer asking the user to repair CoreDB. Its button swaps the prompt for a progress view
 * and queues CoreDB.DB_Is_Currupt on the main thread. The page listens to CoreDB property
 * notifications and closes itself when DB_Repaired changes.
 */
using MideLor.debug;
using MideLor.helper;
using MideLor.render;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MideLor.layer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerDB_Must_Be_Repaired : LayerPage
    {
        public layerDB_Must_Be_Repaired()
        {
            CoreLog.debug("layerDB_Must_Be_Repaired start");

            try
            {
                InitializeComponent();

                // Visibility is switched first, so the progress view shows before the queued call
                // runs.
                DB_Must_Be_Repaired_Button.ButtonCommand = new Command(() =>
                {
                    Need_To_Getting_Content.IsVisible = false;
                    Getting_Content.IsVisible = true;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        CoreDB.DB_Is_Currupt();
                    });
                });

                CoreDB.CoreDB_Property.PropertyChanged += CoreDB_PropertyChanged;
            }
            catch (Exception e)
            {
                // A failure here is reported and swallowed, so the page can still appear without a
                // working button.
                CoreExceptionHandler.SentryException(e);
            }
        }

        private void CoreDB_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                CoreLog.debug("layerDB_Must_Be_Repaired CoreDB_PropertyChanged " + e.PropertyName);

                // Any change notice for DB_Repaired closes the layer, whatever its value; other
                // property names are only logged.
                if (e.PropertyName == nameof(CoreDB.CoreDB_Property.DB_Repaired))
                {
                    // close Layer
                    CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }
    }
}
