// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): state of a switchable ECU function.
namespace VDT.DiagnosticLayer.SPconfiguration
{
    /// <summary>
    /// State of a switchable function of a DIWA ECU.
    /// </summary>
    public enum DIWAECUSwitchStates
    {
        Unknown,
        Disabled,
        Enabled,
        Error
    }
}
