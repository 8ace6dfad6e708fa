using System.ComponentModel;

namespace GraphicControl
{
    /// <summary>
    /// Opacity value that a page keeps as a resource and binds its state icons to; setting
    /// Opacity shows (1) or hides (0) the icons bound to it.
    /// </summary>
    public class ImageOpacityClass : INotifyPropertyChanged
    {
        private double dOpacity;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the opacity of the bound icons (0 = hidden until set).
        /// </summary>
        public double Opacity
        {
            get { return dOpacity; }
            set
            {
                if (value != dOpacity)
                {
                    dOpacity = value;
                    NotifyPropertyChanged("Opacity");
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
