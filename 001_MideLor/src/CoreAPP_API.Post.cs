using System.Collections.Generic;
using MideLor.debug;

namespace MideLor
{
    public partial class CoreAPP_API
    {
        /// <summary>
        /// Posts to the app's server as PostJSONObjectToURL_Short does (language, app hash and
        /// login fields for the API URL) on a copy of the fields, so the caller's dictionary stays
        /// as it was. Never returns null: a failed call gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, object> PostJSONObjectToURL(string urlString, Dictionary<string, string> postObject, bool Log_Request = true)
        {
            if (Log_Request)
            {
                CoreLog.debug("CoreAPP_API PostJSONObjectToURL " + urlString + "?" + GetPostDataToEchoString(postObject), false);
            }
            return PostJSONObjectToURL_Short(urlString, new Dictionary<string, string>(postObject)) ?? new Dictionary<string, object>();
        }
    }
}
