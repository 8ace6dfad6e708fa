/*
 * A WPF page that lets the user choose loader, software, SC software and dataset files and then
 * writes the selected ones to the ECU on a BackgroundWorker. The selection state lives in a
 * collector object held in the page resources under "DownloadDataCollection". The page writes file
 * choices and ECU identification into it and listens to its PropertyChanged to show warnings. On
 * Download, the modules whose Load flag is set are copied into a fresh DownloadObject, which
 * DoWork passes to Communication.Download. ProgressChanged drives the progress bars and message
 * list, and RunWorkerCompleted frees the "BackgroundWorkerLock" resource and reports success or
 * failure.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Resources;

using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Settings;
using VDT.Localization.Resources;

using ZenririxDiagnosticThemes;
using CallaRel.VDTMessageBox;


namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTDownloadDIWAhybrid.xaml
    /// </summary>
    public partial class VDTDownloadDIWAhybrid : VDTPage
    {
        /// <summary>
        /// Default message texts. GetMessageTexts replaces each one with a resource string on every
        /// Loaded event, so these literals only appear if a message is shown before the page has
        /// loaded.
        /// </summary>
        private string strTXTCheckCommunication = "Prüfe Kommunikation ...";
        private string strTXTDownloadError = "Fehler! Download konnte nicht durchgeführt werden ...";
        private string strTXTDownloadReady = "Download erfolgreich durchgeführt.";
        private string strTXTInitialDownload = "Initialisiere Download ...";
        private string strTXTFinishDownload = "Finalisiere Download ...";
        private string strTXTUpgradeDownload = "ECU internal Upgrade ...";

        /// <summary>
        /// Warning texts used by the collector's PropertyChanged handler: three are listed when the
        /// load list becomes ready, and the hardware one replaces all messages.
        /// </summary>
        private string strTXTWarningPartNumber = "Die PartNumber ist für dieses Fahrzeug unzulässig!";
        private string strTXTWarningProject = "Dieser Datensatz ist nicht für dieses Produkt konzipiert";
        private string strTXTWarningPrototyp = "Dieser Datensatz hat eine Prototyp-Kennung!";
        private string strTXTWarningHardware = "Dieser Datensatz ist nicht für diese Steuerung vorgesehen!";

        /// <summary>
        /// Phase texts to which ProgressChanged appends the reported number, followed by " s" for
        /// the two waiting phases and " %" for security access.
        /// </summary>
        private string strTXTWaitingAfterDownload = "Wartezeit nach ECU-Reset läuft ... ";
        private string strTXTWaitingAfterSecurityAcces = "Security Access Verriegelungszeit läuft ... ";
        private string strTXTSecurityAcces = "Security Access wird durchgeführt ... ";


        /// <summary>
        /// Dataset path given to the constructor and pushed into the collector as
        /// SelectedDataSetFile each time the page loads.
        /// </summary>
        string DataSetFilename;
        BackgroundWorker DownloadWorker;

        /// <summary>
        /// Rebuilt for every download on the UI thread, read on the worker thread by DoWork, and
        /// read again by the completion handler to build the summary of loaded modules.
        /// </summary>
        private DownloadObject downloadData;

        /// <summary>
        /// Raw content of each requested module, copied from the collector at download start and
        /// set to empty when that module is not selected.
        /// </summary>
        string SCSoftwareHex = "";
        string SoftwareHex = "";
        string DataSetHex = "";
        string LoaderHex = "";


        /// <summary>
        /// Block ID of the previous progress report. ProgressChanged compares the current ID
        /// against it to decide whether to start a new message line or rewrite the last one. It is
        /// reset to 0 at the start of each download.
        /// </summary>
        BlockIDs LastDownloadBlockID;

        /// <summary>
        /// Only stores the dataset path. Event wiring, identification and collector setup are done
        /// in VDTPage_Loaded, once the page resources and visual tree are available.
        /// </summary>
        public VDTDownloadDIWAhybrid(string dataSetFilename)
        {
            InitializeComponent();

            DataSetFilename = dataSetFilename;
        }

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Texts are loaded before anything else, so every message shown later uses the
            // localized strings.
            GetMessageTexts();

            // Subscriptions are made in Loaded, not in the constructor, so they are attached again
            // each time the page is loaded. The DownloadVisual handlers are detached first so
            // each stays attached only once.
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            DownloadVisual.LoaderSelection -= new RoutedEventHandler(DownloadVisual_LoaderSelection);
            DownloadVisual.LoaderSelection += new RoutedEventHandler(DownloadVisual_LoaderSelection);
            DownloadVisual.SoftwareSelection -= new RoutedEventHandler(DownloadVisual_SoftwareSelection);
            DownloadVisual.SoftwareSelection += new RoutedEventHandler(DownloadVisual_SoftwareSelection);
            DownloadVisual.SCSoftwareSelection -= new RoutedEventHandler(DownloadVisual_SCSoftwareSelection);
            DownloadVisual.SCSoftwareSelection += new RoutedEventHandler(DownloadVisual_SCSoftwareSelection);
            DownloadVisual.Download -= new RoutedEventHandler(DownloadVisual_Download);
            DownloadVisual.Download += new RoutedEventHandler(DownloadVisual_Download);
            DownloadVisual.FullForcedDownloadChecked -= new RoutedEventHandler(DownloadVisual_FullForcedDownloadChecked);
            DownloadVisual.FullForcedDownloadChecked += new RoutedEventHandler(DownloadVisual_FullForcedDownloadChecked);
            DownloadVisual.FullForcedDownloadUnChecked -= new RoutedEventHandler(DownloadVisual_FullForcedDownloadUnChecked);
            DownloadVisual.FullForcedDownloadUnChecked += new RoutedEventHandler(DownloadVisual_FullForcedDownloadUnChecked);

            (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).PropertyChanged += new PropertyChangedEventHandler(VDTDownloadDIWAhybrid_PropertyChanged);

            // ECU identification is copied into the collector before the dataset file is assigned,
            // so the ECU-side names are already set when that assignment takes place.
            GetIdentificationFromGlobalObject();

            (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).SelectedDataSetFile = DataSetFilename;

            // All four bars start at 0 each time the page is shown, so values left over from an
            // earlier visit are cleared.
            DownloadVisual.ProgressBarLoaderValue = 0;
            DownloadVisual.ProgressBarSoftwareValue = 0;
            DownloadVisual.ProgressBarSCSoftwareValue = 0;
            DownloadVisual.ProgressBarDataSetValue = 0;

            // The help page is stored both on this page and on the global link, which is the
            // object the shell reads it from.
            HelpPage = "WindowDownload.html";
            objGlobalDPLink.HelpPage = HelpPage;

            (this.Resources["BackgroundWorkerLock"] as BackgroundWorkerIsBusy).IsFree = true;
        }

        private void GetMessageTexts()
        {
            // Looks up the Messages resource table in the assembly that defines the Messages type.
            // GetString then resolves each key for the current UI culture.
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);


            strTXTCheckCommunication = rm.GetString("ComCheck");
            strTXTDownloadError = rm.GetString("DownloadError");
            strTXTDownloadReady = rm.GetString("DownloadSuccess");
            strTXTInitialDownload = rm.GetString("DownloadInit");
            strTXTFinishDownload = rm.GetString("DownloadFinish");
            strTXTUpgradeDownload = rm.GetString("EcuUpgrade");


            strTXTWarningPartNumber = rm.GetString("Warn_PartNr");
            strTXTWarningProject = rm.GetString("Warn_Project");
            strTXTWarningPrototyp = rm.GetString("Warn_Prototype");
            strTXTWarningHardware = rm.GetString("Warn_HW");

            strTXTWaitingAfterDownload = rm.GetString("ComWaitingAfterReset");
            strTXTWaitingAfterSecurityAcces = rm.GetString("SecurityAccWaiting");
            strTXTSecurityAcces = rm.GetString("SecurityAcc");
        }

        void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Copies the ECU's loader, software, SC software, hardware and dataset names into the
        /// collector as the "actual in ECU" values. If identification is not finished or no ECU
        /// information is available, nothing is written and the collector keeps its earlier values.
        /// </summary>
        private void GetIdentificationFromGlobalObject()
        {
            try
            {
                // Both conditions must hold. A finished identification with Available false is
                // treated the same as no identification.
                if (objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.IdentifikationDone &&
                    objGlobalDPLink.CommunicationEcuInformation.Available)
                {
                    (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).ActualInECULoaderName =
                        objGlobalDPLink.CommunicationEcuInformation.Loader;
                    (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).ActualInECUSoftwareName =
                        objGlobalDPLink.CommunicationEcuInformation.Software;
                    (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).ActualInECUSCSoftwareName =
                        objGlobalDPLink.CommunicationEcuInformation.SCSoftware;
                    (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).ActualInECUHardwareName =
                        VDT.ApplicationFramework.CommunicationLayer.Transformer.GetHardwareString(objGlobalDPLink.CommunicationEcuInformation.HardwareTyp);
                    (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).ActualInECUDataSetName =
                        objGlobalDPLink.CommunicationEcuInformation.Dataset;
                }
            }
            catch (Exception ex)
            {
                // An exception after some assignments leaves the collector partly updated. It is
                // only logged, so page loading continues.
                objLogger.Log(ex);
            }
        }


        /// <summary>
        /// Starts a download. It marks the worker lock busy, clears the progress display, copies
        /// the selected modules into a new DownloadObject and starts a new BackgroundWorker. The
        /// lock stays busy until DownloadWorker_RunWorkerCompleted sets IsFree back to true.
        /// </summary>
        private void DownloadVisual_Download(object sender, RoutedEventArgs e)
        {
            (this.Resources["BackgroundWorkerLock"] as BackgroundWorkerIsBusy).IsFree = false;
            // Reset so that the first progress report of this run is compared against 0 rather
            // than the last block of the previous run.
            LastDownloadBlockID = 0;

            // A new object per run, so modules from an earlier download are never sent again.
            // Modules that are not selected keep whatever values the DownloadObject constructor
            // gives them.
            downloadData = new DownloadObject();

            DownloadVisual.ProgressBarDataSetValue = 0;
            DownloadVisual.ProgressBarLoaderValue = 0;
            DownloadVisual.ProgressBarSoftwareValue = 0;
            DownloadVisual.ProgressBarSCSoftwareValue = 0;
            DownloadVisual.Clear();
            DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Working;
            DownloadVisual.NewMessage(strTXTCheckCommunication, StateIcons.WorkingOk);

            // Each module follows the same pattern: if its Load flag is set, the content is
            // trimmed of leading and trailing whitespace, for example a trailing newline, and
            // stored along with the requested name.
            if ((this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).LoadLoader)
            {
                LoaderHex = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).RequestedLoaderContent;
                downloadData.Loader = LoaderHex.Trim();
                downloadData.LoaderName = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).RequestedLoaderName;
            }
            else
            {
                // Cleared so that content from a previous run is not kept when this module is
                // deselected.
                LoaderHex = "";
            }
            if ((this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).LoadSoftware)
            {
                SoftwareHex = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).RequestedSoftwareContent;
                downloadData.Software = SoftwareHex.Trim();
                downloadData.SoftwareName = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).RequestedSoftwareName;
            }
            else
            {
                SoftwareHex = "";
            }
            if ((this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).LoadSCSoftware)
            {
                SCSoftwareHex = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).RequestedSCSoftwareContent;
                downloadData.SCSoftware = SCSoftwareHex.Trim();
                downloadData.SoftwareSCName = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).RequestedSCSoftwareName;
            }
            else
            {
                SCSoftwareHex = "";
            }
            if ((this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).LoadDataSet)
            {
                DataSetHex = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).SelectedDataSetContent;
                downloadData.DataSet = DataSetHex.Trim();
                downloadData.DatasetName = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).SelectedDataSetName;
            }
            else
            {
                DataSetHex = "";
            }

            // Download all modules in a background thread and show the progress of this download.
            
            DownloadWorker = new BackgroundWorker();
            // Must be true before ReportProgress is called, or BackgroundWorker throws
            // InvalidOperationException. Because RunWorkerAsync is called on the UI thread,
            // ProgressChanged and RunWorkerCompleted are raised back on that thread, which is why
            // they can update DownloadVisual directly.
            DownloadWorker.WorkerReportsProgress = true;
            DownloadWorker.ProgressChanged += new ProgressChangedEventHandler(DownloadWorker_ProgressChanged);
            DownloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadWorker_RunWorkerCompleted);
            // A fresh worker is created per download, so each set of handlers is attached to an
            // instance that runs only once.
            DownloadWorker.DoWork += new DoWorkEventHandler(DownloadWorker_DoWork);

            DownloadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a thread-pool thread and must not touch UI elements. The worker is passed on so
        /// Communication.Download can report progress through it. Its return value becomes
        /// e.Result, and any exception it throws reaches RunWorkerCompleted as e.Error instead of
        /// being raised here.
        /// </summary>
        void DownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            Communication objCommunication = null;
            objCommunication = new Communication();
            e.Result = objCommunication.Download(worker, downloadData, true, true);
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, whether it returned or threw. The lock is freed
        /// before the try block, so the page is usable again even if reporting the result fails.
        /// </summary>
        void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (this.Resources["BackgroundWorkerLock"] as BackgroundWorkerIsBusy).IsFree = true;

            try
            {
                // The sound plays for both success and failure, since the outcome is checked
                // afterwards.
                VDT.BasicApplicationLayer.Sound.PlaySounds.PlayInform();

                // A ResultState of zero or above counts as success, and a negative value counts as
                // failure. A worker that threw or gave no result also counts as failure.
                CommunicationResult objResult = (e.Error == null) ? e.Result as CommunicationResult : null;
                if ((objResult != null) && (objResult.ResultState >= 0))
                {
                    // The last progress line gets a MinorOk icon before the success line is added.
                    DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Idle;
                    DownloadVisual.UpdateMessage(StateIcons.MinorOk);
                    DownloadVisual.NewMessage(strTXTDownloadReady, StateIcons.MinorOk);

                    VDTMessageBox.VDTMessageBox msgBox = new VDTMessageBox.VDTMessageBox();
                    // The summary lists only modules whose name is not strNotAvailable, one per
                    // line. For example, with only loader and dataset set, the body is "Loader: …"
                    // and "Dataset: …". The dataset line is always last, so it has no trailing
                    // newline.
                    string body = "";
                    if (downloadData.LoaderName != VDT.BasicApplicationLayer.Defines.Constants.strNotAvailable)
                    {
                        body += "Loader:      " + downloadData.LoaderName + System.Environment.NewLine;
                    }
                    if (downloadData.SoftwareName != VDT.BasicApplicationLayer.Defines.Constants.strNotAvailable)
                    {
                        body += "Software:    " + downloadData.SoftwareName + System.Environment.NewLine;
                    }
                    if (downloadData.SoftwareSCName != VDT.BasicApplicationLayer.Defines.Constants.strNotAvailable)
                    {
                        body += "SC Software: " + downloadData.SoftwareSCName + System.Environment.NewLine;
                    }
                    if (downloadData.DatasetName != VDT.BasicApplicationLayer.Defines.Constants.strNotAvailable)
                    {
                        body += "Dataset:     " + downloadData.DatasetName;
                    }

                    // The page navigates home only when the dialog returns Ok. Any other result
                    // leaves the user on this page with the success message shown.
                    if (VDTMessageBox.VDTMessageBox.Show("Download", strTXTDownloadReady, body, VDTMessageBoxButtons.OK, VDTMessageBoxImage.OK) == VDTMessageBoxResult.Ok)
                    {
                        objGlobalDPLink.NavigateHome();
                    }

                }
                else
                {
                    // Only an exception from the worker is logged. A negative ResultState or a
                    // missing result just shows the error message.
                    if (e.Error != null)
                        objLogger.Log(e.Error);
                    DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Error;
                    DownloadVisual.UpdateMessage(StateIcons.CriticalError);
                    DownloadVisual.NewMessage(strTXTDownloadError, StateIcons.CriticalError);
                }
            }
            catch (Exception ex)
            {
                // Catches failures while building or showing the result, including the message box
                // and navigation, and logs them. The lock has already been released.
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Unpacks each report from Communication.Download. UserState must be a ProgressArgs, or
        /// the cast throws on the UI thread. BlockID selects the phase and CurrentStep selects the
        /// package: 1 loader, 2 SC software, 3 software, 4 dataset.
        /// </summary>
        void DownloadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressArgs ret = (ProgressArgs)e.UserState;
            DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Downloading;
            BlockIDs curID = (BlockIDs)ret.BlockID;
            // Bars move only during the Download phase, where ProgressPercentage is the percentage
            // for the package named by CurrentStep. Other phases leave the bars as they are.
            if(curID == BlockIDs.Download)
            {
                if (ret.CurrentStep == 1)
                {
                    DownloadVisual.ProgressBarLoaderValue = e.ProgressPercentage;
                }
                if (ret.CurrentStep == 2)
                {
                    DownloadVisual.ProgressBarSCSoftwareValue = e.ProgressPercentage;
                }
                if (ret.CurrentStep == 3)
                {
                    DownloadVisual.ProgressBarSoftwareValue = e.ProgressPercentage;
                }
                if (ret.CurrentStep == 4)
                {
                    DownloadVisual.ProgressBarDataSetValue = e.ProgressPercentage;
                }
            }

            // Package prefix for the message line. A step outside 1 to 4 leaves it empty, so the
            // message appears without a package name.
            string strCurrentStep = "";
            if(ret.CurrentStep == 1)
            {
                strCurrentStep = "Package Loader : ";
            }
            if (ret.CurrentStep == 2)
            {
                strCurrentStep = "Package SC Software : ";
            }
            if (ret.CurrentStep == 3)
            {
                strCurrentStep = "Package Software : ";
            }
            if (ret.CurrentStep == 4)
            {
                strCurrentStep = "Package DataSet :";
            }

            // Each phase follows the same pattern. When the block changes, the last line is marked
            // MinorOk and a new line is added. While the block stays the same, the last line is
            // rewritten. For example, Download reports of 10 and then 40 produce one line that
            // reads "… Download ... 40 %". A following RequestFinish report marks that line done
            // and adds the finish line.
            if(curID == BlockIDs.Initial)
            {
                if (LastDownloadBlockID != curID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.MinorOk);
                    DownloadVisual.NewMessage(strCurrentStep + strTXTInitialDownload, StateIcons.WorkingOk);
                }
                else
                {
                    DownloadVisual.UpdateMessage(strCurrentStep + strTXTInitialDownload, StateIcons.WorkingOk);
                }
            }
            // During the waiting phases ProgressPercentage is shown with " s", so here it carries
            // a count of seconds rather than a percentage.
            if(curID == BlockIDs.WaitingAfterReset)
            {
                if (LastDownloadBlockID != curID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.MinorOk);
                    DownloadVisual.NewMessage(strCurrentStep + strTXTWaitingAfterDownload + e.ProgressPercentage.ToString() + " s", StateIcons.WorkingOk);
                }
                else
                {
                    DownloadVisual.UpdateMessage(strCurrentStep + strTXTWaitingAfterDownload + e.ProgressPercentage.ToString() + " s", StateIcons.WorkingOk);
                }
            }
            if (curID == BlockIDs.WaitingAfterSecurityAccess)
            {
                if (LastDownloadBlockID != curID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.MinorOk);
                    DownloadVisual.NewMessage(strCurrentStep + strTXTWaitingAfterSecurityAcces + e.ProgressPercentage.ToString() + " s", StateIcons.WorkingOk);
                }
                else
                {
                    DownloadVisual.UpdateMessage(strCurrentStep + strTXTWaitingAfterSecurityAcces + e.ProgressPercentage.ToString() + " s", StateIcons.WorkingOk);
                }
            }
            if (curID == BlockIDs.SecurityAccessing)
            {
                if (LastDownloadBlockID != curID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.MinorOk);
                    DownloadVisual.NewMessage(strCurrentStep + strTXTSecurityAcces + e.ProgressPercentage.ToString() + " %", StateIcons.WorkingOk);
                }
                else
                {
                    DownloadVisual.UpdateMessage(strCurrentStep + strTXTSecurityAcces + e.ProgressPercentage.ToString() + " %", StateIcons.WorkingOk);
                }
            }
            // The Download text is built inline rather than from a localized field, so it stays
            // the same in every language.
            if(curID == BlockIDs.Download)
            {
                if (LastDownloadBlockID != curID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.MinorOk);
                    DownloadVisual.NewMessage(strCurrentStep + "Download ... " + e.ProgressPercentage.ToString() + " %", StateIcons.WorkingOk);
                }
                else
                {
                    DownloadVisual.UpdateMessage(strCurrentStep + "Download ... " + e.ProgressPercentage.ToString() + " %", StateIcons.WorkingOk);
                }
            }
            // The finish phase shows no number, so repeated reports only rewrite the same text.
            if (curID == BlockIDs.RequestFinish)
            {
                if (LastDownloadBlockID != curID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.MinorOk);
                    DownloadVisual.NewMessage(strCurrentStep + strTXTFinishDownload, StateIcons.WorkingOk);
                }
                else
                {
                    DownloadVisual.UpdateMessage(strCurrentStep + strTXTFinishDownload, StateIcons.WorkingOk);
                }
            }
            if (curID == BlockIDs.EcuUpgrade)
            {
                if (LastDownloadBlockID != curID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.MinorOk);
                    DownloadVisual.NewMessage(strCurrentStep + strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", StateIcons.WorkingOk);
                }
                else
                {
                    DownloadVisual.UpdateMessage(strCurrentStep + strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", StateIcons.WorkingOk);
                }
            }

            // Stored after all branches so the next report can tell whether its phase has changed.
            LastDownloadBlockID = curID;
        }

        /// <summary>
        /// Reacts to collector changes. When LoadListReady becomes true, the messages are replaced
        /// by any project, part number or prototype warnings, followed by "Ready to Load". When
        /// WarningHardwareCheck becomes true, the messages are replaced by the hardware error
        /// alone. When LoadListReady becomes false, the messages are cleared.
        /// </summary>
        private void VDTDownloadDIWAhybrid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LoadListReady" &&
                (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).LoadListReady == true)
            {
                DownloadVisual.Clear();

                if ((this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).WarningProjektCheck)
                {
                    DownloadVisual.NewMessage(strTXTWarningProject, StateIcons.UnknownOk);
                }
                if ((this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).WarningPartNoCheck)
                {
                    DownloadVisual.NewMessage(strTXTWarningPartNumber, StateIcons.UnknownOk);
                }
                if ((this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).WarningPrototypCheck)
                {
                    DownloadVisual.NewMessage(strTXTWarningPrototyp, StateIcons.UnknownOk);
                }
                DownloadVisual.NewMessage("Ready to Load", StateIcons.UnknownOk);
            }
            else if (e.PropertyName == "WarningHardwareCheck" &&
                (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).WarningHardwareCheck == true)
            {
                DownloadVisual.Clear();
                DownloadVisual.NewMessage(strTXTWarningHardware, StateIcons.CriticalError);
            }
            // A separate if, because the branch above only handles LoadListReady being true.
            if (e.PropertyName == "LoadListReady" && (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).LoadListReady == false)
            {
                DownloadVisual.Clear();
            }
        }

        /// <summary>
        /// Lets the user pick an SC software file, starting in the software directory and using the
        /// collector's SC filter. An accepted file is copied into the software directory if no file
        /// with that name is there yet. Its original path is then handed to the collector as
        /// RequestedSCSoftwareFile.
        /// </summary>
        private void DownloadVisual_SCSoftwareSelection(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog objOpenSoftwareFileDialog = new Microsoft.Win32.OpenFileDialog();

                objOpenSoftwareFileDialog.DefaultExt = "*.hex";
                objOpenSoftwareFileDialog.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware;
                objOpenSoftwareFileDialog.Filter = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).FileOpenFilterSCSoftware;

                Nullable<bool> result = objOpenSoftwareFileDialog.ShowDialog();

                if (result == true)
                {
                    // The chosen file name must appear somewhere in the filter text, so the filter
                    // built by the collector also serves as the list of accepted names. Any other
                    // file is ignored without a message.
                    if (objOpenSoftwareFileDialog.Filter.IndexOf(System.IO.Path.GetFileName(objOpenSoftwareFileDialog.FileName)) >= 0)
                    {
                        try
                        {
                            string strSourcePath = objOpenSoftwareFileDialog.FileName;
                            String strDestPath;
                            strDestPath = System.IO.Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware,
                                System.IO.Path.GetFileName(strSourcePath));

                            // An existing file of the same name is left untouched, so the
                            // directory keeps its older copy. The collector still receives the
                            // path the user picked.
                            if (!System.IO.File.Exists(strDestPath))
                            {
                                System.IO.File.Copy(strSourcePath, strDestPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed copy is only logged. The selection below is still made,
                            // because it points to the source file, not the copy.
                            objLogger.Log(ex);
                        }
                        (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).RequestedSCSoftwareFile = objOpenSoftwareFileDialog.FileName;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Same flow as the SC handler but for main software, using FileOpenFilterSoftware and
        /// setting RequestedSoftwareFile. Here the dialog is set up outside the try block, and
        /// failures after ShowDialog are logged.
        /// </summary>
        private void DownloadVisual_SoftwareSelection(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog objOpenSoftwareFileDialog = new Microsoft.Win32.OpenFileDialog();

            objOpenSoftwareFileDialog.DefaultExt = "*.hex";
            objOpenSoftwareFileDialog.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware;
            objOpenSoftwareFileDialog.Filter = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).FileOpenFilterSoftware;

            try
            {
                Nullable<bool> result = objOpenSoftwareFileDialog.ShowDialog();

                if (result == true)
                {
                    if (objOpenSoftwareFileDialog.Filter.IndexOf(System.IO.Path.GetFileName(objOpenSoftwareFileDialog.FileName)) >= 0)
                    {
                        try
                        {
                            string strSourcePath = objOpenSoftwareFileDialog.FileName;
                            String strDestPath;
                            strDestPath = System.IO.Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware,
                                System.IO.Path.GetFileName(strSourcePath));

                            if (!File.Exists(strDestPath))
                            {
                                File.Copy(strSourcePath, strDestPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            objLogger.Log(ex);
                        }
                        (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).RequestedSoftwareFile = objOpenSoftwareFileDialog.FileName;
                    }
                }
            }
            catch(Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Same flow for the loader, with PathLoader as both start and copy directory and
        /// RequestedLoaderFile as the target. ShowDialog is outside the try block, so an exception
        /// from the dialog reaches the caller.
        /// </summary>
        private void DownloadVisual_LoaderSelection(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog objOpenLoaderFileDialog = new Microsoft.Win32.OpenFileDialog();

            objOpenLoaderFileDialog.DefaultExt = "*.hex";
            objOpenLoaderFileDialog.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathLoader;
            objOpenLoaderFileDialog.Filter = (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).FileOpenFilterLoader;

            Nullable<bool> result = objOpenLoaderFileDialog.ShowDialog();

            if (result == true)
            {
                try
                {
                    // Uses the same name-in-filter check as the software handlers. A file not
                    // named in FileOpenFilterLoader is dropped without a message.
                    if (objOpenLoaderFileDialog.Filter.IndexOf(Path.GetFileName(objOpenLoaderFileDialog.FileName)) >= 0)
                    {
                        try
                        {
                            string strSourcePath = objOpenLoaderFileDialog.FileName;
                            String strDestPath;
                            strDestPath = System.IO.Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathLoader,
                                System.IO.Path.GetFileName(strSourcePath));

                            if (!File.Exists(strDestPath))
                            {
                                File.Copy(strSourcePath, strDestPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            objLogger.Log(ex);
                        }
                        (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).RequestedLoaderFile = objOpenLoaderFileDialog.FileName;
                    }
                }
                catch (Exception ex)
                {
                    objLogger.Log(ex);
                }
            }
        }

        /// <summary>
        /// Mirrors the unchecked state of the full-forced-download checkbox into the collector.
        /// </summary>
        private void DownloadVisual_FullForcedDownloadUnChecked(object sender, RoutedEventArgs e)
        {
            (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).ForcedFullDownload = false;
        }

        /// <summary>
        /// Mirrors the checked state into the collector, which is where ForcedFullDownload is kept
        /// for the download.
        /// </summary>
        private void DownloadVisual_FullForcedDownloadChecked(object sender, RoutedEventArgs e)
        {
            (this.Resources["DownloadDataCollection"] as DIWAHybridDownloadDataCollector).ForcedFullDownload = true;
        }

        /// <summary>
        /// Returns to the home page without any check, even while the worker lock is busy.
        /// </summary>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
    }
}
