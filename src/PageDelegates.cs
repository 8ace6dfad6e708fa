/*
 * Declares the event and callback delegate types used by the pages. Most public ones follow the
 * sender-plus-argument pattern, taking either EventArgs, a file name string, or a specific
 * event-args type. The internal ones carry communication data such as text, ECU information,
 * counts, state or trace.
 */
using System;
using VDT.ApplicationFramework.CommunicationLayer;

namespace CallaRel.Pages {
  /// <summary>
  /// BrakingTestStateChanged, DigitalIOStateChanged and both transmission-monitor delegates share
  /// this signature, yet each one is a distinct type, and handlers cannot be assigned between them.
  /// </summary>
  public delegate void BrakingTestStateChanged(object sender, DigitalIO_StateChangedEvent e);

  public delegate void ClickRelayTest(object sender, RelayClick_EventArgs e);

  /// <summary>
  /// These match declarations in the CallaRel namespace, but they are separate types and cannot be
  /// assigned to one another.
  /// </summary>
  internal delegate void CommunicationECUinformationDelegate(ECUinformation ecuInfo);

  internal delegate void CommunicationInformationDelegate(string info);

  internal delegate void CommunicationNrOfConnectedECUsDelegate(int connectedECUs);

  internal delegate void CommunicationStateDelegate(CommunicationState stater);

  internal delegate void CommunicationTraceDelegate(CommunicationTrace trace);

  public delegate void DigitalIOStateChanged(object sender, DigitalIO_StateChangedEvent e);

  /// <summary>
  /// The file-name delegates pass the name as a plain string. Nothing here checks whether it is
  /// null or empty.
  /// </summary>
  public delegate void ECUFileDropEvent(object sender, string Filename);

  public delegate void ECUFileToDifferenz(object sender, string Filename);

  public delegate void ECUFileToFleet(object sender, string Filename);

  public delegate void ECUFileTreeViewItem_StartSortEvent(object sender, EventArgs e);

  public delegate void EventSimulatedEventHandler(object sender, SimulationResultEventArgs e);

  public delegate void FineAktorTestEvent(object sender, EventArgs e);

  /// <summary>
  /// MyDelegate and MyInfoDelegate have the same string signature, and MyStateDelegate matches
  /// CommunicationStateDelegate. They are still separate types.
  /// </summary>
  internal delegate void MyDelegate(string strOut);

  internal delegate void MyInfoDelegate(string strOut);

  internal delegate void MyStateDelegate(CommunicationState stater);

  /// <summary>
  /// This open request pairs with the close request that follows it. Both carry only plain
  /// EventArgs.
  /// </summary>
  public delegate void RequestEventListItemComboBoxClose(object sender, EventArgs e);

  public delegate void RequestEventListItemComboBoxOpen(object sender, EventArgs e);

  public delegate void TransmissionMonitorKWPStateChanged(object sender, DigitalIO_StateChangedEvent e);

  public delegate void TransmissionMonitorUDSStateChanged(object sender, DigitalIO_StateChangedEvent e);

  public delegate void VDTReportFloatingViewerSelectionChanged(object sender, EventArgs e);
}
