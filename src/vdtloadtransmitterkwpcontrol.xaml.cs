/*
 * Polls an ECU in the background for a measurement window and shows the reasons why a gear is
 * refused in a message ticker. A nested state machine runs a BackgroundWorker loop that sends a
 * fixed request through Communication.DataPoll, turns each reply into
 * MeasurementWindow_KWP1_EventArgs and hands it back through ReportProgress and its own event. The
 * control copies each result into its MeasurementWindow dependency property. A PropertyChanged
 * subscription on that window's ReasonsGearAcceptance rebuilds the ticker from localized texts
 * loaded when the control is loaded. The machine sits in a static field shared by all instances,
 * and StopInternalStateMachine stops and discards it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.ComponentModel;

using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.Measurement.KWP;

using VDT.Localization.Resources;

using System.Diagnostics.CodeAnalysis;
using System.Resources;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTLoadTransmitterKWPControl.xaml
    /// </summary>
    public partial class VDTLoadTransmitterKWPControl : UserControl
    {
        #region class globales

        private VDT.BasicApplicationLayer.IO.Logging.Logger objLogger;

        /// <summary>
        /// Header line of the ticker; the Loaded handler replaces this default with the localized
        /// "NoGear" resource.
        /// </summary>
        private string TXTPreventReasonsGearAcceptance = "Verweigerung der Gangannahme wegen:";

        /// <summary>
        /// Maps reason codes 0 to 31 to their localized texts. It stays null until GetMessageTexts
        /// runs on Loaded, so a reason change before that fails on ContainsKey and ends in the
        /// catch of ReasonsGearAcceptance_PropertyChanged, which hides the row.
        /// </summary>
        private Dictionary<int, string> TXTPreventReasonsGearAcceptance_Reasons;


        /// <summary>
        /// Receives the values copied from each poll result. The constructor sets it once and later
        /// updates write into this same object, so the PropertyChanged subscription made on its
        /// ReasonsGearAcceptance stays attached.
        /// </summary>
        public StandardMeasurementValueWindowDIWA MeasurementWindow
        {
            get { return (StandardMeasurementValueWindowDIWA)GetValue(MeasurementWindowProperty); }
            set { SetValue(MeasurementWindowProperty, value); }
        }
        // Using a DependencyProperty as the backing store for MeasurementWindow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MeasurementWindowProperty =
            DependencyProperty.Register("MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTLoadTransmitterKWPControl));

        #endregion

        #region statemachine monitor

        /// <summary>
        /// Shared by every instance of the control. A new control reuses a running machine and only
        /// adds its own handler. It is created again only after StopInternalStateMachine has set
        /// this field back to null.
        /// </summary>
        private static MonitorStatemachine internalStateMachine = null;

        internal class MonitorStatemachine
        {

            #region Member
            /// <summary>
            /// StopMachine signals this event. The worker loop tests it once per cycle, so a stop
            /// request takes effect at the next test, after up to one full poll and pause.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            private BackgroundWorker EndlessWorker;

            /// <summary>
            /// Loop condition of the worker; apart from its initializer, only the constructor sets
            /// it to true.
            /// </summary>
            private bool EndlessRun = true;

            /// <summary>
            /// Pause in milliseconds after every poll. Together with the two 10 ms pauses inside a
            /// poll, one cycle lasts at least about 720 ms plus the time DataPoll takes.
            /// </summary>
            private int MeasurementFrameRate = 700;

            /// <summary>
            /// Request string sent unchanged on every poll.
            /// </summary>
            private string MesswertFensterRequest = "21 02";
            #endregion

            #region EventHandler
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;
            #endregion

            /// <summary>
            /// StopMachine
            /// </summary>
            public void StopMachine()
            {
                // Only raises the flag; the worker thread ends by itself when it next tests it.
                StopMachineRequested.Set();
            }
            /// <summary>
            /// StartMachine
            /// </summary>
            public void StartMachine()
            {
                // Clears the flag before the worker is started again, so the new loop does not end
                // at its first test.
                StopMachineRequested.Reset();
                EndlessWorker.RunWorkerAsync();
            }
            /// <summary>
            /// Konstruktor
            /// </summary>
            public MonitorStatemachine()
            {
                // The worker gets its DoWork and ProgressChanged handlers before it starts.
                // Construction alone starts polling; no StartMachine call is needed.
                if (EndlessWorker == null)
                {
                    EndlessRun = true;
                    EndlessWorker = new BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                }
                // RunWorkerAsync is called here, so ProgressChanged is raised through the
                // synchronization context current at construction. When the control is built on
                // the WPF UI thread, subscribers run on that thread and may set bound properties.
                EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// EndlessWorker_ProgressChanged
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // UserState is the object passed to ReportProgress in the worker loop; the
                    // percentage value is not used.
                    MeasurementWindow_KWP1_EventArgs results = e.UserState as MeasurementWindow_KWP1_EventArgs;
                    OnReadDataChanged(results);
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger LocalLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    LocalLogger.Log(ex);
                }
            }

            /// <summary>
            /// EndlessWorker_DoWork
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunication = null;
                // One Communication instance is created per worker run and reused for every poll
                // in that run.
                objCommunication = new VDT.ApplicationFramework.CommunicationLayer.Communication();

                BackgroundWorker bw = sender as BackgroundWorker;

                do
                {
                    // Tested at the top of each cycle; once it is set, the loop ends without
                    // polling again.
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            //----------------
                            VDT.ApplicationFramework.CommunicationLayer.CommunicationResult result = objCommunication.DataPoll(null, MesswertFensterRequest);
                            Thread.Sleep(10);
                            //----------------
                            MeasurementWindow_KWP1_EventArgs threadResults = CheckMeasurementResult(result);
                            Thread.Sleep(10);
                            //----------------
                            bw.ReportProgress(10, threadResults);
                            //----------------
                        }
                        catch (Exception ex)
                        {
                            // A failed poll or parse is logged and the loop goes on, so a single
                            // bad reply does not end monitoring.
                            VDT.BasicApplicationLayer.IO.Logging.Logger LocalLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                            LocalLogger.Log(ex);
                        }
                        // Also reached after an exception, so the polling interval stays the same
                        // on errors.
                        Thread.Sleep(MeasurementFrameRate);
                    }
                }
                while (EndlessRun);
            }
            /// <summary>
            /// CheckMeasurementResult
            /// </summary>
            /// <param name="result"></param>
            /// <returns></returns>
            private MeasurementWindow_KWP1_EventArgs CheckMeasurementResult(VDT.ApplicationFramework.CommunicationLayer.CommunicationResult result)
            {
                try
                {
                    // The constructor already fills MeasurementData, so every path of this method
                    // returns non-null data.
                    MeasurementWindow_KWP1_EventArgs readData = new MeasurementWindow_KWP1_EventArgs();

                    // A negative ResultState counts as failure and yields an empty window.
                    if (result.ResultState >= 0)
                    {
                        // Surrounding whitespace is removed so that the reply prefix can be read
                        // from index 0.
                        result.Result = result.Result.Trim();

                        // A reply starting with "61" is kept: the whole trimmed reply string goes
                        // into LID of the default window. A reply shorter than two characters
                        // throws in Substring and ends in the catch below. Any other prefix yields
                        // an empty window.
                        if (result.Result.Substring(0, 2) == "61")
                        {
                            readData.MeasurementData.LID = result.Result;

                            return readData;
                        }

                        readData.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        return readData;
                    }
                    else
                    {
                        readData.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        return readData;
                    }
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger LocalLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    LocalLogger.Log(ex);

                    // On any exception the worker still gets default args, so subscribers receive
                    // one event per cycle.
                    return new MeasurementWindow_KWP1_EventArgs();
                }
            }

            /// <summary>
            /// OnReadDataChanged
            /// </summary>
            /// <param name="Args"></param>
            protected virtual void OnReadDataChanged(MeasurementWindow_KWP1_EventArgs Args)
            {
                try
                {
                    // if there is ANY subscribers to an OnSomethingChanged changed event, the pointer will never be null.
                    if (event_ReadMeasurementWindow_EventHandler != null)
                    {
                        // Handlers run on the thread that raised ProgressChanged. Exceptions they
                        // throw are logged here and do not reach the worker loop.
                        event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger LocalLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    LocalLogger.Log(ex);
                }
            }
        }

        #endregion

        #region delegates

        /// <summary>
        /// Signature of the state machine's result event; the sender is the machine itself.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_KWP1_EventArgs e);

        #endregion

        #region EventArgs

        /// <summary>
        /// Carries one poll result. MeasurementData is not null after construction unless a caller
        /// sets it to null.
        /// </summary>
        public class MeasurementWindow_KWP1_EventArgs : EventArgs
        {
            #region Member
            private StandardMeasurementValueWindowDIWA objCalculated;
            /// <summary>
            /// Measurement Data
            /// </summary>
            public StandardMeasurementValueWindowDIWA MeasurementData
            {
                get { return objCalculated; }
                set { objCalculated = value; }
            }
            #endregion

            /// <summary>
            /// Standard-Konstruktor
            /// </summary>
            public MeasurementWindow_KWP1_EventArgs()
            {
                objCalculated = new StandardMeasurementValueWindowDIWA();
            }
        }


        #endregion

        #region Konstructor

        /// <summary>
        /// Standard-Konstruktor
        /// </summary>
        public VDTLoadTransmitterKWPControl()
        {
            // This call is outside the try, so errors while loading the XAML reach the caller and
            // not the logger.
            InitializeComponent();
            try
            {
                objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                
                MeasurementWindow = new StandardMeasurementValueWindowDIWA();
                
                //-----------------------------
                if (internalStateMachine == null)
                {
                    // The first control constructed creates the machine, and the machine starts
                    // polling at once.
                    internalStateMachine = new MonitorStatemachine();
                }
                // Each new control adds its own handler to the shared machine.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += internalStateMachine_event_ReadMeasurementWindow_EventHandler;

                // The ticker depends on this object's PropertyChanged. Values from the poll
                // handler reach the ticker only through this event.
                MeasurementWindow.ReasonsGearAcceptance.PropertyChanged += new PropertyChangedEventHandler(ReasonsGearAcceptance_PropertyChanged);

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }


        #endregion

        #region Base On screen shown control

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts with an empty ticker and a row of zero height; the row opens only when known
            // reasons arrive.
            MessageTickerGearReasons.Clear();
            GridRowGearResons.Height = new GridLength(0);


            // Texts are loaded here and not in the constructor, so the reason dictionary exists
            // only after the first Loaded.
            GetMessageTexts();
        }

        /// <summary>
        /// GetMessageTexts
        /// </summary>
        private void GetMessageTexts()
        {
            // Reads the same Messages resource set that the hosting page uses.
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            TXTPreventReasonsGearAcceptance = rm.GetString("NoGear");

            TXTPreventReasonsGearAcceptance_Reasons = new Dictionary<int, string>();

            // Looks up the keys "NoGear00" to "NoGear31"; for example, reason 7 is read from
            // "NoGear07". A text equal to the empty string is left out, so that code produces no
            // ticker line.
            for (int iReason = 0; iReason < 32; iReason++)
            {
                string reasonString = rm.GetString("NoGear" + iReason.ToString("00"));
                if(reasonString != "")
                    TXTPreventReasonsGearAcceptance_Reasons.Add(iReason, reasonString);
            }

        }

        #endregion

        #region eventhandler for statemachine

        /// <summary>
        /// internalStateMachine_event_ReadMeasurementWindow_EventHandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_KWP1_EventArgs e)
        {
            try
            {
                // Fields are copied one by one into the existing window instead of replacing it,
                // which keeps the constructor's subscription valid.
                MeasurementWindow.AcceleratorPedalPosition = e.MeasurementData.AcceleratorPedalPosition;
                MeasurementWindow.EngineTorque = e.MeasurementData.EngineTorque;
                MeasurementWindow.BMAN = e.MeasurementData.BMAN;
                MeasurementWindow.SMAN = e.MeasurementData.SMAN;
                MeasurementWindow.OperationState = e.MeasurementData.OperationState;

                MeasurementWindow.ReasonsGearAcceptance.PreventativeList = e.MeasurementData.ReasonsGearAcceptance.PreventativeList;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        #endregion

        #region action

        /// <summary>
        /// ReasonsGearAcceptance_PropertyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReasonsGearAcceptance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // The ticker is rebuilt from scratch on every change.
                MessageTickerGearReasons.Clear();

                int iCountMessages = 0;

                // The header is written only when the list has entries.
                if (MeasurementWindow.ReasonsGearAcceptance.PreventativeList.Count > 0)
                {
                    MessageTickerGearReasons.NewMessage(TXTPreventReasonsGearAcceptance, ZenririxDiagnosticThemes.StateIcons.dialog_warning);

                    foreach (int reason in MeasurementWindow.ReasonsGearAcceptance.PreventativeList)
                    {
                        // Codes without a loaded text are skipped and not counted.
                        if (TXTPreventReasonsGearAcceptance_Reasons.ContainsKey(reason)) 
                        {
                            MessageTickerGearReasons.NewMessage(TXTPreventReasonsGearAcceptance_Reasons[reason], ZenririxDiagnosticThemes.StateIcons.none);
                            iCountMessages++;
                        }
                    }
                }

                // Each line, the header included, gets 40 px. Example: three known reasons give (3
                // + 1) * 40 = 160 px. If the list had entries but none were known, the header
                // already written is cleared here and the row is closed.
                if (iCountMessages > 0)
                {
                    GridRowGearResons.Height = new GridLength((iCountMessages + 1) * 40);
                }
                else
                {
                    MessageTickerGearReasons.Clear();
                    GridRowGearResons.Height = new GridLength(0);
                }

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);

                // On any error the ticker is emptied and the row closed, so no partly built list
                // stays on screen.
                MessageTickerGearReasons.Clear();
                GridRowGearResons.Height = new GridLength(0);
            }
        }

        #endregion

        #region statemachine stop

        /// <summary>
        /// StopInternalStateMachine
        /// </summary>
        public void StopInternalStateMachine()
        {
            // Signals the worker and drops the static reference, so the next control constructed
            // starts a fresh machine. The old worker ends after its current cycle.
            if (internalStateMachine != null)
            {
                internalStateMachine.StopMachine();
                internalStateMachine = null;
            }
        }

        #endregion
    }
}
