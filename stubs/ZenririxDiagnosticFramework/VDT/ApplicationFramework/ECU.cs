// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: one ECU inside the .ecu file container, see VDT.DiagnosticLayer.ECUFile.ECUFileContainer).
using VDT.DiagnosticLayer.Defines;

namespace VDT.ApplicationFramework
{
    /// <summary>
    /// One ECU of an upload in an .ecu file: its identification and its content as INI text
    /// (ECUfileManager reads the values from that text).
    /// </summary>
    public class ECU
    {
        public ECUHardwareTyp HardwareTyp { get; set; }

        public ProjectTyp ProjectTyp { get; set; }

        public string SerialNumber { get; set; } = "";

        public int SourceAddress { get; set; }

        /// <summary>The ECU's data as INI text.</summary>
        public string ECUFilecontent { get; set; } = "";
    }
}
