/*
 * Holds one text link ad for binding. Its link text is static and shared by every instance and
 * notifies only when it changes, while Click_Url, Last_DateTime and Hash are per-instance and
 * raise no notifications.
 */
using MideLor.debug;
using MideLor.helper;
using System;
using System.ComponentModel;

namespace MideLor.ads
{
    public class PM_Textlink : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            CoreLog.debug("PM_Textlink OnPropertyChanged " + propertyName, false);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Static, so setting Text through any instance changes it for all of them, but only the
        /// instance whose setter ran raises PropertyChanged.
        /// </summary>
        static string text = "";
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged("Text");
                    OnPropertyChanged("Text_Visible");
                }
            }
        }

        public string Click_Url = "";
        public DateTime Last_DateTime { get; set; }
        public string Hash { get; set; }
    }
}
