/*
 * Lets the user pick a software file and run a DIWA3 download of software and dataset without
 * blocking the UI. On load the page localizes its texts, wires the DownloadVisual events and
 * passes the constructor data to the DIWA3DownloadDataCollector resource. When Download is
 * pressed, StartDownload builds a DownloadObject from the collector, marks the
 * BackgroundWorkerLock resource as busy and starts a BackgroundWorker. The worker calls
 * Communication.Download; its progress reports drive the message list and both progress bars, and
 * its completion frees the lock and shows the result. LastDownloadResult carries each run's
 * outcome into the next start, where -1004 leaves the software part out.
 */
#region usings

using System;
using System.ComponentModel;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using VDT.Localization.Resources;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using ZenririxDiagnosticThemes;
using CallaRel.VDTMessageBox;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.Settings;
using VDT.BasicApplicationLayer.Sound;

#endregion

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTDownloadDIWA3.xaml
    /// </summary>
	public partial class VDTDownloadDIWA3 : VDTPage
	{
        #region private data
        /// <summary>
        /// Default texts, used until GetMessageTexts replaces them from the Messages resources when
        /// the page loads.
        /// </summary>
        private string strTXTCheckCommunication = "Prüfe Kommunikation ...";
        private string strTXTDownloadError = "Fehler! Download konnte nicht durchgeführt werden ...";
        private string strTXTDownloadRecoveryError = "Recovery fehlgeschlagen. Der Recovery-Mode muss neu initialisiert werden.";
        private string strTXTDownloadReady = "Download erfolgreich durchgeführt.";
        private string strTXTInitialDownload = "Initialisiere Download ...";
        private string strTXTFinishDownload = "Finalisiere Download ...";
        private string strTXTUpgradeDownload = "ECU internal Upgrade ...";
        private string strTXTWarningPartNumber = "Die PartNumber ist für dieses Fahrzeug unzulässig!";
        private string strTXTWarningProject = "Dieser Datensatz ist nicht für dieses Produkt konzipiert";
        private string strTXTWarningPrototyp = "Dieser Datensatz hat eine Prototyp-Kennung!";
        private string strTXTWarningHardware = "Dieser Datensatz ist nicht für diese Steuerung vorgesehen!";

        /// <summary>
        /// The waiting and security-access texts get a number with " s" or " %" appended in
        /// DownloadWorker_ProgressChanged.
        /// </summary>
        private string strTXTWaitingAfterDownload = "Wartezeit nach ECU-Reset läuft ... ";
        private string strTXTWaitingAfterSecurityAcces = "Security Access Verriegelungszeit läuft ... ";
        private string strTXTSecurityAcces = "Security Access wird durchgeführt ... ";
        /// <summary>
        /// Shown when a progress report arrives with percentage 0 and block ID -1.
        /// </summary>
        private string strTXTIgnitionOnOff = "Zündung On Off ...  Wartezeit bis 30 sec";

        /// <summary>
        /// Constructor arguments are held here until VDTPage_Loaded forwards them to the collector
        /// through SetDatSet.
        /// </summary>
        private string strActualECUNumber = "";
        private string strecuSachnummer = "";
        private string strRequestedSoftwareName = "";
        private string strECUSoftwareName = "";
        private string strDatasetName = "";
        private string strDataSetContent = "";
        private string strOEMInfo = "";
        private string strVehicleInfo = "";
        private string strEngineInfo = "";
        private string strTransmissionInfo = "";
        private bool bDataSetIsInECU = false;
        private bool bDataSetIsPrototyp = false;
        /// <summary>
        /// Hold the hex content read in the last StartDownload, reset to "" when that part is not
        /// loaded.
        /// </summary>
        private string SoftwareHex = "";
        private string DataSetHex = "";

        /// <summary>
        /// Created on the first StartDownload and reused for later runs, so its handlers are
        /// attached only once.
        /// </summary>
        private BackgroundWorker DownloadWorker = null;

        // DownloadInfo data
        private DownloadObject downloadData = null;
        /// <summary>
        /// Block ID of the previous progress report; ProgressChanged compares against it to choose
        /// between adding a new message line and rewriting the last one.
        /// </summary>
        private BlockIDs LastDownloadBlockID;
        /// <summary>
        /// ResultState of the previous run, or 0 after a worker exception; StartDownload reads it
        /// to decide whether the software part is sent again.
        /// </summary>
        private int LastDownloadResult = 0;

        #endregion

        #region construction

        /// <summary>
        /// DIWA3 download - software selection, download of software and dataset
        /// </summary>
        public VDTDownloadDIWA3(string NewECUSachnummer, string ActualECUSachnummer, string RequestedSoftwareName,
                                 string ECUSoftware, string DatasetName, string DataSetContent,
                                 bool DataSetIsInECU, bool DataSetIsPrototyp, string OEMInfo, string VehicleInfo, string EngineInfo, string TransmissionInfo)
		{
			// Builds the XAML elements and resources; the constructor only stores its arguments,
			// and the collector is filled later in VDTPage_Loaded.
			this.InitializeComponent();

            // NewECUSachnummer goes to strecuSachnummer and ActualECUSachnummer to
            // strActualECUNumber; SetDatSet later receives the new number first.
            this.strActualECUNumber = ActualECUSachnummer;
            this.strecuSachnummer = NewECUSachnummer;
            this.strRequestedSoftwareName = RequestedSoftwareName;
            this.strECUSoftwareName = ECUSoftware;
            this.strDatasetName = DatasetName;
            this.strDataSetContent = DataSetContent;
            this.strOEMInfo = OEMInfo;
            this.strVehicleInfo = VehicleInfo;
            this.strEngineInfo = EngineInfo;
            this.strTransmissionInfo = TransmissionInfo;
            this.bDataSetIsInECU = DataSetIsInECU;
            this.bDataSetIsPrototyp = DataSetIsPrototyp;
		}

        #endregion

        #region event handler

        /// <summary>
        /// Message texts are loaded before anything else, so every message posted afterwards uses
        /// the localized strings.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();
            // set window title
            VDTPage.objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + base.Title;
            // register event handler for VDTVisuals; detached first so each stays attached only once
            DownloadVisual.SoftwareSelection -= DownloadVisual_SoftwareSelection;
            DownloadVisual.SoftwareSelection += DownloadVisual_SoftwareSelection;
            DownloadVisual.Download -= DownloadVisual_Download;
            DownloadVisual.Download += DownloadVisual_Download;
            DownloadVisual.FullForcedDownloadChecked -= DownloadVisual_FullForcedDownloadChecked;
            DownloadVisual.FullForcedDownloadChecked += DownloadVisual_FullForcedDownloadChecked;
            DownloadVisual.FullForcedDownloadUnChecked -= DownloadVisual_FullForcedDownloadUnChecked;
            DownloadVisual.FullForcedDownloadUnChecked += DownloadVisual_FullForcedDownloadUnChecked;

            // get DownloadDataCollection
            DIWA3DownloadDataCollector dlCol = (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector);
            // The collector resource gets all constructor data here, with the ECU software name as
            // the last argument rather than in constructor order.
            dlCol.SetDatSet(strecuSachnummer, strActualECUNumber, strRequestedSoftwareName, strDatasetName, strDataSetContent,  
                        bDataSetIsInECU, bDataSetIsPrototyp, strOEMInfo, strVehicleInfo, strEngineInfo, strTransmissionInfo, this.strECUSoftwareName);

            // set first visible ProgBar
            DownloadVisual.ProgressBarSoftwareValue = 0;
            // Both bars start empty each time the page loads.
            DownloadVisual.ProgressBarDataSetValue = 0;

            // set help page ..
            this.HelpPage = @"WindowDownload.html";
            // Publishes the page's help file to the shared link so the host's help shows this
            // page.
            VDTPage.objGlobalDPLink.HelpPage = this.HelpPage;
        }

        /// <summary>
        /// Each text is looked up by key in the Messages resource for the current UI culture; a key
        /// that is not found yields null, which then overwrites the default text. The warning texts
        /// are loaded here too.
        /// </summary>
        private void GetMessageTexts()
        {
            // The base name has to match the resource embedded in the Messages assembly, otherwise
            // GetString throws MissingManifestResourceException.
            ResourceManager msgs = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);
            this.strTXTCheckCommunication = msgs.GetString("ComCheck");
            this.strTXTDownloadError = msgs.GetString("DownloadError");
            this.strTXTDownloadReady = msgs.GetString("DownloadSuccess");
            this.strTXTInitialDownload = msgs.GetString("DownloadInit");
            this.strTXTFinishDownload = msgs.GetString("DownloadFinish");
            this.strTXTUpgradeDownload = msgs.GetString("EcuUpgrade");
            this.strTXTWarningPartNumber = msgs.GetString("Warn_PartNr");
            this.strTXTWarningProject = msgs.GetString("Warn_Project");
            this.strTXTWarningPrototyp = msgs.GetString("Warn_Prototype");
            this.strTXTWarningHardware = msgs.GetString("Warn_HW");

            this.strTXTWaitingAfterDownload = msgs.GetString("ComWaitingAfterReset");
            this.strTXTWaitingAfterSecurityAcces = msgs.GetString("WaitingSecurityAcc");
            this.strTXTSecurityAcces = msgs.GetString("SecurityAcc");
            this.strTXTDownloadRecoveryError = msgs.GetString("ErrorRecovery");
            this.strTXTIgnitionOnOff = msgs.GetString("Download_Ignition");
        }

        /// <summary>
        /// Returns to the start page through the shared navigation link.
        /// </summary>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            VDTPage.objGlobalDPLink.NavigateHome();
        }

        /// <summary>
        /// Opens a file dialog in the configured software folder with the collector's filter,
        /// copies the chosen file into that folder, and hands the selected path to the collector.
        /// </summary>
        private void DownloadVisual_SoftwareSelection(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Extension used when the user types a name without one.
            dlg.DefaultExt = "*.hex";

            // initialize directory
            dlg.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathE200Software;
            // The collector supplies the filter, and the check below also searches it for the
            // chosen file name.
            dlg.Filter = (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).FileOpenFilterSoftware;
            try
            {
                // ShowDialog returns bool?, so only an explicit true counts. The file is also
                // accepted only if its name occurs literally in the filter string; any other file
                // is ignored without a message.
                if (dlg.ShowDialog() == true && dlg.Filter.IndexOf(System.IO.Path.GetFileName(dlg.FileName)) >= 0)
                {
                    // A failed copy is only logged, and the selection below still goes ahead.
                    try
                    {
                        // E60 - requested software file has name problem
                        // copy file to pathE200Software location
                        // Zielverzeichnis
                        string strSrcFilename = dlg.FileName;
                        // Target is the software folder plus the chosen file name; if the user
                        // picked a file from that same folder, source and target are equal and the
                        // existence check skips the copy.
                        string strDesFilename = System.IO.Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathE200Software, System.IO.Path.GetFileName(strSrcFilename));

                        // An existing file of the same name is never overwritten.
                        if (!System.IO.File.Exists(strDesFilename))
                        {
                            System.IO.File.Copy(strSrcFilename, strDesFilename);
                        }
                    }
                    catch (Exception err)
                    {
                        // Logged only; the collector still receives the original path, not the
                        // copy.
                        objLogger.Log(err);
                    }

                    // this variable is linked to the downloadobject in xaml file  and the event is routed
                    (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).RequestedSoftwareFile = dlg.FileName;
                }
            }
            catch (Exception err)
            {
                // Catches failures from the dialog itself and from the collector assignment.
                objLogger.Log(err);
            }
        }

        /// <summary>
        /// Mirrors the unchecked box into the collector's ForcedFullDownload flag.
        /// </summary>
        private void DownloadVisual_FullForcedDownloadUnChecked(object sender, RoutedEventArgs e)
        {
            (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).ForcedFullDownload = false;
        }

        /// <summary>
        /// Mirrors the checked box into the collector's ForcedFullDownload flag.
        /// </summary>
        private void DownloadVisual_FullForcedDownloadChecked(object sender, RoutedEventArgs e)
        {
            (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).ForcedFullDownload = true;
        }

        /// <summary>
        /// Download button handler; all preparation happens in StartDownload.
        /// </summary>
        private void DownloadVisual_Download(object sender, RoutedEventArgs e)
        {
            // start background worker
            StartDownload();
        }

        #endregion

        #region methods
        /// <summary>
        /// Start downloadprocedure -> backgroundWorker
        /// </summary>
        private void StartDownload()
        {
            
            // init backgroundworker
            if (DownloadWorker == null)
            {
                // create backgroundworker
                DownloadWorker = new BackgroundWorker();
                // Required for ReportProgress; without it the worker's progress calls throw
                // InvalidOperationException.
                DownloadWorker.WorkerReportsProgress = true;

                // Attached only here, when the worker is created, so repeated downloads do not run
                // each handler more than once.
                DownloadWorker.DoWork += new DoWorkEventHandler(DownloadWorker_DoWork);
                DownloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadWorker_RunWorkerCompleted);
                DownloadWorker.ProgressChanged += new ProgressChangedEventHandler(DownloadWorker_ProgressChanged);
            }

            // create new object 
            downloadData = new DownloadObject();

            // Block logic controls
           (base.Resources["BackgroundWorkerLock"] as BackgroundWorkerIsBusy).IsFree = false;
            // Forgets the last block of the previous run, so the first report of the new run is
            // compared against 0 and not against the old run's final block.
            LastDownloadBlockID = 0;

            // Bars are zeroed for every start, whatever the previous result was.
            DownloadVisual.ProgressBarSoftwareValue = 0;
            DownloadVisual.ProgressBarDataSetValue = 0;

            // init messages depenting on actual properties in DownloadVisual
            if (LastDownloadResult == -1003)
            {
                DownloadVisual.ProgressBarDataSetValue = 0;
                DownloadVisual.ProgressBarSoftwareValue = 0;

                DownloadVisual.Clear();
                DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Start;
                DownloadVisual.NewMessage(this.strTXTCheckCommunication, StateIcons.Runing);
            }


            // After -1004 the software bar is not zeroed again here. Every other value reaches the
            // else branch, which zeroes both bars, clears the visual and posts the
            // communication-check line.
            if (LastDownloadResult == -1004)
            {
                DownloadVisual.ProgressBarDataSetValue = 0;

                DownloadVisual.Clear();
                DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Start;
                DownloadVisual.NewMessage(this.strTXTCheckCommunication, StateIcons.Runing);
            }
            else
            {
                DownloadVisual.ProgressBarDataSetValue = 0;
                DownloadVisual.ProgressBarSoftwareValue = 0;

                DownloadVisual.Clear();
                DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Start;
                DownloadVisual.NewMessage(this.strTXTCheckCommunication, StateIcons.Runing);
            }

            // get data for software CM
            if ((base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).LoadSoftware && LastDownloadResult != -1004)
            {
                // Software content and name come from the collector; the content is trimmed before
                // it goes into downloadData.
                SoftwareHex = (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).RequestedSoftwareContent;

                downloadData.Software = SoftwareHex.Trim();
                downloadData.SoftwareName = (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).RequestedSoftwareName;
            }
            else if ((base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).LoadSoftware && LastDownloadResult == -1004)
            {
                // software part is not downloaded again
                DownloadVisual.ProgressBarSoftwareValue = 100;
                // After a -1004 result the software part is not put into downloadData; Software
                // stays as the new DownloadObject left it, and only the dataset is sent.
                SoftwareHex = "";
            }
            else
                SoftwareHex = "";

            // get data for dataset CM
            if ((base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).LoadDataSet)
            {
                // The dataset content is read from the collector whenever LoadDataSet is set,
                // independent of the previous result.
                DataSetHex = (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).SelectedDataSetContent;

                // Dataset payload is the trimmed ECU number, a "|" and the trimmed hex; for
                // example "123" and "ABC " give "123|ABC".
                downloadData.DataSet = (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).SelectedDataSetECUSachnummer.Trim() + "|" + DataSetHex.Trim();
                downloadData.DatasetName = (base.Resources["DownloadDataCollection"] as DIWA3DownloadDataCollector).SelectedDataSetName;
            }
            else
                DataSetHex = "";

            // Start Backgroundworker 
            DownloadWorker.RunWorkerAsync();

        }

        #endregion

        #region DownloadWorker

        // called at RunWorkerAsync ...
        private void DownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs always secondary thread
            BackgroundWorker worker = sender as BackgroundWorker;
            // A new Communication object is used for each run, on the worker thread.
            Communication dl = null;

            dl = new Communication();
            // The worker is passed so Download can report progress; its return value becomes
            // e.Result, which RunWorkerCompleted reads as a CommunicationResult.
            e.Result = dl.Download(worker, downloadData, true, true);
        }

        // called if DoWork finished
        private void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (base.Resources["BackgroundWorkerLock"] as BackgroundWorkerIsBusy).IsFree = true;

            // Runs on the UI thread. The lock is released before anything else, so a later
            // exception in this handler cannot leave it busy.
            try
            {
                // The inform sound plays for success and failure alike.
                PlaySounds.PlayInform();
                if (e.Error != null)
                {
                    objLogger.Log(e.Error);
                    DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Error;
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Error);
                    DownloadVisual.NewMessage(this.strTXTDownloadError, ZenririxDiagnosticThemes.StateIcons.Error);
                    // After an exception the stored result returns to 0, so the next start sends
                    // the software part again.
                    LastDownloadResult = 0;
                    return;
                }
                // If DoWork threw, the error state is shown above and e.Result is not read.
                CommunicationResult result = e.Result as CommunicationResult;

                // A ResultState of zero or more counts as success.
                if (result.ResultState >= 0)
                {
                    DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Ready;
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Finished);
                    DownloadVisual.NewMessage(this.strTXTDownloadReady, ZenririxDiagnosticThemes.StateIcons.Finished);

                    // Notification about successful download
                    VDTMessageBox.VDTMessageBox box = new CallaRel.VDTMessageBox.VDTMessageBox();
                    // show messagebox
                    string text = "";
                    // The box lists only the parts whose names differ from
                    // Constants.strNotAvailable.
                    if (this.downloadData.SoftwareName != Constants.strNotAvailable)
                        text += "Software: " + this.downloadData.SoftwareName + Environment.NewLine;
                    if (this.downloadData.DatasetName != Constants.strNotAvailable)
                        text += "Dataset:  " + this.downloadData.DatasetName;


                    // After OK is confirmed the page navigates home, so a successful download ends
                    // the page.
                    VDTMessageBoxResult msgBoxresult = VDTMessageBox.VDTMessageBox.Show("Download E200",
                                                                     this.strTXTDownloadReady,
                                                                     text,
                                                                     VDTMessageBoxButtons.OK,
                                                                     VDTMessageBoxImage.OK);
                    if (msgBoxresult == VDTMessageBoxResult.Ok)
                    {
                        VDTPage.objGlobalDPLink.NavigateHome();
                    }

                }
                else
                {
                    // Any negative result shows the error state. Only -1013 also opens a message
                    // box with the recovery text and navigates home on OK; other errors keep the
                    // page open for a retry.
                    DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Error;
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Error);
                    DownloadVisual.NewMessage(this.strTXTDownloadError, ZenririxDiagnosticThemes.StateIcons.Error);

                    // show messagebox
                    if (result.ResultState == -1013)
                    {
                        VDTMessageBoxResult msgBoxresult = VDTMessageBox.VDTMessageBox.Show("Download E200",
                                                            this.strTXTDownloadError,
                                                            this.strTXTDownloadRecoveryError,
                                                            VDTMessageBoxButtons.OK,
                                                            VDTMessageBoxImage.Error);
                        if (msgBoxresult == VDTMessageBoxResult.Ok)
                        {
                            VDTPage.objGlobalDPLink.NavigateHome();
                        }
                    }
                }

                // The stored result steers the next StartDownload; for example -1004 makes the
                // next run skip the software part.
                LastDownloadResult = result.ResultState;
            }
            catch (Exception err)
            {
                objLogger.Log(err);
            }
        }

        // called if BackgroundWorker uses ProgressChanged
        private void DownloadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread for every ReportProgress call. UserState must be a
            // ProgressArgs, otherwise the cast throws and is only logged.
            try
            {
                ProgressArgs args = (ProgressArgs)e.UserState;

                // state of process is alway running
                DownloadVisual.CommunicationVisualState = CommunicationVisualStates.Running;
                // The raw block ID is cast to BlockIDs so it can be compared with the enum members
                // below.
                BlockIDs BlID = (BlockIDs)args.BlockID;

                // info handling
                if (e.ProgressPercentage == 0 && args.BlockID == -1)
                {
                    // A report with percentage 0 and block -1 marks the current line finished and
                    // adds the ignition message.
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Finished);
                    DownloadVisual.NewMessage(strTXTIgnitionOnOff, ZenririxDiagnosticThemes.StateIcons.Runing);
                }
                
                // prog bar handling
                if ((BlID == BlockIDs.Software || BlID == BlockIDs.Finish))
                {
                    // The bars only move during Software or Finish blocks: step 3 feeds the
                    // software bar and step 4 the dataset bar.
                    if (args.CurrentStep == 3) // Software
                        DownloadVisual.ProgressBarSoftwareValue = e.ProgressPercentage;

                    if (args.CurrentStep == 4) // Dataset
                        DownloadVisual.ProgressBarDataSetValue = e.ProgressPercentage;
                }

                // info-text prefix
                string strPrefix = "";
                // The prefix depends only on the step: 1, 3 and 4 get a package label, and any
                // other step gets none.
                if (args.CurrentStep == 1)
                    strPrefix = "Package Loader : ";
                if (args.CurrentStep == 3)
                    strPrefix = "Package Software : ";
                if (args.CurrentStep == 4)
                    strPrefix = "Package DataSet :";


                // download procedure start
                if (BlID == BlockIDs.Initialize)
                {
                    // NEW MESSAGE -> prog bar neu -> alles neu einsortieren
                    if (this.LastDownloadBlockID != BlID)
                    {
                        // A change of block marks the previous line finished and opens a new one.
                        // For example, Software reports of 10, 20 and 30 add one line "Package
                        // Software : Download ... 10 %", which the next two reports rewrite to 20
                        // % and 30 %.
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Finished);
                        DownloadVisual.NewMessage(strPrefix + this.strTXTInitialDownload, ZenririxDiagnosticThemes.StateIcons.Runing);
                    }
                    // Text der letzen Meldung ersetzen
                    else
                        DownloadVisual.UpdateMessage(strPrefix + this.strTXTInitialDownload, ZenririxDiagnosticThemes.StateIcons.Runing);

                }
                else if (BlID == BlockIDs.U_WaitingAfterDownload)
                {
                    // NEW MESSAGE -> prog bar neu -> alles neu einsortieren
                    if (this.LastDownloadBlockID != BlID)
                    {
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Finished);
                        // For waiting blocks the percentage field carries seconds, shown with "
                        // s".
                        DownloadVisual.NewMessage(strPrefix + this.strTXTWaitingAfterDownload + e.ProgressPercentage.ToString() + " s", ZenririxDiagnosticThemes.StateIcons.Runing);
                    }
                    // Text der letzen Meldung ersetzen
                    else
                        DownloadVisual.UpdateMessage(strPrefix + this.strTXTWaitingAfterDownload + e.ProgressPercentage.ToString() + " s", ZenririxDiagnosticThemes.StateIcons.Runing);
                }
                else if (BlID == BlockIDs.U_WaitingAfterSecurityAcces)
                {
                    // NEW MESSAGE -> prog bar neu -> alles neu einsortieren
                    if (this.LastDownloadBlockID != BlID)
                    {
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Finished);
                        DownloadVisual.NewMessage(strPrefix + this.strTXTWaitingAfterSecurityAcces + e.ProgressPercentage.ToString() + " s", ZenririxDiagnosticThemes.StateIcons.Runing);
                    }
                    // Text der letzen Meldung ersetzen
                    else
                        DownloadVisual.UpdateMessage(strPrefix + this.strTXTWaitingAfterSecurityAcces + e.ProgressPercentage.ToString() + " s", ZenririxDiagnosticThemes.StateIcons.Runing);
                }
                else if (BlID == BlockIDs.U_SecurityAccess)
                {
                    // NEW MESSAGE -> prog bar neu -> alles neu einsortieren
                    if (this.LastDownloadBlockID != BlID)
                    {
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Finished);
                        // Security access progress is shown as a percentage.
                        DownloadVisual.NewMessage(strPrefix + this.strTXTSecurityAcces + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Runing);
                    }
                    // Text der letzen Meldung ersetzen
                    else
                        DownloadVisual.UpdateMessage(strPrefix + this.strTXTSecurityAcces + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Runing);
                }


                else if (BlID == BlockIDs.Software)
                {
                    // NEW MESSAGE -> prog bar neu -> alles neu einsortieren
                    if (this.LastDownloadBlockID != BlID)
                    {
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Finished);
                        DownloadVisual.NewMessage(strPrefix + "Download ... " + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Runing);
                    }
                    // Text der letzen Meldung ersetzen
                    else
                        DownloadVisual.UpdateMessage(strPrefix + "Download ... " + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Runing);
                }
                else if (BlID == BlockIDs.Finish)
                {
                    // NEW MESSAGE -> prog bar neu -> alles neu einsortieren
                    if (this.LastDownloadBlockID != BlID)
                    {
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Finished);
                        // The finish text carries no number; repeated Finish reports only rewrite
                        // the same line.
                        DownloadVisual.NewMessage(strPrefix + this.strTXTFinishDownload, ZenririxDiagnosticThemes.StateIcons.Runing);
                    }
                    // Text der letzen Meldung ersetzen
                    else
                        DownloadVisual.UpdateMessage(strPrefix + this.strTXTFinishDownload, ZenririxDiagnosticThemes.StateIcons.Runing);
                }
                else if (BlID == BlockIDs.Upgrade)
                {
                    // NEW MESSAGE -> prog bar neu -> alles neu einsortieren
                    if (this.LastDownloadBlockID != BlID)
                    {
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Finished);
                        // The upgrade text shows the percentage reported by the worker.
                        DownloadVisual.NewMessage(strPrefix + this.strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Runing);
                    }
                    // Text der letzen Meldung ersetzen
                    else
                        DownloadVisual.UpdateMessage(strPrefix + this.strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Runing);
                }


                // Stored after every handled report, including blocks with no branch above, so
                // returning to an earlier block later starts a fresh line.
                this.LastDownloadBlockID = BlID;
            }
            catch (Exception err)
            {
                // If a report throws, the rest of its handling is skipped and LastDownloadBlockID
                // keeps its previous value.
                objLogger.Log(err);
            }
        }
        #endregion

    }
}
