// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): state of the communication layer.
namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// State reported by the communication layer. With no ECU attached the stand-in only reports
    /// noConnection (after a start) and stopped (after a stop). The names after TERMINATED are the
    /// names single pages give the same states; each is an alias of the state it stands for.
    /// </summary>
    public enum CommunicationState
    {
        noConnection,
        idle,
        connecting,
        uploadInProgress,
        downloadInProgress,
        requestInProgress,
        readProgrammingInfo,
        flashing,
        configurationError,
        hardwareConflict,
        transmissionError,
        stopped,
        unknownError,

        // The trace page's "no state yet"; the layer never reports it
        TERMINATED,

        // No ECU connected
        Offline = noConnection,
        NoCommunication = noConnection,
        NotConnected = noConnection,
        ChangeToNOTCONNECTED = noConnection,
        NotInitialized = noConnection,
        Nothing = noConnection,
        NoECU = noConnection,
        NotOpened = noConnection,
        Opened = noConnection,
        NotAvailable = noConnection,
        None = noConnection,
        notStarted = noConnection,
        CommunicationNotStarted = noConnection,
        DisConnected = noConnection,
        Disconnected = noConnection,
        NotStarted = noConnection,
        ctNO_COMMUNICATION_EXISTING = noConnection,
        ctNOT_CONNECTED = noConnection,
        StateNotStarted = noConnection,
        STATE_NotStarted = noConnection,
        NOT_SET = noConnection,
        PortWatcher = noConnection,

        // ECU connected
        Connected = idle,
        Established = idle,
        ECUavailable = idle,
        ConnectedECU = idle,
        BusConnected = idle,
        ready = idle,
        OnLine = idle,
        Online = idle,
        Password = idle,
        Started = idle,
        COMMUNICATION_RUNNING = idle,
        ctCOM_OK = idle,
        StateStarted = idle,
        STATE_Started = idle,
        RUNNING = idle,
        IdentifikationDone = idle,
        NewEcuInfoAvaiable = idle,

        // Connecting
        Connecting = connecting,
        Starting = connecting,

        // Stopped
        Stopped = stopped,
        COMMUNICATION_STOPPED = stopped,
        COMMUNICATION_STOPPING = stopped,
        StateStopped = stopped,
        STATE_Stopped = stopped,
        STOPPED = stopped,

        // Error
        Error = unknownError,
        StateFatalErrorOccurred = unknownError,
        STATE_Error = unknownError,
        Failed = unknownError
    }
}
