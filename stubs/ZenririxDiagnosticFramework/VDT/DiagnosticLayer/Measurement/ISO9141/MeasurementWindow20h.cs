// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 20h, the load transmitter.
namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 20h (request "12 20") of an E200 ECU: the load transmitter. Setting
    /// MeasurementWindow to the reply text decodes it in the stand-in's own layout:
    /// "F4 d0 .. d8", d0 position (%), d1 level (%), d2 engine torque (%), d3 bit 0 kick-down,
    /// d4 transmitter type, d5..d8 state codes 0..31 (one bit each). Any other reply leaves the
    /// values Idle, the kick-down UnknownState and no state code.
    /// </summary>
    public class MeasurementWindow20h : ISO9141MeasurementWindow
    {
        private MeasurementValue objPosition = new MeasurementValue();
        private MeasurementValue objLevel = new MeasurementValue();
        private MeasurementValue objEngineTorque = new MeasurementValue();
        private SignalStates enKickDown;
        private int iTyp;
        private MeasurementStateList objTransmitterState = new MeasurementStateList();

        public MeasurementWindow20h()
            : base(9)
        {
        }

        /// <summary>Reply text of the window request; setting it decodes the values.</summary>
        public string MeasurementWindow
        {
            get { return Reply; }
            set { SetReply(value, "MeasurementWindow"); }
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

        internal override void Decode(byte[] data)
        {
            LoadTransmitterPosition = ReplyDecoder.ByteValue(data, 0, 1.0, "%");
            LoadTransmitterLevel = ReplyDecoder.ByteValue(data, 1, 1.0, "%");
            LoadTransmitterEngineTorque = ReplyDecoder.ByteValue(data, 2, 1.0, "%");
            LoadTransmitterKickDown = ReplyDecoder.Signal(data, 3, 0);
            LoadTransmitterTyp = data != null ? data[4] : 0;
            TransmitterState = new MeasurementStateList { StateList = ReplyDecoder.Codes(data, 5, 4) };
        }
    }
}
