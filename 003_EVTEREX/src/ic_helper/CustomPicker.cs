using Xamarin.Forms;

namespace EVTEREX.ic_helper
{
    /// <summary>
    /// The Picker of the app's forms (layerChild_Supplement_Date). It is its own type so a
    /// platform renderer can be exported for it alone; without one it shows and picks exactly as a
    /// Picker does (ItemsSource, SelectedItem, SelectedIndex, TextColor, FontSize).
    /// </summary>
    public class CustomPicker : Picker
    {
    }
}
