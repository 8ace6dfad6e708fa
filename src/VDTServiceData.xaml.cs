/*
 * Code-behind for a WPF page that reads service data from a connected ECU, lets the user edit it
 * in the TheServiceData control and writes it back; it also reads transmission data from TIM and
 * handles templates and ECU files. Reading, the TIM read and writing each run on their own lazily
 * created BackgroundWorker. All three share the IsFree flag of the BackgroundWorkerLock resource:
 * each start method takes it before RunWorkerAsync and each completed handler frees it, so only
 * one runs at a time. Progress reports from the read and write workers drive UploadNewsTicker on
 * the UI thread. DataChanged sets an unsaved flag, which a successful write, ECU-file save or
 * full-template save clears and which navigation away checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Win32;
using System.IO;
using System.Resources;
using System.Security.Permissions;
using VDT.DiagnosticLayer.ServiceData;
using VDT.DiagnosticLayer.TIMFunctions;
using VDT.DiagnosticLayer.Defines;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.Sound;
using VDT.BasicApplicationLayer.Settings;
using VDT.Localization;
using VDT.DiagnosticLayer.ECUFile;
using System.Diagnostics.CodeAnalysis;
using ZenririxDiagnosticThemes;
using CallaRel.VDTMessageBox;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTServiceData.xaml
    /// </summary>
    public partial class VDTServiceData : VDTPage
    {
        /// <summary>
        /// Localized message texts for the news ticker and dialogs. GetMessageTexts assigns them
        /// when the page loads, so the fields without an initializer are null only until then.
        /// </summary>
        string strTXTCheckCommunication;
        string strTXTReadBlock1;
        string strTXTrelevantECUs;
        string strTXTstartUploadTo;

        string strTXTReadBlock2;
        string strTXTReadBlock3;
        string strTXTReadBlock4;

        string strTXTUploadError;

        string strTXTReadSDReady;
        string strTXTReadSDError;
        string strTXTWriteSDError;
        string strTXTWriteSDReady;

        string strTXTCheckHexFile;
        string strTXTDownloadReady;
        string strTXTInitialDownload;
        string strTXTFinishDownload;
        string strTXTUpgradeDownload;
        string strTXTWaitingAfterDownload;
        string strTXTWaitingAfterSecurityAccess;
        string strTXTSecurityAcces;
        /// <summary>
        /// GetMessageTexts replaces these German initializers. ResourceManager.GetString returns
        /// null for a key it cannot find, so a missing resource leaves null here rather than the
        /// initializer.
        /// </summary>
        string strTXTRestartDownload = "Download Versuch wird gestartet ... ";
        string strTXTUDSnotSupported = "Service Daten via UDS werden derzeit nicht unterstützt!";
        string strTXTPathNotSupported = "Kunden Information können nur im Standard Pfad gespeichert werden.";
        string strTXTDownloadNotPossibleWithouUpload = "Achtung! Service Daten können nur nach erfolgreichem Lesen geschrieben werden!";

        string strTXTReadTIMData = "Getriebedaten aus TIM werden ermittelt ...";
        string strTXTReadTIMError = "TIM Daten konnten nicht ermittelt werden!";
        string strTXTReadTIMSuccess = "TIM Daten erfolgreich übernommen!";

        string strTXTWriteDeniedUpload = "Die Servicedaten wurden nicht vom Steuergerät gelesen!";
        string strTXTWriteDeniedValueMissing = "Es sind nicht alle Pflichtfelder ausgefüllt!";

        /// <summary>
        /// GetMessageTexts does not assign strTXTEOLRead or strTXTEOLWrite. These initializers are
        /// therefore the texts the write ticker shows for the EOL backup and restore blocks.
        /// </summary>
        string strTXTEOLRead = "Backup EOL configuration ... ";
        string strTXTEOLWrite = "Restore EOL configuration ... ";

        string strTXTECUFileReadyOK = "ECU-File erfolgreich eingelesen ... ";
        string strTXTECUFileReadyError = "ECU-File konnte nicht eingelesen werden ... ";
        
        string strTXTECUFileSaveOK = "ECU-File erfolgreich gespeichert ... ";
        string strTXTECUFileSaveError = "ECU-File konnte nicht gespeichert werden ... ";

        /// <summary>
        /// Title and text of the Yes/No prompt that NavigationService_Navigating shows while
        /// changes are unsaved.
        /// </summary>
        string TXTCloseWindowTitle = "Fenster schließen";
        string TXTCloseWindowMessage = "Achtung! Ungespeicherte Daten gehen verloren. ";
        /// <summary>
        /// Passed to TheServiceData.GetHexContent in DoDownload along with the request for the hex
        /// content.
        /// </summary>
        string TXTHexErrorWindowTitle = "Fehler in den Service Daten";
        string TXTHexErrorWindowMessage = "Die Service Daten sind zu lang für den Speicher im Steuergerät. Bitte entfernen Sie einige Einträge.";

        /// <summary>
        /// Unsaved-changes flag. TheServiceData_DataChanged sets it, and ClearMessageBoxRequest
        /// resets it after a successful write or ECU-file save and inside SaveFullTemplate.
        /// NavigationService_Navigating asks before leaving while it is true.
        /// </summary>
        bool bSavetyMessageRequested = false;

        /// <summary>
        /// Hex lines to write. DoDownload builds them on the UI thread before DownloadWorker
        /// starts, DownloadWorker_DoWork reads them, and DownloadWorker_RunWorkerCompleted replaces
        /// them with an empty list.
        /// </summary>
        private List<string> HexContentList = new List<string>();


        public VDTServiceData()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when the page is loaded. The shared lock is freed first so the automatic read at
        /// the end can start. The texts are loaded before the ticker lines and handlers below use
        /// them.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;

            // Must come before every ticker message below, because those read the fields filled
            // here.
            GetMessageTexts();

            objGlobalDPLink.WindowTitle = (objAppInfo.ApplicationName + " - " + this.Title);

            // After clearing, the hint about reading before writing is the only ticker line until
            // an operation starts.
            UploadNewsTicker.Clear();

            UploadNewsTicker.NewMessage(strTXTDownloadNotPossibleWithouUpload, ZenririxDiagnosticThemes.StateIcons.Arrow);
            WriteDeniedUploadMissing.Text = strTXTWriteDeniedUpload;
            WriteDeniedValueMissing.Text = strTXTWriteDeniedValueMissing;

            // The help page is set on both the page and the global link, so both point at the same
            // file.
            this.HelpPage = "WindowServiceService.html";
            objGlobalDPLink.HelpPage = this.HelpPage;

            // NavigationService_Navigating removes this handler again, together with DataChanged
            // below, once the page is actually left.
            NavigationService.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(NavigationService_Navigating);

            TheServiceData.DataChanged += new EventHandler(TheServiceData_DataChanged);

            // A new Global instance is created only to read CommunicationState. The read starts
            // automatically only when it reports ConnectedECU; otherwise the user starts it from
            // the button or menu.
            if (new VDT.ApplicationFramework.Global().CommunicationState == CommunicationState.ConnectedECU)
            {
                DoUpload();
            }
        }

        /// <summary>
        /// Guards leaving the page. A navigation whose target is another VDTServiceData page passes
        /// without any check. For any other target, including null content, the user is asked only
        /// while bSavetyMessageRequested is true. An exception here is logged and the navigation
        /// then goes on.
        /// </summary>
        private void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                if (e.Content == null || e.Content.GetType() != typeof(CallaRel.Pages.VDTServiceData))
                {
                    if (bSavetyMessageRequested)
                    {
                        // No is the default result, so the preselected answer keeps the page and
                        // its edits.
                        MessageBoxResult rv = MessageBox.Show(TXTCloseWindowMessage, TXTCloseWindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        if (rv == MessageBoxResult.No)
                        {
                            // Cancelling keeps both handlers subscribed, so the next attempt to
                            // leave asks again.
                            e.Cancel = true;
                        }
                        else
                        {
                            // Leaving for good. Removing the handlers stops this page from vetoing
                            // later navigations of the shared NavigationService. A newly created
                            // delegate removes the earlier one because delegates compare equal by
                            // target and method.
                            NavigationService.Navigating -= new System.Windows.Navigation.NavigatingCancelEventHandler(NavigationService_Navigating);
                            TheServiceData.DataChanged -= new EventHandler(TheServiceData_DataChanged);
                        }
                    }
                    else
                    {
                        // With no unsaved changes, the handlers are removed without asking.
                        NavigationService.Navigating -= new System.Windows.Navigation.NavigatingCancelEventHandler(NavigationService_Navigating);
                        TheServiceData.DataChanged -= new EventHandler(TheServiceData_DataChanged);
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }    
        }

        /// <summary>
        /// Fills the text fields from the Messages resources of VDT.Localization. GetString(name)
        /// looks up the current UI culture and falls back to the neutral resources.
        /// </summary>
        private void GetMessageTexts()
        {
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            this.TXTCloseWindowTitle = rm.GetString("Close");
            this.TXTCloseWindowMessage = rm.GetString("CloseUnsaved");

            this.strTXTCheckCommunication = rm.GetString("ComCheck");
            this.strTXTReadBlock1 = rm.GetString("M_ReadFram");
            this.strTXTrelevantECUs = rm.GetString("M_NrOfEcus");
            this.strTXTstartUploadTo = rm.GetString("M_UploadStart");
            this.strTXTReadBlock2 = rm.GetString("M_ReadIdent");
            this.strTXTReadBlock3 = rm.GetString("M_ReadEventMem");
            this.strTXTReadBlock4 = rm.GetString("M_UploadFinish");
            this.strTXTUploadError = rm.GetString("M_ErrorRead");

            this.strTXTReadSDReady = rm.GetString("M_ReadDataReady");
            this.strTXTReadSDError = rm.GetString("M_ReadDataError");
            this.strTXTWriteSDError = rm.GetString("M_WriteNA");
            this.strTXTWriteSDReady = rm.GetString("M_SDok");

            this.strTXTCheckHexFile = rm.GetString("M_CheckHex");
            this.strTXTDownloadReady = rm.GetString("M_DownloadOK");
            this.strTXTInitialDownload = rm.GetString("M_DownloadBegin");
            this.strTXTFinishDownload = rm.GetString("M_DownloadEnd");
            this.strTXTUpgradeDownload = rm.GetString("EcuUpgrade");
            this.strTXTWaitingAfterDownload = rm.GetString("M_WaitAfterDownload");

            this.strTXTWaitingAfterSecurityAccess = rm.GetString("M_WaitAfterSecAcc");
            this.strTXTSecurityAcces = rm.GetString("M_SecurityAcc");

            // From here on, each assignment replaces a field initializer; the two EOL texts are
            // not set at all.
            this.strTXTRestartDownload = rm.GetString("M_StartDownload");
            this.strTXTUDSnotSupported = rm.GetString("M_NoSDperUDS");
            this.strTXTPathNotSupported = rm.GetString("M_SaveTemplate");
            this.strTXTDownloadNotPossibleWithouUpload = rm.GetString("M_ReadbeforeWrite");

            this.strTXTReadTIMData = rm.GetString("M_ReadTIM");
            this.strTXTReadTIMError = rm.GetString("M_TIMerror");
            this.strTXTReadTIMSuccess = rm.GetString("M_TIMok");

            this.strTXTWriteDeniedUpload = rm.GetString("M_NoRead");
            this.strTXTWriteDeniedValueMissing = rm.GetString("M_FieldBlank");

            this.strTXTECUFileReadyOK = rm.GetString("ECUFile_Read");
            this.strTXTECUFileReadyError = rm.GetString("ECUFile_Faulty");

            this.strTXTECUFileSaveOK = rm.GetString("ECUFile_Saved");
            this.strTXTECUFileSaveError = rm.GetString("ECUFile_FaultyMessage");
                                        
            TXTHexErrorWindowTitle = rm.GetString("ECUFile_CantSave");
            TXTHexErrorWindowMessage = rm.GetString("Error_TooLong");
        }

        #region Upload
        /// <summary>
        /// Created on the first DoUpload and reused afterwards, so its three handlers are attached
        /// only once.
        /// </summary>
        private BackgroundWorker UploadWorker;
        /// <summary>
        /// Starts reading the service data. Nothing happens while this worker is still running or
        /// another operation holds the shared lock, such as a TIM read or a write; the button or
        /// menu then has no effect. The lock is taken on the UI thread just before RunWorkerAsync
        /// and freed in UploadWorker_RunWorkerCompleted. Exceptions while starting are only logged.
        /// </summary>
        private void DoUpload()
        {
            try
            {
                if (this.UploadWorker == null)
                {
                    UploadWorker = new BackgroundWorker();
                    // Must be set before any ReportProgress call on this worker, because
                    // BackgroundWorker throws when progress reporting is off.
                    UploadWorker.WorkerReportsProgress = true;
                    UploadWorker.ProgressChanged += new ProgressChangedEventHandler(UploadWorker_ProgressChanged);
                    UploadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UploadWorker_RunWorkerCompleted);
                    UploadWorker.DoWork += new DoWorkEventHandler(UploadWorker_DoWork);
                }
                if (!UploadWorker.IsBusy && ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree)
                {
                    // The current MultiECUUpload setting is kept in bMultiUploadSetting and forced
                    // to false while the read runs. UploadWorker_RunWorkerCompleted writes the
                    // kept value back.
                    bMultiUploadSetting = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.Kommunikation.MultiECUUpload;
                    VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.Kommunikation.MultiECUUpload = false;
                    UploadNewsTicker.Clear();
                    UploadNewsTicker.NewMessage(strTXTCheckCommunication, ZenririxDiagnosticThemes.StateIcons.Loading);
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationStart;
                    // Reset to -1 so the first report of block 1 counts as a new block and appends
                    // fresh ticker lines.
                    LastUploadBlockID = -1;
                    ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
                    UploadWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Holds the user's MultiECUUpload value between DoUpload and
        /// UploadWorker_RunWorkerCompleted.
        /// </summary>
        private bool bMultiUploadSetting = false;
        /// <summary>
        /// Runs on a thread-pool thread. Upload is handed the worker, whose progress reports go to
        /// UploadWorker_ProgressChanged. If anything throws, the exception is logged and shown here
        /// and e.Result stays null, so the completed handler ends in its own catch and reports the
        /// read error.
        /// </summary>
        private void UploadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunication = null;
                objCommunication = new VDT.ApplicationFramework.CommunicationLayer.Communication();
                BackgroundWorker worker = sender as BackgroundWorker;

                // The result is a CommunicationResult; the completed handler reads it with an as
                // cast.
                e.Result = objCommunication.Upload(worker, UploadVariant.ServiceData);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs back on the UI thread. The lock and the MultiECUUpload setting are restored before
        /// the try block, so both are reset even when evaluating the result throws.
        /// </summary>
        private void UploadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
            VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.Kommunikation.MultiECUUpload = bMultiUploadSetting;

            try
            {
                PlaySounds.PlayInform();

                // A null result, from a failed worker, makes the ResultState check throw. The
                // catch below then shows the read error and resets the control.
                CommunicationResult rv = e.Result as CommunicationResult;

                // A non-negative ResultState counts as success; negative codes take the error
                // branch at the end.
                if (rv.ResultState >= 0)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationEnd;
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    // Only the first upload entry is used; a null entry is handled like a failed
                    // read.
                    if (rv.uploadResult.Uploads[0] != null)
                    {
                        // UploadContent holds its lines joined by '|'. They are turned back into
                        // separate lines and parsed as an ECU file named TempFile, and the first
                        // ECU of the first upload becomes the data block.
                        ECUFileData.ECUFileDataUpload.ECU TheECUDataBlock = new ECUfileManager(rv.uploadResult.Uploads[0].UploadContent.Replace("|", System.Environment.NewLine), "TempFile").GetECUData().ECUFileDataUploads[0].ECUList[0];

                        // Both branches load the block the same way and differ only in order. For
                        // a UDS_DIWA6_ECUFile block, the VIN check and ticker update run before
                        // the user data are filled in; for any other type, the user data are
                        // filled in first.
                        if (TheECUDataBlock.Typ == typeof(UDS_DIWA6_ECUFile))
                        {
                            if (TheServiceData.SetServiceDataViaUpload(TheECUDataBlock))
                            {
                                TheServiceData.checkVINandWarning();
                                UploadNewsTicker.Clear();
                                UploadNewsTicker.NewMessage(strTXTReadSDReady, ZenririxDiagnosticThemes.StateIcons.Arrow);
                                // Fills the service-company fields from the user settings when the
                                // read left all four of them empty.
                                CheckMyUserServiceData();
                            }
                            else
                            {
                                // SetServiceDataViaUpload returned false, so the block was not
                                // taken over and only the read-data error is shown.
                                UploadNewsTicker.Clear();
                                UploadNewsTicker.NewMessage(strTXTReadSDError, ZenririxDiagnosticThemes.StateIcons.Fault);
                            }
                        }
                        else
                        {
                            if (TheServiceData.SetServiceDataViaUpload(TheECUDataBlock))
                            {
                                CheckMyUserServiceData();
                                TheServiceData.checkVINandWarning();
                                UploadNewsTicker.Clear();
                                UploadNewsTicker.NewMessage(strTXTReadSDReady, ZenririxDiagnosticThemes.StateIcons.Arrow);
                            }
                            else
                            {
                                UploadNewsTicker.Clear();
                                UploadNewsTicker.NewMessage(strTXTReadSDError, ZenririxDiagnosticThemes.StateIcons.Fault);
                            }
                        }
                    }
                    else
                    {
                        // No upload entry. The pending line is marked failed, the read error is
                        // added, and the control is reset with null, as in the negative-result
                        // branch and the catch.
                        UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                        UploadNewsTicker.NewMessage(strTXTUploadError, ZenririxDiagnosticThemes.StateIcons.Arrow);
                        UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationError;
                        TheServiceData.SetServiceDataViaUpload(null);
                    }
                }
                else
                {
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                    UploadNewsTicker.NewMessage(strTXTUploadError, ZenririxDiagnosticThemes.StateIcons.Arrow);
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationError;
                    TheServiceData.SetServiceDataViaUpload(null);
                }
            }
            catch (Exception ex)
            {
                // Any exception while evaluating the result, including a null result, is shown and
                // logged, then handled like a failed read.
                VDTMessageBox.VDTMessageBox.Show("Error", "Data read failure", ex.Message + ex.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                objLogger.Log(ex);
                UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                UploadNewsTicker.NewMessage(strTXTUploadError, ZenririxDiagnosticThemes.StateIcons.Arrow);
                UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationError;
                TheServiceData.SetServiceDataViaUpload(null);  
            }
        }

        /// <summary>
        /// Block of the previous read progress report. DoUpload resets it to -1 so the first report
        /// of each block can be told apart from repeats.
        /// </summary>
        private int LastUploadBlockID = -1;
        /// <summary>
        /// Turns read progress reports into ticker lines for blocks 0 to 4. The first report of a
        /// block marks the running line as done and appends a new one; repeats rewrite the running
        /// line with the current percentage. Example for ECU 1 of 2 with reports 1, 1 at 45 %, then
        /// 2: an OK line, the ECU count, the hardware line, then 'ECU: 1 of 2  &lt;block-1 text&gt;
        /// 45 %'. The block-2 report marks that line as 100 % before adding the block-2 line.
        /// </summary>
        private void UploadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // The cast throws for a UserState that is not ProgressArgs; that exception is
                // logged and shown.
                ProgressArgs rv = (ProgressArgs)e.UserState;

                // Block 0 only sets the visual state and writes no text.
                if (rv.BlockID == 0)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationStart;
                    LastUploadBlockID = 0;
                }

                if (rv.BlockID == 1)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationRunning;
                    // The communication check is marked OK only on the first report of block 1.
                    // The ECU count and hardware lines come from that same report.
                    if (LastUploadBlockID != 1)
                    {
                        UploadNewsTicker.UpdateMessage(strTXTCheckCommunication + " OK", ZenririxDiagnosticThemes.StateIcons.Well);
                        UploadNewsTicker.NewMessage(strTXTrelevantECUs + rv.NrOfSteps.ToString(), ZenririxDiagnosticThemes.StateIcons.Arrow);
                        UploadNewsTicker.NewMessage(strTXTstartUploadTo + " Hardware: " + Transformer.GetHardwareString(rv.ECUinformation.HardwareTyp), ZenririxDiagnosticThemes.StateIcons.Arrow);
                        UploadNewsTicker.NewMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock1, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock1 + " " + rv.ProgressPercentage.ToString() + " %");
                    }
                    LastUploadBlockID = 1;
                }

                if (rv.BlockID == 2)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationRunning;
                    if (LastUploadBlockID != 2)
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock1 + " 100 %", ZenririxDiagnosticThemes.StateIcons.Well);
                        UploadNewsTicker.NewMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock2, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock2 + " " + rv.ProgressPercentage.ToString() + " %");
                    }
                    LastUploadBlockID = 2;
                }

                if (rv.BlockID == 3)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationRunning;
                    // Here the new line is added only when the previous block was 2, not whenever
                    // the block changes. A block-3 report after any other block just rewrites the
                    // current line with its percentage.
                    if (LastUploadBlockID == 2)
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock2 + " 100 %", ZenririxDiagnosticThemes.StateIcons.Well);
                        UploadNewsTicker.NewMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock3, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock3 + " " + rv.ProgressPercentage.ToString() + " %");
                    }
                    LastUploadBlockID = 3;
                }

                if (rv.BlockID == 4)
                {
                    // Block 4 switches the visual state to end. Its repeats rewrite the line
                    // without a percentage.
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationEnd;
                    if (LastUploadBlockID == 3)
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock3 + " 100 %", ZenririxDiagnosticThemes.StateIcons.Well);
                        UploadNewsTicker.NewMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock4, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString() + "  " + strTXTReadBlock4);
                    }
                    LastUploadBlockID = 4;
                }

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Calls SetServiceVGInfo only when company, editor, phone and e-mail are all exactly
        /// string.Empty. A single filled field, or a null value, leaves the uploaded values
        /// untouched.
        /// </summary>
        private void CheckMyUserServiceData()
        {
            if (   TheServiceData.ServiceDataObject.ServiceGesellschaft.Value == string.Empty 
                && TheServiceData.ServiceDataObject.ServiceBearbeiter.Value == string.Empty
                && TheServiceData.ServiceDataObject.ServiceTelefon.Value == string.Empty
                && TheServiceData.ServiceDataObject.ServiceEMail.Value == string.Empty)
            {
                SetServiceVGInfo();
            }
        }
        #endregion

        #region Trasnsmission Information via TIM

        /// <summary>
        /// Created lazily like UploadWorker but without a ProgressChanged handler, so the ticker
        /// shows one loading line until the completed handler runs.
        /// </summary>
        private BackgroundWorker TIMDataReadWorker;
        /// <summary>
        /// Starts the TIM read when neither this worker nor any other operation holds the shared
        /// lock; otherwise the call does nothing.
        /// </summary>
        private void ReadTIMData()
        {
            if (this.TIMDataReadWorker == null)
            {
                TIMDataReadWorker = new BackgroundWorker();
                TIMDataReadWorker.DoWork += new DoWorkEventHandler(TIMDataReadWorker_DoWork);
                TIMDataReadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TIMDataReadWorker_RunWorkerCompleted);
            }
            if (!TIMDataReadWorker.IsBusy && ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree)
            {
                UploadNewsTicker.Clear();
                UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationStart;
                UploadNewsTicker.NewMessage(this.strTXTReadTIMData, ZenririxDiagnosticThemes.StateIcons.Loading);
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
                TIMDataReadWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Picks the request by protocol. Under UDS, 22 is the ReadDataByIdentifier service, and a
        /// positive response starts with 62 (the request service plus 0x40); for the other request
        /// the completed handler expects 61. This method has no try block: an exception becomes
        /// e.Error, and reading e.Result in the completed handler then throws into its catch.
        /// </summary>
        private void TIMDataReadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            VDT.ApplicationFramework.CommunicationLayer.Communication objCommunication = null;
            objCommunication = new VDT.ApplicationFramework.CommunicationLayer.Communication();

            if (objCommunication.GetProtocolInfo() == ComProtocolTyp.UDS)
            {
                e.Result = objCommunication.SendRequest(worker, "22 E1 05");
            }
            else
            {
                e.Result = objCommunication.SendRequest(worker, "21 05");
            }
        }

        /// <summary>
        /// Evaluates the TIM response on the UI thread after freeing the shared lock. A response is
        /// accepted when it starts with 61 or 62 and the part after the echoed service and
        /// identifier bytes is exactly 80 characters long. It is then decoded into transmission
        /// fields and written to the Transmission group. Every other outcome ends in the TIM error
        /// line.
        /// </summary>
        private void TIMDataReadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
            UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationEnd;
            try
            {

                CommunicationResult rv = e.Result as CommunicationResult;
                // A null Result leaves an empty string. Unless ResultState is -100, Substring(0,
                // 2) then throws and the catch shows the TIM error.
                String strReadData = "";
                if (rv.Result != null)
                {
                    strReadData = rv.Result.Trim();
                }

                // ResultState -100 is let into this branch only to report the TIM error; all other
                // negative states go to the else at the end.
                if (rv.ResultState >= 0 || rv.ResultState == -100)
                {
                    if (rv.ResultState == -100)
                    {
                        UploadNewsTicker.UpdateMessage(strTXTReadTIMError, ZenririxDiagnosticThemes.StateIcons.Fault);
                        UploadNewsTicker.NewMessage(strTXTReadTIMError, ZenririxDiagnosticThemes.StateIcons.Fault);
                    }
                    else if (strReadData.Substring(0, 2) == "61")
                    {
                        // Drops the first 6 characters, the length of '61 05 ' in the spaced hex
                        // notation of the request. A shorter response throws and ends in the
                        // catch.
                        string strData = strReadData.Substring(6, strReadData.Length - 6);
                        // Any length other than 80 characters is reported as a TIM error.
                        if (strData.Length == 80)
                        {
                            TIM_DIWA_Basic_DataObject TheTIM = new TIM_DIWA_Basic_DataObject();
                            TheTIM.SetTIMhexString(strData);
                            string strSerNo = TheTIM.SerialNumber.FormatedValue;
                            // Builds the two type texts. Example: Type 3 and Generation 2 give
                            // 'D3.2'; FlangeSide A, Differential B, PumpType C, TurbineType 1 and
                            // ReverseGear 2 give 'ABCT1R2'.
                            string strExtent = "D" + TheTIM.Type.FormatedValue + "." + TheTIM.Generation.FormatedValue;
                            string strExtent1 = TheTIM.FlangeSide.FormatedValue + TheTIM.Differential.FormatedValue + TheTIM.PumpType.FormatedValue + "T" + TheTIM.TurbineType.FormatedValue + "R" + TheTIM.ReverseGear.FormatedValue;
                            // The output drive is appended only when its value is in its own list
                            // of allowed values and is not '0'. With value 3, the example becomes
                            // 'ABCT1R2-W3'.
                            if (TheTIM.OutputAngleDrive.FormatedValueList.Contains(TheTIM.OutputAngleDrive.FormatedValue) && TheTIM.OutputAngleDrive.FormatedValue != "0")
                            {
                                strExtent1 = strExtent1 + "-W" + TheTIM.OutputAngleDrive.FormatedValue;
                            }
                            string strValue = "";
                            try
                            {
                                strValue = ((Convert.ToDouble(TheTIM.WorkingPressure.FormatedValue)) / 10).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {
                                objLogger.Log(ex);
                                strValue = "";
                            }
                            strExtent1 = strExtent1 + " " + strValue;

                            // The argument order is serial number, then the long type text, then
                            // the short 'D' text.
                            TheServiceData.SetTransmissionItems(strSerNo, strExtent1, strExtent);
                            TheServiceData.SetFocus(ServiceGroups.Transmission);

                            UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                            UploadNewsTicker.NewMessage(strTXTReadTIMSuccess, ZenririxDiagnosticThemes.StateIcons.Arrow);
                        }
                        else
                        {
                            UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                            UploadNewsTicker.NewMessage(strTXTReadTIMError, ZenririxDiagnosticThemes.StateIcons.Fault);
                        }
                    }
                    else if (strReadData.Substring(0, 2) == "62")
                    {
                        // Same decoding as the 61 branch, after dropping 9 characters. That is the
                        // length of '62 E1 05 ': the response service byte and the two identifier
                        // bytes of the UDS request.
                        string strData = strReadData.Substring(9, strReadData.Length - 9);
                        if (strData.Length == 80)
                        {
                            TIM_DIWA_Basic_DataObject TheTIM = new TIM_DIWA_Basic_DataObject();
                            TheTIM.SetTIMhexString(strData);
                            string strSerNo = TheTIM.SerialNumber.FormatedValue;
                            string strExtent = "D" + TheTIM.Type.FormatedValue + "." + TheTIM.Generation.FormatedValue;
                            string strExtent1 = TheTIM.FlangeSide.FormatedValue + TheTIM.Differential.FormatedValue + TheTIM.PumpType.FormatedValue + "T" + TheTIM.TurbineType.FormatedValue + "R" + TheTIM.ReverseGear.FormatedValue;
                            if (TheTIM.OutputAngleDrive.FormatedValueList.Contains(TheTIM.OutputAngleDrive.FormatedValue) && TheTIM.OutputAngleDrive.FormatedValue != "0")
                            {
                                strExtent1 = strExtent1 + "-W" + TheTIM.OutputAngleDrive.FormatedValue;
                            }
                            string strValue = "";
                            try
                            {
                                strValue = ((Convert.ToDouble(TheTIM.WorkingPressure.FormatedValue)) / 10).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                // Unlike the 61 branch, a failed pressure parse is not logged
                                // here.
                                strValue = "";
                            }
                            strExtent1 = strExtent1 + " " + strValue;

                            TheServiceData.SetTransmissionItems(strSerNo, strExtent1, strExtent);
                            TheServiceData.SetFocus(ServiceGroups.Transmission);

                            UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                            UploadNewsTicker.NewMessage(strTXTReadTIMSuccess, ZenririxDiagnosticThemes.StateIcons.Arrow);
                        }
                        else
                        {
                            UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                            UploadNewsTicker.NewMessage(strTXTReadTIMError, ZenririxDiagnosticThemes.StateIcons.Fault);
                        }
                    }
                    else
                    {
                        // Any other first byte, such as a UDS negative response starting with 7F,
                        // is reported as a TIM error.
                        UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                        UploadNewsTicker.NewMessage(strTXTReadTIMError, ZenririxDiagnosticThemes.StateIcons.Fault);
                    }
                }
                else
                {
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                    UploadNewsTicker.NewMessage(strTXTReadTIMError, ZenririxDiagnosticThemes.StateIcons.Fault);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                UploadNewsTicker.NewMessage(strTXTReadTIMError, ZenririxDiagnosticThemes.StateIcons.Fault);
            }
        }

        #endregion

        #region Download
        /// <summary>
        /// Created on the first DoDownload and reused afterwards.
        /// </summary>
        private BackgroundWorker DownloadWorker;
        /// <summary>
        /// ECU start address for the write, taken from GetStartAdr in DoDownload; it is -1 until
        /// the first write attempt.
        /// </summary>
        private int HexStartAdr = -1;
        /// <summary>
        /// Moves focus to the EarlyWarning group. It then writes the user's company, full name and
        /// phone from the settings, and the mail address from the security manager, into the
        /// service fields. Used by the menu entry and after a read that left these fields empty.
        /// </summary>
        private void SetServiceVGInfo()
        {
            TheServiceData.SetFocus(ServiceGroups.EarlyWarning);
            TheServiceData.SetServiceItems(VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserVG, VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserFullName, VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserPhone, VDT.ApplicationFramework.VDTPage.objSecurityManager.UserMailAdr);
        }

        /// <summary>
        /// Starts writing the service data and, like DoUpload, does nothing while another operation
        /// holds the lock. It first completes the service fields, then converts the data to hex
        /// lines and a start address. Only when both are usable is the lock taken and the worker
        /// started; otherwise the ticker shows the write error at once. Exceptions are only logged.
        /// </summary>
        private void DoDownload()
        {
            try
            {
                if (this.DownloadWorker == null)
                {
                    DownloadWorker = new BackgroundWorker();
                    // Must be on before DownloadWorker_DoWork calls ReportProgress, because
                    // BackgroundWorker throws otherwise.
                    DownloadWorker.WorkerReportsProgress = true;
                    DownloadWorker.ProgressChanged += new ProgressChangedEventHandler(DownloadWorker_ProgressChanged);
                    DownloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DownloadWorker_RunWorkerCompleted);
                    DownloadWorker.DoWork += new DoWorkEventHandler(DownloadWorker_DoWork);
                }
                if (!DownloadWorker.IsBusy && ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree)
                {
                    // Focus leaves the data control before any field value below is read.
                    MenuBearbeiten.Focus();

                    // With automatic user data on, each of company, name and phone from the
                    // settings, and the mail address, replaces its field only when it is not blank
                    // after trimming. Example: a phone setting of '  ' keeps the phone already in
                    // the form, while a name setting of ' A B ' is written as 'A B'.
                    if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.WriteUserDataWithServiceDataAutomatic)
                    {
                        string strVG = TheServiceData.ServiceDataObject.ServiceGesellschaft.Value;
                        string strName = TheServiceData.ServiceDataObject.ServiceBearbeiter.Value;
                        string strTele = TheServiceData.ServiceDataObject.ServiceTelefon.Value;
                        string strMail = TheServiceData.ServiceDataObject.ServiceEMail.Value;

                        if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserVG.Trim() != String.Empty)
                        {
                            strVG = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserVG.Trim();
                        }
                        if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserFullName.Trim() != String.Empty)
                        {
                            strName = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserFullName.Trim();
                        }
                        if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserPhone.Trim() != String.Empty)
                        {
                            strTele = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.UserPhone.Trim();
                        }
                        if (VDT.ApplicationFramework.VDTPage.objSecurityManager.UserMailAdr.Trim() != String.Empty)
                        {
                            strMail = VDT.ApplicationFramework.VDTPage.objSecurityManager.UserMailAdr.Trim();
                        }
                        TheServiceData.SetServiceItems(strVG, strName, strTele, strMail);
                    }

                    // The last-user field always gets the current mail address, untrimmed, whether
                    // or not the option above is on.
                    TheServiceData.ServiceDataObject.ServiceLastUser.Value = VDT.ApplicationFramework.VDTPage.objSecurityManager.UserMailAdr;

                    // The content and address are computed on the UI thread and stored in fields,
                    // because DownloadWorker_DoWork reads them from the worker thread.
                    HexContentList = TheServiceData.GetHexContent(TXTHexErrorWindowMessage, TXTHexErrorWindowTitle);
                    HexStartAdr = TheServiceData.GetStartAdr();

                    UploadNewsTicker.Clear();
                    UploadNewsTicker.NewMessage(strTXTCheckHexFile, ZenririxDiagnosticThemes.StateIcons.Loading);

                    // A null or empty hex list, or an address equal to Constants.i32NotAvailable
                    // or Constants.i32Error, stops the write before the lock is taken, and the
                    // loading line is marked failed.
                    if (HexContentList != null
                        && HexContentList.Count > 0
                        && HexStartAdr != Constants.i32NotAvailable
                        && HexStartAdr != Constants.i32Error)
                    {
                        ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
                        DownloadWorker.RunWorkerAsync();
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                        UploadNewsTicker.NewMessage(strTXTWriteSDError, ZenririxDiagnosticThemes.StateIcons.Fault);
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It first reports TryingPreCheckSecurityAccess and then
        /// block 99, each at 10 %, then opens the communication and writes HexContentList starting
        /// at HexStartAdr. An exception is only logged; e.Result then stays null, so the completed
        /// handler falls into its catch and shows the write error.
        /// </summary>
        private void DownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                ProgressArgs WorkerArgs = new ProgressArgs();

                WorkerArgs.BlockID = (int)VDT.ApplicationFramework.CommunicationLayer.BlockIDs.TryingPreCheckSecurityAccess;
                worker.ReportProgress(10, WorkerArgs);
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunication = null;
                objCommunication = new VDT.ApplicationFramework.CommunicationLayer.Communication();

                ProgressArgs WorkerArgs2 = new ProgressArgs();
                WorkerArgs2.BlockID = 99;
                worker.ReportProgress(10, WorkerArgs2);
                objCommunication.StartCommunication();

                e.Result = objCommunication.WriteMemoryByAdr(worker, HexStartAdr, HexContentList);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Frees the lock and drops the written hex lines before evaluating the result, so both
        /// happen even if evaluation throws. On success the unsaved flag is cleared, so leaving the
        /// page afterwards does not prompt. On a negative ResultState, the code and its text are
        /// shown.
        /// </summary>
        private void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
            HexContentList = new List<string>();
            try
            {
                CommunicationResult TheCommResult = e.Result as CommunicationResult;

                // The sound plays before the result is examined, so it also plays for failed
                // writes and for a null result.
                PlaySounds.PlayInform();
                if (TheCommResult.ResultState >= 0)
                {
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    UploadNewsTicker.NewMessage(strTXTDownloadReady, ZenririxDiagnosticThemes.StateIcons.Well);
                    UploadNewsTicker.NewMessage(strTXTWriteSDReady, ZenririxDiagnosticThemes.StateIcons.Well);

                    ClearMessageBoxRequest();
                }
                else
                {
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                    UploadNewsTicker.NewMessage(strTXTWriteSDError, ZenririxDiagnosticThemes.StateIcons.Fault);
                    // Example: a ResultState of -5 appears as 'Code: -5 - ' followed by the text
                    // Transformer.CommunicationResultStateToMessage returns for it.
                    UploadNewsTicker.NewMessage("Code: " + TheCommResult.ResultState.ToString() + " - " + Transformer.CommunicationResultStateToMessage(TheCommResult.ResultState), ZenririxDiagnosticThemes.StateIcons.Fault);
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationError;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Fault);
                UploadNewsTicker.NewMessage(strTXTWriteSDError, ZenririxDiagnosticThemes.StateIcons.Fault);
                UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationError;
            }	
        }

        /// <summary>
        /// Block of the previous write progress report. It starts at 0 and DoDownload does not
        /// reset it, so the first report of a new write is compared with the last block of the
        /// previous one.
        /// </summary>
        private BlockIDs LastDownloadBlockID = 0;
        /// <summary>
        /// Turns write progress reports into ticker lines. For most blocks, the first report marks
        /// the running line as done and appends a new one, and repeats of the same block rewrite
        /// that line, several of them with the worker's ProgressPercentage. The retry, pre-check
        /// and pre-check status blocks clear the ticker instead. The block is remembered at the end
        /// of every report, whether or not a branch matched.
        /// </summary>
        private void DownloadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                ProgressArgs rv = (ProgressArgs)e.UserState;
                BlockIDs TheBlockID = (BlockIDs)rv.BlockID;

                if (TheBlockID == BlockIDs.TryingDownload)
                {
                    UploadNewsTicker.Clear();
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationEnd;
                    // Example: CurrentStep 2 and NrOfSteps 3 show '<restart text>2 of 3'.
                    UploadNewsTicker.NewMessage(this.strTXTRestartDownload + rv.CurrentStep.ToString() + " of " + rv.NrOfSteps.ToString(), ZenririxDiagnosticThemes.StateIcons.Loading);
                }
                if (TheBlockID == BlockIDs.TryingPreCheckSecurityAccess)
                {
                    UploadNewsTicker.Clear();
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationEnd;
                    UploadNewsTicker.NewMessage(this.strTXTCheckHexFile, ZenririxDiagnosticThemes.StateIcons.Loading);
                }
                if (TheBlockID == BlockIDs.Connect2Bootloader)
                {
                    // The pending line is marked done before the communication-check line is
                    // added.
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationStart;
                    UploadNewsTicker.NewMessage(this.strTXTCheckCommunication, ZenririxDiagnosticThemes.StateIcons.Loading);
                }
                if (TheBlockID == BlockIDs.StatusPreCheckSecurityAccess)
                {
                    UploadNewsTicker.Clear();
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationEnd;
                    // The pre-check text reappears with a fault icon on a cleared ticker.
                    UploadNewsTicker.NewMessage(this.strTXTCheckHexFile, ZenririxDiagnosticThemes.StateIcons.Fault);
                }
                if (TheBlockID == BlockIDs.DataDownload0)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationDownload;
                    if (LastDownloadBlockID != TheBlockID)
                    {
                        UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                        UploadNewsTicker.NewMessage(this.strTXTInitialDownload, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage(this.strTXTInitialDownload, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                }
                if (TheBlockID == BlockIDs.DataDownload1)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationDownload;
                    // Because the line is marked done before the repeat check, a repeat first sets
                    // the Well icon and then rewrites the same line with Loading, so it ends up
                    // loading again; the blocks below work the same way.
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    if (LastDownloadBlockID != TheBlockID)
                    {
                        // Example: a report at 40 % shows 'Download ... 40 %'.
                        UploadNewsTicker.NewMessage("Download ... " + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage("Download ... " + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                }
                if (TheBlockID == BlockIDs.DataDownload2)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationDownload;
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    if (LastDownloadBlockID != TheBlockID)
                    {
                        UploadNewsTicker.NewMessage(this.strTXTFinishDownload, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage(this.strTXTFinishDownload, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }

                }
                if (TheBlockID == BlockIDs.DataDownload3)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationDownload;
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    if (LastDownloadBlockID != TheBlockID)
                    {
                        UploadNewsTicker.NewMessage(this.strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage(this.strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                }
                if (TheBlockID == BlockIDs.WaitTimeAfterDataDownload)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationDownload;
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    if (LastDownloadBlockID != TheBlockID)
                    {
                        // The wait blocks append the progress value without a unit.
                        UploadNewsTicker.NewMessage(this.strTXTWaitingAfterDownload + e.ProgressPercentage.ToString(), ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage(this.strTXTWaitingAfterDownload + e.ProgressPercentage.ToString(), ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                }
                if (TheBlockID == BlockIDs.WaitTimeAfterSecurityAccess)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationDownload;
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    if (LastDownloadBlockID != TheBlockID)
                    {
                        UploadNewsTicker.NewMessage(this.strTXTWaitingAfterSecurityAccess + e.ProgressPercentage.ToString(), ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage(this.strTXTWaitingAfterSecurityAccess + e.ProgressPercentage.ToString(), ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                }
                if (TheBlockID == BlockIDs.TryingSecurityAccess)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationDownload;
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    if (LastDownloadBlockID != TheBlockID)
                    {
                        UploadNewsTicker.NewMessage(this.strTXTSecurityAcces, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage(this.strTXTSecurityAcces, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                }
                if (TheBlockID == BlockIDs.EOLBackup)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationDownload;
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    if (LastDownloadBlockID != TheBlockID)
                    {
                        UploadNewsTicker.NewMessage(this.strTXTEOLRead, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage(this.strTXTEOLRead, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                }
                if (TheBlockID == BlockIDs.EOLrestore)
                {
                    UploadNewsTicker.CommunicationVisualState = ZenririxDiagnosticThemes.CommunicationVisualStates.CommunicationDownload;
                    UploadNewsTicker.UpdateMessage(ZenririxDiagnosticThemes.StateIcons.Well);
                    // EOLrestore also treats a previous NotSet block as a repeat, so after NotSet
                    // it rewrites the current line instead of adding one.
                    if (LastDownloadBlockID != TheBlockID && LastDownloadBlockID != BlockIDs.NotSet)
                    {
                        UploadNewsTicker.NewMessage(this.strTXTEOLWrite, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage(this.strTXTEOLWrite, ZenririxDiagnosticThemes.StateIcons.Loading);
                    }
                }
                LastDownloadBlockID = TheBlockID;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        #endregion
        #region Page Events

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
        #endregion

        #region Menue

        /// <summary>
        /// Reading is reachable from both a button and a menu entry; both go through DoUpload and
        /// its lock check.
        /// </summary>
        private void ReadData_Click(object sender, RoutedEventArgs e)
        {
            DoUpload();
        }

        private void MenuReadData2ECU_Click(object sender, RoutedEventArgs e)
        {
            DoUpload();
        }

        /// <summary>
        /// Writing is reachable from both a menu entry and a button; both go through DoDownload and
        /// its lock check.
        /// </summary>
        private void MenuWriteData2ECU_Click(object sender, RoutedEventArgs e)
        {
            DoDownload();
        }

        private void WriteData_Click(object sender, RoutedEventArgs e)
        {
            DoDownload();
        }

        /// <summary>
        /// Fills the service fields from the user settings even when they already hold values,
        /// unlike the check after a read.
        /// </summary>
        private void MenuServiceSet_Click(object sender, RoutedEventArgs e)
        {
            SetServiceVGInfo();
        }

        private void MenuSaveCustomerTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Focusiator clears the data control's focus before the template is taken from it; the
            // same call comes before every template save and the ECU-file save.
            Focusiator();
            SaveCustomerTemplate();
        }

        private void MenuCustomerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // AddedItems[0] throws when a selection is cleared (the list is replaced after a
                // template is saved), and that exception is logged here.
                TheServiceData.LoadCustomerTemplate(e.AddedItems[0].ToString());
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }

        }

        private void MenuOldALADINTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Imports an ALADIN 3.x .hex template chosen from the configured template folder.
            // Nothing is loaded when the dialog is cancelled or closed.
            OpenFileDialog openFile = new OpenFileDialog();

            openFile.DefaultExt = ".hex";
            openFile.Filter = "ALADIN 3.x Templates|*.hex";
            openFile.InitialDirectory = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathServiceTemplates;
            bool? showOpenDialog = openFile.ShowDialog();
            // ShowDialog returns true only on confirmation, so GetValueOrDefault() == true alone
            // decides; null and false both skip the load.
            if (showOpenDialog.GetValueOrDefault() == true && showOpenDialog.HasValue)
            {
                TheServiceData.LoadALADIN3xTemplate(openFile.FileName);
            }
        }

        private void MenuTIM_Click(object sender, RoutedEventArgs e)
        {
            ReadTIMData();
        }

        private void MenuSaveVehicleTemplate_Click(object sender, RoutedEventArgs e)
        {
            Focusiator();
            SaveVehicleTemplate();
        }

        private void MenuVehicleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Loads the vehicle template named by the selected item's text; any error,
                // including an empty AddedItems, is only logged.
                TheServiceData.LoadVehicleTemplate(e.AddedItems[0].ToString());
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void MenuSaveEngineTemplate_Click(object sender, RoutedEventArgs e)
        {
            Focusiator();
            SaveEngineTemplate();
        }

        private void MenuEngineList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Loads the engine template named by the selected item's text, with the same
                // logging of errors.
                TheServiceData.LoadEngineTemplate(e.AddedItems[0].ToString());
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void MenuTransmissionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Loads the transmission template named by the selected item's text, with the same
                // logging of errors.
                TheServiceData.LoadTransmissionTemplate(e.AddedItems[0].ToString());
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void MenuSaveTransmissionTemplate_Click_1(object sender, RoutedEventArgs e)
        {
            Focusiator();
            SaveTransmissionTemplate();
        }


        private void MenuSaveFullTemplate_Click(object sender, RoutedEventArgs e)
        {
            Focusiator();
            SaveFullTemplate();
        }


        private void MenuFullTemplateList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Loads the full template named by the selected item's text, with the same logging
                // of errors.
                TheServiceData.LoadFullTemplate(e.AddedItems[0].ToString());
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void Versions_Click(object sender, RoutedEventArgs e)
        {
            // Shows the data control's version text in a plain information box.
            System.Windows.MessageBox.Show(this.TheServiceData.GetVersions(), "Versions Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Saves the vehicle template only into the folder that GetVehicleTemplatesPath returns.
        /// The folder of the chosen file is compared with that path by string equality, so it must
        /// match exactly, including case. A file elsewhere brings a warning and the dialog again,
        /// recursively, until a matching folder is chosen or the dialog is cancelled. This method
        /// does not change the unsaved flag.
        /// </summary>
        public void SaveVehicleTemplate()
        {
            String strDirectoryPath = this.TheServiceData.GetVehicleTemplatesPath();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = this.TheServiceData.GetVehicleTemplateDefaultExtension();
            saveFileDialog.FileName = this.TheServiceData.GetVehicleTemplateDefaultFilename();
            saveFileDialog.Filter = this.TheServiceData.GetVehicleTemplateFilter();
            saveFileDialog.InitialDirectory = strDirectoryPath;
            bool? showSaveAs = saveFileDialog.ShowDialog();
            // Only a confirmed dialog saves. Cancelling at any depth of the recursion ends the
            // whole chain without saving.
            if (showSaveAs.GetValueOrDefault() == true && showSaveAs.HasValue)
            {
                if (!object.Equals(Path.GetDirectoryName(saveFileDialog.FileName), strDirectoryPath))
                {
                    System.Windows.MessageBox.Show(strTXTPathNotSupported, "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                    SaveVehicleTemplate();
                }
                else
                {
                    this.TheServiceData.SetVehicleTemplate(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Same folder rule and recursion as SaveVehicleTemplate, using the customer template
        /// getters and SetCustomerTemplate.
        /// </summary>
        public void SaveCustomerTemplate()
        {
            String strDirectoryPath = this.TheServiceData.GetCustomerTemplatesPath();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = this.TheServiceData.GetCustomerTemplateDefaultExtension();
            saveFileDialog.FileName = this.TheServiceData.GetCustomerTemplateDefaultFilename();
            saveFileDialog.Filter = this.TheServiceData.GetCustomerTemplateFilter();
            saveFileDialog.InitialDirectory = strDirectoryPath;
            bool? showSaveAs = saveFileDialog.ShowDialog();
            if (showSaveAs.GetValueOrDefault() == true && showSaveAs.HasValue)
            {
                if (!object.Equals(Path.GetDirectoryName(saveFileDialog.FileName), strDirectoryPath))
                {
                    System.Windows.MessageBox.Show(strTXTPathNotSupported, "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                    SaveCustomerTemplate();
                }
                else
                {
                    this.TheServiceData.SetCustomerTemplate(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Same folder rule and recursion as SaveVehicleTemplate, using the engine template getters
        /// and SetEngineTemplate.
        /// </summary>
        public void SaveEngineTemplate()
        {
            String strDirectoryPath = this.TheServiceData.GetEngineTemplatesPath();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = this.TheServiceData.GetEngineTemplateDefaultExtension();
            saveFileDialog.FileName = this.TheServiceData.GetEngineTemplateDefaultFilename();
            saveFileDialog.Filter = this.TheServiceData.GetEngineTemplateFilter();
            saveFileDialog.InitialDirectory = strDirectoryPath;
            bool? showSaveAs = saveFileDialog.ShowDialog();
            if (showSaveAs.GetValueOrDefault() == true && showSaveAs.HasValue)
            {
                if (!object.Equals(Path.GetDirectoryName(saveFileDialog.FileName), strDirectoryPath))
                {
                    System.Windows.MessageBox.Show(strTXTPathNotSupported, "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                    SaveEngineTemplate();
                }
                else
                {
                    this.TheServiceData.SetEngineTemplate(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Same folder rule and recursion as SaveVehicleTemplate, using the transmission template
        /// getters and SetTransmissionTemplate.
        /// </summary>
        public void SaveTransmissionTemplate()
        {
            String strDirectoryPath = this.TheServiceData.GetTransmissionTemplatesPath();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = this.TheServiceData.GetTransmissionTemplateDefaultExtension();
            saveFileDialog.FileName = this.TheServiceData.GetTransmissionTemplateDefaultFilename();
            saveFileDialog.Filter = this.TheServiceData.GetTransmissionTemplateFilter();
            saveFileDialog.InitialDirectory = strDirectoryPath;
            bool? showSaveAs = saveFileDialog.ShowDialog();
            if (showSaveAs.GetValueOrDefault() == true && showSaveAs.HasValue)
            {
                if (!object.Equals(Path.GetDirectoryName(saveFileDialog.FileName), strDirectoryPath))
                {
                    System.Windows.MessageBox.Show(strTXTPathNotSupported, "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                    SaveTransmissionTemplate();
                }
                else
                {
                    this.TheServiceData.SetTransmissionTemplate(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Saves the full template under the same folder rule as the other template saves. Unlike
        /// them, it leaves the unsaved flag cleared once the template is written.
        /// </summary>
        public void SaveFullTemplate()
        {
            // The flag is cleared while the dialog is open, so the Yes/No prompt is not raised
            // during the dialog, and restored afterwards unless the template was saved.
            bool bRequestBefore = bSavetyMessageRequested;
            ClearMessageBoxRequest();
            
            String strDirectoryPath = this.TheServiceData.GetFullTemplatesPath();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = this.TheServiceData.GetFullTemplateDefaultExtension();
            saveFileDialog.FileName = this.TheServiceData.GetFullTemplateDefaultFilename();
            saveFileDialog.Filter = this.TheServiceData.GetFullTemplateFilter();
            saveFileDialog.InitialDirectory = strDirectoryPath;
            bool? showSaveAs = saveFileDialog.ShowDialog();
            if (showSaveAs.GetValueOrDefault() == true && showSaveAs.HasValue)
            {
                if (!object.Equals(Path.GetDirectoryName(saveFileDialog.FileName), strDirectoryPath))
                {
                    System.Windows.MessageBox.Show(strTXTPathNotSupported, "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);
                    // The flag is put back before the retry so the recursive call sees the same
                    // starting value. Afterwards its final value is taken over: false when the
                    // retry saved, the original otherwise. Example: flag true, wrong folder, then
                    // right folder gives false; flag true, wrong folder, then cancel gives true.
                    bSavetyMessageRequested = bRequestBefore;
                    SaveFullTemplate();
                    bRequestBefore = bSavetyMessageRequested;
                }
                else
                {
                    this.TheServiceData.SetFullTemplate(saveFileDialog.FileName);
                    // A saved full template counts as saved data, so leaving the page afterwards
                    // does not prompt.
                    bRequestBefore = false;
                }
            }
            ClearMessageBoxRequest();
            bSavetyMessageRequested = bRequestBefore;
        }



        /// <summary>
        /// Loads an .ecu file from the uploads folder into the data control and reports the result
        /// together with the file name. The unsaved flag is left as it is.
        /// </summary>
        private void OpenECUFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openECUFile = new OpenFileDialog();

            openECUFile.DefaultExt = ".ecu";
            openECUFile.Filter = "ECU-File|*.ecu";
            openECUFile.InitialDirectory = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathUploads;
            bool? showOpenDialog = openECUFile.ShowDialog();
            if (showOpenDialog.GetValueOrDefault() == true && showOpenDialog.HasValue)
            {
                if (TheServiceData.SetECUFile(openECUFile.FileName))
                {
                    UploadNewsTicker.Clear();
                    UploadNewsTicker.NewMessage(strTXTECUFileReadyOK + " " + openECUFile.FileName, ZenririxDiagnosticThemes.StateIcons.Arrow);                
                }
                else
                {
                    UploadNewsTicker.Clear();
                    UploadNewsTicker.NewMessage(strTXTECUFileReadyError + " " + openECUFile.FileName, ZenririxDiagnosticThemes.StateIcons.Fault);
                }
            }
        }

        private void SaveECUFile_Click(object sender, RoutedEventArgs e)
        {
            // Clears the data control's focus before saving. Only a successful save clears the
            // unsaved flag, and the ticker line is appended without clearing the ticker.
            Focusiator();

            if (TheServiceData.SaveECUFile())
            {
                ClearMessageBoxRequest();
                UploadNewsTicker.NewMessage(strTXTECUFileSaveOK, ZenririxDiagnosticThemes.StateIcons.Arrow);
                ClearMessageBoxRequest();
            }
            else
            {
                UploadNewsTicker.NewMessage(strTXTECUFileSaveError, ZenririxDiagnosticThemes.StateIcons.Fault);
            }
        }
        #endregion


        /// <summary>
        /// Clears focus inside the data control; called before every template save and the ECU-file
        /// save.
        /// </summary>
        private void Focusiator()
        {
            TheServiceData.ClearFocus();
        }

        /// <summary>
        /// Resets the unsaved flag; called after a successful write or ECU-file save and inside
        /// SaveFullTemplate.
        /// </summary>
        private void ClearMessageBoxRequest()
        {
            bSavetyMessageRequested = false;
        }

        /// <summary>
        /// Any DataChanged from the data control marks the page as having unsaved changes, which
        /// NavigationService_Navigating then asks about.
        /// </summary>
        private void TheServiceData_DataChanged(object sender, EventArgs e)
        {
            bSavetyMessageRequested = true;
        }
    }
}
