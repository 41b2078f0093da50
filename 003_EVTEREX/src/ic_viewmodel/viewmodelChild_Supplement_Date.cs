/*
 * Holds the option lists and selections for the date pickers, and each setter raises
 * PropertyChanged through one shared helper so bound pickers update.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EVTEREX.ic_viewmodel
{
    /// <summary>
    /// Binding context of layerChild_Supplement_Date: the month names and years the two pickers
    /// offer and the entries picked in them (both bound two-way to the pickers' SelectedItem).
    /// </summary>
    public class viewmodelChild_Supplement_Date : INotifyPropertyChanged
    {
        /// <summary>
        /// Only assigning a new list raises a change. Adding to or removing from the current
        /// List&lt;string&gt; raises nothing.
        /// </summary>
        private List<string> monthList;
        public List<string> MonthList
        {
            get => monthList;
            set => SetPropertyField(ref monthList, value);
        }

        /// <summary>
        /// This is just a string. Nothing here checks that it appears in MonthList.
        /// </summary>
        private string selectedMonth;
        public string SelectedMonth
        {
            get => selectedMonth;
            set => SetPropertyField(ref selectedMonth, value);
        }

        private List<string> yearList;
        public List<string> YearList
        {
            get => yearList;
            set => SetPropertyField(ref yearList, value);
        }

        private string selectedYear;
        public string SelectedYear
        {
            get => selectedYear;
            set => SetPropertyField(ref selectedYear, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting an equal value raises no event. For the List&lt;string&gt; properties the
        /// default comparer compares references, so assigning the same list again stays silent.
        /// CallerMemberName supplies the calling property's name.
        /// </summary>
        protected void SetPropertyField<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
