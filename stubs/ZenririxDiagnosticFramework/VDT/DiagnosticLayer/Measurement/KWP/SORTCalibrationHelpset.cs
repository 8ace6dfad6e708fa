// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): state of the SORT calibration buttons.
using System.ComponentModel;
using System.Windows;

namespace VDT.DiagnosticLayer.Measurement.KWP
{
    /// <summary>
    /// What the SORT page binds for the speed sensor calibration: the distance to drive and
    /// which of Start and Stop can be used. At first Start is enabled and shown, Stop hidden.
    /// </summary>
    public class SORTCalibrationHelpset : INotifyPropertyChanged
    {
        private int iCalibrationDistance;
        private bool bStartEnabled = true;
        private Visibility enStartEnableVisibility = Visibility.Visible;
        private Visibility enStopEnableVisibility = Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Distance of the calibration drive (sent as two bytes).</summary>
        public int CalibrationDistance
        {
            get { return iCalibrationDistance; }
            set { iCalibrationDistance = value; NotifyPropertyChanged("CalibrationDistance"); }
        }

        public bool StartEnabled
        {
            get { return bStartEnabled; }
            set { bStartEnabled = value; NotifyPropertyChanged("StartEnabled"); }
        }

        public Visibility StartEnableVisibility
        {
            get { return enStartEnableVisibility; }
            set { enStartEnableVisibility = value; NotifyPropertyChanged("StartEnableVisibility"); }
        }

        public Visibility StopEnableVisibility
        {
            get { return enStopEnableVisibility; }
            set { enStopEnableVisibility = value; NotifyPropertyChanged("StopEnableVisibility"); }
        }

        private void NotifyPropertyChanged(string strProperty)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(strProperty));
            }
        }
    }
}
