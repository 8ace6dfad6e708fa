/*
 * Displays live gear-range-selector measurements read over a KWP connection and lists the reasons
 * a gear request is refused. A single static MonitorStatemachine runs a BackgroundWorker loop that
 * polls the ECU with a fixed request. Each reply is turned into MeasurementWindow_KWP1_EventArgs
 * and passed through ReportProgress to ProgressChanged, which raises
 * event_ReadMeasurementWindow_EventHandler. The control's handler copies the values into the
 * MeasurementWindow dependency property. PropertyChanged from its ReasonsGearAcceptance object
 * rebuilds the message ticker from localized texts loaded on Loaded. Polling continues until
 * StopInternalStateMachine is called, which also releases the shared machine so the next control
 * creates a new one.
 */
namespace CallaRel.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    using VDT.ApplicationFramework;
    using VDT.ApplicationFramework.CommunicationLayer;
    using VDT.BasicApplicationLayer.IO.Logging;
    using VDT.DiagnosticLayer.Defines;
    using VDT.DiagnosticLayer.Measurement;
    using VDT.DiagnosticLayer.Measurement.KWP;
    
    using ZenririxDiagnosticThemes;

    /// <summary>
    /// Control to manage the data stream of measurement data by KWPcommunication.
    /// </summary>
    public partial class VDTGearRangeSelectorTestKWPControl : UserControl
    {        
        /// <summary>
        /// Registered as a dependency property so this control's XAML can bind to the measurement
        /// object; it is set once in the constructor, and after that only its members are updated.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowProperty = DependencyProperty.Register("MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTGearRangeSelectorTestKWPControl));

        private Logger objLogger;

        /// <summary>
        /// Maps a reason number from 0 to 31 to its localized text; filled by GetMessageTexts and
        /// set to null if loading fails on Loaded.
        /// </summary>
        private Dictionary<int, string> TXTPreventReasonsGearAcceptance_Reasons;

        /// <summary>
        /// Heading shown above the reason list; the German default is replaced by the NoGear
        /// resource when the control loads.
        /// </summary>
        private String TXTPreventReasonsGearAcceptance = "Verweigerung der Gangannahme wegen:";

        /// <summary>
        /// Statemachine for establishing KWP1-data stream.
        /// </summary>
        private static MonitorStatemachine internalStateMachine = null;

        /// <summary>
        /// Wraps MeasurementWindowProperty through GetValue and SetValue, so reads and writes
        /// belong on the control's dispatcher thread, as WPF dependency properties require.
        /// </summary>
        public StandardMeasurementValueWindowDIWA MeasurementWindow
        {
            get { return (StandardMeasurementValueWindowDIWA)GetValue(MeasurementWindowProperty); }
            set { SetValue(MeasurementWindowProperty, value); }
        }

        /// <summary>
        /// Data-Stream statemachine
        /// </summary>
        internal class MonitorStatemachine
        {
            /// <summary>
            /// Runs the polling loop; cancellation support is switched on, but the loop actually
            /// ends through StopMachineRequested and EndlessRun.
            /// </summary>
            private BackgroundWorker EndlessWorker;
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            /// <summary>
            /// Set by StopMachine from any thread and checked by the worker at the start of each
            /// pass.
            /// </summary>
            private System.Threading.ManualResetEventSlim StopMachineRequested = new System.Threading.ManualResetEventSlim(false);

            /// <summary>
            /// Loop condition of EndlessWorker_DoWork; it is cleared only by the worker itself once
            /// it sees a stop request.
            /// </summary>
            private Boolean EndlessRun = true;

            /// <summary>
            /// Pause in milliseconds after each poll; with the two 10 ms pauses inside a pass, one
            /// pass takes about 720 ms plus the time DataPoll needs.
            /// </summary>
            private Int32 MeasurementFrameRate = 700;
            
            private String MesswertFensterRequest = "21 02";            

            /// <summary>
            /// Only signals the request; the worker notices it at the start of its next pass, so
            /// stopping can take up to one full pass, about 720 ms plus poll time.
            /// </summary>
            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Clears any earlier stop request before starting the worker, so its first pass polls
            /// instead of stopping.
            /// </summary>
            public void StartMachine()
            {
                StopMachineRequested.Reset();
                EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// The worker is started here, so polling begins as soon as the machine is constructed.
            /// BackgroundWorker raises ProgressChanged through the synchronization context current
            /// at RunWorkerAsync, which is the UI context when the control's constructor creates
            /// the machine.
            /// </summary>
            public MonitorStatemachine()
            {
                if (EndlessWorker == null)
                {
                    EndlessRun = true;                    
                    EndlessWorker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                }
                EndlessWorker.RunWorkerAsync(); 
            }

            /// <summary>
            /// Forwards the reported arguments to OnReadDataChanged; the "as" cast yields null
            /// rather than throwing if UserState has another type.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    MeasurementWindow_KWP1_EventArgs objArgs = e.UserState as MeasurementWindow_KWP1_EventArgs;
                    OnReadDataChanged(objArgs);
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Polling loop: each pass checks for a stop request, then polls, converts and reports
            /// the reply, and then waits MeasurementFrameRate. A poll or conversion error is logged
            /// and the loop continues with the next pass, so only a stop request ends it.
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // One Communication object is created per run and reused for every poll.
                Communication objComm = null;
                objComm = new Communication();

                BackgroundWorker objWorker = sender as BackgroundWorker;

                do
                {
                    // Clearing EndlessRun here lets the do-while end after this pass without
                    // polling again.
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            CommunicationResult objProtocolResult = objComm.DataPoll((BackgroundWorker)null, MesswertFensterRequest);
                            System.Threading.Thread.Sleep(10);

                            MeasurementWindow_KWP1_EventArgs objResults = CheckMeasurementResult(objProtocolResult);
                            System.Threading.Thread.Sleep(10);
                            // Hands objResults to EndlessWorker_ProgressChanged; that handler does
                            // not read the percentage value 10.
                            objWorker.ReportProgress(10, objResults);
                        }
                        catch (Exception ex)
                        {
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                        }
                        System.Threading.Thread.Sleep(MeasurementFrameRate);
                    }
                }
                while (EndlessRun);
            }

            /// <summary>
            /// Converts a DataPoll reply into event arguments. A reply whose state is at or above
            /// CommunicationResultState.Ok and whose text starts with 61 is stored whole as LID;
            /// any other reply yields an empty StandardMeasurementValueWindowDIWA. Reply text that
            /// is null or shorter than two characters throws, and the catch also returns empty
            /// arguments, so the caller gets a non-null result.
            /// </summary>
            private MeasurementWindow_KWP1_EventArgs CheckMeasurementResult(CommunicationResult result)
            {
                try
                {
                    MeasurementWindow_KWP1_EventArgs objReturn = new MeasurementWindow_KWP1_EventArgs();

                    if (result.ResultState >= CommunicationResultState.Ok)
                    {
                        // The trimmed text is written back into the passed result object, so the
                        // caller's instance is modified too.
                        result.Result = result.Result.Trim();

                        if (result.Result.Substring(0, 2) == "61")
                        {
                            // Uses the window created by the MeasurementWindow_KWP1_EventArgs
                            // constructor; the full trimmed reply, including the leading 61,
                            // becomes LID.
                            objReturn.MeasurementData.LID = result.Result;
                            return objReturn;
                        }
                        else
                        {
                            objReturn.MeasurementData = new StandardMeasurementValueWindowDIWA();
                            return objReturn;
                        }
                    }
                    else
                    {
                        objReturn.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        return objReturn;
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                    return new MeasurementWindow_KWP1_EventArgs();
                }
            }

            /// <summary>
            /// Subscriber exceptions are logged here and do not propagate into the worker's
            /// progress callback.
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
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
        }

        /// <summary>
        /// Every instance subscribes its handler to the shared static machine, which is created
        /// only when no earlier instance left one in place.
        /// </summary>
        public VDTGearRangeSelectorTestKWPControl()
        {
           
            InitializeComponent();

            try
            {
                objLogger = new Logger();

                // Must come before the PropertyChanged subscription below, which reads
                // ReasonsGearAcceptance from this object.
                this.MeasurementWindow = new StandardMeasurementValueWindowDIWA();

                if (internalStateMachine == null)
                {
                    internalStateMachine = new MonitorStatemachine();
                }

                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                MeasurementWindow.ReasonsGearAcceptance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ReasonsGearAcceptance_PropertyChanged);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Starts with an empty, collapsed reason area and then loads the localized texts.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageTickerGearReasons.Clear();
                GridRowGearResons.Height = new GridLength(0);

                this.GetMessageTexts();
            }
            catch (Exception exc)
            {
                objLogger.Log(exc);
                TXTPreventReasonsGearAcceptance_Reasons = null;
            }
        }

        /// <summary>
        /// Reads the heading from key NoGear and the reasons from NoGear00 to NoGear31, formatting
        /// the index with two digits, so 7 becomes NoGear07. A text equal to the empty string gets
        /// no entry. The key number is the reason number that is later looked up from
        /// PreventativeList.
        /// </summary>
        private void GetMessageTexts()
        {
            ResourceManager objTextResources = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            TXTPreventReasonsGearAcceptance = objTextResources.GetString("NoGear");
            TXTPreventReasonsGearAcceptance_Reasons = new Dictionary<int, string>();

            for (Int32 i = 0; i < 32; i++)
            {
                String UIText = objTextResources.GetString("NoGear" + i.ToString("00"));
                if (UIText != "")
                {
                    TXTPreventReasonsGearAcceptance_Reasons.Add(i, UIText);
                }
            }
        }

        /// <summary>
        /// Rebuilds the ticker from scratch on each change: the heading with a bullet icon, then
        /// one line for each listed reason that has a text. Each line takes 40 pixels, so three
        /// known reasons give (3 + 1) * 40 = 160 pixels including the heading. If no listed reason
        /// has a text, the heading is removed again and the row collapses to zero height.
        /// </summary>
        void ReasonsGearAcceptance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            MessageTickerGearReasons.Clear();
            Int32 MessagesShown = 0;

            if (MeasurementWindow.ReasonsGearAcceptance.PreventativeList.Count > 0)
            {
                MessageTickerGearReasons.NewMessage(TXTPreventReasonsGearAcceptance, StateIcons.Bullet);

                foreach (Int32 i in MeasurementWindow.ReasonsGearAcceptance.PreventativeList)
                {
                    if (TXTPreventReasonsGearAcceptance_Reasons.ContainsKey(i))
                    {
                        MessageTickerGearReasons.NewMessage(TXTPreventReasonsGearAcceptance_Reasons[i], StateIcons.OK);
                        MessagesShown++;
                    }
                }
            }

            if (MessagesShown > 0)
            {
                GridRowGearResons.Height = new GridLength((MessagesShown + 1) * 40);
            }
            else
            {
                MessageTickerGearReasons.Clear();
                GridRowGearResons.Height = new GridLength(0);
            }
        }

        /// <summary>
        /// Copies single members into the existing MeasurementWindow instead of replacing it, so
        /// the PropertyChanged subscription on its ReasonsGearAcceptance stays attached to the same
        /// object.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_KWP1_EventArgs e)
        {
            MeasurementWindow.GearRangeSelector = e.MeasurementData.GearRangeSelector;
            MeasurementWindow.BMAN = e.MeasurementData.BMAN;
            MeasurementWindow.SMAN = e.MeasurementData.SMAN;
            MeasurementWindow.OperationState = e.MeasurementData.OperationState;
            MeasurementWindow.ReasonsGearAcceptance.PreventativeList = e.MeasurementData.ReasonsGearAcceptance.PreventativeList;
        }

        /// <summary>
        /// Stops the machine shared by all instances and clears the static reference, so the next
        /// control constructed starts a new machine; a second call does nothing because the
        /// reference is then null.
        /// </summary>
        public void StopInternalStateMachine()
        {
            if (internalStateMachine != null)
            {
                internalStateMachine.StopMachine();
                internalStateMachine = null;
            }
        }

        /// <summary>
        /// Carries one converted reply from the worker to the control; the constructor makes
        /// MeasurementData start as an empty window rather than null.
        /// </summary>
        public class MeasurementWindow_KWP1_EventArgs : EventArgs
        {
            private StandardMeasurementValueWindowDIWA objCalculated;

            public StandardMeasurementValueWindowDIWA MeasurementData
            {
                get { return this.objCalculated; }
                set { this.objCalculated = value; }
            }

            public MeasurementWindow_KWP1_EventArgs()
            {
                this.objCalculated = new StandardMeasurementValueWindowDIWA();
            }
        }

        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_KWP1_EventArgs e);

    }
}
