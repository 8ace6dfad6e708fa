// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.IO.Zip
{
    /// <summary>
    /// A text file unpacked into memory: its name inside the archive and its text.
    /// </summary>
    public class VirtualTextFile
    {
        public string Name { get; set; } = "";

        public string Content { get; set; } = "";
    }
}
