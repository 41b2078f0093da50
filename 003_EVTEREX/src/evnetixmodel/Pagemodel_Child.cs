/*
 * Drives a Xamarin.Forms page for adding, editing and soft-deleting child records stored as
 * ic_db.table_child_list rows through MideLor.CoreDB. The constructor subscribes to the shared
 * global page model, so each change to its Child_List_OC re-raises Child_List_OC here and re-runs
 * Child_List_OC_Check. That check switches between the list view and an empty add form.
 * Child_Add_Show or Child_Edit_Show fills the bound form fields and sets Child_List_Row_Data.
 * Child_Edit and Child_Delete then act on that row, and after each write the "child_list" content
 * update is signalled through IList_Data_Manager. Every bound setter goes through
 * SetPropertyField, which raises PropertyChanged only when the value actually differs.
 */
using Plugin.LocalNotification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace EVTEREX.evnetixmodel
{
    public class Pagemodel_Child : INotifyPropertyChanged
    {
        /// <summary>
        /// Guards the constructor's setup block; it is set to true at the start of that block.
        /// </summary>
        private Boolean Initialized = false;
        /// <summary>
        /// Row currently loaded into the form for editing or deletion. Child_Add_Show, the
        /// edit-cancel command and a confirmed delete set it to null, which marks add mode.
        /// Child_Edit reads its Child_ID, so Child_Edit_Show must have set it first.
        /// </summary>
        public ic_viewmodel.viewmodelChild_List_Row Child_List_Row_Data;
        private Boolean child_Benefit_End_Number_Change_Box_Visible = false;
        private Boolean child_Add_New_Button_Visible = false;
        private Boolean child_Form_Visible = false;
        private Boolean child_Case_Layout_Visible = false;
        /// <summary>
        /// Stays null until Child_Add_Show picks the first configured case or Child_Edit_Show looks
        /// one up by ID.
        /// </summary>
        private ic_viewmodel.Case child_Case_Selected = null;
        private Boolean child_Only_Count_Switch = false;
        private Boolean child_Supplement_Exist_Switch = false;
        private Boolean child_Form_Is_Add_Visible = false;
        private Boolean child_Form_Is_Edit_Visible = false;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Logs every property name before raising the event, so each change fired through
        /// SetPropertyField appears in the debug log.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            MideLor.debug.CoreLog.debug("Pagemodel_Main OnPropertyChanged " + e.PropertyName);
            PropertyChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Compares old and new values with EqualityComparer&lt;T&gt;.Default and does nothing when
        /// they are equal. For example, setting Child_Form_Visible to false while it is already
        /// false stores nothing and fires no event, so bindings only refresh on real changes.
        /// </summary>
        protected void SetPropertyField<T>(String propertyName, ref T field, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Order matters: the global subscription is made before Child_List_OC_Check, then
        /// Check_Ads sets the ad box from the current setting, and only afterwards is the no-ads
        /// change event hooked so later switches re-run Check_Ads.
        /// </summary>
        public Pagemodel_Child()
        {
            if (Initialized == false)
            {
                Initialized = true;
                MideLor.debug.CoreLog.debug("Pagemodel_Child init");
                // Subscribing to the long-lived global instance keeps this page model reachable
                // from it until Dispose removes the handler.
                Pagemodel_Holder.Pagemodel_Global_Instance.PropertyChanged += Global_PropertyChanged;
                // Brings the form and list visibility in line with the list as it is now, because
                // no change event has fired yet.
                Child_List_OC_Check();
                // Only start again if is needed (on End Benefit!!)
                if (MideLor.CoreRun.Get<String>("Child_Benefit_End_Number") != "50")
                {
                    Child_Benefit_End_Number_Change_Box_Visible = false;
                }

                Check_Ads();
                MideLor.CrossCoreAds.On_NoAds_Change += Ad_List_PropertyChanged;
            }
        }
        /// <summary>
        /// Detaches the handler added in the constructor so the global page model stops calling
        /// Global_PropertyChanged on this instance.
        /// </summary>
        public void Dispose()
        {
            Pagemodel_Holder.Pagemodel_Global_Instance.PropertyChanged -= Global_PropertyChanged;
        }
        /// <summary>
        /// Initial title only; Child_Add_Show and Child_Edit_Show overwrite it with their own
        /// translated titles.
        /// </summary>
        private String child_Form_Title_Text = MideLor.helper.Translator.Instance["Add_New_Child"];
        private String child_Name_Entry = "";
        private Boolean child_Name_Entry_Enable = true;
        /// <summary>
        /// Defaults to the current moment, which gives an age of 0, so the case layout starts
        /// hidden.
        /// </summary>
        private DateTime child_Birthday_Entry = MideLor.CoreClock.DateTimeNow();
        private Boolean child_Birthday_Entry_Enable = true;
        private String child_Supplement_Amount_Entry = "";
        private String child_Supplement_Valid_Till_Entry = "";
        /// <summary>
        /// Default reminder date; it is saved only when the supplement switch is on, otherwise
        /// MinValue is written.
        /// </summary>
        private DateTime child_Supplement_Valid_Remember_Entry = DateTime.Now;
        /// <summary>
        /// Only "Child_List_OC" is acted on and every other property name is ignored. The body has
        /// no await, so it runs synchronously, and exceptions are reported through
        /// CoreExceptionHandler instead of reaching the event source.
        /// </summary>
        private async void Global_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                MideLor.debug.CoreLog.debug("Pagemodel_Child Global_PropertyChanged " + e.PropertyName);
                switch (e.PropertyName)
                {
                    case "Child_List_OC":
                        // Re-raised first so bindings re-read this class's Child_List_OC getter,
                        // which rebuilds the enriched list from the global one.
                        OnPropertyChanged(new PropertyChangedEventArgs("Child_List_OC"));
                        Child_List_OC_Check();
                        break;
                }
            }
            catch (Exception ex)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(ex);
            }
        }
        private void Ad_List_PropertyChanged(object sender, EventArgs e)
        {
            Check_Ads();
        }
        /// <summary>
        /// Mirrors the stored "Ads_Allowed_Show" flag into FFK_Box_Visible: true shows the box and
        /// false hides it.
        /// </summary>
        private void Check_Ads()
        {
            if (MideLor.CoreRun.Get<Boolean>("Ads_Allowed_Show") == true)
            {
                FFK_Box_Visible = true;
            }
            else
            {
                FFK_Box_Visible = false;
            }
        }
        /// <summary>
        /// With an empty global list it opens a blank add form through Child_Add_Show, which leaves
        /// Child_List_Box_Visible unchanged. With one or more rows it shows the add button and list
        /// and hides the form. Because it runs on every global list change, a form open for editing
        /// is also closed whenever a change arrives while the list is non-empty.
        /// </summary>
        public void Child_List_OC_Check()
        {
            if (Pagemodel_Holder.Pagemodel_Global_Instance.Child_List_OC.Count == 0)
            {
                Child_Add_Show();
            }
            else
            {
                Child_Add_New_Button_Visible = true;
                Child_Form_Visible = false;
                Child_List_Box_Visible = true;
            }
        }
        public Boolean Child_Benefit_End_Number_Change_Box_Visible
        {
            get { return child_Benefit_End_Number_Change_Box_Visible; }
            set { SetPropertyField(nameof(Child_Benefit_End_Number_Change_Box_Visible), ref child_Benefit_End_Number_Change_Box_Visible, value); }
        }
        public ICommand Child_Benefit_End_Number_Change_Box_Command
        {
            get
            {
                // A new Command is built on each read of the property. Executing it navigates to
                // the "pageChild_Benefit_Number" page.
                return new Command(() =>
                {
                    MideLor.CoreMenu.Navigate_To("pageChild_Benefit_Number");
                });
            }
        }
        public Boolean Child_Add_New_Button_Visible
        {
            get { return child_Add_New_Button_Visible; }
            set { SetPropertyField(nameof(Child_Add_New_Button_Visible), ref child_Add_New_Button_Visible, value); }
        }
        public Boolean Child_Form_Visible
        {
            get { return child_Form_Visible; }
            set { SetPropertyField(nameof(Child_Form_Visible), ref child_Form_Visible, value); }
        }
        public String Child_Form_Title_Text
        {
            get { return child_Form_Title_Text; }
            set { SetPropertyField(nameof(Child_Form_Title_Text), ref child_Form_Title_Text, value); }
        }
        public String Child_Name_Entry
        {
            get { return child_Name_Entry; }
            set { SetPropertyField(nameof(Child_Name_Entry), ref child_Name_Entry, value); }
        }
        public Boolean Child_Name_Entry_Enable
        {
            get { return child_Name_Entry_Enable; }
            set { SetPropertyField(nameof(Child_Name_Entry_Enable), ref child_Name_Entry_Enable, value); }
        }
        /// <summary>
        /// Recomputed from CoreClock on every read, so the upper bound moves with the current time.
        /// </summary>
        public DateTime Child_Birthday_Entry_Max
        {
            get
            {
                return MideLor.CoreClock.DateTimeNow();
            }
        }
        public DateTime Child_Birthday_Entry
        {
            get
            {
                return child_Birthday_Entry;
            }
            // The case layout flag is updated before the date is stored and runs on every
            // assignment, even when the date is unchanged. For example, if CoreClock.getAge
            // returns 20 for the new date the layout is shown; for today's date it returns 0 and
            // the layout is hidden.
            set
            {
                if (MideLor.CoreClock.getAge(value) >= 18)
                {
                    Child_Case_Layout_Visible = true;
                }
                else
                {
                    Child_Case_Layout_Visible = false;
                }
                SetPropertyField(nameof(Child_Birthday_Entry), ref child_Birthday_Entry, value);
            }
        }
        public Boolean Child_Birthday_Entry_Enable
        {
            get { return child_Birthday_Entry_Enable; }
            set { SetPropertyField(nameof(Child_Birthday_Entry_Enable), ref child_Birthday_Entry_Enable, value); }
        }
        public Boolean Child_Case_Layout_Visible
        {
            get { return child_Case_Layout_Visible; }
            set { SetPropertyField(nameof(Child_Case_Layout_Visible), ref child_Case_Layout_Visible, value); }
        }
        /// <summary>
        /// Returns the configured list itself, not a copy. Child_Add_Show takes element 0, so this
        /// list must hold at least one case.
        /// </summary>
        public List<ic_viewmodel.Case> Child_Case_List
        {
            get
            {
                return ic_appsys.ConfigProject.Child_Case_List;
            }
        }
        /// <summary>
        /// Child_Add and Child_Edit read its ID when building the saved row. Validation checks it
        /// only when the age is 18 or more, where a null value or ID 0 both count as a missing
        /// case.
        /// </summary>
        public ic_viewmodel.Case Child_Case_Selected
        {
            get { return child_Case_Selected; }
            set { SetPropertyField(nameof(Child_Case_Selected), ref child_Case_Selected, value); }
        }
        public Boolean Child_Only_Count_Switch
        {
            get { return child_Only_Count_Switch; }
            set { SetPropertyField(nameof(Child_Only_Count_Switch), ref child_Only_Count_Switch, value); }
        }
        public ICommand Child_Only_Count_Toggle_Command
        {
            get
            {
                // Flips the switch through its property, so the change notification fires each
                // time the command runs.
                return new Command(() =>
                {
                    if (Child_Only_Count_Switch == true)
                    {
                        Child_Only_Count_Switch = false;
                    }
                    else
                    {
                        Child_Only_Count_Switch = true;
                    }
                });
            }
        }
        /// <summary>
        /// Decides at save time whether the amount, valid-till month and reminder date are stored
        /// or replaced by 0 and MinValue.
        /// </summary>
        public Boolean Child_Supplement_Exist_Switch
        {
            get { return child_Supplement_Exist_Switch; }
            set { SetPropertyField(nameof(Child_Supplement_Exist_Switch), ref child_Supplement_Exist_Switch, value); }
        }
        public ICommand Child_Supplement_Exist_Toggle_Command
        {
            get
            {
                return new Command(() =>
                {
                    if (Child_Supplement_Exist_Switch == true)
                    {
                        Child_Supplement_Exist_Switch = false;
                    }
                    else
                    {
                        Child_Supplement_Exist_Switch = true;
                    }
                });
            }
        }
        /// <summary>
        /// Held as text and parsed with CoreValue.ParseDecimal only at save time. A parse failure
        /// there is swallowed and the amount stays 0.
        /// </summary>
        public String Child_Supplement_Amount_Entry
        {
            get { return child_Supplement_Amount_Entry; }
            set { SetPropertyField(nameof(Child_Supplement_Amount_Entry), ref child_Supplement_Amount_Entry, value); }
        }
        /// <summary>
        /// Expected as a two-digit month, a dot and a four-digit year ("MM.yyyy"). Saving turns it
        /// into the last day of that month, and Child_Edit_Show writes it back in the same shape.
        /// </summary>
        public String Child_Supplement_Valid_Till_Entry
        {
            get { return child_Supplement_Valid_Till_Entry; }
            set { SetPropertyField(nameof(Child_Supplement_Valid_Till_Entry), ref child_Supplement_Valid_Till_Entry, value); }
        }
        public DateTime Child_Supplement_Valid_Remember_Entry
        {
            get { return child_Supplement_Valid_Remember_Entry; }
            set { SetPropertyField(nameof(Child_Supplement_Valid_Remember_Entry), ref child_Supplement_Valid_Remember_Entry, value); }
        }
        public ICommand Child_Add_Show_Command
        {
            get
            {
                return new Command(() =>
                {
                    Child_Add_Show();
                });
            }
        }
        public ICommand Child_Add_Do_Command
        {
            get
            {
                return new Command(() =>
                {
                    Child_Add();
                });
            }
        }
        public ICommand Child_Edit_Do_Command
        {
            get
            {
                return new Command(() =>
                {
                    Child_Edit();
                });
            }
        }
        public ICommand Child_Edit_Cancel_Command
        {
            get
            {
                // Leaves edit mode without saving. The form fields keep their values until the
                // next Child_Add_Show or Child_Edit_Show overwrites them.
                return new Command(() =>
                {
                    Child_List_Row_Data = null;
                    Child_Add_New_Button_Visible = true;
                    Child_Form_Visible = false;
                    Child_List_Box_Visible = true;
                });
            }
        }
        public ICommand Child_Delete_Do_Command
        {
            get
            {
                return new Command(() =>
                {
                    Child_Delete();
                });
            }
        }
        /// <summary>
        /// Child_Add_Show and Child_Edit_Show each set exactly one of this flag and
        /// Child_Form_Is_Edit_Visible to true, selecting which action buttons the form shows.
        /// </summary>
        public Boolean Child_Form_Is_Add_Visible
        {
            get { return child_Form_Is_Add_Visible; }
            set { SetPropertyField(nameof(Child_Form_Is_Add_Visible), ref child_Form_Is_Add_Visible, value); }
        }
        public Boolean Child_Form_Is_Edit_Visible
        {
            get { return child_Form_Is_Edit_Visible; }
            set { SetPropertyField(nameof(Child_Form_Is_Edit_Visible), ref child_Form_Is_Edit_Visible, value); }
        }
        /// <summary>
        /// Starts as true, but the constructor's Check_Ads call replaces it with the stored ad
        /// setting straight away.
        /// </summary>
        private Boolean fFK_Box_Visible = true;
        public Boolean FFK_Box_Visible
        {
            get { return fFK_Box_Visible; }
            set { SetPropertyField(nameof(FFK_Box_Visible), ref fFK_Box_Visible, value); }
        }
        /// <summary>
        /// Only ever set to true in this class, by Child_List_OC_Check and the edit-cancel command.
        /// </summary>
        private Boolean child_List_Box_Visible = true;
        public Boolean Child_List_Box_Visible
        {
            get { return child_List_Box_Visible; }
            set { SetPropertyField(nameof(Child_List_Box_Visible), ref child_List_Box_Visible, value); }
        }
        /// <summary>
        /// Each read copies the global collection into a new ObservableCollection. It then passes
        /// that copy to Child_List_Enrich with the current year, month and time, and returns the
        /// "Child_List" entry of the result. The direct cast requires that entry to be this
        /// collection type, and any other entries of the result are ignored.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ic_viewmodel.viewmodelChild_List_Row> Child_List_OC
        {
            get
            {
                Dictionary<String, Object> calc = ic_class.classCalculateChildBenefit.Child_List_Enrich(
                    new System.Collections.ObjectModel.ObservableCollection<ic_viewmodel.viewmodelChild_List_Row>(Pagemodel_Holder.Pagemodel_Global_Instance.Child_List_OC),
                    DateTime.Now.Year, DateTime.Now.Month, DateTime.Now
                );
                return (System.Collections.ObjectModel.ObservableCollection<ic_viewmodel.viewmodelChild_List_Row>)calc["Child_List"];
            }
        }
        public String Children_List_Advice
        {
            get
            {
                // Fills the translated "Children_List_Advice" format string with the name of the
                // current month as its first argument.
                return String.Format(MideLor.helper.Translator.Instance["Children_List_Advice"], MideLor.CoreClock.getMonthName(MideLor.CoreClock.DateTimeNow().Month));
            }
        }
        /// <summary>
        /// A soft delete: after the user confirms the question dialog, the row's status becomes
        /// "Delete" and the row is updated rather than removed. The "Active"-filtered queries in
        /// Child_Add and Child_Edit then no longer match it. Child_List_Row_Data is read inside the
        /// confirmation callback, so it must still refer to the row when the user answers. When it
        /// is null nothing happens.
        /// </summary>
        public void Child_Delete()
        {
            MideLor.debug.CoreLog.debug("Pagemodel_Child Child_Delete start");
            try
            {
                String Err_Text = "";
                if (Child_List_Row_Data != null && Err_Text == "")
                {
                    MideLor.CoreAlert.Question(MideLor.helper.Translator.Instance["Are_You_Sure"], MideLor.helper.Translator.Instance["Child_Sure_Text"], MideLor.helper.Translator.Instance["Yes"], MideLor.helper.Translator.Instance["No"], new Command(() =>
                    {
                        Child_List_Row_Data.Table_Child_Data.Child_Status_For_Server = "Delete";
                        // Reset to DateTime.MinValue, the same value new rows are inserted with
                        // and edits write.
                        Child_List_Row_Data.Table_Child_Data.Child_Last_Server_Sync_DateTime = DateTime.MinValue;
                        MideLor.CoreDB.Update(Child_List_Row_Data.Table_Child_Data);

                        Child_List_Row_Data = null;
                        MideLor.CoreRun.Call_Stats("New_Child_Delete");
                        // Signals that the "child_list" content changed once the database update
                        // has been made.
                        Xamarin.Forms.DependencyService.Get<MideLor.interfaces.IList_Data_Manager>().Content_Updated(new List<String>() { "child_list" });
                        // Hides the form and shows the add button. List visibility is left as it
                        // is.
                        Child_Add_New_Button_Visible = true;
                        Child_Form_Visible = false;
                    }));
                }
                else if (Err_Text != "")
                {
                    MideLor.CoreAlert.Dialog(Err_Text.Substring(1));
                }
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }
        }
        /// <summary>
        /// Resets every form field to blank add-mode values and clears Child_List_Row_Data, so a
        /// later Child_Delete does nothing and the form saves through Child_Add. Setting the
        /// birthday to now already recalculates the case layout to hidden, and the explicit false
        /// below keeps it hidden in either case.
        /// </summary>
        public void Child_Add_Show()
        {
            MideLor.debug.CoreLog.debug("Pagemodel_Child Child_Add_Show start");
            try
            {
                Child_List_Row_Data = null;

                Child_Form_Title_Text = MideLor.helper.Translator.Instance["Page_Child_New_Child"];
                Child_Name_Entry = "";
                Child_Name_Entry_Enable = true;
                Child_Birthday_Entry = DateTime.Now;
                Child_Birthday_Entry_Enable = true;
                Child_Case_Selected = ic_appsys.ConfigProject.Child_Case_List[0]; // Reset to Cases_list[0], because Birthday is needed for CaseCalc (Person->Caculate->Person).
                Child_Only_Count_Switch = false;
                Child_Case_Layout_Visible = false;
                Child_Supplement_Exist_Switch = false;
                Child_Supplement_Amount_Entry = "";
                Child_Supplement_Valid_Till_Entry = "";
                Child_Supplement_Valid_Remember_Entry = DateTime.Now;
                Child_Form_Is_Add_Visible = true;
                Child_Form_Is_Edit_Visible = false;
                Child_Add_New_Button_Visible = false;
                Child_Form_Visible = true;
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }
        }
        /// <summary>
        /// Loads an existing row into the form in edit mode. The birthday picker is disabled, so in
        /// the form only the name, case, switches and supplement fields can be changed. Exceptions,
        /// for example from a null argument, are reported and leave the form partly filled.
        /// </summary>
        public void Child_Edit_Show(ic_viewmodel.viewmodelChild_List_Row Child_List_Data_In)
        {
            MideLor.debug.CoreLog.debug("Pagemodel_Child Child_Edit_Show start");
            try
            {
                Child_List_Row_Data = Child_List_Data_In; // Global Var
                Child_Form_Title_Text = MideLor.helper.Translator.Instance["Page_Child_Edit_Child"];
                Child_Name_Entry = Child_List_Row_Data.Child_Name;
                Child_Name_Entry_Enable = true;
                Child_Birthday_Entry_Enable = false;
                Child_Birthday_Entry = Child_List_Row_Data.Child_Birth_Date;
                Child_Birthday_Entry_Enable = false;
                // List.Find returns null when no configured case has the row's ID, which leaves
                // Child_Case_Selected null.
                Child_Case_Selected = ic_appsys.ConfigProject.Child_Case_List.Find(x => x.ID == Child_List_Row_Data.Child_Case);
                Child_Only_Count_Switch = MideLor.CoreValue.ConvertIntToBool(Child_List_Row_Data.Child_Only_Count);
                // Supplement fields are filled only for a positive stored amount; zero or less
                // shows the switch off with empty entries.
                if (Child_List_Row_Data.Child_Supplement_Amount > 0)
                {
                    Child_Supplement_Exist_Switch = true;
                    Child_Supplement_Amount_Entry = Child_List_Row_Data.Child_Supplement_Amount.ToString();
                    // Writes the stored end date back as "MM.yyyy". For example, month 3 becomes
                    // "03" through ToString("00"), and saving parses that text back to the same
                    // last day of the month.
                    Child_Supplement_Valid_Till_Entry = Child_List_Row_Data.Child_Supplement_Valid_Till_DateTime.Month.ToString("00") + "." + Child_List_Row_Data.Child_Supplement_Valid_Till_DateTime.Year;
                    Child_Supplement_Valid_Remember_Entry = Child_List_Row_Data.Child_Supplement_Valid_Remember_DateTime;
                }
                else
                {
                    Child_Supplement_Exist_Switch = false;
                    Child_Supplement_Amount_Entry = "";
                    Child_Supplement_Valid_Till_Entry = "";
                    Child_Supplement_Valid_Remember_Entry = DateTime.Now;
                }
                Child_Form_Is_Add_Visible = false;
                Child_Form_Is_Edit_Visible = true;
                Child_Add_New_Button_Visible = false;
                Child_Form_Visible = true;
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }
        }
        /// <summary>
        /// Validation runs in stages. Field checks come first, the duplicate query runs only if
        /// they pass, and the supplement date is parsed last. Each error is appended with a leading
        /// "\n". For example, a missing name and birthday give "\nA\nB", and the dialog strips the
        /// first character to show "A\nB". Nothing is written unless every stage passes.
        /// </summary>
        public void Child_Add()
        {
            try
            {
                MideLor.debug.CoreLog.debug("Pagemodel_Child Child_Add start");
                String Err_Text = "";
                if (Child_Name_Entry == "")
                {
                    Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Missing_Name"];
                }
                // DateTime.MinValue is treated as an unset birthday.
                if (Child_Birthday_Entry == DateTime.MinValue)
                {
                    Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Missing_Birth"];
                }
                // A case is required only from age 18 upward; an ID of 0 counts the same as no
                // selection.
                if (MideLor.CoreClock.getAge(Child_Birthday_Entry) >= 18)
                {
                    if (Child_Case_Selected == null)
                    {
                        Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Missing_Case"];
                    }
                    else if (Child_Case_Selected.ID == 0)
                    {
                        Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Missing_Case"];
                    }
                }
                MideLor.debug.CoreLog.debug("pageChild Child_Add start2");
                // Runs the database check only when the field checks found nothing, so an
                // incomplete form never queries the table.
                if (String.IsNullOrWhiteSpace(Err_Text))
                {
                    // A duplicate is a row with the same name and the same birth date among
                    // Active rows.
                    String queryColumns = "SELECT Child_ID from child_list where Child_Name=? and Child_Birth_Date=? and Child_Status_For_Server=?";
                    var queryResult = MideLor.CoreDB.Query<ic_db.table_child_list>(
                        queryColumns,
                        Child_Name_Entry,
                        Child_Birthday_Entry,
                        "Active"
                    );
                    MideLor.debug.CoreLog.debug("CoreDB child_list query " + queryResult.Count.ToString() + " Child_Name " + Child_Name_Entry + " Child_Birthday " + Child_Birthday_Entry);
                    if (queryResult.Count > 0)
                    {
                        Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Exist"];
                    }
                }
                MideLor.debug.CoreLog.debug("pageChild Child_Add start3");
                if (String.IsNullOrWhiteSpace(Err_Text))
                {
                    // Starts at 0 and keeps that value if the text is empty or ParseDecimal
                    // throws.
                    Decimal child_Supplement_Amount = ((decimal)0);
                    if (Child_Supplement_Amount_Entry != null && Child_Supplement_Amount_Entry != "")
                    {
                        try
                        {
                            child_Supplement_Amount = MideLor.CoreValue.ParseDecimal(Child_Supplement_Amount_Entry);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    DateTime child_Supplement_Valid_Till_Child_Benefit_End_DateTime = DateTime.MinValue;
                    DateTime child_Supplement_Valid_Remember_DateTime = DateTime.MinValue;
                    String string_Child_Supplement_Valid_Till = Child_Supplement_Valid_Till_Entry;
                    // With the switch off the amount is forced to 0 and both supplement dates stay
                    // DateTime.MinValue, whatever was typed.
                    if (Child_Supplement_Exist_Switch == false)
                    {
                        child_Supplement_Amount = 0;
                    }
                    else
                    {
                        try
                        {
                            // The fixed midnight time is appended to match the format. Adding one
                            // month and subtracting one day gives the last day of the entered
                            // month: "02" in a leap year yields day 29, and "12" rolls into
                            // January of the next year and back to day 31.
                            DateTime toDate = DateTime.ParseExact(string_Child_Supplement_Valid_Till + " 00:00:00", "MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            toDate = toDate.AddMonths(1);
                            var diff = toDate.AddDays(-1);
                            child_Supplement_Valid_Till_Child_Benefit_End_DateTime = diff;
                        }
                        catch (FormatException ex)
                        {
                            // A malformed month text shows the parser's message and returns before
                            // anything is inserted. Other exception types fall through to the
                            // outer catch.
                            MideLor.CoreAlert.Dialog(ex.Message);
                            return;
                        }
                        child_Supplement_Valid_Remember_DateTime = Child_Supplement_Valid_Remember_Entry;
                    }
                    // New rows get a sync hash from CoreMaster.SyncHash, an insert time in the
                    // SQLITE clock format, a MinValue sync time and the "Active" status that the
                    // duplicate and edit queries filter on.
                    ic_db.table_child_list table_child_list_data = new ic_db.table_child_list()
                    {
                        Child_Hash_For_Server = MideLor.CoreMaster.SyncHash(),
                        Child_Name = Child_Name_Entry,
                        Child_Birth_Date = Child_Birthday_Entry,
                        Child_Case = Child_Case_Selected.ID,
                        Child_Only_Count = MideLor.CoreValue.ConvertBoolToInt(Child_Only_Count_Switch),
                        Child_Supplement_Amount = child_Supplement_Amount,
                        Child_Supplement_Valid_Till_DateTime = child_Supplement_Valid_Till_Child_Benefit_End_DateTime,
                        Child_Supplement_Valid_Remember_DateTime = child_Supplement_Valid_Remember_DateTime,
                        Child_Insert_DateTime = MideLor.CoreClock.DateTimeNow(MideLor.CoreClockFormat.SQLITE),
                        Child_Last_Server_Sync_DateTime = DateTime.MinValue,
                        Child_Status_For_Server = "Active",
                    };
                    // The insert happens before the update signal, so anything that reloads
                    // "child_list" in response already sees the new row.
                    MideLor.CoreDB.Insert(table_child_list_data);
                    Xamarin.Forms.DependencyService.Get<MideLor.interfaces.IList_Data_Manager>().Content_Updated(new List<String>() { "child_list" });
                    Child_Add_New_Button_Visible = true;
                    Child_Form_Visible = false;
                    MideLor.CoreRun.Call_Stats("New_Child_Added");
                }
                else
                {
                    // Same as Substring(1): it drops only the leading newline of the first error.
                    MideLor.CoreAlert.Dialog(Err_Text.Substring(1, Err_Text.Length - 1));
                }
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }
        }
        /// <summary>
        /// Requires Child_List_Row_Data from Child_Edit_Show. It reloads the stored row by ID among
        /// "Active" rows, runs the same field checks as Child_Add, then checks for duplicates. The
        /// loaded row object is modified and written back, so fields not assigned here keep their
        /// stored values: the hash, insert time and status.
        /// </summary>
        public void Child_Edit()
        {
            try
            {
                MideLor.debug.CoreLog.debug("Pagemodel_Child Child_Edit start " + Child_Name_Entry);
                String Err_Text = "";
                String queryColumns = "SELECT * FROM child_list where Child_ID=? and Child_Status_For_Server=?";
                var queryResult = MideLor.CoreDB.Query<ic_db.table_child_list>(
                    queryColumns,
                    Child_List_Row_Data.Child_ID,
                    "Active"
                );
                MideLor.debug.CoreLog.debug("Pagemodel_Child children query " + queryResult.Count.ToString() + " Child_Name " + Child_Name_Entry + " Child_Birthday " + Child_Birthday_Entry);
                if (queryResult.Count == 0)
                {
                    // Raised when the row was deleted or is no longer "Active" since the form was
                    // opened.
                    Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Not_Exist"];
                }
                if (Child_Name_Entry == "")
                {
                    Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Missing_Name"];
                }
                if (Child_Birthday_Entry == DateTime.MinValue)
                {
                    Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Missing_Birth"];
                }
                if (MideLor.CoreClock.getAge(Child_Birthday_Entry) >= 18)
                {
                    if (Child_Case_Selected == null)
                    {
                        Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Missing_Case"];
                    }
                    else if (Child_Case_Selected.ID == 0)
                    {
                        Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Missing_Case"];
                    }
                }
                if (String.IsNullOrWhiteSpace(Err_Text))
                {
                    // Excludes the row's own ID, so saving an unchanged name and birthday does not
                    // count the row as its own duplicate.
                    String queryColumns2 = "SELECT * from child_list where Child_Name=? and Child_Birth_Date=? and Child_ID!=? and Child_Status_For_Server=?";
                    var queryResult2 = MideLor.CoreDB.Query<ic_db.table_child_list>(
                        queryColumns2,
                        Child_Name_Entry,
                        Child_Birthday_Entry,
                        Child_List_Row_Data.Child_ID,
                        "Active"
                    );
                    MideLor.debug.CoreLog.debug("CoreAPP_API children query " + queryResult2.Count.ToString() + " Child_Name " + Child_Name_Entry + " Child_Birthday " + Child_Birthday_Entry);
                    if (queryResult2.Count > 0)
                    {
                        Err_Text = Err_Text + "\n" + MideLor.helper.Translator.Instance["Error_Child_Exist"];
                    }
                }
                if (String.IsNullOrWhiteSpace(Err_Text))
                {
                    Decimal child_Supplement_Amount = ((decimal)0);
                    if (Child_Supplement_Amount_Entry != null && Child_Supplement_Amount_Entry != "")
                    {
                        try
                        {
                            child_Supplement_Amount = MideLor.CoreValue.ParseDecimal(Child_Supplement_Amount_Entry);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    DateTime child_Supplement_Valid_Till_Child_Benefit_End_DateTime = DateTime.MinValue;
                    DateTime child_Supplement_Valid_Remember_DateTime = DateTime.MinValue;
                    String string_Child_Supplement_Valid_Till = Child_Supplement_Valid_Till_Entry;
                    if (Child_Supplement_Exist_Switch == false)
                    {
                        child_Supplement_Amount = 0;
                    }
                    else
                    {
                        try
                        {
                            DateTime toDate = DateTime.ParseExact(string_Child_Supplement_Valid_Till + " 00:00:00", "MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            toDate = toDate.AddMonths(1);
                            var diff = toDate.AddDays(-1);
                            child_Supplement_Valid_Till_Child_Benefit_End_DateTime = diff;
                        }
                        catch (FormatException ex)
                        {
                            MideLor.CoreAlert.Dialog(ex.Message);
                            return;
                        }
                        child_Supplement_Valid_Remember_DateTime = Child_Supplement_Valid_Remember_Entry;
                    }
                    // Only reached when queryResult held at least one row, because the not-exist
                    // error would otherwise have stopped the save.
                    queryResult[0].Child_Name = Child_Name_Entry;
                    queryResult[0].Child_Birth_Date = this.Child_Birthday_Entry;
                    queryResult[0].Child_Case = Child_Case_Selected.ID;
                    queryResult[0].Child_Only_Count = MideLor.CoreValue.ConvertBoolToInt(Child_Only_Count_Switch);
                    queryResult[0].Child_Supplement_Amount = child_Supplement_Amount;
                    queryResult[0].Child_Supplement_Valid_Till_DateTime = child_Supplement_Valid_Till_Child_Benefit_End_DateTime;
                    queryResult[0].Child_Supplement_Valid_Remember_DateTime = child_Supplement_Valid_Remember_DateTime;
                    // Records the update time and resets the sync time to MinValue, matching what
                    // inserts and deletes write.
                    queryResult[0].Child_Last_Update_DateTime = MideLor.CoreClock.DateTimeNow(MideLor.CoreClockFormat.SQLITE);
                    queryResult[0].Child_Last_Server_Sync_DateTime = DateTime.MinValue;
                    MideLor.CoreDB.Update(queryResult[0]);
                    Xamarin.Forms.DependencyService.Get<MideLor.interfaces.IList_Data_Manager>().Content_Updated(new List<String>() { "child_list" });
                    Child_Add_New_Button_Visible = true;
                    Child_Form_Visible = false;
                    MideLor.CoreRun.Call_Stats("New_Child_Edit");
                }
                else
                {
                    // Strips the leading newline of the first error, as in Child_Add.
                    MideLor.CoreAlert.Dialog(Err_Text.Substring(1, Err_Text.Length - 1));
                }
            }
            catch (Exception e)
            {
                MideLor.debug.CoreExceptionHandler.SentryException(e);
            }
        }
    }
}
