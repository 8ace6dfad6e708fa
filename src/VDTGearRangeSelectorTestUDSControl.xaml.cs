/*
 * Shows live gear-range selector measurement values and the reasons a gear was refused, fed by a
 * background poll over the communication layer. One static MonitorStatemachine, shared by every
 * instance of the control, sends a fixed request string in a loop, turns each reply into
 * MeasurementWindow_UDS_EventArgs and reports it through BackgroundWorker progress, and the
 * control's handler copies the values into its MeasurementWindow. When the gear-acceptance reasons
 * object raises PropertyChanged, a message ticker is rebuilt from resource texts loaded on Loaded,
 * and its grid row is sized to fit. StopInternalStateMachine ends the poll and drops the shared
 * machine, so the next control builds a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.Localization.Resources;
using ZenririxDiagnosticThemes;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaktionslogik für VDTGearRangeSelectorTestUDSControl.xaml
    /// </summary>
    /// 
    public partial class VDTGearRangeSelectorTestUDSControl : UserControl
    {
        #region MeasurementWindow Property
        /// <summary>
        /// Holds the values shown by the control; registered without default metadata, so the
        /// constructor assigns a fresh instance before any handler reads it.
        /// </summary>
        public StandardMeasurementValueWindowDIWA MeasurementWindow
        {
            get
            {
                return ((StandardMeasurementValueWindowDIWA)GetValue(MeasurementWindowProperty));
            }
            set { this.SetValue(MeasurementWindowProperty, value); }
        }
        public static readonly DependencyProperty MeasurementWindowProperty =
            DependencyProperty.Register("MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTGearRangeSelectorTestUDSControl));
        #endregion

        #region internal variables

        private Logger objLogger;
        /// <summary>
        /// Static, so all instances of the control share one poll loop; each constructor adds its
        /// own handler to this machine's event.
        /// </summary>
        private static MonitorStatemachine internalStateMachine = null;
        /// <summary>
        /// Maps a reason index (0 to 31) from PreventativeList to its localized text; filled by
        /// GetMessageTexts, so it stays null until Loaded has run.
        /// </summary>
        private Dictionary<int, string> TXTPreventReasonsGearAcceptance_Reasons;

        #endregion

        /// <summary>
        /// Header line of the reasons ticker; this default is replaced by the "NoGear" resource
        /// when the control loads.
        /// </summary>
        private string TXTPreventReasonsGearAcceptance = "Verweigerung der Gangannahme wegen:";

        public VDTGearRangeSelectorTestUDSControl()
        {
            InitializeComponent();

            try
            {
                // Created first so the catch block below can log even if a later step fails.
                objLogger = new Logger();

                this.MeasurementWindow = new StandardMeasurementValueWindowDIWA();
                // Only the first control creates the machine, and its constructor starts polling
                // at once; later controls reuse the running one.
                if (internalStateMachine == null)
                {
                    internalStateMachine = new MonitorStatemachine();
                }
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += internalStateMachine_event_ReadMeasurementWindow_EventHandler;

                // The reasons display reacts only to change notifications from this object, not to
                // the measurement event directly.
                this.MeasurementWindow.ReasonsGearAcceptance.PropertyChanged += ReasonsGearAcceptance_PropertyChanged;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.MessageTickerGearReasons.Clear();
            // A row height of 0 hides the reasons area until at least one reason with a known text
            // arrives.
            this.GridRowGearResons.Height = new GridLength(0);
            GetMessageTexts();
        }

        private void GetMessageTexts()
        {
            ResourceManager TXTresourceMessages = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);
            this.TXTPreventReasonsGearAcceptance = TXTresourceMessages.GetString("NoGear");
            this.TXTPreventReasonsGearAcceptance_Reasons = new Dictionary<int, string>();
            // Index formatted with "00" gives keys NoGear00 to NoGear31; an index is added only
            // when its looked-up string differs from the empty string, so reasons without text are
            // later skipped.
            for (int index = 0; index < 32; index++)
            {
                string TMPString = TXTresourceMessages.GetString("NoGear" + index.ToString("00"));
                if (TMPString != "")
                {
                    this.TXTPreventReasonsGearAcceptance_Reasons.Add(index, TMPString);
                }
            }
        }

        /// <summary>
        /// Rebuilds the ticker from scratch on every change, so it never keeps reasons from an
        /// earlier reply.
        /// </summary>
        private void ReasonsGearAcceptance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                MessageTickerGearReasons.Clear();
                int Count = 0;
                if (this.MeasurementWindow.ReasonsGearAcceptance.PreventativeList.Count > 0)
                {
                    // The header goes in first with the error icon; each matched reason follows
                    // with the ready icon.
                    MessageTickerGearReasons.NewMessage(TXTPreventReasonsGearAcceptance, StateIcons.StateError);
                    foreach (int Reason in this.MeasurementWindow.ReasonsGearAcceptance.PreventativeList)
                    {
                        if (TXTPreventReasonsGearAcceptance_Reasons.ContainsKey(Reason))
                        {
                            MessageTickerGearReasons.NewMessage(TXTPreventReasonsGearAcceptance_Reasons[Reason], StateIcons.StateReady);
                            Count++;
                        }
                    }
                }

                // Height reserves 40 per line plus one line for the header, e.g. 3 matched reasons
                // give (3 + 1) * 40 = 160.
                if (Count > 0)
                {
                    GridRowGearResons.Height = new GridLength((Count + 1) * 40);
                }
                else
                {
                    // Also covers a non-empty list where no reason had a text: the header added
                    // above is removed and the row collapsed.
                    this.MessageTickerGearReasons.Clear();
                    this.GridRowGearResons.Height = new GridLength(0);
                }
            }
            catch (Exception ex)
            {
                // On any failure the reasons area is emptied and hidden, so no half-built list
                // stays on screen.
                objLogger.Log(ex);
                MessageTickerGearReasons.Clear();
                this.GridRowGearResons.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Raised via BackgroundWorker.ProgressChanged, which runs on the thread whose context was
        /// captured at RunWorkerAsync; when the machine was started from the UI thread, these
        /// WPF-bound assignments happen there.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_UDS_EventArgs e)
        {
            try
            {
                this.MeasurementWindow.GearRangeSelector = e.MeasurementData.GearRangeSelector;
                this.MeasurementWindow.BMAN = e.MeasurementData.BMAN;
                this.MeasurementWindow.SMAN = e.MeasurementData.SMAN;
                this.MeasurementWindow.OperationState = e.MeasurementData.OperationState;
                this.MeasurementWindow.ReasonsGearAcceptance.PreventativeList = e.MeasurementData.ReasonsGearAcceptance.PreventativeList;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Only requests the stop; the worker leaves its loop at its next stop check, which can
        /// take one poll plus the sleeps of up to about 720 ms.
        /// </summary>
        public void  StopInternalStateMachine()
        {
 	        if (internalStateMachine != null)
            {
                internalStateMachine.StopMachine();
                // Clearing the static reference lets the next control constructor create and start
                // a new machine.
                internalStateMachine = null;
            }
        }

        #region internal classes, delegates and argument classes

        internal class MonitorStatemachine
        {
            private BackgroundWorker EndlessWorker;
            /// <summary>
            /// Stop signal checked at the top of each poll cycle; set by StopMachine, cleared by
            /// StartMachine.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            private bool EndlessRun = true;
            /// <summary>
            /// Pause in milliseconds after each poll, so one cycle lasts at least 700 + 10 + 10 =
            /// 720 ms plus the poll time.
            /// </summary>
            private int MeasurementFrameRate = 700;
            private string MesswertFensterRequest = "22 E1 02";


            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            /// <summary>
            /// BackgroundWorker throws InvalidOperationException if RunWorkerAsync is called while
            /// it is still busy, so this needs the previous run to have finished.
            /// </summary>
            public void StartMachine()
            {
                StopMachineRequested.Reset();
                this.EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// Constructor 
            /// </summary>
            public MonitorStatemachine()
            {
                if (this.EndlessWorker == null)
                {
                    this.EndlessRun = true;
                    this.EndlessWorker = new BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;

                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                }
                // Polling starts as soon as the machine is constructed; callers do not need
                // StartMachine for the first run.
                this.EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// backgroundworker action-method for ongoing events
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // The worker always reports an args object from CheckMeasurementResult, so
                    // this cast yields it unchanged.
                    MeasurementWindow_UDS_EventArgs args = e.UserState as MeasurementWindow_UDS_EventArgs;
                    OnReadDataChanged(args);
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Runs on a thread-pool thread: one Communication object is reused for every poll, and
            /// a failed poll is logged without ending the loop.
            /// </summary>
            void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunication = null;

                objCommunication = new VDT.ApplicationFramework.CommunicationLayer.Communication();

                BackgroundWorker EndlessWorker = sender as BackgroundWorker;
                do
                {
                    // Checked before each poll, so a stop requested mid-cycle takes effect at the
                    // start of the next one.
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                        break;
                    }

                    try
                    {
                        VDT.ApplicationFramework.CommunicationLayer.CommunicationResult objCommunicationResult = objCommunication.DataPoll(null, this.MesswertFensterRequest);
                        Thread.Sleep(10);
                        MeasurementWindow_UDS_EventArgs args = CheckMeasurementResult(objCommunicationResult);
                        Thread.Sleep(10);
                        // Hands the parsed reply to ProgressChanged; the progress value 10 is not
                        // read there.
                        EndlessWorker.ReportProgress(10, args);
                    }
                    catch (Exception ex)
                    {
                        Logger objLogger = new Logger();
                        objLogger.Log(ex);
                    }
                    Thread.Sleep(this.MeasurementFrameRate);
                } while (EndlessRun);
            }

            /// <summary>
            /// Never returns null: a failed, negative or non-62 reply yields args holding an empty
            /// StandardMeasurementValueWindowDIWA.
            /// </summary>
            private MeasurementWindow_UDS_EventArgs CheckMeasurementResult(VDT.ApplicationFramework.CommunicationLayer.CommunicationResult result)
            {
                try
                {
                    MeasurementWindow_UDS_EventArgs objResult = new MeasurementWindow_UDS_EventArgs();
                    if (result.ResultState >= 0) // Communication o.k!
                    {
                        // Leading spaces are trimmed so the first two characters are the response
                        // service byte.
                        result.Result = result.Result.Trim();

                        // A positive UDS reply carries the request service byte plus 0x40, so a 22
                        // request is answered with 62; the whole reply string is stored in SID.
                        if (result.Result.Substring(0, 2) == "62") //Communication successful!
                        {
                            objResult.MeasurementData.SID = result.Result;
                            return objResult;
                        }
                        else
                        {
                            objResult.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        }

                    }
                    else
                    {
                        objResult.MeasurementData = new StandardMeasurementValueWindowDIWA();
                    }
                    return objResult;
                }
                catch (Exception ex)
                {
                    // Reached e.g. when the trimmed reply is shorter than two characters and
                    // Substring throws; the caller still gets an empty result.
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLog = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLog.Log(ex);
                    return new MeasurementWindow_UDS_EventArgs();
                }
            }

            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;
            protected virtual void OnReadDataChanged(MeasurementWindow_UDS_EventArgs Args)
            {
                try
                {
                    // The check keeps a cycle with no subscriber from throwing; exceptions thrown
                    // by subscribers are logged here rather than reaching the worker.
                    if (event_ReadMeasurementWindow_EventHandler != null)
                    {
                        event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLog = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLog.Log(ex);
                }
            }
        }


        public class MeasurementWindow_UDS_EventArgs : EventArgs
        {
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
            /// <summary>
            /// Starts with an empty measurement object so MeasurementData is non-null unless a
            /// caller assigns null.
            /// </summary>
            public MeasurementWindow_UDS_EventArgs()
            {
                this.objCalculated = new StandardMeasurementValueWindowDIWA();
            }
        }

        /// <summary>
        /// Signature of the MonitorStatemachine event that carries each polled measurement to the
        /// control.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_UDS_EventArgs e);

        #endregion

    }
}
