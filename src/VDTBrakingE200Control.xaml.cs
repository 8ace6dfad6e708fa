/*
 * Shows braking measurement values in a WPF user control and lists the reasons retarder braking is
 * being prevented. A single static BrakingTestStateMachine, shared by every instance, runs a
 * BackgroundWorker that sends two requests each cycle, picks one answer, and reports it only when
 * it differs from the previous one. The control's handler copies the reported values into its
 * MeasurementWindow property and rebuilds the message ticker from localized reason texts. Loaded
 * and Unloaded keep a static count of loaded panels. When the count reaches zero the machine is
 * stopped and the static field is cleared, so the next Loaded creates and starts a new machine.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;


using VDT.ApplicationFramework;
using VDT.DiagnosticLayer.Measurement.ISO9141;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO;
using ZenririxDiagnosticThemes;

using System.Windows.Markup;
using System.Diagnostics.CodeAnalysis;
using VDT.BasicApplicationLayer.IO.Logging;



namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTBrakingE200Control.xaml
    /// </summary>
    public partial class VDTBrakingE200Control : UserControl
    {
        #region members

        /// <summary>
        /// Each instance has its own logger; the nested machine creates a new Logger for each
        /// exception instead.
        /// </summary>
        private Logger objLogger;

        /// <summary>
        /// Each instance gets its own MeasurementWindow28h in the constructor. The report handler
        /// assigns into that existing object rather than replacing it.
        /// </summary>
        public MeasurementWindow28h MeasurementWindow
        {
            get { return (MeasurementWindow28h)base.GetValue(MeasurementWindowProperty); }
            set { base.SetValue(MeasurementWindowProperty, value); }
        }
        
        // Using a DependencyProperty as the backing store for MeasurementWindow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MeasurementWindowProperty =
            DependencyProperty.Register("MeasurementWindow", typeof(MeasurementWindow28h), typeof(VDTBrakingE200Control));

        /// <summary>
        /// Maps reason codes 0 to 19 to localized texts. GetMessageTexts rebuilds it on every
        /// Loaded.
        /// </summary>
        private Dictionary<int, string> TXTPreventReasonsRetarderBraking_Reasons;

        /// <summary>
        /// Heading shown above the reason list. GetMessageTexts replaces this initial value with
        /// the "NoRetarder" resource.
        /// </summary>
        private string TXTPreventReasonsRetarderBraking = "Kein Retarderbetrieb wegen:";

        /// <summary>
        /// Shared by all instances and counts panels that are currently loaded. The per-instance
        /// flag below makes sure a panel adds or removes itself only once, even if Loaded or
        /// Unloaded fires more than once.
        /// </summary>
        private static int loadedPanelCount = 0;
        private bool isCountedAsLoaded = false;

        
        
        #endregion
        
        #region constructor / destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public VDTBrakingE200Control()
        {
            this.InitializeComponent();
            this.objLogger = new Logger();

            try
            {
                MeasurementWindow = new MeasurementWindow28h();

                // The machine is static, so only the first control creates it, and creating it
                // starts polling at once. Later instances reuse it.
                if (internalStateMachine == null)
                {
                    internalStateMachine = new BrakingTestStateMachine();
                }

                // The subscription lets the machine's event hold a reference to this control.
                // Loaded removes and re-adds it so that only one subscription remains.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        #endregion

        #region UserControl Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts with the ticker empty and its row collapsed to height 0. The row opens only
            // when a report contains at least one known reason.
            this.MessageTickerRetarderReasons.Clear();
            this.GridRowRetarderResons.Height = new GridLength(0);
            this.GetMessageTexts();

            if (!this.isCountedAsLoaded)
            {
                this.isCountedAsLoaded = true;
                loadedPanelCount++;
            }
            try
            {
                if (internalStateMachine == null)
                {
                    internalStateMachine = new BrakingTestStateMachine();
                }
                // Removing before adding keeps exactly one subscription from this instance,
                // whether it was added by the constructor or an earlier Loaded. A machine newly
                // created just above gets its first subscription here.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }
        
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The shared machine is stopped and cleared once no loaded panel remains; without
            // this the worker keeps polling the unit after the panels are gone.
            if (this.isCountedAsLoaded)
            {
                this.isCountedAsLoaded = false;
                loadedPanelCount--;
            }
            // Stops the shared machine only when no counted panel is still loaded. Panels that
            // stay loaded keep receiving reports.
            if (loadedPanelCount <= 0)
            {
                StopInternalStateMachine();
            }
        }

        #endregion

        #region Local metods

        private void GetMessageTexts()
        {
            System.Resources.ResourceManager objLang = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            this.TXTPreventReasonsRetarderBraking = objLang.GetString("NoRetarder");
            this.TXTPreventReasonsRetarderBraking_Reasons = new Dictionary<int, string>();

            string txt = "";

            // Builds resource keys from a two-digit code, so i = 5 looks up "NoRetarder05".
            // ResourceManager.GetString returns null for a missing key, and that null is stored as
            // the text. Because the dictionary is new on each call, Add never meets a duplicate
            // key.
            for (int i = 0; i < 20; i++)
            {
                txt = objLang.GetString("NoRetarder" + i.ToString("00"));
                this.TXTPreventReasonsRetarderBraking_Reasons.Add(i, txt);
            }
        }

        #endregion


        #region Event structure

        /// <summary>
        /// Raised through the worker's ProgressChanged with each changed answer. It copies the
        /// reported fields into MeasurementWindow, then rebuilds the ticker and sizes its grid row.
        /// </summary>
        void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_28h_EventArgs e)
        {
            try
            {
                MeasurementWindow.BrakingInFirstGear = e.MeasurementData.BrakingInFirstGear;
                MeasurementWindow.FootBrakeLevel = e.MeasurementData.FootBrakeLevel;
                MeasurementWindow.FootBrakeSignalTyp = e.MeasurementData.FootBrakeSignalTyp;
                MeasurementWindow.HandBrakeLevel = e.MeasurementData.HandBrakeLevel;
                MeasurementWindow.HandBrakeSignalTyp = e.MeasurementData.HandBrakeSignalTyp;
                MeasurementWindow.HB1 = e.MeasurementData.HB1;
                MeasurementWindow.HB2 = e.MeasurementData.HB2;
                MeasurementWindow.HB3 = e.MeasurementData.HB3;
                MeasurementWindow.FB1 = e.MeasurementData.FB1;
                MeasurementWindow.FB2 = e.MeasurementData.FB2;
                MeasurementWindow.FB3 = e.MeasurementData.FB3;
                MeasurementWindow.ReasonsRetarderBraking = e.MeasurementData.ReasonsRetarderBraking;
                MeasurementWindow.RetarderBrakeLevel = e.MeasurementData.RetarderBrakeLevel;


                // The ticker is rebuilt from scratch on every report, so reasons from an earlier
                // report do not carry over.
                this.MessageTickerRetarderReasons.Clear();
                int c = 0;

                if (this.MeasurementWindow.ReasonsRetarderBraking.PreventativeList != null
                    &&this.MeasurementWindow.ReasonsRetarderBraking.PreventativeList.Count > 0)
                {
                    // The warning heading goes in first, before any reason is checked against the
                    // dictionary.
                    this.MessageTickerRetarderReasons.NewMessage( this.TXTPreventReasonsRetarderBraking,
                        ZenririxDiagnosticThemes.StateIcons.Warning);
                    
                    foreach (int iPreventCause in MeasurementWindow.ReasonsRetarderBraking.PreventativeList)
                    {
                        // Codes outside 0 to 19 are skipped and are not counted toward the row
                        // height.
                        if (this.TXTPreventReasonsRetarderBraking_Reasons.ContainsKey(iPreventCause))
                        {
                            this.MessageTickerRetarderReasons.NewMessage( this.TXTPreventReasonsRetarderBraking_Reasons[iPreventCause],
                                ZenririxDiagnosticThemes.StateIcons.None);
                            c++;
                        }
                    }
                }

                // The row height is 40 per line: one for the heading plus one for each known
                // reason. Three known reasons give (3 + 1) * 40 = 160. If the list held only
                // unknown codes, c stays 0, so the heading already added is cleared and the row
                // collapses.
                if (c > 0)
                {
                    this.GridRowRetarderResons.Height = new GridLength((c + 1) * 40);
                }
                else
                {
                    this.MessageTickerRetarderReasons.Clear();
                    this.GridRowRetarderResons.Height = new GridLength(0);
                }
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }



        #endregion


        #region public methods

        /// <summary>
        /// Signals the worker to end and clears the static field so the next Loaded builds a new
        /// machine. The worker may still finish its current cycle, up to the 450 ms sleep, after
        /// this returns.
        /// </summary>
        public void StopInternalStateMachine()
        {
            try
            {
                if (internalStateMachine != null)
                {
                    internalStateMachine.StopMachine();
                    internalStateMachine = null;
                }
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        #endregion

        
        #region State Machine to read braking values

        /// <summary>
        /// Static, so every instance of the control shares one machine and one polling loop.
        /// </summary>
        static BrakingTestStateMachine internalStateMachine = null;

        internal class BrakingTestStateMachine
        {
            /// <summary>
            /// The two request strings are sent through DataPoll on every cycle, short request
            /// first.
            /// </summary>
            private string MesswertFensterRequestShort = "12 25";
            private string MesswertFensterRequestLong = "12 28";
            private BackgroundWorker EndlessWorker;
            /// <summary>
            /// Set by StopMachine from the caller's thread and read by the worker at the start of
            /// each loop pass.
            /// </summary>
            private System.Threading.ManualResetEventSlim StopMachineRequested = new System.Threading.ManualResetEventSlim(false);

            private bool EndlessRun = true;
            /// <summary>
            /// Pause in milliseconds after each polling cycle.
            /// </summary>
            private int MeasurementFrameRate = 450;


            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;


            /// <summary>
            /// EndlessWorker is always null at this point, so the worker is set up and started
            /// every time a machine is constructed.
            /// </summary>
            public BrakingTestStateMachine()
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
            /// BackgroundWorker raises this on the synchronization context that was current at
            /// RunWorkerAsync. Because the machine is created by the control, this is normally the
            /// UI thread. If UserState is not event args, the cast yields null and the handler
            /// receives null.
            /// </summary>
            void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    MeasurementWindow_28h_EventArgs Args = e.UserState as MeasurementWindow_28h_EventArgs;
                    OnReadDataChanged(Args);
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }
            
            /// <summary>
            /// Creates one Communication object for the whole run and loops until the stop signal
            /// is seen.
            /// </summary>
            void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // ECU Kommunikation
                Communication objCommunication = null;
                objCommunication = new Communication();

                BackgroundWorker objBackgroundWorker = sender as BackgroundWorker;

                // Starts empty, so the first answer is reported unless that answer is itself an
                // empty string.
                string oldResult = "";

                do
                {
                    // Once the signal is set, this pass polls nothing and clears EndlessRun so the
                    // do-while ends.
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            // Both requests are sent every cycle, even when the long answer is the
                            // one used.
                            CommunicationResult objResultShort =
                                objCommunication.DataPoll(null, MesswertFensterRequestShort);
                            CommunicationResult objResultLong = 
                                objCommunication.DataPoll(null, MesswertFensterRequestLong);

                            System.Threading.Thread.Sleep(10);
                            string currentResult = "";

                            #region ECUInfo

                            // The long answer wins only when it starts with "f4", compared
                            // case-insensitively; a missing or shorter long result falls through.
                            if (objResultLong != null && objResultLong.ResultState >= 0
                                && objResultLong.Result != null
                                && objResultLong.Result.StartsWith("f4", StringComparison.OrdinalIgnoreCase))
                            {
                                currentResult = objResultLong.Result;
                            }
                            else if (objResultShort != null && objResultShort.ResultState >= 0)
                            {
                                currentResult = objResultShort.Result;
                            }
                            else
                            {
                                // A marker for a failed cycle. It is never reported and leaves
                                // oldResult unchanged, so an answer that matches the last good one
                                // after an error stays unreported.
                                currentResult = "errorfalseerror";
                            }

                            #endregion

                            // Reports only answers that differ from the last reported one, so a
                            // steady unit produces no further reports.
                            if (oldResult != currentResult && currentResult != "errorfalseerror")
                            {
                                oldResult = currentResult;
                                MeasurementWindow_28h_EventArgs objCalculationArgs = CheckMeasurementResult(currentResult);
                                System.Threading.Thread.Sleep(10);

                                // The progress value is passed but not read by the ProgressChanged
                                // handler. The args travel as UserState.
                                objBackgroundWorker.ReportProgress(10, objCalculationArgs);
                            }
                        }
                        catch (Exception ex)
                        {
                            new Logger().Log(ex);
                        }

                        // One cycle lasts about 450 ms plus 10 ms, another 10 ms when a report is
                        // made, and the time of the two polls.
                        System.Threading.Thread.Sleep(MeasurementFrameRate);
                    }

                } while(EndlessRun);
            }

            /// <summary>
            /// Turns an answer string into event args. Answers starting with "F4" keep the trimmed
            /// raw string in ECUMeasurementWindow. Any other answer, including a short answer,
            /// yields empty measurement data.
            /// </summary>
            private MeasurementWindow_28h_EventArgs CheckMeasurementResult(string Result)
            {
                try
                {
                    MeasurementWindow_28h_EventArgs objArgsBatteryCalculation = new MeasurementWindow_28h_EventArgs();

                    // A short answer with a null Result throws here; the catch then returns empty
                    // args, which are still reported.
                    Result = Result.Trim();

                    // Like the check in the poll loop, this comparison ignores case; it runs
                    // after Trim.
                    if (Result.StartsWith("F4", StringComparison.OrdinalIgnoreCase))
                    {
                        objArgsBatteryCalculation.MeasurementData.ECUMeasurementWindow = Result;
                        return objArgsBatteryCalculation;
                    }

                    // Replaces the data with a fresh instance, the same as the default the args
                    // constructor already created.
                    objArgsBatteryCalculation.MeasurementData = new MeasurementWindow28h();
                    return objArgsBatteryCalculation;
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                    return new MeasurementWindow_28h_EventArgs();
                }
            }


            /// <summary>
            /// Only sets the signal and returns without waiting for the worker to end.
            /// </summary>
            public void StopMachine()
            {
                StopMachineRequested.Set();
            }


            /// <summary>
            /// Copies no state; it invokes the subscribers synchronously on the thread that runs
            /// ProgressChanged. If no control is subscribed, the report is dropped.
            /// </summary>
            protected virtual void OnReadDataChanged(MeasurementWindow_28h_EventArgs Args)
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
                    new Logger().Log(ex);
                }
            }
        }

        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_28h_EventArgs e);

        #endregion

        /// <summary>
        /// The constructor creates MeasurementData, so a handler can read its fields without a null
        /// check unless a setter replaced it with null.
        /// </summary>
        public class MeasurementWindow_28h_EventArgs : EventArgs
        {
            public MeasurementWindow_28h_EventArgs()
            {
                this.objCalculated = new MeasurementWindow28h();
            }


            private MeasurementWindow28h objCalculated;
            /// <summary>
            /// Gets or sets the MeasurementData event value.
            /// </summary>
            public MeasurementWindow28h MeasurementData
            {
                get
                {
                    return this.objCalculated;
                }
                set
                {
                    this.objCalculated = value;
                }
            }
        }
    }
}
