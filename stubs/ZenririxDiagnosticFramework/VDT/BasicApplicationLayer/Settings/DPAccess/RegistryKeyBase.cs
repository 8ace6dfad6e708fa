// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Settings.DPAccess
{
    /// <summary>
    /// Registry hive of a value. Local is the current user's own hive (HKEY_CURRENT_USER).
    /// </summary>
    public enum RegistryKeyBase
    {
        Local
    }
}
