// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Communication state shown by the upload and download visuals.
    /// </summary>
    public enum CommunicationVisualStates
    {
        WARNING,
        SUCCESSFUL,
        DISABLE,
        WAITING,
        Start,
        Ready,
        Error,
        Running,
        Warning,
        OK,
        Active,
        Working,
        Idle,
        Downloading,
        Normal,
        Connecting,
        CommunicationStart,
        CommunicationEnd,
        CommunicationError,
        CommunicationRunning,
        CommunicationDownload,
        Init,
        Data,
        Failure
    }
}
