// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Security
{
    /// <summary>
    /// Special services a licence can grant (none is granted by this stand-in).
    /// </summary>
    public enum ALADINSpecialServices
    {
        VDTEnableNetwork
    }
}
