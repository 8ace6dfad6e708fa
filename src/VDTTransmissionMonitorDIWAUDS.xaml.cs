/*
 * Shows live transmission measurements from a control unit and lists the reasons the unit reports
 * for blocking ANS, gear acceptance and retarder braking. One static MonitorStatemachine, shared
 * by all instances, runs a BackgroundWorker that reads EOL data once and then polls a fixed
 * request each cycle, sending results back through ReportProgress with code 1 (step) or 10 (data).
 * Each control subscribes to the machine's two events, copies incoming values into its
 * MeasurementWindow and forwards steps as TransmissionMonitor_StateChangedEvent. Changes on the
 * three reason sub-objects rebuild a message ticker from resource texts. On Unloaded a control
 * detaches, and the machine stops once no control listens.
 */
using VDT.ApplicationFramework.CommunicationLayer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Measurement;
using ZenririxDiagnosticThemes;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaktionslogik für VDTTransmissionMonitorDIWAUDSControl.xaml
    /// </summary>
    public partial class VDTTransmissionMonitorDIWAUDSControl : UserControl
    {
        /// <summary>
        /// The logger to log exceptions.
        /// </summary>
        private Logger objLogger;

        /// <summary>
        /// The text of the error ANS message.
        /// </summary>
        private string TXTPreventReasonsANS;

        /// <summary>
        /// The text of the error gear message.
        /// </summary>
        private string TXTPreventReasonsGearAcceptance;

        /// <summary>
        /// The text of the error retarder message.
        /// </summary>
        private string TXTPreventReasonsRetarderBraking;

        /// <summary>
        /// The list of possible ANS messages.
        /// </summary>
        private Dictionary<int, string> TXTPreventativeReasonANS_Reasons;

        /// <summary>
        /// The list of possible gear messages.
        /// </summary>
        private Dictionary<int, string> TXTPreventReasonsGearAcceptance_Reasons;

        /// <summary>
        /// The list of possible retarder messages.
        /// </summary>
        private Dictionary<int, string> TXTPreventReasonsRetarderBraking_Reasons;
        /// <summary>
        /// The dependency property of the measurement window.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowProperty = DependencyProperty.Register("MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTTransmissionMonitorDIWAUDSControl));

        #region Declaration

        /// <summary>
        /// The class containing the actual event argument.
        /// </summary>
        public class MeasurementWindow_UDS_EventArgs : EventArgs
        {
            /// <summary>
            /// The variable for the measurement data.
            /// </summary>
            private StandardMeasurementValueWindowDIWA objCalculated;
            /// <summary>
            /// Gets or sets the values to be measured by the component.
            /// </summary>
            /// <value>
            /// The measurement value object window.
            /// </value>
            public StandardMeasurementValueWindowDIWA MeasurementData
            {
                // Returns the window the constructor created unless a setter call replaced it;
                // CheckMeasurementResult replaces it with a fresh empty window whenever a response
                // is rejected or has a negative ResultState.
                get
                {
                    return this.objCalculated;
                }
                set
                {
                    this.objCalculated = value;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MeasurementWindow_UDS_EventArgs"/> class.
            /// </summary>
            public MeasurementWindow_UDS_EventArgs()
            {
                // Starting with a fresh window keeps MeasurementData non-null right after
                // construction, so CheckMeasurementResult can write SID and port settings into it
                // without first creating one.
                this.objCalculated = new StandardMeasurementValueWindowDIWA();
            }
        }

        /// <summary>
        /// The class containing the actual step event argument.
        /// </summary>
        public class ProgressStepsDigitalIO : EventArgs
        {
            /// <summary>
            /// The actual step
            /// </summary>
            private ProgressStepDigitalIO objSteps;

            /// <summary>
            /// Gets or sets the status step which is performed.
            /// </summary>
            /// <value>
            ///     readData = Initial position on ECU
            ///     readMeasurementWindows = Poll the measurement values
            /// </value>
            public ProgressStepDigitalIO ActualState
            {
                // Read by the control's step handler, which maps each of the three enum members to
                // one DigitalIOStates value and raises nothing for any other value.
                get
                {
                    return this.objSteps;
                }
                set
                {
                    this.objSteps = value;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ProgressStepsDigitalIO"/> class.
            /// </summary>
            public ProgressStepsDigitalIO()
            {
                // A new instance reports readDataSet until ActualState is set; DoWork assigns
                // readEOL or readMeasurementWindows before each of its step reports.
                this.objSteps = ProgressStepDigitalIO.readDataSet;
            }
        }

        /// <summary>
        /// Event to start the reading of the measurement window
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_UDS_EventArgs e);

        /// <summary>
        /// Event to read the data blocks of the measurement windows 
        /// </summary>
        public delegate void ProgressDigitalIO(object sender, ProgressStepsDigitalIO e);

        /// <summary>
        /// Enumeration that contains the possibilities of the steps while reading the measurement window
        /// </summary>
        public enum ProgressStepDigitalIO
        {
            /// <summary>
            /// Initial position on ECU
            /// </summary>
            readDataSet,
            /// <summary>
            /// EOL Daten ReadDataByIdentifier 2E
            /// </summary>
            readEOL,
            /// <summary>
            /// Poll the measurement values
            /// </summary>
            readMeasurementWindows
        }

        #endregion // Declaration

        #region Start / Ende Statemachine

        /// <summary>
        /// Statemachine, which reads the measurement data.
        /// </summary>
        private static MonitorStatemachine internalStateMachine = null;

        /// <summary>
        /// The event occurs when the state of the transmission monitor changes.
        /// </summary>
        public event TransmissionMonitorUDSStateChanged TransmissionMonitor_StateChangedEvent;

        /// <summary>
        /// Gets or sets the actual measurement window.
        /// </summary>
        /// <value>
        /// The measurement window.
        /// </value>
        public StandardMeasurementValueWindowDIWA MeasurementWindow
        {
            get
            {
                // The property is registered without default metadata, so this returns null until
                // the constructor assigns a window; the stored object is cast back from the
                // dependency property system.
                return (StandardMeasurementValueWindowDIWA)this.GetValue(MeasurementWindowProperty);
            }
            set
            {
                // Setting a different window here leaves the three reason PropertyChanged handlers
                // attached to the sub-objects of the window the constructor created, and the data
                // handler then writes into the new window.
                this.SetValue(MeasurementWindowProperty, value);
            }
        }
        #endregion //Start / Ende Statemachine

        #region Private

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="VDTTransmissionMonitorDIWAUDSControl" /> Klasse.
        /// </summary>
        public VDTTransmissionMonitorDIWAUDSControl()
        {
            // InitializeComponent must run first so the named tickers and grid rows used by the
            // reason handlers exist before any PropertyChanged can reach them.
            this.InitializeComponent();
            // The logger is created before the try block so the catch below can always log, even
            // when creating the window fails.
            this.objLogger = new Logger();
            try
            {
                //// Erstellung eines neuen Statemachine-Instrumentes
                this.MeasurementWindow = new StandardMeasurementValueWindowDIWA();

                // The machine is static and shared by every instance of this control; only the
                // first constructed control, or the first after a stop cleared the reference,
                // creates it, and constructing it starts the polling worker at once.
                if (internalStateMachine == null)
                {
                    internalStateMachine = new MonitorStatemachine();
                }

                // Event zum Starten der Einlesung der Messwertefenster starten
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(this.internalStateMachine_event_ReadMeasurementWindow_EventHandler);

                // Event zum Einlesen der Datenblöcke der Messwertefenster starten
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(this.internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);

                // Event wird aufgerufen wenn sich im Datenblock der nicht zugelässigen Gründe für die ANS et was ändert.
                this.MeasurementWindow.ReasonsANS.PropertyChanged += this.ReasonsANS_PropertyChanged;

                // Event wird aufgerufen wenn sich im Datenblock der nicht zugelässigen Gründe für die Sperrung der Gangwahl etwas ändert.
                this.MeasurementWindow.ReasonsGearAcceptance.PropertyChanged += this.ReasonsGearAcceptance_PropertyChanged;

                // Event wird aufgerufen wenn sich im Datenblock der nicht zugelässigen Gründe für die Verzögerung etwas ändert.
                this.MeasurementWindow.ReasonsRetarderBraking.PropertyChanged += this.ReasonsRetarderBraking_PropertyChanged;
            }
            catch (Exception ex)
            {
                // A failure while creating the window or the machine, or while subscribing, is
                // only logged; the control still appears, but subscriptions made after the failing
                // step are missing until Loaded adds the machine events.
                this.objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Handles the Loaded event of the UserControl control and loads the message texts.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Texts are reloaded on every Loaded and the three dictionaries rebuilt; the reason
            // handlers look codes up there, so they depend on Loaded having run at least once.
            this.GetMessageTexts();

            // After an Unloaded that stopped the shared machine the static reference is null, so
            // the first control loaded again creates and starts a new one, which reads EOL data
            // again.
            if (internalStateMachine == null)
            {
                internalStateMachine = new MonitorStatemachine();
            }

            // Removing before adding keeps exactly one subscription per event whether or not a
            // subscription from the constructor or an earlier Loaded is still present; removing a
            // delegate that is not subscribed does nothing.
            internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(this.internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(this.internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            internalStateMachine.event_ProgressStepsDigitalIO_EventHandler -= new ProgressDigitalIO(this.internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
            internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(this.internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
        }

        /// <summary>
        /// Handles the Unloaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The shared machine is stopped and discarded when no other control listens to it;
            // the next Loaded creates a new one.
            if (internalStateMachine != null)
            {
                // Only this control's handlers are removed; the shared machine keeps running for
                // any other instance still subscribed.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(this.internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler -= new ProgressDigitalIO(this.internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
                // HasListeners looks only at the data event, so a control left subscribed to the
                // step event alone does not keep the machine running.
                if (internalStateMachine.HasListeners)
                {
                    return;
                }
            }

            // Reached when the static machine is already null or when no subscriber remains on its
            // data event.
            this.StopInternalStateMachine();
        }

        /// <summary>
        /// Gets all messages text.
        /// </summary>
        private void GetMessageTexts()
        {
            // The base name and assembly come from the Messages type; GetString resolves against
            // the current UI culture and returns null for a key that does not exist.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            // These three texts become the header line shown with an error icon above each reason
            // list in the tickers.
            this.TXTPreventReasonsANS = rm.GetString("NoANS");
            this.TXTPreventReasonsGearAcceptance = rm.GetString("NoGear");
            this.TXTPreventReasonsRetarderBraking = rm.GetString("NoRet");

            // Fresh dictionaries replace those from an earlier Loaded, so repeated loads never
            // meet an existing key on Add.
            this.TXTPreventativeReasonANS_Reasons = new Dictionary<int, string>();
            this.TXTPreventReasonsGearAcceptance_Reasons = new Dictionary<int, string>();
            this.TXTPreventReasonsRetarderBraking_Reasons = new Dictionary<int, string>();

            // Codes 0 to 31 are probed; the index is formatted with two digits, so code 5 looks up
            // NoANS05, NoRet05 and NoGear05, and code 12 looks up NoANS12, NoRet12 and NoGear12.
            for (int i = 0; i < 32; i++)
            {
                string err_ANS = rm.GetString("NoANS" + i.ToString("00"));
                string err_Ret = rm.GetString("NoRet" + i.ToString("00"));
                string err_Gear = rm.GetString("NoGear" + i.ToString("00"));

                // Missing or empty texts leave no dictionary entry, so the reason handlers skip
                // that code without showing a line for it.
                if (!string.IsNullOrEmpty(err_ANS))
                {
                    this.TXTPreventativeReasonANS_Reasons.Add(i, err_ANS);
                }

                if (!string.IsNullOrEmpty(err_Ret))
                {
                    this.TXTPreventReasonsRetarderBraking_Reasons.Add(i, err_Ret);
                }

                if (!string.IsNullOrEmpty(err_Gear))
                {
                    this.TXTPreventReasonsGearAcceptance_Reasons.Add(i, err_Gear);
                }
            }
        }

        #region Event Handler
        /// <summary>
        /// Handles the ProgressStepsDigitalIO event of the internalStateMachine control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ProgressStepsDigitalIO" /> instance containing the event data.</param>
        private void internalStateMachine_event_ProgressStepsDigitalIO_EventHandler(object sender, ProgressStepsDigitalIO e)
        {
            try
            {
                // The three checks are separate ifs, but ActualState holds one value, so at most
                // one matches per call and raises one state change.
                if (e.ActualState == ProgressStepDigitalIO.readDataSet)
                {
                    // readDataSet is passed on as DigitalIOStates.readDataset; each branch creates
                    // its own event object for the subscribers.
                    DigitalIO_StateChangedEvent ev = new DigitalIO_StateChangedEvent();
                    ev.State = DigitalIOStates.readDataset;
                    this.OnStateChanged(ev);
                }

                if (e.ActualState == ProgressStepDigitalIO.readEOL)
                {
                    DigitalIO_StateChangedEvent ev = new DigitalIO_StateChangedEvent();
                    // Sent once per DoWork run, when the worker begins reading EOL data, before
                    // any polling.
                    ev.State = DigitalIOStates.readEOL;
                    this.OnStateChanged(ev);                    
                }

                if (e.ActualState == ProgressStepDigitalIO.readMeasurementWindows)
                {
                    DigitalIO_StateChangedEvent ev = new DigitalIO_StateChangedEvent();
                    // The polling step is passed on as pollData; DoWork reports it at the start of
                    // every pass, so subscribers receive it about once per cycle even when no new
                    // data follows.
                    ev.State = DigitalIOStates.pollData;
                    this.OnStateChanged(ev);                    
                }
            }
            catch (Exception ex)
            {
                // Subscriber exceptions are already caught in OnStateChanged; a null argument,
                // which ProgressChanged passes on when its UserState cast fails, throws on
                // e.ActualState and is logged here.
                this.objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Handles the ReadMeasurementWindow event of the internalStateMachine control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MeasurementWindow_UDS_EventArgs" /> instance containing the event data.</param>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_UDS_EventArgs e)
        {
            try
            {
                // Values are copied one by one into the existing window. The handler runs through
                // ProgressChanged on the thread that started the worker; when that is the UI
                // thread, as in the constructor and Loaded, the bound window may be changed
                // directly.
                this.MeasurementWindow.AcceleratorPedalPosition = e.MeasurementData.AcceleratorPedalPosition;
                this.MeasurementWindow.BMAN = e.MeasurementData.BMAN;
                this.MeasurementWindow.BrakePedalPosition = e.MeasurementData.BrakePedalPosition;
                this.MeasurementWindow.BrakingActualTorque = e.MeasurementData.BrakingActualTorque;
                this.MeasurementWindow.BrakingNominalTorque = e.MeasurementData.BrakingNominalTorque;
                this.MeasurementWindow.EngineSpeed = e.MeasurementData.EngineSpeed;
                this.MeasurementWindow.EngineTorque = e.MeasurementData.EngineTorque;
                this.MeasurementWindow.GearRangeSelector = e.MeasurementData.GearRangeSelector;
                // InputStates and OutputStates are assigned from the event data, whose port
                // settings CheckMeasurementResult filled from the port map.
                this.MeasurementWindow.InputStates = e.MeasurementData.InputStates;
                this.MeasurementWindow.LastCurrentErrorLocation = e.MeasurementData.LastCurrentErrorLocation;
                this.MeasurementWindow.LastCurrentErrorType = e.MeasurementData.LastCurrentErrorType;
                this.MeasurementWindow.LastCurrentStatusDTC = e.MeasurementData.LastCurrentStatusDTC;
                this.MeasurementWindow.OperationState = e.MeasurementData.OperationState;
                this.MeasurementWindow.OutputSpeed = e.MeasurementData.OutputSpeed;
                this.MeasurementWindow.OutputStates = e.MeasurementData.OutputStates;
                // Only PreventativeList is assigned on each reason object, not the object itself,
                // so the reason handlers stay subscribed to the sub-objects they were hooked to in
                // the constructor.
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
                // Every field is assigned on each data event, even those whose value did not
                // change, since the worker reports a window only when the raw response text
                // differs from the last one.
                this.MeasurementWindow.VehicleSpeed = e.MeasurementData.VehicleSpeed;
            }
            catch (Exception ex)
            {
                // A null event argument or a failing setter is logged; fields copied before the
                // failure keep their new values, and those after it keep the previous ones.
                this.objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Reasonses retarder braking property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ReasonsRetarderBraking_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The ticker is emptied first so each change rebuilds the list from the current codes
            // instead of adding to the old lines.
            this.MessageTickerRetarderReasons.Clear();

            int counter = 0;
            // A null or empty list shows nothing; otherwise a header with an error icon comes
            // first, then one plain line for each code that has a text.
            if (this.MeasurementWindow.ReasonsRetarderBraking.PreventativeList != null && this.MeasurementWindow.ReasonsRetarderBraking.PreventativeList.Count > 0)
            {
                this.MessageTickerRetarderReasons.NewMessage(this.TXTPreventReasonsRetarderBraking, StateIcons.Error);
                foreach (int part in this.MeasurementWindow.ReasonsRetarderBraking.PreventativeList)
                {
                    // Codes without a loaded text are skipped and not counted; a code listed twice
                    // gives two lines and counts twice.
                    if (this.TXTPreventReasonsRetarderBraking_Reasons.ContainsKey(part))
                    {
                        this.MessageTickerRetarderReasons.NewMessage(this.TXTPreventReasonsRetarderBraking_Reasons[part], StateIcons.None);
                        counter += 1;
                    }
                }
            }
            // The row is sized for the header plus one 40-unit line per shown code: three known
            // codes give (3 + 1) * 40 = 160.
            if (counter > 0)
            {
                this.GridRowRetarderResons.Height = new GridLength((counter + 1) * 40);
            }
            else
            {
                // A list holding only unknown codes leaves counter at 0, so the header added above
                // is cleared again and the row collapses to 0.
                this.MessageTickerRetarderReasons.Clear();
                this.GridRowRetarderResons.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Reasonses gear acceptance property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ReasonsGearAcceptance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Same rebuild as the retarder handler, using the gear ticker, the gear header text
            // and the dictionary filled under the NoGear prefix.
            this.MessageTickerGearReasons.Clear();
            int counter = 0;
            if (this.MeasurementWindow.ReasonsGearAcceptance.PreventativeList != null && this.MeasurementWindow.ReasonsGearAcceptance.PreventativeList.Count > 0)
            {
                this.MessageTickerGearReasons.NewMessage(this.TXTPreventReasonsGearAcceptance, StateIcons.Error);
                foreach (int part in this.MeasurementWindow.ReasonsGearAcceptance.PreventativeList)
                {
                    if (this.TXTPreventReasonsGearAcceptance_Reasons.ContainsKey(part))
                    {
                        this.MessageTickerGearReasons.NewMessage(this.TXTPreventReasonsGearAcceptance_Reasons[part], StateIcons.None);
                        counter += 1;
                    }
                }
            }
            // Two known gear codes give (2 + 1) * 40 = 120; a non-empty list with no known code
            // clears the header and collapses the row to 0.
            if (counter > 0)
            {
                this.GridRowGearResons.Height = new GridLength((counter + 1) * 40);
            }
            else
            {
                this.MessageTickerGearReasons.Clear();
                this.GridRowGearResons.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Reasonses ans property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ReasonsANS_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Same rebuild as the other two handlers, using the ANS ticker, header and the
            // dictionary filled under the NoANS prefix.
            this.MessageTickerANSReasons.Clear();
            int counter = 0;
            if (this.MeasurementWindow.ReasonsANS.PreventativeList != null && this.MeasurementWindow.ReasonsANS.PreventativeList.Count > 0)
            {
                this.MessageTickerANSReasons.NewMessage(this.TXTPreventReasonsANS, StateIcons.Error);
                foreach (int part in this.MeasurementWindow.ReasonsANS.PreventativeList)
                {
                    if (this.TXTPreventativeReasonANS_Reasons.ContainsKey(part))
                    {
                        this.MessageTickerANSReasons.NewMessage(this.TXTPreventativeReasonANS_Reasons[part], StateIcons.None);
                        counter += 1;
                    }
                }                
            }
            // One known ANS code gives (1 + 1) * 40 = 80, room for the header and that single
            // line.
            if (counter > 0)
            {
                this.GridRowANSResons.Height = new GridLength((counter + 1) * 40);
            }
            else
            {
                this.MessageTickerANSReasons.Clear();
                this.GridRowANSResons.Height = new GridLength(0);
            }
        }
        #endregion // Events
        #endregion // Private

        #region States
        /// <summary>
        /// The StateMachine which reads the EOL-Data and the data.
        /// </summary>
        internal class MonitorStatemachine
        {
            /// <summary>
            /// The background worker.
            /// </summary>
            private BackgroundWorker EndlessWorker;

            /// <summary>
            /// Delegat to start the event of the measurement window.
            /// </summary>
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            /// <summary>
            /// Delegate for reading the record blocks of the measurement windows.
            /// </summary>
            public event ProgressDigitalIO event_ProgressStepsDigitalIO_EventHandler;

            /// <summary>
            /// Gets whether a control still listens to the measurement data.
            /// </summary>
            internal bool HasListeners
            {
                // Only the data event is checked; Unloaded of each control uses this to decide
                // whether the shared machine must be stopped.
                get { return event_ReadMeasurementWindow_EventHandler != null; }
            }

            /// <summary>
            /// The should we end the endless run.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);

            /// <summary>
            /// Determines if the endless run will be processed.
            /// </summary>
            private bool EndlessRun = true;

            /// <summary>
            /// The frame rate of the measurements.
            /// </summary>
            private int MeasurementFrameRate = 550;

            /// <summary>
            /// The request message of the measurement window.
            /// </summary>
            private string MesswertFensterRequest = "22 E1 02";

            /// <summary>
            /// The last result.
            /// </summary>
            private string LastResult = "";

            /// <summary>
            /// Initializes a new instance of the <see cref="MonitorStatemachine"/> class.
            /// </summary>
            public MonitorStatemachine()
            {
                // On a new instance the field is still null, so the worker is created and wired
                // here; progress reporting must be on because every result leaves the worker
                // through ReportProgress.
                if (EndlessWorker == null)
                {
                    EndlessRun = true;
                    EndlessWorker = new BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += EndlessWorker_DoWork;
                    EndlessWorker.ProgressChanged += EndlessWorker_ProgressChanged;
                }
                // The worker starts at construction, so creating the machine is enough to begin
                // EOL reading and polling. ProgressChanged is raised through the synchronization
                // context of the thread that calls RunWorkerAsync.
                EndlessWorker.RunWorkerAsync();
            }
            
            /// <summary>
            /// Stops the StateMachine.
            /// </summary>
            public void StopMachine()
            {
                // Only a request: the worker reads the flag at the top of each loop pass, so it
                // finishes the current poll and the 550 ms pause before leaving, up to roughly one
                // cycle later.
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Starts the StateMachine.
            /// </summary>
            public void StartMachine()
            {
                // The request must be reset before the worker starts, otherwise the new run would
                // see the old stop request on its first loop pass and leave at once.
                StopMachineRequested.Reset();
                EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// Handles the ProgressChanged event of the EndlessWorker control.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The <see cref="ProgressChangedEventArgs" /> instance containing the event data.</param>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // The percentage values serve as message codes: 10 carries measurement data
                    // and 1 carries a step change; any other value is ignored.
                    if (e.ProgressPercentage == 10)
                    {
                        // The as cast gives null for a UserState of another type, and that null is
                        // handed to the subscribers unchanged.
                        MeasurementWindow_UDS_EventArgs tmp = (e.UserState as MeasurementWindow_UDS_EventArgs);
                        this.OnReadDataChanged(tmp);
                    }

                    if (e.ProgressPercentage == 1)
                    {
                        ProgressStepsDigitalIO tmp = (e.UserState as ProgressStepsDigitalIO);
                        this.OnActualStepsChanged(tmp);
                    }
                }
                catch (Exception ex)
                {
                    // Subscriber exceptions are already caught in OnReadDataChanged and
                    // OnActualStepsChanged, so this guards the casts and the dispatch itself.
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Handles the DoWork event of the EndlessWorker control.
            /// </summary>
            /// <param name="sender">The source of the event.</param>
            /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // Dictionary of the flexports
                Dictionary<string, FLEXport> FLEXzuordnung = new Dictionary<string, FLEXport>();

                // EOL Daten ermitteln
                VDT.DiagnosticLayer.EOL.Observable.EOLConfiguration eolConfiguration = null;

                // Kommunikation aufbauen 
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunication = null;
                // One Communication object serves the EOL request and every poll of this DoWork
                // run.
                objCommunication = new VDT.ApplicationFramework.CommunicationLayer.Communication();
                BackgroundWorker worker = sender as BackgroundWorker;

                ProgressStepsDigitalIO tmp = new ProgressStepsDigitalIO();
                tmp.ActualState = ProgressStepDigitalIO.readEOL;
                // Progress code 1 with readEOL reaches the control's step handler, which reports
                // it outward as readEOL.
                worker.ReportProgress(1, tmp);

                List<string> sids = new List<string>();
                // The two service identifiers are passed as strings, together with the worker, to
                // GetEOLdata.
                sids.Add("4D");
                sids.Add("4E");
                // This call is outside any try in DoWork; if it throws, BackgroundWorker ends the
                // run and keeps the exception as its completion error, and no polling takes place.
                VDT.ApplicationFramework.CommunicationLayer.CommunicationResult tmpCommunicationResult = objCommunication.GetEOLdata(worker, sids);

                // A negative ResultState leaves eolConfiguration null, and polling goes on without
                // attaching EOL data to the measurements.
                if (tmpCommunicationResult.ResultState >= 0)
                {
                    eolConfiguration = tmpCommunicationResult.EOLdata;
                }

                // Clearing LastResult makes the first poll of this run be reported even if its
                // text matches one from an earlier run, unless the response is itself empty.
                this.LastResult = "";
                do
                {
                    // A stop request is checked once per pass, before polling; one set during a
                    // poll takes effect on the next pass after the pause.
                    if (StopMachineRequested.IsSet == true)
                    {
                        // Clearing EndlessRun ends the do-while at its condition, and DoWork
                        // returns without polling again.
                        this.EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                        ProgressStepsDigitalIO tmp2 = new ProgressStepsDigitalIO();
                        tmp2.ActualState = ProgressStepDigitalIO.readMeasurementWindows;

                        // A readMeasurementWindows step is reported on every pass, including
                        // passes whose data is unchanged.
                        worker.ReportProgress(1, tmp2);

                        // Each pass sends the same fixed request; the first argument is null here,
                        // while the EOL request above passes the worker.
                        VDT.ApplicationFramework.CommunicationLayer.CommunicationResult tmpCommunicationResult2 = objCommunication.DataPoll(null, MesswertFensterRequest);
                        System.Threading.Thread.Sleep(10);
                        // Only a response text different from the last one is parsed and reported;
                        // an identical response raises no data event, so the UI keeps its values
                        // until the answer changes.
                        if (this.LastResult != tmpCommunicationResult2.Result)
                        {
                            // LastResult keeps the untrimmed text, stored before
                            // CheckMeasurementResult trims the result, so each comparison is
                            // between untrimmed responses.
                            this.LastResult = tmpCommunicationResult2.Result;
                            MeasurementWindow_UDS_EventArgs tmp3 = this.CheckMeasurementResult(tmpCommunicationResult2, FLEXzuordnung);
                            if (eolConfiguration != null)
                            {
                                // When EOL reading succeeded, every reported window carries the
                                // same EOL configuration alongside its measured values.
                                tmp3.MeasurementData.EOLconfiguration = eolConfiguration;
                            }
                            System.Threading.Thread.Sleep(10);
                            // Progress code 10 hands the parsed args to ProgressChanged, which
                            // runs OnReadDataChanged on the starting thread's context.
                            worker.ReportProgress(10, tmp3);
                        }
                        StandardMeasurementValueWindowDIWA tmp4 = new StandardMeasurementValueWindowDIWA();
                        tmp4.SID = tmpCommunicationResult2.Result;
                        }
                        catch (Exception ex)
                        {
                            // A failing poll or parse is logged and the loop goes on; the pause
                            // below still applies, so the next attempt follows one cycle later.
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                        }
                        // The pause sets the cycle: a pass takes the poll time plus 10 ms, another
                        // 10 ms when data changed, plus 550 ms, about 560 to 570 ms before
                        // communication time.
                        System.Threading.Thread.Sleep(MeasurementFrameRate);
                    }
                }
                while (this.EndlessRun);
            }

            /// <summary>
            /// Checks the measurement result for E1 02.
            /// </summary>
            /// <param name="result">The result.</param>
            /// <param name="FLEXzuordnung">The FLEXzuordnung.</param>
            /// <returns></returns>
            private MeasurementWindow_UDS_EventArgs CheckMeasurementResult(VDT.ApplicationFramework.CommunicationLayer.CommunicationResult result, Dictionary<string, FLEXport> FLEXzuordnung)
            {
                try
                {
                    // A new args object already holds an empty window, which the steps below fill
                    // or replace.
                    MeasurementWindow_UDS_EventArgs ev = new MeasurementWindow_UDS_EventArgs();

                    // A negative ResultState skips parsing and falls through to return args with a
                    // fresh empty window.
                    if (result.ResultState >= 0)
                    {
                        // The trimmed text is written back into the result object, so the caller's
                        // result also loses its surrounding blanks.
                        result.Result = result.Result.Trim();
                        // Only a response beginning with the two characters 62 is accepted and
                        // stored as SID; a text shorter than two characters makes Substring throw,
                        // and the catch returns default args.
                        if (result.Result.Substring(0, 2) == "62")
                        {
                            ev.MeasurementData.SID = result.Result;
                        }
                        else
                        {
                            // Any other response is answered with a fresh empty window, so no SID
                            // or port setting reaches the control for it.
                            ev.MeasurementData = new StandardMeasurementValueWindowDIWA();
                            return ev;
                        }

                        // Each key in the port map selects one input or output state and copies
                        // four port attributes into it; keys not named in the switch are ignored.
                        foreach (string key in FLEXzuordnung.Keys)
                        {
                            FLEXport port = FLEXzuordnung[key];
                            switch (key)
                            {
                                case "ABS":
                                    ev.MeasurementData.InputStates.ABS.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.ABS.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.ABS.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.ABS.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "ANS":
                                    ev.MeasurementData.InputStates.ANS.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.ANS.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.ANS.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.ANS.Port.HiSideActive = port.HiSideActive;
                                    break;
                                // The key AUX_CON fills the AUC_CON input and, further down,
                                // RET_OFF fills RETFB_OFF; key text and property name differ in
                                // these two cases.
                                case "AUX_CON":
                                    ev.MeasurementData.InputStates.AUC_CON.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.AUC_CON.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.AUC_CON.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.AUC_CON.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "BSB_IN":
                                    ev.MeasurementData.InputStates.BSB_IN.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.BSB_IN.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.BSB_IN.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.BSB_IN.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "RET_OFF":
                                    ev.MeasurementData.InputStates.RETFB_OFF.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.RETFB_OFF.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.RETFB_OFF.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.RETFB_OFF.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "FRCD_NEUT":
                                    ev.MeasurementData.InputStates.FRCD_NEUT.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.FRCD_NEUT.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.FRCD_NEUT.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.FRCD_NEUT.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "GEAR_ENBL":
                                    ev.MeasurementData.InputStates.GEAR_ENBL.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.GEAR_ENBL.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.GEAR_ENBL.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.GEAR_ENBL.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "KD":
                                    ev.MeasurementData.InputStates.KD.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.KD.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.KD.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.KD.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "RG_ENBL":
                                    ev.MeasurementData.InputStates.RG_ENBL.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.RG_ENBL.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.RG_ENBL.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.RG_ENBL.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "LIMP_HOME_V":
                                    ev.MeasurementData.InputStates.LIMP_HOME_V.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.LIMP_HOME_V.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.LIMP_HOME_V.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.LIMP_HOME_V.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "LIMP_HOME_R":
                                    ev.MeasurementData.InputStates.LIMP_HOME_R.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.LIMP_HOME_R.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.LIMP_HOME_R.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.LIMP_HOME_R.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "SP_SEL_1":
                                    ev.MeasurementData.InputStates.SP_SEL_1.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.SP_SEL_1.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.SP_SEL_1.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.SP_SEL_1.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "SP_SEL_2":
                                    ev.MeasurementData.InputStates.SP_SEL_2.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.SP_SEL_2.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.SP_SEL_2.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.SP_SEL_2.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "BSB_ACK":
                                    ev.MeasurementData.InputStates.BSB_ACK.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.BSB_ACK.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.BSB_ACK.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.BSB_ACK.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "FB1":
                                    ev.MeasurementData.InputStates.FB1.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.FB1.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.FB1.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.FB1.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "FB2":
                                    ev.MeasurementData.InputStates.FB2.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.FB2.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.FB2.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.FB2.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "FB3":
                                    ev.MeasurementData.InputStates.FB3.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.FB3.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.FB3.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.FB3.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "HB1":
                                    ev.MeasurementData.InputStates.HB1.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.HB1.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.HB1.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.HB1.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "HB2":
                                    ev.MeasurementData.InputStates.HB2.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.HB2.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.HB2.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.HB2.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "HB3":
                                    ev.MeasurementData.InputStates.HB3.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.InputStates.HB3.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.InputStates.HB3.Port.PortName = port.PortName;
                                    ev.MeasurementData.InputStates.HB3.Port.HiSideActive = port.HiSideActive;
                                    break;
                                // From here on the keys address OutputStates instead of
                                // InputStates, with the same four attributes copied for each.
                                case "BRK_SIG":
                                    ev.MeasurementData.OutputStates.BRK_SIG.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.OutputStates.BRK_SIG.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.OutputStates.BRK_SIG.Port.PortName = port.PortName;
                                    ev.MeasurementData.OutputStates.BRK_SIG.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "BSB_OUT":
                                    ev.MeasurementData.OutputStates.BSB_OUT.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.OutputStates.BSB_OUT.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.OutputStates.BSB_OUT.Port.PortName = port.PortName;
                                    ev.MeasurementData.OutputStates.BSB_OUT.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "OIL_LVL_SIG":
                                    ev.MeasurementData.OutputStates.OIL_LVL_SIG.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PortName = port.PortName;
                                    ev.MeasurementData.OutputStates.OIL_LVL_SIG.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "RG_SIG":
                                    ev.MeasurementData.OutputStates.RG_SIG.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.OutputStates.RG_SIG.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.OutputStates.RG_SIG.Port.PortName = port.PortName;
                                    ev.MeasurementData.OutputStates.RG_SIG.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "SPD_SIG":
                                    ev.MeasurementData.OutputStates.SPD_SIG.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.OutputStates.SPD_SIG.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.OutputStates.SPD_SIG.Port.PortName = port.PortName;
                                    ev.MeasurementData.OutputStates.SPD_SIG.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "STRT_ENBL":
                                    ev.MeasurementData.OutputStates.STRT_ENBL.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.OutputStates.STRT_ENBL.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.OutputStates.STRT_ENBL.Port.PortName = port.PortName;
                                    ev.MeasurementData.OutputStates.STRT_ENBL.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "TACHO_SIG":
                                    ev.MeasurementData.OutputStates.TACHO_SIG.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.OutputStates.TACHO_SIG.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.OutputStates.TACHO_SIG.Port.PortName = port.PortName;
                                    ev.MeasurementData.OutputStates.TACHO_SIG.Port.HiSideActive = port.HiSideActive;
                                    break;
                                case "TEMP_SIG":
                                    ev.MeasurementData.OutputStates.TEMP_SIG.Port.Inverted = port.Inverted;
                                    ev.MeasurementData.OutputStates.TEMP_SIG.Port.PlugDescription = port.PlugDescription;
                                    ev.MeasurementData.OutputStates.TEMP_SIG.Port.PortName = port.PortName;
                                    ev.MeasurementData.OutputStates.TEMP_SIG.Port.HiSideActive = port.HiSideActive;
                                    break;
                            }
                        }
                        // Parsed args are returned with SID and port settings; this method sets
                        // nothing else on the window.
                        return ev;
                    }
                    // Reached only when ResultState is negative.
                    ev.MeasurementData = new StandardMeasurementValueWindowDIWA();
                    return ev;
                }
                catch (Exception e)
                {
                    // Any exception, such as a null or too short Result, is logged and a default
                    // args object with an empty window is returned, which DoWork still reports
                    // with code 10.
                    Logger objLogger = new Logger();
                    objLogger.Log(e);
                    return (new MeasurementWindow_UDS_EventArgs());
                }
            }

            #region Event Handler
            /// <summary>
            /// Called when [read data changed].
            /// </summary>
            /// <param name="Args">The Arguments.</param>
            protected virtual void OnReadDataChanged(MeasurementWindow_UDS_EventArgs Args)
            {
                try
                {
                    // With no subscriber the call is skipped; the machine keeps polling either
                    // way.
                    if (event_ReadMeasurementWindow_EventHandler != null)
                    {
                        // Subscribers are called in subscription order on the thread that raised
                        // ProgressChanged.
                        this.event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    // An exception in one subscriber is logged, and subscribers after it in the
                    // list are not called for this event.
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Called when [actual steps changed].
            /// </summary>
            /// <param name="Args">The Arguments.</param>
            protected virtual void OnActualStepsChanged(ProgressStepsDigitalIO Args)
            {
                try
                {
                    // With no subscriber the step is dropped; the worker still continues to the
                    // next step.
                    if (event_ProgressStepsDigitalIO_EventHandler != null)
                    {
                        this.event_ProgressStepsDigitalIO_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    // As with the data event, a throwing subscriber stops delivery to those after
                    // it in the list.
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            #endregion
        }
        #endregion // States

        #region Events
        /// <summary>
        /// Called when [state changed].
        /// </summary>
        /// <param name="Args">The Arguments.</param>
        protected virtual void OnStateChanged(DigitalIO_StateChangedEvent Args)
        {
            try
            {
                // The event is raised only when a subscriber exists; step changes with no
                // subscriber are dropped.
                if (this.TransmissionMonitor_StateChangedEvent != null)
                {
                    this.TransmissionMonitor_StateChangedEvent(this, Args);
                }
            }
            catch (Exception ex)
            {
                // Subscriber exceptions are logged here instead of reaching the step handler that
                // called this method.
                this.objLogger.Log(ex);
            }
        }
        #endregion // Events
        /// <summary>
        /// Stops the internal state machine.
        /// </summary>
        public void StopInternalStateMachine()
        {
            try
            {
                // After the first call has cleared the reference, a further call finds null and
                // does nothing.
                if (internalStateMachine != null)
                {
                    // Stopping only sets the request flag; the old worker keeps running until its
                    // next loop check.
                    internalStateMachine.StopMachine();
                    // Clearing the shared reference makes the next constructor or Loaded build and
                    // start a fresh machine; controls still subscribed to the stopped one receive
                    // nothing more until their Loaded subscribes them to the new one.
                    internalStateMachine = null;
                }
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }
    }
}
