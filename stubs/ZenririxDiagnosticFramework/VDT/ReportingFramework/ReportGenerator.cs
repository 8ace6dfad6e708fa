// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: writes HTML report pages; a report is built from what the .ecu file holds, never a fixed text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.ECUFile;

namespace VDT.ReportingFramework
{
    /// <summary>
    /// Builds the reports the Reporting page shows: each report writes its HTML pages into a new
    /// folder below the user's temp folder and returns the ReportResult that lists them.
    /// Every build returns null when the files hold no valid ECU.
    /// </summary>
    public static class ReportGenerator
    {
        private const string strTableStart = "<table border=\"1\" cellpadding=\"4\" cellspacing=\"0\">";
        private const string strTableEnd = "</table><br/>";

        /// <summary>
        /// Makes every report folder name unique within one run.
        /// </summary>
        private static int iReportFolderCounter = 0;

        #region Reports

        /// <summary>
        /// Builds the report of one .ecu file: one HTML page for every valid ECU of every upload.
        /// With BDS values given, each page also lists them and the speed they give.
        /// </summary>
        /// <param name="strFilename">The .ecu file</param>
        /// <param name="iRdyn">BDS: dynamic tyre radius in mm, or null</param>
        /// <param name="iAxle">BDS: axle ratio in thousandths, or null</param>
        public static ReportResult BuildECUReport(string strFilename, int? iRdyn = null, int? iAxle = null)
        {
            ECUFileData objData = ReadECUFile(strFilename);
            if (objData == null)
            {
                return null;
            }

            string strFolder = CreateReportFolder();

            ReportResult objReport = new ReportResult();
            objReport.State = ReportingResultState.OK;
            objReport.BasicFilename = Path.GetFileName(strFilename);
            objReport.UploadList = new List<ReportResult.ReportUploadResult>();

            int iUploadNr = 0;
            foreach (ECUFileData.ECUFileDataUpload objUpload in objData.ECUFileDataUploads)
            {
                iUploadNr++;
                if (objUpload.ECUList == null)
                {
                    continue;
                }

                ReportResult.ReportUploadResult objUploadResult = CreateUploadResult(objUpload.UploadDate);

                int iECUNr = 0;
                foreach (ECUFileData.ECUFileDataUpload.ECU objECU in objUpload.ECUList)
                {
                    iECUNr++;
                    if (!objECU.DataIsValid)
                    {
                        continue;
                    }

                    StringBuilder sbBody = new StringBuilder(strTableStart);
                    sbBody.Append(Row("File", strFilename));
                    sbBody.Append(Row("Upload", DateText(objUpload.UploadDate)));
                    sbBody.Append(Row("ECU", Transformer.GetHardwareString(objECU.HardwareTyp)));
                    sbBody.Append(Row("Project", objECU.ProjectTyp.ToString()));
                    sbBody.Append(Row("Serial number", Text(objECU.SerialNumber)));
                    sbBody.Append(Row("Mileage", Text(objECU.Mileage)));
                    sbBody.Append(Row("Operating hours", Text(objECU.OperatingHours)));
                    sbBody.Append(Row("Events", objECU.NrOfEvents.ToString()));
                    sbBody.Append(strTableEnd);

                    if (iRdyn != null && iAxle != null)
                    {
                        // v [km/h] = n [1/min] / i * 2 * pi * r [m] * 60 / 1000, for 1000 1/min at the transmission output
                        double dAxle = iAxle.Value / 1000.0d;
                        double dSpeed = 1000.0d / dAxle * 2.0d * Math.PI * (iRdyn.Value / 1000.0d) * 60.0d / 1000.0d;

                        sbBody.Append("<h2>BDS</h2>" + strTableStart);
                        sbBody.Append(Row("Rdyn", iRdyn.Value + " mm"));
                        sbBody.Append(Row("i Axle", dAxle.ToString("0.000", CultureInfo.CurrentCulture)));
                        sbBody.Append(Row("Speed at 1000 1/min output", dSpeed.ToString("0.0", CultureInfo.CurrentCulture) + " km/h"));
                        sbBody.Append(strTableEnd);
                    }

                    string strReportFilename = Path.Combine(strFolder, "ECU_" + iUploadNr + "_" + iECUNr + ".html");
                    WriteHtml(strReportFilename, Path.GetFileName(strFilename) + " - " + Transformer.GetHardwareString(objECU.HardwareTyp), sbBody.ToString());

                    objUploadResult.ECUList.Add(CreateECUResult(objECU, strReportFilename, new List<string>() { strFilename }));
                }

                if (objUploadResult.ECUList.Count > 0)
                {
                    objReport.UploadList.Add(objUploadResult);
                }
            }

            return objReport.UploadList.Count > 0 ? objReport : null;
        }

