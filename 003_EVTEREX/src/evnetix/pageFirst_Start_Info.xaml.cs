/*
 * Builds a compiled XAML page in its constructor, reporting any exception from that build rather
 * than letting construction fail.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MideLor.debug;

namespace EVTEREX.evnetix
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageFirst_Start_Info : ContentPage
    {
        public pageFirst_Start_Info()
        {
            // If loading the markup throws, the page is still created, but its view may be only
            // partly built.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }
    }
}
