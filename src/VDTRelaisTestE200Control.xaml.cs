/*
 * Runs a relay test page for a control unit. On load, a background worker sends three requests and
 * decodes which of eight actuator slots carry which relay. It fills the thirteen RelaisData
 * dependency properties and sizes the layout rows to match. The user can then test one relay,
 * where a click starts a worker that sends "04 00", checks its reply with CheckDeactivateActors,
 * sends the relay's command, waits for a stop flag and sends "04 00" again. An auto test instead
 * steps through every relay whose RelaisIsAvailable is set, with fixed pauses. Workers pass raw
 * CommunicationResult objects through ReportProgress, and the UI-thread handlers turn them into
 * messages and relay states, while three BackgroundWorkerIsBusy resource objects keep each worker
 * kind to one run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using System.Windows.Controls;
using System.Threading;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Converter;
using VDT.DiagnosticLayer.Measurement.ISO9141;
using System.ComponentModel;
using VDT.ApplicationFramework.CommunicationLayer;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;


namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTRelaisTestE200Control.xaml
    /// </summary>
    public partial class VDTRelaisTestE200Control : UserControl
    {
        #region Threading
        #region Inital-Threading
        /// <summary>
        /// Created on the first InitRelayData call and reused afterwards, so its DoWork and
        /// RunWorkerCompleted handlers are attached only once.
        /// </summary>
        private BackgroundWorker InitialWorker;
        #endregion

        #region Single-Threading
        /// <summary>
        /// Created lazily by CheckSingleTest and reused; it reports progress code 10 for a reply to
        /// "04 00" and code 20 for the reply to the relay command.
        /// </summary>
        private BackgroundWorker SingleTestWorker;
        /// <summary>
        /// Set on the UI thread just before the single-test worker starts; the progress handler
        /// writes the parsed result into this relay's RelayState.
        /// </summary>
        private RelaisData ActualSingleTestRelay;
        /// <summary>
        /// The full command for the running single test, built as "04 " plus the relay's
        /// TestRequest, for example "04 2D" for dR; written on the UI thread before RunWorkerAsync
        /// and read by the worker.
        /// </summary>
        private String SingleTestRequest;
        #endregion

        #region Auto-Threading
        /// <summary>
        /// Created lazily by AutoTestButton_Click and reused; its progress codes are 99 for a reply
        /// to "04 00", 30 + i to switch on relay i's animation, and i for the reply to relay i's
        /// command.
        /// </summary>
        private BackgroundWorker AutoTestWorker;
        /// <summary>
        /// Relays chosen for the current auto test, in the fixed order of the checks in
        /// AutoTestButton_Click; indexes into this list come back from the worker as progress
        /// codes.
        /// </summary>
        private List<RelaisData> AutoTestList;
        /// <summary>
        /// Command strings kept at the same index as the relay they belong to in AutoTestList; the
        /// worker runs only when both lists have the same count.
        /// </summary>
        private List<String> RequestList;
        #endregion
        #endregion

        #region Members
        /// <summary>
        /// Starts false and is set true only after the initial readout is decoded successfully;
        /// ResetTest sets it false again.
        /// </summary>
        public static readonly DependencyProperty RelayTestAvailableProperty = DependencyProperty.Register("RelayTestAvailable", typeof(bool), typeof(VDTRelaisTestE200Control));
        /// <summary>
        /// Wraps the registered dependency property, so bindings on it follow changes made by the
        /// init handler and ResetTest.
        /// </summary>
        public bool RelayTestAvailable
        {
            get { return (bool)GetValue(RelayTestAvailableProperty); }
            set { SetValue(RelayTestAvailableProperty, value); }
        }

        /// <summary>
        /// Each relay below is a dependency property holding one RelaisData; the constructor gives
        /// every one its own instance, and later code changes that instance's members instead of
        /// replacing it.
        /// </summary>
        public static readonly DependencyProperty dRProperty = DependencyProperty.Register("dR", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData dR
        {
            get { return (RelaisData)GetValue(dRProperty); }
            set { SetValue(dRProperty, value); }
        }

        public static readonly DependencyProperty TOELProperty = DependencyProperty.Register("TOEL", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData TOEL
        {
            get { return (RelaisData)GetValue(TOELProperty); }
            set { SetValue(TOELProperty, value); }
        }

        public static readonly DependencyProperty dWProperty = DependencyProperty.Register("dW", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData dW
        {
            get { return (RelaisData)GetValue(dWProperty); }
            set { SetValue(dWProperty, value); }
        } 
        
        public static readonly DependencyProperty TLProperty = DependencyProperty.Register("TL", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData TL
        {
            get { return (RelaisData)GetValue(TLProperty); }
            set { SetValue(TLProperty, value); }
        }

        public static readonly DependencyProperty dNProperty = DependencyProperty.Register("dN", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData dN
        {
            get { return (RelaisData)GetValue(dNProperty); }
            set { SetValue(dNProperty, value); }
        } 
        
        public static readonly DependencyProperty dNEUTRProperty = DependencyProperty.Register("dNEUTR", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData dNEUTR
        {
            get { return (RelaisData)GetValue(dNEUTRProperty); }
            set { SetValue(dNEUTRProperty, value); }
        }
        
        public static readonly DependencyProperty dHSBProperty = DependencyProperty.Register("dHSB", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData dHSB
        {
            get { return (RelaisData)GetValue(dHSBProperty); }
            set { SetValue(dHSBProperty, value); }
        }
        
        public static readonly DependencyProperty FBHBProperty = DependencyProperty.Register("FBHB", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData FBHB
        {
            get { return (RelaisData)GetValue(FBHBProperty); }
            set { SetValue(FBHBProperty, value); }
        }
        
        public static readonly DependencyProperty MOGAProperty = DependencyProperty.Register("MOGA", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData MOGA
        {
            get { return (RelaisData)GetValue(MOGAProperty); }
            set { SetValue(MOGAProperty, value); }
        }

        public static readonly DependencyProperty MMRProperty = DependencyProperty.Register("MMR", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData MMR
        {
            get { return (RelaisData)GetValue(MMRProperty); }
            set { SetValue(MMRProperty, value); }
        }

        public static readonly DependencyProperty TAAProperty = DependencyProperty.Register("TAA", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData TAA
        {
            get { return (RelaisData)GetValue(TAAProperty); }
            set { SetValue(TAAProperty, value); }
        }

        public static readonly DependencyProperty OILLVLProperty = DependencyProperty.Register("OILLVL", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData OILLVL
        {
            get { return (RelaisData)GetValue(OILLVLProperty); }
            set { SetValue(OILLVLProperty, value); }
        }

        public static readonly DependencyProperty ZWProperty = DependencyProperty.Register("ZW", typeof(RelaisData), typeof(VDTRelaisTestE200Control));
        public RelaisData ZW
        {
            get { return (RelaisData)GetValue(ZWProperty); }
            set { SetValue(ZWProperty, value); }
        }


        /// <summary>
        /// German default texts; GetMessageTexts overwrites every one of them on each Loaded event
        /// with the localized resource string of its key.
        /// </summary>
        private String strTXTGeneralError = "Allgemeiner Fehler! Es kann kein Relais-Test durchgeführt werden.";
        private String strTXTNoRelay = "Verfügbare Relais konnten nicht ermittelt werden! Es kann kein Relais-Test durchgeführt werden.";
        private String strTXTRelayStopNotpossible = "Die Relais konnten nicht deaktiviert werden!";
        private String strTXTRelayStopOK = "Alle Relais deaktiviert!";
        private String strTXTRelayStart = "Aktiviere Relais ... ";
        private String strTXTRelayStartNotpossible = "Das Relais konnte nicht gestartet werden!";
        private String strTXTStateError = "Unbekannter Fehler in Relais-Test!";
        private String strTXTStartAutoTest = "Starte Auto-Test!";
        private String strTXTStoptAutoTest = "Auto-Test beendet!";
        private String strTXTResetTest = "Test zurückgesetzt!";

        /// <summary>
        /// Texts for actuator status codes; the suffix gives the code value that GetAktorStatusText
        /// maps to it, for example the 21h field is returned for 0x21.
        /// </summary>
        private String strTXTMVstatus_0h = "Ansteuerung in Ordnung";
        private String strTXTMVstatus_1h = "Ansteuerung defekt";
        private String strTXTMVstatus_2h = "Leitungsunterbrechnung";
        private String strTXTMVstatus_3h = "Kurzschluss";
        private String strTXTMVstatus_4h = "Übertemperatur";
        private String strTXTMVstatus_5h = "Über- oder Unterspannung";
        private String strTXTMVstatus_6h = "Unbekannter Fehler";
        private String strTXTMVstatus_10h = "Nicht im Datensatz aktiviert";
        private String strTXTMVstatus_12h = "Kein Aktortest möglich wenn Drehzahlsignal vorhanden";
        private String strTXTMVstatus_14h = "Kein Aktortest möglich wenn N1-Sensor defekt";
        private String strTXTMVstatus_16h = "Betriebszustand Aktortest liegt nicht vor";
        private String strTXTMVstatus_FFh = "MV-Test noch nicht bereit";
        private String strTXTMVstatus_20h = "MV-Ansteuerung arbeitet korrekt";
        private String strTXTMVstatus_21h = "Kabelbruch";
        private String strTXTMVstatus_22h = "Kurzschluss nach Masse";
        private String strTXTMVstatus_23h = "Kurzschluss nach UB (H)";
        private String strTXTMVstatus_24h = "Kurzschluss nach UB (L)";
        private String strTXTMVstatus_25h = "Übertemperatur";
        private String strTXTMVstatus_26h = "Status ist unbekannt";
        private String strTXTMVstatus_27h = "MV hat Verbindung zu anderem MV.";
        private String strTXTMVstatus_30h = "Relaisansteuerung arbeitet korrekt";
        private String strTXTMVstatus_31h = "Ausgang ist nicht im Datensatz";
        private String strTXTMVstatus_32h = "Übertemperatur am Ausgang";
        private String strTXTMVstatus_33h = "Kurzschluss oder Last zu hoch";
        private String strTXTMVstatus_34h = "Kabelbruch, kein Element angeschlossen oder Last zu niedrig";
        private String strTXTMVstatus_80h = "Sense-Leitung scheint in Ordnung";
        private String strTXTMVstatus_81h = "Kurzschluss zwischen Sense-Leitung und Getriebemasse wird vermutet";
        private String strTXTMVstatus_82h = "Sense-Test bitte neu starten";
        private String strTXTMVstatus_unknown = "Unbekannter Status";
        #endregion

        #region Testthreadingsteuerung
        /// <summary>
        /// Stop flag for the single test: the worker's wait loop checks it every 500 ms. It is set
        /// by a second relay click, by Unloaded and by ResetTest, and cleared by CheckSingleTest
        /// before each start.
        /// </summary>
        private ManualResetEventSlim StopSingleTestRequested = new ManualResetEventSlim(false);

        /// <summary>
        /// Stop flag for the auto test, checked by the worker before each relay; it is set by
        /// ResetTest and cleared by AutoTestButton_Click before each start.
        /// </summary>
        private ManualResetEventSlim StopAutoTestRequested = new ManualResetEventSlim(false);
        #endregion

        #region Construction
        /// <summary>
        /// Creates a separate RelaisData for every relay property so that the later Reset and field
        /// assignments never hit a null value.
        /// </summary>
        public VDTRelaisTestE200Control()
        {
            InitializeComponent();
            // Keeps the test hidden until the background readout in UserControl_Loaded has
            // succeeded.
            RelayTestAvailable = false;
            dR = new RelaisData();
            TOEL = new RelaisData();
            dW = new RelaisData();
            TL = new RelaisData();
            dN = new RelaisData();
            dNEUTR = new RelaisData();
            dHSB = new RelaisData();
            FBHB = new RelaisData();
            MOGA = new RelaisData();
            MMR = new RelaisData();
            TAA = new RelaisData();
            OILLVL = new RelaisData();
            ZW = new RelaisData();
        }
        #endregion



        #region UserControl-Funktionen
        /// <summary>
        /// The order matters: texts are loaded first so that ResetTest and the init handler show
        /// localized messages, and ResetTest clears the earlier state before InitRelayData starts a
        /// new readout.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the control re-enters the visual tree, so texts,
            // reset and readout are all repeated then.
            GetMessageTexts();
            ResetTest();
            InitRelayData();
        }

        /// <summary>
        /// Only the single-test stop flag is set here, which ends a running single test's wait loop
        /// so it sends "04 00" once more before finishing; a running auto test is not signalled.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            StopSingleTestRequested.Set();
        }

        #endregion


        #region MessageTexts
        /// <summary>
        /// Replaces every message field with the string from the Messages resources under the
        /// current UI culture.
        /// </summary>
        private void GetMessageTexts()
        {
            // ResourceManager.GetString returns null for a key it cannot find, so a missing key
            // leaves the matching field null rather than keeping its German default.
            System.Resources.ResourceManager rmgr = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            strTXTGeneralError = rmgr.GetString("Relay_GeneralError");
            strTXTNoRelay = rmgr.GetString("Relay_NoTest");
            strTXTRelayStopNotpossible = rmgr.GetString("Relay_NotDeactivated");
            strTXTRelayStopOK = rmgr.GetString("Relay_AllDeact");
            strTXTRelayStart = rmgr.GetString("Relay_Activatingt");
            strTXTRelayStartNotpossible = rmgr.GetString("Relay_CouldNotActivate");
            strTXTStateError = rmgr.GetString("Relay_UnknownError");
            strTXTStartAutoTest = rmgr.GetString("Relay_StartAutoTest");
            strTXTStoptAutoTest = rmgr.GetString("Relay_AutoTestFinish");
            strTXTResetTest = rmgr.GetString("Relay_TestReset");

            // Some keys are shared: 4h and 25h both read "Relay_OverTemp", and 26h and the unknown
            // text both read "Relay_StatusUnknown".
            strTXTMVstatus_0h = rmgr.GetString("Relay_OK");
            strTXTMVstatus_1h = rmgr.GetString("Relay_Defect");
            strTXTMVstatus_2h = rmgr.GetString("Relay_NoConnect");
            strTXTMVstatus_3h = rmgr.GetString("Relay_ShortCircuit");
            strTXTMVstatus_4h = rmgr.GetString("Relay_OverTemp");
            strTXTMVstatus_5h = rmgr.GetString("Relay_WrongVoltage");
            strTXTMVstatus_6h = rmgr.GetString("Relay_ErrorUnknown");
            strTXTMVstatus_10h = rmgr.GetString("Relay_NotActive");
            strTXTMVstatus_12h = rmgr.GetString("Relay_NotPossible1");
            strTXTMVstatus_14h = rmgr.GetString("Relay_NotPossible2");
            strTXTMVstatus_16h = rmgr.GetString("RelayTestNa");
            strTXTMVstatus_FFh = rmgr.GetString("Relay_SVnotReady"); ;
            strTXTMVstatus_20h = rmgr.GetString("Relay_SVOK"); ;
            strTXTMVstatus_21h = rmgr.GetString("Relay_CableBreak"); ;
            strTXTMVstatus_22h = rmgr.GetString("Relay_ShortCGround"); ;
            strTXTMVstatus_23h = rmgr.GetString("Relay_ShortC_H"); ;
            strTXTMVstatus_24h = rmgr.GetString("Relay_ShortC_L"); ;
            strTXTMVstatus_25h = rmgr.GetString("Relay_OverTemp");
            strTXTMVstatus_26h = rmgr.GetString("Relay_StatusUnknown");
            strTXTMVstatus_27h = rmgr.GetString("Relay_SVconnect");
            strTXTMVstatus_30h = rmgr.GetString("RelayOK");
            strTXTMVstatus_31h = rmgr.GetString("Relay_Output");
            strTXTMVstatus_32h = rmgr.GetString("Relay_OverTempOutput");
            strTXTMVstatus_33h = rmgr.GetString("Relay_SCwrong");
            strTXTMVstatus_34h = rmgr.GetString("Relay_CableBrk");
            strTXTMVstatus_80h = rmgr.GetString("Relay_SenseLineOK");
            strTXTMVstatus_81h = rmgr.GetString("Relay_SC");
            strTXTMVstatus_82h = rmgr.GetString("Relay_Restart");
            strTXTMVstatus_unknown = rmgr.GetString("Relay_StatusUnknown");

        }
        #endregion


        #region Read-Data-Thread
        /// <summary>
        /// Sets both stop flags so that running workers end. It hides the relay and button rows,
        /// clears all relay data and messages, and frees the single-test and auto-test locks of idle workers. The
        /// init lock is left as it is.
        /// </summary>
        public void ResetTest()
        {
            // Set false first so that anything bound to availability goes back to the unavailable
            // state before the relay data is cleared.
            RelayTestAvailable = false;
            // Setting both flags makes a running single-test worker leave its wait loop and a
            // running auto-test worker stop before its next relay; either worker still sends "04
            // 00" before it returns.
            StopSingleTestRequested.Set();
            StopAutoTestRequested.Set();

            // A height of zero hides the relay and button rows; the init handler gives them their
            // height again after a successful readout.
            RelayRow.Height = new GridLength(00);
            ButtonsRow.Height = new GridLength(00);

            dR.Reset();
            TOEL.Reset();
            dW.Reset();
            TL.Reset();
            dN.Reset();
            dNEUTR.Reset();
            dHSB.Reset();
            FBHB.Reset();
            MOGA.Reset();
            MMR.Reset();
            TAA.Reset();
            OILLVL.Reset();
            ZW.Reset();

            // The ticker is emptied here, so callers that want a message after a reset, such as
            // the error paths, add it after calling ResetTest.
            MessageTicker.Clear();

            // A lock is freed here only when its worker is not running; otherwise the worker's
            // completion handler frees it.
            BackgroundWorkerIsBusy LockObject_Single = Resources["BackgroundWorkerSingleTestLock"] as BackgroundWorkerIsBusy;
            // If the worker is still busy, RunWorkerAsync on it would throw, so the lock stays
            // taken until SingleTestWorker_RunWorkerCompleted frees it.
            if (SingleTestWorker == null || !SingleTestWorker.IsBusy)
            {
                LockObject_Single.IsFree = true;
            }

            BackgroundWorkerIsBusy LockObject_Auto = Resources["BackgroundWorkerAutoTestLock"] as BackgroundWorkerIsBusy;
            if (AutoTestWorker == null || !AutoTestWorker.IsBusy)
            {
                LockObject_Auto.IsFree = true;
            }
        }


        /// <summary>
        /// Starts the background readout of which relays exist. The "BackgroundWorkerLock" resource
        /// is taken here and freed in InitialWorker_RunWorkerCompleted, so a call during a running
        /// readout does nothing.
        /// </summary>
        private void InitRelayData()
        {
            BackgroundWorkerIsBusy BackgroundWorkerLockObject = Resources["BackgroundWorkerLock"] as BackgroundWorkerIsBusy;
            // RunWorkerAsync throws on a busy worker; the IsFree check together with freeing only
            // in the completed handler keeps that from happening.
            if (BackgroundWorkerLockObject.IsFree)
            {
                BackgroundWorkerLockObject.IsFree = false;
                if (InitialWorker == null)
                {
                    InitialWorker = new BackgroundWorker();
                    InitialWorker.WorkerReportsProgress = true;
                    InitialWorker.WorkerSupportsCancellation = true;
                    InitialWorker.DoWork += new DoWorkEventHandler(InitialWorker_DoWork);
                    InitialWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(InitialWorker_RunWorkerCompleted);
                }
                // DoWork runs on a thread-pool thread; the completed handler runs back on the UI
                // thread, where the relay data and layout rows are changed.
                InitialWorker.RunWorkerAsync();
            }

        }

        /// <summary>
        /// Sends three requests in a fixed order on one Communication object and hands the three
        /// results to the completed handler as a CommunicationResult array in e.Result.
        /// </summary>
        private void InitialWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Communication comm = new Communication();
                string RequestMVIn = "01 09 04 2C A4"; //Cmd "AR01" - Mv-Stats IN 190
                string RequestMVOut = "01 09 03 2C A4"; //Cmd "AR01" - Mv-Stats OUT 189
                // On GTArb hardware the status request is switched to the IN variant, so only one
                // of the two status requests is ever sent.
                if (comm.GetHardwareInfo() == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.GTArb)
                {
                    RequestMVOut = RequestMVIn; //Cmd "AR01" - Mv-Stats IN 190
                }
                CommunicationResult AktorStatusAktiv = comm.DataPoll(null,RequestMVOut);
                string RequestStartReadout = "01 11 04 2C EE"; //Startdaten (7C)
                comm.GetHardwareInfo();
                CommunicationResult StartAktoren = comm.DataPoll(null,RequestStartReadout);
                string RequestMessFenster = "12 21";
                // The reply to this third request fills a MeasurementWindow21h in the completed
                // handler, which decides for each relay whether it can be driven.
                CommunicationResult MessFensterAktoren = comm.DataPoll(null,RequestMessFenster);

                // The array order is the contract with InitialWorker_RunWorkerCompleted, which
                // reads index 0 as the slot status, 1 as the start data and 2 as the measurement
                // window.
                CommunicationResult[] ReturnObject = { AktorStatusAktiv, StartAktoren, MessFensterAktoren };

                e.Result = ReturnObject;
            }
            catch (System.Exception ex)
            {
                // When an exception is logged here, e.Result stays null, so the completed
                // handler's array access throws and its catch shows the general error.
                Logger log = new Logger();
                log.Log(ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread after the readout. It frees the init lock first, then decodes the
        /// slot status reply into relay data, or resets and shows an error.
        /// </summary>
        private void InitialWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                BackgroundWorkerIsBusy BackgroundWorkerLockObject = Resources["BackgroundWorkerLock"] as BackgroundWorkerIsBusy;
                // The lock is freed before parsing, so a parse exception caught below cannot leave
                // the init lock taken.
                BackgroundWorkerLockObject.IsFree = true;

                CommunicationResult[] ReturnObject = e.Result as CommunicationResult[];
                CommunicationResult AktorStatusAktiv = ReturnObject[0];
                CommunicationResult StartAktoren = ReturnObject[1];
                CommunicationResult MessFensterAktoren = ReturnObject[2];
                // Wraps the third reply; its DataIsValid and the per-relay IsControllable flags
                // gate the whole decode and each relay's RelaisIsAvailable.
                MeasurementWindow21h MessfensterDaten = new MeasurementWindow21h();
                MessfensterDaten.MeasurementWindow = MessFensterAktoren.Result;

                // All three requests must have a ResultState of zero or more and the window must
                // be valid; any failure takes the "no relay" path.
                if (AktorStatusAktiv.ResultState >= 0 && StartAktoren.ResultState >= 0 && MessFensterAktoren.ResultState >= 0 && MessfensterDaten.DataIsValid)
                {

                    // The status reply must split into exactly ten space-separated tokens; tokens
                    // 1 to 8 are the eight slot bytes, and the first and last tokens are not read.
                    string[] AktorenArray = AktorStatusAktiv.Result.Trim().Split(' ');
                    if (AktorenArray.Length == 10)
                    {
                        // A token whose converted value lies outside 0 to 255 makes Convert.ToByte
                        // throw, and the catch below turns that into the general error.
                        Byte[] AktorenByteArray = new Byte[8];
                        AktorenByteArray[0] = Convert.ToByte(Converter.strHex2Int32(AktorenArray[1], Endian.BigEndian)); //AKtoren 1 0x14 (10)
                        AktorenByteArray[1] = Convert.ToByte(Converter.strHex2Int32(AktorenArray[2], Endian.BigEndian)); //AKtoren 2 0x15 21
                        AktorenByteArray[2] = Convert.ToByte(Converter.strHex2Int32(AktorenArray[3], Endian.BigEndian)); //AKtoren 3 0x32 (50)
                        AktorenByteArray[3] = Convert.ToByte(Converter.strHex2Int32(AktorenArray[4], Endian.BigEndian)); //AKtoren 4 0x33  (51)
                        AktorenByteArray[4] = Convert.ToByte(Converter.strHex2Int32(AktorenArray[5], Endian.BigEndian)); //AKtoren 5 0x50 (80)
                        AktorenByteArray[5] = Convert.ToByte(Converter.strHex2Int32(AktorenArray[6], Endian.BigEndian)); //AKtoren 6 0x55 (85)
                        AktorenByteArray[6] = Convert.ToByte(Converter.strHex2Int32(AktorenArray[7], Endian.BigEndian)); //AKtoren 7 0x02 (02)
                        AktorenByteArray[7] = Convert.ToByte(Converter.strHex2Int32(AktorenArray[8], Endian.BigEndian)); //AKtoren 8 0x16 (22)
                        // PIN text of each slot, by slot position; AktorID 1 takes "14" and
                        // AktorID 8 takes "22".
                        string[] PinNumbers = { "14", "15", "32", "33", "50", "55", "2","22"};
                        // Counts every decoded slot plus ZW and sets the relay row height; a relay
                        // kind found in two slots is written twice, where the later slot wins, and
                        // it is counted twice.
                        int RelayCounter = 0;
                        // AktorID runs from 1 to 8, so AktorID - 1 indexes both the byte array and
                        // PinNumbers, and "AR0" + AktorID yields port names "AR01" to "AR08".
                        for (int AktorID = 1; AktorID <= AktorenByteArray.Length; AktorID++)
                        {
                            // Bit 7 marks the slot as in use; a byte below 0x80 is skipped.
                            if ((byte)(0x80 & AktorenByteArray[AktorID - 1]) >> 7 == 1)
                            {
                                // The low six bits select the relay kind. Example: 0xC2 has bit 7
                                // set, bit 6 set and low bits 2, so it is dW, inverted, and in
                                // slot 3 it gets port "AR03" and PIN "32".
                                int Byte00 = (byte)(0x3F & AktorenByteArray[AktorID - 1]);
                                bool AktorSignalLogic = false;
                                // Bit 6 gives the signal logic, which is stored as
                                // SignalIsInverted.
                                if ((byte)(0x40 & AktorenByteArray[AktorID - 1]) >> 6 == 1)
                                {
                                    AktorSignalLogic = true;
                                }
                                // Kinds 0 to 11 map to one relay each; any other value in the low
                                // bits falls to the default and is neither stored nor counted.
                                switch (Byte00)
                                {
                                    case 0:
                                        // A relay is shown once its DataIsValid is set, but only a
                                        // true IsControllable flag sets RelaisIsAvailable, which
                                        // the auto test uses to choose its relays.
                                        if (MessfensterDaten.dRIsControllable)
                                        {
                                            dR.RelaisIsAvailable = true;
                                        }
                                        dR.SignalName = "dR";
                                        dR.Port = "AR0" + AktorID.ToString();
                                        dR.PIN = PinNumbers[AktorID - 1];
                                        dR.SignalIsInverted = AktorSignalLogic;
                                        // TestRequest holds only the second byte of the command;
                                        // CheckSingleTest and AutoTestButton_Click put "04 " in
                                        // front of it.
                                        dR.TestRequest = "2D";
                                        dR.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 1:
                                        if (MessfensterDaten.TOELIsControllable)
                                        {
                                            TOEL.RelaisIsAvailable = true;
                                        }
                                        TOEL.SignalName = "TOEL";
                                        TOEL.Port = "AR0" + AktorID.ToString();
                                        TOEL.PIN = PinNumbers[AktorID - 1];
                                        TOEL.SignalIsInverted = AktorSignalLogic;
                                        TOEL.TestRequest = "3B";
                                        TOEL.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 2:
                                        if (MessfensterDaten.dWIsControllable)
                                        {
                                            dW.RelaisIsAvailable = true;
                                        }
                                        dW.SignalName = "dW";
                                        dW.Port = "AR0" + AktorID.ToString();
                                        dW.PIN = PinNumbers[AktorID - 1];
                                        dW.SignalIsInverted = AktorSignalLogic;
                                        dW.TestRequest = "2B";
                                        dW.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 3:
                                        if (MessfensterDaten.TLIsControllable)
                                        {
                                            TL.RelaisIsAvailable = true;
                                        }
                                        TL.SignalName = "+TL";
                                        TL.Port = "AR0" + AktorID.ToString();
                                        TL.PIN = PinNumbers[AktorID - 1];
                                        TL.SignalIsInverted = AktorSignalLogic;
                                        TL.TestRequest = "2E";
                                        TL.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 4:
                                        if (MessfensterDaten.dNEUTRIsControllable)
                                        {
                                            dN.RelaisIsAvailable = true;
                                        }
                                        dN.SignalName = "dN";
                                        dN.Port = "AR0" + AktorID.ToString();
                                        dN.PIN = PinNumbers[AktorID - 1];
                                        dN.SignalIsInverted = AktorSignalLogic;
                                        dN.TestRequest = "2C";
                                        dN.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 5:
                                        if (MessfensterDaten.dNEUTRIsControllable)
                                        {
                                            dNEUTR.RelaisIsAvailable = true;
                                        }
                                        dNEUTR.SignalName = "dNEUTR";
                                        dNEUTR.Port = "AR0" + AktorID.ToString();
                                        dNEUTR.PIN = PinNumbers[AktorID - 1];
                                        dNEUTR.SignalIsInverted = AktorSignalLogic;
                                        dNEUTR.TestRequest = "30";
                                        dNEUTR.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 6:
                                        if (MessfensterDaten.dHSBIsControllable)
                                        {
                                            dHSB.RelaisIsAvailable = true;
                                        }
                                        dHSB.SignalName = "dHSB";
                                        dHSB.Port = "AR0" + AktorID.ToString();
                                        dHSB.PIN = PinNumbers[AktorID - 1];
                                        dHSB.SignalIsInverted = AktorSignalLogic;
                                        dHSB.TestRequest = "2F";
                                        dHSB.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 7:
                                        if (MessfensterDaten.FBHBIsControllable)
                                        {
                                            FBHB.RelaisIsAvailable = true;
                                        }
                                        FBHB.SignalName = "+FB +HB";
                                        FBHB.Port = "AR0" + AktorID.ToString();
                                        FBHB.PIN = PinNumbers[AktorID - 1];
                                        FBHB.SignalIsInverted = AktorSignalLogic;
                                        FBHB.TestRequest = "31";
                                        FBHB.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 8:
                                        if (MessfensterDaten.MOGAIsControllable)
                                        {
                                            MOGA.RelaisIsAvailable = true;
                                        }
                                        MOGA.SignalName = "MOGA";
                                        MOGA.Port = "AR0" + AktorID.ToString();
                                        MOGA.PIN = PinNumbers[AktorID - 1];
                                        MOGA.SignalIsInverted = AktorSignalLogic;
                                        MOGA.TestRequest = "32";
                                        MOGA.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 9:
                                        if (MessfensterDaten.MMRIsControllable)
                                        {
                                            MMR.RelaisIsAvailable = true;
                                        }
                                        MMR.SignalName = "MMR";
                                        MMR.Port = "AR0" + AktorID.ToString();
                                        MMR.PIN = PinNumbers[AktorID - 1];
                                        MMR.SignalIsInverted = AktorSignalLogic;
                                        MMR.TestRequest = "33";
                                        MMR.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 10:
                                        if (MessfensterDaten.TAAIsControllable)
                                        {
                                            TAA.RelaisIsAvailable = true;
                                        }
                                        TAA.SignalName = "TAA";
                                        TAA.Port = "AR0" + AktorID.ToString();
                                        TAA.PIN = PinNumbers[AktorID - 1];
                                        TAA.SignalIsInverted = AktorSignalLogic;
                                        TAA.TestRequest = "34";
                                        TAA.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                    case 11:
                                        if (MessfensterDaten.OILLVLIsControllable)
                                        {
                                            OILLVL.RelaisIsAvailable = true;
                                        }
                                        OILLVL.SignalName = "OILLVL";
                                        OILLVL.Port = "AR0" + AktorID.ToString();
                                        OILLVL.PIN = PinNumbers[AktorID - 1];
                                        OILLVL.SignalIsInverted = AktorSignalLogic;
                                        OILLVL.TestRequest = "35";
                                        OILLVL.DataIsValid = true;
                                        RelayCounter = RelayCounter + 1;
                                        break;
                                   
                                    // Kind values from 12 to 63 are ignored, so such a slot adds
                                    // no row height.
                                    default:
                                        break;

                                }
                            }
                        }
                        // ZW is not read from any slot: it is added with a fixed port, PIN and
                        // command on every successful decode and always counts as available.
                        ZW.RelaisIsAvailable = true;
                        ZW.SignalName = "ZW";
                        ZW.Port = "KA1";
                        ZW.PIN = "51";
                        ZW.SignalIsInverted = false;
                        ZW.TestRequest = "3A";
                        ZW.DataIsValid = true;
                        RelayCounter = RelayCounter + 1; 
                        // Set only here, after a ten-token reply has been decoded, even when no
                        // slot byte matched and ZW is the only relay.
                        RelayTestAvailable = true;
                        // Every listed relay control is 54 units high. Example: three present
                        // slots plus ZW give RelayCounter 4, so the row is 216 high. The controls
                        // of relays whose DataIsValid is false are collapsed.
                        RelayRow.Height = new GridLength(RelayCounter * 54);
                        // The button row gets a fixed height of 80 while the relay row depends on
                        // the count.
                        ButtonsRow.Height = new GridLength(80);
                        // Clears earlier messages, including the reset message that
                        // ResetTestButton_Click adds while this readout is still running.
                        MessageTicker.Clear();
                    }
                    else
                    {
                        // A status reply that does not have exactly ten tokens is treated like a
                        // failed readout.
                        ResetTest();
                        MessageTicker.NewMessage(strTXTNoRelay, ZenririxDiagnosticThemes.StateIcons.Error);
                    }
                }
                else
                {
                    ResetTest();
                    MessageTicker.NewMessage(strTXTNoRelay, ZenririxDiagnosticThemes.StateIcons.Error);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception while decoding, including a null e.Result or a failed byte
                // conversion, hides the test and shows the general error instead of the "no relay"
                // text.
                Logger log = new Logger();
                log.Log(ex);
                ResetTest();
                MessageTicker.NewMessage(strTXTGeneralError, ZenririxDiagnosticThemes.StateIcons.Error);
            }
        }
        #endregion

        #region RelayControls

        /// <summary>
        /// Matches the clicked control's Name to its relay property; these names must match the
        /// control names in the markup, and a name not listed here does nothing.
        /// </summary>
        private void RelayControl_ClickRelay(object sender, RelayClick_EventArgs e)
        {
            // The direct cast throws if the event comes from a sender of another type.
            VDTRelayE200Control theRelayControl = (VDTRelayE200Control)sender;
            if (theRelayControl.Name == "RelayControl_dR")
            {
                CheckSingleTest(dR);
            }
            if (theRelayControl.Name == "RelayControl_TOEL")
            {
                CheckSingleTest(TOEL);
            }
            if (theRelayControl.Name == "RelayControl_dW")
            {
                CheckSingleTest(dW);
            }
            if (theRelayControl.Name == "RelayControl_TL")
            {
                CheckSingleTest(TL);
            }
            if (theRelayControl.Name == "RelayControl_dN")
            {
                CheckSingleTest(dN);
            }
            if (theRelayControl.Name == "RelayControl_dNEUTR")
            {
                CheckSingleTest(dNEUTR);
            }
            if (theRelayControl.Name == "RelayControl_dHSB")
            {
                CheckSingleTest(dHSB);
            }
            if (theRelayControl.Name == "RelayControl_FBHB")
            {
                CheckSingleTest(FBHB);
            }
            if (theRelayControl.Name == "RelayControl_MOGA")
            {
                CheckSingleTest(MOGA);
            }
            if (theRelayControl.Name == "RelayControl_MMR")
            {
                CheckSingleTest(MMR);
            }
            if (theRelayControl.Name == "RelayControl_TAA")
            {
                CheckSingleTest(TAA);
            }
            if (theRelayControl.Name == "RelayControl_OILLVL")
            {
                CheckSingleTest(OILLVL);
            }
            if (theRelayControl.Name == "RelayControl_ZW")
            {
                CheckSingleTest(ZW);
            }
        }


        /// <summary>
        /// Works as a toggle. If the single-test lock is free, it starts a test of the given relay.
        /// If a test is already running, any relay click only sets the stop flag, so the running
        /// test ends and no new one starts.
        /// </summary>
        private void CheckSingleTest(RelaisData sender)
        {
            // The worker is built once; handlers are not added again on later clicks.
            if (SingleTestWorker == null)
            {
                SingleTestWorker = new BackgroundWorker();
                SingleTestWorker.WorkerReportsProgress = true;
                SingleTestWorker.ProgressChanged += new ProgressChangedEventHandler(SingleTestWorker_ProgressChanged);
                SingleTestWorker.DoWork += new DoWorkEventHandler(SingleTestWorker_DoWork);
                SingleTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SingleTestWorker_RunWorkerCompleted);
            }
            BackgroundWorkerIsBusy BackgroundWorkerLockObject = Resources["BackgroundWorkerSingleTestLock"] as BackgroundWorkerIsBusy;
            // The lock is freed only in SingleTestWorker_RunWorkerCompleted, or by ResetTest when
            // the worker is idle.
            if (BackgroundWorkerLockObject.IsFree)
            {
                BackgroundWorkerLockObject.IsFree = false;
                // Flags the relay as under test and switches its animation on before the worker
                // sends anything; the completed handler clears both for every relay.
                sender.InSingleTestMode = true;
                sender.IsSwitchedON = true;
                // Example: for dR, whose TestRequest is "2D", the request becomes "04 2D".
                SingleTestRequest = "04 " + sender.TestRequest;
                ActualSingleTestRelay = sender;
                MessageTicker.Clear();
                // The stop flag is reset here on the UI thread, before the worker starts, so a
                // stop set right after the start is not lost.
                StopSingleTestRequested.Reset();
                SingleTestWorker.RunWorkerAsync();
            }
            else
            {
                // The worker notices this within one 500 ms wait step, sends "04 00" once more and
                // finishes, which frees the lock for the next click.
                StopSingleTestRequested.Set();
            }
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress call of the single-test worker; code 10
        /// carries a reply to "04 00", and code 20 carries the reply to the relay command.
        /// </summary>
        private void SingleTestWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                CommunicationResult returnValue = (CommunicationResult)e.UserState;
                int reportValue = e.ProgressPercentage;
                // Code 10 comes twice per normal run: before the command and after the stop; each
                // reply only adds an OK or error message.
                if (reportValue == 10) //Stopwert
                {
                    if (CheckDeactivateActors(returnValue))
                    {
                        MessageTicker.NewMessage(strTXTRelayStopOK, ZenririxDiagnosticThemes.StateIcons.OK);
                    }
                    else
                    {
                        MessageTicker.NewMessage(strTXTRelayStopNotpossible, ZenririxDiagnosticThemes.StateIcons.Error);
                    }
                }
                // Code 20 decides the relay's RelayState; every failure path below sets ERROR with
                // the "could not start" text.
                if (reportValue == 20) //Testdaten
                {
                    MessageTicker.NewMessage(strTXTRelayStart + " " + ActualSingleTestRelay.SignalName, ZenririxDiagnosticThemes.StateIcons.Info);
                    if (returnValue.ResultState >= 0)
                    {
                        if (returnValue.Result != null)
                        {
                            // A usable reply splits into exactly two tokens; the second one is the
                            // status code, and any other token count counts as a failed start.
                            string[] RelayArray = returnValue.Result.Trim().Split(' ');
                            if (RelayArray != null && RelayArray.Length == 2)
                            {
                                // The converted status code picks both the message text and
                                // whether the relay counts as OK.
                                int AktorStatus = Converter.strHex2Int32(RelayArray[1], Endian.BigEndian);
                                // Only codes 0, 0x20, 0x30 and 0x80 count as OK; any other code,
                                // including the known error codes and unmapped values, sets ERROR.
                                if (GetAktorStatus(AktorStatus))
                                {
                                    MessageTicker.NewMessage(GetAktorStatusText(AktorStatus), ZenririxDiagnosticThemes.StateIcons.OK);
                                    ActualSingleTestRelay.RelayState = RelaisState.OK;
                                }
                                else
                                {
                                    MessageTicker.NewMessage(GetAktorStatusText(AktorStatus), ZenririxDiagnosticThemes.StateIcons.Error);
                                    ActualSingleTestRelay.RelayState = RelaisState.ERROR;
                                    
                                }
                            }
                            else
                            {
                                MessageTicker.NewMessage(strTXTRelayStartNotpossible, ZenririxDiagnosticThemes.StateIcons.Error);
                                ActualSingleTestRelay.RelayState = RelaisState.ERROR;
                            }
                        }
                        else
                        {
                            MessageTicker.NewMessage(strTXTRelayStartNotpossible, ZenririxDiagnosticThemes.StateIcons.Error);
                            ActualSingleTestRelay.RelayState = RelaisState.ERROR;
                        }
                    }
                    else
                    {
                        MessageTicker.NewMessage(strTXTRelayStartNotpossible, ZenririxDiagnosticThemes.StateIcons.Error);
                        ActualSingleTestRelay.RelayState = RelaisState.ERROR;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger log = new Logger();
                log.Log(ex);
                // An exception here resets the whole test, which also sets both stop flags, so the
                // running worker leaves its wait loop and ends.
                ResetTest();
                MessageTicker.NewMessage(strTXTStateError, ZenririxDiagnosticThemes.StateIcons.Error);
            }
        }

        /// <summary>
        /// Runs on the UI thread when the single-test worker ends, whether it ran the full sequence
        /// or stopped after a failed first check.
        /// </summary>
        private void SingleTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                BackgroundWorkerIsBusy BackgroundWorkerLockObject = Resources["BackgroundWorkerSingleTestLock"] as BackgroundWorkerIsBusy;
                // Freeing the lock here lets the next relay click start a new test instead of only
                // setting the stop flag.
                BackgroundWorkerLockObject.IsFree = true;

                // Every relay is cleared, not only ActualSingleTestRelay, so no relay stays marked
                // if the test data was reset in between.
                dR.InSingleTestMode = false;
                TOEL.InSingleTestMode = false;
                dW.InSingleTestMode = false;
                TL.InSingleTestMode = false;
                dN.InSingleTestMode = false;
                dNEUTR.InSingleTestMode = false;
                dHSB.InSingleTestMode = false;
                FBHB.InSingleTestMode = false;
                MOGA.InSingleTestMode = false;
                MMR.InSingleTestMode = false;
                TAA.InSingleTestMode = false;
                OILLVL.InSingleTestMode = false;
                ZW.InSingleTestMode = false;
                // Ends the switched-on animation of the tested relay that CheckSingleTest started.
                SwitchOFFAllRelaisAnimations();
            }
            catch (System.Exception ex)
            {
                Logger log = new Logger();
                log.Log(ex);
            }
        }

        /// <summary>
        /// Runs on a worker thread. It sends "04 00", and only if CheckDeactivateActors accepts the
        /// reply does it send SingleTestRequest, wait for the stop flag and send "04 00" again.
        /// </summary>
        private void SingleTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string TestSensorRequest = "04 00";
            bool bReturn = true;
            VDT.ApplicationFramework.CommunicationLayer.Communication comm = null;
            comm = new VDT.ApplicationFramework.CommunicationLayer.Communication();
            BackgroundWorker BGW = sender as BackgroundWorker;

            // The reply is checked here for the decision and also handed to the UI via code 10;
            // both checks use the same CheckDeactivateActors rule.
            CommunicationResult cr = comm.DataPoll(null,TestSensorRequest);
            // A 200 ms pause follows each "04 00" before the reply is reported.
            Thread.Sleep(200);
            BGW.ReportProgress(10, cr);
            // If the reply fails the check, the command is never sent and the worker ends at once;
            // the UI shows the stop error and the completed handler clears the relay.
            if (CheckDeactivateActors(cr))
            {
                // SingleTestRequest is read here after RunWorkerAsync; CheckSingleTest changes it
                // only while the lock is free, so it cannot change during a run.
                CommunicationResult KommandoUebertragung = comm.DataPoll(null,SingleTestRequest);
                BGW.ReportProgress(20, KommandoUebertragung);
                // Waits with no timeout: the relay command stays in effect until a click, Unloaded
                // or ResetTest sets the flag. The flag is checked before each 500 ms sleep, so
                // ending can take up to about 500 ms.
                do
                {
                    if (StopSingleTestRequested.IsSet)
                    {
                        bReturn = false;
                    }
                    Thread.Sleep(500);
                } while (bReturn);
                // The closing "04 00" is sent on every path that sent the command, and its reply
                // produces the final stop message.
                cr = comm.DataPoll(null,TestSensorRequest);
                BGW.ReportProgress(10, cr);
            }
        }
        #endregion

        #region RelayAutoTest
        /// <summary>
        /// Builds the relay and command lists on the UI thread and starts the auto-test worker.
        /// When the auto-test lock is taken, the click does nothing, so a running auto test cannot
        /// be stopped from this button.
        /// </summary>
        private void AutoTestButton_Click(object sender, RoutedEventArgs e)
        {
            if (AutoTestWorker == null)
            {
                AutoTestWorker = new BackgroundWorker();
                AutoTestWorker.WorkerReportsProgress = true;
                AutoTestWorker.ProgressChanged += new ProgressChangedEventHandler(AutoTestWorker_ProgressChanged);
                AutoTestWorker.DoWork += new DoWorkEventHandler(AutoTestWorker_DoWork);
                AutoTestWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AutoTestWorker_RunWorkerCompleted);
            }
            BackgroundWorkerIsBusy BackgroundWorkerLockObject = Resources["BackgroundWorkerAutoTestLock"] as BackgroundWorkerIsBusy;
            // The lock is freed in AutoTestWorker_RunWorkerCompleted or by ResetTest when the
            // worker is idle.
            if (BackgroundWorkerLockObject.IsFree)
            {
                BackgroundWorkerLockObject.IsFree = false;
                // New list objects are made for each run, so the worker reads a fixed set that
                // later clicks cannot change while the lock is taken.
                AutoTestList = new List<RelaisData>();
                RequestList = new List<string>();
                // Only relays with RelaisIsAvailable are added. At most thirteen entries are
                // possible, and ZW is always one of them after a successful readout.
                if (dR.RelaisIsAvailable)
                {
                    AutoTestList.Add(dR);
                    RequestList.Add("04 " + dR.TestRequest);
                }
                if (TOEL.RelaisIsAvailable)
                {
                    AutoTestList.Add(TOEL);
                    RequestList.Add("04 " + TOEL.TestRequest);
                }
                if (dW.RelaisIsAvailable)
                {
                    AutoTestList.Add(dW);
                    RequestList.Add("04 " + dW.TestRequest);
                }
                if (TL.RelaisIsAvailable)
                {
                    AutoTestList.Add(TL);
                    RequestList.Add("04 " + TL.TestRequest);
                }
                if (dN.RelaisIsAvailable)
                {
                    AutoTestList.Add(dN);
                    RequestList.Add("04 " + dN.TestRequest);
                }
                if (dNEUTR.RelaisIsAvailable)
                {
                    AutoTestList.Add(dNEUTR);
                    RequestList.Add("04 " + dNEUTR.TestRequest);
                }
                if (dHSB.RelaisIsAvailable)
                {
                    AutoTestList.Add(dHSB);
                    RequestList.Add("04 " + dHSB.TestRequest);
                }
                if (FBHB.RelaisIsAvailable)
                {
                    AutoTestList.Add(FBHB);
                    RequestList.Add("04 " + FBHB.TestRequest);
                }
                if (MOGA.RelaisIsAvailable)
                {
                    AutoTestList.Add(MOGA);
                    RequestList.Add("04 " + MOGA.TestRequest);
                }
                if (MMR.RelaisIsAvailable)
                {
                    AutoTestList.Add(MMR);
                    RequestList.Add("04 " + MMR.TestRequest);
                }
                if (TAA.RelaisIsAvailable)
                {
                    AutoTestList.Add(TAA);
                    RequestList.Add("04 " + TAA.TestRequest);
                }
                if (OILLVL.RelaisIsAvailable)
                {
                    AutoTestList.Add(OILLVL);
                    RequestList.Add("04 " + OILLVL.TestRequest);
                }
                if (ZW.RelaisIsAvailable)
                {
                    AutoTestList.Add(ZW);
                    RequestList.Add("04 " + ZW.TestRequest);
                }
                // The ticker is cleared before the start message, so the auto test's messages
                // follow on from an empty list.
                MessageTicker.Clear();
                MessageTicker.NewMessage(strTXTStartAutoTest, ZenririxDiagnosticThemes.StateIcons.Info);
                // Cleared just before the start so that a stop from an earlier ResetTest does not
                // end this run at once.
                StopAutoTestRequested.Reset();
                AutoTestWorker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Runs on a worker thread. It sends "04 00", and if the reply passes
        /// CheckDeactivateActors, it switches each listed relay on in turn, with "04 00" after each
        /// one, stopping early on a stop flag or a failed check.
        /// </summary>
        private void AutoTestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string TestSensorRequest = "04 00";
            Communication comm = null;
            comm = new Communication();

            BackgroundWorker BGW = sender as BackgroundWorker;
            // As in the single test, a first "04 00" must pass CheckDeactivateActors before any
            // relay command is sent.
            CommunicationResult cr = comm.DataPoll(null,TestSensorRequest);
            Thread.Sleep(200);
            BGW.ReportProgress(99, cr);
            // Besides the first check, both lists must be non-empty and of equal length; otherwise
            // no relay is driven and the worker ends after this first report.
            if (CheckDeactivateActors(cr) && AutoTestList!=null && AutoTestList.Count>0 && RequestList!=null && RequestList.Count == AutoTestList.Count)
            {
                for (int i = 0; i < AutoTestList.Count; i++)
                {
                    // The stop flag is checked only between relays, so a relay already switched on
                    // is still followed by its full 2 s wait and "04 00" before the stop takes
                    // effect.
                    if (StopAutoTestRequested.IsSet)
                    {
                        // On stop, "04 00" is sent but its reply is not reported, and the loop
                        // ends with a return.
                        cr = comm.DataPoll(null,TestSensorRequest);
                        return;
                    }
                    // Codes 30 + i switch on the animation of relay i. With at most thirteen
                    // relays, codes 0 to 12, 30 to 42 and 99 never overlap.
                    BGW.ReportProgress(30 + i);
                    Thread.Sleep(200);
                    // RequestList[i] belongs to AutoTestList[i]; the report below passes i as its
                    // code so the UI can find the relay.
                    CommunicationResult KommandoUebertragung = comm.DataPoll(null,RequestList[i]);
                    BGW.ReportProgress(i, KommandoUebertragung);
                    // Each relay stays driven for 2 s before "04 00" is sent; a full run over n
                    // relays therefore takes a bit more than n × 2.4 s.
                    Thread.Sleep(2000);
                    cr = comm.DataPoll(null,TestSensorRequest);
                    Thread.Sleep(200);
                    // Code 99 switches off all animations in the UI and shows the stop result for
                    // this relay.
                    BGW.ReportProgress(99, cr);
                    // A failed check of the reply ends the run, so later relays in the list are
                    // not driven.
                    if (!CheckDeactivateActors(cr))
                    {
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Runs on the UI thread. It sorts the worker's report by its code into stop results (99),
        /// animation starts (30 and above) and command replies (below the list count).
        /// </summary>
        private void AutoTestWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                CommunicationResult returnValue = (CommunicationResult)e.UserState;
                int reportValue = e.ProgressPercentage;
                // Every stop report turns off all animations, so only the relay being driven shows
                // as on between a 30 + i report and the next 99.
                if (reportValue == 99)
                {
                    // The same rule as for the single test decides whether the stop message is OK
                    // or error.
                    SwitchOFFAllRelaisAnimations();
                    if (CheckDeactivateActors(returnValue))
                    {
                        MessageTicker.NewMessage(strTXTRelayStopOK, ZenririxDiagnosticThemes.StateIcons.OK);
                    }
                    else
                    {
                        MessageTicker.NewMessage(strTXTRelayStopNotpossible, ZenririxDiagnosticThemes.StateIcons.Error);
                    }
                }
                else if (reportValue>=30)
                {
                    // Example: code 32 switches on the animation of AutoTestList[2]; reports in
                    // this range carry no reply object.
                    int index = reportValue-30;
                    AutoTestList[index].IsSwitchedON = true; 
                }
                else if (reportValue < RequestList.Count)
                {
                    // The code itself is the list index, so the reply belongs to
                    // AutoTestList[reportValue]; the parsing below uses the same rules as the
                    // single test's code 20.
                    MessageTicker.NewMessage(strTXTRelayStart + " " + AutoTestList[reportValue].SignalName, ZenririxDiagnosticThemes.StateIcons.Info);
                    if (returnValue.ResultState >= 0)
                    {
                        if (returnValue.Result != null)
                        {
                            string[] RelayArray = returnValue.Result.Trim().Split(' ');
                            if (RelayArray != null && RelayArray.Length == 2)
                            {
                                int AktorStatus = Converter.strHex2Int32(RelayArray[1], Endian.BigEndian);
                                if (GetAktorStatus(AktorStatus))
                                {
                                    MessageTicker.NewMessage(GetAktorStatusText(AktorStatus), ZenririxDiagnosticThemes.StateIcons.OK);
                                    AutoTestList[reportValue].RelayState = RelaisState.OK;
                                }
                                else
                                {
                                    MessageTicker.NewMessage(GetAktorStatusText(AktorStatus), ZenririxDiagnosticThemes.StateIcons.Error);
                                    AutoTestList[reportValue].RelayState = RelaisState.ERROR;
                                }
                            }
                            else
                            {
                                MessageTicker.NewMessage(strTXTRelayStartNotpossible, ZenririxDiagnosticThemes.StateIcons.Error);
                                AutoTestList[reportValue].RelayState = RelaisState.ERROR;
                            }
                        }
                        else
                        {
                            MessageTicker.NewMessage(strTXTRelayStartNotpossible, ZenririxDiagnosticThemes.StateIcons.Error);
                            AutoTestList[reportValue].RelayState = RelaisState.ERROR;
                        }
                    }
                    else
                    {
                        MessageTicker.NewMessage(strTXTRelayStartNotpossible, ZenririxDiagnosticThemes.StateIcons.Error);
                        AutoTestList[reportValue].RelayState = RelaisState.ERROR;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger log = new Logger();
                log.Log(ex);
                // As in the single test, an exception resets the whole test and sets the stop
                // flags, which ends the worker before its next relay.
                ResetTest();
                MessageTicker.NewMessage(strTXTStateError, ZenririxDiagnosticThemes.StateIcons.Error);
            }
        }


        /// <summary>
        /// Runs on the UI thread when the auto test ends by finishing, stopping or failing a check,
        /// and always shows the "auto test ended" message.
        /// </summary>
        private void AutoTestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Animations are turned off here as well, because a stop during the loop returns
                // without a final 99 report.
                SwitchOFFAllRelaisAnimations();
                BackgroundWorkerIsBusy BackgroundWorkerLockObject = Resources["BackgroundWorkerAutoTestLock"] as BackgroundWorkerIsBusy;
                // Frees the lock so the auto-test button can start a new run.
                BackgroundWorkerLockObject.IsFree = true;
                MessageTicker.NewMessage(strTXTStoptAutoTest, ZenririxDiagnosticThemes.StateIcons.Info);
            }
            catch (System.Exception ex)
            {
                Logger log = new Logger();
                log.Log(ex);
            }
        }
        #endregion


        #region Generals
        /// <summary>
        /// Decides whether a reply to "04 00" counts as accepted. It needs a ResultState of zero or
        /// more or exactly -100, a non-null Result, exactly six space-separated tokens, and a sixth
        /// token equal to "13".
        /// </summary>
        private bool CheckDeactivateActors(CommunicationResult result)
        {
            try
            {
                // ResultState -100 is accepted in the same way as a non-negative state; any other
                // negative state returns false.
                if (result.ResultState >= 0 || result.ResultState == -100)
                {
                    if (result.Result != null)
                    {
                        // Trim removes only outer spaces, so a double space inside the reply adds
                        // an empty token and the count is no longer six.
                        string[] ResultArray = result.Result.Trim().Split(' ');
                        if (ResultArray.Length == 6)
                        {
                            // The token is compared as text, so "13" matches but a token such as
                            // "0x13" or "D" does not. Example: "A B C D E 13" returns true.
                            if (ResultArray[5] == "13")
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
            catch (System.Exception ex)
            {
                // A failure is logged and counted as not accepted, which the callers show as the
                // stop error or use to end the test.
                Logger log = new Logger();
                log.Log(ex);
                return false;
            }
        }


        /// <summary>
        /// Maps an actuator status code to its message field; codes not listed, such as 7 or 0x11,
        /// return strTXTMVstatus_unknown.
        /// </summary>
        private string GetAktorStatusText(int Status)
        {
            try
            {
                // The case values are in the integer range of the converted reply token, so a code
                // above 0xFF also reaches the default text.
                switch (Status)
	            {
		            case 0:
                        return strTXTMVstatus_0h;
		            case 1:
                        return strTXTMVstatus_1h;
		            case 2:
                        return strTXTMVstatus_2h;
		            case 3:
                        return strTXTMVstatus_3h;
		            case 4:
                        return strTXTMVstatus_4h;
		            case 5:
                        return strTXTMVstatus_5h;
		            case 6:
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
            catch (System.Exception ex)
            {
                Logger log = new Logger();
                log.Log(ex);
                // This fixed English text is returned in place of a localized message when the
                // lookup throws.
                return "Unkown error";
            }
        }


        /// <summary>
        /// Returns true only for the four status codes 0, 0x20, 0x30 and 0x80, whose texts report a
        /// working control; every other code, including 0xFF, counts as an error.
        /// </summary>
        private bool GetAktorStatus(int Status)
        {
            try
            {
                switch (Status)
	            {
		            case 0:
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
            catch (System.Exception ex)
            {
                Logger log = new Logger();
                log.Log(ex);
                return false;
            }
        }


        /// <summary>
        /// Clears IsSwitchedON on all thirteen relays, which ends every relay animation whether it
        /// was started by a single test or by an auto-test report.
        /// </summary>
        private void SwitchOFFAllRelaisAnimations()
        {
            dR.IsSwitchedON = false;
            TOEL.IsSwitchedON = false;
            dW.IsSwitchedON = false;
            TL.IsSwitchedON = false;
            dN.IsSwitchedON = false;
            dNEUTR.IsSwitchedON = false;
            dHSB.IsSwitchedON = false;
            FBHB.IsSwitchedON = false;
            MOGA.IsSwitchedON = false;
            MMR.IsSwitchedON = false;
            TAA.IsSwitchedON = false;
            OILLVL.IsSwitchedON = false;
            ZW.IsSwitchedON = false;
        }
        #endregion

        /// <summary>
        /// Resets and then reads the relays again. The reset message shows until the readout ends,
        /// where a successful readout clears the ticker and a failed one replaces it with the
        /// error.
        /// </summary>
        private void ResetTestButton_Click(object sender, RoutedEventArgs e)
        {
            ResetTest();
            // If an earlier readout is still running, the init lock is taken and this call starts
            // nothing; the running readout then fills in the relay data that was just cleared.
            InitRelayData();
            MessageTicker.NewMessage(strTXTResetTest, ZenririxDiagnosticThemes.StateIcons.Info);
        }
    }
}