        /// <summary>
        /// Builds the delta report of the first valid ECU of two files: values of A and B and their difference.
        /// </summary>
        public static ReportResult BuildDeltaReport(string strFilenameA, string strFilenameB)
        {
            ECUFileData.ECUFileDataUpload objUploadA;
            ECUFileData.ECUFileDataUpload objUploadB;
            ECUFileData.ECUFileDataUpload.ECU objECUA = GetFirstValidECU(strFilenameA, out objUploadA);
            ECUFileData.ECUFileDataUpload.ECU objECUB = GetFirstValidECU(strFilenameB, out objUploadB);
            if (objECUA == null || objECUB == null)
            {
                return null;
            }

            StringBuilder sbBody = new StringBuilder(strTableStart);
            sbBody.Append("<tr>" + Cells("th", "", "A", "B", "B - A") + "</tr>");
            sbBody.Append(Row("File", strFilenameA, strFilenameB, ""));
            sbBody.Append(Row("Upload", DateText(objUploadA.UploadDate), DateText(objUploadB.UploadDate),
                              (objUploadB.UploadDate - objUploadA.UploadDate).TotalDays.ToString("0.0", CultureInfo.CurrentCulture) + " d"));
            sbBody.Append(Row("ECU", Transformer.GetHardwareString(objECUA.HardwareTyp), Transformer.GetHardwareString(objECUB.HardwareTyp), ""));
            sbBody.Append(Row("Serial number", Text(objECUA.SerialNumber), Text(objECUB.SerialNumber), ""));
            sbBody.Append(Row("Mileage", Text(objECUA.Mileage), Text(objECUB.Mileage), Difference(objECUA.MileageValue, objECUB.MileageValue, " km")));
            sbBody.Append(Row("Operating hours", Text(objECUA.OperatingHours), Text(objECUB.OperatingHours), ""));
            sbBody.Append(Row("Events", objECUA.NrOfEvents.ToString(), objECUB.NrOfEvents.ToString(), (objECUB.NrOfEvents - objECUA.NrOfEvents).ToString()));
            sbBody.Append(strTableEnd);

            string strReportFilename = Path.Combine(CreateReportFolder(), "Delta.html");
            WriteHtml(strReportFilename, "Delta " + Path.GetFileName(strFilenameA) + " - " + Path.GetFileName(strFilenameB), sbBody.ToString());

            return CreateSingleReport(objECUB, objUploadB.UploadDate, strReportFilename, Path.GetFileName(strFilenameB),
                                      new List<string>() { strFilenameA, strFilenameB });
        }

        /// <summary>
        /// Builds the fleet report: one line for the first valid ECU of each file.
        /// </summary>
        public static ReportResult BuildFleetReport(List<string> strFilenameList)
        {
            StringBuilder sbBody = new StringBuilder(strTableStart);
            sbBody.Append("<tr>" + Cells("th", "File", "Upload", "ECU", "Serial number", "Mileage", "Operating hours", "Events") + "</tr>");

            List<string> strUsedFiles = new List<string>();
            ECUFileData.ECUFileDataUpload.ECU objLastECU = null;
            DateTime dtLastUpload = DateTime.Now;
            foreach (string strFilename in strFilenameList)
            {
                ECUFileData.ECUFileDataUpload objUpload;
                ECUFileData.ECUFileDataUpload.ECU objECU = GetFirstValidECU(strFilename, out objUpload);
                if (objECU == null)
                {
                    continue;
                }

                sbBody.Append("<tr>" + Cells("td", Path.GetFileName(strFilename), DateText(objUpload.UploadDate), Transformer.GetHardwareString(objECU.HardwareTyp),
                                               Text(objECU.SerialNumber), Text(objECU.Mileage), Text(objECU.OperatingHours), objECU.NrOfEvents.ToString()) + "</tr>");
                strUsedFiles.Add(strFilename);
                objLastECU = objECU;
                dtLastUpload = objUpload.UploadDate;
            }
            sbBody.Append(strTableEnd);

            if (objLastECU == null)
            {
                return null;
            }

            string strReportFilename = Path.Combine(CreateReportFolder(), "Fleet.html");
            WriteHtml(strReportFilename, "Fleet", sbBody.ToString());

            return CreateSingleReport(objLastECU, dtLastUpload, strReportFilename, "Fleet", strUsedFiles);
        }

