/*
 * Renders an IconImage element on Android by drawing a font icon onto the native ImageView. When
 * an element is attached, and whenever its Icon, IconColor or IconSize changes, UpdateImage looks
 * the key up through CoreIconize and builds an IconDrawable with the element's color and size. The
 * Image property holds the attached element and is shared by both handlers.
 */
using Android.Content;
using MideLor.helper;
using MideLor.fonts;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


using IconView = MideLor.helper.IconImage;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MideLor.helper.IconImage), typeof(MideLor.IconImageRenderer))]

namespace MideLor
{

    public class IconImageRenderer : ImageRenderer
    {
        public IconImageRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// Set on each new element; becomes null when the element is not an IconView, so later
        /// property changes are then ignored.
        /// </summary>
        IconView Image { get; set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
                return;
            Image = e.NewElement as IconView;
            if (Image == null)
                return;
            UpdateImage();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Image == null)
                return;
            switch (e.PropertyName)
            {
                case nameof(IconView.Icon):
                case nameof(IconView.IconColor):
                case nameof(IconView.IconSize):
                    UpdateImage();
                    break;
            }
        }

        void UpdateImage()
        {
            var icon = CoreIconize.FindIconForKey(Image.Icon);
            if (icon == null)
            {
                // An unknown key shows a transparent resource, which also clears any icon drawn
                // before.
                Control.SetImageResource(global::Android.Resource.Color.Transparent);
                return;
            }
            // IconSize -1 means size from the layout request. For example, WidthRequest 24 and
            // HeightRequest 32 give 32 dp. The result is truncated to int below.
            var size = Image.IconSize == -1 ? Math.Max(Image.WidthRequest, Image.HeightRequest) : Image.IconSize;
            var drawable = new IconDrawable(Context, icon, Image.Icon)
                .Color(Image.IconColor.ToAndroid())
                .SizeDp((int)size);

            // A positive explicit size keeps the drawable at its dp size (Center); otherwise
            // FitCenter scales it into the view bounds.
            Control.SetScaleType(Image.IconSize > 0 ? global::Android.Widget.ImageView.ScaleType.Center : global::Android.Widget.ImageView.ScaleType.FitCenter);
            Control.SetImageDrawable(drawable);
        }

    }
}
