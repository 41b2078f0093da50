/*
 * A plain Forms view with an accent background and no other behaviour.
 */
using Xamarin.Forms;
namespace MideLor
{
    public class InternalAdsBanner : View
    {
        public InternalAdsBanner()
        {
            BackgroundColor = Color.Accent;
        }
    }
}
