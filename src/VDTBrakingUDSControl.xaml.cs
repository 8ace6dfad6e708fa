using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.EOL.Observable;
using VDT.DiagnosticLayer.Measurement;
using System.Threading;
using System.ComponentModel;
using ZenririxDiagnosticThemes;
using System.Resources;
using VDT.Localization.Resources;

namespace CallaRel.Pages
{
    public partial class VDTBrakingUDSControl : UserControl
    {
        /// <summary>
        /// Per-instance logger, created in the constructor and used by the instance handlers and by
        /// StopInternalStateMachine; the static poller and the event raisers create their own
        /// Logger on each exception instead.
        /// </summary>
        private Logger objLogger;

        /// <summary>
        /// Raised by OnStateChanged with a DigitalIO_StateChangedEvent whenever the poller reports
        /// a new step, so a host page can follow the reading, EOL and polling phases.
        /// </summary>
        public event BrakingTestStateChanged BrakingTest_StateChangedEvent;

        /// <summary>
        /// Steps the poller reports through progress code 1;
        /// internalStateMachine_event_ProgressStepsDigitalIO_EventHandler maps each one to a
        /// DigitalIOStates value.
        /// </summary>
        public enum ProgressStepDigitalIO
        {
            readDataSet,
            readEOL,
            readMeasurementWindows,
        }

        #region Measurement Windows

        /// <summary>
        /// Carries one decoded measurement snapshot from the worker to the UI; the constructor
        /// fills it with an empty window, so MeasurementData is not null unless a caller assigns
        /// null.
        /// </summary>
        public class MeasurementWindow_UDS_EventArgs : EventArgs
        {
            private StandardMeasurementValueWindowDIWA objCalculated;
            public StandardMeasurementValueWindowDIWA MeasurementData
            {
                get { return objCalculated; }
                set { objCalculated = value; }
            }
            public MeasurementWindow_UDS_EventArgs()
            {
                objCalculated = new StandardMeasurementValueWindowDIWA();
            }
        }

        /// <summary>
        /// Signature of MonitorStatemachine.event_ReadMeasurementWindow_EventHandler, raised for
        /// progress code 10.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_UDS_EventArgs e);

        /// <summary>
        /// Dependency property holding the window shown by this control; the constructor sets one
        /// instance and later updates copy values into it instead of replacing it.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowProperty =
           DependencyProperty.Register("MeasurementWindow",typeof(StandardMeasurementValueWindowDIWA),typeof(VDTBrakingUDSControl));

        public StandardMeasurementValueWindowDIWA MeasurementWindow
        {
            get { return (StandardMeasurementValueWindowDIWA)GetValue(MeasurementWindowProperty); }
            set { SetValue(MeasurementWindowProperty, value); }
        }

        #endregion Measurement Windows

        #region Digital IO

        /// <summary>
        /// Event arguments for progress code 1; a new instance starts at readDataSet, and the
        /// worker sets ActualState before reporting it.
        /// </summary>
        public class ProgressStepsDigitalIO : EventArgs
        {
            private ProgressStepDigitalIO objSteps;
            public ProgressStepDigitalIO ActualState
            {
                get { return objSteps; }
                set { objSteps = value; }
            }
            public ProgressStepsDigitalIO()
            {
                objSteps = ProgressStepDigitalIO.readDataSet;
            }
        }

        /// <summary>
        /// Signature of MonitorStatemachine.event_ProgressStepsDigitalIO_EventHandler, raised for
        /// progress code 1.
        /// </summary>
        public delegate void ProgressDigitalIO(object sender, ProgressStepsDigitalIO e);

        #endregion Digital IO