        /// <summary>
        /// Builds the driving analysis report from the ECUs A and B (and C and D if chosen) and the
        /// user data; a value of Constants.dNotAvailable is shown as "n.a.".
        /// </summary>
        /// <param name="strFilenames">Files of the ECUs A, B, C, D</param>
        /// <param name="objECUs">ECUs A, B, C, D; C and D may be null</param>
        public static ReportResult BuildDrivingReport(string[] strFilenames, ECUFileData.ECUFileDataUpload.ECU[] objECUs, double dConsumption1, double dConsumption2,
                                                      double dCostsPerLiter, double dYearMileage, double dConversion, string strSecondaryCurrencyUnit)
        {
            if (objECUs[0] == null || objECUs[1] == null)
            {
                return null;
            }

            string[] strSlotNames = new string[] { "A", "B", "C", "D" };

            StringBuilder sbBody = new StringBuilder(strTableStart);
            sbBody.Append("<tr>" + Cells("th", "", "File", "Serial number", "Mileage", "Operating hours") + "</tr>");

            List<string> strUsedFiles = new List<string>();
            for (int i = 0; i < objECUs.Length; i++)
            {
                if (objECUs[i] == null)
                {
                    continue;
                }
                sbBody.Append("<tr>" + Cells("td", strSlotNames[i], strFilenames[i], Text(objECUs[i].SerialNumber), Text(objECUs[i].Mileage), Text(objECUs[i].OperatingHours)) + "</tr>");
                strUsedFiles.Add(strFilenames[i]);
            }
            sbBody.Append(strTableEnd);

            // The distance of each period comes from the mileages of its two ECUs.
            sbBody.Append(strTableStart);
            sbBody.Append(Row("Distance A - B", Difference(objECUs[0].MileageValue, objECUs[1].MileageValue, " km")));
            if (objECUs[2] != null && objECUs[3] != null)
            {
                sbBody.Append(Row("Distance C - D", Difference(objECUs[2].MileageValue, objECUs[3].MileageValue, " km")));
            }
            sbBody.Append(strTableEnd);

            // The user data, and the yearly fuel costs they give.
            sbBody.Append(strTableStart);
            sbBody.Append(Row("Consumption 1", Number(dConsumption1, " l/100km")));
            sbBody.Append(Row("Consumption 2", Number(dConsumption2, " l/100km")));
            sbBody.Append(Row("Price", Number(dCostsPerLiter, " /l")));
            sbBody.Append(Row("Annual mileage", Number(dYearMileage, " km")));
            sbBody.Append(Row("Currency conversion", Number(dConversion, " " + strSecondaryCurrencyUnit)));
            if (dConsumption1 != Constants.dNotAvailable && dConsumption2 != Constants.dNotAvailable
                && dCostsPerLiter != Constants.dNotAvailable && dYearMileage != Constants.dNotAvailable)
            {
                double dCosts1 = dYearMileage / 100.0d * dConsumption1 * dCostsPerLiter;
                double dCosts2 = dYearMileage / 100.0d * dConsumption2 * dCostsPerLiter;
                sbBody.Append(Row("Annual fuel costs 1", Number(dCosts1, "")));
                sbBody.Append(Row("Annual fuel costs 2", Number(dCosts2, "")));
                sbBody.Append(Row("Difference per year", Number(dCosts1 - dCosts2, "")));
                if (dConversion != Constants.dNotAvailable)
                {
                    sbBody.Append(Row("Difference per year", Number((dCosts1 - dCosts2) * dConversion, " " + strSecondaryCurrencyUnit)));
                }
            }
            sbBody.Append(strTableEnd);

            string strReportFilename = Path.Combine(CreateReportFolder(), "DrivingAnalysis.html");
            WriteHtml(strReportFilename, "Driving analysis " + Text(objECUs[0].SerialNumber), sbBody.ToString());

            return CreateSingleReport(objECUs[1], DateTime.Now, strReportFilename, Path.GetFileName(strFilenames[0]), strUsedFiles);
        }

        #endregion Reports

        #region Helpers

        /// <summary>
        /// A report with one upload holding one ECU, the form the delta, fleet and driver tabs take.
        /// </summary>
        private static ReportResult CreateSingleReport(ECUFileData.ECUFileDataUpload.ECU objECU, DateTime dtDate, string strReportFilename,
                                                       string strBasicFilename, List<string> strOriginalFiles)
        {
            ReportResult.ReportUploadResult objUploadResult = CreateUploadResult(dtDate);
            objUploadResult.ECUList.Add(CreateECUResult(objECU, strReportFilename, strOriginalFiles));

            ReportResult objReport = new ReportResult();
            objReport.State = ReportingResultState.OK;
            objReport.BasicFilename = strBasicFilename;
            objReport.UploadList = new List<ReportResult.ReportUploadResult>() { objUploadResult };
            return objReport;
        }

        private static ReportResult.ReportUploadResult CreateUploadResult(DateTime dtDate)
        {
            ReportResult.ReportUploadResult objUploadResult = new ReportResult.ReportUploadResult();
            objUploadResult.State = ReportingResultState.OK;
            objUploadResult.Date = dtDate;
            objUploadResult.ECUList = new List<ReportResult.ReportUploadResult.ReportECUResult>();
            return objUploadResult;
        }

