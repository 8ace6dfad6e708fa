// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement windows 23h and 46h, the state of the active actuator.
using VDT.BasicApplicationLayer.Defines;

namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// The state of the actuator under test, as the E200 measurement windows 23h and 46h give it.
    /// Setting MeasurementWindow to the reply text decodes it in the stand-in's own layout:
    /// "F4 d0 .. d5", d0 actuator status, d1 bit 0 dS (sense line) OK, d2-d3 and d4-d5 the
    /// voltages of integrators 1 and 2 in mV (16-bit big-endian). Any other reply gives
    /// DataIsValid false and AktorStatus Constants.i32NotAvailable.
    /// </summary>
    public abstract class MeasurementWindowActuatorState : ISO9141MeasurementWindow
    {
        internal MeasurementWindowActuatorState()
            : base(6)
        {
            AktorStatus = Constants.i32NotAvailable;
        }

        /// <summary>Reply text of the window request; setting it decodes the values.</summary>
        public string MeasurementWindow
        {
            get { return Reply; }
            set { SetReply(value, "MeasurementWindow"); }
        }

        /// <summary>The last reply was a positive window reply that was long enough.</summary>
        public bool DataIsValid { get; private set; }

        /// <summary>Status code of the actuator (Constants.i32NotAvailable without a valid reply).</summary>
        public int AktorStatus { get; private set; }

        /// <summary>
        /// The status is one the actuator test counts as good: 0x00, 0x20, 0x30 or 0x80.
        /// </summary>
        public bool IsAktorStatusOK
        {
            get
            {
                return DataIsValid && (AktorStatus == 0x00 || AktorStatus == 0x20 || AktorStatus == 0x30 || AktorStatus == 0x80);
            }
        }

        /// <summary>The sense line (dS) of the actuator is OK.</summary>
        public bool IsdSOK { get; private set; }

        /// <summary>Voltage of integrator 1 in V.</summary>
        public double VoltageIgr1 { get; private set; }

        /// <summary>Voltage of integrator 2 in V.</summary>
        public double VoltageIgr2 { get; private set; }

        internal override void Decode(byte[] data)
        {
            DataIsValid = data != null;
            AktorStatus = DataIsValid ? data[0] : Constants.i32NotAvailable;
            IsdSOK = ReplyDecoder.Bit(data, 1, 0);
            VoltageIgr1 = DataIsValid ? ReplyDecoder.Word(data, 2) / 1000.0 : 0.0;
            VoltageIgr2 = DataIsValid ? ReplyDecoder.Word(data, 4) / 1000.0 : 0.0;
        }
    }
}
