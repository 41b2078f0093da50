/*
 * Code-behind for a XAML content page whose constructor only builds the markup layout.
 */
using Xamarin.Forms;
using MideLor.helper;
using MideLor.render;
using Xamarin.Forms.Xaml;
namespace MideLor.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageApp_Loading_Right_Now : ContentPage
    {
        public pageApp_Loading_Right_Now()
        {
            // Without this call the page shows none of its XAML-declared controls.
            InitializeComponent();
        }
    }
}
