// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): raw upload of one ECU.
using VDT.DiagnosticLayer.Defines;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Raw upload of one ECU; UploadContent holds the unparsed INI sections.
    /// </summary>
    public class UploadECUResult
    {
        public ECUHardwareTyp Hardware { get; set; }

        public ProjectTyp ProjectTyp { get; set; }

        public string SerialNumber { get; set; }

        public int ECUSrcAdr { get; set; }

        public string UploadContent { get; set; }
    }
}
