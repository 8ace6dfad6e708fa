using System.ComponentModel;

namespace CallaRel.Pages
{
    /// <summary>
    /// A boolean a page keeps as a resource so that controls can bind to it (for example
    /// IsEnabled to Value).
    /// </summary>
    public class NotifyBool : INotifyPropertyChanged
    {
        private bool bValue;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the value (false until set).
        /// </summary>
        public bool Value
        {
            get { return bValue; }
            set
            {
                if (value != bValue)
                {
                    bValue = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
