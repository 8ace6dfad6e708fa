/*
 * Shows an ECU's measurement window (supply voltage, speed sensors, temperatures and
 * temperature-state messages), which a background poller refreshes. A nested MonitorStateMachine
 * starts a BackgroundWorker when it is constructed. The worker repeatedly sends a fixed request
 * through Communication.DataPoll, wraps the reply in event args and reports it as progress, and
 * the progress handler raises event_ReadMeasurementWindow_EventHandler. The control copies those
 * values into its MeasurementWindow dependency property and fills a message ticker from the
 * temperature state list. The machine lives in a static field shared by all instances;
 * StopInternalStateMachine signals it and nulls the field, so the next construction or load starts
 * a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.Measurement.ISO9141;
using VDT.Localization.Resources;
using ZenririxDiagnosticThemes;
using CallaRel;

namespace CallaRel.Pages
{
    public partial class VDTSensorTestE200Control : UserControl
    {
        #region Fields
        private Logger objLogger;

        /// <summary>
        /// The object is created once in the constructor, and each poll overwrites its properties
        /// instead of replacing it.
        /// </summary>
        public MeasurementWindow22h MeasurementWindow
        {
            get { return (MeasurementWindow22h)GetValue(MeasurementWindowProperty); }
            set { SetValue(MeasurementWindowProperty, value); }
        }
        // Using a DependencyProperty as the backing store for MeasurementWindow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MeasurementWindowProperty =
            DependencyProperty.Register("MeasurementWindow", typeof(MeasurementWindow22h), typeof(VDTSensorTestE200Control));

        /// <summary>
        /// Static, so every instance of this control shares one poller. A machine created by one
        /// instance keeps running until StopInternalStateMachine is called on any instance.
        /// </summary>
        private static MonitorStateMachine internalStateMachine = null;

        private string TXTSupplyVoltage = "Versorgungsspannung";
        private string TXTTemperatures = "Temperaturen";
        private string TXTSpeeds = "Drehzahlsensoren";
        private string TXTTemperatureState = "Temperatursensor:";
        /// <summary>
        /// Maps the state codes 0 to 9 to localized texts. Codes whose resource text is empty are
        /// left out, so their messages are never shown.
        /// </summary>
        private Dictionary<int, string> TXTTempStates;
        #endregion

        #region Constructor
        public VDTSensorTestE200Control()
        {
            this.InitializeComponent();
            objLogger = new Logger();

            try
            {
                this.MeasurementWindow = new MeasurementWindow22h();

                // An existing machine is reused if there is one; the handler is still added for
                // this instance.
                if (internalStateMachine == null)
                {
                    internalStateMachine = new MonitorStateMachine();
                }
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }

        }
        #endregion

        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The state row starts collapsed until a poll reports messages.
            MessageTickerTemperatureState.Clear();
            GridRowTemperatureState.Height = new GridLength(0);
            GetMessageTexts();

            // create new state machine again, if it was stopped on unload
            if (internalStateMachine == null)
            {
                internalStateMachine = new MonitorStateMachine();
            }
            // Removing and then adding leaves exactly one subscription for this instance. This
            // holds whether the machine is the one subscribed in the constructor or a new one
            // created just above.
            internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.StopInternalStateMachine();
        }

        private void GetMessageTexts()
        {
            System.Resources.ResourceManager objLocal = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            this.TXTSupplyVoltage = objLocal.GetString("SensorT_Voltage");
            this.TXTTemperatures = objLocal.GetString("SensorT_Temp");
            this.TXTSpeeds = objLocal.GetString("SensorT_Speed");
            this.TXTTemperatureState = objLocal.GetString("SSensorT_State");

            this.TXTTempStates = new Dictionary<int, string>();
            // Reads the keys State00 to State09. The "00" format pads to two digits, so i = 3
            // gives State03.
            for (int i = 0; i < 10; i++)
            {
                string input = objLocal.GetString("State" + i.ToString("00"));
                if (input != "")
                {
                    this.TXTTempStates.Add(i, input);
                }
            }
        }

        /// <summary>
        /// Raised through BackgroundWorker.ProgressChanged, which runs on the synchronization
        /// context captured when RunWorkerAsync was called.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_22h_EventArgs e)
        {
            try
            {
                this.MeasurementWindow.SupplyVoltage = e.MeasurementData.SupplyVoltage;
                this.MeasurementWindow.MinSupplyVoltage = e.MeasurementData.MinSupplyVoltage;
                this.MeasurementWindow.SpeedSensorN1 = e.MeasurementData.SpeedSensorN1;
                this.MeasurementWindow.SpeedSensorN2 = e.MeasurementData.SpeedSensorN2;
                this.MeasurementWindow.SpeedSensorN3 = e.MeasurementData.SpeedSensorN3;
                this.MeasurementWindow.Temperature = e.MeasurementData.Temperature;
                this.MeasurementWindow.TemperatureMax = e.MeasurementData.TemperatureMax;
                this.MeasurementWindow.TemperatureMaxInCycle = e.MeasurementData.TemperatureMaxInCycle;
                this.MeasurementWindow.TemperatureState = e.MeasurementData.TemperatureState;

                // The ticker is rebuilt from scratch on each poll so earlier messages do not pile
                // up.
                MessageTickerTemperatureState.Clear();
                int

                AnzahlMeldungen = 0;
                // A heading line is added when the list is not empty, but only codes found in
                // TXTTempStates are counted.
                if (this.MeasurementWindow.TemperatureState.StateList != null
                    && this.MeasurementWindow.TemperatureState.StateList.Count > 0)
                {
                    MessageTickerTemperatureState.NewMessage(this.TXTTemperatureState, StateIcons.Empty);
                    foreach (int item in this.MeasurementWindow.TemperatureState.StateList)
                    {
                        if (this.TXTTempStates.ContainsKey(item))
                        {
                            MessageTickerTemperatureState.NewMessage(this.TXTTempStates[item], StateIcons.Warning);
                            AnzahlMeldungen++;
                        }
                    }
                }

                // The row allows 40 pixels per counted message plus one line for the heading, so 2
                // known codes give (2 + 1) * 40 = 120. If no code is known, the lone heading is
                // cleared and the row collapses.
                if (AnzahlMeldungen > 0)
                {
                    GridRowTemperatureState.Height = new GridLength((AnzahlMeldungen + 1) * 40);
                }
                else
                {
                    MessageTickerTemperatureState.Clear();
                    GridRowTemperatureState.Height = new GridLength(0);
                }
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }
        #endregion

        #region Internal Statemachine
        /// <summary>
        /// Signals the machine and drops the static reference. The worker leaves its loop at its
        /// next check, so a poll already in progress may still report once more.
        /// </summary>
        public void StopInternalStateMachine()
        {
            try
            {
                if (internalStateMachine != null)
                {
                    internalStateMachine.StopMachine();
                    // Nulled so the next control construction or load creates and starts a fresh
                    // machine.
                    internalStateMachine = null;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        #endregion

        #region Events
        public delegate void ReadMeasurementWindow(Object sender, MeasurementWindow_22h_EventArgs e);

        /// <summary>
        /// Carries one poll result. The default constructor supplies an empty MeasurementWindow22h,
        /// so the args returned by CheckMeasurementResult always hold a MeasurementData object.
        /// </summary>
        public class MeasurementWindow_22h_EventArgs : EventArgs
        {
            private MeasurementWindow22h objCalculated;
            public MeasurementWindow22h MeasurementData
            {
                get { return objCalculated; }
                set { objCalculated = value; }
            }

            public MeasurementWindow_22h_EventArgs()
            {
                objCalculated = new MeasurementWindow22h();
            }
        }
        #endregion

        #region Internal Statemachine
        /// <summary>
        /// Polls in a loop on a BackgroundWorker. Constructing the machine starts polling at once,
        /// and StopMachine only sets a flag that the loop checks once per cycle.
        /// </summary>
        internal class MonitorStateMachine
        {
            private BackgroundWorker EndlessWorker;

            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            public void StopMachine()
            {
                this.StopMachineRequested.Set();
            }

            /// <summary>
            /// Stays set once StopMachine sets it, so a stop request made between checks is still
            /// seen at the next one.
            /// </summary>
            private System.Threading.ManualResetEventSlim StopMachineRequested = new System.Threading.ManualResetEventSlim(false);
            private bool EndlessRun = true;
            /// <summary>
            /// Milliseconds slept after each poll, on top of the two 10 ms pauses, so one cycle
            /// takes at least about 720 ms plus the DataPoll time.
            /// </summary>
            private int MeasurementFrameRate = 700;
            /// <summary>
            /// Sent unchanged to DataPoll on every cycle.
            /// </summary>
            private string MesswertFensterRequest = "12 22";

            #region Konstruktor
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
                // Polling begins as soon as the machine is constructed.
                EndlessWorker.RunWorkerAsync();
            }
            #endregion

            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // `as` yields null for any other UserState; DoWork reports only the args built
                    // by CheckMeasurementResult.
                    MeasurementWindow_22h_EventArgs objLocalEvent = e.UserState as MeasurementWindow_22h_EventArgs;
                    this.OnReadDataChanged(objLocalEvent);
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }

            /// <summary>
            /// Each cycle checks the stop flag, polls, parses, reports and sleeps. An exception
            /// inside a cycle is logged and the loop carries on after the usual sleep; only
            /// StopMachineRequested ends it.
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                Communication objLocCom = null;
                objLocCom = new Communication();
                BackgroundWorker sendingWorker = sender as BackgroundWorker;
                do
                {
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            CommunicationResult objLocRes = objLocCom.DataPoll(null, this.MesswertFensterRequest);
                            System.Threading.Thread.Sleep(10);
                            MeasurementWindow_22h_EventArgs objLocArgs = this.CheckMeasurementResult(objLocRes);
                            System.Threading.Thread.Sleep(10);
                            // Hands the result to the handler through ProgressChanged; the handler
                            // never reads the percentage value 10.
                            sendingWorker.ReportProgress(10, objLocArgs);
                        }
                        catch (Exception ex)
                        {
                            new Logger().Log(ex);
                        }
                        System.Threading.Thread.Sleep(this.MeasurementFrameRate);
                    }

                } while (this.EndlessRun);
            }

            #region Private Methods
            /// <summary>
            /// A reply is accepted only when ResultState is not negative and the trimmed text
            /// starts with "F4"; its raw text then goes to MeasurementData.MeasurementWindow. Any
            /// other reply gives an empty MeasurementWindow22h, so the view shows default values
            /// instead of the last good reading. A reply shorter than two characters throws in
            /// Substring, which is caught and also yields empty args.
            /// </summary>
            private MeasurementWindow_22h_EventArgs CheckMeasurementResult(CommunicationResult result)
            {
                try
                {
                    MeasurementWindow_22h_EventArgs objReturn = new MeasurementWindow_22h_EventArgs();
                    if (result.ResultState >= 0)
                    {

                        result.Result = result.Result.Trim();
                        if (result.Result.Substring(0, 2) == "F4")
                        {
                            objReturn.MeasurementData.MeasurementWindow = result.Result;
                            return objReturn;
                        }
                        else
                        {
                            objReturn.MeasurementData = new MeasurementWindow22h();
                            return objReturn;
                        }
                    }
                    else
                    {
                        objReturn.MeasurementData = new MeasurementWindow22h();
                        return objReturn;
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                    return new MeasurementWindow_22h_EventArgs();
                }
            }

            protected virtual void OnReadDataChanged(MeasurementWindow_22h_EventArgs Args)
            {
                try
                {
                    if (event_ReadMeasurementWindow_EventHandler != null)
                    {
                        // Runs on the thread that executes ProgressChanged. An exception thrown by
                        // a subscriber is logged here and does not propagate further.
                        event_ReadMeasurementWindow_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }
            #endregion
        }
        #endregion
    }
}
