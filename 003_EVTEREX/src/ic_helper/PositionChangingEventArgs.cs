using System;

namespace EVTEREX.ic_helper
{
    /// <summary>
    /// Raised by TabViewControl.PositionChanging before a tapped tab is selected; a handler that
    /// sets Canceled keeps the current tab.
    /// </summary>
    public class PositionChangingEventArgs : EventArgs
    {
        public int NewPosition { get; set; }
        public int OldPosition { get; set; }
        public bool Canceled { get; set; }
    }
}
