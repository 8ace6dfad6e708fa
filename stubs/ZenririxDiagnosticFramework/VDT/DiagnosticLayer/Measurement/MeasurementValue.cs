// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one measured value with unit and state.
using System.ComponentModel;

namespace VDT.DiagnosticLayer.Measurement
{
    /// <summary>
    /// One measured value. The shown value is Value / DisplayScaling in Unit; for example Value
    /// 153 with DisplayScaling 100 is 1.53. A new value is Idle until something measured it.
    /// </summary>
    public class MeasurementValue : INotifyPropertyChanged
    {
        private double dValue;
        private double dDisplayScaling = 1.0;
        private string strUnit = "";
        private MeasurementValueState enState = MeasurementValueState.Idle;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Value
        {
            get { return dValue; }
            set
            {
                dValue = value;
                NotifyPropertyChanged("Value");
            }
        }

        public double DisplayScaling
        {
            get { return dDisplayScaling; }
            set
            {
                dDisplayScaling = value;
                NotifyPropertyChanged("DisplayScaling");
            }
        }

        public string Unit
        {
            get { return strUnit; }
            set
            {
                strUnit = value;
                NotifyPropertyChanged("Unit");
            }
        }

        public MeasurementValueState State
        {
            get { return enState; }
            set
            {
                enState = value;
                NotifyPropertyChanged("State");
            }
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
