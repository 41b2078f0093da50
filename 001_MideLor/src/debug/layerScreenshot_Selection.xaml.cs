/*
 * Shows the display resolution and configured language count, and enables each screenshot button
 * whose target matches the display's width-plus-height total. A tap on any of those buttons closes
 * this layer, hands the matching target and the resume toggle's state to
 * CoreScreenshot.Screenshot_Prepare, then navigates to the screenshot menu entry.
 */
using System;
using Xamarin.Essentials;
using MideLor.helper;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MideLor.config;

namespace MideLor.debug {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class layerScreenshot_Selection : LayerPage {
		public layerScreenshot_Selection ()
		{
            CoreLog.debug("layerScreenshot_Selection start");

			InitializeComponent ();

			// MainDisplayInfo reports Width and Height in physical pixels for the current
			// orientation.
			var info = DeviceDisplay.MainDisplayInfo; 
            var width = info.Width; 
            var height = info.Height;

            Screenshot_Resolution.Text = width.ToString() + "/" + height.ToString();

            CoreLog.debug("layerScreenshot_Selection width " + width.ToString() + "/" + height.ToString());
            
            Screenshot_Lang_Count.Text = CoreConfig.Language_Possible.Count.ToString() + " lang from 76 possible"; 

            // Summing makes the match independent of orientation, since swapping width and height
            // gives the same total; any other size with an equal sum matches too. Buttons whose
            // total does not match keep whatever IsEnabled state they already had.
            double Custom_Test = width + height;

            if (Custom_Test == 3000)

            {
                Screenshot_Android_5.IsEnabled = true;
            }

            if (Custom_Test == 3450)

            {
                Screenshot_iPhone_5_5.IsEnabled = true;
            }

            if (Custom_Test == 3930)

            {
                Screenshot_iPhone_6_5.IsEnabled = true;
            }

            if (Custom_Test == 4780)

            {
                Screenshot_iPad_12_9.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shared tap handler that tells the buttons apart by reference. The layer is closed first,
        /// so it closes even if the sender matches none of the buttons.
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {
            CoreLog.debug("layerScreenshot_Selection click on " + sender?.ToString());

            CoreViewmodel.CoreLayerNavigation_Instance.Close(this);

            // start screenshot generate

            if (sender == Screenshot_Android_5)
            {
                // The resume toggle's current state is read at tap time, not when the layer
                // opened.
                CoreScreenshot.Screenshot_Prepare(CoreScreenshot.Android_5, Resume_Progress.IsToggled);
                CoreMenu.Navigate_To("menu_screenshot_make_real");
            }

            if (sender == Screenshot_iPhone_6_5)
            {
                CoreScreenshot.Screenshot_Prepare(CoreScreenshot.iPhone_6_5, Resume_Progress.IsToggled);
                CoreMenu.Navigate_To("menu_screenshot_make_real");
            }

            if (sender == Screenshot_iPhone_5_5)
            {
                CoreScreenshot.Screenshot_Prepare(CoreScreenshot.iPhone_5_5, Resume_Progress.IsToggled);
                CoreMenu.Navigate_To("menu_screenshot_make_real");
            }

            if (sender == Screenshot_iPad_12_9)
            {
                CoreScreenshot.Screenshot_Prepare(CoreScreenshot.iPad_12_9, Resume_Progress.IsToggled);
                CoreMenu.Navigate_To("menu_screenshot_make_real");
            }
        }
    }
}
