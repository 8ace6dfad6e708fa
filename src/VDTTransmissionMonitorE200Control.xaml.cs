/*
 * Shows live transmission measurement values by polling a diagnostic connection in the background
 * and copying each valid reply into a bindable measurement object. One MonitorStateMachine sits in
 * a static field and is shared by every instance of the control. Each instance subscribes its
 * handler when constructed and on Loaded, and unsubscribes on Unloaded. The last instance to
 * unsubscribe stops the machine and clears the field, and a later constructor or Loaded builds a
 * new one. The machine's worker polls with a fixed request, screens the reply, and passes it back
 * through ReportProgress, whose callback raises the event.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using VDF_CommunicationLayer = VDT.ApplicationFramework.CommunicationLayer;
using VDTLib = ZenririxDiagnosticThemes;
using MesswertfensterISO = VDT.DiagnosticLayer.Measurement.ISO9141;
using System.Diagnostics.CodeAnalysis;
using VDT.ApplicationFramework.CommunicationLayer;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTTransmissionMonitorE200Control.xaml
    /// </summary>
    public partial class VDTTransmissionMonitorE200Control : UserControl
    {

        #region Dependency-Property

        /// <summary>
        /// The registered default is null, but the constructor assigns a new instance, so bindings
        /// see a real object from the start.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowProperty =
        DependencyProperty.Register("MeasurementWindow", typeof(MesswertfensterISO.MeasurementWindow27h), typeof(VDTTransmissionMonitorE200Control), new UIPropertyMetadata(null));

        #endregion //Dependency-Property

        private VDT.BasicApplicationLayer.IO.Logging.Logger objLogger;
        /// <summary>
        /// Because this field is static, all controls share one poll loop and one event. Null means
        /// no machine is running.
        /// </summary>
        static MonitorStateMachine internalStateMachine = null;

        public MesswertfensterISO.MeasurementWindow27h MeasurementWindow
        {
            get { return (MesswertfensterISO.MeasurementWindow27h)GetValue(MeasurementWindowProperty); }
            set { SetValue(MeasurementWindowProperty, value); }
        }

        public VDTTransmissionMonitorE200Control()
        {
            InitializeComponent();
            objLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
            this.Loaded += new RoutedEventHandler(VDTTransmissionMonitorE200Control_Loaded);
            try
            {
                // Each control gets its own measurement object, so the values it displays are
                // copied into it even though the poller is shared.
                MeasurementWindow = new MesswertfensterISO.MeasurementWindow27h();

                if (internalStateMachine == null)
                    internalStateMachine = new MonitorStateMachine();

                // The handler is attached to the shared machine; Unloaded removes it again and
                // Loaded attaches it once more.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void VDTTransmissionMonitorE200Control_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This recreates the machine if an earlier Unloaded stopped it and cleared the
                // field.
                if (internalStateMachine == null)
                    internalStateMachine = new MonitorStateMachine();
                // Removing before adding leaves exactly one subscription for this control, whether
                // the constructor already added one or Loaded fires again after the control
                // re-enters the tree. Removing a delegate that is not in the list does nothing.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (internalStateMachine != null)
            {
                // If other controls are still subscribed, the shared machine keeps running for
                // them. Only when the invocation list is empty does execution fall through to stop
                // it.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                if (internalStateMachine.HasListeners)
                    return;
            }
            this.StopInternalStateMachine();
        }

        /// <summary>
        /// StopMachine only signals the loop, which ends at its next check. Clearing the field at
        /// once means the next constructor or Loaded starts a fresh machine, while the old worker
        /// may still finish its current cycle.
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
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// This runs once per poll cycle. Frames with DataIsValid false are skipped, so the display
        /// keeps the last valid values instead of blanking. Values are copied field by field into
        /// the existing object rather than replacing it, so bindings to MeasurementWindow keep the
        /// same instance.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_27h_EventArgs e)
        {
            try
            {
                if (e.MeasurementData.DataIsValid == true)
                {
                    this.MeasurementWindow.Lastgeber = e.MeasurementData.Lastgeber;
                    this.MeasurementWindow.Bremsgeber = e.MeasurementData.Bremsgeber;
                    this.MeasurementWindow.ABS = e.MeasurementData.ABS;
                    this.MeasurementWindow.Abtriebsdrehzahl = e.MeasurementData.Abtriebsdrehzahl;
                    this.MeasurementWindow.AbtriebsdrehzahlBeschleunigung = e.MeasurementData.AbtriebsdrehzahlBeschleunigung;
                    this.MeasurementWindow.ADWandlerSpannungIntegrierer1 = e.MeasurementData.ADWandlerSpannungIntegrierer1;
                    this.MeasurementWindow.ADWandlerSpannungIntegrierer2 = e.MeasurementData.ADWandlerSpannungIntegrierer2;
                    this.MeasurementWindow.DruckwertIntegrierer1 = e.MeasurementData.DruckwertIntegrierer1;
                    this.MeasurementWindow.DruckwertIntegrierer2 = e.MeasurementData.DruckwertIntegrierer2;
                    this.MeasurementWindow.Ganganzeige = e.MeasurementData.Ganganzeige;
                    this.MeasurementWindow.GanganzeigeFormated = e.MeasurementData.GanganzeigeFormated;
                    this.MeasurementWindow.Motordrehzahl = e.MeasurementData.Motordrehzahl;
                    this.MeasurementWindow.MotordrehzahlBeschleunigung = e.MeasurementData.MotordrehzahlBeschleunigung;
                    this.MeasurementWindow.TurbinendrehzahlBeschleunigung = e.MeasurementData.TurbinendrehzahlBeschleunigung;
                    this.MeasurementWindow.Turbinendrehzahl = e.MeasurementData.Turbinendrehzahl;
                    this.MeasurementWindow.DK = e.MeasurementData.DK;
                    this.MeasurementWindow.EK = e.MeasurementData.EK;
                    this.MeasurementWindow.PB = e.MeasurementData.PB;
                    this.MeasurementWindow.RBG = e.MeasurementData.RBG;
                    this.MeasurementWindow.RBK = e.MeasurementData.RBK;
                    this.MeasurementWindow.SK = e.MeasurementData.SK;
                    this.MeasurementWindow.TB = e.MeasurementData.TB;
                    this.MeasurementWindow.WP = e.MeasurementData.WP;
                    this.MeasurementWindow.WR = e.MeasurementData.WR;
                    this.MeasurementWindow.DataIsValid = e.MeasurementData.DataIsValid;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// The machine owns a BackgroundWorker that loops until StopMachine sets the reset event.
        /// Each cycle polls once, wraps the screened reply in event args, and reports it as
        /// progress.
        /// </summary>
        internal class MonitorStateMachine
        {
            private BackgroundWorker EndlessWorker;
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            private bool EndlessRun = true;
            /// <summary>
            /// This is the sleep in milliseconds between polls. Together with the two 10 ms sleeps,
            /// a cycle lasts about 720 ms plus the time DataPoll takes.
            /// </summary>
            private int MeasurementFrameRate = 700;
            /// <summary>
            /// The same request string is sent unchanged on every DataPoll call.
            /// </summary>
            private string MesswertFensterRequest = "12 27";

            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;

            /// <summary>
            /// Unloaded reads this to decide whether another control still needs the shared
            /// machine.
            /// </summary>
            internal bool HasListeners
            {
                get { return event_ReadMeasurementWindow_EventHandler != null; }
            }

            /// <summary>
            /// Polling starts as soon as the machine is built. EndlessWorker is always null at this
            /// point, so the setup runs every time. Because RunWorkerAsync is called from the UI
            /// thread here, the BackgroundWorker raises ProgressChanged back on that thread.
            /// </summary>
            public MonitorStateMachine()
            {
                if (EndlessWorker == null)
                {
                    this.EndlessRun = true;
                    EndlessWorker = new BackgroundWorker();
                    EndlessWorker.WorkerSupportsCancellation = true;
                    EndlessWorker.WorkerReportsProgress = true;
                    EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                    EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                }
                EndlessWorker.RunWorkerAsync();
            }

            /// <summary>
            /// One Communication object is created per run and reused for every poll. The stop flag
            /// is checked only at the top of each iteration, so a stop takes effect after the
            /// current cycle and its sleep. An exception in a cycle is logged, and the loop
            /// continues.
            /// </summary>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                Communication com = null;
                com = new Communication();
                BackgroundWorker bgWorker = sender as BackgroundWorker;

                do
                {
                    if (StopMachineRequested.IsSet == true)
                    {
                        this.EndlessRun = false;
                        break;
                    }
                    try
                    {
                    CommunicationResult comResult = com.DataPoll(null, this.MesswertFensterRequest);
                    Thread.Sleep(10);

                    MeasurementWindow_27h_EventArgs args = CheckMeasurementResult(comResult);

                    Thread.Sleep(10);
                    // The progress value 10 is fixed and ignored by the ProgressChanged handler;
                    // the event args travel in UserState.
                    bgWorker.ReportProgress(10, args);
                    }
                    catch (Exception ex)
                    {
                        VDT.BasicApplicationLayer.IO.Logging.Logger l = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                        l.Log(ex);
                    }

                    Thread.Sleep(this.MeasurementFrameRate);

                } while (this.EndlessRun == true);
            }

            /// <summary>
            /// If ResultState is 0 or more and the trimmed reply starts with "F4", the reply string
            /// is stored in MeasurementData.MeasurementData. A negative state or any other prefix
            /// yields a fresh MeasurementWindow27h instead. A reply shorter than two characters
            /// makes Substring throw; that exception is logged and default args are returned. Trim
            /// writes its result back into the caller's result object.
            /// </summary>
            private MeasurementWindow_27h_EventArgs CheckMeasurementResult(VDT.ApplicationFramework.CommunicationLayer.CommunicationResult result)
            {
                try
                {
                    MeasurementWindow_27h_EventArgs CheckMeasurementResult = new MeasurementWindow_27h_EventArgs();
                    if (result.ResultState >= 0)
                    {                        
                        result.Result = result.Result.Trim();
                        if (result.Result.Substring(0, 2) == "F4")
                        {
                            CheckMeasurementResult.MeasurementData.MeasurementData = result.Result;
                            return CheckMeasurementResult;
                        }
                    }
                    CheckMeasurementResult.MeasurementData = new MesswertfensterISO.MeasurementWindow27h();
                    return CheckMeasurementResult;
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger l = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    l.Log(ex);
                    return new MeasurementWindow_27h_EventArgs();
                }
            }

            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // The cast uses "as", so any UserState of another type arrives here as null.
                    MeasurementWindow_27h_EventArgs args = e.UserState as MeasurementWindow_27h_EventArgs;
                    OnReadDataChanged(args);
                }
                catch (Exception ex)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger l = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    l.Log(ex);
                }
            }

            /// <summary>
            /// When no control is subscribed, the cycle's data is simply dropped. Because the
            /// method is virtual, a derived machine could change how the event is raised.
            /// </summary>
            protected virtual void OnReadDataChanged(MeasurementWindow_27h_EventArgs Args)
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
                    VDT.BasicApplicationLayer.IO.Logging.Logger l = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    l.Log(ex);
                }
            }

            /// <summary>
            /// This only sets the reset event and does not wait for the worker. Calling it again is
            /// harmless, because the event simply stays set.
            /// </summary>
            public void StopMachine()
            {
                this.StopMachineRequested.Set();
            }
        }

        /// <summary>
        /// The constructor always creates a MeasurementData object, so that property is non-null
        /// unless a caller overwrites it.
        /// </summary>
        public class MeasurementWindow_27h_EventArgs : EventArgs
        {
            VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow27h objCalculated;
            public VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow27h MeasurementData
            {
                get { return objCalculated; }
                set { objCalculated = value; }
            }

            public MeasurementWindow_27h_EventArgs()
            {
                objCalculated = new VDT.DiagnosticLayer.Measurement.ISO9141.MeasurementWindow27h();
            }
        }

        /// <summary>
        /// This is the signature shared by the machine's event and the control's handler.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_27h_EventArgs e);
    }
}
