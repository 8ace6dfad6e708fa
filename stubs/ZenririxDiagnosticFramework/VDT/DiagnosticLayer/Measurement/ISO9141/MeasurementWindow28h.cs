// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 28h, the brakes.
using VDT.ApplicationFramework.CommunicationLayer;

namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 28h (request "12 28") of an E200 ECU: foot brake, hand brake and
    /// retarder. Setting ECUMeasurementWindow to the reply text decodes it in the stand-in's own
    /// layout after "F4": d0 foot brake level (%), d1 foot brake signal type, d2 hand brake level
    /// (%), d3 hand brake signal type, d4 retarder brake level (%), d5 bits 0..6 = FB1, FB2, FB3,
    /// HB1, HB2, HB3, braking in first gear, d6..d8 the reasons 0..23 that prevent retarder
    /// braking (one bit each). Any other reply gives Idle values, UnknownState signals, signal
    /// types 0 and no reason.
    /// </summary>
    public class MeasurementWindow28h : ISO9141MeasurementWindow
    {
        private PreventativeReasons objReasonsRetarderBraking = new PreventativeReasons();
        private MeasurementValue objFootBrakeLevel = new MeasurementValue();
        private MeasurementValue objHandBrakeLevel = new MeasurementValue();
        private MeasurementValue objRetarderBrakeLevel = new MeasurementValue();
        private int iFootBrakeSignalTyp;
        private int iHandBrakeSignalTyp;
        private SignalStates enFB1;
        private SignalStates enFB2;
        private SignalStates enFB3;
        private SignalStates enHB1;
        private SignalStates enHB2;
        private SignalStates enHB3;
        private SignalStates enBrakingInFirstGear;

        public MeasurementWindow28h()
            : base(9)
        {
        }

        /// <summary>Reply text of the window request; setting it decodes the values.</summary>
        public string ECUMeasurementWindow
        {
            get { return Reply; }
            set { SetReply(value, "ECUMeasurementWindow"); }
        }

        /// <summary>Reasons (0..23) that currently prevent retarder braking.</summary>
        public PreventativeReasons ReasonsRetarderBraking
        {
            get { return objReasonsRetarderBraking; }
            set { objReasonsRetarderBraking = value; NotifyPropertyChanged("ReasonsRetarderBraking"); }
        }

        public MeasurementValue FootBrakeLevel
        {
            get { return objFootBrakeLevel; }
            set { objFootBrakeLevel = value; NotifyPropertyChanged("FootBrakeLevel"); }
        }

        public MeasurementValue HandBrakeLevel
        {
            get { return objHandBrakeLevel; }
            set { objHandBrakeLevel = value; NotifyPropertyChanged("HandBrakeLevel"); }
        }

        public MeasurementValue RetarderBrakeLevel
        {
            get { return objRetarderBrakeLevel; }
            set { objRetarderBrakeLevel = value; NotifyPropertyChanged("RetarderBrakeLevel"); }
        }

        /// <summary>Signal type number as the ECU reports it.</summary>
        public int FootBrakeSignalTyp
        {
            get { return iFootBrakeSignalTyp; }
            set { iFootBrakeSignalTyp = value; NotifyPropertyChanged("FootBrakeSignalTyp"); }
        }

        /// <summary>Signal type number as the ECU reports it.</summary>
        public int HandBrakeSignalTyp
        {
            get { return iHandBrakeSignalTyp; }
            set { iHandBrakeSignalTyp = value; NotifyPropertyChanged("HandBrakeSignalTyp"); }
        }

        public SignalStates FB1
        {
            get { return enFB1; }
            set { enFB1 = value; NotifyPropertyChanged("FB1"); }
        }

        public SignalStates FB2
        {
            get { return enFB2; }
            set { enFB2 = value; NotifyPropertyChanged("FB2"); }
        }

        public SignalStates FB3
        {
            get { return enFB3; }
            set { enFB3 = value; NotifyPropertyChanged("FB3"); }
        }

        public SignalStates HB1
        {
            get { return enHB1; }
            set { enHB1 = value; NotifyPropertyChanged("HB1"); }
        }

        public SignalStates HB2
        {
            get { return enHB2; }
            set { enHB2 = value; NotifyPropertyChanged("HB2"); }
        }

        public SignalStates HB3
        {
            get { return enHB3; }
            set { enHB3 = value; NotifyPropertyChanged("HB3"); }
        }

        public SignalStates BrakingInFirstGear
        {
            get { return enBrakingInFirstGear; }
            set { enBrakingInFirstGear = value; NotifyPropertyChanged("BrakingInFirstGear"); }
        }

        internal override void Decode(byte[] data)
        {
            FootBrakeLevel = ReplyDecoder.ByteValue(data, 0, 1.0, "%");
            FootBrakeSignalTyp = data != null ? data[1] : 0;
            HandBrakeLevel = ReplyDecoder.ByteValue(data, 2, 1.0, "%");
            HandBrakeSignalTyp = data != null ? data[3] : 0;
            RetarderBrakeLevel = ReplyDecoder.ByteValue(data, 4, 1.0, "%");
            FB1 = ReplyDecoder.Signal(data, 5, 0);
            FB2 = ReplyDecoder.Signal(data, 5, 1);
            FB3 = ReplyDecoder.Signal(data, 5, 2);
            HB1 = ReplyDecoder.Signal(data, 5, 3);
            HB2 = ReplyDecoder.Signal(data, 5, 4);
            HB3 = ReplyDecoder.Signal(data, 5, 5);
            BrakingInFirstGear = ReplyDecoder.Signal(data, 5, 6);
            ReasonsRetarderBraking = new PreventativeReasons { PreventativeList = ReplyDecoder.Codes(data, 6, 3) };
        }
    }
}