        private static ReportResult.ReportUploadResult.ReportECUResult CreateECUResult(ECUFileData.ECUFileDataUpload.ECU objECU, string strReportFilename, List<string> strOriginalFiles)
        {
            ReportResult.ReportUploadResult.ReportECUResult objECUResult = new ReportResult.ReportUploadResult.ReportECUResult();
            objECUResult.State = ReportingResultState.OK;
            objECUResult.ReportFilename = strReportFilename;
            objECUResult.HardwareTyp = objECU.HardwareTyp;
            objECUResult.Mileage = objECU.Mileage;
            objECUResult.OperatingHours = objECU.OperatingHours;
            objECUResult.OrginalECUFileList = strOriginalFiles;
            return objECUResult;
        }

        /// <summary>
        /// Reads an .ecu file; null when it is missing, unreadable or holds no valid data.
        /// </summary>
        private static ECUFileData ReadECUFile(string strFilename)
        {
            try
            {
                if (string.IsNullOrEmpty(strFilename) || !File.Exists(strFilename))
                {
                    return null;
                }

                ECUFileData objData = new ECUfileManager(strFilename).GetECUData();
                if (objData == null || !objData.DataIsValid || objData.ECUFileDataUploads == null)
                {
                    return null;
                }
                return objData;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return null;
            }
        }

        /// <summary>
        /// The first valid ECU of a file and its upload, or null.
        /// </summary>
        private static ECUFileData.ECUFileDataUpload.ECU GetFirstValidECU(string strFilename, out ECUFileData.ECUFileDataUpload objFoundUpload)
        {
            objFoundUpload = null;
            ECUFileData objData = ReadECUFile(strFilename);
            if (objData == null)
            {
                return null;
            }

            foreach (ECUFileData.ECUFileDataUpload objUpload in objData.ECUFileDataUploads)
            {
                foreach (ECUFileData.ECUFileDataUpload.ECU objECU in objUpload.ECUList ?? new List<ECUFileData.ECUFileDataUpload.ECU>())
                {
                    if (objECU.DataIsValid)
                    {
                        objFoundUpload = objUpload;
                        return objECU;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A new folder for the files of one report, below the temp folder of the user.
        /// </summary>
        private static string CreateReportFolder()
        {
            iReportFolderCounter++;
            string strFolder = Path.Combine(Path.GetTempPath(), "CallaRel", "Reports",
                                            DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + "_" + iReportFolderCounter);
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        private static void WriteHtml(string strFilename, string strTitle, string strBody)
        {
            File.WriteAllText(strFilename, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + Encode(strTitle)
                              + "</title></head><body style=\"font-family:Segoe UI,Arial,sans-serif\"><h1>" + Encode(strTitle) + "</h1>"
                              + strBody + "</body></html>", Encoding.UTF8);
        }

        /// <summary>
        /// A table row: the name as left-aligned heading, then the values.
        /// </summary>
        private static string Row(string strName, params string[] strValues)
        {
            return "<tr><th align=\"left\">" + Encode(strName) + "</th>" + Cells("td", strValues) + "</tr>";
        }

        /// <summary>
        /// The cells of a table row, all of one kind ("th" or "td").
        /// </summary>
        private static string Cells(string strTag, params string[] strValues)
        {
            StringBuilder sbCells = new StringBuilder();
            foreach (string strValue in strValues)
            {
                sbCells.Append("<" + strTag + ">" + Encode(strValue) + "</" + strTag + ">");
            }
            return sbCells.ToString();
        }

        private static string Encode(string strText)
        {
            return WebUtility.HtmlEncode(strText ?? "");
        }

        private static string DateText(DateTime dtDate)
        {
            return dtDate.ToString("g", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The text of a value from the file; "n.a." when there is none.
        /// </summary>
        private static string Text(string strValue)
        {
            return string.IsNullOrEmpty(strValue) ? "n.a." : strValue;
        }

        /// <summary>
        /// Second minus first, or "n.a." when one of them is not available.
        /// </summary>
        private static string Difference(int iFirst, int iSecond, string strUnit)
        {
            if (iFirst == Constants.i32NotAvailable || iSecond == Constants.i32NotAvailable)
            {
                return "n.a.";
            }
            return (iSecond - iFirst).ToString(CultureInfo.CurrentCulture) + strUnit;
        }

        private static string Number(double dValue, string strUnit)
        {
            return dValue == Constants.dNotAvailable ? "n.a." : dValue.ToString("0.00", CultureInfo.CurrentCulture) + strUnit;
        }

        #endregion Helpers
    }
}
