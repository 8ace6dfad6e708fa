// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): state of an EOL parameter value.
namespace VDT.DiagnosticLayer.EOL
{
    /// <summary>
    /// Whether the value of an EOL parameter could be read. NotAvailable (the default) means it
    /// could not.
    /// </summary>
    public enum EOLparameterState
    {
        NotAvailable = 0,
        OK
    }
}
