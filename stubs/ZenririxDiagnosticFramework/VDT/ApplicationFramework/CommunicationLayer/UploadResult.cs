// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): raw result of an upload.
using System.Collections.Generic;
using VDT.DiagnosticLayer.Defines;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Raw result of an upload: one entry per ECU read. Empty when nothing was read.
    /// </summary>
    public class UploadResult
    {
        public int NrofECUs { get; set; }

        public ComProtocolTyp CommunicationProtocol { get; set; }

        public List<UploadECUResult> Uploads { get; set; }
    }
}
