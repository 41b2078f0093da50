/*
 * Holds the view models behind the debug, registration, login and forgotten-credentials screens;
 * each exposes bindable properties that raise PropertyChanged and commands that are built anew on
 * every read. Pagemodel_CoreHolder creates one instance of each of six view model types lazily on
 * first access and returns that same object afterwards, so state such as typed entries or the
 * unlocked debug flag lasts as long as the holder keeps it. All screen changes go through
 * CoreMenu, and several commands open a target menu key before removing the current one. Account
 * work is handed to CoreUserMaster, and its boolean result decides, on the main thread, whether a
 * page is closed.
 */
using System.ComponentModel;
using System;
using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.Essentials;
using MideLor.config;
using MideLor.interfaces;
using MideLor.debug;
using Java.Lang;
using System.Collections.Generic;
using MideLor.pagemodel;
using Plugin.LocalNotification;
using Xamarin.Forms.Xaml;


namespace MideLor.pagemodel
{
    /// <summary>
    /// Lazy per-type instance cache, where every property uses the same double-checked lock pattern
    /// with its own lock object. The first null check skips locking once an instance exists. The
    /// second check inside the lock stops two threads that both saw null from each creating an
    /// instance. Only the first thread to enter the lock constructs the object.
    /// </summary>
    class Pagemodel_CoreHolder
    {
        /// <summary>
        /// Each cached view model has a separate lock, so creating one type never waits on the
        /// creation of another.
        /// </summary>
        private static readonly object Pagemodel_Debug_Instance_Lock = new object();
        private static Pagemodel_Debug pagemodel_Debug_Instance = null;
        public static Pagemodel_Debug Pagemodel_Debug_Instance
        {
            get
            {
                // This check runs without the lock; it is the fast path taken on every access
                // after the first.
                if (pagemodel_Debug_Instance == null)
                {
                    lock (Pagemodel_Debug_Instance_Lock)
                    {
                        // This check is repeated under the lock because another thread may have
                        // assigned the field between the outer check and acquiring the lock.
                        if (pagemodel_Debug_Instance == null)
                        {
                            pagemodel_Debug_Instance = new Pagemodel_Debug();
                        }
                        // The value is returned while still inside the lock, so a caller that
                        // raced for creation gets the instance assigned by whichever thread won.
                        return pagemodel_Debug_Instance;
                    }
                }
                else
                {
                    return pagemodel_Debug_Instance;
                }
            }
        }

        private static readonly object Pagemodel_User_Add_Instance_Lock = new object();
        private static Pagemodel_User_Add pagemodel_User_Add_Instance = null;
        public static Pagemodel_User_Add Pagemodel_User_Add_Instance
        {
            get
            {
                if (pagemodel_User_Add_Instance == null)
                {
                    lock (Pagemodel_User_Add_Instance_Lock)
                    {
                        if (pagemodel_User_Add_Instance == null)
                        {
                            pagemodel_User_Add_Instance = new Pagemodel_User_Add();
                        }
                        return pagemodel_User_Add_Instance;
                    }
                }
                else
                {
                    return pagemodel_User_Add_Instance;
                }
            }
        }

        private static readonly object Pagemodel_User_Login_Instance_Lock = new object();
        private static Pagemodel_User_Login pagemodel_User_Login_Instance = null;
        public static Pagemodel_User_Login Pagemodel_User_Login_Instance
        {
            get
            {
                if (pagemodel_User_Login_Instance == null)
                {
                    lock (Pagemodel_User_Login_Instance_Lock)
                    {
                        if (pagemodel_User_Login_Instance == null)
                        {
                            pagemodel_User_Login_Instance = new Pagemodel_User_Login();
                        }
                        return pagemodel_User_Login_Instance;
                    }
                }
                else
                {
                    return pagemodel_User_Login_Instance;
                }
            }
        }

        private static readonly object Pagemodel_User_Forgotten_Select_Instance_Lock = new object();
        private static Pagemodel_User_Forgotten_Select pagemodel_User_Forgotten_Select_Instance = null;
        public static Pagemodel_User_Forgotten_Select Pagemodel_User_Forgotten_Select_Instance
        {
            get
            {
                if (pagemodel_User_Forgotten_Select_Instance == null)
                {
                    lock (Pagemodel_User_Forgotten_Select_Instance_Lock)
                    {
                        if (pagemodel_User_Forgotten_Select_Instance == null)
                        {
                            pagemodel_User_Forgotten_Select_Instance = new Pagemodel_User_Forgotten_Select();
                        }
                        return pagemodel_User_Forgotten_Select_Instance;
                    }
                }
                else
                {
                    return pagemodel_User_Forgotten_Select_Instance;
                }
            }
        }

