using System;
using System.IO;
using System.Threading.Tasks;
using MideLor.debug;
using MideLor.interfaces;
using SkiaSharp;

namespace MideLor
{
    /// <summary>
    /// Picture work behind PictureService.Current, with SkiaSharp: cropping a picture file to the
    /// shape and aspect ratio of the CropSettings, and shrinking or resizing picture bytes.
    /// </summary>
    public class PictureServiceImplementation : IPictureService
    {
        private const int Jpeg_Quality = 90;

        /// <summary>
        /// Crops the largest centred part of the picture with the aspect ratio AspectRatioX :
        /// AspectRatioY (the whole picture when either is 0). An oval shape keeps the ellipse in
        /// that part and leaves the corners transparent (PNG). The result goes through
        /// CropperEvents like a crop screen's result: the task ends with the full path of the new
        /// file, faults on an error and is cancelled on a cancel.
        /// </summary>
        public Task<string> Crop(CropSettings settings, string imageFilePath)
        {
            CoreLog.debug("PictureServiceImplementation Crop " + imageFilePath + " " + settings?.CropShape.ToString() + " " + settings?.AspectRatioX + ":" + settings?.AspectRatioY, false);

            var Crop_Result = new TaskCompletionSource<string>();
            CropperEvents.Instance.Success = (path) => Crop_Result.TrySetResult(path);
            CropperEvents.Instance.Failure = (ex) => Crop_Result.TrySetException(ex);
            CropperEvents.Instance.Cancel = () => Crop_Result.TrySetCanceled();

            Task.Run(() =>
            {
                try
                {
                    CropperEvents.Instance.SetSuccess(Crop_File(settings ?? new CropSettings(), imageFilePath));
                }
                catch (Exception ex)
                {
                    CoreExceptionHandler.SentryException(ex);
                    CropperEvents.Instance.SetFailure(ex);
                }
            });

            return Crop_Result.Task;
        }

        private static string Crop_File(CropSettings settings, string imageFilePath)
        {
            SKEncodedImageFormat Format;
            using (SKBitmap Source = Decode(File.ReadAllBytes(imageFilePath), out Format))
            {
                // Largest centred rectangle with the wanted aspect ratio.
                int Crop_Width = Source.Width;
                int Crop_Height = Source.Height;
                if (settings.AspectRatioX > 0 && settings.AspectRatioY > 0)
                {
                    if ((long)Source.Width * settings.AspectRatioY > (long)Source.Height * settings.AspectRatioX)
                        Crop_Width = Math.Max(1, (int)((long)Source.Height * settings.AspectRatioX / settings.AspectRatioY));
                    else
                        Crop_Height = Math.Max(1, (int)((long)Source.Width * settings.AspectRatioY / settings.AspectRatioX));
                }
                int Left = (Source.Width - Crop_Width) / 2;
                int Top = (Source.Height - Crop_Height) / 2;

                bool Oval = settings.CropShape == CropSettings.CropShapeType.Oval;
                if (Oval)
                {
                    // The corners outside the ellipse need transparency.
                    Format = SKEncodedImageFormat.Png;
                }

                using (var Cropped = new SKBitmap(new SKImageInfo(Crop_Width, Crop_Height, SKColorType.Rgba8888, SKAlphaType.Premul)))
                {
                    using (var Canvas = new SKCanvas(Cropped))
                    {
                        Canvas.Clear(SKColors.Transparent);
                        if (Oval)
                        {
                            using (var Clip = new SKPath())
                            {
                                Clip.AddOval(new SKRect(0, 0, Crop_Width, Crop_Height));
                                Canvas.ClipPath(Clip, SKClipOperation.Intersect, true);
                            }
                        }
                        Canvas.DrawBitmap(Source, new SKRect(Left, Top, Left + Crop_Width, Top + Crop_Height), new SKRect(0, 0, Crop_Width, Crop_Height));
                    }

                    string Cropped_Path = Path.Combine(Path.GetTempPath(), "cropped_" + Guid.NewGuid().ToString("N") + Extension(Format));
                    File.WriteAllBytes(Cropped_Path, Encode(Cropped, Format));
                    CoreLog.debug("PictureServiceImplementation Crop done " + Cropped_Path + " " + Crop_Width + "x" + Crop_Height, false);
                    return Cropped_Path;
                }
            }
        }

