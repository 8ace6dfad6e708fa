using System.ComponentModel;

namespace CallaRel
{
    /// <summary>
    /// Data context of the main window: the window title.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        private string strAppTitle = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the title shown in the main window's title bar.
        /// </summary>
        public string AppTitle
        {
            get { return strAppTitle; }
            set
            {
                if (strAppTitle != value)
                {
                    strAppTitle = value;
                    NotifyPropertyChanged("AppTitle");
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
