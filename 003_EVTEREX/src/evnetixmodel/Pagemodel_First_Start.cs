using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using MideLor;
using MideLor.debug;
using MideLor.helper;
using EVTEREX.ic_appsys;
using Xamarin.Forms;

namespace EVTEREX.evnetixmodel
{
    /// <summary>
    /// Page model of the end number form, shared by the first start (pageFirst_Start) and the later
    /// change (pageChild_Benefit_Number). The end number is the last digit of the child benefit
    /// number, "0".."9"; "50" means "without number". It is saved through
    /// viewmodelCoreRun_Storage_Project, which raises "Child_Benefit_End_Number" on
    /// CoreViewmodel.CoreRun_Property_Instance: App then leaves the first start for the main page
    /// (Check_Flyout_Default_Page), resyncs the payout reminders and opens the month detail, and
    /// Pagemodel_Main rebuilds the calendar tabs.
    /// </summary>
    public class Pagemodel_First_Start : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_First_Start OnPropertyChanged " + e.PropertyName, false);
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
        /// The entry starts with the stored end number when one digit is stored, so the change page
        /// shows the number in use; "" and "50" leave it empty.
        /// </summary>
        public Pagemodel_First_Start()
        {
            CoreLog.debug("Pagemodel_First_Start init");
            try
            {
                string Child_Benefit_End_Number = CoreRun.Get<string>("Child_Benefit_End_Number");
                if (Child_Benefit_End_Number != null && Child_Benefit_End_Number.Length == 1)
                {
                    child_Benefit_End_Number_Entry = Child_Benefit_End_Number;
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex);
            }
        }

        private string child_Benefit_End_Number_Entry = "";
        public string Child_Benefit_End_Number_Entry
        {
            get { return child_Benefit_End_Number_Entry; }
            set { SetPropertyField(nameof(Child_Benefit_End_Number_Entry), ref child_Benefit_End_Number_Entry, value); }
        }

        /// <summary>
        /// Checks the entry: empty, not a digit, or more than one digit each show their error and
        /// save nothing. A single digit 0-9 is saved.
        /// </summary>
        public ICommand Child_Benefit_End_Number_Set_Command
        {
            get
            {
                return new Command(() =>
                {
                    CoreLog.debug("Pagemodel_First_Start Child_Benefit_End_Number_Set_Command " + Child_Benefit_End_Number_Entry);
                    try
                    {
                        string End_Number = (Child_Benefit_End_Number_Entry ?? "").Trim();

                        if (End_Number == "")
                        {
                            CoreAlert.Dialog(Translator.Instance["Error_Child_Benefit_Number_Empty"]);
                            return;
                        }

                        foreach (char End_Number_Char in End_Number)
                        {
                            if (End_Number_Char < '0' || End_Number_Char > '9')
                            {
                                CoreAlert.Dialog(Translator.Instance["Error_Child_Benefit_Number_Not_Numeric"]);
                                return;
                            }
                        }

                        if (End_Number.Length > 1)
                        {
                            CoreAlert.Dialog(Translator.Instance["Error_Child_Benefit_Number_To_Long"]);
                            return;
                        }

                        Child_Benefit_End_Number_Entry = End_Number;
                        Child_Benefit_End_Number_Save(End_Number);
                    }
                    catch (Exception ex)
                    {
                        CoreExceptionHandler.SentryException(ex);
                    }
                });
            }
        }

        /// <summary>
        /// "Without number": saves "50", the value the calendars read as "all end numbers".
        /// </summary>
        public ICommand Child_Benefit_End_Number_Not_Now_Command
        {
            get
            {
                return new Command(() =>
                {
                    CoreLog.debug("Pagemodel_First_Start Child_Benefit_End_Number_Not_Now_Command");
                    try
                    {
                        Child_Benefit_End_Number_Entry = "";
                        Child_Benefit_End_Number_Save("50");
                    }
                    catch (Exception ex)
                    {
                        CoreExceptionHandler.SentryException(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Opens the page that shows where the end number is found.
        /// </summary>
        public ICommand Child_Benefit_End_Number_Info_Command
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("pageFirst_Start_Info");
                });
            }
        }

        /// <summary>
        /// Opens the login; after a login MideLor checks the default page again, so a user whose
        /// account holds an end number goes on to the main page.
        /// </summary>
        public ICommand User_Login_Command
        {
            get
            {
                return new Command(() =>
                {
                    CoreMenu.Navigate_To("menu_user_login");
                });
            }
        }

        /// <summary>
        /// Saves through the settings model, so the change is raised and synced like a change in the
        /// settings, then closes the change page when it is open (nothing happens on the first
        /// start, where App switches the main page).
        /// </summary>
        private void Child_Benefit_End_Number_Save(string End_Number)
        {
            CoreLog.debug("Pagemodel_First_Start Child_Benefit_End_Number_Save " + End_Number);

            ProjectViewmodel.CoreRun_Storage_Project_Instance.App_Cache_Data_Child_Benefit_End_Number = End_Number;

            CoreMenu.Remove("pageChild_Benefit_Number");
        }
    }
}