        /// <summary>
        /// Shrinks the picture so it fits into max_width x max_height, keeping its aspect ratio,
        /// e.g. 3000x2000 into 1000x1000 gives 1000x667. A picture that already fits comes back
        /// unchanged; it is never enlarged.
        /// </summary>
        public byte[] Best_Fit(byte[] imageData, float max_width, float max_height)
        {
            CoreLog.debug("PictureServiceImplementation Best_Fit " + max_width + "x" + max_height, false);

            SKEncodedImageFormat Format;
            using (SKBitmap Source = Decode(imageData, out Format))
            {
                double Scale = Math.Min(max_width / Source.Width, max_height / Source.Height);
                if (Scale >= 1)
                {
                    return imageData;
                }
                return Scale_To(Source, Format, Source.Width * Scale, Source.Height * Scale);
            }
        }

        /// <summary>
        /// Scales the picture to exactly width x height.
        /// </summary>
        public byte[] Resize(byte[] imageData, float width, float height)
        {
            CoreLog.debug("PictureServiceImplementation Resize " + width + "x" + height, false);

            SKEncodedImageFormat Format;
            using (SKBitmap Source = Decode(imageData, out Format))
            {
                return Scale_To(Source, Format, width, height);
            }
        }

        private static byte[] Scale_To(SKBitmap Source, SKEncodedImageFormat Format, double width, double height)
        {
            var Info = new SKImageInfo(Math.Max(1, (int)Math.Round(width)), Math.Max(1, (int)Math.Round(height)), Source.ColorType, Source.AlphaType);
            using (SKBitmap Scaled = Source.Resize(Info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
            {
                if (Scaled == null)
                {
                    throw new InvalidOperationException("Picture could not be resized to " + Info.Width + "x" + Info.Height);
                }
                return Encode(Scaled, Format);
            }
        }

        /// <summary>
        /// Decodes picture bytes and tells their format; throws when they are no picture.
        /// </summary>
        private static SKBitmap Decode(byte[] imageData, out SKEncodedImageFormat Format)
        {
            if (imageData == null || imageData.Length == 0)
            {
                throw new ArgumentException("No picture data");
            }
            using (var Codec = SKCodec.Create(new SKMemoryStream(imageData)))
            {
                if (Codec == null)
                {
                    throw new ArgumentException("The data is no picture");
                }
                Format = Codec.EncodedFormat;
            }
            SKBitmap Bitmap = SKBitmap.Decode(imageData);
            if (Bitmap == null)
            {
                throw new ArgumentException("The picture could not be decoded");
            }
            return Bitmap;
        }

        /// <summary>
        /// JPEG, PNG and WebP keep their format; any other becomes PNG.
        /// </summary>
        private static byte[] Encode(SKBitmap Bitmap, SKEncodedImageFormat Format)
        {
            if (Format != SKEncodedImageFormat.Jpeg && Format != SKEncodedImageFormat.Webp)
            {
                Format = SKEncodedImageFormat.Png;
            }
            using (SKImage Image = SKImage.FromBitmap(Bitmap))
            using (SKData Data = Image.Encode(Format, Jpeg_Quality))
            {
                return Data.ToArray();
            }
        }

        private static string Extension(SKEncodedImageFormat Format)
        {
            if (Format == SKEncodedImageFormat.Jpeg) return ".jpg";
            if (Format == SKEncodedImageFormat.Webp) return ".webp";
            return ".png";
        }
    }
}
