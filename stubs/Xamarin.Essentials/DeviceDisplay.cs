// Stand-in for the Xamarin.Essentials package: DeviceDisplay. The host "phone" has a screen of
// Host_Display (pixels and density); the device host may set another one.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        /// <summary>Host hook: the simulated screen, 1080 x 1920 pixels at density 2.625 (411 x 731 dp) unless the host sets it.</summary>
        public static DisplayInfo Host_Display = new DisplayInfo(1080, 1920, 2.625);

        public static DisplayInfo MainDisplayInfo
        {
            get { return Host_Display; }
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>Width in pixels.</summary>
        public double Width { get; }

        /// <summary>Height in pixels.</summary>
        public double Height { get; }

        /// <summary>Pixels per device-independent unit.</summary>
        public double Density { get; }
    }
}
