/*
 * Shows the digital inputs and outputs of the connected control unit by polling it in the
 * background through the Communication layer. All instances share one DigitalIOStateMachine, whose
 * BackgroundWorker runs in one of two ways chosen by the reported software identifier. It either
 * builds a FLEX port map from a data set or reads an EOL configuration. It then loops, sending a
 * fixed measurement-window request and turning each changed reply into a
 * MeasurementWindow_KWP1_EventArgs. The results reach each control through two events: the data is
 * written into its MeasurementWindow dependency property, and step changes go out as
 * DigitalIO_KWP_StateChangedEvent. Loaded and Unloaded count live instances, and unloading the
 * last one stops the shared machine, so the next Loaded creates a fresh one.
 */
#region Using Directives

#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VDT.DiagnosticLayer;
using Defines = VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.Measurement;
using System.ComponentModel;
using System.Threading;
using VDT.DiagnosticLayer.Measurement.KWP;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.VDDFile;
using VDT.DiagnosticLayer.EOL.Observable;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;


using VDT.BasicApplicationLayer.IO.Logging;

#endregion

namespace CallaRel.Pages
{
	public partial class VDTDigitalIOKWPControl : UserControl
    {

		// declaration of event handling
		public event DigitalIOStateChanged DigitalIO_KWP_StateChangedEvent;

        /// <summary>
        /// Registered without metadata, so the default value is null. Every instance's constructor
        /// assigns its own window before any report can arrive, and the data handler writes into
        /// that window.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowProperty = DependencyProperty.Register("MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTDigitalIOKWPControl));
        /// <summary>
        /// This wrapper only forwards to the dependency property. WPF bindings and XAML set the
        /// dependency property directly and bypass the wrapper, so logic placed in the getter or
        /// setter would not always run.
        /// </summary>
        public StandardMeasurementValueWindowDIWA MeasurementWindow
        {
            get
            {
                return (StandardMeasurementValueWindowDIWA)GetValue(MeasurementWindowProperty);
            }
            set
            {
                SetValue(MeasurementWindowProperty, value);
            }
        }

        /// <summary>
        /// Static, so every instance of this control shares one state machine. A new control reuses
        /// a running machine and adds its own handlers to it. Unloading the last loaded instance
        /// stops the machine and clears it for all instances.
        /// </summary>
        private static DigitalIOStateMachine internalStateMachine = null;
        /// <summary>
        /// Number of instances currently loaded, across all controls. It is changed only in Loaded
        /// and Unloaded, which WPF raises on the UI thread, and the shared machine is stopped when
        /// it reaches zero.
        /// </summary>
        private static int loadedInstances = 0;
        /// <summary>
        /// Per-instance guard, so that repeated Loaded or Unloaded events for the same control move
        /// loadedInstances by at most one in each direction.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// Per-instance logger. Every handler in the control catches its exceptions and sends them
        /// here instead of letting them reach WPF.
        /// </summary>
        private Logger objLogger;


