using System;
using MideLor.debug;
using MideLor.interfaces;

namespace MideLor
{
    /// <summary>
    /// Android implementation behind CrossCoreDeviceID.Current.
    /// </summary>
    public class CoreDeviceIDManager : ICoreDeviceID
    {
        /// <summary>
        /// A new random id on each call, e.g. prefix "app-" and suffix "-x" give
        /// "app-1b4e28ba-2fa1-11d2-883f-0016d3cca427-x". Null or blank affixes are left out.
        /// </summary>
        public string GenerateAppId(string prefix = null, string suffix = null)
        {
            CoreLog.debug("CoreDeviceIDManager GenerateAppId", false);

            string App_Id = "";
            if (!string.IsNullOrWhiteSpace(prefix))
            {
                App_Id += prefix;
            }
            App_Id += Guid.NewGuid().ToString();
            if (!string.IsNullOrWhiteSpace(suffix))
            {
                App_Id += suffix;
            }
            return App_Id;
        }
    }
}
