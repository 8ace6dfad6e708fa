// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Excel
{
    /// <summary>
    /// A work sheet: its name and its cells by [row, column] (null cells stay empty).
    /// </summary>
    public class ExcelWorkSheet
    {
        public string Name { get; set; } = "Sheet1";

        public ExcelCell[,] CellMatrix { get; set; }
    }
}
