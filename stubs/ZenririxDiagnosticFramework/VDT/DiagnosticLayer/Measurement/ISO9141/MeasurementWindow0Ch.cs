// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 0Ch, the digital inputs.
namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 0Ch (request "12 0C") of an E200 ECU: its digital inputs. Setting
    /// MeasurementWindow to the reply text decodes it in the stand-in's own layout:
    /// "F4 d0 d1", d0 bits 0..7 = ABS, ASR, BS, BS2, FB_AUS, FB3, HSB, KD and d1 bits 0..3 =
    /// OELS, PU, RS, SICCA. Any other reply leaves every signal UnknownState.
    /// </summary>
    public class MeasurementWindow0Ch : ISO9141MeasurementWindow
    {
        private string strDataSet;
        private string strDigInHiLo;
        private SignalStates enABS;
        private SignalStates enASR;
        private SignalStates enBS;
        private SignalStates enBS2;
        private SignalStates enFB_AUS;
        private SignalStates enFB3;
        private SignalStates enHSB;
        private SignalStates enKD;
        private SignalStates enOELS;
        private SignalStates enPU;
        private SignalStates enRS;
        private SignalStates enSICCA;

        public MeasurementWindow0Ch()
            : base(2)
        {
        }

        /// <summary>Reply text of the window request; setting it decodes the signals.</summary>
        public string MeasurementWindow
        {
            get { return Reply; }
            set { SetReply(value, "MeasurementWindow"); }
        }

        /// <summary>Reply text of the data-set read the page sends before polling.</summary>
        public string DataSet
        {
            get { return strDataSet; }
            set { strDataSet = value; NotifyPropertyChanged("DataSet"); }
        }

        /// <summary>Reply text of the read of the DI_IN high/low levels (B180 H5).</summary>
        public string Dig_In_Hi_Lo
        {
            get { return strDigInHiLo; }
            set { strDigInHiLo = value; NotifyPropertyChanged("Dig_In_Hi_Lo"); }
        }

        public SignalStates ABS
        {
            get { return enABS; }
            set { enABS = value; NotifyPropertyChanged("ABS"); }
        }

        public SignalStates ASR
        {
            get { return enASR; }
            set { enASR = value; NotifyPropertyChanged("ASR"); }
        }

        public SignalStates BS
        {
            get { return enBS; }
            set { enBS = value; NotifyPropertyChanged("BS"); }
        }

        public SignalStates BS2
        {
            get { return enBS2; }
            set { enBS2 = value; NotifyPropertyChanged("BS2"); }
        }

        public SignalStates FB_AUS
        {
            get { return enFB_AUS; }
            set { enFB_AUS = value; NotifyPropertyChanged("FB_AUS"); }
        }

        public SignalStates FB3
        {
            get { return enFB3; }
            set { enFB3 = value; NotifyPropertyChanged("FB3"); }
        }

        public SignalStates HSB
        {
            get { return enHSB; }
            set { enHSB = value; NotifyPropertyChanged("HSB"); }
        }

        public SignalStates KD
        {
            get { return enKD; }
            set { enKD = value; NotifyPropertyChanged("KD"); }
        }

        public SignalStates OELS
        {
            get { return enOELS; }
            set { enOELS = value; NotifyPropertyChanged("OELS"); }
        }

        public SignalStates PU
        {
            get { return enPU; }
            set { enPU = value; NotifyPropertyChanged("PU"); }
        }

        public SignalStates RS
        {
            get { return enRS; }
            set { enRS = value; NotifyPropertyChanged("RS"); }
        }

        public SignalStates SICCA
        {
            get { return enSICCA; }
            set { enSICCA = value; NotifyPropertyChanged("SICCA"); }
        }

        internal override void Decode(byte[] data)
        {
            ABS = ReplyDecoder.Signal(data, 0, 0);
            ASR = ReplyDecoder.Signal(data, 0, 1);
            BS = ReplyDecoder.Signal(data, 0, 2);
            BS2 = ReplyDecoder.Signal(data, 0, 3);
            FB_AUS = ReplyDecoder.Signal(data, 0, 4);
            FB3 = ReplyDecoder.Signal(data, 0, 5);
            HSB = ReplyDecoder.Signal(data, 0, 6);
            KD = ReplyDecoder.Signal(data, 0, 7);
            OELS = ReplyDecoder.Signal(data, 1, 0);
            PU = ReplyDecoder.Signal(data, 1, 1);
            RS = ReplyDecoder.Signal(data, 1, 2);
            SICCA = ReplyDecoder.Signal(data, 1, 3);
        }
    }
}
