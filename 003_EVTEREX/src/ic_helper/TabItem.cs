using System.Collections.Generic;
using System.ComponentModel;
using MideLor.debug;

namespace EVTEREX.ic_helper
{
    /// <summary>
    /// One tab in the header of TabViewControl. All tabs share the one content view of the control
    /// (TabViewControl.Tab_Page), so a tab only carries its header text and whether it is the
    /// selected one.
    /// </summary>
    public class TabItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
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

        public TabItem(string HeaderText)
        {
            CoreLog.debug("TabItem init " + HeaderText, false);
            headerText = HeaderText;
        }

        private string headerText = "";
        /// <summary>
        /// Text of the tab header, e.g. a month name ("Mai 2025").
        /// </summary>
        public string HeaderText
        {
            get { return headerText; }
            set { SetPropertyField(nameof(HeaderText), ref headerText, value); }
        }

        private bool isCurrent = false;
        /// <summary>
        /// Set by TabViewControl for the selected tab; the header underlines it.
        /// </summary>
        public bool IsCurrent
        {
            get { return isCurrent; }
            set { SetPropertyField(nameof(IsCurrent), ref isCurrent, value); }
        }
    }
}
