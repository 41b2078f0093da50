using System;

namespace EVTEREX.ic_helper
{
    /// <summary>
    /// Raised by TabViewControl.PositionChanged after the selected tab changed.
    /// </summary>
    public class PositionChangedEventArgs : EventArgs
    {
        public int NewPosition { get; set; }
        public int OldPosition { get; set; }
    }
}
