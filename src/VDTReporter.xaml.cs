namespace CallaRel.Pages
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using VDT.ApplicationFramework;
    using VDT.BasicApplicationLayer.Defines;
    using VDT.ReportingFramework;

    #endregion

    /// <summary>
    /// The Reporting page. It has the reports of .ecu files built by the framework's ReportGenerator
    /// and shows them in the report viewers it hosts (the tab viewer and the single report viewer),
    /// and it opens the driving analysis and BDS dialogs, whose results become reports as well.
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
                    ReportResult objReport = ReportGenerator.BuildECUReport(strFilename);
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

        /// <summary>
        /// Gives a report to both viewers.
        /// </summary>
        private void ShowReport(ReportResult objReport)
        {
            objFloatingViewer.SetNewReport(objReport);
            objReportViewer.Report = objReport;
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

            // The viewer sizes its navigation rows from its height, which was 0 while its frame was
            // collapsed, so the report is handed on again once the frame has its layout.
            if (bReportView && objReportViewer.Report != null)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => objReportViewer.Report = objReportViewer.Report));
            }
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

                ReportResult objReport = ReportGenerator.BuildDeltaReport(objFloatingViewer.FullECUFilenameList[0], Filename);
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

                ReportResult objReport = ReportGenerator.BuildFleetReport(strFleetList);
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

                VDTReporterDrivingAnalysisDialog objDialog = objDrivingAnalysisDialog;
                ReportResult objReport = ReportGenerator.BuildDrivingReport(new string[] { objDialog.FilenameA, objDialog.FilenameB, objDialog.FilenameC, objDialog.FilenameD },
                                                                            new[] { objDialog.EcuDataA, objDialog.EcuDataB, objDialog.EcuDataC, objDialog.EcuDataD },
                                                                            ValueOf(objDialog.Verbrauch1), ValueOf(objDialog.Verbrauch2), ValueOf(objDialog.CostsPerLiter),
                                                                            ValueOf(objDialog.YearMileage), ValueOf(objDialog.CurrencyConversion), objDialog.SecondaryCurrencyUnit);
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

                ReportResult objReport = ReportGenerator.BuildECUReport(objBDSDialog.Filename, objBDSDialog.Rdyn.Value, objBDSDialog.Axle.Value);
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

        /// <summary>
        /// A value entered in the driving analysis dialog; Constants.dNotAvailable when there is none.
        /// </summary>
        private static double ValueOf(DoubleValueObject objValue)
        {
            return objValue == null ? Constants.dNotAvailable : objValue.Value;
        }

        #endregion Dialogs
    }
}
