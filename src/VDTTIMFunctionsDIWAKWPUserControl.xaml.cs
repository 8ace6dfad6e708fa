/*
 * A WPF user control that reads a TIM data record from a device, lets the user edit it through the
 * TIMObject dependency property, and writes it back either to the TIM or to the ECU. Two
 * BackgroundWorker instances handle the device traffic: the read worker sends "21 05", and the
 * write worker sends a request prefix plus the object's hex string. Both completion handlers run
 * on the UI thread. There they free the shared "BackgroundWorkerLock" resource, check for
 * failures, and report through MessageTicker and VDTMessageBox. A successful write always starts a
 * read-back, which compares the device data with the object to decide between a success and a
 * failure message. CheckGenAndVersion and DisableButtons then enable or block the write buttons
 * based on the Version and Generation values, the user's developer flag and whether the TIM looked
 * empty.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;
using VDT.DiagnosticLayer.TIMFunctions;
using System.CodeDom.Compiler;
using ZenririxDiagnosticThemes;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Security;
using VDT.Localization.Resources;
using CallaRel.VDTMessageBox;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Sound;

namespace CallaRel.Pages
{
    ///******************************************************************
    ///******************************************************************
    /// <summary>
    /// This class offers the TIM functions DIWA KWP (Transmission Interface Modul) to the user
    /// </summary>
    public partial class VDTTIMFunctionsDIWAKWPUserControl : UserControl, INotifyPropertyChanged
    {
        #region [CTOR and general]

        #region DependencyProperty

        /// <summary>
        /// DependencyProperty
        /// </summary>
        public static readonly DependencyProperty TIMObjectProperty =
            DependencyProperty.Register("TIMObject", typeof(TIM_DIWA_Basic_DataObject), typeof(VDTTIMFunctionsDIWAKWPUserControl));

        #endregion

        #region [CTOR and general]

        /// <summary>
        /// Backing field of BackgroundWorking. UserControl_Loaded sets it directly, so that reset
        /// raises no PropertyChanged notification.
        /// </summary>
        public bool bBackgroundWorking = false;
        /// <summary>
        /// Set to true by WriteTIMData. It becomes false again only at the end of a read completion
        /// or on a failed or thrown write completion, so a successful write stays "in progress"
        /// until its read-back has finished.
        /// </summary>
        public bool WritingInProgress = false;
        /// <summary>
        /// IsWritingToTIM and IsWritingToECU record which write target was used last. The read-back
        /// after a write uses them to choose the success text; WriteTIMToTIM and WriteTIMToECU
        /// always set them as an exclusive pair.
        /// </summary>
        public bool IsWritingToTIM = false;
        public bool IsWritingToECU = false;
        private SecurityManager objSecurity;
        /// <summary>
        /// True only when the last successful read gave "n.a." for both Version and Generation
        /// outside the "S"-without-developer case. While it is set, DisableButtons leaves the write
        /// buttons enabled.
        /// </summary>
        private bool isEmptyTIM = false;

        /// <summary>
        /// Created lazily by ReadTIMData and reused for every later read. UserControl_Loaded checks
        /// IsBusy before starting it again.
        /// </summary>
        private BackgroundWorker TIMDataReadWorker;
        /// <summary>
        /// Copied from the argument of ReadTIMData. It tells the read completion handler whether
        /// this read verifies a write and must also post ticker messages.
        /// </summary>
        private bool ReadAfterWriting;
        private BackgroundWorker TIMDataWriteWorker;

        /// <summary>
        /// Request prefix set by WriteTIMToTIM or WriteTIMToECU. The next field holds the hex
        /// payload taken from GetTIMhexString. Both are set on the UI thread before RunWorkerAsync,
        /// read by the write worker, and repeated in the write error dialogs.
        /// </summary>
        private String RequestString = "";
        private String RobertsPlatoue = "";
        /// <summary>
        /// Step number (the UserState of the last progress report) that the ticker currently shows,
        /// or -1 for none. A report for the same step updates that ticker line instead of adding a
        /// new one.
        /// </summary>
        private int LastMessageStep = -1;

        /// <summary>
        /// Localized texts filled by GetMessageTexts each time the control is loaded. They stay
        /// null until then, so dialogs shown before Loaded would carry no text.
        /// </summary>
        private String TXTerrorReadingTimDataFileTitle;
        private String TXTerrorReadingTimDataFile;
        private String TXTerrorReadingTimDataTitle;
        private String TXTerrorWritingTimDataTitle;
        private String TXTerrorReadingTimDataMessage;
        private String TXTerrorWritingTimDataMessage;
        private String TXTerrorReadingTimDataUnplausiebel;
        private String TXTerrorReadingTimDataNotWorking;
        private String TXTerrorReadingTimDataNegativResponse;
        private String TXTerrorTimDataNoResponse;
        private String TXTerrorWritingTimDataMessageConditions;
        private String TXTerrorWritingTimDataMessageInvalidFormat;
        private String TXTerrorWritingTimDataMessageUnknown;
        private String TXTerrorWritingTimDataMessageDiagnosticMode;
        private String TXTreadwriteSuccessECU;
        private String TXTreadwriteSuccessTIM;
        private String TXTreadwriteFail;
        private String TXTwriteProcess_1;
        private String TXTwriteProcess_2;
        private String TXTwriteProcess_2_fail;
        private String TXTwriteProcess_3;
        private String TXTwriteProcess_4;
        private String TXTwriteProcess_5;
        private String TXTwriteProcess_6;
        private String TXTwriteProcess_7;
        private String TXTwriteProcess_8;
        private String TXTwriteProcess_9;
        private String TXTwriteProcess_10;
        private String TXTwriteProcess_11;
        private String TXTwriteProcess_12;
        private String TXTrightRead;
        private String TXTrightReadWrite;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given property name when at least one handler is
        /// attached. Only BackgroundWorking uses it.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// CLR wrapper over TIMObjectProperty. Every handler in this control reads and writes the
        /// record through it, so a null value makes those handlers throw. UserControl_Loaded
        /// assigns a new object before its first read.
        /// </summary>
        public TIM_DIWA_Basic_DataObject TIMObject
        {
            get { return (TIM_DIWA_Basic_DataObject)GetValue(TIMObjectProperty); }
            set { SetValue(TIMObjectProperty, value); }
        }

        /// <summary>
        /// Raises a change notification only when the value really changes, so repeated writes of
        /// the same value stay silent.
        /// </summary>
        public bool BackgroundWorking
        {
            get { return this.bBackgroundWorking; }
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
        /// Runs whenever the shared BackgroundWorkerLock resource reports a change. It copies the
        /// lock's IsFree value into BackgroundWorking, so this property is true while no worker
        /// holds the lock.
        /// </summary>
        void VDTTIMFunctionsDIWAKWPUserControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.BackgroundWorking = ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree;
        }

        /// <summary>
        /// InitializeComponent must run first, because the "BackgroundWorkerLock" resource it loads
        /// is cast and subscribed to right after. objSecurity is kept for the developer checks made
        /// after reads and in DisableButtons.
        /// </summary>
        public VDTTIMFunctionsDIWAKWPUserControl()
        {
            InitializeComponent();
            objSecurity = new SecurityManager();
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).PropertyChanged += new PropertyChangedEventHandler(VDTTIMFunctionsDIWAKWPUserControl_PropertyChanged);
        }

        /// <summary>
        /// Runs on every Loaded event. It reloads the localized texts and the user's rights before
        /// starting a read, because the read completion and its dialogs rely on both.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.bBackgroundWorking = false;
            GetMessageTexts();
            CheckUserLevel();
            // A fresh data object must exist before the read, because the completion handler
            // writes into TIMObject. While a read is still running, it is left to finish.
            if (TIMDataReadWorker == null || !TIMDataReadWorker.IsBusy)
            {
                this.TIMObject = new TIM_DIWA_Basic_DataObject();
                ReadTIMData(false);
            }
        }

        /// <summary>
        /// Looks up every user-facing text in the "VDT.Localization.Resources.Messages" resources,
        /// using the assembly of the Messages type. ResourceManager.GetString returns null for a
        /// missing key, and that null simply ends up in the concatenated dialog text.
        /// </summary>
        private void GetMessageTexts()
        {
            // get message texts from VDT.Localization
            System.Resources.ResourceManager m = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);
            TXTerrorReadingTimDataTitle = m.GetString("TIM_ErrorRead");
            TXTerrorWritingTimDataTitle = m.GetString("TIM_ErrorWrite");
            TXTerrorReadingTimDataMessage = m.GetString("TIM_NoRead");
            TXTerrorWritingTimDataMessage = m.GetString("TIM_NoWrite");
            TXTerrorReadingTimDataUnplausiebel = m.GetString("TIM_DataNoGood");
            TXTerrorReadingTimDataNotWorking = m.GetString("TIM_DataWrongFormat");
            TXTerrorReadingTimDataNegativResponse = m.GetString("TIM_NRC");
            TXTerrorTimDataNoResponse = m.GetString("TIM_ErrorUnkown");

            TXTerrorWritingTimDataMessageConditions = m.GetString("TIM_NRC22");
            TXTerrorWritingTimDataMessageInvalidFormat = m.GetString("TIM_NRC31");
            TXTerrorWritingTimDataMessageUnknown = m.GetString("TIM_NRCUnknown");
            TXTerrorWritingTimDataMessageDiagnosticMode = m.GetString("TIM_NRC80");

            TXTwriteProcess_1 = m.GetString("TIM_Write1");
            TXTwriteProcess_2 = m.GetString("TIM_Write2");
            TXTwriteProcess_2_fail = m.GetString("TIM_Write2_fail");
            TXTwriteProcess_3 = m.GetString("TIM_Write3");
            TXTwriteProcess_4 = m.GetString("TIM_Write4");
            TXTwriteProcess_5 = m.GetString("TIM_Write5");
            TXTwriteProcess_6 = m.GetString("TIM_Write6");
            TXTwriteProcess_7 = m.GetString("TIM_Write7");
            TXTwriteProcess_8 = m.GetString("TIM_Write8");
            TXTwriteProcess_9 = m.GetString("TIM_Write9");
            TXTwriteProcess_10 = m.GetString("TIM_Write10");
            TXTwriteProcess_11 = m.GetString("TIM_Write11");
            TXTwriteProcess_12 = m.GetString("TIM_Write12");
            TXTrightRead = m.GetString("SP_Read");
            TXTrightReadWrite = m.GetString("SP_ReadAndWrite");

            TXTreadwriteFail = m.GetString("TIM_ReadWriteFail");
            TXTreadwriteSuccessTIM = m.GetString("TIM_SavedTIM");
            TXTreadwriteSuccessECU = m.GetString("TIM_SavedECU");

            TXTerrorReadingTimDataFile = m.GetString("TIM_ErrorReadTim");
            TXTerrorReadingTimDataFileTitle = m.GetString("TIM_ErrorInvalidTimFile");
        }

        /// <summary>
        /// Asks a new SecurityManager whether the TIM service may be used. It stores the answer in
        /// the "UserLevelIsFree" NotifyBool resource and shows the matching read-only or
        /// read-and-write label in RightsLevel.
        /// </summary>
        private void CheckUserLevel()
        {
            SecurityManager objSecurityManager = new SecurityManager();
            if (objSecurityManager.AccessTIMService())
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

        #endregion
        #endregion [CTOR and general]

        #region [TIMDataReadWorker]

        /// <summary>
        /// Starts one asynchronous read. The handlers are attached only when the worker is first
        /// created, so repeated reads do not stack duplicate handlers. With AfterWriting set to
        /// true the ticker is kept, so the write progress stays visible under the verification
        /// result.
        /// </summary>
        private void ReadTIMData(bool AfterWriting)
        {
            // get data from tim
            if (TIMDataReadWorker == null)
            {
                TIMDataReadWorker = new BackgroundWorker();
                TIMDataReadWorker.DoWork += new DoWorkEventHandler(TIMDataReadWorker_DoWork);
                TIMDataReadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TIMDataReadWorker_RunWorkerCompleted);
            }
            this.ReadAfterWriting = AfterWriting;
            if (AfterWriting == false)
            {
                MessageTicker.Clear();
            }
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
            // The lock was marked busy just before, and only the completion handler frees it
            // again. BackgroundWorker throws if RunWorkerAsync is called while it is still busy.
            TIMDataReadWorker.RunWorkerAsync();
        }

        private void TIMDataReadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread. It waits 1.1 seconds, starts communication and sends "21 05",
            // passing the worker to SendRequest. The CommunicationResult is handed to the
            // completion handler through e.Result.
            System.Threading.Thread.Sleep(1100);
            BackgroundWorker bw = sender as BackgroundWorker;
            Communication objCommunication = null;
            objCommunication = new Communication();
            objCommunication.StartCommunication();
            e.Result = objCommunication.SendRequest(bw, "21 05");
        }

        /// <summary>
        /// Runs on the UI thread after the read. It frees the lock, then takes one of three paths:
        /// failure dialog, wrong-length dialog, or loading the hex data into TIMObject. On a
        /// read-back it also compares that data with what was written. Any exception is logged and
        /// shown in a dialog.
        /// </summary>
        private void TIMDataReadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
                CommunicationResult cr = e.Result as CommunicationResult;

                String strResult = "";
                // A null result text stays as the empty string. Only trimmed text goes on to the
                // prefix and length checks.
                if (cr.Result != null)
                {
                    strResult = cr.Result.Trim();
                }
                // A negative ResultState or a reply starting with "7F" counts as failure. In the
                // dialog, -100 and "7F" get the negative-response text; every other negative state
                // gets the no-response text.
                if ((cr.ResultState < 0) || (strResult.Substring(0, 2) == "7F"))
                {
                    if (ReadAfterWriting)
                    {
                        MessageTicker.NewMessage("Negative ResultState: " + TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.error);
                    }
                    String Msg1 = TXTerrorReadingTimDataTitle;
                    String Msg2 = TXTerrorReadingTimDataMessage;
                    String Msg3 = "";
                    if ((cr.ResultState == -100)|| (strResult.Substring(0, 2) == "7F"))
                    {
                        Msg3 = "NRC: " + TXTerrorReadingTimDataNegativResponse + Environment.NewLine + strResult ;
                    }
                    else
                    {
                        Msg3 = TXTerrorTimDataNoResponse + Environment.NewLine + strResult;
                    }
                    VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                }
                else
                {
                    // Drops the first six characters of the trimmed reply. For a reply laid out as
                    // "P1 P2 D1 D2 ...", that removes the two leading byte pairs and their spaces,
                    // so only the data part from "D1" on is compared and parsed.
                    String RecivedString = strResult.Substring(6, (strResult.Length - 6));
                    // Fewer than 80 characters of data is treated as implausible, and the
                    // wrong-length dialog is shown instead of parsing.
                    if (RecivedString.Length >= 80)
                    {
                        if (ReadAfterWriting)
                        {
                            // Read-back check: the data just read must equal the object's own hex
                            // string, which still holds the values that were written. Equal data
                            // clears the ticker and posts the success text for the target named by
                            // IsWritingToECU or IsWritingToTIM.
                            String NewMirorDataString = TIMObject.GetTIMhexString();
                            if (RecivedString != NewMirorDataString)
                            {
                                // On a mismatch, Version is switched between "2D" and "FF" (in
                                // either direction, case-insensitive) and the comparison is
                                // repeated once. The write therefore still counts as successful
                                // when the device holds the other of these two version bytes. Any
                                // other Version value is left as it is.
                                if (TIMObject.Version.HexValue.ToLower() == "2d")
                                {
                                    TIMObject.Version.HexValue = "FF";
                                }
                                else
                                {
                                    if (TIMObject.Version.HexValue.ToLower() == "ff")
                                    {
                                        TIMObject.Version.HexValue = "2D";
                                    }
                                }
                                NewMirorDataString = TIMObject.GetTIMhexString();
                                if (RecivedString != NewMirorDataString)
                                {
                                    MessageTicker.NewMessage(TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.error);
                                }
                                else
                                {
                                    MessageTicker.Clear();
                                    if (IsWritingToECU == true)
                                    {
                                        MessageTicker.NewMessage(TXTreadwriteSuccessECU, ZenririxDiagnosticThemes.StateIcons.lockdown);
                                    }
                                    if (IsWritingToTIM == true)
                                    {
                                        MessageTicker.NewMessage(TXTreadwriteSuccessTIM, ZenririxDiagnosticThemes.StateIcons.lockdown);
                                    }
                                }
                            }
                            else
                            {
                                MessageTicker.Clear();
                                if (IsWritingToECU == true)
                                {
                                    MessageTicker.NewMessage(TXTreadwriteSuccessECU, ZenririxDiagnosticThemes.StateIcons.lockdown);
                                }
                                if (IsWritingToTIM == true)
                                {
                                    MessageTicker.NewMessage(TXTreadwriteSuccessTIM, ZenririxDiagnosticThemes.StateIcons.lockdown);
                                }
                            }
                        }

                        // The object is loaded from the device data in every case, including after
                        // a failed read-back. A false return from SetTIMhexString shows the
                        // wrong-format dialog, but the code still goes on to the version checks.
                        if (!TIMObject.SetTIMhexString(RecivedString))
                        {
                            if (ReadAfterWriting)
                            {
                                MessageTicker.NewMessage("Fehler beim Speichern der Daten. " + TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.error);
                            }
                            String Msg1 = TXTerrorReadingTimDataTitle;
                            String Msg2 = TXTerrorReadingTimDataMessage;
                            String Msg3 = TXTerrorReadingTimDataNotWorking + Environment.NewLine + strResult;
                            VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                        // isEmptyTIM is cleared on every successful parse and set again only in
                        // the else branch. After a read that gave "S" for a non-developer, it
                        // therefore stays false.
                        isEmptyTIM = false;
                        // For a non-developer, a version "S" record locks both version editors.
                        // CheckGenAndVersion then decides the write buttons: with CBversion
                        // disabled, "S" with generation "6" enables them and any other generation
                        // disables them.
                        if (TIMObject.Version.FormatedValue == "S" && !objSecurity.IsZenririxDeveloper)
                        {
                            CBversion.IsEnabled = false;
                            HEXversion.IsEnabled = false;
                            CheckGenAndVersion();
                        }
                        else
                        {
                            // Both fields reading "n.a." marks the TIM as empty, and
                            // DisableButtons then leaves writing open so the blank unit can be
                            // programmed.
                            if (TIMObject.Version.FormatedValue == "n.a." && TIMObject.Generation.FormatedValue == "n.a.")
                                isEmptyTIM = true;
                        }
                    }
                    else
                    {
                        if (ReadAfterWriting)
                        {
                            MessageTicker.NewMessage("Laenge falsch!" + TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.error);
                        }
                        String Msg1 = TXTerrorReadingTimDataTitle;
                        String Msg2 = TXTerrorReadingTimDataMessage;
                        String Msg3 = TXTerrorReadingTimDataUnplausiebel + Environment.NewLine + strResult;
                        VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    }
                }
                // Reached after every non-throwing path, including the failure dialogs. This ends
                // the WritingInProgress span that WriteTIMData started.
                WritingInProgress = false;
            }
            catch (Exception Ex)
            {
                // Any exception in the handling above (for example from a missing or unexpected
                // result) is logged and shown with its message and stack trace. WritingInProgress
                // is also cleared here, so no read leaves it stuck.
                Logger l = new Logger();
                l.Log(Ex);

                if (ReadAfterWriting)
                {
                    MessageTicker.NewMessage("Exception!" + TXTreadwriteFail, ZenririxDiagnosticThemes.StateIcons.error);
                }
                String Msg1 = TXTerrorReadingTimDataTitle;
                String Msg2 = TXTerrorReadingTimDataMessage;
                String Msg3 = TXTerrorTimDataNoResponse + Environment.NewLine + Ex.Message.ToString() + Environment.NewLine + Ex.StackTrace.ToString();
                VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                WritingInProgress = false;
            }
        }
        #endregion [TIMDataReadWorker]

        #region [WriteTIMdata]

        /// <summary>
        /// Prepares a write to the TIM. It differs from WriteTIMToECU only in the request prefix
        /// and in which target flag is set, and the read-back later uses that flag to pick its
        /// success text.
        /// </summary>
        private void WriteTIMToTIM()
        {
            IsWritingToTIM = true;
            IsWritingToECU = false;

            // An angle-drive value whose raw hex is "ff" (any case) is replaced by "0" through its
            // formatted value before saving. This way the hex string that is sent, and later
            // compared, holds "0" for these fields.
            if (TIMObject.InputAngleDrive.HexValue.ToLower() == "ff")
            {
                TIMObject.InputAngleDrive.FormatedValue = "0";
            }
            if (TIMObject.OutputAngleDrive.HexValue.ToLower() == "ff")
            {
                TIMObject.OutputAngleDrive.FormatedValue = "0";
            }

            // The record is auto-saved before the hex string is taken, so every write attempt
            // leaves a saved copy of the values sent.
            TIMObject.AutoSaveTIMData();
            RequestString = "3B 05 ";
            RobertsPlatoue = TIMObject.GetTIMhexString();
            WriteTIMData();
        }

        /// <summary>
        /// Same steps as WriteTIMToTIM, but with the "3B 03 " prefix, and it marks the ECU as the
        /// target for the read-back message.
        /// </summary>
        private void WriteTIMToECU()
        { 
            IsWritingToTIM = false;
            IsWritingToECU = true;

            if (TIMObject.InputAngleDrive.HexValue.ToLower() == "ff")
            {
                TIMObject.InputAngleDrive.FormatedValue = "0";
            }
            if (TIMObject.OutputAngleDrive.HexValue.ToLower() == "ff")
            {
                TIMObject.OutputAngleDrive.FormatedValue = "0";
            }

            TIMObject.AutoSaveTIMData();
            RequestString = "3B 03 ";
            RobertsPlatoue = TIMObject.GetTIMhexString();
            WriteTIMData();
        }

        /// <summary>
        /// Marks a write as running, lazily creates the reporting worker with its three handlers,
        /// takes the shared lock, clears the ticker, enlarges the message row and starts the
        /// worker. The prefix and payload fields must already be set, because DoWork reads them
        /// from the pool thread.
        /// </summary>
        private void WriteTIMData()
        {
            WritingInProgress = true;
            // Clearing the ticker and resetting LastMessageStep inside this block happens only
            // when the worker is first created. Later writes keep the last step number, while the
            // ticker is still cleared below on every write.
            if (TIMDataWriteWorker == null)
            {
                MessageTicker.Clear();
                LastMessageStep = -1;
                TIMDataWriteWorker = new BackgroundWorker();
                TIMDataWriteWorker.WorkerReportsProgress = true;
                TIMDataWriteWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(TIMDataWriteWorker_ProgressChanged);
                TIMDataWriteWorker.DoWork += new DoWorkEventHandler(TIMDataWriteWorker_DoWork);
                TIMDataWriteWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TIMDataWriteWorker_RunWorkerCompleted);
            }
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
            MessageTicker.Clear();
            // Setzen auf 100, damit auch diverse Service-Bulletins passen!
            MessageRow.Height = new GridLength(100);
            TIMDataWriteWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Turns a progress report into a ticker line. UserState carries the step number (1 to 12)
        /// and ProgressPercentage the state: 0 to 99 means running, 100 or 200 means done, and -1
        /// means error. Any other value changes no message but still updates LastMessageStep.
        /// </summary>
        private void TIMDataWriteWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports without an int UserState are ignored completely, including the step
            // tracking.
            if (e.UserState is int)
            {
                int p = e.ProgressPercentage;
                int now = (int)e.UserState;

                String msg = "";
                switch (now)
                {
                    case 1: msg = TXTwriteProcess_1;
                        break;
                    // Step 2 is the only step with its own failure text, chosen when p is -1. For
                    // any other step, p = -1 shows that step's normal text with the error icon.
                    case 2: if (p == -1)
                        {
                            msg = TXTwriteProcess_2_fail;
                        }
                        else
                        {
                            msg = TXTwriteProcess_2;
                        }
                        break;
                    // Steps 3, 5, 7, 9 and 11 add the number to their text while p is below 200.
                    // So p = 40 shows the text followed by "40", p = 100 shows it followed by
                    // "100" with the finished icon, and p = 200 shows the text alone.
                    case 3: if (p < 200)
                        {
                            msg = TXTwriteProcess_3 + p.ToString();
                        }
                        else
                        {
                            msg = TXTwriteProcess_3;
                        }
                        break;
                    case 4: msg = TXTwriteProcess_4;
                        break;
                    case 5: if (p < 200)
                        {
                            msg = TXTwriteProcess_5 + p.ToString();
                        }
                        else
                        {
                            msg = TXTwriteProcess_5;
                        }
                        break;
                    case 6: msg = TXTwriteProcess_6;
                        break;
                    case 7: if (p < 200)
                        {
                            msg = TXTwriteProcess_7 + p.ToString();
                        }
                        else
                        {
                            msg = TXTwriteProcess_7;
                        }
                        break;
                    case 8: msg = TXTwriteProcess_8;
                        break;
                    case 9: if (p < 200)
                        {
                            msg = TXTwriteProcess_9 + p.ToString();
                        }
                        else
                        {
                            msg = TXTwriteProcess_9;
                        }
                        break;
                    case 10: msg = TXTwriteProcess_10;
                        break;
                    case 11: if (p < 200)
                        {
                            msg = TXTwriteProcess_11 + p.ToString();
                        }
                        else
                        {
                            msg = TXTwriteProcess_11;
                        }
                        break;
                    case 12: msg = TXTwriteProcess_12;
                        break;
                }

                // A new step adds a ticker line, while further reports for the same step replace
                // it. For example, step 3 at 40 adds "...40" with the program icon, and step 3 at
                // 100 then rewrites that line as "...100" with the finished icon.
                if (LastMessageStep != now)
                {
                    if ((p < 100) && (p >= 0))
                    {
                        MessageTicker.NewMessage(msg, ZenririxDiagnosticThemes.StateIcons.program);
                    }
                    if ((p == 100) || (p == 200))
                    {
                        MessageTicker.NewMessage(msg, ZenririxDiagnosticThemes.StateIcons.finished);
                    }
                    if (p == -1)
                    {
                        MessageTicker.NewMessage(msg, ZenririxDiagnosticThemes.StateIcons.error);
                    }
                }
                else
                {
                    if ((p < 100) && (p >= 0))
                    {
                        MessageTicker.UpdateMessage(msg, ZenririxDiagnosticThemes.StateIcons.program);
                    }
                    if ((p == 100) || (p == 200))
                    {
                        MessageTicker.UpdateMessage(msg, ZenririxDiagnosticThemes.StateIcons.finished);
                    }
                    if (p == -1)
                    {
                        MessageTicker.UpdateMessage(msg, ZenririxDiagnosticThemes.StateIcons.error);
                    }
                }
                // Recorded after every int report, even one whose p value matched no icon, so the
                // next report for that step updates instead of adding.
                LastMessageStep = now;
            }
        }

        /// <summary>
        /// Runs on a pool thread. It waits 1.1 seconds, then passes the worker, the request prefix
        /// and the hex payload to WriteTIMData. The worker allows WriteTIMData to report progress,
        /// and the CommunicationResult goes back through e.Result.
        /// </summary>
        private void TIMDataWriteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            System.Threading.Thread.Sleep(1100);
            Communication objCommunication = new Communication();
            CommunicationResult cr = objCommunication.WriteTIMData(bw, RequestString, RobertsPlatoue);
            e.Result = cr;
        }

        /// <summary>
        /// Runs on the UI thread after the write. It frees the lock and plays the inform sound on
        /// every completion. On failure it shows a dialog chosen by the response text; on success
        /// it starts ReadTIMData(true), whose completion verifies the data and clears
        /// WritingInProgress.
        /// </summary>
        private void TIMDataWriteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;

                CommunicationResult cr = e.Result as CommunicationResult;
                PlaySounds.PlayInform();

                String strResult = "";
                if (cr.Result != null)
                {
                    strResult = cr.Result.Trim();
                }

                // The failure test is the same as in the read handler: a negative ResultState or a
                // "7F" reply. In this branch WritingInProgress is cleared at once, because no
                // read-back follows.
                if ((cr.ResultState < 0) || (strResult.Substring(0, 2) == "7F"))
                {
                    WritingInProgress = false;
                    String Msg1 = TXTerrorWritingTimDataTitle;
                    String Msg2 = TXTerrorWritingTimDataMessage;
                    if ((cr.ResultState == -100) || (strResult.Substring(0, 2) == "7F"))
                    {
                        MessageTicker.UpdateMessage(TXTerrorReadingTimDataNegativResponse, ZenririxDiagnosticThemes.StateIcons.error); //message in log
                        // The exact trimmed reply selects the text. "7F 3B 12" and "7F 3B 31"
                        // share the invalid-format text, "7F 3B 22" gets the conditions text, and
                        // "7F 3B 80" gets the diagnostic-mode text. Any other negative reply, or
                        // ResultState -100, gets the unknown text. Each dialog includes the full
                        // request and response.
                        if (strResult == "7F 3B 12" || strResult == "7F 3B 31")
                        {
                            String Msg3 = TXTerrorWritingTimDataMessageInvalidFormat + System.Environment.NewLine + "Request: " + RequestString + RobertsPlatoue + System.Environment.NewLine + "Response: " + strResult;
                            VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                        else if (strResult == "7F 3B 22")
                        {
                            String Msg3 = TXTerrorWritingTimDataMessageConditions + System.Environment.NewLine + "Request: " + RequestString + RobertsPlatoue + System.Environment.NewLine + "Response: " + strResult;
                            VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                        else if (strResult == "7F 3B 80")
                        {
                            String Msg3 = TXTerrorWritingTimDataMessageDiagnosticMode + Environment.NewLine + "Request: " + RequestString + RobertsPlatoue + Environment.NewLine + "Response: " + strResult;
                            VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                        else
                        {
                            String Msg3 = TXTerrorWritingTimDataMessageUnknown + System.Environment.NewLine + "Request: " + RequestString + RobertsPlatoue + System.Environment.NewLine + "Response: " + strResult;
                            VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        // Other negative states have no reply to classify, so only the no-response
                        // text and the raw response are shown.
                        MessageTicker.UpdateMessage(TXTerrorTimDataNoResponse, ZenririxDiagnosticThemes.StateIcons.error); //message in log
                        String Msg3 = TXTerrorTimDataNoResponse + Environment.NewLine + "Response: " + strResult;
                        VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    }
                }
                else
                {
                    // Hier läuft das Lesen an wie beim AA1!
                    ReadTIMData(true);
                }
            }
            catch (Exception Ex)
            {
                Logger l = new Logger();
                l.Log(Ex);

                String Msg1 = TXTerrorWritingTimDataTitle;
                String Msg2 = TXTerrorWritingTimDataMessage;
                String Msg3 = TXTerrorTimDataNoResponse + Environment.NewLine + Ex.Message.ToString() + Environment.NewLine + Ex.StackTrace.ToString();
                VDTMessageBox.VDTMessageBox.Show(Msg1, Msg2, Msg3, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                // Clears WritingInProgress here because an exception means no read-back was
                // started.
                WritingInProgress = false;
            }
        }
        #endregion [WriteTIMdata]

        #region save and load functions
        /// <summary>
        /// SaveTIMDataLocal, LoadTIMDataLocal, LoadTIMDataFromECUFile, WriteToTIM and WriteToECU
        /// are the public entry points; they pass through to TIMObject or to the private write
        /// routines.
        /// </summary>
        public void SaveTIMDataLocal()
        {
            TIMObject.SaveTIMDataLocal();
        }

        public void LoadTIMDataLocal()
        {
            // When loading fails, the record is reset after the error dialog, so a bad file never
            // leaves a half-loaded object on screen.
            if (!TIMObject.LoadTIMDataLocal())
            {
                VDTMessageBox.VDTMessageBox.Show(TXTerrorReadingTimDataFileTitle, TXTerrorReadingTimDataFile, "",
                    VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                TIMObject.ResetTIMData();
            }
        }

        public void LoadTIMDataFromECUFile()
        {
            if (!TIMObject.LoadTIMDataFromECUFile())
            {
                VDTMessageBox.VDTMessageBox.Show(TXTerrorReadingTimDataFileTitle, TXTerrorReadingTimDataFile, "",
                    VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                TIMObject.ResetTIMData();
            }
        }

        public void WriteToTIM()
        {
            WriteTIMToTIM();
        }

        public void WriteToECU()
        {
            WriteTIMToECU();
        }

        #endregion save and load functions

        #region [set buttons]

        /// <summary>
        /// Both date buttons store the current local time in the record. No device traffic happens
        /// until a write.
        /// </summary>
        private void productionDateSetToday_Click(object sender, RoutedEventArgs e)
        {
            this.TIMObject.ProductionDate.Date = DateTime.Now;
        }

        private void revisionDateSetToday_Click(object sender, RoutedEventArgs e)
        {
            this.TIMObject.RevisionDate.Date = DateTime.Now;
        }
        #endregion [set buttons]

        private void CBversion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckGenAndVersion();
        }

        /// <summary>
        /// Decides from Version and Generation whether the mismatch warning is shown and whether
        /// writing is allowed. For example, "H" with generation "4" shows the warning and disables
        /// writing, while "H" with "5" hides it and enables writing. Any other version hides the
        /// warning and enables writing.
        /// </summary>
        private void CheckGenAndVersion()
        {
            if (TIMObject.Version.FormatedValue == "H" && TIMObject.Generation.FormatedValue != "5")
            {
                VersionGen_Warning.Visibility = Visibility.Visible;
                DisableButtons();
            }
            else if (TIMObject.Version.FormatedValue == "H" && TIMObject.Generation.FormatedValue == "5")
            {
                VersionGen_Warning.Visibility = Visibility.Hidden;
                EnableButtons();
            }
            else if (TIMObject.Version.FormatedValue == "S" && TIMObject.Generation.FormatedValue == "6")
            {
                // Here "S" with "6" is allowed only when the version combo box is disabled, which
                // happens after a read for a non-developer. When the user picks "S" in an enabled
                // combo, the warning stays hidden but the buttons are disabled.
                VersionGen_Warning.Visibility = Visibility.Hidden;
                if (CBversion.IsEnabled == false)
                {
                    EnableButtons();
                }
                else
                {
                    DisableButtons();
                }
            }
            else if (TIMObject.Version.FormatedValue == "S" && TIMObject.Generation.FormatedValue != "6")
            {
                VersionGen_Warning.Visibility = Visibility.Visible;
                DisableButtons();
            }
            else
            {
                VersionGen_Warning.Visibility = Visibility.Hidden;
                EnableButtons();
            }
        }

        private void EnableButtons()
        {
            ButtonWriteToEcu.IsEnabled = true;
            ButtonWriteToTim.IsEnabled = true;
        }

        /// <summary>
        /// Blocks the write buttons only for non-developers on a non-empty TIM. In the other cases
        /// the buttons keep their current state even where CheckGenAndVersion shows the warning.
        /// </summary>
        private void DisableButtons()
        {
            if (!objSecurity.IsZenririxDeveloper && !isEmptyTIM)
            {
                ButtonWriteToEcu.IsEnabled = false;
                ButtonWriteToTim.IsEnabled = false;
            }
        }

        /// <summary>
        /// The button handlers call the same routines as Loaded and the public methods. A read
        /// started here clears the ticker first, because it is not a read-back.
        /// </summary>
        private void ButtonReadData_Click(object sender, RoutedEventArgs e)
        {
            ReadTIMData(false);
        }

        private void ButtonWriteToECU_Click(object sender, RoutedEventArgs e)
        {
            WriteTIMToECU();
        }

        private void ButtonWriteToTIM_Click(object sender, RoutedEventArgs e)
        {
            WriteTIMToTIM();
        }
    }
}