        /// <summary>
        /// Shared by every instance of the control, so all pages receive the same poll results; set
        /// to null by StopInternalStateMachine and recreated by the constructor or by
        /// UserControl_Loaded when it is null.
        /// </summary>
        private static MonitorStatemachine internalStateMachine = null;
        /// <summary>
        /// Static count of instances that are currently loaded; UserControl_Unloaded stops the
        /// shared poller only when this drops to zero or below.
        /// </summary>
        private static int loadedPageCount = 0;
        /// <summary>
        /// Keeps one instance from being counted twice in loadedPageCount when Loaded or Unloaded
        /// fire more than once.
        /// </summary>
        private bool isPageLoaded = false;
        /// <summary>
        /// Header line shown above the ANS reasons; this default is overwritten by GetMessageTexts
        /// with the localized NoANS text on each load.
        /// </summary>
        private string TXTPreventReasonsANS = "Kein ANS wegen:";
        private string TXTPreventReasonsRetarderBraking = "Kein Retarderbetrieb wegen:";
        /// <summary>
        /// Maps a numeric reason code to its localized text, filled by GetMessageTexts with keys 0
        /// to 29; codes missing from this map are left out of the ticker.
        /// </summary>
        private Dictionary<int, string> TXTPreventativeReasonANS_Reasons;
        private Dictionary<int, string> TXTPreventReasonsRetarderBraking_Reasons;

        #region Machine Statemachine_Events

        /// <summary>
        /// Background poller: the constructor starts a BackgroundWorker at once, DoWork runs until
        /// StopMachineRequested is set, and results reach subscribers through the two events,
        /// raised from ProgressChanged.
        /// </summary>
        internal class MonitorStatemachine
        {
            /// <summary>
            /// Created once per MonitorStatemachine; DoWork and ProgressChanged are wired before
            /// the first RunWorkerAsync, and progress reporting must stay enabled because every
            /// result travels through ReportProgress.
            /// </summary>
            private BackgroundWorker EndlessWorker;

            #region Events Handlers
            /// <summary>
            /// Raised with a decoded snapshot each time the polled response text differs from the
            /// previous one.
            /// </summary>
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            /// <summary>
            /// Raised each time the worker enters a step: once for readEOL, then once per poll
            /// cycle for readMeasurementWindows.
            /// </summary>
            public event ProgressDigitalIO event_ProgressStepsDigitalIO_EventHandler;

            #endregion Events Handlers

            #region Worker Events

            /// <summary>
            /// Only sets the signal; the loop in EndlessWorker_DoWork sees it at the start of its
            /// next pass, which can be up to one sleep of MeasurementFrameRate plus the current
            /// poll later.
            /// </summary>
            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Clears the stop signal before starting the worker so the new run does not end on its
            /// first check.
            /// </summary>
            public void StartMachine()
            {
                StopMachineRequested.Reset();
                EndlessWorker.RunWorkerAsync();
            }

            #endregion Worker Events

            #region private Variables

            /// <summary>
            /// Cross-thread stop flag: set from the UI side by StopMachine, read by the worker loop
            /// through IsSet.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            /// <summary>
            /// Loop condition of EndlessWorker_DoWork; it turns false once the stop signal is seen,
            /// which ends DoWork.
            /// </summary>
            private bool EndlessRun = true;
            /// <summary>
            /// Pause in milliseconds at the end of each poll pass; with the two 10 ms sleeps, a
            /// pass that finds a changed response takes about 720 ms plus the poll time, and one
            /// that finds no change takes about 710 ms plus the poll time.
            /// </summary>
            private int MeasurementFrameRate = 700;
            /// <summary>
            /// Request text sent on every poll pass through Communication.DataPoll.
            /// </summary>
            private string MesswertFensterRequest = "22 E1 02";
            /// <summary>
            /// Last response text that was reported; a poll whose Result equals it is dropped, so
            /// subscribers only see changes.
            /// </summary>
            private string LastResult = "";

            #endregion private Variables