        /// <summary>
        /// Creating the shared machine here starts polling at once, because the machine's
        /// constructor starts its worker. This instance's two handlers are then attached to that
        /// machine.
        /// </summary>
        public VDTDigitalIOKWPControl()
        {
            InitializeComponent();
            // The logger is created before the try block so that the catch block can always use
            // it.
            objLogger = new Logger();
            try
            {
                // Each instance gets its own window object. Several controls sharing one machine
                // therefore receive the same values, each written into its own window.
                MeasurementWindow = new StandardMeasurementValueWindowDIWA();
                // The field is null on first use, and again after the last instance unloaded and
                // StopInternalStateMachine cleared it.
                if (internalStateMachine == null)
                {
                   internalStateMachine = new DigitalIOStateMachine();
                }
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// WPF can raise Loaded more than once for one instance, for example when it is removed and
        /// re-added to the tree. isLoaded lets the counter move only on the first Loaded after an
        /// Unloaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isLoaded)
                {
                    isLoaded = true;
                    loadedInstances++;
                }
                // If the last instance unloaded earlier, the static field is null. A new machine
                // is created here, and its constructor starts a new worker.
                if (internalStateMachine == null)
                {
                    internalStateMachine = new DigitalIOStateMachine();
                }
                // Removing before adding leaves exactly one subscription per handler on the
                // current machine. Removing a delegate that is not attached does nothing. Without
                // the removal, a machine already subscribed in the constructor would call this
                // instance twice for every report.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler -= new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading the last loaded instance stops the shared machine. Code that still holds a
            // reference keeps a worker that leaves its loop at the next cycle.
            if (isLoaded)
            {
                isLoaded = false;
                loadedInstances--;
            }
            // Any other instance that is still loaded keeps the machine running. Only when none
            // remain is it stopped, and that stop applies to all instances.
            if (loadedInstances <= 0)
            {
                StopInternalStateMachine();
            }
        }

        /// <summary>
        /// Maps the machine's three progress steps onto DigitalIOStates and raises this control's
        /// event. The readMeasurementWindows step arrives once per polling cycle, so subscribers
        /// see pollData repeatedly rather than once.
        /// </summary>
        private void internalStateMachine_event_ProgressStepsDigitalIO_EventHandler(object sender, ProgressStepsDigitalIO e)
        {
            try
            {
                // These are independent if checks, but ActualState holds only one value, so at
                // most one of them matches per report.
                if (e.ActualState == ProgressStepDigitalIO.readDataSet)
                {
                    // A new event object is created for every report, so a subscriber that keeps a
                    // reference never sees it change later.
                    DigitalIO_StateChangedEvent Event = new DigitalIO_StateChangedEvent();
                    Event.State = DigitalIOStates.readDataset;
                    OnStateChanged(Event);
                }
                if (e.ActualState == ProgressStepDigitalIO.readEOL)
                {
                    DigitalIO_StateChangedEvent Event = new DigitalIO_StateChangedEvent();
                    Event.State = DigitalIOStates.readEOL;
                    OnStateChanged(Event);
                }
                if (e.ActualState == ProgressStepDigitalIO.readMeasurementWindows)
                {
                    DigitalIO_StateChangedEvent Event = new DigitalIO_StateChangedEvent();
                    Event.State = DigitalIOStates.pollData;
                    OnStateChanged(Event);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        /// <summary>
        /// Runs once for each changed measurement reply. Each listed input state, output state and
        /// the EOL configuration is assigned from the incoming window into this control's
        /// MeasurementWindow, keeping the window object itself. Members not listed here, such as
        /// LID, are not carried over. A new field in the window types has to be added here to reach
        /// the control.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender,MeasurementWindow_KWP1_EventArgs e)
        {
            try
            {
                MeasurementWindow.InputStates.ABS = e.MeasurementData.InputStates.ABS;
                MeasurementWindow.InputStates.ANS = e.MeasurementData.InputStates.ANS;
                MeasurementWindow.InputStates.AUC_CON = e.MeasurementData.InputStates.AUC_CON;
                MeasurementWindow.InputStates.BSB_ACK = e.MeasurementData.InputStates.BSB_ACK;
                MeasurementWindow.InputStates.BSB_IN = e.MeasurementData.InputStates.BSB_IN;
                MeasurementWindow.InputStates.FB1 = e.MeasurementData.InputStates.FB1;
                MeasurementWindow.InputStates.FB2 = e.MeasurementData.InputStates.FB2;
                MeasurementWindow.InputStates.FB3 = e.MeasurementData.InputStates.FB3;
                MeasurementWindow.InputStates.FRCD_NEUT = e.MeasurementData.InputStates.FRCD_NEUT;
                MeasurementWindow.InputStates.GEAR_ENBL = e.MeasurementData.InputStates.GEAR_ENBL;
                MeasurementWindow.InputStates.HB1 = e.MeasurementData.InputStates.HB1;
                MeasurementWindow.InputStates.HB2 = e.MeasurementData.InputStates.HB2;
                MeasurementWindow.InputStates.HB3 = e.MeasurementData.InputStates.HB3;
                MeasurementWindow.InputStates.KD = e.MeasurementData.InputStates.KD;
                MeasurementWindow.InputStates.LIMP_HOME_R = e.MeasurementData.InputStates.LIMP_HOME_R;
                MeasurementWindow.InputStates.LIMP_HOME_V = e.MeasurementData.InputStates.LIMP_HOME_V;
                MeasurementWindow.InputStates.RETFB_OFF = e.MeasurementData.InputStates.RETFB_OFF;
                MeasurementWindow.InputStates.RG_ENBL = e.MeasurementData.InputStates.RG_ENBL;
                MeasurementWindow.InputStates.SP_SEL_1 = e.MeasurementData.InputStates.SP_SEL_1;
                MeasurementWindow.InputStates.SP_SEL_2 = e.MeasurementData.InputStates.SP_SEL_2;
                MeasurementWindow.OutputStates.BRK_SIG = e.MeasurementData.OutputStates.BRK_SIG;
                MeasurementWindow.OutputStates.BSB_OUT = e.MeasurementData.OutputStates.BSB_OUT;
                MeasurementWindow.OutputStates.OIL_LVL_SIG = e.MeasurementData.OutputStates.OIL_LVL_SIG;
                MeasurementWindow.OutputStates.RG_SIG = e.MeasurementData.OutputStates.RG_SIG;
                MeasurementWindow.OutputStates.SPD_SIG = e.MeasurementData.OutputStates.SPD_SIG;
                MeasurementWindow.OutputStates.STRT_ENBL = e.MeasurementData.OutputStates.STRT_ENBL;
                MeasurementWindow.OutputStates.TACHO_SIG = e.MeasurementData.OutputStates.TACHO_SIG;
                MeasurementWindow.OutputStates.TEMP_SIG = e.MeasurementData.OutputStates.TEMP_SIG;
                // When the machine did not read an EOL configuration, the incoming window holds
                // its own default here. Each report therefore overwrites the value from the
                // previous report.
                MeasurementWindow.EOLconfiguration = e.MeasurementData.EOLconfiguration;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Diese Methode unterbricht den Lesevorgang
        /// </summary>
        public void StopInternalStateMachine()
        {
            try
            {
            // Stops and clears the shared machine for every instance, not only this one. The
            // worker ends at the start of its next cycle, and the next Loaded of any instance
            // creates a fresh machine.
            if (internalStateMachine != null)
                {
                    internalStateMachine.StopMachine();
                    internalStateMachine = null;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Runs on the thread that delivered the machine's progress report, which is the UI thread
        /// when the machine was created there. Exceptions thrown by subscribers are logged here and
        /// do not reach the machine.
        /// </summary>
        protected virtual void OnStateChanged(DigitalIO_StateChangedEvent Args)
        {
            try
            {
                if (DigitalIO_KWP_StateChangedEvent != null)
                {
                    DigitalIO_KWP_StateChangedEvent(this, Args);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
       
        /// <summary>
        /// Owns one BackgroundWorker that starts in the constructor and runs until StopMachine is
        /// called. The worker does all device communication and hands its results back through
        /// ReportProgress. Those results surface here as two public events. Once stopped, an
        /// instance cannot run again, because its stop signal is never reset.
        /// </summary>
        internal class DigitalIOStateMachine
        {
            /// <summary>
            /// The worker is created and started in the constructor. Its cancellation support is
            /// switched on, but the loop ends through StopMachineRequested instead.
            /// </summary>
            private BackgroundWorker EndlessWorker;
            /// <summary>
            /// Set once by StopMachine and never reset. The polling loop checks it at the top of
            /// each cycle.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            /// <summary>
            /// Loop condition for the polling loop. It becomes false only after the stop signal has
            /// been seen.
            /// </summary>
            private bool EndlessRun = true;
            /// <summary>
            /// Pause in milliseconds after each polling cycle. It comes on top of the two 10 ms
            /// sleeps taken when a reply has changed.
            /// </summary>
            private int MeasurementFrameRate = 450;
            /// <summary>
            /// The fixed request sent on every cycle. A reply that starts with "61" is treated as a
            /// measurement window.
            /// </summary>
            private string MesswertFensterRequest = "21 02";
            /// <summary>
            /// The last raw reply. A reply equal to it is not parsed or reported again, so an
            /// unchanged window raises no data event.
            /// </summary>
            private string LastResult = "";

            /// <summary>
            /// Construction alone starts communication; callers have no separate start step. The
            /// null check is always true for a new object, so a worker is always created here.
            /// </summary>
            public DigitalIOStateMachine()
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
                // RunWorkerAsync captures the current synchronization context. Because the control
                // constructs the machine on the UI thread, ProgressChanged and with it both public
                // events run on the UI thread.
                EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// Progress value 10 carries measurement data and value 1 carries a step; any other
            /// value is ignored. The "as" casts yield null for a payload of the wrong type, and
            /// that null is passed on as it is.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    if (e.ProgressPercentage == 10)
                    {
                        MeasurementWindow_KWP1_EventArgs Args = e.UserState as MeasurementWindow_KWP1_EventArgs;
                        OnReadDataChanged(Args);
                    }
                    if (e.ProgressPercentage == 1)
                    {
                        ProgressStepsDigitalIO Args = e.UserState as ProgressStepsDigitalIO;
                        OnActualStepsChanged(Args);
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }

            /// <summary>
            /// Der Endlos-Worker für die Generierung der Daten
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // Maps a port description such as "ABS" or "LIMP_HOME_V" to its FLEX port
                // settings. It is filled only on the data-set path and read on every cycle by
                // CheckMeasurementResult.
                Dictionary<string, FLEXport> FlexPorts = new Dictionary<string, FLEXport>();

                // Stays null on the data-set path, so the windows reported there keep their
                // default EOL configuration.
                EOLConfiguration objEol = null;
                Communication objCommunication = null;
                objCommunication = new Communication();
                // The sender is EndlessWorker, and all progress reports go through it.
                BackgroundWorker myWorker = sender as BackgroundWorker;
                // The software identifier decides the path. Identifiers containing one of the
                // listed prefixes use the data-set port map; every other identifier reads the EOL
                // configuration.
                string Software = objCommunication.GetSoftwareInfo();

                // Contains matches a prefix anywhere in the identifier string. A version covered
                // by none of these checks falls through to the EOL path.
                if (Software.Contains("E300-D2") ||
                    Software.Contains("E300.1-D5.0.") ||
                    Software.Contains("E300.1-D5.1.") ||
                    Software.Contains("E300.1-D5.2.") ||
                    Software.Contains("E300.1-D5.3.") ||
                    Software.Contains("E300.1-D5.4.") ||
                    Software.Contains("E300.1-D5.5.") ||
                    Software.Contains("E300.1-D5.6.") ||
                    Software.Contains("E300.1-D5.7.")
                )
                {
                    #region Lese Digital Ausgang Dataset spezifisch
                    //////////////////////////////////////////////////////////////////////////
                    // neue Daten vom Steuergerät lesen
                    //////////////////////////////////////////////////////////////////////////

                    ProgressStepsDigitalIO myState = new ProgressStepsDigitalIO();
                    myState.ActualState = ProgressStepDigitalIO.readDataSet;
                    // Value 1 marks a step change, and the control turns readDataSet into
                    // DigitalIOStates.readDataset.
                    myWorker.ReportProgress(1, myState);

                    VDDFileData myVddData = new VDDFileManager().GetVDDData(Software, false);

                    // A null, failed or empty data set leaves FlexPorts empty. Polling still
                    // starts, but the reported windows then carry no port data.
                    if (myVddData != null && myVddData.DataIsOK && myVddData.VDDDataList != null && myVddData.VDDDataList.Count > 0)
                    {
                        // For each entry: work out the byte length from the variable type and
                        // build a read request for its start address. For entries whose name
                        // contains FLEXI or FLEXO, the request is sent and the port settings are
                        // decoded from the reply.
                        myVddData.VDDDataList.ForEach(delegate(VDDFileEntrie Entrie)
                        {
                            int ByteCount = 0;
                            // Bytes per element, chosen by variable type. Any type not listed
                            // yields 0, which skips the entry.
                            switch (Entrie.VariablenTyp)
                            {
                                case Defines.CVariables.CONTROL_BYTE:
                                    ByteCount = 1;
                                    break;
                                case Defines.CVariables.CONTROL_FLEX:
                                    ByteCount = 1;
                                    break;
                                case Defines.CVariables.CONTROL_MEASUREMENT_BYTE:
                                    ByteCount = 2;
                                    break;
                                case Defines.CVariables.CONTROL_SPEED:
                                    ByteCount = 2;
                                    break;
                                case Defines.CVariables.CONTROL_TEMP_INT:
                                    ByteCount = 4;
                                    break;
                                case Defines.CVariables.CONTROL_TEMP_SHORT:
                                    ByteCount = 4;
                                    break;
                                default:
                                    ByteCount = 0;
                                    break;
                            }
                            // The total length is element size times ArraySize. For example,
                            // CONTROL_SPEED with ArraySize 3 gives 2 × 3 = 6. An ArraySize of 0
                            // also skips the entry.
                            ByteCount = ByteCount * Entrie.ArraySize;
                            if (ByteCount > 0)
                            {
                                int StartAdr = Entrie.VariableStartAdr;
                                string Request;
                                // For example, start address 0x1A2B with 6 bytes gives "23 1A 2B
                                // 06" through Int2Hex. Entries whose names contain neither FLEXI
                                // nor FLEXO build this request but never send it.
                                Request = "23 " + this.Int2Hex(StartAdr) + " " + this.Int2Hex(ByteCount);

                                if (Entrie.VariableName.Contains("FLEXI"))
                                {
                                    // The entry is left out of FlexPorts if ResultState is
                                    // negative, if the reply does not start with "63", or if the
                                    // reply is not exactly eight characters long.
                                    CommunicationResult Result = objCommunication.DataPoll(null, Request);
                                    if (Result.ResultState >= 0)
                                    {
                                        if (Result.Result.IndexOf("63") == 0)
                                        {
                                            // Eight characters is the length of "63" followed by
                                            // two space-separated two-digit bytes, such as "63 32
                                            // 10".
                                            if (Result.Result.Length == 8)
                                            {
                                                // Swaps the order of the two data bytes. For "63 32
                                                // 10" it takes "10" and then "32", giving NewResult
                                                // "1032". The first digit picks ECU or GRS, the
                                                // third gives the port number and the fourth the
                                                // active/inverted code.
                                                string NewResult = Result.Result.Substring(6, 2).Trim() + Result.Result.Substring(3, 2).Trim();

                                                // Uses the third hex digit, so port numbers range
                                                // from 0 to 15. In "1032" it is 3.
                                                int PortNummer = Convert.ToInt32(NewResult.Substring(2, 1), 16);
                                                // Drops the first six and the last nine characters
                                                // of the variable name. The middle part becomes the
                                                // key that CheckMeasurementResult matches, for
                                                // example "ABS", or one of the split cases LIMP_HOME
                                                // and SP_SEL.
                                                string Description = Entrie.VariableName.Remove(0, 6);
                                                Description = Description.Substring(0, Description.Length - 9);


                                                // The value is 1 for a leading "1", 2 for a leading
                                                // "2", and 3 otherwise. With 3 neither plug branch
                                                // below runs, so PlugDescription keeps whatever a
                                                // new FLEXport holds.
                                                int ECUoderGRS = 3;
                                                if (NewResult.Substring(0, 1) == "1")
                                                {
                                                    ECUoderGRS = 1;
                                                }
                                                if (NewResult.Substring(0, 1) == "2")
                                                {
                                                    ECUoderGRS = 2;
                                                }

                                                // The value "0000" is recorded in the else branch as
                                                // a "CAN" entry with an empty plug, not as a FLEXI
                                                // port.
                                                if (NewResult != "0000")
                                                {
                                                    // Uses the fourth hex digit. Bit 0 sets Inverted and
                                                    // bit 1 sets HiSideActive, as the switch below
                                                    // spells out; in "1032" the digit is 2, giving a
                                                    // non-inverted high-side port. Values above 3 match
                                                    // no case and leave both flags at their defaults.
                                                    int AktiveInverted = Convert.ToInt32(NewResult.Substring(3, 1), 16);

                                                    FLEXport myPortItem = new FLEXport();

                                                    myPortItem.PortName = "FLEXI " + PortNummer.ToString();
                                                    if (ECUoderGRS == 1)
                                                    {
                                                        // For an ECU port, port 3 and every unlisted number
                                                        // give "ECU plug C pin N", while ports 11 and 12 map
                                                        // to fixed pins on plugs D and B. For example,
                                                        // "1032" gives "ECU plug C pin 3".
                                                        switch (PortNummer)
                                                        {
                                                            case 3:
                                                                myPortItem.PlugDescription = "ECU plug C pin " + PortNummer.ToString();
                                                                break;
                                                            case 11:
                                                                {
                                                                    myPortItem.PlugDescription = "ECU plug D pin 3";
                                                                    break;
                                                                }
                                                            case 12:
                                                                {
                                                                    myPortItem.PlugDescription = "ECU plug B pin 12";
                                                                    break;
                                                                }
                                                            default:
                                                                myPortItem.PlugDescription = "ECU plug C pin " + PortNummer.ToString();
                                                                break;
                                                        }
                                                    }
                                                    if (ECUoderGRS == 2)
                                                    {
                                                        // GRS pins are the port number plus seven; port 2
                                                        // gives "GRS pin 9".
                                                        myPortItem.PlugDescription = "GRS pin " + (PortNummer + 7).ToString();
                                                    }

                                                    switch (AktiveInverted)
                                                    {
                                                        case 0:
                                                            myPortItem.Inverted = false;
                                                            myPortItem.HiSideActive = false;
                                                            break;
                                                        case 1:
                                                            myPortItem.Inverted = true;
                                                            myPortItem.HiSideActive = false;
                                                            break;
                                                        case 2:
                                                            myPortItem.Inverted = false;
                                                            myPortItem.HiSideActive = true;
                                                            break;
                                                        case 3:
                                                            myPortItem.Inverted = true;
                                                            myPortItem.HiSideActive = true;
                                                            break;
                                                    }

                                                    // LIMP_HOME feeds two inputs. The decoded port
                                                    // becomes LIMP_HOME_V. LIMP_HOME_R gets the same
                                                    // port name and plug, not inverted, with the
                                                    // opposite high-side flag. If the decoded port is
                                                    // inverted, no LIMP_HOME_R entry is added, and that
                                                    // input keeps its default port data.
                                                    if (Description == "LIMP_HOME")
                                                    {
                                                        // Dictionary.Add throws for a key that is already
                                                        // present, so each description may occur only once
                                                        // across all FLEX entries.
                                                        FlexPorts.Add("LIMP_HOME_V", myPortItem);
                                                        FLEXport myPortItem1 = new FLEXport();
                                                        myPortItem1.PlugDescription = myPortItem.PlugDescription;
                                                        myPortItem1.PortName = myPortItem.PortName;
                                                        if (!myPortItem.Inverted && myPortItem.HiSideActive)
                                                        {
                                                            myPortItem1.HiSideActive = false;
                                                            myPortItem1.Inverted = false;
                                                            FlexPorts.Add("LIMP_HOME_R", myPortItem1);
                                                        }
                                                        else if (!myPortItem.Inverted && !myPortItem.HiSideActive)
                                                        {
                                                            myPortItem1.HiSideActive = true;
                                                            myPortItem1.Inverted = false;
                                                            FlexPorts.Add("LIMP_HOME_R", myPortItem1);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // SP_SEL is split the same way into SP_SEL_1 and
                                                        // SP_SEL_2, with the same rule that an inverted port
                                                        // produces no second entry.
                                                        if (Description == "SP_SEL")
                                                        {
                                                            FlexPorts.Add("SP_SEL_1", myPortItem);
                                                            FLEXport myPortItem1 = new FLEXport();
                                                            myPortItem1.PlugDescription = myPortItem.PlugDescription;
                                                            myPortItem1.PortName = myPortItem.PortName;
                                                            if (!myPortItem.Inverted && myPortItem.HiSideActive)
                                                            {
                                                                myPortItem1.HiSideActive = false;
                                                                myPortItem1.Inverted = false;
                                                                FlexPorts.Add("SP_SEL_2", myPortItem1);
                                                            }
                                                            else if (!myPortItem.Inverted && !myPortItem.HiSideActive)
                                                            {
                                                                myPortItem1.HiSideActive = true;
                                                                myPortItem1.Inverted = false;
                                                                FlexPorts.Add("SP_SEL_2", myPortItem1);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Any other description is stored under its own
                                                            // name. CheckMeasurementResult ignores any name it
                                                            // has no case for.
                                                            FlexPorts.Add(Description, myPortItem);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    FLEXport myPortItem = new FLEXport();
                                                    myPortItem.PlugDescription = "";
                                                    myPortItem.PortName = "CAN";
                                                    myPortItem.HiSideActive = false;
                                                    myPortItem.Inverted = false;
                                                    FlexPorts.Add(Description, myPortItem);
                                                }
                                            }
                                        }
                                    }
                                }
                                // FLEXO entries are polled and decoded like FLEXI entries; only
                                // the port naming and plug tables below differ.
                                if (Entrie.VariableName.Contains("FLEXO"))
                                {
                                    CommunicationResult Result = objCommunication.DataPoll(null, Request);
                                    if (Result.ResultState >= 0)
                                    {
                                        if (Result.Result.IndexOf("63") == 0)
                                        {
                                            if (Result.Result.Length == 8)
                                            {
                                                string NewResult = Result.Result.Substring(6, 2).Trim() + Result.Result.Substring(3, 2).Trim();

                                                int PortNummer = Convert.ToInt32(NewResult.Substring(2, 1), 16);
                                                string Description = Entrie.VariableName.Remove(0, 6);
                                                Description = Description.Substring(0, Description.Length - 9);

                                                FLEXport myPortItem;

                                                int ECUoderGRS = 3;
                                                if (NewResult.Substring(0, 1) == "1")
                                                {
                                                    ECUoderGRS = 1;
                                                }
                                                if (NewResult.Substring(0, 1) == "2")
                                                {
                                                    ECUoderGRS = 2;
                                                }
                                                if (NewResult != "0000")
                                                {
                                                    int AktiveInverted = Convert.ToInt32(NewResult.Substring(3, 1), 16);
                                                    myPortItem = new FLEXport();
                                                    myPortItem.PortName = "FLEXO " + PortNummer.ToString();
                                                    // ECU outputs default to the plug text "ECU". Ports
                                                    // 1 to 5 get a name with an L or H suffix and a
                                                    // fixed pin, while other numbers keep "FLEXO N".
                                                    if (ECUoderGRS == 1)
                                                    {
                                                        myPortItem.PlugDescription = "ECU";
                                                        switch (PortNummer)
                                                        {
                                                            case 1:
                                                                myPortItem.PortName = "FLEXO 1L";
                                                                myPortItem.PlugDescription = "ECU plug D pin 16";
                                                                break;
                                                            case 2:
                                                                myPortItem.PortName = "FLEXO 2H";
                                                                myPortItem.PlugDescription = "ECU plug C pin 11";
                                                                break;
                                                            case 3:
                                                                myPortItem.PortName = "FLEXO 3H";
                                                                myPortItem.PlugDescription = "ECU plug C pin 13";
                                                                break;
                                                            case 4:
                                                                myPortItem.PortName = "FLEXO 4H";
                                                                myPortItem.PlugDescription = "ECU plug C pin 12";
                                                                break;
                                                            case 5:
                                                                myPortItem.PortName = "FLEXO 5L";
                                                                myPortItem.PlugDescription = "ECU plug C pin 14";
                                                                break;
                                                        }
                                                    }
                                                    // GRS outputs default to the plug text "GRS". Only
                                                    // port 1 has a specific name and pin.
                                                    if (ECUoderGRS == 2)
                                                    {
                                                        myPortItem.PlugDescription = "GRS";
                                                        switch (PortNummer)
                                                        {
                                                            case 1:
                                                                myPortItem.PortName = "FLEXO 1H";
                                                                myPortItem.PlugDescription = "GRS pin 14";
                                                                break;
                                                        }
                                                    }
                                                    switch (AktiveInverted)
                                                    {
                                                        case 0:
                                                            myPortItem.Inverted = false;
                                                            myPortItem.HiSideActive = false;
                                                            break;
                                                        case 1:
                                                            myPortItem.Inverted = true;
                                                            myPortItem.HiSideActive = false;
                                                            break;
                                                        case 2:
                                                            myPortItem.Inverted = false;
                                                            myPortItem.HiSideActive = true;
                                                            break;
                                                        case 3:
                                                            myPortItem.Inverted = true;
                                                            myPortItem.HiSideActive = true;
                                                            break;
                                                    }
                                                    // Outputs are not split; each one is stored under
                                                    // its own description.
                                                    FlexPorts.Add(Description, myPortItem);
                                                }
                                                else
                                                {
                                                    myPortItem = new FLEXport();
                                                    myPortItem.PlugDescription = "";
                                                    myPortItem.PortName = "CAN";
                                                    myPortItem.HiSideActive = false;
                                                    myPortItem.Inverted = false;
                                                    FlexPorts.Add(Description, myPortItem);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        });
                    }
                    #endregion
                }
                else
                {
                    #region Lese Digital Ausgang EOL spezifisch
                    //////////////////////////////////////////////////////////////////////////
                    // neue Daten vom Steuergerät lesen
                    //////////////////////////////////////////////////////////////////////////

                    ProgressStepsDigitalIO myState = new ProgressStepsDigitalIO();
                    myState.ActualState = ProgressStepDigitalIO.readEOL;
                    // The EOL path reports readEOL, which the control raises as
                    // DigitalIOStates.readEOL.
                    myWorker.ReportProgress(1, myState);

                    // The two EOL addresses to read. No FLEX port map is built on this path, so
                    // reported windows carry only the EOL configuration plus defaults.
                    List<string> EOLAdresses = new List<string>();
                    EOLAdresses.Add("4D");
                    EOLAdresses.Add("4E");
                    // A negative ResultState leaves objEol null, and polling goes ahead without
                    // it.
                    CommunicationResult myEOLResult = objCommunication.GetEOLdata(myWorker, EOLAdresses);
                    if (myEOLResult.ResultState >= 0)
                    {
                        objEol = myEOLResult.EOLdata;
                    }
                    #endregion
                }

                // Cleared so that the first reply of the loop always counts as changed and is
                // reported.
                LastResult = "";
                do
                {
                    // Checked once per cycle, so a stop takes effect only after the current poll
                    // and sleeps are done. That is roughly the 450 ms pause, plus up to 20 ms,
                    // plus the time the poll takes.
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {

                        //////////////////////////////////////////////////////////////////////////
                        // Messwertfenster vom Steuergerät lesen
                        //////////////////////////////////////////////////////////////////////////

                        ProgressStepsDigitalIO myState = new ProgressStepsDigitalIO();
                        myState.ActualState = ProgressStepDigitalIO.readMeasurementWindows;
                        // Reported on every cycle, even when the reply is unchanged, and the
                        // control forwards it each time as pollData.
                        myWorker.ReportProgress(1, myState);

                        // An exception anywhere in a cycle is logged, and the loop continues after
                        // the frame pause.
                        try
                        {
                            CommunicationResult Result = objCommunication.DataPoll(null, MesswertFensterRequest);

                            Thread.Sleep(10);

                            // A plain string comparison: only a change in the reply text leads to
                            // parsing and a data report.
                            if (LastResult != Result.Result)
                            {
                                LastResult = Result.Result;

                                // On a failed poll, or a reply that does not start with "61", this
                                // yields an empty window. That empty window is still reported, so
                                // the control shows defaults until the next changed reply.
                                MeasurementWindow_KWP1_EventArgs calcParams = CheckMeasurementResult(Result, FlexPorts);
                                if (objEol != null)
                                {
                                    // The EOL configuration read before the loop is attached to
                                    // every reported window, including the empty ones.
                                    calcParams.MeasurementData.EOLconfiguration = objEol;
                                }

                                Thread.Sleep(10);

                                // Value 10 routes the payload to OnReadDataChanged inside
                                // ProgressChanged, on the context captured when the worker
                                // started.
                                myWorker.ReportProgress(10, calcParams); // Zur Behandlung durch den EventHandler     
                            }
                        }
                        catch (Exception ex)
                        {
                            new Logger().Log(ex);
                        }
                        
                        // Fixed pause between cycles, so two polls are always at least 450 ms
                        // apart.
                        Thread.Sleep(MeasurementFrameRate);
                    }
                } while (EndlessRun);
            }

            /// <summary>
            /// Raised for each changed window; the control subscribes one handler per instance.
            /// </summary>
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;
            public event ProgressDigitalIO event_ProgressStepsDigitalIO_EventHandler;

            /// <summary>
            /// Builds the event data for one poll. It trims the reply and, when the reply starts
            /// with "61", stores it in LID and copies Inverted, PlugDescription, PortName and
            /// HiSideActive from each matching map entry onto the matching input or output. Failed
            /// polls and other replies yield an empty window. Any exception yields a new args
            /// object, whose constructor also creates an empty window.
            /// </summary>
            private MeasurementWindow_KWP1_EventArgs CheckMeasurementResult(CommunicationResult result, Dictionary<string, FLEXport> FLEXzuordnung)
            {
                try
                {
                    MeasurementWindow_KWP1_EventArgs Args = new MeasurementWindow_KWP1_EventArgs();
                    if (result.ResultState >= 0)
                    {
                        // The trimmed text is written back into the CommunicationResult, so the
                        // caller's object holds it afterwards.
                        result.Result = result.Result.Trim();
                        // A reply shorter than two characters makes Substring throw. The catch
                        // below turns that into a new, empty result.
                        if (result.Result.Substring(0, 2) == "61")
                        {
                            Args.MeasurementData.LID = result.Result;
                            // With an empty map, as on the EOL path or after a failed data set,
                            // this loop does nothing and only LID is set.
                            foreach (string myKey in FLEXzuordnung.Keys)
                            {
                                FLEXport myDescription = FLEXzuordnung[myKey];
                                if (myKey!=null)
                                {
                                    switch (myKey)
                                    {
                                                case "ABS":
                                                    Args.MeasurementData.InputStates.ABS.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.ABS.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.ABS.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.ABS.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "ANS":
                                                    Args.MeasurementData.InputStates.ANS.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.ANS.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.ANS.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.ANS.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                // The map key AUX_CON feeds the AUC_CON input, and
                                                // RET_OFF below feeds RETFB_OFF. The keys come from
                                                // the trimmed variable names, the targets from the
                                                // window type's property names.
                                                case "AUX_CON":
                                                    Args.MeasurementData.InputStates.AUC_CON.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.AUC_CON.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.AUC_CON.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.AUC_CON.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;

                                                case "BSB_IN":
                                                    Args.MeasurementData.InputStates.BSB_IN.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.BSB_IN.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.BSB_IN.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.BSB_IN.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "RET_OFF":
                                                    Args.MeasurementData.InputStates.RETFB_OFF.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.RETFB_OFF.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.RETFB_OFF.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.RETFB_OFF.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "FRCD_NEUT":
                                                    Args.MeasurementData.InputStates.FRCD_NEUT.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.FRCD_NEUT.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.FRCD_NEUT.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.FRCD_NEUT.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "GEAR_ENBL":
                                                    Args.MeasurementData.InputStates.GEAR_ENBL.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.GEAR_ENBL.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.GEAR_ENBL.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.GEAR_ENBL.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "KD":
                                                    Args.MeasurementData.InputStates.KD.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.KD.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.KD.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.KD.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "RG_ENBL":
                                                    Args.MeasurementData.InputStates.RG_ENBL.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.RG_ENBL.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.RG_ENBL.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.RG_ENBL.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                // The split keys created in DoWork for LIMP_HOME and
                                                // SP_SEL arrive here and are applied to their
                                                // separate inputs.
                                                case "LIMP_HOME_V":
                                                    {
                                                        Args.MeasurementData.InputStates.LIMP_HOME_V.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.LIMP_HOME_V.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.LIMP_HOME_V.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.LIMP_HOME_V.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                    }
                                                case "LIMP_HOME_R":
                                                    {
                                                        Args.MeasurementData.InputStates.LIMP_HOME_R.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.LIMP_HOME_R.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.LIMP_HOME_R.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.LIMP_HOME_R.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                    }
                                                case "SP_SEL_1":
                                                    {
                                                        Args.MeasurementData.InputStates.SP_SEL_1.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.SP_SEL_1.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.SP_SEL_1.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.SP_SEL_1.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                    }
                                                case "SP_SEL_2":
                                                    {
                                                        Args.MeasurementData.InputStates.SP_SEL_2.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.SP_SEL_2.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.SP_SEL_2.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.SP_SEL_2.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                    }
                                                case "BSB_ACK":
                                                    Args.MeasurementData.InputStates.BSB_ACK.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.BSB_ACK.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.BSB_ACK.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.BSB_ACK.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "FB1":
                                                    Args.MeasurementData.InputStates.FB1.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.FB1.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.FB1.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.FB1.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "FB2":
                                                    Args.MeasurementData.InputStates.FB2.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.FB2.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.FB2.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.FB2.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "FB3":
                                                    Args.MeasurementData.InputStates.FB3.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.FB3.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.FB3.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.FB3.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "HB1":
                                                    Args.MeasurementData.InputStates.HB1.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.HB1.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.HB1.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.HB1.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "HB2":
                                                    Args.MeasurementData.InputStates.HB2.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.HB2.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.HB2.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.HB2.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "HB3":
                                                    Args.MeasurementData.InputStates.HB3.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.InputStates.HB3.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.InputStates.HB3.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.InputStates.HB3.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "BRK_SIG":
                                                    Args.MeasurementData.OutputStates.BRK_SIG.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.OutputStates.BRK_SIG.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.OutputStates.BRK_SIG.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.OutputStates.BRK_SIG.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "BSB_OUT":
                                                    Args.MeasurementData.OutputStates.BSB_OUT.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.OutputStates.BSB_OUT.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.OutputStates.BSB_OUT.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.OutputStates.BSB_OUT.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "OIL_LVL_SIG":
                                                    Args.MeasurementData.OutputStates.OIL_LVL_SIG.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.OutputStates.OIL_LVL_SIG.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "RG_SIG":
                                                    Args.MeasurementData.OutputStates.RG_SIG.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.OutputStates.RG_SIG.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.OutputStates.RG_SIG.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.OutputStates.RG_SIG.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "SPD_SIG":
                                                    Args.MeasurementData.OutputStates.SPD_SIG.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.OutputStates.SPD_SIG.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.OutputStates.SPD_SIG.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.OutputStates.SPD_SIG.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "STRT_ENBL":
                                                    Args.MeasurementData.OutputStates.STRT_ENBL.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.OutputStates.STRT_ENBL.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.OutputStates.STRT_ENBL.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.OutputStates.STRT_ENBL.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "TACHO_SIG":
                                                    Args.MeasurementData.OutputStates.TACHO_SIG.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.OutputStates.TACHO_SIG.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.OutputStates.TACHO_SIG.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.OutputStates.TACHO_SIG.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                                case "TEMP_SIG":
                                                    Args.MeasurementData.OutputStates.TEMP_SIG.Port.Inverted = myDescription.Inverted;
                                                    Args.MeasurementData.OutputStates.TEMP_SIG.Port.PlugDescription = myDescription.PlugDescription;
                                                    Args.MeasurementData.OutputStates.TEMP_SIG.Port.PortName = myDescription.PortName;
                                                    Args.MeasurementData.OutputStates.TEMP_SIG.Port.HiSideActive = myDescription.HiSideActive;
                                                    break;
                                    }
                                }
                            }
                            // Keys with no case fall through the switch. Inputs and outputs that
                            // no key reached keep the port data a new window gives them.
                            return Args;
                        }
                        else //Wenn kein Messwertfenster empfangen wurde
                        {
                            // Replaces the window with a new one, which matches the state the args
                            // constructor already created.
                            Args.MeasurementData = new StandardMeasurementValueWindowDIWA();
                            return Args;
                        }
                    }
                    else //Wenn die Kommunikation vorher abgebrochen wurde
                    {
                        Args.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        return Args;
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                    // A fresh args object whose constructor creates an empty window, so this
                    // method never returns null to the polling loop.
                    return new MeasurementWindow_KWP1_EventArgs();
                }
            }

            #region Int2Hex
            /// <summary>
            /// Formats a non-negative value as hex byte pairs separated by spaces. "X2" pads to at
            /// least two digits, and an odd-length result gets a leading zero. For example, 5 gives
            /// "05", 0x123 becomes "0123" and then "01 23", and 0x1A2B gives "1A 2B".
            /// </summary>
            private string Int2Hex(int value)
            {
                string result = "";
                string strHex = value.ToString("X2");
                if (strHex.Length % 2 != 0)
                {
                    strHex = "0" + strHex;
                }
                int byteCount = 0;
                // A space is appended after every second digit, and the final Trim removes the
                // trailing one.
                foreach (char c in strHex)
                {
                    result = result + c.ToString();
                    byteCount++;
                    if (byteCount == 2)
                    {
                        result = result + " ";
                        byteCount = 0;
                    }
                }
                return result.Trim();
            }
            #endregion

            /// <summary>
            /// Beendet den EndlosWorker
            /// </summary>
            public void StopMachine()
            {
                // Only sets the signal and returns without waiting. The worker leaves its loop the
                // next time it checks, and this instance cannot be restarted.
                StopMachineRequested.Set();
            }
 
            /// <summary>
            /// Called from ProgressChanged. Exceptions from subscribers are logged here, so they do
            /// not reach the worker's progress reporting.
            /// </summary>
            protected virtual void OnReadDataChanged(MeasurementWindow_KWP1_EventArgs Args)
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
                    new Logger().Log(ex);
                }
            }

            /// <summary>
            /// Called from ProgressChanged for step reports. As with data reports, exceptions from
            /// subscribers are logged and go no further.
            /// </summary>
            protected virtual void OnActualStepsChanged(ProgressStepsDigitalIO Args)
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
                    new Logger().Log(ex);
                }
            }


        }

        /// <summary>
        /// Carries one measurement window. The constructor creates an empty window, so
        /// MeasurementData is non-null unless a caller sets it to null.
        /// </summary>
        public class MeasurementWindow_KWP1_EventArgs : EventArgs
        {
            public MeasurementWindow_KWP1_EventArgs()
            {
                objCalculated = new StandardMeasurementValueWindowDIWA();
            }

            private StandardMeasurementValueWindowDIWA objCalculated;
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

        /// <summary>
        /// The three phases the worker reports: reading the data set, reading the EOL
        /// configuration, and repeated polling.
        /// </summary>
        public enum ProgressStepDigitalIO
        {
            readDataSet,
            readEOL,
            readMeasurementWindows
        }

        /// <summary>
        /// A new instance defaults to readDataSet, and the worker sets ActualState before each
        /// report.
        /// </summary>
        public class ProgressStepsDigitalIO : EventArgs
        {
            private ProgressStepDigitalIO objSteps;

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

            public ProgressStepsDigitalIO()
            {
                objSteps = ProgressStepDigitalIO.readDataSet;
            }
        }

        /// <summary>
        /// Signature of the machine's step event, which the control's progress handler subscribes
        /// to.
        /// </summary>
        public delegate void ProgressDigitalIO(object sender, ProgressStepsDigitalIO e);
        /// <summary>
        /// Signature of the machine's data event, which carries one parsed measurement window per
        /// changed reply.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_KWP1_EventArgs e);
    }
}
