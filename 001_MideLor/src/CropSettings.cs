/*
 * Holds crop options as plain properties: the crop outline, the aspect ratio as two integers and a
 * page title; nothing here validates or applies them.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using ArthurHub.Image.Cropper;
using Android.Content.PM;
using Android.Graphics;
using Android.Database;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using Java.Util.Logging;
using AndroidX.Core.Graphics;
using MideLor;
using MideLor.db;
using Xamarin.Forms;
using AndroidX.Core.App;
using AndroidX.Core.View;
using AndroidX.Core.Graphics.Drawable;
using static Android.Drm.DrmStore;

namespace MideLor
{
    public class CropSettings
    {
        /// <summary>
        /// The explicit values 0 and 1 fix each shape's numeric form.
        /// </summary>
        public enum CropShapeType
        {
            Rectangle = 0, Oval = 1
        }

        public CropShapeType CropShape { get; set; }

        public int AspectRatioX { get; set; }
        public int AspectRatioY { get; set; }
        public string PageTitle { get; set; }
    }
}
