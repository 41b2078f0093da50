/*
 * Holds one shared set of cropper callbacks. The cropping side calls SetSuccess, SetFailure or
 * SetCancel, which invoke whichever handler is assigned and do nothing when it is null.
 */
using System;
using System.Threading;

namespace MideLor
{
    public class CropperEvents
    {
        public static CropperEvents Instance => _instance.Value;
        /// <summary>
        /// With PublicationOnly, threads that race on first access may each build an instance, but
        /// only one is stored and every caller gets that one.
        /// </summary>
        private static Lazy<CropperEvents> _instance = new Lazy<CropperEvents>(() => { return new CropperEvents(); }, LazyThreadSafetyMode.PublicationOnly);

        public Action<string> Success { get; set; }
        public Action<Exception> Failure { get; set; }
        public Action Cancel { get; set; }


        public void SetSuccess(string croppedFilePath)
        {
            Success?.Invoke(croppedFilePath);
        }

        public void SetFailure(Exception ex)
        {
            Failure?.Invoke(ex);
        }

        public void SetCancel()
        {
            Cancel?.Invoke();
        }
    }
}
