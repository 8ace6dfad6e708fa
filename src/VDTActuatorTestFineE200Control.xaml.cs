/*
 * Runs a background polling loop while this WPF control is loaded and closes the actuator test
 * when the gear range selector readings say so. The loop sends a measurement-window request and a
 * deactivate request through a communication object on each pass. It parses the reply into event
 * args and hands them to the UI side through BackgroundWorker progress reporting. The handler
 * leaves the test when the data is invalid, when N is TRUE, or when D, Key1, Key2, Key3 and R are
 * all FALSE. The state machine sits in a static field shared by every instance: Loaded creates it
 * if absent, and Unloaded, LeaveAktorTest or StopInternalStateMachine stop it and clear the field.
 */
#pragma warning disable 1591

namespace CallaRel.Pages {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// VDTActuatorTestFineE200Control
    /// </summary>
    public partial class VDTActuatorTestFineE200Control : System.Windows.Controls.UserControl {

#pragma warning restore 1591

        /// <summary>
        /// MonitorStateMachine
        /// </summary>
        private static MonitorStateMachine internalStateMachine;

        /// <summary>
        /// Event OnLeaveWindowAllowed
        /// </summary>
        public event FineAktorTestEvent event_LeaveWindow;

        /// <summary>VDTActuatorTestFineE200Control
        /// VDTActuatorTestFineE200Control
        /// </summary>
        public VDTActuatorTestFineE200Control() {
            this.InitializeComponent();



        }

        /// <summary>
        /// UserControl_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // An existing machine from another instance is reused; otherwise the constructor
            // starts polling at once.
            if (internalStateMachine == null) internalStateMachine = new MonitorStateMachine();
            // Each Loaded adds one handler and Unloaded removes one by delegate equality, so each
            // Loaded/Unloaded pair leaves no subscription behind.
            internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
        }

