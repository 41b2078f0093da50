using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using MideLor.debug;

namespace MideLor.fonts
{
    /// <summary>
    /// Android drawable of one font icon: the glyph of the icon's module font in a colour and a
    /// size in dp.
    /// </summary>
    public class IconDrawable : Drawable
    {
        private readonly Context context;
        private readonly CoreIcon icon;
        private Android.Graphics.Color color = Android.Graphics.Color.Black;
        private int size_Px = -1;

        public string Key { get; }

        public IconDrawable(Context context, CoreIcon icon, string key)
        {
            this.context = context;
            this.icon = icon;
            Key = key;
        }

        public IconDrawable Color(Android.Graphics.Color color)
        {
            this.color = color;
            return this;
        }

        public IconDrawable SizeDp(int size)
        {
            size_Px = (int)(size * context.Resources.DisplayMetrics.Density);
            return this;
        }

        public override int IntrinsicWidth => size_Px;
        public override int IntrinsicHeight => size_Px;

        /// <summary>
        /// Draws the glyph with the module's typeface (from the app's font assets).
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            try
            {
                var paint = new Paint { Color = color, TextSize = Bounds.Height(), TextAlign = Paint.Align.Center, AntiAlias = true };
                paint.SetTypeface(icon.IconModule.ToTypeface(context));
                canvas.DrawText(icon.IconChar.ToString(), Bounds.ExactCenterX(), Bounds.Bottom, paint);
            }
            catch (System.Exception ex)
            {
                CoreLog.debug("IconDrawable Draw " + Key + " " + ex.Message);
            }
        }
    }
}
