// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Excel.ExcelDefines
{
    /// <summary>
    /// Border line of one side of a cell. Both values draw no line in this stand-in's writer.
    /// </summary>
    public enum DrawBorders
    {
        NONE,
        NO
    }
}
