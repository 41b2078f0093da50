/*
 * Code-behind for a Xamarin.Forms ContentView whose layout comes entirely from its XAML.
 */
using MideLor.helper;
using MideLor.render;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EVTEREX.evnetix {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class viewSync:ContentView {
		public viewSync()
        {
            // Without this call the XAML-declared controls are never created.
            InitializeComponent();
        }
	}
}
