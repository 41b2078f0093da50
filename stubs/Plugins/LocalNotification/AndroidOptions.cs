// Stand-in for the Plugin.LocalNotification package (v10 API shape): the Android options of a
// notification request.
namespace Plugin.LocalNotification.AndroidOption
{
    public class AndroidOptions
    {
        public string ChannelId { get; set; }
        public AndroidColor Color { get; set; }
        public int? LedColor { get; set; }
        public AndroidIcon IconSmallName { get; set; }
        public long[] VibrationPattern { get; set; }
    }

    public class AndroidColor
    {
        public AndroidColor(int argb)
        {
            Argb = argb;
        }

        public int? Argb { get; set; }
    }

    public class AndroidIcon
    {
        public AndroidIcon(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; set; }
    }
}
