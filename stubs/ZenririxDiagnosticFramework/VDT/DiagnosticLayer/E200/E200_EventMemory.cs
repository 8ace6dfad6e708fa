// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the event memory of an E200 ECU.
using System.Collections.Generic;

namespace VDT.DiagnosticLayer.E200
{
    /// <summary>
    /// The event memory of an E200 ECU. The maker's layout of the event bytes is unknown, so the
    /// stand-in interprets none: DataIsValid stays false and EventList empty.
    /// </summary>
    public class E200_EventMemory
    {
        public bool DataIsValid { get; set; }

        public List<E200_EcuEvent> EventList { get; set; } = new List<E200_EcuEvent>();
    }
}
