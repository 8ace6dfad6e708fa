// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): state of a digital signal.
namespace VDT.DiagnosticLayer.Measurement
{
    /// <summary>
    /// State of a digital ECU signal or of a diagnosed valve. UnknownState (nothing read) is the
    /// default. Active and On are other names CallaRel uses for TRUE (signal set).
    /// </summary>
    public enum SignalStates
    {
        UnknownState = 0,
        Ok,
        NotOk,
        Exception,
        TRUE,
        FALSE,
        Active = TRUE,
        On = TRUE
    }
}
