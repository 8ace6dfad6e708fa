// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the digital inputs of a DIWA measurement window.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Digital inputs of a DIWA ECU.
    /// </summary>
    public class DigitalInputStates
    {
        public DigitalInputStates()
        {
            ABS = new DigitalIOSignal();
            ANS = new DigitalIOSignal();
            AUC_CON = new DigitalIOSignal();
            BSB_ACK = new DigitalIOSignal();
            BSB_IN = new DigitalIOSignal();
            FB1 = new DigitalIOSignal();
            FB2 = new DigitalIOSignal();
            FB3 = new DigitalIOSignal();
            FRCD_NEUT = new DigitalIOSignal();
            GEAR_ENBL = new DigitalIOSignal();
            HB1 = new DigitalIOSignal();
            HB2 = new DigitalIOSignal();
            HB3 = new DigitalIOSignal();
            KD = new DigitalIOSignal();
            LIMP_HOME_R = new DigitalIOSignal();
            LIMP_HOME_V = new DigitalIOSignal();
            RETFB_OFF = new DigitalIOSignal();
            RG_ENBL = new DigitalIOSignal();
            SP_SEL_1 = new DigitalIOSignal();
            SP_SEL_2 = new DigitalIOSignal();
        }

        public DigitalIOSignal ABS { get; set; }
        public DigitalIOSignal ANS { get; set; }
        public DigitalIOSignal AUC_CON { get; set; }
        public DigitalIOSignal BSB_ACK { get; set; }
        public DigitalIOSignal BSB_IN { get; set; }
        public DigitalIOSignal FB1 { get; set; }
        public DigitalIOSignal FB2 { get; set; }
        public DigitalIOSignal FB3 { get; set; }
        public DigitalIOSignal FRCD_NEUT { get; set; }
        public DigitalIOSignal GEAR_ENBL { get; set; }
        public DigitalIOSignal HB1 { get; set; }
        public DigitalIOSignal HB2 { get; set; }
        public DigitalIOSignal HB3 { get; set; }
        public DigitalIOSignal KD { get; set; }
        public DigitalIOSignal LIMP_HOME_R { get; set; }
        public DigitalIOSignal LIMP_HOME_V { get; set; }
        public DigitalIOSignal RETFB_OFF { get; set; }
        public DigitalIOSignal RG_ENBL { get; set; }
        public DigitalIOSignal SP_SEL_1 { get; set; }
        public DigitalIOSignal SP_SEL_2 { get; set; }
    }
}
