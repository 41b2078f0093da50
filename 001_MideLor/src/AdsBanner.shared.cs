using Xamarin.Forms;

namespace MideLor
{
    /// <summary>
    /// AdMob Banner View Control
    /// AndoridManifest.xml update
    /// android:configChanges="orientation|screenSize" /> inside MainActivity 
    /// </summary>
    public class AdsBanner
        : View
    {
        public AdsBanner()
        {
            // Transparent so the space held for the banner shows the page behind it instead of a
            // solid fill.
            this.BackgroundColor = Color.Transparent;
        }
    }
}
