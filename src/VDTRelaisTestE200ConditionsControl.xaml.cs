/*
 * A WPF user control keeps its confirm button disabled until a background poller reports that the
 * preconditions for the relay test are met. On load it reads localized error texts, creates a
 * shared static MonitorStateMachine if none exists, and subscribes to its event. On unload it
 * unsubscribes. The state machine's BackgroundWorker loops forever: each cycle sends three
 * requests through Communication.DataPoll, packs the checked answers into a
 * MeasurementWindow_EventArgs, and passes it to ReportProgress, whose handler raises the event.
 * StopInternalStateMachine ends the loop and clears the static instance, so the next load builds a
 * new machine.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Measurement.ISO9141;
using CallaRel;
using VDT.DiagnosticLayer.Measurement;

namespace CallaRel.Pages
{
    /// <summary>
    /// VDTRelaisTestE200Conditions
    /// </summary>
    public partial class VDTRelaisTestE200ConditionsControl : UserControl
    {
        #region Declaration 

        /// <summary>
        /// This is static, so every instance of the control shares one poller. It outlives Unloaded
        /// and is cleared only by StopInternalStateMachine.
        /// </summary>
        private static MonitorStateMachine internalStateMachine = null;

        private String strTXTConditionHeader = "Zur Durchführung des Relais-Test müssen folgende Bedingungen erfüllt sein:";
        private String strTXTCondition1 = "Motorstillstand";
        private String strTXTCondition2 = "Fahrzeugstillstand";
        private String strTXTCondition3 = "Feststellbremse muss eingelegt sein!";
        private String strTXTCondition4 = "Neutralstellung des Getriebes (N-Taste getastet!)";
        private String strTXTConditionsConfirm = "Bestätigen Sie mit der OK-Taste sobald die Bedingungen vorliegen.";
        /// <summary>
        /// These three error texts are only defaults. GetMessageTexts replaces them from the
        /// resource file on every load.
        /// </summary>
        private String strTXTConditionError1 = "Die D-Taste ist nicht gedrückt!";
        private String strTXTConditionError2 = "Die Drehzahlerfassung ist gestört!";
        private String strTXTConditionError3 = "Die Relais-Ausgänge konnten nicht ausgeschaltet werden!";

        /// <summary>
        /// Carries the results of one poll cycle from the worker to the control: both measurement
        /// windows and the answer to the deactivation request.
        /// </summary>
        public class MeasurementWindow_EventArgs : EventArgs
        {
            #region Declaration

            private MeasurementWindow24h objCalculated_24h;
            private MeasurementWindow22h objCalculated_22h;
            private String strDeactivateActorsResult;


            #endregion

            #region Property

            public MeasurementWindow24h MeasurementData_24h
            {
                get { return objCalculated_24h; }
                set
                {
                    objCalculated_24h = value;
                }
            }

            public MeasurementWindow22h MeasurementData_22h
            {
                get { return objCalculated_22h; }
                set
                {
                    objCalculated_22h = value;
                }
            }

            public String DeactivateActorsResult
            {
                get { return strDeactivateActorsResult; }
                set
                {
                    strDeactivateActorsResult = value;
                }
            }

            /// <summary>
            /// Starts with empty windows and an empty result, so a freshly built instance holds no
            /// null members.
            /// </summary>
            public MeasurementWindow_EventArgs()
            {
                objCalculated_24h = new MeasurementWindow24h();
                objCalculated_22h = new MeasurementWindow22h();
                this.DeactivateActorsResult = String.Empty;
            }

            #endregion
        }
        #endregion




        #region Construction & Initializing

        #region constructor


        public VDTRelaisTestE200ConditionsControl()
        {
            InitializeComponent();
        }

        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// The button stays off until a report passes all three checks. Loaded can fire again after
        /// the control is re-added, and the matching removal in Unloaded keeps a single
        /// subscription.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ConditionsConfirmed.IsEnabled = false;

            GetMessageTexts();

            // If a machine already exists, it is reused, so a reloaded control attaches to the
            // worker loop that is already running.
            if (internalStateMachine == null)
            {
                internalStateMachine = new MonitorStateMachine();
            }

            internalStateMachine.event_ReadMeasurementWindow_EventHandler+=new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
        }

        private void GetMessageTexts()
        {
            var strTXT = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            strTXTConditionError1 = strTXT.GetString("Relay_WrongCond1");
            strTXTConditionError2 = strTXT.GetString("Relay_WrongCond2");
            strTXTConditionError3 = strTXT.GetString("Relay_WrongCond3");
        }

        /// <summary>
        /// This only detaches the handler. The worker keeps polling until StopInternalStateMachine
        /// is called.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (internalStateMachine != null)
            {
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Runs on the UI thread through ProgressChanged, so it may touch controls directly. It
        /// checks the D signal, then the N1 sensor state, then the deactivation answer, and shows
        /// only the first failure. For example, D on, sensor Ok and result "" shows the third error
        /// in a 50-unit row with the button off. Full success collapses the error row to height 0.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_EventArgs e)
        {
            try
            {
                if (e.MeasurementData_24h.GearRangeSelector.D == SignalStates.On)
                {
                    if (e.MeasurementData_22h.SpeedSensorN1.State == MeasurementValueState.Ok)
                    {
                        if (e.DeactivateActorsResult == "OK")
                        {
                            this.ConditionsConfirmed.IsEnabled = true;
                            TXTError.Text = "";
                            ErrorRow.Height = new GridLength(0);
                        }
                        else
                        {
                            TXTError.Text = strTXTConditionError3;
                            ErrorRow.Height = new GridLength(50);
                            this.ConditionsConfirmed.IsEnabled = false;
                        }
                    }
                    else
                    {
                        TXTError.Text = strTXTConditionError2;
                        ErrorRow.Height = new GridLength(50);
                        this.ConditionsConfirmed.IsEnabled = false;
                    }
                }
                else
                {
                    TXTError.Text = strTXTConditionError1;
                    ErrorRow.Height = new GridLength(50);
                    this.ConditionsConfirmed.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception here, such as a null window in the arguments, is logged and leaves
                // the button disabled.
                Logger rpt = new Logger();
                rpt.Log(ex);
                this.ConditionsConfirmed.IsEnabled = false;
            }
        }

        #endregion

        #region Properties

        #endregion

        #region Private Attributes

        #endregion

        #region Background Workers

        /// <summary>
        /// Owns the polling loop. The constructor starts it, and StopMachine is the only way to end
        /// it.
        /// </summary>
        internal class MonitorStateMachine
        {
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            private BackgroundWorker EndlessWorker;
            /// <summary>
            /// Only sets a flag. The loop sees it at the top of its next iteration, so stopping can
            /// take up to one full cycle: three polls, their pauses and the frame delay.
            /// </summary>
            public void StopMachine()
            {
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Set from the caller's thread and read by the worker thread. This is what carries the
            /// stop request across threads.
            /// </summary>
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            private bool EndlessRun = true;
            /// <summary>
            /// Pause in milliseconds after each cycle. With the four 10 ms sleeps, one cycle takes
            /// at least 740 ms plus the time of the three polls.
            /// </summary>
            private int MeasurementFrameRate = 700;
            private string MesswertFensterRequest_24h=@"12 24";
            private string MesswertFensterRequest_22h=@"12 22";
            private string DeactivateActorsRequest=@"04 00";

            /// <summary>
            /// Starts polling at once. Because Loaded calls this on the UI thread, ProgressChanged
            /// is raised on that thread too. EndlessWorker is always null in a new instance, so the
            /// setup branch always runs.
            /// </summary>
            public MonitorStateMachine()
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
            /// The "as" cast yields null for any other state object, and that null is passed on to
            /// subscribers.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    VDTRelaisTestE200ConditionsControl.MeasurementWindow_EventArgs mwEA = e.UserState as VDTRelaisTestE200ConditionsControl.MeasurementWindow_EventArgs;
                    this.OnReadDataChanged(mwEA);
                }
                catch (Exception ex)
                {
                    Logger rpt = new Logger();
                    rpt.Log(ex);
                }
            }

            /// <summary>
            /// One Communication object serves every request for the life of the loop.
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                Communication support = null;
                support = new Communication();
                BackgroundWorker worker = sender as BackgroundWorker;

                do
                {
                    // The stop check comes before polling, so no further requests are sent once
                    // the flag is seen.
                    if (this.StopMachineRequested.IsSet)
                    {
                        this.EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            // The three requests run in a fixed order, and each is followed by a
                            // short pause.
                            CommunicationResult resutl_24h = support.DataPoll(null, this.MesswertFensterRequest_24h);
                            System.Threading.Thread.Sleep(10);

                            var window_24h = this.CheckMeasurementResult_24h(resutl_24h);

                            CommunicationResult resutl_22h = support.DataPoll(null, this.MesswertFensterRequest_22h);
                            System.Threading.Thread.Sleep(10);
                            var window_22h = this.CheckMeasurementResult_22h(resutl_22h);

                            CommunicationResult result_DeactivateActors = support.DataPoll(null, this.DeactivateActorsRequest);
                            System.Threading.Thread.Sleep(10);
                            String strDeactivateActorsResult = this.CheckDeactivateActors(result_DeactivateActors);

                            VDTRelaisTestE200ConditionsControl.MeasurementWindow_EventArgs mwEA = new VDTRelaisTestE200ConditionsControl.MeasurementWindow_EventArgs();



                            mwEA.MeasurementData_22h = window_22h;
                            mwEA.MeasurementData_24h = window_24h;
                            mwEA.DeactivateActorsResult = strDeactivateActorsResult;

                            System.Threading.Thread.Sleep(10);

                            // The percentage is a fixed 10. Only the state object matters to the
                            // handler.
                            worker.ReportProgress(10, mwEA);
                        }
                        catch (Exception ex)
                        {
                            // A failing cycle is logged and sends no report, so the screen keeps
                            // the state from the last good cycle.
                            Logger rpt = new Logger();
                            rpt.Log(ex);
                        }
                        // This delay runs whether or not the cycle failed.
                        System.Threading.Thread.Sleep(this.MeasurementFrameRate);
                    }
                } while (this.EndlessRun);
            }

            /// <summary>
            /// Returns a window holding the trimmed raw answer only when ResultState is not
            /// negative and the answer starts with "F4". Otherwise it returns an empty window. A
            /// null answer, or one shorter than two characters, throws inside the try and also ends
            /// in an empty window.
            /// </summary>
            private MeasurementWindow24h CheckMeasurementResult_24h(CommunicationResult result)
            {
                try
                {
                    var Measurement = new MeasurementWindow24h();
                    if (result.ResultState >= 0)
                    {
                        // Trim writes back into the result object, so the caller's
                        // CommunicationResult is changed as well.
                        result.Result = result.Result.Trim();
                        if (result.Result.Substring(0, 2) == "F4")
                        {
                            Measurement.MeasurementWindow = result.Result;
                            return Measurement;
                        }
                        else
                        {
                            Measurement = new MeasurementWindow24h();
                            return Measurement;
                        }
                    }
                    else
                    {
                        Measurement = new MeasurementWindow24h();
                        return Measurement;
                    }
                }
                catch (Exception ex)
                {
                    Logger rpt = new Logger();
                    rpt.Log(ex);
                    return new MeasurementWindow24h();
                }
            }

            /// <summary>
            /// Same rules as CheckMeasurementResult_24h, but it builds a MeasurementWindow22h.
            /// </summary>
            private MeasurementWindow22h CheckMeasurementResult_22h(CommunicationResult result)
            {
                try
                {
                    var Measurement = new MeasurementWindow22h();
                    if (result.ResultState >= 0)
                    {
                        result.Result = result.Result.Trim();
                        if (result.Result.Substring(0, 2) == "F4")
                        {
                            Measurement.MeasurementWindow = result.Result;
                            return Measurement;
                        }
                        else
                        {
                            Measurement = new MeasurementWindow22h();
                            return Measurement;
                        }
                    }
                    else
                    {
                        Measurement = new MeasurementWindow22h();
                        return Measurement;
                    }
                }
                catch (Exception ex)
                {
                    Logger rpt = new Logger();
                    rpt.Log(ex);
                    return new MeasurementWindow22h();
                }
            }

            /// <summary>
            /// Returns "OK" only when ResultState is not negative or is exactly -100, and the
            /// trimmed answer splits on single spaces into exactly six parts with "13" as the last.
            /// For example, "a b c d e 13" gives "OK", while five parts, or a double space that
            /// adds an empty part, gives an empty string.
            /// </summary>
            private string CheckDeactivateActors(CommunicationResult result)
            {
                try
                {
                    if (result.ResultState >= 0 || result.ResultState == -100)
                    {
                        if (result.Result != null)
                        {
                            var resultparts = result.Result.Trim().Split(' ');
                            if (resultparts.Length == 6)
                            {
                                if (resultparts[5] == "13")
                                {
                                    return "OK";
                                }
                                else
                                {
                                    return string.Empty;
                                }
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    Logger rpt = new Logger();
                    rpt.Log(ex);
                    return string.Empty;
                }
            }


            /// <summary>
            /// A missing subscriber is skipped. Exceptions thrown by handlers are logged here and
            /// do not reach the worker's progress callback.
            /// </summary>
            protected virtual void OnReadDataChanged(VDTRelaisTestE200ConditionsControl.MeasurementWindow_EventArgs Args)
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
                    Logger rpt = new Logger();
                    rpt.Log(ex);
                }
            }
        }

        #endregion
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_EventArgs e);

        /// <summary>
        /// A cycle that has already passed its stop check still finishes and may report once more
        /// to any handler still attached. Clearing the static field makes the next Loaded create a
        /// fresh machine.
        /// </summary>
        public void StopInternalStateMachine()
        {
            if (internalStateMachine != null)
            {
                internalStateMachine.StopMachine();
                internalStateMachine = null;
            }
        }
    }
}
