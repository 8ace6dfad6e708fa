// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): data of Communication.CommunicationStateChanged.
using System;
using System.Collections.Generic;
using VDT.DiagnosticLayer.Defines;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// State of the communication layer with the ECUs it sees.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
        public CommunicationState communicationState { get; set; }

        public int NrOfConnectedECUs { get; set; }

        public int NrOfAvailableECUs { get; set; }

        /// <summary>The ECU the layer is connected to.</summary>
        public ECUinformation ECUinfo { get; set; }

        /// <summary>All ECUs the layer found.</summary>
        public List<ECUinformation> ECUlist { get; set; }

        public ComProtocolTyp Protocol { get; set; }
    }
}
