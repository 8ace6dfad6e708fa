// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.IO.Logging
{
    /// <summary>
    /// Kind of a log entry. In the session log file it is written as the Type attribute
    /// ("Info", "Warning", "Trace", "Error"), which the log viewer page maps back.
    /// </summary>
    public enum LoggingMessageTyp
    {
        Info,
        Warning,
        Debugging,
        Error
    }
}
