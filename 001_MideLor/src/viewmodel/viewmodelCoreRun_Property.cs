using System.ComponentModel;
using MideLor.debug;

namespace MideLor.viewmodel
{
    /// <summary>
    /// Tells listeners that a setting changed. PropertyName is the cache key itself, e.g.
    /// "Notification_Child_Birthday" or "Language_Selected". Raised by viewmodelCoreRun_Storage
    /// when a setting is saved from the UI, from the user sync or from the remote config.
    /// </summary>
    public class viewmodelCoreRun_Property : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread; listeners move UI work to the main thread themselves.
        /// </summary>
        public void OnPropertyChanged(string Cache_Key)
        {
            CoreLog.debug("viewmodelCoreRun_Property OnPropertyChanged " + Cache_Key);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Cache_Key));
        }
    }
}
