// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): data of Communication.CommunicationInformationReceived.
using System;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// A free text message of the communication layer.
    /// </summary>
    public class InformationEventArgs : EventArgs
    {
        public string Info { get; set; }
    }
}
