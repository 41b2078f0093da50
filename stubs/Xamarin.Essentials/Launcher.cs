// Stand-in for the Xamarin.Essentials package: Launcher. The host prints what the app asked to
// open ("Launcher: open …") and keeps it in Host_Log.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>The schemes the phone has an app for (browser, mail, dialer).</summary>
        private static readonly string[] Known_Schemes = { "http", "https", "mailto", "tel" };

        public static Task<bool> CanOpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }
            string scheme = new Uri(uri).Scheme;
            return Task.FromResult(Array.IndexOf(Known_Schemes, scheme.ToLowerInvariant()) >= 0);
        }

        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            Host_Log.Write("Launcher: open " + uri.OriginalString);
            return Task.CompletedTask;
        }
    }
}
