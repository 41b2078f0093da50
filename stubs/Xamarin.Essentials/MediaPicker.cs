// Stand-in for the Xamarin.Essentials package: MediaPicker and FileResult. The "picked" or
// "taken" photo is the image file the host names through Host_Pick_File; no name means the user
// cancelled.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        /// <summary>
        /// Host hook: returns the full path of the image file the user picks, or null/empty when
        /// the user cancels. It is called off the main thread, like the phone's picker screen.
        /// </summary>
        public static Func<string> Host_Pick_File;

        public static Task<FileResult> PickPhotoAsync()
        {
            return Pick("pick photo");
        }

        public static Task<FileResult> CapturePhotoAsync()
        {
            return Pick("capture photo");
        }

        private static async Task<FileResult> Pick(string what)
        {
            Func<string> host = Host_Pick_File;
            string path = host == null ? null : await Task.Run(host);
            if (string.IsNullOrWhiteSpace(path))
            {
                Host_Log.Write("MediaPicker: " + what + " cancelled");
                return null;
            }
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
            {
                Host_Log.Write("MediaPicker: " + what + " cancelled, no file " + path);
                return null;
            }
            Host_Log.Write("MediaPicker: " + what + " " + path);
            return new FileResult(path);
        }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath));
            }
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }
}
