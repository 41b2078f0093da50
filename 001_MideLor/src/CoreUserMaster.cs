/*
 * Runs account actions against CoreConfig.API_URL. Each method builds a string form with a "page"
 * selector, posts it through CoreAPP_API.PostJSONObjectToURL and counts only a returned Status of
 * "1" as success. Registering and logging in store User_ID, User_Login and User_Login_Hash in
 * CoreRun, reset the sync time, start a device sync and switch the menu and user managers to the
 * logged-in state. Deleting the account and logging out wipe pictures, database and cache, zero
 * the stored credentials and switch the UI to logged-out. Every method catches exceptions, hands
 * them to CoreExceptionHandler and returns false.
 */
using MideLor.config;
using MideLor.debug;
using MideLor.helper;
using MideLor.interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MideLor
{
    public class CoreUserMaster
    {
        /// <summary>
        /// All validation messages are collected before anything is sent, so the user sees every
        /// missing field at once. The newsletter value is forwarded unchecked. The method returns
        /// true only after the server reports Status "1" and the login state has been applied.
        /// </summary>
        public static bool User_Add(string User_Login, string User_Password, string User_Mail, string AGB_Switch_Text, string Newsletter_Switch_Text)
        {
            CorePerformance.Track("UserWELSATRA UserMaster User_Add");
            var Add_Successfull = false;
            try
            {
                var Add_Error = "";

                if (string.IsNullOrWhiteSpace(User_Login))
                {
                    Add_Error = Add_Error + "\n" + Translator.Instance["Error_User_Login_Missing"];
                }

                if (string.IsNullOrWhiteSpace(User_Password))
                {
                    Add_Error = Add_Error + "\n" + Translator.Instance["Error_User_Password_Missing"];
                }

                if (string.IsNullOrWhiteSpace(User_Mail))
                {
                    Add_Error = Add_Error + "\n" + Translator.Instance["Error_User_Mail_Missing"];
                }

                // Only the exact text "1" counts as accepted; "true", "on" or null all add the
                // conditions error.
                if (AGB_Switch_Text != "1")
                {
                    Add_Error = Add_Error + "\n" + Translator.Instance["Error_Conditions_No_Accepted"];
                }

                if (string.IsNullOrWhiteSpace(Add_Error))
                {
                    var User_Add_DataList = new Dictionary<string, string>()
                    {
                        {"page", "user_add" },
                        {"User_Login_New", User_Login },
                        {"User_Mail_New", User_Mail },
                        {"User_Password1", CoreCoding.Base64Encode(User_Password) },
                        {"User_Password2", CoreCoding.Base64Encode(User_Password) },
                        {"agb", AGB_Switch_Text },
                        {"User_Newsletter_Add", Newsletter_Switch_Text }
                    };
                    var Ret = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, User_Add_DataList);
                    // The response fields are read in order. If User_Login or User_Login_Hash is
                    // missing, the exception is caught after the earlier values were already
                    // saved, and the method returns false.
                    if (Ret.ContainsKey("Status") && Ret["Status"].ToString() == "1")
                    {
                        CoreRun.Save<int>("User_ID", int.Parse(Ret["User_ID"].ToString()));
                        CoreRun.Save<string>("User_Login", Ret["User_Login"].ToString());
                        CoreRun.Save<string>("User_Login_Hash", Ret["User_Login_Hash"].ToString());
                        CoreUserSync.Reset_Last_DateTime();

                        // The device sync and the user data sync (with true) run in the
                        // background. The menu and manager updates below do not wait for them.
                        Task.Run(async () =>
                        {
                            CoreAPP_API.Sync_Mobile_Device();

                            DependencyService.Get<IUser_Manager>().Sync_User_Data(true);

                        });
                        DependencyService.Get<IPage_Manager>().Create_Menu();
                        CoreViewmodel.CoreMenu_Instance.User_Has_Login();
                        DependencyService.Get<IUser_Manager>().User_Has_Login();
                        DependencyService.Get<IPage_Manager>().Check_Flyout_Default_Page();
                        Add_Successfull = true;
                    }
                }
                else
                {
                    // Every message was prefixed with "\n", so Substring(1) removes only the first
                    // separator: "\nA\nB" is shown as "A\nB".
                    CoreAlert.Dialog(Add_Error.Substring(1));
                }
            }
            catch (Exception except)
            {
                CoreExceptionHandler.SentryMideLorException(except);
            }

            CorePerformance.Track("UserWELSATRA UserMaster User_Add", false);
            return Add_Successfull;
        }

        /// <summary>
        /// Unlike registration, a successful login first wipes local pictures and the database, so
        /// data from a previous account is gone before the new credentials are stored.
        /// </summary>
        public static bool User_Login(string User_Login, string User_Password)
        {
            CorePerformance.Track("UserWELSATRA UserMaster User_Login");
            var Login_Successfull = false;
            try
            {
                var Login_Error = "";

                if (string.IsNullOrWhiteSpace(User_Login))
                {
                    Login_Error = Login_Error + "\n" + Translator.Instance["Error_User_Login_Missing"];
                }
                if (string.IsNullOrWhiteSpace(User_Password))
                {
                    Login_Error = Login_Error + "\n" + Translator.Instance["Error_User_Password_Missing"];
                }

                if (string.IsNullOrWhiteSpace(Login_Error))
                {
                    var User_Login_DataList = new Dictionary<string, string>()
                    {
                        {"page", "login" },
                        {"User_Login", User_Login },
                        {"User_Password", CoreCoding.Base64Encode(User_Password) }
                    };
                    var Ret = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, User_Login_DataList);
                    if (Ret.ContainsKey("Status") && Ret["Status"].ToString() == "1")
                    {
                        CorePictureHelper.Delete_All_Force();
                        CoreDB.Wipe_DB_To_Factory_Setting();
                        CoreRun.Save<int>("User_ID", int.Parse(Ret["User_ID"].ToString()));
                        CoreRun.Save<string>("User_Login", Ret["User_Login"].ToString());
                        CoreRun.Save<string>("User_Login_Hash", Ret["User_Login_Hash"].ToString());
                        CoreUserSync.Reset_Last_DateTime();

                        // Only the device sync runs in the background. Its Wait blocks that worker
                        // thread, not the caller.
                        Task.Run(() =>
                        {
                            CoreAPP_API.Sync_Mobile_Device().Wait();
                        });

                        // Here the user data sync (with false) runs on the calling thread, before
                        // the menu is rebuilt.
                        DependencyService.Get<IUser_Manager>().Sync_User_Data(false);

                        DependencyService.Get<IPage_Manager>().Create_Menu();
                        CoreViewmodel.CoreMenu_Instance.User_Has_Login();
                        DependencyService.Get<IUser_Manager>().User_Has_Login();
                        DependencyService.Get<IPage_Manager>().Check_Flyout_Default_Page();
                        Login_Successfull = true;
                    }
                }
                else
                {
                    CoreAlert.Dialog(Login_Error.Substring(1));
                }
            }
            catch (Exception except)
            {
                CoreExceptionHandler.SentryMideLorException(except);
            }

            CorePerformance.Track("UserWELSATRA UserMaster User_Login", false);
            return Login_Successfull;
        }

        /// <summary>
        /// The form carries only the page selector. Local data is wiped only when the server
        /// confirms the deletion; otherwise everything on the device is kept and false is returned.
        /// </summary>
        public static bool User_Delete()
        {
            CorePerformance.Track("UserWELSATRA UserMaster User_Delete");
            var Delete_Successfull = false;
            try
            {
                var User_Delete_DataList = new Dictionary<string, string>()
                {
                    {"page", "user_delete" }
                };
                var Ret = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, User_Delete_DataList);
                if (Ret.ContainsKey("Status") && Ret["Status"].ToString() == "1")
                {
                    CorePictureHelper.Delete_All_Force();
                    CoreDB.Wipe_DB_To_Factory_Setting();
                    // Deleting the account also resets the CoreRun cache, which login does not do,
                    // before the credentials are zeroed.
                    CoreRun.Wipe_Cache_To_Factory_Setting();
                    CoreRun.Save<int>("User_ID", 0);
                    CoreRun.Save<string>("User_Login", "");
                    CoreRun.Save<string>("User_Login_Hash", "");
                    CoreUserSync.Reset_Last_DateTime();

                    DependencyService.Get<IPage_Manager>().Create_Menu();
                    CoreViewmodel.CoreMenu_Instance.User_Has_Logout();
                    DependencyService.Get<IUser_Manager>().User_Has_Logout();
                    // Tells the list data manager that the sync-capable tables changed, so lists
                    // shown on screen reflect the wiped database.
                    DependencyService.Get<IList_Data_Manager>().Content_Updated(CoreUserConfig.Table_List_Sync_Possible, false);
                    Delete_Successfull = true;
                }
            }
            catch (Exception except)
            {
                CoreExceptionHandler.SentryMideLorException(except);
            }

            CorePerformance.Track("UserWELSATRA UserMaster User_Delete", false);
            return Delete_Successfull;
        }

        public static bool User_Forget(string Forgot_Area, string User_Login, string User_Mail)
        {
            CorePerformance.Track("UserWELSATRA UserMaster User_Forget");
            var Forget_Successfull = false;
            try
            {
                var User_Forget_DataList = new Dictionary<string, string>();
                // "user_login" and "password" select their own page. Any other value, including
                // null, selects the activation request.
                if (Forgot_Area == "user_login")
                {
                    User_Forget_DataList["page"] = "user_forgot_login";
                }
                else if (Forgot_Area == "password")
                {
                    User_Forget_DataList["page"] = "user_forgot_password";
                }
                else
                {
                    User_Forget_DataList["page"] = "user_forgot_activate";
                }
                User_Forget_DataList["User_Login"] = User_Login;
                User_Forget_DataList["User_Mail"] = User_Mail;
                var Ret = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, User_Forget_DataList);
                if (Ret.ContainsKey("Status") && Ret["Status"].ToString() == "1")
                {
                    Forget_Successfull = true;
                }
            }
            catch (Exception except)
            {
                CoreExceptionHandler.SentryMideLorException(except);
            }

            CorePerformance.Track("UserWELSATRA UserMaster User_Forget", false);
            return Forget_Successfull;
        }

        /// <summary>
        /// Only the new mail address is sent. Nothing is stored locally, so the cached user data
        /// changes only through a later sync.
        /// </summary>
        public static bool User_Self_Edit_Do(string User_Mail)
        {
            CorePerformance.Track("UserWELSATRA UserMaster User_Self_Edit_Do");
            var Edit_Do_Successfull = false;
            try
            {
                var User_Self_Edit_DataList = new Dictionary<string, string>()
                {
                    {"page", "user_data_edit" },
                    {"User_Mail", User_Mail }
                };
                var Ret = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, User_Self_Edit_DataList);
                if (Ret.ContainsKey("Status") && Ret["Status"].ToString() == "1")
                {
                    Edit_Do_Successfull = true;
                }
            }
            catch (Exception except)
            {
                CoreExceptionHandler.SentryMideLorException(except);
            }

            CorePerformance.Track("UserWELSATRA UserMaster User_Self_Edit_Do", false);
            return Edit_Do_Successfull;
        }

        /// <summary>
        /// The three passwords are sent encoded with no local comparison of the two new ones, so
        /// the server's Status alone decides the result.
        /// </summary>
        public static bool User_Self_Password_Edit_Do(string User_PasswortOld, string User_Passwort1, string User_Passwort2)
        {
            CorePerformance.Track("UserWELSATRA UserMaster User_Self_Password_Edit_Do");
            var Edit_Do_Successfull = false;
            try
            {
                var User_Self_Password_Edit_DataList = new Dictionary<string, string>()
                {
                    {"page", "user_password_edit" },
                    {"User_PasswordOld", CoreCoding.Base64Encode(User_PasswortOld) },
                    {"User_Password1", CoreCoding.Base64Encode(User_Passwort1) },
                    {"User_Password2", CoreCoding.Base64Encode(User_Passwort2) }
                };
                var Ret = CoreAPP_API.PostJSONObjectToURL(CoreConfig.API_URL, User_Self_Password_Edit_DataList);
                if (Ret.ContainsKey("Status") && Ret["Status"].ToString() == "1")
                {
                    Edit_Do_Successfull = true;
                }
            }
            catch (Exception except)
            {
                CoreExceptionHandler.SentryMideLorException(except);
            }

            CorePerformance.Track("UserWELSATRA UserMaster User_Self_Password_Edit_Do", false);
            return Edit_Do_Successfull;
        }

        public static bool User_Logout()
        {
            CorePerformance.Track("UserWELSATRA UserMaster User_Logout");
            var Logout_Successfull = false;
            try
            {
                // Logout works only on the device and needs no server call. With User_ID 0 or
                // lower nothing is wiped and the method returns false.
                if (CoreRun.Get<int>("User_ID") > 0)
                {
                    CorePictureHelper.Delete_All_Force();
                    CoreDB.Wipe_DB_To_Factory_Setting();
                    CoreRun.Wipe_Cache_To_Factory_Setting();
                    CoreRun.Save<int>("User_ID", 0);
                    CoreRun.Save<string>("User_Login", "");
                    CoreRun.Save<string>("User_Login_Hash", "");
                    CoreUserSync.Reset_Last_DateTime();

                    DependencyService.Get<IPage_Manager>().Create_Menu();
                    CoreViewmodel.CoreMenu_Instance.User_Has_Logout();
                    DependencyService.Get<IUser_Manager>().User_Has_Logout();
                    DependencyService.Get<IList_Data_Manager>().Content_Updated(CoreUserConfig.Table_List_Sync_Possible, false);
                    Logout_Successfull = true;
                }
            }
            catch (Exception except)
            {
                CoreExceptionHandler.SentryMideLorException(except);
            }

            CorePerformance.Track("UserWELSATRA UserMaster User_Logout", false);
            return Logout_Successfull;
        }
    }
}
