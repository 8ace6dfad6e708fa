// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Excel.ExcelDefines
{
    /// <summary>
    /// Font style of a cell.
    /// </summary>
    public enum FontStyle
    {
        bold,
        regular
    }
}
