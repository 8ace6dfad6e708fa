// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// A user-defined filter of the data set file dialogs: Name is the shown text, Filter the
    /// pattern (e.g. "*.hex").
    /// </summary>
    public class FileOpenFilter
    {
        public string Name { get; set; } = "";

        public string Filter { get; set; } = "";
    }
}
