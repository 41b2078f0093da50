using System;
using Android.App;
using Android.Content;
using MideLor.debug;

namespace MideLor.ZXPlatform.Droid
{
    /// <summary>
    /// Hands the results of activities the core starts for a result back to the core. A crop
    /// screen answers with the path of the cropped file, which goes to CropperEvents.
    /// </summary>
    public static class Droid
    {
        /// <summary>
        /// Request code of the crop screen.
        /// </summary>
        public const int Crop_Image_Request_Code = 203;

        /// <summary>
        /// Extra of the crop screen's result that holds the cropped file's full path.
        /// </summary>
        public const string Crop_Image_Result_Path_Key = "crop_image_result_path";

        public static void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != Crop_Image_Request_Code)
            {
                return;
            }

            CoreLog.debug("ZXPlatform.Droid OnActivityResult crop " + resultCode.ToString(), false);
            try
            {
                if (resultCode == Result.Ok)
                {
                    string Cropped_Path = data?.Extras?.GetString(Crop_Image_Result_Path_Key, "") ?? "";
                    if (Cropped_Path != "")
                        CropperEvents.Instance.SetSuccess(Cropped_Path);
                    else
                        CropperEvents.Instance.SetFailure(new Exception("Crop result without a file"));
                }
                else if (resultCode == Result.Canceled)
                {
                    CropperEvents.Instance.SetCancel();
                }
                else
                {
                    CropperEvents.Instance.SetFailure(new Exception("Crop failed with result " + resultCode.ToString()));
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }
    }
}
