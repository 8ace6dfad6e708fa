/*
 * Backs a page that flashes a single hex file to a device. The user picks either a plain hex file
 * or a flash container (.afc). A container first goes through permission, expiry and type checks,
 * and then one of its contained hex files is chosen. The file name guesses the download type,
 * which the user can change in the combo box. The flash itself runs on a BackgroundWorker. It
 * reports BlockID-tagged progress that the news ticker shows step by step, and the completion
 * handler turns the CommunicationResult into a success dialog or an error code. The selected path,
 * the download type and the last reported block are instance fields shared by the UI thread and
 * the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using CallaRel.VDTMessageBox;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Security;
using VDT.BasicApplicationLayer.Settings;
using VDT.Localization;
using VDT.Localization.Resources;
using System.ComponentModel;
using VDT.BasicApplicationLayer.Sound;
using VDT.DiagnosticLayer.AFCfile;
using Microsoft.Win32;
using System.IO;
using ZenririxDiagnosticThemes;
using System.Diagnostics.CodeAnalysis;
using System.Resources;

namespace CallaRel.Pages
{
  public partial class VDTDownloadSingleHexFile : VDTPage
  {
    #region Data

    /// <summary>
    /// Localized message texts. They are filled by GetMessageTexts when the page loads, so handlers
    /// that run before Loaded would see null here.
    /// </summary>
    string strTXTFlawhNowHexFile, strTXTCheckHexFile, strTXTCheckCommunication, strTXTDownloadError, strTXTDownloadReady;
    string strTXTInitialDownload, strTXTFinishDownload, strTXTUpgradeDownload, strTXTWaitingAfterDownload, strTXTWaitingAfterSecurityAccess, strTXTSecurityAcces, strTXTRestartDownload;
    string TXTUnknownErrorDetails, TXTUnknownErrorMessage, InvalidAFC_Title, strTXTFlashNotPossible;
    string TXTUserNotallowedDetails, TXTUserNotallowedMessage, TXTUserNotallowedSingleDetails, TXTUserNotallowedSingleMessage, TXTUserNotallowedSingleTitle;
    string TXTTimeExpiredDetails, TXTTimeExpiredMessage;
    string TXTAFCTitle, TXTAFCHeader, TXTAFCOK, TXTAFCcancel;
    /// <summary>
    /// Full path of the hex file to flash. An empty string means no valid file is selected; it is
    /// cleared again after a successful download or a failed plausibility check.
    /// </summary>
    private string strSingleHexFilename = "";

    /// <summary>
    /// Created lazily on the first flash click and reused afterwards, so its event handlers are
    /// attached exactly once.
    /// </summary>
    private BackgroundWorker HexFileWorker;

    /// <summary>
    /// Holds the download type as the combo box index, cast from and compared against
    /// DownloadTypes. DoWork reads it to decide which DownloadObject slot receives the hex content.
    /// </summary>
    private int iDownloadTyp = (int)DownloadTypes.Any;
    /// <summary>
    /// Block ID of the previous progress report. ProgressChanged uses it to tell a new step (add a
    /// ticker line) from a repeat of the same step (update the last line in place).
    /// </summary>
    private BlockIDs LastDownloadBlockID = 0;

    #endregion

    #region Construction

    /// <summary>
    /// The flash button is bound to FileIsSelected, which starts false until a file passes the
    /// plausibility check in ButtonHexFileSelect_Click.
    /// </summary>
    public VDTDownloadSingleHexFile()
    {
      InitializeComponent();
      FillDownloadTypComboBox();
      ((NotifyBool)this.Resources["FileIsSelected"]).Value = false;
    }

    // Lastfreies Laden des Dropdowns
    private void FillDownloadTypComboBox()
    {
      try
      {
        // The items are added in an order that must match the numeric values of DownloadTypes.
        // SelectedIndex is cast to and from that enum, both here and in AnalyseDownloadTyp and
        // DownloadTypBox_SelectionChanged.
        this.DownloadTypBox.Items.Clear();
        this.DownloadTypBox.Items.Add("Loader");
        this.DownloadTypBox.Items.Add("Software + Dataset");   //ALD-216
        this.DownloadTypBox.Items.Add("Software");
        this.DownloadTypBox.Items.Add("DataSet");
        this.DownloadTypBox.Items.Add("Any");
        this.DownloadTypBox.SelectedIndex = (int)DownloadTypes.Loader;
      }
      catch (Exception ex)
      {
        objLogger.Log(ex);
      }
    }

    #endregion

    #region VDTPage Eventhandler

    /// <summary>
    /// Texts are loaded here rather than in the constructor, and the worker lock is released so the
    /// page starts idle.
    /// </summary>
    private void VDTPage_Loaded(object sender, RoutedEventArgs e)
    {
      GetMessageTexts();
      objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + Title;
      ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
      HelpPage = "WindowDownload.html";
      objGlobalDPLink.HelpPage = HelpPage;
    }

    private void GetMessageTexts()
    {
      // Looks up the shared Messages resource by base name. GetString resolves each key for the
      // current UI culture and returns null for a key that is missing.
      System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

      strTXTFlawhNowHexFile = rm.GetString("StartDownload");
      strTXTCheckHexFile = rm.GetString("CheckHexFile");
      strTXTCheckCommunication = rm.GetString("ComCheck");
      strTXTDownloadError = rm.GetString("DownloadError");
      strTXTDownloadReady = rm.GetString("DownloadSuccess");
      strTXTInitialDownload = rm.GetString("DownloadInit");
      strTXTFinishDownload = rm.GetString("DownloadFinish");
      strTXTUpgradeDownload = rm.GetString("EcuUpgrade");
      strTXTWaitingAfterSecurityAccess = rm.GetString("WaitingSecurityAcc");
      strTXTWaitingAfterDownload = rm.GetString("DownloadWait");
      strTXTSecurityAcces = rm.GetString("SecurityAcc");
      strTXTRestartDownload = rm.GetString("DownloadRestart");
      strTXTFlashNotPossible = rm.GetString("FlashNotPossible");
      TXTUserNotallowedDetails = rm.GetString("AFCNotAllowedDetails");
      TXTUserNotallowedMessage = rm.GetString("AFCNotAllowedMessage");
      InvalidAFC_Title = rm.GetString("AFC_Title");
      TXTTimeExpiredDetails = rm.GetString("AFCExpiredDetails");
      TXTTimeExpiredMessage = rm.GetString("AFCExpiredMessage");
      TXTUnknownErrorDetails = rm.GetString("AFCOpenDetails");
      TXTUnknownErrorMessage = rm.GetString("AFCOpenMessage");
      TXTUserNotallowedSingleDetails = rm.GetString("AFCNoRightsDetails");
      TXTUserNotallowedSingleMessage = rm.GetString("AFCNoRightsMessage");
      TXTUserNotallowedSingleTitle = rm.GetString("AFCNoRightsTitle");
      TXTAFCTitle = rm.GetString("FlashContainer");
      TXTAFCHeader = rm.GetString("HexFiles");
      TXTAFCOK = rm.GetString("OK");
      TXTAFCcancel = rm.GetString("Cancel");
    }
    #endregion

    #region Eventhandler

    /// <summary>
    /// Builds a file dialog that depends on the user's rights, validates the chosen file, and on
    /// success stores its path, shows it and preselects a download type. Every rejection shows a
    /// message box or returns without touching the previous selection, except a failed plausibility
    /// check, which clears it.
    /// </summary>
    private void ButtonHexFileSelect_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        OpenFileDialog openFileDialogSingle = new OpenFileDialog();
        // Users with the UseSoftware feature may pick plain hex files, containers and any
        // configured extra filters. All other users may only pick .afc containers from the
        // flash-container folder.
        if (objSecurityManager.AccessFeature(ALADINMainFeatures.UseSoftware))
        {
          openFileDialogSingle.DefaultExt = "*.hex";
          openFileDialogSingle.InitialDirectory = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathDataSet;
          // The filter string uses the dialog's "name|pattern" pairs. Each configured filter is
          // appended after a "|" separator; for example, a filter named Data with pattern *.dat
          // turns the string into "...|*.afc|Data|*.dat".
          string haderaeder = "Hex Files (.hex)|*.hex|Flash Container (.afc)|*.afc";
          foreach (FileOpenFilter action_loopVariable in VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.Kommunikation.UserDataSetFilter)
          {
            FileOpenFilter fileOpenFilter = action_loopVariable;
            if (haderaeder != "")
            {
              haderaeder += "|";
            }
            haderaeder += fileOpenFilter.Name + "|" + fileOpenFilter.Filter;
          }
          openFileDialogSingle.Filter = haderaeder;
        }
        else
        {
          openFileDialogSingle.DefaultExt = "*.afc";
          openFileDialogSingle.InitialDirectory = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathFlashContainer;
          openFileDialogSingle.Filter = "AFC Files (.afc)|*.afc";
        }
        if (openFileDialogSingle.ShowDialog() == true)
        {
          // Any chosen path whose lower-cased text contains ".afc" takes the container route;
          // everything else counts as a plain hex file.
          if (openFileDialogSingle.FileName.Trim().ToLower().Contains(".afc"))
          {
            AFCfileContainer fileContainer = new AFCfileManager().ExtractAFCFile(openFileDialogSingle.FileName);
            // A null container means extraction failed. A non-null container still has to pass the
            // next condition: the UseSoftware feature grants access outright, and otherwise
            // FlashWithoutRights must be set and the container's mail address must be empty or
            // equal to the user's, compared trimmed and case-insensitively.
            if (fileContainer != null)
            {
              //ALD-40 Prüfung Berechtigung
              if (objSecurityManager.AccessFeature(ALADINMainFeatures.UseSoftware) || ((string.IsNullOrEmpty(fileContainer.UserMailAdr.Trim()) && fileContainer.FlashWithoutRights) || (objSecurityManager.UserMailAdr.Trim().ToLower() == fileContainer.UserMailAdr.Trim().ToLower() && fileContainer.FlashWithoutRights)))
              {
                // Beyond the access check, a user without UseSoftware also needs the container's
                // single-file right.
                if (objSecurityManager.AccessFeature(ALADINMainFeatures.UseSoftware) || fileContainer.UserRightSingleFileProcess)
                {
                  // E200 containers are refused here with the same no-rights message used for a
                  // missing single-file right.
                  if (!fileContainer.IsE200FlashContainer)
                  {
                    // A zero ExpireDate means the container never expires. Otherwise && binds
                    // tighter than ||, so the expiry must lie in the future and the system time
                    // must also be reported valid.
                    if (fileContainer.ExpireDate == new DateTime(0) || fileContainer.ExpireDate.Ticks > DateTime.Now.Ticks && objSecurityManager.SystemTimeIsValid)
                    {
                      //Flashcontainer absteigend auflösen
                      VDTDownloadAFCSelectDialog containerData = new VDTDownloadAFCSelectDialog();
                      containerData.Title = TXTAFCTitle;
                      containerData.Header = TXTAFCHeader;
                      containerData.OKButtonLabel = TXTAFCOK;
                      containerData.CancelButtonLabel = TXTAFCcancel;
                      List<string> hexFileNames = new List<string>();
                      // Only contained files that exist on disk are offered, in the order dataset,
                      // software, loader.
                      if (File.Exists(fileContainer.DataSetFullFileName))
                      {
                        hexFileNames.Add(fileContainer.DataSetFullFileName);
                      }
                      if (File.Exists(fileContainer.SoftwareFullFileName))
                      {
                        hexFileNames.Add(fileContainer.SoftwareFullFileName);
                      }
                      if (File.Exists(fileContainer.LoaderFullFileName))
                      {
                        hexFileNames.Add(fileContainer.LoaderFullFileName);
                      }
                      containerData.SetHexFileItems(hexFileNames);
                      // Cancelling the selection dialog returns early, so the previously selected
                      // file and type stay as they were.
                      if (containerData.ShowDialog() == true)
                      {
                        //Hex-Datei aus Flash-Container übergeben
                        this.strSingleHexFilename = containerData.SelectedFilename;
                      }
                      else
                      {
                        return;
                      }
                    }
                    else
                    {
                      VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTTimeExpiredMessage, TXTTimeExpiredDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                      return;
                    }
                  }
                  else
                  {
                    VDTMessageBox.VDTMessageBox.Show(TXTUserNotallowedSingleTitle, TXTUserNotallowedSingleMessage, TXTUserNotallowedSingleDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    return;
                  }
                }
                else
                {
                  VDTMessageBox.VDTMessageBox.Show(TXTUserNotallowedSingleTitle, TXTUserNotallowedSingleMessage, TXTUserNotallowedSingleDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                  return;
                }
              }
              else
              {
                VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTUserNotallowedMessage, TXTUserNotallowedDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                return;
              }
            }
            else
            {
              VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTUnknownErrorMessage, TXTUnknownErrorDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
              return;
            }
          }
          else
          {
            // Without UseSoftware, a plain hex file is ignored silently, even if it was entered by
            // hand in the afc-only dialog.
            if (objSecurityManager.AccessFeature(ALADINMainFeatures.UseSoftware))
            {
              strSingleHexFilename = openFileDialogSingle.FileName;
            }
            else
            {
              return;
            }
          }
          // HexContend einmalig Laden um Datei auf Plausibilität zu prüfen
          String _HexFile = DownloadHelper.GetHexContentFromFile(strSingleHexFilename, true);
          // An empty result from the content check marks the file as not plausible, so the
          // selection is reset and the flash button is disabled.
          if (_HexFile != "")
          {
            TextHexFileSelect.Text = strSingleHexFilename;
            ((NotifyBool)this.Resources["FileIsSelected"]).Value = true;
            HexFileNewsTicker.Clear();
            // Dateityp bestimmen
            AnalyseDownloadTyp(this.strSingleHexFilename);
            HexFileNewsTicker.NewMessage(strTXTFlawhNowHexFile, StateIcons.Information);
          }
          else
          {
            strSingleHexFilename = "";
            this.TextHexFileSelect.Text = "";
            HexFileNewsTicker.Clear();
            ((NotifyBool)this.Resources["FileIsSelected"]).Value = false;
            HexFileNewsTicker.NewMessage(strTXTCheckHexFile, StateIcons.Error);
          }
        }
      }
      catch (Exception ex)
      {
        objLogger.Log(ex);
      }
    }

    // Analysiert den Download-Typ des Hexfiles und wählt im DownloadTyp-Box den Eintrag aus
    private void AnalyseDownloadTyp(string File)
    {
      // Classifies by the file name without extension, testing the rules in order so the first
      // match wins. For example, "ECU-L01" gives Loader ("-L"); "X-SWDS" gives Software + Dataset;
      // "ECU-12" has exactly one dash and gives Software; "ECU-12-34" has two dashes and gives
      // DataSet; "ECU12" gives Any. "PS" counts for Software only when it does not start the name.
      // The tests are case-sensitive.
      try
      {
        string lFilename = System.IO.Path.GetFileNameWithoutExtension(File);
        if (lFilename.Contains("-L") || lFilename.Contains("-U"))
        {
          this.DownloadTypBox.SelectedIndex = (int)DownloadTypes.Loader;
          this.iDownloadTyp = (int)DownloadTypes.Loader;
        }
        else if (lFilename.Contains("SWDS")) //Neuer Dateityp Software + Dataset [ALD-216]
        {
          this.DownloadTypBox.SelectedIndex = (int)DownloadTypes.Software_DataSet;
          this.iDownloadTyp = (int)DownloadTypes.Software_DataSet;
        }
        else if (((lFilename.IndexOf("-") >= 0) && (lFilename.IndexOf("-") == lFilename.LastIndexOf("-"))) || lFilename.IndexOf("PS") > 0)
        {
          this.DownloadTypBox.SelectedIndex = (int)DownloadTypes.Software;
          this.iDownloadTyp = (int)DownloadTypes.Software;
        }
        else if ((lFilename.IndexOf("-") >= 0) && (lFilename.IndexOf("-") != lFilename.LastIndexOf("-")))
        {
          this.DownloadTypBox.SelectedIndex = (int)DownloadTypes.DataSet;
          this.iDownloadTyp = (int)DownloadTypes.DataSet;
        }
        else
        {
          this.DownloadTypBox.SelectedIndex = (int)DownloadTypes.Any;
          this.iDownloadTyp = (int)DownloadTypes.Any;
        }
      }
      catch (Exception ex)
      {
        // On any failure the neutral Any type is selected, so the page never keeps a stale type.
        objLogger.Log(ex);
        this.DownloadTypBox.SelectedIndex = (int)DownloadTypes.Any;
        this.iDownloadTyp = (int)DownloadTypes.Any;

      }
    }

    // Übernimmt den in der Combobox gewählten Download-Typ
    private void DownloadTypBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        // Also fires when the code sets SelectedIndex, so iDownloadTyp follows both automatic and
        // manual selection.
        this.iDownloadTyp = this.DownloadTypBox.SelectedIndex;
      }
      catch (Exception ex)
      {
        objLogger.Log(ex);
      }
    }


    /// <summary>
    /// Starts the flash. The progress bar and ticker are reset, and the worker lock is taken until
    /// RunWorkerCompleted frees it.
    /// </summary>
    private void FlashHexFile_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (HexFileWorker == null)
        {
          HexFileWorker = new BackgroundWorker();
          HexFileWorker.WorkerReportsProgress = true;
          HexFileWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(HexFileWorker_RunWorkerCompleted);
          HexFileWorker.ProgressChanged += new ProgressChangedEventHandler(HexFileWorker_ProgressChanged);
          HexFileWorker.DoWork += new DoWorkEventHandler(HexFileWorker_DoWork);
        }
        // Resets the last block so the first progress report of this run always adds a new ticker
        // line.
        LastDownloadBlockID = 0;
        this.Progressor.Visibility = System.Windows.Visibility.Visible;
        this.Progressor.Value = 0;
        this.HexFileNewsTicker.Clear();
        ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
        // BackgroundWorker throws if it is still busy; that exception is caught and logged below.
        HexFileWorker.RunWorkerAsync();
      }
      catch (Exception ex)
      {
        objLogger.Log(ex);
      }
    }

    /// <summary>
    /// Runs on the worker thread and touches no controls directly. It reads the path and type
    /// fields set on the UI thread and passes every status change through ReportProgress, which
    /// ProgressChanged handles on the UI thread.
    /// </summary>
    private void HexFileWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        // Download mit dem im ComboBox selektierten Filetyp
        String _HexContent = DownloadHelper.GetHexContentFromFile(this.strSingleHexFilename, false);
        BackgroundWorker lbgw = sender as BackgroundWorker;
        ProgressArgs progressargstart = new ProgressArgs();
        progressargstart.BlockID = (int)BlockIDs.CheckFile;
        // Each step reported from here uses 10 percent, so the bar sits at 10 until the download
        // itself reports other values.
        lbgw.ReportProgress(10, progressargstart);
        if (_HexContent != "")
        {

          Communication lCommunication = null;
          {
            lCommunication = new Communication();
            ProgressArgs progressargstart2 = new ProgressArgs();
            progressargstart2.BlockID = (int)BlockIDs.StartCommunication;
            lbgw.ReportProgress(10, progressargstart2);
            DownloadObject _DownloadObject = new DownloadObject();
            // The identifier passed to the download is the file name without extension.
            _DownloadObject.DownloadIndetifier = System.IO.Path.GetFileNameWithoutExtension(strSingleHexFilename);
            // Exactly one slot of the DownloadObject is filled. Software + Dataset and Software
            // both fill the Software slot, and Any uses AnyHex.
            if (this.iDownloadTyp == (int)DownloadTypes.Loader)
            {
              _DownloadObject.Loader = _HexContent;
            }
            else if (this.iDownloadTyp == (int)DownloadTypes.Software_DataSet)
            //Neuer Dateityp Software + Dataset [ALD-216]
            {
              _DownloadObject.Software = _HexContent;
            }
            else if (this.iDownloadTyp == (int)DownloadTypes.Software)
            {
              _DownloadObject.Software = _HexContent;
            }
            else if (this.iDownloadTyp == (int)DownloadTypes.DataSet)
            {
              _DownloadObject.DataSet = _HexContent;
            }
            else
            {
              _DownloadObject.AnyHex = _HexContent;
            }
            ProgressArgs progressargs = new ProgressArgs();
            progressargs.BlockID = (int)BlockIDs.DownloadStart;
            lbgw.ReportProgress(10, progressargs);
            // e.Result stays null if the content is empty or an exception is logged here; the
            // completion handler then shows a download error.
            e.Result = lCommunication.Download(lbgw, _DownloadObject, true, false);
          }
        }
        else
        {
          // An empty file reports StopDownload, and ProgressChanged shows it as a hex-file error.
          // e.Result stays unset in that case.
          ProgressArgs progressargstart2 = new ProgressArgs();
          progressargstart2.BlockID = (int)BlockIDs.StopDownload;
          lbgw.ReportProgress(10, progressargstart2);
        }
      }
      catch (Exception ex)
      {
        objLogger.Log(ex);
      }
    }

    /// <summary>
    /// Shows each reported step in the ticker. When a new block ID arrives, the previous line is
    /// marked OK and a new line is added. When the same block repeats, the last line is rewritten;
    /// for example, Downloading at 30 then 45 gives one line that changes from "Download ... 30 %"
    /// to "Download ... 45 %". Block IDs without a case only move the progress bar.
    /// </summary>
    private void HexFileWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      try
      {
        this.Progressor.Value = e.ProgressPercentage;
        // Every ReportProgress call in this flow has to pass a ProgressArgs as user state; any
        // other state makes the cast throw, and the exception is only logged.
        ProgressArgs progressargs = (ProgressArgs)e.UserState;
        BlockIDs id = (BlockIDs)progressargs.BlockID;
        switch (id)
        {
          case BlockIDs.DownloadRestart:
            this.HexFileNewsTicker.Clear();
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Normal;
            // The restart message shows the retry counter, for example "2 of 3" after the
            // localized restart text.
            this.HexFileNewsTicker.NewMessage(strTXTRestartDownload + progressargs.CurrentStep.ToString() + " of " + progressargs.NrOfSteps.ToString(), StateIcons.Warning);
            break;
          case BlockIDs.CheckFile:
            this.HexFileNewsTicker.Clear();
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Normal;
            this.HexFileNewsTicker.NewMessage(this.strTXTCheckHexFile, StateIcons.Warning);
            break;
          case BlockIDs.StartCommunication:
            this.HexFileNewsTicker.UpdateMessage(StateIcons.OK);
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Connecting;
            this.HexFileNewsTicker.NewMessage(this.strTXTCheckCommunication, StateIcons.Warning);
            break;
          case BlockIDs.StopDownload:
            this.HexFileNewsTicker.Clear();
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Normal;
            this.HexFileNewsTicker.NewMessage(this.strTXTCheckHexFile, StateIcons.Error);
            break;
          case BlockIDs.DownloadStart:
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Downloading;
            if (this.LastDownloadBlockID != id)
            {
              this.HexFileNewsTicker.UpdateMessage(StateIcons.OK);
              this.HexFileNewsTicker.NewMessage(this.strTXTInitialDownload, StateIcons.Warning);
            }
            else
            {
              this.HexFileNewsTicker.UpdateMessage(this.strTXTInitialDownload, StateIcons.Warning);
            }
            break;
          case BlockIDs.Downloading:
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Downloading;
            this.HexFileNewsTicker.UpdateMessage(StateIcons.OK);
            if (this.LastDownloadBlockID != id)
            {
              this.HexFileNewsTicker.NewMessage("Download ... " + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
            }
            else
            {
              this.HexFileNewsTicker.UpdateMessage("Download ... " + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
            }
            break;
          case BlockIDs.StopDownloading:
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Downloading;
            this.HexFileNewsTicker.UpdateMessage(StateIcons.OK);
            if (this.LastDownloadBlockID != id)
            {
              this.HexFileNewsTicker.NewMessage(this.strTXTFinishDownload, StateIcons.Warning);
            }
            else
            {
              this.HexFileNewsTicker.UpdateMessage(this.strTXTFinishDownload, StateIcons.Warning);
            }
            break;
          case BlockIDs.EcuUpgrade:
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Downloading;
            this.HexFileNewsTicker.UpdateMessage(StateIcons.OK);
            if (this.LastDownloadBlockID != id)
            {
              this.HexFileNewsTicker.NewMessage(this.strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
            }
            else
            {
              this.HexFileNewsTicker.UpdateMessage(this.strTXTUpgradeDownload + e.ProgressPercentage.ToString() + " %", StateIcons.Warning);
            }
            break;
          case BlockIDs.WaitingDownload:
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Downloading;
            this.HexFileNewsTicker.UpdateMessage(StateIcons.OK);
            if (this.LastDownloadBlockID != id)
            {
              this.HexFileNewsTicker.NewMessage(this.strTXTWaitingAfterDownload + e.ProgressPercentage.ToString(), StateIcons.Warning);
            }
            else
            {
              this.HexFileNewsTicker.UpdateMessage(this.strTXTWaitingAfterDownload + e.ProgressPercentage.ToString(), StateIcons.Warning);
            }
            break;
          case BlockIDs.WaitingSecurityAccess:
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Downloading;
            this.HexFileNewsTicker.UpdateMessage(StateIcons.OK);
            if (this.LastDownloadBlockID != id)
            {
              this.HexFileNewsTicker.NewMessage(this.strTXTWaitingAfterSecurityAccess + e.ProgressPercentage.ToString(), StateIcons.Warning);
            }
            else
            {
              this.HexFileNewsTicker.UpdateMessage(this.strTXTWaitingAfterSecurityAccess + e.ProgressPercentage.ToString(), StateIcons.Warning);
            }
            break;
          case BlockIDs.SecurityAccessCheck:
            this.HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Downloading;
            this.HexFileNewsTicker.UpdateMessage(StateIcons.OK);
            if (this.LastDownloadBlockID != id)
            {
              this.HexFileNewsTicker.NewMessage(this.strTXTSecurityAcces, StateIcons.Warning);
            }
            else
            {
              this.HexFileNewsTicker.UpdateMessage(this.strTXTSecurityAcces, StateIcons.Warning);
            }
            break;
        }
        // Stored after the switch so the next report compares against this block.
        LastDownloadBlockID = id;

      }
      catch (Exception ex)
      {
        objLogger.Log(ex);
      }
    }

    /// <summary>
    /// Runs on the UI thread once DoWork ends, including when DoWork logged an exception. The lock
    /// is released and the busy display is reset before the result is read.
    /// </summary>
    private void HexFileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
      Progressor.Visibility = System.Windows.Visibility.Hidden;
      HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Normal;
      PlaySounds.PlayInform();
      try
      {
        CommunicationResult result = e.Result as CommunicationResult;
        // A missing result covers every case where DoWork did not finish a download call, and it
        // is shown as a generic download error for the current file.
        if (result == null)
        {
          HexFileNewsTicker.UpdateMessage(StateIcons.Error);
          HexFileNewsTicker.NewMessage(this.strTXTDownloadError, StateIcons.Error);
          HexFileNewsTicker.NewMessage("File: " + System.IO.Path.GetFileName(strSingleHexFilename), StateIcons.Error);
          HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Error;
          Progressor.Value = 0;
          return;
        }

        // Zero or a positive ResultState counts as success. A negative value is shown as an error,
        // together with its code and the text from Transformer.
        if (result.ResultState >= 0)
        {
          string strSoftwareName = "";
          // With the Any type no branch matches, so the dialog's detail text stays empty.
          if (this.iDownloadTyp == (int)DownloadTypes.Loader)
          {
            strSoftwareName = "Loader: " + this.strSingleHexFilename;
          }
          else if (this.iDownloadTyp == (int)DownloadTypes.Software_DataSet)
            // Neuer Dateityp Software + Dataset [ALD-216]
          {
            strSoftwareName = "Software + Dataset: " + this.strSingleHexFilename;
          }
          else if (this.iDownloadTyp == (int)DownloadTypes.Software)
          {
            strSoftwareName = "Software: " + this.strSingleHexFilename;
          }
          else if (this.iDownloadTyp == (int)DownloadTypes.DataSet)
          {
            strSoftwareName = "Dataset: " + this.strSingleHexFilename;
          }

          HexFileNewsTicker.UpdateMessage(StateIcons.OK);
          HexFileNewsTicker.NewMessage(this.strTXTDownloadReady, StateIcons.OK);

          HexFileNewsTicker.NewMessage("File: " + System.IO.Path.GetFileName(strSingleHexFilename), StateIcons.OK);
          // Clearing the path after success means a second flash needs a new selection.
          strSingleHexFilename = "";
          TextHexFileSelect.Text = "";

          VDTMessageBox.VDTMessageBox _MessageBox = new VDTMessageBox.VDTMessageBox();
          // Confirming the success dialog with OK leaves the page for the home view.
          if (VDTMessageBox.VDTMessageBox.Show("Download", this.strTXTDownloadReady, strSoftwareName, VDTMessageBoxButtons.OK, VDTMessageBoxImage.OK) == VDTMessageBoxResult.Ok)
          {
            objGlobalDPLink.NavigateHome();
          }

        }
        else
        {
          // On failure the path stays set, so the same file can be flashed again right away.
          HexFileNewsTicker.UpdateMessage(StateIcons.Error);
          HexFileNewsTicker.NewMessage(this.strTXTDownloadError, StateIcons.Error);
          HexFileNewsTicker.NewMessage("Code: " + result.ResultState + " - " + Transformer.CommunicationResultStateToMessage(result.ResultState), StateIcons.Error);
          HexFileNewsTicker.NewMessage("File: " + System.IO.Path.GetFileName(strSingleHexFilename), StateIcons.Error);
          HexFileNewsTicker.CommunicationVisualState = CommunicationVisualStates.Error;
        }
        Progressor.Visibility = System.Windows.Visibility.Hidden;
        Progressor.Value = 0;
      }
      catch (Exception ex)
      {
        objLogger.Log(ex);
      }
    }

    #endregion

    private void NavigateHome_Click(object sender, RoutedEventArgs e)
    {
      objGlobalDPLink.NavigateHome();
    }
  }
}
