using System;
using Android.App;
using Android.Graphics;
using Android.Views;
using MideLor.debug;

namespace MideLor
{
    /// <summary>
    /// Renders a view (the activity's root view) into a bitmap and hands it on once.
    /// </summary>
    public class ScreenshotHelper : IDisposable
    {
        private readonly View view;
        private readonly Activity activity;
        private Bitmap bitmap;

        /// <summary>
        /// True when the view could not be rendered; the callback then gets null.
        /// </summary>
        public bool Error { get; private set; }

        public ScreenshotHelper(View view, Activity activity)
        {
            this.view = view;
            this.activity = activity;
        }

        /// <summary>
        /// Always calls back exactly once, with the bitmap or, on failure, with Error set.
        /// </summary>
        public void Capture(Action<Bitmap> callback)
        {
            CoreLog.debug("ScreenshotHelper Capture");
            try
            {
                bitmap = Bitmap.CreateBitmap(Math.Max(1, view.Width), Math.Max(1, view.Height), Bitmap.Config.Argb8888);
                view.Draw(new Canvas(bitmap));
            }
            catch (Exception ex)
            {
                Error = true;
                bitmap = null;
                CoreExceptionHandler.SentryException(ex);
            }
            callback(bitmap);
        }

        public void Dispose()
        {
            bitmap = null;
        }
    }
}
