/*
 * Shows live measurement values in a user control that is fed by a background poller. A single
 * static MonitorStatemachine repeatedly sends a read request over Communication and turns each
 * reply into event args. It reports them through BackgroundWorker progress, which raises an event
 * to which each control instance subscribes. The handler copies the received values into the
 * object held by the MeasurementWindow dependency property. StopInternalStateMachine signals the
 * poller to end and forgets it, so the next constructed control starts a new one.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using System.ComponentModel;

using System.Diagnostics.CodeAnalysis;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTSensorTestUDSControl.xaml
    /// </summary>
    public partial class VDTSensorTestUDSControl : UserControl
    {
        private Logger objLogger;
        
        #region StatemachineDefinition
        /// <summary>
        /// Carries one measurement window per poll. The constructor creates an empty window, so
        /// consumers get an object even when nothing was parsed.
        /// </summary>
        public class MeasurementWindow_UDS_EventArgs : EventArgs
        {
            private StandardMeasurementValueWindowDIWA objCalculated;
            public StandardMeasurementValueWindowDIWA MeasurementData
            {
                get { return objCalculated; }
                set { objCalculated = value; }
            }

            public MeasurementWindow_UDS_EventArgs()
            {
                objCalculated = new StandardMeasurementValueWindowDIWA();
            }
        }

        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_UDS_EventArgs e);

        /// <summary>
        /// Polling loop on a BackgroundWorker. It starts in its constructor and ends only when
        /// StopMachine is signalled.
        /// </summary>
        internal class MonitorStatemachine
        {
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler = null;
            /// <summary>
            /// Thread-safe stop signal. It is set from the UI side and read by the worker at the
            /// top of each pass.
            /// </summary>
            ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);

            BackgroundWorker EndlessWorker;
            bool EndlessRun = true;
            /// <summary>
            /// Pause in milliseconds after each poll. With the two 10 ms sleeps, one cycle takes
            /// about 720 ms plus the time of the poll itself.
            /// </summary>
            int MeasurementFrameRate = 700;

            /// <summary>
            /// Request text passed unchanged to DataPoll on every pass.
            /// </summary>
            string MesswertFensterRequest = "22 E1 02";

            /// <summary>
            /// Konstruktor
            /// </summary>
            public MonitorStatemachine()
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

                // Construction already starts polling, so callers need not call StartMachine for a
                // new machine.
                EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// Abbruch der Statemachine
            /// </summary>
            public void StopMachine()
            {
                // Stopping is not immediate: the worker notices the flag only at its next pass, up
                // to one cycle (about 720 ms plus poll time) later.
                StopMachineRequested.Set();
            }

            public void StartMachine()
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is still busy,
                // so restarting only works after the previous loop has left DoWork.
                StopMachineRequested.Reset();
                EndlessRun = true;
                EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// BackgroundWorker raises ProgressChanged on the context captured by RunWorkerAsync.
            /// When the control's constructor starts the machine on the UI thread, subscribers can
            /// safely update dependency properties here.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    MeasurementWindow_UDS_EventArgs _measurementWindowEventArg = e.UserState as MeasurementWindow_UDS_EventArgs;

                    OnReadDataChanged(_measurementWindowEventArg);
                }
                catch (Exception ex)
                {
                    Logger L = new Logger();
                    L.Log(ex);
                }
            }

            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // One Communication object serves the whole run of the loop.
                Communication objCommunication = null;
                objCommunication = new Communication();
                BackgroundWorker _sender = sender as BackgroundWorker;

                do
                {
                    if (StopMachineRequested.IsSet == true)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            CommunicationResult _resp = objCommunication.DataPoll(null, MesswertFensterRequest);
                            Thread.Sleep(10);

                            MeasurementWindow_UDS_EventArgs _measurementWindowEventArg = CheckMeasurementResult(_resp);
                            Thread.Sleep(10);

                            // The percentage 10 is a fixed value. Only the UserState carrying the
                            // measurement args is used by the progress handler.
                            _sender.ReportProgress(10, _measurementWindowEventArg);
                        }
                        catch (Exception ex)
                        {
                            // A failed poll is logged and the loop goes on, retrying after the
                            // normal pause.
                            Logger L = new Logger();
                            L.Log(ex);
                        }
                        Thread.Sleep(MeasurementFrameRate);
                    }
                }
                while (EndlessRun == true);
            }

            private MeasurementWindow_UDS_EventArgs CheckMeasurementResult(CommunicationResult result)
            {
                try
                {
                    MeasurementWindow_UDS_EventArgs newMeasurementWindow = new MeasurementWindow_UDS_EventArgs();

                    // A negative ResultState marks a failed poll and yields an empty window.
                    if (result.ResultState >= 0)
                    {
                        result.Result = result.Result.Trim();
                        // A reply starting with 62, the positive reply code UDS defines for a 22
                        // request, is kept whole in SID. Any other reply gives an empty window.
                        if (result.Result.Substring(0, 2) == "62")
                        {
                            newMeasurementWindow.MeasurementData.SID = result.Result;
                        }
                        else
                        {
                            newMeasurementWindow.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        }
                    }
                    else
                    {
                        newMeasurementWindow.MeasurementData = new StandardMeasurementValueWindowDIWA();
                    }
                    return newMeasurementWindow;
                }
                catch (Exception exc)
                {
                    Logger L = new Logger();
                    L.Log(exc);

                    // A null Result, or one shorter than two characters after trimming, throws in
                    // Trim or Substring and ends here with an empty window.
                    return new MeasurementWindow_UDS_EventArgs();
                }
            }

            protected virtual void OnReadDataChanged(MeasurementWindow_UDS_EventArgs Args)
            {
                try
                {
                    // The copy check avoids invoking when no control is subscribed, e.g. between
                    // Unloaded and the next Loaded.
                    if (event_ReadMeasurementWindow_EventHandler != null)
                    {
                        event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger L = new Logger();
                    L.Log(ex);
                }
            }
        }
        #endregion StatemachineDefinition

        public StandardMeasurementValueWindowDIWA MeasurementWindow
        {
            get { return (StandardMeasurementValueWindowDIWA)GetValue(MeasurementWindowProperty); }
            set { SetValue(MeasurementWindowProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default value is null until the constructor assigns
        /// a window.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowProperty =
             DependencyProperty.Register("MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTSensorTestUDSControl));

        /// <summary>
        /// Static, so all instances of the control share one poller. Only the first constructor
        /// creates it, and later instances just subscribe to it.
        /// </summary>
        private static MonitorStatemachine internalStateMachine = null;

        #region Tools
        /// <summary>
        /// Konstruktor
        /// </summary>
        public VDTSensorTestUDSControl()
        {
            InitializeComponent();

            try
            {
                objLogger = new Logger();
                MeasurementWindow = new StandardMeasurementValueWindowDIWA();

                if (internalStateMachine == null)
                {
                    internalStateMachine = new MonitorStatemachine();
                }
                // The handler is removed when the control is unloaded and added again when it is
                // loaded, so the machine does not keep closed controls.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                this.Loaded += new RoutedEventHandler(UserControl_Loaded);
                this.Unloaded += new RoutedEventHandler(UserControl_Unloaded);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (internalStateMachine != null)
            {
                // Removing first keeps exactly one subscription: the constructor already added
                // one, and removing a delegate that is not subscribed does nothing.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (internalStateMachine != null)
            {
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
        }

        /// <summary>
        /// Auswertung der Messdaten
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_UDS_EventArgs e)
        {
            try
            {
                // Values are copied into the existing window instead of replacing it, so the
                // dependency property keeps the same instance.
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
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        public void StopInternalStateMachine()
        {
            if (internalStateMachine != null)
            {
                // Signal first, then forget. The old worker finishes its current cycle on its own,
                // and the next constructed control creates a new machine.
                internalStateMachine.StopMachine();
                internalStateMachine = null;
            }
        }
        #endregion Tools        
    }
}
