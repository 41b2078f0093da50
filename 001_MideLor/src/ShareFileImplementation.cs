/*
 * Android implementation of IShareFile that saves an image as a PNG in the public Downloads folder
 * and opens the share sheet through Xamarin.Essentials Share. ShareLocalFile accepts a path or
 * URL, wraps it in a Forms image source, picks a loader by source type, and writes the file only
 * if none exists under that name. ShareRemoteFile forwards to it unchanged. ShareByteFile writes
 * the given bytes directly. Both request storage permissions and continue only if write access is
 * already granted when checked. Errors go to CoreExceptionHandler. The methods are async void, so
 * callers cannot await them or observe their exceptions.
 */
using System.IO;
using System.Runtime;
using Android.Provider;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Image = Xamarin.Forms.Image;
using Debug = System.Diagnostics.Debug;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using MideLor.debug;
using Android.App;
using MideLor.interfaces;

namespace MideLor
{

    public class ShareFileImplementation : Activity, IShareFile
    {
        public async void ShareLocalFile(string Image_File, string File_Name, string Title_Text)
        {

            // RequestPermissions only shows the system prompt and returns at once. The later check
            // therefore sees the state before the user answers, and a call made without permission
            // shares nothing.
            if (ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Xamarin.Essentials.Platform.CurrentActivity, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
            if (ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Xamarin.Essentials.Platform.CurrentActivity, new string[] { Android.Manifest.Permission.ReadExternalStorage }, 0);
            }
            var formsImage = new Image
            {
                InputTransparent = true,
                Aspect = Aspect.Fill,
                Scale = .95,
                Source = Image_File
            };
            var image = formsImage;

            // Strings starting with "http" keep the Source set above, which Forms converts from
            // the string. Other values are converted through CorePictureHelper.
            if (!Image_File.StartsWith("http"))
            {
                image.Source = CorePictureHelper.ToImageSource(Image_File);
            }

            if (ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {
                // Installs a VM policy built with no detections enabled, replacing any policy set
                // earlier in the process.
                StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
                try
                {
                    IImageSourceHandler handler;
                    // The loader is chosen by the source's runtime type. Any other type throws
                    // NotSupportedException, which the catch below reports.
                    if (image.Source is FileImageSource)
                    {
                        handler = new Xamarin.Forms.Platform.Android.FileImageSourceHandler();
                    }
                    else if (image.Source is StreamImageSource)
                    {
                        handler = new Xamarin.Forms.Platform.Android.StreamImagesourceHandler();
                    }
                    else if (image.Source is UriImageSource)
                    {
                        handler = new Xamarin.Forms.Platform.Android.ImageLoaderSourceHandler();
                    }
                    else
                    {
                        throw new System.NotSupportedException();
                    }

                    // The ".png" suffix is stripped and added back, so the name ends with it once:
                    // "card.png" becomes "card" and then "card.png". The check is case-sensitive,
                    // so "card.PNG" becomes "card.PNG.png".
                    if (File_Name.EndsWith(".png"))
                        File_Name = File_Name.Substring(0, File_Name.Length - 4);
                    // Combining the folder type with the file name yields the path of that file
                    // inside Downloads.
                    var path = Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryDownloads + Java.IO.File.Separator + File_Name + ".png");
                    // An existing file with the same name is shared as it is, without reloading
                    // the source.
                    if (!File.Exists(path.AbsolutePath))
                    {
                        var bitmap = await handler.LoadImageAsync(image.Source, Xamarin.Essentials.Platform.CurrentActivity);

                        using (var os = new FileStream(path.AbsolutePath, FileMode.OpenOrCreate))
                        {
                            bitmap.Compress(Bitmap.CompressFormat.Png, 100, os);
                        }
                    }

                    var request = new ShareFileRequest()
                    {
                        Title = Title_Text,
                        File = new ShareFile(path.ToString()),
                        PresentationSourceBounds = Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
                    };

                    await Share.RequestAsync(request);
                }
                catch (System.Exception ex)
                {
                    CoreExceptionHandler.SentryException(ex, true);

                }
            }

        }
        /// <summary>
        /// Remote URLs take the same path as local files and are loaded through the URI source
        /// handler.
        /// </summary>
        public async void ShareRemoteFile(string Image_Url, string File_Name, string Title_Text)
        {
            ShareLocalFile(Image_Url, File_Name, Title_Text);
        }
        public async void ShareByteFile(byte[] Image_Byte, string File_Name, string Title_Text)
        {

            if (ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Xamarin.Essentials.Platform.CurrentActivity, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
            }
            if (ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(Xamarin.Essentials.Platform.CurrentActivity, new string[] { Android.Manifest.Permission.ReadExternalStorage }, 0);
            }

            if (ContextCompat.CheckSelfPermission(Xamarin.Essentials.Platform.CurrentActivity, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
            {
                StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
                try
                {
                    var bitmap = BitmapFactory.DecodeByteArray(Image_Byte, 0, Image_Byte.Length);

                    if (File_Name.EndsWith(".png"))
                        File_Name = File_Name.Substring(0, File_Name.Length - 4);

                    // Builds Downloads/<name>.png from the public Downloads directory's absolute
                    // path.
                    string path = System.IO.Path.Combine(
                    Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryDownloads).AbsolutePath, File_Name + ".png");
                    // Writes the raw bytes as given, replacing any file with that name, so the
                    // content keeps the format of the input whatever the extension.
                    File.WriteAllBytes(path, Image_Byte);

                    var request = new ShareFileRequest()
                    {
                        Title = Title_Text,
                        File = new ShareFile(path.ToString()),
                        PresentationSourceBounds = Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet ? new System.Drawing.Rectangle(0, 20, 0, 0) : System.Drawing.Rectangle.Empty
                    };

                    await Share.RequestAsync(request);
                }

                catch (System.Exception ex)
                {
                    // Failures in decoding, writing or sharing are reported here, and the method
                    // returns without sharing.
                    CoreExceptionHandler.SentryException(ex, true);
                }
            }
        }
    }
}
