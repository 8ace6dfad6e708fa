using System.ComponentModel;

namespace CallaRel.Pages
{
    /// <summary>
    /// Lock a page keeps as a resource while one of its background workers runs. Buttons bind
    /// IsEnabled to IsFree, so they are disabled while the work is running.
    /// </summary>
    public class BackgroundWorkerIsBusy : INotifyPropertyChanged
    {
        private bool bIsFree = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether no worker holds the lock (true until a page takes it).
        /// </summary>
        public bool IsFree
        {
            get { return bIsFree; }
            set
            {
                if (value != bIsFree)
                {
                    bIsFree = value;
                    NotifyPropertyChanged("IsFree");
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
