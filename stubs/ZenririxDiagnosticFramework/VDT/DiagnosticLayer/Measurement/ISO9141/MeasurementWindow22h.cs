// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 22h, supply voltage, speed sensors and temperature.
namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 22h (request "12 22") of an E200 ECU. Setting MeasurementWindow to the
    /// reply text decodes it in the stand-in's own layout, 16-bit big-endian fields after "F4":
    /// supply voltage and minimum supply voltage (10 mV), speed sensors N1, N2, N3 (1/min),
    /// temperature, maximum temperature and maximum temperature in this cycle (signed, °C), then
    /// the temperature state codes 0..15 (one bit each). Any other reply leaves the values Idle
    /// and no state code.
    /// </summary>
    public class MeasurementWindow22h : ISO9141MeasurementWindow
    {
        private MeasurementValue objSupplyVoltage = new MeasurementValue();
        private MeasurementValue objMinSupplyVoltage = new MeasurementValue();
        private MeasurementValue objSpeedSensorN1 = new MeasurementValue();
        private MeasurementValue objSpeedSensorN2 = new MeasurementValue();
        private MeasurementValue objSpeedSensorN3 = new MeasurementValue();
        private MeasurementValue objTemperature = new MeasurementValue();
        private MeasurementValue objTemperatureMax = new MeasurementValue();
        private MeasurementValue objTemperatureMaxInCycle = new MeasurementValue();
        private MeasurementStateList objTemperatureState = new MeasurementStateList();

        public MeasurementWindow22h()
            : base(18)
        {
        }

        /// <summary>Reply text of the window request; setting it decodes the values.</summary>
        public string MeasurementWindow
        {
            get { return Reply; }
            set { SetReply(value, "MeasurementWindow"); }
        }

        public MeasurementValue SupplyVoltage
        {
            get { return objSupplyVoltage; }
            set { objSupplyVoltage = value; NotifyPropertyChanged("SupplyVoltage"); }
        }

        public MeasurementValue MinSupplyVoltage
        {
            get { return objMinSupplyVoltage; }
            set { objMinSupplyVoltage = value; NotifyPropertyChanged("MinSupplyVoltage"); }
        }

        public MeasurementValue SpeedSensorN1
        {
            get { return objSpeedSensorN1; }
            set { objSpeedSensorN1 = value; NotifyPropertyChanged("SpeedSensorN1"); }
        }

        public MeasurementValue SpeedSensorN2
        {
            get { return objSpeedSensorN2; }
            set { objSpeedSensorN2 = value; NotifyPropertyChanged("SpeedSensorN2"); }
        }

        public MeasurementValue SpeedSensorN3
        {
            get { return objSpeedSensorN3; }
            set { objSpeedSensorN3 = value; NotifyPropertyChanged("SpeedSensorN3"); }
        }

        public MeasurementValue Temperature
        {
            get { return objTemperature; }
            set { objTemperature = value; NotifyPropertyChanged("Temperature"); }
        }

        public MeasurementValue TemperatureMax
        {
            get { return objTemperatureMax; }
            set { objTemperatureMax = value; NotifyPropertyChanged("TemperatureMax"); }
        }

        public MeasurementValue TemperatureMaxInCycle
        {
            get { return objTemperatureMaxInCycle; }
            set { objTemperatureMaxInCycle = value; NotifyPropertyChanged("TemperatureMaxInCycle"); }
        }

        /// <summary>State codes of the temperature sensor (0..15).</summary>
        public MeasurementStateList TemperatureState
        {
            get { return objTemperatureState; }
            set { objTemperatureState = value; NotifyPropertyChanged("TemperatureState"); }
        }

        internal override void Decode(byte[] data)
        {
            SupplyVoltage = ReplyDecoder.WordValue(data, 0, 100.0, "V");
            MinSupplyVoltage = ReplyDecoder.WordValue(data, 2, 100.0, "V");
            SpeedSensorN1 = ReplyDecoder.WordValue(data, 4, 1.0, "1/min");
            SpeedSensorN2 = ReplyDecoder.WordValue(data, 6, 1.0, "1/min");
            SpeedSensorN3 = ReplyDecoder.WordValue(data, 8, 1.0, "1/min");
            Temperature = ReplyDecoder.SignedWordValue(data, 10, 1.0, "°C");
            TemperatureMax = ReplyDecoder.SignedWordValue(data, 12, 1.0, "°C");
            TemperatureMaxInCycle = ReplyDecoder.SignedWordValue(data, 14, 1.0, "°C");
            TemperatureState = new MeasurementStateList { StateList = ReplyDecoder.Codes(data, 16, 2) };
        }
    }
}
