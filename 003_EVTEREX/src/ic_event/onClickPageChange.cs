/*
 * Exposes a bindable command that logs the page name passed as its parameter and then hands that
 * name to CoreMenu.Navigate_To.
 */
using System.Windows.Input;
using MideLor;
using Xamarin.Forms;

namespace EVTEREX.ic_event
{
    public class onClickPageChange
    {
        public onClickPageChange()
        {
            OnClickPageChange = new Command<string>(NotifyPropertyChanged);
        }

        public ICommand OnClickPageChange { get; private set; }

        private void NotifyPropertyChanged(string pageName)
        {
            MideLor.debug.CoreLog.debug("onClickPageChange click on " + pageName);
            CoreMenu.Navigate_To(pageName);
        }

    }

}
