/*
 * Shows a layer page asking whether to edit the child case now or later. Any tap closes the layer,
 * and choosing to edit now first opens the child menu. Exceptions from setup and from taps go to
 * CoreExceptionHandler instead of propagating.
 */
using MideLor;
using MideLor.debug;
using MideLor.helper;
using MideLor.render;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.ic_layer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class layerChild_Case_Missing : LayerPage
    {
        public layerChild_Case_Missing()
        {

            CoreLog.debug("layerChild_Case_Missing open");

            try
            {
                // If this throws, the error is only reported, so the page may exist without its
                // controls.
                InitializeComponent();

            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryException(e);
            }






        }

        private void OnTapped(object sender, EventArgs e)
        {

            try
            {
                // Matches the sender by reference against the named XAML elements.
                if (sender == Child_Case_Edit_Now)
                {

                    CoreMenu.Navigate_To("menu_child", false);
                }
                else if (sender == Child_Case_Edit_Later)
                {
                    //nothing to do here :)
                }
                // This runs after either branch, so the layer closes even after navigating.
                CoreViewmodel.CoreLayerNavigation_Instance.Close(this);
            }
            catch (Exception s)
            {
                CoreExceptionHandler.SentryException(s);
            }
        } //End OnTapped

    } //End Class
} //End Namespace
