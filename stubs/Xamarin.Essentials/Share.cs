// Stand-in for the Xamarin.Essentials package: Share. The host prints what the app asked to share
// ("Share: text …", "Share: file …") and keeps it in Host_Log.
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        /// <summary>
        /// Unlike Xamarin.Essentials, which opens the platform's share sheet, this stub only writes
        /// a "Share: text" line to Host_Log and returns a completed task. The file overload below
        /// does the same with a "Share: file" line.
        /// </summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (string.IsNullOrEmpty(request.Text))
            {
                throw new ArgumentException("The share request has no text.", nameof(request));
            }
            Host_Log.Write("Share: text " + request.Text + (string.IsNullOrEmpty(request.Title) ? "" : " (title " + request.Title + ")"));
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (request.File == null)
            {
                throw new ArgumentException("The share request has no file.", nameof(request));
            }
            Host_Log.Write("Share: file " + request.File.FullPath + (string.IsNullOrEmpty(request.Title) ? "" : " (title " + request.Title + ")"));
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
        public Rectangle PresentationSourceBounds { get; set; } = Rectangle.Empty;
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
        public Rectangle PresentationSourceBounds { get; set; } = Rectangle.Empty;
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                throw new ArgumentNullException(nameof(fullPath));
            }
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