        private static readonly object Pagemodel_User_Picture_Change_Instance_Lock = new object();
        private static Pagemodel_User_Picture_Change pagemodel_User_Picture_Change_Instance = null;
        public static Pagemodel_User_Picture_Change Pagemodel_User_Picture_Change_Instance
        {
            get
            {
                if (pagemodel_User_Picture_Change_Instance == null)
                {
                    lock (Pagemodel_User_Picture_Change_Instance_Lock)
                    {
                        if (pagemodel_User_Picture_Change_Instance == null)
                        {
                            pagemodel_User_Picture_Change_Instance = new Pagemodel_User_Picture_Change();
                        }
                        return pagemodel_User_Picture_Change_Instance;
                    }
                }
                else
                {
                    return pagemodel_User_Picture_Change_Instance;
                }
            }
        }
        private static readonly object Pagemodel_User_Self_Edit_Instance_Lock = new object();
        /// <summary>
        /// Unlike its siblings this field is internal rather than private, so other code in the
        /// assembly can read it or overwrite it directly. Setting it to null makes the next read of
        /// the property below build a fresh instance.
        /// </summary>
        internal static Pagemodel_User_Self_Edit pagemodel_User_Self_Edit_Instance = null;
        public static Pagemodel_User_Self_Edit Pagemodel_User_Self_Edit_Instance
        {
            get
            {
                if (pagemodel_User_Self_Edit_Instance == null)
                {
                    lock (Pagemodel_User_Self_Edit_Instance_Lock)
                    {
                        if (pagemodel_User_Self_Edit_Instance == null)
                        {
                            pagemodel_User_Self_Edit_Instance = new Pagemodel_User_Self_Edit();
                        }
                        return pagemodel_User_Self_Edit_Instance;
                    }
                }
                else
                {
                    return pagemodel_User_Self_Edit_Instance;
                }
            }
        }
    }

    /// <summary>
    /// Backs the debug screen: a password entry gates three visibility flags, and a set of commands
    /// opens the individual debug menus by key.
    /// </summary>
    class Pagemodel_Debug : INotifyPropertyChanged
    {
        bool Initialized = false;
        bool debug_Has_Unlocked = false;
        bool debug_Content_Visible = false;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every raised change is also written through CoreLog.debug, so each property change that
        /// actually takes effect leaves a log line.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_Debug OnPropertyChanged " + e.PropertyName, false);
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Assigns and notifies only when the value really differs according to
        /// EqualityComparer&lt;T&gt;.Default. For example, writing "" to Debug_Password_Entry while
        /// it is already "" raises no event, so bound views are not refreshed needlessly.
        /// </summary>
        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
           
        }

        public bool Debug_Has_Unlocked { 
            get
            {
                return debug_Has_Unlocked;
            }
            set 
            {
                SetPropertyField(nameof(Debug_Has_Unlocked), ref debug_Has_Unlocked, value);
            }
        }

        /// <summary>
        /// Starts true so the password input shows before unlocking; Unlock_Debug_Area is the only
        /// code here that sets it to false.
        /// </summary>
        private bool password_Input_Visible = true;
        public bool Password_Input_Visible
        {
            get
            {
                return password_Input_Visible;
            }
            set
            {
                SetPropertyField(nameof(Password_Input_Visible), ref password_Input_Visible, value);
            }
        }

        public bool Debug_Content_Visible
        {
            get
            {
                return debug_Content_Visible;
            }
            set
            {
                SetPropertyField(nameof(Debug_Content_Visible), ref debug_Content_Visible, value);
            }
        }

        /// <summary>
        /// Flips the screen from password mode to content mode in a single call. Each setter raises
        /// its own PropertyChanged, so three events fire in this order. Nothing in this class sets
        /// the flags back, so the area stays unlocked for the life of this instance.
        /// </summary>
        public void Unlock_Debug_Area()
        {
            Debug_Has_Unlocked = true;
            Password_Input_Visible = false;
            Debug_Content_Visible = true;
        }

