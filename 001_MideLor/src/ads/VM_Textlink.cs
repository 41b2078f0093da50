/*
 * Text-link ad in the form Textview stores as JSON; Last_DateTime defaults to the current UTC time
 * and drives Textview's refresh check.
 */
using System;

namespace MideLor.ads
{
    public class VM_Textlink
    {
        public String Hash { get; set; }
        public String Text { get; set; }
        public String Click_Url { get; set; }
        public DateTime Last_DateTime { get; set; } = CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC);
    }
}
