// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 21h, the relay outputs.
namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 21h (request "12 21") of an E200 ECU: which relay outputs the ECU lets
    /// the tester switch. Setting MeasurementWindow to the reply text decodes it in the
    /// stand-in's own layout: "F4 d0 d1", d0 bits 0..7 = dR, TOEL, dW, TL, dNEUTR, dHSB, FBHB,
    /// MOGA and d1 bits 0..2 = MMR, TAA, OILLVL (in the order of the relay test's actuator
    /// kinds). Any other reply gives DataIsValid false and nothing controllable.
    /// </summary>
    public class MeasurementWindow21h : ISO9141MeasurementWindow
    {
        public MeasurementWindow21h()
            : base(2)
        {
        }

        /// <summary>Reply text of the window request; setting it decodes the flags.</summary>
        public string MeasurementWindow
        {
            get { return Reply; }
            set { SetReply(value, "MeasurementWindow"); }
        }

        /// <summary>The last reply was a positive window reply that was long enough.</summary>
        public bool DataIsValid { get; private set; }

        public bool dRIsControllable { get; private set; }
        public bool TOELIsControllable { get; private set; }
        public bool dWIsControllable { get; private set; }
        public bool TLIsControllable { get; private set; }
        public bool dNEUTRIsControllable { get; private set; }
        public bool dHSBIsControllable { get; private set; }
        public bool FBHBIsControllable { get; private set; }
        public bool MOGAIsControllable { get; private set; }
        public bool MMRIsControllable { get; private set; }
        public bool TAAIsControllable { get; private set; }
        public bool OILLVLIsControllable { get; private set; }

        internal override void Decode(byte[] data)
        {
            DataIsValid = data != null;
            dRIsControllable = ReplyDecoder.Bit(data, 0, 0);
            TOELIsControllable = ReplyDecoder.Bit(data, 0, 1);
            dWIsControllable = ReplyDecoder.Bit(data, 0, 2);
            TLIsControllable = ReplyDecoder.Bit(data, 0, 3);
            dNEUTRIsControllable = ReplyDecoder.Bit(data, 0, 4);
            dHSBIsControllable = ReplyDecoder.Bit(data, 0, 5);
            FBHBIsControllable = ReplyDecoder.Bit(data, 0, 6);
            MOGAIsControllable = ReplyDecoder.Bit(data, 0, 7);
            MMRIsControllable = ReplyDecoder.Bit(data, 1, 0);
            TAAIsControllable = ReplyDecoder.Bit(data, 1, 1);
            OILLVLIsControllable = ReplyDecoder.Bit(data, 1, 2);
        }
    }
}
