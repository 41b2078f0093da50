using Xamarin.Forms;

namespace MideLor.helper
{
    /// <summary>
    /// Marks the part of a page that CoreScreenshot.Screenshot_Take_ScreenView captures: the
    /// platform screenshot code lays this view out and draws it, sized by its Content.
    /// </summary>
    public class ScreenshotView : ContentView
    {
    }
}
