/*
 * Implements a WPF page that writes loader, software and dataset images to a connected control
 * unit and shows each step of the transfer. A collector object kept in the page resources under
 * "DownloadDataCollection" holds the ECU's current identification and the user's file choices, and
 * raises property changes that decide which warnings the page shows. Starting a download copies
 * the chosen contents into a new DownloadObject and hands it to a BackgroundWorker, whose progress
 * reports update three progress bars and a running message list. The worker's completion frees the
 * "BackgroundWorkerLock" resource again, reports the outcome and stores the result code. That
 * stored code decides which parts the next start sends.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Resources;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

using CallaRel.VDTMessageBox;

using ZenririxDiagnosticThemes;
using VDT.BasicApplicationLayer;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.Settings;
using VDT.BasicApplicationLayer.Sound;

using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.Localization.Resources;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaktionslogik für VDTDownloadDIWAUDS.xaml
    /// </summary>
    public partial class VDTDownloadDIWAUDS : VDTPage
    {
        /// <summary>
        /// Path handed in by the constructor; it is given to the collector as the selected dataset
        /// file on Loaded and again after a software file is picked.
        /// </summary>
        private string DataSetFilename;

        /// <summary>
        /// These message texts start with built-in defaults; GetMessageTexts replaces every one of
        /// them with the localized text when the page loads.
        /// </summary>
        private string strTXTCheckCommunication = "Prüfe Kommunikation ...";
        private string strTXTDownloadError = "Fehler! Download konnte nicht durchgeführt werden ...";
        private string strTXTDownloadReady = "Download erfolgreich durchgeführt.";

        private string strTXTInitialDownload = "Initialisiere Download ...";
        private string strTXTFinishDownload = "Finalisiere Download ...";
        private string strTXTUpgradeDownload = "ECU internal Upgrade ...";

        private string strTXTWarningPartNumber = "Die PartNumber ist für dieses Fahrzeug unzulässig!";
        private string strTXTWarningProject = "Dieser Datensatz ist nicht für dieses Produkt konzipiert";
        private string strTXTWarningPrototyp = "Dieser Datensatz hat eine Prototyp-Kennung!";
        private string strTXTWarningHardware = "Dieser Datensatz ist nicht für diese Steuerung vorgesehen!";

        private string strTXTWaitingAfterDownload = "Wartezeit nach ECU-Reset läuft ... ";
        private string strTXTWaitingAfterSecurityAcces = "Security Access Verriegelungszeit läuft ... ";
        private string strTXTSecurityAcces = "Security Access wird durchgeführt ... ";

        private string strTXTWarningLoader = "Dieser Loader ist nicht UDS fähig!";

        /// <summary>
        /// ResultState of the previous run, or 0 before any run and after a run that gave no
        /// result. The values -1003 and -1004 make the next start leave out parts that were sent
        /// before.
        /// </summary>
        private int LastDownloadResult;
        /// <summary>
        /// A new worker is created for every download, so its event handlers are attached only once
        /// per run.
        /// </summary>
        private BackgroundWorker DownloadWorker;
        /// <summary>
        /// Hex contents from the last start; each one is set to an empty string when that part is
        /// not sent.
        /// </summary>
        private string SoftwareHex = "";
        private string DataSetHex = "";
        private string LoaderHex = "";

        /// <summary>
        /// Built fresh by each start on the UI thread; the worker thread only reads it, and the
        /// completion handler reads its names for the summary.
        /// </summary>
        private DownloadObject downloadData;
        /// <summary>
        /// Block of the previous progress report. A change of block adds a new message line, while
        /// a repeated block rewrites the last line in place.
        /// </summary>
        private BlockIDs LastDownloadBlockID;

        /// <summary>
        /// The dataset path is only stored here; the collector receives it in VDTPage_Loaded, once
        /// the resources and the identification are in place.
        /// </summary>
        public VDTDownloadDIWAUDS(string dataSetFilename)
        {
            InitializeComponent();

            this.DataSetFilename = dataSetFilename;
        }

        /// <summary>
        /// Event handlers are attached here; the DownloadVisual handlers are detached first so a
        /// second Loaded event does not attach them twice. The dataset file is set only after the
        /// identification has been read, so the collector checks it against the current ECU values.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs first so that every message shown by the handlers attached below already uses
            // the localized texts.
            GetMessageTexts();

            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + Title;
            // A change in the connection reloads the ECU identification into the collector, so its
            // checks follow the unit that is currently connected.
            objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);

            DownloadVisual.LoaderSelection -= new RoutedEventHandler(DownloadVisual_LoaderSelection);
            DownloadVisual.LoaderSelection += new RoutedEventHandler(DownloadVisual_LoaderSelection);
            DownloadVisual.SoftwareSelection -= new RoutedEventHandler(DownloadVisual_SoftwareSelection);
            DownloadVisual.SoftwareSelection += new RoutedEventHandler(DownloadVisual_SoftwareSelection);
            DownloadVisual.Download -= new RoutedEventHandler(DownloadVisual_Download);
            DownloadVisual.Download += new RoutedEventHandler(DownloadVisual_Download);

            DownloadVisual.FullForcedDownloadChecked -= new RoutedEventHandler(DownloadVisual_FullForcedDownloadChecked);
            DownloadVisual.FullForcedDownloadChecked += new RoutedEventHandler(DownloadVisual_FullForcedDownloadChecked);
            DownloadVisual.FullForcedDownloadUnChecked -= new RoutedEventHandler(DownloadVisual_FullForcedDownloadUnChecked);
            DownloadVisual.FullForcedDownloadUnChecked += new RoutedEventHandler(DownloadVisual_FullForcedDownloadUnChecked);

            ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).PropertyChanged += new PropertyChangedEventHandler(VDTDownload_PropertyChanged);

            GetIdentificationFromGlobalObject();

            ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).SelectedDataSetFile = this.DataSetFilename;

            // All three bars start empty; they are only set again by a download start or by
            // progress reports.
            DownloadVisual.ProgressBarLoaderValue = 0;
            DownloadVisual.ProgressBarSoftwareValue = 0;
            DownloadVisual.ProgressBarDataSetValue = 0;

            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
            // The same help page is handed to the global link so its help command opens this
            // page's help.
            HelpPage = "WindowDownload.html";
            objGlobalDPLink.HelpPage = HelpPage;
        }

        /// <summary>
        /// Reads the localized texts from the Messages resources in the assembly that defines the
        /// Messages type. ResourceManager.GetString returns null for a key it cannot find, and that
        /// null then replaces the built-in default.
        /// </summary>
        private void GetMessageTexts()
        {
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
            strTXTWaitingAfterSecurityAcces = rm.GetString("WaitingSecurityAcc");
            strTXTSecurityAcces = rm.GetString("SecurityAcc");

            strTXTWarningLoader = rm.GetString("Warn_LoaderUDS");
        }

        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            GetIdentificationFromGlobalObject();
        }

        /// <summary>
        /// Copies loader, software, hardware and dataset names from the global ECU information into
        /// the collector. Nothing is copied unless the state is Connected and the information is
        /// marked Available, so the collector keeps its earlier values. Any exception is logged and
        /// swallowed, which keeps Loaded and the CommunicationChanged handler running.
        /// </summary>
        private void GetIdentificationFromGlobalObject()
        {
            try
            {

                if (objGlobalDPLink.CommunicationState == CommunicationState.Connected)
                {
                    if (objGlobalDPLink.CommunicationEcuInformation.Available)
                    {
                        ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).ActualInECULoaderName = objGlobalDPLink.CommunicationEcuInformation.Loader;
                        ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).ActualInECUSoftwareName = objGlobalDPLink.CommunicationEcuInformation.Software.Trim();
                        ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).ActualInECUHardwareName = Transformer.GetHardwareString(objGlobalDPLink.CommunicationEcuInformation.HardwareTyp);
                        ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).ActualInECUDataSetName = objGlobalDPLink.CommunicationEcuInformation.Dataset;
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }


        /// <summary>
        /// Starts a download on the UI thread. It marks the worker lock as busy, sets the progress
        /// bars from the previous result, copies the requested contents into a new DownloadObject
        /// and starts the worker. The lock is freed again only in
        /// DownloadWorker_RunWorkerCompleted.
        /// </summary>
        private void DownloadVisual_Download(object sender, RoutedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
            // Resetting the block to its default makes the first progress report of this run add a
            // new message line rather than overwrite one left from the last run.
            LastDownloadBlockID = default(BlockIDs);
            this.downloadData = new DownloadObject();


            // After a -1003 result the loader is not sent again (see below): its bar shows 100 if
            // a loader was requested, and the software and dataset bars restart at 0. Example:
            // LoadLoader, LoadSoftware and LoadDataSet are all true, so this run sends software
            // and dataset only.
            if (LastDownloadResult == -1003)
            {
                DownloadVisual.ProgressBarDataSetValue = 0;
                if (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).LoadLoader)
                    DownloadVisual.ProgressBarLoaderValue = 100;

                DownloadVisual.ProgressBarSoftwareValue = 0;
                DownloadVisual.Clear();
                DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Warning;
                DownloadVisual.NewMessage(strTXTCheckCommunication, StateIcons.Warning);
            }
            else if (LastDownloadResult == -1004)
            {
                DownloadVisual.ProgressBarDataSetValue = 0;
                if (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).LoadLoader)
                    DownloadVisual.ProgressBarLoaderValue = 100;
                if (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).LoadSoftware)
                    DownloadVisual.ProgressBarSoftwareValue = 100;
                DownloadVisual.Clear();
                DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Warning;
                DownloadVisual.NewMessage(strTXTCheckCommunication, StateIcons.Warning);
            }
            else
            {
                // Any other previous result, 0 included, starts all three bars from 0 and sends
                // every requested part.
                DownloadVisual.ProgressBarDataSetValue = 0;
                DownloadVisual.ProgressBarLoaderValue = 0;
                DownloadVisual.ProgressBarSoftwareValue = 0;
                DownloadVisual.Clear();
                DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Warning;
                DownloadVisual.NewMessage(strTXTCheckCommunication, StateIcons.Warning);
            }




            // The loader goes out only if it is requested and the previous result was neither
            // -1003 nor -1004.
            if ((((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).LoadLoader) &&
                (LastDownloadResult != -1003) && (LastDownloadResult != -1004))
            {
                LoaderHex = ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).RequestedLoaderContent;
                // The hex text is trimmed before it is handed on; the untrimmed text stays in
                // LoaderHex.
                this.downloadData.Loader = LoaderHex.Trim();
                this.downloadData.LoaderName = ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).RequestedLoaderName;
            }
            else
            {
                // When the loader is skipped, only the cached hex is cleared; downloadData is
                // fresh from this start and gets no loader fields here.
                LoaderHex = "";
            }



            // The software is skipped only after a -1004 result, so a run that follows a -1003
            // result still sends it.
            if ((((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).LoadSoftware) &&
                (LastDownloadResult != -1004))
            {
                SoftwareHex = ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).RequestedSoftwareContent;
                this.downloadData.Software = SoftwareHex.Trim();
                this.downloadData.SoftwareName = ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).RequestedSoftwareName;
            }
            else
            {
                SoftwareHex = "";
            }


            // The dataset does not depend on the previous result; it is sent whenever the
            // collector requests it.
            if (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).LoadDataSet)
            {
                DataSetHex = ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).SelectedDataSetContent;
                this.downloadData.DataSet = DataSetHex.Trim();
                // The dataset name is stored both as the download identifier and as the name that
                // the success summary shows.
                this.downloadData.DownloadIndetifier = ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).SelectedDataSetName;
                this.downloadData.DatasetName = ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).SelectedDataSetName;
            }
            else
            {
                DataSetHex = "";
            }




            // DoWork runs on a thread-pool thread. Because RunWorkerAsync is called from the UI
            // thread, ProgressChanged and RunWorkerCompleted are raised back on the UI thread,
            // where they can update DownloadVisual.
            DownloadWorker = new BackgroundWorker();

            // Needed for ReportProgress to work; without it a progress report from the
            // communication code would throw instead of reaching DownloadWorker_ProgressChanged.
            DownloadWorker.WorkerReportsProgress = true;
            DownloadWorker.ProgressChanged += new ProgressChangedEventHandler(DownloadWorker_ProgressChanged);
            DownloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadWorker_RunWorkerCompleted);
            DownloadWorker.DoWork += new DoWorkEventHandler(DownloadWorker_DoWork);
            DownloadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs the whole transfer on the worker thread. The worker is passed on so the
        /// communication layer can report progress through it. Whatever Download returns becomes
        /// e.Result, and an exception thrown here reaches the completion handler as e.Error rather
        /// than escaping.
        /// </summary>
        private void DownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker w = sender as BackgroundWorker;

            Communication objComm = null;
            objComm = new Communication();
                e.Result = objComm.Download(w, this.downloadData, true, true);
        }

        /// <summary>
        /// Frees the worker lock first, so that it is released even when an exception is thrown
        /// further down. The handler then plays the inform sound, reports success or failure, and
        /// stores the result code that steers the next start.
        /// </summary>
        private void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
            try
            {
                PlaySounds.PlayInform();
                // If DoWork threw, or a missing or wrong result makes res null, the run is shown
                // as failed and the next start sends everything requested.
                CommunicationResult res = (e.Error == null) ? e.Result as CommunicationResult : null;
                // With no usable result the previous code is reset to 0, so the next start sends
                // every requested part.
                if (res == null)
                {
                    if (e.Error != null)
                        objLogger.Log(e.Error);
                    DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Error;
                    DownloadVisual.UpdateMessage(StateIcons.Error);
                    DownloadVisual.NewMessage(strTXTDownloadError, StateIcons.Error);
                    LastDownloadResult = default(int);
                    return;
                }
                // A ResultState of zero or more counts as success; any negative value is shown as
                // a failed download.
                if (res.ResultState >= 0)
                {
                    DownloadVisual.CommunicationVisualState = CommunicationVisualStates.OK;
                    DownloadVisual.UpdateMessage(StateIcons.OK);
                    DownloadVisual.NewMessage(strTXTDownloadReady, StateIcons.OK);

                    VDTMessageBox.VDTMessageBox MessageBox = new VDTMessageBox.VDTMessageBox();

                    string Info = "";
                    // The summary lists only the parts whose name is not
                    // Constants.strNotAvailable, each on its own line, with the dataset last.
                    if (this.downloadData.LoaderName != Constants.strNotAvailable)
                    {
                        Info = Info + "Loader:   " + this.downloadData.LoaderName + Environment.NewLine;
                    }
                    if (this.downloadData.SoftwareName != Constants.strNotAvailable)
                    {
                        Info = Info + "Software: " + this.downloadData.SoftwareName + Environment.NewLine;
                    }
                    if (this.downloadData.DatasetName != Constants.strNotAvailable)
                    {
                        Info = Info + "Dataset:  " + this.downloadData.DatasetName;
                    }

                    // The page navigates home only when the message box returns Ok; any other
                    // answer leaves the user on this page.
                    if (VDTMessageBox.VDTMessageBox.Show("Download", strTXTDownloadReady, Info, VDTMessageBoxButtons.OK, VDTMessageBoxImage.OK) == VDTMessageBoxResult.Ok)
                    {
                        objGlobalDPLink.NavigateHome();
                    }
                }
                else
                {
                    DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Error;
                    DownloadVisual.UpdateMessage(StateIcons.Error);
                    DownloadVisual.NewMessage(strTXTDownloadError, StateIcons.Error);
                }
                // Stored after both success and failure, so a negative code such as -1003 or -1004
                // decides which parts the next start leaves out.
                LastDownloadResult = res.ResultState;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Turns worker progress reports into bar values and message lines. UserState carries the
        /// block and the step. Step 1 is the loader, step 3 the software and step 4 the dataset;
        /// any other step gets no prefix. The percentage is shown as percent or, for the wait
        /// blocks, as seconds.
        /// </summary>
        private void DownloadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            ProgressArgs args = (ProgressArgs)e.UserState;

            DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Active;
            BlockIDs ID = (BlockIDs)args.BlockID;

            // Only Download blocks move a bar. Example: block Download, step 3, value 42 sets the
            // software bar to 42 and shows "Package Software : Download ... 42 %".
            if (ID == BlockIDs.Download)
            {
                if (args.CurrentStep == 1)
                    DownloadVisual.ProgressBarLoaderValue = e.ProgressPercentage;

                if (args.CurrentStep == 3)
                    DownloadVisual.ProgressBarSoftwareValue = e.ProgressPercentage;

                if (args.CurrentStep == 4)
                    DownloadVisual.ProgressBarDataSetValue = e.ProgressPercentage;
            }

            // Starts out empty, so reports for steps other than 1, 3 and 4 show their message with
            // no package prefix.
            string StepInformation = "";
            if (args.CurrentStep == 1)
                StepInformation = "Package Loader : ";

            if (args.CurrentStep == 3)
                StepInformation = "Package Software : ";

            if (args.CurrentStep == 4)
                StepInformation = "Package DataSet :";


            // The same pattern is used for each block. On the first report of a block, the
            // previous line is marked OK and a new warning line is added. Later reports of that
            // block overwrite the last line, so a long phase takes up a single line.
            if (ID == BlockIDs.Initialize)
            {
                if (LastDownloadBlockID != ID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.OK);
                    DownloadVisual.NewMessage(StepInformation + strTXTInitialDownload, StateIcons.Warning);
                }
                else
                {
                    DownloadVisual.UpdateMessage(StepInformation + strTXTInitialDownload, StateIcons.Warning);
                }
            }


            // For Restart the reported value is shown as a count in seconds, not as a percentage.
            if (ID == BlockIDs.Restart)
            {
                if (LastDownloadBlockID != ID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.OK);
                    DownloadVisual.NewMessage(StepInformation + strTXTWaitingAfterDownload + e.ProgressPercentage.ToString() + " s", StateIcons.Warning);
                }
                else
                {
                    DownloadVisual.UpdateMessage(StepInformation + strTXTWaitingAfterDownload + e.ProgressPercentage.ToString() + " s", StateIcons.Warning);
                }
            }

            // Wait also shows its value in seconds; it uses the security access waiting text.
            if (ID == BlockIDs.Wait)
            {
                if (LastDownloadBlockID != ID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.OK);
                    DownloadVisual.NewMessage(StepInformation + strTXTWaitingAfterSecurityAcces + e.ProgressPercentage.ToString() + " s", StateIcons.Warning);
                }
                else
                {
                    DownloadVisual.UpdateMessage(StepInformation + strTXTWaitingAfterSecurityAcces + e.ProgressPercentage.ToString() + " s", StateIcons.Warning);
                }
            }

            // Security access shows its value as a percentage.
            if (ID == BlockIDs.SecurityAccess)
            {
                if (LastDownloadBlockID != ID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.OK);
                    DownloadVisual.NewMessage(StepInformation + strTXTSecurityAcces + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
                }
                else
                {
                    DownloadVisual.UpdateMessage(StepInformation + strTXTSecurityAcces + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
                }
            }

            if (ID == BlockIDs.Download)
            {
                if (LastDownloadBlockID != ID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.OK);
                    DownloadVisual.NewMessage(StepInformation + "Download ... " + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
                }
                else
                {
                    DownloadVisual.UpdateMessage(StepInformation + "Download ... " + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
                }
            }

            // Finalize shows no number, only the step prefix and the finishing text.
            if (ID == BlockIDs.Finalize)
            {
                if (LastDownloadBlockID != ID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.OK);
                    DownloadVisual.NewMessage(StepInformation + strTXTFinishDownload, StateIcons.Warning);
                }
                else
                {
                    DownloadVisual.UpdateMessage(StepInformation + strTXTFinishDownload, StateIcons.Warning);
                }
            }

            // Loader_Upgrade shows the upgrade text with a percentage.
            if (ID == BlockIDs.Loader_Upgrade)
            {
                if (LastDownloadBlockID != ID)
                {
                    DownloadVisual.UpdateMessage(StateIcons.OK);
                    DownloadVisual.NewMessage(StepInformation + strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
                }
                else
                {
                    DownloadVisual.UpdateMessage(StepInformation + strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
                }
            }
            // Has to run after all the block checks above, because each check compares the current
            // block with the previous one.
            LastDownloadBlockID = ID;
        }

        /// <summary>
        /// Reacts to the collector's checks by rebuilding the message list. When LoadListReady
        /// becomes true, the list shows the project, part number and prototype warnings that apply
        /// and then a ready line. When WarningHardwareCheck becomes true, the list is replaced by
        /// the hardware error. When LoadListReady becomes false, only the loader warning can
        /// remain.
        /// </summary>
        private void VDTDownload_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "LoadListReady") && (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).LoadListReady))
            {
                DownloadVisual.Clear();

                if (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).WarningProjektCheck)
                {
                    DownloadVisual.NewMessage(strTXTWarningProject, StateIcons.Info);
                }

                if (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).WarningPartNoCheck)
                {
                    DownloadVisual.NewMessage(strTXTWarningPartNumber, StateIcons.Info);
                }

                if (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).WarningPrototypCheck)
                {
                    DownloadVisual.NewMessage(strTXTWarningPrototyp, StateIcons.Info);
                }
                // The ready line is added even when warnings are shown above it; they are
                // informational only and do not block the download.
                DownloadVisual.NewMessage("Ready to Load", StateIcons.Info);


            }
            else if ((e.PropertyName == "WarningHardwareCheck") && (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).WarningHardwareCheck))
            {
                DownloadVisual.Clear();
                DownloadVisual.NewMessage(strTXTWarningHardware, StateIcons.Error);
            }



            // This test stays separate from the chain above because it covers LoadListReady going
            // false, which the first branch excludes.
            if ((e.PropertyName == "LoadListReady") && (!((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).LoadListReady))
            {
                DownloadVisual.Clear();

                if (((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).WarningLoaderCheck)
                {
                    DownloadVisual.NewMessage(strTXTWarningLoader, StateIcons.Info);
                }
            } 
        }

        /// <summary>
        /// Lets the user pick a software hex file starting in the software pool folder, with the
        /// collector's filter. A file is accepted only if its name is found in the filter text. If
        /// so, it is copied into the pool and the dataset path is handed to the collector again.
        /// Exceptions are logged and go no further.
        /// </summary>
        private void DownloadVisual_SoftwareSelection(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = "*.hex";
            dlg.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware;
            dlg.Filter = ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).FileOpenFilterSoftware;
            try
            {
                // ShowDialog returns true only when the user confirms a file, so cancelling the
                // dialog does nothing.
                if (dlg.ShowDialog() == true)
                {
                    // Builds 27 versions of the filter text: one with each '*' removed and one for
                    // each lowercase letter a to z put in place of every '*'. Each wildcard thus
                    // stands for no character or one lowercase letter.
                    string filter = dlg.Filter.Replace("*","");
                    filter = filter.Trim();
                    string filter_a = dlg.Filter.Replace("*", "a");
                    filter_a = filter_a.Trim();
                    string filter_b = dlg.Filter.Replace("*", "b");
                    filter_b = filter_b.Trim();
                    string filter_c = dlg.Filter.Replace("*", "c");
                    filter_c = filter_c.Trim();
                    string filter_d = dlg.Filter.Replace("*", "d");
                    filter_d = filter_d.Trim();
                    string filter_e = dlg.Filter.Replace("*", "e");
                    filter_e = filter_e.Trim();
                    string filter_f = dlg.Filter.Replace("*", "f");
                    filter_f = filter_f.Trim();
                    string filter_g = dlg.Filter.Replace("*", "g");
                    filter_g = filter_g.Trim();
                    string filter_h = dlg.Filter.Replace("*", "h");
                    filter_h = filter_h.Trim();
                    string filter_i = dlg.Filter.Replace("*", "i");
                    filter_i = filter_i.Trim();
                    string filter_j = dlg.Filter.Replace("*", "j");
                    filter_j = filter_j.Trim();
                    string filter_k = dlg.Filter.Replace("*", "k");
                    filter_k = filter_k.Trim();
                    string filter_l = dlg.Filter.Replace("*", "l");
                    filter_l = filter_l.Trim();
                    string filter_m = dlg.Filter.Replace("*", "m");
                    filter_m = filter_m.Trim();
                    string filter_n = dlg.Filter.Replace("*", "n");
                    filter_n = filter_n.Trim();
                    string filter_o = dlg.Filter.Replace("*", "o");
                    filter_o = filter_o.Trim();
                    string filter_p = dlg.Filter.Replace("*", "p");
                    filter_p = filter_p.Trim();
                    string filter_q = dlg.Filter.Replace("*", "q");
                    filter_q = filter_q.Trim();
                    string filter_r = dlg.Filter.Replace("*", "r");
                    filter_r = filter_r.Trim();
                    string filter_s = dlg.Filter.Replace("*", "s");
                    filter_s = filter_s.Trim();
                    string filter_t = dlg.Filter.Replace("*", "t");
                    filter_t = filter_t.Trim();
                    string filter_u = dlg.Filter.Replace("*", "u");
                    filter_u = filter_u.Trim();
                    string filter_v = dlg.Filter.Replace("*", "v");
                    filter_v = filter_v.Trim();
                    string filter_w = dlg.Filter.Replace("*", "w");
                    filter_w = filter_w.Trim();
                    string filter_x = dlg.Filter.Replace("*", "x");
                    filter_x = filter_x.Trim();
                    string filter_y = dlg.Filter.Replace("*", "y");
                    filter_y = filter_y.Trim();
                    string filter_z = dlg.Filter.Replace("*", "z");
                    filter_z = filter_z.Trim();

                    // The file name must appear in at least one of these versions. IndexOf is
                    // case-sensitive here. Example: filter "ABC*.hex" and file "ABCd.hex" match
                    // through the 'd' version, while "ABCD.hex" or "ABCde.hex" match none of them.
                    if ((filter.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_a.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_b.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_c.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_d.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_e.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_f.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_g.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_h.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_i.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_j.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_k.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_l.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_m.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_n.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_o.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_p.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_q.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_r.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_s.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_t.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_u.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_v.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_w.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_x.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_y.IndexOf(Path.GetFileName(dlg.FileName)) >= 0) ||
                        (filter_z.IndexOf(Path.GetFileName(dlg.FileName)) >= 0))
                    {
                        // Copy File to local Pool first
                        try
                        {
                            // A file already in the pool is never overwritten. A failed copy is
                            // only logged, and the selection carries on.
                            string strSource = dlg.FileName;
                            string strDestination = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware, Path.GetFileName(strSource));
                            if (!File.Exists(strDestination))
                            {
                                File.Copy(strSource, strDestination);
                            }
                        }
                        catch (Exception ex)
                        {
                            objLogger.Log(ex);
                        }
                        ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).SelectedDataSetFile = this.DataSetFilename;
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }


        /// <summary>
        /// Lets the user pick a loader file starting in the loader pool folder. Unlike the software
        /// picker, the file name must appear word for word in the filter text; '*' is not replaced.
        /// After a copy into the loader pool, the collector gets the full path that was chosen in
        /// the dialog.
        /// </summary>
        private void DownloadVisual_LoaderSelection(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = "*.hex";
            dlg.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathLoader;
            dlg.Filter = ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).FileOpenFilterLoader;
            try
            {
                if (dlg.ShowDialog() == true)
                {
                    // A chosen file whose name is not in the filter text is ignored without any
                    // message.
                    if (dlg.Filter.IndexOf(Path.GetFileName(dlg.FileName)) >= 0)
                    {
                        // Copy File to local Pool first
                        try
                        {
                            string strSource = dlg.FileName;
                            // The copy goes into the loader pool folder and keeps the source file
                            // name; an existing file of that name is left as it is.
                            string strDestination = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathLoader, Path.GetFileName(strSource));
                            if (!File.Exists(strDestination))
                            {
                                File.Copy(strSource, strDestination);
                            }
                        }
                        catch (Exception ex)
                        {
                            objLogger.Log(ex);
                        }

                        ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).RequestedLoaderFile = dlg.FileName;
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// The two check handlers copy the full forced download option straight into the collector,
        /// so the collector always holds the current state of the check box.
        /// </summary>
        private void DownloadVisual_FullForcedDownloadUnChecked(object sender, RoutedEventArgs e)
        {
            ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).ForcedFullDownload = false;
        }

        private void DownloadVisual_FullForcedDownloadChecked(object sender, RoutedEventArgs e)
        {
            ((DIWADownloadDataCollectorUDS)this.Resources["DownloadDataCollection"]).ForcedFullDownload = true;
        }

        /// <summary>
        /// Leaves the page through the global link, the same way a confirmed success summary does.
        /// </summary>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
    }
}
