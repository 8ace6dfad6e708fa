// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 20h, the load transmitter.
using System.ComponentModel;

namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 20h (request "12 20") of an E200 ECU: the load transmitter. Setting
    /// MeasurementWindow to the reply text decodes it in the stand-in's own layout:
    /// "F4 d0 .. d8", d0 position (%), d1 level (%), d2 engine torque (%), d3 bit 0 kick-down,
    /// d4 transmitter type, d5..d8 state codes 0..31 (one bit each). Any other reply leaves the
    /// values Idle, the kick-down UnknownState and no state code.
    /// </summary>
    public class MeasurementWindow20h : INotifyPropertyChanged
    {
        private string strMeasurementWindow;
        private MeasurementValue objPosition = new MeasurementValue();
        private MeasurementValue objLevel = new MeasurementValue();
        private MeasurementValue objEngineTorque = new MeasurementValue();
        private SignalStates enKickDown;
        private int iTyp;
        private MeasurementStateList objTransmitterState = new MeasurementStateList();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Reply text of the window request; setting it decodes the values.</summary>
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

        public MeasurementValue LoadTransmitterPosition
        {
            get { return objPosition; }
            set { objPosition = value; NotifyPropertyChanged("LoadTransmitterPosition"); }
        }

        public MeasurementValue LoadTransmitterLevel
        {
            get { return objLevel; }
            set { objLevel = value; NotifyPropertyChanged("LoadTransmitterLevel"); }
        }

        public MeasurementValue LoadTransmitterEngineTorque
        {
            get { return objEngineTorque; }
            set { objEngineTorque = value; NotifyPropertyChanged("LoadTransmitterEngineTorque"); }
        }

        public SignalStates LoadTransmitterKickDown
        {
            get { return enKickDown; }
            set { enKickDown = value; NotifyPropertyChanged("LoadTransmitterKickDown"); }
        }

        /// <summary>Type number of the load transmitter as the ECU reports it.</summary>
        public int LoadTransmitterTyp
        {
            get { return iTyp; }
            set { iTyp = value; NotifyPropertyChanged("LoadTransmitterTyp"); }
        }

        /// <summary>State codes of the load transmitter (0..31).</summary>
        public MeasurementStateList TransmitterState
        {
            get { return objTransmitterState; }
            set { objTransmitterState = value; NotifyPropertyChanged("TransmitterState"); }
        }

        private void Decode(string strReply)
        {
            byte[] data = ReplyDecoder.ISO9141Data(strReply, 9);
            if (data == null)
            {
                LoadTransmitterPosition = new MeasurementValue();
                LoadTransmitterLevel = new MeasurementValue();
                LoadTransmitterEngineTorque = new MeasurementValue();
                LoadTransmitterKickDown = SignalStates.UnknownState;
                LoadTransmitterTyp = 0;
                TransmitterState = new MeasurementStateList();
                return;
            }
            LoadTransmitterPosition = ReplyDecoder.Value(data[0], 1.0, "%");
            LoadTransmitterLevel = ReplyDecoder.Value(data[1], 1.0, "%");
            LoadTransmitterEngineTorque = ReplyDecoder.Value(data[2], 1.0, "%");
            LoadTransmitterKickDown = ReplyDecoder.Signal(data, 3, 0);
            LoadTransmitterTyp = data[4];
            MeasurementStateList states = new MeasurementStateList();
            states.StateList = ReplyDecoder.Codes(data, 5, 4);
            TransmitterState = states;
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
