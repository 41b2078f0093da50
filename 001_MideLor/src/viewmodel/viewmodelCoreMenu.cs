using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using MideLor.debug;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MideLor.viewmodel
{
    /// <summary>
    /// BindingContext of the side menu (menuSlideDefault, menuSlideNoUser): the menu entries, the
    /// tapped entry and the user header (login state, name, picture).
    /// </summary>
    public class viewmodelCoreMenu : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so other parts can refresh one header value, e.g. the picture after a sync.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            CoreLog.debug("viewmodelCoreMenu OnPropertyChanged " + propertyName);

            // Add event so Android Views are updated
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetPropertyField<T>(string propertyName, ref T field, T newValue)
        {
            // Set new Value if changed
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(propertyName);
            }
        }

        #endregion

        #region Menu

        private Menu_List menuList = new Menu_List();
        /// <summary>
        /// Entries of the menu; the project builds them in IPage_Manager.Create_Menu.
        /// </summary>
        public Menu_List MenuList
        {
            get { return menuList; }
            set { SetPropertyField(nameof(MenuList), ref menuList, value); }
        }

        /// <summary>
        /// The CollectionView showing MenuList; the menu pages clear its selection after a tap.
        /// </summary>
        public CollectionView Menu_CollectionView { get; set; }

        private Menu_Item menuItemClick;
        /// <summary>
        /// Selected entry of the menu list (two-way). Selecting an entry opens it and clears the
        /// selection again, so the same entry can be chosen once more.
        /// </summary>
        public Menu_Item MenuItemClick
        {
            get { return menuItemClick; }
            set
            {
                SetPropertyField(nameof(MenuItemClick), ref menuItemClick, value);

                if (value != null)
                {
                    CoreLog.debug("viewmodelCoreMenu MenuItemClick " + value.Id);
                    try
                    {
                        CoreMenu.Navigate_To(value.Id);

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            SetPropertyField(nameof(MenuItemClick), ref menuItemClick, null);
                        });
                    }
                    catch (Exception ex)
                    {
                        CoreExceptionHandler.SentryMideLorException(ex);
                    }
                }
            }
        }

        #endregion

        #region User Header

        /// <summary>
        /// A user is logged in when User_ID is set.
        /// </summary>
        public bool User_Is_Login_Stack_Show
        {
            get { return CoreRun.Get<int>("User_ID") > 0; }
        }

        public bool User_Not_Login_Stack_Show
        {
            get { return !User_Is_Login_Stack_Show; }
        }

        /// <summary>
        /// Login name of the user: the one of the login, or else the synced one.
        /// </summary>
        public string User_Name
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(CoreRun.Get<string>("User_Login")))
                {
                    return CoreRun.Get<string>("User_Login");
                }
                return CoreRun.Get<string>("Login_Cache_User_Login");
            }
        }

        /// <summary>
        /// Picture of the user, or the default user picture when none is set.
        /// </summary>
        public ImageSource Login_Cache_User_Picture_Path_Local_ImageSource
        {
            get
            {
                string Picture_Path_Local = CoreRun.Get<string>("Login_Cache_User_Picture_Path_Local");

                if (CorePictureHelper.Is_Default(Picture_Path_Local))
                {
                    return CorePictureHelper.Default_User_By_Sex_ImageSource("");
                }
                return CorePictureHelper.ToImageSource(Picture_Path_Local);
            }
        }

        /// <summary>
        /// Header tap of a logged in user: open the own profile.
        /// </summary>
        public ICommand User_Self_Edit_Command
        {
            get
            {
                return new Command(() =>
                {
                    CoreLog.debug("viewmodelCoreMenu User_Self_Edit_Command");
                    CoreMenu.Navigate_To("menu_user_self_edit");
                });
            }
        }

        /// <summary>
        /// Header tap without a user: open the login.
        /// </summary>
        public ICommand User_Login_Command
        {
            get
            {
                return new Command(() =>
                {
                    CoreLog.debug("viewmodelCoreMenu User_Login_Command");
                    CoreMenu.Navigate_To("menu_user_login");
                });
            }
        }

        public void User_Has_Login()
        {
            CoreLog.debug("viewmodelCoreMenu User_Has_Login");
            Refresh_User_Header();
        }

        public void User_Has_Logout()
        {
            CoreLog.debug("viewmodelCoreMenu User_Has_Logout");
            Refresh_User_Header();
        }

        /// <summary>
        /// Header values are read from the cache, so raising them shows the new user state.
        /// </summary>
        private void Refresh_User_Header()
        {
            Action Refresh = () =>
            {
                try
                {
                    OnPropertyChanged(nameof(User_Is_Login_Stack_Show));
                    OnPropertyChanged(nameof(User_Not_Login_Stack_Show));
                    OnPropertyChanged(nameof(User_Name));
                    OnPropertyChanged(nameof(Login_Cache_User_Picture_Path_Local_ImageSource));
                }
                catch (Exception ex)
                {
                    CoreExceptionHandler.SentryMideLorException(ex);
                }
            };

            if (MainThread.IsMainThread)
            {
                Refresh();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(Refresh);
            }
        }

        #endregion
    }
}
