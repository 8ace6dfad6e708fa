// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: writes an Excel XML Spreadsheet 2003 file).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Xml;
using VDT.BasicApplicationLayer.Excel.ExcelDefines;
using VDT.BasicApplicationLayer.IO.Logging;

namespace VDT.BasicApplicationLayer.Excel
{
    /// <summary>
    /// A workbook written as "XML Spreadsheet 2003" (SpreadsheetML, .xml), which Excel and
    /// LibreOffice open. All cells are written as text with their styles.
    /// </summary>
    public class ExcelWorkbook
    {
        private const string strSpreadsheetNs = "urn:schemas-microsoft-com:office:spreadsheet";

        public List<ExcelWorkSheet> WorkSheets { get; } = new List<ExcelWorkSheet>();

        /// <summary>
        /// File that Create writes.
        /// </summary>
        public string Filename { get; set; } = "";

        /// <summary>
        /// Writes the workbook to Filename. Returns false (and logs) when it cannot be written.
        /// </summary>
        public bool Create()
        {
            try
            {
                // Each distinct style object becomes one named style ("s1", "s2", ...).
                Dictionary<ExcelCellStyle, string> styles = new Dictionary<ExcelCellStyle, string>();
                foreach (ExcelWorkSheet sheet in WorkSheets)
                {
                    if (sheet == null || sheet.CellMatrix == null)
                    {
                        continue;
                    }
                    foreach (ExcelCell cell in sheet.CellMatrix)
                    {
                        if (cell != null && cell.Style != null && !styles.ContainsKey(cell.Style))
                        {
                            styles.Add(cell.Style, "s" + (styles.Count + 1).ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }

                XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
                using (XmlWriter writer = XmlWriter.Create(Filename, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                    writer.WriteStartElement("Workbook", strSpreadsheetNs);
                    writer.WriteAttributeString("xmlns", "ss", null, strSpreadsheetNs);

                    writer.WriteStartElement("Styles", strSpreadsheetNs);
                    foreach (KeyValuePair<ExcelCellStyle, string> style in styles)
                    {
                        WriteStyle(writer, style.Key, style.Value);
                    }
                    writer.WriteEndElement();

                    int iSheet = 1;
                    HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (ExcelWorkSheet sheet in WorkSheets)
                    {
                        if (sheet == null)
                        {
                            continue;
                        }
                        WriteSheet(writer, sheet, SheetName(sheet.Name, iSheet++, names), styles);
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                return true;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return false;
            }
        }

        private static void WriteStyle(XmlWriter writer, ExcelCellStyle style, string strId)
        {
            writer.WriteStartElement("Style", strSpreadsheetNs);
            writer.WriteAttributeString("ss", "ID", strSpreadsheetNs, strId);

            writer.WriteStartElement("Alignment", strSpreadsheetNs);
            writer.WriteAttributeString("ss", "Vertical", strSpreadsheetNs, "Bottom");
            writer.WriteEndElement();

            writer.WriteStartElement("Font", strSpreadsheetNs);
            writer.WriteAttributeString("ss", "Color", strSpreadsheetNs, HtmlColor(style.ForeColor));
            writer.WriteAttributeString("ss", "Size", strSpreadsheetNs, ((int)style.fontsize).ToString(CultureInfo.InvariantCulture));
            if (style.fontStyle == ExcelDefines.FontStyle.bold)
            {
                writer.WriteAttributeString("ss", "Bold", strSpreadsheetNs, "1");
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        private static void WriteSheet(XmlWriter writer, ExcelWorkSheet sheet, string strName, Dictionary<ExcelCellStyle, string> styles)
        {
            writer.WriteStartElement("Worksheet", strSpreadsheetNs);
            writer.WriteAttributeString("ss", "Name", strSpreadsheetNs, strName);
            writer.WriteStartElement("Table", strSpreadsheetNs);

            ExcelCell[,] cells = sheet.CellMatrix;
            if (cells != null)
            {
                for (int row = 0; row < cells.GetLength(0); row++)
                {
                    writer.WriteStartElement("Row", strSpreadsheetNs);
                    bool bSkipped = false;
                    for (int col = 0; col < cells.GetLength(1); col++)
                    {
                        ExcelCell cell = cells[row, col];
                        if (cell == null)
                        {
                            bSkipped = true;
                            continue;
                        }
                        writer.WriteStartElement("Cell", strSpreadsheetNs);
                        if (bSkipped)
                        {
                            // After an empty cell the position must be given (1-based).
                            writer.WriteAttributeString("ss", "Index", strSpreadsheetNs, (col + 1).ToString(CultureInfo.InvariantCulture));
                            bSkipped = false;
                        }
                        if (cell.Style != null)
                        {
                            writer.WriteAttributeString("ss", "StyleID", strSpreadsheetNs, styles[cell.Style]);
                        }
                        writer.WriteStartElement("Data", strSpreadsheetNs);
                        writer.WriteAttributeString("ss", "Type", strSpreadsheetNs, "String");
                        writer.WriteString(XmlSafe(cell.Text));
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Sheet names: at most 31 characters, none of : \ / ? * [ ], unique in the workbook.
        /// </summary>
        private static string SheetName(string strName, int iNumber, HashSet<string> names)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in strName ?? "")
            {
                sb.Append(":\\/?*[]".IndexOf(c) >= 0 ? '_' : c);
            }
            string strResult = sb.ToString().Trim();
            if (strResult.Length == 0)
            {
                strResult = "Sheet" + iNumber.ToString(CultureInfo.InvariantCulture);
            }
            if (strResult.Length > 31)
            {
                strResult = strResult.Substring(0, 31);
            }
            string strUnique = strResult;
            int iSuffix = 2;
            while (!names.Add(strUnique))
            {
                string strSuffix = " (" + iSuffix++.ToString(CultureInfo.InvariantCulture) + ")";
                strUnique = strResult.Substring(0, Math.Min(strResult.Length, 31 - strSuffix.Length)) + strSuffix;
            }
            return strUnique;
        }

        private static string HtmlColor(Color color)
        {
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        private static string XmlSafe(string strText)
        {
            StringBuilder sb = new StringBuilder(strText.Length);
            foreach (char c in strText)
            {
                sb.Append(c < 0x20 && c != '\t' && c != '\n' && c != '\r' ? ' ' : c);
            }
            return sb.ToString();
        }
    }
}
