namespace CallaRel.Pages
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Windows;
    using Microsoft.Win32;
    using VDT.ApplicationFramework;
    using VDT.ApplicationFramework.CommunicationLayer;
    using VDT.BasicApplicationLayer.Defines;
    using VDT.DiagnosticLayer.ECUFile;
    using VDT.ReportingFramework;

    #endregion

    /// <summary>
    /// The Reporting page. It builds the reports of .ecu files and shows them in the report
    /// viewers it hosts (the tab viewer and the single report viewer), and it opens the driving
    /// analysis and BDS dialogs, whose results become reports as well.
    /// The report of an .ecu file is an HTML page per ECU, written from what the file holds.
    /// </summary>
    public partial class VDTReporter : VDTPage
    {
        #region Fields

        /// <summary>
        /// Shows each report in its own tab; tabs can float as windows.
        /// </summary>
        private VDTReportFloatingViewer objFloatingViewer;

        /// <summary>
        /// Shows the last created report with a navigation tree over its uploads and ECUs.
        /// </summary>
        private VDTReportViewer objReportViewer;

        /// <summary>
        /// Created on first use and kept, so the chosen files stay for the next analysis.
        /// </summary>
        private VDTReporterDrivingAnalysisDialog objDrivingAnalysisDialog;

        /// <summary>
        /// Created on first use and kept, so the entered Rdyn and axle ratio stay.
        /// </summary>
        private VDTBDSDialog objBDSDialog;

        /// <summary>
        /// One open dialog for all file choices of the page, so it opens on the last folder used.
        /// </summary>
        private OpenFileDialog dlgOpenECUFile;

        /// <summary>
        /// Makes every report folder name unique within one run.
        /// </summary>
        private int iReportFolderCounter = 0;

        private string strTXTNoReport = "No report could be created, the file holds no valid ECU data.";
        private string strTXTNoDeltaSource = "Select the report of the first ECU file before dropping the second one.";
        private string strTXTError = "Unexpected error!";

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Creates the page with its two viewers, so CreateReport works before the page was shown.
        /// </summary>
        public VDTReporter()
        {
            InitializeComponent();

            try
            {
                objFloatingViewer = new VDTReportFloatingViewer();
                objReportViewer = new VDTReportViewer();

                objFloatingViewer.event_TabSelectionChanged += new VDTReportFloatingViewerSelectionChanged(FloatingViewer_TabSelectionChanged);
                objFloatingViewer.event_ECUFileDrop += new ECUFileDropEvent(FloatingViewer_ECUFileDrop);
                objFloatingViewer.event_ECUFileToDifferenz += new ECUFileToDifferenz(FloatingViewer_ECUFileToDifferenz);
                objFloatingViewer.event_ECUFileToFleet += new ECUFileToFleet(FloatingViewer_ECUFileToFleet);
                objReportViewer.PropertyChanged += new PropertyChangedEventHandler(ReportViewer_PropertyChanged);

                FloatingViewerFrame.Navigate(objFloatingViewer);
                ReportViewerFrame.Navigate(objReportViewer);

                dlgOpenECUFile = new OpenFileDialog();
                dlgOpenECUFile.DefaultExt = ".ecu";
                dlgOpenECUFile.Filter = "ECU files|*.ecu";

                // The tab view is the start view.
                ViewTabs.IsChecked = true;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        #endregion Constructor

        #region Page events

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                HelpPage = "WindowReporting.html";
                objGlobalDPLink.HelpPage = HelpPage;
                SetWindowTitle();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // A dialog left open is closed, so the page comes back with its reports.
            CloseDialog();
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }

        #endregion Page events

        #region Public methods

        /// <summary>
        /// Creates the report of each given .ecu file and shows it in both viewers.
        /// </summary>
        /// <param name="strECUFilenameList">Full names of .ecu files</param>
        public void CreateReport(List<string> strECUFilenameList)
        {
            try
            {
                if (strECUFilenameList == null)
                {
                    return;
                }

                foreach (string strFilename in strECUFilenameList)
                {
                    ReportResult objReport = BuildECUReport(strFilename, null);
                    if (objReport != null)
                    {
                        ShowReport(objReport);
                    }
                    else
                    {
                        VDTMessageBox.VDTMessageBox.Show("Information", strTXTNoReport, strFilename, VDTMessageBox.VDTMessageBoxButtons.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", strTXTError, ex.Message, VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        #endregion Public methods

        #region Toolbar

        private void ButtonOpenECUFile_Click(object sender, RoutedEventArgs e)
        {
            dlgOpenECUFile.Multiselect = true;
            if (dlgOpenECUFile.ShowDialog() == true)
            {
                CreateReport(new List<string>(dlgOpenECUFile.FileNames));
            }
        }

        private void ButtonDrivingAnalysis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (objDrivingAnalysisDialog == null)
                {
                    objDrivingAnalysisDialog = new VDTReporterDrivingAnalysisDialog();
                    objDrivingAnalysisDialog.OKDrivingReport.Click += new RoutedEventHandler(DrivingAnalysisOK_Click);
                    objDrivingAnalysisDialog.CancelDrivingReport.Click += new RoutedEventHandler(DialogCancel_Click);
                }
                OpenDialog(objDrivingAnalysisDialog);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void ButtonBDS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The BDS report is made for the file of the selected report; without one the
                // file is asked for.
                string strFilename = null;
                if (objFloatingViewer.FullECUFilenameList != null && objFloatingViewer.FullECUFilenameList.Count > 0)
                {
                    strFilename = objFloatingViewer.FullECUFilenameList[0];
                }
                else
                {
                    dlgOpenECUFile.Multiselect = false;
                    if (dlgOpenECUFile.ShowDialog() == true)
                    {
                        strFilename = dlgOpenECUFile.FileName;
                    }
                }

                if (strFilename == null)
                {
                    return;
                }

                if (objBDSDialog == null)
                {
                    objBDSDialog = new VDTBDSDialog();
                    objBDSDialog.OK.Click += new RoutedEventHandler(BDSOK_Click);
                    objBDSDialog.Cancel.Click += new RoutedEventHandler(DialogCancel_Click);
                }
                objBDSDialog.Filename = strFilename;
                OpenDialog(objBDSDialog);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void ViewTabs_Checked(object sender, RoutedEventArgs e)
        {
            ShowView(false);
        }

        private void ViewReport_Checked(object sender, RoutedEventArgs e)
        {
            ShowView(true);
        }

        private void ButtonNavigation_Click(object sender, RoutedEventArgs e)
        {
            objReportViewer.ToggleNavigationGrid();
        }

        /// <summary>
        /// Shows the single report viewer or the tab viewer.
        /// </summary>
        /// <param name="bReportView">True for the single report viewer</param>
        private void ShowView(bool bReportView)
        {
            if (FloatingViewerFrame == null || ReportViewerFrame == null || ButtonNavigation == null)
            {
                return;
            }

            FloatingViewerFrame.Visibility = bReportView ? Visibility.Collapsed : Visibility.Visible;
            ReportViewerFrame.Visibility = bReportView ? Visibility.Visible : Visibility.Collapsed;
            ButtonNavigation.Visibility = bReportView ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion Toolbar

        #region Viewer events

        private void FloatingViewer_TabSelectionChanged(object sender, EventArgs e)
        {
            SetWindowTitle();
        }

        private void FloatingViewer_ECUFileDrop(object sender, string Filename)
        {
            CreateReport(new List<string>() { Filename });
        }

        /// <summary>
        /// A file dropped for a delta report is compared with the file of the selected report.
        /// </summary>
        private void FloatingViewer_ECUFileToDifferenz(object sender, string Filename)
        {
            try
            {
                if (objFloatingViewer.FullECUFilenameList == null || objFloatingViewer.FullECUFilenameList.Count == 0)
                {
                    VDTMessageBox.VDTMessageBox.Show("Information", strTXTNoDeltaSource, Filename, VDTMessageBox.VDTMessageBoxButtons.OK);
                    return;
                }

                ReportResult objReport = BuildDeltaReport(objFloatingViewer.FullECUFilenameList[0], Filename);
                if (objReport != null)
                {
                    objFloatingViewer.SetNewDeltaReport(objReport);
                }
                else
                {
                    VDTMessageBox.VDTMessageBox.Show("Information", strTXTNoReport, Filename, VDTMessageBox.VDTMessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// A file dropped for a fleet report joins the files of the selected report.
        /// </summary>
        private void FloatingViewer_ECUFileToFleet(object sender, string Filename)
        {
            try
            {
                List<string> strFleetList = new List<string>();
                if (objFloatingViewer.FullECUFilenameList != null)
                {
                    strFleetList.AddRange(objFloatingViewer.FullECUFilenameList);
                }
                if (!strFleetList.Contains(Filename))
                {
                    strFleetList.Add(Filename);
                }

                ReportResult objReport = BuildFleetReport(strFleetList);
                if (objReport != null)
                {
                    objFloatingViewer.SetNewFleetReport(objReport);
                }
                else
                {
                    VDTMessageBox.VDTMessageBox.Show("Information", strTXTNoReport, Filename, VDTMessageBox.VDTMessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// The navigation button is usable only when the shown report lists more than one ECU.
        /// </summary>
        private void ReportViewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ButtonNavigation.IsEnabled = objReportViewer.NavigationControlAvailable;
        }

        #endregion Viewer events

        #region Dialogs

        /// <summary>
        /// Shows a dialog page over the viewers; the toolbar is locked until it closes.
        /// </summary>
        private void OpenDialog(VDTPage objDialog)
        {
            ReportToolBar.IsEnabled = false;
            DialogFrame.Navigate(objDialog);
            DialogFrame.Visibility = Visibility.Visible;
        }

        private void CloseDialog()
        {
            DialogFrame.Visibility = Visibility.Collapsed;
            DialogFrame.Content = null;
            ReportToolBar.IsEnabled = true;
            // The viewers set their own help page when loaded; the dialogs replaced it.
            objGlobalDPLink.HelpPage = HelpPage;
        }

        private void DialogCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog();
        }

        private void DrivingAnalysisOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CloseDialog();

                ReportResult objReport = BuildDrivingReport(objDrivingAnalysisDialog);
                if (objReport != null)
                {
                    objFloatingViewer.SetNewGentelDriverReport(objReport);
                    ViewTabs.IsChecked = true;
                }
                else
                {
                    VDTMessageBox.VDTMessageBox.Show("Information", strTXTNoReport, objDrivingAnalysisDialog.FilenameA, VDTMessageBox.VDTMessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void BDSOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CloseDialog();

                ReportResult objReport = BuildECUReport(objBDSDialog.Filename, objBDSDialog);
                if (objReport != null)
                {
                    ShowReport(objReport);
                }
                else
                {
                    VDTMessageBox.VDTMessageBox.Show("Information", strTXTNoReport, objBDSDialog.Filename, VDTMessageBox.VDTMessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        #endregion Dialogs

        #region Report creation

        /// <summary>
        /// Gives a report to both viewers.
        /// </summary>
        private void ShowReport(ReportResult objReport)
        {
            objFloatingViewer.SetNewReport(objReport);
            objReportViewer.Report = objReport;
        }

        /// <summary>
        /// Builds the report of one .ecu file: one HTML page for every valid ECU of every upload.
        /// With BDS values given, each page also lists them and the speed they give.
        /// </summary>
        /// <param name="strFilename">The .ecu file</param>
        /// <param name="objBDS">The BDS values or null</param>
        /// <returns>The report, or null when the file holds no valid ECU</returns>
        private ReportResult BuildECUReport(string strFilename, VDTBDSDialog objBDS)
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

                ReportResult.ReportUploadResult objUploadResult = new ReportResult.ReportUploadResult();
                objUploadResult.State = ReportingResultState.OK;
                objUploadResult.Date = objUpload.UploadDate;
                objUploadResult.ECUList = new List<ReportResult.ReportUploadResult.ReportECUResult>();

                int iECUNr = 0;
                foreach (ECUFileData.ECUFileDataUpload.ECU objECU in objUpload.ECUList)
                {
                    iECUNr++;
                    if (!objECU.DataIsValid)
                    {
                        continue;
                    }

                    StringBuilder sbBody = new StringBuilder();
                    sbBody.Append(TableStart());
                    sbBody.Append(Row("File", strFilename));
                    sbBody.Append(Row("Upload", objUpload.UploadDate.ToString("g", CultureInfo.CurrentCulture)));
                    AppendECURows(sbBody, objECU);
                    sbBody.Append(TableEnd());

                    if (objBDS != null)
                    {
                        AppendBDSRows(sbBody, objBDS);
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

            if (objReport.UploadList.Count == 0)
            {
                return null;
            }
            return objReport;
        }

        /// <summary>
        /// Builds the delta report of the first valid ECU of two files: values of A and B and their difference.
        /// </summary>
        private ReportResult BuildDeltaReport(string strFilenameA, string strFilenameB)
        {
            ECUFileData.ECUFileDataUpload objUploadA;
            ECUFileData.ECUFileDataUpload objUploadB;
            ECUFileData.ECUFileDataUpload.ECU objECUA = GetFirstValidECU(strFilenameA, out objUploadA);
            ECUFileData.ECUFileDataUpload.ECU objECUB = GetFirstValidECU(strFilenameB, out objUploadB);
            if (objECUA == null || objECUB == null)
            {
                return null;
            }

            StringBuilder sbBody = new StringBuilder();
            sbBody.Append("<table border=\"1\" cellpadding=\"4\" cellspacing=\"0\">");
            sbBody.Append("<tr><th></th><th>A</th><th>B</th><th>B - A</th></tr>");
            sbBody.Append(Row("File", strFilenameA, strFilenameB, ""));
            sbBody.Append(Row("Upload", objUploadA.UploadDate.ToString("g", CultureInfo.CurrentCulture), objUploadB.UploadDate.ToString("g", CultureInfo.CurrentCulture),
                              (objUploadB.UploadDate - objUploadA.UploadDate).TotalDays.ToString("0.0", CultureInfo.CurrentCulture) + " d"));
            sbBody.Append(Row("ECU", Transformer.GetHardwareString(objECUA.HardwareTyp), Transformer.GetHardwareString(objECUB.HardwareTyp), ""));
            sbBody.Append(Row("Serial number", Text(objECUA.SerialNumber), Text(objECUB.SerialNumber), ""));
            sbBody.Append(Row("Mileage", Text(objECUA.Mileage), Text(objECUB.Mileage), Difference(objECUA.MileageValue, objECUB.MileageValue, " km")));
            sbBody.Append(Row("Operating hours", Text(objECUA.OperatingHours), Text(objECUB.OperatingHours), ""));
            sbBody.Append(Row("Events", objECUA.NrOfEvents.ToString(), objECUB.NrOfEvents.ToString(), (objECUB.NrOfEvents - objECUA.NrOfEvents).ToString()));
            sbBody.Append(TableEnd());

            string strReportFilename = Path.Combine(CreateReportFolder(), "Delta.html");
            WriteHtml(strReportFilename, "Delta " + Path.GetFileName(strFilenameA) + " - " + Path.GetFileName(strFilenameB), sbBody.ToString());

            return CreateSingleReport(objECUB, objUploadB.UploadDate, strReportFilename, Path.GetFileName(strFilenameB),
                                      new List<string>() { strFilenameA, strFilenameB });
        }

        /// <summary>
        /// Builds the fleet report: one line for the first valid ECU of each file.
        /// </summary>
        private ReportResult BuildFleetReport(List<string> strFilenameList)
        {
            StringBuilder sbBody = new StringBuilder();
            sbBody.Append("<table border=\"1\" cellpadding=\"4\" cellspacing=\"0\">");
            sbBody.Append("<tr><th>File</th><th>Upload</th><th>ECU</th><th>Serial number</th><th>Mileage</th><th>Operating hours</th><th>Events</th></tr>");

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

                sbBody.Append("<tr><td>" + Encode(Path.GetFileName(strFilename)) + "</td><td>"
                              + Encode(objUpload.UploadDate.ToString("g", CultureInfo.CurrentCulture)) + "</td><td>"
                              + Encode(Transformer.GetHardwareString(objECU.HardwareTyp)) + "</td><td>"
                              + Encode(Text(objECU.SerialNumber)) + "</td><td>"
                              + Encode(Text(objECU.Mileage)) + "</td><td>"
                              + Encode(Text(objECU.OperatingHours)) + "</td><td>"
                              + objECU.NrOfEvents + "</td></tr>");
                strUsedFiles.Add(strFilename);
                objLastECU = objECU;
                dtLastUpload = objUpload.UploadDate;
            }
            sbBody.Append(TableEnd());

            if (objLastECU == null)
            {
                return null;
            }

            string strReportFilename = Path.Combine(CreateReportFolder(), "Fleet.html");
            WriteHtml(strReportFilename, "Fleet", sbBody.ToString());

            return CreateSingleReport(objLastECU, dtLastUpload, strReportFilename, "Fleet", strUsedFiles);
        }

        /// <summary>
        /// Builds the driving analysis report from the ECUs chosen in the dialog (A and B, and
        /// C and D if chosen) and the user data entered there.
        /// </summary>
        private ReportResult BuildDrivingReport(VDTReporterDrivingAnalysisDialog objDialog)
        {
            if (objDialog.EcuDataA == null || objDialog.EcuDataB == null)
            {
                return null;
            }

            string[] strSlotNames = new string[] { "A", "B", "C", "D" };
            string[] strFilenames = new string[] { objDialog.FilenameA, objDialog.FilenameB, objDialog.FilenameC, objDialog.FilenameD };
            ECUFileData.ECUFileDataUpload.ECU[] objECUs = new ECUFileData.ECUFileDataUpload.ECU[] { objDialog.EcuDataA, objDialog.EcuDataB, objDialog.EcuDataC, objDialog.EcuDataD };

            StringBuilder sbBody = new StringBuilder();
            sbBody.Append("<table border=\"1\" cellpadding=\"4\" cellspacing=\"0\">");
            sbBody.Append("<tr><th></th><th>File</th><th>Serial number</th><th>Mileage</th><th>Operating hours</th></tr>");

            List<string> strUsedFiles = new List<string>();
            for (int i = 0; i < objECUs.Length; i++)
            {
                if (objECUs[i] == null)
                {
                    continue;
                }
                sbBody.Append("<tr><td>" + strSlotNames[i] + "</td><td>" + Encode(strFilenames[i]) + "</td><td>"
                              + Encode(Text(objECUs[i].SerialNumber)) + "</td><td>"
                              + Encode(Text(objECUs[i].Mileage)) + "</td><td>"
                              + Encode(Text(objECUs[i].OperatingHours)) + "</td></tr>");
                strUsedFiles.Add(strFilenames[i]);
            }
            sbBody.Append(TableEnd());

            // The distance of each period comes from the mileages of its two ECUs.
            sbBody.Append(TableStart());
            sbBody.Append(Row("Distance A - B", Difference(objDialog.EcuDataA.MileageValue, objDialog.EcuDataB.MileageValue, " km")));
            if (objDialog.EcuDataC != null && objDialog.EcuDataD != null)
            {
                sbBody.Append(Row("Distance C - D", Difference(objDialog.EcuDataC.MileageValue, objDialog.EcuDataD.MileageValue, " km")));
            }
            sbBody.Append(TableEnd());

            // The user data, and the yearly fuel costs they give.
            double dConsumption1 = ValueOf(objDialog.Verbrauch1);
            double dConsumption2 = ValueOf(objDialog.Verbrauch2);
            double dCostsPerLiter = ValueOf(objDialog.CostsPerLiter);
            double dYearMileage = ValueOf(objDialog.YearMileage);
            double dConversion = ValueOf(objDialog.CurrencyConversion);

            sbBody.Append(TableStart());
            sbBody.Append(Row("Consumption 1", Number(dConsumption1, " l/100km")));
            sbBody.Append(Row("Consumption 2", Number(dConsumption2, " l/100km")));
            sbBody.Append(Row("Price", Number(dCostsPerLiter, " /l")));
            sbBody.Append(Row("Annual mileage", Number(dYearMileage, " km")));
            sbBody.Append(Row("Currency conversion", Number(dConversion, " " + objDialog.SecondaryCurrencyUnit)));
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
                    sbBody.Append(Row("Difference per year", Number((dCosts1 - dCosts2) * dConversion, " " + objDialog.SecondaryCurrencyUnit)));
                }
            }
            sbBody.Append(TableEnd());

            string strReportFilename = Path.Combine(CreateReportFolder(), "DrivingAnalysis.html");
            WriteHtml(strReportFilename, "Driving analysis " + Text(objDialog.EcuDataA.SerialNumber), sbBody.ToString());

            return CreateSingleReport(objDialog.EcuDataB, DateTime.Now, strReportFilename, Path.GetFileName(objDialog.FilenameA), strUsedFiles);
        }

        /// <summary>
        /// A report with one upload holding one ECU, the form the delta, fleet and driver tabs take.
        /// </summary>
        private ReportResult CreateSingleReport(ECUFileData.ECUFileDataUpload.ECU objECU, DateTime dtDate, string strReportFilename,
                                                string strBasicFilename, List<string> strOriginalFiles)
        {
            ReportResult.ReportUploadResult objUploadResult = new ReportResult.ReportUploadResult();
            objUploadResult.State = ReportingResultState.OK;
            objUploadResult.Date = dtDate;
            objUploadResult.ECUList = new List<ReportResult.ReportUploadResult.ReportECUResult>();
            objUploadResult.ECUList.Add(CreateECUResult(objECU, strReportFilename, strOriginalFiles));

            ReportResult objReport = new ReportResult();
            objReport.State = ReportingResultState.OK;
            objReport.BasicFilename = strBasicFilename;
            objReport.UploadList = new List<ReportResult.ReportUploadResult>();
            objReport.UploadList.Add(objUploadResult);
            return objReport;
        }

        private ReportResult.ReportUploadResult.ReportECUResult CreateECUResult(ECUFileData.ECUFileDataUpload.ECU objECU, string strReportFilename, List<string> strOriginalFiles)
        {
            ReportResult.ReportUploadResult.ReportECUResult objECUResult = new ReportResult.ReportUploadResult.ReportECUResult();
            objECUResult.State = ReportingResultState.OK;
            objECUResult.ReportFilename = strReportFilename;
            objECUResult.HardwareTyp = objECU.HardwareTyp;
            objECUResult.Mileage = Convert.ToString(objECU.Mileage, CultureInfo.CurrentCulture);
            objECUResult.OperatingHours = Convert.ToString(objECU.OperatingHours, CultureInfo.CurrentCulture);
            objECUResult.OrginalECUFileList = strOriginalFiles;
            return objECUResult;
        }

        #endregion Report creation

        #region ECU file and HTML helpers

        /// <summary>
        /// Reads an .ecu file; null when it is missing, unreadable or holds no valid data.
        /// </summary>
        private ECUFileData ReadECUFile(string strFilename)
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
                objLogger.Log(ex);
                return null;
            }
        }

        /// <summary>
        /// The first valid ECU of a file and its upload, or null.
        /// </summary>
        private ECUFileData.ECUFileDataUpload.ECU GetFirstValidECU(string strFilename, out ECUFileData.ECUFileDataUpload objFoundUpload)
        {
            objFoundUpload = null;
            ECUFileData objData = ReadECUFile(strFilename);
            if (objData == null)
            {
                return null;
            }

            foreach (ECUFileData.ECUFileDataUpload objUpload in objData.ECUFileDataUploads)
            {
                if (objUpload.ECUList == null)
                {
                    continue;
                }
                foreach (ECUFileData.ECUFileDataUpload.ECU objECU in objUpload.ECUList)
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

        private void AppendECURows(StringBuilder sbBody, ECUFileData.ECUFileDataUpload.ECU objECU)
        {
            sbBody.Append(Row("ECU", Transformer.GetHardwareString(objECU.HardwareTyp)));
            sbBody.Append(Row("Project", objECU.ProjectTyp.ToString()));
            sbBody.Append(Row("Serial number", Text(objECU.SerialNumber)));
            sbBody.Append(Row("Mileage", Text(objECU.Mileage)));
            sbBody.Append(Row("Operating hours", Text(objECU.OperatingHours)));
            sbBody.Append(Row("Events", objECU.NrOfEvents.ToString()));
        }

        /// <summary>
        /// The BDS values: Rdyn in mm and the axle ratio in thousandths, and the vehicle speed
        /// they give for 1000 1/min at the transmission output.
        /// </summary>
        private void AppendBDSRows(StringBuilder sbBody, VDTBDSDialog objBDS)
        {
            double dRdyn = objBDS.Rdyn.Value / 1000.0d;
            double dAxle = objBDS.Axle.Value / 1000.0d;
            // v [km/h] = n [1/min] / i * 2 * pi * r [m] * 60 / 1000
            double dSpeed = 1000.0d / dAxle * 2.0d * Math.PI * dRdyn * 60.0d / 1000.0d;

            sbBody.Append("<h2>BDS</h2>");
            sbBody.Append(TableStart());
            sbBody.Append(Row("Rdyn", objBDS.Rdyn.Value + " mm"));
            sbBody.Append(Row("i Axle", dAxle.ToString("0.000", CultureInfo.CurrentCulture)));
            sbBody.Append(Row("Speed at 1000 1/min output", dSpeed.ToString("0.0", CultureInfo.CurrentCulture) + " km/h"));
            sbBody.Append(TableEnd());
        }

        /// <summary>
        /// A new folder for the files of one report, below the temp folder of the user.
        /// </summary>
        private string CreateReportFolder()
        {
            iReportFolderCounter++;
            string strFolder = Path.Combine(Path.GetTempPath(), "CallaRel", "Reports",
                                            DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + "_" + iReportFolderCounter);
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        private void WriteHtml(string strFilename, string strTitle, string strBody)
        {
            StringBuilder sbHtml = new StringBuilder();
            sbHtml.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>");
            sbHtml.Append(Encode(strTitle));
            sbHtml.Append("</title></head><body style=\"font-family:Segoe UI,Arial,sans-serif\"><h1>");
            sbHtml.Append(Encode(strTitle));
            sbHtml.Append("</h1>");
            sbHtml.Append(strBody);
            sbHtml.Append("</body></html>");
            File.WriteAllText(strFilename, sbHtml.ToString(), Encoding.UTF8);
        }

        private static string TableStart()
        {
            return "<table border=\"1\" cellpadding=\"4\" cellspacing=\"0\">";
        }

        private static string TableEnd()
        {
            return "</table><br/>";
        }

        private static string Row(string strName, params string[] strValues)
        {
            StringBuilder sbRow = new StringBuilder();
            sbRow.Append("<tr><th align=\"left\">" + Encode(strName) + "</th>");
            foreach (string strValue in strValues)
            {
                sbRow.Append("<td>" + Encode(strValue) + "</td>");
            }
            sbRow.Append("</tr>");
            return sbRow.ToString();
        }

        private static string Encode(string strText)
        {
            return WebUtility.HtmlEncode(strText ?? "");
        }

        /// <summary>
        /// The text of a value from the file; "n.a." when there is none.
        /// </summary>
        private static string Text(object objValue)
        {
            if (objValue == null || objValue.ToString() == "")
            {
                return "n.a.";
            }
            return objValue.ToString();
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

        private static double ValueOf(DoubleValueObject objValue)
        {
            return objValue == null ? Constants.dNotAvailable : objValue.Value;
        }

        private static string Number(double dValue, string strUnit)
        {
            if (dValue == Constants.dNotAvailable)
            {
                return "n.a.";
            }
            return dValue.ToString("0.00", CultureInfo.CurrentCulture) + strUnit;
        }

        /// <summary>
        /// The window title follows the selected report tab.
        /// </summary>
        private void SetWindowTitle()
        {
            string strTitle = objFloatingViewer != null ? objFloatingViewer.Title : null;
            if (string.IsNullOrEmpty(strTitle))
            {
                strTitle = Title;
            }
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + strTitle;
        }

        #endregion ECU file and HTML helpers
    }
}
