/*
 * Runs actuator tests on up to ten solenoid valves, each a SolenoidCoil dependency property whose
 * availability follows the project type. A single test is started from a valve button and runs on
 * a BackgroundWorker: it sends a start request, then polls measurements about every 900 ms until
 * it is stopped. The auto test runs on a second worker and steps through the valves in a fixed
 * order, with a clocked phase for every valve and a controlled phase for six of them. Both workers
 * pass each result to SendReportWorker, which parses it and reports ticker messages and icon
 * states to the UI thread. Two resource flags keep the tests exclusive, and two reset events carry
 * stop requests.
 */
#pragma warning disable 1591

namespace CallaRel.Pages
{
    using System;
    using System.Resources;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using System.ComponentModel;
    using System.Threading;


    using System.Windows.Markup;
    using VDT.ApplicationFramework.CommunicationLayer;
    using VDT.BasicApplicationLayer.Converter;
    using VDT.BasicApplicationLayer.Defines;

 
    using VDT.DiagnosticLayer.Defines;


    using ZenririxDiagnosticThemes;
    using VDT.BasicApplicationLayer.IO.Logging;

    using SolenoidState = ZenririxDiagnosticThemes.Measurement.SolenoidValve.SolenoidState;

    public partial class VDTActuatorTestDIWAKWPControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Each valve is a dependency property of type SolenoidCoil registered with default
        /// metadata, so it is null until the constructor assigns an instance; the getter uses 'as',
        /// which yields null rather than throwing if some other type were stored.
        /// </summary>
        public static readonly DependencyProperty SKProperty = DependencyProperty.Register("SK", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil SK { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.SKProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.SKProperty, value); } }

        /// <summary>
        /// Same pattern as SK; all ten valve properties are created, tagged and configured together
        /// in the constructor.
        /// </summary>
        public static readonly DependencyProperty DKProperty = DependencyProperty.Register("DK", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil DK { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.DKProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.DKProperty, value); } }

        public static readonly DependencyProperty EKProperty = DependencyProperty.Register("EK", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil EK { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.EKProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.EKProperty, value); } }

        public static readonly DependencyProperty PBProperty = DependencyProperty.Register("PB", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil PB { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.PBProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.PBProperty, value); } }

        public static readonly DependencyProperty WPProperty = DependencyProperty.Register("WP", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil WP { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.WPProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.WPProperty, value); } }

        public static readonly DependencyProperty WRProperty = DependencyProperty.Register("WR", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil WR { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.WRProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.WRProperty, value); } }

        /// <summary>
        /// EO is the valve whose availability differs between project types; ResetTest makes it
        /// available only for DIWAKIV.
        /// </summary>
        public static readonly DependencyProperty EOProperty = DependencyProperty.Register("EO", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil EO { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.EOProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.EOProperty, value); } }

        public static readonly DependencyProperty TBProperty = DependencyProperty.Register("TB", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil TB { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.TBProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.TBProperty, value); } }

        public static readonly DependencyProperty RBGProperty = DependencyProperty.Register("RBG", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil RBG { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.RBGProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.RBGProperty, value); } }

        public static readonly DependencyProperty RBKProperty = DependencyProperty.Register("RBK", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWAKWPControl), new UIPropertyMetadata());
        public SolenoidCoil RBK { get { return this.GetValue(VDTActuatorTestDIWAKWPControl.RBKProperty) as SolenoidCoil; } set { this.SetValue(VDTActuatorTestDIWAKWPControl.RBKProperty, value); } }

        #endregion

        /// <summary>
        /// Consts
        /// </summary>
        #region Consts

        private Int32 ProgressId_StartTest = 10;
        /// <summary>
        /// The ProgressId values select the parsing branch in SendReportWorker: 10 for a start
        /// reply, 11 for a measurement poll and 12 for a stop reply. They are never passed to
        /// ReportProgress.
        /// </summary>
        private Int32 ProgressId_Measurement = 11;
        private Int32 ProgressId_StopTest = 12;

        /// <summary>
        /// The ProgressTyp values are passed to ReportProgress as the percentProgress argument, so
        /// they arrive as ProgressPercentage and act as a message type. Type 1 carries a
        /// ProgressContainer_Message, type 2 carries a ProgressContainer_Solenoid, and type 3 has
        /// no payload.
        /// </summary>
        private Int32 ProgressTyp_Message = 1;
        private Int32 ProgressTyp_MVvisual = 2;
        /// <summary>
        /// Type 3 is reported only by TestMV, and only AutoTestWorker_ProgressChanged handles it,
        /// by setting every valve to NotPowerd.
        /// </summary>
        private Int32 ProgressTyp_MVdeactivate = 3;

        /// <summary>
        /// These are German default texts. GetMessageTexts overwrites each of them from the
        /// localization resources when the control is loaded, so the defaults are seen only before
        /// the first Loaded event.
        /// </summary>
        private string TXT_SingleTest_Finished = "Einzel Magnetventil Test beendet!";
        private string TXT_SingleTest_ErrorComLayerStart = "Allgemeiner Fehler in Kommunikation. Der Aktortest konnte nicht gestartet werden!";
        private string TXT_SingleTest_ErrorComLayerPoll = "Allgemeiner Fehler in Kommunikation. Die Magentventildaten können nicht abgefragt werden!";
        private string TXT_SingleTest_ErrorComLayerStop = "Allgemeiner Fehler in Kommunikation. Der Aktortest konnte nicht beendet werden!";
        private string TXT_SingleTest_PollError = "Das Magnetventil kann nicht bewertet werden!";
        private string TXT_SingleTest_ErrorMV = "Das Magnetventil konnte nicht angesprochen werden! ";
        private string TXT_SingleTest_StopError = "Das Magnetventil konnte nicht ausgeschaltet werden! ";
        private string TXT_SingleTest_Stop = "Das Magnetventil wurde ausgeschaltet!  ";
        /// <summary>
        /// The three StartMV texts are prefixes: SendReportWorker appends the valve name to them,
        /// e.g. the Takten text followed by "SK".
        /// </summary>
        private string TXT_SingleTest_StartMV_Takten = "Das Magnetventil wird getaktet: ";
        private string TXT_SingleTest_StartMV_Regeln = "Das Magnetventil wird geregelt: ";
        private string TXT_SingleTest_StartMV_Einschalten = "Das Magnetventil wurde eingeschaltet: ";

        private string TXT_AutoTest_Finish = "Der Autotest wurde beendet!  ";
        private string TXT_AutoTest_Start = "Der Autotest wurde gestartet!  ";

        /// <summary>
        /// A state text is chosen from the status token of a measurement reply: 00, 01, 02 and 03
        /// select Ausschalten, Einschalten, Takten and Regeln respectively.
        /// </summary>
        private string TXT_State_Takten = "Status: getaktet";
        private string TXT_State_Regeln = "Status regelt";
        private string TXT_State_Einschalten = "Status eingeschaltet";
        private string TXT_State_Ausschalten = "Status ausgeschaltet";

        /// <summary>
        /// Precedes the formatted voltage, e.g. "12.5 V", in the info message built from a
        /// measurement reply.
        /// </summary>
        private string TXT_MV_Voltage = "Versorgungsspannung: ";
        private string TXT_MV_Error = "Fehler an Magnetventil!";
        private string TXT_MV_TestNotPossible = "Der Aktortest konnte nicht gestartet werden!";
        private string TXT_MV_Reasons = "Ursache: ";
        /// <summary>
        /// The NotSupported texts are matched by the two-character not-supported token of a
        /// measurement reply (11, 12, B0 to B4). Any match aborts both the single test and the auto
        /// test.
        /// </summary>
        private string TXT_MV_NotSupported_11 = "Der Aktortest wird in dieser ECU Version nicht unterstützt!";
        private string TXT_MV_NotSupported_12 = "Das Magnetventil wird in dieser ECU Version nicht unterstützt!";
        private string TXT_MV_NotSupported_B0 = "Der interne Sicherheitsschalter ist nicht geschlossen!";
        private string TXT_MV_NotSupported_B1 = "Die Motordrehzahl ist zu hoch!";
        private string TXT_MV_NotSupported_B2 = "Die Motordrehzahlsensor ist defekt!";
        private string TXT_MV_NotSupported_B3 = "Getriebe ist nicht in Neutral!";
        private string TXT_MV_NotSupported_B4 = "Die Versorgungsspannung liegt außerhalb des zulässigen Bereichs.";
        /// <summary>
        /// The error texts are looked up by the two-character error token of a measurement reply. A
        /// token of 00 means no error, and any token not listed here gets TXT_MV_Error_E0.
        /// </summary>
        private string TXT_MV_Error_10 = "Kurzschluss nach Masse an der Arbeitsspule";
        private string TXT_MV_Error_11 = "Kurzschluss nach Masse am Masseanschluss der Arbeitsspule";
        private string TXT_MV_Error_12 = "Kurzschluss nach Masse am Versorgungsanschluss der Arbeitsspule";
        private string TXT_MV_Error_15 = "Kurzschluss nach Masse an der Messspule";
        private string TXT_MV_Error_16 = "Kurzschluss nach Masse am Masseanschluss an der Messspule";
        private string TXT_MV_Error_17 = "Kurzschluss nach Masse am Versorgungsanschluss an der Messspule";
        private string TXT_MV_Error_20 = "Kurzschluss nach Versorgungsspannung an der Arbeitsspule";
        private string TXT_MV_Error_21 = "Kurzschluss nach Versorgungsspannung am Masseanschluss der Arbeitsspule";
        private string TXT_MV_Error_22 = "Kurzschluss nach Versorgungsspannung am Versorgungsanschluss der Arbeitsspule";
        private string TXT_MV_Error_25 = "Kurzschluss nach Versorgungsspannung an der Messspule";
        private string TXT_MV_Error_26 = "Kurzschluss nach Versorgungsspannung am Masseanschluss an der Messspule";
        private string TXT_MV_Error_27 = "Kurzschluss nach Versorgungsspannung am Versorgungsanschluss an der Messspule";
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


        #region Local Properties
        /// <summary>
        /// Local Properties
        /// </summary>

        private VDT.DiagnosticLayer.Defines.ProjectTyp objActualProject;


        /// <summary>
        /// Holds the message ID of the last ticker report. When the next report carries the same
        /// ID, the ticker entry is updated in place instead of a new one being added. It starts at
        /// 0, which no report uses; the IDs used are 100 to 107 and 200 to 202.
        /// </summary>
        private int LastMessageID;

        /// <summary>
        /// Being set means stop. It is set by ResetTest, by a valve click while a single test runs,
        /// and by SendReportWorker on start, poll or valve errors. StartSingleTest resets it before
        /// each run. The worker thread reads it while the UI thread and the report code set it.
        /// </summary>
        private ManualResetEventSlim SingleTestStopRequested = new ManualResetEventSlim(false);
        /// <summary>
        /// Built on the UI thread in StartSingleTest and read by SingelTestWorker_DoWork on the
        /// worker thread; every start rebuilds it from "30 ".
        /// </summary>
        private String SingleTestStartRequest = "";

        /// <summary>
        /// Created on the first single test and reused afterwards. The single-test lock keeps
        /// RunWorkerAsync from being called while the worker is busy, which BackgroundWorker would
        /// reject with InvalidOperationException.
        /// </summary>
        private BackgroundWorker SingelTestWorker;

        /// <summary>
        /// Stop flag for the auto test. It is set by ResetTest, by clicking the auto test button
        /// while the test runs, and by a not-supported measurement reply. StartAutoTest resets it,
        /// and the auto worker checks it before each valve and between the two phases of a valve.
        /// </summary>
        private ManualResetEventSlim AutoTestStopRequested = new ManualResetEventSlim(false);

        /// <summary>
        /// Created on the first auto test and reused, guarded by the auto-test lock in the same way
        /// as the single-test worker.
        /// </summary>
        private BackgroundWorker AutoTestWorker;

        /// <summary>
        /// Copy of EO.IsAvailable, taken on the UI thread in StartAutoTest, because dependency
        /// properties of this control belong to the UI thread and cannot be read from the worker.
        /// It decides whether EO is part of the auto sequence.
        /// </summary>
        private bool EOisAvailable;

        #endregion


        /// <summary>
        /// Creates the ten valve objects, gives each its SolenoidCoils identity and fixes which
        /// ones support the controlled mode, then calls ResetTest. The valves must exist before
        /// ResetTest runs, because ResetTest sets their availability and icons. Changing
        /// MV_Takten.IsChecked there also triggers SetRegelnTakten, which touches every valve.
        /// </summary>
        public VDTActuatorTestDIWAKWPControl(VDT.DiagnosticLayer.Defines.ProjectTyp actualProject)
        {

            // Must run first, so that the named controls and the lock resources looked up below
            // exist.
            InitializeComponent();

            // The project type is kept for ResetTest, which derives the availability of each valve
            // from it on every reset.
            objActualProject = actualProject;

            (this.Resources[ "BackgroundWorkerSingleTestLock" ] as BackgroundWorkerIsBusy).IsFree = true;
            (this.Resources[ "BackgroundWorkerAutoTestLock" ] as BackgroundWorkerIsBusy).IsFree = true;
 


            // Fresh instances replace the null defaults of the valve dependency properties.
            SK = new SolenoidCoil();
            DK = new SolenoidCoil();
            EK = new SolenoidCoil();
            PB = new SolenoidCoil();
            WP = new SolenoidCoil();
            WR = new SolenoidCoil();
            EO = new SolenoidCoil();
            TB = new SolenoidCoil();
            RBG = new SolenoidCoil();
            RBK = new SolenoidCoil();


           

            // The identity set here is what the ProgressChanged switches and the ID mapping in
            // ReponseToCoil refer to.
            SK.SolenoidIdent = SolenoidCoils.SK;
            DK.SolenoidIdent = SolenoidCoils.DK;
            EK.SolenoidIdent = SolenoidCoils.EK;
            PB.SolenoidIdent = SolenoidCoils.PB;
            WP.SolenoidIdent = SolenoidCoils.WP;
            WR.SolenoidIdent = SolenoidCoils.WR;
            EO.SolenoidIdent = SolenoidCoils.EO;
            TB.SolenoidIdent = SolenoidCoils.TB;
            RBG.SolenoidIdent = SolenoidCoils.RBG;
            RBK.SolenoidIdent = SolenoidCoils.RBK;


            // CanBeControlled is true for SK, DK, EK, PB, TB and RBK, the same six valves that
            // AutoTestWorker_DoWork tests with CanControl true.
            SK.CanBeControlled = true;
            DK.CanBeControlled = true;
            EK.CanBeControlled = true;
            PB.CanBeControlled = true;
            WP.CanBeControlled = false;
            WR.CanBeControlled = false;
            EO.CanBeControlled = false;
            TB.CanBeControlled = true;
            RBG.CanBeControlled = false;
            RBK.CanBeControlled = true;


            // Puts the control into a defined idle state before it is first shown.
            ResetTest();

        }

        /// <summary>
        /// Loads the localized texts before any test can report, then resets, so every time the
        /// control is shown it starts idle with no test running.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Must precede any test run, because the worker threads read these text fields when
            // they build their messages.
            GetMessageTexts(); 
            ResetTest();
        }


        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Setting both stop events here makes a running single test or auto test end at its
            // next stop check instead of continuing while the control is not shown.
            ResetTest();
        }


        /// <summary>
        /// Replaces every default text with the entry of the same role from the shared Messages
        /// resource, resolved for the current UI culture. ResourceManager.GetString returns null
        /// for a key it cannot find, so a missing key leaves a null text rather than the German
        /// default.
        /// </summary>
        private void GetMessageTexts()
        {
                // A new ResourceManager is created on each call. Loaded can fire more than once,
                // and each time all texts are read again.
                System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

                this.TXT_SingleTest_Finished = rm.GetString("Sole_Finished"); 
                this.TXT_SingleTest_ErrorComLayerStart = rm.GetString("Sole_NoStart");
                this.TXT_SingleTest_ErrorComLayerPoll = rm.GetString("Sole_NoReadData");
                this.TXT_SingleTest_ErrorComLayerStop = rm.GetString("Sole_NoFinish");
                this.TXT_SingleTest_PollError = rm.GetString("Sole_NoEval");
                this.TXT_SingleTest_ErrorMV = rm.GetString("Sole_CouldNotAdress"); 
                this.TXT_SingleTest_StopError = rm.GetString("Sole_NoDisable"); 
                this.TXT_SingleTest_Stop = rm.GetString("Sole_Disabled"); 
                this.TXT_SingleTest_StartMV_Takten = rm.GetString("Sole_Clocked"); 
                this.TXT_SingleTest_StartMV_Regeln = rm.GetString("Sole_Controlled"); 
                this.TXT_SingleTest_StartMV_Einschalten = rm.GetString("Sole_NoDisable"); 
                this.TXT_AutoTest_Finish = rm.GetString("Sole_AutoEnd"); 
                this.TXT_AutoTest_Start = rm.GetString("Sole_AutoStart");  
                this.TXT_State_Takten = rm.GetString("Sole_StateClocked"); 
                this.TXT_State_Regeln = rm.GetString("Sole_StateControlled"); 
                this.TXT_State_Einschalten = rm.GetString("Sole_StateActivated");
                this.TXT_State_Ausschalten = rm.GetString("Sole_StateDisabled"); 
                this.TXT_MV_Voltage = rm.GetString("Sole_Voltage");
                this.TXT_MV_Error = rm.GetString("Sole_Error"); 
                this.TXT_MV_TestNotPossible = rm.GetString("Sole_NoTest");
                this.TXT_MV_Reasons = rm.GetString("Sole_Cause"); 
                this.TXT_MV_NotSupported_11 = rm.GetString("Sole_NoSupport1");
                this.TXT_MV_NotSupported_12 = rm.GetString("Sole_NoSupport2");
                this.TXT_MV_NotSupported_B0 = rm.GetString("Sole_Safety");
                this.TXT_MV_NotSupported_B1 = rm.GetString("Sole_EngineSpeed");
                this.TXT_MV_NotSupported_B2 = rm.GetString("Sole_SpeedSensor");
                this.TXT_MV_NotSupported_B3 = rm.GetString("Sole_Gearbox"); 
                this.TXT_MV_NotSupported_B4 = rm.GetString("Sole_SupplyVoltage"); 
                this.TXT_MV_Error_10 = rm.GetString("Sole_Error10");
                this.TXT_MV_Error_11 = rm.GetString("Sole_Error11");
                this.TXT_MV_Error_12 = rm.GetString("Sole_Error12");
                this.TXT_MV_Error_15 = rm.GetString("Sole_Error15");
                this.TXT_MV_Error_16 = rm.GetString("Sole_Error16"); 
                this.TXT_MV_Error_17 = rm.GetString("Sole_Error17"); 
                this.TXT_MV_Error_20 = rm.GetString("Sole_Error20");
                this.TXT_MV_Error_21 = rm.GetString("Sole_Error21");
                this.TXT_MV_Error_22 = rm.GetString("Sole_Error22"); 
                this.TXT_MV_Error_25 = rm.GetString("Sole_Error25"); 
                this.TXT_MV_Error_26 = rm.GetString("Sole_Error26"); 
                this.TXT_MV_Error_27 = rm.GetString("Sole_Error27"); 
                this.TXT_MV_Error_30 = rm.GetString("Sole_Error30"); 
                this.TXT_MV_Error_31 = rm.GetString("Sole_Error31");
                this.TXT_MV_Error_35 = rm.GetString("Sole_Error35"); 
                this.TXT_MV_Error_36 = rm.GetString("Sole_Error36"); 
                this.TXT_MV_Error_37 = rm.GetString("Sole_Error37");
                this.TXT_MV_Error_40 = rm.GetString("Sole_Error40");
                this.TXT_MV_Error_45 = rm.GetString("Sole_Error45"); 
                this.TXT_MV_Error_50 = rm.GetString("Sole_Error50"); 
                this.TXT_MV_Error_E0 = rm.GetString("Sole_ErrorE0"); 
        }

        /// <summary>
        /// Returns the panel to idle. It selects the clocked mode, signals both workers to stop,
        /// sets each valve's availability and icon for the project type, clears the in-progress
        /// flags and activity states, and empties the ticker. It does not free the worker locks;
        /// they become free only in the RunWorkerCompleted handlers, once the workers have
        /// returned.
        /// </summary>
        public void ResetTest()
        {

            // Changing these values raises the Checked/Unchecked handlers, which refresh
            // ControllIsSelected on every valve.
            MV_Takten.IsChecked = true;
            MV_Regeln.IsChecked = false;


            // Both events are set even when no test runs; each start resets its own event before
            // launching its worker, so this does no harm to the next run.
            SingleTestStopRequested.Set();
            AutoTestStopRequested.Set();

            // DIWAKIII, DIWAK and DIWAKI get every valve except EO, DIWAKIV gets all ten, and any
            // other project type gets none.
            if (objActualProject == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAKIII || objActualProject == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAK || objActualProject == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAKI)
            {
                SK.IsAvailable = true;
                DK.IsAvailable = true;
                EK.IsAvailable = true;
                PB.IsAvailable = true;
                WP.IsAvailable = true;
                WR.IsAvailable = true;
                EO.IsAvailable = false;
                TB.IsAvailable = true;
                RBG.IsAvailable = true;
                RBK.IsAvailable = true;

                // The icons are reset to Idle here, which also clears a sticky Error icon left by
                // an earlier run.
                SK.IconState = SolenoidStateIcons.Idle;
                DK.IconState = SolenoidStateIcons.Idle;
                EK.IconState = SolenoidStateIcons.Idle;
                PB.IconState = SolenoidStateIcons.Idle;
                WP.IconState = SolenoidStateIcons.Idle;
                WR.IconState = SolenoidStateIcons.Idle;
                EO.IconState = SolenoidStateIcons.NotAvailable;
                TB.IconState = SolenoidStateIcons.Idle;
                RBG.IconState = SolenoidStateIcons.Idle;
                RBK.IconState = SolenoidStateIcons.Idle;

                
            }

            else if (objActualProject == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAKIV)
            {
                // DIWAKIV is the only project type that makes EO available, and through
                // EOisAvailable that also adds EO to the auto test sequence.
                SK.IsAvailable = true;
                DK.IsAvailable = true;
                EK.IsAvailable = true;
                PB.IsAvailable = true;
                WP.IsAvailable = true;
                WR.IsAvailable = true;
                EO.IsAvailable = true;
                TB.IsAvailable = true;
                RBG.IsAvailable = true;
                RBK.IsAvailable = true;

                SK.IconState = SolenoidStateIcons.Idle;
                DK.IconState = SolenoidStateIcons.Idle;
                EK.IconState = SolenoidStateIcons.Idle;
                PB.IconState = SolenoidStateIcons.Idle;
                WP.IconState = SolenoidStateIcons.Idle;
                WR.IconState = SolenoidStateIcons.Idle;
                EO.IconState = SolenoidStateIcons.Idle;
                TB.IconState = SolenoidStateIcons.Idle;
                RBG.IconState = SolenoidStateIcons.Idle;
                RBK.IconState = SolenoidStateIcons.Idle;

            }
            else
            {
                // For any other project type, every valve is marked not available and shown with
                // the NotAvailable icon.
                SK.IsAvailable = false;
                DK.IsAvailable = false;
                EK.IsAvailable = false;
                PB.IsAvailable = false;
                WP.IsAvailable = false;
                WR.IsAvailable = false;
                EO.IsAvailable = false;
                TB.IsAvailable = false;
                RBG.IsAvailable = false;
                RBK.IsAvailable = false;

                SK.IconState = SolenoidStateIcons.NotAvailable;
                DK.IconState = SolenoidStateIcons.NotAvailable;
                EK.IconState = SolenoidStateIcons.NotAvailable;
                PB.IconState = SolenoidStateIcons.NotAvailable;
                WP.IconState = SolenoidStateIcons.NotAvailable;
                WR.IconState = SolenoidStateIcons.NotAvailable;
                EO.IconState = SolenoidStateIcons.NotAvailable;
                TB.IconState = SolenoidStateIcons.NotAvailable;
                RBG.IconState = SolenoidStateIcons.NotAvailable;
                RBK.IconState = SolenoidStateIcons.NotAvailable;
            }

            // Clears the in-progress flags of both tests and sets every valve to NotPowerd, so the
            // panel shows idle even while a worker is still winding down.
            this.InformMVsSingleTestFinished(SolenoidCoils.unknown);
            this.InformMVsAutoTestFinished();

            // Clears the ticker last, so no message from before the reset remains.
            MessageTicker.Clear();
        }


        #region Singletest

        /// <summary>
        /// All six mode handlers call SetRegelnTakten, which reads the current MV_Regeln state
        /// rather than the sender. The order in which Checked and Unchecked fire during a switch
        /// therefore does not matter.
        /// </summary>
        private void MV_Takten_Checked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        private void MV_Regeln_Checked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        private void MV_Regeln_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        private void MV_Takten_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        private void MV_Einschalten_Checked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }

        private void MV_Einschalten_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRegelnTakten();
        }


        /// <summary>
        /// Copies the mode selection onto all ten valves: ControllIsSelected is true only while
        /// MV_Regeln is checked, so any other selection clears it. Exceptions are logged and
        /// swallowed, so a failure here never propagates out of a WPF event handler.
        /// </summary>
        private void SetRegelnTakten()
        {
            try
            {
                // IsChecked is a bool?, so the comparison with true treats both false and null
                // (indeterminate) as not selected.
                if (MV_Regeln.IsChecked == true)
                {
                    SK.ControllIsSelected = true;
                    DK.ControllIsSelected = true;
                    EK.ControllIsSelected = true;
                    PB.ControllIsSelected = true;
                    WP.ControllIsSelected = true;
                    WR.ControllIsSelected = true;
                    EO.ControllIsSelected = true;
                    TB.ControllIsSelected = true;
                    RBG.ControllIsSelected = true;
                    RBK.ControllIsSelected = true;
                }
                else
                {
                    SK.ControllIsSelected = false;
                    DK.ControllIsSelected = false;
                    EK.ControllIsSelected = false;
                    PB.ControllIsSelected = false;
                    WP.ControllIsSelected = false;
                    WR.ControllIsSelected = false;
                    EO.ControllIsSelected = false;
                    TB.ControllIsSelected = false;
                    RBG.ControllIsSelected = false;
                    RBK.ControllIsSelected = false;
                }

            }
            catch (System.Exception ex)
            {
                // A new Logger is created for each exception; the exception is logged and not
                // rethrown.
                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                logger.Log(ex);
            }
        }

        #region EV Tests

        /// <summary>
        /// Each valve button passes its own SolenoidCoils value. While a single test runs, clicking
        /// any valve button requests a stop, whichever valve is under test.
        /// </summary>
        private void Button_MV_SK_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.SK);
        }

        private void Button_MV_DK_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.DK);
        }

        private void Button_MV_EK_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.EK);
        }

        private void Button_MV_PB_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.PB);
        }

        private void Button_MV_WP_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.WP);
        }

        private void Button_MV_WR_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.WR);
        }

        private void Button_MV_EO_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.EO);
        }

        private void Button_MV_TB_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.TB);
        }

        private void Button_MV_RBG_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.RBG);
        }

        private void Button_MV_RBK_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.RBK);
        }

        #endregion

        /// <summary>
        /// Toggles the auto test: it starts the test when both tests are idle, and requests a stop
        /// while the auto test runs.
        /// </summary>
        private void AutoTest_Click(object sender, RoutedEventArgs e)
        {
            StartFinishAutoTest();
        }


        /// <summary>
        /// Sets both stop events and returns the panel to idle; a running worker still finishes its
        /// current step first.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ResetTest();
        }

        #region EV Test

        /// <summary>
        /// A start needs both locks to be free, so a valve click does nothing while the auto test
        /// runs. If the single-test lock is taken, the click only sets the stop event; the worker
        /// sends the stop request on its next loop pass, and the lock is freed in
        /// SingelTestWorker_RunWorkerCompleted.
        /// </summary>
        private void StartFinishSingleTest(SolenoidCoils singleTestObject)
        {
            if ((this.Resources["BackgroundWorkerSingleTestLock"] as BackgroundWorkerIsBusy).IsFree)
            {
                if ((this.Resources["BackgroundWorkerAutoTestLock"] as BackgroundWorkerIsBusy).IsFree)
                {
                    this.StartSingleTest(singleTestObject);
                }
            }
            else
            {
                this.SingleTestStopRequested.Set();
            }

        }

        /// <summary>
        /// Runs on the UI thread. It takes the lock, marks every valve as being in a single test,
        /// builds the start request from the valve and the selected mode, and starts the worker.
        /// Everything the worker needs is prepared here, because DoWork runs on a pool thread and
        /// cannot read the controls.
        /// </summary>
        private void StartSingleTest(SolenoidCoils singleTestObject)
        {
            (this.Resources["BackgroundWorkerSingleTestLock"] as BackgroundWorkerIsBusy).IsFree = false;

            // The handlers are attached only when the worker is first created. Attaching them on
            // every start would make each event run once per earlier start.
            if (SingelTestWorker == null)
            {
                SingelTestWorker = new BackgroundWorker();
                SingelTestWorker.WorkerReportsProgress = true;
                SingelTestWorker.WorkerSupportsCancellation = true;
                SingelTestWorker.ProgressChanged += new ProgressChangedEventHandler(this.SingelTestWorker_ProgressChanged);
                SingelTestWorker.DoWork += new DoWorkEventHandler(this.SingelTestWorker_DoWork);
                SingelTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.SingelTestWorker_RunWorkerCompleted);
            }

            // Sets the in-progress flags before the worker starts, so the panel shows the test as
            // running from the click onwards.
            this.InformMVsSingleTestStartet(singleTestObject);

            // Clears the ticker so that only this run's messages are shown.
            MessageTicker.Clear();

            // Must come before RunWorkerAsync. A stop left set by the previous run or by ResetTest
            // would otherwise end the new loop after its first pass.
            SingleTestStopRequested.Reset();



            // The request is space-separated, two-digit hex text: "30 ", then a valve ID followed
            // by "06 ", then the mode.
            SingleTestStartRequest = "30 ";


            // The valve IDs 80 to 89 are the ones ReponseToCoil maps back when replies are parsed.
            // For example, EK with Takten selected gives "30 80 06 02". A value with no case
            // appends no ID.
            switch (singleTestObject)
            {
                case SolenoidCoils.EK:
                    SingleTestStartRequest += "80 06 ";
                    break;
                case SolenoidCoils.DK:
                    SingleTestStartRequest += "81 06 ";
                    break;
                case SolenoidCoils.SK:
                    SingleTestStartRequest += "82 06 ";
                    break;
                case SolenoidCoils.PB:
                    SingleTestStartRequest += "83 06 ";
                    break;
                case SolenoidCoils.RBK:
                    SingleTestStartRequest += "84 06 ";
                    break;
                case SolenoidCoils.TB:
                    SingleTestStartRequest += "85 06 ";
                    break;
                case SolenoidCoils.WP:
                    SingleTestStartRequest += "86 06 ";
                    break;
                case SolenoidCoils.WR:
                    SingleTestStartRequest += "87 06 ";
                    break;
                case SolenoidCoils.RBG:
                    SingleTestStartRequest += "88 06 ";
                    break;
                case SolenoidCoils.EO:
                    SingleTestStartRequest += "89 06 ";
                    break;


            }



            // Appends 03 for Regeln and 02 for Takten. When neither is checked, no mode is
            // appended and the request ends with "06 ".
            if (MV_Regeln.IsChecked == true)
            {
                SingleTestStartRequest += "03";
            }
            else if (MV_Takten.IsChecked == true)
            {
                SingleTestStartRequest += "02";
            }

            // The worker reads SingleTestStartRequest, which is complete at this point.
            this.SingelTestWorker.RunWorkerAsync();


        }

        /// <summary>
        /// Runs on a pool thread and talks to the device through its own Communication instance. It
        /// sends the start request, waits one second and polls once. If the start result is
        /// non-negative, it keeps polling "21 04" about every 900 ms until SingleTestStopRequested
        /// is set. It then polls once more, sends the stop request and returns. A negative start
        /// result skips the loop, so the worker ends right after its first poll.
        /// </summary>
        private void SingelTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {


            BackgroundWorker worker = sender as BackgroundWorker;
            bool aktuelleSingelTestWorkerAktiv = true;


            // StartCommunication is called before any DataPoll, and each run opens a new
            // Communication object.
            Communication objCommunication = new Communication();
            objCommunication.StartCommunication();

            // start EV Test

            CommunicationResult objCommunicationStartResult = objCommunication.DataPoll(worker, SingleTestStartRequest); //SingleTestStartRequest ist ein string mit POC;MVID;Control
            // SendReportWorker also sets SingleTestStopRequested when the start fails, and turns a
            // successful start into a "mode plus valve" ticker message.
            this.SendReportWorker(ProgressId_StartTest, objCommunicationStartResult, worker);


            // Fixed one-second wait between the start request and the first measurement.
            System.Threading.Thread.Sleep(1000);

            CommunicationResult objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
            this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);


            // For -100 the outer branch is entered but the inner one is not, so -100 and other
            // negative results end the same way here. They differ only in the ticker message that
            // SendReportWorker produced for them.
            if (objCommunicationStartResult.ResultState >= 0 || objCommunicationStartResult.ResultState == -100)
            {

                if (objCommunicationStartResult.ResultState >= 0)
                {

                    do
                    {
                        // Together with the time the poll takes, this gives one measurement about
                        // every 900 ms plus one round trip.
                        System.Threading.Thread.Sleep(900);


                        // do the measurement
                        objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                        this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);

                        // Checked after each poll, so a stop set by the UI, by a failed poll or by
                        // a valve error takes effect within one more cycle.
                        if (SingleTestStopRequested.IsSet == true)
                        {
                            // Clearing the flag ends the loop after the closing poll and the stop
                            // request below.
                            aktuelleSingelTestWorkerAktiv = false;

                            objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                            this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);

                            // Same stop request as the auto test and FinishTest.
                            objCommunication.DataPoll(worker, "30 00 00 00");
                            this.SendReportWorker(ProgressId_StopTest, objCommunicationPollResult, worker);
                        }

                    } while (aktuelleSingelTestWorkerAktiv);


                }


            }

        }


        /// <summary>
        /// Runs on the UI thread, because the worker was created and started there.
        /// ProgressPercentage carries the ProgressTyp code, not a percentage: type 1 goes to the
        /// ticker, and type 2 updates one valve's icon and activity state.
        /// </summary>
        private void SingelTestWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == this.ProgressTyp_Message)
            {
                ProgressContainer_Message pcM = e.UserState as ProgressContainer_Message;


                // Example: two measurement reports in a row both carry ID 105, so the second one
                // updates the first ticker line. An error with ID 106 in between would add a new
                // line, and the next 105 would add another.
                if (this.LastMessageID != pcM.MessageID)
                {
                    MessageTicker.NewMessage(pcM.Message, pcM.Icon);
                }
                else
                {
                    MessageTicker.UpdateMessage(pcM.Message, pcM.Icon);
                }
                this.LastMessageID = pcM.MessageID;
            }

            else if (e.ProgressPercentage == this.ProgressTyp_MVvisual)
            {
                ProgressContainer_Solenoid pcM = e.UserState as ProgressContainer_Solenoid;

                // An Error icon is sticky: later reports still update the valve's activity state,
                // but the Error icon stays until ResetTest or StartAutoTest sets it back to Idle.
                switch (pcM.TheCoil)
                {
                    case SolenoidCoils.DK:
                        if (DK.IconState != SolenoidStateIcons.Error) DK.IconState = pcM.IconState;
                        DK.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.EK:
                        if (EK.IconState != SolenoidStateIcons.Error) EK.IconState = pcM.IconState;
                        EK.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.SK:
                        if (SK.IconState != SolenoidStateIcons.Error) SK.IconState = pcM.IconState;
                        SK.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.EO:
                        if (EO.IconState != SolenoidStateIcons.Error) EO.IconState = pcM.IconState;
                        EO.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.PB:
                        if (PB.IconState != SolenoidStateIcons.Error) PB.IconState = pcM.IconState;
                        PB.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.TB:
                        if (TB.IconState != SolenoidStateIcons.Error) TB.IconState = pcM.IconState;
                        TB.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.WP:
                        if (WP.IconState != SolenoidStateIcons.Error) WP.IconState = pcM.IconState;
                        WP.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.WR:
                        if (WR.IconState != SolenoidStateIcons.Error) WR.IconState = pcM.IconState;
                        WR.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.RBG:
                        if (RBG.IconState != SolenoidStateIcons.Error) RBG.IconState = pcM.IconState;
                        RBG.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.RBK:
                        if (RBK.IconState != SolenoidStateIcons.Error) RBK.IconState = pcM.IconState;
                        RBK.State = pcM.ActivityState;
                        break;

                    // unknown and any other value change no valve, so a reply that names an
                    // unrecognised valve has no visual effect.
                    default:
                        break;
                }

            }

        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns, whether the run ended by a stop or by a
        /// failed start. Freeing the lock here, rather than on the stop click, keeps a new start
        /// from calling RunWorkerAsync on a worker that is still busy.
        /// </summary>
        private void SingelTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MessageTicker.NewMessage(TXT_SingleTest_Finished, StateIcons.Info);
            (this.Resources["BackgroundWorkerSingleTestLock"] as BackgroundWorkerIsBusy).IsFree = true;

            this.InformMVsSingleTestFinished(SolenoidCoils.unknown);
        }


        /// <summary>
        /// Every valve gets the same SingleTestIdent, namely the valve under test, and every valve
        /// gets SingleTestInProgress set to true.
        /// </summary>
        private void InformMVsSingleTestStartet(SolenoidCoils singleTestObject)
        {
            SK.SingleTestIdent = singleTestObject;
            EK.SingleTestIdent = singleTestObject;
            DK.SingleTestIdent = singleTestObject;
            PB.SingleTestIdent = singleTestObject;
            WP.SingleTestIdent = singleTestObject;
            WR.SingleTestIdent = singleTestObject;
            EO.SingleTestIdent = singleTestObject;
            TB.SingleTestIdent = singleTestObject;
            RBG.SingleTestIdent = singleTestObject;
            RBK.SingleTestIdent = singleTestObject;

            SK.SingleTestInProgress = true;
            EK.SingleTestInProgress = true;
            DK.SingleTestInProgress = true;
            PB.SingleTestInProgress = true;
            WP.SingleTestInProgress = true;
            WR.SingleTestInProgress = true;
            EO.SingleTestInProgress = true;
            TB.SingleTestInProgress = true;
            RBG.SingleTestInProgress = true;
            RBK.SingleTestInProgress = true;
        }

        /// <summary>
        /// SingleTestIdent is left unchanged; only the in-progress flag and the activity state are
        /// cleared.
        /// </summary>
        private void InformMVsSingleTestFinished(SolenoidCoils singleTestObject)
        {
            SK.SingleTestInProgress = false;
            EK.SingleTestInProgress = false;
            DK.SingleTestInProgress = false;
            PB.SingleTestInProgress = false;
            WP.SingleTestInProgress = false;
            WR.SingleTestInProgress = false;
            EO.SingleTestInProgress = false;
            TB.SingleTestInProgress = false;
            RBG.SingleTestInProgress = false;
            RBK.SingleTestInProgress = false;

            SK.State = SolenoidState.NotPowerd;
            EK.State = SolenoidState.NotPowerd;
            DK.State = SolenoidState.NotPowerd;
            PB.State = SolenoidState.NotPowerd;
            WP.State = SolenoidState.NotPowerd;
            WR.State = SolenoidState.NotPowerd;
            EO.State = SolenoidState.NotPowerd;
            TB.State = SolenoidState.NotPowerd;
            RBG.State = SolenoidState.NotPowerd;
            RBK.State = SolenoidState.NotPowerd;
        }

        #endregion


        #endregion

        #region AutoTest
        /// <summary>
        /// Counterpart of StartFinishSingleTest. It starts the auto test only when both locks are
        /// free, so a click during a single test does nothing, and it requests a stop when the auto
        /// test is already running.
        /// </summary>
        private void StartFinishAutoTest()
        {
            if ((this.Resources["BackgroundWorkerAutoTestLock"] as BackgroundWorkerIsBusy).IsFree)
            {
                if ((this.Resources["BackgroundWorkerSingleTestLock"] as BackgroundWorkerIsBusy).IsFree)
                {
                    this.StartAutoTest();
                }
            }
            else
            {
                this.AutoTestStopRequested.Set();
            }

        }

        /// <summary>
        /// Prepares the auto run on the UI thread. It takes the lock, flags every valve, copies
        /// EO's availability, sets the icons back to Idle (NotAvailable for EO when EO is
        /// unavailable), clears the ticker, resets the stop event, posts the start text and starts
        /// the worker.
        /// </summary>
        private void StartAutoTest()
        {
            (this.Resources["BackgroundWorkerAutoTestLock"] as BackgroundWorkerIsBusy).IsFree = false;

            if (AutoTestWorker == null)
            {
                AutoTestWorker = new BackgroundWorker();
                AutoTestWorker.WorkerReportsProgress = true;
                AutoTestWorker.WorkerSupportsCancellation = true;
                AutoTestWorker.ProgressChanged += new ProgressChangedEventHandler(this.AutoTestWorker_ProgressChanged);
                AutoTestWorker.DoWork += new DoWorkEventHandler(this.AutoTestWorker_DoWork);
                AutoTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.AutoTestWorker_RunWorkerCompleted);
            }

            this.InformMVsAutoTestStartet();

            // Must be copied before RunWorkerAsync, because the worker reads this field instead of
            // the EO dependency property.
            this.EOisAvailable = EO.IsAvailable;

            // Resetting the icons here clears any sticky Error icon from an earlier run, since the
            // ProgressChanged handlers never overwrite Error.
            SK.IconState = SolenoidStateIcons.Idle;
            DK.IconState = SolenoidStateIcons.Idle;
            EK.IconState = SolenoidStateIcons.Idle;
            PB.IconState = SolenoidStateIcons.Idle;
            WP.IconState = SolenoidStateIcons.Idle;
            WR.IconState = SolenoidStateIcons.Idle;



            if (EOisAvailable)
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

        


            MessageTicker.Clear();

            // Reset before the worker starts, for the same reason as in StartSingleTest.
            AutoTestStopRequested.Reset();

            MessageTicker.NewMessage(TXT_AutoTest_Start, StateIcons.Info); 

            this.AutoTestWorker.RunWorkerAsync();


        }

        /// <summary>
        /// Tests the valves one after another by ID: 82 SK, 81 DK, 80 EK, 83 PB, 86 WP, 87 WR, 89
        /// EO (only if EOisAvailable), 85 TB, 88 RBG, 84 RBK. The stop event is checked before each
        /// valve; when it is set, FinishTest sends the stop request and the method returns.
        /// CanControl is true for the six valves that get a second, controlled phase.
        /// </summary>
        private void AutoTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            BackgroundWorker worker = sender as BackgroundWorker;

            Communication objCommunication = new Communication();
            objCommunication.StartCommunication();

            // A stop that is already set before anything is sent returns without calling
            // FinishTest.
            if (AutoTestStopRequested.IsSet == true)
            {
                return;
            }

            // Half-second wait before the first valve, with another stop check after it.
            System.Threading.Thread.Sleep(500);

            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            // SK is tested first, with CanControl true, so it gets both the clocked and the
            // controlled phase.
            this.TestMV(objCommunication, "82", true, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            this.TestMV(objCommunication, "81", true, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            this.TestMV(objCommunication, "80", true, worker);
            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            this.TestMV(objCommunication, "83", true, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            // WP, WR, EO and RBG are passed CanControl false and get only the clocked phase.
            this.TestMV(objCommunication, "86", false, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            this.TestMV(objCommunication, "87", false, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            // EO is skipped without a request when it is not available; the stop check that
            // follows still runs.
            if (EOisAvailable == true)
            {
                this.TestMV(objCommunication, "89", false, worker);
            }


            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            this.TestMV(objCommunication, "85", true, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            this.TestMV(objCommunication, "88", false, worker);

            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            // No FinishTest follows the last valve. Each TestMV phase whose start succeeded has
            // already sent its own stop request.
            this.TestMV(objCommunication, "84", true, worker);


        }



        /// <summary>
        /// Handles types 1 and 2 in the same way as the single-test handler. It also handles type
        /// 3, which TestMV reports after each phase to show every valve as NotPowerd before the
        /// next request.
        /// </summary>
        private void AutoTestWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            if (e.ProgressPercentage == this.ProgressTyp_Message)
            {
                ProgressContainer_Message pcM = e.UserState as ProgressContainer_Message;


                if (this.LastMessageID != pcM.MessageID)
                {
                    MessageTicker.NewMessage(pcM.Message, pcM.Icon);
                }
                else
                {
                    MessageTicker.UpdateMessage(pcM.Message, pcM.Icon);
                }
                this.LastMessageID = pcM.MessageID;
            }

            else if (e.ProgressPercentage == this.ProgressTyp_MVvisual)
            {
                // The icon and state updates come from measurement replies parsed in
                // SendReportWorker, for whichever valve the reply names.
                ProgressContainer_Solenoid pcM = e.UserState as ProgressContainer_Solenoid;

                switch (pcM.TheCoil)
                {
                    case SolenoidCoils.DK:
                        if (DK.IconState != SolenoidStateIcons.Error) DK.IconState = pcM.IconState;
                        DK.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.EK:
                        if (EK.IconState != SolenoidStateIcons.Error) EK.IconState = pcM.IconState;
                        EK.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.SK:
                        if (SK.IconState != SolenoidStateIcons.Error) SK.IconState = pcM.IconState;
                        SK.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.EO:
                        if (EO.IconState != SolenoidStateIcons.Error) EO.IconState = pcM.IconState;
                        EO.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.PB:
                        if (PB.IconState != SolenoidStateIcons.Error) PB.IconState = pcM.IconState;
                        PB.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.TB:
                        if (TB.IconState != SolenoidStateIcons.Error) TB.IconState = pcM.IconState;
                        TB.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.WP:
                        if (WP.IconState != SolenoidStateIcons.Error) WP.IconState = pcM.IconState;
                        WP.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.WR:
                        if (WR.IconState != SolenoidStateIcons.Error) WR.IconState = pcM.IconState;
                        WR.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.RBG:
                        if (RBG.IconState != SolenoidStateIcons.Error) RBG.IconState = pcM.IconState;
                        RBG.State = pcM.ActivityState;
                        break;
                    case SolenoidCoils.RBK:
                        if (RBK.IconState != SolenoidStateIcons.Error) RBK.IconState = pcM.IconState;
                        RBK.State = pcM.ActivityState;
                        break;

                    default:
                        break;
                }

            }

            else if (e.ProgressPercentage == this.ProgressTyp_MVdeactivate)
            {
                // Sets the activity state of all ten valves; the icons are left unchanged, so OK
                // and Error marks from earlier valves stay visible.
                DK.State = SolenoidState.NotPowerd;
                EK.State = SolenoidState.NotPowerd;
                SK.State = SolenoidState.NotPowerd;
                EO.State = SolenoidState.NotPowerd;
                PB.State = SolenoidState.NotPowerd;
                TB.State = SolenoidState.NotPowerd;
                WP.State = SolenoidState.NotPowerd;
                WR.State = SolenoidState.NotPowerd;
                RBG.State = SolenoidState.NotPowerd;
                RBK.State = SolenoidState.NotPowerd;
            }


        }

        /// <summary>
        /// Shows the finish text and frees the auto lock, whether the run completed, was stopped,
        /// or was aborted by a not-supported reply.
        /// </summary>
        private void AutoTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
           
            MessageTicker.NewMessage(TXT_AutoTest_Finish, StateIcons.Info); 
            (this.Resources["BackgroundWorkerAutoTestLock"] as BackgroundWorkerIsBusy).IsFree = true;

            this.InformMVsAutoTestFinished();
        }


        /// <summary>
        /// Runs one valve through up to two phases on the worker thread. Phase one sends "30
        /// &lt;id&gt; 06 02", waits 500 ms and polls. If the start result is non-negative, it polls
        /// five more times, 500 ms apart, and sends "30 00 00 00", then shows every valve
        /// NotPowerd. With CanControl, phase two repeats this with mode 03. A complete phase takes
        /// eight waits, 8 × 500 ms = 4 s, plus request time.
        /// </summary>
        private void TestMV(Communication objCommunication, String RequestIOLID, Boolean CanControl, BackgroundWorker worker)
        {

            // Example: RequestIOLID "82" gives the request "30 82 06 02".
            CommunicationResult objCommunicationStartResult = objCommunication.DataPoll(worker, "30 " + RequestIOLID + " 06 02");
            this.SendReportWorker(ProgressId_StartTest, objCommunicationStartResult, worker);
            System.Threading.Thread.Sleep(500);


            CommunicationResult objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
            this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
            System.Threading.Thread.Sleep(500);

            // As in the single test, -100 and other negative start results skip the measurements;
            // they differ only in the message SendReportWorker reports.
            if (objCommunicationStartResult.ResultState >= 0 || objCommunicationStartResult.ResultState == -100)
            {

                if (objCommunicationStartResult.ResultState >= 0)
                {


                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    // Each of the five polls reports an icon update and a ticker line. Consecutive
                    // info lines share ID 105, so they update one ticker entry.
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // Sends the stop request after the five measurements of phase one.
                    objCommunication.DataPoll(worker, "30 00 00 00");
                    this.SendReportWorker(ProgressId_StopTest, objCommunicationStartResult, worker);
                    System.Threading.Thread.Sleep(500);


                }


            }

            // Reported whether or not phase one ran its measurements, so the panel shows every
            // valve NotPowerd between the phases.
            worker.ReportProgress(this.ProgressTyp_MVdeactivate);

            // Checked between the two phases, so a not-supported reply or a user stop during phase
            // one skips phase two.
            if (AutoTestStopRequested.IsSet == true)
            {
                this.FinishTest(objCommunication, worker);
                return;
            }

            if (CanControl == true)
            {


                // Example: RequestIOLID "82" gives the request "30 82 06 03".
                objCommunicationStartResult = objCommunication.DataPoll(worker, "30 " + RequestIOLID + " 06 03");
                this.SendReportWorker(ProgressId_StartTest, objCommunicationStartResult, worker);
                System.Threading.Thread.Sleep(500);


                objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                System.Threading.Thread.Sleep(500);

                // Phase two also requires that the start reply text does not begin with "7F"; a
                // non-negative ResultState alone is not enough here.
                if ((objCommunicationStartResult.ResultState >= 0) && (objCommunicationStartResult.Result.Substring(0, 2) != "7F"))
                {


                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // do the measurement
                    objCommunicationPollResult = objCommunication.DataPoll(worker, "21 04");
                    this.SendReportWorker(ProgressId_Measurement, objCommunicationPollResult, worker);
                    System.Threading.Thread.Sleep(500);

                    // Sends the stop request after the five measurements of phase two.
                    objCommunication.DataPoll(worker, "30 00 00 00");
                    this.SendReportWorker(ProgressId_StopTest, objCommunicationStartResult, worker);
                    System.Threading.Thread.Sleep(500);


                }


            }


            // Final NotPowerd report for this valve, sent whether or not phase two ran.
            worker.ReportProgress(this.ProgressTyp_MVdeactivate);


        }

        /// <summary>
        /// Sets AutoTestInProgress to true on every valve for the duration of the run.
        /// </summary>
        private void InformMVsAutoTestStartet()
        {
            SK.AutoTestInProgress = true;
            EK.AutoTestInProgress = true;
            DK.AutoTestInProgress = true;
            PB.AutoTestInProgress = true;
            WP.AutoTestInProgress = true;
            WR.AutoTestInProgress = true;
            EO.AutoTestInProgress = true;
            TB.AutoTestInProgress = true;
            RBG.AutoTestInProgress = true;
            RBK.AutoTestInProgress = true;

        }

        /// <summary>
        /// Clears the auto-test flag and sets every valve to NotPowerd. ResetTest also calls this,
        /// so a reset clears the flag even while the worker is still winding down.
        /// </summary>
        private void InformMVsAutoTestFinished()
        {
            SK.AutoTestInProgress = false;
            EK.AutoTestInProgress = false;
            DK.AutoTestInProgress = false;
            PB.AutoTestInProgress = false;
            WP.AutoTestInProgress = false;
            WR.AutoTestInProgress = false;
            EO.AutoTestInProgress = false;
            TB.AutoTestInProgress = false;
            RBG.AutoTestInProgress = false;
            RBK.AutoTestInProgress = false;

            SK.State = SolenoidState.NotPowerd;
            EK.State = SolenoidState.NotPowerd;
            DK.State = SolenoidState.NotPowerd;
            PB.State = SolenoidState.NotPowerd;
            WP.State = SolenoidState.NotPowerd;
            WR.State = SolenoidState.NotPowerd;
            EO.State = SolenoidState.NotPowerd;
            TB.State = SolenoidState.NotPowerd;
            RBG.State = SolenoidState.NotPowerd;
            RBK.State = SolenoidState.NotPowerd;
        }




        #endregion



        /// <summary>
        /// Sends the stop request with SendRequest rather than DataPoll and reports nothing to the
        /// UI. Any exception is logged and swallowed, so stopping never throws out of DoWork.
        /// </summary>
        private void FinishTest(Communication objCommunication, BackgroundWorker worker)
        {
            try
            {
                objCommunication.SendRequest(worker, "30 00 00 00");
            }
            catch (System.Exception ex)
            {
                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                logger.Log(ex);
            }

        }

        /// <summary>
        /// Runs on the worker thread and turns one CommunicationResult into UI reports. ProgressID
        /// selects the handling: a start reply gives a message naming the mode and the valve; a
        /// measurement reply is split into valve, status, error, not-supported and voltage fields
        /// and gives an icon update plus a message; a stop reply gives a message. Failures also set
        /// stop events. An exception, such as Substring on a reply that is too short, is logged,
        /// and no further report is sent.
        /// </summary>
        private void SendReportWorker(Int32 ProgressID, VDT.ApplicationFramework.CommunicationLayer.CommunicationResult result, BackgroundWorker worker)
        {
            try
            {
                if (ProgressID == this.ProgressId_StartTest)
                {
                    // ResultState: a non-negative value is a normal reply, -100 gets its own error
                    // text, and any other negative value is treated as a communication failure.
                    if (result.ResultState >= 0 || result.ResultState == -100)
                    {
                        if (result.ResultState == -100)
                        {
                            ProgressContainer_Message pcM = new ProgressContainer_Message();
                            pcM.Icon = StateIcons.Error;
                            pcM.Message = TXT_SingleTest_ErrorMV; 
                            pcM.MessageID = 102;
                            // Setting the single stop event also ends a running single-test loop.
                            // The auto worker does not read this event.
                            this.SingleTestStopRequested.Set();
                            worker.ReportProgress(this.ProgressTyp_Message, pcM);
                        }
                        else
                        {
                            // The reply is read at fixed offsets of space-separated two-digit
                            // tokens, each starting at a multiple of 3. Offset 3 is the second
                            // token, which is taken as the valve ID.
                            string mvId = result.Result.Substring(3, 2);
                            // The texts stay "n.a." when the token or the mode is not recognised.
                            string mvIdText = "n.a.";
                            SolenoidCoils theCoil = this.ReponseToCoil(mvId);
                            switch (theCoil)
                            {
                                case SolenoidCoils.DK:
                                    mvIdText = "DK";
                                    break;
                                case SolenoidCoils.EK:
                                    mvIdText = "EK";
                                    break;
                                case SolenoidCoils.SK:
                                    mvIdText = "SK";
                                    break;
                                case SolenoidCoils.EO:
                                    mvIdText = "EO";
                                    break;
                                case SolenoidCoils.PB:
                                    mvIdText = "PB";
                                    break;
                                case SolenoidCoils.TB:
                                    mvIdText = "TB";
                                    break;
                                case SolenoidCoils.WP:
                                    mvIdText = "WP";
                                    break;
                                case SolenoidCoils.WR:
                                    mvIdText = "WR";
                                    break;
                                case SolenoidCoils.RBG:
                                    mvIdText = "RBG";
                                    break;
                                case SolenoidCoils.RBK:
                                    mvIdText = "RBK";
                                    break;
                                default:
                                    break;
                            }

                            // Offset 9 is the fourth token, the mode: 01, 02 and 03 select the
                            // Einschalten, Takten and Regeln prefixes.
                            string mvControl = result.Result.Substring(9, 2);
                            string mvControlText = "n.a.";
                            if (mvControl == "01")
                            {
                                
                                mvControlText = this.TXT_SingleTest_StartMV_Einschalten; 
                            }
                            if (mvControl == "02")
                            {
                                mvControlText = this.TXT_SingleTest_StartMV_Takten;
                            }
                            if (mvControl == "03")
                            {
                                mvControlText = this.TXT_SingleTest_StartMV_Regeln;
                            }

                            ProgressContainer_Message pcM = new ProgressContainer_Message();
                            pcM.Icon = StateIcons.Info;
                            // Example: mode 02 and valve token 82 give the Takten prefix followed
                            // by "SK".
                            pcM.Message = mvControlText + mvIdText;
                            // ID 103 differs from the measurement IDs, so each start adds its own
                            // ticker line.
                            pcM.MessageID = 103;
                            worker.ReportProgress(this.ProgressTyp_Message, pcM);
                           

                        }
                    }
                    else
                    {
                        ProgressContainer_Message pcM = new ProgressContainer_Message();
                        pcM.Icon = StateIcons.Error;
                        pcM.Message = TXT_SingleTest_ErrorComLayerStart;  
                        pcM.MessageID = 100;
                        // A failed start also ends a running single-test loop through the stop
                        // event.
                        this.SingleTestStopRequested.Set();
                        worker.ReportProgress(this.ProgressTyp_Message, pcM);
                    }
                }

                // This is a separate if, and the Measurement branch below is its else-if, so a
                // StartTest ID passes through both checks without matching either.
                if (ProgressID == this.ProgressId_StopTest)
                {
                    if (result.ResultState >= 0 || result.ResultState == -100)
                    {
                        if (result.ResultState == -100)
                        {
                            ProgressContainer_Message pcM = new ProgressContainer_Message();
                            pcM.Icon = StateIcons.Error;
                            pcM.Message = TXT_SingleTest_StopError; 
                            pcM.MessageID = 201;
                            worker.ReportProgress(this.ProgressTyp_Message, pcM);
                        }
                        else
                        {
                            ProgressContainer_Message pcM = new ProgressContainer_Message();
                            pcM.Icon = StateIcons.Info;
                            pcM.Message = TXT_SingleTest_Stop; 
                            pcM.MessageID = 202;
                            worker.ReportProgress(this.ProgressTyp_Message, pcM);
                        }
                    }
                    else
                    {
                        ProgressContainer_Message pcM = new ProgressContainer_Message();
                        pcM.Icon = StateIcons.Error;
                        pcM.Message = TXT_SingleTest_ErrorComLayerStop; 
                        pcM.MessageID = 200;
                        worker.ReportProgress(this.ProgressTyp_Message, pcM);
                    }
                }

                else if (ProgressID == this.ProgressId_Measurement)
                {
                    // Same three-way split of ResultState as for start replies, with poll-specific
                    // texts and IDs 104 and 101.
                    if (result.ResultState >= 0 || result.ResultState == -100)
                    {
                        if (result.ResultState == -100)
                        {
                            ProgressContainer_Message pcM = new ProgressContainer_Message();
                            pcM.Icon = StateIcons.Error;
                            pcM.Message = TXT_SingleTest_PollError; 
                            pcM.MessageID = 104;
                            worker.ReportProgress(this.ProgressTyp_Message, pcM);

                        }
                        else
                        {
                            // 21 04 mvID mvStatus Umtgang UmgangsstatusToByte U
                            string mvID = result.Result.Substring(6, 2);
                            // Offsets 6, 12, 15 and 18 are the third, fifth, sixth and seventh
                            // tokens. Offset 21 with length 5 takes the eighth and ninth tokens,
                            // together with the space between them, as the voltage in big-endian
                            // hex.
                            string mvStatus = result.Result.Substring(12, 2);
                            string mvError = result.Result.Substring(15, 2);
                            string mvNotSupported = result.Result.Substring(18, 2);
                            string mvU = result.Result.Substring(21, 5);


                            // The valve named in the reply, not the valve that was requested,
                            // decides which icon is updated.
                            SolenoidCoils theCoil = this.ReponseToCoil(mvID);
                            string mvIdText = "Coil: n.a.";

                            switch (theCoil)
                            {
                                case SolenoidCoils.DK:
                                    mvIdText = "DK";
                                    break;
                                case SolenoidCoils.EK:
                                    mvIdText = "EK";
                                    break;
                                case SolenoidCoils.SK:
                                    mvIdText = "SK";
                                    break;
                                case SolenoidCoils.EO:
                                    mvIdText = "EO";
                                    break;
                                case SolenoidCoils.PB:
                                    mvIdText = "PB";
                                    break;
                                case SolenoidCoils.TB:
                                    mvIdText = "TB";
                                    break;
                                case SolenoidCoils.WP:
                                    mvIdText = "WP";
                                    break;
                                case SolenoidCoils.WR:
                                    mvIdText = "WR";
                                    break;
                                case SolenoidCoils.RBG:
                                    mvIdText = "RBG";
                                    break;
                                case SolenoidCoils.RBK:
                                    mvIdText = "RBK";
                                    break;
                                default:
                                    break;
                            }



                            // Status tokens 00 to 03 select a state text; any other value keeps
                            // "State: n.a.".
                            string mvStatusText = "State: n.a.";

                            if (mvStatus == "00")
                            {
                                mvStatusText = this.TXT_State_Ausschalten;
                            }
                            if (mvStatus == "01")
                            {
                                mvStatusText = this.TXT_State_Einschalten;
                            }
                            if (mvStatus == "02")
                            {
                                mvStatusText = this.TXT_State_Takten;
                            }
                            if (mvStatus == "03")
                            {
                                mvStatusText = this.TXT_State_Regeln;
                            }

                            string mvErrorText = "";


                            // An empty mvErrorText means no error; it decides both the valve icon
                            // and which message is sent below.
                            if (mvError != "00")
                            {
                                if (mvError == "10") mvErrorText = this.TXT_MV_Error_10;
                                else if (mvError == "11") mvErrorText = this.TXT_MV_Error_11;
                                else if (mvError == "12") mvErrorText = this.TXT_MV_Error_12;
                                else if (mvError == "15") mvErrorText = this.TXT_MV_Error_15;
                                else if (mvError == "16") mvErrorText = this.TXT_MV_Error_16;
                                else if (mvError == "17") mvErrorText = this.TXT_MV_Error_17;
                                else if (mvError == "20") mvErrorText = this.TXT_MV_Error_20;
                                else if (mvError == "21") mvErrorText = this.TXT_MV_Error_21;
                                else if (mvError == "22") mvErrorText = this.TXT_MV_Error_22;
                                else if (mvError == "25") mvErrorText = this.TXT_MV_Error_25;
                                else if (mvError == "26") mvErrorText = this.TXT_MV_Error_26;
                                else if (mvError == "27") mvErrorText = this.TXT_MV_Error_27;
                                else if (mvError == "30") mvErrorText = this.TXT_MV_Error_30;
                                else if (mvError == "31") mvErrorText = this.TXT_MV_Error_31;
                                else if (mvError == "35") mvErrorText = this.TXT_MV_Error_35;
                                else if (mvError == "36") mvErrorText = this.TXT_MV_Error_36;
                                else if (mvError == "37") mvErrorText = this.TXT_MV_Error_37;
                                else if (mvError == "40") mvErrorText = this.TXT_MV_Error_40;
                                else if (mvError == "45") mvErrorText = this.TXT_MV_Error_45;
                                else if (mvError == "50") mvErrorText = this.TXT_MV_Error_50;
                                else mvErrorText = this.TXT_MV_Error_E0;

                            }

                            string mvNotSupportedText = "";


                            // Any not-supported token other than these seven, including 00, leaves
                            // the text empty and counts as supported.
                            if (mvNotSupported == "11") mvNotSupportedText = this.TXT_MV_NotSupported_11;
                            if (mvNotSupported == "12") mvNotSupportedText = this.TXT_MV_NotSupported_12;
                            if (mvNotSupported == "B0") mvNotSupportedText = this.TXT_MV_NotSupported_B0;
                            if (mvNotSupported == "B1") mvNotSupportedText = this.TXT_MV_NotSupported_B1;
                            if (mvNotSupported == "B2") mvNotSupportedText = this.TXT_MV_NotSupported_B2;
                            if (mvNotSupported == "B3") mvNotSupportedText = this.TXT_MV_NotSupported_B3;
                            if (mvNotSupported == "B4") mvNotSupportedText = this.TXT_MV_NotSupported_B4;



                            String voltageText = "n.a V";
                            // Converter.strHex2Int32 can return the sentinels i32NotAvailable or
                            // i32Error, which keep "n.a V". Otherwise the value is divided by 1000
                            // and shown with up to two decimals: 12500 becomes "12.5 V", and 13000
                            // becomes "13 V".
                            Int32 iMvU = Converter.strHex2Int32(mvU, Endian.Big);
                            if (iMvU != Constants.i32NotAvailable && iMvU != Constants.i32Error)
                            {
                                voltageText = ((Double)iMvU / 1000.0).ToString("0.##") + " V";
                            }



                            ProgressContainer_Solenoid objSol = new ProgressContainer_Solenoid();

                            // Tokens 02 and 03 both show as Clocked; any other status leaves
                            // ActivityState unset.
                            if (mvStatus == "00") objSol.ActivityState = SolenoidState.NotPowerd;
                            if (mvStatus == "01") objSol.ActivityState = SolenoidState.On;
                            if (mvStatus == "02") objSol.ActivityState = SolenoidState.Clocked;
                            if (mvStatus == "03") objSol.ActivityState = SolenoidState.Clocked;

                            // Any recognised or unrecognised non-00 error token gives the Error
                            // icon, which then sticks in the ProgressChanged handlers.
                            if (mvErrorText == "") objSol.IconState = SolenoidStateIcons.OK;
                            else objSol.IconState = SolenoidStateIcons.Error;


                            // unknown has no case, so TheCoil stays unassigned; the
                            // ProgressChanged handlers act only on the ten known valves.
                            switch (theCoil)
                            {
                                case SolenoidCoils.DK:
                                    objSol.TheCoil = SolenoidCoils.DK;
                                    break;
                                case SolenoidCoils.EK:
                                    objSol.TheCoil = SolenoidCoils.EK;
                                    break;
                                case SolenoidCoils.SK:
                                    objSol.TheCoil = SolenoidCoils.SK;
                                    break;
                                case SolenoidCoils.EO:
                                    objSol.TheCoil = SolenoidCoils.EO;
                                    break;
                                case SolenoidCoils.PB:
                                    objSol.TheCoil = SolenoidCoils.PB;
                                    break;
                                case SolenoidCoils.TB:
                                    objSol.TheCoil = SolenoidCoils.TB;
                                    break;
                                case SolenoidCoils.WP:
                                    objSol.TheCoil = SolenoidCoils.WP;
                                    break;
                                case SolenoidCoils.WR:
                                    objSol.TheCoil = SolenoidCoils.WR;
                                    break;
                                case SolenoidCoils.RBG:
                                    objSol.TheCoil = SolenoidCoils.RBG;
                                    break;
                                case SolenoidCoils.RBK:
                                    objSol.TheCoil = SolenoidCoils.RBK;
                                    break;

                            }



                            // The icon update is reported before the ticker message, so the UI
                            // thread receives them in that order.
                            worker.ReportProgress(this.ProgressTyp_MVvisual, objSol);


                            ProgressContainer_Message pcM = new ProgressContainer_Message();

                            // A not-supported reason takes priority over a valve error in the
                            // message; the icon above depends only on the error.
                            if (mvNotSupportedText == "")
                            {
                                if (mvErrorText == "")
                                {
                                    pcM.Icon = StateIcons.Info;

                                    pcM.Message = mvIdText + " - " + mvStatusText + " - " + this.TXT_MV_Voltage + voltageText;
                                    pcM.MessageID = 105;
                                    worker.ReportProgress(this.ProgressTyp_Message, pcM);
                                }
                                else
                                {
                                    pcM.Icon = StateIcons.Error;
                                    pcM.Message = mvIdText + " - " + this.TXT_MV_Error + " " + this.TXT_MV_Reasons + mvErrorText;
                                    pcM.MessageID = 106;
                                    worker.ReportProgress(this.ProgressTyp_Message, pcM);
                                    // A valve error stops the single test but not the auto test,
                                    // which moves on to the next valve.
                                    this.SingleTestStopRequested.Set();
                                }
                            }
                            else
                            {
                                pcM.Icon = StateIcons.Error;
                                pcM.Message = mvIdText + " - " + this.TXT_MV_TestNotPossible + " " + this.TXT_MV_Reasons + mvNotSupportedText;
                                pcM.MessageID = 107;
                                worker.ReportProgress(this.ProgressTyp_Message, pcM);
                                // A not-supported reply ends both tests: the auto test at its next
                                // stop check, and the single test after its current loop pass.
                                this.AutoTestStopRequested.Set();
                                this.SingleTestStopRequested.Set();
                            }
 


                        }
                    }
                    else
                    {
                        ProgressContainer_Message pcM = new ProgressContainer_Message();
                        pcM.Icon = StateIcons.Error;
                        pcM.Message = TXT_SingleTest_ErrorComLayerPoll; 
                        pcM.MessageID = 101;
                        worker.ReportProgress(this.ProgressTyp_Message, pcM);
                        // A failed poll ends the single test; the auto test continues with its
                        // remaining polls.
                        this.SingleTestStopRequested.Set();
                    }
                }
            }


            catch (System.Exception ex)
            {
                // Logged and swallowed, so a malformed reply never ends the worker with an
                // exception.
                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                logger.Log(ex);
            }
        }

        /// <summary>
        /// Maps a two-character valve token back to its valve, using the same IDs that
        /// StartSingleTest and AutoTestWorker_DoWork send. The comparison is exact and
        /// case-sensitive, so any other token, including lowercase hex, gives unknown.
        /// </summary>
        private SolenoidCoils ReponseToCoil(string response)
        {

            if (response == "80") return SolenoidCoils.EK;
            if (response == "81") return SolenoidCoils.DK;
            if (response == "82") return SolenoidCoils.SK;
            if (response == "83") return SolenoidCoils.PB;

            if (response == "84") return SolenoidCoils.RBK;
            if (response == "85") return SolenoidCoils.TB;
            if (response == "86") return SolenoidCoils.WP;
            if (response == "87") return SolenoidCoils.WR;
            if (response == "88") return SolenoidCoils.RBG;
            if (response == "89") return SolenoidCoils.EO;

            return SolenoidCoils.unknown;
        }
    }
}
