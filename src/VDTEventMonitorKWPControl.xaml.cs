/*
 * Hosts a WPF page that polls an ECU's event memory over KWP requests and shows the entries in a
 * grid, or a message when there are none, the read failed or a reset is running. A single static
 * EventMonitorStateMachine runs a BackgroundWorker loop that wakes every 500 ms, handles at most
 * one queued reset or delete per pass, and reads the event memory every fourth pass. The worker
 * parses each reply into EventInformation objects, keeps only priorities enabled in the settings,
 * and returns results to the control as ProgressChanged reports tagged with fixed IDs. The control
 * turns those into grid data and panel visibility, and it toggles the BackgroundWorkerLock
 * resource while a request is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Converter;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Settings;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.EventINIFile;
using VDT.Localization.Resources;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTEventMonitorKWPControl.xaml
    /// </summary>
    public partial class VDTEventMonitorKWPControl : UserControl
    {
        #region Variables

        /// <summary>
        /// Carries the EventMemory that the worker built during a poll; the state machine raises it
        /// and FillEventGridData consumes it.
        /// </summary>
        public delegate void PollDataEventhandler(object sender, EventPollEventArgs e);

        /// <summary>
        /// Completion notice for a full event memory delete; as raised by the state machine, the
        /// sender is the machine and the args are null.
        /// </summary>
        public delegate void DeleteEventMemoryEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Completion notice for a single event delete; the args are null as raised here.
        /// </summary>
        public delegate void DeleteSingleEventEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Completion notice for an ECU reset; the args are null as raised here.
        /// </summary>
        public delegate void ResetECUEventHandler(object sender, EventArgs e);

        /// <summary>
        /// CheckEventEntry sets an entry's state from status bits in the ECU reply; passive is also
        /// the default for a new EventInformation.
        /// </summary>
        public enum EventState
        {
            passive = 0,
            active = 1
        }

        // Logging!
        protected Logger objLogger;

        /// <summary>
        /// Shared by every instance and created lazily in UserControl_Loaded; NavigateHome_Click
        /// needs it, so it must not run before the first Loaded event.
        /// </summary>
        public static Global objGlobalDPLink;

        /// <summary>
        /// Static, so every control instance shares one worker loop; each constructor adds its own
        /// handlers to it, and StopInternalStateMachine discards it.
        /// </summary>
        private static EventMonitorStateMachine internalStateMachine;

        /// <summary>
        /// -1 means no row is selected; DeleteSingleEvent ignores any value outside 0..Count-1 of
        /// the current list.
        /// </summary>
        private int ActualEventSelection = -1;
        /// <summary>
        /// These initial texts are only fallbacks; GetMessageTexts overwrites all four from
        /// localized resources when the control loads.
        /// </summary>
        private string strTXTNoEventEntry = "Kein Eintrag im Ereignisspeicher";
        private string strTXTErrorEventMemory = "Der Ereignisspeicher konnte nicht ausgewertet werden";
        private string strTXTStartUpEventMemory = "Warte auf Ereignisspeicher ...";
        private string strTXTResetECU = "Bitte warten ... Die ECU führt einen REST durch.";

        /// <summary>
        /// Set when a reset is queued and cleared again when the reset completion event arrives.
        /// </summary>
        public bool ResetInProgress;
        /// <summary>
        /// Null means no poll has arrived yet or the last poll failed or was rejected; an empty
        /// list means the ECU reported no entries. CheckEventStatus picks its message from this
        /// difference.
        /// </summary>
        private List<EventInformation> objEventMemory;

        #endregion Variables

        #region Initialization

        /// <summary>
        /// Builds the UI, then creates the shared state machine only if none exists, which also
        /// starts its worker, and subscribes this instance to its four events.
        /// </summary>
        public VDTEventMonitorKWPControl()
        {
            try
            {
                InitializeComponent();

                objLogger = new Logger();

                if (internalStateMachine == null)
                {
                    internalStateMachine = new EventMonitorStateMachine();
                }

                // The subscriptions are added to the shared machine, so if several instances are
                // built before StopInternalStateMachine, each of them receives every notice.
                internalStateMachine.event_PollDataEventHandler += internalStateMachine_event_PollDataEventHandler;
                internalStateMachine.event_DeleteEventMemHandler += internalStateMachine_event_DeleteEventMemHandler;
                internalStateMachine.event_DeleteSingleEventHandler += internalStateMachine_event_DeleteSingleEventHandler;
                internalStateMachine.event_ResetECUEventHandler += internalStateMachine_event_ResetECUEventHandler;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Loads the localized texts and the shared navigation object, clears the full flag, and
        /// shows the startup state until the first poll result arrives.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GetMessageTexts();
                if (objGlobalDPLink == null)
                {
                    objGlobalDPLink = new Global();
                }
                ((NotifyBool)Resources["EventMemoryIsFull"]).Value = false;
                // firstStart is true, so the wait text appears only while objEventMemory is still
                // null; if a poll has already been delivered, the normal branches run instead.
                CheckEventStatus(true);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Looks up the four message texts in the Messages resource set of the localization
        /// assembly, using the current UI culture.
        /// </summary>
        private void GetMessageTexts()
        {
            // get Language for Messages ...
            ResourceManager ResMan = new ResourceManager("VDT.Localization.Resources.Messages", (typeof(Messages)).Assembly);

            strTXTNoEventEntry = ResMan.GetString("EM_NoEntry");
            strTXTErrorEventMemory = ResMan.GetString("EM_ReadError");
            strTXTResetECU = ResMan.GetString("EM_Reset");
            strTXTStartUpEventMemory = ResMan.GetString("EM_Wait");
        }

        #endregion Initialization

        #region Control-Methods

        /// <summary>
        /// Signals the worker loop to end and drops the static reference, so the next constructed
        /// control creates a fresh machine and worker.
        /// </summary>
        public void StopInternalStateMachine()
        {
            try
            {
                if (internalStateMachine != null)
                {
                    internalStateMachine.StopMachine();
                    // Only the reference is cleared here; the worker itself exits on its next
                    // pass, after the stop flag is seen and the 500 ms sleep ends.
                    internalStateMachine = null;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Runs on the thread that received the worker's ProgressChanged report and hands the poll
        /// result to the grid logic.
        /// </summary>
        private void internalStateMachine_event_PollDataEventHandler(object sender, EventPollEventArgs e)
        {
            FillEventGridData(e);
        }

        /// <summary>
        /// Frees the worker lock and clears the reset flag, then redraws from the stored list; the
        /// worker polls right after a reset, so fresh data follows shortly.
        /// </summary>
        private void internalStateMachine_event_ResetECUEventHandler(object sender, EventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
            ResetInProgress = false;
            CheckEventStatus(false);
        }

        /// <summary>
        /// Frees the worker lock; the grid shows the old list until the poll that the worker runs
        /// right after the delete is delivered.
        /// </summary>
        private void internalStateMachine_event_DeleteSingleEventHandler(object sender, EventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
            CheckEventStatus(false);
        }

        /// <summary>
        /// Same flow as the single delete: unlock, redraw the current list, then wait for the
        /// immediate follow-up poll.
        /// </summary>
        private void internalStateMachine_event_DeleteEventMemHandler(object sender, EventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
            CheckEventStatus(false);
        }

        /// <summary>
        /// Stores the polled list only when the data is valid and the ECU answered positively;
        /// otherwise it sets the list to null so CheckEventStatus shows the read error text.
        /// </summary>
        private void FillEventGridData(EventPollEventArgs e)
        {
            ((NotifyBool)Resources["EventMemoryIsFull"]).Value = false;
            // DataIsValid is false only when the poll request got no usable result; a rejected
            // reply arrives as valid data with a negative response.
            if (e.EventData.DataIsValid)
            {
                if (e.EventData.ECUresponseIsPositive == true)
                {
                    objEventMemory = e.EventData.EventMemoryInformation;
                    EventDataGrid.ItemsSource = objEventMemory;
                    if (objEventMemory.Count > 0)
                    {
                        EventDataGrid.SelectedIndex = 0;
                        // Puts the first row into edit mode on the fourth column, which needs the
                        // grid to define at least four columns.
                        EventDataGrid.CurrentCell = new DataGridCellInfo(EventDataGrid.Items[0], EventDataGrid.Columns[3]);
                        EventDataGrid.BeginEdit();
                    }
                }
                else
                {
                    objEventMemory = null;
                }
            }
            else
            {
                objEventMemory = null;
            }
            // Always called, so the panels and the EventMemoryIsFull flag match the list that was
            // just stored.
            CheckEventStatus(false);
        }

        /// <summary>
        /// Picks one of four displays: the startup wait text, the grid when the list has entries,
        /// the no entry text for an empty list, or the read error text for null. EventMemoryIsFull
        /// is true only when the grid is shown.
        /// </summary>
        private void CheckEventStatus(bool firstStart)
        {
            try
            {
                // On a later call with a null list, this branch is skipped and the error text is
                // shown instead of the wait text.
                if (firstStart && objEventMemory == null)
                {
                    MessageBox.Header = strTXTStartUpEventMemory;
                    ((NotifyBool)Resources["EventMemoryIsFull"]).Value = false;
                    EventDataGrid.Visibility = Visibility.Hidden;
                    EventMessageGrid.Visibility = Visibility.Visible;
                }
                else if (objEventMemory != null)
                {
                    // Example: a list of 3 entries shows the grid and sets the flag; a list of 0
                    // shows the no entry message.
                    if (objEventMemory.Count > 0)
                    {
                        ((NotifyBool)Resources["EventMemoryIsFull"]).Value = true;
                        EventDataGrid.Visibility = Visibility.Visible;
                        EventMessageGrid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        MessageBox.Header = strTXTNoEventEntry;
                        ((NotifyBool)Resources["EventMemoryIsFull"]).Value = false;
                        EventDataGrid.Visibility = Visibility.Hidden;
                        EventMessageGrid.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    MessageBox.Header = strTXTErrorEventMemory;
                    ((NotifyBool)Resources["EventMemoryIsFull"]).Value = false;
                    EventDataGrid.Visibility = Visibility.Hidden;
                    EventMessageGrid.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Shows the reset message right away, marks the reset in progress and locks the worker
        /// resource before queueing the request; the completion event undoes the lock and the flag.
        /// </summary>
        private void ResetECU()
        {
            MessageBox.Header = strTXTResetECU;
            EventDataGrid.Visibility = Visibility.Hidden;
            EventMessageGrid.Visibility = Visibility.Visible;
            ResetInProgress = true;
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            // Only sets a flag; the worker performs the reset on its next pass, which is at most
            // about 500 ms later.
            internalStateMachine.ResetECU();
        }

        /// <summary>
        /// Sends the delete request that was built for the selected entry while it was parsed;
        /// nothing happens when there is no list or the selection is out of range.
        /// </summary>
        private void DeleteSingleEvent()
        {
            // Example: with 2 entries, ActualEventSelection 0 or 1 passes, and -1 or 2 does
            // nothing.
            if (objEventMemory != null && ActualEventSelection <= objEventMemory.Count - 1 && ActualEventSelection >= 0)
            {
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
                internalStateMachine.DeleteSingleEvent(objEventMemory[ActualEventSelection].KWPRequestForDelete);
            }
        }

        /// <summary>
        /// Locks the worker resource and queues a delete of all entries; the worker clears the flag
        /// and reports back when it has sent the request.
        /// </summary>
        private void DeleteEventMemory()
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            internalStateMachine.DeleteEventMemory();
        }

        #endregion Control-Methods

        #region Control-Events

        /// <summary>
        /// Relies on objGlobalDPLink, which UserControl_Loaded creates.
        /// </summary>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }

        private void ResetECU_Click(object sender, RoutedEventArgs e)
        {
            ResetECU();
        }

        private void DeleteSingleEvent_Click(object sender, RoutedEventArgs e)
        {
            DeleteSingleEvent();
        }

        private void DeleteEventMemory_Click(object sender, RoutedEventArgs e)
        {
            DeleteEventMemory();
        }

        /// <summary>
        /// Keeps the selected row index for DeleteSingleEvent; SelectedIndex is -1 when nothing is
        /// selected.
        /// </summary>
        private void EventDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ActualEventSelection = EventDataGrid.SelectedIndex;
        }

        /// <summary>
        /// The Delete key deletes the selected event; Handled is not set, so the grid still
        /// processes the key afterwards.
        /// </summary>
        private void EventDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DeleteSingleEvent();
            }
        }

        #endregion Control-Events

        /// <summary>
        /// Runs the polling loop on a BackgroundWorker and talks to the control only through
        /// ManualResetEventSlim request flags going in and ProgressChanged reports going out.
        /// Public methods set flags, and the worker clears them after acting.
        /// </summary>
        internal class EventMonitorStateMachine
        {
            public event PollDataEventhandler event_PollDataEventHandler;
            public event DeleteEventMemoryEventHandler event_DeleteEventMemHandler;
            public event DeleteSingleEventEventHandler event_DeleteSingleEventHandler;
            public event ResetECUEventHandler event_ResetECUEventHandler;

            /// <summary>
            /// Fixed KWP request strings: one deletes the whole event memory, and one reads the
            /// list of stored events that CheckDTSList parses.
            /// </summary>
            private string Reqeust_DeletEventMem = "14 FF FF";
            private string Request_ReadEventStatus = "18 02 FF FF";

            /// <summary>
            /// Counts loop passes; a poll runs whenever it is 0, and it wraps at PollingScaler.
            /// </summary>
            private int PollCounter;
            /// <summary>
            /// With a 500 ms sleep and a scaler of 4, the event memory is read every 2 seconds,
            /// while queued requests are checked every 500 ms.
            /// </summary>
            private int PollingCycle = 500;
            private int PollingScaler = 4;

            /// <summary>
            /// The flags are set from the UI thread and checked by the worker; reset, delete all
            /// and delete single are served in that order, one per pass, and any others stay set
            /// for later passes.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim();
            private ManualResetEventSlim ResetECURequested = new ManualResetEventSlim();
            private ManualResetEventSlim DeleteAllEventsRequested = new ManualResetEventSlim();
            private ManualResetEventSlim DeleteSingleEventRequested = new ManualResetEventSlim();
            private bool EndlessRun = true;
            private System.ComponentModel.BackgroundWorker EndlessWorker;
            /// <summary>
            /// Written by DeleteSingleEvent before its flag is set, then sent by the worker when it
            /// sees the flag.
            /// </summary>
            private string DeleteSingleEventRequest = "";

            /// <summary>
            /// Used as tags in ReportProgress instead of percentages; ProgressChanged compares them
            /// to decide which event to raise.
            /// </summary>
            private int PollEventProgressID = 58;
            private int DeleteEventMemProgressID = 68;
            private int DeleteSingleEventProgressID = 78;
            private int ResetECUProgressID = 88;

            /// <summary>
            /// The current hardware and project are refreshed from the communication layer on each
            /// poll and decide how CheckEventEntry parses replies and which INI data it reads.
            /// </summary>
            private ECUHardwareTyp objActualHardware;
            private ProjectTyp objActualProjekt;
            private EventINIManager eventINImanager;

            /// <summary>
            /// Values from the last poll that produced a report; a change here forces a new report
            /// even when the raw reply is unchanged.
            /// </summary>
            private ECUHardwareTyp objLastActualHardware;
            private ProjectTyp objLastActualProjekt;

            /// <summary>
            /// The raw reply of the last reported non-empty poll; an equal reply with unchanged
            /// hardware and project is not reported again, and clearing it forces the next poll to
            /// report.
            /// </summary>
            private string LastEventMemResult = "";

            /// <summary>
            /// Starts the worker with progress and cancellation enabled, then sets default project
            /// and hardware values until the first poll reads the real ones.
            /// </summary>
            public EventMonitorStateMachine()
            {
                if (EndlessWorker == null)
                {
                    EndlessRun = true;
                    EndlessWorker = new System.ComponentModel.BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += EndlessWorker_DoWork;
                    EndlessWorker.ProgressChanged += EndlessWorker_ProgressChanged;
                    // ProgressChanged is raised through the synchronization context that
                    // RunWorkerAsync captures, so when this runs on the UI thread, the handlers
                    // can touch WPF controls.
                    EndlessWorker.RunWorkerAsync();
                }
                eventINImanager = new EventINIManager();
                objActualProjekt = ProjectTyp.MilatiaQSX;
                objActualHardware = ECUHardwareTyp.USE1;
            }

            /// <summary>
            /// Sets the stop flag; the loop checks it first on each pass, so any requests still
            /// pending are not carried out.
            /// </summary>
            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            public void ResetECU()
            {
                ResetECURequested.Set();
            }

            public void DeleteEventMemory()
            {
                DeleteAllEventsRequested.Set();
            }

            /// <summary>
            /// The stored request is a full KWP delete string built in CheckEventEntry, for example
            /// "14 " plus two bytes.
            /// </summary>
            public void DeleteSingleEvent(string Request)
            {
                DeleteSingleEventRequest = Request;
                DeleteSingleEventRequested.Set();
            }

            /// <summary>
            /// Turns a tagged progress report into the matching public event; a poll report's
            /// UserState must be the EventMemory built in DoWork.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
            {
                try
                {
                    if (e.ProgressPercentage == PollEventProgressID)
                    {
                        EventMemory data = (EventMemory)e.UserState;
                        EventPollEventArgs PollArgs = new EventPollEventArgs();
                        PollArgs.EventData = data;
                        OnEventMemoryChanged(PollArgs);
                    }

                    if (e.ProgressPercentage == DeleteEventMemProgressID)
                    {
                        OnDeleteEventMemory(null);
                    }

                    if (e.ProgressPercentage == DeleteSingleEventProgressID)
                    {
                        OnDeleteSingleEvent(null);
                    }

                    if (e.ProgressPercentage == ResetECUProgressID)
                    {
                        OnResetECUEvent(null);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// The worker loop. Each pass either ends the loop, or serves one pending request and
            /// then polls if PollCounter is 0, and it always sleeps 500 ms. Exceptions inside a
            /// pass are logged so the loop keeps running.
            /// </summary>
            private void EndlessWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                Communication objCommunication = null;

                objCommunication = new Communication();
                System.ComponentModel.BackgroundWorker LocalWorker = sender as System.ComponentModel.BackgroundWorker;

                // The loop runs until the stop flag sets EndlessRun to false; the final pass still
                // sleeps before it exits.
                do
                {
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            // After a reset or delete, PollCounter is set to 0, so the poll below
                            // runs in the same pass and its result follows the completion report.
                            if (ResetECURequested.IsSet)
                            {
                                objCommunication.ResetECU();
                                ResetECURequested.Reset();
                                // Clearing LastEventMemResult makes that follow-up poll report
                                // even when the reply matches the one before the request.
                                PollCounter = 0;
                                LastEventMemResult = "";
                                LocalWorker.ReportProgress(ResetECUProgressID);
                            }
                            else if (DeleteAllEventsRequested.IsSet)
                            {
                                objCommunication.SendRequest(LocalWorker, Reqeust_DeletEventMem);
                                DeleteAllEventsRequested.Reset();
                                PollCounter = 0;
                                LastEventMemResult = "";
                                LocalWorker.ReportProgress(DeleteEventMemProgressID);
                            }
                            else if (DeleteSingleEventRequested.IsSet)
                            {
                                objCommunication.SendRequest(LocalWorker, DeleteSingleEventRequest);
                                DeleteSingleEventRequested.Reset();
                                PollCounter = 0;
                                LastEventMemResult = "";
                                LocalWorker.ReportProgress(DeleteSingleEventProgressID);
                            }

                            // Trace: after a poll, PollCounter becomes 1, then counts to 2, 3, and
                            // wraps to 0 when it reaches 4, so polls fall on passes 0, 4, 8, and
                            // so on.
                            if (PollCounter == 0)
                            {
                                EventMemory devData = new EventMemory();
                                CommunicationResult comRes = objCommunication.DataPoll(LocalWorker, Request_ReadEventStatus);
                                // Hardware and project are read after each poll request and used
                                // by the change check and by CheckEventEntry for this poll.
                                objActualHardware = objCommunication.GetHardwareInfo();
                                objActualProjekt = objCommunication.GetProjectInfo();
                                // A negative ResultState is handled as no answer and reported with
                                // DataIsValid false, which shows the read error text.
                                if (comRes.ResultState >= 0)
                                {
                                    devData.DataIsValid = true;
                                    List<string> DTReques_KWP_List = CheckDTSList(comRes.Result);
                                    // A null list means the reply did not start with the expected
                                    // positive code or could not be parsed; the report is valid
                                    // with a negative response, so the control stores null.
                                    if (DTReques_KWP_List == null)
                                    {
                                        // Fehler in der Datenkommunikation
                                        devData.DataIsValid = true;
                                        devData.ECUresponseIsPositive = false;
                                        LastEventMemResult = "";
                                        LocalWorker.ReportProgress(PollEventProgressID, devData);
                                    }
                                    else
                                    {
                                        devData.ECUresponseIsPositive = true;
                                        devData.NrOfEvents = DTReques_KWP_List.Count;
                                        if (DTReques_KWP_List.Count > 0)
                                        {
                                            // Unchanged reply, hardware and project give no
                                            // report, so the grid keeps its rows and current
                                            // selection between polls.
                                            if (LastEventMemResult != comRes.Result || objLastActualHardware != objActualHardware || objLastActualProjekt != objActualProjekt)
                                            {
                                                #region Letztes Abfrage-Ergebnis aktualisieren

                                                objLastActualProjekt = objActualProjekt;
                                                objLastActualHardware = objActualHardware;
                                                LastEventMemResult = comRes.Result;

                                                #endregion Letztes Abfrage-Ergebnis aktualisieren

                                                // Numbers only the entries that pass the filter,
                                                // starting at 1, so skipped priorities leave no
                                                // gaps.
                                                int EventCounter = 1;
                                                foreach (string strFehlerRequest in DTReques_KWP_List)
                                                {
                                                    CommunicationResult comResAe = objCommunication.SendRequest(LocalWorker, strFehlerRequest);
                                                    EventInformation objEvent = CheckEventEntry(comResAe);
                                                    // Keeps an entry only when its priority is 1 to 8
                                                    // and that priority is enabled in the settings;
                                                    // entries that failed to parse keep priority 0 and
                                                    // are always dropped.
                                                    if (((objEvent.Priority == 1) && (Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio1))
                                                        || ((objEvent.Priority == 2) && (Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio2))
                                                        || ((objEvent.Priority == 3) && (Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio3))
                                                        || ((objEvent.Priority == 4) && (Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio4))
                                                        || ((objEvent.Priority == 5) && (Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio5))
                                                        || ((objEvent.Priority == 6) && (Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio6))
                                                        || ((objEvent.Priority == 7) && (Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio7))
                                                        || ((objEvent.Priority == 8) && (Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio8))
                                                        )
                                                    {
                                                        objEvent.EventNumber = EventCounter;
                                                        EventCounter++;
                                                        devData.EventMemoryInformation.Add(objEvent);
                                                    }
                                                }
                                                // Reported even when the filter dropped every entry,
                                                // in which case the control shows the no entry text.
                                                LocalWorker.ReportProgress(PollEventProgressID, devData);
                                            }
                                        }
                                        // An empty list is reported on every poll, since
                                        // LastEventMemResult is also cleared here.
                                        if (DTReques_KWP_List.Count == 0)
                                        {
                                            // Kein Element im Ereignisspeicher
                                            devData.NrOfEvents = 0;
                                            devData.DataIsValid = true;
                                            devData.ECUresponseIsPositive = true;
                                            devData.EventMemoryInformation = new List<EventInformation>();
                                            LastEventMemResult = "";
                                            LocalWorker.ReportProgress(PollEventProgressID, devData);
                                        }
                                    }
                                }
                                else
                                {
                                    // Timeout, keine Antwort auf die Info-Abfrage
                                    devData.DataIsValid = false;
                                    // Clearing the last result means that the next successful poll
                                    // is reported even if its reply matches an earlier one.
                                    LastEventMemResult = "";
                                    LocalWorker.ReportProgress(PollEventProgressID, devData);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                        }
                        // Runs after a poll or a failure alike, keeping the two second polling
                        // rhythm.
                        PollCounter++;
                        if (PollCounter >= PollingScaler)
                        {
                            PollCounter = 0;
                        }
                    }
                    // Runs on every pass, including the stop pass, so the loop never spins without
                    // a pause.
                    Thread.Sleep(PollingCycle);
                } while (EndlessRun);
            }

            /// <summary>
            /// Turns the event list reply into one read request per listed event, and returns null
            /// for a reply with the wrong leading code or one too short to cut.
            /// </summary>
            private List<string> CheckDTSList(string result)
            {
                try
                {
                    // The reply is a space separated hex byte string; each byte takes three
                    // characters, so byte n starts at character 3n.
                    if (result.Substring(0, 2) == "58")
                    {
                        // The second byte holds the number of listed events.
                        int Anzahl = Converter.strHex2Int32(result.Substring(3, 2), Endian.BigEndian);
                        // A count of 0 or one above 10 yields an empty list, which the caller
                        // treats as no entries.
                        if (Anzahl > 0 && Anzahl <= 10)
                        {
                            List<string> DTList = new List<string>();
                            for (int i = 0; i < Anzahl; i++)
                            {
                                // Each listed event takes three bytes, or 9 characters; its first
                                // two bytes are cut out. Example: "58 02 01 23 E0 04 56 A0" gives
                                // "17 01 23" and "17 04 56".
                                int iC = i * 9;
                                string DTString = "17 " + result.Substring(6 + iC, 5).Trim();
                                DTList.Add(DTString);
                            }
                            return DTList;
                        }
                        else
                        {
                            return new List<string>();
                        }
                    }
                    else
                    {
                        // Null tells DoWork the reply was not the expected positive answer, as
                        // opposed to an empty memory.
                        return null;
                    }
                }
                catch(Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                    return null;
                }
            }

            /// <summary>
            /// Parses one event reply into an EventInformation, using either a token layout for
            /// some hardware or project types, or fixed character offsets. Failed or unusable
            /// replies yield a default object with priority 0, which the filter drops.
            /// </summary>
            private EventInformation CheckEventEntry(CommunicationResult result)
            {
                try
                {
                    EventInformation objEvent = new EventInformation();

                    // Besides non-negative states, the state -100 is also accepted as a reply that
                    // is parsed.
                    if (result.ResultState >= 0 || result.ResultState == -100)
                    {
                        objEvent.DataIsValid = true;
                        // A reply with any other leading code is kept as valid data with a
                        // negative response and default fields.
                        if (result.Result.Substring(0, 2) == "57")
                        {
                            objEvent.ECUresponseIsPositive = true;

                            // This branch splits the reply on spaces and reads tokens by index; a
                            // reply with fewer than 16 tokens throws and ends in the catch block.
                            if ((objActualHardware == ECUHardwareTyp.USE3)
                                || (objActualHardware == ECUHardwareTyp.USE2)
                                || (objActualProjekt == ProjectTyp.OfoneG))
                            {
                                // Tokens 9 and 10 form the high part and token 11 the low part of
                                // the event code that is looked up in the INI data.
                                string[] sResult = new string[result.Result.Split(' ').Length];
                                sResult = result.Result.Split(' ');

                                // Berechnung der SPN aus der Antwort der ECU
                                uint wert1 = Converter.sHex2UINT32(sResult[9] + sResult[10], Endian.BigEndian);
                                int wert2 = (int)Converter.sHex2UINT32(sResult[11], Endian.BigEndian);

                                // Severity becomes the priority; anything outside 1 to 8 is forced
                                // to 8, so it is filtered by the Prio8 setting.
                                int iSeverity = Converter.strHex2Int32(sResult[14], Endian.BigEndian);
                                if (iSeverity > 8 || iSeverity < 1)
                                {
                                    iSeverity = 8;
                                }
                                int occ_counter = Converter.strHex2Int32(sResult[15], Endian.BigEndian);

                                // Example: tokens "01", "23" and "45" read as hex give 0x0123 *
                                // 256 + 0x45 = 291 * 256 + 69 = 74565.
                                int spnCounter = (int)wert1 * 256 + wert2;

                                EventINIDesciprtionData objDescData = eventINImanager.GetEventINIData(spnCounter, objActualHardware, objActualProjekt);

                                // Bits 5 and 6 of token 4 decide the state below; the INI lookup
                                // supplies the code text, type and location.
                                BitArray bFmi = Converter.IntToBitArray((int)Converter.sHex2UINT32(sResult[4], Endian.BigEndian));
                                BitArray bFMIError = new BitArray(4);
                                bFMIError.Set(0, bFmi[0]);
                                bFMIError.Set(1, bFmi[1]);
                                bFMIError.Set(2, bFmi[2]);
                                bFMIError.Set(3, bFmi[3]);
                                objEvent.FaultCode = "0x" + objDescData.FaultCodeHex + "h";
                                objEvent.FaultTyp = objDescData.FaultType;
                                objEvent.FaultLocation = objDescData.FaultLocation;
                                objEvent.FMI = spnCounter;
                                objEvent.Priority = iSeverity;
                                objEvent.OccurenceCounter = occ_counter;

                                // The event counts as active only when both bits are set; one bit
                                // alone leaves it passive.
                                if (bFmi[5] && bFmi[6])
                                {
                                    objEvent.State = EventState.active;
                                }
                                else
                                {
                                    objEvent.State = EventState.passive;
                                }

                                //Löschbefehl für das Event
                                objEvent.KWPRequestForDelete = "14 " +
                                                     sResult[9] + " " +
                                                     sResult[10];

                                objEvent.ECUresponseIsPositive = true;
                            }
                            else
                            {
                                // Fixed offsets follow the three characters per byte rule: bytes 6
                                // and 5 in that order form the high part, byte 7 the low part,
                                // byte 9 the priority, byte 11 the occurrence count and byte 4 the
                                // status.
                                string High = result.Result.Substring(18, 2) + result.Result.Substring(15, 2);
                                string Low = result.Result.Substring(21, 2);
                                string dtStatus = result.Result.Substring(27, 2);
                                string occcounter = result.Result.Substring(33, 2);

                                string fmi = result.Result.Substring(12, 2);

                                int int1 = Converter.strHex2Int32(High, Endian.BigEndian);
                                int int2 = Converter.strHex2Int32(Low, Endian.BigEndian);
                                // Example: bytes 5, 6 and 7 being "01", "23", "45" give a high
                                // part of "2301", so 0x2301 * 256 + 0x45 = 8961 * 256 + 69 =
                                // 2294085.
                                int fmi_wert = int1 * 256 + int2;
                                int priso_wert = Converter.strHex2Int32(dtStatus, Endian.BigEndian);
                                int oc_wert = Converter.strHex2Int32(occcounter, Endian.BigEndian);

                                int fmi_int = Converter.strHex2Int32(fmi, Endian.BigEndian);

                                EventINIDesciprtionData objDescData = eventINImanager.GetEventINIData(fmi_wert, objActualHardware, objActualProjekt);

                                objEvent.FaultCode = "0x" + objDescData.FaultCodeHex + "h";
                                objEvent.FaultTyp = objDescData.FaultType;
                                objEvent.FaultLocation = objDescData.FaultLocation;
                                objEvent.FMI = fmi_wert;
                                objEvent.Priority = priso_wert;
                                objEvent.OccurenceCounter = oc_wert;

                                objEvent.KWPRequestForDelete = "14 " +
                                                     result.Result.Substring(18, 2) + " " +
                                                     result.Result.Substring(15, 2);

                                // A status byte of 96 (0x60) or above makes the event active;
                                // lower values leave it passive.
                                if (fmi_int < 96)
                                {
                                    objEvent.State = EventState.passive;
                                }
                                else
                                {
                                    objEvent.State = EventState.active;
                                }
                            }
                        }
                        else
                        {
                            objEvent.ECUresponseIsPositive = false;
                        }
                        return objEvent;
                    }
                    else
                    {
                        // Default object: invalid, negative and priority 0, so DoWork's filter
                        // drops it.
                        return new EventInformation();
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                    return new EventInformation();
                }
            }

            /// <summary>
            /// Raises the poll event if anyone subscribed; exceptions thrown by subscribers are
            /// logged here and do not reach ProgressChanged.
            /// </summary>
            protected virtual void OnEventMemoryChanged(EventPollEventArgs Args)
            {
                try
                {
                    if (event_PollDataEventHandler != null)
                        event_PollDataEventHandler(this, Args);
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Raises the delete all completion with the args given, which are null as called from
            /// ProgressChanged; subscriber exceptions are logged.
            /// </summary>
            protected virtual void OnDeleteEventMemory(EventArgs Args)
            {
                try
                {
                    if (event_DeleteEventMemHandler != null)
                        event_DeleteEventMemHandler(this, Args);
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Raises the single delete completion; a failing subscriber is logged, and the
            /// remaining subscribers in the delegate list are skipped.
            /// </summary>
            protected virtual void OnDeleteSingleEvent(EventArgs Args)
            {
                try
                {
                    if (event_DeleteSingleEventHandler != null)
                        event_DeleteSingleEventHandler(this, Args);
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Raises the reset completion; subscriber exceptions are logged.
            /// </summary>
            protected virtual void OnResetECUEvent(EventArgs Args)
            {
                try
                {
                    if (event_ResetECUEventHandler != null)
                        event_ResetECUEventHandler(this, Args);
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
        }

        /// <summary>
        /// Wraps one EventMemory for PollDataEventhandler; the worker fills it through the
        /// EventData setter.
        /// </summary>
        public class EventPollEventArgs : EventArgs
        {
            private EventMemory objEventMemory;

            public EventPollEventArgs()
            {
                objEventMemory = new EventMemory();
            }

            /// <summary>
            /// Stores only the given EventMemory; the bool argument is not kept.
            /// </summary>
            public EventPollEventArgs(bool valid, EventMemory eventData)
            {
                objEventMemory = eventData;
            }

            public EventMemory EventData
            {
                get { return objEventMemory; }
                set { objEventMemory = value; }
            }
        }

        /// <summary>
        /// Result of one poll: validity, ECU answer, event count and the filtered entries. A new
        /// instance is invalid, negative and has an empty, non-null list.
        /// </summary>
        public class EventMemory
        {
            private bool bDataIsValid;
            private bool bECUresponseIsPositive;
            private int iNrOfEvents;
            private List<EventInformation> objEventMemoryInfo;

            /// <summary>
            /// Starting values mean no usable data, so any path that does not set them yields the
            /// read error display.
            /// </summary>
            public EventMemory()
            {
                bDataIsValid = false;
                bECUresponseIsPositive = false;
                iNrOfEvents = 0;
                objEventMemoryInfo = new List<EventInformation>();
            }

            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { bDataIsValid = value; }
            }

            public bool ECUresponseIsPositive
            {
                get { return bECUresponseIsPositive; }
                set { bECUresponseIsPositive = value; }
            }

            public int NrOfEvents
            {
                get { return iNrOfEvents; }
                set { iNrOfEvents = value; }
            }

            public List<EventInformation> EventMemoryInformation
            {
                get { return objEventMemoryInfo; }
                set { objEventMemoryInfo = value; }
            }
        }

        /// <summary>
        /// One parsed event as shown in a grid row, plus the KWP request that deletes it, which
        /// DeleteSingleEvent sends.
        /// </summary>
        public class EventInformation
        {
            private bool bDataIsValid;
            private bool bECUresponseIsPositive;
            private int iEventNumber;
            private int iOccurenceCounter;
            private int iPriority;
            private int iFMI;
            private string strKWPresponse;
            private EventState objState;
            private string strFehlerort;
            private string strFehlerart;
            private string strFehlerCode;
            private string strKWPRequestForDelete;

            /// <summary>
            /// Defaults describe a failed parse: invalid, negative, passive, priority 0 and empty
            /// texts, including an empty delete request.
            /// </summary>
            public EventInformation()
            {
                bDataIsValid = false;
                bECUresponseIsPositive = false;
                iEventNumber = 0;
                iFMI = 0;
                strKWPresponse = "";
                objState = EventState.passive;
                strFehlerart = "";
                strFehlerort = "";
                strFehlerCode = "";
                iOccurenceCounter = 0;
                iPriority = 0;
                strKWPRequestForDelete = "";
            }

            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { bDataIsValid = value; }
            }

            public bool ECUresponseIsPositive
            {
                get { return bECUresponseIsPositive; }
                set { bECUresponseIsPositive = value; }
            }

            public int OccurenceCounter
            {
                get { return iOccurenceCounter; }
                set { iOccurenceCounter = value; }
            }

            public int EventNumber
            {
                get { return iEventNumber; }
                set { iEventNumber = value; }
            }

            public int Priority
            {
                get { return iPriority; }
                set { iPriority = value; }
            }

            public int FMI
            {
                get { return iFMI; }
                set { iFMI = value; }
            }

            public string KWPresponse
            {
                get { return strKWPresponse; }
                set { strKWPresponse = value; }
            }

            public string FaultLocation
            {
                get { return strFehlerort; }
                set { strFehlerort = value; }
            }

            public string KWPRequestForDelete
            {
                get { return strKWPRequestForDelete; }
                set { strKWPRequestForDelete = value; }
            }

            public string FaultTyp
            {
                get { return strFehlerart; }
                set { strFehlerart = value; }
            }

            public string FaultCode
            {
                get { return strFehlerCode; }
                set { strFehlerCode = value; }
            }

            public EventState State
            {
                get { return objState; }
                set { objState = value; }
            }
        }
    }
}
