// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one request with the ECU's response.
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.ECUFile.SubClasses
{
    /// <summary>
    /// A request (e.g. "21 0B") with the ECU's response as hex text and whether it was positive.
    /// </summary>
    public class LID_SID_DataValue
    {
        public string Request { get; set; } = "";

        public string Response { get; set; } = "";

        public ResponseTyp ResponseTyp { get; set; }
    }
}
