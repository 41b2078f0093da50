using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MideLor.viewmodel
{
    /// <summary>
    /// One recommended app, as sent by the server in "Recommendation_List" of
    /// page=app_recommendation: Title, Description, Icon, APP_Store_Name, Play_Store_Name.
    /// </summary>
    public class viewmodelApp_Recommendation_List
    {
        public string Title { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Icon of the app: an http(s) URL, or an image file name of this app.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// App Store id of the app (iOS).
        /// </summary>
        public string APP_Store_Name { get; set; }

        /// <summary>
        /// Package name in the Play Store (Android).
        /// </summary>
        public string Play_Store_Name { get; set; }

        /// <summary>
        /// Image for the list row, built from Icon; null when no icon is given.
        /// </summary>
        [JsonIgnore]
        public ImageSource IconSource
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Icon))
                {
                    return null;
                }
                if (Icon.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    return ImageSource.FromUri(new Uri(Icon));
                }
                return ImageSource.FromFile(Icon);
            }
        }
    }
}
