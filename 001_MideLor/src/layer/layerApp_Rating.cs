/*
 * Shows an app-rating prompt and records in UTC when it was shown. A tap opens the store review
 * and hides the prompt for good, hides it for good without opening the store, or just closes the
 * page.
 */
using System;
using System.Reflection;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MideLor.render;
using MideLor.helper;
using MideLor.config;
using MideLor.debug;

namespace MideLor.layer
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class layerApp_Rating : LayerPage
  {
    public layerApp_Rating ()
    {
      CoreLog.debug ("layerApp_Rating start");
      InitializeComponent ();

      // On iOS the logo becomes the Apple store logo, loaded from an embedded resource in the
      // assembly that holds ImageResourceExtension.
      if (CoreConfig.Operation_System.Equals (CoreDevice.iOS))
        APP_Rating_Logo_Click.Source = ImageSource.FromResource ("MideLor.images.apple_store_logo.png", typeof (ImageResourceExtension).GetTypeInfo ().Assembly);

      // An empty icon setting hides the image instead of leaving it blank.
      if (CoreConfig.App_Icon != "")
        App_Icon_Image.Source = CoreConfig.App_Icon;
      else
        App_Icon_Image.IsVisible = false;

      // Both timestamps are saved when the page is built, so showing the page counts even if it is
      // dismissed at once.
      CoreRun.Save<DateTime> ("App_Rating_Layer_Last_DateTime", CoreClock.DateTimeNow (CoreClockFormat.Clock_Format_UTC));
      CoreRun.Save<DateTime> ("Last_Layer_DateTime", CoreClock.DateTimeNow (CoreClockFormat.Clock_Format_UTC));
    }

    void OnTapped (object sender, EventArgs e)
    {
      CoreLog.debug ("layerApp_Rating click on "+sender);

      if (sender == APP_Rating_Click || sender == APP_Rating_Logo_Click) {
        CoreRun.Save<string> ("App_Rating_Layer_Hide_Forever", "Yes");
        CrossCoreStore.Current.Open_Store_Review ();
      }
      else if (sender == APP_Rating_Has_Done) {
        CoreRun.Save<string> ("App_Rating_Layer_Hide_Forever", "Yes");
      }

      // Any tap closes the page, including taps from senders other than the three checked above.
      CoreViewmodel.CoreLayerNavigation_Instance.Close (this);
    }
  }
}
