// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 24h, the gear range selector.
using System.ComponentModel;

namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 24h (request "12 24") of an E200 ECU: the gear range selector. Setting
    /// MeasurementWindow to the reply text decodes it in the stand-in's own layout: "F4 d0",
    /// d0 bits 0..5 = D, N, R, Key1, Key2, Key3. Any other reply gives DataIsValid false and
    /// every signal UnknownState.
    /// </summary>
    public class MeasurementWindow24h : INotifyPropertyChanged
    {
        private string strMeasurementWindow;
        private bool bDataIsValid;
        private GearRangeSelectorSignals objGearRangeSelector = new GearRangeSelectorSignals();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Reply text of the window request; setting it decodes the signals.</summary>
        public string MeasurementWindow
        {
            get { return strMeasurementWindow; }
            set
            {
                strMeasurementWindow = value;
                Decode(value);
                NotifyPropertyChanged("MeasurementWindow");
            }
        }

        /// <summary>The last reply was a positive window reply that was long enough.</summary>
        public bool DataIsValid
        {
            get { return bDataIsValid; }
            private set { bDataIsValid = value; NotifyPropertyChanged("DataIsValid"); }
        }

        public GearRangeSelectorSignals GearRangeSelector
        {
            get { return objGearRangeSelector; }
            set { objGearRangeSelector = value; NotifyPropertyChanged("GearRangeSelector"); }
        }

        private void Decode(string strReply)
        {
            byte[] data = ReplyDecoder.ISO9141Data(strReply, 1);
            GearRangeSelectorSignals signals = new GearRangeSelectorSignals();
            if (data != null)
            {
                signals.D = ReplyDecoder.Signal(data, 0, 0);
                signals.N = ReplyDecoder.Signal(data, 0, 1);
                signals.R = ReplyDecoder.Signal(data, 0, 2);
                signals.Key1 = ReplyDecoder.Signal(data, 0, 3);
                signals.Key2 = ReplyDecoder.Signal(data, 0, 4);
                signals.Key3 = ReplyDecoder.Signal(data, 0, 5);
            }
            GearRangeSelector = signals;
            DataIsValid = data != null;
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
