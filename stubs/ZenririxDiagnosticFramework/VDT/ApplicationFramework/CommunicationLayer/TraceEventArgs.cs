// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): data of Communication.CommunicationTraceChanged.
using System;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    public class TraceEventArgs : EventArgs
    {
        public CommunicationTrace Trace { get; set; }
    }
}
