// Stand-in for the AndroidX bindings (Xamarin.AndroidX.Core / AppCompat) as the project's Android files use
// them: permission checks and requests, AppCompatActivity, and one helper in each namespace they import.
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            return context.CheckSelfPermission(permission);
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Asks for the permissions; the answer comes to the activity's OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (activity == null) throw new ArgumentNullException(nameof(activity));
            activity.RequestPermissions(permissions, requestCode);
        }
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        static int next_id = 1;

        /// <summary>A new id for a view, unique in the process.</summary>
        public static int GenerateViewId() => Interlocked.Increment(ref next_id);
    }
}

namespace AndroidX.Core.Graphics
{
    public static class ColorUtils
    {
        /// <summary>The colour with its alpha replaced (0-255).</summary>
        public static int SetAlphaComponent(int color, int alpha)
        {
            if (alpha < 0 || alpha > 255) throw new ArgumentException("alpha must be between 0 and 255.");
            return (color & 0x00ffffff) | (alpha << 24);
        }
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public static class DrawableCompat
    {
        /// <summary>The drawable to tint on every API level; from API 23 on that is the drawable itself.</summary>
        public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable drawable) => drawable;
    }
}

namespace AndroidX.AppCompat.App
{
    /// <summary>Base of activities that use the support library's action bar and themes.</summary>
    public class AppCompatActivity : Activity
    {
    }
}
