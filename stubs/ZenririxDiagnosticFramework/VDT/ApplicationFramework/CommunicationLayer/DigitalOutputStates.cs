// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the digital outputs of a DIWA measurement window.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Digital outputs of a DIWA ECU.
    /// </summary>
    public class DigitalOutputStates
    {
        public DigitalOutputStates()
        {
            BRK_SIG = new DigitalIOSignal();
            BSB_OUT = new DigitalIOSignal();
            OIL_LVL_SIG = new DigitalIOSignal();
            RG_SIG = new DigitalIOSignal();
            SPD_SIG = new DigitalIOSignal();
            STRT_ENBL = new DigitalIOSignal();
            TACHO_SIG = new DigitalIOSignal();
            TEMP_SIG = new DigitalIOSignal();
        }

        public DigitalIOSignal BRK_SIG { get; set; }
        public DigitalIOSignal BSB_OUT { get; set; }
        public DigitalIOSignal OIL_LVL_SIG { get; set; }
        public DigitalIOSignal RG_SIG { get; set; }
        public DigitalIOSignal SPD_SIG { get; set; }
        public DigitalIOSignal STRT_ENBL { get; set; }
        public DigitalIOSignal TACHO_SIG { get; set; }
        public DigitalIOSignal TEMP_SIG { get; set; }
    }
}
