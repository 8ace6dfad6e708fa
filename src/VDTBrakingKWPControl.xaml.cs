/*
 * Runs a shared background poller that reads an ECU's port wiring and then keeps polling a
 * measurement window, and shows the results in a user control. A single static MonitorStatemachine
 * runs one BackgroundWorker. The worker first builds a map of FLEX port wiring from a dataset, or
 * reads EOL data when the software info matches none of the listed patterns. It then polls about
 * every 700 ms and reports only responses that differ from the previous one. Reports come back
 * through ProgressChanged: the control copies each window field by field into its
 * MeasurementWindow and raises BrakingTest_StateChangedEvent for each phase. Loaded and Unloaded
 * count live instances, stopping the poller after the last Unloaded and recreating it on the next
 * Loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.EOL.Observable;
using VDT.DiagnosticLayer.Measurement;
using VDT.DiagnosticLayer.Measurement.KWP;
using VDT.DiagnosticLayer.VDDFile;
using VDT.Localization.Resources;
using ZenririxDiagnosticThemes;

namespace CallaRel.Pages
{
    public partial class VDTBrakingKWPControl : UserControl
    {
        /// <summary>
        /// Carries one converted measurement window from the worker to the UI context as the
        /// UserState of progress reports tagged 10. The constructor fills MeasurementData with a
        /// new empty window, so handlers can read it without a null check unless null is assigned
        /// later.
        /// </summary>
        public class MeasurementWindow_KWP1_EventArgs : EventArgs
        {
            StandardMeasurementValueWindowDIWA objCalculated;
            public StandardMeasurementValueWindowDIWA MeasurementData
            {
                get { return objCalculated; }
                set { objCalculated = value; }
            }

            public MeasurementWindow_KWP1_EventArgs()
            {
                objCalculated = new StandardMeasurementValueWindowDIWA();
            }
        }
        /// <summary>
        /// Carries the worker's current phase as the UserState of progress reports tagged 1. A new
        /// instance starts at readDataSet, but the worker always sets ActualState explicitly before
        /// it reports.
        /// </summary>
        public class ProgressStepsDigitalIO : EventArgs
        {
            ProgressStepDigitalIO objSteps;
            public ProgressStepDigitalIO ActualState
            {
                get { return objSteps; }
                set { objSteps = value; }
            }
            public ProgressStepsDigitalIO()
            {
                objSteps = ProgressStepDigitalIO.readDataSet;
            }
        };
        /// <summary>
        /// Worker phases in the order they occur in one run: readDataSet or readEOL once at the
        /// start, chosen by the software info, then readMeasurementWindows once per polling pass.
        /// The control maps each value to a DigitalIOStates value.
        /// </summary>
        public enum ProgressStepDigitalIO
        {
            readDataSet = 0,
            readEOL = 1,
            readMeasurementWindows = 2
        };
        /// <summary>
        /// Signature of the event that delivers a window whose raw poll response differed from the
        /// previous pass.
        /// </summary>
        public delegate void ReadMeasurementWindow(object sender, MeasurementWindow_KWP1_EventArgs e);
        /// <summary>
        /// Signature of the event that delivers a phase report; it fires on every polling pass, not
        /// only when the phase changes.
        /// </summary>
        public delegate void ProgressDigitalIO(object sender, ProgressStepsDigitalIO e);
        /// <summary>
        /// Raised by OnStateChanged with a DigitalIO_StateChangedEvent whose State mirrors the
        /// worker phase. Subscribers get readDataset or readEOL once per worker run and then
        /// pollData on every pass.
        /// </summary>
        public event BrakingTestStateChanged BrakingTest_StateChangedEvent;
        /// <summary>
        /// Owns the background poll. EndlessWorker_DoWork runs on a pool thread and sends results
        /// back only through ReportProgress, so both public events are raised from
        /// EndlessWorker_ProgressChanged on the context that started the worker.
        /// StopMachineRequested is the only state shared with callers, and the worker reads it at
        /// the top of each pass.
        /// </summary>
        internal class MonitorStatemachine
        {
            /// <summary>
            /// Only sets the signal and returns without waiting. The worker checks it at the start
            /// of its next pass, so the pass in progress, with its poll, its two 10 ms pauses and
            /// its 700 ms sleep, can still finish and report after this call.
            /// </summary>
            public void StopMachine()
            {
                StopMachineRequested.Set();
            }
            /// <summary>
            /// Clears the stop signal and launches the worker again.
            /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException while the worker is
            /// busy, and the constructor already launches it once, so this may only follow a run
            /// that has ended.
            /// </summary>
            public void StartMachine()
            {
                StopMachineRequested.Reset();
                EndlessWorker.RunWorkerAsync();
            }
            /// <summary>
            /// Stop signal shared between the calling thread and the worker. It starts unset, so
            /// the run started by the constructor keeps polling until StopMachine sets it. A
            /// ManualResetEventSlim stays set until Reset, so the worker can test IsSet without
            /// consuming it.
            /// </summary>
            ManualResetEventSlim StopMachineRequested = new ManualResetEventSlim(false);
            /// <summary>
            /// Condition of the polling do-while; only the worker clears it, when it sees the stop
            /// signal.
            /// </summary>
            bool EndlessRun = true;
            /// <summary>
            /// Runs EndlessWorker_DoWork on a pool thread. Progress reporting is enabled because it
            /// is the only channel back to subscribers.
            /// </summary>
            BackgroundWorker EndlessWorker;

            /// <summary>
            /// Frame Time für das Abfragen der Messwertfenster
            /// </summary>
            int MeasurementFrameRate = 700;
            /// <summary>
            ///liefert ein Messwertfenster
            /// </summary>
            string MesswertFensterRequest = "21 02";
            /// <summary>
            /// Raw response of the previous poll. A window is converted and reported only when the
            /// new response string differs, so an unchanged ECU state produces no event. DoWork
            /// sets it to an empty string before the loop, so the first non-empty response is
            /// always reported.
            /// </summary>
            string LastResult = "";
            /// <summary>
            /// Raised from ProgressChanged for reports tagged 10, once for each changed response.
            /// </summary>
            public event ReadMeasurementWindow event_ReadMeasurementWindow_EventHandler;
            /// <summary>
            /// Raised from ProgressChanged for reports tagged 1, at the start of a run and on every
            /// polling pass.
            /// </summary>
            public event ProgressDigitalIO event_ProgressStepsDigitalIO_EventHandler;
            /// <summary>
            /// Builds the worker and starts it at once, so creating an instance already begins
            /// reading the configuration and polling. RunWorkerAsync is called here, so
            /// ProgressChanged is later raised through the synchronization context of the
            /// constructing thread. In the control, that is the UI thread, where the handlers can
            /// touch WPF objects directly.
            /// </summary>
            public MonitorStatemachine()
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
            /// Routes a report by its percentage, which serves as a message tag and not as
            /// progress: 10 means a measurement window and 1 means a phase. The as casts yield null
            /// for any other UserState type, and that null is passed on to the handlers. The On
            /// methods already catch exceptions thrown by subscribers; this catch covers anything
            /// else.
            /// </summary>
            void EndlessWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
            {
                try
                {
                    if (e.ProgressPercentage == 10)
                    {
                        MeasurementWindow_KWP1_EventArgs ButtonEvent = e.UserState as MeasurementWindow_KWP1_EventArgs;
                        OnReadDataChanged(ButtonEvent);
                    }
                    if (e.ProgressPercentage == 1)
                    {
                        ProgressStepsDigitalIO ButtonEvent = e.UserState as ProgressStepsDigitalIO;
                        OnActualStepsChanged(ButtonEvent);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
            /// <summary>
            /// Runs once per worker start. It builds the port map FlexPorts, or reads the EOL data,
            /// a single time and then loops, polling until the stop signal is seen. FlexPorts maps
            /// a reduced variable name to its port wiring and is read by CheckMeasurementResult on
            /// every pass. It stays empty on the EOL path, and objEOL stays null on the dataset
            /// path.
            /// </summary>
            void EndlessWorker_DoWork(object sender, DoWorkEventArgs e)
            {
                Dictionary<string, FLEXport> FlexPorts = new Dictionary<string, FLEXport>();
                EOLConfiguration objEOL = null;

                Communication objCommunication = null;
                // Created here and used only by this worker thread for every request in the run.
                objCommunication = new Communication();

                BackgroundWorker worker = sender as BackgroundWorker;
                string SoftwareInfo = objCommunication.GetSoftwareInfo();
                // Any of the listed substrings selects the dataset path, where the port setup of
                // each FLEXI and FLEXO variable is read from memory at its address. Every other
                // software info takes the EOL path. Contains matches anywhere in the string, so a
                // pattern ending in a dot matches any further suffix.
                if ((SoftwareInfo.Contains("E300-D2")) ||
                    (SoftwareInfo.Contains("E300.1-D5.0.")) ||
                    (SoftwareInfo.Contains("E300.1-D5.1.")) ||
                    (SoftwareInfo.Contains("E300.1-D5.2.")) ||
                    (SoftwareInfo.Contains("E300.1-D5.3.")) ||
                    (SoftwareInfo.Contains("E300.1-D5.4.")) ||
                    (SoftwareInfo.Contains("E300.1-D5.5.")) ||
                    (SoftwareInfo.Contains("E300.1-D5.6.")) ||
                    (SoftwareInfo.Contains("E300.1-D5.7.")))
                {
                    ProgressStepsDigitalIO ProgressEvent = new ProgressStepsDigitalIO();
                    ProgressEvent.ActualState = ProgressStepDigitalIO.readDataSet;
                    // Reported before GetVDDData, so the UI shows this phase while the dataset is
                    // loaded.
                    worker.ReportProgress(1, ProgressEvent);
                    VDDFileData objMessWertEinstellungen = new VDDFileManager().GetVDDData(SoftwareInfo, false);
                    
                    // A null result, DataIsOK false or an empty list leaves FlexPorts empty, and
                    // the worker goes straight to polling with no port wiring in any reported
                    // window.
                    if (objMessWertEinstellungen != null && objMessWertEinstellungen.DataIsOK)
                    {
                        if (objMessWertEinstellungen.VDDDataList != null && objMessWertEinstellungen.VDDDataList.Count > 0)
                        {
                            // Reads the entries one after another in list order. An exception
                            // inside the lambda leaves ForEach and DoWork, so later entries are
                            // not read and polling does not start.
                            objMessWertEinstellungen.VDDDataList.ForEach(Entrie =>
                            {
                                int legth = 0;
                                // Bytes per element of the variable type: the 08, 16 and 32
                                // variants give 1, 2 and 4. Any other type gives 0, which skips
                                // the entry below.
                                switch (Entrie.VariablenTyp)
                                {
                                    case VDT.DiagnosticLayer.Defines.CVariables.clRo08:
                                        {
                                            legth = 1;
                                            break;
                                        }
                                    case VDT.DiagnosticLayer.Defines.CVariables.clr08:
                                        {
                                            legth = 1;
                                            break;
                                        }
                                    case VDT.DiagnosticLayer.Defines.CVariables.clRo16:
                                        {
                                            legth = 2;
                                            break;
                                        }
                                    case VDT.DiagnosticLayer.Defines.CVariables.clr16:
                                        {
                                            legth = 2;
                                            break;
                                        }
                                    case VDT.DiagnosticLayer.Defines.CVariables.clRo32:
                                        {
                                            legth = 4;
                                            break;
                                        }
                                    case VDT.DiagnosticLayer.Defines.CVariables.clr32:
                                        {
                                            legth = 4;
                                            break;
                                        }
                                    default:
                                        {
                                            legth = 0;
                                            break;
                                        }
                                }
                                // Total bytes to read. For example, a 16-bit type with ArraySize 3
                                // gives 2 * 3 = 6. A zero or negative ArraySize also skips the
                                // entry.
                                legth = legth * Entrie.ArraySize;
                                if (legth > 0)
                                {
                                    int AddressValue = Entrie.VariableStartAdr;
                                    // Builds the request as space-separated hex bytes: the fixed
                                    // first byte, the start address split by Int2Hex, and the
                                    // length. Address 0x1A2B with length 6 gives "23 1A 2B 06".
                                    // Int2Hex emits as many bytes as the value needs, so the
                                    // address part has no fixed width.
                                    string ds = "23 " + Int2Hex(AddressValue) + " " + Int2Hex(legth);
                                    // FLEXI and FLEXO variables are read the same way but mapped
                                    // to different plug names. A name containing both would be
                                    // read twice and added twice.
                                    if (Entrie.VariableName.Contains("FLEXI"))
                                    {
                                        // Each variable is a separate synchronous poll. A negative
                                        // ResultState skips the variable without a log entry.
                                        CommunicationResult result = objCommunication.DataPoll(null, ds);
                                        if (result.ResultState >= 0)
                                        {
                                            // Only an 8-character response that starts with "63"
                                            // is used, which fits three two-digit bytes with
                                            // single spaces, such as "63 12 1B". Any other
                                            // response leaves the variable out of FlexPorts.
                                            if ((result.Result.IndexOf("63") == 0) && (result.Result.Length == 8))
                                            {
                                                // Swaps the two data bytes: for "63 12 1B" the third
                                                // byte "1B" comes first, so s is "1B12". The first
                                                // digit of s picks the pin type, the third digit the
                                                // port number and the fourth digit the wiring mode.
                                                string s = result.Result.Substring(6, 2).Trim() + result.Result.Substring(3, 2).Trim();
                                                // A single hex digit, so the port number is 0 to 15;
                                                // in "1B12" it is 1.
                                                int PortNumber = Convert.ToInt32(s.Substring(2, 1), 16);
                                                // Drops the first six and the last nine characters
                                                // of the variable name to get the FlexPorts key. A
                                                // name shorter than 15 characters makes Remove or
                                                // Substring throw, which ends DoWork before polling
                                                // starts.
                                                string VarName = Entrie.VariableName.Remove(0, 6);

                                                VarName = VarName.Substring(0, VarName.Length - 9);
                                                // The first digit of s gives pin type 1 or 2; any
                                                // other digit keeps 3, for which no plug description
                                                // is set here.
                                                int PinTyp = 3; //0000
                                                if (s.Substring(0, 1) == "1")
                                                {
                                                    PinTyp = 1;
                                                }
                                                if (s.Substring(0, 1) == "2")
                                                {
                                                    PinTyp = 2;
                                                }
                                                // Any non-zero data is a FLEX port; "0000" goes to
                                                // the CAN branch below.
                                                if (s != "0000")
                                                {
                                                    // The fourth digit of s selects the wiring. In
                                                    // "1B12" it is 2, which the switch below turns into
                                                    // Inverted false and HiSideActive true. Values 4 to
                                                    // 15 hit the default and leave both flags as a new
                                                    // FLEXport has them.
                                                    long value1 = Convert.ToInt32(s.Substring(3, 1), 16);
                                                    FLEXport Entrie1 = new FLEXport();

                                                    Entrie1.PortName = "FLEXI " + PortNumber.ToString();
                                                    if (PinTyp == 1)
                                                    {
                                                        // For pin type 1, most ports map to plug C at the
                                                        // same pin number, and three ports map to fixed
                                                        // pins; port 1 gives "ECU plug C pin 1".
                                                        switch (PortNumber)
                                                        {
                                                            case 3:
                                                                {
                                                                    Entrie1.PlugDescription = "ECU plug C pin 3";
                                                                    break;
                                                                }
                                                            case 11:
                                                                {
                                                                    Entrie1.PlugDescription = "ECU plug D pin 3";
                                                                    break;
                                                                }
                                                            case 12:
                                                                {
                                                                    Entrie1.PlugDescription = "ECU plug B pin 12";
                                                                    break;
                                                                }
                                                            default:
                                                                {
                                                                    Entrie1.PlugDescription = "ECU plug C pin " + PortNumber;
                                                                    break;
                                                                }
                                                        }
                                                    }
                                                    if (PinTyp == 2)
                                                    {
                                                        // Pin type 2 ports are offset by 7 on the GRS plug,
                                                        // so port 4 gives "GRS pin 11".
                                                        Entrie1.PlugDescription = "GRS pin " + (PortNumber + 7).ToString();
                                                    }
                                                    switch (value1)
                                                    {
                                                        case 0:
                                                            {
                                                                Entrie1.Inverted = false;
                                                                Entrie1.HiSideActive = false;
                                                                break;
                                                            }
                                                        case 1:
                                                            {
                                                                Entrie1.Inverted = true;
                                                                Entrie1.HiSideActive = false;
                                                                break;
                                                            }
                                                        case 2:
                                                            {
                                                                Entrie1.Inverted = false;
                                                                Entrie1.HiSideActive = true;
                                                                break;
                                                            }
                                                        case 3:
                                                            {
                                                                Entrie1.Inverted = true;
                                                                Entrie1.HiSideActive = true;
                                                                break;
                                                            }
                                                        default:
                                                            {
                                                                break;
                                                            }
                                                    }

                                                    // LIMP_HOME and SP_SEL each get two keys: the port
                                                    // that was read goes under _V or _1, and a copy with
                                                    // the same port name and plug goes under _R or _2.
                                                    // When the read port is not inverted, the copy gets
                                                    // the opposite HiSideActive with Inverted false. An
                                                    // inverted port gets no second entry.
                                                    if (VarName == "LIMP_HOME")
                                                    {
                                                        // Dictionary.Add throws ArgumentException on a
                                                        // duplicate key. A second variable that reduces to
                                                        // the same name therefore ends DoWork before
                                                        // polling.
                                                        FlexPorts.Add("LIMP_HOME_V", Entrie1);
                                                        FLEXport En2 = new FLEXport();
                                                        En2.PlugDescription = Entrie1.PlugDescription;
                                                        En2.PortName = Entrie1.PortName;
                                                        if ((Entrie1.Inverted == false) && (Entrie1.HiSideActive == true))
                                                        {
                                                            En2.HiSideActive = false;
                                                            En2.Inverted = false;
                                                            FlexPorts.Add("LIMP_HOME_R", En2);
                                                        }
                                                        if ((Entrie1.Inverted == false) && (Entrie1.HiSideActive == false))
                                                        {
                                                            En2.HiSideActive = true;
                                                            En2.Inverted = false;
                                                            FlexPorts.Add("LIMP_HOME_R", En2);
                                                        }

                                                    }
                                                    else
                                                      if (VarName == "SP_SEL")
                                                    {
                                                        // Same pairing as LIMP_HOME, with _1 for the port
                                                        // that was read and _2 for the derived one.
                                                        FlexPorts.Add("SP_SEL_1", Entrie1);
                                                        FLEXport En2 = new FLEXport();
                                                        En2.PlugDescription = Entrie1.PlugDescription;
                                                        En2.PortName = Entrie1.PortName;
                                                        if ((Entrie1.Inverted == false) && (Entrie1.HiSideActive == true))
                                                        {
                                                            En2.HiSideActive = false;
                                                            En2.Inverted = false;
                                                            FlexPorts.Add("SP_SEL_2", En2);
                                                        }
                                                        if ((Entrie1.Inverted == false) && (Entrie1.HiSideActive == false))
                                                        {
                                                            En2.HiSideActive = true;
                                                            En2.Inverted = false;
                                                            FlexPorts.Add("SP_SEL_2", En2);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Any other name is stored under the reduced
                                                        // variable name. The name only has an effect if it
                                                        // matches a case in CheckMeasurementResult.
                                                        FlexPorts.Add(VarName, Entrie1);
                                                    }
                                                }
                                                else//CAN
                                                {
                                                    // Wiring for a variable whose data reads as "0000":
                                                    // port name CAN, empty plug, both flags false.
                                                    FLEXport Entrie2 = new FLEXport();

                                                    Entrie2.PlugDescription = "";
                                                    Entrie2.PortName = "CAN";
                                                    Entrie2.HiSideActive = false;
                                                    Entrie2.Inverted = false;
                                                    FlexPorts.Add(VarName, Entrie2);
                                                }
                                            }
                                        }
                                    }
                                    // FLEXO differs from FLEXI only in its plug mapping and in
                                    // never splitting a name into two keys.
                                    if (Entrie.VariableName.Contains("FLEXO"))
                                    {
                                        CommunicationResult result = objCommunication.DataPoll(null, ds);
                                        if (result.ResultState >= 0)
                                        {
                                            if ((result.Result.IndexOf("63") == 0) && (result.Result.Length == 8))
                                            {
                                                string s = result.Result.Substring(6, 2).Trim() + result.Result.Substring(3, 2).Trim();
                                                int PortNumber = Convert.ToInt32(s.Substring(2, 1), 16);
                                                string VarName = Entrie.VariableName.Remove(0, 6);
                                                VarName = VarName.Substring(0, VarName.Length - 9);
                                                int PinTyp = 3;  //0000
                                                if (s.Substring(0, 1) == "1")
                                                {
                                                    PinTyp = 1;
                                                }
                                                if (s.Substring(0, 1) == "2")
                                                {
                                                    PinTyp = 2;
                                                }
                                                if (s != "0000")
                                                {
                                                    long value1 = Convert.ToInt32(s.Substring(3, 1), 16);
                                                    FLEXport Entrie1 = new FLEXport();
                                                    Entrie1.PortName = "FLEXO " + PortNumber.ToString();
                                                    if (PinTyp == 1)
                                                    {
                                                        // Pin type 1 defaults to the plain "ECU" description
                                                        // and the port name "FLEXO n". Ports 1 to 5 get a
                                                        // fixed plug pin and a port name ending in L or H.
                                                        Entrie1.PlugDescription = "ECU";
                                                        switch (PortNumber)
                                                        {
                                                            case 1:
                                                                {
                                                                    Entrie1.PortName = "FLEXO 1L";
                                                                    Entrie1.PlugDescription = "ECU plug D pin 16";
                                                                    break;
                                                                }
                                                            case 2:
                                                                {
                                                                    Entrie1.PortName = "FLEXO 2H";
                                                                    Entrie1.PlugDescription = "ECU plug C pin 11";
                                                                    break;
                                                                }
                                                            case 3:
                                                                {
                                                                    Entrie1.PortName = "FLEXO 3H";
                                                                    Entrie1.PlugDescription = "ECU plug C pin 13";
                                                                    break;
                                                                }
                                                            case 4:
                                                                {
                                                                    Entrie1.PortName = "FLEXO 4H";
                                                                    Entrie1.PlugDescription = "ECU plug C pin 12";
                                                                    break;
                                                                }
                                                            case 5:
                                                                {
                                                                    Entrie1.PortName = "FLEXO 5L";
                                                                    Entrie1.PlugDescription = "ECU plug C pin 14";
                                                                    break;
                                                                }
                                                            default:
                                                                {
                                                                    break;
                                                                }
                                                        }
                                                    }
                                                    if (PinTyp == 2)
                                                    {
                                                        // Pin type 2 defaults to "GRS"; only port 1 gets a
                                                        // fixed pin and the name "FLEXO 1H".
                                                        Entrie1.PlugDescription = "GRS";
                                                        switch (PortNumber)
                                                        {
                                                            case 1:
                                                                {
                                                                    Entrie1.PortName = "FLEXO 1H";
                                                                    Entrie1.PlugDescription = "GRS pin 14";
                                                                    break;
                                                                }
                                                            default:
                                                                {
                                                                    break;
                                                                }
                                                        }
                                                    }

                                                    // Same wiring decode as for FLEXI, from the fourth
                                                    // digit of s.
                                                    switch (value1)
                                                    {
                                                        case 0:
                                                            {
                                                                Entrie1.Inverted = false;
                                                                Entrie1.HiSideActive = false;
                                                                break;
                                                            }
                                                        case 1:
                                                            {
                                                                Entrie1.Inverted = true;
                                                                Entrie1.HiSideActive = false;
                                                                break;
                                                            }
                                                        case 2:
                                                            {
                                                                Entrie1.Inverted = false;
                                                                Entrie1.HiSideActive = true;
                                                                break;
                                                            }
                                                        case 3:
                                                            {
                                                                Entrie1.Inverted = true;
                                                                Entrie1.HiSideActive = true;
                                                                break;
                                                            }
                                                        default:
                                                            {
                                                                break;
                                                            }
                                                    }
                                                    // Stored under the reduced name without the
                                                    // LIMP_HOME and SP_SEL pairing used for FLEXI.
                                                    FlexPorts.Add(VarName, Entrie1);
                                                }
                                                else//CAN
                                                {
                                                    FLEXport Entrie2 = new FLEXport();

                                                    Entrie2.PlugDescription = "";
                                                    Entrie2.PortName = "CAN";
                                                    Entrie2.HiSideActive = false;
                                                    Entrie2.Inverted = false;
                                                    FlexPorts.Add(VarName, Entrie2);
                                                }
                                            }
                                        }

                                    }
                                }
                            });
                        }
                    }
                }
                else
                {
                    ProgressStepsDigitalIO ProgressEvent = new ProgressStepsDigitalIO();
                    ProgressEvent.ActualState = ProgressStepDigitalIO.readEOL;
                    // EOL path: reports the readEOL phase, then reads EOL data for the two listed
                    // identifiers and passes the worker to GetEOLdata. On failure objEOL stays
                    // null and polling still starts.
                    worker.ReportProgress(1, ProgressEvent);
                    List<string> valuelist = new List<string>();
                    valuelist.Add("4D");
                    valuelist.Add("4E");

                    CommunicationResult result = objCommunication.GetEOLdata(worker, valuelist);
                    if (result.ResultState >= 0)
                    {
                        objEOL = result.EOLdata;
                    }
                }

                // Cleared so the first non-empty poll response counts as a change and is reported.
                LastResult = "";
                do
                {
                    // Checked at the top of each pass, so a stop requested during the sleep takes
                    // effect only after the sleep ends. EndlessRun then ends the do-while without
                    // another poll.
                    if (StopMachineRequested.IsSet)
                    {
                        EndlessRun = false;
                    }
                    else
                    {
                        ProgressStepsDigitalIO ProgressEvent = new ProgressStepsDigitalIO();
                        ProgressEvent.ActualState = ProgressStepDigitalIO.readMeasurementWindows;
                        // A phase report goes out on every pass, so subscribers get pollData
                        // roughly every 710 ms even when nothing changed.
                        worker.ReportProgress(1, ProgressEvent);

                        try
                        {
                            // Polls the fixed measurement window request, and the raw result
                            // string is compared before any parsing.
                            CommunicationResult Result = objCommunication.DataPoll(null, MesswertFensterRequest);
                            System.Threading.Thread.Sleep(10);
                            // Skips conversion and reporting when the response equals the previous
                            // one. A failed poll whose Result text differs from the last one still
                            // goes to CheckMeasurementResult, which then returns an empty window.
                            if (LastResult != Result.Result)
                            {
                                // LastResult keeps the untrimmed text, because
                                // CheckMeasurementResult replaces Result.Result with a trimmed
                                // copy only after this assignment.
                                LastResult = Result.Result;
                                MeasurementWindow_KWP1_EventArgs EventArgs = CheckMeasurementResult(Result, FlexPorts);
                                if (objEOL != null)
                                {
                                    // Attaches the same EOL configuration to every reported
                                    // window. On the dataset path objEOL is null, so
                                    // EOLconfiguration keeps whatever a new window holds.
                                    EventArgs.MeasurementData.EOLconfiguration = objEOL;
                                }
                                System.Threading.Thread.Sleep(10);
                                // Hands the window to the UI context. The args object is built
                                // fresh each pass, so a reported window is never reused by the
                                // next pass.
                                worker.ReportProgress(10, EventArgs);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A poll or conversion that throws is logged, and the loop goes on to
                            // the sleep, so one bad pass does not stop polling.
                            Logger objLogger = new Logger();
                            objLogger.Log(ex);
                        }
                        // Frame time between passes. With the two 10 ms pauses, a pass takes at
                        // least 710 ms, or 720 ms when a window is reported, plus the poll itself.
                        System.Threading.Thread.Sleep(MeasurementFrameRate);//Testzeit
                    }
                }
                while (EndlessRun);
            }
            /// <summary>
            /// Formats a value as uppercase hex split into byte pairs. 0x1A2B gives "1A 2B". An odd
            /// number of digits gets a leading zero, so 0x123 gives "01 23".
            /// </summary>
            private string Int2Hex(int value)
            {
                string s = "";
                int j = 0;

                // X2 pads to at least two digits, so 5 gives "05" and 0 gives "00". A negative
                // value formats as the eight digits of its two's complement.
                string ds = value.ToString("X2");
                if (ds.Length % 2 != 0) ds = "0" + ds;
                // Appends a space after every second digit; Trim removes the space after the last
                // pair.
                foreach (char DigitString in ds)
                {
                    s = s + DigitString;
                    j++;
                    if (j == 2)
                    {
                        s = s + " ";
                        j = 0;
                    }
                }
                return s.Trim();
            }
            /// <summary>
            /// Turns one poll result into event args. A successful response starting with "61" is
            /// stored raw as LID, and the wiring from FLEXzuordnung is copied into the matching
            /// input or output state; any other result yields an empty window. No exception leaves
            /// this method: it logs and returns args with a new window.
            /// </summary>
            private MeasurementWindow_KWP1_EventArgs CheckMeasurementResult(CommunicationResult result, Dictionary<string, FLEXport> FLEXzuordnung)
            {
                try
                {
                    MeasurementWindow_KWP1_EventArgs objCalculation = new MeasurementWindow_KWP1_EventArgs();
                    
                    if (result.ResultState >= 0)
                    {
                        // Trims the caller's result in place. A response shorter than two
                        // characters makes Substring throw, and the catch turns that into an empty
                        // window.
                        result.Result = result.Result.Trim();
                        if (result.Result.Substring(0, 2) == "61")
                        {
                            // The whole response text is stored as LID; this method parses nothing
                            // out of it.
                            objCalculation.MeasurementData.LID = result.Result;

                            // Each map key that matches a case copies four port fields into the
                            // state object of that name. Keys with no case are ignored, and states
                            // with no key keep the defaults of a new window. The copy runs on
                            // every reported window because each report starts from a fresh
                            // window.
                            foreach (string xml in FLEXzuordnung.Keys)
                            {
                                FLEXport Portconfiguration = FLEXzuordnung[xml];
                                switch (xml)
                                {
                                    case "ABS":
                                        {
                                            objCalculation.MeasurementData.InputStates.ABS.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.ABS.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.ABS.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.ABS.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "ANS":
                                        {
                                            objCalculation.MeasurementData.InputStates.ANS.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.ANS.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.ANS.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.ANS.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    // The AUX_CON key fills the AUC_CON input state.
                                    case "AUX_CON":
                                        {
                                            objCalculation.MeasurementData.InputStates.AUC_CON.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.AUC_CON.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.AUC_CON.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.AUC_CON.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "BSB_IN":
                                        {
                                            objCalculation.MeasurementData.InputStates.BSB_IN.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.BSB_IN.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.BSB_IN.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.BSB_IN.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    // The RET_OFF key fills the RETFB_OFF input state.
                                    case "RET_OFF":
                                        {
                                            objCalculation.MeasurementData.InputStates.RETFB_OFF.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.RETFB_OFF.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.RETFB_OFF.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.RETFB_OFF.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "FRCD_NEUT":
                                        {
                                            objCalculation.MeasurementData.InputStates.FRCD_NEUT.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.FRCD_NEUT.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.FRCD_NEUT.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.FRCD_NEUT.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "GEAR_ENBL":
                                        {
                                            objCalculation.MeasurementData.InputStates.GEAR_ENBL.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.GEAR_ENBL.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.GEAR_ENBL.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.GEAR_ENBL.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "KD":
                                        {
                                            objCalculation.MeasurementData.InputStates.KD.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.KD.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.KD.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.KD.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "RG_ENBL":
                                        {
                                            objCalculation.MeasurementData.InputStates.RG_ENBL.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.RG_ENBL.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.RG_ENBL.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.RG_ENBL.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }

                                    // The _V, _R, _1 and _2 keys come only from the FLEXI pairing
                                    // in DoWork.
                                    case "LIMP_HOME_V":
                                        {
                                            objCalculation.MeasurementData.InputStates.LIMP_HOME_V.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.LIMP_HOME_V.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.LIMP_HOME_V.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.LIMP_HOME_V.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "LIMP_HOME_R":
                                        {
                                            objCalculation.MeasurementData.InputStates.LIMP_HOME_R.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.LIMP_HOME_R.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.LIMP_HOME_R.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.LIMP_HOME_R.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "SP_SEL_1":
                                        {
                                            objCalculation.MeasurementData.InputStates.SP_SEL_1.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.SP_SEL_1.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.SP_SEL_1.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.SP_SEL_1.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "SP_SEL_2":
                                        {
                                            objCalculation.MeasurementData.InputStates.SP_SEL_2.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.SP_SEL_2.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.SP_SEL_2.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.SP_SEL_2.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "BSB_ACK":
                                        {
                                            objCalculation.MeasurementData.InputStates.BSB_ACK.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.BSB_ACK.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.BSB_ACK.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.BSB_ACK.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "FB1":
                                        {
                                            objCalculation.MeasurementData.InputStates.FB1.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.FB1.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.FB1.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.FB1.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "FB2":
                                        {
                                            objCalculation.MeasurementData.InputStates.FB2.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.FB2.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.FB2.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.FB2.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "FB3":
                                        {
                                            objCalculation.MeasurementData.InputStates.FB3.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.FB3.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.FB3.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.FB3.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "HB1":
                                        {
                                            objCalculation.MeasurementData.InputStates.HB1.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.HB1.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.HB1.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.HB1.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "HB2":
                                        {
                                            objCalculation.MeasurementData.InputStates.HB2.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.HB2.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.HB2.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.HB2.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "HB3":
                                        {
                                            objCalculation.MeasurementData.InputStates.HB3.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.InputStates.HB3.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.InputStates.HB3.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.InputStates.HB3.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    // Keys from here on fill OutputStates instead of InputStates.
                                    case "BRK_SIG":
                                        {
                                            objCalculation.MeasurementData.OutputStates.BRK_SIG.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.OutputStates.BRK_SIG.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.OutputStates.BRK_SIG.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.OutputStates.BRK_SIG.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "BSB_OUT":
                                        {
                                            objCalculation.MeasurementData.OutputStates.BSB_OUT.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.OutputStates.BSB_OUT.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.OutputStates.BSB_OUT.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.OutputStates.BSB_OUT.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "OIL_LVL_SIG":
                                        {
                                            objCalculation.MeasurementData.OutputStates.OIL_LVL_SIG.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.OutputStates.OIL_LVL_SIG.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.OutputStates.OIL_LVL_SIG.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "RG_SIG":
                                        {
                                            objCalculation.MeasurementData.OutputStates.RG_SIG.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.OutputStates.RG_SIG.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.OutputStates.RG_SIG.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.OutputStates.RG_SIG.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "SPD_SIG":
                                        {
                                            objCalculation.MeasurementData.OutputStates.SPD_SIG.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.OutputStates.SPD_SIG.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.OutputStates.SPD_SIG.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.OutputStates.SPD_SIG.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "STRT_ENBL":
                                        {
                                            objCalculation.MeasurementData.OutputStates.STRT_ENBL.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.OutputStates.STRT_ENBL.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.OutputStates.STRT_ENBL.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.OutputStates.STRT_ENBL.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "TACHO_SIG":
                                        {
                                            objCalculation.MeasurementData.OutputStates.TACHO_SIG.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.OutputStates.TACHO_SIG.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.OutputStates.TACHO_SIG.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.OutputStates.TACHO_SIG.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                    case "TEMP_SIG":
                                        {
                                            objCalculation.MeasurementData.OutputStates.TEMP_SIG.Port.Inverted = Portconfiguration.Inverted;
                                            objCalculation.MeasurementData.OutputStates.TEMP_SIG.Port.PlugDescription = Portconfiguration.PlugDescription;
                                            objCalculation.MeasurementData.OutputStates.TEMP_SIG.Port.PortName = Portconfiguration.PortName;
                                            objCalculation.MeasurementData.OutputStates.TEMP_SIG.Port.HiSideActive = Portconfiguration.HiSideActive;
                                            break;
                                        }
                                }
                            }

                            // Returned to DoWork, which attaches the EOL data and reports it.
                            return objCalculation;
                        }
                        else
                        {
                            // A response without "61" still counts as a change in DoWork, so it is
                            // reported with a new window, and the control copies that window's
                            // values.
                            objCalculation.MeasurementData = new StandardMeasurementValueWindowDIWA();
                            return objCalculation;
                        }
                    }
                    else
                    {
                        // Failed polls reach this branch when their Result text differs from the
                        // previous one.
                        objCalculation.MeasurementData = new StandardMeasurementValueWindowDIWA();
                        return objCalculation;
                    }

                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                    // A new args object carries a new window, so a conversion that throws is still
                    // reported as a change.
                    return new MeasurementWindow_KWP1_EventArgs();
                }
            }
            /// <summary>
            /// Raised on the context that started the worker. Exceptions from subscribers are
            /// logged here and do not reach ProgressChanged. An exception in one subscriber stops
            /// the rest of the invocation list, so later subscribers miss that window.
            /// </summary>
            protected virtual void OnReadDataChanged(MeasurementWindow_KWP1_EventArgs Args)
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
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
            /// <summary>
            /// Same pattern as OnReadDataChanged, for phase reports.
            /// </summary>
            protected virtual void OnActualStepsChanged(ProgressStepsDigitalIO Args)
            {
                try
                {
                    if (event_ProgressStepsDigitalIO_EventHandler != null)
                    {
                        event_ProgressStepsDigitalIO_EventHandler(this, Args);
                    }
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
        }
        /// <summary>
        /// One poller shared by every instance of the control. The first constructor or Loaded that
        /// finds it null creates it, and StopInternalStateMachine drops it.
        /// </summary>
        private static MonitorStatemachine internalStateMachine = null;
        /// <summary>
        /// Number of instances currently loaded; Unloaded stops the poller when this reaches zero.
        /// </summary>
        private static int loadedInstances = 0;
        /// <summary>
        /// Keeps one instance from being counted twice when WPF raises Loaded or Unloaded more than
        /// once, as it can when the control is moved in the tree.
        /// </summary>
        private bool countedAsLoaded = false;
        /// <summary>
        /// Registered without metadata, so the default is null and there is no change callback; the
        /// constructor gives each instance its own window.
        /// </summary>
        public static readonly DependencyProperty MeasurementWindowProperty = DependencyProperty.Register("MeasurementWindow", typeof(StandardMeasurementValueWindowDIWA), typeof(VDTBrakingKWPControl));

        private Logger objLogger;

        /// <summary>
        /// Maps a reason code to its localized text, filled in GetMessageTexts. Codes with no text
        /// are absent and never shown. Both dictionaries are null until the first Loaded.
        /// </summary>
        private Dictionary<int, string> TXTPreventativeReasonANS_Reasons;
        private Dictionary<int, string> TXTPreventReasonsRetarderBraking_Reasons;
        /// <summary>
        /// Ticker header; GetMessageTexts replaces this German default with the resource string on
        /// every Loaded.
        /// </summary>
        private string TXTPreventReasonsANS= "Kein ANS wegen:";
        private string TXTPreventReasonsRetarderBraking = "Kein Retarderbetrieb wegen:";

        public StandardMeasurementValueWindowDIWA MeasurementWindow {
            get { return (StandardMeasurementValueWindowDIWA)GetValue(MeasurementWindowProperty); }
            set { SetValue(MeasurementWindowProperty, value); }            
        }

        /// <summary>
        /// Creates this control's own window and wires it up. If no poller exists, creating one
        /// here already starts polling before the control is loaded. The two PropertyChanged
        /// subscriptions belong to the reason objects of this window, which is why the read handler
        /// copies values into the window instead of replacing it.
        /// </summary>
        public VDTBrakingKWPControl()
        {
            InitializeComponent();
            try
            {
                objLogger = new Logger();
                MeasurementWindow = new StandardMeasurementValueWindowDIWA();
                if (internalStateMachine == null)
                {
                    // Creating the poller starts its worker; later instances reuse it and only
                    // subscribe.
                    internalStateMachine = new MonitorStatemachine();
                }
                // Loaded removes and re-adds these handlers, so after the constructor and Loaded
                // each control holds one subscription of each kind on this poller.
                internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
                internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
                MeasurementWindow.ReasonsANS.PropertyChanged += new PropertyChangedEventHandler(ReasonsANS_PropertyChanged);
                MeasurementWindow.ReasonsRetarderBraking.PropertyChanged += new PropertyChangedEventHandler(ReasonsRetarderBraking_PropertyChanged);
            }
            catch(Exception ex)
            {
                // Only covers the steps after InitializeComponent, which runs outside the try.
                objLogger.Log(ex);
            }            

        }
        /// <summary>
        /// Resets both tickers and collapses their rows, reloads the texts, and counts this
        /// instance once. It also recreates the poller if the last Unloaded dropped it and makes
        /// sure this control is subscribed exactly once. Removing with a new delegate works because
        /// delegates for the same method and target compare equal.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MessageTickerRetarderReasons.Clear();
            GridRowRetarderResons.Height = new GridLength(0);
            MessageTickerANSReasons.Clear();
            GridRowANSResons.Height = new GridLength(0);
            // Must run before any reason-list change is handled, since the PropertyChanged
            // handlers read the dictionaries it creates.
            GetMessageTexts();
            if (!countedAsLoaded)
            {
                countedAsLoaded = true;
                loadedInstances++;
            }
            if (internalStateMachine == null)
            {
                // After a stop the old poller is gone. A new one starts a full run, with its setup
                // phase and a new port map.
                internalStateMachine = new MonitorStatemachine();
            }
            // On a poller this control already subscribed to in its constructor, the removal keeps
            // the subscription from doubling; on a new poller, the removal does nothing.
            internalStateMachine.event_ReadMeasurementWindow_EventHandler -= new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            internalStateMachine.event_ReadMeasurementWindow_EventHandler += new ReadMeasurementWindow(internalStateMachine_event_ReadMeasurementWindow_EventHandler);
            internalStateMachine.event_ProgressStepsDigitalIO_EventHandler -= new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
            internalStateMachine.event_ProgressStepsDigitalIO_EventHandler += new ProgressDigitalIO(internalStateMachine_event_ProgressStepsDigitalIO_EventHandler);
        }
        /// <summary>
        /// Uncounts this instance once and stops the shared poller when no loaded instance is left;
        /// the stop takes effect after the current pass. With two loaded controls, the first
        /// Unloaded leaves a count of 1 and polling goes on, and the second leaves 0 and stops it.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (countedAsLoaded)
            {
                countedAsLoaded = false;
                loadedInstances--;
            }
            if (loadedInstances <= 0)
            {
                StopInternalStateMachine();
            }
        }

        /// <summary>
        /// Loads both ticker headers and up to 30 reason texts per list from the Messages resources
        /// for the current UI culture. Keys are the prefix plus a two-digit index, so i = 7 reads
        /// "NoANS07" and "NoRet07". Missing or empty strings are skipped, so only codes 0 to 29
        /// that have text appear. Each call builds new dictionaries, so repeated Loaded events hit
        /// no duplicate keys.
        /// </summary>
        private void GetMessageTexts()
        {
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages",typeof(Messages).Assembly);
            TXTPreventReasonsANS = rm.GetString("NoANS");
            TXTPreventReasonsRetarderBraking = rm.GetString("NoRet");
            TXTPreventativeReasonANS_Reasons = new Dictionary<int, string>();
            TXTPreventReasonsRetarderBraking_Reasons = new Dictionary<int, string>();
            string tmp, valu,key;
            for (int i = 0; i < 30;i++ )
            {
                key = "NoANS" + i.ToString("00");
                valu = rm.GetString(key);
                tmp = "NoRet" + i.ToString("00");
                if (valu == null) valu = "";
                if (valu != "")
                {
                    TXTPreventativeReasonANS_Reasons.Add(i, valu);
                }
                valu = rm.GetString(tmp);
                if (valu == null) valu = "";
                if (valu != "")
                {
                    TXTPreventReasonsRetarderBraking_Reasons.Add(i, valu);
                }
            }
            
        }

        /// <summary>
        /// Runs on the context that started the worker and copies each value into the existing
        /// window one by one. This keeps bindings to MeasurementWindow working, and also the
        /// subscriptions on its two reason objects. InputStates is taken over as a whole object,
        /// and all port wiring copied in CheckMeasurementResult arrives through it.
        /// </summary>
        private void internalStateMachine_event_ReadMeasurementWindow_EventHandler(object sender, MeasurementWindow_KWP1_EventArgs e)
        {
            try
            {
                MeasurementWindow.InputStates = e.MeasurementData.InputStates;
                MeasurementWindow.AcceleratorPedalPosition = e.MeasurementData.AcceleratorPedalPosition;
                MeasurementWindow.BrakePedalPosition = e.MeasurementData.BrakePedalPosition;                
                MeasurementWindow.BrakingActualTorque = e.MeasurementData.BrakingActualTorque;
                MeasurementWindow.BrakingNominalTorque = e.MeasurementData.BrakingNominalTorque;
                MeasurementWindow.EngineSpeed = e.MeasurementData.EngineSpeed;
                MeasurementWindow.EngineTorque = e.MeasurementData.EngineTorque;
                // The lists are set on the existing reason objects instead of replacing those
                // objects, so the constructor's PropertyChanged subscriptions stay in place.
                MeasurementWindow.ReasonsANS.PreventativeList = e.MeasurementData.ReasonsANS.PreventativeList;
                MeasurementWindow.ReasonsRetarderBraking.PreventativeList = e.MeasurementData.ReasonsRetarderBraking.PreventativeList;
                MeasurementWindow.RetarderLeverPosition = e.MeasurementData.RetarderLeverPosition;
                MeasurementWindow.RetarderOilTemperature = e.MeasurementData.RetarderOilTemperature;                
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Maps the worker phase to the public state and raises BrakingTest_StateChangedEvent:
        /// readDataSet gives readDataset, readEOL gives readEOL, and readMeasurementWindows gives
        /// pollData. A null argument makes e.ActualState throw, and the catch logs it.
        /// </summary>
        private void internalStateMachine_event_ProgressStepsDigitalIO_EventHandler(object sender, ProgressStepsDigitalIO e)
        {
            try
            {
                if (e.ActualState == ProgressStepDigitalIO.readDataSet)
                {
                    DigitalIO_StateChangedEvent ActualState = new DigitalIO_StateChangedEvent();
                    ActualState.State = DigitalIOStates.readDataset;
                    OnStateChanged(ActualState);
                }
                if (e.ActualState == ProgressStepDigitalIO.readEOL)
                {
                    DigitalIO_StateChangedEvent ActualState = new DigitalIO_StateChangedEvent();
                    ActualState.State = DigitalIOStates.readEOL;
                    OnStateChanged(ActualState);
                }
                if (e.ActualState == ProgressStepDigitalIO.readMeasurementWindows)
                {
                    DigitalIO_StateChangedEvent ActualState = new DigitalIO_StateChangedEvent();
                    ActualState.State = DigitalIOStates.pollData;
                    OnStateChanged(ActualState);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        /// <summary>
        /// Rebuilds the retarder ticker from scratch on each change: a warning header, then one
        /// error line for each reason code that has a text. Relies on GetMessageTexts having filled
        /// the dictionary in Loaded. Codes without text are skipped and not counted.
        /// </summary>
        private void ReasonsRetarderBraking_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MessageTickerRetarderReasons.Clear();
            int PreventativReasonsCounter = 0; 

            if (MeasurementWindow.ReasonsRetarderBraking.PreventativeList != null)
            {
                if (MeasurementWindow.ReasonsRetarderBraking.PreventativeList.Count > 0)
                {
                    MessageTickerRetarderReasons.NewMessage(TXTPreventReasonsRetarderBraking, StateIcons.Warning);
                    foreach (int reason in MeasurementWindow.ReasonsRetarderBraking.PreventativeList)
                    {
                        if (TXTPreventReasonsRetarderBraking_Reasons.ContainsKey(reason))
                        {
                            MessageTickerRetarderReasons.NewMessage(TXTPreventReasonsRetarderBraking_Reasons[reason], StateIcons.Error);
                            PreventativReasonsCounter++;
                        }
                    }
                }
            }

            // Only known codes count. A list of unknown codes therefore has its header cleared
            // again, and the row collapses to 0.
            if (PreventativReasonsCounter > 0)
            {
                // 40 per line including the header, so 3 known codes give (3 + 1) * 40 = 160.
                GridRowRetarderResons.Height = new GridLength((PreventativReasonsCounter+1)*40);        
            }
            else
            {
                MessageTickerRetarderReasons.Clear();
                GridRowRetarderResons.Height = new GridLength(0);
            }            
        }
        /// <summary>
        /// Works like the retarder handler, using the ANS list, the ANS texts and the ANS ticker
        /// and row.
        /// </summary>
        private void ReasonsANS_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MessageTickerANSReasons.Clear();
            int PreventativReasonsCounter = 0; 
            
            if (MeasurementWindow.ReasonsANS.PreventativeList != null)
            {
                if (MeasurementWindow.ReasonsANS.PreventativeList.Count > 0)
                {
                    MessageTickerANSReasons.NewMessage(TXTPreventReasonsANS, StateIcons.Warning);
                    foreach (int  reason in MeasurementWindow.ReasonsANS.PreventativeList)
                    {
                        if (TXTPreventativeReasonANS_Reasons.ContainsKey(reason))
                        {
                            MessageTickerANSReasons.NewMessage(TXTPreventativeReasonANS_Reasons[reason], StateIcons.Error);
                            PreventativReasonsCounter++;
                        }
                    }
                }                
            }
            if (PreventativReasonsCounter > 0)
            {
                GridRowANSResons.Height = new GridLength((PreventativReasonsCounter+1)*40);                       
            }
            else
            {
                MessageTickerANSReasons.Clear();
                GridRowANSResons.Height = new GridLength(0);
            }
        }
        /// <summary>
        /// Signals the shared poller to stop and drops it, so the next Loaded or new instance
        /// starts a fresh one. The old worker may still finish its current pass and report to the
        /// handlers attached to it. It can be called from outside regardless of loadedInstances.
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
        /// Exceptions thrown by subscribers are logged here and not passed back into the poller's
        /// progress handler.
        /// </summary>
        protected virtual void OnStateChanged(DigitalIO_StateChangedEvent Args)
        {
            try
            {
                if (BrakingTest_StateChangedEvent != null)
                {
                    BrakingTest_StateChangedEvent(this, Args);
                }
            }
            catch (Exception ex)
            {
                Logger objLogger = new Logger();
                objLogger.Log(ex);
            }
        }

    }
}
