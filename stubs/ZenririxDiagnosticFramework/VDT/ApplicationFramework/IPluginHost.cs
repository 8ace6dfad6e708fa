// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the host that loads plug-ins.
namespace VDT.ApplicationFramework
{
    /// <summary>
    /// The program that loads plug-ins; it hands itself to each plug-in through IPlugin.Host.
    /// </summary>
    public interface IPluginHost
    {
    }
}
