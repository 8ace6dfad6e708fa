// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): identification of one ECU.
using VDT.DiagnosticLayer.Defines;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Identification of one ECU as read by the communication layer. The stand-in reads no ECU, so
    /// its objects stay empty: Available is false and the texts are null.
    /// </summary>
    public class ECUinformation
    {
        /// <summary>True when the fields were read from an ECU.</summary>
        public bool Available { get; set; }

        public int IFMobjID { get; set; }

        public ECUHardwareTyp HardwareTyp { get; set; }

        public ProjectTyp ProjektTyp { get; set; }

        public ComProtocolTyp Protokoll { get; set; }

        public int KWPBaudrate { get; set; }

        public string TIMdata { get; set; }

        public string Software { get; set; }

        public string SCSoftware { get; set; }

        public string Loader { get; set; }

        public string Dataset { get; set; }

        public string Sachnummer { get; set; }

        public string Seriennummer { get; set; }

        public string SeriennummerUnit { get; set; }

        public string UnitModel { get; set; }

        public string HalbzeugNummer { get; set; }

        public string HalbzeugNummerE200 { get; set; }

        public string SteuerungNummerE200 { get; set; }

        public int NrOfEventMemEntries { get; set; }
    }
}
