using System.Windows;
using System.Windows.Controls;
using VDT.ApplicationFramework;
using System.Collections.Generic;
using System;
using System.Threading;
using VDT.DiagnosticLayer.E200;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Settings;
using VDT.ApplicationFramework.CommunicationLayer;
using System.ComponentModel;
using VDT.DiagnosticLayer.ECUFile;
using VDT.DiagnosticLayer.ECUFile.SubClasses;
using VDT.Localization.Resources;
using System.Diagnostics.CodeAnalysis;
using System.Resources;


namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTEventMonitorE200Control.xaml
    /// </summary>
    public partial class VDTEventMonitorE200Control : UserControl
    {
        #region "variables"
        protected Logger objLogger;
        /// <summary>
        /// Static, so every instance of this control shares one navigation link; it is created on
        /// the first Loaded and kept after that.
        /// </summary>
        public static Global objGlobalDPLink;
        string strTXTNoEventEntry = "Kein Eintrag im Ereignisspeicher";
        string strTXTErrorEventMemory = "Der Ereignisspeicher konnte nicht ausgewertet werden";

        /// <summary>
        /// Zeigt an ob ein Eintrag im Ereignisspeicher vorhanden ist
        /// </summary>
        /// <remarks></remarks>
        private List<EventInformation> objEventMemory;

        /// <summary>
        /// Statemachine zum Verwalten der Ereignisse
        /// </summary>
        private static EventMonitorStateMachine internalStateMachine;
        #endregion


        public VDTEventMonitorE200Control()
        {
            InitializeComponent();

            objLogger = new Logger();
            try
            {
                // The state machine is static and shared. Each new control wires its handlers to
                // it, also when an earlier control's machine is still running.
                if (internalStateMachine == null) // Nur neue Statemachine generieren wenn noch keine vorhanden (eigentlich immer)
                {
                    internalStateMachine = new EventMonitorStateMachine();
                }
                internalStateMachine.event_PollDataEventHandler += new PollDataEventhandler(internalStateMachine_event_PollDataEventHandler);
                internalStateMachine.event_DeleteEventMemHandler += new DeleteEventMemoryEventHandler(internalStateMachine_event_DeleteEventMemHandler);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Sicherstellen dass die Initialisierung ausgeführt wird wenn das Control geladen ist.
        /// Passiert beim ersten Zugriff auf dieses Control oder aber auch bei einem Navigate-Home
        /// bzw bei Navigate-Back falls eine neue Seite dieses Controls aufgruf wird.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Replaces the built-in German texts with the localized message resources before
                // any status is shown.
                GetMessageTexts();

                if (objGlobalDPLink == null)
                {
                    objGlobalDPLink = new Global();
                }

                ((NotifyBool)this.Resources["EventMemoryIsFull"]).Value = false;

                // This runs before the first poll result arrives, when objEventMemory is still
                // null, so the read-error text shows until the data comes in.
                CheckEventStatus();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Auslesen der Locale Messages
        /// </summary>
        private void GetMessageTexts()
        {
            ResourceManager buffer = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);
            strTXTNoEventEntry = buffer.GetString("EM_NoEntry");
            strTXTErrorEventMemory = buffer.GetString("EM_ReadError");
        }

        /// <summary>
        /// Event vom Löschmechanismus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void internalStateMachine_event_DeleteEventMemHandler(object sender, EventArgs e)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;

            // Shows the old list or message again right away. The read that follows the delete
            // updates it with new data.
            CheckEventStatus();
        }

        /// <summary>
        /// Event kommt von der Polling-Statemachine mit von-da neuen-Daten
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void internalStateMachine_event_PollDataEventHandler(object sender, EventPollEventArgs e)
        {
            FillEventGridData(e);
        }

        /// <summary>
        /// Prüft ob eine Eintrag in der Fehler-Tabelle vorhanden ist.
        /// </summary>
        private void CheckEventStatus()
        {
            try
            {
                // Null means the last read failed or could not be decoded. An empty list means a
                // valid memory with no entries left after filtering.
                if (objEventMemory != null)
                {
                    if (objEventMemory.Count > 0)
                    {
                        ((NotifyBool)this.Resources["EventMemoryIsFull"]).Value = true;
                        this.EventDataGrid.Visibility = Visibility.Visible;
                        this.EventMessageGrid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.MessageBox.Header = strTXTNoEventEntry;
                        ((NotifyBool)this.Resources["EventMemoryIsFull"]).Value = false;
                        this.EventDataGrid.Visibility = Visibility.Collapsed;
                        this.EventMessageGrid.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    this.MessageBox.Header = strTXTErrorEventMemory;
                    ((NotifyBool)this.Resources["EventMemoryIsFull"]).Value = false;
                    this.EventDataGrid.Visibility = Visibility.Collapsed;
                    this.EventMessageGrid.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Aktualisiert den Inhalt der Gridtabelle mit neuen Daten
        /// </summary>
        /// <param name="e"></param>
        private void FillEventGridData(EventPollEventArgs e)
        {
            ((NotifyBool)this.Resources["EventMemoryIsFull"]).Value = false;

            if (e.EventData.DataIsValid)
            {
                // Invalid data sets the list to null, which CheckEventStatus shows as a read
                // error, while an empty list shows "no entry".
                objEventMemory = e.EventData.EventMemoryInformation;

                this.EventDataGrid.ItemsSource = objEventMemory;

                if (objEventMemory.Count > 0)
                {
                    this.EventDataGrid.SelectedIndex = 0;
                    // Selects the first row and puts the focus on the fault-type column, which is
                    // column index 3.
                    this.EventDataGrid.CurrentCell = new DataGridCellInfo(EventDataGrid.Items[0], EventDataGrid.Columns[3]);
                    this.EventDataGrid.BeginEdit();
                }
            }
            else
            {
                objEventMemory = null;
            }

            CheckEventStatus();
        }

        /// <summary>
        /// Stoppen der utomatischen Abfrage und Löschen der Referenzen.
        /// </summary>
        public void StopInternalStateMachine()
        {
            try
            {
                if (internalStateMachine != null)
                {
                    internalStateMachine.StopMachine();
                    // Clearing the field lets the next constructed control create a new machine
                    // and wire itself to it. After this, DeleteEventMemory on this control would
                    // hit null.
                    internalStateMachine = null;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Wird ein ausgelöst wenn der Benutzer die Zurück link drückt. Er navigiert damit zurück auf
        /// die frühere Seite (Auswahl ECU).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }

        /// <summary>
        /// Ausführen des Buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DeleteEventMemory();
        }

        /// <summary>
        /// Löschen des Ereignisspeichers
        /// </summary>
        private void DeleteEventMemory()
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false; // Oberflächen-Sperre
            internalStateMachine.DeleteEventMemory();
        }

        #region "state machine"
        /// <summary>
        /// Zustände der Eventfunktion- (vorhanden, nicht vorhanden) wird in der
        /// Datagrid-View visualisiert.
        /// </summary>
        /// <remarks></remarks>
        public enum EventState : int
        {
            /// <summary>
            /// Every EventInformation starts as passive, and the decoder here never changes it.
            /// </summary>
            passive = 0,
            active = 1
        }

        /// <summary>
        /// Liegen Neue daten zum Update vor gibt es ein Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void PollDataEventhandler(object sender, EventPollEventArgs e);

        //<summary>
        // Informationen über die Eventeigenschaft
        //</summary>
        public class EventInformation
        {
            private bool bDataIsValid;
            private int iEventNumber;
            private int iOccurenceCounter;
            private int iPriority;
            private int iFMI;
            private EventState objState;
            private string strFehlerort;
            private string strFehlerart;
            private string strFehlerCode;

            public EventInformation()
            {
                bDataIsValid = false;
                iEventNumber = 0;
                iFMI = 0;
                objState = EventState.passive;
                strFehlerart = "";
                strFehlerort = "";
                strFehlerCode = "";
                iOccurenceCounter = 0;
                iPriority = 0;
            }

            /// <summary>
            /// <para>Gibt an ob das ereignis gültig ist.</para>
            /// </summary>
            /// <value></value>
            /// <returns></returns>
            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { bDataIsValid = value; }
            }

            /// <summary>
            /// <para>Gibt an wie oft das Ereigniss schon aufgetreten ist.</para>
            /// </summary>
            /// <value></value>
            /// <returns></returns>
            public int OccurenceCounter
            {
                get { return iOccurenceCounter; }
                set { iOccurenceCounter = value; }
            }

            /// <summary>
            /// <para>Gibt die Ereignisnummer uch. Also im Ereignisspeicher durchnummeriert.</para>
            /// </summary>
            /// <value></value>
            /// <returns></returns>
            public int EventNumber
            {
                get { return iEventNumber; }
                set { iEventNumber = value; }
            }

            /// <summary>
            /// <para>Gibt das Ereignis einen Schweregrad.</para>
            /// </summary>
            /// <value></value>
            /// <returns></returns>
            /// <remarks>GetErrorPrio(Priorität)</remarks>
            public int Priority
            {
                get { return iPriority; }
                set { iPriority = value; }
            }

            /// <summary>
            /// <para>Gibt den Schweregrad des Ereignisses.</para>
            /// </summary>
            /// <value></value>
            /// <returns></returns>
            /// <remarks></remarks>
            public int FMI
            {
                get { return iFMI; }
                set { iFMI = value; }
            }

            /// <summary>
            /// <para>Gibt die ECU wo der Schaden aufgetretten ist.</para>
            /// </summary>
            /// <value></value>
            /// <returns></returns>
            public string FaultLocation
            {
                get { return strFehlerort; }
                set { strFehlerort = value; }
            }

            /// <summary>
            /// <para>Gibt ein genauere Beschreibung von der Priorität des Ereignisses.</para>
            /// </summary>
            /// <value></value>
            /// <returns></returns>
            public string FaultTyp
            {
                get { return strFehlerart; }
                set { strFehlerart = value; }
            }

            /// <summary>
            /// <para>Gibt den Fehlercode an. In der Ereignisliste in den Raw-Daten.</para>
            /// </summary>
            /// <value></value>
            /// <returns></returns>
            public string FaultCode
            {
                get { return strFehlerCode; }
                set { strFehlerCode = value; }
            }

            /// <summary>
            /// <para>Gibt wiederum den Zustand des Ereignis an.</para>
            /// </summary>
            /// <value></value>
            /// <returns></returns>
            public EventState State
            {
                get { return objState; }
                set { objState = value; }
            }
        }

        //<summary>
        // Eventargumente für neue Daten aus dem Ereignisspeicher
        //</summary>
        public class EventPollEventArgs : EventArgs
        {
            EventMemory objEventMemory;

            public EventPollEventArgs()
            {
                objEventMemory = new EventMemory();
            }

            /// <summary>
            /// The valid argument is not stored. Validity comes only from eventData.DataIsValid.
            /// </summary>
            public EventPollEventArgs(bool valid, EventMemory eventData)
            {
                objEventMemory = eventData;
            }

            public EventMemory EventData
            {
                get { return objEventMemory; }
                set { objEventMemory = value; }
            }
        }

        /// <summary>
        /// Klasse für den Empfang des Ereignisspeichers
        /// </summary>
        public class EventMemory
        {
            private bool bDataIsValid;
            private int iNrOfEvents;
            private List<EventInformation> objEventMemoryInfo;

            public EventMemory()
            {
                bDataIsValid = false;
                iNrOfEvents = 0;
                objEventMemoryInfo = new List<EventInformation>();
            }

            /// <summary>
            /// <para>Gibt an ob die downgeloadeteteten Daten gültig sind. (Busy, Error, OK).</para>
            /// </summary>
            public bool DataIsValid
            {
                get { return bDataIsValid; }
                set { bDataIsValid = value; }
            }

            /// <summary>
            /// <para>Gibt die Anzahl der vorhandenen Fehler an.</para>
            /// </summary>
            public int NrOfEvents
            {
                get { return iNrOfEvents; }
                set { iNrOfEvents = value; }
            }

            /// <summary>
            /// <para>Gibt die Klasse mit allen Ereignisinformationen. Liste der verschiedenen Ereignisse.</para>
            /// </summary>
            public List<EventInformation> EventMemoryInformation
            {
                get { return objEventMemoryInfo; }
                set { objEventMemoryInfo = value; }
            }
        }

        public delegate void DeleteEventMemoryEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Eventhandler lokal gebraucht zum Senden der Events im Hintergrundthread
        /// zurück zum Hauptthread. (Damit die Events im gleichen Thread wie die
        /// Benutzeroberfläche sind)
        /// </summary>
        internal class EventMonitorStateMachine
        {
            private int PollCounter;
            /// <summary>
            /// Counts 500 ms turns since the last decoded report. It drives the forced re-read
            /// after 8 turns.
            /// </summary>
            private int PollEvaluateCounter;
            /// <summary>
            /// Raw request strings for reading and for deleting the memory. They are sent as they
            /// stand.
            /// </summary>
            private string Request_ReadEventStatus = "07";
            private string Reqeust_DeletEventMem = "05";

            private int PollingCycle = 500;
            private int PollingScaler = 4;
            private ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            private ManualResetEventSlim DeleteAllEventsRequested = new ManualResetEventSlim(false);
            private bool EndlessRun = true;

            /// <summary>
            /// Wird ausgelöst wenn neue Eventdaten vorliegen.
            /// </summary>
            /// <remarks></remarks>
            public event PollDataEventhandler event_PollDataEventHandler;

            /// <summary>
            /// Wird ausgelöst wenn ein Löschvorgang fertisch ist.
            /// </summary>
            /// <remarks></remarks>
            public event DeleteEventMemoryEventHandler event_DeleteEventMemHandler;

            /// <summary>
            /// These ids must not collide, because ProgressChanged tells the two messages apart
            /// only by this number.
            /// </summary>
            private int PollEventProgressID = 58;
            private int DeleteEventMemProgressID = 68;

            /// <summary>
            /// Zum prüfen ob die aktuelle Liste noch dem aktuellen Stand entspricht
            /// </summary>
            /// <remarks></remarks>
            private string LastEventMemResult = "";

            private EventDataManager EventManager;
            private BackgroundWorker EndlessWorker;

            /// <summary>
            /// Statemachine zum austausch der Datenklasse
            /// </summary>
            [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline",
              Justification = "We want to initialize all classes in the constructor.")]
            public EventMonitorStateMachine()
            {
                this.EventManager = new EventDataManager();

                if (this.EndlessWorker == null)
                {
                    this.EndlessRun = true;
                    this.EndlessWorker = new BackgroundWorker();
                    this.EndlessWorker.WorkerSupportsCancellation = true;
                    this.EndlessWorker.WorkerReportsProgress = true;
                    this.EndlessWorker.DoWork += new DoWorkEventHandler(this.EndlessWorker_DoWork);
                    this.EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(this.EndlessWorker_ProgressChanged);
                    // The worker starts polling as soon as the state machine is built, before any
                    // handler is attached. Reports that arrive before the events are wired are
                    // dropped by the null checks in the On... methods.
                    this.EndlessWorker.RunWorkerAsync();
                }
            }

            /// <summary>
            /// BackgroundWORKER fürs Polling. Endlosschleife!.Abbruch über einen ABORT-Request :)
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            /// <remarks>
            /// Alle Kommunikation zum Kessel und zurück sollte in einem Thread
            /// laufen um den blockierenden Seiteneffekt der remote.exe zu umgehen. Deshalb bei
            /// jeder Abfrage: Anforderung, Antwort und weitere benötigte Abfragen alle im selben
            /// Thread abhandeln!
            /// </remarks>
            private void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                // One Communication object is used for the whole life of the loop, so every
                // request and answer stays on this one thread.
                Communication objComm = null;
                objComm = new Communication();

                BackgroundWorker worker = sender as BackgroundWorker;

                do
                {
                    // The stop request is checked only once per 500 ms turn, so the loop can run
                    // for up to one more sleep after StopMachine is called.
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        try
                        {
                            if (DeleteAllEventsRequested.IsSet)
                            {
                                // The delete runs on this worker thread, like all requests, before the
                                // next read. The counters and last result are reset so the read that
                                // follows right away in this same turn is always decoded and reported.
                                objComm.SendRequest(worker, Reqeust_DeletEventMem);
                                DeleteAllEventsRequested.Reset();
                                this.PollCounter = 0;
                                this.PollEvaluateCounter = 0;
                                this.LastEventMemResult = "";
                                // This reaches the UI thread through ProgressChanged. The handler
                                // there frees the delete button again.
                                worker.ReportProgress(DeleteEventMemProgressID);
                            }

                            // PollCounter counts from 0 to PollingScaler-1, so the unit is read every
                            // 4 × 500 ms = 2 s.
                            if (PollCounter == 0) // Alle 2 Sekunden
                            {
                                EventMemory objEventMemory = new EventMemory();
                                CommunicationResult objCommResult = objComm.DataPoll(worker, Request_ReadEventStatus);
                                if (objCommResult.ResultState >= 0) // OK
                                {
                                    // The result is decoded and passed to the UI only when the raw
                                    // answer changed, or when PollEvaluateCounter has reached 8, which
                                    // is 8 loop turns of 500 ms = 4 s. Since reads only happen every 2
                                    // s, an unchanged memory is re-sent on every second read.
                                    if (LastEventMemResult != objCommResult.Result //speicher hat sich geändert
                                        || PollEvaluateCounter >= 8) // mindestens nach 8*500ms (4sekunden immer auslesen)
                                    {
                                        objEventMemory = GetEventMemory(objCommResult.Result.Trim());
                                        worker.ReportProgress(PollEventProgressID, objEventMemory);

                                        LastEventMemResult = objCommResult.Result;
                                        PollEvaluateCounter = 0;
                                    }
                                }
                                else // Fehlerhafte Verbindung
                                {
                                    // On a failed request the UI always gets an invalid memory, with
                                    // no change check. LastEventMemResult is kept, so the next good
                                    // answer is compared with the last good one.
                                    objEventMemory.DataIsValid = false;
                                    worker.ReportProgress(PollEventProgressID, objEventMemory);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            new Logger().Log(ex);
                        }

                        PollEvaluateCounter++;
                        PollCounter++;

                        if (PollCounter >= PollingScaler)
                        {
                            PollCounter = 0;
                        }
                    }

                    Thread.Sleep(PollingCycle); // 500 Millisekunden zeitschlitz
                }
                while (EndlessRun);
            }

            /// <summary>
            /// Eigentlicher BackgroundWORKER wenn ein Event vor der BackgroundThread gibt
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            /// <remarks>Von diesem Event muss es SYNC auf dem Mainthread gehen!</remarks>
            private void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    // The progress value is used as a message id, not as a percentage. 58 carries
                    // a decoded EventMemory and 68 signals that a delete has finished.
                    if (e.ProgressPercentage == DeleteEventMemProgressID)
                    {
                        OnDeleteEventMemory(null);
                    }

                    if (e.ProgressPercentage == PollEventProgressID)
                    {
                        EventMemory objEventMemory = (EventMemory)e.UserState;

                        EventPollEventArgs objEventPollArgs = new EventPollEventArgs();
                        objEventPollArgs.EventData = objEventMemory;
                        OnEventMemoryChanged(objEventPollArgs);
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }

            /// <summary>
            /// Downloadteteten vom Steuergerät Umwandeln.
            /// </summary>
            /// <param name="Result">Die Hexwerte aus dem E200 Bereich</param>
            /// <returns></returns>
            /// <remarks>Damit so viele Ereignisse wie gewünscht bleiben in der Summenvariable.
            /// Die Ereignisse werden schon gefiltert.</remarks>
            private EventMemory GetEventMemory(string Result)
            {
                EventMemory objEventMemory = new EventMemory();

                try
                {
                    // ex: FC 02 00 01 87 83 FF AF FF 04 45 89 E0 FF 95 00
                    if (Result != null)
                    {
                        // Only an answer that starts with "FC" is decoded. Any other answer leaves
                        // the EventMemory at its defaults with DataIsValid false, and the page
                        // then shows the read-error text. Substring throws on a string shorter
                        // than two characters, and the catch below turns that into the same
                        // invalid result.
                        if (Result.Substring(0, 2) == "FC") // Long message: data ist raw packet -> has to be interpreted
                        {
                            // ex: ['FC', '02', 'DATA', '01', '87', '83', 'FF',

                            string[] arrResults = Result.Split(' ');
                            if ((arrResults != null) && arrResults.Length >= 2)
                            {
                                // Gültig Evenmemory Anfragen dursuchen mit Hilfe der Ecudatenmangerklasse
                                CIniFileAccess ecudesc = new CIniFileAccess("", true);
                                ecudesc.SetValue("ALADIN", "TheObject", "DIWA.3");
                                ecudesc.SetValue("ALADIN", "TheHardware", "E200H5");
                                // This EventAnz value is overwritten three lines below, before the
                                // content is read.
                                ecudesc.SetValue("EventMem", "EventAnz", "E200H5");

                                // The count token is parsed as hex, so "0A" gives ten entries.
                                int NumberOfEntries = Convert.ToInt32(arrResults[1], 16); // 01
                                ecudesc.SetValue("EventMem", "EventAnz", NumberOfEntries.ToString());
                                ecudesc.SetValue("EventMem", "EventX", Result);

                                // now assemble each event (8 Byte)
                                if (arrResults.Length >= (NumberOfEntries * 10) + 1) // 10 shl 8 + 1 intial byte 
                                {
                                    for (int i = 0; i < NumberOfEntries; i++)
                                    {
                                        // Each event takes 10 tokens, starting after the "FC"
                                        // token and the count token. Nine of them are copied out.
                                        // For example, event i=1 starts at token 12 and copies
                                        // tokens 12 to 20.
                                        int ByteIndexOfEvent = i * 10 + 2; //z.B. (index 17) die Position in Datenliste: Evenindex * Länge eines Events + 1(erstes Byte)+1(Event1)
                                        string StringOfEvents = arrResults[ByteIndexOfEvent] + " " +
                                            arrResults[ByteIndexOfEvent + 1] + " " +
                                            arrResults[ByteIndexOfEvent + 2] + " " +
                                            arrResults[ByteIndexOfEvent + 3] + " " +
                                            arrResults[ByteIndexOfEvent + 4] + " " +
                                            arrResults[ByteIndexOfEvent + 5] + " " +
                                            arrResults[ByteIndexOfEvent + 6] + " " +
                                            arrResults[ByteIndexOfEvent + 7] + " " +
                                            arrResults[ByteIndexOfEvent + 8];
                                        ecudesc.SetValue("EventMem", "Event" + (i + 1).ToString(), StringOfEvents); // Wert Speichern
                                    }

                                    // The INI content built above is handed to the ECU file
                                    // manager, which parses it as a DIWA.3/E200H5 unit. The first
                                    // upload and the first ECU are indexed directly, so an empty
                                    // list throws and the catch gives an invalid result.
                                    ECUFileData objECUFileData = 
                                        (new ECUfileManager(ecudesc.GetContent(), "dummy").GetECUData()); // ecu Datnenmanager im dummy gericht wirft alle Rohdaten in die INI Datei usw.
                                    if (objECUFileData.DataIsValid
                                        && objECUFileData.ECUFileDataUploads[0].ECUList[0].DataIsValid
                                        && (objECUFileData.ECUFileDataUploads[0].ECUList[0].Typ
                                        == typeof(KWP_DIWA3_E200_ECUFile)))
                                    {
                                        KWP_DIWA3_E200_ECUFile objDiwa3 = objECUFileData.ECUFileDataUploads[0].ECUList[0].Object as KWP_DIWA3_E200_ECUFile;

                                        // Wert überprüfen weil im Dummy keine Grenzwerte stehen und die ganzen Objekte leer sind.
                                        if (objDiwa3.EventMemoryData.DataIsValid)
                                        {
                                            objEventMemory.EventMemoryInformation = new List<EventInformation>();
                                            int iEventCounter = 1;

                                            // jeweils in den SPEICHER schreiben
                                            foreach (E200_EcuEvent objEvent in objDiwa3.EventMemoryData.EventList)
                                            {
                                                E200_EventData objEvData = EventManager.GetEventData(objEvent);

                                                // von den Settings her aktiviert?
                                                if ((objEvent.Priority == 1 && VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio1)
                                                    || (objEvent.Priority == 2 && VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio2)
                                                    || (objEvent.Priority == 3 && VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio3)
                                                    || (objEvent.Priority == 4 && VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio4)
                                                    || (objEvent.Priority == 5 && VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio5)
                                                    || (objEvent.Priority == 6 && VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio6)
                                                    || (objEvent.Priority == 7 && VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio7)
                                                    || (objEvent.Priority == 8 && VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ReportingSets.EventMemoryFilter.Prio8))
                                                {
                                                    // in des GUI format schreiben...
                                                    EventInformation objEventInfo = new EventInformation();
                                                    objEventInfo.Priority = objEvData.Priority;
                                                    objEventInfo.OccurenceCounter = Convert.ToInt32(objEvData.Frequency);
                                                    // The code is shown as location and type, each as at
                                                    // least three hex digits with a trailing "h". For
                                                    // example, 0x87 and 0x5 give "087h   005h".
                                                    objEventInfo.FaultCode = objEvData.ErrorLocation.ToString("X3") + "h   " + objEvData.ErrorTyp.ToString("X3") + "h";
                                                    objEventInfo.FaultLocation = objEvData.Fehlerort;
                                                    objEventInfo.FaultTyp = objEvData.Fehlerart;
                                                    // Entries are numbered only among the events that
                                                    // pass the filter, starting at 1, so the numbers can
                                                    // differ from the positions in the unit's memory.
                                                    objEventInfo.EventNumber = iEventCounter;
                                                    objEventInfo.DataIsValid = true;
                                                    iEventCounter++;

                                                    // in die Speicherklasse schreiben
                                                    objEventMemory.EventMemoryInformation.Add(objEventInfo);
                                                }
                                            }

                                            objEventMemory.NrOfEvents = objEventMemory.EventMemoryInformation.Count;
                                            objEventMemory.DataIsValid = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return objEventMemory;
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                    // Any exception in decoding yields a default memory with DataIsValid false,
                    // which the UI shows as a read error.
                    return new EventMemory();
                }
            }

            /// <summary>
            /// Wird von aussen aufgerufergen um die Statemachine zu stoppen
            /// </summary>
            public void StopMachine()
            {
                // Sets a flag only. The worker ends its loop on its next turn, and any delete
                // still pending is not sent.
                StopMachineRequested.Set();
            }

            /// <summary>
            /// Wird von aussen aufgerufen um einen Request an die Statemachine anzonforden
            /// </summary>
            public void DeleteEventMemory()
            {
                // Repeated calls before the worker picks up the flag lead to only one delete
                // request.
                DeleteAllEventsRequested.Set();
            }

            /// <summary>
            /// Name spricht für sich
            /// </summary>
            /// <param name="Args"></param>
            protected virtual void OnEventMemoryChanged(EventPollEventArgs Args)
            {
                try
                {
                    if (event_PollDataEventHandler != null)
                    {
                        event_PollDataEventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }

            /// <summary>
            /// Name spricht für sich
            /// </summary>
            /// <param name="Args"></param>
            protected virtual void OnDeleteEventMemory(EventArgs Args)
            {
                try
                {
                    if (event_DeleteEventMemHandler != null)
                    {
                        event_DeleteEventMemHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    new Logger().Log(ex);
                }
            }
        }
        #endregion
    }
}
