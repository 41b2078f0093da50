/*
 * Android implementation of IScreenshot, returning screenshots as PNG bytes. CaptureAsync captures
 * the current activity's root view through ScreenshotHelper's callback and blocks, polling a flag,
 * until that callback has run. CaptureFromScreenshotViewAsync lays out a Forms ScreenshotView,
 * draws its native view into a bitmap through ScreenshotViewToBitMap, and encodes it with
 * BitMapToStream. Both capture methods run synchronously and return the bytes directly.
 * ConvertFormsToNative is a separate helper that produces a native ViewGroup laid out to a given
 * rectangle.
 */
using System;
using System.Threading.Tasks;
using Android.Views;
using Xamarin.Essentials;
using MideLor.interfaces;
using MideLor.debug;
using System.IO;
using MideLor.helper;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;

namespace MideLor
{
    public class ScreenshotImplementation : IScreenshot
    {
        public byte[] CaptureAsync()
        {
            CoreLog.debug("CrossScreenshot CaptureAsync 1", false);
            Task.Delay(500);
            
            
            using (var helper = new ScreenshotHelper(Xamarin.Essentials.Platform.CurrentActivity.Window.DecorView.RootView, Xamarin.Essentials.Platform.CurrentActivity))
            {
                CoreLog.debug("CrossScreenshot CaptureAsync 2", false);
                // Both locals are shared between the capture callback and the polling loop below;
                // the callback writes buffer before clearing wait.
                byte[] buffer = null;
                bool wait = true;

                Task.Run(async () =>
                {
                    helper.Capture((Action<Android.Graphics.Bitmap>)((bitmap) =>
                        {
                            try
                            {
                                // When the helper reports an error, buffer stays null and the
                                // method returns null.
                                if (!helper.Error)
                                {
                                    using (var ms = new MemoryStream())
                                    {
                                        // PNG is lossless, so the quality argument of 100 has no
                                        // effect on the output.
                                        bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, ms);
                                        buffer = ms.ToArray();
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                CoreExceptionHandler.SentryMideLorException(ex);
                            }

                            finally
                            {
                                // Cleared in finally, so the loop ends even when encoding throws.
                                wait = false;
                            }
                        }));
                }).ConfigureAwait(false);

                // Blocks the calling thread, checking every 10 ms, and returns only after the
                // callback has cleared wait.
                while (wait)
                {
                    CoreLog.debug("IScreenshot wait", false);
                    Task.Delay(10).Wait();
                }

                return buffer;
            }
        }

        public byte[] CaptureFromScreenshotViewAsync(ScreenshotView view, Rectangle rectangle)
        {
            CoreLog.debug("CrossScreenshot CaptureFromScreenshotViewAsync start", false);
            // Laying the element out to the given rectangle first gives the renderer bounds to
            // draw with.
            view.Layout(rectangle);
            view.Focus();
            using (Android.Graphics.Bitmap screenShotBitMap = ScreenshotViewToBitMap(view))
            {
                byte[] data = BitMapToStream(screenShotBitMap);
                CoreLog.debug("CrossScreenshot CaptureFromScreenshotViewAsync end", false);
                return data;
            }
        }

        static private Android.Graphics.Bitmap ScreenshotViewToBitMap(ScreenshotView view6)
        {
            CoreLog.debug("CrossScreenshot ScreenshotViewToBitMap start", false);
            Android.Graphics.Bitmap screenShotBitMap = null;
            try
            {
                var view = (VisualElement)view6;

                // Reuses an existing renderer when one is attached, otherwise creates one on the
                // application context.
                var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(view);
                if (renderer == null)
                    renderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(view, Android.App.Application.Context);

                renderer.Tracker.UpdateLayout();

                var nativeView = renderer.View;

                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

                if (nativeView == null)
                {
                    throw new NullReferenceException("Unable to find the main window.");
                }
                CoreLog.debug("CrossScreenshot ScreenshotViewToBitMap sender_stack.main_View height to " + view6.Height.ToString() + " "  + view6.HeightRequest.ToString() + " " + view6.Content.Height.ToString()+ " "  + view6.Content.HeightRequest.ToString(), false);
                // The width is the native view's pixel width. The height converts the content's
                // Forms height to pixels through the display density; for example, 400 at density
                // 2.75 gives 1100 px.
                screenShotBitMap = Android.Graphics.Bitmap.CreateBitmap(nativeView.Width, (int)(view6.Content.Height * mainDisplayInfo.Density), Android.Graphics.Bitmap.Config.Argb8888);
                using (Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(screenShotBitMap))
                {
                    // The background is painted first, falling back to white, so areas the view
                    // leaves transparent come out white.
                    var bgDrawable = nativeView.Background;
                    if (bgDrawable != null)
                        bgDrawable.Draw(canvas);
                    else
                        canvas.DrawColor(Android.Graphics.Color.White);
                    nativeView.Draw(canvas);
                }
                CoreLog.debug("CrossScreenshot ScreenshotViewToBitMap end", false);
            }
            catch (Exception ex)
            {
                // Any failure is reported, and the method returns whatever bitmap exists at that
                // point, which is null if creation had not happened yet.
                CoreExceptionHandler.SentryException(ex, true);
            }
            return screenShotBitMap;
        }

        static private byte[] BitMapToStream(Android.Graphics.Bitmap bitmap)
        {
            byte[] result = null;
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, ms);
                result = ms.ToArray();
            }
            return result;
        }
        /// <summary>
        /// Gets a renderer from RendererFactory and gives its ViewGroup layout parameters of the
        /// rectangle's size. It then lays out the Forms element to that rectangle and the native
        /// group at the origin with the same width and height. Sizes are truncated to int.
        /// </summary>
        public static ViewGroup ConvertFormsToNative(VisualElement view, Rectangle size)
        {
            var renderer = RendererFactory.GetRenderer(view);
            var viewGroup = renderer.ViewGroup;
            renderer.Tracker.UpdateLayout();

            var layoutParams = new ViewGroup.LayoutParams((int)size.Width, (int)size.Height);
            viewGroup.LayoutParameters = layoutParams;

            view.Layout(size);

            viewGroup.Layout(0, 0, (int)size.Width, (int)size.Height);
            return viewGroup;
        }
    }
}
