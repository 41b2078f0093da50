/*
 * Backs the user self-edit page: it shows the cached profile picture and mail, sends changed user
 * data and passwords to the API, and handles logout and account deletion. Picture state lives in
 * User_Picture_CorePictureHelper, which the picture change page model fills through
 * Pagemodel_CoreHolder before User_Data_Change_Command saves it. Read_Or_Reset_From_App_Cache
 * loads the mail and picture from cached settings at construction and again after each data save.
 * The data, password, logout and delete commands catch their exceptions into
 * SentryMideLorException.
 */
using Xamarin.Forms;
using MideLor.config;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using MideLor.helper;
using MideLor.debug;
using MideLor.interfaces;
using System.Threading;
using Essentials = Xamarin.Essentials;
using System.Threading.Tasks;

namespace MideLor.pagemodel
{
    class Pagemodel_User_Self_Edit : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_User_Self_Edit OnPropertyChanged " + e.PropertyName);

            // Add event so Android Views are updated
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Same change check as in the picture page model: an event goes out only when the default
        /// comparer sees a new value.
        /// </summary>
        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            // Set new Value if changed
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Per instance, so each new instance sets the app icon and reads the cache once.
        /// </summary>
        private bool Initialized;

        /// <summary>
        /// The app icon is loaded from CoreConfig.App_Icon when that is not empty; otherwise the
        /// icon stays unset and App_Icon_Visible turns false. Field initializers, including
        /// User_Picture_CorePictureHelper, have already run when this body starts.
        /// </summary>
        public Pagemodel_User_Self_Edit()
        {
            // Instance construkt
            if (!Initialized)
            {
                Initialized = true;

                if (CoreConfig.App_Icon != "")
                {
                    App_Icon_ImageSource = ImageSource.FromFile(CoreConfig.App_Icon);
                }
                else
                {
                    App_Icon_Visible = false;
                }

                // Cache Account Picture
                Read_Or_Reset_From_App_Cache();
            }
        }

        /// <summary>
        /// The mail is copied only when the preference key exists, so otherwise the earlier value
        /// stays. A blank cached picture path gives the default image. A non-blank one ends with
        /// the ImageSource from CorePictureHelper.ToImageSource, since that assignment follows the
        /// default check either way.
        /// </summary>
        public void Read_Or_Reset_From_App_Cache()
        {
            // Get User Mail from app
            if (CorePreferences.ContainsKey("Login_Cache_User_Mail"))
            {
                User_Mail_Entry = CoreRun.Get<string>("Login_Cache_User_Mail");
            }

            // Reset or set new picture
            if (!string.IsNullOrWhiteSpace(CoreRun.Get<string>("Login_Cache_User_Picture_Path_Local")))
            {
                // Check if Default
                if (CorePictureHelper.Is_Default(CoreRun.Get<string>("Login_Cache_User_Picture_Path_Local")))
                {
                    User_Picture = ImageSource.FromFile(CoreRun.Get<string>("Login_Cache_User_Picture_Path_Local"));
                }
                User_Picture = CorePictureHelper.ToImageSource(CoreRun.Get<string>("Login_Cache_User_Picture_Path_Local"));
            }
            else
            {
                // Set default
                User_Picture = CorePictureHelper.Default_User_By_Sex_ImageSource("");
            }
        }

        #region Business App

        #region App Icon

        private ImageSource app_Icon_ImageSource;
        public ImageSource App_Icon_ImageSource
        {
            get { return app_Icon_ImageSource; }
            set { SetPropertyField(nameof(App_Icon_ImageSource), ref app_Icon_ImageSource, value); }
        }

        private bool app_Icon_Visible = true;
        public bool App_Icon_Visible
        {
            get { return app_Icon_Visible; }
            set { SetPropertyField(nameof(App_Icon_Visible), ref app_Icon_Visible, value); }
        }

        #endregion

        #endregion

        #region User Picture Picture

