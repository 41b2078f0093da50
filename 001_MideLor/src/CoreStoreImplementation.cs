/*
 * Opens the app's store page and checks whether the Play Store lists a newer version than the
 * installed one. Check_For_New_Version takes the version text that GetLatestVersionNumber scrapes
 * from the public store page and compares it with AppInfo.VersionString. Any failure counts as no
 * update.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;
using MideLor.config;
using MideLor.debug;
using MideLor.interfaces;
using Xamarin.Essentials;
using Uri = Android.Net.Uri;

namespace MideLor
{
    public class CoreStoreImplementation : IStore
    {
        public string CountryCode { get; set; }

        public void Open_Store()
        {
            Open_Store(CoreConfig.Play_Store_Name);
        }

        public void Open_Store(string Package)
        {
            var url = "";
            if (CrossGoogleService.Current.GoogleServiceAvailable())
            { url = "https://play.google.com/store/apps/details?id=" + Package; }
            else //huawei store
            {
                url = "https://appgallery.huawei.com/#/app/C" + Package
                                                              + " &hl=" + CoreRun.Get<string>("Language_Selected");
            }

            if (string.IsNullOrWhiteSpace(url)) { return; }

            Launcher.OpenAsync("market://details?id=" + Package);
        }

        public void Open_Store_Review()
        {
            Open_Store(CoreConfig.Play_Store_Name);
        }

        public bool Check_For_New_Version()
        {
            var lastVersionNumber = string.Empty;
            try
            {
                lastVersionNumber = GetLatestVersionNumber();
                if (string.IsNullOrWhiteSpace(lastVersionNumber)) { return false; }

                // System.Version compares each component numerically. Store "1.2.10" against
                // installed "1.2.9" gives 1, so an update is reported, where a string comparison
                // would not. Text that is not a version, such as "Varies with device", throws and
                // ends in the catch, which returns false.
                var result = Version.Parse(lastVersionNumber).CompareTo(Version.Parse(AppInfo.VersionString));

                CoreLog.debug("CoreStore Bundle version=" + AppInfo.VersionString
                                                             + " and lastest version=" + lastVersionNumber
                                                             + " CompareTo " + result.ToString(), false);

                return (result > 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string GetLatestVersionNumber()
        {
            var url = "";
            var latestVersion = string.Empty;

            url = "https://play.google.com/store/apps/details?id=" + CoreConfig.Play_Store_Name;

            // The request waits on .Result, so the calling thread is held until the page arrives.
            using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, url))
            using (var httpClientHandler = new HttpClientHandler())
            using (var httpClient = new HttpClient(httpClientHandler))
            using (var resMessage = httpClient.SendAsync(requestMessage).Result)
            {
                if (!resMessage.IsSuccessStatusCode)
                    return "";

                try
                {
                    // The pattern captures the text after a "Current Version" label, up to the
                    // next tag. If the page layout differs, the group fails and the empty string
                    // is returned.
                    var Version = Regex.Match(resMessage.Content?.ReadAsStringAsync().Result,
                    "<div[^>]*>Current Version</div><span[^>]*><div[^>]*><span[^>]*>(.*?)<").Groups[1];

                    if (Version.Success)
                    {
                        latestVersion = Version.Value.Trim();
                    }
                }
                catch (Exception)
                {
                    return "";
                }
            }

            return latestVersion;
        }
    }
}
