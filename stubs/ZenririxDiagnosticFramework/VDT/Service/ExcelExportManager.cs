// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: exports the INI values of .ecu files as a workbook or CSV file).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.Excel;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.AdaptionData;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.ECUFile;
using VDT.DiagnosticLayer.ECUFile.SubClasses;

namespace VDT.Service
{
    /// <summary>
    /// Fleet and delta export of .ecu files, read with ECUfileManager. Every valid ECU of every
    /// upload gives one row per value of the chosen categories (file, upload, ECU, project, serial
    /// number, mileage, operating hours, section, key, value), after a header with the fleet
    /// operator, description and author. The categories are the sections of the stand-in's
    /// content (see ECUfileManager): event memory [EventMem], service data [ServiceData], key data
    /// [IdentMem] (key data E200 for KWP_DIWA3_E200 ECUs, key data for the others), adaption data
    /// [AdaptionData] and EOL data [SIDData], the saved replies EOLManager reads it from. SP
    /// configuration, specific parameters, runtime data (and its IDs), runtime data E200, adaption
    /// data hybrid and data set have no section there and add nothing.
    /// The fleet export skips ECUs with mileage 0 and keeps only the newest upload per serial
    /// number when asked; the page shows these two filters for the fleet export only. The delta
    /// export (see AddDeltaRows) computes its deltas in memory, so the temporary delta folder is
    /// not used. The result is written into the office export folder of the settings as XML
    /// Spreadsheet 2003 (.xml) or CSV (.csv); the return value is its file name, or "" when there
    /// was no value to export or nothing could be written.
    /// </summary>
    public class ExcelExportManager
    {
        /// <summary>ProgressPercentage id of the export page for "Export data: ...".</summary>
        private const int ProgressIdExport = 2;

        /// <summary>ProgressPercentage id of the export page for "Analysing ...: ...".</summary>
        private const int ProgressIdAnalyse = 3;

        /// <summary>ProgressPercentage id of the export page for "Analyse ECU-Files for Delta calculation: ...".</summary>
        private const int ProgressIdAnalyseDelta = 5;

        /// <summary>ProgressPercentage id of the export page for "Create Delta files for: ...".</summary>
        private const int ProgressIdCreateDeltas = 7;

        private static readonly Regex rxNumberWithUnit = new Regex(@"^\s*(-?\d+(?:\.\d+)?)(?:\s+(\D+?))?\s*$");

        /// <summary>
        /// The choices of one export.
        /// </summary>
        private class Options
        {
            public bool bEventMem, bServiceData, bKeyData, bKeyDataE200, bAdaptionData, bEOL;
            public bool bOnlyNewestSerial, bOnlyMileageNotZero;
            public bool bDelta, bDeltaAllFiles, bDeltaMinMileage, bDeltaMinHours, bDeltaIncludeNewest;
            public int iDeltaNrOfDeltas, iDeltaMinMileage, iDeltaMinHours;

            public Options(bool bEventMem, bool bServiceData, bool bKeyData, bool bKeyDataE200, bool bAdaptionData, bool bEOL)
            {
                this.bEventMem = bEventMem;
                this.bServiceData = bServiceData;
                this.bKeyData = bKeyData;
                this.bKeyDataE200 = bKeyDataE200;
                this.bAdaptionData = bAdaptionData;
                this.bEOL = bEOL;
            }
        }

        /// <summary>
        /// One valid ECU read from a file, with its file and upload date.
        /// </summary>
        private class Entry
        {
            public string File;
            public DateTime UploadDate;
            public ECUFileData.ECUFileDataUpload.ECU ECU;
        }

        public string ExportFleetData(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker,
            bool exportEventMem, bool exportServiceData, bool exportSPconfiguration, bool exportSpecificParameters, bool exportKeyData, bool exportKeyDataE200,
            bool exportRuntimeData, bool exportRuntimeDataE200, bool exportAdaptionData, bool exportAdaptionDataHybrid, bool exportEOL, bool exportDataSet,
            List<int> exportRuntimeIDs, bool exportOnlyNewestECUSerial, bool exportOnlyMileageNotZero)
        {
            return Export(lstFiles, strFleetOperator, strFleetDescription, strFleetAuthor, worker, false, new Options(exportEventMem, exportServiceData, exportKeyData, exportKeyDataE200,
                exportAdaptionData, exportEOL) { bOnlyNewestSerial = exportOnlyNewestECUSerial, bOnlyMileageNotZero = exportOnlyMileageNotZero });
        }

