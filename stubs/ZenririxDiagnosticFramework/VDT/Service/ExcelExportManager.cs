// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: exports the INI values of .ecu files as a workbook or CSV file).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using VDT.BasicApplicationLayer.Excel;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.IO.Zip;

namespace VDT.Service
{
    /// <summary>
    /// Fleet export of .ecu files. The maker's evaluation of the data categories (event memory,
    /// service data, runtime data, deltas ...) is not part of this stand-in: every file gives
    /// one row per INI value it holds (file, section, key, value), after a header with the fleet
    /// operator, description and author. The category, filter and delta options are accepted
    /// but not evaluated. The result is written into the office export folder of the settings
    /// as XML Spreadsheet 2003 (.xml) or CSV (.csv); the return value is its file name, or ""
    /// when nothing could be written.
    /// </summary>
    public class ExcelExportManager
    {
        /// <summary>ProgressPercentage id of the export page for "Export data: ...".</summary>
        private const int ProgressIdExport = 2;

        /// <summary>ProgressPercentage id of the export page for "Analysing ...: ...".</summary>
        private const int ProgressIdAnalyse = 3;

        public string ExportFleetData(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker,
            bool exportEventMem, bool exportServiceData, bool exportSPconfiguration, bool exportSpecificParameters, bool exportKeyData, bool exportKeyDataE200,
            bool exportRuntimeData, bool exportRuntimeDataE200, bool exportAdaptionData, bool exportAdaptionDataHybrid, bool exportEOL, bool exportDataSet,
            List<int> exportRuntimeIDs, bool exportOnlyNewestECUSerial, bool exportOnlyMileageNotZero)
        {
            return Export(lstFiles, strFleetOperator, strFleetDescription, strFleetAuthor, worker, false);
        }

        public string ExportFleetDataCSV(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker,
            bool exportEventMem, bool exportServiceData, bool exportSPconfiguration, bool exportSpecificParameters, bool exportKeyData, bool exportKeyDataE200,
            bool exportRuntimeData, bool exportRuntimeDataE200, bool exportAdaptionData, bool exportAdaptionDataHybrid, bool exportEOL, bool exportDataSet,
            List<int> exportRuntimeIDs, bool exportOnlyNewestECUSerial, bool exportOnlyMileageNotZero)
        {
            return Export(lstFiles, strFleetOperator, strFleetDescription, strFleetAuthor, worker, true);
        }

        public string ExportFleetDeltaData(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker,
            bool exportEventMem, bool exportServiceData, bool exportSPconfiguration, bool exportSpecificParameters, bool exportKeyData, bool exportKeyDataE200,
            bool exportRuntimeData, bool exportRuntimeDataE200, bool exportAdaptionData, bool exportAdaptionDataHybrid, bool exportEOL, bool exportDataSet,
            List<int> exportRuntimeIDs, bool exportOnlyNewestECUSerial, bool exportOnlyMileageNotZero,
            bool exportDeltaAllFiles, int exportDeltaNrOfDeltas, bool exportDeltaMinMileage, int exportDeltaMinMileageValue, bool exportDeltaMinHours,
            int exportDeltaMinHoursValue, bool exportDeltaIncludeNewestECUFile, string exportDeltaTempDeltaPath)
        {
            return Export(lstFiles, strFleetOperator, strFleetDescription, strFleetAuthor, worker, false);
        }

        public string ExportFleetDeltaDataCSV(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker,
            bool exportEventMem, bool exportServiceData, bool exportSPconfiguration, bool exportSpecificParameters, bool exportKeyData, bool exportKeyDataE200,
            bool exportRuntimeData, bool exportRuntimeDataE200, bool exportAdaptionData, bool exportAdaptionDataHybrid, bool exportEOL, bool exportDataSet,
            List<int> exportRuntimeIDs, bool exportOnlyNewestECUSerial, bool exportOnlyMileageNotZero,
            bool exportDeltaAllFiles, int exportDeltaNrOfDeltas, bool exportDeltaMinMileage, int exportDeltaMinMileageValue, bool exportDeltaMinHours,
            int exportDeltaMinHoursValue, bool exportDeltaIncludeNewestECUFile, string exportDeltaTempDeltaPath)
        {
            return Export(lstFiles, strFleetOperator, strFleetDescription, strFleetAuthor, worker, true);
        }

