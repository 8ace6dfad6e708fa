// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the description of an E200 event.
using VDT.BasicApplicationLayer.Defines;

namespace VDT.DiagnosticLayer.E200
{
    /// <summary>
    /// Description of an E200 event: codes and texts of its location (Fehlerort) and type (Fehlerart).
    /// </summary>
    public class E200_EventData
    {
        public int Priority { get; set; }

        /// <summary>How often the event occurred.</summary>
        public int Frequency { get; set; }

        public int ErrorLocation { get; set; } = Constants.i32NotAvailable;

        public int ErrorTyp { get; set; } = Constants.i32NotAvailable;

        public string Fehlerort { get; set; } = Constants.strNotAvailable;

        public string Fehlerart { get; set; } = Constants.strNotAvailable;
    }
}
