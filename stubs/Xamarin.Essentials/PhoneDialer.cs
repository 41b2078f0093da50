// Stand-in for the Xamarin.Essentials package: PhoneDialer. The host prints the number the app
// asked to call ("PhoneDialer: call …") and keeps it in Host_Log.
using System;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            Host_Log.Write("PhoneDialer: call " + number);
        }
    }
}