        ImageSource user_Picture;
        /// <summary>
        /// Unlike the other properties, this one compares with != instead of using
        /// SetPropertyField, so a new ImageSource object raises User_Picture even when it points to
        /// the same file.
        /// </summary>
        public ImageSource User_Picture
        {
            set
            {
                if (user_Picture != value)
                {
                    user_Picture = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("User_Picture"));
                }
            }
            get
            {
                return user_Picture;
            }
        }

        public bool User_Picture_Is_Default { get; set; }

        public ICommand User_Picture_Click_Command
        {
            get
            {
                return new Command(async () =>
                {
                    // Opens a new layerUser_Picture_Change through CoreLayerNavigation on each
                    // tap.
                    CoreViewmodel.CoreLayerNavigation_Instance.Open(new layer.layerUser_Picture_Change());
                });
            }
        }

        /// <summary>
        /// Built from the cached picture path when the instance is created. Update_Viewmodel in the
        /// picture page model sets its Picture_New and Picture_Remove, and User_Data_Change_Command
        /// asks it to save.
        /// </summary>
        public CorePictureHelper User_Picture_CorePictureHelper = new CorePictureHelper(CoreRun.Get<string>("Login_Cache_User_Picture_Path_Local"));

        #endregion

        #region User Data

        private string user_Mail_Entry = "";
        public string User_Mail_Entry
        {
            get { return user_Mail_Entry; }
            set { SetPropertyField(nameof(User_Mail_Entry), ref user_Mail_Entry, value); }
        }

        public ICommand User_Data_Change_Command
        {
            get
            {
                // Order matters: the picture is saved first and its returned name is stored under
                // Login_Cache_User_Picture_Path_Local, so the API call below sends the new name.
                // The post result is not checked. The cache is then re-read, a background task
                // waits 500 ms before Sync_User_Data(true), and the menu is told to refresh its
                // picture.
                return new Command(() =>
                {
                    try
                    {
                        // Save user Picture in Preferences File
                        CoreRun.Save<string>("Login_Cache_User_Picture_Path_Local", User_Picture_CorePictureHelper.Save_Image_And_Return_Name("user_pic", CoreRun.Get<int>("User_ID"), "user_pic", "User_Pic_"));

                        // Build API Call
                        Dictionary<string, string> parameter = new Dictionary<string, string>();
                        parameter["page"] = "user_data_edit";

                        parameter["User_Mail"] = User_Mail_Entry;

                        parameter["User_Picture_Path_Local"] = CoreRun.Get<string>("Login_Cache_User_Picture_Path_Local");

                        CoreAPP_API.PostJSONObjectToURL(MideLor.config.CoreConfig.API_URL, parameter, true);

                        Read_Or_Reset_From_App_Cache();

                        // Runs on the thread pool, so the command returns before the 500 ms wait
                        // and the sync finish.
                        Task.Run(async () =>
                        {
                            Thread.Sleep(500);
                            DependencyService.Get<IUser_Manager>().Sync_User_Data(true);
                        });

                        // Raised by name so that bindings on the menu read the new cached picture.
                        CoreViewmodel.CoreMenu_Instance.OnPropertyChanged("Login_Cache_User_Picture_Path_Local_ImageSource");
                    }
                    catch (Exception ex)
                    {
                        CoreExceptionHandler.SentryMideLorException(ex);

                    }
                });
            }
        }

        #endregion

        #region User Password

        private string user_PasswortOld_Entry = "";
        public string User_PasswortOld_Entry
        {
            get { return user_PasswortOld_Entry; }
            set { SetPropertyField(nameof(User_PasswortOld_Entry), ref user_PasswortOld_Entry, value); }
        }

        private string user_Passwort1_Entry = "";
        public string User_Passwort1_Entry
        {
            get { return user_Passwort1_Entry; }
            set { SetPropertyField(nameof(User_Passwort1_Entry), ref user_Passwort1_Entry, value); }
        }

        private string user_Passwort2_Entry = "";
        public string User_Passwort2_Entry
        {
            get { return user_Passwort2_Entry; }
            set { SetPropertyField(nameof(User_Passwort2_Entry), ref user_Passwort2_Entry, value); }
        }

        public ICommand User_Password_Change_Command
        {
            get
            {
                // All three password fields are Base64 encoded before they are posted with page
                // user_password_edit.
                return new Command(() =>
                {
                    try
                    {
                        // Check Credentials on Server
                        // Build API Call
                        Dictionary<string, string> parameter = new Dictionary<string, string>();
                        parameter["page"] = "user_password_edit";

                        parameter["User_PasswordOld"] = CoreCoding.Base64Encode(User_PasswortOld_Entry);
                        parameter["User_Password1"] = CoreCoding.Base64Encode(User_Passwort1_Entry);
                        parameter["User_Password2"] = CoreCoding.Base64Encode(User_Passwort2_Entry);

                        Dictionary<string, object> parameterAPI = CoreAPP_API.PostJSONObjectToURL(MideLor.config.CoreConfig.API_URL, parameter, true);

                        // The fields are cleared on the main thread only when the reply has Status
                        // 1; any other or missing status leaves them as typed.
                        if (parameterAPI.ContainsKey("Status") && parameterAPI["Status"].ToString() == "1")
                        {
                            Essentials.MainThread.BeginInvokeOnMainThread(() =>
                            {
                                // Reset View (and possibility that there is an onModel error)
                                User_PasswortOld_Entry = "";
                                User_Passwort1_Entry = "";
                                User_Passwort2_Entry = "";
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        CoreExceptionHandler.SentryMideLorException(ex);
                    }

                });
            }
        }

        #endregion

        #region User Menu

        public ICommand User_Logout_Command
        {
            get
            {
                // Logout runs before navigation, so the credentials are already removed when the
                // last page is taken off the stack.
                return new Command(() =>
                {
                    try
                    {
                        // Delete Credentials
                        CoreUserMaster.User_Logout();

                        // Go to Userlist and remove self view
                        CoreViewmodel.CoreNavigation_Instance.Remove_Last();
                    }
                    catch (Exception ex)
                    {
                        CoreExceptionHandler.SentryMideLorException(ex);
                    }

                });
            }
        }

        public ICommand User_Delete_Command
        {
            get
            {
                // Only the command passed to CoreAlert.Question acts. When User_Delete returns
                // false nothing else happens; when it returns true, the user is logged out and the
                // page is removed, as in the logout command.
                return new Command(() =>
                {
                    try
                    {
                        // Ask Dialog Abbruch or Delete
                        CoreAlert.Question(
                            Translator.Instance["Are_You_Sure"],
                            Translator.Instance["User_Delete_Sure_Text"],
                            Translator.Instance["Yes"],
                            Translator.Instance["No"],
                            new Command(() =>
                        {
                            if (CoreUserMaster.User_Delete())
                            {
                                // Logout and Delete
                                CoreUserMaster.User_Logout();

                                // Go to Userlist and remove self view
                                CoreViewmodel.CoreNavigation_Instance.Remove_Last();
                            }

                        })
                        );

                    }
                    catch (Exception ex)
                    {
                        CoreExceptionHandler.SentryMideLorException(ex);

                    }
                });
            }
        }

        #endregion
    }
}
