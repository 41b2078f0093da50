/*
 * Converts any Drawable to a Bitmap, and caches one Typeface per icon module type, loaded from
 * that module's font asset.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using MideLor.fonts;

namespace MideLor
{
    public static class CoreIconExtensions
    {
        public static Bitmap ToBitmap(this Drawable drawable)
        {
            Bitmap bitmap = null;

            // A bitmap drawable already holds its bitmap, so that bitmap is returned rather than
            // redrawn.
            if (drawable is BitmapDrawable bitmapDrawable && bitmapDrawable.Bitmap != null)
                return bitmapDrawable.Bitmap;

            // Drawables without an intrinsic size, such as solid colours that report -1, are drawn
            // into a 1x1 bitmap.
            if (drawable.IntrinsicWidth <= 0 || drawable.IntrinsicHeight <= 0)
                bitmap = Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888); // Single color bitmap will be created of 1x1 pixel
            else
                bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);

            var canvas = new Canvas(bitmap);
            drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
            drawable.Draw(canvas);

            return bitmap;
        }
        static readonly Dictionary<System.Type, Typeface> _fontCache = new Dictionary<System.Type, Typeface>();

        public static Typeface ToTypeface(this CoreIconModule module, Context context)
        {
            var type = module.GetType();

            // The cache key is the module's runtime type, so the first context's assets serve
            // every later call for that type.
            if (!_fontCache.ContainsKey(type))
                _fontCache.Add(type, Typeface.CreateFromAsset(context.Assets, module.FontPath));

            return _fontCache[type];
        }
    }
}
