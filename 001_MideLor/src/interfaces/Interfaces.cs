/*
 * Independent service contracts covering lazily loaded views, a stack of layer pages, list sync,
 * file sharing and screenshots, notifications, translation, page and menu control, image cropping,
 * user sync, an interstitial ad service and store access. They hold no shared state, and only the
 * ad contract draws on the setting enums declared with the core types.
 */
using MideLor.helper;
using MideLor.push;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MideLor.interfaces
{
    public interface ILazyView
    {
        View Content
        {
            get;
            set;
        }

        Color AccentColor
        {
            get;
        }

        bool IsLoaded
        {
            // It has only a getter, so callers can test IsLoaded but only the implementation
            // changes it.
            get;
        }

        void LoadView();
    }

    public interface ILayer_Navigation
    {
        /// <summary>
        /// Read-only list of pushed pages; it changes only through the async push, pop and remove
        /// methods.
        /// </summary>
        IReadOnlyList<LayerPage> LayerStack { get; }
        Task PushAsync(LayerPage page);
        Task PopAsync();
        Task PopAllAsync();
        Task RemovePageAsync(LayerPage page);
    }

    /*Interfaces - Listmanager for Syncronize*/
    public interface IList_Data_Manager
    {
        /// <summary>
        /// Sync_Change defaults to true when omitted.
        /// </summary>
        void Content_Updated(List<String> What_Has_Changed_List, bool Sync_Change = true);
    }

    /*Interfaces - for share File*/
    public interface IShareFile
    {
        /// <summary>
        /// Three sources for the same kind of share: a local file path, a remote URL, or bytes
        /// already in memory, each with a file name and a title.
        /// </summary>
        void ShareLocalFile(String Image_File, String File_Name, String Title_Text);

        void ShareRemoteFile(String Image_Url, String File_Name, String Title_Text);

        void ShareByteFile(byte[] Image_Byte, String File_Name, String Title_Text);
    }

    /*Interfaces - For Screenshot*/
    public interface IScreenshot
    {
        /// <summary>
        /// Both capture methods return the image bytes directly rather than a Task.
        /// </summary>
        byte[] CaptureAsync();

        byte[] CaptureFromScreenshotViewAsync(ScreenshotView element, Rectangle rectangle);
    }

    /*Interfaces - Notification Manager*/
    public interface INotification_Manager
    {
        void Check_All_Notification();

        void Create_Type_Notification(String Notification_Type_In, viewmodelCoreNotification_Interval viewmodelCoreNotification_Interval_In);
    }

    /*Interfaces - Translate*/
    public interface ITranslate
    {
        void Translate(String Translate_Var);
    }

    /*Interfaces - Index*/
    public interface IPage_Manager
    {
        bool Open_Project_Page(String Page_Navigation_Name);

        void Create_Menu();

        void Hide_All_Ads(bool First_Purchased);

        void Check_Flyout_Default_Page(bool Reset_All_Content = false);

        void Lang_Changed_Before();
    }

    /*Interfaces - Crop*/
    public interface IPictureService
    {
        Task<string> Crop(CropSettings settings, string imageFilePath);

        /// <summary>
        /// Best_Fit takes a maximum width and height, while Resize takes target ones.
        /// </summary>
        byte[] Best_Fit(byte[] imageData, float max_width, float max_height);

        byte[] Resize(byte[] imageData, float width, float height);
    }

    /*Interfaces - User*/
    public interface IUser_Manager
    {
        /// <summary>
        /// Returns a bool; Send_User_Content_To_API defaults to true.
        /// </summary>
        bool Sync_User_Data(bool Send_User_Content_To_API = true);

        void User_Has_Login();

        void User_Has_Logout();
    }

    /*Ads-Main*/
    public interface ICoreAdmob
    {
        /*Ads set loading*/
        event EventHandler On_Admob_Loading_Allowed;

        void MOn_Admob_Loading_Allowed();

        /*Add-On Things*/
        bool Is_Enabled { get; set; }
        String Ads_Id { get; set; }
        bool Ads_Personalized { get; set; }
        bool Use_Restricted_Data_Processing { get; set; }
        bool Comply_With_Family_Policies { get; set; }
        /// <summary>
        /// Tri-state settings: Unspecified is -1, separate from false (0) and true (1).
        /// </summary>
        MTTagForChildDirectedTreatment Tag_For_Child_Directed_Treatment { get; set; }
        MTTagForUnderAgeOfConsent Tag_For_Under_Age_Of_Consent { get; set; }
        MTMaxAdContentRating Max_Ad_Content_Rating { get; set; }
        List<String> Test_Devices { get; set; }

        /*Methods*/
        Task DisplayInterstitial();

        String GetAdContentRatingString();
        void SetAppMuted(bool muted);
        void SetAppVolume(float volume);

        /// <summary>
        /// Seven events; only the two failure events carry AdsEventArgs, and the others carry plain
        /// EventArgs.
        /// </summary>
        event EventHandler On_Interstitial_Loaded;
        event EventHandler<AdsEventArgs> On_Interstitial_Failed_To_Load;
        event EventHandler On_Interstitial_Opened;
        event EventHandler On_Interstitial_Closed;
        event EventHandler<AdsEventArgs> On_Interstitial_Failed_To_Show;
        event EventHandler On_Interstitial_Impression;
        event EventHandler On_Interstitial_Clicked;
    }

    /*Store*/
    public interface IStore
    {
        void Open_Store();
        /// <summary>
        /// Overload that takes a package string.
        /// </summary>
        void Open_Store(String Package);
        void Open_Store_Review();
        bool Check_For_New_Version();
    }
}
