/*
 * Runs the actuator test condition screen for a transmission control unit and defines the small
 * types it uses. A background polling loop in MonitorStateMachine sends three fixed requests each
 * round, turns the replies into two measurement windows and a deactivation result, and reports
 * them through BackgroundWorker progress. The control subscribes to that report and enables the
 * confirm button only when all three checks pass. The state machine is held in a static field, so
 * every instance of the control shares one polling loop until StopInternalStateMachine is called.
 * SolenoidCoil is a dependency-property holder whose setters recompute clickability and icon
 * visibility.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.OleDb;
using System.Resources;

//Datenzugriff
using VDT.BasicApplicationLayer.IO.Logging;
//Kommunikation
using VDT.ApplicationFramework.CommunicationLayer;
//Report
using VDT.DiagnosticLayer.Measurement;
using VDT.DiagnosticLayer.Measurement.ISO9141;


using ZenririxDiagnosticThemes;
using ZenririxDiagnosticThemes.Measurement;
using static ZenririxDiagnosticThemes.Measurement.SolenoidValve;

namespace CallaRel.Pages
    {
    /// <summary>
    /// Ein einzelner Stellantrieb
    /// </summary>
    public class SolenoidCoil : System.Windows.UIElement
        {
        #region Constructor
        /// <summary>
        /// Sets IconState through its CLR setter, not SetValue, so the icon logic runs: IconNA
        /// becomes Visible even though its registered default is Collapsed.
        /// </summary>
        public SolenoidCoil()
            {
            this.State = SolenoidState.Idle;
            this.IconState = SolenoidStateIcons.NotAvailable;
            }


        /// <summary>
        /// Recomputes ClickEnable from the availability and test flags. Every setter that feeds
        /// this decision calls it. Values set through XAML, bindings or styles go straight to the
        /// dependency property and skip the CLR setters, so no recalculation happens for them.
        /// </summary>
        private void CheckIsClickEnable()
            {
            // An unavailable coil is never clickable, whatever the other flags say.
            if (this.IsAvailable)
                {
                // While an automatic test runs, every available coil is locked.
                if (this.AutoTestInProgress == true)
                    {
                    this.ClickEnable = false;
                    }
                else
                    {
                    // During a single test, only the coil whose SolenoidIdent equals
                    // SingleTestIdent stays clickable, so the user can reach the running test and
                    // no other coil. Example: SingleTestIdent = DK locks SK but keeps DK enabled.
                    if (this.SingleTestInProgress == true)
                        {
                        if (this.SingleTestIdent == this.SolenoidIdent)
                            {
                            this.ClickEnable = true;
                            }
                        else
                            {
                            this.ClickEnable = false;
                            }
                        }
                    else
                        {
                        // When no test runs, a coil that can be controlled is clickable whether or
                        // not it is selected.
                        if (this.CanBeControlled == true)
                            {
                            if (this.ControllIsSelected == true)
                                {
                                this.ClickEnable = true;
                                }
                            else
                                {
                                this.ClickEnable = true;
                                }
                            }
                        else
                            {
                            // A coil that cannot be controlled is clickable only while not
                            // selected. Example: available, no tests, CanBeControlled false and
                            // ControllIsSelected true gives ClickEnable false.
                            if (this.ControllIsSelected == true)
                                {
                                this.ClickEnable = false;
                                }
                            else
                                {
                                this.ClickEnable = true;
                                }
                            }
                        }
                    }
                }
            else
                {
                this.ClickEnable = false;
                }
            }
        #endregion

        /// <summary>
        /// Die Bezeichnung des Stellantriebs
        /// </summary
        public SolenoidCoils SolenoidIdent
            {
            get { return (SolenoidCoils)GetValue(SolenoidIdentProperty); }
            // Stores the identifier, derives the display Name from it, then recomputes
            // ClickEnable, because the single-test comparison depends on this identifier.
            set
                {
                SetValue(SolenoidIdentProperty, value);

                if (value == SolenoidCoils.SK)
                    {
                    this.Name = "SK";
                    }
                else
                    {
                    if (value == SolenoidCoils.DK)
                        {
                        this.Name = "DK";
                        }
                    else
                        {
                        if (value == SolenoidCoils.EK)
                            {
                            this.Name = "EK";
                            }
                        else
                            {
                            if (value == SolenoidCoils.PB)
                                {
                                this.Name = "PB";
                                }
                            else
                                {
                                if (value == SolenoidCoils.WP)
                                    {
                                    this.Name = "WP";
                                    }
                                else
                                    {
                                    if (value == SolenoidCoils.WR)
                                        {
                                        this.Name = "WR";
                                        }
                                    else
                                        {
                                        if (value == SolenoidCoils.EO)
                                            {
                                            this.Name = "EO";
                                            }
                                        else
                                            {
                                            if (value == SolenoidCoils.TB)
                                                {
                                                this.Name = "TB";
                                                }
                                            else
                                                {
                                                if (value == SolenoidCoils.RBG)
                                                    {
                                                    this.Name = "RBG";
                                                    }
                                                else
                                                    {
                                                    if (value == SolenoidCoils.RBK)
                                                        {
                                                        this.Name = "RBK";
                                                        }
                                                    else
                                                        {
                                                        if (value == SolenoidCoils.SKM)
                                                            {
                                                            this.Name = "SKM";
                                                            }
                                                        else
                                                            {
                                                            if (value == SolenoidCoils.EKM)
                                                                {
                                                                this.Name = "EKM";
                                                                }
                                                            else
                                                                {
                                                                if (value == SolenoidCoils.DKM)
                                                                    {
                                                                    this.Name = "DKM";
                                                                    }
                                                                else
                                                                    {
                                                                    if (value == SolenoidCoils.PBM)
                                                                        {
                                                                        this.Name = "PBM";
                                                                        }
                                                                    else
                                                                        {
                                                                        if (value == SolenoidCoils.RBKM)
                                                                            {
                                                                            this.Name = "RBKM";
                                                                            }
                                                                        else
                                                                            {
                                                                            if (value == SolenoidCoils.TBM)
                                                                                {
                                                                                this.Name = "TBM";
                                                                                }
                                                                            else
                                                                                {
                                                                                // Any identifier not listed above, including the
                                                                                // registered default unknown, gets the same "n.a."
                                                                                // text as the Name default.
                                                                                this.Name = "n.a.";
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                // Runs after the value is stored, so the comparison with SingleTestIdent sees the
                // new identifier.
                CheckIsClickEnable();
                }
            }
        /// <summary>
        /// Der Steuerungszustand des Stellantriebs
        /// </summary
        public SolenoidState State
            {
            get { return (SolenoidState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
            }
        /// <summary>
        /// Ist der Stellantrieb verfügbar?
        /// </summary>
        public bool IsAvailable
            {
            get { return (bool)GetValue(IsAvailableProperty); }
            set
                {
                // The value is stored first so that CheckIsClickEnable reads the new availability.
                SetValue(IsAvailableProperty, value);
                CheckIsClickEnable();
                }
            }
        /// <summary>
        /// Ist der Stellantrieb anklickbar? Kann ich damit interagieren
        /// </summary>
        public bool ClickEnable
            {
            get { return (bool)GetValue(ClickEnableProperty); }
            set { SetValue(ClickEnableProperty, value); }
            }

        /// <summary>
        /// Kann dieser Stellantrieb überhaupt gesteuert, mit einem Test überprüft werden?
        /// </summary>
        public bool CanBeControlled
            {
            get { return (bool)GetValue(CanBeControlledProperty); }
            set
                {
                SetValue(CanBeControlledProperty, value);
                CheckIsClickEnable();
                }
            }

        /// <summary>
        /// Wurde dieser Stellantrieb ausgewählt, wird er gerade in gesteuert oder überprüft?
        /// </summary>
        public bool ControllIsSelected
            {
            get { return (bool)GetValue(ControllIsSelectedProperty); }
            set
                {
                SetValue(ControllIsSelectedProperty, value);
                CheckIsClickEnable();
                }
            }

        /// <summary>
        /// Wird gerade ein einzelner Test durchgeführt?
        /// </summary>
        public bool SingleTestInProgress
            {
            get { return (bool)GetValue(SingleTestInProgressProperty); }
            set
                {
                SetValue(SingleTestInProgressProperty, value);
                CheckIsClickEnable();
                }
            }

        /// <summary>
        /// Bei welchem Stellelement wurde der einzelne Test gestartet?
        /// </summary>
        public SolenoidCoils SingleTestIdent
            {
            get { return (SolenoidCoils)GetValue(SingleTestIdentProperty); }
            set
                {
                SetValue(SingleTestIdentProperty, value);
                CheckIsClickEnable();
                }
            }

        /// <summary>
        /// Wird ein automatischer Test, mehrere Elemente gleichzeitig gesteuert und überprüft?
        /// </summary>
        public bool AutoTestInProgress
            {
            get { return (bool)GetValue(AutoTestInProgressProperty); }
            set
                {
                SetValue(AutoTestInProgressProperty, value);
                CheckIsClickEnable();
                }
            }

        /// <summary>
        /// Icon-Steuerung
        /// </summary>
        public SolenoidStateIcons IconState
            {
            get { return (SolenoidStateIcons)this.GetValue(SolenoidCoil.IconStateProperty); }
            // Translates the icon state into four Visibility properties, with exactly one visible
            // for a matching value.
            set
                {
                this.SetValue(SolenoidCoil.IconStateProperty, value);

                // All four are collapsed first so that the icon left over from the previous state
                // disappears. A value that matches none of the four checks below leaves every icon
                // collapsed.
                this.IconError = System.Windows.Visibility.Collapsed;
                this.IconIdle = System.Windows.Visibility.Collapsed;
                this.IconOK = System.Windows.Visibility.Collapsed;
                this.IconNA = System.Windows.Visibility.Collapsed;

                if (value == SolenoidStateIcons.Error)
                    {
                    this.IconError = System.Windows.Visibility.Visible;
                    }
                if (value == SolenoidStateIcons.Idle)
                    {
                    this.IconIdle = System.Windows.Visibility.Visible;
                    }
                if (value == SolenoidStateIcons.OK)
                    {
                    this.IconOK = System.Windows.Visibility.Visible;
                    }
                if (value == SolenoidStateIcons.NotAvailable)
                    {
                    this.IconNA = System.Windows.Visibility.Visible;
                    }
                }
            }

        /// <summary>
        /// IconNA, IconOK, IconError and IconIdle are only written by the IconState setter here;
        /// they exist for binding the icon visibility.
        /// </summary>
        public System.Windows.Visibility IconNA
            {
            get { return (System.Windows.Visibility)this.GetValue(SolenoidCoil.IconNAProperty); }
            set { this.SetValue(SolenoidCoil.IconNAProperty, value); }
            }

        public System.Windows.Visibility IconOK
            {
            get { return (System.Windows.Visibility)this.GetValue(SolenoidCoil.IconOKProperty); }
            set { this.SetValue(SolenoidCoil.IconOKProperty, value); }
            }

        public System.Windows.Visibility IconError
            {
            get { return (System.Windows.Visibility)this.GetValue(SolenoidCoil.IconErrorProperty); }
            set { this.SetValue(SolenoidCoil.IconErrorProperty, value); }
            }

        public System.Windows.Visibility IconIdle
            {
            get { return (System.Windows.Visibility)this.GetValue(SolenoidCoil.IconIdleProperty); }
            set { this.SetValue(SolenoidCoil.IconIdleProperty, value); }
            }

        /// <summary>
        /// Filled from the SolenoidIdent setter; its registered default "n.a." holds until an
        /// identifier is set.
        /// </summary>
        public string Name
            {
            get { return (string)this.GetValue(SolenoidCoil.NameProperty); }
            set { this.SetValue(SolenoidCoil.NameProperty, value); }
            }

        /// <summary>
        /// Each default below is what the getter returns until a value is set. Both identifier
        /// properties default to unknown, so before either is set SolenoidIdent and SingleTestIdent
        /// compare as equal.
        /// </summary>
        public static readonly DependencyProperty SolenoidIdentProperty = DependencyProperty.Register("SolenoidIdent", typeof(SolenoidCoils), typeof(SolenoidCoil), new UIPropertyMetadata(SolenoidCoils.unknown));
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(SolenoidState), typeof(SolenoidCoil), new UIPropertyMetadata(SolenoidState.Idle));
        public static readonly DependencyProperty IsAvailableProperty = DependencyProperty.Register("IsAvailable", typeof(bool), typeof(SolenoidCoil), new UIPropertyMetadata(false));
        /// <summary>
        /// ClickEnable starts false and only changes when one of the setters calls
        /// CheckIsClickEnable.
        /// </summary>
        public static readonly DependencyProperty ClickEnableProperty = DependencyProperty.Register("ClickEnable", typeof(bool), typeof(SolenoidCoil), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IconStateProperty = DependencyProperty.Register("IconState", typeof(SolenoidStateIcons), typeof(SolenoidCoil), new UIPropertyMetadata(SolenoidStateIcons.NotAvailable));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(SolenoidCoil), new UIPropertyMetadata("n.a."));
        public static readonly DependencyProperty IconNAProperty = DependencyProperty.Register("IconNA", typeof(System.Windows.Visibility), typeof(SolenoidCoil), new UIPropertyMetadata(System.Windows.Visibility.Collapsed));
        public static readonly DependencyProperty IconOKProperty = DependencyProperty.Register("IconOK", typeof(System.Windows.Visibility), typeof(SolenoidCoil), new UIPropertyMetadata(System.Windows.Visibility.Collapsed));
        public static readonly DependencyProperty IconIdleProperty = DependencyProperty.Register("IconIdle", typeof(System.Windows.Visibility), typeof(SolenoidCoil), new UIPropertyMetadata(System.Windows.Visibility.Collapsed));
        public static readonly DependencyProperty IconErrorProperty = DependencyProperty.Register("IconError", typeof(System.Windows.Visibility), typeof(SolenoidCoil), new UIPropertyMetadata(System.Windows.Visibility.Collapsed));
        public static readonly DependencyProperty CanBeControlledProperty = DependencyProperty.Register("CanBeControlled", typeof(bool), typeof(SolenoidCoil), new UIPropertyMetadata(false));
        public static readonly DependencyProperty ControllIsSelectedProperty = DependencyProperty.Register(" ControllIsSelected", typeof(bool), typeof(SolenoidCoil), new UIPropertyMetadata(false));
        public static readonly DependencyProperty SingleTestInProgressProperty = DependencyProperty.Register("SingleTestInProgress", typeof(bool), typeof(SolenoidCoil), new UIPropertyMetadata(false));
        public static readonly DependencyProperty SingleTestIdentProperty = DependencyProperty.Register("SingleTestIdent", typeof(SolenoidCoils), typeof(SolenoidCoil), new UIPropertyMetadata(SolenoidCoils.unknown));
        public static readonly DependencyProperty AutoTestInProgressProperty = DependencyProperty.Register("AutoTestInProgress", typeof(bool), typeof(SolenoidCoil), new UIPropertyMetadata(false));
        }


    /// <summary>
    /// Container für die Fortschrittsanzeige
    /// </summary>
    public class ProgressContainer_Message
        {
        #region internals
        /// <summary>
        /// Defaults are an empty message, ID 0 and the Information icon, so a fresh container is
        /// never null-valued.
        /// </summary>
        private string strMessage;
        private int iMessageID;
        private StateIcons objIcon;
        #endregion
        #region constructor
        public ProgressContainer_Message()
            {
            this.strMessage = "";
            this.iMessageID = 0;
            this.objIcon = StateIcons.Information;
            }
        #endregion
        #region properties

        public string Message
            {
            get { return this.strMessage; }
            set { this.strMessage = value; }
            }
        public int MessageID
            {
            get { return this.iMessageID; }
            set { this.iMessageID = value; }
            }

        public StateIcons Icon
            {
            get { return this.objIcon; }
            set { this.objIcon = value; }
            }
        #endregion
        }

    /// <summary>
    /// Carries one coil's identifier together with its icon and activity state as a plain value
    /// holder. Unlike SolenoidCoil it has no dependency properties and no derived logic.
    /// </summary>
    public class ProgressContainer_Solenoid
        {
        #region internals
        private SolenoidCoils objTheCoil;
        private SolenoidStateIcons objCoilIconState;
        private SolenoidState objCoilActivityState;

        #endregion
        #region constructor
        /// <summary>
        /// Starts with the unknown coil and Idle for both the icon and the activity state.
        /// </summary>
        public ProgressContainer_Solenoid()
            {
            this.objTheCoil = SolenoidCoils.unknown;
            this.objCoilIconState = SolenoidStateIcons.Idle;
            this.objCoilActivityState = SolenoidState.Idle;
            }
        #endregion
        #region properties

        public SolenoidCoils TheCoil
            {
            get { return this.objTheCoil; }
            set { this.objTheCoil = value; }
            }

        public SolenoidStateIcons IconState
            {
            get { return this.objCoilIconState; }
            set { this.objCoilIconState = value; }
            }

        public SolenoidState ActivityState
            {
            get { return this.objCoilActivityState; }
            set { this.objCoilActivityState = value; }
            }
        #endregion
        }

    ///--------------------------------------------------------------------------------------
    ///--------------------------------------------------------------------------------------
    // <summary>
    /// Interaction logic for VDTActuatorTestDIWAE200ConditionTestControl.xaml
    /// </summary>
    public partial class VDTActuatorTestDIWAE200ConditionTestControl : UserControl
        {
            #region Eventhandler / Event Argumente

        /// <summary>
        /// Carries one polling round from the background loop to the control: the 0x24 and 0x22
        /// measurement windows and the text result of the deactivation request.
        /// </summary>
        public class MeasurementWindow_EventArgs : EventArgs
            {
            #region internals
            MeasurementWindow24h objCalculated_24h;
            MeasurementWindow22h objCalculated_22h;
            string strDeactivateActorsResult;
            #endregion

            #region properties
            public string DeactivateActorsResult
                {
                get { return this.strDeactivateActorsResult; }
                set { this.strDeactivateActorsResult = value; }
                }

            public MeasurementWindow24h MeasurementData_24h
                {
                get { return this.objCalculated_24h; }
                set { this.objCalculated_24h = value; }
                }

            public MeasurementWindow22h MeasurementData_22h
                {
                get { return this.objCalculated_22h; }
                set { this.objCalculated_22h = value; }
                }
            #endregion

            #region constructor
            /// <summary>
            /// Starts with empty measurement objects and an empty string rather than null, so a
            /// handler can dereference every property even if a round leaves the defaults in place.
            /// </summary>
            public MeasurementWindow_EventArgs()
                {
                this.objCalculated_24h = new MeasurementWindow24h();
                this.objCalculated_22h = new MeasurementWindow22h();
                this.strDeactivateActorsResult = string.Empty;
                }
            #endregion
            }

        /// <summary>
        /// Signature of the event the state machine raises once per successful polling round.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_EventArgs e);

            #endregion   Eventhandler
        
            #region MonitorStateMachine
        /// <summary>
        /// Polls the control unit in an endless background loop and raises
        /// event_ReadMeasurementWindow_EventHandler with each round's results. Polling starts in
        /// the constructor and ends only after StopMachine has been called.
        /// </summary>
        internal class MonitorStateMachine
            {
            #region declarations
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;//draufhören
            /// <summary>
            /// The worker is never restarted; one instance runs the loop for the lifetime of this
            /// object.
            /// </summary>
            private System.ComponentModel.BackgroundWorker EndlessWorker;
            /// <summary>
            /// Signalled by StopMachine and read at the top of each loop iteration; it is never
            /// reset, so a stopped machine stays stopped.
            /// </summary>
            System.Threading.ManualResetEventSlim StopMachineRequested = new System.Threading.ManualResetEventSlim(false);
            #endregion
            #region constructor
            /// <summary>
            /// Configures the worker and starts it right away, so creating the object already
            /// begins polling. BackgroundWorker captures the current synchronization context at
            /// RunWorkerAsync, so constructing this on the UI thread makes ProgressChanged, and
            /// therefore the event, fire on the UI thread.
            /// </summary>
            public MonitorStateMachine()
                {
                if (this.EndlessWorker == null)
                    {
                    this.EndlessRun = true;
                    this.EndlessWorker = new System.ComponentModel.BackgroundWorker();
                    this.EndlessWorker.WorkerSupportsCancellation = true;
                    this.EndlessWorker.WorkerReportsProgress = true;
                    this.EndlessWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(EndlessWorker_DoWork);
                    this.EndlessWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                    }
                this.EndlessWorker.RunWorkerAsync();
                }
            #endregion
            #region public
            /// <summary>
            /// Only requests the stop. The loop notices it on its next check, after the current
            /// round and its frame-rate sleep, so the stop can lag by roughly one cycle and one
            /// more event can still be raised.
            /// </summary>
            public void StopMachine()
                {
                this.StopMachineRequested.Set();
                }
            #endregion
            #region private
            /// <summary>
            /// Runs on the thread that started the worker and forwards the UserState of each
            /// progress report as event arguments; the percentage is ignored.
            /// </summary>
            private void EndlessWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
                {
                try
                    {
                    // The as-cast yields null for any UserState of another type; DoWork only ever
                    // reports MeasurementWindow_EventArgs.
                    MeasurementWindow_EventArgs args = e.UserState as MeasurementWindow_EventArgs;
                    this.OnReadDataChanged(args);
                    }
                catch (Exception exp)
                    {
                    Logger objLogger = new Logger();
                    objLogger.Log(exp);
                    }
                }

            /// <summary>
            /// Body of the polling loop on the worker thread. Each round sends three requests in a
            /// fixed order, evaluates each reply, bundles the results and reports them. An
            /// exception anywhere in the round is logged and the loop continues with the next
            /// round.
            /// </summary>
            private void EndlessWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
                {
                // One Communication object is created per worker run and reused for every request
                // of every round.
                Communication objCommunication = null;
                objCommunication = new Communication();
                System.ComponentModel.BackgroundWorker objThisWorker = sender as System.ComponentModel.BackgroundWorker;
                do
                    {
                    // A set stop request ends the loop by clearing EndlessRun; no more requests
                    // are sent after this check.
                    if (this.StopMachineRequested.IsSet == true)
                        {
                        this.EndlessRun = false;
                        }
                    else
                        {
                        try
                            {
                            // The first argument is passed as null for every request in this loop.
                            CommunicationResult result_24h = objCommunication.DataPoll(null, this.MesswertFensterRequest_24h);
                            System.Threading.Thread.Sleep(10); // etwas Zeit damit keine Race-Conditions entstehen

                            MeasurementWindow24h MeasurementResult_24h = CheckMeasurementResult_24h(result_24h);

                            CommunicationResult result_22h = objCommunication.DataPoll(null, this.MesswertFensterRequest_22h);
                            System.Threading.Thread.Sleep(10); // etwas Zeit damit keine Race-Conditions entstehen

                            MeasurementWindow22h MeasurementResult_22h = CheckMeasurementResult_22h(result_22h);//-->und wieder deaktivieren

                            // The deactivation request is sent after both measurement reads in
                            // every round, and its reply decides whether the confirm button can be
                            // enabled.
                            CommunicationResult resultDeactivateActors = objCommunication.DataPoll(null, this.DeactivateActorsRequest);
                            System.Threading.Thread.Sleep(10); // etwas Zeit damit keine Race-Conditions entstehen

                            string CheckResultDeactivateActors = CheckDeactivateActors(resultDeactivateActors);



                            // The check methods never return null (each path returns a new object
                            // or an empty string), so every property of these arguments is filled
                            // for the handler.
                            MeasurementWindow_EventArgs args = new MeasurementWindow_EventArgs();
                            args.MeasurementData_22h = MeasurementResult_22h;
                            args.MeasurementData_24h = MeasurementResult_24h;
                            args.DeactivateActorsResult = CheckResultDeactivateActors;

                            System.Threading.Thread.Sleep(10); // etwas Zeit damit keine Race-Conditions entstehen
                            // The reported percentage is a fixed 10 and carries no meaning; only
                            // args is used by the receiving handler.
                            objThisWorker.ReportProgress(10, args);
                            }
                        catch (Exception exp)
                            {
                            Logger objLogger = new Logger();
                            objLogger.Log(exp);
                            }
                        // Pause between rounds. With the four 10 ms sleeps inside the round, one
                        // cycle takes at least 740 ms plus communication time.
                        System.Threading.Thread.Sleep(this.MeasurementFrameRate);
                        }
                    } while (this.EndlessRun == true);

                }
            #endregion

            #region check and update data
            /// <summary>
            /// Loop condition of DoWork; set false only once StopMachineRequested is seen.
            /// </summary>
            private bool EndlessRun = true;
            /// <summary>
            /// Delay in milliseconds between polling rounds, passed straight to Thread.Sleep.
            /// </summary>
            private int MeasurementFrameRate = 700;

            /// <summary>
            /// The three request strings are sent unchanged through DataPoll in the order 24h, 22h,
            /// deactivation.
            /// </summary>
            private string MesswertFensterRequest_24h = "12 24";//ctrl_24h
            private string MesswertFensterRequest_22h = "12 22";//ctrl_LMS
            private string DeactivateActorsRequest = "04 00";

            /// <summary>
            /// Keeps the reply as the 0x24 measurement window only when the request succeeded and
            /// the trimmed reply starts with "F4". Every other case gives an empty
            /// MeasurementWindow24h, so the caller always receives an object and never null.
            /// </summary>
            private MeasurementWindow24h CheckMeasurementResult_24h(CommunicationResult result)
                {
                try
                    {
                    MeasurementWindow24h objMeasurementResult = new MeasurementWindow24h();

                    // A negative ResultState means the request failed; the reply text is then not
                    // looked at.
                    if (result.ResultState >= 0)
                        {
                        // Trimming happens before the prefix test, so leading spaces do not hide
                        // the "F4". Example: "  F4 12 34" becomes "F4 12 34" and passes. A null
                        // Result or a reply shorter than two characters throws here or in
                        // Substring and lands in the catch.
                        result.Result = result.Result.Trim();

                        // ungültige Ergebnisse kommen zum Beispiel aus dem Batterietest {36} {04} F4 E2 ...
                        if (result.Result.Substring(0, 2) == "F4") // positive Antwort des Getriebesteuergeräts
                            {
                            // The whole trimmed reply string is handed over; interpreting its
                            // bytes is left to MeasurementWindow24h.
                            objMeasurementResult.MeasurementWindow = result.Result;
                            return objMeasurementResult;

                            }
                        else
                            {
                            // A non-F4 reply yields an empty window, which the handler then
                            // evaluates like any other window.
                            objMeasurementResult = new MeasurementWindow24h();
                            return objMeasurementResult;
                            }
                        }
                    else
                        {
                        objMeasurementResult = new MeasurementWindow24h();
                        return objMeasurementResult;
                        }
                    }
                catch (Exception exp)
                    {
                    // Exceptions are logged and turned into an empty window, so one bad reply does
                    // not abort the polling round.
                    Logger objLogger = new Logger();
                    objLogger.Log(exp);
                    return new MeasurementWindow24h();
                    }
                }

            /// <summary>
            /// Same evaluation as CheckMeasurementResult_24h for the 0x22 reply: success state plus
            /// an "F4" prefix keeps the trimmed reply, anything else or an exception yields an
            /// empty MeasurementWindow22h.
            /// </summary>
            private MeasurementWindow22h CheckMeasurementResult_22h(CommunicationResult result)
                {
                try
                    {
                    MeasurementWindow22h objMeasurementResult = new MeasurementWindow22h();

                    if (result.ResultState >= 0)
                        {
                        result.Result = result.Result.Trim();

                        // ungültige Ergebnisse kommen zum Beispiel aus dem Batterietest {36} {04} F4 E2 ...
                        if (result.Result.Substring(0, 2) == "F4") // positive Antwort des Getriebesteuergeräts
                            {
                            objMeasurementResult.MeasurementWindow = result.Result;
                            return objMeasurementResult;

                            }
                        else
                            {
                            objMeasurementResult = new MeasurementWindow22h();
                            return objMeasurementResult;
                            }
                        }
                    else
                        {
                        objMeasurementResult = new MeasurementWindow22h();
                        return objMeasurementResult;
                        }
                    }
                catch (Exception exp)
                    {
                    Logger objLogger = new Logger();
                    objLogger.Log(exp);
                    return new MeasurementWindow22h();
                    }
                }

            /// <summary>
            /// Returns "OK" only for a reply of exactly six space-separated tokens whose last token
            /// is "13"; every other outcome returns an empty string, which the handler treats as
            /// failure.
            /// </summary>
            private string CheckDeactivateActors(CommunicationResult result)
                {
                try
                    {
                    // Besides non-negative states, the state value -100 is also evaluated as a
                    // reply here.
                    if (result.ResultState >= 0 || result.ResultState == -100)
                        {
                        if (result.Result != null)
                            {
                            // Splitting on a single space means a double space creates an empty
                            // token and changes the count. Example: "01 02 03 04 05 13" gives six
                            // tokens with "13" last, so the result is "OK"; "01 02 03 04 05  13"
                            // gives seven tokens and an empty string.
                            string[] splitResult = result.Result.Trim().Split(' ');
                            if (splitResult.Length == 6)
                                {
                                // The comparison is an exact, case-sensitive string match on the
                                // sixth token.
                                if (splitResult[5] == "13")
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
                catch (Exception exp)
                    {
                    // Any exception is logged and reported as a failed deactivation via the empty
                    // string.
                    Logger objLogger = new Logger();
                    objLogger.Log(exp);
                    return string.Empty;
                    }
                }
            #endregion
            #region events
            /// <summary>
            /// Abfragedaten neu verfügbar -->  Nachricht raussenden
            /// </summary>
            /// <param name="Args"></param>
            protected virtual void OnReadDataChanged(MeasurementWindow_EventArgs Args)
                {
                // The null check avoids raising an event with no subscribers. If a subscriber
                // throws, the rest of the multicast list is skipped and the exception is only
                // logged here.
                try
                    {
                    if (this.event_ReadMeasurementWindow_EventHandler != null)
                        {
                        this.event_ReadMeasurementWindow_EventHandler(this, Args);
                        }
                    }
                catch (Exception exp)
                    {
                    Logger objLogger = new Logger();
                    objLogger.Log(exp);
                    }
                }
            #endregion
            }
        #endregion



        #region constructor
        /// <summary>
        /// InitializeComponent builds the XAML tree, so ConditionsConfirmed, TXTError and ErrorRow
        /// exist only after this call.
        /// </summary>
        public VDTActuatorTestDIWAE200ConditionTestControl()
            {
            InitializeComponent();
            }
        #endregion

        #region internals
        /// <summary>
        /// Static, so all instances of this control share one state machine and one polling loop.
        /// It is created on the first Loaded and cleared only by StopInternalStateMachine.
        /// </summary>
        private static MonitorStateMachine internalStateMachine = null;
       
        /// <summary>
        /// Built-in German texts. The three error texts are replaced from the resource file in
        /// GetMessageTexts when the control loads.
        /// </summary>
        private string strTXTConditionHeader = "Zur Durchführung des Aktortests müssen folgende Bedingungen erfüllt sein:";
        private string strTXTCondition1 = "Motorstillstand";
        private string strTXTCondition2 = "Fahrzeugstillstand";
        private string strTXTCondition3 = "Feststellbremse muss eingelegt sein!";
        private string strTXTCondition4 = "Drücken Sie die D-Taste";
        private string strTXTConditionsConfirm = "Bestätigen Sie mit der OK-Taste sobald die Bedingungen vorliegen.";
        private string strTXTConditionError1 = "Die D-Taste ist nicht gedrückt!";
        private string strTXTConditionError2 = "Die Drehzahlerfassung ist gestört!";
        private string strTXTConditionError3 = "Die Aktor-Ausgänge konnten nicht ausgeschaltet werden!";

        #endregion

        #region event Areas

        #region UserControl
        /// <summary>
        /// The confirm button stays disabled until a polling round passes all three checks. The
        /// shared state machine is created only if none exists, and each Loaded adds one
        /// subscription that Unloaded removes again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
            {
            this.ConditionsConfirmed.IsEnabled = false;
            GetMessageTexts();
            // A machine started by an earlier instance is reused, so its polling continues across
            // loads of the control.
            if (internalStateMachine == null)
                {
                internalStateMachine = new MonitorStateMachine();
                }
            internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
            {
            if (internalStateMachine != null)
                {
                // Removing a new delegate works because delegates compare by target and method.
                // The polling itself keeps running after unload; only this instance stops
                // listening.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                }
            }

        /// <summary>
        /// Replaces only the three error texts; the header and condition texts keep their built-in
        /// values.
        /// </summary>
        private void GetMessageTexts()
            {
            // Looks up the messages resource by base name in the assembly that contains the
            // Messages type.
            ResourceManager rmMessages = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            this.strTXTConditionError1 = rmMessages.GetString("Sole_17");//D-Taste ist nicht gedrückt
            this.strTXTConditionError2 = rmMessages.GetString("Sole_18");//Drehzahlerfassung gestört
            this.strTXTConditionError3 = rmMessages.GetString("Sole_19");//Aktorausgänge konnten nicht ausgeschaltet werden
            }

        #endregion

        #region StateMachine Handler
        /// <summary>
        /// Evaluates each polling result on the UI thread in a fixed order: D key active, then
        /// speed sensor N1 normal, then actuator outputs switched off. Only the first failing
        /// condition is shown, and the button is enabled only when all three pass.
        /// </summary>
        void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_EventArgs e)
            {
            try
                {
                // The check order decides the message. Example: with D inactive and a faulty N1
                // reading, only the D-key error text appears.
                if (e.MeasurementData_24h.GearRangeSelector.D == SignalStates.Active)
                    {
                    if (e.MeasurementData_22h.SpeedSensorN1.State == MeasurementValueState.Normal)
                        {
                        if (e.DeactivateActorsResult == "OK")
                            {
                            // All conditions met: the button is enabled and the error row
                            // collapses to zero height, hiding the text.
                            this.ConditionsConfirmed.IsEnabled = true;
                            this.TXTError.Text = "";
                            this.ErrorRow.Height = new GridLength(0);
                            }
                        else
                            {
                            // Each error branch shows its text in a 50-unit-high row and disables
                            // the button, so a condition that fails after an earlier success takes
                            // the confirmation away again.
                            this.TXTError.Text = this.strTXTConditionError3;
                            this.ErrorRow.Height = new GridLength(50);
                            this.ConditionsConfirmed.IsEnabled = false;
                            }
                        }
                    else
                        {
                        this.TXTError.Text = this.strTXTConditionError2;
                        this.ErrorRow.Height = new GridLength(50);
                        this.ConditionsConfirmed.IsEnabled = false;
                        }
                    }
                else
                    {
                    this.TXTError.Text = this.strTXTConditionError1;
                    this.ErrorRow.Height = new GridLength(50);
                    this.ConditionsConfirmed.IsEnabled = false;
                    }

                }
            catch (Exception exp)
                {
                Logger objLogger = new Logger();
                objLogger.Log(exp);
                // On any exception during evaluation, for example a null part of a measurement
                // window, the button is disabled so confirmation is not possible from an
                // unreadable result.
                this.ConditionsConfirmed.IsEnabled = false;
                }
            }
        #endregion

        #endregion

        #region methods
        /// <summary>
        /// Signals the shared loop to stop and drops the static reference, so the next Loaded of
        /// any instance starts a fresh state machine. Event subscriptions on the old machine are
        /// not removed here.
        /// </summary>
        public void StopInternalStateMachine()
            {
            if (internalStateMachine != null)
                {
                internalStateMachine.StopMachine();
                // Clearing the field happens right after the stop request; the old worker can
                // still finish its current round in the background.
                internalStateMachine = null; 
                }
            }
        #endregion
        }
    }
