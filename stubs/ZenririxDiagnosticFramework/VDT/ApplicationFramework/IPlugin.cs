// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): a plug-in descriptor.
namespace VDT.ApplicationFramework
{
    /// <summary>
    /// Descriptor of a plug-in page (CallaRel.PlugIns.*PlugIn): its name and description, the page
    /// it shows (MainInterface) and the host that loaded it.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        string Description { get; }

        /// <summary>Set by the host that loads the plug-in.</summary>
        IPluginHost Host { get; set; }

        /// <summary>The plug-in's page.</summary>
        VDTPage MainInterface { get; }

        void Initialize();

        void Restart();

        void Dispose();
    }
}
