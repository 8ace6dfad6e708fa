// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
using System.Drawing;

namespace VDT.BasicApplicationLayer.Excel.ExcelDefines
{
    /// <summary>
    /// Colours of exported workbooks.
    /// </summary>
    public static class ZenririxColorStyles
    {
        /// <summary>Black, for headers and border lines.</summary>
        public static readonly Color BlackText = Color.Black;

        /// <summary>Text colour of the data rows.</summary>
        public static readonly Color ExcelFont = Color.FromArgb(0x33, 0x33, 0x33);
    }
}
