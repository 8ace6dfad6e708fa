// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 27h, the transmission monitor.
namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 27h (request "12 27") of an E200 ECU: the values of the transmission
    /// monitor. Setting MeasurementData to the reply text decodes it in the stand-in's own layout
    /// (16-bit fields big-endian) after "F4": d0 load transmitter (%), d1 brake transmitter (%),
    /// d2 bit 0 ABS, d3-d4 output speed, d5-d6 its acceleration (signed), d7-d8 engine speed,
    /// d9-d10 its acceleration (signed), d11-d12 turbine speed, d13-d14 its acceleration (signed)
    /// (speeds in 1/min, accelerations in 1/min/s), d15-d18 A/D voltages of integrators 1 and 2
    /// (mV), d19-d22 pressures of integrators 1 and 2 (mbar), d23 gear (signed, negative =
    /// reverse), d24 bits 0..7 = solenoid valves SK, DK, EK, PB, TB, RBG, RBK, WP, d25 bit 0 = WR.
    /// Any other reply gives DataIsValid false, Idle values and UnknownState signals.
    /// </summary>
    public class MeasurementWindow27h : ISO9141MeasurementWindow
    {
        private bool bDataIsValid;
        private string strGanganzeigeFormated = "";
        private MeasurementValue objLastgeber = new MeasurementValue();
        private MeasurementValue objBremsgeber = new MeasurementValue();
        private MeasurementValue objAbtriebsdrehzahl = new MeasurementValue();
        private MeasurementValue objAbtriebsdrehzahlBeschleunigung = new MeasurementValue();
        private MeasurementValue objMotordrehzahl = new MeasurementValue();
        private MeasurementValue objMotordrehzahlBeschleunigung = new MeasurementValue();
        private MeasurementValue objTurbinendrehzahl = new MeasurementValue();
        private MeasurementValue objTurbinendrehzahlBeschleunigung = new MeasurementValue();
        private MeasurementValue objADWandlerSpannungIntegrierer1 = new MeasurementValue();
        private MeasurementValue objADWandlerSpannungIntegrierer2 = new MeasurementValue();
        private MeasurementValue objDruckwertIntegrierer1 = new MeasurementValue();
        private MeasurementValue objDruckwertIntegrierer2 = new MeasurementValue();
        private MeasurementValue objGanganzeige = new MeasurementValue();
        private SignalStates enABS;
        private SignalStates enSK;
        private SignalStates enDK;
        private SignalStates enEK;
        private SignalStates enPB;
        private SignalStates enTB;
        private SignalStates enRBG;
        private SignalStates enRBK;
        private SignalStates enWP;
        private SignalStates enWR;

        public MeasurementWindow27h()
            : base(26)
        {
        }

        /// <summary>Reply text of the window request; setting it decodes the values.</summary>
        public string MeasurementData
        {
            get { return Reply; }
            set { SetReply(value, "MeasurementData"); }
        }

        /// <summary>The last reply was a positive window reply that was long enough.</summary>
        public bool DataIsValid
        {
            get { return bDataIsValid; }
            set { bDataIsValid = value; NotifyPropertyChanged("DataIsValid"); }
        }

        /// <summary>The gear as text: "N" for 0, "R1" for -1, "3" for 3; empty without data.</summary>
        public string GanganzeigeFormated
        {
            get { return strGanganzeigeFormated; }
            set { strGanganzeigeFormated = value; NotifyPropertyChanged("GanganzeigeFormated"); }
        }

        public MeasurementValue Lastgeber
        {
            get { return objLastgeber; }
            set { objLastgeber = value; NotifyPropertyChanged("Lastgeber"); }
        }

        public MeasurementValue Bremsgeber
        {
            get { return objBremsgeber; }
            set { objBremsgeber = value; NotifyPropertyChanged("Bremsgeber"); }
        }

        public MeasurementValue Abtriebsdrehzahl
        {
            get { return objAbtriebsdrehzahl; }
            set { objAbtriebsdrehzahl = value; NotifyPropertyChanged("Abtriebsdrehzahl"); }
        }

        public MeasurementValue AbtriebsdrehzahlBeschleunigung
        {
            get { return objAbtriebsdrehzahlBeschleunigung; }
            set { objAbtriebsdrehzahlBeschleunigung = value; NotifyPropertyChanged("AbtriebsdrehzahlBeschleunigung"); }
        }

        public MeasurementValue Motordrehzahl
        {
            get { return objMotordrehzahl; }
            set { objMotordrehzahl = value; NotifyPropertyChanged("Motordrehzahl"); }
        }

        public MeasurementValue MotordrehzahlBeschleunigung
        {
            get { return objMotordrehzahlBeschleunigung; }
            set { objMotordrehzahlBeschleunigung = value; NotifyPropertyChanged("MotordrehzahlBeschleunigung"); }
        }

        public MeasurementValue Turbinendrehzahl
        {
            get { return objTurbinendrehzahl; }
            set { objTurbinendrehzahl = value; NotifyPropertyChanged("Turbinendrehzahl"); }
        }

        public MeasurementValue TurbinendrehzahlBeschleunigung
        {
            get { return objTurbinendrehzahlBeschleunigung; }
            set { objTurbinendrehzahlBeschleunigung = value; NotifyPropertyChanged("TurbinendrehzahlBeschleunigung"); }
        }

        public MeasurementValue ADWandlerSpannungIntegrierer1
        {
            get { return objADWandlerSpannungIntegrierer1; }
            set { objADWandlerSpannungIntegrierer1 = value; NotifyPropertyChanged("ADWandlerSpannungIntegrierer1"); }
        }

        public MeasurementValue ADWandlerSpannungIntegrierer2
        {
            get { return objADWandlerSpannungIntegrierer2; }
            set { objADWandlerSpannungIntegrierer2 = value; NotifyPropertyChanged("ADWandlerSpannungIntegrierer2"); }
        }

        public MeasurementValue DruckwertIntegrierer1
        {
            get { return objDruckwertIntegrierer1; }
            set { objDruckwertIntegrierer1 = value; NotifyPropertyChanged("DruckwertIntegrierer1"); }
        }

        public MeasurementValue DruckwertIntegrierer2
        {
            get { return objDruckwertIntegrierer2; }
            set { objDruckwertIntegrierer2 = value; NotifyPropertyChanged("DruckwertIntegrierer2"); }
        }

        public MeasurementValue Ganganzeige
        {
            get { return objGanganzeige; }
            set { objGanganzeige = value; NotifyPropertyChanged("Ganganzeige"); }
        }

        public SignalStates ABS
        {
            get { return enABS; }
            set { enABS = value; NotifyPropertyChanged("ABS"); }
        }

        public SignalStates SK
        {
            get { return enSK; }
            set { enSK = value; NotifyPropertyChanged("SK"); }
        }

        public SignalStates DK
        {
            get { return enDK; }
            set { enDK = value; NotifyPropertyChanged("DK"); }
        }

        public SignalStates EK
        {
            get { return enEK; }
            set { enEK = value; NotifyPropertyChanged("EK"); }
        }

        public SignalStates PB
        {
            get { return enPB; }
            set { enPB = value; NotifyPropertyChanged("PB"); }
        }

        public SignalStates TB
        {
            get { return enTB; }
            set { enTB = value; NotifyPropertyChanged("TB"); }
        }

        public SignalStates RBG
        {
            get { return enRBG; }
            set { enRBG = value; NotifyPropertyChanged("RBG"); }
        }

        public SignalStates RBK
        {
            get { return enRBK; }
            set { enRBK = value; NotifyPropertyChanged("RBK"); }
        }

        public SignalStates WP
        {
            get { return enWP; }
            set { enWP = value; NotifyPropertyChanged("WP"); }
        }

        public SignalStates WR
        {
            get { return enWR; }
            set { enWR = value; NotifyPropertyChanged("WR"); }
        }

        internal override void Decode(byte[] data)
        {
            Lastgeber = ReplyDecoder.ByteValue(data, 0, 1.0, "%");
            Bremsgeber = ReplyDecoder.ByteValue(data, 1, 1.0, "%");
            ABS = ReplyDecoder.Signal(data, 2, 0);
            Abtriebsdrehzahl = ReplyDecoder.WordValue(data, 3, 1.0, "1/min");
            AbtriebsdrehzahlBeschleunigung = ReplyDecoder.SignedWordValue(data, 5, 1.0, "1/min/s");
            Motordrehzahl = ReplyDecoder.WordValue(data, 7, 1.0, "1/min");
            MotordrehzahlBeschleunigung = ReplyDecoder.SignedWordValue(data, 9, 1.0, "1/min/s");
            Turbinendrehzahl = ReplyDecoder.WordValue(data, 11, 1.0, "1/min");
            TurbinendrehzahlBeschleunigung = ReplyDecoder.SignedWordValue(data, 13, 1.0, "1/min/s");
            ADWandlerSpannungIntegrierer1 = ReplyDecoder.WordValue(data, 15, 1000.0, "V");
            ADWandlerSpannungIntegrierer2 = ReplyDecoder.WordValue(data, 17, 1000.0, "V");
            DruckwertIntegrierer1 = ReplyDecoder.WordValue(data, 19, 1000.0, "bar");
            DruckwertIntegrierer2 = ReplyDecoder.WordValue(data, 21, 1000.0, "bar");
            int iGear = data != null ? (sbyte)data[23] : 0;
            Ganganzeige = data != null ? ReplyDecoder.Value(iGear, 1.0, "") : new MeasurementValue();
            GanganzeigeFormated = data == null ? "" : (iGear == 0 ? "N" : (iGear < 0 ? "R" + (-iGear).ToString() : iGear.ToString()));
            SK = ReplyDecoder.Signal(data, 24, 0);
            DK = ReplyDecoder.Signal(data, 24, 1);
            EK = ReplyDecoder.Signal(data, 24, 2);
            PB = ReplyDecoder.Signal(data, 24, 3);
            TB = ReplyDecoder.Signal(data, 24, 4);
            RBG = ReplyDecoder.Signal(data, 24, 5);
            RBK = ReplyDecoder.Signal(data, 24, 6);
            WP = ReplyDecoder.Signal(data, 24, 7);
            WR = ReplyDecoder.Signal(data, 25, 0);
            DataIsValid = data != null;
        }
    }
}