            /// <summary>
            /// EndlessWorker is still null when the constructor runs, so the worker is always
            /// created and wired here and starts polling before the constructor returns.
            /// </summary>
            public MonitorStatemachine()
            {
                if (EndlessWorker == null)
                {
                    EndlessRun = true;
                    EndlessWorker = new BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                }
                EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// Runs on the context captured by RunWorkerAsync and dispatches by progress code: 10
            /// carries measurement data, 1 carries a step change; other codes are ignored, and a
            /// failing subscriber is logged instead of ending the worker.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    if (e.ProgressPercentage == 10)
                    {
                        // The as-cast yields null when UserState is not of this type, and that
                        // null is passed on to the subscribers.
                        VDTBrakingUDSControl.MeasurementWindow_UDS_EventArgs args = e.UserState as VDTBrakingUDSControl.MeasurementWindow_UDS_EventArgs;
                        this.OnReadDataChanged(args);
                    }
                    if (e.ProgressPercentage == 1)
                    {
                        VDTBrakingUDSControl.ProgressStepsDigitalIO args = e.UserState as VDTBrakingUDSControl.ProgressStepsDigitalIO;
                        this.OnActualStepsChanged(args);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Worker thread body: reports readEOL, fetches EOL configuration once, then polls
            /// until stopped, reporting a step change on each pass and a snapshot only when the
            /// response text changes.
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // Port assignment table passed to CheckMeasurementResult, which copies port
                // settings for each of its keys into the snapshot.
                Dictionary<string, FLEXport> FLEXzuordnung = new Dictionary<string, FLEXport>();
                EOLConfiguration objEOLconfiguration = null;
                Communication objCommunication = null;
                objCommunication = new Communication();

                BackgroundWorker worker = sender as BackgroundWorker;

                // Reported before the EOL read so listeners can show that phase while GetEOLdata
                // runs on this thread.
                ProgressStepsDigitalIO args = new ProgressStepsDigitalIO();
                args.ActualState = ProgressStepDigitalIO.readEOL;
                worker.ReportProgress(1, args);

                // Names passed to GetEOLdata to select which EOL data is read.
                List<string> suchnamen = new List<string> ();
                suchnamen.Add("4D");
                suchnamen.Add("4E");

                // A negative ResultState leaves objEOLconfiguration null, and later snapshots then
                // keep the EOLconfiguration their window starts with.
                CommunicationResult objEOLdataResult = objCommunication.GetEOLdata(worker, suchnamen);
                if (objEOLdataResult.ResultState >= 0)
                {
                    objEOLconfiguration = objEOLdataResult.EOLdata;
                }

                // Resetting before the loop means the first non-empty response always counts as a
                // change and is reported.
                LastResult = "";
                do
                {
                    // The stop check runs once per pass, before any poll, so a stop request never
                    // interrupts a DataPoll in progress.
                    if (this.StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        // A new args object for each report, because the UI side may still hold
                        // the previous one when it is handled.
                        ProgressStepsDigitalIO args1 = new ProgressStepsDigitalIO();
                        args1.ActualState = ProgressStepDigitalIO.readMeasurementWindows;
                        worker.ReportProgress(1, args1);

                        try
                        {
                            //Pollt alle angeschlossenen Geräte auf diese Anfrage
                            CommunicationResult i = objCommunication.DataPoll(null, MesswertFensterRequest);
                            // Short pause after each poll before the response is evaluated.
                            Thread.Sleep(10);

                            // Example: responses A, A, B give reports for the first A and for B
                            // only; the second A is dropped because it matches LastResult.
                            if (LastResult != i.Result)
                            {
                                LastResult = i.Result;
                                // CheckMeasurementResult returns an empty snapshot rather than
                                // null on a failed or unexpected response, so the following lines
                                // can use args2 without a null check.
                                MeasurementWindow_UDS_EventArgs args2 = CheckMeasurementResult(i, FLEXzuordnung);
                                // The EOL configuration read before the loop is attached to every
                                // snapshot, so each subscriber gets it with the live values.
                                if (objEOLconfiguration != null)
                                {
                                    args2.MeasurementData.EOLconfiguration = objEOLconfiguration;
                                }
                                // Short pause after building the snapshot and before handing it to
                                // ReportProgress.
                                Thread.Sleep(10);
                                worker.ReportProgress(10, args2);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                        }
                        // Runs after both success and a logged exception, so a failing poll is
                        // retried at the normal pace instead of in a tight loop.
                        Thread.Sleep(MeasurementFrameRate);
                    }
                } while (EndlessRun);
            }

            /// <summary>
            /// Builds a snapshot from one poll result: a response with ResultState of zero or more
            /// that starts with 62 is kept in SID, and port settings are copied for each key in
            /// FLEXzuordnung; every other result yields an empty window, and any exception yields a
            /// new default args.
            /// </summary>
            private MeasurementWindow_UDS_EventArgs CheckMeasurementResult(CommunicationResult result, Dictionary<string, FLEXport> FLEXzuordnung)
            {
                try
                {
                    VDTBrakingUDSControl.MeasurementWindow_UDS_EventArgs args = new VDTBrakingUDSControl.MeasurementWindow_UDS_EventArgs();
                    // A negative ResultState skips all parsing and gives an empty window.
                    if (result.ResultState >= 0)
                    {
                        // The trimmed text is written back into result, so surrounding spaces do
                        // not affect the prefix check.
                        result.Result = result.Result.Trim();
                        // A response shorter than two characters makes Substring throw; the catch
                        // below then logs it and returns a default snapshot.
                        if (result.Result.Substring(0, 2) == "62")
                        {
                            // The whole trimmed response is stored in SID, not only the part after
                            // the prefix.
                            args.MeasurementData.SID = result.Result;

                            // Each key selects one input or output state; the four port settings
                            // Inverted, PlugDescription, PortName and HiSideActive are copied one
                            // by one into that state's Port.
                            foreach (string i in FLEXzuordnung.Keys)
                            {
                                FLEXport port1 = FLEXzuordnung[i];
                                // Keys not listed in the switch are ignored, so an unknown port
                                // name in the table neither fails nor changes the snapshot.
                                switch (i)
                                {
                                    case "ABS":
                                        args.MeasurementData.InputStates.ABS.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.ABS.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.ABS.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.ABS.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "ANS":
                                        args.MeasurementData.InputStates.ANS.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.ANS.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.ANS.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.ANS.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    // The key AUX_CON writes into the AUC_CON input state.
                                    case "AUX_CON":
                                        args.MeasurementData.InputStates.AUC_CON.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.AUC_CON.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.AUC_CON.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.AUC_CON.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "BSB_IN":
                                        args.MeasurementData.InputStates.BSB_IN.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.BSB_IN.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.BSB_IN.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.BSB_IN.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    // The key RET_OFF writes into the RETFB_OFF input state.
                                    case "RET_OFF":
                                        args.MeasurementData.InputStates.RETFB_OFF.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.RETFB_OFF.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.RETFB_OFF.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.RETFB_OFF.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "FRCD_NEUT":
                                        args.MeasurementData.InputStates.FRCD_NEUT.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.FRCD_NEUT.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.FRCD_NEUT.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.FRCD_NEUT.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "GEAR_ENBL":
                                        args.MeasurementData.InputStates.GEAR_ENBL.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.GEAR_ENBL.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.GEAR_ENBL.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.GEAR_ENBL.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "KD":
                                        args.MeasurementData.InputStates.KD.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.KD.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.KD.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.KD.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "RG_ENBL":
                                        args.MeasurementData.InputStates.RG_ENBL.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.RG_ENBL.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.RG_ENBL.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.RG_ENBL.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "LIMP_HOME_V":
                                        args.MeasurementData.InputStates.LIMP_HOME_V.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.LIMP_HOME_V.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.LIMP_HOME_V.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.LIMP_HOME_V.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "LIMP_HOME_R":
                                        args.MeasurementData.InputStates.LIMP_HOME_R.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.LIMP_HOME_R.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.LIMP_HOME_R.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.LIMP_HOME_R.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "SP_SEL_1":
                                        args.MeasurementData.InputStates.SP_SEL_1.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.SP_SEL_1.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.SP_SEL_1.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.SP_SEL_1.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "SP_SEL_2":
                                        args.MeasurementData.InputStates.SP_SEL_2.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.SP_SEL_2.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.SP_SEL_2.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.SP_SEL_2.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "BSB_ACK":
                                        args.MeasurementData.InputStates.BSB_ACK.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.BSB_ACK.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.BSB_ACK.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.BSB_ACK.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "FB1":
                                        args.MeasurementData.InputStates.FB1.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.FB1.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.FB1.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.FB1.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "FB2":
                                        args.MeasurementData.InputStates.FB2.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.FB2.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.FB2.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.FB2.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "FB3":
                                        args.MeasurementData.InputStates.FB3.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.FB3.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.FB3.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.FB3.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "HB1":
                                        args.MeasurementData.InputStates.HB1.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.HB1.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.HB1.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.HB1.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    case "HB2":
                                        args.MeasurementData.InputStates.HB2.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.HB2.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.HB2.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.HB2.Port.HiSideActive = port1.HiSideActive;
                                        break; 
                                    case "HB3":
                                        args.MeasurementData.InputStates.HB3.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.InputStates.HB3.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.InputStates.HB3.Port.PortName = port1.PortName;
                                        args.MeasurementData.InputStates.HB3.Port.HiSideActive = port1.HiSideActive;
                                        break;
                                    // From here on the keys address OutputStates instead of
                                    // InputStates, with the same four port settings.
                                    case "BRK_SIG":
                                        args.MeasurementData.OutputStates.BRK_SIG.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.OutputStates.BRK_SIG.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.OutputStates.BRK_SIG.Port.PortName = port1.PortName;
                                        args.MeasurementData.OutputStates.BRK_SIG.Port.HiSideActive = port1.HiSideActive;
                                        
                                        break;
                                    case "BSB_OUT":
                                        args.MeasurementData.OutputStates.BSB_OUT.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.OutputStates.BSB_OUT.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.OutputStates.BSB_OUT.Port.PortName = port1.PortName;
                                        args.MeasurementData.OutputStates.BSB_OUT.Port.HiSideActive = port1.HiSideActive;
                                        
                                        break;
                                    case "OIL_LVL_SIG":
                                        args.MeasurementData.OutputStates.OIL_LVL_SIG.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PortName = port1.PortName;
                                        args.MeasurementData.OutputStates.OIL_LVL_SIG.Port.HiSideActive = port1.HiSideActive;
                                        
                                        break;
                                    case "RG_SIG":
                                        args.MeasurementData.OutputStates.RG_SIG.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.OutputStates.RG_SIG.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.OutputStates.RG_SIG.Port.PortName = port1.PortName;
                                        args.MeasurementData.OutputStates.RG_SIG.Port.HiSideActive = port1.HiSideActive;
                                        
                                        break;
                                    case "SPD_SIG":
                                        args.MeasurementData.OutputStates.SPD_SIG.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.OutputStates.SPD_SIG.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.OutputStates.SPD_SIG.Port.PortName = port1.PortName;
                                        args.MeasurementData.OutputStates.SPD_SIG.Port.HiSideActive = port1.HiSideActive;
                                        
                                        break;
                                    case "STRT_ENBL":
                                        args.MeasurementData.OutputStates.STRT_ENBL.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.OutputStates.STRT_ENBL.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.OutputStates.STRT_ENBL.Port.PortName = port1.PortName;
                                        args.MeasurementData.OutputStates.STRT_ENBL.Port.HiSideActive = port1.HiSideActive;
                                        
                                        break;
                                    case "TACHO_SIG":
                                        args.MeasurementData.OutputStates.TACHO_SIG.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.OutputStates.TACHO_SIG.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.OutputStates.TACHO_SIG.Port.PortName = port1.PortName;
                                        args.MeasurementData.OutputStates.TACHO_SIG.Port.HiSideActive = port1.HiSideActive;
                                        
                                        break;
                                    case "TEMP_SIG":
                                        args.MeasurementData.OutputStates.TEMP_SIG.Port.Inverted = port1.Inverted;
                                        args.MeasurementData.OutputStates.TEMP_SIG.Port.PlugDescription = port1.PlugDescription;
                                        args.MeasurementData.OutputStates.TEMP_SIG.Port.PortName = port1.PortName;
                                        args.MeasurementData.OutputStates.TEMP_SIG.Port.HiSideActive = port1.HiSideActive;
                                        
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // A response that does not start with 62 is replaced by a fresh empty
                            // window, so the previous values do not carry over into this snapshot.
                            args.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        }
                    }
                    else
                    {
                        // A failed poll also gives a fresh empty window, so the displayed values
                        // are overwritten with those of an empty window.
                        args.MeasurementData = new StandardMeasurementValueWindowDIWA();
                    }
                    return args;
                }
                catch (Exception ex)
                {
                    // Logged here so the worker loop continues; the caller receives a default args
                    // whose window is freshly created.
                    Logger loggix = new Logger();
                    loggix.Log(ex);
                    return new MeasurementWindow_UDS_EventArgs();
                }
            }

            #region Event-Function

            /// <summary>
            /// Raises the measurement event for all subscribers; an exception thrown by one of them
            /// is logged, and the subscribers after it in the invocation list are not called for
            /// this snapshot.
            /// </summary>
            protected virtual void OnReadDataChanged(VDTBrakingUDSControl.MeasurementWindow_UDS_EventArgs Args)
            {
                try
                {
                    if (event_ReadMeasurementWindow_EventHandler != null)
                    {
                        event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger loggix = new Logger();
                    loggix.Log(ex);
                }
            }

            /// <summary>
            /// Raises the step event; an exception from a subscriber is logged and does not reach
            /// the worker.
            /// </summary>
            protected virtual void OnActualStepsChanged(VDTBrakingUDSControl.ProgressStepsDigitalIO Args)
            {
                try
                {
                    if (event_ProgressStepsDigitalIO_EventHandler != null)
                    {
                        event_ProgressStepsDigitalIO_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger loggix = new Logger();
                    loggix.Log(ex);
                }
            }

            #endregion Event - Function
        }

        #endregion Machine Statemachine_Events

        #region Constructors

        /// <summary>
        /// Reuses the shared poller if one exists, so several controls observe one poll loop; the
        /// PropertyChanged subscriptions are made on the Reasons objects of this instance's window,
        /// which later updates keep in place.
        /// </summary>
        public VDTBrakingUDSControl()
        {

            InitializeComponent();
            try
            {
                objLogger = new Logger();

                // Must be set before the Reasons subscriptions below, which reach into this
                // window.
                MeasurementWindow = new StandardMeasurementValueWindowDIWA();
                
                // Only the first control, or the first after a stop, creates the poller; its
                // constructor starts polling at once.
                if (internalStateMachine == null )
                {
                    internalStateMachine = new MonitorStatemachine();
                }

                // Attached here and again in UserControl_Loaded; the remove-then-add there keeps
                // the count at one subscription per control.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
                
                // ANS and retarder reason changes on this window refresh the tickers through the
                // two PropertyChanged handlers below.
                MeasurementWindow.ReasonsANS.PropertyChanged += new PropertyChangedEventHandler(ReasonsANS_PropertyChanged);
                MeasurementWindow.ReasonsRetarderBraking.PropertyChanged += new PropertyChangedEventHandler(ReasonsRetarderBraking_PropertyChanged);

            }
            catch (Exception ex)
            {
                // Exceptions during setup are logged, so the control can still appear even when
                // its poller or subscriptions are missing.
                objLogger.Log(ex);
            }

        }

        #endregion Constructors

        /// <summary>
        /// Resets both tickers and collapses their rows so no stale reasons show, reloads the
        /// localized texts, counts this page once and makes sure a running poller feeds this
        /// instance.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing before GetMessageTexts means that if the texts fail to load, the rows are
            // already collapsed.
            this.MessageTickerRetarderReasons.Clear();
            this.GridRowRetarderResons.Height = new GridLength(0);
            this.MessageTickerANSReasons.Clear();
            this.GridRowANSResons.Height = new GridLength(0);
            // Runs on every load, so both reason maps are rebuilt from the resources each time.
            this.GetMessageTexts();
            // Example: Loaded firing twice for one instance still adds 1 to loadedPageCount
            // because the flag is set on the first call.
            if (!isPageLoaded)
            {
                isPageLoaded = true;
                loadedPageCount++;
            }
            // A reloaded page polls again: the poller is recreated if it was stopped, and the
            // handlers are attached once.
            if (internalStateMachine == null)
            {
                // Needed after StopInternalStateMachine has set the shared poller to null; the new
                // instance starts polling in its constructor.
                internalStateMachine = new MonitorStatemachine();
            }
            // Removing first makes the add idempotent: the handler is attached exactly once
            // whether it came from the constructor, an earlier load, or not at all on a fresh
            // poller.
            internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            internalStateMachine.event_ProgressStepsDigitalIO_EventHandler -= new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
            internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
        }

        /// <summary>
        /// Counts this page out once and stops the shared poller when no loaded page is left.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The shared poller is stopped only when no loaded page is left.
            if (isPageLoaded)
            {
                isPageLoaded = false;
                loadedPageCount--;
            }
            // Example: two loaded pages give a count of 2; unloading one leaves 1 and polling
            // continues, unloading the second gives 0 and the poller is stopped.
            if (loadedPageCount <= 0)
            {
                this.StopInternalStateMachine();
            }
        }

        /// <summary>
        /// Loads the two header texts and the numbered reason texts from the Messages resources;
        /// keys are built as NoANS or NoRet plus a two-digit number, for example i = 7 gives
        /// NoANS07 and NoRet07.
        /// </summary>
        private void GetMessageTexts()
        {
            // The lookup uses the current UI culture of the calling thread when picking localized
            // values.
            ResourceManager resolveMsg = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);
            TXTPreventReasonsANS = resolveMsg.GetString("NoANS");
            TXTPreventReasonsRetarderBraking = resolveMsg.GetString("NoRet");
            TXTPreventativeReasonANS_Reasons = new Dictionary<int,string>();
            TXTPreventReasonsRetarderBraking_Reasons = new Dictionary<int,string>();

            string ANSTextVI;
            string RetTextVI;
            // Reason codes 0 to 29 are looked up; a code of 30 or above in a reason list never has
            // text and is left out of the ticker.
            for (int i = 0; i < 30; i++)
            {
                ANSTextVI = resolveMsg.GetString("NoANS" + i.ToString("00"));
                RetTextVI = resolveMsg.GetString("NoRet" + i.ToString("00"));

                // Entries whose text equals the empty string are not added, so such codes are
                // treated like unknown ones.
                if (ANSTextVI != "")
                {
                    TXTPreventativeReasonANS_Reasons.Add(i, ANSTextVI);
                }

                if (RetTextVI != "")
                {
                    TXTPreventReasonsRetarderBraking_Reasons.Add(i, RetTextVI);
                }
            }
        }

        /// <summary>
        /// Runs on the UI side via ProgressChanged; copies each value into the existing
        /// MeasurementWindow instead of replacing it, which keeps the PropertyChanged subscriptions
        /// of its Reasons objects in place.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, VDTBrakingUDSControl.MeasurementWindow_UDS_EventArgs e)
        {
            try
            {
                // The input states object is replaced as a whole, including the port settings
                // copied in CheckMeasurementResult.
                this.MeasurementWindow.InputStates = e.MeasurementData.InputStates;
                this.MeasurementWindow.AcceleratorPedalPosition = e.MeasurementData.AcceleratorPedalPosition;
                this.MeasurementWindow.BrakePedalPosition = e.MeasurementData.BrakePedalPosition;
                this.MeasurementWindow.BrakingActualTorque = e.MeasurementData.BrakingActualTorque;
                this.MeasurementWindow.BrakingNominalTorque = e.MeasurementData.BrakingNominalTorque;
                this.MeasurementWindow.EngineSpeed = e.MeasurementData.EngineSpeed;
                this.MeasurementWindow.EngineTorque = e.MeasurementData.EngineTorque;
                // Only PreventativeList is assigned on the existing Reasons objects, so the
                // ReasonsANS_PropertyChanged and ReasonsRetarderBraking_PropertyChanged handlers
                // stay attached to the same objects.
                this.MeasurementWindow.ReasonsANS.PreventativeList = e.MeasurementData.ReasonsANS.PreventativeList;
                this.MeasurementWindow.ReasonsRetarderBraking.PreventativeList = e.MeasurementData.ReasonsRetarderBraking.PreventativeList;
                this.MeasurementWindow.RetarderLeverPosition = e.MeasurementData.RetarderLeverPosition;
                this.MeasurementWindow.RetarderOilTemperature = e.MeasurementData.RetarderOilTemperature;

            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Translates the poller's step enum into DigitalIOStates and raises
        /// BrakingTest_StateChangedEvent: readDataSet becomes readDataset, readEOL stays readEOL,
        /// readMeasurementWindows becomes pollData.
        /// </summary>
        private void internalStateMachine_event_ProgressStepsDigitalIO_EventHandler(object sender, ProgressStepsDigitalIO e)
        {
            try
            {
                // The three checks are independent, and each enum value matches exactly one of
                // them, so each step raises exactly one state event.
                if (e.ActualState == ProgressStepDigitalIO.readDataSet)
                {
                    DigitalIO_StateChangedEvent aktState = new DigitalIO_StateChangedEvent();
                    aktState.State = DigitalIOStates.readDataset;
                    this.OnStateChanged(aktState);
                }

                if (e.ActualState == ProgressStepDigitalIO.readEOL)
                {
                    DigitalIO_StateChangedEvent aktState = new DigitalIO_StateChangedEvent();
                    aktState.State = DigitalIOStates.readEOL;
                    this.OnStateChanged(aktState);
                }

                if (e.ActualState == ProgressStepDigitalIO.readMeasurementWindows)
                {
                    DigitalIO_StateChangedEvent aktState = new DigitalIO_StateChangedEvent();
                    aktState.State = DigitalIOStates.pollData;
                    this.OnStateChanged(aktState);
                }
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Rebuilds the retarder ticker from the current list: a header line, then one error line
        /// per code that has a known text.
        /// </summary>
        private void ReasonsRetarderBraking_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.MessageTickerRetarderReasons.Clear();
            int newMessages = 0;

            // A null or empty list skips the loop, so newMessages stays 0 and the row collapses.
            if (MeasurementWindow.ReasonsRetarderBraking.PreventativeList != null && MeasurementWindow.ReasonsRetarderBraking.PreventativeList.Count > 0)
            {
                // The header is added before any reason is known to match; the else branch below
                // removes it again when no code matched.
                this.MessageTickerRetarderReasons.NewMessage(TXTPreventReasonsRetarderBraking, StateIcons.Warning);
                foreach (int reasoning in MeasurementWindow.ReasonsRetarderBraking.PreventativeList)
                {
                    // Codes without a loaded text are skipped and not counted.
                    if (TXTPreventReasonsRetarderBraking_Reasons.ContainsKey(reasoning))
                    {
                        this.MessageTickerRetarderReasons.NewMessage(TXTPreventReasonsRetarderBraking_Reasons[reasoning], StateIcons.Error);
                        newMessages++;
                    }
                }
            }
            // Row height is 40 per line including the header: 3 known reasons give (3 + 1) * 40 =
            // 160.
            if (newMessages > 0)
            {
                this.GridRowRetarderResons.Height = new GridLength((newMessages + 1) * 40);
            }
            else
            {
                // Example: a list of codes none of which are in the map leaves only the header,
                // which is cleared here together with the collapsed row.
                this.MessageTickerRetarderReasons.Clear();
                this.GridRowRetarderResons.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Same procedure as the retarder handler, applied to the ANS list, the ANS header and the
        /// ANS reason map.
        /// </summary>
        private void ReasonsANS_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.MessageTickerANSReasons.Clear();
            int newMessages = 0;

            if (MeasurementWindow.ReasonsANS.PreventativeList != null && MeasurementWindow.ReasonsANS.PreventativeList.Count > 0)
            {
                this.MessageTickerANSReasons.NewMessage(TXTPreventReasonsANS, StateIcons.Warning);
                foreach (int reasoning in MeasurementWindow.ReasonsANS.PreventativeList)
                {
                    if (TXTPreventativeReasonANS_Reasons.ContainsKey(reasoning))
                    {
                        this.MessageTickerANSReasons.NewMessage(TXTPreventativeReasonANS_Reasons[reasoning], StateIcons.Error);
                        newMessages++;
                    }
                }
            }
            // Example: 2 known ANS reasons give (2 + 1) * 40 = 120; none give a collapsed row and
            // an empty ticker.
            if (newMessages > 0)
            {
                this.GridRowANSResons.Height = new GridLength((newMessages + 1) * 40);
            }
            else
            {
                this.MessageTickerANSReasons.Clear();
                this.GridRowANSResons.Height = new GridLength(0);
            }
        }


        /// <summary>
        /// Signals the shared poller to stop and drops the static reference, so every control loses
        /// the feed and the next constructor or Loaded creates a new poller.
        /// </summary>
        public void StopInternalStateMachine()
        {
            try
            {
                if (internalStateMachine != null)
                {
                    internalStateMachine.StopMachine();
                    // Cleared right after signaling, while the old worker may still finish its
                    // current pass; it raises its events only to the handlers that were attached
                    // to it.
                    internalStateMachine = null;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Raises BrakingTest_StateChangedEvent to the host; an exception thrown by a subscriber is
        /// logged here and does not reach the handler that forwarded the poller's step.
        /// </summary>
        protected virtual void OnStateChanged(DigitalIO_StateChangedEvent Args)
        {
            try
            {
                if (BrakingTest_StateChangedEvent != null)
                {
                    BrakingTest_StateChangedEvent(this, Args);
                }
            }
            catch (Exception ex)
            {
                Logger loggix = new Logger();
                loggix.Log(ex);
            }
        }
    }
}
