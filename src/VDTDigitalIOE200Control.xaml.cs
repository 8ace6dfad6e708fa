/*
 * Shows the digital inputs, outputs and output states of an E200 ECU by polling it on a background
 * worker and copying values from the worker's event data into a MeasurementWindow0Ch held in a
 * dependency property. All control instances share one static DigitalIOStateMachine, which the
 * constructor or Loaded creates on demand, and each instance subscribes its own handler to the
 * machine's event. The machine first reads a hardware-dependent data set, then polls the
 * measurement window repeatedly and raises the event through the worker's progress channel when
 * the reply changes. A static count of loaded instances stops and discards the machine when the
 * last instance unloads, and the next instance creates a fresh one.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.ApplicationFramework;
using VDT.DiagnosticLayer.Defines;
using VDT.ApplicationFramework.CommunicationLayer;

namespace CallaRel.Pages
{
    /// <summary>
    ///   Digital Eingänge, Ausgänge und Ausgangszustände bei einer E200 ECU UI 
    /// </summary>
    public partial class VDTDigitalIOE200Control : UserControl
    {
        #region : Class Definition :

        /// <summary>
        /// Per-instance logger; the nested state machine creates its own loggers when it catches
        /// exceptions.
        /// </summary>
        private VDT.BasicApplicationLayer.IO.Logging.Logger objLogger;

        /// <summary>
        /// Shared by every instance. StopInternalStateMachine sets it to null, after which the
        /// constructor or Loaded creates a new one, which starts a new worker.
        /// </summary>
        private static DigitalIOStateMachine internalStateMachine = null;

        /// <summary>
        /// Number of currently loaded control instances using the shared state machine.
        /// </summary>
        private static int loadedInstances = 0;

        #endregion

        #region : Class Properties :

        /// <summary>
        /// New MeasurementWindow0Ch
        /// </summary>
        public VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow0Ch MeasurementWindow
        {
            // Returns the object set in the constructor unless it is replaced. The event handler
            // only changes that object's members and never replaces it.
            get { return (VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow0Ch)GetValue(MeasurementWindowProperty); }
            set { SetValue(MeasurementWindowProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MeasurementWindow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MeasurementWindowProperty =
            DependencyProperty.Register("MeasurementWindow", typeof(VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow0Ch), typeof(VDTDigitalIOE200Control));

        #endregion

        #region : Class Constructors :

        /// <summary>
        /// Creating the first instance also starts polling, because the state machine's constructor
        /// launches its worker at once. The subscription made here is removed and re-added in
        /// Loaded, so a loaded control holds one subscription.
        /// </summary>
        public VDTDigitalIOE200Control()
        {
            this.InitializeComponent();
            objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();

            try
            {
                this.MeasurementWindow = new VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow0Ch();

                if (internalStateMachine == null)
                {
                    internalStateMachine = new DigitalIOStateMachine();
                }

                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        #endregion

        #region : Class Events :

        /// <summary>
        /// Counts loaded instances so Unloaded can tell when the last one leaves. Removing before
        /// adding keeps a single subscription even though the constructor already subscribed. It
        /// also recreates the machine if an earlier unload stopped it. Example: the constructor
        /// subscribes, then Loaded removes and re-adds, which leaves one handler.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            loadedInstances++;
            try
            {
                if (internalStateMachine == null)
                {
                    internalStateMachine = new DigitalIOStateMachine();
                }
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Example: two loaded controls give a count of 2. Unloading one leaves 1, and the machine
        /// keeps polling for the other; unloading the second reaches 0 and stops it. A count that
        /// would go below zero is clamped to 0, and the machine is still stopped.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (internalStateMachine != null)
            {
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
            loadedInstances--;
            if (loadedInstances <= 0)
            {
                loadedInstances = 0;
                this.StopInternalStateMachine();
            }
        }

        /// <summary>
        /// Runs from the worker's progress callback. It copies twelve values from the event data
        /// into the existing MeasurementWindow object and keeps that same object instead of
        /// assigning a new one.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_E200_EventArgs e)
        {
            try
            {
                this.MeasurementWindow.ABS = e.MeasurementData.ABS;
                this.MeasurementWindow.ASR = e.MeasurementData.ASR;
                this.MeasurementWindow.BS = e.MeasurementData.BS;
                this.MeasurementWindow.BS2 = e.MeasurementData.BS2;
                this.MeasurementWindow.FB_AUS = e.MeasurementData.FB_AUS;
                this.MeasurementWindow.FB3 = e.MeasurementData.FB3;
                this.MeasurementWindow.HSB = e.MeasurementData.HSB;
                this.MeasurementWindow.KD = e.MeasurementData.KD;
                this.MeasurementWindow.OELS = e.MeasurementData.OELS; 
                this.MeasurementWindow.PU = e.MeasurementData.PU;
                this.MeasurementWindow.RS = e.MeasurementData.RS;
                this.MeasurementWindow.SICCA = e.MeasurementData.SICCA;
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        #endregion

        #region : Class Functions :

        #region public functions

        /// <summary>
        /// Only requests the worker to stop and drops the shared reference. The loop ends on its
        /// next pass, so polling may continue for up to one sleep interval after this returns. It
        /// is public so the page can stop it on navigation or when hiding the view.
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

        #endregion

        #region : Class Statemachine :

        /// <summary>
        /// Signature of the state machine's measurement event. Handlers receive the event-args
        /// object that the worker reuses on every report.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_E200_EventArgs e);

        /// <summary>
        /// Runs a BackgroundWorker that talks to the ECU through Communication.DataPoll and
        /// forwards changed measurement replies as progress reports. BackgroundWorker raises these
        /// on the thread that started it when that thread has a synchronization context, such as
        /// the WPF UI thread.
        /// </summary>
        internal class DigitalIOStateMachine
        {
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;
            
            BackgroundWorker EndlessWorker;

            /// <summary>
            /// StopMachine sets this and it is never reset, so a stopped machine cannot be
            /// restarted; a new instance is created instead.
            /// </summary>
            ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            /// <summary>
            /// Loop condition for DoWork; it is cleared only after a stop has been requested.
            /// </summary>
            private bool EndlessRun = true;
            /// <summary>
            /// Pause in milliseconds after each poll. With the extra 10 ms sleep after DataPoll,
            /// one pass takes about 460 ms plus the poll time.
            /// </summary>
            private int MeasurementFrameRate = 450; 

            // Messwertfenster
            private string MesswertFensterRequest = "12 0C"; 

            private string DataSetRequestH4 = "01 10 03 2C 68"; // B180 H4
            private string DataSetRequestH5 = "01 10 04 2C 68"; // B180 H5
            private string DataSetRequestHiLoH5 = "01 02 04 2D B6"; // B180 H5 DI_IN_Hi und DI_IN_Lo Pegel


             #region : Constructors :

            /// <summary>
            /// The null check always passes on a new object, so every construction creates and
            /// starts its own worker, and RunWorkerAsync is called once per instance.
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
                
                EndlessWorker.RunWorkerAsync();
            }

            #endregion

            /// <summary>
            /// Progress value 10 is the only value the worker uses to carry measurement data. The
            /// event args come back through UserState and are raised as the measurement event.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    if (e.ProgressPercentage == 10)
                    {
                        MeasurementWindow_E200_EventArgs ArgsLocal = e.UserState as MeasurementWindow_E200_EventArgs;
                        this.OnReadDataChanged(ArgsLocal);
                    }
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLogger.Log(ex);
                }
            }

            /// <summary>
            /// Setup runs once per worker: the hardware info decides between the H5 and H4 data set
            /// requests, and only H5 gets a second request for the input high and low levels.
            /// Example: GetHardwareInfo returns HW_B180_H5, so DataSetRequestH5 is polled and, if
            /// its ResultState is 0 or more, DataSetRequestHiLoH5 is polled too. Results are stored
            /// in ArgsLocal, which is reused for every later report.
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                MeasurementWindow_E200_EventArgs ArgsLocal = new MeasurementWindow_E200_EventArgs();
                Communication objComm = null;
                objComm = new Communication();
                BackgroundWorker thisWorker = sender as BackgroundWorker;
                // This initial H5 value is overwritten by the hardware check below.
                string DataSetRequestLocal = DataSetRequestH5; 

                if (objComm.GetHardwareInfo() == ECUHardwareTyp.HW_B180_H5)
                {
                    DataSetRequestLocal = DataSetRequestH5; 
                }
                else
                {
                    DataSetRequestLocal = DataSetRequestH4; 
                }

                CommunicationResult DatasetRead = objComm.DataPoll(null, DataSetRequestLocal); 

                // A negative ResultState means the read failed; the data set fields then keep
                // their defaults, and polling still starts.
                if (DatasetRead.ResultState >= 0)
                {
                    // B180 H5 besitzt DI_In Hi und Lo Pegel. Zuerst dieses ablesen
                    if (objComm.GetHardwareInfo() == ECUHardwareTyp.HW_B180_H5)
                    {
                        CommunicationResult DataSetHiLo = objComm.DataPoll(null, DataSetRequestHiLoH5);
                        if (DataSetHiLo.ResultState >= 0)
                        {
                            ArgsLocal.MeasurementData.Dig_In_Hi_Lo = DataSetHiLo.Result;  
                        }
                    }

                    ArgsLocal.MeasurementData.DataSet = DatasetRead.Result; 
                }

                string CheckValueLoc = ""; //lokale Speicher, ob der Messwert schon einmal angezeigt wurde. 

                do
                {
                    // Stop is checked only at the top of each pass, after the previous pass's
                    // sleep.
                    if (StopMachineRequested.IsSet == true) 
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            // An exception from one poll is logged and the loop continues, so a
                            // single communication error does not end polling.
                            CommunicationResult cResult = objComm.DataPoll(null, MesswertFensterRequest);
                            Thread.Sleep(10);

                            // Only a reply that differs from the last reported one is sent on, so
                            // an unchanged measurement produces no event; the first non-empty
                            // reply always differs from the empty start value.
                            if (CheckValueLoc != cResult.Result)
                            {
                                CheckValueLoc = cResult.Result;
                                ArgsLocal.MeasurementData.MeasurementWindow = CheckValueLoc;
                                // The same ArgsLocal instance is sent each time, with only its
                                // MeasurementWindow value replaced.
                                thisWorker.ReportProgress(10, ArgsLocal);
                            }
                        }
                        catch (Exception ex)
                        {
                            VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                            objLogger.Log(ex);
                        }

                        Thread.Sleep(MeasurementFrameRate);
                    }
                } while (EndlessRun == true);
            }

            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Raised with this machine as sender, so each subscribed control instance updates its
            /// own MeasurementWindow. Exceptions from handlers are logged here and do not reach the
            /// caller.
            /// </summary>
            protected virtual void OnReadDataChanged(MeasurementWindow_E200_EventArgs Args)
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
                    VDT.BasicApplicationLayer.IO.Logging.Logger objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    objLogger.Log(ex);
                }
            }
        }

        /// <summary>
        /// Carries one MeasurementWindow0Ch, which holds the reply strings set by the worker and
        /// the values the control copies. It is created non-null, so the worker can assign its
        /// members directly.
        /// </summary>
        public class MeasurementWindow_E200_EventArgs : EventArgs
        {
            #region : Class Definition :

            private VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow0Ch objCalculated;

            #endregion

            #region : Class Properties :

            public VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow0Ch MeasurementData
            {
                get { return this.objCalculated; }
                set { this.objCalculated = value; }
            }

            #endregion

            #region : Class Constructors :

            public MeasurementWindow_E200_EventArgs()
            {
                this.objCalculated = new VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow0Ch();
            }

            #endregion
         }
        #endregion
    }
}
