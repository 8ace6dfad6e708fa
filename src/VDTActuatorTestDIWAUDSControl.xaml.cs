/*
 * Runs actuator tests on ten solenoid coils over a diagnostic communication layer and shows the
 * results in a message ticker and on one SolenoidCoil object per coil. A coil button starts a
 * single test and the AutoTest button starts a fixed sequence. Each runs on a reused
 * BackgroundWorker that sends hex request strings, polls '22 D0 00' and passes each answer to
 * SendReportWorker, which reads fixed character offsets and reports to the UI thread through
 * ReportProgress. Two ManualResetEventSlim flags carry stop requests into the workers, and two
 * lock objects from the control's resources keep the two test kinds apart.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using VDT;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Converter;
using ZenririxDiagnosticThemes.Measurement;
using ZenririxDiagnosticThemes;
using VDT.BasicApplicationLayer.IO.Logging;

namespace CallaRel.Pages
{
    public partial class VDTActuatorTestDIWAUDSControl : UserControl
    {
        #region DependecyProperty

        //SK
        public static readonly DependencyProperty SKProperty =
            DependencyProperty.Register(
            "SK",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        /// <summary>
        /// The ten coil properties share one pattern. Each is a dependency property registered with
        /// metadata but no default value, so it holds null until the constructor assigns a new
        /// SolenoidCoil. Most methods here use these properties without a null check, so the
        /// constructor must assign them before anything else touches them.
        /// </summary>
        public SolenoidCoil SK
        {
            // GetValue returns object and the cast accepts null or a SolenoidCoil. SetValue checks
            // the value against the registered property type, so no other type can be stored under
            // this key.
            get { return (SolenoidCoil)GetValue(SKProperty); }
            set { SetValue(SKProperty, value); }
        }

        //DK
        public static readonly DependencyProperty DKProperty =
            DependencyProperty.Register(
            "DK",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        /// <summary>
        /// The name string passed to Register must match the CLR property name, here and for every
        /// other coil, so that XAML and bindings resolve the same property.
        /// </summary>
        public SolenoidCoil DK
        {
            get { return (SolenoidCoil)GetValue(DKProperty); }
            set { SetValue(DKProperty, value); }
        }

        //EK
        public static readonly DependencyProperty EKProperty =
            DependencyProperty.Register(
            "EK",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        public SolenoidCoil EK
        {
            get { return (SolenoidCoil)GetValue(EKProperty); }
            set { SetValue(EKProperty, value); }
        }

        //PB
        public static readonly DependencyProperty PBProperty =
            DependencyProperty.Register(
            "PB",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        public SolenoidCoil PB
        {
            get { return (SolenoidCoil)GetValue(PBProperty); }
            set { SetValue(PBProperty, value); }
        }

        //WP
        public static readonly DependencyProperty WPProperty =
            DependencyProperty.Register(
            "WP",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        public SolenoidCoil WP
        {
            get { return (SolenoidCoil)GetValue(WPProperty); }
            set { SetValue(WPProperty, value); }
        }

        //WR
        public static readonly DependencyProperty WRProperty =
            DependencyProperty.Register(
            "WR",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        public SolenoidCoil WR
        {
            get { return (SolenoidCoil)GetValue(WRProperty); }
            set { SetValue(WRProperty, value); }
        }

        //EO
        public static readonly DependencyProperty EOProperty =
            DependencyProperty.Register(
            "EO",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        public SolenoidCoil EO
        {
            get { return (SolenoidCoil)GetValue(EOProperty); }
            set { SetValue(EOProperty, value); }
        }

        //TB
        public static readonly DependencyProperty TBProperty =
            DependencyProperty.Register(
            "TB",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        public SolenoidCoil TB
        {
            get { return (SolenoidCoil)GetValue(TBProperty); }
            set { SetValue(TBProperty, value); }
        }

        //RBG
        public static readonly DependencyProperty RBGProperty =
            DependencyProperty.Register(
            "RBG",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        public SolenoidCoil RBG
        {
            get { return (SolenoidCoil)GetValue(RBGProperty); }
            set { SetValue(RBGProperty, value); }
        }

        //RBK
        public static readonly DependencyProperty RBKProperty =
            DependencyProperty.Register(
            "RBK",
            typeof(SolenoidCoil),
            typeof(VDTActuatorTestDIWAUDSControl), new UIPropertyMetadata());

        public SolenoidCoil RBK
        {
            get { return (SolenoidCoil)GetValue(RBKProperty); }
            set { SetValue(RBKProperty, value); }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Project type handed to the constructor. ResetTest compares it with HC11_DIWA7 and
        /// HC11_DIWA3 to set which coils are available. Any other value marks all ten coils as not
        /// available.
        /// </summary>
        private VDT.DiagnosticLayer.Defines.ProjectTyp objActualProject;

        /// <summary>
        /// Message ID of the last ticker entry a worker reported, shared by both ProgressChanged
        /// handlers. A report with the same ID as the previous one replaces that entry through
        /// UpdateMessage instead of adding a new line. It starts at zero, which no report uses, so
        /// the first worker message always adds an entry.
        /// </summary>
        private int LastMessageID = 0x0000;

        /// <summary>
        /// Report kinds passed to SendReportWorker to choose how a CommunicationResult is read:
        /// start answer, measurement answer or stop answer. They are only compared inside that
        /// method and never reach the UI thread.
        /// </summary>
        private int ProgressId_StartTest = 10;
        private int ProgressId_Measurement = 11;
        private int ProgressId_StopTest = 12;

        /// <summary>
        /// These values go into the ProgressPercentage argument of ReportProgress, where they act
        /// as a payload kind and not as a percent. Kind 1 carries a ProgressContainer_Message, kind
        /// 2 a ProgressContainer_Solenoid. Kind 3 carries no state and switches all coils off, but
        /// only the AutoTest handler has a branch for it.
        /// </summary>
        private int ProgressTyp_Message = 0x01;
        private int ProgressTyp_MVvisual = 0x02;
        private int ProgressTyp_MVdeactivate = 0x03;

        #region Language

        /// <summary>
        /// German defaults for every ticker text. GetMessageTexts overwrites them from the
        /// localized resources on each Loaded event, so these values are seen only before the
        /// control is first loaded.
        /// </summary>
        private string TXT_SingleTest_Finished = "Einzel Magnetventil Test beendet!";
        private string TXT_SingleTest_ErrorComLayerStart =
            "Allgemeiner Fehler in Kommunikation. Der Aktortest konnte nicht gestartet werden!";
        private string TXT_SingleTest_ErrorComLayerPoll =
            "Allgemeiner Fehler in Kommunikation. Die Magentventildaten können nicht abgefragt werden!";
        private string TXT_SingleTest_ErrorComLayerStop =
            "Allgemeiner Fehler in Kommunikation. Der Aktortest konnte nicht beendet werden!";
        private string TXT_SingleTest_PollError = "Das Magnetventil kann nicht bewertet werden!";
        /// <summary>
        /// TXT_SingleTest_ErrorMV is shown when a start is answered with ResultState -100 (message
        /// 102), and TXT_SingleTest_StopError when a stop is answered with -100 (message 201).
        /// </summary>
        private string TXT_SingleTest_ErrorMV = "Das Magnetventil konnte nicht angesprochen werden! ";
        private string TXT_SingleTest_StopError = "Das Magnetventil konnte nicht ausgeschaltet werden! ";
        private string TXT_SingleTest_Stop = "Das Magnetventil wurde ausgeschaltet!  ";
        private string TXT_SingleTest_StartMV_Takten = "Das Magnetventil wird getaktet: ";
        private string TXT_SingleTest_StartMV_Regeln = "Das Magnetventil wird geregelt: ";
        private string TXT_SingleTest_StartMV_Einschalten = "Das Magnetventil wurde eingeschaltet: ";
        /// <summary>
        /// Both AutoTest texts are posted straight to the ticker from the UI thread: the start text
        /// by StartAutoTest, the finish text by AutoTestWorker_RunWorkerCompleted. Neither changes
        /// LastMessageID.
        /// </summary>
        private string TXT_AutoTest_Finish = "Der Autotest wurde beendet!  ";
        private string TXT_AutoTest_Start = "Der Autotest wurde gestartet!  ";
        /// <summary>
        /// State texts for the function byte of a measurement answer: 00 selects Ausschalten, 01
        /// Einschalten, 02 Takten and 03 Regeln.
        /// </summary>
        private string TXT_State_Takten = "Status: getaktet";
        private string TXT_State_Regeln = "Status regelt";
        private string TXT_State_Einschalten = "Status eingeschaltet";
        private string TXT_State_Ausschalten = "Status ausgeschaltet";
        /// <summary>
        /// Prefixes combined into measurement messages: the voltage prefix for ID 105, the error
        /// and reasons prefixes for 106, and the not-possible and reasons prefixes for 107.
        /// </summary>
        private string TXT_MV_Voltage = "Versorgungsspannung: ";
        private string TXT_MV_Error = "Fehler an Magnetventil!";
        private string TXT_MV_TestNotPossible = "Der Aktortest konnte nicht gestartet werden!";
        private string TXT_MV_Reasons = "Ursache: ";
        /// <summary>
        /// Texts for the not-supported byte of a measurement answer. SendReportWorker maps the
        /// codes 11, 12 and B0 to B4 to these, and any of them stops both test kinds.
        /// </summary>
        private string TXT_MV_NotSupported_11 = "Der Aktortest wird in dieser ECU Version nicht unterstützt!";
        private string TXT_MV_NotSupported_12 = "Das Magnetventil wird in dieser ECU Version nicht unterstützt!";
        private string TXT_MV_NotSupported_B0 = "Der interne Sicherheitsschalter ist nicht geschlossen!";
        private string TXT_MV_NotSupported_B1 = "Die Motordrehzahl ist zu hoch!";
        private string TXT_MV_NotSupported_B2 = "Die Motordrehzahlsensor ist defekt!";
        private string TXT_MV_NotSupported_B3 = "Getriebe ist nicht in Neutral!";
        private string TXT_MV_NotSupported_B4 = "Die Versorgungsspannung liegt außerhalb des zulässigen Bereichs.";
        /// <summary>
        /// Texts for the error byte of a measurement answer. The suffix of each name is the
        /// two-character code it matches in SendReportWorker. E0 is used for any nonzero code not
        /// in the list.
        /// </summary>
        private string TXT_MV_Error_10 = "Kurzschluss nach Masse an der Arbeitsspule";
        private string TXT_MV_Error_11 = "Kurzschluss nach Masse am Masseanschluss der Arbeitsspule";
        private string TXT_MV_Error_12 = "Kurzschluss nach Masse am Versorgungsanschluss der Arbeitsspule";
        private string TXT_MV_Error_15 = "Kurzschluss nach Masse an der Messspule";
        private string TXT_MV_Error_16 = "Kurzschluss nach Masse am Masseanschluss an der Messspule";
        private string TXT_MV_Error_17 = "Kurzschluss nach Masse am Versorgungsanschluss an der Messspule";
        private string TXT_MV_Error_20 = "Kurzschluss nach Versorgungsspannung an der Arbeitsspule";
        private string TXT_MV_Error_21 = "Kurzschluss nach Versorgungsspannung am Masseanschluss der Arbeitsspule";
        private string TXT_MV_Error_22 =
            "Kurzschluss nach Versorgungsspannung am Versorgungsanschluss der Arbeitsspule";
        private string TXT_MV_Error_25 = "Kurzschluss nach Versorgungsspannung an der Messspule";
        private string TXT_MV_Error_26 =
            "Kurzschluss nach Versorgungsspannung am Masseanschluss an der Messspule";
        private string TXT_MV_Error_27 =
            "Kurzschluss nach Versorgungsspannung am Versorgungsanschluss an der Messspule";
        private string TXT_MV_Error_30 = "Leitungsunterbrechung an der Arbeitsspule";
        private string TXT_MV_Error_31 = "Übergangswiderstand an der Arbeitsspule";
        private string TXT_MV_Error_35 = "Leitungsunterbrechung an der Messspule";
        private string TXT_MV_Error_36 = "Übergangswiderstand an der Messspule";
        private string TXT_MV_Error_37 = "Unbekannter Fehler an der Messspule";
        private string TXT_MV_Error_40 = "Kurzschluss der Leitungen gegeneinander an der Arbeitsspule";
        private string TXT_MV_Error_45 = "Kurzschluss der Leitungen gegeneinander an der Messspule";
        private string TXT_MV_Error_50 = "Unzulässige Bestromung der Arbeitsspule im ausgeschalteten Zustand";
        private string TXT_MV_Error_E0 = "Unbekannter Fehler ";

        #endregion

        #region SingleTest

        /// <summary>
        /// Stop flag for the single-coil test. The UI thread sets it on a second button press or in
        /// ResetTest. SendReportWorker sets it from the worker thread on a start failure, a poll
        /// failure or a coil error. The worker loop checks IsSet after each poll, and
        /// StartSingleTest clears it before each run, so a flag left set from earlier never ends a
        /// new run at once.
        /// </summary>
        private System.Threading.ManualResetEventSlim SingleTestStopRequested =
            new System.Threading.ManualResetEventSlim(false);

        /// <summary>
        /// Built on the UI thread by StartSingleTest before the worker starts. The worker reads it
        /// both to start the coil and to derive the matching stop request from the identifier
        /// inside it.
        /// </summary>
        private string SingleTestStartRequest = "";

        /// <summary>
        /// Created on the first single test and reused after that. The null check in
        /// StartSingleTest keeps its event handlers from being attached a second time.
        /// </summary>
        private BackgroundWorker SingelTestWorker;

        #endregion

        #region AutoTest

        /// <summary>
        /// Stop flag for the automatic sequence. It is set by the AutoTest button while a run is
        /// active, by ResetTest, and by SendReportWorker when a coil reports a not-supported
        /// reason. AutoTestWorker_DoWork checks it between coils, and TestMV checks it between the
        /// two phases of one coil.
        /// </summary>
        private System.Threading.ManualResetEventSlim AutoTestStopRequested =
            new System.Threading.ManualResetEventSlim(false);

        /// <summary>
        /// Created on the first AutoTest and reused, with the same null check as SingelTestWorker.
        /// </summary>
        private BackgroundWorker AutoTestWorker;

        /// <summary>
        /// Copy of EO.IsAvailable taken on the UI thread in StartAutoTest. The worker uses this
        /// copy to decide whether to test EO, so it never reads the coil object from its own
        /// thread.
        /// </summary>
        private bool EOisAvailable = false;

        #endregion

        #endregion

        //************************************************************************

        #region INIT

        /// <summary>
        /// Constructor
        /// </summary>
        public VDTActuatorTestDIWAUDSControl(VDT.DiagnosticLayer.Defines.ProjectTyp actualProject)
        {
            // InitializeComponent must run first. It creates MV_Takten, MV_Regeln and
            // MessageTicker and fills the Resources dictionary that the two lock lookups below
            // read.
            InitializeComponent();

            // Stored before ResetTest runs at the end of the constructor, because ResetTest reads
            // it to set availability.
            this.objActualProject = actualProject;

            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree = true;
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerAutoTestLock"]).IsFree = true;

            // The coils are created before ResetTest and before any radio button handler that
            // setting IsChecked may raise, because those paths use the coil properties directly.
            this.SK = new SolenoidCoil();
            this.DK = new SolenoidCoil();
            this.EK = new SolenoidCoil();
            this.PB = new SolenoidCoil();
            this.WP = new SolenoidCoil();
            this.WR = new SolenoidCoil();
            this.EO = new SolenoidCoil();
            this.TB = new SolenoidCoil();
            this.RBG = new SolenoidCoil();
            this.RBK = new SolenoidCoil();

            // Each object gets the enum value of its own coil.
            this.SK.SolenoidIdent = SolenoidCoils.SK;
            this.DK.SolenoidIdent = SolenoidCoils.DK;
            this.EK.SolenoidIdent = SolenoidCoils.EK;
            this.PB.SolenoidIdent = SolenoidCoils.PB;
            this.WP.SolenoidIdent = SolenoidCoils.WP;
            this.WR.SolenoidIdent = SolenoidCoils.WR;
            this.EO.SolenoidIdent = SolenoidCoils.EO;
            this.TB.SolenoidIdent = SolenoidCoils.TB;
            this.RBG.SolenoidIdent = SolenoidCoils.RBG;
            this.RBK.SolenoidIdent = SolenoidCoils.RBK;

            // CanBeControlled is true for SK, DK, EK, PB, TB and RBK and false for WP, WR, EO and
            // RBG. The CanControl arguments hard-coded in AutoTestWorker_DoWork follow the same
            // split, so a change here needs the same change there.
            this.SK.CanBeControlled = true;
            this.DK.CanBeControlled = true;
            this.EK.CanBeControlled = true;
            this.PB.CanBeControlled = true;
            this.WP.CanBeControlled = false;
            this.WR.CanBeControlled = false;
            this.EO.CanBeControlled = false;
            this.TB.CanBeControlled = true;
            this.RBG.CanBeControlled = false;
            this.RBK.CanBeControlled = true;

            // Runs here once and again on every Loaded and Unloaded event, so the start state is
            // the same whichever of these comes first.
            this.ResetTest();
        }

        /// <summary>
        /// On page loaded via navigation service.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The texts are reloaded on every Loaded event, so a change of UI culture between
            // navigations takes effect when the page is shown again.
            GetMessageTexts();
            // ResetTest sets both stop flags, so a test still running from an earlier visit ends
            // at its next check. The lock objects stay taken until that worker's
            // RunWorkerCompleted frees them.
            this.ResetTest();
        }

        /// <summary>
        /// On page unloaded via navigation service.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the page sets both stop flags through ResetTest. A running worker keeps
            // polling until its next flag check, then sends its stop requests and completes.
            this.ResetTest();
        }

        /// <summary>
        /// Gets the MessageTexts from the resource file in the selected language
        /// </summary>
        private void GetMessageTexts()
        {
            // ResourceManager.GetString without a culture argument looks up the current UI
            // culture. For a key found in no resource set it returns null, which replaces the
            // German default. Concatenating a null text in SendReportWorker adds nothing to the
            // message.
            var localResource = new System.Resources.ResourceManager(
                "VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            this.TXT_SingleTest_Finished = localResource.GetString("Sole_Finished");
            this.TXT_SingleTest_ErrorComLayerStart = localResource.GetString("Sole_NoStart");
            this.TXT_SingleTest_ErrorComLayerPoll = localResource.GetString("Sole_NoReadData");
            this.TXT_SingleTest_ErrorComLayerStop = localResource.GetString("Sole_NoFinish");
            this.TXT_SingleTest_PollError = localResource.GetString("Sole_NoEval");
            this.TXT_SingleTest_ErrorMV = localResource.GetString("Sole_CouldNotAdress");
            this.TXT_SingleTest_StopError = localResource.GetString("Sole_NoDisable");
            this.TXT_SingleTest_Stop = localResource.GetString("Sole_Disabled");
            this.TXT_SingleTest_StartMV_Takten = localResource.GetString("Sole_Clocked");
            this.TXT_SingleTest_StartMV_Regeln = localResource.GetString("Sole_Controlled");
            this.TXT_SingleTest_StartMV_Einschalten = localResource.GetString("Sole_NoDisable");
            this.TXT_AutoTest_Finish = localResource.GetString("Sole_AutoEnd");
            this.TXT_AutoTest_Start = localResource.GetString("Sole_AutoStart");
            this.TXT_State_Takten = localResource.GetString("Sole_StateClocked");
            this.TXT_State_Regeln = localResource.GetString("Sole_StateControlled");
            this.TXT_State_Einschalten = localResource.GetString("Sole_StateActivated");
            this.TXT_State_Ausschalten = localResource.GetString("Sole_StateDisabled");
            this.TXT_MV_Voltage = localResource.GetString("Sole_Voltage");
            this.TXT_MV_Error = localResource.GetString("Sole_Error");
            this.TXT_MV_TestNotPossible = localResource.GetString("Sole_NoTest");
            this.TXT_MV_Reasons = localResource.GetString("Sole_Cause");
            this.TXT_MV_NotSupported_11 = localResource.GetString("Sole_NoSupport1");
            this.TXT_MV_NotSupported_12 = localResource.GetString("Sole_NoSupport2");
            this.TXT_MV_NotSupported_B0 = localResource.GetString("Sole_Safety");
            this.TXT_MV_NotSupported_B1 = localResource.GetString("Sole_EngineSpeed");
            this.TXT_MV_NotSupported_B2 = localResource.GetString("Sole_SpeedSensor");
            this.TXT_MV_NotSupported_B3 = localResource.GetString("Sole_Gearbox");
            this.TXT_MV_NotSupported_B4 = localResource.GetString("Sole_SupplyVoltage");
            this.TXT_MV_Error_10 = localResource.GetString("Sole_Error10");
            this.TXT_MV_Error_11 = localResource.GetString("Sole_Error11");
            this.TXT_MV_Error_12 = localResource.GetString("Sole_Error12");
            this.TXT_MV_Error_15 = localResource.GetString("Sole_Error15");
            this.TXT_MV_Error_16 = localResource.GetString("Sole_Error16");
            this.TXT_MV_Error_17 = localResource.GetString("Sole_Error17");
            this.TXT_MV_Error_20 = localResource.GetString("Sole_Error20");
            this.TXT_MV_Error_21 = localResource.GetString("Sole_Error21");
            this.TXT_MV_Error_22 = localResource.GetString("Sole_Error22");
            this.TXT_MV_Error_25 = localResource.GetString("Sole_Error25");
            this.TXT_MV_Error_26 = localResource.GetString("Sole_Error26");
            this.TXT_MV_Error_27 = localResource.GetString("Sole_Error27");
            this.TXT_MV_Error_30 = localResource.GetString("Sole_Error30");
            this.TXT_MV_Error_31 = localResource.GetString("Sole_Error31");
            this.TXT_MV_Error_35 = localResource.GetString("Sole_Error35");
            this.TXT_MV_Error_36 = localResource.GetString("Sole_Error36");
            this.TXT_MV_Error_37 = localResource.GetString("Sole_Error37");
            this.TXT_MV_Error_40 = localResource.GetString("Sole_Error40");
            this.TXT_MV_Error_45 = localResource.GetString("Sole_Error45");
            this.TXT_MV_Error_50 = localResource.GetString("Sole_Error50");
            this.TXT_MV_Error_E0 = localResource.GetString("Sole_ErrorE0");
        }

        /// <summary>
        /// Reset the test to start-state
        /// </summary>
        public void ResetTest()
        {
            // Setting IsChecked raises the Checked or Unchecked handlers when the state actually
            // changes. Each handler calls SetRegelnTakten, so every coil's ControllIsSelected
            // follows MV_Regeln, which is false after these two lines.
            this.MV_Takten.IsChecked = true;
            this.MV_Regeln.IsChecked = false;

            // Both flags are set, not reset. A running worker stops at its next check, and the
            // next start clears the flag again before it launches a worker.
            SingleTestStopRequested.Set();
            AutoTestStopRequested.Set();

            // HC11_DIWA7 has every coil except EO, HC11_DIWA3 has all ten, and any other project
            // type has none. Every available coil starts at the Idle icon, so an Error icon left
            // by an earlier run is cleared here.
            if (this.objActualProject == VDT.DiagnosticLayer.Defines.ProjectTyp.HC11_DIWA7)
            {
                this.SK.IsAvailable = true;
                this.DK.IsAvailable = true;
                this.EK.IsAvailable = true;
                this.PB.IsAvailable = true;
                this.WP.IsAvailable = true;
                this.WR.IsAvailable = true;
                // EO is the only coil that differs between the two project types. StartAutoTest
                // copies this flag into EOisAvailable to skip EO in the sequence.
                this.EO.IsAvailable = false;
                this.TB.IsAvailable = true;
                this.RBG.IsAvailable = true;
                this.RBK.IsAvailable = true;

                this.SK.IconState = SolenoidStateIcons.Idle;
                this.DK.IconState = SolenoidStateIcons.Idle;
                this.EK.IconState = SolenoidStateIcons.Idle;
                this.PB.IconState = SolenoidStateIcons.Idle;
                this.WP.IconState = SolenoidStateIcons.Idle;
                this.WR.IconState = SolenoidStateIcons.Idle;
                this.EO.IconState = SolenoidStateIcons.NotAvailable;
                this.TB.IconState = SolenoidStateIcons.Idle;
                this.RBG.IconState = SolenoidStateIcons.Idle;
                this.RBK.IconState = SolenoidStateIcons.Idle;
            }
            else if (this.objActualProject == VDT.DiagnosticLayer.Defines.ProjectTyp.HC11_DIWA3)
            {
                this.SK.IsAvailable = true;
                this.DK.IsAvailable = true;
                this.EK.IsAvailable = true;
                this.PB.IsAvailable = true;
                this.WP.IsAvailable = true;
                this.WR.IsAvailable = true;
                this.EO.IsAvailable = true;
                this.TB.IsAvailable = true;
                this.RBG.IsAvailable = true;
                this.RBK.IsAvailable = true;

                this.SK.IconState = SolenoidStateIcons.Idle;
                this.DK.IconState = SolenoidStateIcons.Idle;
                this.EK.IconState = SolenoidStateIcons.Idle;
                this.PB.IconState = SolenoidStateIcons.Idle;
                this.WP.IconState = SolenoidStateIcons.Idle;
                this.WR.IconState = SolenoidStateIcons.Idle;
                this.EO.IconState = SolenoidStateIcons.Idle;
                this.TB.IconState = SolenoidStateIcons.Idle;
                this.RBG.IconState = SolenoidStateIcons.Idle;
                this.RBK.IconState = SolenoidStateIcons.Idle;
            }
            else
            {
                // Any project type other than the two above leaves all ten coils unavailable with
                // the NotAvailable icon.
                this.SK.IsAvailable = false;
                this.DK.IsAvailable = false;
                this.EK.IsAvailable = false;
                this.PB.IsAvailable = false;
                this.WP.IsAvailable = false;
                this.WR.IsAvailable = false;
                this.EO.IsAvailable = false;
                this.TB.IsAvailable = false;
                this.RBG.IsAvailable = false;
                this.RBK.IsAvailable = false;

                this.SK.IconState = SolenoidStateIcons.NotAvailable;
                this.DK.IconState = SolenoidStateIcons.NotAvailable;
                this.EK.IconState = SolenoidStateIcons.NotAvailable;
                this.PB.IconState = SolenoidStateIcons.NotAvailable;
                this.WP.IconState = SolenoidStateIcons.NotAvailable;
                this.WR.IconState = SolenoidStateIcons.NotAvailable;
                this.EO.IconState = SolenoidStateIcons.NotAvailable;
                this.TB.IconState = SolenoidStateIcons.NotAvailable;
                this.RBG.IconState = SolenoidStateIcons.NotAvailable;
                this.RBK.IconState = SolenoidStateIcons.NotAvailable;
            }

            //inform MV (local object) SingleTest finished and possible old results will be deleted
            InformMVsSingleTestFinished(SolenoidCoils.unknown);

            //inform MV (local object) AutoTest finished and possible old results will be deleted
            InformMVsAutoTestFinished();

            //clear the NewsTicker
            this.MessageTicker.Clear();
        }

        #endregion

        #region RadioButtons

        /// <summary>
        /// Took/Control RadioButton "Takten" Control_Checked
        /// </summary>
        private void MV_Takten_Checked(object sender, RoutedEventArgs e)
        {
            // All six radio button handlers call SetRegelnTakten on both Checked and Unchecked, so
            // ControllIsSelected follows MV_Regeln whichever button changes.
            SetRegelnTakten();
        }

        /// <summary>
        /// Took/Control RadioButton "Regeln" Control_Checked
        /// </summary>
        private void MV_Regeln_Checked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        /// <summary>
        /// Took/Control RadioButton "Regeln" Control_UnChecked
        /// </summary>
        private void MV_Regeln_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        /// <summary>
        /// Took/Control RadioButton "Takten" Control_UnChecked
        /// </summary>
        private void MV_Takten_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        /// <summary>
        /// Switch on RadioButton Control_Checked
        /// </summary>
        private void MV_Einschalten_Checked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        /// <summary>
        /// Switch on RadioButton Control_UnChecked
        /// </summary>
        private void MV_Einschalten_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        /// <summary>
        /// Set MagnetValveClass parameter Controll (true if "Regeln" checked)
        /// prepared for future use
        /// </summary>
        private void SetRegelnTakten()
        {
            // Every coil gets the same flag: true only when MV_Regeln is checked, and false for
            // Takten, Einschalten or no choice. The catch logs and swallows any exception, for
            // example if a handler fires before the constructor has assigned the coil properties.
            try
            {
                if (this.MV_Regeln.IsChecked == true)
                {
                    this.SK.ControllIsSelected = true;
                    this.DK.ControllIsSelected = true;
                    this.EK.ControllIsSelected = true;
                    this.PB.ControllIsSelected = true;
                    this.WP.ControllIsSelected = true;
                    this.WR.ControllIsSelected = true;
                    this.EO.ControllIsSelected = true;
                    this.TB.ControllIsSelected = true;
                    this.RBG.ControllIsSelected = true;
                    this.RBK.ControllIsSelected = true;
                }
                else
                {
                    this.SK.ControllIsSelected = false;
                    this.DK.ControllIsSelected = false;
                    this.EK.ControllIsSelected = false;
                    this.PB.ControllIsSelected = false;
                    this.WP.ControllIsSelected = false;
                    this.WR.ControllIsSelected = false;
                    this.EO.ControllIsSelected = false;
                    this.TB.ControllIsSelected = false;
                    this.RBG.ControllIsSelected = false;
                    this.RBK.ControllIsSelected = false;
                }
            }
            catch (Exception loggingException)
            {
                // A new Logger is created for each exception and nothing is rethrown. The radio
                // button keeps its new checked state even when the flags were not updated.
                Logger loggingObject = new Logger();
                loggingObject.Log(loggingException);
            }
        }

        #endregion

        #region SingleTest

        /// <summary>
        /// Single Magnetvalve-Test SK; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_SK_Click(object sender, RoutedEventArgs e)
        {
            // Each coil button passes its own enum value. StartFinishSingleTest decides whether
            // this press starts a test on this coil or stops the single test that is already
            // running.
            StartFinishSingleTest(SolenoidCoils.SK);
        }

        /// <summary>
        /// Single Magnetvalve-Test DK; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_DK_Click(object sender, RoutedEventArgs e)
        {
            StartFinishSingleTest(SolenoidCoils.DK);
        }

        /// <summary>
        /// Single Magnetvalve-Test EK; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_EK_Click(object sender, RoutedEventArgs e)
        {
            StartFinishSingleTest(SolenoidCoils.EK);
        }

        /// <summary>
        /// Single Magnetvalve-Test PB; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_PB_Click(object sender, RoutedEventArgs e)
        {
            StartFinishSingleTest(SolenoidCoils.PB);
        }

        /// <summary>
        /// Single Magnetvalve-Test WP; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_WP_Click(object sender, RoutedEventArgs e)
        {
            StartFinishSingleTest(SolenoidCoils.WP);
        }

        /// <summary>
        /// Single Magnetvalve-Test WR; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_WR_Click(object sender, RoutedEventArgs e)
        {
            StartFinishSingleTest(SolenoidCoils.WR);
        }

        /// <summary>
        /// Single Magnetvalve-Test EO; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_EO_Click(object sender, RoutedEventArgs e)
        {
            StartFinishSingleTest(SolenoidCoils.EO);
        }

        /// <summary>
        /// Single Magnetvalve-Test TB; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_TB_Click(object sender, RoutedEventArgs e)
        {
            StartFinishSingleTest(SolenoidCoils.TB);
        }

        /// <summary>
        /// Single Magnetvalve-Test RBG; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_RBG_Click(object sender, RoutedEventArgs e)
        {
            StartFinishSingleTest(SolenoidCoils.RBG);
        }

        /// <summary>
        /// Single Magnetvalve-Test RBK; Start if not running, Stop if running
        /// </summary>
        private void Button_MV_RBK_Click(object sender, RoutedEventArgs e)
        {
            StartFinishSingleTest(SolenoidCoils.RBK);
        }

        /// <summary>
        /// AutoTest button; Start if not running, Stop if running
        /// </summary>
        private void AutoTest_Click(object sender, RoutedEventArgs e)
        {
            // One button both starts and stops the sequence. StartFinishAutoTest decides which
            // from the state of the two locks.
            StartFinishAutoTest();
        }

        /// <summary>
        /// Reset button handler.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset also works while a test runs. It sets both stop flags and clears the icons and
            // the ticker at once, but the worker may still report a few messages before it
            // completes.
            this.ResetTest();
        }

        /// <summary>
        /// Start oder Stop SingleTest
        /// </summary>
        /// <param name="singleTestObject"></param>
        private void StartFinishSingleTest(SolenoidCoils singleTestObject)
        {
            // There are three outcomes. With both locks free, a test starts on this coil. While a
            // single test runs, the press requests a stop, whichever coil was pressed. While an
            // AutoTest runs and the single lock is free, the press does nothing.
            if (((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree == true)
            {
                if (((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerAutoTestLock"]).IsFree == true)
                {
                    StartSingleTest(singleTestObject);
                }
            }
            else
            {
                // This only sets the flag. SingelTestWorker_RunWorkerCompleted frees the lock
                // later, after the worker has sent its stop request, so another press before then
                // sets the flag again instead of starting a new test.
                SingleTestStopRequested.Set();
            }
        }

        /// <summary>
        /// Starting SingleTest
        /// </summary>
        /// <param name="singleTestObject"></param>
        private void StartSingleTest(SolenoidCoils singleTestObject)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree = false;

            // The lock is taken before anything else, which keeps a second press from starting
            // another run. RunWorkerAsync throws InvalidOperationException if the worker is still
            // busy.
            if (SingelTestWorker == null)
            {
                SingelTestWorker = new BackgroundWorker();
                SingelTestWorker.WorkerReportsProgress = true;
                SingelTestWorker.WorkerSupportsCancellation = true;
                SingelTestWorker.ProgressChanged += new ProgressChangedEventHandler(SingelTestWorker_ProgressChanged);
                SingelTestWorker.DoWork += new DoWorkEventHandler(SingelTestWorker_DoWork);
                SingelTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SingelTestWorker_RunWorkerCompleted);
            }

            //inform MV (local object) SingleTest started and old results will be deleted (funny faces)
            InformMVsSingleTestStartet(singleTestObject);

            //clear the NewsTicker
            MessageTicker.Clear();

            // Cleared right before the worker starts, because ResetTest or an earlier stop left it
            // set. Otherwise the polling loop would end after its first pass.
            SingleTestStopRequested.Reset();

            //Start Singeltest "2F "
            SingleTestStartRequest = "2F ";
            // Maps the coil to its two-byte identifier. The same mapping appears in the stop chain
            // of SingelTestWorker_DoWork and in ReponseToCoil, and all three must stay in step.
            switch (singleTestObject)
            {
                case SolenoidCoils.EK:
                    SingleTestStartRequest += "D0 01 ";
                    break;

                case SolenoidCoils.DK:
                    SingleTestStartRequest += "D0 02 ";
                    break;

                case SolenoidCoils.SK:
                    SingleTestStartRequest += "D0 03 ";
                    break;

                case SolenoidCoils.PB:
                    SingleTestStartRequest += "D0 04 ";
                    break;

                case SolenoidCoils.RBK:
                    SingleTestStartRequest += "D0 05 ";
                    break;

                case SolenoidCoils.TB:
                    SingleTestStartRequest += "D0 06 ";
                    break;

                case SolenoidCoils.WP:
                    SingleTestStartRequest += "D0 07 ";
                    break;

                case SolenoidCoils.WR:
                    SingleTestStartRequest += "D0 08 ";
                    break;

                case SolenoidCoils.RBG:
                    SingleTestStartRequest += "D0 09 ";
                    break;

                case SolenoidCoils.EO:
                    SingleTestStartRequest += "D0 0A ";
                    break;
            }

            // The request is assembled from '2F ', the identifier, '03 ' and a two-character
            // value. For example, TB with Regeln checked gives '2F D0 06 03 03', and with Takten
            // checked '2F D0 06 03 02'. If neither of those two buttons is checked, nothing
            // follows '03 '.
            SingleTestStartRequest = SingleTestStartRequest + "03 ";

            //if Regel checked
            if (this.MV_Regeln.IsChecked == true)
            {
                SingleTestStartRequest = SingleTestStartRequest + "03";
            }
            else
            {
                //if Takten checked
                if (this.MV_Takten.IsChecked == true)
                {
                    SingleTestStartRequest = SingleTestStartRequest + "02";
                }
            }

            // The worker reads SingleTestStartRequest, so the request must be complete before this
            // call. From here on the UI side reaches the worker only through the stop flag.
            SingelTestWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Hauptfunktion: SingeTest
        /// </summary>
        private void SingelTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread, so it must not touch controls or coil objects. It
            // reaches the UI only through SendReportWorker and ReportProgress.
            BackgroundWorker worker = (sender as BackgroundWorker);

            // Stays true until the stop flag is seen inside the polling loop.
            bool bTestRunning = true;

            // A new Communication object is made for each run, and StartCommunication is called
            // before the first DataPoll.
            Communication TestCommunication = new Communication();
            TestCommunication.StartCommunication();

            // SendReportWorker reports the start answer. It sets the stop flag if the start failed
            // with a communication error or with ResultState -100.
            CommunicationResult TestStartResult = TestCommunication.DataPoll(worker, SingleTestStartRequest);

            SendReportWorker(ProgressId_StartTest, TestStartResult, worker);

            // The worker waits one second before the first measurement read.
            System.Threading.Thread.Sleep(1000);

            // This first measurement is polled and reported whatever the start answer was, so the
            // ticker also shows the coil state after a failed start.
            CommunicationResult MeasurementResult = TestCommunication.DataPoll(worker, "22 D0 00");

            SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);

            //if Start-Answer correct, than Communication can be proceed, otherwise finished

            if (TestStartResult.ResultState >= 0 || TestStartResult.ResultState == -100)
            //ResultState = -100,  has start-negativ-response than ProgressID_Measurement shows "...active...99.. (99=>12+12V)"
            {
                TestStartResult.Result.Trim();

                // Only a ResultState of zero or more enters the polling loop. With -100 or any
                // other negative value, the method returns after the single measurement above, and
                // RunWorkerCompleted frees the lock.
                if (TestStartResult.ResultState >= 0)
                {
                    // The loop's only exit is the stop flag. It is set by a second button press,
                    // by ResetTest, or by SendReportWorker on a poll failure, a coil error code or
                    // a not-supported reason. Each pass waits 900 ms and then polls, so one pass
                    // takes 900 ms plus the time of the poll.
                    while (bTestRunning)
                    {
                        System.Threading.Thread.Sleep(900);

                        // Every poll is reported. SendReportWorker runs on this thread, so a stop
                        // flag it sets from this answer is seen by the check just below in the
                        // same pass.
                        MeasurementResult = TestCommunication.DataPoll(worker, "22 D0 00");
                        SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);

                        //somebody request Finish?
                        if (SingleTestStopRequested.IsSet == true)
                        {
                            // One more measurement is polled and reported before the stop request,
                            // so the ticker shows the last state while the coil was still driven.
                            bTestRunning = false;
                            MeasurementResult = TestCommunication.DataPoll(worker, "22 D0 00");
                            SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);

                            //build stopRequest based on lastrequest
                            string StopSingleTestRequest = "2F ";

                            // The stop request is derived from the identifier inside
                            // SingleTestStartRequest. The search strings keep their trailing space
                            // to match the identifier part of the start request. For example, the
                            // start request '2F D0 05 03 02' gives the stop request '2F D0 05 00'.
                            if (SingleTestStartRequest.Contains("D0 01 ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 01 00";
                            }
                            else if (SingleTestStartRequest.Contains("D0 02 ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 02 00";
                            }
                            else if (SingleTestStartRequest.Contains("D0 03 ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 03 00";
                            }
                            else if (SingleTestStartRequest.Contains("D0 04 ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 04 00";
                            }
                            else if (SingleTestStartRequest.Contains("D0 05 ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 05 00";
                            }
                            else if (SingleTestStartRequest.Contains("D0 06 ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 06 00";
                            }
                            else if (SingleTestStartRequest.Contains("D0 07 ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 07 00";
                            }
                            else if (SingleTestStartRequest.Contains("D0 08 ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 08 00";
                            }
                            else if (SingleTestStartRequest.Contains("D0 09 ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 09 00";
                            }
                            else if (SingleTestStartRequest.Contains("D0 0A ") == true)
                            {
                                StopSingleTestRequest = StopSingleTestRequest + "D0 0A 00";
                            }

                            // bTestRunning is already false at this point, so the loop ends after
                            // this request and the worker completes.
                            TestCommunication.DataPoll(worker, StopSingleTestRequest);

                            SendReportWorker(ProgressId_StopTest, MeasurementResult, worker);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load Background information from Hauptfunktion: SingeTest
        /// </summary>
        private void SingelTestWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, so it may update the ticker and the coil objects.
            // ProgressPercentage gives the payload kind: 1 for a message, 2 for a coil update.
            if (e.ProgressPercentage == ProgressTyp_Message)
            {
                ProgressContainer_Message message = e.UserState as ProgressContainer_Message;

                // Consecutive reports with the same ID overwrite one ticker line. For example, IDs
                // 103, 105, 105, 105 give two entries: the start text and one measurement line
                // that is updated twice.
                if (LastMessageID != message.MessageID)
                {
                    MessageTicker.NewMessage(message.Message, message.Icon);
                }
                else
                {
                    MessageTicker.UpdateMessage(message.Message, message.Icon);
                }

                LastMessageID = message.MessageID;
            }
            else if (e.ProgressPercentage == ProgressTyp_MVvisual)
            {
                // SendReportWorker sends a ProgressContainer_Solenoid with this kind; TheCoil in
                // it selects which coil object is updated.
                ProgressContainer_Solenoid visual = e.UserState as ProgressContainer_Solenoid;

                switch (visual.TheCoil)
                {
                    case SolenoidCoils.DK:
                        // An Error icon is sticky: once a coil shows it, later updates leave the
                        // icon alone, so one bad measurement stays visible. Only ResetTest and
                        // StartAutoTest set icons back, while State is updated on every report.
                        if (DK.IconState != SolenoidStateIcons.Error)
                        {
                            DK.IconState = visual.IconState;
                        }
                        DK.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.EK:
                        if (EK.IconState != SolenoidStateIcons.Error)
                        {
                            EK.IconState = visual.IconState;
                        }
                        EK.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.SK:
                        if (SK.IconState != SolenoidStateIcons.Error)
                        {
                            SK.IconState = visual.IconState;
                        }
                        SK.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.EO:
                        if (EO.IconState != SolenoidStateIcons.Error)
                        {
                            EO.IconState = visual.IconState;
                        }
                        EO.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.PB:
                        if (PB.IconState != SolenoidStateIcons.Error)
                        {
                            PB.IconState = visual.IconState;
                        }
                        PB.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.TB:
                        if (TB.IconState != SolenoidStateIcons.Error)
                        {
                            TB.IconState = visual.IconState;
                        }
                        TB.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.WP:
                        if (WP.IconState != SolenoidStateIcons.Error)
                        {
                            WP.IconState = visual.IconState;
                        }
                        WP.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.WR:
                        if (WR.IconState != SolenoidStateIcons.Error)
                        {
                            WR.IconState = visual.IconState;
                        }
                        WR.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.RBG:
                        if (RBG.IconState != SolenoidStateIcons.Error)
                        {
                            RBG.IconState = visual.IconState;
                        }
                        RBG.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.RBK:
                        if (RBK.IconState != SolenoidStateIcons.Error)
                        {
                            RBK.IconState = visual.IconState;
                        }
                        RBK.State = visual.ActivityState;
                        break;

                    // Any value other than the ten coils, such as unknown, changes nothing.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Stop Background information from Hauptfunktion: SingeTest
        /// </summary>
        private void SingelTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork returns, whichever path it took. The finish text
            // goes straight to the ticker and does not change LastMessageID.
            MessageTicker.NewMessage(
                this.TXT_SingleTest_Finished,
                StateIcons.OK);

            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree = true;

            //inform MV (local object) SingleTest finished
            InformMVsSingleTestFinished(SolenoidCoils.unknown);
        }

        /// <summary>
        /// Inform alle MVs about SingleTest started
        /// </summary>
        /// <param name="singleTestObject"></param>
        private void InformMVsSingleTestStartet(SolenoidCoils singleTestObject)
        {
            // Every coil, not only the tested one, gets the tested coil's enum value and
            // SingleTestInProgress. Each coil object therefore knows that a test is running and
            // which coil it concerns.
            this.SK.SingleTestIdent = singleTestObject;
            this.EK.SingleTestIdent = singleTestObject;
            this.DK.SingleTestIdent = singleTestObject;
            this.PB.SingleTestIdent = singleTestObject;
            this.WP.SingleTestIdent = singleTestObject;
            this.WR.SingleTestIdent = singleTestObject;
            this.EO.SingleTestIdent = singleTestObject;
            this.TB.SingleTestIdent = singleTestObject;
            this.RBG.SingleTestIdent = singleTestObject;
            this.RBK.SingleTestIdent = singleTestObject;
            this.SK.SingleTestInProgress = true;
            this.EK.SingleTestInProgress = true;
            this.DK.SingleTestInProgress = true;
            this.PB.SingleTestInProgress = true;
            this.WP.SingleTestInProgress = true;
            this.WR.SingleTestInProgress = true;
            this.EO.SingleTestInProgress = true;
            this.TB.SingleTestInProgress = true;
            this.RBG.SingleTestInProgress = true;
            this.RBK.SingleTestInProgress = true;
        }

        /// <summary>
        /// Inform alle MVs about SingleTest finished
        /// </summary>
        /// <param name="singleTestObject"></param>
        private void InformMVsSingleTestFinished(SolenoidCoils singleTestObject)
        {
            // Clears the in-progress flag and switches every coil State to off. Called from
            // ResetTest and after each single test completes.
            this.SK.SingleTestInProgress = false;
            this.EK.SingleTestInProgress = false;
            this.DK.SingleTestInProgress = false;
            this.PB.SingleTestInProgress = false;
            this.WP.SingleTestInProgress = false;
            this.WR.SingleTestInProgress = false;
            this.EO.SingleTestInProgress = false;
            this.TB.SingleTestInProgress = false;
            this.RBG.SingleTestInProgress = false;
            this.RBK.SingleTestInProgress = false;

            this.SK.State = SolenoidValve.SolenoidState.off;
            this.EK.State = SolenoidValve.SolenoidState.off;
            this.DK.State = SolenoidValve.SolenoidState.off;
            this.PB.State = SolenoidValve.SolenoidState.off;
            this.WP.State = SolenoidValve.SolenoidState.off;
            this.WR.State = SolenoidValve.SolenoidState.off;
            this.EO.State = SolenoidValve.SolenoidState.off;
            this.TB.State = SolenoidValve.SolenoidState.off;
            this.RBG.State = SolenoidValve.SolenoidState.off;
            this.RBK.State = SolenoidValve.SolenoidState.off;
        }

        #endregion

        #region AutoTest

        /// <summary>
        /// Start oder Stop AutoTest
        /// </summary>
        private void StartFinishAutoTest()
        {
            // Works like StartFinishSingleTest: with both locks free the sequence starts, while
            // AutoTest runs the press requests a stop, and while only a single test runs the press
            // does nothing.
            if (((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerAutoTestLock"]).IsFree == true)
            {
                if (((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerSingleTestLock"]).IsFree == true)
                {
                    StartAutoTest();
                }
            }
            else
            {
                // The worker sees the flag at its next check. A phase of TestMV whose start
                // succeeds sleeps 4000 ms in total, so a stop can take several seconds to act.
                AutoTestStopRequested.Set();
            }
        }

        /// <summary>
        /// Starting AutoTest
        /// </summary>
        private void StartAutoTest()
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerAutoTestLock"]).IsFree = false;

            // Created once and reused, with the same null check as SingelTestWorker.
            if (AutoTestWorker == null)
            {
                AutoTestWorker = new BackgroundWorker();
                AutoTestWorker.WorkerReportsProgress = true;
                AutoTestWorker.WorkerSupportsCancellation = true;
                AutoTestWorker.ProgressChanged += new ProgressChangedEventHandler(AutoTestWorker_ProgressChanged);
                AutoTestWorker.DoWork += new DoWorkEventHandler(AutoTestWorker_DoWork);
                AutoTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AutoTestWorker_RunWorkerCompleted);
            }

            //inform MV (local object) AutoTest started
            InformMVsAutoTestStartet();

            // Read here on the UI thread before the worker starts. The icons are reset next
            // because the ProgressChanged handlers never overwrite an Error icon, so a coil that
            // failed in an earlier run would otherwise keep showing Error.
            EOisAvailable = EO.IsAvailable;
            //Restore MV Icons
            SK.IconState = SolenoidStateIcons.Idle;
            DK.IconState = SolenoidStateIcons.Idle;
            EK.IconState = SolenoidStateIcons.Idle;
            PB.IconState = SolenoidStateIcons.Idle;
            WP.IconState = SolenoidStateIcons.Idle;
            WR.IconState = SolenoidStateIcons.Idle;
            // EO keeps NotAvailable when it is unavailable, so the reset does not show it as idle.
            if (EOisAvailable == true)
            {
                EO.IconState = SolenoidStateIcons.Idle;
            }
            else
            {
                EO.IconState = SolenoidStateIcons.NotAvailable;
            }
            TB.IconState = SolenoidStateIcons.Idle;
            RBG.IconState = SolenoidStateIcons.Idle;
            RBK.IconState = SolenoidStateIcons.Idle;

            //clear the NewsTicker
            MessageTicker.Clear();

            // Cleared because ResetTest or an earlier stop left it set. Otherwise the worker would
            // return at its first check without testing any coil.
            AutoTestStopRequested.Reset();

            // Posted straight to the ticker on the UI thread, so it does not touch LastMessageID.
            MessageTicker.NewMessage(
                this.TXT_AutoTest_Start,
                StateIcons.OK);

            AutoTestWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Hauptfunktion: AutoTest
        /// </summary>
        private void AutoTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and tests the coils one after another through TestMV,
            // checking the stop flag before each coil.
            BackgroundWorker worker = (sender as BackgroundWorker);

            Communication TestCommunication = new Communication();
            TestCommunication.StartCommunication();

            #region CLOSE Valve

            // A stop seen before the first request returns without sending any stop request, since
            // no coil has been started yet. Every later stop goes through FinishTest, which sends
            // value 00 for all ten identifiers.
            if (AutoTestStopRequested.IsSet == true)
            {
                return;
            }

            // The worker waits 500 ms before the first coil.
            System.Threading.Thread.Sleep(500);

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            // The sequence runs D0 03 (SK), D0 02 (DK), D0 01 (EK), D0 04 (PB), D0 07 (WP), D0 08
            // (WR), D0 0A (EO, only if available), D0 06 (TB), D0 09 (RBG) and D0 05 (RBK),
            // following the mapping in ReponseToCoil. The boolean argument is CanControl and
            // matches each coil's CanBeControlled from the constructor.
            this.TestMV(TestCommunication, "D0 03", true, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            this.TestMV(TestCommunication, "D0 02", true, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            this.TestMV(TestCommunication, "D0 01", true, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            this.TestMV(TestCommunication, "D0 04", true, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            this.TestMV(TestCommunication, "D0 07", false, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            this.TestMV(TestCommunication, "D0 08", false, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            // EO is skipped when EOisAvailable was false at the start, as on HC11_DIWA7. The stop
            // check after it still runs.
            if (EOisAvailable == true)
            {
                this.TestMV(TestCommunication, "D0 0A", false, worker);
            }

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            this.TestMV(TestCommunication, "D0 06", true, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            this.TestMV(TestCommunication, "D0 09", false, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                FinishTest(TestCommunication, worker);
                return;
            }

            // No stop check follows the last coil. TestMV has already sent a stop request for each
            // phase whose start succeeded. DoWork then returns, and RunWorkerCompleted frees the
            // lock.
            this.TestMV(TestCommunication, "D0 05", true, worker);

            #endregion
        }

        /// <summary>
        /// Load Background information from Hauptfunktion: AutoTest
        /// </summary>
        private void AutoTestWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Handles messages and coil updates like SingelTestWorker_ProgressChanged, plus one
            // more kind. Kind 3, sent by TestMV after each phase, switches every coil State to
            // off.
            if (e.ProgressPercentage == ProgressTyp_Message)
            {
                ProgressContainer_Message message = e.UserState as ProgressContainer_Message;

                // LastMessageID is shared with the single-test handler.
                if (LastMessageID != message.MessageID)
                {
                    MessageTicker.NewMessage(message.Message, message.Icon);
                }
                else
                {
                    MessageTicker.UpdateMessage(message.Message, message.Icon);
                }

                LastMessageID = message.MessageID;
            }
            else if (e.ProgressPercentage == ProgressTyp_MVvisual)
            {
                ProgressContainer_Solenoid visual = e.UserState as ProgressContainer_Solenoid;

                switch (visual.TheCoil)
                {
                    case SolenoidCoils.DK:
                        // As in the single-test handler, an Error icon is never replaced here.
                        if (DK.IconState != SolenoidStateIcons.Error)
                        {
                            DK.IconState = visual.IconState;
                        }
                        DK.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.EK:
                        if (EK.IconState != SolenoidStateIcons.Error)
                        {
                            EK.IconState = visual.IconState;
                        }
                        EK.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.SK:
                        if (SK.IconState != SolenoidStateIcons.Error)
                        {
                            SK.IconState = visual.IconState;
                        }
                        SK.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.EO:
                        if (EO.IconState != SolenoidStateIcons.Error)
                        {
                            EO.IconState = visual.IconState;
                        }
                        EO.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.PB:
                        if (PB.IconState != SolenoidStateIcons.Error)
                        {
                            PB.IconState = visual.IconState;
                        }
                        PB.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.TB:
                        if (TB.IconState != SolenoidStateIcons.Error)
                        {
                            TB.IconState = visual.IconState;
                        }
                        TB.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.WP:
                        if (WP.IconState != SolenoidStateIcons.Error)
                        {
                            WP.IconState = visual.IconState;
                        }
                        WP.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.WR:
                        if (WR.IconState != SolenoidStateIcons.Error)
                        {
                            WR.IconState = visual.IconState;
                        }
                        WR.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.RBG:
                        if (RBG.IconState != SolenoidStateIcons.Error)
                        {
                            RBG.IconState = visual.IconState;
                        }
                        RBG.State = visual.ActivityState;
                        break;

                    case SolenoidCoils.RBK:
                        if (RBK.IconState != SolenoidStateIcons.Error)
                        {
                            RBK.IconState = visual.IconState;
                        }
                        RBK.State = visual.ActivityState;
                        break;

                    default:
                        break;
                }
            }
            else if (e.ProgressPercentage == ProgressTyp_MVdeactivate)
            {
                // Only State is reset, not IconState, so the OK or Error result of each tested
                // coil stays visible while the sequence moves on.
                this.DK.State = SolenoidValve.SolenoidState.off;
                this.EK.State = SolenoidValve.SolenoidState.off;
                this.SK.State = SolenoidValve.SolenoidState.off;
                this.EO.State = SolenoidValve.SolenoidState.off;
                this.PB.State = SolenoidValve.SolenoidState.off;
                this.TB.State = SolenoidValve.SolenoidState.off;
                this.WP.State = SolenoidValve.SolenoidState.off;
                this.WR.State = SolenoidValve.SolenoidState.off;
                this.RBG.State = SolenoidValve.SolenoidState.off;
                this.RBK.State = SolenoidValve.SolenoidState.off;
            }
        }

        /// <summary>
        /// Stop Background information from Hauptfunktion: AutoTest
        /// </summary>
        private void AutoTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread when DoWork returns, after a full sequence or after a stop. It
            // frees the AutoTest lock so that either button can start again.
            MessageTicker.NewMessage(this.TXT_AutoTest_Finish, StateIcons.OK);
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerAutoTestLock"]).IsFree = true;

            //inform MV (local object) AutoTest finished
            InformMVsAutoTestFinished();
        }

        /// <summary>
        /// Eine einzelnes MV wird getestet
        /// </summary>
        /// <param name="objCommunication"></param>
        /// <param name="RequestIOLID"></param>
        private void TestMV(
            Communication objCommunication,
            string RequestIOLID,
            bool CanControl,
            BackgroundWorker worker)
        {
            // In the first phase the coil is started with value 02; for RequestIOLID 'D0 03' the
            // request is '2F D0 03 03 02'. Reporting the start answer sets the single-test stop
            // flag on failure, but that flag does not end the AutoTest.
            CommunicationResult TestStartResult = objCommunication.DataPoll(worker, "2F " + RequestIOLID + " 03 02");
            SendReportWorker(ProgressId_StartTest, TestStartResult, worker);
            // Each request is followed by a 500 ms pause. With a good start the phase sleeps 4000
            // ms in total: two pauses, five polled measurements with 500 ms each, and the pause
            // after the stop request.
            System.Threading.Thread.Sleep(500);

            // The first measurement is read even when the start failed, so the ticker shows the
            // coil's reported state or error.
            CommunicationResult MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
            SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
            System.Threading.Thread.Sleep(500);

            // Start-Antwort ist nicht OK, dann weiter mit Stop, ansonsten andere-Antwort ProgressID_Measurement "active-99-99"
            if (TestStartResult.ResultState >= 0 || TestStartResult.ResultState == -100)
            //ResultState = -100, DiwaS: start-negativ-Antwort ![ProgressID_Measurement "active-99-99"]
            {
                // Only a start with ResultState zero or more gets the five further measurements
                // and a stop request. With -100 or any other failure the phase ends here, since no
                // coil was started.
                if (TestStartResult.ResultState >= 0)
                {
                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // The stop request is the identifier with value 00, for example '2F D0 03 00'.
                    // The report passes the start answer, which is zero or more here, so the
                    // ticker shows the stopped text (ID 202).
                    objCommunication.DataPoll(worker, "2F " + RequestIOLID + " 00");
                    SendReportWorker(ProgressId_StopTest, TestStartResult, worker);
                    System.Threading.Thread.Sleep(500);
                }
            }

            // Reported after the closing phase whether or not it ran, so every coil State shows
            // off before the next phase or coil.
            worker.ReportProgress(ProgressTyp_MVdeactivate);

            //somebody request Finish? Exit
            if (AutoTestStopRequested.IsSet == true)
            {
                // A stop seen between the two phases switches off every identifier through
                // FinishTest and skips the opening phase.
                FinishTest(objCommunication, worker);
                return;
            }

            #region OPEN Valve

            // The second phase runs only for coils that can be controlled, and it uses value 03
            // instead of 02.
            if (CanControl == true)
            {
                TestStartResult = objCommunication.DataPoll(worker, "2F " + RequestIOLID + " 03 03");
                SendReportWorker(ProgressId_StartTest, TestStartResult, worker);
                System.Threading.Thread.Sleep(500);

                MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                System.Threading.Thread.Sleep(500);

                // Unlike the first phase, the five measurements and the stop request here need
                // both a ResultState of zero or more and an answer whose first two characters are
                // '6F'.
                if (TestStartResult.ResultState >= 0 && TestStartResult.Result.Substring(0, 2) == "6F")
                {
                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    MeasurementResult = objCommunication.DataPoll(worker, "22 D0 00");
                    SendReportWorker(ProgressId_Measurement, MeasurementResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // Sends the same stop request as the first phase; the start answer is reported
                    // again as the stop result.
                    objCommunication.DataPoll(worker, "2F " + RequestIOLID + " 00");
                    SendReportWorker(ProgressId_StopTest, TestStartResult, worker);
                    System.Threading.Thread.Sleep(500);
                }
            }

            #endregion

            // Sets every coil State to off after the opening phase. This also happens when the
            // phase was skipped for a coil that cannot be controlled.
            worker.ReportProgress(ProgressTyp_MVdeactivate);
        }

        /// <summary>
        /// Inform alle MVs about AutoTest started
        /// </summary>
        private void InformMVsAutoTestStartet()
        {
            // Sets AutoTestInProgress on all ten coils. StartAutoTest calls this before it resets
            // the icons.
            this.SK.AutoTestInProgress = true;
            this.EK.AutoTestInProgress = true;
            this.DK.AutoTestInProgress = true;
            this.PB.AutoTestInProgress = true;
            this.WP.AutoTestInProgress = true;
            this.WR.AutoTestInProgress = true;
            this.EO.AutoTestInProgress = true;
            this.TB.AutoTestInProgress = true;
            this.RBG.AutoTestInProgress = true;
            this.RBK.AutoTestInProgress = true;
        }

        /// <summary>
        /// Inform alle MVs about AutoTest finished
        /// </summary>
        private void InformMVsAutoTestFinished()
        {
            // Called from RunWorkerCompleted and from ResetTest. Besides clearing the flag, it
            // switches every coil State to off.
            this.SK.AutoTestInProgress = false;
            this.EK.AutoTestInProgress = false;
            this.DK.AutoTestInProgress = false;
            this.PB.AutoTestInProgress = false;
            this.WP.AutoTestInProgress = false;
            this.WR.AutoTestInProgress = false;
            this.EO.AutoTestInProgress = false;
            this.TB.AutoTestInProgress = false;
            this.RBG.AutoTestInProgress = false;
            this.RBK.AutoTestInProgress = false;

            this.SK.State = SolenoidValve.SolenoidState.off;
            this.EK.State = SolenoidValve.SolenoidState.off;
            this.DK.State = SolenoidValve.SolenoidState.off;
            this.PB.State = SolenoidValve.SolenoidState.off;
            this.WP.State = SolenoidValve.SolenoidState.off;
            this.WR.State = SolenoidValve.SolenoidState.off;
            this.EO.State = SolenoidValve.SolenoidState.off;
            this.TB.State = SolenoidValve.SolenoidState.off;
            this.RBG.State = SolenoidValve.SolenoidState.off;
            this.RBK.State = SolenoidValve.SolenoidState.off;
        }

        #endregion

        #region Complete Finish Test

        /// <summary>
        /// Finish Test in Case of STOP Request
        /// </summary>
        private void FinishTest(Communication objCommunication, BackgroundWorker worker)
        {
            // Sends value 00 for all ten identifiers, D0 01 to D0 0A, whether or not a coil was
            // started, and ignores every answer. It runs on the worker thread. An exception from
            // one request is logged, and the requests after it are not sent.
            try
            {
                objCommunication.DataPoll(worker, "2F D0 01 00");
                objCommunication.DataPoll(worker, "2F D0 02 00");
                objCommunication.DataPoll(worker, "2F D0 03 00");
                objCommunication.DataPoll(worker, "2F D0 04 00");
                objCommunication.DataPoll(worker, "2F D0 05 00");
                objCommunication.DataPoll(worker, "2F D0 06 00");
                objCommunication.DataPoll(worker, "2F D0 07 00");
                objCommunication.DataPoll(worker, "2F D0 08 00");
                objCommunication.DataPoll(worker, "2F D0 09 00");
                objCommunication.DataPoll(worker, "2F D0 0A 00");
            }
            catch (Exception loggingException)
            {
                Logger loggingObject = new Logger();
                loggingObject.Log(loggingException);
            }
        }

        #endregion

        #region WorkerSendReport

        /// <summary>
        /// Send Report to User-Interface
        /// </summary>
        private void SendReportWorker(
            int ProgressID,
            CommunicationResult result,
            BackgroundWorker worker)
        {
            // Runs on the worker thread inside DoWork or TestMV. It turns one CommunicationResult
            // into ticker messages and coil updates through ReportProgress and may set the stop
            // flags. Any exception, for example from Substring on an answer shorter than the
            // offsets below expect, is logged and that answer produces no further report.
            try
            {
                //###################### ERROR ###################################################
                if (ProgressID == ProgressId_StartTest)
                {
                    // ResultState -100 counts as an answer that names a failure, any other
                    // negative value as a communication failure, and zero or more as success. All
                    // three branches use this same three-way split.
                    if (result.ResultState >= 0 || result.ResultState == -100)
                    //ResultState = -100, DiwaS: das Magnetventil kann nicht Angesteuert werden
                    {
                        // A start answered with -100 gives message 102 and stops the single test.
                        if (result.ResultState == -100)
                        {
                            ProgressContainer_Message message_Container = new ProgressContainer_Message();
                            message_Container.Icon = StateIcons.Error;
                            message_Container.Message = TXT_SingleTest_ErrorMV;
                            message_Container.MessageID = 102;

                            //Test must be stopped
                            SingleTestStopRequested.Set();

                            worker.ReportProgress(ProgressTyp_Message, message_Container);
                        }
                        else
                        {
                            //Response IOLID for MV + Value
                            string IOLID_Response = result.Result.Substring(3, 5);

                            string StringIOLID = "n.a.";
                            // The answer is read as space-separated two-character hex bytes, three
                            // characters per byte. Substring(3, 5) above takes the second and
                            // third bytes. For example, an answer starting 'XX D0 03' gives 'D0
                            // 03', which ReponseToCoil maps to SK. An unknown identifier keeps the
                            // text 'n.a.'.
                            SolenoidCoils SolenoidCoil = ReponseToCoil(IOLID_Response);
                            switch (SolenoidCoil)
                            {
                                case SolenoidCoils.DK:
                                    StringIOLID = "DK";
                                    break;
                                case SolenoidCoils.EK:
                                    StringIOLID = "EK";
                                    break;
                                case SolenoidCoils.SK:
                                    StringIOLID = "SK";
                                    break;
                                case SolenoidCoils.EO:
                                    StringIOLID = "EO";
                                    break;
                                case SolenoidCoils.PB:
                                    StringIOLID = "PB";
                                    break;
                                case SolenoidCoils.TB:
                                    StringIOLID = "TB";
                                    break;
                                case SolenoidCoils.WP:
                                    StringIOLID = "WP";
                                    break;
                                case SolenoidCoils.WR:
                                    StringIOLID = "WR";
                                    break;
                                case SolenoidCoils.RBG:
                                    StringIOLID = "RBG";
                                    break;
                                case SolenoidCoils.RBK:
                                    StringIOLID = "RBK";
                                    break;
                                case SolenoidCoils.unknown:
                                default:
                                    break;
                            }

                            //Response Function()
                            string Function = result.Result.Substring(12, 2);

                            // Substring(12, 2) is the fifth byte. Codes 01, 02 and 03 pick
                            // TXT_SingleTest_StartMV_Einschalten, _Takten and _Regeln, and any
                            // other code keeps 'n.a.'. For example, fifth byte '02' with
                            // identifier 'D0 06' gives the Takten text followed directly by 'TB'.
                            string StringFunction = "n.a.";
                            if (Function == "01") { StringFunction = TXT_SingleTest_StartMV_Einschalten; }
                            if (Function == "02") { StringFunction = TXT_SingleTest_StartMV_Takten; }
                            if (Function == "03") { StringFunction = TXT_SingleTest_StartMV_Regeln; }

                            ProgressContainer_Message message_Container = new ProgressContainer_Message();
                            message_Container.Icon = StateIcons.OK;
                            message_Container.Message = (StringFunction + StringIOLID);
                            // Every successful start uses ID 103, so two start reports in a row
                            // would update one ticker entry.
                            message_Container.MessageID = 103;
                            worker.ReportProgress(ProgressTyp_Message, message_Container);
                        }
                    }
                    else
                    {
                        // Any other negative ResultState is a communication failure. It gives
                        // message 100 and sets the single-test stop flag, so the polling loop
                        // ends.
                        ProgressContainer_Message message_Container = new ProgressContainer_Message();
                        message_Container.Icon = StateIcons.Error;
                        message_Container.Message = TXT_SingleTest_ErrorComLayerStart;
                        message_Container.MessageID = 100;

                        //Test must be stopped
                        SingleTestStopRequested.Set();

                        worker.ReportProgress(ProgressTyp_Message, message_Container);
                    }
                }

                //###################### FINISH ###################################################
                if (ProgressID == ProgressId_StopTest)
                {
                    // For stop answers, -100 gives message 201, zero or more gives 202, and any
                    // other negative value gives 200. None of these sets a stop flag.
                    if (result.ResultState >= 0 || result.ResultState == -100)
                    //ResultState = -100, DiwaS: das Magnetventil kann nicht Angesteuert werden
                    {
                        if (result.ResultState == -100)
                        {
                            ProgressContainer_Message message_Container = new ProgressContainer_Message();
                            message_Container.Icon = StateIcons.Error;
                            message_Container.Message = TXT_SingleTest_StopError;
                            message_Container.MessageID = 201;
                            worker.ReportProgress(ProgressTyp_Message, message_Container);
                        }
                        else
                        {
                            ProgressContainer_Message message_Container = new ProgressContainer_Message();
                            message_Container.Icon = StateIcons.OK;
                            message_Container.Message = TXT_SingleTest_Stop;
                            message_Container.MessageID = 202;
                            worker.ReportProgress(ProgressTyp_Message, message_Container);
                        }
                    }
                    else
                    {
                        ProgressContainer_Message message_Container = new ProgressContainer_Message();
                        message_Container.Icon = StateIcons.Error;
                        message_Container.Message = TXT_SingleTest_ErrorComLayerStop;
                        message_Container.MessageID = 200;
                        worker.ReportProgress(ProgressTyp_Message, message_Container);
                    }
                }


                //###################### MEASUREMENT ##############################################
                else if (ProgressID == ProgressId_Measurement)
                {
                    // Measurement answers carry the coil state. -100 gives message 104 and stops
                    // nothing. Any other negative value gives 101 and stops the single test. Zero
                    // or more is parsed below.
                    if (result.ResultState >= 0 || result.ResultState == -100)
                    //ResultState = -100, DiwaS: das Magnetventil kann nicht Angesteuert werden
                    {
                        if (result.ResultState == -100)
                        {
                            ProgressContainer_Message message_Container = new ProgressContainer_Message();
                            message_Container.Icon = StateIcons.Error;
                            message_Container.Message = TXT_SingleTest_PollError;
                            message_Container.MessageID = 104;
                            worker.ReportProgress(ProgressTyp_Message, message_Container);
                        }
                        else
                        {
                            //Response IOLID for MV
                            string IOLID_Response = result.Result.Substring(9, 5);
                            // Fixed offsets into the answer, three characters per byte: the
                            // identifier at 9 (bytes four and five), the function at 18 (byte
                            // seven), the error code at 21 (byte eight), the not-supported code at
                            // 24 (byte nine) and the voltage at 27 (bytes ten and eleven). An
                            // answer shorter than 32 characters makes Substring throw, and the
                            // report is dropped.
                            string Function_Response = result.Result.Substring(18, 2);
                            string Error_Response = result.Result.Substring(21, 2);
                            string NotSupported_Response = result.Result.Substring(24, 2);
                            string Voltage_Response = result.Result.Substring(27, 5);

                            // StringCoil falls back to 'Coil: n.a.' for an identifier that
                            // ReponseToCoil does not know.
                            SolenoidCoils SolenoidCoil = ReponseToCoil(IOLID_Response);
                            string StringCoil = "Coil: n.a.";
                            switch (SolenoidCoil)
                            {
                                case SolenoidCoils.DK:
                                    StringCoil = "DK";
                                    break;
                                case SolenoidCoils.EK:
                                    StringCoil = "EK";
                                    break;
                                case SolenoidCoils.SK:
                                    StringCoil = "SK";
                                    break;
                                case SolenoidCoils.EO:
                                    StringCoil = "EO";
                                    break;
                                case SolenoidCoils.PB:
                                    StringCoil = "PB";
                                    break;
                                case SolenoidCoils.TB:
                                    StringCoil = "TB";
                                    break;
                                case SolenoidCoils.WP:
                                    StringCoil = "WP";
                                    break;
                                case SolenoidCoils.WR:
                                    StringCoil = "WR";
                                    break;
                                case SolenoidCoils.RBG:
                                    StringCoil = "RBG";
                                    break;
                                case SolenoidCoils.RBK:
                                    StringCoil = "RBK";
                                    break;
                                case SolenoidCoils.unknown:
                                default:
                                    break;
                            }

                            // Function codes 00 to 03 pick the off, on, clocked or controlled
                            // state text. Any other code shows 'State: n.a.'.
                            string requestStateMV = "State: n.a.";
                            if (Function_Response == "00") { requestStateMV = TXT_State_Ausschalten; }
                            if (Function_Response == "01") { requestStateMV = TXT_State_Einschalten; }
                            if (Function_Response == "02") { requestStateMV = TXT_State_Takten; }
                            if (Function_Response == "03") { requestStateMV = TXT_State_Regeln; }

                            string Reasons_Error = "";
                            // Error code 00 means no error and leaves Reasons_Error empty. Each
                            // listed code selects its own text, and any other nonzero code, for
                            // example '13', gets the generic E0 text. Later, an empty
                            // Reasons_Error means OK and anything else means Error.
                            if (Error_Response == "00") { }
                            else
                            {
                                if (Error_Response == "10") { Reasons_Error = TXT_MV_Error_10; }
                                else if (Error_Response == "11") { Reasons_Error = TXT_MV_Error_11; }
                                else if (Error_Response == "12") { Reasons_Error = TXT_MV_Error_12; }
                                else if (Error_Response == "15") { Reasons_Error = TXT_MV_Error_15; }
                                else if (Error_Response == "16") { Reasons_Error = TXT_MV_Error_16; }
                                else if (Error_Response == "17") { Reasons_Error = TXT_MV_Error_17; }
                                else if (Error_Response == "20") { Reasons_Error = TXT_MV_Error_20; }
                                else if (Error_Response == "21") { Reasons_Error = TXT_MV_Error_21; }
                                else if (Error_Response == "22") { Reasons_Error = TXT_MV_Error_22; }
                                else if (Error_Response == "25") { Reasons_Error = TXT_MV_Error_25; }
                                else if (Error_Response == "26") { Reasons_Error = TXT_MV_Error_26; }
                                else if (Error_Response == "27") { Reasons_Error = TXT_MV_Error_27; }
                                else if (Error_Response == "30") { Reasons_Error = TXT_MV_Error_30; }
                                else if (Error_Response == "31") { Reasons_Error = TXT_MV_Error_31; }
                                else if (Error_Response == "35") { Reasons_Error = TXT_MV_Error_35; }
                                else if (Error_Response == "36") { Reasons_Error = TXT_MV_Error_36; }
                                else if (Error_Response == "37") { Reasons_Error = TXT_MV_Error_37; }
                                else if (Error_Response == "40") { Reasons_Error = TXT_MV_Error_40; }
                                else if (Error_Response == "45") { Reasons_Error = TXT_MV_Error_45; }
                                else if (Error_Response == "50") { Reasons_Error = TXT_MV_Error_50; }
                                else { Reasons_Error = TXT_MV_Error_E0; }
                            }

                            // Not-supported codes 11, 12 and B0 to B4 select a reason. Every other
                            // value, including 00, leaves the reason empty and counts as
                            // supported.
                            string Reasons_NotSupported = "";
                            if (NotSupported_Response == "11") { Reasons_NotSupported = TXT_MV_NotSupported_11; }
                            if (NotSupported_Response == "12") { Reasons_NotSupported = TXT_MV_NotSupported_12; }
                            if (NotSupported_Response == "B0") { Reasons_NotSupported = TXT_MV_NotSupported_B0; }
                            if (NotSupported_Response == "B1") { Reasons_NotSupported = TXT_MV_NotSupported_B1; }
                            if (NotSupported_Response == "B2") { Reasons_NotSupported = TXT_MV_NotSupported_B2; }
                            if (NotSupported_Response == "B3") { Reasons_NotSupported = TXT_MV_NotSupported_B3; }
                            if (NotSupported_Response == "B4") { Reasons_NotSupported = TXT_MV_NotSupported_B4; }

                            string Voltage = "n.a V";
                            // The two voltage bytes are converted as little-endian hex, and the
                            // two sentinel constants keep the text 'n.a V'. Any other value is
                            // divided by 1000 and printed with at most two decimals in the current
                            // culture. For example, 12500 gives '12.5 V' and 13000 gives '13 V'.
                            int voltage = Converter.strHex2Int32(Voltage_Response, Endian.little);
                            if (voltage != VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable
                                && voltage != VDT.BasicApplicationLayer.Defines.Constants.i32Error)
                            {
                                Voltage = (voltage / 1000.0).ToString("0.##") + " V";
                            }

                            // Function 02 and 03 both map to controlled, 00 to off and 01 to on.
                            // Any other code leaves ActivityState at the container's default.
                            ProgressContainer_Solenoid progressObject = new ProgressContainer_Solenoid();

                            if (Function_Response == "00")
                            {
                                progressObject.ActivityState = SolenoidValve.SolenoidState.off;
                            }
                            if (Function_Response == "01")
                            {
                                progressObject.ActivityState = SolenoidValve.SolenoidState.on;
                            }
                            if (Function_Response == "02")
                            {
                                progressObject.ActivityState = SolenoidValve.SolenoidState.controlled;
                            }
                            if (Function_Response == "03")
                            {
                                progressObject.ActivityState = SolenoidValve.SolenoidState.controlled;
                            }


                            // The icon depends only on the error code: an empty reason gives OK
                            // and any error text gives Error. The handlers then keep Error on that
                            // coil until the next reset.
                            if (Reasons_Error == "")
                            {
                                progressObject.IconState = SolenoidStateIcons.OK;
                            }
                            else
                            {
                                progressObject.IconState = SolenoidStateIcons.Error;
                            }
                            // Copies the recognised coil into TheCoil. For an unknown identifier,
                            // TheCoil stays at the container's default.
                            switch (SolenoidCoil)
                            {
                                case SolenoidCoils.DK:
                                    progressObject.TheCoil = SolenoidCoils.DK;
                                    break;
                                case SolenoidCoils.EK:
                                    progressObject.TheCoil = SolenoidCoils.EK;
                                    break;
                                case SolenoidCoils.SK:
                                    progressObject.TheCoil = SolenoidCoils.SK;
                                    break;
                                case SolenoidCoils.EO:
                                    progressObject.TheCoil = SolenoidCoils.EO;
                                    break;
                                case SolenoidCoils.PB:
                                    progressObject.TheCoil = SolenoidCoils.PB;
                                    break;
                                case SolenoidCoils.TB:
                                    progressObject.TheCoil = SolenoidCoils.TB;
                                    break;
                                case SolenoidCoils.WP:
                                    progressObject.TheCoil = SolenoidCoils.WP;
                                    break;
                                case SolenoidCoils.WR:
                                    progressObject.TheCoil = SolenoidCoils.WR;
                                    break;
                                case SolenoidCoils.RBG:
                                    progressObject.TheCoil = SolenoidCoils.RBG;
                                    break;
                                case SolenoidCoils.RBK:
                                    progressObject.TheCoil = SolenoidCoils.RBK;
                                    break;
                                default:
                                    break;
                            }
                            // The coil update is reported before the ticker message below.
                            worker.ReportProgress(ProgressTyp_MVvisual, progressObject);

                            ProgressContainer_Message message_Container = new ProgressContainer_Message();

                            // With no reason and no error, the message is ID 105 with coil, state
                            // and voltage, for example 'SK - ' + state text + ' - ' + voltage
                            // prefix + '12.5 V'. An error gives ID 106 and stops only the single
                            // test. A not-supported reason gives ID 107 and stops both tests, and
                            // it takes precedence over an error code.
                            if (Reasons_NotSupported == "")
                            {
                                if (Reasons_Error == "")
                                {
                                    message_Container.Icon = StateIcons.OK;
                                    message_Container.Message = (StringCoil + " - " + requestStateMV + " - " + TXT_MV_Voltage + Voltage);
                                    message_Container.MessageID = 105;
                                    worker.ReportProgress(ProgressTyp_Message, message_Container);
                                }
                                else
                                {
                                    message_Container.Icon = StateIcons.Error;
                                    message_Container.Message = (StringCoil + " - " + TXT_MV_Error + " " + TXT_MV_Reasons + Reasons_Error);
                                    message_Container.MessageID = 106;
                                    worker.ReportProgress(ProgressTyp_Message, message_Container);

                                    //Test must be stopped
                                    SingleTestStopRequested.Set();
                                }
                            }
                            else
                            {
                                message_Container.Icon = StateIcons.Error;
                                message_Container.Message = (StringCoil + " - " + TXT_MV_TestNotPossible + " " + TXT_MV_Reasons + Reasons_NotSupported);
                                message_Container.MessageID = 107;
                                worker.ReportProgress(ProgressTyp_Message, message_Container);

                                //Test must be stopped
                                AutoTestStopRequested.Set();
                                // Both flags are set because the AutoTest sequence checks only
                                // AutoTestStopRequested and the single test only
                                // SingleTestStopRequested.
                                SingleTestStopRequested.Set();
                            }
                        }
                    }
                    else
                    {
                        ProgressContainer_Message message_Container = new ProgressContainer_Message();
                        message_Container.Icon = StateIcons.Error;
                        message_Container.Message = TXT_SingleTest_ErrorComLayerPoll;
                        message_Container.MessageID = 101;
                        worker.ReportProgress(ProgressTyp_Message, message_Container);

                        //Test must be stopped
                        SingleTestStopRequested.Set();
                    }
                }
            }
            catch (Exception loggingException)
            {
                // The logger records the exception, and the worker carries on with its next
                // request.
                Logger loggingObject = new Logger();
                loggingObject.Log(loggingException);
            }
        }

        #endregion

        #region helper

        /// <summary>
        /// Maps the five-character identifier text from an answer back to a coil enum value, the
        /// reverse of the switch in StartSingleTest. Matching is exact and case-sensitive, so 'd0
        /// 0a', or 'D0 0A' with a trailing space, gives unknown.
        /// </summary>
        private SolenoidCoils ReponseToCoil(string response)
        {
            if (response == "D0 01")
            {
                return SolenoidCoils.EK;
            }
            else if (response == "D0 02")
            {
                return SolenoidCoils.DK;
            }
            else if (response == "D0 03")
            {
                return SolenoidCoils.SK;
            }
            else if (response == "D0 04")
            {
                return SolenoidCoils.PB;
            }
            else if (response == "D0 05")
            {
                return SolenoidCoils.RBK;
            }
            else if (response == "D0 06")
            {
                return SolenoidCoils.TB;
            }
            else if (response == "D0 07")
            {
                return SolenoidCoils.WP;
            }
            else if (response == "D0 08")
            {
                return SolenoidCoils.WR;
            }
            else if (response == "D0 09")
            {
                return SolenoidCoils.RBG;
            }
            else if (response == "D0 0A")
            {
                return SolenoidCoils.EO;
            }
            else
            {
                // For unknown, the callers show 'n.a.' and send a coil update that leaves every
                // coil object untouched.
                return SolenoidCoils.unknown;
            }
        }

        #endregion
    }
}
