/*
 * Polls a diagnostic ECU over KWP2000 or UDS on a background worker, reads its event memory, and
 * sends queued requests that simulate an event, send a direct lamp message, clear the event memory
 * or reset the ECU. Results go back to the owning WarningTestLampManager through BackgroundWorker
 * progress reports. The manager builds the nested WarningStateDataPollMachine in its constructor,
 * subscribes to its three events, and republishes them as bindable properties plus its own
 * simulation-result event. Callers queue work with RequestSimulatedEventAsynch, which returns an
 * ID that comes back as SimulationID in the later result, and end the worker with
 * StopInternalMachine. Separately, GetEventSelectionList turns event table rows and INI
 * descriptions into a tree of fault locations for selection.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using Microsoft.Win32;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Converter;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.EventTabFile;
using VDT.DiagnosticLayer.EventINIFile;
using VDT.DiagnosticLayer.Defines;

namespace CallaRel.Pages
{
    /// <summary>
    /// Class to manage Event Memory.
    /// </summary>
    public class WarningTestLampManager : INotifyPropertyChanged
    {
        #region delegates / events

        /// <summary>
        /// These delegates are declared on the outer class so that the nested poller's events and
        /// the manager's handlers share the same signatures.
        /// </summary>
        public delegate void EventMemoryChangedEventHandler(object sender, EventMemoryAventArgs e);
        public delegate void EventSimulatedEventHandler(object sender, SimulationResultEventArgs e);
        public delegate void FeatureAvailibilityChangedEventHandler(object sender, FeatureAvailableEventArgs e);

        /// <summary>
        /// Raised once for each request the worker processes, carrying the request's ID and success
        /// flag. Subscribers receive this manager as sender, not the poller.
        /// </summary>
        public event EventSimulatedEventHandler event_SimulatedHandler;

        #endregion

        #region attributes


        /// <summary>
        /// Resolves event codes to descriptions for the selection tree. The poller keeps a separate
        /// instance of its own for the same purpose.
        /// </summary>
        private EventINIManager eventINImanager;
        /// <summary>
        /// Supplies the event table rows that GetEventSelectionList expands into selection entries.
        /// </summary>
        private EventTabManager objEventTabManager;

        /// <summary>
        /// Type description given to the synthetic reset entry that heads every fault-location node
        /// in the selection tree.
        /// </summary>
        private string strResetEventDescription = "Set Fehlerort inactive!";

        /// <summary>
        /// Background poller created once in the constructor. Its worker starts as soon as it is
        /// constructed and runs until StopInternalMachine signals it.
        /// </summary>
        private WarningStateDataPollMachine objInternalDataPoller;
        private FeatureAvailable objFeatureAvailableInECU;
        /// <summary>
        /// Last event memory delivered by the poller. The whole list is replaced on each update and
        /// set to null when the poller reports invalid data, so readers must handle null.
        /// </summary>
        private List<SimulatedEventMemEntry> objEventMemoryInfo;
        /// <summary>
        /// True only while EventMemoryInfo holds data the poller marked valid.
        /// </summary>
        private bool bEventMemoryIsAvailable;

        #endregion

        #region methods

        /// <summary>
        /// Constructor
        /// </summary>
        public WarningTestLampManager()
        {
            // Both managers are created up front and used by every call to GetEventSelectionList.
            objEventTabManager = new EventTabManager();
            eventINImanager = new EventINIManager();
            // Availability stays Unknown until the poller sends its first availability report,
            // which only happens after a request has been processed.
            objFeatureAvailableInECU = FeatureAvailable.Unknown;

            // The list starts empty rather than null, so readers see no entries before the first
            // update.
            objEventMemoryInfo = new List<SimulatedEventMemEntry>();
            bEventMemoryIsAvailable = false;

            if (objInternalDataPoller == null)
            {
                // Constructing the poller starts its worker immediately. The worker stays idle,
                // neither talking to the ECU nor reporting anything, until the first request is
                // queued, so the handlers attached below miss no report.
                objInternalDataPoller = new WarningStateDataPollMachine();
            }

            //Setup event trigger for data receiving:
            objInternalDataPoller.event_FeatureAvailibilityChanged += new FeatureAvailibilityChangedEventHandler(objInternalDataPoller_event_FeatureAvailibilityChanged);
            // Event memory updates arrive here only when a reader in the poller decides the data
            // is worth sending. The KWP reader skips unchanged summaries, while the UDS reader
            // reports on every pass.
            objInternalDataPoller.event_EventMemoryChanged += new EventMemoryChangedEventHandler(objInternalDataPoller_event_EventMemoryChanged);
            // Simulation results are passed on unchanged through OnEventSimulated, so the request
            // ID returned by RequestSimulatedEventAsynch reaches subscribers intact.
            objInternalDataPoller.event_SimulatedHandler += new EventSimulatedEventHandler(objInternalDataPoller_event_SimulatedHandler);
        }

        /// <summary>
        /// Set availibily of Warning-Test-Lamp feautres
        /// </summary>
        /// <param name="sender">Trigger object</param>
        /// <param name="e">Event parameter</param>
        private void objInternalDataPoller_event_FeatureAvailibilityChanged(object sender, FeatureAvailableEventArgs e)
        {
            // The property setter raises PropertyChanged. If a subscriber throws, the error is
            // logged and availability falls back to Unknown, which raises the notification a
            // second time.
            try
            {
                // Takes the availability chosen by the worker for the last processed request.
                FeatureAvailableInECU = e.FeatureAvailability;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                FeatureAvailableInECU = FeatureAvailable.Unknown;
            }
        }

        /// <summary>
        /// Set Event memory.
        /// </summary>
        /// <param name="sender">Trigger object</param>
        /// <param name="e">Event parameter</param>
        private void objInternalDataPoller_event_EventMemoryChanged(object sender, EventMemoryAventArgs e)
        {
            // A failing subscriber is logged, and the next update is still accepted.
            try
            {
                // A valid payload replaces the list and sets the flag. Anything else clears both,
                // so consumers see no entries after a read marked invalid.
                if (e.DataIsValid == true)
                {
                    // The list object is taken over by reference from the event argument, not
                    // copied.
                    EventMemoryInfo = e.EventMemoryInformation;
                    // The flag is set after the list, so a handler reacting to this notification
                    // already finds the new list in place.
                    EventMemoryIsAvailable = true;
                }
                else
                {
                    // Null, not an empty list, marks memory that could not be read.
                    EventMemoryInfo = null;
                    EventMemoryIsAvailable = false;
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        /// <summary>
        /// Event trigger for simulation worker task.
        /// </summary>
        /// <param name="sender">Simulation worker task.</param>
        /// <param name="e">Simulation event parameter.</param>
        private void objInternalDataPoller_event_SimulatedHandler(object sender, SimulationResultEventArgs e)
        {
            try
            {
                // Any exception is already caught inside OnEventSimulated, so this catch only
                // covers failures outside the event invocation.
                OnEventSimulated(e);
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        /// <summary>
        /// Simulation state changed trigger.
        /// </summary>
        /// <param name="Args">Simulation state events.</param>
        protected virtual void OnEventSimulated(SimulationResultEventArgs Args)
        {
            try
            {
                // The null check avoids invoking an event with no subscribers. Exceptions thrown
                // by subscribers are logged and not passed back to the poller.
                if (event_SimulatedHandler != null)
                {
                    event_SimulatedHandler(this, Args);
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        /// <summary>
        /// Get list of DTCs for Warning-Test-ECU.
        /// </summary>
        /// <returns>List of DTCs for selection</returns>
        public List<EventLocationTreeViewItem> GetEventSelectionList()
        {
            // Returns an empty list, never null, when the table is missing, flagged not OK or
            // empty, or when any step throws.
            try
            {
                // First pass: collect one selection entry per table row whose description lookup
                // succeeds.
                List<SelectionEventInformation> objList = new List<SelectionEventInformation>();
                // Rows come from the DIWA table; the overload that takes a software version
                // chooses its table differently.
                EventTabData objTabData = objEventTabManager.GetDIWAEventTabData();

                // All four checks must hold before rows are read; a failed check yields an empty
                // list without a log entry.
                if ((objTabData != null) && (objTabData.DataIsOK == true) &&
                    (objTabData.EventTabDataList != null) && (objTabData.EventTabDataList.Count > 0))
                {
                    foreach (EventTabEntrie itemEvent in objTabData.EventTabDataList)
                    {
                        SelectionEventInformation newEntry = new SelectionEventInformation();
                        // Every lookup uses the fixed VCU hardware and PREEVO project, whatever
                        // ECU is connected. Rows whose lookup is not valid are dropped silently.
                        EventINIDesciprtionData eventINI = eventINImanager.GetEventINIData(itemEvent.EventCode,
                                                                                    ECUHardwareTyp.VCU,
                                                                                    ProjectTyp.PREEVO);
                        if (eventINI.DataIsValid == true)
                        {
                            // Fault code, location and type come from the INI description. The
                            // priority, SPN and FMI values are copied unchanged from the table
                            // row.
                            newEntry.FaultCode = eventINI.FaultCodeHex;
                            newEntry.FaultLocation = eventINI.LocationCode;
                            newEntry.FaultTyp = eventINI.TypeCode;
                            newEntry.FaultLocationDescription = eventINI.FaultLocation;
                            newEntry.FaultTypDescription = eventINI.FaultType;
                            // The general priority is taken from the Zenririx column.
                            newEntry.Priority = itemEvent.PriorityZenririx;

                            //Warning Test Lamp 
                            newEntry.PrioritySollaRex = itemEvent.PrioritySollaRex;
                            newEntry.PriorityMAN = itemEvent.PriorityMAN;
                            newEntry.PriorityZenririx = itemEvent.PriorityZenririx;
                            newEntry.PriorityTorronix = itemEvent.PriorityTorronix;
                            newEntry.SPNSollaRex = itemEvent.SPNSollaRex;
                            newEntry.SPNMAN = itemEvent.SPNMAN;
                            newEntry.SPNZenririx = itemEvent.SPNZenririx;
                            newEntry.SPNTorronix = itemEvent.SPNTorronix;
                            newEntry.FMISollaRex = itemEvent.FMISollaRex;
                            newEntry.FMIMAN = itemEvent.FMIMAN;
                            newEntry.FMIZenririx = itemEvent.FMIZenririx;
                            newEntry.FMITorronix = itemEvent.FMITorronix;

                            // Only rows with a valid description reach the tree, so an unknown
                            // event code never appears in the selection.
                            objList.Add(newEntry);
                        }
                    }
                    // Second pass: group the collected entries by FaultLocation, keeping locations
                    // in the order they first appear in the table.
                    List<EventLocationTreeViewItem> ResultList = new List<EventLocationTreeViewItem>();
                    foreach (SelectionEventInformation eventInfo in objList)
                    {
                        // Each entry becomes a leaf, whether it opens a new location or joins an
                        // existing one.
                        EventTreeViewItem newEvent = new EventTreeViewItem(eventInfo);

                        // Each entry scans the locations built so far. When a location already
                        // exists, its node is found again and the event is appended after the
                        // existing children.
                        if (ResultList.Any(x => x.FaultLocation == eventInfo.FaultLocation))
                        {
                            ResultList.Find(x => x.FaultLocation == eventInfo.FaultLocation).Items.Add(newEvent);
                        }
                        else
                        {
                            // A new location node gets two children in this order: the synthetic
                            // reset entry first, then the event that opened the node.
                            EventLocationTreeViewItem newLocation = new EventLocationTreeViewItem(eventInfo.FaultLocation,
                                                                                                  eventInfo.FaultLocationDescription);

                            // The reset entry keeps the location, uses type 0, and replaces the
                            // last two characters of the fault code with 00. For example, A1B2C3
                            // becomes A1B200. A fault code shorter than two characters throws, and
                            // the whole call returns an empty list.
                            EventTreeViewItem newResetEvent = new EventTreeViewItem(new SelectionEventInformation()
                            {
                                FaultLocation = eventInfo.FaultLocation,
                                FaultLocationDescription = eventInfo.FaultLocationDescription,
                                FaultTyp = 0,
                                FaultTypDescription = strResetEventDescription,
                                FaultCode = eventInfo.FaultCode.Substring(0, eventInfo.FaultCode.Length - 2) + "00",
                            });
                            newLocation.Items.Add(newResetEvent);
                            newLocation.Items.Add(newEvent);
                            ResultList.Add(newLocation);
                        }
                    }
                    // Nodes are returned in the order they were opened, each with its reset entry
                    // first.
                    return ResultList;
                }
                else
                {
                    return new List<EventLocationTreeViewItem>();
                }
            }
            catch (Exception ex)
            {
                // Any exception discards the partly built tree. The caller gets an empty list and
                // the cause goes to the log.
                new Logger().Log(ex);
                return new List<EventLocationTreeViewItem>();
            }
        }

        /// <summary>
        /// Get list of DTCs for Warning-Test-ECU.
        /// </summary>
        /// <returns>List of DTCs for selection</returns>
        public List<EventLocationTreeViewItem> GetEventSelectionList(string SoftwareVersion)
        {
            // Builds the same tree as the parameterless overload; only the table source differs,
            // chosen by SoftwareVersion. Changes to the tree-building steps need to be made in
            // both overloads.
            try
            {
                List<SelectionEventInformation> objList = new List<SelectionEventInformation>();
                // How GetEventTabData treats an unknown or null version is decided by the table
                // manager. Any result that fails the checks below yields an empty list.
                EventTabData objTabData = objEventTabManager.GetEventTabData(SoftwareVersion);

                if ((objTabData != null) && (objTabData.DataIsOK == true) &&
                    (objTabData.EventTabDataList != null) && (objTabData.EventTabDataList.Count > 0))
                {
                    foreach (EventTabEntrie itemEvent in objTabData.EventTabDataList)
                    {
                        SelectionEventInformation newEntry = new SelectionEventInformation();
                        // As in the other overload, the lookup is pinned to VCU and PREEVO, and
                        // invalid lookups drop the row.
                        EventINIDesciprtionData eventINI = eventINImanager.GetEventINIData(itemEvent.EventCode,
                                                                                    ECUHardwareTyp.VCU,
                                                                                    ProjectTyp.PREEVO);
                        if (eventINI.DataIsValid == true)
                        {
                            newEntry.FaultCode = eventINI.FaultCodeHex;
                            newEntry.FaultLocation = eventINI.LocationCode;
                            newEntry.FaultTyp = eventINI.TypeCode;
                            newEntry.FaultLocationDescription = eventINI.FaultLocation;
                            newEntry.FaultTypDescription = eventINI.FaultType;
                            // The general priority uses the same column as in the other overload.
                            newEntry.Priority = itemEvent.PriorityZenririx;

                            //Warning Test Lamp 
                            newEntry.PrioritySollaRex = itemEvent.PrioritySollaRex;
                            newEntry.PriorityMAN = itemEvent.PriorityMAN;
                            newEntry.PriorityZenririx = itemEvent.PriorityZenririx;
                            newEntry.PriorityTorronix = itemEvent.PriorityTorronix;
                            newEntry.SPNSollaRex = itemEvent.SPNSollaRex;
                            newEntry.SPNMAN = itemEvent.SPNMAN;
                            newEntry.SPNZenririx = itemEvent.SPNZenririx;
                            newEntry.SPNTorronix = itemEvent.SPNTorronix;
                            newEntry.FMISollaRex = itemEvent.FMISollaRex;
                            newEntry.FMIMAN = itemEvent.FMIMAN;
                            newEntry.FMIZenririx = itemEvent.FMIZenririx;
                            newEntry.FMITorronix = itemEvent.FMITorronix;

                            // Only rows with a valid description are kept.
                            objList.Add(newEntry);
                        }
                    }
                    List<EventLocationTreeViewItem> ResultList = new List<EventLocationTreeViewItem>();
                    foreach (SelectionEventInformation eventInfo in objList)
                    {
                        EventTreeViewItem newEvent = new EventTreeViewItem(eventInfo);

                        // Same grouping as the other overload: an existing location receives the
                        // event after its current children.
                        if (ResultList.Any(x => x.FaultLocation == eventInfo.FaultLocation))
                        {
                            ResultList.Find(x => x.FaultLocation == eventInfo.FaultLocation).Items.Add(newEvent);
                        }
                        else
                        {
                            EventLocationTreeViewItem newLocation = new EventLocationTreeViewItem(eventInfo.FaultLocation,
                                                                                                  eventInfo.FaultLocationDescription);

                            // The reset entry is built exactly as in the other overload: type 0,
                            // with the fault code's last two characters replaced by 00.
                            EventTreeViewItem newResetEvent = new EventTreeViewItem(new SelectionEventInformation()
                            {
                                FaultLocation = eventInfo.FaultLocation,
                                FaultLocationDescription = eventInfo.FaultLocationDescription,
                                FaultTyp = 0,
                                FaultTypDescription = strResetEventDescription,
                                FaultCode = eventInfo.FaultCode.Substring(0, eventInfo.FaultCode.Length - 2) + "00",
                            });
                            newLocation.Items.Add(newResetEvent);
                            newLocation.Items.Add(newEvent);
                            ResultList.Add(newLocation);
                        }
                    }
                    return ResultList;
                }
                else
                {
                    return new List<EventLocationTreeViewItem>();
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                // On any exception the partial tree is dropped and an empty list is returned.
                return new List<EventLocationTreeViewItem>();
            }
        }

        /// <summary>
        /// Thread safe stopping of internal data poller thread.
        /// </summary>
        public void StopInternalMachine()
        {
            // Only signals the poller and returns at once. The worker sends its closing lamp
            // requests and leaves its loop at the start of its next pass, after its current work
            // and pause finish.
            objInternalDataPoller.StopMachine();
        }

        /// <summary>
        /// Queues a request for the worker and returns its ID, or -1 if queuing failed. The request
        /// object gets its RequestID written as a side effect. The matching result arrives later
        /// through event_SimulatedHandler with the same SimulationID.
        /// </summary>
        public int RequestSimulatedEventAsynch(RequestEventInformation newSimulatedEntry)
        {
            return objInternalDataPoller.RequestSimulatedEvent(newSimulatedEntry);
        }

        #endregion

        #region new

        /// <summary>
        /// Get / Set Feature Availibility
        /// </summary>
        public FeatureAvailable FeatureAvailableInECU
        {
            get
            {
                return objFeatureAvailableInECU;
            }

            // The setter notifies even when the value does not change.
            set
            {
                objFeatureAvailableInECU = value;
                SendPropertyChanged("FeatureAvailableInECU");
            }
        }

        /// <summary>
        /// Get / Set Event Memory Information
        /// </summary>
        public List<SimulatedEventMemEntry> EventMemoryInfo
        {
            get
            {
                return objEventMemoryInfo;
            }

            // Assigning null is allowed and still raises the notification; the event memory
            // handler does this for invalid data.
            set
            {
                objEventMemoryInfo = value;
                SendPropertyChanged("EventMemoryInfo");
            }
        }

        /// <summary>
        /// Get / Set isEventMemoryAvailable
        /// </summary>
        public bool EventMemoryIsAvailable
        {
            get
            {
                return bEventMemoryIsAvailable;
            }

            // Notifies on every assignment, including repeated values.
            set
            {
                bEventMemoryIsAvailable = value;
                SendPropertyChanged("EventMemoryIsAvailable");
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Proberty changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify, that a property was changed.
        /// </summary>
        /// <param name="info">Property name</param>
        private void NotifyPropertyChanged(String info)
        {
            // Raises PropertyChanged only when someone has subscribed. Handlers run on the thread
            // that set the property, which for poller updates is the thread where BackgroundWorker
            // delivers progress.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Notify about changed property.
        /// </summary>
        /// <param name="value">Property name</param>
        private void SendPropertyChanged(String value)
        {
            // Single entry point used by every property setter in this class.
            NotifyPropertyChanged(value);
        }

        #endregion

        #region sub classes

        /// <summary>
        /// Worker-Thead to poll the event memory and send simulation requests via ECU communication.
        /// </summary>
        internal class WarningStateDataPollMachine
        {
            #region delegates / events

            //the event, which is fired when new data arrive
            public event FeatureAvailibilityChangedEventHandler event_FeatureAvailibilityChanged;
            /// <summary>
            /// Raised with parsed event memory whenever a reader returns SendEvent set.
            /// </summary>
            public event EventMemoryChangedEventHandler event_EventMemoryChanged;

            /// <summary>
            /// Raised once per processed request, after the availability report for that request.
            /// </summary>
            public event EventSimulatedEventHandler event_SimulatedHandler;

            #endregion

            #region attributes

            /// <summary>
            /// Created lazily inside the worker loop, so it exists only once the worker has run at
            /// least one pass.
            /// </summary>
            private EventINIManager eventINImanager;

            /// <summary>
            /// Runs EndlessWorker_DoWork. Progress reports carry the Step codes below in place of
            /// percentages.
            /// </summary>
            private BackgroundWorker EndlessWorker = null;
            /// <summary>
            /// Set by StopMachine from any thread, and checked once at the start of every loop
            /// pass.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(initialState: false);

            /// <summary>
            /// Cleared only by the worker itself while handling a stop request; the loop ends after
            /// that pass.
            /// </summary>
            private Boolean EndlessRun = true;

            /// <summary>
            /// Pause after every active or idle pass, and after any exception caught inside the
            /// loop.
            /// </summary>
            private int MeasurementFrameRate = 700; //in milliseconds

            /// <summary>
            /// Incremented under the request list lock, so the first request gets ID 1.
            /// </summary>
            private int SimulationIDCounter = 0;
            /// <summary>
            /// Pending requests shared between callers and the worker. Adding, snapshotting and
            /// clearing all hold a lock on the list itself.
            /// </summary>
            private volatile List<RequestEventInformation> objSimulatedEventMemoryRequestList = null;


            /// <summary>
            /// Progress codes that tell EndlessWorker_ProgressChanged how to cast UserState; each
            /// code must be paired with its payload type when reporting.
            /// </summary>
            public int StepFeatureAvailibility = 1;
            public int StepEventMemoryInfo = 2;
            public int StepEventSimulated = 3;

            /// <summary>
            /// Hardware and project last reported by the connection. Both readers set them, but
            /// only the KWP entry lookups in CheckEventEntry use them.
            /// </summary>
            private ECUHardwareTyp objActualHardware;
            private ProjectTyp objActualProjekt;

            /// <summary>
            /// Raw KWP summary reply from the previous read. An identical reply skips the per-entry
            /// requests and suppresses the update.
            /// </summary>
            private string LastKWPEventMemoryResult = "";

            #endregion

            #region methods

            /// <summary>
            /// simple constructor
            /// </summary>
            public WarningStateDataPollMachine()
            {
                // The list must exist before the worker starts, because the loop reads its Count
                // on the very first pass.
                objSimulatedEventMemoryRequestList = new List<RequestEventInformation>();

                if (EndlessWorker == null)
                {
                    EndlessRun = true;
                    EndlessWorker = new BackgroundWorker();
                    // Cancellation is enabled on the worker, but the loop itself only watches
                    // StopMachineRequested.
                    EndlessWorker.WorkerSupportsCancellation = true;
                    // Progress reporting is required: every result leaves the worker through
                    // ReportProgress.
                    EndlessWorker.WorkerReportsProgress = true;

                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                }

                // The worker runs from the moment the poller is constructed. BackgroundWorker
                // delivers ProgressChanged through the synchronization context current at this
                // call, if one exists.
                EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// progrees change event.
            /// </summary>
            /// <param name="sender">worker object.</param>
            /// <param name="e">event argument (percentage)</param>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // Dispatches on the step code. A payload of the wrong type throws
                    // InvalidCastException, which is logged, and that report is dropped.
                    if (e.ProgressPercentage == StepFeatureAvailibility)
                    {
                        // Availability arrives as a boxed FeatureAvailable value and is wrapped in
                        // new event args here.
                        OnFeatureAvailibilityChanged(new FeatureAvailableEventArgs((FeatureAvailable)e.UserState));
                    }

                    if (e.ProgressPercentage == StepEventMemoryInfo)
                    {
                        // The reader's args object is passed on as is, including its list.
                        OnEventMemoryChanged((EventMemoryAventArgs)e.UserState);
                    }

                    if (e.ProgressPercentage == StepEventSimulated)
                    {
                        OnEventSimulated((SimulationResultEventArgs)e.UserState);
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }

            /// <summary>
            /// main worker thread to communicate with ecu
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                Communication objCommunication = null;

                #region init communication in the thread !!!

                // The connection is created inside the worker and used only by it; every request
                // below goes through this one instance.
                objCommunication = new Communication();

                #endregion

                // Needed for DataPoll and ReportProgress, which both take the worker.
                BackgroundWorker worker = sender as BackgroundWorker;

                // Polling is off until the first request arrives. Once set it stays on, except
                // when the protocol cannot be identified.
                bool bCheckEventMemoryDataAvailable = false;

                do
                {
                    // The try wraps a whole pass, so one failing request or parse does not end the
                    // loop.
                    try
                    {
                    if (eventINImanager == null)
                    {
                        // Both readers and CheckEventEntry depend on this instance.
                        eventINImanager = new EventINIManager();
                    }

                    // A stop request skips all polling. It sends two closing requests for the
                    // current protocol, ignores their replies, and ends the loop without the usual
                    // pause.
                    if (StopMachineRequested.IsSet == true)
                    {
                        EndlessRun = false;

                        // The protocol is queried before each group of closing requests; with an
                        // unknown protocol nothing is sent.
                        if (objCommunication.GetProtocolInfo() == ComProtocolTyp.KWP2000)
                        {
                            objCommunication.DataPoll(worker, "32 FE"); // Kommunikationsstatus
                            objCommunication.DataPoll(worker, "30 FE 04"); //Set back all Lamps
                        }
                        else if (objCommunication.GetProtocolInfo() == ComProtocolTyp.UDS)
                        {
                            // UDS closing requests; their replies are not checked.
                            objCommunication.DataPoll(worker, "31 02");
                            objCommunication.DataPoll(worker, "2F F0 01"); //Control data for warning testlamps
                        }
                    }
                    else
                    {
                        // The pass talks to the ECU only when polling is on or a request waits.
                        // Count is read without the lock, so a request added just after this check
                        // waits for the next pass.
                        if ((bCheckEventMemoryDataAvailable == true) || (objSimulatedEventMemoryRequestList.Count > 0))
                        {
                            bCheckEventMemoryDataAvailable = true;

                            // The connection is started on every active pass, before the protocol
                            // is queried.
                            objCommunication.StartCommunication();


                            if (objCommunication.GetProtocolInfo() == ComProtocolTyp.KWP2000)
                            {
                                #region request event memory data!
                                // KWP pass: event memory is read first and requests are processed
                                // afterwards, so each pass reports memory before request results.
                                EventMemoryAventArgs EventArg = GetKWPEventMemory(objCommunication, worker);
                                // The reader clears SendEvent when the summary reply matches the
                                // previous one, so unchanged memory produces no update.
                                if (EventArg.SendEvent == true)
                                {
                                    worker.ReportProgress(StepEventMemoryInfo, EventArg);
                                }
                                #endregion

                                #region set test lamps ON / OFF
                                // The snapshot taken below, not this count, decides which requests
                                // this pass handles.
                                if (objSimulatedEventMemoryRequestList.Count > 0)
                                {
                                    RequestEventInformation[] objAktRequestList;
                                    // Copy and clear under the lock so callers can keep queuing
                                    // while requests are sent; anything added during this pass
                                    // waits for the next one.
                                    lock (objSimulatedEventMemoryRequestList)
                                    {
                                        objAktRequestList = objSimulatedEventMemoryRequestList.ToArray();
                                        objSimulatedEventMemoryRequestList.Clear();
                                    }
                                    // Requests are handled in queue order. Each one whose
                                    // TestVariant matches a branch produces one availability
                                    // report and then one result; any other variant is dropped
                                    // without a result.
                                    for (int i = 0; i < objAktRequestList.Length; i++)
                                    {
                                        if (objAktRequestList[i].TestVariant == TestVariants.EventMemorySimulation)
                                        {
                                            SimulationResultEventArgs objEventArgument = new SimulationResultEventArgs();
                                            // The ID ties this result to the value
                                            // RequestSimulatedEvent returned.
                                            objEventArgument.SimulationID = objAktRequestList[i].RequestID;
                                            String objRequestString = "";
                                            try
                                            {
                                                // Needs a fault code of at least six hex characters.
                                                // For example, A1B2C3 gives 31 FE A1 B2 C3. A
                                                // shorter code throws, is logged, and the request
                                                // fails with availability Unknown.
                                                objRequestString = "31 FE " + objAktRequestList[i].FaultCode.Substring(0, 2) + " " +
                                                                              objAktRequestList[i].FaultCode.Substring(2, 2) + " " +
                                                                              objAktRequestList[i].FaultCode.Substring(4, 2);
                                            }
                                            catch (Exception ex)
                                            {
                                                new Logger().Log(ex);
                                                objRequestString = "";
                                            }
                                            // An empty string means building the request failed,
                                            // and nothing is sent.
                                            if (objRequestString != "")
                                            {
                                                CommunicationResult objCommResult = objCommunication.DataPoll(worker, objRequestString);
                                                // ResultState 0 and -100 both count as a completed
                                                // exchange; any other state makes the outcome
                                                // Unknown.
                                                if ((objCommResult.ResultState == 0) || (objCommResult.ResultState == -100))
                                                {
                                                    // The exact reply 71 FE means success with the
                                                    // feature available. The listed 7F reply fails the
                                                    // request but still keeps availability Available.
                                                    // Any other reply marks the feature NotAvailable.
                                                    if (objCommResult.Result.Trim() == "71 FE")
                                                    {
                                                        objEventArgument.SimulationSuccess = true;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                    }
                                                    else if (objCommResult.Result.Trim() == "7F 31 31")
                                                    {
                                                        objEventArgument.SimulationSuccess = false;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                    }
                                                    else
                                                    {
                                                        objEventArgument.SimulationSuccess = false;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.NotAvailable);
                                                    }
                                                }
                                                else
                                                {
                                                    objEventArgument.SimulationSuccess = false;
                                                    worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                                }
                                            }
                                            else
                                            {
                                                objEventArgument.SimulationSuccess = false;
                                                worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                            }
                                            // Reported for every outcome, always after the
                                            // availability report for the same request.
                                            worker.ReportProgress(StepEventSimulated, (object)objEventArgument);
                                        }
                                        else if (objAktRequestList[i].TestVariant == TestVariants.DirectCanMessage)
                                        {
                                            SimulationResultEventArgs objEventArgument = new SimulationResultEventArgs();
                                            objEventArgument.SimulationID = objAktRequestList[i].RequestID;
                                            String objRequestString = "";
                                            try
                                            {
                                                string objSourceAdr = "";
                                                // The source address byte is 10 only for sAdr10h;
                                                // every other value sends 03.
                                                if (objAktRequestList[i].DM1SourceAdr == DM1SourceAddresses.sAdr10h)
                                                {
                                                    objSourceAdr = "10";
                                                }
                                                else
                                                {
                                                    objSourceAdr = "03";
                                                }
                                                // The lamp byte comes from
                                                // GetDiagnosticLampStateBitArray and is formatted as
                                                // two uppercase hex digits.
                                                int izx = Converter.BitArrayToInt(GetDiagnosticLampStateBitArray(objAktRequestList[i].DiagnosticLampState));
                                                string objLampInfo = izx.ToString("X2");
                                                // RequestCounter is written as two hex digits, so 10
                                                // gives 0A. Values above 255 produce more digits and
                                                // lengthen the message.
                                                string objCounter = objAktRequestList[i].RequestCounter.ToString("X2");
                                                // Layout: 30 FE 07, source address, lamp byte, FF,
                                                // three fault code bytes, counter. For example,
                                                // source 10, counter 1 and code A1B2C3 give 30 FE 07
                                                // 10, the lamp byte, FF A1 B2 C3 01.
                                                objRequestString = "30 FE 07 " + objSourceAdr + " " + objLampInfo + " FF " +
                                                                       objAktRequestList[i].FaultCode.Substring(0, 2) + " " +
                                                                       objAktRequestList[i].FaultCode.Substring(2, 2) + " " +
                                                                       objAktRequestList[i].FaultCode.Substring(4, 2) + " " + objCounter;
                                            }
                                            catch (Exception ex)
                                            {
                                                new Logger().Log(ex);
                                                objRequestString = "";
                                            }
                                            // A short fault code or other build error leaves the
                                            // string empty, so the request is reported as failed
                                            // with availability Unknown.
                                            if (objRequestString != "")
                                            {
                                                CommunicationResult objCommResult = objCommunication.DataPoll(worker, objRequestString);
                                                if ((objCommResult.ResultState == 0) || (objCommResult.ResultState == -100))
                                                {
                                                    // Success only needs the reply to start with 70 FE,
                                                    // so trailing bytes are ignored. The exact 7F reply
                                                    // still keeps availability Available.
                                                    if (objCommResult.Result.Trim().IndexOf("70 FE") == 0)
                                                    {
                                                        objEventArgument.SimulationSuccess = true;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                    }
                                                    else if (objCommResult.Result.Trim() == "7F 30 31")
                                                    {
                                                        objEventArgument.SimulationSuccess = false;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                    }
                                                    else
                                                    {
                                                        objEventArgument.SimulationSuccess = false;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.NotAvailable);
                                                    }
                                                }
                                                else
                                                {
                                                    objEventArgument.SimulationSuccess = false;
                                                    worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                                }
                                            }
                                            else
                                            {
                                                objEventArgument.SimulationSuccess = false;
                                                worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                            }
                                            worker.ReportProgress(StepEventSimulated, (object)objEventArgument);
                                        }
                                        else if (objAktRequestList[i].TestVariant == TestVariants.DeleteEventMemory)
                                        {
                                            SimulationResultEventArgs objEventArgument = new SimulationResultEventArgs();
                                            objEventArgument.SimulationID = objAktRequestList[i].RequestID;
                                            String objRequestString = "";
                                            // Fixed clear-memory request with no fault code, so
                                            // building it cannot fail.
                                            objRequestString = "14 FF FF";

                                            CommunicationResult objCommResult = objCommunication.DataPoll(worker, objRequestString);
                                            if ((objCommResult.ResultState == 0) || (objCommResult.ResultState == -100))
                                            {
                                                // Any completed exchange keeps availability
                                                // Available; only the exact expected reply counts as
                                                // success.
                                                if (objCommResult.Result.Trim() == "54 FF FF")
                                                {
                                                    objEventArgument.SimulationSuccess = true;
                                                    worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                }
                                                else
                                                {
                                                    objEventArgument.SimulationSuccess = false;
                                                    worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                }
                                            }
                                            else
                                            {
                                                objEventArgument.SimulationSuccess = false;
                                                worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                            }
                                            worker.ReportProgress(StepEventSimulated, (object)objEventArgument);
                                        }
                                        else if(objAktRequestList[i].TestVariant == TestVariants.ResetECU)
                                        {
                                            SimulationResultEventArgs objEventArgument = new SimulationResultEventArgs();
                                            objEventArgument.SimulationID = objAktRequestList[i].RequestID;

                                            // The outcome of ResetECU is not inspected; the
                                            // request is always reported as successful and
                                            // available.
                                            objCommunication.ResetECU();
                                            objEventArgument.SimulationSuccess = true;
                                            worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);

                                            worker.ReportProgress(StepEventSimulated, (object)objEventArgument);
                                        }
                                    }
                                }
                                #endregion
                            }
                            else if (objCommunication.GetProtocolInfo() == ComProtocolTyp.UDS)
                            {
                                #region request event memory data!

                                // The UDS reader sets SendEvent on every successful read, so
                                // memory is reported on each active pass even when unchanged.
                                EventMemoryAventArgs EventArg = GetUDSEventMemory(objCommunication, worker);
                                if (EventArg.SendEvent == true)
                                {
                                    worker.ReportProgress(StepEventMemoryInfo, EventArg);
                                }
                                #endregion

                                #region set test lamps ON / OFF
                                if (objSimulatedEventMemoryRequestList.Count > 0)
                                {
                                    RequestEventInformation[] objAktRequestList;
                                    // Same snapshot-and-clear under the lock as in the KWP branch.
                                    lock (objSimulatedEventMemoryRequestList)
                                    {
                                        objAktRequestList = objSimulatedEventMemoryRequestList.ToArray();
                                        objSimulatedEventMemoryRequestList.Clear();
                                    }
                                    // Requests are handled in queue order; an unmatched
                                    // TestVariant is dropped without a result.
                                    for (int i = 0; i < objAktRequestList.Length; i++)
                                    {
                                        if (objAktRequestList[i].TestVariant == TestVariants.EventMemorySimulation)
                                        {
                                            SimulationResultEventArgs objEventArgument = new SimulationResultEventArgs();
                                            objEventArgument.SimulationID = objAktRequestList[i].RequestID;
                                            String objRequestString = "";
                                            try
                                            {
                                                // UDS routine request: prefix 31 01 F0 10 plus three
                                                // fault code bytes, so A1B2C3 gives 31 01 F0 10 A1
                                                // B2 C3. A code shorter than six characters fails
                                                // the request as Unknown.
                                                objRequestString = "31 01 F0 10 " + objAktRequestList[i].FaultCode.Substring(0, 2) + " " +
                                                                                   objAktRequestList[i].FaultCode.Substring(2, 2) + " " +
                                                                                   objAktRequestList[i].FaultCode.Substring(4, 2);
                                            }
                                            catch (Exception ex)
                                            {
                                                new Logger().Log(ex);
                                                objRequestString = "";
                                            }
                                            if (objRequestString != "")
                                            {
                                                CommunicationResult objCommResult = objCommunication.DataPoll(worker, objRequestString);
                                                if ((objCommResult.ResultState == 0) || (objCommResult.ResultState == -100))
                                                {
                                                    // Only the exact reply 71 01 F0 10 counts as
                                                    // success. The listed 7F reply keeps availability
                                                    // Available, and any other reply marks it
                                                    // NotAvailable.
                                                    if (objCommResult.Result.Trim() == "71 01 F0 10")
                                                    {
                                                        objEventArgument.SimulationSuccess = true;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                    }
                                                    else if (objCommResult.Result.Trim() == "7F 31 31")
                                                    {
                                                        objEventArgument.SimulationSuccess = false;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                    }
                                                    else
                                                    {
                                                        objEventArgument.SimulationSuccess = false;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.NotAvailable);
                                                    }
                                                }
                                                else
                                                {
                                                    objEventArgument.SimulationSuccess = false;
                                                    worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                                }
                                            }
                                            else
                                            {
                                                objEventArgument.SimulationSuccess = false;
                                                worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                            }
                                            worker.ReportProgress(StepEventSimulated, (object)objEventArgument);
                                        }
                                        else if (objAktRequestList[i].TestVariant == TestVariants.DirectCanMessage)
                                        {
                                            SimulationResultEventArgs objEventArgument = new SimulationResultEventArgs();
                                            objEventArgument.SimulationID = objAktRequestList[i].RequestID;
                                            String objRequestString = "";
                                            try
                                            {
                                                string objSourceAdr = "";
                                                // As in the KWP branch, only sAdr10h sends 10;
                                                // everything else sends 03.
                                                if (objAktRequestList[i].DM1SourceAdr == DM1SourceAddresses.sAdr10h)
                                                {
                                                    objSourceAdr = "10";
                                                }
                                                else
                                                {
                                                    objSourceAdr = "03";
                                                }
                                                int ix = Converter.BitArrayToInt(GetDiagnosticLampStateBitArray(objAktRequestList[i].DiagnosticLampState));
                                                string objLampInfo = ix.ToString("X2");
                                                string objCounter = objAktRequestList[i].RequestCounter.ToString("X2");
                                                // After the prefix 2F F0 10 03, the byte layout
                                                // matches the KWP direct message: source address,
                                                // lamp byte, FF, three code bytes, counter.
                                                objRequestString = "2F F0 10 03 " + objSourceAdr + " " + objLampInfo + " FF " +
                                                                       objAktRequestList[i].FaultCode.Substring(0, 2) + " " +
                                                                       objAktRequestList[i].FaultCode.Substring(2, 2) + " " +
                                                                       objAktRequestList[i].FaultCode.Substring(4, 2) + " " + objCounter;
                                            }
                                            catch (Exception ex)
                                            {
                                                new Logger().Log(ex);
                                                objRequestString = "";
                                            }
                                            if (objRequestString != "")
                                            {
                                                CommunicationResult objCommResult = objCommunication.DataPoll(worker, objRequestString);
                                                if ((objCommResult.ResultState == 0) || (objCommResult.ResultState == -100))
                                                {
                                                    // Success needs the reply to begin with 6F F0 10 03;
                                                    // extra bytes after that are accepted.
                                                    if (objCommResult.Result.Trim().IndexOf("6F F0 10 03") == 0)
                                                    {
                                                        objEventArgument.SimulationSuccess = true;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                    }
                                                    else if (objCommResult.Result.Trim() == "7F 2F 31")
                                                    {
                                                        objEventArgument.SimulationSuccess = false;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                                    }
                                                    else
                                                    {
                                                        objEventArgument.SimulationSuccess = false;
                                                        worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.NotAvailable);
                                                    }
                                                }
                                                else
                                                {
                                                    objEventArgument.SimulationSuccess = false;
                                                    worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                                }
                                            }
                                            else
                                            {
                                                objEventArgument.SimulationSuccess = false;
                                                worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                            }
                                            worker.ReportProgress(StepEventSimulated, (object)objEventArgument);
                                        }
                                        else if (objAktRequestList[i].TestVariant == TestVariants.DeleteEventMemory)
                                        {
                                            SimulationResultEventArgs objEventArgument = new SimulationResultEventArgs();
                                            objEventArgument.SimulationID = objAktRequestList[i].RequestID;
                                            String objRequestString = "";
                                            // The UDS clear request has one more FF than the KWP
                                            // one.
                                            objRequestString = "14 FF FF FF";
                                            CommunicationResult objCommResult = objCommunication.DataPoll(worker, objRequestString);
                                            // The reply content is not compared here: any
                                            // completed exchange counts as success.
                                            if ((objCommResult.ResultState == 0) || (objCommResult.ResultState == -100))
                                            {
                                                objEventArgument.SimulationSuccess = true;
                                                worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);
                                            }
                                            else
                                            {
                                                objEventArgument.SimulationSuccess = false;
                                                worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);
                                            }
                                            worker.ReportProgress(StepEventSimulated, (object)objEventArgument);
                                        }
                                        else if (objAktRequestList[i].TestVariant == TestVariants.ResetECU)
                                        {
                                            SimulationResultEventArgs objEventArgument = new SimulationResultEventArgs();
                                            objEventArgument.SimulationID = objAktRequestList[i].RequestID;

                                            // As in the KWP branch, the reset is reported as
                                            // successful without checking any reply.
                                            objCommunication.ResetECU();
                                            objEventArgument.SimulationSuccess = true;
                                            worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Available);


                                            worker.ReportProgress(StepEventSimulated, (object)objEventArgument);
                                        }
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                // Protocol unknown
                                worker.ReportProgress(StepFeatureAvailibility, FeatureAvailable.Unknown);

                                // With no known protocol, every queued request is failed without
                                // being sent, and each result is followed by a 500 ms pause.
                                RequestEventInformation[] objAktRequestList;
                                lock (objSimulatedEventMemoryRequestList)
                                {
                                    objAktRequestList = objSimulatedEventMemoryRequestList.ToArray();
                                    objSimulatedEventMemoryRequestList.Clear();
                                }
                                for (int i = 0; i < objAktRequestList.Length; i++)
                                {
                                    SimulationResultEventArgs objEventArgument = new SimulationResultEventArgs();
                                    objEventArgument.SimulationID = objAktRequestList[i].RequestID;
                                    objEventArgument.SimulationSuccess = false;
                                    worker.ReportProgress(StepEventSimulated, (object)objEventArgument);
                                    Thread.Sleep(500);
                                }
                                // Polling turns off, so later passes stay idle until a new request
                                // is queued.
                                bCheckEventMemoryDataAvailable = false;
                            }
                        }

                        //now delay the thread
                        Thread.Sleep(MeasurementFrameRate);
                    }
                    }
                    catch (Exception ex)
                    {
                        // An exception in a pass is logged and followed by the normal pause. The
                        // loop then retries unless the exception came while handling a stop, in
                        // which case it ends.
                        new Logger().Log(ex);
                        Thread.Sleep(MeasurementFrameRate);
                    }
                } while (EndlessRun == true);
            }

            //Keyword Protocoll
            /// <summary>
            /// Get the Event-Memory data.
            /// </summary>
            /// <param name="objCommunication">Communication for data request</param>
            /// <param name="worker">Worker task</param>
            /// <returns>Event-Memory data</returns>
            private EventMemoryAventArgs GetKWPEventMemory(Communication objCommunication, BackgroundWorker worker)
            {
                try
                {
                    // The summary request is sent on every active KWP pass.
                    string result = "18 02 FF FF";// warning testlamp
                    CommunicationResult objResult = objCommunication.DataPoll(worker, result);
                    // Hardware and project are recorded here so CheckEventEntry can look up
                    // entries for the connected ECU.
                    objActualHardware = objCommunication.GetHardwareInfo();
                    objActualProjekt = objCommunication.GetProjectInfo();

                    // Only non-negative states are accepted here; -100, which is accepted
                    // elsewhere, leads to default args.
                    if (objResult.ResultState >= 0)
                    {
                        EventMemoryAventArgs objData = new EventMemoryAventArgs();
                        objData.DataIsValid = true;
                        // Null means the reply was not a valid summary. An empty list means a
                        // count of zero or above ten.
                        List<String> obglist = CheckDTSList(objResult.Result);
                        if (obglist == null)
                        {
                            objData.DataIsValid = false;
                        }
                        else
                        {
                            // The expected entry count is compared after the details are fetched.
                            objData.NrOfEvents = obglist.Count;

                            // The reply is stored before the entries are fetched. A summary that
                            // repeats after a failed fetch is therefore not fetched again until
                            // its text changes.
                            if (LastKWPEventMemoryResult != objResult.Result)
                            {

                                LastKWPEventMemoryResult = objResult.Result;
                                foreach (String var in obglist)
                                {
                                    // Entry details go through SendRequest rather than DataPoll,
                                    // one request per entry built by CheckDTSList.
                                    CommunicationResult CommRes = objCommunication.SendRequest(worker, var);
                                    SimulatedEventMemEntry checkEvent = CheckEventEntry(CommRes);
                                    if (checkEvent != null)
                                    {
                                        // Entries that fail to parse are left out, which makes the
                                        // count check below fail.
                                        objData.EventMemoryInformation.Add(checkEvent);
                                    }
                                }

                                // The result is valid only when every listed entry parsed; a
                                // single unreadable entry marks the whole memory invalid.
                                if (objData.EventMemoryInformation.Count == objData.NrOfEvents)
                                {
                                    objData.DataIsValid = true;
                                }
                                else
                                {
                                    objData.DataIsValid = false;
                                }
                            }
                            else
                            {
                                // An unchanged summary returns args marked not to be sent, so the
                                // manager keeps its last list.
                                objData.SendEvent = false;
                            }
                        }
                        return objData;
                    }
                    else
                    {
                        // A failed summary request or an exception yields default args; their
                        // DataIsValid and SendEvent values come from the args type.
                        return new EventMemoryAventArgs();
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                    return new EventMemoryAventArgs();
                }
            }

            //UDS Protocoll
            /// <summary>
            /// Get the Event-Memory data.
            /// </summary>
            /// <param name="objCommunication">Communication for data request</param>
            /// <param name="worker">Worker task</param>
            /// <returns>Event-Memory data</returns>
            private EventMemoryAventArgs GetUDSEventMemory(Communication objCommunication, BackgroundWorker worker)
            {
                try
                {
                    string result = "19 02 08";

                    // The hardware and project are recorded, but the lookups below use fixed
                    // values instead.
                    CommunicationResult objResult = objCommunication.DataPoll(worker, result);
                    objActualHardware = objCommunication.GetHardwareInfo();
                    objActualProjekt = objCommunication.GetProjectInfo();

                    if (objResult.ResultState >= 0)
                    {
                        EventMemoryAventArgs objData = new EventMemoryAventArgs();
                        objData.DataIsValid = true;
                        // SendEvent is set explicitly, so every successful UDS read is reported.
                        objData.SendEvent = true;
                        // The reply must start with 59; anything else gives default args.
                        if (objResult.Result.Substring(0, 2) == "59")
                        {
                            objResult.Result = objResult.Result.Trim();
                            // A trimmed reply of eight characters or fewer has no entry part and
                            // is marked invalid.
                            if (objResult.Result.Length > 8)
                            {
                                // Entry bytes start at character 9, after three header bytes
                                // written as XX XX XX followed by a space.
                                String[] objEventStringArr = objResult.Result.Substring(9, objResult.Result.Length - 9).Trim().Split(' ');
                                // Each entry is four bytes. If the byte count is not a multiple of
                                // four, no entries are added, yet the result keeps DataIsValid
                                // true.
                                if ((objEventStringArr.Length % 4) == 0)
                                {
                                    int objEventCounter = 1;
                                    for (int i = 0; i < objEventStringArr.Length; i = i + 4)
                                    {
                                        string Hex1 = objEventStringArr[i];
                                        string Hex2 = objEventStringArr[i + 1];
                                        string Hex3 = objEventStringArr[i + 2];
                                        string Hex4 = objEventStringArr[i + 3];

                                        // The first two bytes form a 16-bit value, and the third
                                        // is appended below as the low byte.
                                        int objEventDescription1 = (int)Converter.sHex2UINT32(Hex1 + Hex2, Endian.Big);
                                        int objEventDescription2 = (int)Converter.sHex2UINT32(Hex3, Endian.Big);
                                        // The fourth byte is the status. Its bits are copied into
                                        // an eight-bit array, and only index 0 is used.
                                        System.Collections.BitArray objEvState = Converter.IntToBitArray((int)Converter.sHex2UINT32(Hex4, Endian.Big));
                                        System.Collections.BitArray objEndState = new BitArray(8);

                                        objEndState.Set(0, objEvState[0]);
                                        objEndState.Set(1, objEvState[1]);
                                        objEndState.Set(2, objEvState[2]);
                                        objEndState.Set(3, objEvState[3]);
                                        objEndState.Set(4, objEvState[4]);
                                        objEndState.Set(5, objEvState[5]);
                                        objEndState.Set(6, objEvState[6]);
                                        objEndState.Set(7, objEvState[7]);

                                        // Example: A1 B2 C3 gives 41394 * 256 + 195 = 10597059,
                                        // which is 0xA1B2C3.
                                        int objEventDescription = objEventDescription1 * 256 + objEventDescription2;
                                        // The lookup uses the fixed VCU and PREEVO values, not the
                                        // hardware and project just read from the connection.
                                        EventINIDesciprtionData objEventDescriptionData = eventINImanager.GetEventINIData(objEventDescription, ECUHardwareTyp.VCU, ProjectTyp.PREEVO);
                                        SimulatedEventMemEntry objMemEntry = new SimulatedEventMemEntry();
                                        // The UDS reply carries no priority or occurrence count,
                                        // so both are set to -1.
                                        objMemEntry.Priority = -1;
                                        objMemEntry.OccurenceCounter = -1;
                                        objMemEntry.FaultCode = objEventDescriptionData.FaultCodeHex;
                                        objMemEntry.FaultLocation = objEventDescriptionData.LocationCode;
                                        objMemEntry.FaultLocationDescription = objEventDescriptionData.FaultLocation;
                                        objMemEntry.FaultTyp = objEventDescriptionData.TypeCode;
                                        objMemEntry.FaultTypDescription = objEventDescriptionData.FaultType;

                                        // Status bit index 0 set means active; clear means
                                        // passive.
                                        if (objEndState[0] == true)
                                        {
                                            objMemEntry.EventState = EventStates.active;
                                        }
                                        else
                                        {
                                            objMemEntry.EventState = EventStates.passive;
                                        }

                                        if (objMemEntry != null)
                                        {

                                            // Entries are added in reply order.
                                            objData.EventMemoryInformation.Add(objMemEntry);
                                        }
                                        objEventCounter++;
                                    }
                                    objData.DataIsValid = true;
                                }
                            }
                            else
                            {
                                objData.DataIsValid = false;
                            }
                        }
                        else
                        {
                            // A reply without the leading 59 returns default args instead of
                            // objData.
                            return new EventMemoryAventArgs();
                        }
                        return objData;
                    }
                    else
                    {
                        // Negative result states also yield default args.
                        return new EventMemoryAventArgs();
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                    return new EventMemoryAventArgs();
                }
            }

            //Check for valid DTD lits for keyword protocol
            /// <summary>
            /// Build the event requests from received data.
            /// </summary>
            /// <param name="result">Event-Descriptions</param>
            /// <returns>Requests for each entry</returns>
            private List<String> CheckDTSList(string result)
            {
                try
                {
                    // The reply must start with 58; otherwise null signals an invalid summary.
                    if (result.Substring(0, 2) == "58")
                    {
                        // Characters 3 and 4 hold the entry count, read as hex.
                        int nrOfEntries = Converter.strHex2Int32(result.Substring(3, 2), Endian.Big);
                        // Counts outside 1 to 10 return an empty list, which the caller treats as
                        // zero entries.
                        if (nrOfEntries > 0 && nrOfEntries <= 10)
                        {
                            List<string> backList = new List<string>();
                            for (int i = 0; i < nrOfEntries; i++)
                            {
                                // Each entry takes three bytes, or nine characters with
                                // separators, starting at character 6; its first two bytes become
                                // the detail request. For example, 58 02 12 34 60 56 78 20 gives
                                // 17 12 34 and 17 56 78.
                                int pos = i * 9;
                                string req = "17 " + result.Substring(6 + pos, 5).Trim();

                                backList.Add(req);
                            }
                            return backList;
                        }
                        else
                        {
                            return new List<string>();
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    // A reply too short for the declared count throws, which yields null.
                    new Logger().Log(ex);
                    return null;
                }
            }

            //Check for valid Events for keyword protocol
            /// <summary>
            /// Get Event-Description for received data.
            /// </summary>
            /// <param name="result">Received data</param>
            /// <returns>Event-Description</returns>
            private SimulatedEventMemEntry CheckEventEntry(CommunicationResult result)
            {
                try
                {
                    SimulatedEventMemEntry objData = new SimulatedEventMemEntry();
                    // Unlike the summary check, -100 is accepted here as well.
                    if (result.ResultState >= 0 || result.ResultState == -100)
                    {
                        // Only replies starting with 57 are parsed. Anything else returns null,
                        // which makes the caller's memory invalid.
                        if (result.Result.Substring(0, 2) == "57")
                        {
                            // Fields sit at fixed positions, three characters per byte, counting
                            // 57 as byte 0: status at byte 4, code from bytes 6 then 5 followed by
                            // byte 7, priority at byte 9, counter at byte 11. For example, byte 5
                            // B2, byte 6 A1 and byte 7 C3 give code 0xA1B2C3.
                            string num1 = result.Result.Substring(18, 2) + result.Result.Substring(15, 2);
                            string num2 = result.Result.Substring(21, 2);
                            string prio = result.Result.Substring(27, 2);
                            string counter = result.Result.Substring(33, 2);
                            string eventState = result.Result.Substring(12, 2);

                            int evSt1 = Converter.strHex2Int32(num1, Endian.Big);
                            int evSt2 = Converter.strHex2Int32(num2, Endian.Big);
                            int EDnr = evSt1 * 256 + evSt2;
                            int EDprio = Converter.strHex2Int32(prio, Endian.Big);
                            int EDcounter = Converter.strHex2Int32(counter, Endian.Big);
                            int EDState = Converter.strHex2Int32(eventState, Endian.Big);
                            // This lookup uses the hardware and project recorded by
                            // GetKWPEventMemory.
                            EventINIDesciprtionData objEventDescription = eventINImanager.GetEventINIData(EDnr, objActualHardware, objActualProjekt);

                            objData.Priority = EDprio;
                            objData.OccurenceCounter = EDcounter;
                            objData.FaultCode = objEventDescription.FaultCodeHex;
                            objData.FaultLocation = objEventDescription.LocationCode;
                            objData.FaultLocationDescription = objEventDescription.FaultLocation;
                            objData.FaultTyp = objEventDescription.TypeCode;
                            objData.FaultTypDescription = objEventDescription.FaultType;
                            // Status values below 96 (0x60) are passive, and 96 and above are
                            // active; for example, 5F is passive and 60 is active.
                            if (EDState < 96)
                            {
                                objData.EventState = EventStates.passive;
                            }
                            else
                            {
                                objData.EventState = EventStates.active;
                            }
                        }
                        else
                        {
                            objData = null;
                        }
                        return objData;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    // A reply shorter than 35 characters throws here and yields null.
                    new Logger().Log(ex);
                    return null;
                }
            }

            //Build bit array for display states
            /// <summary>
            /// Create bit array to control displays.
            /// </summary>
            /// <param name="val">Display-States</param>
            /// <returns>Control bits for displays</returns>
            private System.Collections.BitArray GetDiagnosticLampStateBitArray(DiagnosticLampStates val)
            {
                // Builds the lamp byte as three two-bit fields: indices 0 and 1 for the protect
                // lamp, 2 and 3 for the amber lamp, 4 and 5 for the red lamp.
                System.Collections.BitArray objLampInfo = new System.Collections.BitArray(8);
                objLampInfo.Set(0, false);
                objLampInfo.Set(1, false);
                objLampInfo.Set(2, false);
                objLampInfo.Set(3, false);
                objLampInfo.Set(4, false);
                objLampInfo.Set(5, false);
                // Indices 6 and 7 stay set for every input.
                objLampInfo.Set(6, true);
                objLampInfo.Set(7, true);


                // Each field is written with its lower index first: Off leaves both bits clear, On
                // sets only the lower, NotUsed sets only the higher, and any other state sets
                // both.
                if (val.ProtectLampState == LampStates.LampOff)
                {
                    objLampInfo.Set(0, false);
                    objLampInfo.Set(1, false);
                }
                else if (val.ProtectLampState == LampStates.LampOn)
                {
                    objLampInfo.Set(0, true);
                    objLampInfo.Set(1, false);
                }
                else if (val.ProtectLampState == LampStates.NotUsed)
                {
                    objLampInfo.Set(0, false);
                    objLampInfo.Set(1, true);
                }
                else
                {
                    objLampInfo.Set(0, true);
                    objLampInfo.Set(1, true);
                }

                // Example: protect On, amber Off and red NotUsed set indices 0, 5, 6 and 7.
                if (val.AmberStopLampState == LampStates.LampOff)
                {
                    objLampInfo.Set(2, false);
                    objLampInfo.Set(3, false);
                }
                else if (val.AmberStopLampState == LampStates.LampOn)
                {
                    objLampInfo.Set(2, true);
                    objLampInfo.Set(3, false);
                }
                else if (val.AmberStopLampState == LampStates.NotUsed)
                {
                    objLampInfo.Set(2, false);
                    objLampInfo.Set(3, true);
                }
                else
                {
                    objLampInfo.Set(2, true);
                    objLampInfo.Set(3, true);
                }

                if (val.RedStopLampState == LampStates.LampOff)
                {
                    objLampInfo.Set(4, false);
                    objLampInfo.Set(5, false);
                }
                else if (val.RedStopLampState == LampStates.LampOn)
                {
                    objLampInfo.Set(4, true);
                    objLampInfo.Set(5, false);
                }
                else if (val.RedStopLampState == LampStates.NotUsed)
                {
                    objLampInfo.Set(4, false);
                    objLampInfo.Set(5, true);
                }
                else
                {
                    objLampInfo.Set(4, true);
                    objLampInfo.Set(5, true);
                }

                // How these indices map to the integer sent to the ECU is decided by
                // Converter.BitArrayToInt.
                return objLampInfo;
            }

            /// <summary>
            /// Request Simulation of Event
            /// </summary>
            /// <param name="simulatedEvent">Simulated event information</param>
            /// <returns>-1 == Error</returns>
            public int RequestSimulatedEvent(RequestEventInformation simulatedEvent)
            {
                try
                {
                    // Incrementing the counter, stamping the ID and adding the request all happen
                    // under one lock, so IDs are unique and rise in queue order.
                    lock (objSimulatedEventMemoryRequestList)
                    {
                        SimulationIDCounter++;
                        simulatedEvent.RequestID = SimulationIDCounter;
                        objSimulatedEventMemoryRequestList.Add(simulatedEvent);
                        return SimulationIDCounter;
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                    // -1 is returned only when something throws, since IDs start at 1.
                    return -1;
                }
            }

            /// <summary>
            /// Thread safe stopping of the reading routine
            /// </summary>
            public void StopMachine()
            {
                // Can be called from any thread and more than once. The worker acts on it at the
                // start of its next pass.
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Event simulated trigger
            /// </summary>
            /// <param name="Args">Simulation end events</param>
            protected virtual void OnEventSimulated(SimulationResultEventArgs Args)
            {
                // Runs from the progress handler, so subscribers are called wherever
                // BackgroundWorker delivers progress; their exceptions are logged, not rethrown.
                try
                {
                    //only if you really need to fire an event
                    if (event_SimulatedHandler != null)
                    {
                        event_SimulatedHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }

            /// <summary>
            /// Event memory changed trigger
            /// </summary>
            /// <param name="Args">Event-Memory changed event</param>
            protected virtual void OnEventMemoryChanged(EventMemoryAventArgs Args)
            {
                // Called only for the event memory step code, with the args returned by a reader.
                try
                {
                    //only if you really need to fire an event
                    if (event_EventMemoryChanged != null)
                    {
                        event_EventMemoryChanged(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }

            /// <summary>
            /// Event Feature-Availibility changed trigger
            /// </summary>
            /// <param name="Args">Feature-Availibility event</param>
            protected virtual void OnFeatureAvailibilityChanged(FeatureAvailableEventArgs Args)
            {
                // Called once per availability report; the manager turns each report into a
                // FeatureAvailableInECU update.
                try
                {
                    //only if you really need to fire an event
                    if (event_FeatureAvailibilityChanged != null)
                    {
                        event_FeatureAvailibilityChanged(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }

            #endregion
        }

        #endregion
    }
}