        /// <summary>
        /// Bound to the password input; Open_Debug_Menu reads it when the command runs, not while
        /// the user is typing.
        /// </summary>
        string debug_Password_Entry = "";
        public string Debug_Password_Entry
        {
            get
            {
                return debug_Password_Entry;
            }
            set
            {
                SetPropertyField(nameof(Debug_Password_Entry), ref debug_Password_Entry, value);
            }
        }
        public ICommand Open_Debug_Menu
        {
            get
            {
                return new Command(() =>
                {
                    // The comparison is an exact, case-sensitive string equality check. On a
                    // mismatch nothing happens: the entry is not cleared and no message is shown.
                    if (Debug_Password_Entry == "DEBUG_PASSWORD_PLACEHOLDER")
                    {
                        Unlock_Debug_Area();
                    }
                });
            }
        }

        /// <summary>
        /// Each debug command getter returns a new Command that only calls CoreMenu.Navigate_To
        /// with a fixed menu key; none of them removes the debug page.
        /// </summary>
        public ICommand Open_Debug_Cache_List
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_debug_cache");
                });
            }
        }

        public ICommand Open_Debug_Notification_List
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_debug_notification");
                });
            }
        }

        public ICommand Open_Debug_Function_List
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_debug_function");
                });
            }
        }

        public ICommand Open_Debug_Push_Me
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_debug_push_me");
                });
            }
        }

        public ICommand Open_Debug_Internal_Ads
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_debug_internal_ads");
                });
            }
        }

        public ICommand Open_Debug_Log
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_debug_log");
                });
            }
        }

        public ICommand Open_Debug_Version
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_debug_version");
                });
            }
        }

        public ICommand Open_User_Resync
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_resync_user");
                });
            }
        }

        public ICommand Open_Debug_Fake_Login
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_debug_fake_login");
                });
            }
        }
    }

    /// <summary>
    /// View model of the registration screen. It collects login, password, mail and two consent
    /// switches, then passes them to CoreUserMaster.User_Add.
    /// </summary>
    class Pagemodel_User_Add : INotifyPropertyChanged
    {

        /// <summary>
        /// Static, so the setup in the constructor runs for only the first instance in the process.
        /// Any later instance keeps the field defaults: the icon stays visible with a null source,
        /// and the newsletter box stays hidden.
        /// </summary>
        static bool Initialized = false;

        Xamarin.Forms.ImageSource app_Icon_ImageSource;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_User_Add OnPropertyChanged " + e.PropertyName, false);
            PropertyChanged?.Invoke(this, e);
        }

        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Chooses the icon and newsletter visibility from configuration. The setters raise
        /// PropertyChanged before any view can have subscribed, which is harmless because the
        /// values are read at binding time.
        /// </summary>
        public Pagemodel_User_Add()
        {
            if (!Initialized)
            {
                Initialized = true;
                // With no configured icon path the source is left null and the image is hidden
                // instead of loaded.
                if (CoreConfig.App_Icon != "")
                {
                    App_Icon_ImageSource = ImageSource.FromFile(CoreConfig.App_Icon);
                }
                else
                {
                    App_Icon_Visible = false;
                }

                // The newsletter box is shown only when the configuration flag is on; otherwise it
                // keeps its default of false.
                if (CoreUserConfig.User_Newsletter_Show)
                {
                    Newsletter_Box_Visible = true;
                }
            }
        }

        public Xamarin.Forms.ImageSource App_Icon_ImageSource
        {
            get
            {
                return app_Icon_ImageSource;
            }
            set
            {
                SetPropertyField(nameof(App_Icon_ImageSource), ref app_Icon_ImageSource, value);
            }
        }

        private bool app_Icon_Visible = true;
        public bool App_Icon_Visible
        {
            get
            {
                return app_Icon_Visible;
            }
            set
            {
                SetPropertyField(nameof(App_Icon_Visible), ref app_Icon_Visible, value);
            }
        }

        /// <summary>
        /// Switches from registration to login by opening the login menu first and then removing
        /// the registration menu, both by key.
        /// </summary>
        public ICommand User_Want_To_Login_Command
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_user_login");
                    CoreMenu.Remove("menu_user_add");
                });
            }
        }

        bool newsletter_Box_Visible = false;
        public bool Newsletter_Box_Visible
        {
            get
            {
                return newsletter_Box_Visible;
            }
            set
            {
                SetPropertyField(nameof(Newsletter_Box_Visible), ref newsletter_Box_Visible, value);
            }
        }

        string user_Login_Entry = "";
        public string User_Login_Entry
        {
            get
            {
                return user_Login_Entry;
            }
            set
            {
                SetPropertyField(nameof(User_Login_Entry), ref user_Login_Entry, value);
            }
        }

        string user_Password_New_Entry = "";
        public string User_Password_New_Entry
        {
            get
            {
                return user_Password_New_Entry;
            }
            set
            {
                SetPropertyField(nameof(User_Password_New_Entry), ref user_Password_New_Entry, value);
            }
        }

        string user_Mail_Entry = "";
        public string User_Mail_Entry
        {
            get
            {
                return user_Mail_Entry;
            }
            set
            {
                SetPropertyField(nameof(User_Mail_Entry), ref user_Mail_Entry, value);
            }
        }

        /// <summary>
        /// User_AGB_Switch and User_Newsletter_Switch are bound toggles that User_Add_Command
        /// converts to "1" or "0" strings before sending them.
        /// </summary>
        bool user_AGB_Switch = false;
        public bool User_AGB_Switch
        {
            get
            {
                return user_AGB_Switch;
            }
            set
            {
                SetPropertyField(nameof(User_AGB_Switch), ref user_AGB_Switch, value);
            }
        }

        bool user_Newsletter_Switch = false;
        public bool User_Newsletter_Switch
        {
            get
            {
                return user_Newsletter_Switch;
            }
            set
            {
                SetPropertyField(nameof(User_Newsletter_Switch), ref user_Newsletter_Switch, value);
            }
        }
        public ICommand User_Add_Command
        {
            get
            {
                // The call to User_Add runs synchronously inside the command; only the result
                // handling is queued onto the main thread.
                return new Command(async () =>
                {

                    try
                    {
                        // Each switch is mapped to a string flag. For example, with AGB on and the
                        // newsletter off, User_Add receives "1" and "0".
                        var AGB_String = "0";
                        if (User_AGB_Switch)
                        {
                            AGB_String = "1";
                        }

                        var Newsletter_String = "0";
                        if (User_Newsletter_Switch)
                        {
                            Newsletter_String = "1";
                        }

                        // The entry fields are passed exactly as typed; nothing in this method
                        // checks them for being empty or for their format.
                        bool User_Add_Status = CoreUserMaster.User_Add(User_Login_Entry, User_Password_New_Entry, User_Mail_Entry, AGB_String, Newsletter_String);

                        // The closure captures User_Add_Status. It runs later on the main thread
                        // and outside this try block, so an exception thrown inside it is not
                        // caught by the catch below.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (User_Add_Status)
                            {
                                // On success the menu is built through the platform IPage_Manager
                                // service before the registration page is removed. On failure both
                                // steps are skipped and the page stays open.
                                DependencyService.Get<IPage_Manager>().Create_Menu();
                                CoreMenu.Remove("menu_user_add");
                            }
                        });
                    }
                    catch (System.Exception e)
                    {
                        // Exceptions from the flag mapping or from User_Add are reported here and
                        // then swallowed, so the page simply stays as it is.
                        CoreExceptionHandler.SentryMideLorException(e);
                    }
                });
            }
        }

        public ICommand User_Agrement_Open
        {
            get
            {
                return new Command(() =>
                {
                    // Opens the configured conditions URL through the Xamarin.Essentials launcher;
                    // the returned task is not awaited.
                    Launcher.OpenAsync(CoreUserConfig.User_Condition_Url);
                });
            }
        }
    }

    /// <summary>
    /// Routes the user from the forgotten-credentials chooser to one of three recovery menus, each
    /// time closing the chooser.
    /// </summary>
    class Pagemodel_User_Forgotten_Select : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_User_Forgotten_Select OnPropertyChanged " + e.PropertyName, false);
            PropertyChanged?.Invoke(this, e);
        }

        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The three commands differ only in their target key. Each opens its target and then
        /// removes "menu_user_forgotten_select", and any exception thrown by CoreMenu is reported
        /// and swallowed.
        /// </summary>
        public ICommand User_Forgot_Login_Command
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        CoreMenu.Navigate_To("menu_user_forgotten_login");
                        CoreMenu.Remove("menu_user_forgotten_select");
                    }
                    catch (System.Exception e)
                    {
                        CoreExceptionHandler.SentryMideLorException(e);
                    }
                });
            }
        }

        public ICommand User_Forgot_Password_Command
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        CoreMenu.Navigate_To("menu_user_forgotten_password");
                        CoreMenu.Remove("menu_user_forgotten_select");
                    }
                    catch (System.Exception e)
                    {
                        CoreExceptionHandler.SentryMideLorException(e);
                    }
                });
            }
        }

        public ICommand User_Forgot_Activate_Command
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        CoreMenu.Navigate_To("menu_user_forgotten_activate");
                        CoreMenu.Remove("menu_user_forgotten_select");
                    }
                    catch (System.Exception e)
                    {
                        CoreExceptionHandler.SentryMideLorException(e);
                    }
                });
            }
        }
    }

    /// <summary>
    /// View model of the login screen: icon setup like the registration model, two entry fields,
    /// and commands to log in, register or recover credentials.
    /// </summary>
    class Pagemodel_User_Login : INotifyPropertyChanged
    {
        /// <summary>
        /// Static like the flag in Pagemodel_User_Add, so only the first instance ever loads the
        /// icon or hides it.
        /// </summary>
        static bool Initialized = false;
        Xamarin.Forms.ImageSource app_Icon_ImageSource;
        /// <summary>
        /// If CoreConfig.App_Icon is an empty string, no image is loaded and App_Icon_Visible
        /// becomes false; otherwise the icon file is set as the image source.
        /// </summary>
        public Pagemodel_User_Login()
        {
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
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_User_Login OnPropertyChanged " + e.PropertyName, false);
            PropertyChanged?.Invoke(this, e);
        }

        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        public Xamarin.Forms.ImageSource App_Icon_ImageSource
        {
            get
            {
                return app_Icon_ImageSource;
            }
            set
            {
                SetPropertyField(nameof(App_Icon_ImageSource), ref app_Icon_ImageSource, value);
            }
        }

        private bool app_Icon_Visible = true;
        public bool App_Icon_Visible
        {
            get
            {
                return app_Icon_Visible;
            }
            set
            {
                SetPropertyField(nameof(App_Icon_Visible), ref app_Icon_Visible, value);
            }
        }

        /// <summary>
        /// Mirror of User_Want_To_Login_Command: opens registration first, then removes the login
        /// menu.
        /// </summary>
        public ICommand User_Want_To_Register_Command
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_user_add");
                    CoreMenu.Remove("menu_user_login");
                });
            }
        }

        string user_Login_Entry = "";
        public string User_Login_Entry
        {
            get
            {
                return user_Login_Entry;
            }
            set
            {
                SetPropertyField(nameof(User_Login_Entry), ref user_Login_Entry, value);
            }
        }

        string user_Password_Entry = "";
        public string User_Password_Entry
        {
            get
            {
                return user_Password_Entry;
            }
            set
            {
                SetPropertyField(nameof(User_Password_Entry), ref user_Password_Entry, value);
            }
        }

        /// <summary>
        /// Unlike the registration command this lambda is synchronous, so User_Login blocks
        /// whichever thread executes the command until it returns.
        /// </summary>
        public ICommand User_Login_Command
        {
            get
            {
                return new Command(() =>
                {
                    try
                    {
                        // The result is only used to decide whether to close the page; the entries
                        // are not cleared in either case.
                        bool User_Login_Status = CoreUserMaster.User_Login(User_Login_Entry, User_Password_Entry);
                        // Removal is queued to the main thread. On a false result the login page
                        // stays, and no message is shown from here.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (User_Login_Status)
                            {
                                CoreMenu.Remove("menu_user_login");
                            }
                        });
                    }
                    catch (System.Exception e)
                    {
                        CoreExceptionHandler.SentryMideLorException(e);
                    }
                });
            }
        }

        public ICommand User_Forgotten_Something_Command
        {
            get
            {
                return new Command(() =>
                {
                    // Opens the recovery chooser without removing "menu_user_login", unlike the
                    // register switch. Each choice made in the chooser then removes only the
                    // chooser itself.
                    CoreMenu.Navigate_To("menu_user_forgotten_select");
                });
            }
        }
    }
}
