using System;
using System.Linq;
using Android.Content;
using Android.OS;
using MideLor.debug;
using MideLor.helper;
using MideLor.service;
using Application = Android.App.Application;
using Convert = System.Convert;

namespace MideLor
{
    public class CoreLayer
    {
        // Capture the hook that gets called if Android back button press
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            // Returns true whenever a layer is open, even if that layer refuses to close. The
            // handler runs only when no layer is open.
            var layerInstance = CoreViewmodel.CoreLayerNavigation_Instance;

            CoreLog.debug("CoreLayer SendBackPressed instack " + layerInstance.LayerStack.Count.ToString(), false);

            // Layers gets the priority first!
            if (layerInstance.LayerStack.Count > 0)
            {
                // Only the most recently added layer is considered.
                var lastPage = layerInstance.LayerStack.Last().Value;
                var allow_close = lastPage.CloseWhenBackgroundIsClicked;
                CoreLog.debug("CoreLayer SendBackPressed allowed close " + allow_close.ToString(), false);

                // TO CLOSE YOU MUST USE XAMARIN ESSENTIALS.

                // ON ANDROID IF CloseWhenBackgroundIsClicked is FALSE and the user Click OUTSIDE he can't back!
                if (allow_close)
                {
                    // The close runs on the main thread because it touches UI, and this method
                    // returns before the close finishes.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread( async () => {
                        await layerInstance.Close(lastPage);
                    });
                }

                return true;
            }

            backPressedHandler?.Invoke();

            return false;
        }
    }
}
