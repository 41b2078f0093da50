using Xamarin.Forms;

namespace EVTEREX.ic_helper
{ 
    public interface ITabViewControlTabItem
    {
        string TabViewControlTabItemTitle { get; set; }
        ImageSource TabViewControlTabItemIconSource { get; set; }

        void TabViewControlTabItemFocus();
    }

    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
    public delegate void PositionChangingEventHandler(object sender, PositionChangingEventArgs e);
}
