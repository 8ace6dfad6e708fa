/*
 * Shows the digital input and output states of a connected device in a WPF user control, fed by a
 * background worker that polls the device over the communication layer. A single static
 * DigitalIOStateMachine, shared by every instance of the control, starts its BackgroundWorker as
 * soon as it is constructed. The worker reads the EOL data once and then loops, sending a fixed
 * request about every 450 ms. Each changed response is turned into a
 * StandardMeasurementValueWindowDIWA and reported with progress code 10, while step changes are
 * reported with code 1. ProgressChanged forwards these to the machine's two events. The control
 * copies the port states into its MeasurementWindow dependency property and re-raises step changes
 * as DigitalIO_UDS_StateChangedEvent. Unloaded stops the shared machine and clears the static
 * field, and the next Loaded creates and subscribes a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.EOL.Observable;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Measurement;


namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTDigitalIOUDSControl.xaml
    /// </summary>
    public partial class VDTDigitalIOUDSControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Logger used by the control's own catch blocks; the nested state machine creates a new
        /// Logger inside each of its catches instead.
        /// </summary>
        private VDT.BasicApplicationLayer.IO.Logging.Logger objLogger;

        #region Events

        /// <summary>
        /// Raised by OnStateChanged with a DigitalIOStates value mapped from the worker's progress
        /// step, so subscribers see readEOL once and then pollData on each poll cycle.
        /// </summary>
        public event DigitalIOStateChanged DigitalIO_UDS_StateChangedEvent;

        #endregion

        #region internal Workerclass

        #region Measurement Callback

        /// <summary>
        /// Signature of the machine's measurement event; the handler receives the machine as sender
        /// and the parsed window in the args.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_UDS_EventArgs e);

        /// <summary>
        /// Carries one parsed measurement window from the worker to the UI side; it travels as the
        /// UserState of a progress report with code 10.
        /// </summary>
        public class MeasurementWindow_UDS_EventArgs : EventArgs
        {
            private StandardMeasurementValueWindowDIWA objCalculated;

            public StandardMeasurementValueWindowDIWA MeasurementData
            {
                get { return objCalculated; }
                set { objCalculated = value; }
            }

            /// <summary>
            /// Starts with an empty window, so MeasurementData is not null unless a caller sets it
            /// to null.
            /// </summary>
            public MeasurementWindow_UDS_EventArgs()
            {
                this.objCalculated = new StandardMeasurementValueWindowDIWA();
            }
        }
        #endregion

        #region ProgressStepsDelegates
        /// <summary>
        /// Worker steps reported with progress code 1; the control's step handler maps each value
        /// to a DigitalIOStates value.
        /// </summary>
        public enum ProgressStepDigitalIO
        {
            readDataSet = 0,
            readEOL = 1,
            readMeasurementWindows = 2,
        }

        public delegate void ProgressDigitalIO(object sender, ProgressStepsDigitalIO e);
        /// <summary>
        /// Payload for progress code 1; ActualState holds the step the worker has just entered.
        /// </summary>
        public class ProgressStepsDigitalIO : System.EventArgs
        {
            private ProgressStepDigitalIO objSteps;


            public ProgressStepDigitalIO ActualState
            {
                get { return objSteps; }
                set { objSteps = value; }
            }

            /// <summary>
            /// Defaults to readDataSet; the worker overwrites ActualState before it reports an
            /// instance.
            /// </summary>
            public ProgressStepsDigitalIO()
            {
                this.ActualState = ProgressStepDigitalIO.readDataSet;
            }
        }
        #endregion

        #region Statusmachine
        /// <summary>
        /// Owns the polling BackgroundWorker and exposes its results as two events; the only way to
        /// stop it is StopMachine, and a stopped machine is not restarted.
        /// </summary>
        internal class DigitalIOStateMachine
        {
            #region Member Vars

            /// <summary>
            /// Runs EndlessWorker_DoWork on a pool thread; ProgressChanged is raised through the
            /// synchronization context captured by RunWorkerAsync, so handlers run on the creating
            /// thread when that thread has one.
            /// </summary>
            BackgroundWorker EndlessWorker;

            #endregion//Member Vars

            #region Events

            /// <summary>
            /// Raised for progress code 10 with the parsed measurement window.
            /// </summary>
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;
            /// <summary>
            /// Raised for progress code 1 with the current worker step.
            /// </summary>
            public event ProgressDigitalIO event_ProgressStepsDigitalIO_EventHandler;

            #endregion//Events
            /// <summary>
            /// Stop signal shared between the UI thread (StopMachine) and the worker loop; it is
            /// never reset, so once set the loop ends for good.
            /// </summary>
            ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            #region Const Vars

            /// <summary>
            /// Loop condition of the worker; it is cleared only when the loop sees the stop signal.
            /// </summary>
            private bool EndlessRun = true;
            /// <summary>
            /// Pause in milliseconds at the end of every poll cycle. Together with the 10 ms
            /// sleeps, one cycle takes about 460–470 ms plus the time DataPoll needs.
            /// </summary>
            private int MeasurementFrameRate = 450;
            /// <summary>
            /// Request string sent unchanged to DataPoll on every cycle.
            /// </summary>
            private string MesswertFensterRequest = "22 E1 02";
            /// <summary>
            /// Raw text of the previous poll response; a cycle reports data only when the new
            /// response differs from it.
            /// </summary>
            private string LastResult = "";

            #endregion
            /// <summary>
            /// Building the machine starts polling at once, so creating an instance is enough to
            /// begin device traffic.
            /// </summary>
            public DigitalIOStateMachine()
            {
                if (this.EndlessWorker == null)
                {
                    this.EndlessRun = true;
                    this.EndlessWorker = new BackgroundWorker();
                    // Cancellation is enabled on the worker, but the loop ends through
                    // StopMachineRequested rather than a cancellation check.
                    this.EndlessWorker.WorkerSupportsCancellation = true;
                    // Progress reporting must be enabled, because all results reach the UI side
                    // through ReportProgress.
                    this.EndlessWorker.WorkerReportsProgress = true;
                    this.EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    this.EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                }
                // Starts the worker immediately. Calling RunWorkerAsync again while it is still
                // busy would throw InvalidOperationException, which is why each machine starts
                // exactly once here.
                this.EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// Routes progress reports by their percentage code: 10 means a measurement window and
            /// 1 means a step change. Any other code is ignored.
            /// </summary>
            void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // Code 10 is used by the worker when a changed poll response has been parsed.
                    // The `as` cast yields null if UserState has any other type.
                    if (e.ProgressPercentage == 10)
                    {
                        MeasurementWindow_UDS_EventArgs myArgs = e.UserState as MeasurementWindow_UDS_EventArgs;
                        this.OnReadDataChanged(myArgs);
                    }
                    // Code 1 comes from the step reports before the EOL read and at the start of
                    // every poll cycle.
                    if (e.ProgressPercentage == 1)
                    {
                        ProgressStepsDigitalIO objSteps = e.UserState as ProgressStepsDigitalIO;
                        this.OnActualStepsChanged(objSteps);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from subscribers' handlers are caught and logged here, so they do
                    // not escape into the BackgroundWorker's callback.
                    VDT.BasicApplicationLayer.IO.Logging.Logger Log = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    Log.Log(ex);
                }
            }

            /// <summary>
            /// Schritte:
            ///         1.) Einlesen der EOL-Daten
            ///         2.) Endlosschleife der Measurement-Buffer
            ///             2.1 - Prüfen ob die Abfrage gestoppt werden muss
            ///             2.2 - Abrufen des Bytestrings und Konvertieren in die Measurement-Class
            ///         3.) Melden der Ergebnisse
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // Mapping from FLEX port keys to port settings, handed to CheckMeasurementResult
                // on every cycle. Its keys decide which ports of the parsed window get their
                // descriptions filled in.
                Dictionary<String, VDT.DiagnosticLayer.Measurement.FLEXport> Zuordnung = new Dictionary<string, VDT.DiagnosticLayer.Measurement.FLEXport>();
              
                EOLConfiguration EOLDaten = null;
                Communication Kom = null;

                // A new Communication object is created per worker run and used only on this
                // worker thread.
                Kom = new Communication();
                BackgroundWorker worker = sender as BackgroundWorker;
               
                // Called once before any EOL or poll request on this connection.
                Kom.GetSoftwareInfo();

                //1.) EOL-Daten und Flexzuordnung abholen.
                ProgressStepsDigitalIO step = new ProgressStepsDigitalIO();
                step.ActualState = ProgressStepDigitalIO.readEOL;
                // Reports the EOL step before the possibly slow EOL request, so the UI can show it
                // while the request runs.
                worker.ReportProgress(1, step);

                List<String> RequestedData = new List<string>();
                RequestedData.Add("4D"); //EOL-Data
                RequestedData.Add("4E"); //Flexzuordnung

                // Fetches both requested blocks in a single call; the result object carries
                // EOLdata when it succeeds.
                CommunicationResult EOLResult = Kom.GetEOLdata(worker, RequestedData);

                // A negative ResultState counts as failure. EOLDaten then stays null, and windows
                // are reported without EOL configuration attached.
                if (EOLResult.ResultState >= 0)
                {
                    EOLDaten = EOLResult.EOLdata;
                }

                // Cleared before the loop so the first poll response after start is always
                // reported.
                LastResult = "";
                do
                {
                    // The stop signal is checked only here, at the top of each cycle. A stop takes
                    // effect after the current poll and its sleeps, up to roughly half a second
                    // later.
                    if (StopMachineRequested.IsSet)
                    {
                        this.EndlessRun = false;
                    }
                    else
                    {
                        ProgressStepsDigitalIO DataSetStep = new ProgressStepsDigitalIO();
                        DataSetStep.ActualState = ProgressStepDigitalIO.readMeasurementWindows;
                        // Reported on every cycle, even when the data turns out unchanged, so
                        // subscribers get a pollData state about every 460 ms.
                        worker.ReportProgress(1, DataSetStep);

                        #region Measurement
                        try
                        {
                            // Sends the fixed request and waits for the response text in
                            // meResult.Result.
                            CommunicationResult meResult = Kom.DataPoll(null, MesswertFensterRequest);
                            Thread.Sleep(10);
                            // Change detection is on the raw response. Example: if two polls in a
                            // row return the same text, the second one is neither parsed nor
                            // reported. Failed polls are compared the same way.
                            if (LastResult != meResult.Result)
                            {
                                LastResult = meResult.Result;
                                // A failed or non-matching response still yields args, with an
                                // empty window, which are reported and overwrite the displayed
                                // states with that window's defaults.
                                MeasurementWindow_UDS_EventArgs e1 = CheckMeasurementResult(meResult, Zuordnung);
                                // The EOL configuration read at start is attached to every
                                // reported window, so the UI always receives it together with the
                                // port states.
                                if ((EOLDaten != null))
                                    e1.MeasurementData.EOLconfiguration = EOLDaten;
                                Thread.Sleep(10);
                                // Hands the args to ProgressChanged with code 10; the worker does
                                // not touch e1 after this point.
                                worker.ReportProgress(10, e1);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing poll or parse is logged, and the loop carries on after the
                            // normal pause, so a broken link is retried on every cycle.
                            VDT.BasicApplicationLayer.IO.Logging.Logger Log = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                            Log.Log(ex);
                        }
                        #endregion
                        // Sleeps on each cycle that was not stopped, including those that threw.
                        Thread.Sleep(this.MeasurementFrameRate);
                    }
                } while (this.EndlessRun);
            }

            /// <summary>
            /// Builds a measurement window from one poll response. Only a successful response whose
            /// trimmed text starts with "62" gets the SID and the port settings from the mapping;
            /// every other outcome gives a default window.
            /// </summary>
            private MeasurementWindow_UDS_EventArgs CheckMeasurementResult(CommunicationResult result, 
                Dictionary<String, VDT.DiagnosticLayer.Measurement.FLEXport> FLEXzuordnung)
            {
                try
                {
                    MeasurementWindow_UDS_EventArgs ret = new MeasurementWindow_UDS_EventArgs();
                    // Same success rule as the EOL read: a ResultState of zero or more counts as
                    // success.
                    if (result.ResultState >= 0)
                    {
                        // The trimmed text is written back into the passed result object.
                        // LastResult was already set from the untrimmed text.
                        result.Result = result.Result.Trim();

                        // A response shorter than two characters makes Substring throw
                        // ArgumentOutOfRangeException, and a null Result throws at Trim. Both land
                        // in the catch and return an empty window.
                        if (result.Result.Substring(0, 2).Equals("62"))
                        {
                            // The whole trimmed response string is stored as SID.
                            ret.MeasurementData.SID = result.Result;
                            // Each mapping entry is applied to the port whose key matches. Keys
                            // with no case below are skipped, and a port with no entry keeps its
                            // default settings.
                            foreach(String FlexID in FLEXzuordnung.Keys)
                            {
                                VDT.DiagnosticLayer.Measurement.FLEXport export = FLEXzuordnung[FlexID];

                                // Each case copies the same four fields, Inverted,
                                // PlugDescription, PortName and HiSideActive, into the matching
                                // port. The first twenty cases target InputStates and the last
                                // eight target OutputStates.
                                switch (FlexID)
                                {
                                    case "ABS":
                                        ret.MeasurementData.InputStates.ABS.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.ABS.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.ABS.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.ABS.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "ANS":
                                        ret.MeasurementData.InputStates.ANS.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.ANS.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.ANS.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.ANS.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    // The key "AUX_CON" fills the property named AUC_CON, so key
                                    // and property names differ here.
                                    case "AUX_CON":
                                        ret.MeasurementData.InputStates.AUC_CON.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.AUC_CON.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.AUC_CON.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.AUC_CON.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "BSB_IN":
                                        ret.MeasurementData.InputStates.BSB_IN.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.BSB_IN.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.BSB_IN.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.BSB_IN.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    // The key "RET_OFF" fills the RETFB_OFF property.
                                    case "RET_OFF":
                                        ret.MeasurementData.InputStates.RETFB_OFF.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.RETFB_OFF.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.RETFB_OFF.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.RETFB_OFF.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "FRCD_NEUT":
                                        ret.MeasurementData.InputStates.FRCD_NEUT.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.FRCD_NEUT.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.FRCD_NEUT.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.FRCD_NEUT.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "GEAR_ENBL":
                                        ret.MeasurementData.InputStates.GEAR_ENBL.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.GEAR_ENBL.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.GEAR_ENBL.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.GEAR_ENBL.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "KD":
                                        ret.MeasurementData.InputStates.KD.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.KD.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.KD.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.KD.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "RG_ENBL":
                                        ret.MeasurementData.InputStates.RG_ENBL.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.RG_ENBL.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.RG_ENBL.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.RG_ENBL.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "LIMP_HOME_V":
                                        ret.MeasurementData.InputStates.LIMP_HOME_V.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.LIMP_HOME_V.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.LIMP_HOME_V.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.LIMP_HOME_V.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "LIMP_HOME_R":
                                        ret.MeasurementData.InputStates.LIMP_HOME_R.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.LIMP_HOME_R.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.LIMP_HOME_R.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.LIMP_HOME_R.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "SP_SEL_1":
                                        ret.MeasurementData.InputStates.SP_SEL_1.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.SP_SEL_1.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.SP_SEL_1.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.SP_SEL_1.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "SP_SEL_2":
                                        ret.MeasurementData.InputStates.SP_SEL_2.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.SP_SEL_2.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.SP_SEL_2.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.SP_SEL_2.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "BSB_ACK":
                                        ret.MeasurementData.InputStates.BSB_ACK.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.BSB_ACK.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.BSB_ACK.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.BSB_ACK.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "FB1":
                                        ret.MeasurementData.InputStates.FB1.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.FB1.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.FB1.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.FB1.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "FB2":
                                        ret.MeasurementData.InputStates.FB2.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.FB2.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.FB2.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.FB2.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "FB3":
                                        ret.MeasurementData.InputStates.FB3.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.FB3.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.FB3.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.FB3.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "HB1":
                                        ret.MeasurementData.InputStates.HB1.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.HB1.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.HB1.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.HB1.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "HB2":
                                        ret.MeasurementData.InputStates.HB2.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.HB2.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.HB2.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.HB2.Port.HiSideActive = export.HiSideActive;
                                        break;
                                    case "HB3":
                                        ret.MeasurementData.InputStates.HB3.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.InputStates.HB3.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.InputStates.HB3.Port.PortName = export.PortName;
                                        ret.MeasurementData.InputStates.HB3.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    // From this case on, keys fill OutputStates instead of
                                    // InputStates.
                                    case "BRK_SIG":
                                        ret.MeasurementData.OutputStates.BRK_SIG.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.OutputStates.BRK_SIG.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.OutputStates.BRK_SIG.Port.PortName = export.PortName;
                                        ret.MeasurementData.OutputStates.BRK_SIG.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "BSB_OUT":
                                        ret.MeasurementData.OutputStates.BSB_OUT.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.OutputStates.BSB_OUT.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.OutputStates.BSB_OUT.Port.PortName = export.PortName;
                                        ret.MeasurementData.OutputStates.BSB_OUT.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "OIL_LVL_SIG":
                                        ret.MeasurementData.OutputStates.OIL_LVL_SIG.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PortName = export.PortName;
                                        ret.MeasurementData.OutputStates.OIL_LVL_SIG.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "RG_SIG":
                                        ret.MeasurementData.OutputStates.RG_SIG.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.OutputStates.RG_SIG.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.OutputStates.RG_SIG.Port.PortName = export.PortName;
                                        ret.MeasurementData.OutputStates.RG_SIG.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "SPD_SIG":
                                        ret.MeasurementData.OutputStates.SPD_SIG.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.OutputStates.SPD_SIG.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.OutputStates.SPD_SIG.Port.PortName = export.PortName;
                                        ret.MeasurementData.OutputStates.SPD_SIG.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "STRT_ENBL":
                                        ret.MeasurementData.OutputStates.STRT_ENBL.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.OutputStates.STRT_ENBL.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.OutputStates.STRT_ENBL.Port.PortName = export.PortName;
                                        ret.MeasurementData.OutputStates.STRT_ENBL.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "TACHO_SIG":
                                        ret.MeasurementData.OutputStates.TACHO_SIG.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.OutputStates.TACHO_SIG.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.OutputStates.TACHO_SIG.Port.PortName = export.PortName;
                                        ret.MeasurementData.OutputStates.TACHO_SIG.Port.HiSideActive = export.HiSideActive;
                                        break;

                                    case "TEMP_SIG":
                                        ret.MeasurementData.OutputStates.TEMP_SIG.Port.Inverted = export.Inverted;
                                        ret.MeasurementData.OutputStates.TEMP_SIG.Port.PlugDescription = export.PlugDescription;
                                        ret.MeasurementData.OutputStates.TEMP_SIG.Port.PortName = export.PortName;
                                        ret.MeasurementData.OutputStates.TEMP_SIG.Port.HiSideActive = export.HiSideActive;
                                        break;
                                }                                
                            }
                            return ret;
                        }
                        else
                        {
                            // A successful response that does not start with "62" gives a fresh
                            // default window.
                            ret.MeasurementData = new StandardMeasurementValueWindowDIWA();
                            return ret;
                        }
                    }
                    else
                    {
                        // A failed request also gives a fresh default window instead of null, so
                        // the caller can always dereference MeasurementData.
                        ret.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        return ret;
                    }
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger Log = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    Log.Log(ex);
                    // Any exception during parsing yields new args with an empty window, so the
                    // worker loop still has something to report.
                    return new MeasurementWindow_UDS_EventArgs();
                }
            }

            /// <summary>
            /// Can be called from any thread. It only sets the signal; the worker ends on its next
            /// loop check, not at once.
            /// </summary>
            public void StopMachine()
            {
                this.StopMachineRequested.Set();
            }

            /// <summary>
            /// Invokes the measurement subscribers on the thread that runs ProgressChanged.
            /// Exceptions thrown by subscribers are logged and then swallowed.
            /// </summary>
            protected virtual void OnReadDataChanged(MeasurementWindow_UDS_EventArgs Args)
            {
                try
                {
                    if (this.event_ReadMeasurementWindow_EventHandler != null)
                    {
                        this.event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Invokes the step subscribers; like OnReadDataChanged, it logs and swallows
            /// subscriber exceptions.
            /// </summary>
            protected virtual void OnActualStepsChanged(ProgressStepsDigitalIO Args)
            {
                try
                {
                    if (this.event_ProgressStepsDigitalIO_EventHandler != null)
                    {
                        this.event_ProgressStepsDigitalIO_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLogger.Log(ex);
                }
            }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Registered without default metadata; each control instance assigns its own window in the
        /// constructor, so instances do not share one object.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowProperty = DependencyProperty.Register(
            "MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTDigitalIOUDSControl));

        /// <summary>
        /// The window the control's view reads from. The measurement handler updates its members in
        /// place instead of assigning a new window.
        /// </summary>
        public StandardMeasurementValueWindowDIWA MeasurementWindow
        {
            get { return (StandardMeasurementValueWindowDIWA)this.GetValue(MeasurementWindowProperty); }
            set { this.SetValue(MeasurementWindowProperty, value); }
        }

        /// <summary>
        /// Static, so every instance of the control shares one machine and one polling loop. It is
        /// null after StopInternalStateMachine until the next constructor or Loaded call creates a
        /// new one.
        /// </summary>
        private static DigitalIOStateMachine internalStateMachine = null;

        /// <summary>
        /// The machine this control's handlers are attached to.
        /// </summary>
        private DigitalIOStateMachine subscribedStateMachine = null;

        #endregion

        #region UI Handling
        /// <summary>
        /// Creates the shared machine if none exists and subscribes this instance. Since the
        /// machine is constructed here on the UI thread, its progress reports, and so these
        /// handlers, run on that thread.
        /// </summary>
        public VDTDigitalIOUDSControl()
        {
            this.InitializeComponent();
            this.objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
            try
            {
                // Set before subscribing, so the measurement handler always finds a window to
                // write into.
                MeasurementWindow = new StandardMeasurementValueWindowDIWA();
                // We need a reference to the internalStateMachine of the DigitalIO for the events
                if ((internalStateMachine == null))
                {
                    internalStateMachine = new DigitalIOStateMachine();
                }

                // Every constructed control adds its own pair of handlers to the shared machine,
                // so one poll result updates every subscribed instance.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
                // Records which machine carries this instance's handlers, so Loaded can tell
                // whether it needs to subscribe again.
                this.subscribedStateMachine = internalStateMachine;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Lifecycle handling methods
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Needed after an Unloaded call has stopped and cleared the shared machine: Loaded
            // then creates a new one. The comparison below prevents a second subscription when
            // Loaded runs again for the same machine.
            try
            {
                if ((internalStateMachine == null))
                {
                    internalStateMachine = new DigitalIOStateMachine();
                }
                // Subscribes only when the shared machine differs from the one this instance last
                // attached to. Other instances stay attached to the old, stopped machine until
                // their own Loaded runs.
                if (this.subscribedStateMachine != internalStateMachine)
                {
                    internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                    internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
                    this.subscribedStateMachine = internalStateMachine;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Unloading any one instance stops the machine shared by all instances.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clean up the internalStateMachine
            this.StopInternalStateMachine();
        }

        /// <summary>
        /// Maps each worker step to a DigitalIOStates value and re-raises it through
        /// OnStateChanged. A null step would throw at the first comparison, and that exception is
        /// caught and logged.
        /// </summary>
        void internalStateMachine_event_ProgressStepsDigitalIO_EventHandler(object sender, ProgressStepsDigitalIO e)
        {
            try
            {
                if (e.ActualState == ProgressStepDigitalIO.readDataSet)
                {
                    //Datensatz holen
                    DigitalIO_StateChangedEvent objReadDataSet = new DigitalIO_StateChangedEvent();
                    objReadDataSet.State = DigitalIOStates.readDataset;
                    OnStateChanged(objReadDataSet);
                }
                
                if (e.ActualState == ProgressStepDigitalIO.readEOL)
                {
                    //EOL-Daten holen
                    DigitalIO_StateChangedEvent objReadEOLStep = new DigitalIO_StateChangedEvent();
                    objReadEOLStep.State = DigitalIOStates.readEOL;
                    OnStateChanged(objReadEOLStep);
                }

                if (e.ActualState == ProgressStepDigitalIO.readMeasurementWindows)
                {
                    // Measurement
                    
                    DigitalIO_StateChangedEvent objMeasurement = new DigitalIO_StateChangedEvent();
                    objMeasurement.State = DigitalIOStates.pollData;
                    OnStateChanged(objMeasurement);
                }
            }
            catch (Exception ex)
            {
                VDT.BasicApplicationLayer.IO.Logging.Logger Log = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                Log.Log(ex);
            }
        }

        /// <summary>
        /// Copies the 20 input states, the 8 output states and the EOL configuration from the
        /// parsed window into the existing MeasurementWindow object, so the dependency property
        /// keeps the same instance. A null args or window throws, and the exception is caught and
        /// logged.
        /// </summary>
        void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_UDS_EventArgs e)
        {
            try
            {
                //Measurement
               

                this.MeasurementWindow.InputStates.ABS = e.MeasurementData.InputStates.ABS;
                this.MeasurementWindow.InputStates.ANS = e.MeasurementData.InputStates.ANS;
                this.MeasurementWindow.InputStates.AUC_CON = e.MeasurementData.InputStates.AUC_CON;
                this.MeasurementWindow.InputStates.BSB_ACK = e.MeasurementData.InputStates.BSB_ACK;
                this.MeasurementWindow.InputStates.BSB_IN = e.MeasurementData.InputStates.BSB_IN;
                this.MeasurementWindow.InputStates.FB1 = e.MeasurementData.InputStates.FB1;
                this.MeasurementWindow.InputStates.FB2 = e.MeasurementData.InputStates.FB2;
                this.MeasurementWindow.InputStates.FB3 = e.MeasurementData.InputStates.FB3;
                this.MeasurementWindow.InputStates.FRCD_NEUT = e.MeasurementData.InputStates.FRCD_NEUT;
                this.MeasurementWindow.InputStates.GEAR_ENBL = e.MeasurementData.InputStates.GEAR_ENBL;
                this.MeasurementWindow.InputStates.HB1 = e.MeasurementData.InputStates.HB1;
                this.MeasurementWindow.InputStates.HB2 = e.MeasurementData.InputStates.HB2;
                this.MeasurementWindow.InputStates.HB3 = e.MeasurementData.InputStates.HB3;
                this.MeasurementWindow.InputStates.KD = e.MeasurementData.InputStates.KD;
                this.MeasurementWindow.InputStates.LIMP_HOME_R = e.MeasurementData.InputStates.LIMP_HOME_R;
                this.MeasurementWindow.InputStates.LIMP_HOME_V = e.MeasurementData.InputStates.LIMP_HOME_V;
                this.MeasurementWindow.InputStates.RETFB_OFF = e.MeasurementData.InputStates.RETFB_OFF;
                this.MeasurementWindow.InputStates.RG_ENBL = e.MeasurementData.InputStates.RG_ENBL;
                this.MeasurementWindow.InputStates.SP_SEL_1 = e.MeasurementData.InputStates.SP_SEL_1;
                this.MeasurementWindow.InputStates.SP_SEL_2 = e.MeasurementData.InputStates.SP_SEL_2;

                // Output states are copied by reference, just like the inputs above.
                this.MeasurementWindow.OutputStates.BRK_SIG = e.MeasurementData.OutputStates.BRK_SIG;
                this.MeasurementWindow.OutputStates.BSB_OUT = e.MeasurementData.OutputStates.BSB_OUT;
                this.MeasurementWindow.OutputStates.OIL_LVL_SIG = e.MeasurementData.OutputStates.OIL_LVL_SIG;
                this.MeasurementWindow.OutputStates.RG_SIG = e.MeasurementData.OutputStates.RG_SIG;
                this.MeasurementWindow.OutputStates.SPD_SIG = e.MeasurementData.OutputStates.SPD_SIG;
                this.MeasurementWindow.OutputStates.STRT_ENBL = e.MeasurementData.OutputStates.STRT_ENBL;
                this.MeasurementWindow.OutputStates.TACHO_SIG = e.MeasurementData.OutputStates.TACHO_SIG;
                this.MeasurementWindow.OutputStates.TEMP_SIG = e.MeasurementData.OutputStates.TEMP_SIG;
                // Copied even when it is null, as it is after a failed EOL read or for a window
                // built from a failed poll.
                this.MeasurementWindow.EOLconfiguration = e.MeasurementData.EOLconfiguration;

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Signals the shared machine to stop and clears the static field, so the next constructor
        /// or Loaded call starts a fresh machine with a new connection and a new EOL read.
        /// </summary>
        public void StopInternalStateMachine()
        {
            try
            {
                if ((internalStateMachine != null))
                {
                    internalStateMachine.StopMachine();
                    // The stopped machine's worker may still be finishing its last cycle after the
                    // field has been cleared.
                    internalStateMachine = null;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }


        /// <summary>
        /// Forwards a state change to subscribers of DigitalIO_UDS_StateChangedEvent. Exceptions
        /// thrown by subscribers are logged and do not reach the step handler.
        /// </summary>
        protected virtual void OnStateChanged(DigitalIO_StateChangedEvent Args)
        {
            try
            {
                if (this.DigitalIO_UDS_StateChangedEvent != null)
                {
                    this.DigitalIO_UDS_StateChangedEvent(this, Args);
                }

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        #endregion
    }
}
