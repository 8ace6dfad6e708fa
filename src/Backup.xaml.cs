/*
 * Drives an interactive solenoid-valve actuator test from a WPF user control, talking to the
 * controller through a Communication object on background workers. On load it localizes its texts,
 * resets the display and asks the controller in a background worker whether actuator tests are
 * possible and for how many gears. A valve button starts or stops a single test: its worker
 * deactivates all outputs, sends the coil's start request, polls a state window every 500 ms until
 * stopped and deactivates again. The auto-test button runs a worker that does this for each coil
 * in a fixed order, with 16 polls per coil. Workers report to the UI thread through one
 * ProgressChanged handler keyed by a code (10 deactivate, 20 start, 23 or 46 state window, 99 next
 * coil), which updates icons, voltages and the message ticker. Busy flags in three
 * BackgroundWorkerIsBusy resources and two ManualResetEventSlim stop signals keep init, single
 * test and auto test from overlapping.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Converter;
using VDT.DiagnosticLayer;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.Measurement;
using VDT.DiagnosticLayer.Measurement.ISO9141;
using ZenririxDiagnosticThemes;
using VDT.BasicApplicationLayer.IO.Logging;
using System.Diagnostics.CodeAnalysis;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaktionslogik für Backup.xaml
    /// </summary>
    public partial class Backup : UserControl
    {
        #region Dependency Properties
        // Using a DependencyProperty as the backing store for MeasurementAktortest.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MeasurementAktortestProperty =
            DependencyProperty.Register("MeasurementAktortest", typeof(MeasurementDataAktortest), typeof(Backup));

        /// <summary>
        /// Measured values of the running test. ResetTest replaces it with a new instance, so
        /// anything bound to it sees fresh, empty values after each reset.
        /// </summary>
        public MeasurementDataAktortest MeasurementAktortest
        {
            get { return (MeasurementDataAktortest)GetValue(MeasurementAktortestProperty); }
            set { SetValue(MeasurementAktortestProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ActuatorTestAvailable.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ActuatorTestAvailableProperty =
            DependencyProperty.Register("ActuatorTestAvailable", typeof(bool), typeof(Backup));

        /// <summary>
        /// Stays false until the init response has exactly five characters after trimming.
        /// ResetTest and every failed init set it back to false.
        /// </summary>
        public bool ActuatorTestAvailable
        {
            get { return (bool)GetValue(ActuatorTestAvailableProperty); }

            set { SetValue(ActuatorTestAvailableProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SK.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SKProperty =
            DependencyProperty.Register("SK", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        /// <summary>
        /// One of fifteen SolenoidCoil dependency properties. Each is filled once in the
        /// constructor and keeps that instance for the control's lifetime. The code identifies
        /// coils by reference (activeCoil == SK), so assigning a new instance later would make
        /// those comparisons miss.
        /// </summary>
        public SolenoidCoil SK
        {
            get { return (SolenoidCoil)GetValue(SKProperty); }
            set { SetValue(SKProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DK.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DKProperty =
            DependencyProperty.Register("DK", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil DK
        {
            get { return (SolenoidCoil)GetValue(DKProperty); }
            set { SetValue(DKProperty, value); }
        }  

        // Using a DependencyProperty as the backing store for EK.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EKProperty =
            DependencyProperty.Register("EK", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil EK
        {
            get { return (SolenoidCoil)GetValue(EKProperty); }
            set { SetValue(EKProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PB.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PBProperty =
            DependencyProperty.Register("PB", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil PB
        {
            get { return (SolenoidCoil)GetValue(PBProperty); }
            set { SetValue(PBProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WP.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WPProperty =
            DependencyProperty.Register("WP", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil WP
        {
            get { return (SolenoidCoil)GetValue(WPProperty); }
            set { SetValue(WPProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WR.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WRProperty =
            DependencyProperty.Register("WR", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil WR
        {
            get { return (SolenoidCoil)GetValue(WRProperty); }
            set { SetValue(WRProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TB.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TBProperty =
            DependencyProperty.Register("TB", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil TB
        {
            get { return (SolenoidCoil)GetValue(TBProperty); }
            set { SetValue(TBProperty, value); }
        }

        // Using a DependencyProperty as the backing store for RBG.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RBGProperty =
            DependencyProperty.Register("RBG", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil RBG
        {
            get { return (SolenoidCoil)GetValue(RBGProperty); }
            set { SetValue(RBGProperty, value); }
        }

        // Using a DependencyProperty as the backing store for RBK.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RBKProperty =
            DependencyProperty.Register("RBK", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil RBK
        {
            get { return (SolenoidCoil)GetValue(RBKProperty); }
            set { SetValue(RBKProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SKM.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SKMProperty =
            DependencyProperty.Register("SKM", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        /// <summary>
        /// The six coils whose names end in M (SKM, DKM, EKM, PBM, RBKM, TBM) are handled
        /// differently from the other nine. StartAnimation gives them SolenoidState1 instead of
        /// SolenoidGearState1. After a start request their status byte is not judged by
        /// GetAktorStatus, and the state-window handlers check them with the integrator-voltage
        /// window.
        /// </summary>
        public SolenoidCoil SKM
        {
            get { return (SolenoidCoil)GetValue(SKMProperty); }
            set { SetValue(SKMProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DKM.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DKMProperty =
            DependencyProperty.Register("DKM", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil DKM
        {
            get { return (SolenoidCoil)GetValue(DKMProperty); }
            set { SetValue(DKMProperty, value); }
        }

        // Using a DependencyProperty as the backing store for EKM.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EKMProperty =
            DependencyProperty.Register("EKM", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil EKM
        {
            get { return (SolenoidCoil)GetValue(EKMProperty); }
            set { SetValue(EKMProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PBM.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PBMProperty =
            DependencyProperty.Register("PBM", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil PBM
        {
            get { return (SolenoidCoil)GetValue(PBMProperty); }
            set { SetValue(PBMProperty, value); }
        }

        // Using a DependencyProperty as the backing store for RBKM.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RBKMProperty =
            DependencyProperty.Register("RBKM", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil RBKM
        {
            get { return (SolenoidCoil)GetValue(RBKMProperty); }
            set { SetValue(RBKMProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TBM.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TBMProperty =
            DependencyProperty.Register("TBM", typeof(SolenoidCoil), typeof(Backup), new UIPropertyMetadata());

        public SolenoidCoil TBM
        {
            get { return (SolenoidCoil)GetValue(TBMProperty); }
            set { SetValue(TBMProperty, value); }
        }

        #endregion

        #region private fields

        /// <summary>
        /// Created on the first InitActuatorsData call and reused afterwards, so its event handlers
        /// are attached only once.
        /// </summary>
        private BackgroundWorker InitialWorker;
        /// <summary>
        /// The coil that progress reports 20, 23 and 46 are applied to. StartSingleTest sets it
        /// before its worker runs, and a code-99 report sets it during the auto test. Completion
        /// handlers and StartAutoTest clear it to null.
        /// </summary>
        private volatile SolenoidCoil activeCoil;
        /// <summary>
        /// Lazily created in StartSingleTest. InitialWorker_DoWork polls its IsBusy to wait for a
        /// running single test to end.
        /// </summary>
        private BackgroundWorker SingelTestWorker;
        /// <summary>
        /// Lazily created in StartAutoTest. It shares TestWorker_ProgressChanged with the
        /// single-test worker, so both feed the same UI update path.
        /// </summary>
        private BackgroundWorker AutoTestWorker;

        /// <summary>
        /// Request suffixes for the nine coils without the M suffix. StartSingleTest and
        /// GetStartRequest append one of them to "04 ", so EK gives "04 1F" and RBG gives "04 27".
        /// </summary>
        private string reqEK = "1F";
        private string reqDK = "20";
        private string reqSK = "21";
        private string reqPB = "22";
        private string reqRBK = "23";
        private string reqTB = "24";
        private string reqWP = "25";
        private string reqWR = "26";
        private string reqRBG = "27";

        /// <summary>
        /// Request suffixes for the six M-suffixed coils, built the same way: EKM gives "04 0A" and
        /// TBM gives "04 0F".
        /// </summary>
        private string reqEKM = "0A";
        private string reqDKM = "0B";
        private string reqSKM = "0C";
        private string reqPBM = "0D";
        private string reqRBKM = "0E";
        private string reqTBM = "0F";

        #region message-string-ressources
        /// <summary>
        /// German defaults that are only in effect until GetMessageTexts overwrites them on load
        /// with localized resource strings.
        /// </summary>
        private string strTXTReset = "Der Aktortest wird zurückgesetzt!";
        private string strTXTUnknownMV = "Unbekanntes Magnetventil!";
        private string strTXTNoActuatorTest = "Verfügbare Aktoren konnten nicht ermittelt werden! Es kann kein Aktor-Test durchgeführt werden.";
        private string strTXTActuatorTestFreeGear3 = "Der Aktortest ist für ein 3 Gang freigeschaltet!";
        private string strTXTActuatorTestFreeGear4 = "Der Aktortest ist für ein 4 Gang freigeschaltet!";
        private string strTXTAktorStart = "Starte Magnetventil... ";
        private string strTXTAktorStartNotpossible = "Das Magnetventil konnte nicht gestartet werden!";
        private string strTXTAktorStopOK = "Alle Magnetventile deaktiviert!";
        private string strTXTAktorStopNotOKtNotpossible = "Die Magnetventile konnten nicht deaktiviert werden!";
        private string strTXTAktorSingleTestStop = "Einzel-Test beendet!";
        private string strTXTAktorAutoTestStart = "Auto-Test gestartet!";
        private string strTXTAktorAutoTestStop = "Auto-Test beendet!";
        private string strTXTAktorSensorOK = "Messspulenkreis ist in Ordnung!";
        private string strTXTAktorSensorNotOK = "Messspulenkreis scheint gestört!";
        private string strTXTAktorSensorWait = "Messspulenkreis - warte auf Information ...";
        private string strTXTAktorSensorUnknown = "Messspulenkreis kann nicht bewertet werden!";
        private string strTXTMVstatus_0h = "Ansteuerung in Ordnung";
        private string strTXTMVstatus_1h = "Ansteuerung defekt";
        private string strTXTMVstatus_2h = "Leitungsunterbrechnung";
        private string strTXTMVstatus_3h = "Kurzschluss";
        private string strTXTMVstatus_4h = "Übertemperatur";
        private string strTXTMVstatus_5h = "Über- oder Unterspannung";
        private string strTXTMVstatus_6h = "Unbekannter Fehler";
        private string strTXTMVstatus_10h = "Nicht im Datensatz aktiviert";
        private string strTXTMVstatus_12h = "Kein Aktortest möglich wenn Drehzahlsignal vorhanden";
        private string strTXTMVstatus_14h = "Kein Aktortest möglich wenn N1-Sensor defekt";
        private string strTXTMVstatus_16h = "Betriebszustand Aktortest liegt nicht vor";
        private string strTXTMVstatus_FFh = "MV-Test noch nicht bereit";
        private string strTXTMVstatus_20h = "MV-Ansteuerung arbeitet korrekt";
        private string strTXTMVstatus_21h = "Kabelbruch";
        private string strTXTMVstatus_22h = "Kurzschluss nach Masse";
        private string strTXTMVstatus_23h = "Kurzschluss nach UB (H)";
        private string strTXTMVstatus_24h = "Kurzschluss nach UB (L)";
        private string strTXTMVstatus_25h = "Übertemperatur";
        private string strTXTMVstatus_26h = "Status ist unbekannt";
        private string strTXTMVstatus_27h = "MV hat Verbindung zu anderem MV.";
        private string strTXTMVstatus_30h = "Relaisansteuerung arbeitet korrekt";
        private string strTXTMVstatus_31h = "Ausgang ist nicht im Datensatz";
        private string strTXTMVstatus_32h = "Übertemperatur am Ausgang";
        private string strTXTMVstatus_33h = "Kurzschluss oder Last zu hoch";
        private string strTXTMVstatus_34h = "Kabelbruch, kein Element angeschlossen oder Last zu niedrig";
        private string strTXTMVstatus_80h = "Sense-Leitung scheint in Ordnung";
        private string strTXTMVstatus_81h = "Kurzschluss zwischen Sense-Leitung und Getriebemasse wird vermutet";
        private string strTXTMVstatus_82h = "Sense-Test bitte neu starten";
        private string strTXTMVstatus_unknown = "Unbekannter Status";

        #endregion
        /// <summary>
        /// Number of gears from the init response, defaulting to 4. Any value other than 4 marks SK
        /// and SKM unavailable and makes the auto test skip both. It is volatile because the
        /// auto-test worker thread reads it while the UI thread writes it.
        /// </summary>
        private volatile int iNrOfGears = 4;

        // events in background tasks for silent stop
        private ManualResetEventSlim SingleTestStopRequested = new ManualResetEventSlim(false);
        /// <summary>
        /// Built on the UI thread in StartSingleTest just before RunWorkerAsync, and read by
        /// SingelTestWorker_DoWork when it sends the start command.
        /// </summary>
        private string SingleTestStartRequest = "";

        // events in background tasks for silent stop
        private ManualResetEventSlim AutoTestStopRequested = new ManualResetEventSlim(false);
        #endregion

        #region constructor
        /// <summary>
        /// Creates one SolenoidCoil per valve and tags it with its SolenoidCoils identity. The UI
        /// rows stay hidden until ResetTest and a successful init on load decide what to show.
        /// </summary>
        public Backup()
        {
            InitializeComponent();
            ActuatorTestAvailable = false;
            MeasurementAktortest = new MeasurementDataAktortest();
            SK = new SolenoidCoil();
            DK = new SolenoidCoil();
            EK = new SolenoidCoil();
            PB = new SolenoidCoil();
            WP = new SolenoidCoil();
            WR = new SolenoidCoil();
            TB = new SolenoidCoil();
            RBG = new SolenoidCoil();
            RBK = new SolenoidCoil();
            SKM = new SolenoidCoil();
            DKM = new SolenoidCoil();
            EKM = new SolenoidCoil();
            PBM = new SolenoidCoil();
            RBKM = new SolenoidCoil();
            TBM = new SolenoidCoil();

            // Each coil carries its own enum identity. InformMVsSingleTestStartet broadcasts the
            // identity under test to all coils through SingleTestIdent, so each coil can compare
            // it with its own SolenoidIdent.
            SK.SolenoidIdent = SolenoidCoils.SK;
            DK.SolenoidIdent = SolenoidCoils.DK;
            EK.SolenoidIdent = SolenoidCoils.EK;
            PB.SolenoidIdent = SolenoidCoils.PB;
            WP.SolenoidIdent = SolenoidCoils.WP;
            WR.SolenoidIdent = SolenoidCoils.WR;
            TB.SolenoidIdent = SolenoidCoils.TB;
            RBG.SolenoidIdent = SolenoidCoils.RBG;
            RBK.SolenoidIdent = SolenoidCoils.RBK;
            SKM.SolenoidIdent = SolenoidCoils.SKM;
            DKM.SolenoidIdent = SolenoidCoils.DKM;
            EKM.SolenoidIdent = SolenoidCoils.EKM;
            PBM.SolenoidIdent = SolenoidCoils.PBM;
            RBKM.SolenoidIdent = SolenoidCoils.RBKM;
            TBM.SolenoidIdent = SolenoidCoils.TBM;
        }
        #endregion

        #region eventhandler
        /// <summary>
        /// The order matters. Texts are loaded first because ResetTest posts the localized reset
        /// message, and ResetTest sets the stop signals that InitActuatorsData's worker relies on
        /// before it waits for running tests to finish.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();
            ResetTest();
            InitActuatorsData();
        }

        /// <summary>
        /// Signals only the single-test stop, which makes a running single-test worker leave its
        /// polling loop, send the final deactivation and finish. An auto test in progress is not
        /// signalled here.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SingleTestStopRequested.Set();
        }
        #endregion

        #region private (non-dómain) support methods
        /// <summary>
        /// Replaces every default text with the matching entry from the Messages resource set for
        /// the current UI culture. ResourceManager.GetString returns null for a missing key, which
        /// would then be shown as an empty ticker message. Relay_OverTemp serves both status 0x04
        /// and 0x25, and Relay_StatusUnknown serves both 0x26 and unknown codes.
        /// </summary>
        private void GetMessageTexts()
        {
            System.Resources.ResourceManager RM = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            strTXTReset = RM.GetString("Sole_Reset");
            strTXTUnknownMV = RM.GetString("Sole_UnkownCoil");
            strTXTNoActuatorTest = RM.GetString("Sole_NotPossible");
            strTXTActuatorTestFreeGear3 = RM.GetString("Sole_Test3gear");
            strTXTActuatorTestFreeGear4 = RM.GetString("Sole_Test4gear");
            strTXTAktorStart = RM.GetString("Sole_StartCoil");
            strTXTAktorStopNotOKtNotpossible = RM.GetString("Sole_FailCoilDeact");
            strTXTAktorSensorOK = RM.GetString("Sole_SensorOK");
            strTXTAktorSensorNotOK = RM.GetString("Sole_SensorDefect");
            strTXTAktorSensorWait = RM.GetString("Sole_SensorWait");
            strTXTAktorSensorUnknown = RM.GetString("Sole_SensorNotEval");
            strTXTAktorSingleTestStop = RM.GetString("Sole_Finished");
            strTXTAktorStartNotpossible = RM.GetString("Sole_CouldNotAdress");
            strTXTAktorStopOK = RM.GetString("Sole_Disabled");
            strTXTAktorAutoTestStart = RM.GetString("Sole_AutoStart");
            strTXTAktorAutoTestStop = RM.GetString("Sole_AutoEnd");
            strTXTMVstatus_0h = RM.GetString("Relay_OK");
            strTXTMVstatus_1h = RM.GetString("Relay_Defect");
            strTXTMVstatus_2h = RM.GetString("Relay_NoConnect");
            strTXTMVstatus_3h = RM.GetString("Relay_ShortCircuit");
            strTXTMVstatus_4h = RM.GetString("Relay_OverTemp");
            strTXTMVstatus_5h = RM.GetString("Relay_WrongVoltage");
            strTXTMVstatus_6h = RM.GetString("Relay_ErrorUnknown");
            strTXTMVstatus_10h = RM.GetString("Relay_NotActive");
            strTXTMVstatus_12h = RM.GetString("Relay_NotPossible1");
            strTXTMVstatus_14h = RM.GetString("Relay_NotPossible2");
            strTXTMVstatus_16h = RM.GetString("RelayTestNa");
            strTXTMVstatus_FFh = RM.GetString("Relay_SVnotReady");
            strTXTMVstatus_20h = RM.GetString("Relay_SVOK");
            strTXTMVstatus_21h = RM.GetString("Relay_CableBreak");
            strTXTMVstatus_22h = RM.GetString("Relay_ShortCGround");
            strTXTMVstatus_23h = RM.GetString("Relay_ShortC_H");
            strTXTMVstatus_24h = RM.GetString("Relay_ShortC_L");
            strTXTMVstatus_25h = RM.GetString("Relay_OverTemp");
            strTXTMVstatus_26h = RM.GetString("Relay_StatusUnknown");
            strTXTMVstatus_27h = RM.GetString("Relay_SVconnect");
            strTXTMVstatus_30h = RM.GetString("RelayOK");
            strTXTMVstatus_31h = RM.GetString("Relay_Output");
            strTXTMVstatus_32h = RM.GetString("Relay_OverTempOutput");
            strTXTMVstatus_33h = RM.GetString("Relay_SCwrong");
            strTXTMVstatus_34h = RM.GetString("Relay_CableBrk");
            strTXTMVstatus_80h = RM.GetString("Relay_SenseLineOK");
            strTXTMVstatus_81h = RM.GetString("Relay_SC");
            strTXTMVstatus_82h = RM.GetString("Relay_Restart");
            strTXTMVstatus_unknown = RM.GetString("Relay_StatusUnknown");
        }

        // resetting all actuators
        public void ResetTest()
        {
            // Setting both signals makes a running single test exit its loop after one more poll.
            // A running auto test breaks out of the current coil's polling, and its remaining
            // coils are skipped. The signals stay set until the next start resets them.
            SingleTestStopRequested.Set();
            AutoTestStopRequested.Set();

            ActuatorTestAvailable = false;
            // Collapsing both rows hides the valve buttons and the test buttons. Only a successful
            // init response opens them again, at 340 and 80 units.
            ActuatorsRow.Height = new GridLength(0.0);
            ButtonsRow.Height = new GridLength(0.0);

            SK.IconState = SolenoidStateIcons.Idle;
            DK.IconState = SolenoidStateIcons.Idle;
            EK.IconState = SolenoidStateIcons.Idle;
            PB.IconState = SolenoidStateIcons.Idle;
            WP.IconState = SolenoidStateIcons.Idle;
            WR.IconState = SolenoidStateIcons.Idle;
            TB.IconState = SolenoidStateIcons.Idle;
            RBG.IconState = SolenoidStateIcons.Idle;
            RBK.IconState = SolenoidStateIcons.Idle;
            SKM.IconState = SolenoidStateIcons.Idle;
            DKM.IconState = SolenoidStateIcons.Idle;
            EKM.IconState = SolenoidStateIcons.Idle;
            PBM.IconState = SolenoidStateIcons.Idle;
            RBKM.IconState = SolenoidStateIcons.Idle;
            TBM.IconState = SolenoidStateIcons.Idle;

            // All coils are re-enabled here. InitialWorker_RunWorkerCompleted disables SK and SKM
            // again when the gear count is not 4.
            SK.IsAvailable = true;
            DK.IsAvailable = true;
            EK.IsAvailable = true;
            PB.IsAvailable = true;
            WP.IsAvailable = true;
            WR.IsAvailable = true;
            TB.IsAvailable = true;
            RBG.IsAvailable = true;
            RBK.IsAvailable = true;
            SKM.IsAvailable = true;
            DKM.IsAvailable = true;
            EKM.IsAvailable = true;
            PBM.IsAvailable = true;
            RBKM.IsAvailable = true;
            TBM.IsAvailable = true;

            SK.SingleTestInProgress = false;
            EK.SingleTestInProgress = false;
            DK.SingleTestInProgress = false;
            PB.SingleTestInProgress = false;
            WP.SingleTestInProgress = false;
            WR.SingleTestInProgress = false;
            TB.SingleTestInProgress = false;
            RBG.SingleTestInProgress = false;
            RBK.SingleTestInProgress = false;
            SKM.SingleTestInProgress = false;
            DKM.SingleTestInProgress = false;
            EKM.SingleTestInProgress = false;
            PBM.SingleTestInProgress = false;
            RBKM.SingleTestInProgress = false;
            TBM.SingleTestInProgress = false;

            SK.AutoTestInProgress = false;
            EK.AutoTestInProgress = false;
            DK.AutoTestInProgress = false;
            PB.AutoTestInProgress = false;
            WP.AutoTestInProgress = false;
            WR.AutoTestInProgress = false;
            TB.AutoTestInProgress = false;
            RBG.AutoTestInProgress = false;
            RBK.AutoTestInProgress = false;
            SKM.AutoTestInProgress = false;
            DKM.AutoTestInProgress = false;
            EKM.AutoTestInProgress = false;
            PBM.AutoTestInProgress = false;
            RBKM.AutoTestInProgress = false;
            TBM.AutoTestInProgress = false;

            SK.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            EK.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            DK.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            PB.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            WP.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            WR.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            TB.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            RBG.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            RBK.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            SKM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            DKM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            EKM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            PBM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            RBKM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            TBM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;

            // A new measurement object drops the last test's voltages and status text instead of
            // clearing each value.
            MeasurementAktortest = new MeasurementDataAktortest();

            // Clearing first leaves the reset notice as the only ticker entry.
            MessageTicker.Clear();
            MessageTicker.NewMessage(strTXTReset, StateIcons.info);

        }
        #endregion

        #region InitializeActuatorsData
        /// <summary>
        /// Starts the init query unless one is already running. The BackgroundWorkerLock resource
        /// flag is the guard, so a reset click during init only resets the display and does not
        /// queue a second query. The completion handler frees the flag again.
        /// </summary>
        private void InitActuatorsData()
        {
            if (((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree == true)
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
                
                // Handlers are attached only when the worker is first created, so repeated inits
                // do not run the completion logic more than once.
                if (InitialWorker == null)
                {
                    InitialWorker = new BackgroundWorker();
                    InitialWorker.WorkerReportsProgress = true;
                    InitialWorker.WorkerSupportsCancellation = true;
                    InitialWorker.DoWork += InitialWorker_DoWork;
                    InitialWorker.RunWorkerCompleted += InitialWorker_RunWorkerCompleted;
                }

                InitialWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the UI thread because the worker was started from it. It frees all three lock
        /// flags and resets the display, then opens the test UI only for a well-formed response.
        /// Every other outcome leaves the UI reset with the no-actuator-test error.
        /// </summary>
        private void InitialWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree = true;
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerAutoTestLock"]).IsFree = true;

                // This reset also sets both stop signals and collapses the rows. The success
                // branch below must therefore reopen the rows and set ActuatorTestAvailable
                // itself.
                ResetTest();

                // check communication errors
                if (e.Result == null)
                {
                    MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.error);
                    return;
                }

                CommunicationResult objResult = e.Result as CommunicationResult;
                if (objResult.ResultState >= 0)
                {
                    // The response is accepted only as exactly five characters, that is two
                    // two-character hex tokens separated by a space. The second token is read as
                    // the gear count: "01 04" gives 4, and "01 03" gives 3, which disables SK and
                    // SKM.
                    if (objResult.Result.Trim().Length == 5)
                    {
                        ActuatorTestAvailable = true;
                        ActuatorsRow.Height = new GridLength(340.0);
                        ButtonsRow.Height = new GridLength(80.0);

                        string[] stSplittData = objResult.Result.Trim().Split(' ');
                        iNrOfGears = Converter.strHex2Int32(stSplittData[1], Endian.nondefined);

                        MessageTicker.Clear();
                        // deactivate 4gear actors
                        if (iNrOfGears != 4)
                        {
                            SK.IsAvailable = false;
                            SKM.IsAvailable = false;

                            MessageTicker.NewMessage(strTXTActuatorTestFreeGear3, StateIcons.info); 
                        }
                        else
                        {
                            MessageTicker.NewMessage(strTXTActuatorTestFreeGear4, StateIcons.info);
                        }

                        return;
                    }
                    else
                    {
                        // A response with a non-negative state but another length counts as "no
                        // actuator test possible".
                        ResetTest();
                        MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.error);
                        return;
                    }
                }

                // something went wrong
                ResetTest();
                MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.error);
                return;
            }
            catch (Exception e1)
            {
                // Any exception while evaluating the result is logged and ends in the same reset
                // and error message as a failed query.
                new Logger().Log(e1);

                ResetTest();
                MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.error);
                return;
            }
        }

        /// <summary>
        /// Runs on a pool thread. It first waits, in 500 ms steps, for existing single-test and
        /// auto-test workers to finish. The sleep runs at least once per existing worker even if
        /// that worker is idle. ResetTest has already signalled both to stop, so the wait is
        /// bounded by their shutdown sequences.
        /// </summary>
        private void InitialWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (SingelTestWorker != null)
                {
                    do
                        Thread.Sleep(500);
                    while (SingelTestWorker.IsBusy);
                }
                if (AutoTestWorker != null)
                {
                    do
                        Thread.Sleep(500);
                    while (AutoTestWorker.IsBusy);
                }


                // The same "04 00" request is what the test workers use to deactivate all
                // actuators. Its response is ignored here, and the 200 ms pause separates it from
                // the query.
                string stEmptyRequest = "04 00";

                Communication objCommunication = new Communication();
                objCommunication.DataPoll(null, stEmptyRequest);
                Thread.Sleep(200);

                // The query bytes depend on the hardware type reported by the controller: DW3ES
                // gets its own request, and every other type gets the default.
                string stRequest = "01 01 03 2C A4";
                ECUHardwareTyp iHardware = objCommunication.GetHardwareInfo();
                if (iHardware == ECUHardwareTyp.DW3ES)
                {
                    stRequest = "01 01 04 2C 54";
                }

                CommunicationResult objResult = objCommunication.DataPoll(null, stRequest);

                // The raw CommunicationResult is passed on unchanged, and
                // InitialWorker_RunWorkerCompleted parses it.
                e.Result = objResult;
            }
            catch (Exception e1)
            {
                new Logger().Log(e1);
                e.Result = null;
            }
        }
        #endregion

        #region Single tests of actuators
        /// <summary>
        /// A valve button acts as a toggle. While any single test runs, a click on any valve only
        /// signals that test to stop, and the clicked valve is not started. While the auto test
        /// runs, clicks are ignored.
        /// </summary>
        private void StartFinishSingleTest(SolenoidCoils singleTestObject)
        {
            if (((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree == false)
            {
                SingleTestStopRequested.Set();
                return;
            }

            if (((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerAutoTestLock"]).IsFree == false)
            {
                return;
            }

            StartSingleTest(singleTestObject);

        }

        /// <summary>
        /// Takes the single-test lock before anything else, so a second click while this test runs
        /// goes down the stop path in StartFinishSingleTest. The worker shares
        /// TestWorker_ProgressChanged with the auto test.
        /// </summary>
        private void StartSingleTest(SolenoidCoils singleTestObject)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree = false;
            
            if (SingelTestWorker == null)
            {
                SingelTestWorker = new BackgroundWorker();
                SingelTestWorker.WorkerReportsProgress = true;
                SingelTestWorker.WorkerSupportsCancellation = true;
                SingelTestWorker.ProgressChanged += TestWorker_ProgressChanged;
                SingelTestWorker.DoWork += SingelTestWorker_DoWork;
                SingelTestWorker.RunWorkerCompleted += SingelTestWorker_RunWorkerCompleted;
            }

            // The stop signal has to be cleared before the worker starts. ResetTest, Unloaded and
            // the previous stop click leave it set, and then the polling loop would end after its
            // first pass.
            SingleTestStopRequested.Reset();
            InformMVsSingleTestStartet(singleTestObject);
            // The ticker is cleared so that the start, status and deactivation messages of this
            // test stand alone.
            MessageTicker.Clear();

            // Builds the start command and chooses activeCoil in one switch, so the request and
            // the coil that receives the results always match. For example, SolenoidCoils.WP gives
            // "04 25" with activeCoil = WP.
            SingleTestStartRequest = "04 ";
            switch (singleTestObject)
            {
                case SolenoidCoils.DK: SingleTestStartRequest = SingleTestStartRequest + reqDK;
                    activeCoil = DK;
                    break;
                case SolenoidCoils.DKM: SingleTestStartRequest = SingleTestStartRequest + reqDKM;
                    activeCoil = DKM;
                    break;
                case SolenoidCoils.EK: SingleTestStartRequest = SingleTestStartRequest + reqEK;
                    activeCoil = EK;
                    break;
                case SolenoidCoils.EKM: SingleTestStartRequest = SingleTestStartRequest + reqEKM;
                    activeCoil = EKM;
                    break;
                case SolenoidCoils.PB: SingleTestStartRequest = SingleTestStartRequest + reqPB;
                    activeCoil = PB;
                    break;
                case SolenoidCoils.PBM: SingleTestStartRequest = SingleTestStartRequest + reqPBM;
                    activeCoil = PBM;
                    break;
                case SolenoidCoils.RBG: SingleTestStartRequest = SingleTestStartRequest + reqRBG;
                    activeCoil = RBG;
                    break;
                case SolenoidCoils.RBK: SingleTestStartRequest = SingleTestStartRequest + reqRBK;
                    activeCoil = RBK;
                    break;
                case SolenoidCoils.RBKM: SingleTestStartRequest = SingleTestStartRequest + reqRBKM;
                    activeCoil = RBKM;
                    break;
                case SolenoidCoils.SK: SingleTestStartRequest = SingleTestStartRequest + reqSK;
                    activeCoil = SK;
                    break;
                case SolenoidCoils.SKM: SingleTestStartRequest = SingleTestStartRequest + reqSKM;
                    activeCoil = SKM;
                    break;
                case SolenoidCoils.TB: SingleTestStartRequest = SingleTestStartRequest + reqTB;
                    activeCoil = TB;
                    break;
                case SolenoidCoils.TBM: SingleTestStartRequest = SingleTestStartRequest + reqTBM;
                    activeCoil = TBM;
                    break;
                case SolenoidCoils.WP: SingleTestStartRequest = SingleTestStartRequest + reqWP;
                    activeCoil = WP;
                    break;
                case SolenoidCoils.WR: SingleTestStartRequest = SingleTestStartRequest + reqWR;
                    activeCoil = WR;
                    break;
                // For an enum value without a case, the lock is released and no worker is started,
                // so the next click starts a test normally.
                default:
                    ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree = true;
                    this.activeCoil = null;

                    StopAllAnimations();

                    MessageTicker.Clear();
                    MessageTicker.NewMessage(strTXTUnknownMV, StateIcons.error);
                    return;
            }

            SingelTestWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Every coil is told which coil is under test and that a single test is running, not only
        /// the selected one. The completion handlers clear the flag on all fifteen again.
        /// </summary>
        private void InformMVsSingleTestStartet(SolenoidCoils singleTestObject)
        {
            SK.SingleTestIdent = singleTestObject;
            EK.SingleTestIdent = singleTestObject;
            DK.SingleTestIdent = singleTestObject;
            PB.SingleTestIdent = singleTestObject;
            WP.SingleTestIdent = singleTestObject;
            WR.SingleTestIdent = singleTestObject;
            TB.SingleTestIdent = singleTestObject;
            RBG.SingleTestIdent = singleTestObject;
            RBK.SingleTestIdent = singleTestObject;
            SKM.SingleTestIdent = singleTestObject;
            DKM.SingleTestIdent = singleTestObject;
            EKM.SingleTestIdent = singleTestObject;
            PBM.SingleTestIdent = singleTestObject;
            RBKM.SingleTestIdent = singleTestObject;
            TBM.SingleTestIdent = singleTestObject;

            SK.SingleTestInProgress = true;
            EK.SingleTestInProgress = true;
            DK.SingleTestInProgress = true;
            PB.SingleTestInProgress = true;
            WP.SingleTestInProgress = true;
            WR.SingleTestInProgress = true;
            TB.SingleTestInProgress = true;
            RBG.SingleTestInProgress = true;
            RBK.SingleTestInProgress = true;
            SKM.SingleTestInProgress = true;
            DKM.SingleTestInProgress = true;
            EKM.SingleTestInProgress = true;
            PBM.SingleTestInProgress = true;
            RBKM.SingleTestInProgress = true;
            TBM.SingleTestInProgress = true;
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends, whether it finished its loop or returned
        /// early because deactivation failed. It frees the lock first, so another test can start
        /// even if a later step throws.
        /// </summary>
        private void SingelTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree = true;

                MessageTicker.NewMessage(strTXTAktorSingleTestStop, StateIcons.info);

                // The voltage readouts go back to Idle so that values from the last poll no longer
                // look current.
                MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Idle;
                MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Idle;

                SK.SingleTestInProgress = false;
                EK.SingleTestInProgress = false;
                DK.SingleTestInProgress = false;
                PB.SingleTestInProgress = false;
                WP.SingleTestInProgress = false;
                WR.SingleTestInProgress = false;
                TB.SingleTestInProgress = false;
                RBG.SingleTestInProgress = false;
                RBK.SingleTestInProgress = false;
                SKM.SingleTestInProgress = false;
                DKM.SingleTestInProgress = false;
                EKM.SingleTestInProgress = false;
                PBM.SingleTestInProgress = false;
                RBKM.SingleTestInProgress = false;
                TBM.SingleTestInProgress = false;

                this.activeCoil = null;

                StopAllAnimations();
            }
            catch (Exception e1)
            {
                new Logger().Log(e1);
            }
        }

        /// <summary>
        /// Order of steps: wait 1.2 s, send "04 00", wait 1.2 s, report code 10. If the controller
        /// does not confirm deactivation, the worker stops here and the coil is never started.
        /// Otherwise it sends SingleTestStartRequest, reports code 20, waits 1.2 s and polls until
        /// stopped, then deactivates again.
        /// </summary>
        private void SingelTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string stRequestStopActors = "04 00";
            bool GoBackupActive = true;

            Communication objCommunication = new Communication();
            BackgroundWorker worker = sender as BackgroundWorker;

            Thread.Sleep(1200);
            CommunicationResult objResult = objCommunication.DataPoll(null, stRequestStopActors);

            Thread.Sleep(1200);
            worker.ReportProgress(10, objResult);

            if (CheckDeactivateActors(objResult) == false)
            {
                return;
            }

            // By default the state window is polled with "12 23" and reported as code 23. For
            // DW3ES hardware the "12 46" request is used and reported as code 46, so
            // ProgressChanged picks the matching window parser.
            VDT.DiagnosticLayer.Defines.ECUHardwareTyp hardwareTyp = VDT.DiagnosticLayer.Defines.ECUHardwareTyp.DWE;
            string stRequestStateAktor2WH = "12 46";
            string stRequestStateAktor4WH = "12 23";
            ECUHardwareTyp iHardware = objCommunication.GetHardwareInfo();
            if (iHardware == ECUHardwareTyp.DW3ES)
            {
                stRequestStateAktor4WH = stRequestStateAktor2WH;
                hardwareTyp = ECUHardwareTyp.DW3ES;
            }

            objResult = objCommunication.DataPoll(null, SingleTestStartRequest);
            worker.ReportProgress(20, objResult);

            Thread.Sleep(1200);
            // The stop flag is checked before the poll, so one more poll is sent and reported
            // after a stop request. Each pass sleeps 500 ms, so stopping takes up to about 0.5 s
            // plus that poll and then 2.4 s for the deactivation sequence.
            do
            {
                if (SingleTestStopRequested.IsSet)
                {
                    GoBackupActive = false;
                }

                objResult = objCommunication.DataPoll(null, stRequestStateAktor4WH);
                if (hardwareTyp == ECUHardwareTyp.DWE)
                    worker.ReportProgress(23, objResult);
                else
                    worker.ReportProgress(46, objResult);

                Thread.Sleep(500);
            }
            while (GoBackupActive);


            Thread.Sleep(1200);
            objResult = objCommunication.DataPoll(null, stRequestStopActors);
            worker.ReportProgress(10, objResult);

            Thread.Sleep(1200);
        }
        /// <summary>
        /// Deactivation counts as confirmed only for ResultState &gt;= 0 or exactly -100, a
        /// non-null response and exactly six space-separated tokens whose sixth is "13". For
        /// example, "A B C D E 13" gives true, while five tokens or a sixth token "12" give false.
        /// A null result throws inside the try, is logged and gives false.
        /// </summary>
        private bool CheckDeactivateActors(CommunicationResult result)
        {
            try
            {
                if (result.ResultState >= 0 || result.ResultState == -100)
                {
                    if (result.Result != null)
                    {
                        string[] stSplittData = result.Result.Trim().Split(' ');
                        if (stSplittData.Length == 6)
                        {
                            if (stSplittData[5] == "13")
                            {
                                return true;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception e)
            {
                new Logger().Log(e);
                return false;
            }
        }

        /// <summary>
        /// Sets the display state of all fifteen coils to Off. Called on every deactivation report
        /// and when a test ends, so no coil keeps showing its active state.
        /// </summary>
        private void StopAllAnimations()
        {
            SK.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            EK.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            DK.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            PB.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            WP.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            WR.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            TB.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            RBG.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            RBK.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            SKM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            DKM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            EKM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            PBM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            RBKM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
            TBM.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.Off;
        }

        /// <summary>
        /// Only 0x00, 0x20, 0x30 and 0x80 count as good. These are the codes whose texts report
        /// correct operation. Every other value, including 0xFF, counts as a fault.
        /// </summary>
        private bool GetAktorStatus(int Status)
        {
            try
            {
                switch (Status)
                {
                    case 0x00:
                        return true;
                    case 0x20:
                        return true;
                    case 0x30:
                        return true;
                    case 0x80:
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                new Logger().Log(e);
                return false;
            }
        }

        /// <summary>
        /// Maps a status code to its localized text. Any code without a case, for example 0x07 or
        /// 0x28, gets the generic unknown-status text.
        /// </summary>
        private string GetAktorStatusText(int Status)
        {
            try
            {
                switch (Status)
                {
                    case 0x00:
                        return strTXTMVstatus_0h;
                    case 0x01:
                        return strTXTMVstatus_1h;
                    case 0x02:
                        return strTXTMVstatus_2h;
                    case 0x03:
                        return strTXTMVstatus_3h;
                    case 0x04:
                        return strTXTMVstatus_4h;
                    case 0x05:
                        return strTXTMVstatus_5h;
                    case 0x06:
                        return strTXTMVstatus_6h;
                    case 0x10:
                        return strTXTMVstatus_10h;
                    case 0x12:
                        return strTXTMVstatus_12h;
                    case 0x14:
                        return strTXTMVstatus_14h;
                    case 0x16:
                        return strTXTMVstatus_16h;
                    case 0xFF:
                        return strTXTMVstatus_FFh;
                    case 0x20:
                        return strTXTMVstatus_20h;
                    case 0x21:
                        return strTXTMVstatus_21h;
                    case 0x22:
                        return strTXTMVstatus_22h;
                    case 0x23:
                        return strTXTMVstatus_23h;
                    case 0x24:
                        return strTXTMVstatus_24h;
                    case 0x25:
                        return strTXTMVstatus_25h;
                    case 0x26:
                        return strTXTMVstatus_26h;
                    case 0x27:
                        return strTXTMVstatus_27h;
                    case 0x30:
                        return strTXTMVstatus_30h;
                    case 0x31:
                        return strTXTMVstatus_31h;
                    case 0x32:
                        return strTXTMVstatus_32h;
                    case 0x33:
                        return strTXTMVstatus_33h;
                    case 0x34:
                        return strTXTMVstatus_34h;
                    case 0x80:
                        return strTXTMVstatus_80h;
                    case 0x81:
                        return strTXTMVstatus_81h;
                    case 0x82:
                        return strTXTMVstatus_82h;
                    default:
                        return strTXTMVstatus_unknown;
                }
            }
            catch (Exception e)
            {
                new Logger().Log(e);
                return "Unkown error";
            }
        }

        /// <summary>
        /// Shows the active state for the given coil: the nine coils without the M suffix get
        /// SolenoidGearState1 and the six M-suffixed ones get SolenoidState1. The checks compare
        /// references against the coil properties, so null or any other instance leaves every state
        /// unchanged.
        /// </summary>
        private void StartAnimation(SolenoidCoil coil)
        {
            if (coil == SK)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidGearState1;

            if (coil == DK)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidGearState1;

            if (coil == EK)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidGearState1;

            if (coil == PB)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidGearState1;

            if (coil == WP)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidGearState1;

            if (coil == WR)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidGearState1;

            if (coil == TB)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidGearState1;

            if (coil == RBG)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidGearState1;

            if (coil == RBK)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidGearState1;

            if (coil == SKM)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidState1;

            if (coil == DKM)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidState1;

            if (coil == EKM)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidState1;

            if (coil == PBM)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidState1;

            if (coil == RBKM)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidState1;

            if (coil == TBM)
                coil.State = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState.SolenoidState1;
        }
        #endregion

        #region Automatic test of actuators
        /// <summary>
        /// Marks the auto test as busy, which makes valve clicks do nothing until
        /// AutoTestWorker_RunWorkerCompleted frees the flag. The stop signal is reset and
        /// activeCoil cleared here. The worker's first code-99 report sets activeCoil before any
        /// start result arrives.
        /// </summary>
        private void StartAutoTest()
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerAutoTestLock"]).IsFree = false;
            
            if (AutoTestWorker == null)
            {
                AutoTestWorker = new BackgroundWorker();
                AutoTestWorker.WorkerReportsProgress = true;
                AutoTestWorker.WorkerSupportsCancellation = true;
                AutoTestWorker.ProgressChanged += TestWorker_ProgressChanged;
                AutoTestWorker.DoWork += AutoTestWorker_DoWork;
                AutoTestWorker.RunWorkerCompleted += AutoTestWorker_RunWorkerCompleted;
            }

            AutoTestStopRequested.Reset();
            this.activeCoil = null;

            StopAllAnimations();
            MessageTicker.Clear();
            MessageTicker.NewMessage(strTXTAktorAutoTestStart, StateIcons.info);

            AutoTestWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Tests the coils in this fixed order: SK, DK, EK, PB, WP, SKM, DKM, EKM, PBM, WR, TB,
        /// RBG, RBK, TBM, RBKM. SK and SKM are skipped unless iNrOfGears is 4. Before each
        /// TestAktor call a code-99 report with the coil name moves activeCoil, so the following
        /// results land on the right coil.
        /// </summary>
        private void AutoTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string stRequestStopActors = "04 00";

            Communication objCommunication = new Communication();
            BackgroundWorker worker = sender as BackgroundWorker;

            // SK is not preceded by a stop check because it comes first. A stop before the worker
            // reaches it is only noticed inside TestAktor's polling loop.
            if (iNrOfGears == 4)
            {
                worker.ReportProgress(99, "SK");
                TestAktor(worker, "SK", objCommunication);
            }

            // Each later coil checks the stop signal first. After a stop all remaining coils are
            // skipped, but the final deactivation below still runs.
            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "DK");
                TestAktor(worker, "DK", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "EK");
                TestAktor(worker, "EK", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "PB");
                TestAktor(worker, "PB", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "WP");
                TestAktor(worker, "WP", objCommunication);
            }

            if (iNrOfGears == 4)
            {
                if (AutoTestStopRequested.IsSet == false)
                {
                    worker.ReportProgress(99, "SKM");
                    TestAktor(worker, "SKM", objCommunication);
                }
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "DKM");
                TestAktor(worker, "DKM", objCommunication);
            }
            
            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "EKM");
                TestAktor(worker, "EKM", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "PBM");
                TestAktor(worker, "PBM", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "WR");
                TestAktor(worker, "WR", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "TB");
                TestAktor(worker, "TB", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "RBG");
                TestAktor(worker, "RBG", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "RBK");
                TestAktor(worker, "RBK", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "TBM");
                TestAktor(worker, "TBM", objCommunication);
            }

            if (AutoTestStopRequested.IsSet == false)
            {
                worker.ReportProgress(99, "RBKM");
                TestAktor(worker, "RBKM", objCommunication);
            }

            // Always ends with one "04 00" deactivation and a code-10 report, whether the run
            // finished or was stopped, followed by a 1.2 s pause.
            CommunicationResult objResult = objCommunication.DataPoll(null, stRequestStopActors);
            worker.ReportProgress(10, objResult);

            Thread.Sleep(1200);
        }

        /// <summary>
        /// Mirrors the single-test completion handler. It frees the auto-test lock, posts the end
        /// message, idles the voltage readouts, clears the per-coil flags and activeCoil, and
        /// switches off all coil states.
        /// </summary>
        private void AutoTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerAutoTestLock"]).IsFree = true;

                MessageTicker.NewMessage(strTXTAktorAutoTestStop, StateIcons.info);

                MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Idle;
                MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Idle;

                SK.SingleTestInProgress = false;
                EK.SingleTestInProgress = false;
                DK.SingleTestInProgress = false;
                PB.SingleTestInProgress = false;
                WP.SingleTestInProgress = false;
                WR.SingleTestInProgress = false;
                TB.SingleTestInProgress = false;
                RBG.SingleTestInProgress = false;
                RBK.SingleTestInProgress = false;
                SKM.SingleTestInProgress = false;
                DKM.SingleTestInProgress = false;
                EKM.SingleTestInProgress = false;
                PBM.SingleTestInProgress = false;
                RBKM.SingleTestInProgress = false;
                TBM.SingleTestInProgress = false;

                this.activeCoil = null;

                StopAllAnimations();
            }
            catch (Exception e1)
            {
                new Logger().Log(e1);
            }
        }


        /// <summary>
        /// Tests one coil in this order: wait 1.2 s, deactivate, wait 1.2 s, report code 10, wait
        /// 0.8 s, send the start request, report code 20, wait 1.2 s, then up to 16 state polls 500
        /// ms apart. Unlike the single test, a failed deactivation does not abort. The fixed waits
        /// add up to about 4.4 + 8 = 12.4 s per coil, plus communication time.
        /// </summary>
        private void TestAktor(BackgroundWorker worker, string actualCoil, Communication objCommunication)
        {
            string stRequestStopActors = "04 00";

            Thread.Sleep(1200);
            CommunicationResult objResult = objCommunication.DataPoll(null, stRequestStopActors);

            Thread.Sleep(1200);
            worker.ReportProgress(10, objResult);

            // The same hardware choice as in the single test: "12 23" reported as code 23, or "12
            // 46" reported as code 46 on DW3ES.
            VDT.DiagnosticLayer.Defines.ECUHardwareTyp hardwareTyp = VDT.DiagnosticLayer.Defines.ECUHardwareTyp.DWE;
            string stRequestStateAktor2WH = "12 46";
            string stRequestStateAktor4WH = "12 23";
            ECUHardwareTyp iHardware = objCommunication.GetHardwareInfo();
            if (iHardware == ECUHardwareTyp.DW3ES)
            {
                stRequestStateAktor4WH = stRequestStateAktor2WH;
                hardwareTyp = ECUHardwareTyp.DW3ES;
            }

            Thread.Sleep(800);
            objResult = objCommunication.DataPoll(null, GetStartRequest(actualCoil));
            worker.ReportProgress(20, objResult);

            Thread.Sleep(1200);
            // The stop check sits between the poll and its report, so the poll made right after a
            // stop is discarded rather than shown. The loop runs at most 16 times even without a
            // stop.
            for (int i = 0; i < 16; i++)
            {
                objResult = objCommunication.DataPoll(null, stRequestStateAktor4WH);

                if (AutoTestStopRequested.IsSet == true)
                {
                    break;
                }

                if (hardwareTyp == ECUHardwareTyp.DWE)
                    worker.ReportProgress(23, objResult);
                else
                    worker.ReportProgress(46, objResult);

                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Builds the start command from a coil name, for example "PBM" gives "04 0D". A null or
        /// unlisted name leaves just "04 " with its trailing space, and that is sent as it is.
        /// </summary>
        private string GetStartRequest(string coil)
        {
            string stRequest = "04 ";
            if (coil != null)
            {
                switch (coil)
                {
                    case "DK":
                        stRequest = stRequest + reqDK;
                        break;
                    case "DKM":
                        stRequest = stRequest + reqDKM;
                        break;
                    case "EK":
                        stRequest = stRequest + reqEK;
                        break;
                    case "EKM":
                        stRequest = stRequest + reqEKM;
                        break;
                    case "PB":
                        stRequest = stRequest + reqPB;
                        break;
                    case "PBM":
                        stRequest = stRequest + reqPBM;
                        break;
                    case "RBG":
                        stRequest = stRequest + reqRBG;
                        break;
                    case "RBK":
                        stRequest = stRequest + reqRBK;
                        break;
                    case "RBKM":
                        stRequest = stRequest + reqRBKM;
                        break;
                    case "SK":
                        stRequest = stRequest + reqSK;
                        break;
                    case "SKM":
                        stRequest = stRequest + reqSKM;
                        break;
                    case "TB":
                        stRequest = stRequest + reqTB;
                        break;
                    case "TBM":
                        stRequest = stRequest + reqTBM;
                        break;
                    case "WP":
                        stRequest = stRequest + reqWP;
                        break;
                    case "WR":
                        stRequest = stRequest + reqWR;
                        break;
                }
            }
            return stRequest;
        }

        #endregion

        #region Thread Interfacing
        /// <summary>
        /// Runs on the UI thread for both test workers and sorts each report by its progress code.
        /// Code 99 carries a coil name, and codes 10, 20, 23 and 46 carry a CommunicationResult. An
        /// unlisted code passes through without any effect.
        /// </summary>
        private void TestWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int progress = e.ProgressPercentage;

            // if answer equal 99 the user state holds receiver object
            if (progress == 99)
            {
                string actualcoil = (string)e.UserState;
                if (actualcoil == "SK") activeCoil = SK;
                if (actualcoil == "DK") activeCoil = DK;
                if (actualcoil == "EK") activeCoil = EK;
                if (actualcoil == "PB") activeCoil = PB;
                if (actualcoil == "WP") activeCoil = WP;
                if (actualcoil == "SKM") activeCoil = SKM;
                if (actualcoil == "DKM") activeCoil = DKM;
                if (actualcoil == "EKM") activeCoil = EKM;
                if (actualcoil == "PBM") activeCoil = PBM;
                if (actualcoil == "WR") activeCoil = WR;
                if (actualcoil == "TB") activeCoil = TB;
                if (actualcoil == "RBG") activeCoil = RBG;
                if (actualcoil == "RBK") activeCoil = RBK;
                if (actualcoil == "TBM") activeCoil = TBM;
                if (actualcoil == "RBKM") activeCoil = RBKM; 
                return;
            }

            // A hard cast: the non-99 codes are always sent with a CommunicationResult as user
            // state.
            CommunicationResult result = (CommunicationResult)e.UserState;

            #region deactivate actuators
            // Animations stop on every deactivation report, confirmed or not. Only the ticker
            // message depends on CheckDeactivateActors.
            if (progress == 10)
            {
                StopAllAnimations();
                if (CheckDeactivateActors(result) == true)
                {
                    MessageTicker.NewMessage(strTXTAktorStopOK, StateIcons.ok);
                    return;
                }
                else
                {
                    MessageTicker.NewMessage(strTXTAktorStopNotOKtNotpossible, StateIcons.error);
                    return;
                }
            }
            #endregion

            #region start actuator AND evaluate state
            if (progress == 20)
            {
                // The start message with the coil's name is posted before the response is checked,
                // so it appears even when the start failed.
                MessageTicker.NewMessage(strTXTAktorStart + " " + activeCoil.Name, StateIcons.info);

                // start of activator was valid
                if (result.ResultState >= 0)
                {
                    if (result.Result != null)
                    {
                        string[] stSplittData = result.Result.Trim().Split(' ');

                        if (stSplittData != null)
                        {
                            if (stSplittData.Length == 2)
                            {
                                // Only a two-token response counts as a started coil. The
                                // animation begins before the status byte in the second token is
                                // judged, so the coil shows as active even when that status is a
                                // fault.
                                StartAnimation(activeCoil);

                                // evaluation of clutch actuators
                                if (activeCoil == SK ||
                                    activeCoil == DK ||
                                    activeCoil == EK ||
                                    activeCoil == PB ||
                                    activeCoil == WP ||
                                    activeCoil == WR ||
                                    activeCoil == TB ||
                                    activeCoil == RBG ||
                                    activeCoil == RBK)
                                {
                                    // For the nine coils without the M suffix, the second token is
                                    // read as hex and judged with GetAktorStatus. For example, "xx
                                    // 20" gives 0x20, which shows an OK icon with its text, while
                                    // "xx 21" gives 0x21, which shows an error icon with the
                                    // cable-break text.
                                    int tempValue = Converter.strHex2Int32(stSplittData[1], Endian.nondefined);
                                    if (GetAktorStatus(tempValue) == true)
                                    {
                                        MessageTicker.NewMessage(GetAktorStatusText(tempValue), StateIcons.ok);
                                        activeCoil.IconState = SolenoidStateIcons.OK;
                                    }
                                    else
                                    {
                                        MessageTicker.NewMessage(GetAktorStatusText(tempValue), StateIcons.error);
                                        activeCoil.IconState = SolenoidStateIcons.Error;
                                    }
                                }
                                else
                                {
                                    // evaluatiion of sense line
                                    int tempValue = Converter.strHex2Int32(stSplittData[1], Endian.nondefined);
                                    // For the M-suffixed coils only 0xFF, the not-ready code, is
                                    // an error at start. Any other value shows the waiting message
                                    // and leaves the icon Idle until a state-window poll decides
                                    // it.
                                    if (tempValue == 0xFF)
                                    {
                                        MessageTicker.NewMessage(GetAktorStatusText(tempValue), StateIcons.error);
                                        activeCoil.IconState = SolenoidStateIcons.Error;
                                    }
                                    else
                                    {
                                        MessageTicker.NewMessage(strTXTAktorSensorWait, StateIcons.info);
                                        activeCoil.IconState = SolenoidStateIcons.Idle;
                                    }
                                }
                            }
                            else
                            {
                                // A non-null response with a token count other than two means the
                                // start was not accepted, so the coil is marked as failed.
                                MessageTicker.NewMessage(strTXTAktorStartNotpossible, StateIcons.error);
                                activeCoil.IconState = SolenoidStateIcons.Error;
                            }
                        }
                        else
                        {
                            MessageTicker.NewMessage(strTXTAktorStartNotpossible, StateIcons.error);
                            activeCoil.IconState = SolenoidStateIcons.Error;
                        }
                    }
                    else
                    {
                        MessageTicker.NewMessage(strTXTAktorStartNotpossible, StateIcons.error);
                        activeCoil.IconState = SolenoidStateIcons.Error;
                    }
                }
                else
                {
                    MessageTicker.NewMessage(strTXTAktorStartNotpossible, StateIcons.error);
                    activeCoil.IconState = SolenoidStateIcons.Error;
                }
                return;
            }
            #endregion

            #region evaluate sensor state 2WH
            // Code 23 is a poll parsed by MeasurementWindow23h from the raw response text. A valid
            // window stores the status icon and text, then both integrator voltages as integer
            // hundredths with DisplayScaling 100. For example, 1.579 V becomes 157 and shows as
            // 1.57, because the cast truncates.
            if (progress == 23)
            {
                // receiving sensor state was valid
                if (result.ResultState >= 0)
                {
                    if (result.Result != null)
                    {
                        MeasurementWindow23h MW23H = new MeasurementWindow23h();
                        MW23H.MeasurementWindow = result.Result;

                        // IsdSOK only decides the DS text and whether the status icon and message
                        // are updated. The voltage update and the sense-line check below run for
                        // any valid window.
                        if (MW23H.DataIsValid == true)
                        {
                            if (MW23H.IsdSOK == true)
                            {
                                MeasurementAktortest.DS = "OK";

                                if (MW23H.IsAktorStatusOK == true)
                                {
                                    activeCoil.IconState = SolenoidStateIcons.OK;
                                    MessageTicker.UpdateMessage(GetAktorStatusText(MW23H.AktorStatus), StateIcons.ok);
                                }
                                else
                                {
                                    activeCoil.IconState = SolenoidStateIcons.Error;
                                    MessageTicker.UpdateMessage(GetAktorStatusText(MW23H.AktorStatus), StateIcons.error);
                                }
                            }
                            else
                            {
                                MeasurementAktortest.DS = "error";
                            }

                            MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Ok;
                            MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Ok;
                            MeasurementAktortest.SpannungIntegrierer1.DisplayScaling = 100.0;
                            MeasurementAktortest.SpannungIntegrierer2.DisplayScaling = 100.0;
                            MeasurementAktortest.SpannungIntegrierer1.Value = (int)(MW23H.VoltageIgr1 * 100.0);
                            MeasurementAktortest.SpannungIntegrierer2.Value = (int)(MW23H.VoltageIgr2 * 100.0);

                            // evaluation of sense line state
                            if (activeCoil == SKM ||
                                activeCoil == DKM ||
                                activeCoil == EKM ||
                                activeCoil == PBM ||
                                activeCoil == TBM ||
                                activeCoil == RBKM)
                            {
                                // The sense line passes if either voltage lies strictly between
                                // 1.2 and 2.0. For example, Igr1 = 1.5 passes even when Igr2 = 0,
                                // while Igr1 = 1.2 with Igr2 = 2.0 fails because both bounds are
                                // excluded. This check comes after the status update, so for these
                                // six coils its icon and message replace the status ones.
                                if (((MW23H.VoltageIgr1 > 1.2) && (MW23H.VoltageIgr1 < 2.0)) ||
                                    ((MW23H.VoltageIgr2 > 1.2) && (MW23H.VoltageIgr2 < 2.0)))
                                {
                                    activeCoil.IconState = SolenoidStateIcons.OK;
                                    MessageTicker.UpdateMessage(strTXTAktorSensorOK, StateIcons.ok);
                                }
                                else
                                {
                                    activeCoil.IconState = SolenoidStateIcons.Error;
                                    MessageTicker.UpdateMessage(strTXTAktorSensorNotOK, StateIcons.error);
                                }
                            }
                        }
                        else
                        {
                            // An invalid window marks the voltages OptionallyNotAvailable rather
                            // than Idle and goes through UpdateMessage, like the valid-window
                            // messages.
                            MeasurementAktortest.DS = "n.a.";
                            MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.OptionallyNotAvailable;
                            MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.OptionallyNotAvailable;
                            activeCoil.IconState = SolenoidStateIcons.Idle;
                            MessageTicker.UpdateMessage(strTXTAktorSensorUnknown, StateIcons.info);
                        }
                    }
                    else
                    {
                        // For a null response and for a negative ResultState below, the voltages
                        // go Idle and the "cannot evaluate" text is posted with NewMessage instead
                        // of UpdateMessage. Repeated failed polls therefore each post a new ticker
                        // entry.
                        MeasurementAktortest.DS = "n.a.";
                        MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Idle;
                        MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Idle;
                        activeCoil.IconState = SolenoidStateIcons.Idle;
                        MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.info);
                    }
                }
                else
                {
                    MeasurementAktortest.DS = "n.a.";
                    MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Idle;
                    MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Idle;
                    activeCoil.IconState = SolenoidStateIcons.Idle;
                    MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.info);
                }
            }
            #endregion

            #region evaluate sensor state 4
            // Code 46 follows the same steps as code 23, but parses the response with
            // MeasurementWindow46h. This path is taken for DW3ES hardware.
            if (progress == 46)
            {
                // receiving sensor state was valid
                if (result.ResultState >= 0)
                {
                    if (result.Result != null)
                    {
                        MeasurementWindow46h MW46H = new MeasurementWindow46h();
                        MW46H.MeasurementWindow = result.Result;

                        if (MW46H.DataIsValid == true)
                        {
                            if (MW46H.IsdSOK == true)
                            {
                                MeasurementAktortest.DS = "OK";

                                if (MW46H.IsAktorStatusOK == true)
                                {
                                    activeCoil.IconState = SolenoidStateIcons.OK;
                                    MessageTicker.UpdateMessage(GetAktorStatusText(MW46H.AktorStatus), StateIcons.ok);
                                }
                                else
                                {
                                    activeCoil.IconState = SolenoidStateIcons.Error;
                                    MessageTicker.UpdateMessage(GetAktorStatusText(MW46H.AktorStatus), StateIcons.error);
                                }
                            }
                            else
                            {
                                MeasurementAktortest.DS = "error";
                            }

                            MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Ok;
                            MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Ok;
                            MeasurementAktortest.SpannungIntegrierer1.DisplayScaling = 100.0;
                            MeasurementAktortest.SpannungIntegrierer2.DisplayScaling = 100.0;
                            MeasurementAktortest.SpannungIntegrierer1.Value = (int)(MW46H.VoltageIgr1 * 100.0);
                            MeasurementAktortest.SpannungIntegrierer2.Value = (int)(MW46H.VoltageIgr2 * 100.0);

                            // evaluation of sense line state
                            if (activeCoil == SKM ||
                                activeCoil == DKM ||
                                activeCoil == EKM ||
                                activeCoil == PBM ||
                                activeCoil == TBM ||
                                activeCoil == RBKM)
                            {
                                if (((MW46H.VoltageIgr1 > 1.2) && (MW46H.VoltageIgr1 < 2.0)) ||
                                    ((MW46H.VoltageIgr2 > 1.2) && (MW46H.VoltageIgr2 < 2.0)))
                                {
                                    activeCoil.IconState = SolenoidStateIcons.OK;
                                    MessageTicker.UpdateMessage(strTXTAktorSensorOK, StateIcons.ok);
                                }
                                else
                                {
                                    activeCoil.IconState = SolenoidStateIcons.Error;
                                    MessageTicker.UpdateMessage(strTXTAktorSensorNotOK, StateIcons.error);
                                }
                            }
                        }
                        else
                        {
                            MeasurementAktortest.DS = "n.a.";
                            MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.OptionallyNotAvailable;
                            MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.OptionallyNotAvailable;
                            activeCoil.IconState = SolenoidStateIcons.Idle;
                            MessageTicker.UpdateMessage(strTXTAktorSensorUnknown, StateIcons.info);
                        }
                    }
                    else
                    {
                        MeasurementAktortest.DS = "n.a.";
                        MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Idle;
                        MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Idle;
                        activeCoil.IconState = SolenoidStateIcons.Idle;
                        MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.info);
                    }
                }
                else
                {
                    MeasurementAktortest.DS = "n.a.";
                    MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Idle;
                    MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Idle;
                    activeCoil.IconState = SolenoidStateIcons.Idle;
                    MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.info);
                }
            }
            #endregion

        }
        #endregion

        #region button click event handler (Actuators)
        // event handler for clicking on actuators
        private void Button_MV_Click(object sender, RoutedEventArgs e)
        {
            // Maps the clicked button's Name to its coil, so each button's Name in the markup must
            // match one of these strings. A button with any other Name does nothing.
            string btName = ((Button)sender).Name;
            switch (btName)
            {
                case "Button_MV_SK": StartFinishSingleTest(SolenoidCoils.SK); break;
                case "Button_MV_SKM": StartFinishSingleTest(SolenoidCoils.SKM); break;
                case "Button_MV_DK": StartFinishSingleTest(SolenoidCoils.DK); break;
                case "Button_MV_DKM": StartFinishSingleTest(SolenoidCoils.DKM); break;
                case "Button_MV_EK": StartFinishSingleTest(SolenoidCoils.EK); break;
                case "Button_MV_EKM": StartFinishSingleTest(SolenoidCoils.EKM); break;
                case "Button_MV_PB": StartFinishSingleTest(SolenoidCoils.PB); break;
                case "Button_MV_PBM": StartFinishSingleTest(SolenoidCoils.PBM); break;
                case "Button_MV_WP": StartFinishSingleTest(SolenoidCoils.WP); break;
                case "Button_MV_WR": StartFinishSingleTest(SolenoidCoils.WR); break;
                case "Button_MV_TB": StartFinishSingleTest(SolenoidCoils.TB); break;
                case "Button_MV_TBM": StartFinishSingleTest(SolenoidCoils.TBM); break;
                case "Button_MV_RBG": StartFinishSingleTest(SolenoidCoils.RBG); break;
                case "Button_MV_RBK": StartFinishSingleTest(SolenoidCoils.RBK); break;
                case "Button_MV_RBKM": StartFinishSingleTest(SolenoidCoils.RBKM); break;
            }
        }
        #endregion

        #region button click event handler (Buttons)
        /// <summary>
        /// Goes straight to StartAutoTest, which runs a new auto test on every click without
        /// checking any lock flag.
        /// </summary>
        private void AutoTestButton_Click(object sender, RoutedEventArgs e)
        {
            StartAutoTest();
        }

        /// <summary>
        /// Resets first, which signals any running test to stop, then asks the controller again. If
        /// an init is still running, InitActuatorsData ignores the second request and the earlier
        /// init's result is shown.
        /// </summary>
        private void ResetTestButton_Click(object sender, RoutedEventArgs e)
        {
            ResetTest();
            InitActuatorsData();
        }
        #endregion

    }
}
