// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
using System.Drawing;
using VDT.BasicApplicationLayer.Excel.ExcelDefines;

namespace VDT.BasicApplicationLayer.Excel
{
    /// <summary>
    /// Look of a cell: text colour, font, vertical alignment and top/bottom border.
    /// </summary>
    public class ExcelCellStyle
    {
        public Color ForeColor { get; set; } = Color.Black;

        public Valignment valignment { get; set; } = Valignment.bottom;

        public ExcelDefines.FontSize fontsize { get; set; } = ExcelDefines.FontSize.f10;

        public ExcelDefines.FontStyle fontStyle { get; set; } = ExcelDefines.FontStyle.regular;

        public Color BorderColor { get; set; } = Color.Black;

        public DrawBorders Bottom { get; set; } = DrawBorders.NONE;

        public DrawBorders Top { get; set; } = DrawBorders.NONE;
    }
}