        public string ExportFleetDataCSV(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker,
            bool exportEventMem, bool exportServiceData, bool exportSPconfiguration, bool exportSpecificParameters, bool exportKeyData, bool exportKeyDataE200,
            bool exportRuntimeData, bool exportRuntimeDataE200, bool exportAdaptionData, bool exportAdaptionDataHybrid, bool exportEOL, bool exportDataSet,
            List<int> exportRuntimeIDs, bool exportOnlyNewestECUSerial, bool exportOnlyMileageNotZero)
        {
            return Export(lstFiles, strFleetOperator, strFleetDescription, strFleetAuthor, worker, true, new Options(exportEventMem, exportServiceData, exportKeyData, exportKeyDataE200,
                exportAdaptionData, exportEOL) { bOnlyNewestSerial = exportOnlyNewestECUSerial, bOnlyMileageNotZero = exportOnlyMileageNotZero });
        }

        public string ExportFleetDeltaData(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker,
            bool exportEventMem, bool exportServiceData, bool exportSPconfiguration, bool exportSpecificParameters, bool exportKeyData, bool exportKeyDataE200,
            bool exportRuntimeData, bool exportRuntimeDataE200, bool exportAdaptionData, bool exportAdaptionDataHybrid, bool exportEOL, bool exportDataSet,
            List<int> exportRuntimeIDs, bool exportOnlyNewestECUSerial, bool exportOnlyMileageNotZero,
            bool exportDeltaAllFiles, int exportDeltaNrOfDeltas, bool exportDeltaMinMileage, int exportDeltaMinMileageValue, bool exportDeltaMinHours,
            int exportDeltaMinHoursValue, bool exportDeltaIncludeNewestECUFile, string exportDeltaTempDeltaPath)
        {
            return Export(lstFiles, strFleetOperator, strFleetDescription, strFleetAuthor, worker, false, new Options(exportEventMem, exportServiceData, exportKeyData, exportKeyDataE200,
                exportAdaptionData, exportEOL) { bDelta = true, bDeltaAllFiles = exportDeltaAllFiles, iDeltaNrOfDeltas = exportDeltaNrOfDeltas, bDeltaMinMileage = exportDeltaMinMileage,
                iDeltaMinMileage = exportDeltaMinMileageValue, bDeltaMinHours = exportDeltaMinHours, iDeltaMinHours = exportDeltaMinHoursValue, bDeltaIncludeNewest = exportDeltaIncludeNewestECUFile });
        }

        public string ExportFleetDeltaDataCSV(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker,
            bool exportEventMem, bool exportServiceData, bool exportSPconfiguration, bool exportSpecificParameters, bool exportKeyData, bool exportKeyDataE200,
            bool exportRuntimeData, bool exportRuntimeDataE200, bool exportAdaptionData, bool exportAdaptionDataHybrid, bool exportEOL, bool exportDataSet,
            List<int> exportRuntimeIDs, bool exportOnlyNewestECUSerial, bool exportOnlyMileageNotZero,
            bool exportDeltaAllFiles, int exportDeltaNrOfDeltas, bool exportDeltaMinMileage, int exportDeltaMinMileageValue, bool exportDeltaMinHours,
            int exportDeltaMinHoursValue, bool exportDeltaIncludeNewestECUFile, string exportDeltaTempDeltaPath)
        {
            return Export(lstFiles, strFleetOperator, strFleetDescription, strFleetAuthor, worker, true, new Options(exportEventMem, exportServiceData, exportKeyData, exportKeyDataE200,
                exportAdaptionData, exportEOL) { bDelta = true, bDeltaAllFiles = exportDeltaAllFiles, iDeltaNrOfDeltas = exportDeltaNrOfDeltas, bDeltaMinMileage = exportDeltaMinMileage,
                iDeltaMinMileage = exportDeltaMinMileageValue, bDeltaMinHours = exportDeltaMinHours, iDeltaMinHours = exportDeltaMinHoursValue, bDeltaIncludeNewest = exportDeltaIncludeNewestECUFile });
        }

