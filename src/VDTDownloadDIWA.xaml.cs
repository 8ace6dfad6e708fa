/*
 * Drives the download of a loader, a software image and a data set to a connected ECU from a WPF
 * page, keeping the user informed through the DownloadVisual control. On load the page wires its
 * events, fills the shared DIWADownloadDataCollector resource with the ECU identification and the
 * data set file it was created with, and resets the progress bars. A download click collects the
 * requested contents from that collector into a DownloadObject and runs Communication.Download on
 * a BackgroundWorker. Progress reports drive three progress bars and a running message list. On
 * completion the page stores the result code, and the next click uses it to skip parts already
 * sent. The BackgroundWorkerIsBusy resource is cleared while a run is active and set again when it
 * ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.ComponentModel;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Settings;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.Sound;
using VDT.ApplicationFramework;

using VDT.Localization;

namespace CallaRel.Pages
{
    /// <summary>
    /// Methodenklasse die für alle Datasets verwendet wird.
    /// Die Methodklasse arbeitet mit der Ressource 
    /// VDT.Localization\Resources\Messages.resx.
    /// </summary>
    public partial class VDTDownloadDIWA : VDTPage
    {
        #region member variables

        /// <summary>
        /// Data set file passed to the constructor; handed to the collector on load and again after
        /// a software file is chosen.
        /// </summary>
        private string DataSetFilename;
        /// <summary>
        /// These German defaults apply only until GetMessageTexts replaces them with localized
        /// resource strings when the page loads.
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

        /// <summary>
        /// ResultState of the previous run, 0 before any run and after a run that gave no result;
        /// the values -1003 and -1004 make the next download skip the loader, or the loader and the
        /// software.
        /// </summary>
        private int LastDownloadResult;
        /// <summary>
        /// A new worker is created on each download click, so handlers never pile up on a reused
        /// instance.
        /// </summary>
        private BackgroundWorker DownloadWorker;
        /// <summary>
        /// Built on the UI thread before the worker starts, read by DoWork on the worker thread,
        /// and read again by the completion handler for the success summary.
        /// </summary>
        private DownloadObject downloadData;
        /// <summary>
        /// Block of the last progress report, used to decide whether a report opens a new message
        /// line or updates the current one.
        /// </summary>
        private BlockIDs LastDownloadBlockID;
        /// <summary>
        /// Trimmed copies of these contents go into downloadData; each is set to the empty string
        /// when its part is not sent in a run.
        /// </summary>
        private string SoftwareHex = "";
        private string DataSetHex = "";
        private string LoaderHex = "";

        #endregion

        #region constructor
        /// <summary>
        ///Initialisiert eine neue Instanz der VDTDownload Klasse.
        /// </summary>
        public VDTDownloadDIWA(string dataSetFilename)
        {
            // Builds the XAML tree, including the DownloadDataCollection and BackgroundWorkerLock
            // resources that the handlers below look up in this.Resources.
            this.InitializeComponent();
            // Only stored here; it reaches the collector once the page has loaded and its
            // resources exist.
            this.DataSetFilename = dataSetFilename;
        }

        #endregion

        #region methods

        #region events

        /// <summary>
        /// Behandelt das Loaded-Ereignis der Seite.
        /// Initialisierung bei Parameterübergabe an diese Seite.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Lesen wird Ressourcen für Texte in anderer Sprache
            GetMessageTexts();

            // Fenstertitel mit Parameter pflegen
            VDTPage.objGlobalDPLink.WindowTitle = this.objAppInfo.ApplicationName + " - " + this.Title;
            // Whenever the communication state changes, the ECU identification shown on the page
            // is read again.
            VDTPage.objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);

            // Events binden; the DownloadVisual handlers are detached first so each stays attached
            // only once.
            this.DownloadVisual.LoaderSelection -= new RoutedEventHandler(DownloadVisual_LoaderSelection);
            this.DownloadVisual.LoaderSelection += new RoutedEventHandler(DownloadVisual_LoaderSelection);
            this.DownloadVisual.SoftwareSelection -= new RoutedEventHandler(DownloadVisual_SoftwareSelection);
            this.DownloadVisual.SoftwareSelection += new RoutedEventHandler(DownloadVisual_SoftwareSelection);
            this.DownloadVisual.Download -= new RoutedEventHandler(DownloadVisual_Download);
            this.DownloadVisual.Download += new RoutedEventHandler(DownloadVisual_Download);
            this.DownloadVisual.FullForcedDownloadChecked -= new RoutedEventHandler(DownloadVisual_FullForcedDownloadChecked);
            this.DownloadVisual.FullForcedDownloadChecked += new RoutedEventHandler(DownloadVisual_FullForcedDownloadChecked);
            this.DownloadVisual.FullForcedDownloadUnChecked -= new RoutedEventHandler(DownloadVisual_FullForcedDownloadUnChecked);
            this.DownloadVisual.FullForcedDownloadUnChecked += new RoutedEventHandler(DownloadVisual_FullForcedDownloadUnChecked);
            ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(VDTDownload_PropertyChanged);

            // Runs before the data set file is assigned, so the collector already holds the
            // current ECU identification when it receives the file.
            GetIdentificationFromGlobalObject();
            ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).SelectedDataSetFile = this.DataSetFilename;

            // Fortschrittsanzeige zurücksetzen
            this.DownloadVisual.ProgressBarLoaderValue = 0;
            this.DownloadVisual.ProgressBarSoftwareValue = 0;
            this.DownloadVisual.ProgressBarDataSetValue = 0;

            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;

            // Set on the page first and then copied to the global link, so the shared help button
            // opens this page's help.
            base.HelpPage = "WindowDownload.html";
            VDTPage.objGlobalDPLink.HelpPage = this.HelpPage;
        }

        /// <summary>
        /// Texte für die Meldungen von den zugehörigen Ressource einlesen.
        /// </summary>
        private void GetMessageTexts()
        {
            // Looks the keys up for the current UI culture in the Messages resources of the
            // localization assembly.
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            // ResourceManager.GetString returns null for a key it cannot find, so a missing entry
            // replaces the German default with null rather than keeping it.
            this.strTXTCheckCommunication = rm.GetString("ComCheck");
            this.strTXTDownloadError = rm.GetString("DownloadError");
            this.strTXTDownloadReady = rm.GetString("DownloadSuccess");
            this.strTXTInitialDownload = rm.GetString("DownloadInit");
            this.strTXTFinishDownload = rm.GetString("DownloadFinish");
            this.strTXTUpgradeDownload = rm.GetString("EcuUpgrade");
            this.strTXTWarningPartNumber = rm.GetString("Warn_PartNr");
            this.strTXTWarningProject = rm.GetString("Warn_Project");
            this.strTXTWarningPrototyp = rm.GetString("Warn_Prototype");
            this.strTXTWarningHardware = rm.GetString("Warn_HW");
            this.strTXTWaitingAfterDownload = rm.GetString("ComWaitingAfterReset");
            this.strTXTWaitingAfterSecurityAcces = rm.GetString("WaitingSecurityAcc"); 
            this.strTXTSecurityAcces = rm.GetString("SecurityAcc");
        }

        /// <summary>
        /// Behandelt die Änderung des Kommunikationszustands.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            // The ECU fields are refreshed only while the link reports Connected with available
            // ECU information; otherwise the previous values stay on screen.
            GetIdentificationFromGlobalObject();
        }

        /// <summary>
        /// Versucht Steuergerätinformationen aus dem Objekt "objGlobalDPLink.CommunicationEcuInformation" auszulesen.
        /// Initialisiert diese bei Erfolg auf der aktuellen Seite.
        /// </summary>
        private void GetIdentificationFromGlobalObject()
        {
            // Any exception while reading the global link is logged and swallowed, leaving the
            // collector with whatever values it had.
            try
	        { 
                // Both conditions must hold; after a disconnect nothing is cleared, and the last
                // known loader, software, hardware and data set names remain.
                if (VDT.ApplicationFramework.VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.Connected && VDT.ApplicationFramework.VDTPage.objGlobalDPLink.CommunicationEcuInformation.Available) 
                {
                    ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).ActualInECULoaderName = VDTPage.objGlobalDPLink.CommunicationEcuInformation.Loader;
                    ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).ActualInECUSoftwareName = VDTPage.objGlobalDPLink.CommunicationEcuInformation.Software.Trim();
                    ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).ActualInECUHardwareName = Transformer.GetHardwareString(VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp);
                    ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).ActualInECUDataSetName = VDTPage.objGlobalDPLink.CommunicationEcuInformation.Dataset;
                }
            }
            catch (Exception exc) 
            {
                this.objLogger.Log(exc);
            }
        }

        /// <summary>
        /// Behandelt das Click-Ereignis zum Download.
        /// Starten des BackgroundWorker Prozess. Wird einmalig ausgeführt.
        /// Wird innerhalb des Prozesses keine fehlfreie Download-Initialisierung festgestellt, so wird der Ladeprozess abgebrochen.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void DownloadVisual_Download(object sender, RoutedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;

            // NoCommand differs from the real blocks, so the first progress report of this run
            // always starts a new message line instead of overwriting one from the previous run.
            this.LastDownloadBlockID = BlockIDs.NoCommand;
            // A fresh object per run, so no content or name from an earlier run is carried into
            // this one.
            downloadData = new DownloadObject();

            // After a run that ended with -1003, the loader bar is shown as complete if a loader
            // was requested, and the software and data set bars restart at 0.
            if (LastDownloadResult == -1003)
            {
                DownloadVisual.ProgressBarDataSetValue = 0;
                if (((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).LoadLoader)
                    DownloadVisual.ProgressBarLoaderValue = 100;
                DownloadVisual.ProgressBarSoftwareValue = 0;

                DownloadVisual.Clear();
                // Whatever the previous result, the message list is cleared and starts with the
                // communication check line in the working state.
                DownloadVisual.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.WARNING;
                DownloadVisual.NewMessage(this.strTXTCheckCommunication, ZenririxDiagnosticThemes.StateIcons.WORKING);
            }
            else if (LastDownloadResult == -1004)
            {
                // After -1004, both the loader and the software bars are shown as complete when
                // they were requested, and only the data set bar restarts.
                DownloadVisual.ProgressBarDataSetValue = 0;
                if (((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).LoadLoader)
                    DownloadVisual.ProgressBarLoaderValue = 100;
                if (((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).LoadSoftware)
                    DownloadVisual.ProgressBarSoftwareValue = 100;

                DownloadVisual.Clear();
                DownloadVisual.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.WARNING;
                DownloadVisual.NewMessage(this.strTXTCheckCommunication, ZenririxDiagnosticThemes.StateIcons.WORKING);
            }
            else
            {
                // Any other previous result, including 0 and successful codes, starts a full run
                // with all three bars at 0.
                DownloadVisual.ProgressBarDataSetValue = 0;
                DownloadVisual.ProgressBarLoaderValue = 0;
                DownloadVisual.ProgressBarSoftwareValue = 0;

                DownloadVisual.Clear();
                DownloadVisual.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.WARNING;
                DownloadVisual.NewMessage(this.strTXTCheckCommunication, ZenririxDiagnosticThemes.StateIcons.WORKING);

            }

            // Lesen der Daten
            if  (((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).LoadLoader && (LastDownloadResult != -1003) && (LastDownloadResult != -1004))
            {
                // Only reached when a loader is requested and the previous result was neither
                // -1003 nor -1004; for example, after -1003 LoaderHex becomes empty and
                // downloadData gets no loader.
                LoaderHex = ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).RequestedLoaderContent;
                // Leading and trailing whitespace is stripped from the content before it is handed
                // to Communication.Download.
                downloadData.Loader = LoaderHex.Trim();
                downloadData.LoaderName = ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).RequestedLoaderName;
            }
            else
                LoaderHex = "";
            
            // The software is skipped only after -1004; after -1003 it is sent again, together
            // with the data set.
            if (((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).LoadSoftware && (LastDownloadResult != -1004))
            {
                SoftwareHex = ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).RequestedSoftwareContent;
                downloadData.Software = SoftwareHex.Trim();
                downloadData.SoftwareName = ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).RequestedSoftwareName;
            }
            else 
                SoftwareHex = "";
            
            // Unlike the loader and the software, the data set is read whenever LoadDataSet is
            // set, whatever the previous result was.
            if (((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).LoadDataSet)
            {
                DataSetHex = ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).SelectedDataSetContent;
                downloadData.DataSet = DataSetHex.Trim();
                // The selected data set name serves both as the download identifier and as the
                // name listed in the success summary.
                downloadData.DownloadIndetifier = ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).SelectedDataSetName;
                downloadData.DatasetName = ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).SelectedDataSetName;
            }
            else
                DataSetHex = "";

            // BackgroundWorker initialisieren
            DownloadWorker = new BackgroundWorker();
            // Without this flag BackgroundWorker.ReportProgress throws an
            // InvalidOperationException, and the progress handler below would never run.
            DownloadWorker.WorkerReportsProgress = true;

            // BackgroundWorker.Download generiern
            DownloadWorker.ProgressChanged += new ProgressChangedEventHandler(DownloadWorker_ProgressChanged);
            // Both handlers are raised on the UI thread that started the worker, which lets them
            // touch DownloadVisual directly.
            DownloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadWorker_RunWorkerCompleted);
            DownloadWorker.DoWork += new DoWorkEventHandler(DownloadWorker_DoWork);

            // BackgroundWorker.Download starten
            DownloadWorker.RunWorkerAsync();
        }
        
        /// <summary>
        /// Behandelt das DoWork-Ereignis des DownloadWorker.
        /// Der Download wird im Hintergrund ausgeführt, damit die
        /// Benutzeroberfläche nicht blockiert wird.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void DownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker is handed to Download so the communication layer can report progress
            // through it.
            BackgroundWorker worker = sender as BackgroundWorker;
            Communication DownloadWorkerProcess = null;
            DownloadWorkerProcess = new Communication();
            
            // Whatever Download returns becomes e.Result; an exception thrown here reaches the
            // completion handler as e.Error instead.
            e.Result = DownloadWorkerProcess.Download(worker, downloadData, true, true);
        }

        /// <summary>
        /// DownloadWorkerCompleted-Ereignis behandeln.
        /// Bei erfolgreichem Download wird eine Meldung ausgegeben und
        /// anschließend zur Startseite navigiert.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;

            // Any exception during completion handling is logged, and the page stays as it is.
            try
            {          
                    // The sound plays before the outcome is checked, so it marks every completion,
                    // successful or not.
                    PlaySounds.PlayInform();

                    // If e.Result is not a CommunicationResult, or DoWork threw, the error message
                    // is shown and the next download is a full run.
                    CommunicationResult work = (e.Error == null) ? e.Result as CommunicationResult : null;
                    // Reading e.Result when e.Error is set throws a TargetInvocationException, so
                    // the error case is checked before the result is used.
                    if (work == null)
                    {
                        if (e.Error != null)
                            this.objLogger.Log(e.Error);
                        DownloadVisual.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.DISABLE;
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.DISABLE);
                        DownloadVisual.NewMessage(this.strTXTDownloadError, ZenririxDiagnosticThemes.StateIcons.DISABLE);
                        // Resetting to 0 means the next click sends every requested part again.
                        this.LastDownloadResult = 0;
                        return;
                    }

                    // Zero and positive ResultState values count as success; negative values, such
                    // as -1003 or -1004, count as failure.
                    if (work.ResultState >= 0)
                    {
                        DownloadVisual.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.SUCCESSFUL;
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.SUCCESSFUL);
                        DownloadVisual.NewMessage(this.strTXTDownloadReady, ZenririxDiagnosticThemes.StateIcons.SUCCESSFUL);

                        VDTMessageBox.VDTMessageBox messageBox = new VDTMessageBox.VDTMessageBox();
                        string content = "";

                        // A summary line is added for each part whose name differs from
                        // strNotAvailable; for example, with only a data set sent, the box shows
                        // just the Dataset line.
                        if (downloadData.LoaderName != VDT.BasicApplicationLayer.Defines.Constants.strNotAvailable)
                            content = content + "Loader:   " + downloadData.LoaderName + Environment.NewLine;
                        if (downloadData.SoftwareName != VDT.BasicApplicationLayer.Defines.Constants.strNotAvailable)
                            content = content + "Software: " + downloadData.SoftwareName + Environment.NewLine;
                        if (downloadData.DatasetName != VDT.BasicApplicationLayer.Defines.Constants.strNotAvailable)
                            content = content + "Dataset:  " + downloadData.DatasetName;

                        // The page returns to the start page only when the user confirms the box
                        // with OK.
                        if (VDTMessageBox.VDTMessageBox.Show("Download", this.strTXTDownloadReady, content, VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.OK) == VDTMessageBox.VDTMessageBoxResult.Ok)
                            VDTPage.objGlobalDPLink.NavigateHome();
                    }
                    else
                    {
                        // Any negative result shows the generic error text; the specific code is
                        // not displayed, only kept for the next run.
                        DownloadVisual.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.DISABLE;
                        DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.DISABLE);
                        DownloadVisual.NewMessage(this.strTXTDownloadError, ZenririxDiagnosticThemes.StateIcons.DISABLE);
                    }

                    // Stored for success and failure alike, so a failing -1003 or -1004 decides
                    // which parts the next click resends.
                    this.LastDownloadResult = work.ResultState;
            }
            catch (Exception exc)
            {
                // This also covers a failed cast or a failing message box; the lock has already
                // been released above.
                this.objLogger.Log(exc);
            }
        }

        /// <summary>
        /// Behandelt das ProgressChanged-Ereignis.
        /// Initialisierung der Anzeige für die Initialisierung der Fortschrittsanzeige.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void DownloadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is expected to be a ProgressArgs; any other object makes this cast throw
            // inside the UI-thread handler.
            ProgressArgs progressArg = (ProgressArgs)e.UserState;
            // The communication indicator shows waiting on every report, whichever block it comes
            // from.
            DownloadVisual.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.WAITING;

            // BlockID arrives as a number and is cast to BlockIDs to select which message and bar
            // to update.
            BlockIDs currIdendifier = (BlockIDs)progressArg.BlockID;
            if (currIdendifier == BlockIDs.Download)
            {
                // During the Download block, step 1 feeds the loader bar, step 3 the software bar
                // and step 4 the data set bar; other steps move no bar.
                if (progressArg.CurrentStep == 1)
                    DownloadVisual.ProgressBarLoaderValue = e.ProgressPercentage;

                if (progressArg.CurrentStep == 3)
                    DownloadVisual.ProgressBarSoftwareValue = e.ProgressPercentage;

                if (progressArg.CurrentStep == 4)
                    DownloadVisual.ProgressBarDataSetValue = e.ProgressPercentage;
            }

            // The prefix names the package by step number; for step 2 or any step other than 1, 3
            // and 4 the message has no prefix.
            string MessagePacket = "";
            if (progressArg.CurrentStep == 1)
                MessagePacket = "Package Loader : ";

            if (progressArg.CurrentStep == 3)
                MessagePacket = "Package Software : ";

            if (progressArg.CurrentStep == 4)
                MessagePacket = "Package DataSet :";


            if (currIdendifier == BlockIDs.InitializePackage)
            {
                // When the block changes, the previous line is marked successful and a new line is
                // added; otherwise the current line is rewritten. Reports SecurityAccess 40,
                // SecurityAccess 100, Download 5 give one line updated from 40 to 100 %, then a
                // new Download line.
                if (LastDownloadBlockID != currIdendifier)
                {
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.SUCCESSFUL);
                    DownloadVisual.NewMessage(MessagePacket + this.strTXTInitialDownload, ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
                else
                    DownloadVisual.UpdateMessage(MessagePacket + this.strTXTInitialDownload, ZenririxDiagnosticThemes.StateIcons.WORKING);
            }
            // For the waiting blocks the progress value is printed with " s", so the text shows it
            // as a number of seconds, such as "... 12 s".
            if (currIdendifier == BlockIDs.WaitingAfterReset)
            {
                if (LastDownloadBlockID != currIdendifier)
                {
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.SUCCESSFUL);
                    DownloadVisual.NewMessage(MessagePacket + this.strTXTWaitingAfterDownload + e.ProgressPercentage.ToString() + " s", ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
                else
                {
                    DownloadVisual.UpdateMessage(MessagePacket + this.strTXTWaitingAfterDownload + e.ProgressPercentage.ToString() + " s", ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
            }
            if (currIdendifier == BlockIDs.WaitingAfterSecurityAccess)
            {
                if (LastDownloadBlockID != currIdendifier)
                {
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.SUCCESSFUL);
                    DownloadVisual.NewMessage(MessagePacket + this.strTXTWaitingAfterSecurityAcces + e.ProgressPercentage.ToString() + " s", ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
                else
                {
                    DownloadVisual.UpdateMessage(MessagePacket + this.strTXTWaitingAfterSecurityAcces + e.ProgressPercentage.ToString() + " s", ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
            }
            // Security access progress is shown as a percentage; the same new-line-or-update rule
            // applies.
            if (currIdendifier == BlockIDs.SecurityAccess)
            {
                if (LastDownloadBlockID != currIdendifier)
                {
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.SUCCESSFUL);
                    DownloadVisual.NewMessage(MessagePacket + this.strTXTSecurityAcces + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
                else
                {
                    DownloadVisual.UpdateMessage(MessagePacket + this.strTXTSecurityAcces + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
            }
            
            // Only this block prints the hard-coded "Download ... " text instead of a localized
            // one.
            if (currIdendifier == BlockIDs.Download)
            {
                if (LastDownloadBlockID != currIdendifier)
                {
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.SUCCESSFUL);
                    DownloadVisual.NewMessage(MessagePacket + "Download ... " + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
                else
                    DownloadVisual.UpdateMessage(MessagePacket + "Download ... " + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.WORKING);
            }

            // The finalize message carries no number; repeated reports just rewrite the same line.
            if (currIdendifier == BlockIDs.FinalizePackage)
            {
                if (LastDownloadBlockID != currIdendifier)
                {
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.SUCCESSFUL);
                    DownloadVisual.NewMessage(MessagePacket + this.strTXTFinishDownload, ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
                else
                    DownloadVisual.UpdateMessage(MessagePacket + this.strTXTFinishDownload, ZenririxDiagnosticThemes.StateIcons.WORKING);
            }

            // Upgrade progress is shown as a percentage; like the other blocks, it is matched by a
            // separate if, so exactly one branch fits a given block.
            if (currIdendifier == BlockIDs.UpgradeDownload)
            {
                if (LastDownloadBlockID != currIdendifier)
                {
                    DownloadVisual.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.SUCCESSFUL);
                    DownloadVisual.NewMessage(MessagePacket + this.strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.WORKING);
                }
                else
                    DownloadVisual.UpdateMessage(MessagePacket + this.strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.WORKING);
            }

            // Stored after the branches so the next report can compare its block with this one.
            LastDownloadBlockID = currIdendifier;
        }
        
        /// <summary>
        /// Eigenschaftswert-Ereignisse behandeln.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        void VDTDownload_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both the property name and its current value are checked; the list is rebuilt only
            // when the load list has just become ready.
            if (e.PropertyName == "LoadListReady" && ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).LoadListReady)
            {
                DownloadVisual.Clear();

                // Project, part number and prototype warnings use the OK icon and are listed above
                // the ready line, so they inform without changing the outcome.
                if (((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).WarningProjektCheck)
                    DownloadVisual.NewMessage(this.strTXTWarningProject, ZenririxDiagnosticThemes.StateIcons.OK);
             
                if (((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).WarningPartNoCheck)
                    DownloadVisual.NewMessage(this.strTXTWarningPartNumber, ZenririxDiagnosticThemes.StateIcons.OK);
                
                if (((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).WarningPrototypCheck)
                    DownloadVisual.NewMessage(this.strTXTWarningPrototyp,ZenririxDiagnosticThemes.StateIcons.OK);


                // This text is fixed and is not taken from the localized resources.
                DownloadVisual.NewMessage("Ready to Load", ZenririxDiagnosticThemes.StateIcons.OK);

            }
            else if (e.PropertyName == "WarningHardwareCheck" && ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).WarningHardwareCheck)
            {
                // A hardware warning clears the list and shows only this message, with the
                // disabled icon.
                DownloadVisual.Clear();
                DownloadVisual.NewMessage(this.strTXTWarningHardware, ZenririxDiagnosticThemes.StateIcons.DISABLE);
            }

            // Checked separately from the branches above; when the load list stops being ready,
            // the message list is emptied.
            if (e.PropertyName == "LoadListReady" && !((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).LoadListReady)
            {
                DownloadVisual.Clear();
            }
        }
        
        /// <summary>
        /// Behandelt das Click-Ereignis zur Software Auswahl.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void DownloadVisual_SoftwareSelection(object sender, RoutedEventArgs e)
        {
            // The dialog opens in the configured software folder and uses the filter text supplied
            // by the collector.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = "*.hex";
            dialog.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware;
            dialog.Filter = ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).FileOpenFilterSoftware;

            try
            {
                // ShowDialog returns a nullable bool; the cast and the comparison proceed only
                // when the user confirmed a file.
                if ((bool)dialog.ShowDialog() == true)
                {
                    // Entries 0 to 26 are filled from the filter text, each with every asterisk
                    // replaced by nothing or by one of the letters a to z.
                    string[] atrFilterArray = new string[30];
                    // With a filter of "Software|*.hex", entry 0 is "Software|.hex", entry 1
                    // "Software|a.hex" and entry 24 "Software|x.hex".
                    atrFilterArray[0] = dialog.Filter.Replace("*", "").Trim();
                    atrFilterArray[1] = dialog.Filter.Replace("*", "a").Trim();
                    atrFilterArray[2] = dialog.Filter.Replace("*", "b").Trim();
                    atrFilterArray[3] = dialog.Filter.Replace("*", "c").Trim();
                    atrFilterArray[4] = dialog.Filter.Replace("*", "d").Trim();
                    atrFilterArray[5] = dialog.Filter.Replace("*", "e").Trim();
                    atrFilterArray[6] = dialog.Filter.Replace("*", "f").Trim();
                    atrFilterArray[7] = dialog.Filter.Replace("*", "g").Trim();
                    atrFilterArray[8] = dialog.Filter.Replace("*", "h").Trim();
                    atrFilterArray[9] = dialog.Filter.Replace("*", "i").Trim();
                    atrFilterArray[10] = dialog.Filter.Replace("*", "j").Trim();
                    atrFilterArray[11] = dialog.Filter.Replace("*", "k").Trim();
                    atrFilterArray[12] = dialog.Filter.Replace("*", "l").Trim();
                    atrFilterArray[13] = dialog.Filter.Replace("*", "m").Trim();
                    atrFilterArray[14] = dialog.Filter.Replace("*", "n").Trim();
                    atrFilterArray[15] = dialog.Filter.Replace("*", "o").Trim();
                    atrFilterArray[16] = dialog.Filter.Replace("*", "p").Trim();
                    atrFilterArray[17] = dialog.Filter.Replace("*", "q").Trim();
                    atrFilterArray[18] = dialog.Filter.Replace("*", "r").Trim();
                    atrFilterArray[19] = dialog.Filter.Replace("*", "s").Trim();
                    atrFilterArray[20] = dialog.Filter.Replace("*", "t").Trim();
                    atrFilterArray[21] = dialog.Filter.Replace("*", "u").Trim();
                    atrFilterArray[22] = dialog.Filter.Replace("*", "v").Trim();
                    atrFilterArray[23] = dialog.Filter.Replace("*", "w").Trim();
                    atrFilterArray[24] = dialog.Filter.Replace("*", "x").Trim();
                    atrFilterArray[25] = dialog.Filter.Replace("*", "y").Trim();
                    atrFilterArray[26] = dialog.Filter.Replace("*", "z").Trim();

                    // The chosen file name must appear as a substring of at least one entry; for
                    // example, "a.hex" is found in "Software|a.hex", while "ab.hex" matches none
                    // of them.
                    if (atrFilterArray[0].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[1].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[2].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[3].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[4].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[5].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[6].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[7].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[8].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[9].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[10].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[11].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[12].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[13].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[14].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[15].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[16].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[17].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[18].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[19].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[20].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[21].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[22].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[23].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[24].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[25].IndexOf(Path.GetFileName(dialog.FileName)) >= 0 ||
                        atrFilterArray[26].IndexOf(Path.GetFileName(dialog.FileName)) >= 0)
                    {
                        try
                        {
                            string sSourceFilePath = dialog.FileName;
                            // The file is copied under its own name into the configured software
                            // folder.
                            string sTargetFilePath = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware, Path.GetFileName(sSourceFilePath));
                            // An existing file of that name is kept and never overwritten.
                            if (!File.Exists(sTargetFilePath))
                            {
                                File.Copy(sSourceFilePath, sTargetFilePath);
                            }

                           
                        }
                        catch (Exception exc)
                        {
                            // A failed copy is only logged; the selection still goes on and the
                            // collector is updated.
                            this.objLogger.Log(exc);
                        }

                        ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).SelectedDataSetFile = DataSetFilename;
                    }
                }
            }
            catch (Exception exc)
            {
                this.objLogger.Log(exc);
            }
        }

        /// <summary>
        /// Behandelt das Click-Ereignis zur Loader Auswahl.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void DownloadVisual_LoaderSelection(object sender, RoutedEventArgs e)
        {
            // The same pattern as the software selection, but the configured loader folder and
            // loader filter are used.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = "*.hex";
            dialog.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathLoader;
            dialog.Filter = ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).FileOpenFilterLoader;

            try
            {
                // Only a single check is made here: the chosen file name must appear literally in
                // the filter text, without any asterisk substitution.
                if ((bool)dialog.ShowDialog() == true && dialog.Filter.IndexOf(Path.GetFileName(dialog.FileName)) >= 0)
                {
                    try
                    {
                        // The collector receives this source path, not the path of the copy in the
                        // loader folder.
                        string sSourceFilePath = dialog.FileName;
                        string sTargetFilePath = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathLoader, Path.GetFileName(sSourceFilePath));
                        if (!File.Exists(sTargetFilePath))
                        {
                            File.Copy(sSourceFilePath, sTargetFilePath);
                        }
                        
                    }
                    catch (Exception exc)
                    {
                        this.objLogger.Log(exc);
                    }
                    ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).RequestedLoaderFile = dialog.FileName;
                }
            }
            catch (Exception exc)
            {
                // This also logs failures from ShowDialog or from the filter check.
                this.objLogger.Log(exc);
            }
        }

        /// <summary>
        /// Behandelt das Ereignis bei Deaktivierung 'vollständigem Download' erzwingen.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void DownloadVisual_FullForcedDownloadUnChecked(object sender, RoutedEventArgs e)
        {
            ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).ForcedFullDownload = false;

        }
        
        /// <summary>
        /// Ckeck-Ereignisse aktivier ein 'vollständigen Download' erzwingen.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void DownloadVisual_FullForcedDownloadChecked(object sender, RoutedEventArgs e)
        {
            ((DIWADownloadDataCollector)this.Resources["DownloadDataCollection"]).ForcedFullDownload = true;
        }

        /// <summary>
        /// Behandelt das Click-Ereignis zur Startseite der Anwendung.
        /// </summary>
        /// <param name="sender">Die Ereignisnachricht.</param>
        /// <param name="e">Die bereitgestellten Daten.</param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the start page through the shared global link, the same call used after a
            // confirmed successful download.
            VDTPage.objGlobalDPLink.NavigateHome();
        }
        
        #endregion

        #endregion
    }
}
