/*
 * Drives a WPF panel that reads a TIM data record from a control unit with a diagnostic request,
 * lets the user edit it through the bound TIMObject, and writes it back with either the "2E E1 05"
 * or the "2E E1 03" request prefix. Reads and writes each run on their own BackgroundWorker,
 * created on first use. Each start marks the shared BackgroundWorkerLock resource busy, each
 * completion handler frees it, and every change of that lock is copied into the BackgroundWorking
 * property. A successful write always starts a read-back, which compares the returned hex string
 * with the data that was sent before loading it into TIMObject, and reports the outcome in
 * MessageTicker. The version and generation of the read data, the user's security rights and
 * whether the read returned an empty TIM together decide whether the two write buttons are
 * enabled.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Resources;
using System.Threading;
using System.Windows.Resources;
using System.IO;
using System.ComponentModel;

using CallaRel.VDTMessageBox;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.TIMFunctions;
using VDT.BasicApplicationLayer.Sound;
using VDT.BasicApplicationLayer.Security;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTTIMFunctionsDIWAUDSUserControl.xaml
    /// </summary>
    public partial class VDTTIMFunctionsDIWAUDSUserControl : UserControl, INotifyPropertyChanged
    {
        #region Errormessages

        /// <summary>
        /// Built-in default texts, used until GetMessageTexts runs on Loaded. After that each field
        /// holds whatever ResourceManager.GetString returns for its key, which is null when the
        /// resources lack that key.
        /// </summary>
        string TXTerrorReadingTimDataFileTitle = "TIM Data File Error!";
        string TXTerrorReadingTimDataFile = "TIM Data Read Error!";
        string TXTerrorReadingTimDataTitle = "TIM Data Read Error!";
        string TXTerrorWritingTimDataTitle = "TIM Data Write Error!";
        string TXTerrorReadingTimDataMessage = "Die TIM Daten konnten nicht gelesen werden";
        string TXTerrorWritingTimDataMessage = "Die TIM Daten konnten nicht geschrieben werden";
        string TXTerrorReadingTimDataUnplausiebel = "Die vom Steuergerät gemeldeten TIM Daten sind nicht plausiebel";
        string TXTerrorReadingTimDataNotWorking = "Die vom Steuergerät gemeldeten TIM Daten konnten nicht aufgelöst werden";
        string TXTerrorReadingTimDataNegativResponse = "Das Steuergerät hat mit einem negativen Response geantwortet";
        string TXTerrorTimDataNoResponse = "Unbekannter Fehler in Kommunikation";
        //--------
        string TXTerrorWritingTimDataMessageConditions = "Das Steuergerät kann die TIM Daten nicht schreiben, da die Bedingung nicht korrekt sind.";
        string TXTerrorWritingTimDataMessageInvalidFormat = "Das Steuergerät kann die TIM Daten nicht schreiben, da ein oder mehrere Daten nicht gültig sind.";
        string TXTerrorWritingTimDataMessageUnknown = "Das Steuergerät kann die TIM Daten nicht schreiben. Unbekannter negativ Response";
        string TXTerrorWritingTimDataMessageDiagnosticMode = "TIM data could not be written. Wrong diagnostic mode.";
        //--------
        string TXTreadwriteSuccessECU = "TIM Daten wurden ins TIM erfolgreich geschrieben";
        string TXTreadwriteSuccessTIM = "TIM Daten wurden erfolgreich in die ECU geschrieben";
        string TXTreadwriteFail = "ACHTUNG ! TIM Daten wurden nicht ins TIM übernommen";
        //--------
        string TXTwriteProcess_1 = "TIM Daten werden an ECU gemeldet ...";
        string TXTwriteProcess_2 = "TIM Daten wurden von ECU akzeptiert";
        string TXTwriteProcess_2_fail = "TIM data were not accepted by ECU.";
        string TXTwriteProcess_3 = "ECU Wartezeit für TIM Daten Verarbeitung ... ";
        string TXTwriteProcess_4 = "Kommunikationsschicht wird gestoppt ...!";
        string TXTwriteProcess_5 = "Wartezeit nach Kommunikationsstop ... ";
        string TXTwriteProcess_6 = "Kommunikationsschicht wird gestartet ...!";
        string TXTwriteProcess_7 = "Wartezeit nach kommunikationsstart ... ";
        string TXTwriteProcess_8 = "ECU Reset ... ";
        string TXTwriteProcess_9 = "Warte auf ECU ... ";
        string TXTwriteProcess_10 = "Kommunikationsschicht wird gestoppt ...!";
        string TXTwriteProcess_11 = "Wartezeit nach Kommunikationsstop ... ";
        string TXTwriteProcess_12 = "Kommunikationsschicht wird gestartet ...!";

        string TXTrightRead = "Lesen";
        string TXTrightReadWrite = "Lesen und Schreiben";

        #endregion

        /// <summary>
        /// In this code it is raised only for BackgroundWorking.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name when at least one handler is
        /// attached; with no handlers nothing happens.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Members

        /// <summary>
        /// The record the page edits. It is a dependency property so the XAML can bind to its
        /// fields. UserControl_Loaded puts a fresh instance here before each initial read, and
        /// every read, write and file action works on whatever instance is held here at that
        /// moment.
        /// </summary>
        public TIM_DIWA_Basic_DataObject TIMObject
        {
            get { return (TIM_DIWA_Basic_DataObject)GetValue(TIMObjectProperty); }
            set { SetValue(TIMObjectProperty, value); }
        }
        public static readonly DependencyProperty TIMObjectProperty =
            DependencyProperty.Register("TIMObject", typeof(TIM_DIWA_Basic_DataObject), typeof(VDTTIMFunctionsDIWAUDSUserControl));

        /// <summary>
        /// Backing field of BackgroundWorking. It is public, and UserControl_Loaded writes it
        /// directly, which changes the value without raising PropertyChanged.
        /// </summary>
        public bool bBackgroundWorking = false;
        /// <summary>
        /// Holds the IsFree value of the BackgroundWorkerLock resource, so it is true while no
        /// worker runs and false while a read or write is pending. PropertyChanged is raised only
        /// when the value actually changes.
        /// </summary>
        public bool BackgroundWorking
        {
            get { return bBackgroundWorking; }
            set
            {
                if (value != this.bBackgroundWorking)
                {
                    this.bBackgroundWorking = value;
                    NotifyPropertyChanged("BackgroundWorking");
                }
            }
        }

        /// <summary>
        /// Set true when a write starts. It is set false when the write fails, or when the read
        /// that follows a successful write completes, in any branch or in the catch, so it stays
        /// true across both the write and its verification read.
        /// </summary>
        public bool WritingInProgress = false;
        /// <summary>
        /// These flags tell the read-back which success message to show. WriteTIMToTIM and
        /// WriteTIMToECU each set exactly one of them to true.
        /// </summary>
        public bool IsWritingToTIM = false;
        public bool IsWritingToECU = false;
        /// <summary>
        /// Answers whether the user may use the TIM service and whether the user is a developer;
        /// both answers decide which controls are enabled.
        /// </summary>
        private SecurityManager objSecurity;        
        /// <summary>
        /// True only after a successful read whose version and generation both format as "n.a.".
        /// While it is true, EnableButtons ignores requests to disable the write buttons for
        /// developers.
        /// </summary>
        private bool isEmptyTIM = false;

        /// <summary>
        /// Runs on every property change of the lock resource and copies its IsFree state into
        /// BackgroundWorking, which then raises this control's own notification.
        /// </summary>
        private void VDTTIMFunctionsDIWAUDSUserControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BackgroundWorking = ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree;
        }

        #endregion
        
        /// <summary>
        /// The lock resource is looked up after InitializeComponent so that the resources declared
        /// with the control are present. Subscribing here means every IsFree change made by the
        /// read and write paths reaches BackgroundWorking.
        /// </summary>
        public VDTTIMFunctionsDIWAUDSUserControl()
        {
            InitializeComponent();
        
            objSecurity = new SecurityManager();
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).PropertyChanged += new PropertyChangedEventHandler(VDTTIMFunctionsDIWAUDSUserControl_PropertyChanged);
        }

        /// <summary>
        /// Texts and rights are loaded before the first read starts, so any error shown by that
        /// read already uses the localized texts.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Written through the field, so no PropertyChanged is raised for this reset.
            bBackgroundWorking = false;
            GetMessageTexts();
            CheckUserLevel();
            // Loaded can fire again when the control is added to a visual tree again. Each time no
            // read is still running, the data object is replaced and read anew.
            if (TIMDataReadWorker == null || !TIMDataReadWorker.IsBusy)
            {
                TIMObject = new TIM_DIWA_Basic_DataObject();
                ReadTIMData(false);
            }
        }

        /// <summary>
        /// Replaces each default message text with its localized counterpart from the Messages
        /// resources. GetString uses the current UI culture, and since this runs on each Loaded, a
        /// culture change between loads takes effect at the next load.
        /// </summary>
        private void GetMessageTexts()
        {
            ResourceManager resourceManager = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            TXTerrorReadingTimDataTitle = resourceManager.GetString("TIM_ErrorRead");
            TXTerrorWritingTimDataTitle = resourceManager.GetString("TIM_ErrorWrite");
            TXTerrorReadingTimDataMessage = resourceManager.GetString("TIM_NoRead");
            TXTerrorWritingTimDataMessage = resourceManager.GetString("TIM_NoWrite");
            TXTerrorReadingTimDataUnplausiebel = resourceManager.GetString("TIM_DataNoGood");
            TXTerrorReadingTimDataNotWorking = resourceManager.GetString("TIM_DataWrongFormat");
            TXTerrorReadingTimDataNegativResponse = resourceManager.GetString("TIM_NRC");
            TXTerrorTimDataNoResponse = resourceManager.GetString("TIM_ErrorUnkown");
            //--------
            TXTerrorWritingTimDataMessageConditions = resourceManager.GetString("TIM_NRC22");
            TXTerrorWritingTimDataMessageInvalidFormat = resourceManager.GetString("TIM_NRC31");
            TXTerrorWritingTimDataMessageUnknown = resourceManager.GetString("TIM_NRCUnknown");
            TXTerrorWritingTimDataMessageDiagnosticMode = resourceManager.GetString("TIM_NRC80");
            //--------
            TXTwriteProcess_1 = resourceManager.GetString("TIM_Write1");
            TXTwriteProcess_2 = resourceManager.GetString("TIM_Write2");
            TXTwriteProcess_3 = resourceManager.GetString("TIM_Write3");
            TXTwriteProcess_4 = resourceManager.GetString("TIM_Write4");
            TXTwriteProcess_5 = resourceManager.GetString("TIM_Write5");
            TXTwriteProcess_6 = resourceManager.GetString("TIM_Write6");
            TXTwriteProcess_7 = resourceManager.GetString("TIM_Write7");
            TXTwriteProcess_8 = resourceManager.GetString("TIM_Write8");
            TXTwriteProcess_9 = resourceManager.GetString("TIM_Write9");
            TXTwriteProcess_10 = resourceManager.GetString("TIM_Write10");
            TXTwriteProcess_11 = resourceManager.GetString("TIM_Write11");
            TXTwriteProcess_12 = resourceManager.GetString("TIM_Write12");
            //--------
            TXTrightRead = resourceManager.GetString("SP_Read");
            TXTrightReadWrite = resourceManager.GetString("SP_ReadAndWrite");
            //--------
            TXTreadwriteSuccessTIM = resourceManager.GetString("TIM_SavedTIM");
            TXTreadwriteSuccessECU = resourceManager.GetString("TIM_SavedECU");
            //---------
            TXTerrorReadingTimDataFile = resourceManager.GetString("TIM_ErrorReadTim");
            TXTerrorReadingTimDataFileTitle = resourceManager.GetString("TIM_ErrorInvalidTimFile");
        }

        /// <summary>
        /// Sets the shared UserLevelIsFree flag and the rights label from the security check:
        /// read-and-write when TIM service access is granted, read-only otherwise. The flag is a
        /// resource object, so anything bound to its Value follows the change.
        /// </summary>
        private void CheckUserLevel()
        {
            if (objSecurity.AccessTIMService())
            {
                ((NotifyBool)this.Resources["UserLevelIsFree"]).Value = true;
                RightsLevel.Content = TXTrightReadWrite;
            }
            else
            {
                ((NotifyBool)this.Resources["UserLevelIsFree"]).Value = false;
                RightsLevel.Content = TXTrightRead;
            }
        }

        #region GEN and VERSION check

        /// <summary>
        /// Any change of the version selection rechecks the version and generation pair, which can
        /// enable or disable the write buttons.
        /// </summary>
        private void CBversion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckGenAndVersion();
        }

        /// <summary>
        /// Allowed pairs are version "H" with generation "5" and version "S" with generation "6";
        /// any other version is accepted as is. A mismatch shows VersionGen_Warning and asks
        /// EnableButtons to disable writing. For "S" with "6", the buttons are enabled only while
        /// CBversion is disabled, which the read completion does for non-developers. For example, a
        /// developer who reads "S"/"6" keeps CBversion enabled, so this check sends a disable
        /// request.
        /// </summary>
        private void CheckGenAndVersion()
        {
            if (TIMObject.Version.FormatedValue == "H")
            {
                if (TIMObject.Generation.FormatedValue != "5")
                {
                    VersionGen_Warning.Visibility = Visibility.Visible;
                    EnableButtons(false);
                }
                else
                {
                    VersionGen_Warning.Visibility = Visibility.Collapsed;
                    EnableButtons(true);
                }
            }
            else if (TIMObject.Version.FormatedValue == "S")
            {
                if (TIMObject.Generation.FormatedValue == "6")
                {
                    VersionGen_Warning.Visibility = Visibility.Collapsed;
                    if (!CBversion.IsEnabled)
                    {
                        EnableButtons(true);
                    }
                    else
                    {
                        EnableButtons(false);
                    }
                }
                else
                {
                    VersionGen_Warning.Visibility = Visibility.Visible;
                    EnableButtons(false);
                }
            }
            else
            {
                VersionGen_Warning.Visibility = Visibility.Collapsed;
                EnableButtons(true);
            }
        }

        /// <summary>
        /// A request to enable is always applied. A request to disable is applied unless the user
        /// is a developer and the last read returned an empty TIM; in that case both buttons keep
        /// their current state.
        /// </summary>
        private void EnableButtons(bool enable)
        {
            // The inner !enable is already implied when this part of the test is reached, so the
            // test reduces to enable || !IsZenririxDeveloper || !isEmptyTIM. Worked case:
            // enable=false, developer=true, empty=true gives false, and nothing changes.
            if (enable || (!enable && (!objSecurity.IsZenririxDeveloper || !isEmptyTIM)))
            {
                ButtonWriteToEcu.IsEnabled = enable;
                ButtonWriteToTim.IsEnabled = enable;
            }
        }
        #endregion

        #region TIM data READ Worker

        /// <summary>
        /// Created on the first read and then reused; its handlers are attached only once, at
        /// creation.
        /// </summary>
        BackgroundWorker TIMDataReadWorker;
        /// <summary>
        /// Set by each ReadTIMData call. The completion handler reads it to decide whether to check
        /// the read data against what was just written and whether to add write-failure lines to
        /// the ticker.
        /// </summary>
        bool ReadAfterWriting = false;

        /// <summary>
        /// Marks the lock busy before starting, and the completion handler frees it. A
        /// BackgroundWorker throws InvalidOperationException when RunWorkerAsync is called while it
        /// is still busy, so a new read may only start after the previous one has completed.
        /// </summary>
        private void ReadTIMData(bool AfterWriting)
        {
            if (TIMDataReadWorker == null)
            {
                TIMDataReadWorker = new BackgroundWorker();
                TIMDataReadWorker.DoWork += new DoWorkEventHandler(TIMDataReadWorker_DoWork);
                TIMDataReadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TIMDataReadWorker_RunWorkerCompleted);
            }
            ReadAfterWriting = AfterWriting;
            // A read that follows a write keeps the ticker, so the write step lines stay visible
            // next to the result.
            if (!AfterWriting) MessageTicker.Clear();
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
            TIMDataReadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a pool thread. It waits 1.1 seconds, then sends the read request and passes the
        /// CommunicationResult to the completion handler through e.Result.
        /// </summary>
        private void TIMDataReadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(1100);
            BackgroundWorker worker = sender as BackgroundWorker;
            Communication objCommunication = null;
            objCommunication = new Communication();
            e.Result = objCommunication.SendRequest(worker, "22 E1 05");
        }

        /// <summary>
        /// Runs on the thread that started the worker, so it can touch controls directly. The lock
        /// is freed first, so the UI is released whatever the outcome. If DoWork threw, reading
        /// e.Result throws; a null result, or a response too short for the Substring calls, also
        /// throws. All of these end in the catch, which logs the exception and shows the generic
        /// error.
        /// </summary>
        private void TIMDataReadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
                CommunicationResult result = e.Result as CommunicationResult;

                string response = "";
                if (result.Result != null)
                {
                    response = result.Result.Trim();
                }

                // A negative ResultState or a response that starts with "7F" counts as a failure.
                // An empty response makes Substring(0, 2) throw, so it reaches the catch instead
                // of this branch.
                if (result.ResultState < 0 || response.Substring(0, 2) == "7F")
                {
                    if (ReadAfterWriting == true) MessageTicker.NewMessage(TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.Error);
                    //show error
                    string tmpMessageTitle = TXTerrorReadingTimDataTitle;
                    string tmpMessage = TXTerrorReadingTimDataMessage;
                    string tmpMessageText = "";
                    // ResultState -100 and the "7F" prefix both show the negative-response text;
                    // every other failure shows the unknown-communication text. Both are followed
                    // by the raw response.
                    if (result.ResultState == -100 || response.Substring(0, 2) == "7F")
                    {
                        tmpMessageText = "NRC: " + TXTerrorReadingTimDataNegativResponse + Environment.NewLine + response;
                    }
                    else
                    {
                        tmpMessageText = TXTerrorTimDataNoResponse + Environment.NewLine + response;
                    }
                    VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                }
                else
                {
                    // Drops the first nine characters, that is, three two-digit bytes with their
                    // spaces. For example, "AA BB CC 01 02" becomes "01 02". A response shorter
                    // than nine characters throws here and ends in the catch.
                    string timdataString = response.Substring(9, response.Length - 9);
                    // Fewer than 80 characters left after the header counts as implausible data
                    // and is reported with that text.
                    if (timdataString.Length >= 80)
                    {
                        if (ReadAfterWriting == true)
                        {
                            // Taken before SetTIMhexString below is given the read data, so the
                            // comparison is made against the data held when the write was sent.
                            string timdataStringActual = TIMObject.GetTIMhexString();
                            //validate writing
                            if (timdataString != timdataStringActual)
                            {
                                MessageTicker.NewMessage(TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.Error);
                            }
                            else
                            {
                                // On a match, the write step lines are replaced by a single
                                // success line chosen by the IsWriting flags.
                                MessageTicker.Clear();
                                if (IsWritingToECU) MessageTicker.NewMessage(TXTreadwriteSuccessECU, ZenririxDiagnosticThemes.StateIcons.Ok);
                                if (IsWritingToTIM) MessageTicker.NewMessage(TXTreadwriteSuccessTIM, ZenririxDiagnosticThemes.StateIcons.Ok);
                            }

                        }

                        // The read data is loaded even when the check above failed, so the page
                        // shows the data that was read back. A false result only adds the format
                        // error below; the version checks that follow still run.
                        bool result_timDataInterpreter = TIMObject.SetTIMhexString(timdataString);
                        
                        if(result_timDataInterpreter == false)
                        {
                            //show error
                            if (ReadAfterWriting == true) MessageTicker.NewMessage(TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.Error);
                            string tmpMessageTitle = TXTerrorReadingTimDataTitle;
                            string tmpMessage = TXTerrorReadingTimDataMessage;
                            string tmpMessageText = TXTerrorReadingTimDataNotWorking + Environment.NewLine + response;
                            VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }

                        // Recomputed on each read that passes the length test; it stays false
                        // unless both fields are "n.a.".
                        isEmptyTIM = false;

                        // When a non-developer reads version "S", both version controls are locked
                        // and CheckGenAndVersion runs. With CBversion now disabled, generation "6"
                        // enables the write buttons and any other generation disables them. No
                        // other version runs the check here.
                        if (TIMObject.Version.FormatedValue == "S" && !objSecurity.IsZenririxDeveloper)
                        {
                            CBversion.IsEnabled = false;
                            HEXversion.IsEnabled = false;
                            CheckGenAndVersion();
                        }
                        else if (TIMObject.Version.FormatedValue == "n.a." && TIMObject.Generation.FormatedValue == "n.a.")
                        {
                            isEmptyTIM = true;
                        }
                    }
                    else
                    {
                        if (ReadAfterWriting == true) MessageTicker.NewMessage(TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.Error);
                        //show error
                        string tmpMessageTitle = TXTerrorReadingTimDataTitle;
                        string tmpMessage = TXTerrorReadingTimDataMessage;
                        string tmpMessageText = TXTerrorReadingTimDataUnplausiebel + Environment.NewLine + response;
                        VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    }
                }
                // Cleared after every completed read, including plain reads that did not follow a
                // write.
                WritingInProgress = false;
            }
            catch (Exception Ex)
            {
                // Logs the exception, then shows its message and stack trace under the
                // unknown-communication text.
                new Logger().Log(Ex);
                if (ReadAfterWriting == true) MessageTicker.NewMessage(TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.Error);
                //show error
                string tmpMessageTitle = TXTerrorReadingTimDataTitle;
                string tmpMessage = TXTerrorReadingTimDataMessage;
                string tmpMessageText = TXTerrorTimDataNoResponse + Environment.NewLine + Ex.Message.ToString() + Environment.NewLine + Ex.StackTrace.ToString();
                VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                WritingInProgress = false;
            }
        }

        #endregion

        #region TIM data WRITE Worker

        /// <summary>
        /// Prepares a write with the "2E E1 05" prefix and the TIM flag set. The read-back after it
        /// uses the "22 E1 05" read.
        /// </summary>
        private void WriteTIMToTIM()
        {
            IsWritingToTIM = true;
            IsWritingToECU = false;
            //Workaround to set the fields used in speed function to default
            if (TIMObject.InputAngleDrive.HexValue.ToLower() == "ff")
            {
                TIMObject.InputAngleDrive.FormatedValue = "0";
            }
            if (TIMObject.OutputAngleDrive.HexValue.ToLower() == "ff")
            {
                TIMObject.OutputAngleDrive.FormatedValue = "0";
            }
            // AutoSaveTIMData runs before GetTIMhexString, so the saved copy and the sent string
            // come from the same values after the angle reset.
            TIMObject.AutoSaveTIMData();
            // The trailing space lets RequestString + RobertsPlatoue form the full request text
            // that the write error dialogs show.
            RequestString = "2E E1 05 ";
            RobertsPlatoue = TIMObject.GetTIMhexString();
            WriteTIMData();
        }

        /// <summary>
        /// Same preparation as WriteTIMToTIM, but with the "2E E1 03" prefix and the ECU flag set.
        /// The read-back after it still issues the "22 E1 05" read and compares the result with the
        /// string sent here.
        /// </summary>
        private void WriteTIMToECU()
        {
            IsWritingToTIM = false;
            IsWritingToECU = true;
            //Workaround to set the fields used in speed function to default
            if (TIMObject.InputAngleDrive.HexValue.ToLower() == "ff")
            {
                TIMObject.InputAngleDrive.FormatedValue = "0";
            }
            if (TIMObject.OutputAngleDrive.HexValue.ToLower() == "ff")
            {
                TIMObject.OutputAngleDrive.FormatedValue = "0";
            }
            TIMObject.AutoSaveTIMData();
            RequestString = "2E E1 03 ";
            RobertsPlatoue = TIMObject.GetTIMhexString();
            WriteTIMData();
        }

        /// <summary>
        /// Created on the first write and then reused. It reports progress, so the step messages
        /// are handled on the UI thread.
        /// </summary>
        BackgroundWorker TIMDataWriteWorker;
        /// <summary>
        /// RequestString and RobertsPlatoue are set on the UI thread before RunWorkerAsync. DoWork
        /// reads them on the worker thread and the completion handler uses them for error texts, so
        /// they must not change while a write runs.
        /// </summary>
        string RequestString = "";
        string RobertsPlatoue = "";

        /// <summary>
        /// Step number of the last progress report, so that a repeated number rewrites the last
        /// ticker line instead of adding a new one. It is reset to -1 only when the write worker is
        /// first created and keeps its value between writes.
        /// </summary>
        int LastMessageStep = -1;

        /// <summary>
        /// Marks a write as running and the shared lock as busy, clears the ticker and sets
        /// MessageRow to a height of 100 so the step lines can be seen. The read and write workers
        /// are separate objects but share this one lock. The same busy-worker rule as for reads
        /// applies to RunWorkerAsync.
        /// </summary>
        private void WriteTIMData()
        {
            WritingInProgress = true;
            if (TIMDataWriteWorker == null)
            {
                MessageTicker.Clear();
                LastMessageStep = -1;
                TIMDataWriteWorker = new BackgroundWorker();
                TIMDataWriteWorker.WorkerReportsProgress = true;
                TIMDataWriteWorker.ProgressChanged += new ProgressChangedEventHandler(TIMDataWriteWorker_ProgressChanged);
                TIMDataWriteWorker.DoWork += new DoWorkEventHandler(TIMDataWriteWorker_DoWork);
                TIMDataWriteWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TIMDataWriteWorker_RunWorkerCompleted);
            }
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
            MessageTicker.Clear();
            MessageRow.Height = new GridLength(100);
            TIMDataWriteWorker.RunWorkerAsync();
        }

        /// <summary>
        /// UserState carries the step number from 1 to 12, which picks the text. ProgressPercentage
        /// carries a status: 0 to 99 means waiting, 100 or 200 means done, and -1 means error.
        /// Reports whose UserState is not an int are ignored.
        /// </summary>
        private void TIMDataWriteWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is int)
            {
                int writeStep = e.ProgressPercentage;
                int userData = (int)e.UserState;
                string message = "";
                switch (userData)
                {
                    case 1:
                        message = TXTwriteProcess_1;
                        break;
                    // Step 2 is the only step with a separate failure text, chosen when the status
                    // is -1.
                    case 2:
                        if (writeStep == -1)
                        {
                            message = TXTwriteProcess_2_fail;
                        }
                        else
                        {
                            message = TXTwriteProcess_2;
                        }
                        break;
                    // Waiting steps 3, 5, 7, 9 and 11 append the status value when it is below
                    // 200. For example, status 37 on step 3 gives the step-3 text followed by
                    // "37", status 100 appends "100", and status 200 shows the bare text.
                    case 3:
                        if (writeStep < 200)
                        {
                            message = TXTwriteProcess_3 + writeStep.ToString();
                        }
                        else
                        {
                            message = TXTwriteProcess_3;
                        }
                        break;
                    case 4:
                        message = TXTwriteProcess_4;
                        break;
                    case 5:
                        if (writeStep < 200)
                        {
                            message = TXTwriteProcess_5 + writeStep.ToString();
                        }
                        else
                        {
                            message = TXTwriteProcess_5;
                        }
                        break;
                    case 6:
                        message = TXTwriteProcess_6;
                        break;
                    case 7:
                        if (writeStep < 200)
                        {
                            message = TXTwriteProcess_7 + writeStep.ToString();
                        }
                        else
                        {
                            message = TXTwriteProcess_7;
                        }
                        break;
                    case 8:
                        message = TXTwriteProcess_8;
                        break;
                    case 9:
                        if (writeStep < 200)
                        {
                            message = TXTwriteProcess_9 + writeStep.ToString();
                        }
                        else
                        {
                            message = TXTwriteProcess_9;
                        }
                        break;
                    case 10:
                        message = TXTwriteProcess_10;
                        break;
                    case 11:
                        if (writeStep < 200)
                        {
                            message = TXTwriteProcess_11 + writeStep.ToString();
                        }
                        else
                        {
                            message = TXTwriteProcess_11;
                        }
                        break;
                    case 12:
                        message = TXTwriteProcess_12;
                        break;
                }

                // A repeated step number rewrites the last ticker line; a new number adds a line.
                // For example, reports (10, step 3), (20, step 3) and (100, step 3) give a single
                // line that counts up and ends with the done icon.
                if (LastMessageStep != userData)
                {
                    //New Message
                    if (100 > writeStep && writeStep >= 0)
                    {
                        MessageTicker.NewMessage(message, ZenririxDiagnosticThemes.StateIcons.Wait);
                    }
                    // A status from 101 to 199, or below -1, matches none of these three tests, so
                    // nothing is shown, yet LastMessageStep is still updated below.
                    if (writeStep == 100 || writeStep == 200)
                    {
                        MessageTicker.NewMessage(message, ZenririxDiagnosticThemes.StateIcons.Done);
                    }
                    if (writeStep == -1)
                    {
                        MessageTicker.NewMessage(message, ZenririxDiagnosticThemes.StateIcons.Error);
                    }
                }
                else
                {
                    //Override message
                    if (100 > writeStep && writeStep >= 0)
                    {
                        MessageTicker.UpdateMessage(message, ZenririxDiagnosticThemes.StateIcons.Wait);
                    }
                    if (writeStep == 100 || writeStep == 200)
                    {
                        MessageTicker.UpdateMessage(message, ZenririxDiagnosticThemes.StateIcons.Done);
                    }
                    if (writeStep == -1)
                    {
                        MessageTicker.UpdateMessage(message, ZenririxDiagnosticThemes.StateIcons.Error);
                    }
                }
                LastMessageStep = userData;
            }
        }

        /// <summary>
        /// Waits 1.1 seconds, then passes the worker, the request prefix and the data string to
        /// WriteTIMData. Because the worker itself is passed, WriteTIMData can send the step
        /// reports handled above. The second Communication replaces the first, so only that one is
        /// used.
        /// </summary>
        private void TIMDataWriteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            Thread.Sleep(1100);
            Communication objCommunication = null;
            objCommunication = new Communication();
            objCommunication = new Communication();
            e.Result = objCommunication.WriteTIMData(worker, RequestString, RobertsPlatoue);
        }

        /// <summary>
        /// Frees the lock and plays the inform sound before checking the outcome, so the sound
        /// plays on failures too, unless reading e.Result throws first. On success it starts the
        /// read-back, which takes the lock again; WritingInProgress is cleared only when that read
        /// finishes.
        /// </summary>
        private void TIMDataWriteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
                CommunicationResult result = e.Result as CommunicationResult;
                PlaySounds.PlayInform();
                string response = "";
                if (result.Result != null)
                {
                    response = result.Result.Trim();
                }

                // Same failure rule as for reads: a negative ResultState or a "7F" prefix. A
                // response shorter than two characters reaches the catch.
                if (result.ResultState < 0 || response.Substring(0, 2) == "7F")
                {
                    WritingInProgress = false;
                    //show error
                    string tmpMessageTitle = TXTerrorWritingTimDataTitle;
                    string tmpMessage = TXTerrorWritingTimDataMessage;

                    // For a negative response, the last ticker line is first rewritten with the
                    // negative-response text. The exact response then picks the dialog text: "7F
                    // 2E 22" gives the conditions text, "7F 2E 12" and "7F 2E 31" the invalid-data
                    // text, "7F 2E 10" the general write-failure text, and anything else the
                    // unknown text. Because the match is exact, a response with extra bytes falls
                    // to the unknown text.
                    if (result.ResultState == -100 || response.Substring(0, 2) == "7F")
                    {
                        MessageTicker.UpdateMessage(TXTerrorReadingTimDataNegativResponse, ZenririxDiagnosticThemes.StateIcons.Error);
                        if (response == "7F 2E 12")
                        {
                            string tmpMessageText = TXTerrorWritingTimDataMessageInvalidFormat + Environment.NewLine + "Request: " + RequestString + RobertsPlatoue + Environment.NewLine + "Response: " + response;
                            VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                        else if (response == "7F 2E 22")
                        {
                            string tmpMessageText = TXTerrorWritingTimDataMessageConditions + Environment.NewLine + "Request: " + RequestString + RobertsPlatoue + Environment.NewLine + "Response: " + response;
                            VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                        else if (response == "7F 2E 31")
                        {
                            string tmpMessageText = TXTerrorWritingTimDataMessageInvalidFormat + Environment.NewLine + "Request: " + RequestString + RobertsPlatoue + Environment.NewLine + "Response: " + response;
                            VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                        else if (response == "7F 2E 10")
                        {
                            string tmpMessageText = TXTerrorWritingTimDataMessage + Environment.NewLine + "Request: " + RequestString + RobertsPlatoue + Environment.NewLine + "Response: " + response;
                            VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                        else
                        {
                            string tmpMessageText = TXTerrorWritingTimDataMessageUnknown + Environment.NewLine + "Request: " + RequestString + RobertsPlatoue + Environment.NewLine + "Response: " + response;
                            VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        // A failure without a negative response rewrites the last ticker line with
                        // the unknown-error text.
                        MessageTicker.UpdateMessage(TXTerrorTimDataNoResponse, ZenririxDiagnosticThemes.StateIcons.Error);
                        string tmpMessageText = TXTerrorTimDataNoResponse + Environment.NewLine + "Response: " + response;
                        VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    }
                }
                else
                {
                    // A write is reported as successful only when this read-back matches the sent
                    // data. Passing true keeps the write step lines in the ticker.
                    ReadTIMData(true);         
                }
            }
            catch (Exception Ex)
            {
                // Logs the exception and shows it under the write error title. The lock was freed
                // at the top of the try block, or, if that line itself threw, it may still be
                // marked busy.
                new Logger().Log(Ex);
                //show error
                string tmpMessageTitle = TXTerrorWritingTimDataTitle;
                string tmpMessage = TXTerrorWritingTimDataMessage;
                string tmpMessageText = TXTerrorTimDataNoResponse + Environment.NewLine + Ex.Message.ToString() + Environment.NewLine + Ex.StackTrace.ToString();
                VDTMessageBox.VDTMessageBox.Show(tmpMessageTitle, tmpMessage, tmpMessageText, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                WritingInProgress = false;
            }        
        }

        #endregion

        #region interface to parrent window - control by parrent function panel

        /// <summary>
        /// Entry point for the parent panel; it acts on whichever TIMObject instance is current.
        /// </summary>
        public void SaveTIMDataLocal()
        {
            TIMObject.SaveTIMDataLocal();
        }

        /// <summary>
        /// When loading fails, the error dialog is shown and the record is reset, so the page shows
        /// reset data instead of whatever the failed load left behind.
        /// </summary>
        public void LoadTIMDataLocal()
        {
            if (!TIMObject.LoadTIMDataLocal())
            {
                VDTMessageBox.VDTMessageBox.Show(TXTerrorReadingTimDataFileTitle, TXTerrorReadingTimDataFile,"", VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                TIMObject.ResetTIMData();
            }
        }

        /// <summary>
        /// Same failure handling as LoadTIMDataLocal, but for an ECU file.
        /// </summary>
        public void LoadTIMDataFromECUFile()
        {
            if (!TIMObject.LoadTIMDataFromECUFile())
            {
                VDTMessageBox.VDTMessageBox.Show(TXTerrorReadingTimDataFileTitle, TXTerrorReadingTimDataFile, "", VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                TIMObject.ResetTIMData();
            }
        }

        /// <summary>
        /// Has no guard of its own, so callers must wait until no write is running; the write
        /// worker cannot be started while it is busy.
        /// </summary>
        public void WriteToTIM()
        {
            WriteTIMToTIM();
        }

        /// <summary>
        /// Follows the same path as the ECU button, with the same rule that no write may still be
        /// running.
        /// </summary>
        public void WriteToECU()
        {
            WriteTIMToECU();
        }


        #endregion

        #region UI controls
        
        private void productionDateSetToday_Click(object sender, RoutedEventArgs e)
        {
            // Uses the local clock at the moment of the click.
            TIMObject.ProductionDate.Date = DateTime.Now;
        }

        private void revisionDateSetToday_Click(object sender, RoutedEventArgs e)
        {
            TIMObject.RevisionDate.Date = DateTime.Now;
        }

        /// <summary>
        /// Same path as the parent's WriteToECU.
        /// </summary>
        private void ButtonWriteToECU_Click(object sender, RoutedEventArgs e)
        {
            WriteTIMToECU();
        }

        private void ButtonWriteToTIM_Click(object sender, RoutedEventArgs e)
        {
            WriteTIMToTIM();
        }

        /// <summary>
        /// A manual read clears the ticker and checks nothing against written data, because
        /// ReadAfterWriting is false.
        /// </summary>
        private void ButtonReadData_Click(object sender, RoutedEventArgs e)
        {
            ReadTIMData(false);
        }

        #endregion

    }
}
