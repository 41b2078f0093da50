/*
 * A Xamarin.Forms content view whose visual layout is defined entirely in its compiled XAML.
 */
using MideLor.render;
using MideLor.service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class viewLoading : ContentView
    {
        public viewLoading()
        {
            // Builds the XAML-declared elements; without this call the view renders empty.
            InitializeComponent();
        }
    }
}
