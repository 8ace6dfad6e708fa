// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 24h, the gear range selector.
namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 24h (request "12 24") of an E200 ECU: the gear range selector. Setting
    /// MeasurementWindow to the reply text decodes it in the stand-in's own layout: "F4 d0",
    /// d0 bits 0..5 = D, N, R, Key1, Key2, Key3. Any other reply gives DataIsValid false and
    /// every signal UnknownState.
    /// </summary>
    public class MeasurementWindow24h : ISO9141MeasurementWindow
    {
        private bool bDataIsValid;
        private GearRangeSelectorSignals objGearRangeSelector = new GearRangeSelectorSignals();

        public MeasurementWindow24h()
            : base(1)
        {
        }

        /// <summary>Reply text of the window request; setting it decodes the signals.</summary>
        public string MeasurementWindow
        {
            get { return Reply; }
            set { SetReply(value, "MeasurementWindow"); }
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

        internal override void Decode(byte[] data)
        {
            GearRangeSelectorSignals signals = new GearRangeSelectorSignals();
            signals.D = ReplyDecoder.Signal(data, 0, 0);
            signals.N = ReplyDecoder.Signal(data, 0, 1);
            signals.R = ReplyDecoder.Signal(data, 0, 2);
            signals.Key1 = ReplyDecoder.Signal(data, 0, 3);
            signals.Key2 = ReplyDecoder.Signal(data, 0, 4);
            signals.Key3 = ReplyDecoder.Signal(data, 0, 5);
            GearRangeSelector = signals;
            DataIsValid = data != null;
        }
    }
}