        /// <summary>
        /// UserControl_Unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            if (internalStateMachine != null) internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            if (internalStateMachine != null) internalStateMachine.StopMachine();
            // Clearing the static field makes the next Loaded build a new machine, because a
            // stopped machine cannot be restarted.
            internalStateMachine = null;
        }

        /// <summary>
        /// ProgressChanged raises this handler on the context that ran RunWorkerAsync, here the
        /// thread that ran Loaded, so it can act on the control directly.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_EventArgs e) {

            // Invalid data ends the test at once, whatever the selector signals say.
            if (e.MeasurementData_24h.DataIsValid) {
                if (e.MeasurementData_24h.GearRangeSelector.N == VDT.DiagnosticLayer.Measurement.SignalStates.TRUE) {
                    LeaveAktorTest();
                    return;
                }
                // This exit needs all five signals FALSE; for example D TRUE with the rest FALSE
                // fails the test, so polling goes on.
                if ((e.MeasurementData_24h.GearRangeSelector.D == VDT.DiagnosticLayer.Measurement.SignalStates.FALSE) && (e.MeasurementData_24h.GearRangeSelector.Key1 == VDT.DiagnosticLayer.Measurement.SignalStates.FALSE) && (e.MeasurementData_24h.GearRangeSelector.Key2 == VDT.DiagnosticLayer.Measurement.SignalStates.FALSE) && (e.MeasurementData_24h.GearRangeSelector.Key3 == VDT.DiagnosticLayer.Measurement.SignalStates.FALSE) && (e.MeasurementData_24h.GearRangeSelector.R == VDT.DiagnosticLayer.Measurement.SignalStates.FALSE)) {
                    LeaveAktorTest();
                    return;
                }
            } else {
                LeaveAktorTest();
            }
        }

        /// <summary>
        /// Stops and clears the shared machine before raising the event, so subscribers already see
        /// no running machine.
        /// </summary>
        private void LeaveAktorTest() {
            if (internalStateMachine != null) internalStateMachine.StopMachine();
            internalStateMachine = null;
            OnLeaveWindowAllowed();
        }

        /// <summary>
        /// OnLeaveWindowAllowed
        /// </summary>
        protected virtual void OnLeaveWindowAllowed() {
            try {
                // Subscribers receive null as the event arguments.
                if (event_LeaveWindow != null) event_LeaveWindow(this, null);
            } catch (Exception exc) {
                // An exception thrown by a subscriber is logged here and not passed on to the
                // polling path.
                new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(exc);
            }
        }

        /// <summary>
        /// Stops polling without raising event_LeaveWindow, unlike LeaveAktorTest.
        /// </summary>
        public void StopInternalStateMachine() {
            if (internalStateMachine != null) {
                internalStateMachine.StopMachine();
                internalStateMachine = null;
            }
        }

        /// <summary>
        /// Owns one BackgroundWorker whose loop polls until StopMachine is called, and passes each
        /// parsed reply to event_ReadMeasurementWindow_EventHandler.
        /// </summary>
        internal class MonitorStateMachine {


            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            public void StopMachine() {
                // Only sets a flag; the loop checks it at the top of each pass, so one pass
                // already running (polls, three 10 ms sleeps and the 700 ms wait) can still
                // report.
                this.StopMachineRequested.Set();
            }

            private System.ComponentModel.BackgroundWorker EndlessWorker;

             
            /// <summary>
            /// Never reset after being set, so stopping ends this instance for good.
            /// </summary>
            System.Threading.ManualResetEventSlim StopMachineRequested = new System.Threading.ManualResetEventSlim(false);
            bool EndlessRun = true;
            /// <summary>
            /// Pause in milliseconds after each pass, on top of the 30 ms of sleeps inside the
            /// pass.
            /// </summary>
            int MeasurementFrameRate = 700;
            string MesswertFensterRequest_24h = "12 24";
            string DeactivateActorsRequest = "04 00";
            /// <summary>
            /// EndlessWorker is an instance field and still null here, so the setup branch always
            /// runs and polling starts as soon as the object is built.
            /// </summary>
            public MonitorStateMachine() {
                if (EndlessWorker == null) {
                    EndlessRun = true;
                    EndlessWorker = new System.ComponentModel.BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(EndlessWorker_ProgressChanged);

                }
                EndlessWorker.RunWorkerAsync();
            }


            /// <summary>
            /// EndlessWorker_ProgressChanged
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void EndlessWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
                try {
                    // Gives null if UserState is not a MeasurementWindow_EventArgs; the worker
                    // always passes one.
                    MeasurementWindow_EventArgs Data = e.UserState as MeasurementWindow_EventArgs;
                    OnReadDataChanged(Data);
                } catch (Exception exc) {
                    new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(exc);
                }
            }

            /// <summary>
            /// EndlessWorker_DoWork
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void EndlessWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
                VDT.ApplicationFramework.CommunicationLayer.Communication KWPCommunicationObjekt = null;
                KWPCommunicationObjekt = new VDT.ApplicationFramework.CommunicationLayer.Communication();

                // Every DataPoll call in the loop goes through this one communication object.
                System.ComponentModel.BackgroundWorker Worker = sender as System.ComponentModel.BackgroundWorker;
                do {
                    // Setting EndlessRun false ends the do-while after this pass, which does no
                    // polling.
                    if (StopMachineRequested.IsSet) EndlessRun = false;
                    else {
                        try {
                            // Passes null as the first argument of DataPoll and uses the reply to
                            // build the measurement window.
                            VDT.ApplicationFramework.CommunicationLayer.CommunicationResult resultKWP = KWPCommunicationObjekt.DataPoll(null, MesswertFensterRequest_24h);
                            System.Threading.Thread.Sleep(10);
                            VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h result24h = CheckMeasurementResult_24h(resultKWP);

                            // The reply to the deactivate request is ignored; only the measurement
                            // reply is reported.
                            KWPCommunicationObjekt.DataPoll(null, DeactivateActorsRequest);
                            System.Threading.Thread.Sleep(10);

                            // read End
                            MeasurementWindow_EventArgs Data = new MeasurementWindow_EventArgs();
                            Data.MeasurementData_24h = result24h;
                            System.Threading.Thread.Sleep(10);
                            // The progress value 10 is fixed and unused; only UserState carries
                            // data.
                            Worker.ReportProgress(10, Data);
                        } catch (Exception exc) {
                            // A failed pass is logged and the loop goes on to the next pass after
                            // the usual wait.
                            new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(exc);
                        }
                        System.Threading.Thread.Sleep(MeasurementFrameRate);
                    }
                }
                while (EndlessRun == true);
            }

            /// <summary>
            /// CheckMeasurementResult
            /// </summary>
            /// <param name="result"></param>
            /// <returns></returns>
            private VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h CheckMeasurementResult_24h(VDT.ApplicationFramework.CommunicationLayer.CommunicationResult result) {
                // Never throws: every failure path returns a freshly built MeasurementWindow24h.
                try {
                    VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h newMeasurement = new VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h();
                    // A negative ResultState counts as a failed poll and yields a default window.
                    if (result.ResultState >= 0) {
                        // Trim runs before the prefix check; a null Result or one shorter than two
                        // characters throws here or in Substring, and the catch below returns a
                        // default window.
                        result.Result = result.Result.Trim();
                        // Only a reply whose first two characters are "F4" is stored; any other
                        // reply gives a default window.
                        if (result.Result.Substring(0, 2) == "F4") {
                            newMeasurement.MeasurementWindow = result.Result;
                            return newMeasurement;
                        } else {
                            newMeasurement = new VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h();
                            return newMeasurement;
                        }
                    } else {
                        newMeasurement = new VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h();
                        return newMeasurement;
                    }
                } catch (Exception exc) {
                    new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(exc);
                    return new VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h();
                }
            }

            /// <summary>
            /// OnReadDataChanged
            /// </summary>
            /// <param name="Args"></param>
            protected virtual void OnReadDataChanged(MeasurementWindow_EventArgs Args) {
                // Subscriber exceptions are logged and do not reach EndlessWorker_ProgressChanged.
                try {
                    if (event_ReadMeasurementWindow_EventHandler != null) event_ReadMeasurementWindow_EventHandler(this, Args);
                } catch (Exception exc) {
                    new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(exc);
                }
            }
        }






        /// <summary>
        /// MeasurementWindow_EventArgs
        /// </summary>
        public class MeasurementWindow_EventArgs : System.EventArgs {
            /// <summary>
            /// The constructor fills this field, so MeasurementData_24h is never null unless a
            /// caller sets it to null.
            /// </summary>
            VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h objCalculated_24h = null;

            public VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h MeasurementData_24h {
                get { return objCalculated_24h; }
                set { objCalculated_24h = value; }
            }
            public MeasurementWindow_EventArgs() {
                objCalculated_24h = new VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow24h();
            }
        }
        /// <summary>
        /// Signature for handlers of event_ReadMeasurementWindow_EventHandler, which get the
        /// sending machine and the parsed window.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_EventArgs e);
    }
}
