// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Excel
{
    /// <summary>
    /// One cell of a work sheet: its text and style.
    /// </summary>
    public class ExcelCell
    {
        private string strValue = "";

        /// <summary>
        /// Sets the cell's text.
        /// </summary>
        public void Value(string value)
        {
            strValue = value ?? "";
        }

        public ExcelCellStyle Style { get; set; }

        /// <summary>
        /// The cell's text.
        /// </summary>
        internal string Text
        {
            get { return strValue; }
        }
    }
}
