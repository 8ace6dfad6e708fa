// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses; no member is named by the program).
namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// UDS baud rates offered in the settings page.
    /// </summary>
    public enum UDSBaudrate
    {
    }
}