        private string Export(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker, bool bCSV)
        {
            try
            {
                List<string[]> rows = new List<string[]>();
                rows.Add(new string[] { "Fleet operator", strFleetOperator ?? "", "", "" });
                rows.Add(new string[] { "Fleet description", strFleetDescription ?? "", "", "" });
                rows.Add(new string[] { "Author", strFleetAuthor ?? "", "", "" });
                rows.Add(new string[] { "Created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), "", "" });
                rows.Add(new string[] { "File", "Section", "Key", "Value" });

                foreach (string strFile in lstFiles ?? new List<string>())
                {
                    if (worker != null && worker.CancellationPending)
                    {
                        return "";
                    }
                    Report(worker, ProgressIdAnalyse, strFile);
                    AddFileRows(strFile, rows);
                }

                string strFolder = BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathOfficeExports;
                Directory.CreateDirectory(strFolder);
                string strTarget = Path.Combine(strFolder, "FleetExport_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + (bCSV ? ".csv" : ".xml"));
                Report(worker, ProgressIdExport, strTarget);

                bool bWritten = bCSV ? WriteCsv(strTarget, rows) : WriteWorkbook(strTarget, rows);
                return bWritten ? strTarget : "";
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return "";
            }
        }

        /// <summary>
        /// Rows of one .ecu file: its INI values, read from the plain text or from the first
        /// file of a zip archive. A file without INI values gives one row with its name only.
        /// </summary>
        private static void AddFileRows(string strFile, List<string[]> rows)
        {
            int iBefore = rows.Count;
            try
            {
                string strContent = null;
                if (Helper.IsZipFormat(strFile))
                {
                    List<VirtualTextFile> lstFiles = VirtualCompress.ZipToVirtual("", strFile);
                    if (lstFiles != null && lstFiles.Count > 0)
                    {
                        strContent = lstFiles[0].Content;
                    }
                }
                else if (File.Exists(strFile))
                {
                    strContent = File.ReadAllText(strFile, Encoding.Default);
                }

                if (strContent != null && !strContent.TrimStart().StartsWith("<"))
                {
                    CIniFileAccess ini = new CIniFileAccess(strContent, false);
                    foreach (string strSection in SectionNames(strContent))
                    {
                        foreach (IniItem item in ini.GetAllValues(strSection))
                        {
                            rows.Add(new string[] { strFile, strSection, item.Key, item.Value });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
            if (rows.Count == iBefore)
            {
                rows.Add(new string[] { strFile, "", "", "" });
            }
        }

        private static List<string> SectionNames(string strContent)
        {
            List<string> lstNames = new List<string>();
            foreach (string strRawLine in strContent.Split('\n'))
            {
                string strLine = strRawLine.Trim();
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    string strName = strLine.Substring(1, strLine.Length - 2).Trim();
                    if (!lstNames.Contains(strName))
                    {
                        lstNames.Add(strName);
                    }
                }
            }
            return lstNames;
        }

        private static bool WriteWorkbook(string strTarget, List<string[]> rows)
        {
            ExcelWorkSheet sheet = new ExcelWorkSheet();
            sheet.Name = "Fleet data";
            sheet.CellMatrix = new ExcelCell[rows.Count, 4];
            for (int row = 0; row < rows.Count; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    sheet.CellMatrix[row, col] = new ExcelCell();
                    sheet.CellMatrix[row, col].Value(rows[row][col]);
                }
            }
            ExcelWorkbook book = new ExcelWorkbook();
            book.WorkSheets.Add(sheet);
            book.Filename = strTarget;
            return book.Create();
        }

        private static bool WriteCsv(string strTarget, List<string[]> rows)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string[] row in rows)
            {
                for (int col = 0; col < row.Length; col++)
                {
                    if (col > 0)
                    {
                        sb.Append(';');
                    }
                    string strValue = row[col] ?? "";
                    if (strValue.IndexOfAny(new char[] { ';', '"', '\r', '\n' }) >= 0)
                    {
                        strValue = "\"" + strValue.Replace("\"", "\"\"") + "\"";
                    }
                    sb.Append(strValue);
                }
                sb.Append("\r\n");
            }
            File.WriteAllText(strTarget, sb.ToString(), new UTF8Encoding(true));
            return true;
        }

        private static void Report(BackgroundWorker worker, int iId, string strText)
        {
            if (worker != null && worker.WorkerReportsProgress)
            {
                worker.ReportProgress(iId, strText);
            }
        }
    }
}
