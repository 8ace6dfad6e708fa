// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one trace entry.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// One trace entry. Trace holds "data transfer|Tx|Rx", separated by '|'; missing parts are left out.
    /// </summary>
    public class CommunicationTrace
    {
        public string Trace { get; set; }
    }
}
