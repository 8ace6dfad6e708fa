/*
 * Declares internal callback signatures for reporting communication events: ECU information, a
 * list of ECUs, text, counts of available and connected ECUs, the protocol type, and the
 * communication state.
 */
using System.Collections.Generic;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.Defines;

namespace CallaRel {
  internal delegate void CommunicationECUinformationDelegate(ECUinformation ecuInfo);

  internal delegate void CommunicationECUlistDelegate(List<ECUinformation> ecuList);

  internal delegate void CommunicationInformationDelegate(string info);

  internal delegate void CommunicationNrOfAvailableECUsDelegate(int avialableECUs);

  internal delegate void CommunicationNrOfConnectedECUsDelegate(int connectedECUs);

  internal delegate void CommunicationProtocolDelegate(ComProtocolTyp protocol);

  internal delegate void CommunicationStateDelegate(CommunicationState stater);
}
