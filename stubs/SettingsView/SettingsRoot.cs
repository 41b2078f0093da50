// Stand-in for the AiForms.SettingsView package: SettingsRoot, the list of sections a
// SettingsView shows.

using System.Collections.ObjectModel;

namespace AiForms.Renderers
{
    public class SettingsRoot : ObservableCollection<Section>
    {
    }
}
