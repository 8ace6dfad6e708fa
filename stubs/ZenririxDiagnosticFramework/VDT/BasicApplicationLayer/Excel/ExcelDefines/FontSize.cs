// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Excel.ExcelDefines
{
    /// <summary>
    /// Font size of a cell in points (f10 = 10 pt).
    /// </summary>
    public enum FontSize
    {
        f10 = 10,
        f12 = 12
    }
}
