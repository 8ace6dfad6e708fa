// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Excel.ExcelDefines
{
    /// <summary>
    /// Vertical alignment of a cell's text.
    /// </summary>
    public enum Valignment
    {
        bottom
    }
}
