// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the standard measurement window of a DIWA ECU.
using VDT.DiagnosticLayer.EOL.Observable;
using VDT.DiagnosticLayer.Measurement;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Values of the standard measurement window of a DIWA ECU. The pages copy the values between
    /// windows and fill the port descriptions of the digital I/O. SID (UDS) and LID (KWP) keep the
    /// raw reply the page hands over; the stand-in does not know the window's byte layout, so it
    /// fills no value from it (with no ECU attached no reply arrives anyway).
    /// </summary>
    public class StandardMeasurementValueWindowDIWA
    {
        public StandardMeasurementValueWindowDIWA()
        {
            InputStates = new DigitalInputStates();
            OutputStates = new DigitalOutputStates();
            ReasonsANS = new PreventativeReasons();
            ReasonsGearAcceptance = new PreventativeReasons();
            ReasonsRetarderBraking = new PreventativeReasons();
        }

        /// <summary>Raw reply (hex text) of the UDS measurement request.</summary>
        public string SID { get; set; }

        /// <summary>Raw reply (hex text) of the KWP measurement request.</summary>
        public string LID { get; set; }

        /// <summary>EOL configuration the values are interpreted with.</summary>
        public EOLConfiguration EOLconfiguration { get; set; }

        public DigitalInputStates InputStates { get; set; }

        public DigitalOutputStates OutputStates { get; set; }

        public PreventativeReasons ReasonsANS { get; set; }

        public PreventativeReasons ReasonsGearAcceptance { get; set; }

        public PreventativeReasons ReasonsRetarderBraking { get; set; }

        public MeasurementValue SpeedSensorF1 { get; set; }
        public MeasurementValue SpeedSensorF2 { get; set; }
        public MeasurementValue SpeedSensorF3 { get; set; }
        public MeasurementValue SpeedSensorF4 { get; set; }
        public MeasurementValue EngineSpeed { get; set; }
        public MeasurementValue TurbineSpeed { get; set; }
        public MeasurementValue OutputSpeed { get; set; }
        public MeasurementValue VehicleSpeed { get; set; }
        public MeasurementValue EngineTorque { get; set; }
        public MeasurementValue TransmissionOilTemperature { get; set; }
        public MeasurementValue RetarderOilTemperature { get; set; }
        public MeasurementValue AcceleratorPedalPosition { get; set; }
        public MeasurementValue BrakePedalPosition { get; set; }
        public MeasurementValue RetarderLeverPosition { get; set; }
        public MeasurementValue BrakingActualTorque { get; set; }
        public MeasurementValue BrakingNominalTorque { get; set; }
        public MeasurementValue GearRangeSelector { get; set; }
        public MeasurementValue OperationState { get; set; }
        public MeasurementValue BMAN { get; set; }
        public MeasurementValue SMAN { get; set; }
        public MeasurementValue SolenoidStates { get; set; }
        public MeasurementValue LastCurrentErrorLocation { get; set; }
        public MeasurementValue LastCurrentErrorType { get; set; }
        public MeasurementValue LastCurrentStatusDTC { get; set; }
    }
}
