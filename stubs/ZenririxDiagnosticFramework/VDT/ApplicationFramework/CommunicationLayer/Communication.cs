// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the communication layer to the ECU. No diagnostic interface and no ECU are attached here.
using System.Collections.Generic;
using System.ComponentModel;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.EOL.Observable;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Access to the communication layer. The program creates a new Communication for every job,
    /// so all instances share one layer: its state and its events (subscribed on one instance,
    /// raised by any). No ECU is attached here: a start ends in CommunicationState.noConnection,
    /// every request returns a CommunicationResult with a negative ResultState and no data, and
    /// the trace records each request the program asked for as not sent.
    /// </summary>
    public class Communication
    {
        public delegate void CommunicationInformationEventHandler(object sender, InformationEventArgs e);

        public delegate void CommunicationTraceEventHandler(object sender, TraceEventArgs e);

        #region shared layer

        private static readonly object objLock = new object();
        private static CommunicationStateEventHandler evtStateChanged;
        private static CommunicationInformationEventHandler evtInformationReceived;
        private static CommunicationTraceEventHandler evtTraceChanged;

        #endregion

        #region events

        /// <summary>Raised when the layer changes its state.</summary>
        public event CommunicationStateEventHandler CommunicationStateChanged
        {
            add { lock (objLock) { evtStateChanged += value; } }
            remove { lock (objLock) { evtStateChanged -= value; } }
        }

        /// <summary>Raised with a free text message of the layer.</summary>
        public event CommunicationInformationEventHandler CommunicationInformationReceived
        {
            add { lock (objLock) { evtInformationReceived += value; } }
            remove { lock (objLock) { evtInformationReceived -= value; } }
        }

        /// <summary>Raised for every request the program asks for.</summary>
        public event CommunicationTraceEventHandler CommunicationTraceChanged
        {
            add { lock (objLock) { evtTraceChanged += value; } }
            remove { lock (objLock) { evtTraceChanged -= value; } }
        }

        #endregion

        #region start / stop

        /// <summary>
        /// Starts the communication. No interface and no ECU answer, so the layer ends in noConnection.
        /// </summary>
        public void StartCommunication()
        {
            RaiseInformation("No diagnostic interface and no ECU attached.");
            RaiseState(CommunicationState.noConnection);
        }

        /// <summary>
        /// Starts the E200 recovery communication over the given interface; ends like StartCommunication.
        /// </summary>
        public void StartE200RecoveryCommunication(ComInterfaceTyp preferedInterface)
        {
            StartCommunication();
        }

        /// <summary>Stops the communication.</summary>
        public void StopCommunication()
        {
            RaiseState(CommunicationState.stopped);
        }

        /// <summary>Shuts the layer down when the program closes; nothing is open here.</summary>
        public void ShutDownLayer()
        {
        }

        /// <summary>Forgets the protocol that last worked; the stand-in keeps none.</summary>
        public void DeleteProtocolFavorite()
        {
        }

        /// <summary>Moves on to the next ECU; there is none.</summary>
        public void SwicthECU()
        {
        }

        /// <summary>Connects to the ECU with the given id; there is none.</summary>
        public void SwicthECU(int iIFMobjID)
        {
        }

        /// <summary>True when no job is running on the layer.</summary>
        public bool IsJobSynchFree()
        {
            return true;
        }

        #endregion

        #region information about interface and ECU

        /// <summary>Version of the interface manager; no answer.</summary>
        public CommunicationResult GetVersionInfo(BackgroundWorker worker)
        {
            return NoResponse();
        }

        /// <summary>Version of the SmartCase device; empty when no device answers.</summary>
        public string GetSmartCaseVersionInfo()
        {
            return "";
        }

        /// <summary>Hardware of the connected ECU; noECU when none answers.</summary>
        public ECUHardwareTyp GetHardwareInfo()
        {
            return ECUHardwareTyp.noECU;
        }

        /// <summary>Project of the connected ECU; noProject when none answers.</summary>
        public ProjectTyp GetProjectInfo()
        {
            return ProjectTyp.noProject;
        }

        /// <summary>Protocol of the connection; NONE when no ECU is connected.</summary>
        public ComProtocolTyp GetProtocolInfo()
        {
            return ComProtocolTyp.NONE;
        }

        /// <summary>Software identification of the ECU; empty when no ECU answers.</summary>
        public string GetSoftwareInfo()
        {
            return "";
        }

        #endregion

        #region requests

        /// <summary>Sends one request (hex text, e.g. "22 D0 00") and reads the reply.</summary>
        public CommunicationResult DataPoll(BackgroundWorker worker, string strRequest)
        {
            return Request("DataPoll", strRequest);
        }

        /// <summary>Sends the requests one after the other; ResultList holds one reply each.</summary>
        public CommunicationResult DataPoll(BackgroundWorker worker, List<string> requests)
        {
            return Request("DataPoll", requests);
        }

        /// <summary>Sends one request (hex text) and reads the reply.</summary>
        public CommunicationResult SendRequest(BackgroundWorker worker, string strRequest)
        {
            return Request("SendRequest", strRequest);
        }

        /// <summary>Sends the requests one after the other; ResultList holds one reply each.</summary>
        public CommunicationResult SendRequest(BackgroundWorker worker, List<string> requests)
        {
            return Request("SendRequest", requests);
        }

        /// <summary>Writes the TIM data (hex text) with the given request head, e.g. "3B 05 ".</summary>
        public CommunicationResult WriteTIMData(BackgroundWorker worker, string strRequest, string strTIMdata)
        {
            return Request("WriteTIMData", strRequest + strTIMdata);
        }

        /// <summary>Writes the hex lines into the ECU memory from the start address on.</summary>
        public CommunicationResult WriteMemoryByAdr(BackgroundWorker worker, int iStartAdr, List<string> hexContent)
        {
            return NoResponse();
        }

        /// <summary>Resets the ECU.</summary>
        public CommunicationResult ResetECU()
        {
            return NoResponse();
        }

        /// <summary>Reads the event memory counters of the ECUs (polled by the connection bar).</summary>
        public CommunicationResult PollEventem(BackgroundWorker worker)
        {
            return NoResponse();
        }

        /// <summary>Reads the EOL configuration.</summary>
        public CommunicationResult GetEOLdata(BackgroundWorker worker)
        {
            return EOLReadError();
        }

        /// <summary>Reads the EOL configuration of the given EOL pages (e.g. "4D").</summary>
        public CommunicationResult GetEOLdata(BackgroundWorker worker, List<string> pages)
        {
            return EOLReadError();
        }

        /// <summary>
        /// Writes the EOL groups into the ECU. The flag is passed on by the caller; the stand-in
        /// does not read it.
        /// </summary>
        public CommunicationResult SetEOLdata(BackgroundWorker worker, Dictionary<string, EOLgroup> eolData, bool bOption)
        {
            return NoResponse();
        }

        /// <summary>Uploads the ECU data of all ECUs.</summary>
        public CommunicationResult Upload(BackgroundWorker worker)
        {
            return NoResponse();
        }

        /// <summary>Uploads the given part of the ECU data.</summary>
        public CommunicationResult Upload(BackgroundWorker worker, UploadVariant variant)
        {
            return NoResponse();
        }

        /// <summary>Deletes the event memories of all ECUs.</summary>
        public CommunicationResult DeleteEventMemories(BackgroundWorker worker)
        {
            return NoResponse();
        }

        /// <summary>Deletes the event memory of the connected ECU.</summary>
        public CommunicationResult DeleteEventMemory(BackgroundWorker worker)
        {
            return NoResponse();
        }

        /// <summary>
        /// Flashes the download object into the ECU. The two flags are passed on by the callers;
        /// the stand-in does not read them.
        /// </summary>
        public CommunicationResult Download(BackgroundWorker worker, DownloadObject downloadData, bool bOption1, bool bOption2)
        {
            return NoResponse();
        }

        #endregion

        #region helpers

        private CommunicationResult Request(string strJob, string strRequest)
        {
            RaiseTrace(strJob, strRequest);
            return NoResponse();
        }

        private CommunicationResult Request(string strJob, List<string> requests)
        {
            if (requests != null)
            {
                foreach (string strRequest in requests)
                {
                    RaiseTrace(strJob, strRequest);
                }
            }
            return NoResponse();
        }

        private static CommunicationResult NoResponse()
        {
            CommunicationResult result = new CommunicationResult();
            result.ResultState = CommunicationResultState.NoResponse;
            return result;
        }

        private static CommunicationResult EOLReadError()
        {
            CommunicationResult result = new CommunicationResult();
            result.ResultState = CommunicationResultState.EOLReadError;
            return result;
        }

        private void RaiseState(CommunicationState state)
        {
            CommunicationStateEventHandler handler;
            lock (objLock)
            {
                handler = evtStateChanged;
            }
            if (handler != null)
            {
                StateEventArgs e = new StateEventArgs();
                e.communicationState = state;
                e.NrOfConnectedECUs = 0;
                e.NrOfAvailableECUs = 0;
                e.ECUinfo = new ECUinformation();
                e.ECUlist = new List<ECUinformation>();
                e.Protocol = ComProtocolTyp.NONE;
                handler(this, e);
            }
        }

        private void RaiseInformation(string strInfo)
        {
            CommunicationInformationEventHandler handler;
            lock (objLock)
            {
                handler = evtInformationReceived;
            }
            if (handler != null)
            {
                InformationEventArgs e = new InformationEventArgs();
                e.Info = strInfo;
                handler(this, e);
            }
        }

        /// <summary>Trace entry "data transfer|Tx": the request was not sent, since no ECU is attached.</summary>
        private void RaiseTrace(string strJob, string strRequest)
        {
            CommunicationTraceEventHandler handler;
            lock (objLock)
            {
                handler = evtTraceChanged;
            }
            if (handler != null)
            {
                CommunicationTrace trace = new CommunicationTrace();
                trace.Trace = strJob + ": not sent, no ECU attached|" + strRequest;
                TraceEventArgs e = new TraceEventArgs();
                e.Trace = trace;
                handler(this, e);
            }
        }

        #endregion
    }
}
