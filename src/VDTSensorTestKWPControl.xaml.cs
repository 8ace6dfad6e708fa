/*
 * Continuously polls a measurement window over the communication layer and copies the received
 * values into this WPF control's bindable MeasurementWindow property. One static
 * MonitorStatemachine is shared by all instances of the control. It runs a BackgroundWorker loop
 * that sends a fixed request, turns the response into event args and reports them as progress. The
 * progress handler raises event_ReadMeasurementWindow_EventHandler, which each control instance
 * subscribes to in its constructor. Polling starts as soon as the state machine is constructed and
 * runs until StopInternalStateMachine signals a stop and drops the shared instance, so the next
 * control constructed creates a fresh machine.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.Measurement.KWP;
using System.Threading;


namespace CallaRel.Pages
{
    /// <summary>
    /// Interaktionslogik für VDTSensorTestKWPControl.xaml
    /// </summary>
    public partial class VDTSensorTestKWPControl : UserControl
    {
        VDT.BasicApplicationLayer.IO.Logging.Logger objLogger;

        #region Constructors

        public VDTSensorTestKWPControl()
        {
            InitializeComponent();
            try
            {
                objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                MeasurementWindow = new StandardMeasurementValueWindowDIWA();
                // Because the state machine is static, only the first control, or the first after
                // StopInternalStateMachine, creates it. Later instances reuse the running machine
                // and just add their own handler, so every subscribed control receives each
                // update.
                if (internalStateMachine == null)
                {
                    internalStateMachine = new MonitorStatemachine();
                }

                internalStateMachine.event_ReadMeasurementWindow_EventHandler += 
                    new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
            }
        }

        #endregion



        #region Properties

        /// <summary>
        /// Registered without metadata, so the value is null until the constructor assigns a fresh
        /// window.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowProperty =
            DependencyProperty.Register("MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTSensorTestKWPControl));
        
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

        #endregion


        /// <summary>
        /// Shared by every instance of the control; StopInternalStateMachine sets it back to null.
        /// </summary>
        private static MonitorStatemachine internalStateMachine = null;
        
        #region Internal Classes

        #region VDTMainWindow_KWP1

        /// <summary>
        /// Owns the polling loop: the constructor starts the worker at once, and StopMachine and
        /// StartMachine steer it through StopMachineRequested.
        /// </summary>
        internal class MonitorStatemachine
        {
            private BackgroundWorker EndlessWorker;

            /// <summary>
            /// Set by the caller's thread and read by the worker at the top of each iteration, so a
            /// stop takes effect within one cycle.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);



            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Resetting the flag before the IsBusy check means a stop the loop has not yet noticed
            /// is cancelled and the running loop keeps going. A new run starts only after the
            /// previous DoWork has returned.
            /// </summary>
            public void StartMachine()
            {
                StopMachineRequested.Reset();
                if (!EndlessWorker.IsBusy)
                {
                    EndlessRun = true;
                    EndlessWorker.RunWorkerAsync();
                }
            }



            /// <summary>
            /// Loop condition of DoWork; it is cleared only when the stop flag is seen.
            /// </summary>
            private bool EndlessRun = true;

            /// <summary>
            /// Pause in milliseconds after each poll; with the two 10 ms sleeps, one cycle takes at
            /// least 720 ms plus the time DataPoll needs.
            /// </summary>
            private int MeasurementFrameRate = 700;
            private string MesswertFensterRequest = "21 02";

            public MonitorStatemachine()
            {



                // On a new instance the field is always null, so the worker is always created and
                // wired here before the last line starts it. Polling therefore begins without any
                // StartMachine call.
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
            /// ProgressChanged is raised through the synchronization context captured when
            /// RunWorkerAsync was called, so when the machine is created on the control's UI
            /// thread, subscribers run there and can set the dependency property.
            /// </summary>
            void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    MeasurementWindow_KWP1_EventArgs args = e.UserState as MeasurementWindow_KWP1_EventArgs;

                    OnReadDataChanged(args);
                }
                catch (Exception exp)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger lgrExp = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    lgrExp.Log(exp);
                }
            }


            void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                Communication communicate = null;

                communicate = new Communication();

                BackgroundWorker worker = sender as BackgroundWorker;

                do
                {
                    // Once the stop flag is seen, EndlessRun is cleared and the loop ends, which
                    // completes DoWork.
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            // Polls with a null first argument and the fixed request string;
                            // CheckMeasurementResult interprets the result.
                            CommunicationResult result = communicate.DataPoll(null, MesswertFensterRequest);

                            Thread.Sleep(10);

                            MeasurementWindow_KWP1_EventArgs MeasurementData = CheckMeasurementResult(result);

                            Thread.Sleep(10);

                            // The percentage is a constant; only the args passed as UserState
                            // reach the subscribers.
                            worker.ReportProgress(10, MeasurementData);
                        }
                        catch (Exception exp)
                        {
                            // A failed poll is logged and the loop carries on, so a communication
                            // error does not end polling.
                            VDT.BasicApplicationLayer.IO.Logging.Logger lgrExp = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                            lgrExp.Log(exp);
                        }
                        // Sits outside the try, so failing cycles also wait before the next poll.
                        Thread.Sleep(MeasurementFrameRate);
                    }
                } while (EndlessRun == true);
            }

            /// <summary>
            /// monitor_CheckMeasurementResult-Methode 
            /// </summary>
            private MeasurementWindow_KWP1_EventArgs CheckMeasurementResult(CommunicationResult result)
            {
                // Returns new args on every path. A negative ResultState, or a response not
                // starting with "61", yields a default empty window. A "61" response is stored
                // whole as LID of the args' window, and the trimmed text is also written back into
                // result. A response shorter than two characters makes Substring throw; that is
                // caught and logged, and default args are returned.
                try
                {
                    MeasurementWindow_KWP1_EventArgs C = new MeasurementWindow_KWP1_EventArgs();
                    if (result.ResultState >= 0)
                    {
                        result.Result = result.Result.Trim();
                        if (result.Result.Substring(0, 2) == "61")
                        {
                            C.MeasurementData.LID = result.Result;
                            return C;
                        }
                        else
                        {
                            // Gives the same content as the args' constructor already set: an
                            // empty window.
                            C.MeasurementData = new StandardMeasurementValueWindowDIWA();
                            return C;
                        }
                    }
                    else
                    {
                        C.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        return C;
                    }
                }
                catch (Exception exp)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    logger.Log(exp);
                    return new MeasurementWindow_KWP1_EventArgs();
                }
            }

            

            protected virtual void OnReadDataChanged(MeasurementWindow_KWP1_EventArgs Args)
            {
                try
                {
                    // With no subscribers nothing happens. A subscriber that throws is logged
                    // here, and any subscribers after it in the invocation list are not called for
                    // that update.
                    if (event_ReadMeasurementWindow_EventHandler != null)
                    {
                        event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception exp)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    logger.Log(exp);
                }
            }

            
        }
        #endregion
        #region EventHandler

        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_KWP1_EventArgs e);

        #region MeasurementWindow_KWP1_EventArgs

        /// <summary>
        /// The constructor always allocates a window, so MeasurementData is non-null unless a
        /// caller assigns null.
        /// </summary>
        public class MeasurementWindow_KWP1_EventArgs : EventArgs
        {
            private StandardMeasurementValueWindowDIWA objCalculated;

            public StandardMeasurementValueWindowDIWA MeasurementData
            {
                get { return objCalculated; }
                set { objCalculated = value; }
            }

            public MeasurementWindow_KWP1_EventArgs()
            {
                objCalculated = new StandardMeasurementValueWindowDIWA();
            }
        }
        #endregion

        #endregion EventHandler

        #endregion Internal Classes

        #region Methods

        /// <summary>
        /// Signals the stop, then drops the shared reference; the worker exits on its next check of
        /// the flag. Since the machine is static, this ends updates for every instance, and the
        /// next control constructed starts a new machine.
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
            catch (Exception exp)
            {
                objLogger.Log(exp);
            }
        }

        /// <summary>
        /// Copies ten values field by field into the existing window instead of replacing it, so
        /// MeasurementWindow keeps the same object. LID is not copied.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_KWP1_EventArgs e)
        {
            try
            {
                MeasurementWindow.SpeedSensorF1 = e.MeasurementData.SpeedSensorF1;
                MeasurementWindow.SpeedSensorF2 = e.MeasurementData.SpeedSensorF2;
                MeasurementWindow.SpeedSensorF3 = e.MeasurementData.SpeedSensorF3;
                MeasurementWindow.SpeedSensorF4 = e.MeasurementData.SpeedSensorF4;
                MeasurementWindow.TransmissionOilTemperature = e.MeasurementData.TransmissionOilTemperature;
                MeasurementWindow.RetarderOilTemperature = e.MeasurementData.RetarderOilTemperature;
                MeasurementWindow.EngineSpeed = e.MeasurementData.EngineSpeed;
                MeasurementWindow.OutputSpeed = e.MeasurementData.OutputSpeed;
                MeasurementWindow.TurbineSpeed = e.MeasurementData.TurbineSpeed;
                MeasurementWindow.VehicleSpeed = e.MeasurementData.VehicleSpeed;
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
            }
        }

        #endregion
    }
}
