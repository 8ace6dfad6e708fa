// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): outcome of deleting event memories.
using System.Collections.Generic;
using VDT.DiagnosticLayer.Defines;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Outcome of deleting the event memories: one entry per ECU; ECUList is null when no ECU answered.
    /// </summary>
    public class DeleteEventMemResult
    {
        public List<DeleteECU> ECUList { get; set; }

        public class DeleteECU
        {
            public ECUHardwareTyp HardwareTyp { get; set; }

            public bool EventMemIsDeleted { get; set; }
        }
    }
}
