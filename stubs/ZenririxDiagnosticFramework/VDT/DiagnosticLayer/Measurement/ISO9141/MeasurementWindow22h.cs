// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 22h, supply voltage, speed sensors and temperature.
using System.ComponentModel;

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
    public class MeasurementWindow22h : INotifyPropertyChanged
    {
        private string strMeasurementWindow;
        private MeasurementValue objSupplyVoltage = new MeasurementValue();
        private MeasurementValue objMinSupplyVoltage = new MeasurementValue();
        private MeasurementValue objSpeedSensorN1 = new MeasurementValue();
        private MeasurementValue objSpeedSensorN2 = new MeasurementValue();
        private MeasurementValue objSpeedSensorN3 = new MeasurementValue();
        private MeasurementValue objTemperature = new MeasurementValue();
        private MeasurementValue objTemperatureMax = new MeasurementValue();
        private MeasurementValue objTemperatureMaxInCycle = new MeasurementValue();
        private MeasurementStateList objTemperatureState = new MeasurementStateList();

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

        private void Decode(string strReply)
        {
            byte[] data = ReplyDecoder.ISO9141Data(strReply, 18);
            if (data == null)
            {
                SupplyVoltage = new MeasurementValue();
                MinSupplyVoltage = new MeasurementValue();
                SpeedSensorN1 = new MeasurementValue();
                SpeedSensorN2 = new MeasurementValue();
                SpeedSensorN3 = new MeasurementValue();
                Temperature = new MeasurementValue();
                TemperatureMax = new MeasurementValue();
                TemperatureMaxInCycle = new MeasurementValue();
                TemperatureState = new MeasurementStateList();
                return;
            }
            SupplyVoltage = ReplyDecoder.Value(ReplyDecoder.Word(data, 0), 100.0, "V");
            MinSupplyVoltage = ReplyDecoder.Value(ReplyDecoder.Word(data, 2), 100.0, "V");
            SpeedSensorN1 = ReplyDecoder.Value(ReplyDecoder.Word(data, 4), 1.0, "1/min");
            SpeedSensorN2 = ReplyDecoder.Value(ReplyDecoder.Word(data, 6), 1.0, "1/min");
            SpeedSensorN3 = ReplyDecoder.Value(ReplyDecoder.Word(data, 8), 1.0, "1/min");
            Temperature = ReplyDecoder.Value(ReplyDecoder.SignedWord(data, 10), 1.0, "°C");
            TemperatureMax = ReplyDecoder.Value(ReplyDecoder.SignedWord(data, 12), 1.0, "°C");
            TemperatureMaxInCycle = ReplyDecoder.Value(ReplyDecoder.SignedWord(data, 14), 1.0, "°C");
            MeasurementStateList states = new MeasurementStateList();
            states.StateList = ReplyDecoder.Codes(data, 16, 2);
            TemperatureState = states;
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
