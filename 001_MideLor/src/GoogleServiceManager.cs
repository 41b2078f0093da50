using System;
using Android.Gms.Common;
using MideLor.debug;
using MideLor.interfaces;
using Application = Android.App.Application;

namespace MideLor
{
    /// <summary>
    /// Android implementation behind CrossGoogleService.Current: asks Google Play services
    /// whether they are on the device and usable.
    /// </summary>
    public class GoogleServiceManager : IGoogleService
    {
        public bool GoogleServiceAvailable()
        {
            try
            {
                int Result_Code = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Application.Context);
                CoreLog.debug("GoogleServiceManager GoogleServiceAvailable result " + Result_Code.ToString(), false);
                return Result_Code == ConnectionResult.Success;
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
                return false;
            }
        }
    }
}
