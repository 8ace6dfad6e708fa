/*
 * Shows live measurement values and three lists of blocking reasons, fed by one background polling
 * machine that all instances share through a static field. The first control constructed creates
 * MonitorStatemachine. Its BackgroundWorker first builds a table of port descriptions, from a
 * dataset for some software identifiers or from EOL pages for all others. It then polls a
 * measurement request in a loop and reports only replies that differ from the one before. The
 * control copies each reported window field by field into MeasurementWindow, maps each reported
 * phase onto TransmissionMonitor_StateChangedEvent, and rebuilds the reason tickers from texts
 * loaded on Loaded. The buttons and the Unloaded handler create, restart or stop the shared
 * machine, and it is stopped only once no control listens any more.
 */
namespace CallaRel.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using VDT.ApplicationFramework.CommunicationLayer;
    using VDT.BasicApplicationLayer.IO.Logging;
    using VDT.DiagnosticLayer.Defines;
    using VDT.DiagnosticLayer.EOL.Observable;
    using VDT.DiagnosticLayer.Measurement;
    using VDT.DiagnosticLayer.Measurement.KWP;
    using VDT.DiagnosticLayer.VDDFile;

    /// <summary>
    /// Interaktionslogik für VDTTransmissionMonitorDIWAKWPControl.xaml
    /// </summary>
    public partial class VDTTransmissionMonitorDIWAKWPControl : UserControl
    {
        #region "Okzellen"

        /// <summary>DependencyProperty as the backing store for MeasurementWindow.</summary>
        public static readonly DependencyProperty MeasurementWindowProperty = DependencyProperty.Register("MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTTransmissionMonitorDIWAKWPControl));

        /// <summary>
        /// Shared by every instance of this control. It is created by the first constructor or by
        /// AttachInternalStateMachine, and set back to null by StopInternalStateMachine. The next
        /// attach then builds a fresh machine, and building one starts its worker at once.
        /// </summary>
        private static MonitorStatemachine internalStateMachine = null;

        /// <summary>
        /// Created before the constructor's try block, so every catch in this class can log through
        /// it, including the one in the constructor itself.
        /// </summary>
        private VDT.BasicApplicationLayer.IO.Logging.Logger objLogger;

        /// <summary>
        /// Heading texts shown above each reason list. They stay null until GetMessageTexts runs
        /// from UserControl_Loaded.
        /// </summary>
        private string TXTPreventReasonsANS;
        private string TXTPreventReasonsGearAcceptance;
        private string TXTPreventReasonsRetarderBraking;
        /// <summary>
        /// These three tables map a reason code to its display text. GetMessageTexts fills them for
        /// codes 0 to 31 that have a non-empty resource text. The reason handlers look codes up
        /// here, so they rely on Loaded having run first.
        /// </summary>
        private Dictionary<int, string> TXTPreventativeReasonANS_Reasons;
        private Dictionary<int, string> TXTPreventReasonsGearAcceptance_Reasons;
        private Dictionary<int, string> TXTPreventReasonsRetarderBraking_Reasons;

        #endregion "Okzellen"

        #region "Constructors"

        /// <summary>
        /// Initializes a new instance of the <see cref="VDTTransmissionMonitorDIWAKWPControl"/> class.
        /// </summary>
        public VDTTransmissionMonitorDIWAKWPControl()
        {
            // Builds the XAML tree, so the named tickers and grid rows that the handlers below
            // touch exist from here on.
            this.InitializeComponent();

            objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();

            try
            {
                // The dependency property is registered without metadata and so has no default
                // value. Each instance gets its own window object here, and the Reasons
                // subscriptions below attach to that object.
                this.MeasurementWindow = new StandardMeasurementValueWindowDIWA();
                // Only the first control creates the machine. Constructing it calls
                // RunWorkerAsync, so polling starts as soon as a control is created, before any
                // button is pressed.
                if (internalStateMachine == null)
                {
                    internalStateMachine = new MonitorStatemachine();
                }
                // Subscribes this instance to both events. AttachInternalStateMachine later
                // removes and re-adds the same handlers, so Loaded does not leave a second
                // subscription behind.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
                // Subscribes to the Reasons objects of this instance's window. The data handler
                // copies only PreventativeList into these same objects rather than replacing them,
                // which keeps these subscriptions attached to the objects that change.
                MeasurementWindow.ReasonsANS.PropertyChanged += ReasonsANS_PropertyChanged;
                MeasurementWindow.ReasonsGearAcceptance.PropertyChanged += ReasonsGearAcceptance_PropertyChanged;
                MeasurementWindow.ReasonsRetarderBraking.PropertyChanged += ReasonsRetarderBraking_PropertyChanged;
            }
            catch (Exception exp2)
            {
                objLogger.Log(exp2);
            }
        }

        #endregion "Constructors"

        #region "Events"

        /// <summary>Occurs when [state changed event].</summary>
        public event TransmissionMonitorKWPStateChanged TransmissionMonitor_StateChangedEvent;

        #endregion "Events"

        #region "Properties"

        /// <summary>Gets or sets the measurement window.</summary>
        /// <value>The measurement window.</value>
        public StandardMeasurementValueWindowDIWA MeasurementWindow
        {
            set { this.SetValue(MeasurementWindowProperty, value); }
            get
            {
                return (StandardMeasurementValueWindowDIWA)this.GetValue(MeasurementWindowProperty);
            }
        }

        #endregion "Properties"

        #region "Control Events"

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each ticker starts empty and its grid row is collapsed to zero height. A row opens
            // only when a reason handler finds at least one known code.
            MessageTickerGearReasons.Clear();
            GridRowGearResons.Height = new GridLength(0);

            MessageTickerRetarderReasons.Clear();
            GridRowRetarderResons.Height = new GridLength(0);

            MessageTickerANSReasons.Clear();
            GridRowANSResons.Height = new GridLength(0);

            // Rebuilds the heading texts and code tables on every load, before the machine is
            // attached.
            this.GetMessageTexts();

            // Makes sure the shared machine exists and that this instance is subscribed exactly
            // once. This matters after an earlier unload or stop has set the machine to null.
            this.AttachInternalStateMachine();
        }

        /// <summary>
        /// On unload this instance leaves the shared machine; the machine is stopped and dropped
        /// only when no other instance listens to it. The next load then builds a new one.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // When the machine is already null, the code skips ahead to StopInternalStateMachine,
            // which then does nothing.
            if (internalStateMachine != null)
            {
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= internalStateMachine_event_ReadMeasurementWindow_EventHandler;
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler -= internalStateMachine_event_ProgressStepsDigitalIO_EventHandler;
                // HasListeners checks only the measurement event. Any other control still
                // subscribed keeps the machine running, and this control just leaves it.
                if (internalStateMachine.HasListeners)
                {
                    return;
                }
            }
            // No listener is left, so the worker is asked to stop and the static field is cleared.
            this.StopInternalStateMachine();
        }

        /// <summary>
        /// Creates the shared machine if none exists and makes sure this instance is subscribed once.
        /// </summary>
        private void AttachInternalStateMachine()
        {
            try
            {
                // Construction starts polling immediately, so calling this from Loaded or
                // ReadData_Click is enough to get data flowing again after a stop.
                if (internalStateMachine == null)
                {
                    internalStateMachine = new MonitorStatemachine();
                }
                // Removing a handler that is not subscribed has no effect. Removing before adding
                // therefore keeps exactly one subscription per event, however often Loaded or the
                // read button run.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= internalStateMachine_event_ReadMeasurementWindow_EventHandler;
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += internalStateMachine_event_ReadMeasurementWindow_EventHandler;
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler -= internalStateMachine_event_ProgressStepsDigitalIO_EventHandler;
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += internalStateMachine_event_ProgressStepsDigitalIO_EventHandler;
            }
            catch (Exception exp2)
            {
                objLogger.Log(exp2);
            }
        }

        #endregion "Control Events"

        #region "Functions"

        private void GetMessageTexts()
        {
            // Opens the shared message resources. GetString looks keys up for the current UI
            // culture and returns null when a key does not exist.
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(global::VDT.Localization.Resources.Messages).Assembly);

            TXTPreventReasonsANS = temp.GetString("NoANS");
            TXTPreventReasonsGearAcceptance = temp.GetString("NoGear");
            TXTPreventReasonsRetarderBraking = temp.GetString("NoRet");

            TXTPreventativeReasonANS_Reasons = new Dictionary<int, string>();
            TXTPreventReasonsGearAcceptance_Reasons = new Dictionary<int, string>();
            TXTPreventReasonsRetarderBraking_Reasons = new Dictionary<int, string>();

            // Codes 0 to 31 are looked up with a two-digit suffix. For example, i = 7 gives the
            // keys NoANS07, NoRet07 and NoGear07. Codes outside this range never get a text and
            // are therefore never shown.
            for (int i = 0; i < 32; i++)
            {
                string Var_ANS = temp.GetString("NoANS" + i.ToString("00"));
                string Var_Ret = temp.GetString("NoRet" + i.ToString("00"));
                string Var_Gear = temp.GetString("NoGear" + i.ToString("00"));

                // Missing or empty texts are left out of the table. A code without a text is then
                // skipped by the reason handlers and does not count toward the row height.
                if (!string.IsNullOrEmpty(Var_ANS))
                {
                    TXTPreventativeReasonANS_Reasons.Add(i, Var_ANS);
                }
                if (!string.IsNullOrEmpty(Var_Ret))
                {
                    TXTPreventReasonsRetarderBraking_Reasons.Add(i, Var_Ret);
                }
                if (!string.IsNullOrEmpty(Var_Gear))
                {
                    TXTPreventReasonsGearAcceptance_Reasons.Add(i, Var_Gear);
                }
            }
        }

        #region "Statemachine"

        /// <summary>
        /// Runs on the UI thread, because the machine raises this event from
        /// BackgroundWorker.ProgressChanged and its worker is started from UI code.
        /// </summary>
        private void internalStateMachine_event_ProgressStepsDigitalIO_EventHandler(object sender, ProgressStepsDigitalIO e)
        {
            try
            {
                // Maps the three machine phases onto the public state values: readDataSet to
                // readDataset, readEOL to readEOL, and readMeasurementWindows to pollData. Any
                // other phase raises no event.
                if (e.ActualState == ProgressStepDigitalIO.readDataSet)
                {
                    // Argument erstellen und Event aufrufen
                    DigitalIO_StateChangedEvent args = new DigitalIO_StateChangedEvent();
                    args.State = DigitalIOStates.readDataset;
                    OnStateChanged(args);
                }

                if (e.ActualState == ProgressStepDigitalIO.readEOL)
                {
                    // Argument erstellen und Event aufrufen
                    DigitalIO_StateChangedEvent args = new DigitalIO_StateChangedEvent();
                    args.State = DigitalIOStates.readEOL;
                    OnStateChanged(args);
                }

                if (e.ActualState == ProgressStepDigitalIO.readMeasurementWindows)
                {
                    // Argument erstellen und Event aufrufen
                    DigitalIO_StateChangedEvent args = new DigitalIO_StateChangedEvent();
                    args.State = DigitalIOStates.pollData;
                    OnStateChanged(args);
                }
            }
            catch (Exception exp2)
            {
                objLogger.Log(exp2);
            }
        }

        /// <summary>
        /// Also runs on the UI thread through ProgressChanged. It copies the parsed values into the
        /// window that the XAML binds to, instead of replacing the window object.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_KWP1_EventArgs e)
        {
            try
            {
                // Nothing checks for null along this chain. A failure in any copy is logged, and
                // the fields assigned before it keep their new values.
                this.MeasurementWindow.AcceleratorPedalPosition = e.MeasurementData.AcceleratorPedalPosition;
                this.MeasurementWindow.BMAN = e.MeasurementData.BMAN;
                this.MeasurementWindow.BrakePedalPosition = e.MeasurementData.BrakePedalPosition;
                this.MeasurementWindow.BrakingActualTorque = e.MeasurementData.BrakingActualTorque;
                this.MeasurementWindow.BrakingNominalTorque = e.MeasurementData.BrakingNominalTorque;
                this.MeasurementWindow.EngineSpeed = e.MeasurementData.EngineSpeed;
                this.MeasurementWindow.EngineTorque = e.MeasurementData.EngineTorque;
                this.MeasurementWindow.GearRangeSelector = e.MeasurementData.GearRangeSelector;
                this.MeasurementWindow.InputStates = e.MeasurementData.InputStates;
                this.MeasurementWindow.LastCurrentErrorLocation = e.MeasurementData.LastCurrentErrorLocation;
                this.MeasurementWindow.LastCurrentErrorType = e.MeasurementData.LastCurrentErrorType;
                this.MeasurementWindow.LastCurrentStatusDTC = e.MeasurementData.LastCurrentStatusDTC;
                this.MeasurementWindow.OperationState = e.MeasurementData.OperationState;
                this.MeasurementWindow.OutputSpeed = e.MeasurementData.OutputSpeed;
                this.MeasurementWindow.OutputStates = e.MeasurementData.OutputStates;
                // Only the list is copied, so the Reasons objects subscribed in the constructor
                // stay in place. Any PropertyChanged they raise reaches the three reason handlers
                // below.
                this.MeasurementWindow.ReasonsANS.PreventativeList = e.MeasurementData.ReasonsANS.PreventativeList;
                this.MeasurementWindow.ReasonsGearAcceptance.PreventativeList = e.MeasurementData.ReasonsGearAcceptance.PreventativeList;
                this.MeasurementWindow.ReasonsRetarderBraking.PreventativeList = e.MeasurementData.ReasonsRetarderBraking.PreventativeList;
                this.MeasurementWindow.RetarderLeverPosition = e.MeasurementData.RetarderLeverPosition;
                this.MeasurementWindow.RetarderOilTemperature = e.MeasurementData.RetarderOilTemperature;
                this.MeasurementWindow.SMAN = e.MeasurementData.SMAN;
                this.MeasurementWindow.SolenoidStates = e.MeasurementData.SolenoidStates;
                this.MeasurementWindow.SpeedSensorF1 = e.MeasurementData.SpeedSensorF1;
                this.MeasurementWindow.SpeedSensorF2 = e.MeasurementData.SpeedSensorF2;
                this.MeasurementWindow.SpeedSensorF3 = e.MeasurementData.SpeedSensorF3;
                this.MeasurementWindow.SpeedSensorF4 = e.MeasurementData.SpeedSensorF4;
                this.MeasurementWindow.TransmissionOilTemperature = e.MeasurementData.TransmissionOilTemperature;
                this.MeasurementWindow.TurbineSpeed = e.MeasurementData.TurbineSpeed;
                this.MeasurementWindow.VehicleSpeed = e.MeasurementData.VehicleSpeed;
            }
            catch (Exception exp2)
            {
                objLogger.Log(exp2);
            }
        }

        #endregion "Statemachine"

        #region "Reasons Measurement"

        /// <summary>
        /// Rebuilds the retarder ticker from the current code list. A heading line comes first,
        /// then one line for each code that has a text in the table.
        /// </summary>
        private void ReasonsRetarderBraking_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            MessageTickerRetarderReasons.Clear();

            int count = 0;
            // A null or empty list falls through with count still 0, and the row is then
            // collapsed.
            if (MeasurementWindow.ReasonsRetarderBraking.PreventativeList != null && MeasurementWindow.ReasonsRetarderBraking.PreventativeList.Count > 0)
            {
                // The heading is added as soon as the list is non-empty, even before any code has
                // been matched. The else branch below removes it again when nothing matched.
                MessageTickerRetarderReasons.NewMessage(TXTPreventReasonsRetarderBraking, ZenririxDiagnosticThemes.StateIcons.Error);

                foreach (int resons in MeasurementWindow.ReasonsRetarderBraking.PreventativeList)
                {
                    // Codes that have no loaded text are skipped silently and not counted.
                    if (TXTPreventReasonsRetarderBraking_Reasons.ContainsKey(resons) == true)
                    {
                        MessageTickerRetarderReasons.NewMessage(TXTPreventReasonsRetarderBraking_Reasons[resons], ZenririxDiagnosticThemes.StateIcons.None);
                        count++;
                    }
                }
            }
            // The row height counts only matched codes. For example, codes {3, 40, 5} where only 3
            // and 5 have texts give count = 2.
            if (count > 0)
            {
                // There is one 40-unit line for the heading plus one for each matched code. Count
                // 2 gives (2 + 1) * 40 = 120.
                GridRowRetarderResons.Height = new GridLength((count + 1) * 40);
            }
            else
            {
                // This clears again to drop the heading when the list was non-empty but held only
                // unknown codes, and then hides the row.
                MessageTickerRetarderReasons.Clear();
                GridRowRetarderResons.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Same steps as the retarder handler, applied to the gear list, its heading and its table.
        /// </summary>
        private void ReasonsGearAcceptance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            MessageTickerGearReasons.Clear();

            int count = 0;
            if (MeasurementWindow.ReasonsGearAcceptance.PreventativeList != null && MeasurementWindow.ReasonsGearAcceptance.PreventativeList.Count > 0)
            {
                MessageTickerGearReasons.NewMessage(TXTPreventReasonsGearAcceptance, ZenririxDiagnosticThemes.StateIcons.Error);

                foreach (int resons in MeasurementWindow.ReasonsGearAcceptance.PreventativeList)
                {
                    if (TXTPreventReasonsGearAcceptance_Reasons.ContainsKey(resons) == true)
                    {
                        MessageTickerGearReasons.NewMessage(TXTPreventReasonsGearAcceptance_Reasons[resons], ZenririxDiagnosticThemes.StateIcons.None);
                        count++;
                    }
                }
            }
            // With one matched gear code the row becomes (1 + 1) * 40 = 80. With no match the row
            // collapses to 0.
            if (count > 0)
            {
                GridRowGearResons.Height = new GridLength((count + 1) * 40);
            }
            else
            {
                MessageTickerGearReasons.Clear();
                GridRowGearResons.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Same steps as the retarder handler, applied to the ANS list. Its table is the field
        /// named TXTPreventativeReasonANS_Reasons.
        /// </summary>
        private void ReasonsANS_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            MessageTickerANSReasons.Clear();

            int count = 0;
            if (MeasurementWindow.ReasonsANS.PreventativeList != null && MeasurementWindow.ReasonsANS.PreventativeList.Count > 0)
            {
                MessageTickerANSReasons.NewMessage(TXTPreventReasonsANS, ZenririxDiagnosticThemes.StateIcons.Error);

                foreach (int resons in MeasurementWindow.ReasonsANS.PreventativeList)
                {
                    if (TXTPreventativeReasonANS_Reasons.ContainsKey(resons) == true)
                    {
                        MessageTickerANSReasons.NewMessage(TXTPreventativeReasonANS_Reasons[resons], ZenririxDiagnosticThemes.StateIcons.None);
                        count++;
                    }
                }
            }
            // The height rule matches the other two handlers: (count + 1) * 40 when at least one
            // code is known, otherwise 0.
            if (count > 0)
            {
                GridRowANSResons.Height = new GridLength((count + 1) * 40);
            }
            else
            {
                MessageTickerANSReasons.Clear();
                GridRowANSResons.Height = new GridLength(0);
            }
        }

        #endregion "Reasons Measurement"

        /// <summary>
        /// Stops the internal state machine.
        /// </summary>
        public void StopInternalStateMachine()
        {
            try
            {
                // Signals the worker and drops the static reference at once. The worker leaves its
                // loop only when it next checks the stop event, which can take up to one poll
                // cycle.
                if (internalStateMachine != null)
                {
                    internalStateMachine.StopMachine();
                    // After this, AttachInternalStateMachine creates a new machine, whose worker
                    // runs its own setup again. The old machine's loop ends on its own.
                    internalStateMachine = null;
                }
            }
            catch (Exception exp2)
            {
                objLogger.Log(exp2);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:StateChanged" /> event.
        /// </summary>
        /// <param name="Args">The <see cref="DigitalIO_StateChangedEvent" /> instance containing the event data.</param>
        protected virtual void OnStateChanged(DigitalIO_StateChangedEvent Args)
        {
            // Exceptions thrown by subscribers are caught and logged here, so they do not reach
            // the machine's progress handler.
            try
            {
                // Wenn Eventhandler gesetzt ist
                if (TransmissionMonitor_StateChangedEvent != null)
                {
                    TransmissionMonitor_StateChangedEvent(this, Args);
                }
            }
            catch (Exception exp2)
            {
                objLogger.Log(exp2);
            }
        }

        #region "Sonstige Events"

        private void ReadData_Click(object sender, RoutedEventArgs e)
        {
            // A machine released by stop or unload is created again here. StartMachine only
            // calls RunWorkerAsync when the worker is not busy.
            this.AttachInternalStateMachine();
            // AttachInternalStateMachine logs its failures instead of throwing, so the machine can
            // still be null at this point.
            if (internalStateMachine != null)
            {
                // Clears any stop request and sets EndlessRun again. A worker that is still busy
                // then keeps polling instead of being started a second time.
                internalStateMachine.StartMachine();
            }
        }

        /// <summary>
        /// Stops the shared machine for every control that uses it, not only for this one.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            this.StopInternalStateMachine();
        }

        #endregion "Sonstige Events"

        /// <summary>
        /// Trennklasse für das Multithread handling.
        /// </summary>
        internal class MonitorStatemachine
        {
            /// <summary>
            /// Variable, um die Maschine von außen zu beenden
            /// </summary>
            private System.Threading.ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);

            /// <summary>
            /// Hintergrundaufgabe
            /// </summary>
            private System.ComponentModel.BackgroundWorker EndlessWorker;

            /// <summary>
            /// Letztes Ergebnis der Messfensterabfrage
            /// </summary>
            private string LastResult = "";

            /// <summary>Variable, um den internen Endlosworker anzuhalten</summary>
            private bool EndlessRun = true;

            /// <summary>Pausenzeit des Endlosworkers</summary>
            private int MeasurementFrameRate = 550;

            /// <summary>
            /// Messwertfenster-Request.
            /// </summary>
            private string MesswertFensterRequest = "21 02";

            /// <summary>Occurs when [event read measurement window event handler].</summary>
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            /// <summary>Occurs when [event progress steps digital IO event handler].</summary>
            public event ProgressDigitalIO event_ProgressStepsDigitalIO_EventHandler;

            /// <summary>Gets whether a control still listens to the measurement data.</summary>
            internal bool HasListeners
            {
                // Only the measurement event is checked. A control subscribed just to the progress
                // event does not count as a listener.
                get { return event_ReadMeasurementWindow_EventHandler != null; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MonitorStatemachine" /> class.
            /// </summary>
            public MonitorStatemachine()
            {
                // The worker field has no initializer, so this branch runs on every construction.
                // It wires DoWork and ProgressChanged before the unconditional RunWorkerAsync
                // below starts the worker.
                if (this.EndlessWorker == null)
                {
                    this.EndlessRun = true;
                    this.EndlessWorker = new System.ComponentModel.BackgroundWorker();
                    this.EndlessWorker.WorkerSupportsCancellation = true;
                    // Progress reporting is the only path back to the UI. ReportProgress(1, ...)
                    // carries a phase and ReportProgress(10, ...) carries a measurement window.
                    this.EndlessWorker.WorkerReportsProgress = true;
                    this.EndlessWorker.DoWork += EndlessWorker_DoWork;
                    this.EndlessWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                }

                // Startet den Endlos-Worker für regelmäßigen Werteabgleich von Maschine und EOL
                this.EndlessWorker.RunWorkerAsync();
            }

            #region "Functions"

            /// <summary>Stops the machine.</summary>
            public void StopMachine()
            {
                // Only sets the event. The polling loop reads it at the top of each cycle and then
                // clears EndlessRun, so the worker finishes on its own.
                StopMachineRequested.Set();
            }

            /// <summary>Starts the machine.</summary>
            public void StartMachine()
            {
                // Startet den Endlos-Worker für regelmäßigen Werteabgleich von Maschine und EOL
                StopMachineRequested.Reset();
                // EndlessRun is set back to true, so a restarted DoWork keeps polling.
                this.EndlessRun = true;
                // RunWorkerAsync throws when the worker is busy, so it is called only for a worker
                // that has already finished. A running worker picks up the reset event and the
                // restored EndlessRun instead.
                if (!this.EndlessWorker.IsBusy)
                {
                    this.EndlessWorker.RunWorkerAsync();
                }
            }

            #region "Hintergrundaufgabe"

            /// <summary>Gibt den Fortschritt des EndlessWorkers an die Ereignisse weiter.</summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs" /> instance containing the event data.</param>
            private void EndlessWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
            {
                try
                {
                    // The number only tags the payload type. Ten carries a
                    // MeasurementWindow_KWP1_EventArgs and one carries a ProgressStepsDigitalIO,
                    // matching the ReportProgress calls in DoWork.
                    if (e.ProgressPercentage == 10)
                    {
                        // The as cast gives null when the payload has a different type. That null
                        // is passed on to subscribers.
                        MeasurementWindow_KWP1_EventArgs data = e.UserState as MeasurementWindow_KWP1_EventArgs;
                        OnReadDataChanged(data);
                    }
                    if (e.ProgressPercentage == 1)
                    {
                        ProgressStepsDigitalIO steps = e.UserState as ProgressStepsDigitalIO;
                        OnActualStepsChanged(steps);
                    }
                }
                catch (Exception exp6)
                {
                    new Logger().Log(exp6);
                }
            }

            /// <summary>Eigentlicher workercode von EndlessWorker</summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs" /> instance containing the event data.</param>
            private void EndlessWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                // Maps a port key to its description for the whole DoWork run. It is filled once
                // during setup and then read on every poll by CheckMeasurementResult. It stays
                // empty on the EOL path or when no dataset is available.
                Dictionary<string, FLEXport> FlexPorts = new Dictionary<string, FLEXport>();
                EOLConfiguration eolconfiguration = null;
                Communication objCommunication = null;
                objCommunication = new Communication();
                System.ComponentModel.BackgroundWorker objBackgroundWorker = sender as System.ComponentModel.BackgroundWorker;
                // The software string decides the setup path. Identifiers that contain one of the
                // listed markers read the dataset, and all others read EOL pages.
                string MS = objCommunication.GetSoftwareInfo();
                if (MS.Contains("E300-D2") || MS.Contains("E300.1-D5.0.") || MS.Contains("E300.1-D5.1.") || MS.Contains("E300.1-D5.2.") || MS.Contains("E300.1-D5.3.") || MS.Contains("E300.1-D5.4.") || MS.Contains("E300.1-D5.5.") || MS.Contains("E300.1-D5.6.") || MS.Contains("E300.1-D5.7."))
                {
                    ProgressStepsDigitalIO changeEventArgs = new ProgressStepsDigitalIO();
                    changeEventArgs.ActualState = ProgressStepDigitalIO.readDataSet;
                    // Phase one is reported before the dataset is read. The UI maps it to the
                    // readDataset state.
                    objBackgroundWorker.ReportProgress(1, changeEventArgs);
                    VDDFileData DataList = new VDDFileManager().GetVDDData(MS, false);
                    // The dataset is used only when it is non-null, flagged OK and non-empty.
                    // Otherwise no port entries are built and polling starts with an empty table.
                    if (DataList != null && DataList.DataIsOK && DataList.VDDDataList != null && DataList.VDDDataList.Count > 0)
                    {
                        DataList.VDDDataList.ForEach(delegate(VDDFileEntrie Entrie)
                        {
                            // Byte width per variable type: SWORD and BYTE take 1, UHWORD and
                            // UWORD take 2, FWORD and SLWORD take 4. Any other type takes 0, and
                            // its entry is skipped.
                            int lenght = 0;
                            switch (Entrie.VariablenTyp)
                            {
                                case CVariables.SWORD:
                                    {
                                        lenght = 1;
                                        break;
                                    }

                                case CVariables.BYTE:
                                    {
                                        lenght = 1;
                                        break;
                                    }

                                case CVariables.UHWORD:
                                    {
                                        lenght = 2;
                                        break;
                                    }

                                case CVariables.UWORD:
                                    {
                                        lenght = 2;
                                        break;
                                    }

                                case CVariables.FWORD:
                                    {
                                        lenght = 4;
                                        break;
                                    }

                                case CVariables.SLWORD:
                                    {
                                        lenght = 4;
                                        break;
                                    }

                                default:
                                    {
                                        lenght = 0;
                                        break;
                                    }
                            }
                            // The read length covers the whole array. For example, a UWORD with
                            // ArraySize 3 gives 2 * 3 = 6 bytes.
                            lenght *= Entrie.ArraySize;
                            if (lenght > 0)
                            {
                                int AddressHex = Entrie.VariableStartAdr;
                                // The request is the prefix 23 followed by the address and the
                                // length, each split into spaced byte pairs by Int2Hex. Address
                                // 0x1234 with length 2 gives "23 12 34 02".
                                string Request = "23 " + Int2Hex(AddressHex) + " " + Int2Hex(lenght);
                                // Only variables whose names contain FLEXI or FLEXO are read here.
                                // All other entries in the dataset are ignored.
                                if (Entrie.VariableName.Contains("FLEXI"))
                                {
                                    CommunicationResult result1 = objCommunication.DataPoll(null, Request);
                                    // The reply must start with 63 and be exactly 8 characters, as
                                    // in "63 32 14". Any other reply leaves this variable without
                                    // an entry in FlexPorts.
                                    if (result1.ResultState >= 0 && result1.Result.IndexOf("63") == 0 && result1.Result.Length == 8)
                                    {
                                        // Takes the two byte pairs at positions 3 and 6, putting
                                        // the later one first. The reply "63 32 14" gives Hexcode
                                        // "1432".
                                        string Hexcode = result1.Result.Substring(6, 2).Trim() + result1.Result.Substring(3, 2).Trim();
                                        // The third character of Hexcode is one hex digit, giving
                                        // a port number from 0 to 15. For "1432" this is 3.
                                        int ProcessData = Convert.ToInt32(Hexcode.Substring(2, 1), 16);
                                        // Strips 6 leading and 9 trailing characters from the
                                        // variable name to get the key. The name needs at least 15
                                        // characters for Substring to succeed.
                                        string flexName = Entrie.VariableName.Remove(0, 6);
                                        flexName = flexName.Substring(0, flexName.Length - 9);
                                        // The first character of Hexcode selects the plug
                                        // description below: 1 uses the ECU rules, 2 uses the GRS
                                        // rule, and anything else stays at 3, which leaves no plug
                                        // description for FLEXI ports.
                                        int Creator = 3;
                                        if (Hexcode.Substring(0, 1) == "1")
                                        {
                                            Creator = 1;
                                        }
                                        if (Hexcode.Substring(0, 1) == "2")
                                        {
                                            Creator = 2;
                                        }
                                        // An all-zero code builds no pin-based entry. The else
                                        // branch records the port as CAN instead.
                                        if (Hexcode != "0000")
                                        {
                                            // The fourth character of Hexcode selects the polarity
                                            // settings below. For "1432" this is 2.
                                            int FlexConfig = Convert.ToInt32(Hexcode.Substring(3, 1), 16);
                                            FLEXport flex = new FLEXport();
                                            flex.PortName = "FLEXI " + ProcessData.ToString();
                                            // With Creator 1, port numbers 11 and 12 have fixed
                                            // pins and every other number maps to plug C. For
                                            // "1432" this gives "ECU plug C pin 3".
                                            if (Creator == 1)
                                            {
                                                // ECU
                                                switch (ProcessData)
                                                {
                                                    case 11:
                                                        {
                                                            flex.PlugDescription = "ECU plug D pin 3";
                                                            break;
                                                        }

                                                    case 12:
                                                        {
                                                            flex.PlugDescription = "ECU plug B pin 12";
                                                            break;
                                                        }

                                                    default:
                                                        {
                                                            flex.PlugDescription = "ECU plug C pin " + ProcessData;
                                                            break;
                                                        }
                                                }
                                            }
                                            // GRS pins are offset by 7 from the port number, so
                                            // port 3 becomes "GRS pin 10".
                                            if (Creator == 2)
                                            {
                                                // GRS
                                                flex.PlugDescription = "GRS pin " + (ProcessData + 7).ToString();
                                            }
                                            // 0 sets neither flag, 1 sets Inverted, 2 sets
                                            // HiSideActive, and 3 sets both. Values 4 to 15 leave
                                            // both flags as the FLEXport constructor set them.
                                            switch (FlexConfig)
                                            {
                                                case 0:
                                                    {
                                                        flex.Inverted = false;
                                                        flex.HiSideActive = false;
                                                        break;
                                                    }

                                                case 1:
                                                    {
                                                        flex.Inverted = true;
                                                        flex.HiSideActive = false;
                                                        break;
                                                    }

                                                case 2:
                                                    {
                                                        flex.Inverted = false;
                                                        flex.HiSideActive = true;
                                                        break;
                                                    }

                                                case 3:
                                                    {
                                                        flex.Inverted = true;
                                                        flex.HiSideActive = true;
                                                        break;
                                                    }
                                            }
                                            // A single LIMP_HOME variable yields two keys. The
                                            // read port is stored as LIMP_HOME_V, and a derived
                                            // port may be added as LIMP_HOME_R.
                                            if (flexName == "LIMP_HOME")
                                            {
                                                // Dictionary.Add throws on a duplicate key. Each key
                                                // may therefore come from only one dataset variable
                                                // per run.
                                                FlexPorts.Add("LIMP_HOME_V", flex);

                                                FLEXport flex2 = new FLEXport();
                                                flex2.PlugDescription = flex.PlugDescription;
                                                flex2.PortName = flex.PortName;
                                                // The second entry copies name and plug and is only
                                                // added for a non-inverted port. It gets the
                                                // opposite HiSideActive, so a high-side V yields a
                                                // plain R and the reverse. An inverted port yields
                                                // only the V entry.
                                                if (flex.Inverted == false && flex.HiSideActive == true)
                                                {
                                                    flex2.HiSideActive = false;
                                                    flex2.Inverted = false;
                                                    FlexPorts.Add("LIMP_HOME_R", flex2);
                                                }
                                                if (flex.Inverted == false && flex.HiSideActive == false)
                                                {
                                                    flex2.HiSideActive = true;
                                                    flex2.Inverted = false;
                                                    FlexPorts.Add("LIMP_HOME_R", flex2);
                                                }
                                            }
                                            else if (flexName == "SP_SEL")
                                            {
                                                // SP_SEL is split the same way: the read port
                                                // becomes SP_SEL_1 and an opposite-polarity copy
                                                // becomes SP_SEL_2.
                                                FlexPorts.Add("SP_SEL_1", flex);

                                                FLEXport flex2 = new FLEXport();
                                                flex2.PlugDescription = flex.PlugDescription;
                                                flex2.PortName = flex.PortName;
                                                if (flex.Inverted == false && flex.HiSideActive == true)
                                                {
                                                    flex2.HiSideActive = false;
                                                    flex2.Inverted = false;
                                                    FlexPorts.Add("SP_SEL_2", flex2);
                                                }
                                                if (flex.Inverted == false && flex.HiSideActive == false)
                                                {
                                                    flex2.HiSideActive = true;
                                                    flex2.Inverted = false;
                                                    FlexPorts.Add("SP_SEL_2", flex2);
                                                }
                                            }
                                            else
                                            {
                                                // All other FLEXI keys are stored as read.
                                                // CheckMeasurementResult later maps only the key
                                                // names it knows.
                                                FlexPorts.Add(flexName, flex);
                                            }
                                        }
                                        else
                                        {
                                            // A zero code marks the input as CAN, with an empty
                                            // plug description and both flags false.
                                            FLEXport flex = new FLEXport();
                                            flex.PlugDescription = "";
                                            flex.PortName = "CAN";
                                            flex.HiSideActive = false;
                                            flex.Inverted = false;
                                            FlexPorts.Add(flexName, flex);
                                        }
                                    }
                                }
                                // Uses the same reply check, Hexcode layout, key derivation and
                                // polarity table as the FLEXI branch. Only the naming and plug
                                // rules differ.
                                if (Entrie.VariableName.Contains("FLEXO"))
                                {
                                    CommunicationResult result = objCommunication.DataPoll(null, Request);
                                    if (result.ResultState >= 0 && result.Result.IndexOf("63") == 0 && result.Result.Length == 8)
                                    {
                                        string Hexcode = result.Result.Substring(6, 2).Trim() + result.Result.Substring(3, 2).Trim();
                                        int ProcessData = Convert.ToInt32(Hexcode.Substring(2, 1), 16);
                                        string flexName = Entrie.VariableName.Remove(0, 6);
                                        flexName = flexName.Substring(0, flexName.Length - 9);
                                        int Creator = 3;
                                        if (Hexcode.Substring(0, 1) == "1")
                                        {
                                            Creator = 1;
                                        }
                                        if (Hexcode.Substring(0, 1) == "2")
                                        {
                                            Creator = 2;
                                        }
                                        if (Hexcode != "0000")
                                        {
                                            int FlexConfig = Convert.ToInt32(Hexcode.Substring(3, 1), 16);
                                            FLEXport flex = new FLEXport();
                                            flex.PortName = "FLEXO " + ProcessData.ToString();
                                            // With Creator 1 the plug is first set to "ECU". Ports
                                            // 1 to 5 then get fixed names with a letter suffix and
                                            // fixed pins, while other numbers keep "FLEXO n" and
                                            // "ECU".
                                            if (Creator == 1)
                                            {
                                                // ECU
                                                flex.PlugDescription = "ECU";
                                                switch (ProcessData)
                                                {
                                                    case 1:
                                                        {
                                                            flex.PortName = "FLEXO 1L";
                                                            flex.PlugDescription = "ECU plug D pin 16";
                                                            break;
                                                        }

                                                    case 2:
                                                        {
                                                            flex.PortName = "FLEXO 2H";
                                                            flex.PlugDescription = "ECU plug C pin 11";
                                                            break;
                                                        }

                                                    case 3:
                                                        {
                                                            flex.PortName = "FLEXO 3H";
                                                            flex.PlugDescription = "ECU plug C pin 13";
                                                            break;
                                                        }

                                                    case 4:
                                                        {
                                                            flex.PortName = "FLEXO 4H";
                                                            flex.PlugDescription = "ECU plug C pin 12";
                                                            break;
                                                        }

                                                    case 5:
                                                        {
                                                            flex.PortName = "FLEXO 5L";
                                                            flex.PlugDescription = "ECU plug C pin 14";
                                                            break;
                                                        }
                                                }
                                            }
                                            // With Creator 2 the plug is "GRS". Only port 1 is
                                            // renamed to "FLEXO 1H" with pin 14.
                                            if (Creator == 2)
                                            {
                                                // GRS
                                                flex.PlugDescription = "GRS";
                                                if (ProcessData == 1)
                                                {
                                                    flex.PortName = "FLEXO 1H";
                                                    flex.PlugDescription = "GRS pin 14";
                                                }
                                            }
                                            switch (FlexConfig)
                                            {
                                                case 0:
                                                    {
                                                        flex.Inverted = false;
                                                        flex.HiSideActive = false;
                                                        break;
                                                    }

                                                case 1:
                                                    {
                                                        flex.Inverted = true;
                                                        flex.HiSideActive = false;
                                                        break;
                                                    }

                                                case 2:
                                                    {
                                                        flex.Inverted = false;
                                                        flex.HiSideActive = true;
                                                        break;
                                                    }

                                                case 3:
                                                    {
                                                        flex.Inverted = true;
                                                        flex.HiSideActive = true;
                                                        break;
                                                    }
                                            }
                                            // FLEXO keys are stored without the LIMP_HOME or
                                            // SP_SEL splitting that FLEXI applies.
                                            FlexPorts.Add(flexName, flex);
                                        }
                                        else
                                        {
                                            FLEXport flex = new FLEXport();
                                            flex.PlugDescription = "";
                                            flex.PortName = "CAN";
                                            flex.HiSideActive = false;
                                            flex.Inverted = false;
                                            FlexPorts.Add(flexName, flex);
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
                else
                {
                    // Software that does not match the list takes this path. It reports the
                    // readEOL phase, reads no dataset and leaves FlexPorts empty.
                    ProgressStepsDigitalIO changeEventArgs = new ProgressStepsDigitalIO();
                    changeEventArgs.ActualState = ProgressStepDigitalIO.readEOL;
                    objBackgroundWorker.ReportProgress(1, changeEventArgs);
                    List<string> pageList = new List<string>();
                    pageList.Add("4D");
                    pageList.Add("4E");
                    // Reads EOL pages 4D and 4E. The configuration is kept only when the result
                    // state is not negative, and otherwise it stays null and is not attached to
                    // windows.
                    CommunicationResult result = objCommunication.GetEOLdata(objBackgroundWorker, pageList);
                    if (result.ResultState >= 0)
                    {
                        eolconfiguration = result.EOLdata;
                    }
                }

                // Clearing the last reply makes the first poll always count as a change, so every
                // DoWork run reports at least one window.
                LastResult = "";
                do
                {
                    // The stop request is checked once per cycle before polling. A request made
                    // during a poll or the frame sleep takes effect on the next pass.
                    if (StopMachineRequested.IsSet == true)
                    {
                        this.EndlessRun = false;
                        // In a do-while, continue jumps to the condition. EndlessRun is now false,
                        // so the loop ends without the frame sleep.
                        continue;
                    }
                    else
                    {
                        try
                        {
                        // Request senden und Ergebnisse holen
                        ProgressStepsDigitalIO changeEventArgs = new ProgressStepsDigitalIO();
                        changeEventArgs.ActualState = ProgressStepDigitalIO.readMeasurementWindows;
                        // The readMeasurementWindows phase is reported on every cycle, changed or
                        // not. The UI maps it to the pollData state.
                        objBackgroundWorker.ReportProgress(1, changeEventArgs);
                        CommunicationResult result = objCommunication.DataPoll(null, MesswertFensterRequest);
                        System.Threading.Thread.Sleep(10);
                        // Parsing and reporting happen only when the raw reply string differs from
                        // the previous one. Identical replies cause no UI update.
                        if (LastResult != result.Result)
                        {
                            // The last reply is stored as received, before CheckMeasurementResult
                            // trims the result object. Later comparisons therefore use the
                            // untrimmed text.
                            LastResult = result.Result;
                            MeasurementWindow_KWP1_EventArgs data = CheckMeasurementResult(result, FlexPorts);
                            // Die eol-Daten in die Anzeige laden
                            if (eolconfiguration != null)
                            {
                                // The same EOL configuration object is attached to every reported
                                // window for this run.
                                data.MeasurementData.EOLconfiguration = eolconfiguration;
                            }
                            System.Threading.Thread.Sleep(10);
                            // Fortschritt neue Daten -> Anzeige angleichen
                            objBackgroundWorker.ReportProgress(10, data);
                        }
                        }
                        catch (Exception exp7)
                        {
                            new Logger().Log(exp7);
                        }
                    }
                    // The pause is 550 ms. One unchanged cycle therefore takes about 560 ms plus
                    // the time the poll needs, and a changed one about 10 ms more.
                    System.Threading.Thread.Sleep(MeasurementFrameRate);
                }
                while (this.EndlessRun);
            }

            /// <summary>Applies the length of the variable data type onto a hexconvert string.</summary>
            /// <param name="value">The value.</param>
            /// <returns></returns>
            private string Int2Hex(int value)
            {
                string result = "";
                string HexValue = "";
                int count = 0;
                // X2 gives at least two upper-case hex digits, and odd-length results are padded
                // with a leading zero. The digits are then grouped in spaced pairs, so 0x12345
                // becomes "012345" and then "01 23 45", and 2 becomes "02".
                HexValue = value.ToString("X2");
                if (HexValue.Length % 2 != 0) HexValue = "0" + HexValue;
                foreach (char buch in HexValue)
                {
                    result += buch.ToString();
                    count++;
                    if (count == 2)
                    {
                        result += " ";
                        count = 0;
                    }
                }
                // A space follows every pair, so Trim drops the one after the last pair.
                return result.Trim();
            }

            /// <summary>Überprüft das übergebene Messfenster auf Veränderungen, zu bestimmten Anzeigefeldern.</summary>
            /// <param name="result">The result.</param>
            /// <param name="FLEXzuordnung">The FL ex zuordnung.</param>
            /// <returns></returns>
            private MeasurementWindow_KWP1_EventArgs CheckMeasurementResult(CommunicationResult result, Dictionary<string, FLEXport> FLEXzuordnung)
            {
                // Always returns an event argument with a window. Failed, foreign or faulty
                // replies yield an empty window rather than null.
                try
                {
                    MeasurementWindow_KWP1_EventArgs Measurement = new MeasurementWindow_KWP1_EventArgs();

                    // A negative result state counts as a failed exchange and gives an empty
                    // window.
                    if (result.ResultState >= 0)
                    {
                        // Trim changes the result object itself. The caller has already stored the
                        // untrimmed text as LastResult.
                        result.Result = result.Result.Trim();
                        // Only replies starting with 61 are treated as measurement data. A reply
                        // shorter than two characters makes Substring throw, which the catch turns
                        // into an empty window.
                        if (result.Result.Substring(0, 2) == "61")
                        {
                            // The whole reply is stored as LID. No other measurement field is
                            // filled in this method; the method adds only the port descriptions
                            // below.
                            Measurement.MeasurementData.LID = result.Result;

                            // Copies each known key's settings onto the matching input or output
                            // port. Keys not listed in the switch, such as an unsplit LIMP_HOME,
                            // are ignored.
                            foreach (string flexKey in FLEXzuordnung.Keys)
                            {
                                FLEXport flexport = FLEXzuordnung[flexKey];
                                // Key names and property names do not always match. AUX_CON fills
                                // AUC_CON and RET_OFF fills RETFB_OFF, so both sides must change
                                // together.
                                switch (flexKey)
                                {
                                    case "ABS":
                                        {
                                            Measurement.MeasurementData.InputStates.ABS.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.ABS.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.ABS.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.ABS.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "ANS":
                                        {
                                            Measurement.MeasurementData.InputStates.ANS.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.ANS.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.ANS.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.ANS.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "AUX_CON":
                                        {
                                            Measurement.MeasurementData.InputStates.AUC_CON.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.AUC_CON.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.AUC_CON.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.AUC_CON.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "BSB_IN":
                                        {
                                            Measurement.MeasurementData.InputStates.BSB_IN.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.BSB_IN.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.BSB_IN.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.BSB_IN.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "RET_OFF":
                                        {
                                            Measurement.MeasurementData.InputStates.RETFB_OFF.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.RETFB_OFF.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.RETFB_OFF.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.RETFB_OFF.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "FRCD_NEUT":
                                        {
                                            Measurement.MeasurementData.InputStates.FRCD_NEUT.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.FRCD_NEUT.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.FRCD_NEUT.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.FRCD_NEUT.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "GEAR_ENBL":
                                        {
                                            Measurement.MeasurementData.InputStates.GEAR_ENBL.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.GEAR_ENBL.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.GEAR_ENBL.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.GEAR_ENBL.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "KD":
                                        {
                                            Measurement.MeasurementData.InputStates.KD.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.KD.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.KD.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.KD.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "RG_ENBL":
                                        {
                                            Measurement.MeasurementData.InputStates.RG_ENBL.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.RG_ENBL.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.RG_ENBL.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.RG_ENBL.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "LIMP_HOME_V":
                                        {
                                            Measurement.MeasurementData.InputStates.LIMP_HOME_V.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.LIMP_HOME_V.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.LIMP_HOME_V.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.LIMP_HOME_V.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "LIMP_HOME_R":
                                        {
                                            Measurement.MeasurementData.InputStates.LIMP_HOME_R.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.LIMP_HOME_R.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.LIMP_HOME_R.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.LIMP_HOME_R.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "SP_SEL_1":
                                        {
                                            Measurement.MeasurementData.InputStates.SP_SEL_1.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.SP_SEL_1.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.SP_SEL_1.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.SP_SEL_1.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "SP_SEL_2":
                                        {
                                            Measurement.MeasurementData.InputStates.SP_SEL_2.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.SP_SEL_2.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.SP_SEL_2.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.SP_SEL_2.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "BSB_ACK":
                                        {
                                            Measurement.MeasurementData.InputStates.BSB_ACK.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.BSB_ACK.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.BSB_ACK.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.BSB_ACK.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "FB1":
                                        {
                                            Measurement.MeasurementData.InputStates.FB1.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.FB1.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.FB1.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.FB1.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "FB2":
                                        {
                                            Measurement.MeasurementData.InputStates.FB2.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.FB2.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.FB2.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.FB2.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "FB3":
                                        {
                                            Measurement.MeasurementData.InputStates.FB3.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.FB3.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.FB3.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.FB3.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "HB1":
                                        {
                                            Measurement.MeasurementData.InputStates.HB1.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.HB1.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.HB1.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.HB1.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "HB2":
                                        {
                                            Measurement.MeasurementData.InputStates.HB2.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.HB2.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.HB2.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.HB2.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "HB3":
                                        {
                                            Measurement.MeasurementData.InputStates.HB3.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.InputStates.HB3.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.InputStates.HB3.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.InputStates.HB3.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    // From BRK_SIG on, the keys fill OutputStates instead of
                                    // InputStates. The copy pattern stays the same.
                                    case "BRK_SIG":
                                        {
                                            Measurement.MeasurementData.OutputStates.BRK_SIG.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.OutputStates.BRK_SIG.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.OutputStates.BRK_SIG.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.OutputStates.BRK_SIG.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "BSB_OUT":
                                        {
                                            Measurement.MeasurementData.OutputStates.BSB_OUT.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.OutputStates.BSB_OUT.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.OutputStates.BSB_OUT.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.OutputStates.BSB_OUT.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "OIL_LVL_SIG":
                                        {
                                            Measurement.MeasurementData.OutputStates.OIL_LVL_SIG.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.OutputStates.OIL_LVL_SIG.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "RG_SIG":
                                        {
                                            Measurement.MeasurementData.OutputStates.RG_SIG.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.OutputStates.RG_SIG.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.OutputStates.RG_SIG.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.OutputStates.RG_SIG.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "SPD_SIG":
                                        {
                                            Measurement.MeasurementData.OutputStates.SPD_SIG.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.OutputStates.SPD_SIG.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.OutputStates.SPD_SIG.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.OutputStates.SPD_SIG.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "STRT_ENBL":
                                        {
                                            Measurement.MeasurementData.OutputStates.STRT_ENBL.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.OutputStates.STRT_ENBL.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.OutputStates.STRT_ENBL.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.OutputStates.STRT_ENBL.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "TACHO_SIG":
                                        {
                                            Measurement.MeasurementData.OutputStates.TACHO_SIG.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.OutputStates.TACHO_SIG.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.OutputStates.TACHO_SIG.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.OutputStates.TACHO_SIG.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }

                                    case "TEMP_SIG":
                                        {
                                            Measurement.MeasurementData.OutputStates.TEMP_SIG.Port.Inverted = flexport.Inverted;
                                            Measurement.MeasurementData.OutputStates.TEMP_SIG.Port.PlugDescription = flexport.PlugDescription;
                                            Measurement.MeasurementData.OutputStates.TEMP_SIG.Port.PortName = flexport.PortName;
                                            Measurement.MeasurementData.OutputStates.TEMP_SIG.Port.HiSideActive = flexport.HiSideActive;
                                            break;
                                        }
                                }
                            }

                            return Measurement;
                        }
                        else
                        {
                            // keine Maschinendaten enthalten
                            Measurement.MeasurementData = new StandardMeasurementValueWindowDIWA();
                            return Measurement;
                        }
                    }
                    else
                    {
                        // Fehlerhafte Antwort der Kommunikation
                        Measurement.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        // A failed exchange replaces the window with a new, empty one. The caller
                        // still attaches EOL data and reports it.
                        return Measurement;
                    }
                }
                catch (Exception exp4)
                {
                    new Logger().Log(exp4);
                    // The default constructor already creates an empty window, so subscribers
                    // never receive a null MeasurementData from this path.
                    return new MeasurementWindow_KWP1_EventArgs();
                }
            }

            /// <summary>
            /// Raises the measurement value changed event.
            /// </summary>
            /// <param name="Args">The <see cref="MeasurementWindow_KWP1_EventArgs" /> instance containing the event data.</param>
            protected virtual void OnReadDataChanged(MeasurementWindow_KWP1_EventArgs Args)
            {
                try
                {
                    // Raised from ProgressChanged, so handlers run on the thread that started the
                    // worker. Exceptions from handlers are logged here and do not stop the worker.
                    if (this.event_ReadMeasurementWindow_EventHandler != null)
                    {
                        event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception exp2)
                {
                    new Logger().Log(exp2);
                }
            }

            /// <summary>Raises the progress steps event.</summary>
            /// <param name="Args">The <see cref="ProgressStepsDigitalIO" /> instance containing the event data.</param>
            protected virtual void OnActualStepsChanged(ProgressStepsDigitalIO Args)
            {
                try
                {
                    // The phase event is raised the same way. With no subscriber the step is
                    // simply dropped.
                    if (event_ProgressStepsDigitalIO_EventHandler != null)
                    {
                        event_ProgressStepsDigitalIO_EventHandler(this, Args);
                    }
                }
                catch (Exception exp2)
                {
                    new Logger().Log(exp2);
                }
            }

            #endregion "Hintergrundaufgabe"

            #endregion "Functions"
        }

        #endregion "Functions"

        #region "Eventhandlings"

        /// <summary>Verwaltet die übermittelten Informationen</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MeasurementWindow_KWP1_EventArgs" /> instance containing the event data.</param>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_KWP1_EventArgs e);

        /// <summary>Verwaltet die übermittelten Informationen</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ProgressStepsDigitalIO" /> instance containing the event data.</param>
        public delegate void ProgressDigitalIO(object sender, ProgressStepsDigitalIO e);

        /// <summary>Informationen zum ausgelesenen Messfenster.</summary>
        public class MeasurementWindow_KWP1_EventArgs : EventArgs
        {
            /// <summary>Die berechneten Messwerte</summary>
            private StandardMeasurementValueWindowDIWA objCalculated;

            /// <summary>
            /// Initializes a new instance of the <see cref="MeasurementWindow_KWP1_EventArgs"/> class.
            /// </summary>
            public MeasurementWindow_KWP1_EventArgs()
            {
                // Creates a window up front, so MeasurementData is non-null unless a caller sets
                // it to null.
                objCalculated = new StandardMeasurementValueWindowDIWA();
            }

            /// <summary>Gets or sets the measurement data.</summary>
            /// <value>The measurement data.</value>
            public StandardMeasurementValueWindowDIWA MeasurementData
            {
                get
                {
                    return objCalculated;
                }

                set
                {
                    objCalculated = value;
                }
            }
        }

        /// <summary>Informationen für den aktuellen Status des Digital I/O-Auslesens.</summary>
        public class ProgressStepsDigitalIO : EventArgs
        {
            /// <summary>Estimmt den aktuell durchzuführenden Task der digital IO-monioringinie</summary>
            private ProgressStepDigitalIO objSteps;

            /// <summary>
            /// Initializes a new instance of the <see cref="ProgressStepsDigitalIO"/> class.
            /// </summary>
            public ProgressStepsDigitalIO()
            {
                // New instances start at readDataSet. DoWork always overwrites this before
                // reporting.
                objSteps = ProgressStepDigitalIO.readDataSet;
            }

            /// <summary>Gets or sets the state of the actual.</summary>
            /// <value>The state of the actual.</value>
            public ProgressStepDigitalIO ActualState
            {
                get
                {
                    return objSteps;
                }

                set
                {
                    objSteps = value;
                }
            }
        }

        /// <summary>Phase, in der der Digital IO-Monitoring arbeitet.</summary>
        public enum ProgressStepDigitalIO
        {
            /// <summary>DigitalIO tick: Datensatzabfrage</summary>
            readDataSet,

            /// <summary>DigitalIO tick: EOL-Abfrage</summary>
            readEOL,

            /// <summary>
            /// DigitalIO tick: MeasurementMessage / Messfensterauslesung.
            /// </summary>
            readMeasurementWindows,
        }

        #endregion "Eventhandlings"
    }
}
