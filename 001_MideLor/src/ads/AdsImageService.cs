/*
 * Downloads an image into the documents folder and returns a file-backed image source, reusing one
 * lazily created WebClient.
 */
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace MideLor.ads {
	class AdsImageService {
		private static string Downloaded_Image_Path { get; set; }
        private static readonly string Ads_Image_Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

        public static ImageSource StoreLocal(string Ads_Image_Url, string Image_Name) {
            if (_webClientBlobDownload == null) {
                _webClientBlobDownload = new System.Net.WebClient();
            }

            var data = _webClientBlobDownload.DownloadData(new Uri(Ads_Image_Url));
            // The extension is the URL's last three characters lowercased: name top with a URL
            // ending ad.PNG gives top.png, replacing any earlier file of that name.
            Downloaded_Image_Path = System.IO.Path.Combine(AdsImageService.Ads_Image_Path, (Image_Name + ".") + Ads_Image_Url.Substring(Ads_Image_Url.Length - 3).ToLower());

            File.WriteAllBytes(Downloaded_Image_Path, data);

            return ImageSource.FromFile(Downloaded_Image_Path);
        }

        private static System.Net.WebClient _webClientBlobDownload = null;
    }
}
