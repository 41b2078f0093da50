/*
 * Checks that the app icon exists as a packaged drawable and, for the plain "drawable" folder
 * only, that its decoded size is exactly 513 by 512 pixels. CheckLogo collects every missing file
 * into one message and shows it in a single CoreAlert dialog. DoesImageExistAndRightSize looks up
 * the resource id from the file name and folder type, returns false when the id is 0, then decodes
 * the bounds for the size test and logs a density-scaled size.
 */
using System;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using MideLor.debug;
using MideLor.interfaces;
using Xamarin.Essentials;
using Application = Android.App.Application;

namespace MideLor
{
    internal class CoreCheckLocalImplementation : ICoreCheckLocal
    {
        public void CheckAll()
        {
        }

        private void CheckLogo()
        {
            var anyMissing = false;
            // Show every file missing so to avoid back and forth with customer.

            var message = "";
            // The configured icon name loses its .png or .jpg suffix and gains ".9", so "icon.png"
            // becomes "icon.9". The helper later strips ".9" again as the file extension, leaving
            // "icon".
            var file_name = config.CoreConfig.App_Icon.Replace(".png", "").Replace(".jpg", "") + ".9";
            if (!DoesImageExistAndRightSize(file_name, "drawable-xxxhdpi"))
                // with a different density you might want a different image
            {
                message += "File missing drawable/" + file_name + Environment.NewLine;
                anyMissing = true;
            }

            if (anyMissing)
            {
                CoreAlert.Dialog("Some drawable are missing " + Environment.NewLine + message);
            }
        }

        private bool DoesImageExistAndRightSize(string image, string image_path)
        {
            var resources = Application.Context.Resources;
            var resourceName = Path.GetFileNameWithoutExtension(image);
            // GetIdentifier takes the folder type before any dash, so "drawable-xxxhdpi" looks up
            // type "drawable". It returns 0 when no such resource is packaged.
            var resourceId = resources.GetIdentifier(resourceName, image_path.Split('-')[0], Application.Context.PackageName);
            if (resourceId == 0)
            {
                return false;
            }

            // Uri Way

            var myUri = Android.Net.Uri.FromFile(new Java.IO.File("android.resource://" + config.CoreConfig.Play_Store_Name + "/"
                + image_path + "/" + resourceName));

            // With InJustDecodeBounds set, DecodeResource below fills OutWidth and OutHeight
            // without loading pixels, and the size test reads those two values.
            var options = new Android.Graphics.BitmapFactory.Options { InJustDecodeBounds = true };

            var scale = resources.DisplayMetrics.Density;


            var bitmap4 = (Android.Graphics.Drawables.BitmapDrawable)resources.GetDrawable(resourceId);

            // Dividing by display density turns the pixel size into density-independent units.
            // These values feed only the log line.
            float height = bitmap4.Bitmap.Height / scale;
            float width = bitmap4.Bitmap.Width / scale;


            var bitmap5 = Android.Graphics.BitmapFactory.DecodeResource(Application.Context.Resources, resourceId, options);

            CoreLog.debug("CoreCheckLocal DoesImageExistAndRightSize"
                           + " Width " + width.ToString() + " Height " + height.ToString(), false);

            if (image_path == "drawable")
            {
                if (options.OutWidth != 513
                    || options.OutHeight != 512)
                {
                    return false;
                }

            }

            //Come back zero or drawable id
            return resourceId != 0;
        }
    }
}