        private string Export(List<string> lstFiles, string strFleetOperator, string strFleetDescription, string strFleetAuthor, BackgroundWorker worker, bool bCSV, Options objOptions)
        {
            try
            {
                List<Entry> lstEntries = new List<Entry>();
                foreach (string strFile in lstFiles ?? new List<string>())
                {
                    if (worker != null && worker.CancellationPending)
                    {
                        return "";
                    }
                    Report(worker, objOptions.bDelta ? ProgressIdAnalyseDelta : ProgressIdAnalyse, strFile);
                    ECUFileData objData = new ECUfileManager(strFile).GetECUData();
                    if (objData.DataIsValid)
                    {
                        foreach (ECUFileData.ECUFileDataUpload objUpload in objData.ECUFileDataUploads)
                        {
                            foreach (ECUFileData.ECUFileDataUpload.ECU objECU in objUpload.ECUList)
                            {
                                if (objECU.DataIsValid)
                                {
                                    lstEntries.Add(new Entry { File = strFile, UploadDate = objUpload.UploadDate, ECU = objECU });
                                }
                            }
                        }
                    }
                }

                List<string[]> rows = new List<string[]>();
                rows.Add(new string[] { "Fleet operator", strFleetOperator ?? "" });
                rows.Add(new string[] { "Fleet description", strFleetDescription ?? "" });
                rows.Add(new string[] { "Author", strFleetAuthor ?? "" });
                rows.Add(new string[] { "Created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
                rows.Add(new string[] { "File", "Upload", "ECU", "Project", "Serial number", "Mileage", "Operating hours", "Section", "Key", "Value",
                                        "Previous file", "Previous value", "Difference" }.Take(objOptions.bDelta ? 13 : 10).ToArray());
                int iHeaderRows = rows.Count;

                if (objOptions.bDelta)
                {
                    AddDeltaRows(lstEntries, objOptions, worker, rows);
                }
                else
                {
                    IEnumerable<Entry> entries = lstEntries.Where(e => !objOptions.bOnlyMileageNotZero || e.ECU.MileageValue != 0);
                    if (objOptions.bOnlyNewestSerial)
                    {
                        // ECUs without a serial number cannot be grouped and all stay.
                        entries = entries.GroupBy(e => e.ECU.SerialNumber)
                                         .SelectMany(g => g.Key == Constants.strNotAvailable ? g : g.OrderBy(e => e.UploadDate).Skip(g.Count() - 1));
                    }
                    foreach (Entry objEntry in entries)
                    {
                        foreach (string[] value in Values(objEntry, objOptions))
                        {
                            rows.Add(Row(objEntry, value));
                        }
                    }
                }

                if (rows.Count == iHeaderRows)
                {
                    return "";
                }

                string strFolder = BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathOfficeExports;
                Directory.CreateDirectory(strFolder);
                string strTarget = Path.Combine(strFolder, (objOptions.bDelta ? "FleetDeltaExport_" : "FleetExport_") + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + (bCSV ? ".csv" : ".xml"));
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
        /// Delta rows: the ECUs of each serial number (ECUs without one are left out) in upload
        /// order; a file follows the last one used once the checked minimum mileage and operating
        /// hours have passed since it. Each such pair gives the values that differ (with the older
        /// value and, for numbers of one unit, new minus old), all pairs or the newest
        /// exportDeltaNrOfDeltas of them. "Include newest ECU-File" adds the newest ECU's own values.
        /// </summary>
        private static void AddDeltaRows(List<Entry> lstEntries, Options objOptions, BackgroundWorker worker, List<string[]> rows)
        {
            foreach (IGrouping<string, Entry> g in lstEntries.Where(e => e.ECU.SerialNumber != Constants.strNotAvailable).GroupBy(e => e.ECU.SerialNumber))
            {
                Report(worker, ProgressIdCreateDeltas, g.Key);
                List<Entry> lstSorted = g.OrderBy(e => e.UploadDate).ToList();
                List<Entry[]> lstPairs = new List<Entry[]>();
                Entry objLast = lstSorted[0];
                foreach (Entry objEntry in lstSorted.Skip(1))
                {
                    if (Reached(objLast.ECU.MileageValue, objEntry.ECU.MileageValue, objOptions.bDeltaMinMileage, objOptions.iDeltaMinMileage)
                        && Reached(ECUfileManager.Number(objLast.ECU.OperatingHours), ECUfileManager.Number(objEntry.ECU.OperatingHours), objOptions.bDeltaMinHours, objOptions.iDeltaMinHours))
                    {
                        lstPairs.Add(new Entry[] { objLast, objEntry });
                        objLast = objEntry;
                    }
                }
                foreach (Entry[] pair in lstPairs.Skip(objOptions.bDeltaAllFiles ? 0 : Math.Max(0, lstPairs.Count - objOptions.iDeltaNrOfDeltas)))
                {
                    List<string[]> lstOld = Values(pair[0], objOptions);
                    List<string[]> lstNew = Values(pair[1], objOptions);
                    foreach (string[] value in lstNew)
                    {
                        string strOld = Find(lstOld, value);
                        if (strOld != value[2])
                        {
                            rows.Add(Row(pair[1], value, pair[0].File, strOld ?? "", Difference(strOld, value[2])));
                        }
                    }
                    foreach (string[] value in lstOld.Where(v => Find(lstNew, v) == null))
                    {
                        rows.Add(Row(pair[1], new string[] { value[0], value[1], "" }, pair[0].File, value[2], ""));
                    }
                }
                if (objOptions.bDeltaIncludeNewest)
                {
                    foreach (string[] value in Values(lstSorted[lstSorted.Count - 1], objOptions))
                    {
                        rows.Add(Row(lstSorted[lstSorted.Count - 1], value));
                    }
                }
            }
        }

        /// <summary>
        /// Section, key and value of each value of the chosen sections in the ECU's content.
        /// </summary>
        private static List<string[]> Values(Entry objEntry, Options objOptions)
        {
            List<string> lstSections = new List<string>();
            if (objOptions.bEventMem)
            {
                lstSections.Add("EventMem");
            }
            if (objOptions.bServiceData)
            {
                lstSections.Add("ServiceData");
            }
            if (objEntry.ECU.ProjectTyp == ProjectTyp.KWP_DIWA3_E200 ? objOptions.bKeyDataE200 : objOptions.bKeyData)
            {
                lstSections.Add("IdentMem");
            }
            if (objOptions.bAdaptionData)
            {
                lstSections.Add(DIWAAdaptionData.strSection);
            }
            if (objOptions.bEOL)
            {
                lstSections.Add(LID_SID_Data.strSection);
            }

            CIniFileAccess ini = new CIniFileAccess(objEntry.ECU.Content, false);
            List<string[]> lstValues = new List<string[]>();
            foreach (string strSection in lstSections)
            {
                foreach (IniItem item in ini.GetAllValues(strSection))
                {
                    lstValues.Add(new string[] { strSection, item.Key, item.Value });
                }
            }
            return lstValues;
        }

        private static string[] Row(Entry objEntry, string[] value, params string[] delta)
        {
            ECUFileData.ECUFileDataUpload.ECU objECU = objEntry.ECU;
            return new string[] { objEntry.File, objEntry.UploadDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Transformer.GetHardwareString(objECU.HardwareTyp),
                                  objECU.ProjectTyp.ToString(), objECU.SerialNumber, objECU.Mileage, objECU.OperatingHours }.Concat(value).Concat(delta).ToArray();
        }

        /// <summary>
        /// The value of the same section and key in a list of Values, or null.
        /// </summary>
        private static string Find(List<string[]> lstValues, string[] value)
        {
            return lstValues.FirstOrDefault(v => v[0] == value[0] && v[1] == value[1])?[2];
        }

        /// <summary>
        /// Whether a checked minimum has passed from iOld to iNew; a missing number never passes one.
        /// </summary>
        private static bool Reached(int iOld, int iNew, bool bCheck, int iMinimum)
        {
            return !bCheck || (iOld != Constants.i32NotAvailable && iNew != Constants.i32NotAvailable && iNew - iOld >= iMinimum);
        }

        /// <summary>
        /// New minus old where both are numbers with the same unit (e.g. "120000 km"), else "".
        /// </summary>
        private static string Difference(string strOld, string strNew)
        {
            Match mOld = rxNumberWithUnit.Match(strOld ?? "");
            Match mNew = rxNumberWithUnit.Match(strNew);
            if (!mOld.Success || !mNew.Success || mOld.Groups[2].Value != mNew.Groups[2].Value)
            {
                return "";
            }
            double dDifference = double.Parse(mNew.Groups[1].Value, CultureInfo.InvariantCulture) - double.Parse(mOld.Groups[1].Value, CultureInfo.InvariantCulture);
            return (dDifference.ToString(CultureInfo.InvariantCulture) + " " + mNew.Groups[2].Value).Trim();
        }

        private static bool WriteWorkbook(string strTarget, List<string[]> rows)
        {
            ExcelWorkSheet sheet = new ExcelWorkSheet();
            sheet.Name = "Fleet data";
            sheet.CellMatrix = new ExcelCell[rows.Count, rows.Max(r => r.Length)];
            for (int row = 0; row < rows.Count; row++)
            {
                for (int col = 0; col < rows[row].Length; col++)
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
