// Stand-in for the Xamarin.Essentials package: FileSystem. The app data folder is the folder in
// the environment variable EVTEREX_DATA_DIR, or LocalApplicationData/EVTEREX when it is not set.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The app's private data folder; created when missing. Read anew on each call.</summary>
        public static string AppDataDirectory
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("EVTEREX_DATA_DIR");
                if (string.IsNullOrWhiteSpace(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EVTEREX");
                }
                folder = Path.GetFullPath(folder);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }
    }
}
