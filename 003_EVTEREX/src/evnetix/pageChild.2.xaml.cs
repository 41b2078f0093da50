using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Forms9Patch;

namespace EVTEREX.evnetix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pageChild : Xamarin.Forms.ContentPage
    {
    }
}
