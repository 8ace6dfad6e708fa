/*
 * Drives an actuator test from a WPF control: fifteen coil objects, exposed as dependency
 * properties, are switched through Communication.DataPoll requests sent by three
 * BackgroundWorkers. Loading deactivates everything and starts the initial worker, whose reply
 * sets the gear count and so decides whether SK and SKM take part. A single test keeps polling one
 * coil until its stop event is set, while the auto test walks the coils in a fixed order with at
 * most sixteen monitoring polls each. Both test workers report numbered steps to one shared
 * handler, which updates icons, animations, measurements and messages. Three lock resources decide
 * which worker may start.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Converter;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.Measurement;
using VDT.DiagnosticLayer.Measurement.ISO9141;

using VDT.Localization;

using ZenririxDiagnosticThemes;
using ZenririxDiagnosticThemes.Measurement;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTActuatorTestDIWA3E200Control.xaml
    /// </summary>
    public partial class VDTActuatorTestDIWA3E200Control : UserControl
    {
        #region Construcotr

        /// <summary>
        /// Initializes a new instance of the VDTActuatorTestDIWA3E200Control class.
        /// </summary>
        public VDTActuatorTestDIWA3E200Control()
        {
            // The constructor gives each control its own measurement record and fifteen coil
            // objects. The dependency properties are registered without a default value, so
            // without these assignments they would read null and the first handler touching a coil
            // would throw.
            this.InitializeComponent();
            // Starts as a fresh instance and is replaced again by ResetTestInternal; the progress
            // handler writes DS and the two integrator voltages into it.
            this.MeasurementAktortest = new MeasurementDataAktortest();
            // Nine plain coils; StartAnimation shows these with the LeakOut state.
            this.SK = new SolenoidCoil();
            this.DK = new SolenoidCoil();
            this.EK = new SolenoidCoil();
            this.PB = new SolenoidCoil();
            this.WP = new SolenoidCoil();
            this.WR = new SolenoidCoil();
            this.TB = new SolenoidCoil();
            this.RBG = new SolenoidCoil();
            this.RBK = new SolenoidCoil();

            // Six coils whose names end in M; their start codes come from reqEKM to reqTBM, and
            // both test workers hold back the first monitoring reply for them.
            this.SKM = new SolenoidCoil();
            this.DKM = new SolenoidCoil();
            this.EKM = new SolenoidCoil();
            this.PBM = new SolenoidCoil();
            this.RBKM = new SolenoidCoil();
            this.TBM = new SolenoidCoil();

            // SolenoidIdent ties each object to its enum member, the same values that
            // StartFinishSingleTest and InformMVsSingleTestStartet pass around.
            this.SK.SolenoidIdent = SolenoidCoils.SK;
            this.DK.SolenoidIdent = SolenoidCoils.DK;
            this.EK.SolenoidIdent = SolenoidCoils.EK;
            this.PB.SolenoidIdent = SolenoidCoils.PB;
            this.WP.SolenoidIdent = SolenoidCoils.WP;
            this.WR.SolenoidIdent = SolenoidCoils.WR;
            this.TB.SolenoidIdent = SolenoidCoils.TB;
            this.RBG.SolenoidIdent = SolenoidCoils.RBG;
            this.RBK.SolenoidIdent = SolenoidCoils.RBK;

            this.SKM.SolenoidIdent = SolenoidCoils.SKM;
            this.DKM.SolenoidIdent = SolenoidCoils.DKM;
            this.EKM.SolenoidIdent = SolenoidCoils.EKM;
            this.PBM.SolenoidIdent = SolenoidCoils.PBM;
            this.RBKM.SolenoidIdent = SolenoidCoils.RBKM;
            this.TBM.SolenoidIdent = SolenoidCoils.TBM;

        }
        
        #endregion Construcotr

        #region Dependencyproperties

        /// <summary>
        /// Holds the measurement record the progress handler fills; because it is a dependency
        /// property, replacing the instance in ResetTestInternal notifies any binding to it.
        /// </summary>
        public static readonly DependencyProperty MeasurementAktortestProperty =
                DependencyProperty.Register("MeasurementAktortest", typeof(MeasurementDataAktortest), typeof(VDTActuatorTestDIWA3E200Control));

        public MeasurementDataAktortest MeasurementAktortest
        {
            // Accessors go straight through GetValue and SetValue, so code and XAML bindings see
            // the same value; bindings bypass these wrappers, so logic added here would not run
            // for them.
            get { return (MeasurementDataAktortest)this.GetValue(MeasurementAktortestProperty); }
            set { this.SetValue(MeasurementAktortestProperty, value); }
        }

        /// <summary>
        /// Each coil property is registered with empty UIPropertyMetadata and therefore has no
        /// default; the constructor supplies the instance, and ResetTestInternal, DeactivateTest
        /// and the handlers only change its flags and states.
        /// </summary>
        public static readonly DependencyProperty SKProperty = DependencyProperty.Register("SK", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil SK
        {
            get { return (SolenoidCoil)this.GetValue(SKProperty); }
            set { this.SetValue(SKProperty, value); }
        }

        public static readonly DependencyProperty DKProperty = DependencyProperty.Register("DK", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil DK
        {
            get { return (SolenoidCoil)this.GetValue(DKProperty); }
            set { this.SetValue(DKProperty, value); }
        }

        public static readonly DependencyProperty EKProperty = DependencyProperty.Register("EK", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil EK
        {
            get { return (SolenoidCoil)this.GetValue(EKProperty); }
            set { this.SetValue(EKProperty, value); }
        }

        public static readonly DependencyProperty PBProperty = DependencyProperty.Register("PB", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil PB
        {
            get { return (SolenoidCoil)this.GetValue(PBProperty); }
            set { this.SetValue(PBProperty, value); }
        }

        public static readonly DependencyProperty WPProperty = DependencyProperty.Register("WP", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil WP
        {
            get { return (SolenoidCoil)this.GetValue(WPProperty); }
            set { this.SetValue(WPProperty, value); }
        }

        public static readonly DependencyProperty WRProperty = DependencyProperty.Register("WR", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil WR
        {
            get { return (SolenoidCoil)this.GetValue(WRProperty); }
            set { this.SetValue(WRProperty, value); }
        }

        public static readonly DependencyProperty TBProperty = DependencyProperty.Register("TB", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil TB
        {
            get { return (SolenoidCoil)this.GetValue(TBProperty); }
            set { this.SetValue(TBProperty, value); }
        }

        public static readonly DependencyProperty RBGProperty = DependencyProperty.Register("RBG", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil RBG
        {
            get { return (SolenoidCoil)this.GetValue(RBGProperty); }
            set { this.SetValue(RBGProperty, value); }
        }

        public static readonly DependencyProperty RBKProperty = DependencyProperty.Register("RBK", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil RBK
        {
            get { return (SolenoidCoil)this.GetValue(RBKProperty); }
            set { this.SetValue(RBKProperty, value); }
        }

        /// <summary>
        /// The M coil properties follow the same pattern; in the auto run they are tested after all
        /// plain coils, and the progress handler adds a voltage-band check for them.
        /// </summary>
        public static readonly DependencyProperty SKMProperty = DependencyProperty.Register("SKM", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil SKM
        {
            get { return (SolenoidCoil)this.GetValue(SKMProperty); }
            set { this.SetValue(SKMProperty, value); }
        }

        public static readonly DependencyProperty DKMProperty = DependencyProperty.Register("DKM", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil DKM
        {
            get { return (SolenoidCoil)this.GetValue(DKMProperty); }
            set { this.SetValue(DKMProperty, value); }
        }

        public static readonly DependencyProperty EKMProperty = DependencyProperty.Register("EKM", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil EKM
        {
            get { return (SolenoidCoil)this.GetValue(EKMProperty); }
            set { this.SetValue(EKMProperty, value); }
        }

        public static readonly DependencyProperty PBMProperty = DependencyProperty.Register("PBM", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil PBM
        {
            get { return (SolenoidCoil)this.GetValue(PBMProperty); }
            set { this.SetValue(PBMProperty, value); }
        }

        public static readonly DependencyProperty RBKMProperty = DependencyProperty.Register("RBKM", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil RBKM
        {
            get { return (SolenoidCoil)this.GetValue(RBKMProperty); }
            set { this.SetValue(RBKMProperty, value); }
        }

        public static readonly DependencyProperty TBMProperty = DependencyProperty.Register("TBM", typeof(SolenoidCoil), typeof(VDTActuatorTestDIWA3E200Control), new UIPropertyMetadata());

        public SolenoidCoil TBM
        {
            get { return (SolenoidCoil)this.GetValue(TBMProperty); }
            set { this.SetValue(TBMProperty, value); }
        }
        
        #endregion Dependencyproperties

        #region Variables

        /// <summary>
        /// Second byte of the start request: StartSingleTest and GetStartRequest append one of
        /// these to "04 ", giving for example "04 1F" for EK. The same concatenations are compared
        /// inside the worker loops to recognise an M coil, so changing a value here changes both
        /// the request and that check.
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
        /// Start codes for the six M coils; a test step whose request ends in one of these does not
        /// report its first monitoring reply.
        /// </summary>
        private string reqEKM = "0A";
        private string reqDKM = "0B";
        private string reqSKM = "0C";
        private string reqPBM = "0D";
        private string reqRBKM = "0E";
        private string reqTBM = "0F";

        /// <summary>
        /// German fallback texts. GetMessageTexts replaces them from the localization resources
        /// when the control loads, and ResourceManager.GetString returns null for a missing key,
        /// which then replaces the fallback as well.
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

        private string strTXTInitAktorTest = "Initialisiere Aktor-Test!";

        private string strTXTAktorAutoTestStart = "Auto-Test gestartet!";
        private string strTXTAktorAutoTestStop = "Auto-Test beendet!";

        private string strTXTAktorSensorOK = "Messspulenkreis ist in Ordnung!";
        private string strTXTAktorSensorNotOK = "Messspulenkreis scheint gestört!";
        private string strTXTAktorSensorWait = "Messspulenkreis - warte auf Information ...";
        private string strTXTAktorSensorUnknown = "Messspulenkreis kann nicht bewertet werden!";

        /// <summary>
        /// Status texts looked up by GetAktorStatusText; the hex suffix of each field name matches
        /// the decimal case value there, for example _21h is chosen for 33.
        /// </summary>
        private string strTXTMVstatus_0h = "Ansteuerung in Ordnung";
        private string strTXTMVstatus_1h = "Ansteuerung defekt";
        private string strTXTMVstatus_2h = "Leitungsunterbrechnung";
        private string strTXTMVstatus_3h = "Kurzschluss";
        private string strTXTMVstatus_4h = "Übertemperatur";
        private string strTXTMVstatus_5h = "Über- oder Unterspannung";
        private string strTXTMVstatus_6h = "Unbekannter Fehler";
        private string strTXTMVstatus_10h = "Nicht im Datensatz aktiviert";//0x10
        private string strTXTMVstatus_12h = "Kein Aktortest möglich wenn Drehzahlsignal vorhanden";
        private string strTXTMVstatus_14h = "Kein Aktortest möglich wenn N1-Sensor defekt";
        private string strTXTMVstatus_16h = "Betriebszustand Aktortest liegt nicht vor";
        private string strTXTMVstatus_FFh = "MV-Test noch nicht bereit";
        private string strTXTMVstatus_20h = "MV-Ansteuerung arbeitet korrekt";
        private string strTXTMVstatus_21h = "Kabelbruch";
        private string strTXTMVstatus_22h = "Kurzschluss nach Masse";
        private string strTXTMVstatus_23h = "Kurzschluss nach UB (H)";
        private string strTXTMVstatus_24h = "Kurzschluss nach UB (L)";
        private string strTXTMVstatus_25h = "Übertemperatur";//0x25
        private string strTXTMVstatus_26h = "Status ist unbekannt";//0x26
        private string strTXTMVstatus_27h = "MV hat Verbindung zu anderem MV.";
        private string strTXTMVstatus_30h = "Relaisansteuerung arbeitet korrekt";//0x30
        private string strTXTMVstatus_31h = "Ausgang ist nicht im Datensatz";//0x31
        private string strTXTMVstatus_32h = "Übertemperatur am Ausgang";//0x32
        private string strTXTMVstatus_33h = "Kurzschluss oder Last zu hoch";//0x33
        private string strTXTMVstatus_34h = "Kabelbruch, kein Element angeschlossen oder Last zu niedrig";//0x34
        private string strTXTMVstatus_80h = "Sense-Leitung scheint in Ordnung";//0x80
        private string strTXTMVstatus_81h = "Kurzschluss zwischen Sense-Leitung und Getriebemasse wird vermutet";//0x81
        private string strTXTMVstatus_82h = "Sense-Test bitte neu starten";//0x82
        private string strTXTMVstatus_unknown = "Unbekannter Status";

        /// <summary>
        /// Gear count from the initial reply, 4 until a reply is parsed. It is written on the UI
        /// thread in InitialWorker_RunWorkerCompleted and read on the auto test thread, which skips
        /// SK and SKM unless it equals 4; volatile makes that read see the latest write.
        /// </summary>
        private volatile int iNrOfGears = 4;

        /// <summary>
        /// Every catch block in this control logs through this one instance and then either carries
        /// on or deactivates the test.
        /// </summary>
        private Logger objLogger = new Logger();
        #endregion Variables
        
        #region Threads

        #region Initial Worker

        /// <summary>
        /// Created lazily by InitActuatorsData and reused for every reinitialisation; its handlers
        /// are attached only once, when it is created.
        /// </summary>
        private BackgroundWorker InitialWorker;

        /// <summary>
        /// Runs on the UI thread after the initial request. It frees all three locks first, then
        /// decides from the reply whether the test can run; the failure paths call DeactivateTest
        /// afterwards, which closes the single and auto locks again, so only the initialisation
        /// lock stays open. At the end it drops both test workers and creates fresh stop events so
        /// the next start begins from a clean state.
        /// </summary>
        private void InitialWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerSingleTestLock"]).IsFree = true;
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerAutoTestLock"]).IsFree = true;

                // A null result comes from the catch block in InitialWorker_DoWork.
                if (e.Result == null)
                {
                    this.MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.TestError);
                    this.DeactivateTest();
                }
                else
                {
                    // ResetTestInternal marks every coil available and applies the previous gear
                    // count; the parse below then overrides SK and SKM with the new count.
                    this.ResetTestInternal();
                    // The as cast yields null for any other object type; the next line would then
                    // throw and end in the catch below.
                    CommunicationResult result = e.Result as CommunicationResult;
                    if (result.ResultState >= 0)
                    {
                        // Only a reply with a non-negative ResultState that trims to exactly five
                        // characters is accepted, which fits two two-character tokens with one
                        // space, such as "01 04"; a three-token reply like "01 04 07" has eight
                        // characters and deactivates the test.
                        if (result.Result.Trim().Length == 5)
                        {
                            // Split on a single space; a five-character reply without a space,
                            // such as "ABCDE", yields one token, so values[1] throws and the catch
                            // below deactivates the test.
                            string[] values = result.Result.Trim().Split(new char[] { ' ' });
                            // The second token becomes the gear count through
                            // Converter.strHex2Int32; any result other than 4 takes the three-gear
                            // branch below.
                            this.iNrOfGears = Converter.strHex2Int32(values[1], Endian.MSB2LSB);
                            this.MessageTicker.Clear();
                            // With a count other than 4, SK and SKM are disabled here, and
                            // AutoTestWorker_DoWork skips them as well.
                            if (this.iNrOfGears != 4)
                            {
                                this.SK.IsAvailable = false;
                                this.SKM.IsAvailable = false;
                                this.MessageTicker.NewMessage(strTXTActuatorTestFreeGear3, StateIcons.Information);
                            }
                            else
                            {
                                this.SK.IsAvailable = true;
                                this.SKM.IsAvailable = true;
                                this.MessageTicker.NewMessage(strTXTActuatorTestFreeGear4, StateIcons.Information);
                            }
                        }
                        else
                        {
                            this.DeactivateTest();
                            this.MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.TestError);
                        }
                    }
                    else
                    {
                        this.DeactivateTest();
                        this.MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.TestError);
                    }
                }
                // Setting the workers to null makes StartSingleTest and StartAutoTest build new
                // workers with fresh handler subscriptions. InitialWorker_DoWork has already
                // waited until both were idle, so neither still reads the stop events replaced
                // here.
                this.SingelTestWorker = null;
                this.SingleTestStopRequested = new ManualResetEventSlim(false);
                this.SingleTestStartRequest = "";

                this.AutoTestWorker = null;
                this.AutoTestStopRequested = new ManualResetEventSlim(false);
                // No coil is selected until a test starts; the progress handler dereferences
                // activeCoil, so a step arriving without a selection ends in its catch.
                this.activeCoil = null;
            }
            catch (Exception ex)
            {
                // Any exception during evaluation leaves the control deactivated with the no-test
                // message.
                objLogger.Log(ex);
                this.DeactivateTest();
                this.MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.TestError);
            }
        }

        /// <summary>
        /// Runs on a background thread. It waits for any running test worker to finish, sends the
        /// reset request once, then sends one hardware-dependent request whose CommunicationResult
        /// becomes e.Result for the completion handler.
        /// </summary>
        private void InitialWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                #region Wait for Threads to finish

                // Polls IsBusy every 500 ms. Every shown path that starts this worker calls
                // DeactivateTest first, which sets both stop events, so the single test loop ends
                // at its next check and the auto test leaves its current coil and sends its final
                // reset.
                if (this.SingelTestWorker != null)
                {
                    do
                    {
                        Thread.Sleep(500);
                    }
                    while (this.SingelTestWorker.IsBusy);
                }

                if (this.AutoTestWorker != null)
                {
                    do
                    {
                        Thread.Sleep(500);
                    }
                    while (this.AutoTestWorker.IsBusy);
                }
                #endregion Wait for Threads to finish

                // The same "04 00" request the test workers poll until CheckDeactivateActors
                // accepts the reply; here it is sent once and its result is ignored.
                string tpReq = "04 00";//Datenpaket sicherheitshalber immer zurücksetzten
                Communication objCommuinication = new Communication();
                objCommuinication.DataPoll(null, tpReq);
                System.Threading.Thread.Sleep(200);
                
                // Two alternative configuration requests; the second one is used unless
                // GetHardwareInfo reports ECUDIWA7400.
                string defMVCANRequest = "01 01 04 2C 54";

                string activeRequest = "01 01 03 2C A4";

                ECUHardwareTyp hardwareTyp = objCommuinication.GetHardwareInfo();

                if (hardwareTyp == ECUHardwareTyp.ECUDIWA7400)
                {
                    activeRequest = defMVCANRequest;
                }

                // Only this last reply is handed on; the completion handler expects its Result to
                // trim to five characters.
                CommunicationResult lastResult = objCommuinication.DataPoll(null, activeRequest);

                e.Result = lastResult;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                // A null result tells the completion handler to deactivate the test and show the
                // no-test message.
                e.Result = null;
            }
        }        

        #endregion Initial Worker

        #region Single Test Workers

        #region Single Test Buttons
        /// <summary>
        /// Every coil button funnels into StartFinishSingleTest with its enum value, so one click
        /// starts a single test and the next click on any coil button stops it.
        /// </summary>
        private void Button_MV_SK_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.SK);
        }

        private void Button_MV_SKM_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.SKM);
        }

        private void Button_MV_DK_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.DK);
        }

        private void Button_MV_DKM_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.DKM);
        }

        private void Button_MV_EK_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.EK);
        }

        private void Button_MV_EKM_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.EKM);
        }

        private void Button_MV_PB_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.PB);
        }

        private void Button_MV_PBM_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.PBM);
        }

        private void Button_MV_WP_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.WP);
        }

        private void Button_MV_WR_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.WR);
        }

        private void Button_MV_TB_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.TB);
        }

        private void Button_MV_TBM_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.TBM);
        }

        private void Button_MV_RBG_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.RBG);
        }

        private void Button_MV_RBK_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.RBK);
        }

        private void Button_MV_RBKM_Click(object sender, RoutedEventArgs e)
        {
            this.StartFinishSingleTest(SolenoidCoils.RBKM);
        }

        /// <summary>
        /// Same sequence as ResetTest: deactivating first sets the stop events, then the initial
        /// worker waits for any running test before it queries again.
        /// </summary>
        private void ResetTestButton_Click(object sender, RoutedEventArgs e)
        {
            this.DeactivateTest();
            this.InitActuatorsData();
        } 

        /// <summary>
        /// Calls StartAutoTest directly; the coil buttons go through StartFinishSingleTest instead.
        /// </summary>
        private void AutoTestButton_Click(object sender, RoutedEventArgs e)
        {
            this.StartAutoTest();
        }
        #endregion Single Test Buttons

        /// <summary>
        /// Built by StartSingleTest on the UI thread and read by SingelTestWorker_DoWork on the
        /// worker thread, both to send it and to recognise M coils; it holds "04 " plus a code, or
        /// is emptied by the initial completion handler.
        /// </summary>
        private string SingleTestStartRequest = "";

        /// <summary>
        /// Stop signal for the single test loop: set by a second coil click, DeactivateTest and the
        /// Unloaded handler, reset when a new single test starts, and replaced by
        /// InitialWorker_RunWorkerCompleted.
        /// </summary>
        private ManualResetEventSlim SingleTestStopRequested = new ManualResetEventSlim(false);

        /// <summary>
        /// Coil currently shown as under test; the progress handler writes its icon and reads its
        /// name. StartSingleTest sets it, progress step 99 sets it during the auto test, and the
        /// completion handlers clear it.
        /// </summary>
        private volatile SolenoidCoil activeCoil;


        /// <summary>
        /// Acts as a toggle. When the single-test lock is free and the auto lock is free too, a new
        /// single test starts; when a single test holds its lock, the click only requests a stop,
        /// whichever coil button was pressed. While the auto lock is taken, a click on a free
        /// single test does nothing.
        /// </summary>
        private void StartFinishSingleTest(SolenoidCoils singleTestObject)
        {
            try
            {
                if ((((BackgroundWorkerIsBusy)Resources["BackgroundWorkerSingleTestLock"]).IsFree))
                {
                    if ((((BackgroundWorkerIsBusy)Resources["BackgroundWorkerAutoTestLock"]).IsFree))
                    {
                        this.StartSingleTest(singleTestObject);
                    }
                }
                else
                {
                    // The loop in SingelTestWorker_DoWork sees this at its next pass and ends
                    // after one more poll.
                    this.SingleTestStopRequested.Set();
                }

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Prepares one coil test on the UI thread: takes the single-test lock, marks all coils as
        /// in a single test, builds the start request, selects activeCoil, then starts the
        /// animation and the worker. The lock is released by SingelTestWorker_RunWorkerCompleted,
        /// by the initial completion handler, or by the default branch below.
        /// </summary>
        private void StartSingleTest(SolenoidCoils singleTestObject)
        {
            try
            {
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerSingleTestLock"]).IsFree = false;
                // The worker and its handlers are created once and reused until
                // InitialWorker_RunWorkerCompleted sets the field back to null.
                if (this.SingelTestWorker == null)
                {
                    this.SingelTestWorker = new BackgroundWorker();
                    this.SingelTestWorker.WorkerReportsProgress = true;
                    this.SingelTestWorker.WorkerSupportsCancellation = true;
                    this.SingelTestWorker.ProgressChanged += new ProgressChangedEventHandler(TestWorker_ProgressChanged);
                    this.SingelTestWorker.DoWork += new DoWorkEventHandler(SingelTestWorker_DoWork);
                    this.SingelTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SingelTestWorker_RunWorkerCompleted);
                }

                // Reset before the worker starts, so a stop left over from an earlier click or
                // from DeactivateTest does not end the new test at once.
                this.SingleTestStopRequested.Reset();
                this.InformMVsSingleTestStartet(singleTestObject);
                this.MessageTicker.Clear();
                // The request is "04 " followed by the coil code, for example DK gives "04 20" and
                // TBM gives "04 0F".
                this.SingleTestStartRequest = "04 ";
                switch (singleTestObject)
                {
                    case SolenoidCoils.DK:
                        this.SingleTestStartRequest += this.reqDK;
                        this.activeCoil = this.DK;
                        break;
                    case SolenoidCoils.DKM:
                        this.SingleTestStartRequest += this.reqDKM;
                        this.activeCoil = this.DKM;
                        break;
                    case SolenoidCoils.EK:
                        this.SingleTestStartRequest += this.reqEK;
                        this.activeCoil = this.EK;
                        break;
                    case SolenoidCoils.EKM:
                        this.SingleTestStartRequest += this.reqEKM;
                        this.activeCoil = this.EKM;
                        break;
                    case SolenoidCoils.PB:
                        this.SingleTestStartRequest += this.reqPB;
                        this.activeCoil = this.PB;
                        break;
                    case SolenoidCoils.PBM:
                        this.SingleTestStartRequest += this.reqPBM;
                        this.activeCoil = this.PBM;
                        break;
                    case SolenoidCoils.RBG:
                        this.SingleTestStartRequest += this.reqRBG;
                        this.activeCoil = this.RBG;
                        break;
                    case SolenoidCoils.RBK:
                        this.SingleTestStartRequest += this.reqRBK;
                        this.activeCoil = this.RBK;
                        break;
                    case SolenoidCoils.RBKM:
                        this.SingleTestStartRequest += this.reqRBKM;
                        this.activeCoil = this.RBKM;
                        break;
                    case SolenoidCoils.SK:
                        this.SingleTestStartRequest += this.reqSK;
                        this.activeCoil = this.SK;
                        break;
                    case SolenoidCoils.SKM:
                        this.SingleTestStartRequest += this.reqSKM;
                        this.activeCoil = this.SKM;
                        break;
                    case SolenoidCoils.TB:
                        this.SingleTestStartRequest += this.reqTB;
                        this.activeCoil = this.TB;
                        break;
                    case SolenoidCoils.TBM:
                        this.SingleTestStartRequest += this.reqTBM;
                        this.activeCoil = this.TBM;
                        break;
                    case SolenoidCoils.WP:
                        this.SingleTestStartRequest += this.reqWP;
                        this.activeCoil = this.WP;
                        break;
                    case SolenoidCoils.WR:
                        this.SingleTestStartRequest += this.reqWR;
                        this.activeCoil = this.WR;
                        break;
                    // An enum value without a case releases the lock, stops animations and reports
                    // an unknown coil; no worker is started.
                    default:
                        ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerSingleTestLock"]).IsFree = true;
                        this.activeCoil = null;
                        this.StopAllAnimations();
                        this.MessageTicker.Clear();
                        this.MessageTicker.NewMessage(strTXTUnknownMV, StateIcons.TestError);
                        return;
                }

                // StartAnimation compares by reference against the coil properties, so activeCoil
                // must be one of them for an animation to start.
                this.StartAnimation(this.activeCoil);
                // RunWorkerAsync throws while the worker is busy; the lock taken above is released
                // only in the completion handler, which keeps a second start from reaching this
                // call during a run.
                this.SingelTestWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Background part of a single test. It polls the reset request until CheckDeactivateActors
        /// accepts the reply, sends the start request, then polls a hardware-dependent monitoring
        /// request every 500 ms until SingleTestStopRequested is set. Results reach the UI only
        /// through ReportProgress codes: 1 start message, 10 deactivation result, 21 start
        /// animation, 23 or 46 measurement window.
        /// </summary>
        private void SingelTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                bool flag = true;
                // Up to 10 extra reset polls 500 ms apart, so the wait for deactivation is bounded
                // at about five seconds plus poll time.
                int iMaxNrOfWaitingLoops = 10;
                string tpReq = "04 00";//Datenpaket zurücksetzten

                Communication objCommunication = null;

                objCommunication = new Communication();
                BackgroundWorker worker = sender as BackgroundWorker;
                // Step 1 shows the start message with the name of activeCoil, which
                // StartSingleTest set before starting the worker.
                worker.ReportProgress(1);

                CommunicationResult result = objCommunication.DataPoll(null, tpReq);
                // Retries only while the reply is not yet accepted; each attempt is reported as
                // step 10 so the ticker shows the current deactivation state, and a stop request
                // ends the wait early.
                if (!CheckDeactivateActors(result))
                {
                    for (int l = 0; l < iMaxNrOfWaitingLoops; l++)
                    {
                        Thread.Sleep(500);
                        result = objCommunication.DataPoll(null, tpReq);
                        worker.ReportProgress(10, result);
                        if (CheckDeactivateActors(result) || this.SingleTestStopRequested.IsSet)
                        {
                            break;
                        }
                    }
                }
                // After a failed wait the last reply is reported once more, leaving the
                // deactivation error in the ticker, and the test ends without sending the start
                // request.
                if ((!CheckDeactivateActors(result)))
                {
                    worker.ReportProgress(10, result);
                }

                // The coil is started only after deactivation has been confirmed.
                if (CheckDeactivateActors(result))
                {
                    ECUHardwareTyp hardwareTyp = ECUHardwareTyp.ECUDIWA3400;
                    // Monitoring request and matching progress code: "12 23" with step 23 by
                    // default, "12 46" with step 46 for ECUDIWA7400; the progress handler picks
                    // MeasurementWindow23h or MeasurementWindow46h from that code.
                    string defMVCANRequest = "12 46";//EOL-Angaben Aktortest
                    
                    string activeRequest = "12 23";//EOL-Angaben Aktortest
                    
                    if (objCommunication.GetHardwareInfo() == ECUHardwareTyp.ECUDIWA7400)
                    {
                        activeRequest = defMVCANRequest;
                        hardwareTyp = ECUHardwareTyp.ECUDIWA7400;
                    }

                    Thread.Sleep(100);
                    CommunicationResult startRquestResult = objCommunication.DataPoll(null, this.SingleTestStartRequest);
                    // Step 21 starts the coil animation again, since every step-10 report before
                    // it stopped all animations.
                    worker.ReportProgress(21, startRquestResult);
                    int iTmpLoops = 0;
                    int i = 0;
                    // This loop has no count limit; it runs until SingleTestStopRequested is set,
                    // and the pass that sees the flag still polls and reports once before the
                    // do-while exits.
                    do
                    {
                        if (this.SingleTestStopRequested.IsSet)
                        {
                            flag = false;
                        }

                        CommunicationResult result2 = objCommunication.DataPoll(null, activeRequest);

                        // For M coils the first reply, at i = 0, is not reported: iTmpLoops
                        // becomes 1, so reporting starts at i = 1; for other coils iTmpLoops stays
                        // 0 and every reply is reported.
                        if ((this.SingleTestStartRequest == "04 " + this.reqEKM) || (this.SingleTestStartRequest == "04 " + this.reqDKM) || (this.SingleTestStartRequest == "04 " + this.reqSKM) || (this.SingleTestStartRequest == "04 " + this.reqPBM) || (this.SingleTestStartRequest == "04 " + this.reqTBM) || (this.SingleTestStartRequest == "04 " + this.reqRBKM))
                        {
                            iTmpLoops = 1;
                        }

                        if (i >= iTmpLoops)
                        {
                            if (hardwareTyp == ECUHardwareTyp.ECUDIWA3400)
                            {
                                worker.ReportProgress(23, result2);
                            }
                            else
                            {
                                worker.ReportProgress(46, result2);
                            }

                        }
                        // 500 ms between monitoring polls, so roughly two replies per second plus
                        // poll time.
                        Thread.Sleep(500);
                        i++;

                    }
                    while (flag);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here, so the worker completes normally and
                // SingelTestWorker_RunWorkerCompleted still runs and frees the lock.
                objLogger.Log(ex);
                this.DeactivateTest();
            }
        }

        /// <summary>
        /// Runs on the UI thread once the single test loop has ended. It frees the single-test lock
        /// so the next coil click starts a test again, marks both integrator voltages as not
        /// validated, clears the in-progress flag on every coil, forgets activeCoil and stops all
        /// animations; coil icons keep their last result.
        /// </summary>
        private void SingelTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerSingleTestLock"]).IsFree = true;
                this.MessageTicker.NewMessage(strTXTAktorSingleTestStop, StateIcons.Information);
                this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.NotValidated;
                this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.NotValidated;
                this.SK.SingleTestInProgress = false;
                this.EK.SingleTestInProgress = false;
                this.DK.SingleTestInProgress = false;
                this.PB.SingleTestInProgress = false;
                this.WP.SingleTestInProgress = false;
                this.WR.SingleTestInProgress = false;
                this.TB.SingleTestInProgress = false;
                this.RBG.SingleTestInProgress = false;
                this.RBK.SingleTestInProgress = false;

                this.SKM.SingleTestInProgress = false;
                this.DKM.SingleTestInProgress = false;
                this.EKM.SingleTestInProgress = false;
                this.PBM.SingleTestInProgress = false;
                this.RBKM.SingleTestInProgress = false;
                this.TBM.SingleTestInProgress = false;

                this.activeCoil = null;
                this.StopAllAnimations();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                this.DeactivateTest();
                this.MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.TestError);
            }
        }

        #endregion Single Test Workers

        #region Auto Test Worker

        /// <summary>
        /// Worker for single tests, created by StartSingleTest and set to null by
        /// InitialWorker_RunWorkerCompleted; InitialWorker_DoWork polls its IsBusy before
        /// reinitialising.
        /// </summary>
        private BackgroundWorker SingelTestWorker;

        /// <summary>
        /// Worker for the auto test, managed the same way by StartAutoTest and the initial
        /// completion handler.
        /// </summary>
        private BackgroundWorker AutoTestWorker;

        /// <summary>
        /// Stop signal checked before each coil in AutoTestWorker_DoWork and during both waits in
        /// TestAktor; in this code only DeactivateTest sets it.
        /// </summary>
        private ManualResetEventSlim AutoTestStopRequested = new ManualResetEventSlim(false);        

        /// <summary>
        /// Accepts a reply to the reset request only when ResultState is non-negative or exactly
        /// -100, Result is not null, and Result, trimmed and split on single spaces, gives exactly
        /// six tokens with the last equal to "13". A six-token reply ending in "13" passes; the
        /// same reply ending in "12", or with a doubled space that adds an empty token, fails. Any
        /// other case, including an exception from a null result, returns false.
        /// </summary>
        private bool CheckDeactivateActors(CommunicationResult result)
        {
            try
            {
                if (result.ResultState >= 0 || result.ResultState == -100)
                {
                    if (result.Result != null)
                    {
                        string[] results = result.Result.Trim().Split(new char[] { ' ' });
                        if (results.Length == 6)
                        {
                            if (results[5] == "13")
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// UI-thread start of the auto test: takes the auto lock, creates the worker and its
        /// handlers once, clears icons, animations and messages, and launches
        /// AutoTestWorker_DoWork. activeCoil is cleared here because each coil step sets it again
        /// through progress step 99.
        /// </summary>
        private void StartAutoTest()
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerAutoTestLock"]).IsFree = false;

            if (this.AutoTestWorker == null)
            {
                this.AutoTestWorker = new BackgroundWorker();
                this.AutoTestWorker.WorkerReportsProgress = true;
                this.AutoTestWorker.WorkerSupportsCancellation = true;
                this.AutoTestWorker.ProgressChanged += new ProgressChangedEventHandler(TestWorker_ProgressChanged);
                this.AutoTestWorker.DoWork += new DoWorkEventHandler(AutoTestWorker_DoWork);
                this.AutoTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AutoTestWorker_RunWorkerCompleted);
            }

            // Reset so a stop left by an earlier DeactivateTest does not end the run at once; the
            // worker resets it once more when it begins.
            this.AutoTestStopRequested.Reset();
            this.activeCoil = null;
            this.DeleteAllIcons();
            this.StopAllAnimations();
            this.MessageTicker.Clear();
            this.MessageTicker.NewMessage(strTXTAktorAutoTestStart, StateIcons.Information);
            this.AutoTestWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Tests the coils on the background thread in this fixed order: EK, DK, SK, PB, RBK, TB,
        /// WP, WR, RBG, then EKM, DKM, SKM, PBM, RBKM, TBM, with SK and SKM only when iNrOfGears is
        /// 4. Before each coil, step 99 passes its name so the UI handler selects activeCoil;
        /// between coils, step 2 stops all animations. A set AutoTestStopRequested skips every
        /// remaining coil, and in all cases the run ends with one reset request reported as step
        /// 10.
        /// </summary>
        private void AutoTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string tpReq = "04 00";//Datenpaket zurücksetzten
            Communication objCommunication = null;

            objCommunication = new Communication();

            BackgroundWorker worker = sender as BackgroundWorker;
            // Reset again here, which discards any stop request raised between StartAutoTest and
            // the start of this thread.
            this.AutoTestStopRequested.Reset();
            if (!this.AutoTestStopRequested.IsSet)
            {
                // ReportProgress posts to the UI thread in call order, so step 99 selects
                // activeCoil before the step 1 and step 21 reports made inside TestAktor are
                // handled.
                worker.ReportProgress(99, "EK");
                this.TestAktor(worker, "EK", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "DK");
                this.TestAktor(worker, "DK", objCommunication);
            }
            worker.ReportProgress(2);
            // With a gear count other than 4, neither SK here nor SKM later is tested; step 2 is
            // still reported.
            if (this.iNrOfGears == 4)
            {
                if (!this.AutoTestStopRequested.IsSet)
                {

                    worker.ReportProgress(99, "SK");
                    this.TestAktor(worker, "SK", objCommunication);
                }
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "PB");
                this.TestAktor(worker, "PB", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "RBK");
                this.TestAktor(worker, "RBK", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "TB");
                this.TestAktor(worker, "TB", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "WP");
                this.TestAktor(worker, "WP", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "WR");
                this.TestAktor(worker, "WR", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "RBG");
                this.TestAktor(worker, "RBG", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "EKM");
                this.TestAktor(worker, "EKM", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "DKM");
                this.TestAktor(worker, "DKM", objCommunication);
            }
            worker.ReportProgress(2);
            if (this.iNrOfGears == 4)
            {
                if (!this.AutoTestStopRequested.IsSet)
                {
                    worker.ReportProgress(99, "SKM");
                    this.TestAktor(worker, "SKM", objCommunication);
                }
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "PBM");
                this.TestAktor(worker, "PBM", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "RBKM");
                this.TestAktor(worker, "RBKM", objCommunication);
            }
            worker.ReportProgress(2);
            if (!this.AutoTestStopRequested.IsSet)
            {
                worker.ReportProgress(99, "TBM");
                this.TestAktor(worker, "TBM", objCommunication);
            }

            // Final reset request after the last coil or after a stop; step 10 shows whether
            // deactivation was confirmed.
            CommunicationResult result = objCommunication.DataPoll(null, tpReq);
            worker.ReportProgress(10, result);

            Thread.Sleep(200);
        }

        /// <summary>
        /// Tests one coil of the auto run: polls the reset request until CheckDeactivateActors
        /// accepts it, at most 11 polls with 10 of them 500 ms apart, then sends GetStartRequest
        /// for the coil and polls the monitoring request 16 times at 500 ms, about eight seconds. A
        /// coil whose deactivation is never confirmed is skipped without a start request, and the
        /// stop event can cut both waits short.
        /// </summary>
        private void TestAktor(BackgroundWorker worker, string actualCoil, Communication objCommutanications)
        {
            int iMaxNrOfWaitingLoops = 10;
            int iNoff = 0;
            int i = 0;
            string tpReq = "04 00";//Datenpaket zurücksetzten

            // Step 1 announces the coil by the name of activeCoil, which step 99 selected just
            // before this call.
            worker.ReportProgress(1);
            CommunicationResult result = objCommutanications.DataPoll(null, tpReq);
            if ((!CheckDeactivateActors(result)))
            {
                for (int l = 0; l < iMaxNrOfWaitingLoops; l++)
                {
                    Thread.Sleep(500);
                    result = objCommutanications.DataPoll(null, tpReq);
                    worker.ReportProgress(10, result);
                    if (CheckDeactivateActors(result) || this.AutoTestStopRequested.IsSet)
                    {
                        break;
                    }
                }
            }
            // If deactivation was not confirmed, the last reply is reported once more as step 10,
            // leaving the error message shown.
            if ((!CheckDeactivateActors(result)))
            {
                worker.ReportProgress(10, result);
            }
            if (CheckDeactivateActors(result))
            {
                ECUHardwareTyp hardwareTyp = ECUHardwareTyp.ECUDIWA3400;
                string defMVCANRequest = "12 46";//EOL-Angaben Aktortest
                string activeRequest = "12 23";//EOL-Angaben Aktortest
                // Same hardware switch as in the single test: "12 23" reported as step 23, or "12
                // 46" reported as step 46 on ECUDIWA7400.
                if (objCommutanications.GetHardwareInfo() == ECUHardwareTyp.ECUDIWA7400)
                {
                    activeRequest = defMVCANRequest;
                    hardwareTyp = ECUHardwareTyp.ECUDIWA7400;
                }
                Thread.Sleep(100);
                CommunicationResult result2 = objCommutanications.DataPoll(null, GetStartRequest(actualCoil));
                // Step 21 restarts the animation of activeCoil after the step-10 reports stopped
                // it.
                worker.ReportProgress(21, result2);
                // Exactly 16 monitoring polls unless a stop is requested; with 500 ms sleeps that
                // is about eight seconds per coil plus poll time.
                while (i < 16)
                {
                    CommunicationResult result3 = objCommutanications.DataPoll(null, activeRequest);                    

                    // The stop check follows the poll, so on a stop the reply just read is dropped
                    // without a report.
                    if (this.AutoTestStopRequested.IsSet)
                    {
                        break;
                    }

                    // GetStartRequest is rebuilt for each comparison; for an M coil such as "DKM"
                    // it returns "04 0B", which matches, so iNoff becomes 1 and the reply at i = 0
                    // is not reported, leaving 15 reported replies.
                    if ((GetStartRequest(actualCoil) == "04 " + this.reqEKM) ||
                        (GetStartRequest(actualCoil) == "04 " + this.reqDKM) ||
                        (GetStartRequest(actualCoil) == "04 " + this.reqSKM) || 
                        (GetStartRequest(actualCoil) == "04 " + this.reqPBM) || 
                        (GetStartRequest(actualCoil) == "04 " + this.reqTBM) || 
                        (GetStartRequest(actualCoil) == "04 " + this.reqRBKM))
                    {
                        iNoff = 1;
                    }

                    if (i >= iNoff)
                    {
                        if (hardwareTyp == ECUHardwareTyp.ECUDIWA3400)
                        {
                            worker.ReportProgress(23, result3);
                        }
                        else
                        {
                            worker.ReportProgress(46, result3);
                        }
                    }
                    Thread.Sleep(500);
                    i++;
                }
            }
        }

        /// <summary>
        /// Builds the start request for a coil name used by the auto test: "04 " plus the matching
        /// code, for example "TB" gives "04 24". A null or unlisted name leaves just "04 ".
        /// </summary>
        private string GetStartRequest(string coil)
        {
            string strRequest = "04 ";
            if (coil != null)
            {
                switch (coil)
                {
                    case "DK":
                        strRequest += this.reqDK;
                        break;
                    case "DKM":
                        strRequest += this.reqDKM;
                        break;
                    case "EK":
                        strRequest += this.reqEK;
                        break;
                    case "EKM":
                        strRequest += this.reqEKM;
                        break;
                    case "PB":
                        strRequest += this.reqPB;
                        break;
                    case "PBM":
                        strRequest += this.reqPBM;
                        break;
                    case "RBG":
                        strRequest += this.reqRBG;
                        break;
                    case "RBK":
                        strRequest += this.reqRBK;
                        break;
                    case "RBKM":
                        strRequest += this.reqRBKM;
                        break;
                    case "SK":
                        strRequest += this.reqSK;
                        break;
                    case "SKM":
                        strRequest += this.reqSKM;
                        break;
                    case "TB":
                        strRequest += this.reqTB;
                        break;
                    case "TBM":
                        strRequest += this.reqTBM;
                        break;
                    case "WP":
                        strRequest += this.reqWP;
                        break;
                    case "WR":
                        strRequest += this.reqWR;
                        break;
                }
            }
            return strRequest;
        }

        /// <summary>
        /// UI-thread end of the auto test: frees the auto lock, posts the end message, marks the
        /// integrator voltages as not validated, clears every coil's SingleTestInProgress flag and
        /// all animations, and forgets activeCoil. Coil icons set during the run are kept, so the
        /// results stay visible.
        /// </summary>
        private void AutoTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerAutoTestLock"]).IsFree = true;
                this.MessageTicker.NewMessage(strTXTAktorAutoTestStop, StateIcons.Information);
                // Only the State of the voltages changes; their last values stay in the record.
                this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.NotValidated;
                this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.NotValidated;
                this.SK.SingleTestInProgress = false;
                this.EK.SingleTestInProgress = false;
                this.DK.SingleTestInProgress = false;
                this.PB.SingleTestInProgress = false;
                this.WP.SingleTestInProgress = false;
                this.WR.SingleTestInProgress = false;
                this.TB.SingleTestInProgress = false;
                this.RBG.SingleTestInProgress = false;
                this.RBK.SingleTestInProgress = false;
                this.SKM.SingleTestInProgress = false;
                this.DKM.SingleTestInProgress = false;
                this.EKM.SingleTestInProgress = false;
                this.PBM.SingleTestInProgress = false;
                this.RBKM.SingleTestInProgress = false;
                this.TBM.SingleTestInProgress = false;

                this.activeCoil = null;
                this.StopAllAnimations();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        } 
        #endregion Auto Test Worker

        #region Auxiliary Methods

        /// <summary>
        /// Gives every coil the identifier of the coil under test and sets SingleTestInProgress on
        /// all fifteen, not only on the selected one; with each coil's own SolenoidIdent from the
        /// constructor, every coil holds both values. The flags are cleared by the completion
        /// handlers, ResetTestInternal and DeactivateTest.
        /// </summary>
        private void InformMVsSingleTestStartet(SolenoidCoils singleTestObject)
        {
            try
            {
                this.SK.SingleTestIdent = singleTestObject;
                this.EK.SingleTestIdent = singleTestObject;
                this.DK.SingleTestIdent = singleTestObject;
                this.PB.SingleTestIdent = singleTestObject;
                this.WP.SingleTestIdent = singleTestObject;
                this.WR.SingleTestIdent = singleTestObject;
                this.TB.SingleTestIdent = singleTestObject;
                this.RBG.SingleTestIdent = singleTestObject;
                this.RBK.SingleTestIdent = singleTestObject;

                this.SKM.SingleTestIdent = singleTestObject;
                this.DKM.SingleTestIdent = singleTestObject;
                this.EKM.SingleTestIdent = singleTestObject;
                this.PBM.SingleTestIdent = singleTestObject;
                this.RBKM.SingleTestIdent = singleTestObject;
                this.TBM.SingleTestIdent = singleTestObject;

                this.SK.SingleTestInProgress = true;
                this.EK.SingleTestInProgress = true;
                this.DK.SingleTestInProgress = true;
                this.PB.SingleTestInProgress = true;
                this.WP.SingleTestInProgress = true;
                this.WR.SingleTestInProgress = true;
                this.TB.SingleTestInProgress = true;
                this.RBG.SingleTestInProgress = true;
                this.RBK.SingleTestInProgress = true;

                this.SKM.SingleTestInProgress = true;
                this.DKM.SingleTestInProgress = true;
                this.EKM.SingleTestInProgress = true;
                this.PBM.SingleTestInProgress = true;
                this.RBKM.SingleTestInProgress = true;
                this.TBM.SingleTestInProgress = true;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Puts every coil icon back to Idle; used at the start of an auto test and by
        /// DeactivateTest, while the animation State is handled separately by StopAllAnimations.
        /// </summary>
        private void DeleteAllIcons()
        {
            this.SK.IconState = SolenoidStateIcons.Idle;
            this.DK.IconState = SolenoidStateIcons.Idle;
            this.EK.IconState = SolenoidStateIcons.Idle;
            this.PB.IconState = SolenoidStateIcons.Idle;
            this.WP.IconState = SolenoidStateIcons.Idle;
            this.WR.IconState = SolenoidStateIcons.Idle;
            this.TB.IconState = SolenoidStateIcons.Idle;
            this.RBG.IconState = SolenoidStateIcons.Idle;
            this.RBK.IconState = SolenoidStateIcons.Idle;

            this.SKM.IconState = SolenoidStateIcons.Idle;
            this.DKM.IconState = SolenoidStateIcons.Idle;
            this.EKM.IconState = SolenoidStateIcons.Idle;
            this.PBM.IconState = SolenoidStateIcons.Idle;
            this.RBKM.IconState = SolenoidStateIcons.Idle;
            this.TBM.IconState = SolenoidStateIcons.Idle;
        }

        /// <summary>
        /// Sets the animation State of all fifteen coils to Idle; called for progress steps 2 and
        /// 10, at the start and end of tests and when an unknown coil is requested. Icons are left
        /// untouched.
        /// </summary>
        private void StopAllAnimations()
        {
            try
            {
                this.SK.State = SolenoidValve.SolenoidState.Idle;
                this.EK.State = SolenoidValve.SolenoidState.Idle;
                this.DK.State = SolenoidValve.SolenoidState.Idle;
                this.PB.State = SolenoidValve.SolenoidState.Idle;
                this.WP.State = SolenoidValve.SolenoidState.Idle;
                this.WR.State = SolenoidValve.SolenoidState.Idle;
                this.TB.State = SolenoidValve.SolenoidState.Idle;
                this.RBG.State = SolenoidValve.SolenoidState.Idle;
                this.RBK.State = SolenoidValve.SolenoidState.Idle;

                this.SKM.State = SolenoidValve.SolenoidState.Idle;
                this.DKM.State = SolenoidValve.SolenoidState.Idle;
                this.EKM.State = SolenoidValve.SolenoidState.Idle;
                this.PBM.State = SolenoidValve.SolenoidState.Idle;
                this.RBKM.State = SolenoidValve.SolenoidState.Idle;
                this.TBM.State = SolenoidValve.SolenoidState.Idle;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Returns true for the four status values whose texts in GetAktorStatusText report correct
        /// operation: 0, 32 (0x20), 48 (0x30) and 128 (0x80); any other value, such as 33, returns
        /// false.
        /// </summary>
        private bool GetAktorStatus(int Status)
        {
            try
            {
                switch (Status)
                {
                    case 0:
                        return true;
                    case 32:
                        return true;
                    case 48:
                        return true;
                    case 128:
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Maps a status byte to its text. Case values are decimal while the field names carry the
        /// hex value, so 16 maps to _10h, 37 to _25h and 255 to _FFh; a value without a case, such
        /// as 7, gets strTXTMVstatus_unknown.
        /// </summary>
        private string GetAktorStatusText(int Status)
        {
            try
            {
                switch (Status)
                {
                    case 0:
                        return this.strTXTMVstatus_0h;
                    case 1:
                        return this.strTXTMVstatus_1h;
                    case 2:
                        return this.strTXTMVstatus_2h;
                    case 3:
                        return this.strTXTMVstatus_3h;
                    case 4:
                        return this.strTXTMVstatus_4h;
                    case 5:
                        return this.strTXTMVstatus_5h;
                    case 6:
                        return this.strTXTMVstatus_6h;
                    case 16:
                        return this.strTXTMVstatus_10h;
                    case 18:
                        return this.strTXTMVstatus_12h;
                    case 20:
                        return this.strTXTMVstatus_14h;
                    case 22:
                        return this.strTXTMVstatus_16h;
                    case 255:
                        return this.strTXTMVstatus_FFh;
                    case 32:
                        return this.strTXTMVstatus_20h;
                    case 33:
                        return this.strTXTMVstatus_21h;
                    case 34:
                        return this.strTXTMVstatus_22h;
                    case 35:
                        return this.strTXTMVstatus_23h;
                    case 36:
                        return this.strTXTMVstatus_24h;
                    case 37:
                        return this.strTXTMVstatus_25h;
                    case 38:
                        return this.strTXTMVstatus_26h;
                    case 39:
                        return this.strTXTMVstatus_27h;
                    case 48:
                        return this.strTXTMVstatus_30h;
                    case 49:
                        return this.strTXTMVstatus_31h;
                    case 50:
                        return this.strTXTMVstatus_32h;
                    case 51:
                        return this.strTXTMVstatus_33h;
                    case 52:
                        return this.strTXTMVstatus_34h;
                    case 128:
                        return this.strTXTMVstatus_80h;
                    case 129:
                        return this.strTXTMVstatus_81h;
                    case 130:
                        return this.strTXTMVstatus_82h;
                    default:
                        return this.strTXTMVstatus_unknown;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                // Fallback when the lookup throws; this text is not taken from the localization
                // resources.
                return "Unkown error";
            }
        }

        /// <summary>
        /// Starts the animation of the given coil by reference comparison: the nine plain coils get
        /// LeakOut and the six M coils get LeakIn. Null, or an object that is none of the fifteen
        /// coil properties, matches nothing and is left unchanged.
        /// </summary>
        private void StartAnimation(SolenoidCoil coil)
        {
            try
            {
                if ((SolenoidCoil)coil == this.SK)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakOut;
                }

                if ((SolenoidCoil)coil == this.DK)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakOut;
                }

                if ((SolenoidCoil)coil == this.EK)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakOut;
                }

                if ((SolenoidCoil)coil == this.PB)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakOut;
                }

                if ((SolenoidCoil)coil == this.WP)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakOut;
                }

                if ((SolenoidCoil)coil == this.WR)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakOut;
                }

                if ((SolenoidCoil)coil == this.TB)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakOut;
                }

                if ((SolenoidCoil)coil == this.RBG)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakOut;
                }

                if ((SolenoidCoil)coil == this.RBK)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakOut;
                }

                if ((SolenoidCoil)coil == this.SKM)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakIn;
                }

                if ((SolenoidCoil)coil == this.DKM)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakIn;
                }

                if ((SolenoidCoil)coil == this.EKM)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakIn;
                }

                if ((SolenoidCoil)coil == this.PBM)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakIn;
                }

                if ((SolenoidCoil)coil == this.RBKM)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakIn;
                }

                if ((SolenoidCoil)coil == this.TBM)
                {
                    coil.State = SolenoidValve.SolenoidState.LeakIn;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        #endregion Auxiliary Methods
        #region Shared Workers Methods

        /// <summary>
        /// Last ticker text written by steps 1 and 10; when the next message is of the same kind,
        /// the handler calls UpdateMessage instead of NewMessage. Steps 23 and 46 clear it.
        /// </summary>
        private string LastMessage = "";
        /// <summary>
        /// Action after every Loop in Single and Auto Test Worker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread for every ReportProgress call of both test workers and
            // dispatches on the progress code: 99 selects activeCoil by name, 1 shows the start
            // message, 2 stops animations, 10 shows whether deactivation was confirmed, 21 starts
            // the animation, and 23 or 46 evaluate a measurement window. LastStep and LastMessage
            // remember the previous step so repeats update the ticker. Exceptions, for example
            // from a null activeCoil, are logged and the step is dropped.
            try
            {
                int i32Progress = e.ProgressPercentage;

                // UserState carries a coil name here; an unknown name leaves activeCoil as it was.
                if (i32Progress == 99)//Mittgeben aus welchem Test die Update aufgerufen wird
                {
                    string actualCoil = e.UserState as string;
                    if (actualCoil == "SK")
                    {
                        activeCoil = this.SK;
                    }
                    if (actualCoil == "DK")
                    {
                        activeCoil = this.DK;
                    }
                    if (actualCoil == "EK")
                    {
                        activeCoil = this.EK;
                    }
                    if (actualCoil == "PB")
                    {
                        activeCoil = this.PB;
                    }
                    if (actualCoil == "WP")
                    {
                        activeCoil = this.WP;
                    }
                    if (actualCoil == "SKM")
                    {
                        activeCoil = this.SKM;
                    }
                    if (actualCoil == "DKM")
                    {
                        activeCoil = this.DKM;
                    }
                    if (actualCoil == "EKM")
                    {
                        activeCoil = this.EKM;
                    }
                    if (actualCoil == "PBM")
                    {
                        activeCoil = this.PBM;
                    }
                    if (actualCoil == "WR")
                    {
                        activeCoil = this.WR;
                    }
                    if (actualCoil == "TB")
                    {
                        activeCoil = this.TB;
                    }
                    if (actualCoil == "RBG")
                    {
                        activeCoil = this.RBG;
                    }
                    if (actualCoil == "RBK")
                    {
                        activeCoil = this.RBK;
                    }
                    if (actualCoil == "TBM")
                    {
                        activeCoil = this.TBM;
                    }
                    if (actualCoil == "RBKM")
                    {
                        activeCoil = this.RBKM;
                    }
                    LastStep = 99;
                }
                else//Abhängig von Fortschritt aktiv änderbar
                {
                    // For every other code UserState is a CommunicationResult or null; steps 1 and
                    // 2 pass none.
                    CommunicationResult result = e.UserState as CommunicationResult;
                    if (i32Progress == 1)
                    {
                        // Only when the previous ticker text was already a start message is it
                        // updated in place; after steps 10, 23 or 46 a new start message is added.
                        if (!(this.LastMessage.Contains(strTXTAktorStart)))
                        {
                            // Reads activeCoil.Name, so activeCoil must already be set: by
                            // StartSingleTest for a single test, or by step 99 in the auto test.
                            this.MessageTicker.NewMessage(strTXTAktorStart + " " + activeCoil.Name, StateIcons.Testrunning);
                        }
                        else
                        {

                            this.MessageTicker.UpdateMessage(strTXTAktorStart + " " + activeCoil.Name, StateIcons.Testrunning);
                        }
                        LastMessage = strTXTAktorStart;
                        LastStep = 1;
                    }
                    if (i32Progress == 2)
                    {
                        this.StopAllAnimations();
                        LastStep = 2;
                    }
                    // Animations stop first, then the reply is judged with the same
                    // CheckDeactivateActors rule the workers use. A run of identical outcomes, as
                    // during the retry loop, updates one message, while a change between success
                    // and failure adds a new one.
                    if (i32Progress == 10)
                    {
                        this.StopAllAnimations();
                        if (CheckDeactivateActors(result))
                        {

                            if (!(this.LastMessage.Contains(strTXTAktorStopOK)))
                            {

                                this.MessageTicker.NewMessage(strTXTAktorStopOK, StateIcons.OK);
                            }
                            else
                            {
                                this.MessageTicker.UpdateMessage(strTXTAktorStopOK, StateIcons.OK);
                            }
                            LastMessage = strTXTAktorStopOK;

                        }
                        else
                        {
                            if (!(this.LastMessage.Contains(strTXTAktorStopNotOKtNotpossible)))
                            {
                                this.MessageTicker.NewMessage(strTXTAktorStopNotOKtNotpossible, StateIcons.TestError);
                            }
                            else
                            {
                                this.MessageTicker.UpdateMessage(strTXTAktorStopNotOKtNotpossible, StateIcons.TestError);
                            }
                            LastMessage = strTXTAktorStopNotOKtNotpossible;
                        }
                        LastStep = 10;
                    }
                    // Uses activeCoil as selected for the current test; StartAnimation leaves
                    // everything unchanged for null.
                    if (i32Progress == 21)
                    {
                        this.StartAnimation(activeCoil);
                        LastStep = 21;
                    }
                    if (i32Progress == 23)
                    {
                        // Clearing LastMessage makes the next step 1 or 10 add a new message
                        // rather than update the measurement text.
                        LastMessage = "";
                        // Three outcomes: a valid window is evaluated, an invalid window sets
                        // DataOutOfScale, and a missing Result or negative ResultState sets
                        // NotValidated. Each of them sets DS and, in most branches, the coil icon.
                        if (result.ResultState >= 0)
                        {
                            if (result.Result != null)
                            {
                                // MeasurementWindow23h parses the reply string; its DataIsValid,
                                // IsdSOK, AktorStatus and voltage properties drive every branch
                                // below.
                                MeasurementWindow23h Window23h = new MeasurementWindow23h();
                                Window23h.MeasurementWindow = result.Result;
                                if (Window23h.DataIsValid)
                                {
                                    // IsdSOK decides DS; only when it is true is the actuator
                                    // status evaluated, so with IsdSOK false the icon keeps its
                                    // previous state unless the M-coil voltage check below sets
                                    // it.
                                    if (Window23h.IsdSOK)
                                    {
                                        MeasurementAktortest.DS = "OK";

                                        // Status OK gives an OK icon and the status text; the
                                        // constants i32Error and i32NotAvailable give a
                                        // NotAvailable icon with an information message; any other
                                        // status is shown as an error.
                                        if (Window23h.IsAktorStatusOK)
                                        {
                                            this.activeCoil.IconState = SolenoidStateIcons.OK;

                                            if (LastStep == 23)
                                            {
                                                // LastStep == 23 means the previous report was also
                                                // a window reply, so the message is updated in
                                                // place; the first reply after step 21 adds a new
                                                // one.
                                                this.MessageTicker.UpdateMessage(GetAktorStatusText(Window23h.AktorStatus), StateIcons.OK);
                                            }
                                            else
                                            {
                                                this.MessageTicker.NewMessage(GetAktorStatusText(Window23h.AktorStatus), StateIcons.OK);
                                            }
                                        }
                                        else
                                        {
                                            if ((Window23h.AktorStatus == Constants.i32Error) || (Window23h.AktorStatus == Constants.i32NotAvailable))
                                            {
                                                this.activeCoil.IconState = SolenoidStateIcons.NotAvailable;

                                                if (LastStep == 23)
                                                {
                                                    this.MessageTicker.UpdateMessage(GetAktorStatusText(Window23h.AktorStatus), StateIcons.Information);
                                                }
                                                else
                                                {
                                                    this.MessageTicker.NewMessage(GetAktorStatusText(Window23h.AktorStatus), StateIcons.Information);
                                                }
                                            }
                                            else
                                            {
                                                this.activeCoil.IconState = SolenoidStateIcons.Error;

                                                if (LastStep == 23)
                                                {
                                                    this.MessageTicker.UpdateMessage(GetAktorStatusText(Window23h.AktorStatus), StateIcons.TestError);
                                                }
                                                else
                                                {
                                                    this.MessageTicker.NewMessage(GetAktorStatusText(Window23h.AktorStatus), StateIcons.TestError);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        MeasurementAktortest.DS = "error";
                                    }
                                    // Voltages are written whenever the window is valid, even when
                                    // IsdSOK is false.
                                    this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Valid;
                                    this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Valid;

                                    this.MeasurementAktortest.SpannungIntegrierer1.DisplayScaling = 100;
                                    this.MeasurementAktortest.SpannungIntegrierer2.DisplayScaling = 100;

                                    // Voltages are stored as hundredths with DisplayScaling 100;
                                    // the cast truncates, so 1.579 becomes 157 and 1.2345 becomes
                                    // 123.
                                    this.MeasurementAktortest.SpannungIntegrierer1.Value = (int)(Window23h.VoltageIgr1 * 100);
                                    this.MeasurementAktortest.SpannungIntegrierer2.Value = (int)(Window23h.VoltageIgr2 * 100);


                                    // M coils get an extra check that overrides the icon and
                                    // message from the status branch: the result is OK when either
                                    // voltage lies strictly between 1.2 and 2.0. With VoltageIgr1
                                    // = 0.9 and VoltageIgr2 = 1.5 it is OK; with 2.0 and 1.2 both
                                    // limits are missed and the coil shows Error.
                                    if ((activeCoil == this.SKM) || (activeCoil == this.DKM) || (activeCoil == this.EKM) || (activeCoil == this.PBM) || (activeCoil == this.TBM) || (activeCoil == this.RBKM))
                                    {
                                        // && binds tighter than ||, so this reads as (1.2 < V1 <
                                        // 2.0) or (1.2 < V2 < 2.0).
                                        if ((Window23h.VoltageIgr1 > 1.2) && (Window23h.VoltageIgr1 < 2.0) || (Window23h.VoltageIgr2 > 1.2) && (Window23h.VoltageIgr2 < 2.0))
                                        {
                                            this.activeCoil.IconState = SolenoidStateIcons.OK;

                                            if (LastStep == 23)
                                            {
                                                this.MessageTicker.UpdateMessage(strTXTAktorSensorOK, StateIcons.OK);
                                            }
                                            else
                                            {
                                                this.MessageTicker.NewMessage(strTXTAktorSensorOK, StateIcons.OK);
                                            }
                                        }
                                        else
                                        {
                                            this.activeCoil.IconState = SolenoidStateIcons.Error;

                                            if (LastStep == 23)
                                            {
                                                this.MessageTicker.UpdateMessage(strTXTAktorSensorNotOK, StateIcons.TestError);
                                            }
                                            else
                                            {
                                                this.MessageTicker.NewMessage(strTXTAktorSensorNotOK, StateIcons.TestError);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Window rejected by DataIsValid: values are marked out of
                                    // scale, the icon returns to Idle and the sensor-unknown text
                                    // is shown.
                                    MeasurementAktortest.DS = "n.a.";
                                    this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.DataOutOfScale;
                                    this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.DataOutOfScale;
                                    this.activeCoil.IconState = SolenoidStateIcons.Idle;
                                    if (LastStep == 23)
                                    {
                                        this.MessageTicker.UpdateMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                                    }
                                    else
                                    {
                                        this.MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                                    }
                                }
                            }
                            else
                            {
                                // No Result string: handled the same way, but the values are
                                // marked NotValidated.
                                MeasurementAktortest.DS = "n.a.";
                                this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.NotValidated;
                                this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.NotValidated;
                                this.activeCoil.IconState = SolenoidStateIcons.Idle;
                                if (LastStep == 23)
                                {
                                    this.MessageTicker.UpdateMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                                }
                                else
                                {
                                    this.MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                                }
                            }
                        }
                        else
                        {
                            // A ResultState below zero, including -100 which CheckDeactivateActors
                            // would accept, is treated like a missing reply.
                            MeasurementAktortest.DS = "n.a.";
                            this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.NotValidated;
                            this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.NotValidated;
                            this.activeCoil.IconState = SolenoidStateIcons.Idle;
                            if (LastStep == 23)
                            {
                                this.MessageTicker.UpdateMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                            }
                            else
                            {
                                this.MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                            }
                        }
                        // Recording 23 lets the following window reply update the same ticker
                        // message.
                        LastStep = 23;
                    }
                    // Same evaluation as step 23, parsed with MeasurementWindow46h for ECUDIWA7400
                    // replies; a change to one branch needs the same change in the other.
                    if (i32Progress == 46)
                    {
                        LastMessage = "";
                        if (result.ResultState >= 0)
                        {
                            if (result.Result != null)
                            {
                                MeasurementWindow46h Window46h = new MeasurementWindow46h();
                                Window46h.MeasurementWindow = result.Result;
                                if (Window46h.DataIsValid)
                                {
                                    if (Window46h.IsdSOK)
                                    {
                                        MeasurementAktortest.DS = "OK";

                                        if (Window46h.IsAktorStatusOK)
                                        {
                                            this.activeCoil.IconState = SolenoidStateIcons.OK;

                                            if (LastStep == 46)
                                            {
                                                this.MessageTicker.UpdateMessage(GetAktorStatusText(Window46h.AktorStatus), StateIcons.OK);
                                            }
                                            else
                                            {
                                                this.MessageTicker.NewMessage(GetAktorStatusText(Window46h.AktorStatus), StateIcons.OK);
                                            }
                                        }
                                        else
                                        {
                                            if ((Window46h.AktorStatus == Constants.i32Error) || (Window46h.AktorStatus == Constants.i32NotAvailable))
                                            {
                                                this.activeCoil.IconState = SolenoidStateIcons.NotAvailable;

                                                if (LastStep == 46)
                                                {
                                                    this.MessageTicker.UpdateMessage(GetAktorStatusText(Window46h.AktorStatus), StateIcons.Information);
                                                }
                                                else
                                                {
                                                    this.MessageTicker.NewMessage(GetAktorStatusText(Window46h.AktorStatus), StateIcons.Information);
                                                }
                                            }
                                            else
                                            {
                                                this.activeCoil.IconState = SolenoidStateIcons.Error;

                                                if (LastStep == 46)
                                                {
                                                    this.MessageTicker.UpdateMessage(GetAktorStatusText(Window46h.AktorStatus), StateIcons.TestError);
                                                }
                                                else
                                                {
                                                    this.MessageTicker.NewMessage(GetAktorStatusText(Window46h.AktorStatus), StateIcons.TestError);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        MeasurementAktortest.DS = "error";
                                    }
                                    this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.Valid;
                                    this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.Valid;

                                    this.MeasurementAktortest.SpannungIntegrierer1.DisplayScaling = 100;
                                    this.MeasurementAktortest.SpannungIntegrierer2.DisplayScaling = 100;

                                    this.MeasurementAktortest.SpannungIntegrierer1.Value = (int)(Window46h.VoltageIgr1 * 100);
                                    this.MeasurementAktortest.SpannungIntegrierer2.Value = (int)(Window46h.VoltageIgr2 * 100);


                                    if ((activeCoil == this.SKM) || (activeCoil == this.DKM) || (activeCoil == this.EKM) || (activeCoil == this.PBM) || (activeCoil == this.TBM) || (activeCoil == this.RBKM))
                                    {
                                        if ((Window46h.VoltageIgr1 > 1.2) && (Window46h.VoltageIgr1 < 2.0) || (Window46h.VoltageIgr2 > 1.2) && (Window46h.VoltageIgr2 < 2.0))
                                        {
                                            this.activeCoil.IconState = SolenoidStateIcons.OK;

                                            if (LastStep == 46)
                                            {
                                                this.MessageTicker.UpdateMessage(strTXTAktorSensorOK, StateIcons.OK);
                                            }
                                            else
                                            {
                                                this.MessageTicker.NewMessage(strTXTAktorSensorOK, StateIcons.OK);
                                            }
                                        }
                                        else
                                        {
                                            this.activeCoil.IconState = SolenoidStateIcons.Error;

                                            if (LastStep == 46)
                                            {
                                                this.MessageTicker.UpdateMessage(strTXTAktorSensorNotOK, StateIcons.TestError);
                                            }
                                            else
                                            {
                                                this.MessageTicker.NewMessage(strTXTAktorSensorNotOK, StateIcons.TestError);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    MeasurementAktortest.DS = "n.a.";
                                    this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.DataOutOfScale;
                                    this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.DataOutOfScale;
                                    this.activeCoil.IconState = SolenoidStateIcons.Idle;
                                    if (LastStep == 46)
                                    {
                                        this.MessageTicker.UpdateMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                                    }
                                    else
                                    {
                                        this.MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                                    }
                                }
                            }
                            else
                            {
                                MeasurementAktortest.DS = "n.a.";
                                this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.NotValidated;
                                this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.NotValidated;
                                this.activeCoil.IconState = SolenoidStateIcons.Idle;
                                if (LastStep == 46)
                                {
                                    this.MessageTicker.UpdateMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                                }
                                else
                                {
                                    this.MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                                }
                            }
                        }
                        else
                        {
                            MeasurementAktortest.DS = "n.a.";
                            this.MeasurementAktortest.SpannungIntegrierer1.State = MeasurementValueState.NotValidated;
                            this.MeasurementAktortest.SpannungIntegrierer2.State = MeasurementValueState.NotValidated;
                            this.activeCoil.IconState = SolenoidStateIcons.Idle;
                            if (LastStep == 46)
                            {
                                this.MessageTicker.UpdateMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                            }
                            else
                            {
                                this.MessageTicker.NewMessage(strTXTAktorSensorUnknown, StateIcons.Information);
                            }
                        }
                        // Steps 23 and 46 each compare LastStep only with their own code, so
                        // switching between them adds a new message.
                        LastStep = 46;
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        #endregion Shared Workers Methods

        #endregion Threads


        #region Public Methods

        /// <summary>
        /// Initializes the actuator data.
        /// </summary>
        private void InitActuatorsData()
        {
            // Starts the initial worker unless BackgroundWorkerLock shows it is already running; a
            // second call during initialisation does nothing. The lock is taken here on the UI
            // thread and freed in InitialWorker_RunWorkerCompleted.
            try
            {
                if ((((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree))
                {
                    ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
                    // Created once; later resets reuse the same worker and its handlers.
                    if (this.InitialWorker == null)
                    {
                        this.InitialWorker = new BackgroundWorker();
                        this.InitialWorker.WorkerReportsProgress = true;
                        this.InitialWorker.WorkerSupportsCancellation = true;
                        this.InitialWorker.DoWork += new DoWorkEventHandler(InitialWorker_DoWork);
                        this.InitialWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(InitialWorker_RunWorkerCompleted);
                    }
                    this.MessageTicker.NewMessage(strTXTInitAktorTest, StateIcons.TestReady);
                    this.InitialWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Resets the test intern.
        /// </summary>
        private void ResetTestInternal()
        {
            // Puts the display back into a known state before the new gear count is applied: every
            // icon Idle, every coil available, both in-progress flags cleared, every animation
            // Idle, a new measurement record and a reset message. Workers and locks are left as
            // they are.
            try
            {
                this.SK.IconState = SolenoidStateIcons.Idle;
                this.DK.IconState = SolenoidStateIcons.Idle;
                this.EK.IconState = SolenoidStateIcons.Idle;
                this.PB.IconState = SolenoidStateIcons.Idle;
                this.WP.IconState = SolenoidStateIcons.Idle;
                this.WR.IconState = SolenoidStateIcons.Idle;
                this.TB.IconState = SolenoidStateIcons.Idle;
                this.RBG.IconState = SolenoidStateIcons.Idle;
                this.RBK.IconState = SolenoidStateIcons.Idle;

                this.SKM.IconState = SolenoidStateIcons.Idle;
                this.DKM.IconState = SolenoidStateIcons.Idle;
                this.EKM.IconState = SolenoidStateIcons.Idle;
                this.PBM.IconState = SolenoidStateIcons.Idle;
                this.RBKM.IconState = SolenoidStateIcons.Idle;
                this.TBM.IconState = SolenoidStateIcons.Idle;

                this.SK.IsAvailable = true;
                this.DK.IsAvailable = true;
                this.EK.IsAvailable = true;
                this.PB.IsAvailable = true;
                this.WP.IsAvailable = true;
                this.WR.IsAvailable = true;
                this.TB.IsAvailable = true;
                this.RBG.IsAvailable = true;
                this.RBK.IsAvailable = true;

                this.SKM.IsAvailable = true;
                this.DKM.IsAvailable = true;
                this.EKM.IsAvailable = true;
                this.PBM.IsAvailable = true;
                this.RBKM.IsAvailable = true;
                this.TBM.IsAvailable = true;

                this.SK.SingleTestInProgress = false;
                this.EK.SingleTestInProgress = false;
                this.DK.SingleTestInProgress = false;
                this.PB.SingleTestInProgress = false;
                this.WP.SingleTestInProgress = false;
                this.WR.SingleTestInProgress = false;
                this.TB.SingleTestInProgress = false;
                this.RBG.SingleTestInProgress = false;
                this.RBK.SingleTestInProgress = false;
                this.SKM.SingleTestInProgress = false;
                this.DKM.SingleTestInProgress = false;
                this.EKM.SingleTestInProgress = false;
                this.PBM.SingleTestInProgress = false;
                this.RBKM.SingleTestInProgress = false;
                this.TBM.SingleTestInProgress = false;


                this.SK.AutoTestInProgress = false;
                this.EK.AutoTestInProgress = false;
                this.DK.AutoTestInProgress = false;
                this.PB.AutoTestInProgress = false;
                this.WP.AutoTestInProgress = false;
                this.WR.AutoTestInProgress = false;
                this.TB.AutoTestInProgress = false;
                this.RBG.AutoTestInProgress = false;
                this.RBK.AutoTestInProgress = false;
                this.SKM.AutoTestInProgress = false;
                this.DKM.AutoTestInProgress = false;
                this.EKM.AutoTestInProgress = false;
                this.PBM.AutoTestInProgress = false;
                this.RBKM.AutoTestInProgress = false;
                this.TBM.AutoTestInProgress = false;

                this.SK.State = SolenoidValve.SolenoidState.Idle;
                this.EK.State = SolenoidValve.SolenoidState.Idle;
                this.DK.State = SolenoidValve.SolenoidState.Idle;
                this.PB.State = SolenoidValve.SolenoidState.Idle;
                this.WP.State = SolenoidValve.SolenoidState.Idle;
                this.WR.State = SolenoidValve.SolenoidState.Idle;
                this.TB.State = SolenoidValve.SolenoidState.Idle;
                this.RBG.State = SolenoidValve.SolenoidState.Idle;
                this.RBK.State = SolenoidValve.SolenoidState.Idle;

                this.SKM.State = SolenoidValve.SolenoidState.Idle;
                this.DKM.State = SolenoidValve.SolenoidState.Idle;
                this.EKM.State = SolenoidValve.SolenoidState.Idle;
                this.PBM.State = SolenoidValve.SolenoidState.Idle;
                this.RBKM.State = SolenoidValve.SolenoidState.Idle;
                this.TBM.State = SolenoidValve.SolenoidState.Idle;

                // A new instance rather than cleared values; bindings follow it through the
                // dependency property.
                this.MeasurementAktortest = new MeasurementDataAktortest();
                this.MessageTicker.Clear();
                this.MessageTicker.NewMessage(strTXTReset, StateIcons.Information);

                //Test auf nur 3 Gänge

                if (this.iNrOfGears != 4)
                {
                    // Uses the gear count from the previous initialisation; the only caller
                    // applies the new count right afterwards.
                    this.SK.IsAvailable = false;
                    this.SKM.IsAvailable = false;
                    this.MessageTicker.NewMessage(strTXTActuatorTestFreeGear3, StateIcons.Information);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                this.DeactivateTest();
                this.MessageTicker.NewMessage(strTXTNoActuatorTest, StateIcons.TestError);
            }
        }

        /// <summary>
        /// Deactivates the test.
        /// </summary>
        private void DeactivateTest()
        {
            // Stops and disables every test: sets both stop events, clears icons, marks all coils
            // unavailable with both in-progress flags false and animations Idle, and finally
            // closes the single and auto locks so no test can start. Those locks open again only
            // in InitialWorker_RunWorkerCompleted, and only on its success path.
            try
            {
                        // The events are set before the coils are reset, so running workers begin
                        // winding down at their next check.
                        this.SingleTestStopRequested.Set();
                        this.AutoTestStopRequested.Set();
                        this.DeleteAllIcons();
                        this.SK.IsAvailable = false;
                        this.DK.IsAvailable = false;
                        this.EK.IsAvailable = false;
                        this.PB.IsAvailable = false;
                        this.WP.IsAvailable = false;
                        this.WR.IsAvailable = false;
                        this.TB.IsAvailable = false;
                        this.RBG.IsAvailable = false;
                        this.RBK.IsAvailable = false;
                        this.SKM.IsAvailable = false;
                        this.DKM.IsAvailable = false;
                        this.EKM.IsAvailable = false;
                        this.PBM.IsAvailable = false;
                        this.RBKM.IsAvailable = false;
                        this.TBM.IsAvailable = false;

                        this.SK.SingleTestInProgress = false;
                        this.EK.SingleTestInProgress = false;
                        this.DK.SingleTestInProgress = false;
                        this.PB.SingleTestInProgress = false;
                        this.WP.SingleTestInProgress = false;
                        this.WR.SingleTestInProgress = false;
                        this.TB.SingleTestInProgress = false;
                        this.RBG.SingleTestInProgress = false;
                        this.RBK.SingleTestInProgress = false;
                        this.SKM.SingleTestInProgress = false;
                        this.DKM.SingleTestInProgress = false;
                        this.EKM.SingleTestInProgress = false;
                        this.PBM.SingleTestInProgress = false;
                        this.RBKM.SingleTestInProgress = false;
                        this.TBM.SingleTestInProgress = false;

                        this.SK.AutoTestInProgress = false;
                        this.EK.AutoTestInProgress = false;
                        this.DK.AutoTestInProgress = false;
                        this.PB.AutoTestInProgress = false;
                        this.WP.AutoTestInProgress = false;
                        this.WR.AutoTestInProgress = false;
                        this.TB.AutoTestInProgress = false;
                        this.RBG.AutoTestInProgress = false;
                        this.RBK.AutoTestInProgress = false;
                        this.SKM.AutoTestInProgress = false;
                        this.DKM.AutoTestInProgress = false;
                        this.EKM.AutoTestInProgress = false;
                        this.PBM.AutoTestInProgress = false;
                        this.RBKM.AutoTestInProgress = false;
                        this.TBM.AutoTestInProgress = false;

                        this.SK.State = SolenoidValve.SolenoidState.Idle;
                        this.EK.State = SolenoidValve.SolenoidState.Idle;
                        this.DK.State = SolenoidValve.SolenoidState.Idle;
                        this.PB.State = SolenoidValve.SolenoidState.Idle;
                        this.WP.State = SolenoidValve.SolenoidState.Idle;
                        this.WR.State = SolenoidValve.SolenoidState.Idle;
                        this.TB.State = SolenoidValve.SolenoidState.Idle;
                        this.RBG.State = SolenoidValve.SolenoidState.Idle;
                        this.RBK.State = SolenoidValve.SolenoidState.Idle;
                        this.SKM.State = SolenoidValve.SolenoidState.Idle;
                        this.DKM.State = SolenoidValve.SolenoidState.Idle;
                        this.EKM.State = SolenoidValve.SolenoidState.Idle;
                        this.PBM.State = SolenoidValve.SolenoidState.Idle;
                        this.RBKM.State = SolenoidValve.SolenoidState.Idle;
                        this.TBM.State = SolenoidValve.SolenoidState.Idle;

                        ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerSingleTestLock"]).IsFree = false;
                        ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerAutoTestLock"]).IsFree = false;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Resets the test.
        /// </summary>
        public void ResetTest()
        {
            // Public entry for a full restart: deactivate, then reinitialise; the initial worker
            // waits for any running test worker before sending its requests.
            this.DeactivateTest();
            this.InitActuatorsData();
        }
        #endregion Public Methods

        #region Control Events

        #region RootControl
        /// <summary>
        /// Order matters: texts are loaded before any message is shown, the test is deactivated so
        /// both test locks are closed, and initialisation then reopens them once its reply is
        /// accepted.
        /// </summary>
        private void TheRoot_Loaded(object sender, RoutedEventArgs e)
        {
            this.GetMessageTexts();
            this.DeactivateTest();
            this.InitActuatorsData();
        }

        private void TheRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only the single test is asked to stop here; a running auto test continues through
            // its remaining coils.
            this.SingleTestStopRequested.Set();
            return;
        } 
        #endregion RootControl

        #region GetMessageTexts

        /// <summary>
        /// Replaces the German default texts with localized ones from
        /// VDT.Localization.Resources.Messages for the current UI culture, on every Loaded event.
        /// </summary>
        private void GetMessageTexts()
        {
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly); //Must be System.Resources
            this.strTXTReset = rm.GetString("Sole_Reset");
            this.strTXTUnknownMV = rm.GetString("Sole_UnkownCoil");
            this.strTXTNoActuatorTest = rm.GetString("Sole_NotPossible");
            this.strTXTActuatorTestFreeGear3 = rm.GetString("Sole_Test3gear");
            this.strTXTActuatorTestFreeGear4 = rm.GetString("Sole_Test4gear");
            this.strTXTAktorStart = rm.GetString("Sole_StartCoil");
            this.strTXTAktorStopNotOKtNotpossible = rm.GetString("Sole_FailCoilDeact");
            this.strTXTAktorSensorOK = rm.GetString("Sole_SensorOK");
            this.strTXTAktorSensorNotOK = rm.GetString("Sole_SensorDefect");
            this.strTXTAktorSensorWait = rm.GetString("Sole_SensorWait");
            this.strTXTAktorSensorUnknown = rm.GetString("Sole_SensorNotEval");
            this.strTXTInitAktorTest = rm.GetString("Sole_Init");
            this.strTXTAktorSingleTestStop = rm.GetString("Sole_Finished");
            this.strTXTAktorStartNotpossible = rm.GetString("Sole_CouldNotAdress");
            this.strTXTAktorStopOK = rm.GetString("Sole_Disabled");
            this.strTXTAktorAutoTestStop = rm.GetString("Sole_AutoEnd");
            this.strTXTAktorAutoTestStart = rm.GetString("Sole_AutoStart");
            this.strTXTMVstatus_0h = rm.GetString("Relay_OK");
            this.strTXTMVstatus_1h = rm.GetString("Relay_Defect");
            this.strTXTMVstatus_2h = rm.GetString("Relay_NoConnect");
            this.strTXTMVstatus_3h = rm.GetString("Relay_ShortCircuit");
            // Status 4 and status 37 share the key Relay_OverTemp, so both show the same text.
            this.strTXTMVstatus_4h = rm.GetString("Relay_OverTemp");
            this.strTXTMVstatus_5h = rm.GetString("Relay_WrongVoltage");
            this.strTXTMVstatus_6h = rm.GetString("Relay_ErrorUnknown");
            this.strTXTMVstatus_10h = rm.GetString("Relay_NotActive");//0x10
            this.strTXTMVstatus_12h = rm.GetString("Relay_NotPossible1");
            this.strTXTMVstatus_14h = rm.GetString("Relay_NotPossible2");
            this.strTXTMVstatus_16h = rm.GetString("RelayTestNa");
            this.strTXTMVstatus_FFh = rm.GetString("Relay_SVnotReady");
            this.strTXTMVstatus_20h = rm.GetString("Relay_SVOK");
            this.strTXTMVstatus_21h = rm.GetString("Relay_CableBreak");
            this.strTXTMVstatus_22h = rm.GetString("Relay_ShortCGround");
            this.strTXTMVstatus_23h = rm.GetString("Relay_ShortC_H");
            this.strTXTMVstatus_24h = rm.GetString("Relay_ShortC_L");
            this.strTXTMVstatus_25h = rm.GetString("Relay_OverTemp");//0x25
            this.strTXTMVstatus_26h = rm.GetString("Relay_StatusUnknown");//0x26
            this.strTXTMVstatus_27h = rm.GetString("Relay_SVconnect");
            this.strTXTMVstatus_30h = rm.GetString("RelayOK");//0x30
            this.strTXTMVstatus_31h = rm.GetString("Relay_Output");//0x31
            this.strTXTMVstatus_32h = rm.GetString("Relay_OverTempOutput");//0x32
            this.strTXTMVstatus_33h = rm.GetString("Relay_SCwrong");//0x33
            this.strTXTMVstatus_34h = rm.GetString("Relay_CableBrk");//0x34
            this.strTXTMVstatus_80h = rm.GetString("Relay_SenseLineOK");//0x80
            this.strTXTMVstatus_81h = rm.GetString("Relay_SC");//0x81
            this.strTXTMVstatus_82h = rm.GetString("Relay_Restart");//0x82
            // Same key as status 38 (0x26), so an unlisted status and status 38 read the same.
            this.strTXTMVstatus_unknown = rm.GetString("Relay_StatusUnknown");
        }

        #endregion GetMessageTexts
        
        
        #region UpdateData

        /// <summary>
        /// Code of the last handled progress step; steps 23 and 46 compare with it to choose
        /// between UpdateMessage and NewMessage. Only the UI-thread progress handler reads and
        /// writes it.
        /// </summary>
        private int LastStep;       
        #endregion UpdateData
        #endregion Control Events
    }
}
