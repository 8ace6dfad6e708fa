/*
 * Runs a four-step wizard page. The page reads diagnostic data from the connected control units,
 * lets the user clear their event memories, takes a comment and the dashboard mileage, and saves
 * everything as an .ecu file before moving to a report page. Expander1 to Expander4 are the steps:
 * the GoTo methods enable, disable and expand them, and ExpandOrCollapsed keeps only one step
 * open. Reading and deleting each run on their own BackgroundWorker, whose progress and completion
 * handlers update the news tickers and pick the next step from the returned CommunicationResult.
 * The read result is held twice: objActualUpload keeps the per-ECU INI text that is edited and
 * written later, and objActualUploadEvaluation keeps the parsed view used for counts, validity and
 * the filename parts. The proposed filename is rebuilt from six dependency properties whenever one
 * of them changes, and every stored name is coerced to a restricted character set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Resources;

using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Security;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.ECUFile;
using VDT.BasicApplicationLayer.Sound;
using ZenririxDiagnosticThemes;
using VDT.BasicApplicationLayer.Settings;
using VDT.BasicApplicationLayer.IO.XML;
using VDT.BasicApplicationLayer.IO.Zip;

namespace CallaRel.Pages
{
    /// <summary>
    /// Page used to upload data from an ALADIN or ATHENE
    /// </summary>
    public partial class VDTUpload : VDTPage
    {
        #region Properties
        /// <summary>
        /// Bolean Property: Use is to add a Timestamp to the ECU-File Name
        /// </summary>
        public bool UseTime
        {
            // Bindings and styles set this value through UseTimeProperty directly and skip this
            // wrapper, so any reaction to a change belongs in OnUseTimeChanged, not in this
            // setter.
            get { return (bool)GetValue(UseTimeProperty); }
            set { SetValue(UseTimeProperty, value); }
        }

        /// <summary>
        /// The ECU Filename
        /// </summary>
        public string ECUFilename
        {
            // SaveECUFile_Click reads this as the name proposed in the save dialog; every value
            // stored here has already gone through OnECUFilenameCoerce.
            get { return (string)GetValue(ECUFilenameProperty); }
            set { SetValue(ECUFilenameProperty, value); }
        }

        /// <summary>
        /// The Bus Operator
        /// </summary>
        public string Operator
        {
            // Holds the placeholder XXX after loading until GoToSave copies a usable operator
            // value from the uploaded ECU data; each change rebuilds ECUFilename.
            get { return (string)GetValue(OperatorProperty); }
            set { SetValue(OperatorProperty, value); }
        }

        /// <summary>
        /// Busnummer
        /// </summary>
        public string BusNumber
        {
            // Stays XXX when no ECU of the first upload has a usable bus number; otherwise
            // GoToSave sets it from the ECU data.
            get { return (string)GetValue(BusNumberProperty); }
            set { SetValue(BusNumberProperty, value); }
        }

        /// <summary>
        /// Transmission Serial Number
        /// </summary>
        public string TransmissionSerial
        {
            // Filled in GoToSave from the primary transmission serial, or from the service-data
            // copy when the primary one is unusable.
            get { return (string)GetValue(TransmissionSerialProperty); }
            set { SetValue(TransmissionSerialProperty, value); }
        }

        /// <summary>
        /// ECU Serial Number
        /// </summary>
        public string ECUSerialNumber
        {
            // Forms the fifth part of the filename, after the date or time part and before the
            // mileage.
            get { return (string)GetValue(ECUSerialNumberProperty); }
            set { SetValue(ECUSerialNumberProperty, value); }
        }

        /// <summary>
        /// ECU Mileage
        /// </summary>
        public string ECUMileage
        {
            // Always forms the last part of the filename before the .ecu extension; it can be an
            // ECU reading or the dashboard text typed by the user.
            get { return (string)GetValue(ECUMileageProperty); }
            set { SetValue(ECUMileageProperty, value); }
        }
        #endregion

        #region Callback Methods and validation methods. 

        /// <summary>
        /// OnECUMileagePropertyChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">e</param>
        public static void OnECUMileagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on VDTUpload, so the cast holds. CreateFilename then
            // rebuilds the whole name from all six parts and does not patch in only the new
            // mileage.
            VDTUpload obj = (VDTUpload)d;
            obj.CreateFilename();
        }

        /// <summary>
        /// OnTransmissionSerialPropertyChanged
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">e</param>
        public static void OnTransmissionSerialPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Same rebuild as for the mileage; the transmission serial is the third part of the
            // name.
            VDTUpload obj = (VDTUpload)d;
            obj.CreateFilename();
        }

        /// <summary>
        /// Called when the ECU File Name has changed.
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        public static void OnECUFilenameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Determines, that the ECU File Name schould be updated.
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        public static void OnUseTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Switching UseTime chooses between the two layouts in CreateFilename. VDTPage_Loaded
            // sets it from the settings, and SaveECUFile_Click writes the current choice back.
            VDTUpload obj = (VDTUpload)d;
            obj.CreateFilename();
        }

        /// <summary>
        /// Determines, that the ECU File Name schould be updated.
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        public static void OnOperatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The operator is the first part of the name, so a change here alters the sort prefix
            // of the proposed file.
            VDTUpload obj = (VDTUpload)d;
            obj.CreateFilename();
        }

        /// <summary>
        /// Determines, that the ECU File Name schould be updated.
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        public static void OnBusNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds the name because the bus number is its second part.
            VDTUpload obj = (VDTUpload)d;
            obj.CreateFilename();
        }

        /// <summary>
        /// Determines, that the ECU File Name schould be updated.
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        public static void OnECUSerialNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds the name because the ECU serial number follows the date or time part.
            VDTUpload obj = (VDTUpload)d;
            obj.CreateFilename();
        }

        /// <summary>
        /// Create the Filename out of the information that has been uploaded.
        /// </summary>
        private void CreateFilename()
        {
            // Properties that were never set are null and concatenate as empty text. A missing
            // part therefore leaves two separators side by side instead of failing.
            try
            {
                #region check Settings
                SecurityManager theSecurity = new SecurityManager();
                // The separator is an underscore unless the setting is SpaceMinusSpace. Both forms
                // pass the coercion filter, because space, '-' and '_' are allowed characters.
                string replacer = "_";
                if ( Settings.Instance.AllSettings.Kommunikation.ECUfileSeperatorString == ECUfileSeperator.SpaceMinusSpace )
                {
                    replacer = " - ";
                }
                #endregion

                #region Create Filename
                // With UseTime the clock time follows the date as hh-mm-ss. Example with
                // underscores: Operator ABC, BusNumber 12, TransmissionSerial T1, ECUSerialNumber
                // S9 and ECUMileage 1000 km give ABC_12_T1_YYYY-MM-DD_hh-mm-ss_S9_1000 km.ecu.
                if ( UseTime )
                {
                    // The year is padded to four digits and the other parts to two, so names that
                    // share the same prefix sort by time as text.
                    ECUFilename =
                        Operator + 
                        replacer + 
                        BusNumber +
                        replacer + 
                        TransmissionSerial +
                        replacer + 
                        DateTime.Now.Year.ToString("D4") + "-" + DateTime.Now.Month.ToString("D2") + "-" + DateTime.Now.Day.ToString("D2") +
                        replacer + 
                        DateTime.Now.Hour.ToString("D2") + "-" + DateTime.Now.Minute.ToString("D2") + "-" + DateTime.Now.Second.ToString("D2") +
                        replacer + 
                        ECUSerialNumber +
                        replacer + 
                        ECUMileage +
                        ".ecu"
                        ;
                }
                else
                {
                    // Same layout without the time, e.g. ABC_12_T1_YYYY-MM-DD_S9_1000 km.ecu. Two
                    // reads on the same day with equal data therefore propose the same name, and
                    // SaveECUFile_Click then asks whether to overwrite or append.
                    ECUFilename =
                        Operator +
                        replacer + 
                        BusNumber +
                        replacer + 
                        TransmissionSerial +
                        replacer + 
                        DateTime.Now.Year.ToString("D4") + "-" + DateTime.Now.Month.ToString("D2") + "-" + DateTime.Now.Day.ToString("D2") +
                        replacer + 
                        ECUSerialNumber +
                        replacer + 
                        ECUMileage +
                        ".ecu"
                        ;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, for example while reading the settings, is logged and replaced by a
                // fixed fallback name, so the save dialog still gets a value.
                Logger logging = new Logger();
                logging.Log(ex);
                ECUFilename = "???.ecu";
            }
        }

        /// <summary>
        /// Coerce the ECU Filename --> out of diferent reasons some of the characters must be deleted
        /// </summary>
        /// <param name="d">DependencyObject</param>
        /// <param name="data">object</param>
        /// <returns>returns the filtered object</returns>
        public static object OnECUFilenameCoerce(DependencyObject d, object data)
        {
            try
            {
                // Runs for every value assigned to ECUFilename, including the fallback name from
                // CreateFilename. A non-string value fails the cast and a null value fails in the
                // loop; both end in the catch and yield the other fixed name.
                string theName = (string)data;
                string filteredName = theName;
                // Allowed characters are digits, ASCII letters, the umlauts in both cases, '-',
                // '_', '+', '.', and space; all other characters are dropped. For example
                // 'A/B:1.ecu' becomes 'AB1.ecu', and 'Straße' becomes 'Strae' because ß is not in
                // the list.
                string skipList = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÜabcdefghijklmnopqrstuvwxyzäöü-_+. ";
                foreach ( char c in theName )
                {
                    // Replace removes every occurrence of the character at once, so later repeats
                    // of it find nothing left to remove. The loop still walks the unfiltered
                    // string, so it always visits every character.
                    if ( skipList.IndexOf(c) < 0 )
                    {
                        filteredName = filteredName.Replace(c.ToString(), "");
                    }
                }
                // The returned string becomes the stored value, so the change callback and all
                // readers see only the filtered name.
                return filteredName;
            }
            catch (Exception ex)
            {
                Logger logging = new Logger();
                logging.Log(ex);
                return "XXX.ecu";
            }
        }

        #endregion

        /// <summary>
        /// Dependency Property used to contain the ECU Filename
        /// </summary>
        public static readonly DependencyProperty ECUFilenameProperty =
            DependencyProperty.Register(
            "ECUFilename",
            typeof(string),
            typeof(VDTUpload),
            new PropertyMetadata("",
                OnECUFilenameChanged, OnECUFilenameCoerce));


        /// <summary>
        /// Dependency Property used contain the Operator Number
        /// </summary>
        public static readonly DependencyProperty OperatorProperty =
            DependencyProperty.Register(
            "Operator",
            typeof(string),
            typeof(VDTUpload),
            new PropertyMetadata(OnOperatorChanged));


        /// <summary>
        /// Dependency Property used contain the Bus Number
        /// </summary>
        public static readonly DependencyProperty BusNumberProperty =
            DependencyProperty.Register(
            "BusNumber",
            typeof(string),
            typeof(VDTUpload),
            new PropertyMetadata(OnBusNumberChanged));


        /// <summary>
        /// Dependency Property used contain the ECU Serial Number
        /// </summary>
        public static readonly DependencyProperty ECUSerialNumberProperty =
            DependencyProperty.Register(
            "ECUSerialNumber",
            typeof(string),
            typeof(VDTUpload),
            new PropertyMetadata(OnECUSerialNumberChanged));

        /// <summary>
        /// Dependency Property used contain the Mileage
        /// </summary>
        public static readonly DependencyProperty ECUMileageProperty =
            DependencyProperty.Register(
            "ECUMileage",
            typeof(string),
            typeof(VDTUpload),
            new PropertyMetadata(OnECUMileagePropertyChanged));

        /// <summary>
        /// Dependency Property used contain the Serial Number of the Transmission
        /// </summary>
        public static readonly DependencyProperty TransmissionSerialProperty =
            DependencyProperty.Register(
            "TransmissionSerial",
            typeof(string),
            typeof(VDTUpload),
            new PropertyMetadata(OnTransmissionSerialPropertyChanged));



        /// <summary>
        /// Dependency Property used contain if time has to be added to the file name.
        /// </summary>
        public static readonly DependencyProperty UseTimeProperty =
            DependencyProperty.Register(
            "UseTime",
            typeof(bool),
            typeof(VDTUpload),
            new PropertyMetadata(OnUseTimeChanged));


        #region local Variables

        /// <summary>
        /// -1 means no read has finished since the last reset; otherwise it holds the ResultState
        /// of the last completed read, where negative values are failures.
        /// </summary>
        private int iLastUploadResult = -1;
        /// <summary>
        /// Container that is edited in place (event memory moved, comment and mileage added) and
        /// finally written by ECUFileCreator. When built by UploadResultToECUFileContainer it holds
        /// exactly one Upload, until an append adds the uploads of an existing file.
        /// </summary>
        private ECUFileContainer objActualUpload;
        /// <summary>
        /// Parsed view built by ECUfileManager from objActualUpload. It drives the validity checks,
        /// event counts and filename parts, and it is not rebuilt after the later edits of the INI
        /// text.
        /// </summary>
        private ECUFileData objActualUploadEvaluation;
        /// <summary>
        /// True once the event memory step is done (deleted, nothing to delete, or all entries
        /// filtered out). It decides whether step 2 stays reachable from the comment and save
        /// steps.
        /// </summary>
        private bool bEventMemIsDeleted;
        /// <summary>
        /// Set while handling the first block-1 progress report of each ECU. Together with a
        /// non-empty list of fitting data sets it shows the prototype warning instead of the
        /// newer-version notice.
        /// </summary>
        private bool datasetIsPrototype;
        /// <summary>
        /// Static, so the reporter passed to the most recent constructor is shared by all instances
        /// of this page. SaveECUFile_Click creates the report on it and navigates to it.
        /// </summary>
        private static VDTReporter TheReporter;
        /// <summary>
        /// Re-entrancy guard for ExpandOrCollapsed. Closing the other expanders from inside it
        /// raises further Expanded and Collapsed events, and these must not lay out the grid again.
        /// </summary>
        private bool bWorking;

        /// <summary>
        /// Created on the first DoUload and reused afterwards, so its three handlers are attached
        /// only once.
        /// </summary>
        private BackgroundWorker UploadWorker;
        /// <summary>
        /// Block ID of the previous upload progress report. UploadWorker_ProgressChanged uses it to
        /// tell the first report of a new block (close the old ticker line, open a new one) from
        /// later reports (update the percentage); it is -1 before the first report.
        /// </summary>
        private int LastUploadBlockID;
        /// <summary>
        /// These built-in texts apply only until GetMessageTexts replaces them with the localized
        /// resource strings during loading.
        /// </summary>
        private String strTXTstartUpload = "Starten Sie jetzt den Upload ...";
        private String strTXTCheckCommunication = "Prüfe Kommunikation ...";
        private String strTXTReadBlock1 = "Lese FRAM Daten ...";
        private String strTXTrelevantECUs = "Anzahl ECUs für Upload: ";
        private String strTXTstartUploadTo = "Starte Upload: ";
        private String strTXTReadBlock2 = "Lese Identifikationsdaten ...";
        private String strTXTReadBlock3 = "Lese Ereignisspeicher ...";
        private String strTXTReadBlock4 = "Upload abschließen ...";
        private String strTXTDeleteBlock0 = "Lösche Ereignisspeicher ...";
        private String strTXTUploadError = "Fehler! Daten konnten nicht gelesen werden ...";
        private String strTXTDataEvaluationError = "Fehler! Datenprüfung fehlgeschlagen  ...";
        private String strTXTDataCheckOK = " Datenprüfung OK";
        private String strTXTDataCheckFailure = " Datenprüfung ... Fehler";
        private String strTXTdeleteStateUnknown = " Ereignisspeicher konnte nicht ausgewertet werden";
        private String strTXTdeleteEventMemNrOfErrors = " Einträge im Ereignisspeicher";
        private String strTXTdeleteEventMemNrDeleteNow = "Sie können den Ereignisspeicher jetzt löschen.";
        private String strTXTdeleteEventMemNrNoError = "Keine Einträge im Ereignisspeicher!";
        private String strTXTdeleteEventMemNrError = "Fehler! Löschen des Ereignisspeicher fehlgeschlagen!";
        private String strTXTdeleteEventMemNoEcu = "Hinweis! Es wurde keine ECU gelöscht!";
        private String strTXTdeleteEventMemDeletedECU = "Ereignisspeicher erfolgreich gelöscht. ECU: ";
        private String strTXTdeleteEventMemNotDeletedECU = "Ereignisspeicher nicht gelöscht. ECU: ";
        private String strTXTsaveFileExists = "ECU File exisitiert bereits.";
        private String strTXTsaveFileExistsMessage = "Es existiert bereits eine Datei mit diesem Dateinamen. Möchten Sie die Datei überschreiben, den Upload an das bestehende ECU-File anhängen oder den Vorgang abbrechen?";
        private String strTXTsaveFileCouldNotOpen = "Das ECU File konnte nicht geöffnet werden!";
        private String strTXTsaveFileCouldNotWrite = "Das ECU File konnte nicht erzeugt werden!";

        /// <summary>
        /// Characters passed to CIniFileAccess.GetValue when TheObject is read in
        /// UploadResultToECUFileContainer; the constructor adds '[', ']' and '"'.
        /// </summary>
        private List<string> mReplaceList = new List<string>();

        /// <summary>
        /// Separate worker for deleting event memories, created on the first DeleteEventMemory call
        /// and independent of UploadWorker.
        /// </summary>
        private BackgroundWorker DeletEventMem;
        /// <summary>
        /// Hardware of the ECU whose delete line the ticker currently shows. It is noECU before the
        /// first report, so the first block-0 report always opens a new line.
        /// </summary>
        private ECUHardwareTyp objLastDeleteHardware = ECUHardwareTyp.noECU;
        #endregion

        #region Constructor and Designer callbacks

        /// <summary>
        /// Constructor of the upload page
        /// </summary>
        /// <param name="theReporterHandle">Handle to Reporter</param>
        public VDTUpload(ref VDTReporter theReporterHandle)
        {
            // InitializeComponent runs first so the named controls exist. Because TheReporter is
            // static, the assignment below replaces the reporter for every instance of the page.
            InitializeComponent();
            TheReporter = theReporterHandle;
            mReplaceList.Add("[");
            mReplaceList.Add("]");
            mReplaceList.Add("\"");

        }

        /// <summary>
        /// Callback that is called when control is loaded
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, so each visit to the page resets the wizard and starts a
            // new read. The order matters: the texts are localized before the first ticker
            // message, and the placeholder assignments below each trigger CreateFilename.
            try
            {
                // When the stored setting differs from the current value, OnUseTimeChanged
                // rebuilds the filename from whatever parts are set at that moment.
                UseTime = Settings.Instance.AllSettings.Kommunikation.ECUfileUseTimeName;
                // Get messages
                GetMessageTexts();
                // Lock Backgroundworker resource
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
                // Resets the step state before the tickers and properties are touched.
                GoToStart();
                // Clear News Ticker
                UploadNewsTicker.Clear();
                UploadNewsTicker.NewMessage(strTXTstartUpload, StateIcons.info);
                // Set Window Title
                objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - Upload";
                // Each assignment that actually changes the value raises its callback, so the name
                // is rebuilt up to five times. With underscores it ends as
                // XXX_XXX_XXX_YYYY-MM-DD_XXX_XXX.ecu, with the time part added when UseTime is
                // set.
                this.ECUSerialNumber = "XXX";
                this.Operator = "XXX";
                this.BusNumber = "XXX";
                this.ECUMileage = "XXX";
                this.TransmissionSerial = "XXX";
                // Both logical and keyboard focus go to the read button, so the keyboard can start
                // a new read once the current one has ended.
                ReadData.Focus();
                Keyboard.Focus(this.ReadData);

                // Create Help page name
                this.HelpPage = "WindowUpload.html";
                VDTPage.objGlobalDPLink.HelpPage = this.HelpPage;

                // Start UPLOAD
                DoUload();
            }
            catch (Exception ex)
            {
                // A failure during loading is logged and shown with its stack trace. If it happens
                // before DoUload, no read is started.
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }
        #endregion

        /// <summary>
        /// Retreive message texts from Resource files.
        /// </summary>
        private void GetMessageTexts()
        {
            // Get the Resource Manager from the Assembly
            ResourceManager theManager = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            // try getting a string from the Manager
            strTXTstartUpload = theManager.GetString("M_StartUpload");
            // ResourceManager.GetString returns null for a name it does not find, and that null
            // replaces the built-in text for the affected message.
            strTXTCheckCommunication = theManager.GetString("ComNotStarted");
            strTXTReadBlock1 = theManager.GetString("M_ReadFram");
            strTXTrelevantECUs = theManager.GetString("M_NrOfEcus");
            strTXTstartUploadTo = theManager.GetString("M_UploadStart");
            strTXTReadBlock2 = theManager.GetString("M_ReadIdent");
            strTXTReadBlock3 = theManager.GetString("M_ReadEventMem");
            strTXTReadBlock4 = theManager.GetString("M_UploadFinish");
            strTXTDeleteBlock0 = theManager.GetString("M_DeleteEM");
            strTXTUploadError = theManager.GetString("M_ErrorRead");
            strTXTDataEvaluationError = theManager.GetString("M_DataError");
            strTXTDataCheckOK = theManager.GetString("M_DataCheckOK");
            strTXTDataCheckFailure = theManager.GetString("M_DataCheckFail");
            strTXTdeleteStateUnknown = theManager.GetString("EM_Faulty");
            strTXTdeleteEventMemNrOfErrors = theManager.GetString("EM_Entries");
            strTXTdeleteEventMemNrDeleteNow = theManager.GetString("EM_CanDelete");
            strTXTdeleteEventMemNrNoError = theManager.GetString("EM_NoEntry");
            strTXTdeleteEventMemNrError = theManager.GetString("EM_ErrorDeleting");
            strTXTdeleteEventMemNoEcu = theManager.GetString("EM_NoDelete");
            strTXTdeleteEventMemDeletedECU = theManager.GetString("EM_Deleted");
            strTXTdeleteEventMemNotDeletedECU = theManager.GetString("EM_NotDeleted");
            strTXTsaveFileExists= theManager.GetString("EM_ECUFileExists");
            strTXTsaveFileExistsMessage= theManager.GetString("EM_ECUOverwrite");
            strTXTsaveFileCouldNotOpen = theManager.GetString("ErrorFileOpen");
            strTXTsaveFileCouldNotWrite = theManager.GetString("ErrorFileSave");
        }

        /// <summary>
        /// Set the User Interface to start position
        /// </summary>
        private void GoToStart()
        {
            try
            {
                // Afterwards only step 1 is usable, and the read, delete, skip and comment buttons
                // are all enabled again. The stored upload objects are not cleared here; callers
                // that need empty objects clear them before calling.
                iLastUploadResult = -1;
                bEventMemIsDeleted = false;
                Progressor.Visibility = Visibility.Hidden;
                Progressor.Value = 0;
                Expander1.IsEnabled = true;
                Expander2.IsEnabled = false;
                Expander3.IsEnabled = false;
                Expander4.IsEnabled = false;
                ReadData.IsEnabled = true;
                DeleteEventMem.IsEnabled = true;
                SkipEventMem.IsEnabled = true;
                SkipCommentToECUFile.IsEnabled = true;
                // Hides the evaluation error panel that the upload completion handler shows when
                // only some ECUs were valid.
                FRAMEvaluationErrorsGrid.Visibility = Visibility.Collapsed;
                Expander1.IsExpanded = true;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Set the dialog to delete event memory step
        /// </summary>
        private void GoToDeleteEventMemory()
        {
            try
            {
                // Only step 2 is usable while the event memory decision is open.
                Expander1.IsEnabled = false;
                Expander2.IsEnabled = true;
                Expander3.IsEnabled = false;
                Expander4.IsEnabled = false;
                Expander2.IsExpanded = true;
                // Without an evaluation there is nothing to count, so the wizard falls back to
                // step 1.
                if ( objActualUploadEvaluation != null )
                {
                    // Check if an event memory can be cleaned
                    int iMemEntries = 0;
                    // iMemEntries sums the raw events and iUserMemEntries the events left after
                    // the user filter, in both cases only over ECUs with valid data. An invalid
                    // ECU only sets bDataError, and every ECU gets a ticker line either way.
                    int iUserMemEntries = 0;
                    Boolean bDataError = false;
                    foreach ( ECUFileData.ECUFileDataUpload theUpload in objActualUploadEvaluation.ECUFileDataUploads )
                    {
                        foreach ( ECUFileData.ECUFileDataUpload.ECU theECU in theUpload.ECUList )
                        {
                            if ( theECU.DataIsValid )
                            {
                                iMemEntries += theECU.NrOfEvents;
                                iUserMemEntries += theECU.NrOfEventsAfterUserFilter;
                                DeleteNewsTicker.NewMessage("ECU " + Transformer.GetHardwareString(theECU.HardwareTyp) + "      " + theECU.NrOfEventsAfterUserFilter + " " + strTXTdeleteEventMemNrOfErrors, StateIcons.info);
                            }
                            else
                            {
                                bDataError = true;
                                DeleteNewsTicker.NewMessage("ECU " + Transformer.GetHardwareString(theECU.HardwareTyp) + "  " + strTXTdeleteStateUnknown, StateIcons.info);
                            }

                        }
                    }
                    // Set the next step
                    if ( iMemEntries != iUserMemEntries && iUserMemEntries == 0 )
                    {
                        // Reached when entries exist but the user filter removes all of them, e.g.
                        // 7 raw events and 0 after the filter. The ticker then shows 'no entries',
                        // the delete button is disabled and deletion starts at once without
                        // asking.
                        DeleteNewsTicker.Clear();
                        DeleteNewsTicker.NewMessage(strTXTdeleteEventMemNrNoError);
                        DeleteEventMem.IsEnabled = false;
                        SkipEventMem.IsEnabled = true;
                        // The flag is set before the worker runs; DeletEventMem_RunWorkerCompleted
                        // later sets it again from the real result.
                        bEventMemIsDeleted = true;
                        // Delete
                        this.DeleteEventMemory();
                    }
                    else if ( iMemEntries > 0 | bDataError )
                    {
                        // Reached when there are events (e.g. 3 raw and 3 after the filter) or
                        // when any ECU could not be evaluated. 0 raw events with one invalid ECU
                        // also lands here, because the first test needs the two counts to differ.
                        // The user then chooses between delete and skip.
                        DeleteNewsTicker.NewMessage(strTXTdeleteEventMemNrDeleteNow, StateIcons.info);
                        DeleteEventMem.IsEnabled = true;
                        SkipEventMem.IsEnabled = true;
                    }
                    else
                    {
                        // Reached only with 0 raw events and every ECU valid. The step counts as
                        // done without contacting the device, and only skip stays active.
                        DeleteNewsTicker.Clear();
                        DeleteNewsTicker.NewMessage(strTXTdeleteEventMemNrNoError);
                        DeleteEventMem.IsEnabled = false;
                        SkipEventMem.IsEnabled = true;
                        bEventMemIsDeleted = true;
                    }
                    Expander2.IsExpanded = true;
                    // Focus goes to the skip button so the keyboard default is to move on to the
                    // comment step.
                    Keyboard.Focus(this.SkipEventMem);
                }
                else
                {
                    GoToStart();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Set the dialog to comment step
        /// </summary>
        private void GoToComment()
        {
            try
            {
                // Unlike SkipToComment, step 2 is locked here because the event memory step is
                // finished; only step 3 stays usable.
                Expander1.IsEnabled = false;
                Expander2.IsEnabled = false;
                Expander3.IsEnabled = true;
                Expander4.IsEnabled = false;
                Expander3.IsExpanded = true;
                // Both logical and keyboard focus are set so typing goes straight into the mileage
                // box, whose key handler inserts the ' km' unit.
                FocusManager.SetFocusedElement(this, TextBox_MileageDashBoard);
                Keyboard.Focus(this.TextBox_MileageDashBoard);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Set the dialog to skip event memory
        /// </summary>
        private void SkipToComment()
        {
            try
            {
                // Step 2 stays enabled so the user can still go back and delete the event memory
                // after skipping it.
                Expander1.IsEnabled = false;
                Expander2.IsEnabled = true;
                Expander3.IsEnabled = true;
                Expander4.IsEnabled = false;
                Expander3.IsExpanded = true;
                FocusManager.SetFocusedElement(this, TextBox_MileageDashBoard);
                Keyboard.Focus(this.TextBox_MileageDashBoard);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Set the dialog to "save as ecu" step
        /// </summary>
        private void GoToSave()
        {
            try
            {
                // An empty or blank mileage box gets the placeholder 'XXX km', which the mileage
                // handlers treat as not entered. It is also the value ECUMileage falls back to
                // below.
                if ( this.TextBox_MileageDashBoard.Text.Trim() == string.Empty )
                {
                    this.TextBox_MileageDashBoard.Text = "XXX km";
                }
                Expander1.IsEnabled = false;
                // The delete step stays reachable only while the event memory has not been dealt
                // with.
                if ( !bEventMemIsDeleted )
                {
                    Expander2.IsEnabled = true;
                }
                else
                {
                    Expander2.IsEnabled = false;
                }
                Expander3.IsEnabled = true;

                if ( objActualUploadEvaluation != null )
                {
                    // Only the first upload is read. Before any append in SaveECUFile_Click,
                    // objActualUpload holds just that one upload.
                    if ( objActualUploadEvaluation.ECUFileDataUploads != null &&
                        objActualUploadEvaluation.ECUFileDataUploads.Count > 0 )
                    {
                        // Every ECU of that upload is visited in order, so for bus number,
                        // operator, serial and transmission serial the last ECU with a usable
                        // value wins. Values equal to strNotAvailable or strError never replace
                        // the XXX placeholders, and each accepted assignment rebuilds the
                        // filename.
                        foreach ( ECUFileData.ECUFileDataUpload.ECU theECU in objActualUploadEvaluation.ECUFileDataUploads[0].ECUList )
                        {
                            if ( theECU.BusNumber != Constants.strNotAvailable &&
                                theECU.BusNumber != Constants.strError)
                            {
                                this.BusNumber = theECU.BusNumber;
                            }

                            if ( theECU.Operator != Constants.strNotAvailable &&
                                theECU.Operator != Constants.strError)
                            {
                                this.Operator = theECU.Operator;
                            }

                            if ( theECU.SerialNumber != Constants.strNotAvailable &&
                                theECU.SerialNumber != Constants.strError)
                            {
                                this.ECUSerialNumber = theECU.SerialNumber;
                            }

                            // When the primary transmission serial is unusable, the service-data
                            // copy is taken instead; if both are unusable, the earlier value
                            // stays.
                            if ( theECU.TransmissionSerial != Constants.strNotAvailable &&
                                theECU.TransmissionSerial != Constants.strError)
                            {
                                this.TransmissionSerial = theECU.TransmissionSerial;
                            }
                            else if ( theECU.TransmissionSerialServiceData != Constants.strNotAvailable &&
                                theECU.TransmissionSerialServiceData != Constants.strError)
                            {
                                this.TransmissionSerial = theECU.TransmissionSerialServiceData;
                            }

                            // Mileage is assigned in both branches, so the last ECU in the list
                            // always decides it: its own reading when usable and non-zero,
                            // otherwise the dashboard text. Example: the first ECU has a usable
                            // reading and the last reads 0, so ECUMileage becomes the dashboard
                            // text, such as 'XXX km'.
                            if ( theECU.Mileage != Constants.strNotAvailable &&
                                theECU.Mileage != Constants.strError &&
                                theECU.MileageValue != 0 )
                            {
                                this.ECUMileage = theECU.Mileage;
                            }
                            else
                            {
                                this.ECUMileage = this.TextBox_MileageDashBoard.Text;
                            }
                        }
                    }
                    else
                    {
                        GoToStart();
                    }
                }
                else
                {
                    GoToStart();
                }

                // The save step is opened last, and focus goes to TextBox_Betrieber.
                Expander4.IsEnabled = true;
                Expander4.IsExpanded = true;
                FocusManager.SetFocusedElement(this, TextBox_Betrieber);
                Keyboard.Focus(this.TextBox_Betrieber);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }
        #region Callbacks

        /// <summary>
        /// Expander Expaned Event
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // All eight expand and collapse handlers forward to ExpandOrCollapsed. The expander is
            // taken from sender, so one method serves every step.
            ExpandOrCollapsed(sender as Expander);
        }


        /// <summary>
        /// Expander Expaned Event
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void Expander_Expanded_1(object sender, RoutedEventArgs e)
        {
            ExpandOrCollapsed(sender as Expander);
        }

        /// <summary>
        /// Expander Expaned Event
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void Expander_Expanded_2(object sender, RoutedEventArgs e)
        {
            ExpandOrCollapsed(sender as Expander);
        }

        /// <summary>
        /// Expander Expaned Event
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void Expander_Expanded_3(object sender, RoutedEventArgs e)
        {
            ExpandOrCollapsed(sender as Expander);
        }

        /// <summary>
        /// Expander Collapsed Event
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Collapsing runs the same layout; with no expander open, every row ends up at Auto
            // height.
            ExpandOrCollapsed(sender as Expander);
        }

        /// <summary>
        /// Expander Collapsed Event
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void Expander_Collapsed_1(object sender, RoutedEventArgs e)
        {
            ExpandOrCollapsed(sender as Expander);
        }

        /// <summary>
        /// Expander Collapsed Event
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void Expander_Collapsed_2(object sender, RoutedEventArgs e)
        {
            ExpandOrCollapsed(sender as Expander);
        }

        /// <summary>
        /// Expander Collapsed Event
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void Expander_Collapsed_3(object sender, RoutedEventArgs e)
        {
            ExpandOrCollapsed(sender as Expander);
        }

        /// <summary>
        /// Set Grid proportions so only 1 Expander vissible
        /// </summary>
        /// <param name="expander">The event calling expander</param>
        private void ExpandOrCollapsed(Expander expander)
        {
            try
            {
                // While bWorking is set, the nested calls caused by the IsExpanded changes below
                // return at once, so only the outer call lays out the grid.
                if ( !bWorking )
                {
                    bWorking = true;
                    // The grid row of the expander is looked up so that its row definition can
                    // take the remaining space.
                    int iRow = Grid.GetRow(expander);
                    RowDefinition rowdef = this.ExpanderGrid.RowDefinitions[iRow];
                    // All rows are first reset to Auto, and on expand the sender's row then gets
                    // one star so it fills the rest. With four rows and step 2 open this gives
                    // Auto, 1*, Auto, Auto.
                    foreach ( RowDefinition def in this.ExpanderGrid.RowDefinitions )
                    {
                        def.Height = GridLength.Auto;
                    }
                    if ( expander.IsExpanded )
                    {
                        rowdef.Height = new GridLength(1, GridUnitType.Star);
                        try
                        {
                            // The other expanders are closed by comparing x:Name values. The null
                            // checks let this run while some expander fields are not yet set.
                            if ( expander.Name != "Expander1" && Expander1 != null )
                            {
                                Expander1.IsExpanded = false;
                            }
                            if ( expander.Name != "Expander2" && Expander2 != null )
                            {
                                Expander2.IsExpanded = false;
                            }
                            if ( expander.Name != "Expander3" && Expander3 != null )
                            {
                                Expander3.IsExpanded = false;
                            }
                            if ( expander.Name != "Expander4" && Expander4 != null )
                            {
                                Expander4.IsExpanded = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while closing the other expanders is only logged, so
                            // bWorking is still reset below.
                            objLogger.Log(ex);
                        }
                    }
                    bWorking = false;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        #region Upload ECU Data

        /// <summary>
        /// Read Data Button Clicked
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void ReadData_Click(object sender, RoutedEventArgs e)
        {
            // Same entry point as the automatic start in VDTPage_Loaded; DoUload ignores the click
            // while a read is running.
            DoUload();
        }

        /// <summary>
        /// Start the upload
        /// </summary>
        private void DoUload()
        {
            try
            {
                // The worker is created and wired on the first call only. ProgressChanged needs
                // WorkerReportsProgress, otherwise ReportProgress from the communication layer
                // would throw.
                if ( UploadWorker == null )
                {
                    // Create new backgroundworker
                    UploadWorker = new BackgroundWorker();
                    UploadWorker.WorkerReportsProgress = true;
                    UploadWorker.ProgressChanged += new ProgressChangedEventHandler(UploadWorker_ProgressChanged);
                    UploadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(UploadWorker_RunWorkerCompleted);
                    UploadWorker.DoWork += new DoWorkEventHandler(UploadWorker_DoWork);
                }
                // A second start while the worker is busy is ignored, since RunWorkerAsync throws
                // on a busy worker.
                if ( !UploadWorker.IsBusy )
                {
                    ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
                    // The ticker is cleared and shows the communication check as the open line,
                    // which the first block-1 progress report later marks OK.
                    UploadNewsTicker.Clear();
                    UploadNewsTicker.NewMessage(strTXTCheckCommunication, StateIcons.work);
                    UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Init;
                    ReadData.IsEnabled = false;
                    Progressor.Value = 0;
                    Progressor.Visibility = Visibility.Visible;
                    // -1 makes the first block-1 report count as a new block. Clearing both upload
                    // objects keeps an old result from being used if the new read fails.
                    LastUploadBlockID = -1;
                    objActualUpload = null;
                    objActualUploadEvaluation = null;
                    // The work runs on a thread-pool thread; the progress and completion events
                    // come back on the UI thread that started the worker.
                    UploadWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// UploadWorker_DoWork
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void UploadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Communication.Upload receives the worker so it can report progress, and its
                // CommunicationResult reaches the completion handler through e.Result. If Upload
                // throws, the catch logs and shows the error, and e.Result stays null.
                Communication objCommunication = null;
                // Create Communication class
                objCommunication = new Communication();
                BackgroundWorker worker = sender as BackgroundWorker;
                e.Result = objCommunication.Upload(worker);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Worker_ProgressChanged
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void UploadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // e.UserState must be a ProgressArgs; any other object makes the cast throw and
                // ends in the catch. Blocks 1 to 4 stand for the memory data read, identification,
                // event memory and finishing lines, matching strTXTReadBlock1 to strTXTReadBlock4.
                this.Progressor.Value = e.ProgressPercentage;
                ProgressArgs theProgress = (ProgressArgs)e.UserState;
                // Block 0 only resets the visual state and the remembered block, so a following
                // block-1 report counts as new.
                if ( theProgress.BlockID == 0 )
                {
                    UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Init;
                    LastUploadBlockID = 0;
                }
                if ( theProgress.BlockID == 1 )
                {
                    UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Data;
                    // On the first block-1 report of an ECU, the communication line is closed as
                    // OK and the ECU count, hardware and memory data read are announced. With
                    // several ECUs, the next ECU's block 1 follows a block 4, so each ECU gets its
                    // own announcement.
                    if ( LastUploadBlockID != 1 )
                    {
                        UploadNewsTicker.UpdateMessage(strTXTCheckCommunication + " OK", StateIcons.ok);
                        UploadNewsTicker.NewMessage(strTXTrelevantECUs + theProgress.NrOfSteps.ToString(), StateIcons.info);
                        UploadNewsTicker.NewMessage(strTXTstartUploadTo + " Hardware: " + Transformer.GetHardwareString(theProgress.ECUinformation.HardwareTyp), StateIcons.info);
                        UploadNewsTicker.NewMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock1, StateIcons.work);

                        // The data set check runs once per ECU, on this first report. Without a
                        // data set string the fitting list stays empty, so neither panel below is
                        // shown.
                        datasetIsPrototype = false;
                        // check if fram data set is prototype
                        string strDataSet = "";
                        ObservableCollection<DataSetGridclass> theFittingDataSets = new ObservableCollection<DataSetGridclass>();
                        if ( theProgress.ECUinformation.Dataset != null )
                        {
                            datasetIsPrototype = DownloadHelpers.CheckPrototypDataSet(DownloadHelpers.GetPartNo(theProgress.ECUinformation.Dataset));
                            strDataSet = theProgress.ECUinformation.Dataset;
                            // Now we need a list with fitting data sets to check if there is a newer version available
                            // Some old ECUs needs to be treated in a special way
                            if ( DownloadHelpers.isSpecialCase(strDataSet) )
                            {
                                // Special-case data sets use their own lookup. All others are
                                // matched by hardware, relevant part number and project ident,
                                // each parsed from the data set string.
                                theFittingDataSets = DownloadHelpers.GetSpecialFittingDatasets(strDataSet);
                            }
                            else
                            {
                                theFittingDataSets =
                            DownloadHelpers.GetFittingDatasets(
                                DownloadHelpers.GetHardware(strDataSet),
                                DownloadHelpers.GetRelevantPartNo(strDataSet),
                                DownloadHelpers.GetRelevantProjectIdent(strDataSet)
                                );
                            }
                        }

                        // The prototype warning takes precedence over the newer-version notice,
                        // and both need at least one fitting data set.
                        if ( datasetIsPrototype && theFittingDataSets.Count != 0 )
                        {
                            PrototypeWarningGrid.Visibility = Visibility.Visible;
                        }
                        else if ( theFittingDataSets.Count != 0 )
                        {
                            if ( DownloadHelpers.isSpecialCase(strDataSet) )
                            {
                                // For special cases a newer data set counts as available as soon
                                // as more than one fitting set exists: 2 fitting sets show the
                                // notice, 1 does not.
                                if ( theFittingDataSets.Count > 1 )
                                {
                                    NewerDatasetGrid.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                // Otherwise the version parsed from the current data set string is
                                // compared against the fitting list.
                                int iVersion = DownloadHelpers.GetDatasetVersion(strDataSet);

                                if ( DownloadHelpers.NewerVersionAvailable(theFittingDataSets, iVersion) )
                                {
                                    NewerDatasetGrid.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Later block-1 reports only refresh the open line with the current
                        // percentage.
                        UploadNewsTicker.UpdateMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock1 + " " + theProgress.ProgressPercentage.ToString() + " %");
                    }
                    LastUploadBlockID = 1;
                }
                if ( theProgress.BlockID == 2 )
                {
                    UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Data;
                    if ( LastUploadBlockID != 2 )
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock1 + " 100 %", StateIcons.ok);
                        UploadNewsTicker.NewMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock2, StateIcons.work);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock2 + " " + theProgress.ProgressPercentage.ToString() + " %");
                    }
                    LastUploadBlockID = 2;

                }
                if ( theProgress.BlockID == 3 )
                {
                    UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Data;
                    // Block 3 closes the identification line only when it comes straight after
                    // block 2; after any other block, including an earlier block 3, it just
                    // updates the event memory line. Trace: 2, 3, 3 closes identification and
                    // opens the event line, then updates it.
                    if ( LastUploadBlockID == 2 )
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock2 + " 100 %", StateIcons.ok);
                        UploadNewsTicker.NewMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock3, StateIcons.work);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock3 + " " + theProgress.ProgressPercentage.ToString() + " %");
                    }
                    LastUploadBlockID = 3;
                }
                if ( theProgress.BlockID == 4 )
                {
                    // Block 4 switches the visual state to Ready. After block 3 it closes the
                    // event memory line and opens the finishing line; otherwise it rewrites the
                    // open line.
                    UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Ready;
                    if ( LastUploadBlockID == 3 )
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock3 + " 100 %", StateIcons.ok);
                        UploadNewsTicker.NewMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock4, StateIcons.work);
                    }
                    else
                    {
                        UploadNewsTicker.UpdateMessage("ECU: " + theProgress.CurrentStep.ToString() + " of " + theProgress.NrOfSteps.ToString() + "  " + strTXTReadBlock4);
                    }
                    LastUploadBlockID = 4;

                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Worker_RunWorkerCompleted
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void UploadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The progress bar and the shared BackgroundWorkerLock are released before the try, so
            // they are reset even when the result handling throws.
            this.Progressor.Visibility = Visibility.Hidden;
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
            try
            {
                // e.Result is null when DoWork failed, and 'as' also gives null for any other
                // type. Reading ResultState then throws, and the catch reports a read failure and
                // returns to step 1.
                CommunicationResult theResult = e.Result as CommunicationResult;

                // As comunication worker is published public we need to play sounds here!
                iLastUploadResult = theResult.ResultState;
                // The inform sound plays for every completed read, whether it succeeded or not.
                PlaySounds.PlayInform();

                // Check result
                if ( theResult.ResultState >= 0 )
                {
                    // A non-negative ResultState means the transfer worked; the raw result is then
                    // converted and evaluated before the next step is chosen.
                    UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Ready;
                    UploadNewsTicker.UpdateMessage(StateIcons.ok);
                    // Convert the raw upload result
                    UploadResultToECUFileContainer(theResult.uploadResult);
                    // Check if the usefull data is valid
                    if ( objActualUpload != null && objActualUploadEvaluation != null )
                    {
                        // iNrOfEvents is incremented once per ECU entry over all uploads, and
                        // iValidData once per entry whose DataIsValid is set.
                        int iNrOfEvents = 0;
                        int iValidData = 0;
                        // Example: 3 ECUs with 2 valid give 3 and 2, which leads to the evaluation
                        // error branch. 3 and 3 moves on to the delete step, and 0 entries are
                        // handled like a failed read.
                        foreach ( ECUFileData.ECUFileDataUpload theUpload in objActualUploadEvaluation.ECUFileDataUploads )
                        {
                            foreach ( ECUFileData.ECUFileDataUpload.ECU theECU in theUpload.ECUList )
                            {
                                iNrOfEvents++;
                                if ( theECU.DataIsValid )
                                {
                                    iValidData++;
                                }
                            }
                        }

                        // All Data valid ?
                        if ( iNrOfEvents > 0 && iNrOfEvents == iValidData )
                        {
                            // Navigate to delete EventMemory
                            GoToDeleteEventMemory();
                        }
                        else if ( iNrOfEvents == 0 )
                        {
                            // With no ECU entries at all, the read is shown as failed and both
                            // upload objects are dropped before returning to step 1.
                            UploadNewsTicker.UpdateMessage(StateIcons.fail);
                            UploadNewsTicker.NewMessage(strTXTUploadError, StateIcons.info);
                            UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Failure;
                            objActualUpload = null;
                            objActualUploadEvaluation = null;
                            GoToStart();
                        }
                        else
                        {
                            // Show evaluation error
                            UploadNewsTicker.UpdateMessage(StateIcons.ok);
                            // When some ECUs are invalid, the read itself is marked OK and each
                            // ECU is listed with its check result. The error panel then offers
                            // ignore (continue to step 2) or cancel (back to step 1).
                            UploadNewsTicker.NewMessage(strTXTDataEvaluationError, StateIcons.fail);
                            UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Ready;
                            // Add Information to news ticker
                            foreach ( ECUFileData.ECUFileDataUpload theUpload in objActualUploadEvaluation.ECUFileDataUploads )
                            {
                                foreach ( ECUFileData.ECUFileDataUpload.ECU theECU in theUpload.ECUList )
                                {
                                    if ( theECU.DataIsValid )
                                    {
                                        UploadNewsTicker.NewMessage("ECU " + Transformer.GetHardwareString(theECU.HardwareTyp) + strTXTDataCheckOK, StateIcons.info);
                                    }
                                    else
                                    {
                                        UploadNewsTicker.NewMessage("ECU " + Transformer.GetHardwareString(theECU.HardwareTyp) + strTXTDataCheckFailure, StateIcons.fail);
                                    }
                                }
                            }
                            FRAMEvaluationErrorsGrid.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // The conversion produced no container or no evaluation, for example
                        // because the ECU count did not match the upload list; this is handled as
                        // a failed read.
                        UploadNewsTicker.UpdateMessage(StateIcons.fail);
                        UploadNewsTicker.NewMessage(strTXTUploadError, StateIcons.info);
                        UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Failure;
                        objActualUpload = null;
                        objActualUploadEvaluation = null;
                        GoToStart();
                    }
                }
                else
                {
                    // A negative ResultState from the communication layer is handled as a failed
                    // read.
                    UploadNewsTicker.UpdateMessage(StateIcons.fail);
                    UploadNewsTicker.NewMessage(strTXTUploadError, StateIcons.info);
                    UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Failure;
                    objActualUpload = null;
                    objActualUploadEvaluation = null;
                    GoToStart();
                }
            }
            catch (Exception ex)
            {
                // Any exception during evaluation, including a missing result, ends like a failed
                // read, with an extra message box that shows the stack trace.
                VDTMessageBox.VDTMessageBox.Show("Error", "Data read failure", ex.Message + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
                objLogger.Log(ex);
                UploadNewsTicker.UpdateMessage(StateIcons.fail);
                UploadNewsTicker.NewMessage(strTXTUploadError, StateIcons.info);
                UploadNewsTicker.CommunicationVisualState = CommunicationVisualStates.Failure;
                objActualUpload = null;
                objActualUploadEvaluation = null;
                GoToStart();
            }
        }

        /// <summary>
        /// Error in FRam Evaluation --> ignore
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void FramEvaluationErrorsIgnore_Click(object sender, RoutedEventArgs e)
        {
            // Navigate to delete EventMemory
            GoToDeleteEventMemory();
        }

        /// <summary>
        /// Error in FRam Evaluation --> cancel
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void FramEvaluationErrorsCancle_Click(object sender, RoutedEventArgs e)
        {
            //Navigate to start page
            GoToStart();
        }

        /// <summary>
        /// Convert the raw upload result (unparsed ini file sections) into an ECUFileContainer
        /// </summary>
        /// <param name="rawResult">UploadResult</param>
        private void UploadResultToECUFileContainer(UploadResult rawResult)
        {
            // Create an ECUFileContainer
            try
            {
                // Builds one container with one Upload that holds one ECU per raw entry. Both
                // fields are set on every path, including the catch, so callers can test them for
                // null.
                ECUFileContainer theContainer = new ECUFileContainer();
                // A null list, zero ECUs, or a count that differs from the list length (e.g.
                // NrofECUs 2 with 1 entry) discards the whole result.
                if ( rawResult.Uploads != null &&
                    rawResult.NrofECUs > 0 && rawResult.NrofECUs == rawResult.Uploads.Count )
                {
                    // Create an Upload
                    Upload theUpload = new Upload();
                    theUpload.Protocol = rawResult.CommunicationProtocol;
                    foreach ( UploadECUResult theECURaw in rawResult.Uploads )
                    {
                        // Create new ECU (core E-File)
                        ECU theECU = new ECU();
                        theECU.HardwareTyp = theECURaw.Hardware;
                        theECU.SerialNumber = theECURaw.SerialNumber;
                        theECU.SourceAddress = theECURaw.ECUSrcAdr;
                        theECU.ProjectTyp = theECURaw.ProjectTyp;
                        // A PassendAlternativ project on HTATBSIM hardware is stored as ARTSIM;
                        // every other combination keeps the raw project type.
                        if ( theECU.ProjectTyp == ProjectTyp.PassendAlternativ &&
                            theECU.HardwareTyp == ECUHardwareTyp.HTATBSIM )
                        {
                            theECU.ProjectTyp = ProjectTyp.ARTSIM;
                        }
                        // These replacements change the raw entry in place before it is parsed:
                        // '}' becomes ']', and '&', '<' and '>' become spaces, so 'a}b&c' turns
                        // into 'a]b c'.
                        theECURaw.UploadContent = theECURaw.UploadContent.Replace("}", "]");
                        theECURaw.UploadContent = theECURaw.UploadContent.Replace("&", " ");
                        theECURaw.UploadContent = theECURaw.UploadContent.Replace("<", " ");
                        theECURaw.UploadContent = theECURaw.UploadContent.Replace(">", " ");
                        // The INI text is parsed into an accessor. All edits below work on it, and
                        // GetContent turns it back into text at the end.
                        CIniFileAccess ECUFileSection = new CIniFileAccess(theECURaw.UploadContent, false);
                        // Add new user -> current application user
                        string strObject = objAppInfo.ApplicationVersion.Trim();
                        string strUser = objSecurityManager.UserMailAdr.Trim();
                        // The mail address is replaced by the current application user when it is
                        // empty or equals the error or not-available marker.
                        if ( strUser == Constants.strError || strUser == Constants.strNotAvailable || strUser == "" )
                        {
                            strUser = objAppInfo.ApplicationCurrentUser;
                        }
                        // The version is written without a section check. The user is then written
                        // only into those of the four sections that exist.
                        ECUFileSection.SetValue("ALADIN", "Version", strObject);
                        if ( ECUFileSection.CheckSection("ALADIN") )
                        {
                            ECUFileSection.SetValue("ALADIN", "TheUser", strUser);
                        }
                        if ( ECUFileSection.CheckSection("IdentMem") )
                        {
                            ECUFileSection.SetValue("IdentMem", "TheUser", strUser);
                        }
                        if ( ECUFileSection.CheckSection("EventMem") )
                        {
                            ECUFileSection.SetValue("EventMem", "TheUser", strUser);
                        }
                        if ( ECUFileSection.CheckSection("DataBlocks") )
                        {
                            ECUFileSection.SetValue("DataBlocks", "TheUser", strUser);
                        }

                        // Remove old Object prefix
                        if ( ECUFileSection.GetValue("ALADIN", "TheObject", "???", mReplaceList) == "VIABE" )
                        {
                            // Runs when TheObject, read with mReplaceList and the default '???',
                            // equals 'VIABE'. Each of the four sections that exists then gets
                            // 'VIAB' instead.
                            if ( ECUFileSection.CheckSection("ALADIN") )
                            {
                                ECUFileSection.SetValue("ALADIN", "TheObject", "VIAB");
                            }
                            if ( ECUFileSection.CheckSection("IdentMem") )
                            {
                                ECUFileSection.SetValue("IdentMem", "TheObject", "VIAB");
                            }
                            if ( ECUFileSection.CheckSection("EventMem") )
                            {
                                ECUFileSection.SetValue("EventMem", "TheObject", "VIAB");
                            }
                            if ( ECUFileSection.CheckSection("DataBlocks") )
                            {
                                ECUFileSection.SetValue("DataBlocks", "TheObject", "VIAB");
                            }
                        }

                        // Add missing default data for invalid files created by ALADIN version 2.65.4 or earlier
                        if ( ECUFileSection.CheckSection("ALADIN") &&
                            ECUFileSection.GetValue("ALADIN", "FormatType", "???") == "3" &&
                            ECUFileSection.CheckSection("DataBlocks") == false &&
                            theECU.HardwareTyp == ECUHardwareTyp.ATSHexe2
                            )
                        {
                            // Applies only to content with FormatType 3 that lacks a DataBlocks
                            // section and comes from ATSHexe2 hardware. BlockMask and ten fixed
                            // Block entries are then written into DataBlocksDefault as literal
                            // text, not computed.
                            ECUFileSection.SetValue("DataBlocksDefault", "BlockMask", "0");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block1", "400180, 000600");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block2", "405E00, 001000");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block3", "408000, 0034BC");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block4", "404000, 000A00");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block5", "400000, 000080");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block6", "400120, 000060");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block7", "407800, 000200");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block8", "400080, 0000A0");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block9", "403800, 00069E");
                            ECUFileSection.SetValue("DataBlocksDefault", "Block10", "40FF00, 000090");
                        }

                        // The edited INI text becomes the content of the new ECU; the raw entry
                        // itself keeps only the character replacements.
                        string strContent = ECUFileSection.GetContent();
                        theECU.ECUFilecontent = strContent;
                        theUpload.ECUList.Add(theECU);
                    }
                    theContainer.UploadList.Add(theUpload);
                    // The evaluation is built from the finished container, so it reflects the user
                    // and object edits above but not the later comment or event memory edits.
                    ECUfileManager theManager = new ECUfileManager(theContainer);
                    objActualUploadEvaluation = theManager.GetECUData();
                }
                else
                {
                    // Inconsistent input leaves both results null, which the completion handler
                    // treats as a failed read.
                    theContainer = null;
                    objActualUploadEvaluation = null;
                }
                objActualUpload = theContainer;
            }
            catch (Exception ex)
            {
                // A failure on any single ECU drops the whole result, not just that ECU.
                objLogger.Log(ex);
                objActualUpload = null;
                objActualUploadEvaluation = null;
            }
        }

        /// <summary>
        /// Clicked Delete Event Memory
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void DeleteEventMem_Click(object sender, RoutedEventArgs e)
        {
            // Manual start of the same deletion that GoToDeleteEventMemory starts on its own when
            // the filter leaves no entries.
            DeleteEventMemory();
        }

        /// <summary>
        /// Clicked Skip Event Memory
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void SkipEventMem_Click(object sender, RoutedEventArgs e)
        {
            // After a finished deletion, or when there was nothing to delete, the comment step
            // locks step 2; otherwise skipping keeps step 2 reachable.
            if ( bEventMemIsDeleted )
            {
                this.GoToComment();
            }
            else
            {
                this.SkipToComment();
            }
        }

        /// <summary>
        /// Delete the event memories form the ATHENE sistem
        /// </summary>
        private void DeleteEventMemory()
        {
            try
            {
                // The worker is created and wired on the first deletion only, with progress
                // reporting on for the ticker updates.
                if ( DeletEventMem == null )
                {
                    // Create new backgroundworker
                    DeletEventMem = new BackgroundWorker();
                    DeletEventMem.WorkerReportsProgress = true;
                    DeletEventMem.ProgressChanged += new ProgressChangedEventHandler(DeletEventMem_ProgressChanged);
                    DeletEventMem.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DeletEventMem_RunWorkerCompleted);
                    DeletEventMem.DoWork += new DoWorkEventHandler(DeletEventMem_DoWork);
                }
                // Ignored while a deletion is running. Both step-2 buttons stay disabled until the
                // completion handler enables them again.
                if ( !DeletEventMem.IsBusy )
                {
                    this.DeleteEventMem.IsEnabled = false;
                    this.SkipEventMem.IsEnabled = false;

                    // Resetting to noECU makes the first block-0 report open a fresh ticker line.
                    objLastDeleteHardware = ECUHardwareTyp.noECU;
                    Progressor.Value = 0;
                    Progressor.Visibility = Visibility.Visible;
                    DeleteNewsTicker.Clear();
                    // The ticker starts with the communication check line, which the first block-0
                    // report marks OK.
                    DeleteNewsTicker.NewMessage(strTXTCheckCommunication, StateIcons.work);
                    DeletEventMem.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Skip delete event memory and go to comment
        /// </summary>
        private void SkipDeleteEventMemory()
        {
            // Same result as skipping without a finished deletion: step 2 stays reachable.
            SkipToComment();
        }

        /// <summary>
        /// DeletEventMem_DoWork
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void DeletEventMem_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Communication objCommunication = null;
                // Create Communication class
                objCommunication = new Communication();
                BackgroundWorker worker = sender as BackgroundWorker;
                // The MultiECUUpload setting chooses between the plural and the singular delete
                // call on Communication. Both get the worker for progress and return their
                // CommunicationResult through e.Result, which stays null if the call throws.
                if ( Settings.Instance.AllSettings.Kommunikation.MultiECUUpload )
                {
                    e.Result = objCommunication.DeleteEventMemories(worker);
                }
                else
                {
                    e.Result = objCommunication.DeleteEventMemory(worker);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// DeletEventMem_ProgressChanged
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void DeletEventMem_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                this.Progressor.Value = e.ProgressPercentage;
                ProgressArgs theProgress = (ProgressArgs)e.UserState;
                // A block-0 report for a different hardware than the last one closes the current
                // line as OK and opens a delete line for the new ECU; every other report rewrites
                // the current line. Trace: (0,A), (1,A), (0,A), (0,B) opens A, updates twice, then
                // closes A and opens B.
                if ( theProgress.BlockID == 0 &&
                    objLastDeleteHardware != theProgress.ECUinformation.HardwareTyp )
                {
                    DeleteNewsTicker.UpdateMessage(StateIcons.ok);
                    DeleteNewsTicker.NewMessage(strTXTDeleteBlock0 + "  " + Transformer.GetHardwareString(theProgress.ECUinformation.HardwareTyp), StateIcons.work);
                    objLastDeleteHardware = theProgress.ECUinformation.HardwareTyp;
                }
                else
                {
                    DeleteNewsTicker.UpdateMessage(strTXTDeleteBlock0 + "  " + Transformer.GetHardwareString(theProgress.ECUinformation.HardwareTyp), StateIcons.work);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// DeletEventMem_RunWorkerCompleted
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void DeletEventMem_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only the progress bar is reset here; this worker does not touch the
            // BackgroundWorkerLock.
            this.Progressor.Visibility = Visibility.Hidden;
            try
            {
                // A null result (DoWork failed) throws at ResultState and ends in the catch, which
                // returns to step 1.
                CommunicationResult theResult = e.Result as CommunicationResult;
                // Both buttons are enabled first; GoToDeleteEventMemory, if called below, may
                // disable the delete button again.
                DeleteEventMem.IsEnabled = true;
                SkipEventMem.IsEnabled = true;

                // Check result
                if ( theResult.ResultState >= 0 )
                {
                    DeleteNewsTicker.UpdateMessage(StateIcons.ok);
                    // Check if the usefull data is valid
                    if ( theResult.deleteEventMemResult.ECUList != null)
                    {
                        // Any returned ECU list counts as done, even if some ECUs report that
                        // their event memory was not deleted; each ECU gets a deleted or
                        // not-deleted line.
                        bEventMemIsDeleted = true;
                        // Show Delete information
                        bool complete = true;
                        foreach ( DeleteEventMemResult.DeleteECU theECU in theResult.deleteEventMemResult.ECUList )
                        {
                            if ( theECU.EventMemIsDeleted )
                            {
                                DeleteNewsTicker.NewMessage(strTXTdeleteEventMemDeletedECU + "  " + Transformer.GetHardwareString(theECU.HardwareTyp), StateIcons.work);
                                // Only ECUs whose deletion succeeded have their stored event
                                // memory changed in objActualUpload.
                                DeleteEventMemInActualUpload(theECU.HardwareTyp);
                            }
                            else
                            {
                                DeleteNewsTicker.NewMessage(strTXTdeleteEventMemNotDeletedECU + "  " + Transformer.GetHardwareString(theECU.HardwareTyp), StateIcons.work);
                            }
                        }
                        if ( complete )
                        {
                            GoToComment();
                        }
                        else
                        {
                            GoToDeleteEventMemory();
                        }
                    }
                    else
                    {
                        // Without an ECU list nothing was deleted. The user is sent back to the
                        // delete step, which appends the per-ECU counts again after this notice.
                        bEventMemIsDeleted = false;
                        DeleteNewsTicker.NewMessage(strTXTdeleteEventMemNoEcu, StateIcons.info);
                        GoToDeleteEventMemory();
                    }
                }
                else
                {
                    // A negative ResultState means the deletion failed; the flag is cleared so
                    // step 2 stays reachable, and the step is rebuilt with its counts.
                    bEventMemIsDeleted = false;
                    DeleteNewsTicker.UpdateMessage(StateIcons.fail);
                    DeleteNewsTicker.NewMessage(strTXTdeleteEventMemNrError, StateIcons.info);
                    GoToDeleteEventMemory();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "EventMemory failure", ex.Message + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
                DeleteNewsTicker.NewMessage(strTXTdeleteEventMemNrError);
                GoToStart();
            }
        }

        /// <summary>
        /// If Event Memory has been deleted
        /// </summary>
        /// <param name="hardware">ECUType that had event memory deleted</param>
        private void DeleteEventMemInActualUpload(ECUHardwareTyp hardware)
        {
            try
            {
                // Works only on the first upload, and changes at most one ECU of the given
                // hardware, because each protocol branch ends with break. For protocols other than
                // the three below, nothing is changed.
                if ( objActualUpload != null &&
                    objActualUpload.UploadList != null &&
                    objActualUpload.UploadList.Count > 0 )
                {
                    foreach ( ECU theECU in objActualUpload.UploadList[0].ECUList )
                    {
                        if ( theECU.HardwareTyp == hardware )
                        {
                            if ( objActualUpload.UploadList[0].Protocol == ComProtocolTyp.Protocol_KWP2000 )
                            {
                                // Delete Event memory
                                CIniFileAccess theECUfileAccessor = new CIniFileAccess(theECU.ECUFilecontent, false);
                                // remove Event memory --> join with event memory library
                                List<IniItem> theList = theECUfileAccessor.GetAllValues("EventMem");
                                // The entries are read before the section is deleted, otherwise
                                // they would be lost. They are then written under EventMemLib with
                                // their original keys, so they stay in the file under another
                                // section.
                                theECUfileAccessor.DeleteSection("EventMem");
                                // Add Data to EventMemory Library
                                foreach ( IniItem theItem in theList )
                                {
                                    theECUfileAccessor.SetValue("EventMemLib", theItem.Key, theItem.Value);
                                }
                                theECU.ECUFilecontent = theECUfileAccessor.GetContent();
                                break;
                            }

                            // This protocol uses the same move from EventMem to EventMemLib as the
                            // KWP2000 branch.
                            if ( objActualUpload.UploadList[0].Protocol == ComProtocolTyp.Device_XPuma )
                            {
                                // Delete Event memory
                                CIniFileAccess theECUfileAccessor = new CIniFileAccess(theECU.ECUFilecontent, false);
                                // remove Event memory --> join with event memory library
                                List<IniItem> theList = theECUfileAccessor.GetAllValues("EventMem");
                                theECUfileAccessor.DeleteSection("EventMem");
                                // Add Data to EventMemory Library
                                foreach ( IniItem theItem in theList )
                                {
                                    theECUfileAccessor.SetValue("EventMemLib", theItem.Key, theItem.Value);
                                }
                                theECU.ECUFilecontent = theECUfileAccessor.GetContent();
                                break;
                            }

                            // For Device_V24 the event memory stays in place; only
                            // EventMemIsDeleted is set to '01' in the EventMemChronical section.
                            if ( objActualUpload.UploadList[0].Protocol == ComProtocolTyp.Device_V24 )
                            {
                                // Delete Event memory
                                CIniFileAccess theECUfileAccessor = new CIniFileAccess(theECU.ECUFilecontent, false);
                                theECUfileAccessor.SetValue("EventMemChronical", "EventMemIsDeleted", "01");

                                theECU.ECUFilecontent = theECUfileAccessor.GetContent();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }
        #endregion

        #region Intermediate Step Additional Information

        /// <summary>
        /// Write Comment to all ECU Files
        /// </summary>
        private void WriteCommentToECUFile()
        {
            try
            {
                // The whole rich-text document of AdditionalInfos is read as plain text.
                TextRange range = new TextRange(AdditionalInfos.Document.ContentStart, AdditionalInfos.Document.ContentEnd);
                string conv = range.Text;
                // Line breaks are replaced by the token upLINEfeed so the comment is stored as one
                // INI value; 'a' + newline + 'b' becomes 'aupLINEfeedb'. Only Environment.NewLine
                // sequences are replaced.
                conv = conv.Replace(Environment.NewLine, "upLINEfeed");
                string strMilage = this.TextBox_MileageDashBoard.Text;
                if ( objActualUpload != null &&
                    objActualUpload.UploadList != null &&
                    objActualUpload.UploadList.Count > 0 )
                {
                    // The comment goes onto the upload object. It is also written, together with
                    // the mileage text, into the UploadInformation section of each ECU of the
                    // first upload.
                    objActualUpload.UploadList[0].UserComment = conv;
                    if ( objActualUpload.UploadList[0].ECUList != null )
                    {
                        foreach ( ECU theECU in objActualUpload.UploadList[0].ECUList )
                        {
                            CIniFileAccess theAccessor = new CIniFileAccess(theECU.ECUFilecontent, false);
                            theAccessor.SetValue("UploadInformation", "UserText", conv);
                            theAccessor.SetValue("UploadInformation", "MileageDashBoard", strMilage);
                            theECU.ECUFilecontent = theAccessor.GetContent();
                        }
                    }
                }
                // Moves on to the save step, which reads the mileage box again for ECUMileage.
                GoToSave();
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the save step is then not opened from here.
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Clicked Skip Information
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void SkipCommentToECUFile_Click(object sender, RoutedEventArgs e)
        {
            // The Return key in the mileage box also routes here, and WriteCommentToECUFile itself
            // opens the save step.
            WriteCommentToECUFile();
            GoToSave();
        }

        /// <summary>
        /// Clicked on the mileage text block
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void TextBlock_MileageDashBoard_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking into the box removes only the 'XXX km' placeholder; any other text stays
            // untouched.
            if ( this.TextBox_MileageDashBoard.Text == "XXX km" )
            {
                this.TextBox_MileageDashBoard.Text = "";
                this.TextBox_MileageDashBoard.CaretIndex = 0;
            }
        }

       

        /// <summary>
        /// Preview key down in mileage window
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">Keyboard Event Args</param>
        private void TextBlock_MileageDashBoard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Runs before the key reaches the text box, so with the caret at 0 the typed character
            // lands ahead of ' km'. Trace: from the placeholder, typing '1' gives ' km' and then
            // '1 km'; typing '2' leaves the text alone because it contains km, and '2' goes to
            // caret 1, giving '12 km'.
            if ( this.TextBox_MileageDashBoard.Text == "XXX km" )
            {
                this.TextBox_MileageDashBoard.Text = " km";
                this.TextBox_MileageDashBoard.CaretIndex = 0;
            }
            else if ( this.TextBox_MileageDashBoard.Text == "" )
            {
                this.TextBox_MileageDashBoard.Text = " km";
                this.TextBox_MileageDashBoard.CaretIndex = 0;
            }
            else if (!this.TextBox_MileageDashBoard.Text.Contains("km") )
            {
                // If the user removed 'km', it is added back on the next key press, e.g. '12'
                // becomes '12 km' before the key is applied at the caret.
                this.TextBox_MileageDashBoard.Text = this.TextBox_MileageDashBoard.Text + " km";
            }
            // Return stores the comment and mileage and opens the save step.
            if ( e.Key == Key.Return )
            {
                this.SkipCommentToECUFile_Click(sender, e);
            }
        }
        #endregion

        #region Save ECU File 

        /// <summary>
        /// Clicked save
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void SaveECUFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // if evertything is ok --> Save ECU file to path defined in settings
                Boolean write = false;
                // Create sace dialog
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                // Create filtering
                dlg.DefaultExt = ".ecu";
                // Only .ecu files are offered, and the extension is added when the user types a
                // name without one.
                dlg.Filter = "ECU-Files (.ecu)|*.ecu";
                // The proposed name is the coerced ECUFilename.
                dlg.FileName = ECUFilename;
                // The current UseTime choice is written into the settings object, from which
                // VDTPage_Loaded reads it on the next load.
                Settings.Instance.AllSettings.Kommunikation.ECUfileUseTimeName = UseTime;
                // The dialog starts in the upload folder from the settings.
                dlg.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathUploads;
                // The built-in overwrite prompt is off, because an existing file gets the
                // three-way overwrite, append or cancel question below.
                dlg.OverwritePrompt = false;
                // Show dialog
                Nullable<bool> result = dlg.ShowDialog();
                // Check result --> if ok --> Write File
                if ( result == true )
                {
                    // For an existing target, Append merges, Overwrite replaces, and any other
                    // answer leaves write false, so no file is written and no report is made.
                    if ( System.IO.File.Exists(dlg.FileName) )
                    {
                        //show overwrite and append cancle
                        VDTMessageBox.VDTMessageBoxResult overwrite = VDTMessageBox.VDTMessageBox.Show("Information", strTXTsaveFileExists,
                            strTXTsaveFileExistsMessage, VDTMessageBox.VDTMessageBoxButtons.OverwriteAppendCancel);
                        if ( overwrite == VDTMessageBox.VDTMessageBoxResult.Append )
                        {
                            //open file
                            ECUFileContainer theContainer = null;
                            try
                            {
                                // The existing file is read either as a zip that must hold exactly
                                // one text entry, opened with ECUFileCreator.ECUFilePasswort, or
                                // as Unicode XML. A zip with zero or several entries leaves the
                                // container null.
                                if ( IsZipFormat(dlg.FileName) )
                                {
                                    List<VirtualTextFile> virtList = VirtualCompress.ZipToVirtual(ECUFileCreator.ECUFilePasswort, dlg.FileName);
                                    if ( virtList != null && virtList.Count == 1 )
                                    {
                                        VirtualTextFile theFile = virtList[0];
                                        theContainer = XMLSerializer.Deserialize(typeof(ECUFileContainer), theFile.Content, false, System.Text.Encoding.Unicode) as ECUFileContainer;
                                    }
                                }
                                else
                                {
                                    // A null deserialization result, or an object of another type,
                                    // leaves the container null, which is reported as a file that
                                    // could not be opened.
                                    object tmp = XMLSerializer.Deserialize(typeof(ECUFileContainer), dlg.FileName, System.Text.Encoding.Unicode);
                                    if (tmp != null)
                                    {
                                        theContainer = tmp as ECUFileContainer;
                                    }
                                    else
                                    {
                                        theContainer = null;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A read failure is logged and treated like an unreadable file.
                                objLogger.Log(ex);
                                theContainer = null;
                            }

                            if ( theContainer != null )
                            {
                                // The existing uploads are added after the new one, so the fresh
                                // upload stays at index 0 and the written file holds all of them.
                                // This changes objActualUpload itself.
                                foreach ( Upload actUpload in theContainer.UploadList )
                                {
                                    objActualUpload.UploadList.Add(actUpload);
                                }
                                //create new
                                write = ECUFileCreator.WriteECUfile(objActualUpload, dlg.FileName, Settings.Instance.AllSettings.Kommunikation.CompressECUFiles);
                                //raise exception if needed
                                if ( !write )
                                {
                                    // WriteECUfile signals failure by returning false. The user
                                    // gets a message with the path, and no report is created.
                                    VDTMessageBox.VDTMessageBox.Show("Information", strTXTsaveFileCouldNotWrite, dlg.FileName, VDTMessageBox.VDTMessageBoxButtons.OK);
                                }
                            }
                            else
                            {
                                // Raise exception
                                VDTMessageBox.VDTMessageBox.Show("Information", strTXTsaveFileCouldNotOpen, dlg.FileName, VDTMessageBox.VDTMessageBoxButtons.OK);
                            }
                        }
                        else if ( overwrite == VDTMessageBox.VDTMessageBoxResult.Overwrite )
                        {
                            //create new
                            write = ECUFileCreator.WriteECUfile(objActualUpload, dlg.FileName, Settings.Instance.AllSettings.Kommunikation.CompressECUFiles);
                            //raise exception if needed
                            if ( !write )
                            {
                                VDTMessageBox.VDTMessageBox.Show("Information", strTXTsaveFileCouldNotWrite, dlg.FileName, VDTMessageBox.VDTMessageBoxButtons.OK);
                            }
                        }
                        //in any other case --> do nothing    
                    }
                    else
                    {
                        //create new
                        write = ECUFileCreator.WriteECUfile(objActualUpload, dlg.FileName, Settings.Instance.AllSettings.Kommunikation.CompressECUFiles);
                        //raise exception if needed
                        if ( !write )
                        {
                            // For a new file there is no question: it is written directly,
                            // compressed or not according to the CompressECUFiles setting.
                            VDTMessageBox.VDTMessageBox.Show("Information", strTXTsaveFileCouldNotWrite, dlg.FileName, VDTMessageBox.VDTMessageBoxButtons.OK);
                        }
                    }

                    // Create and Save Report
                    if ( write )
                    {
                        // Only after a successful write: a report is created for the single
                        // written file, and the page navigates to the reporter.
                        List<string> fileList = new List<string>();
                        fileList.Add(dlg.FileName);
                        TheReporter.CreateReport(fileList);
                        // Navigate to Reporting Page
                        this.NavigationService.Navigate(TheReporter);
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                VDTMessageBox.VDTMessageBox.Show("Error", "Unexpected error!", ex.Message.ToString() + ex.StackTrace.ToString(), VDTMessageBox.VDTMessageBoxButtons.OK, VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Check if the file is a zip-file or xml
        /// </summary>
        /// <param name="filename">filename</param>
        /// <returns>true if zip, otherwise false</returns>
        private bool IsZipFormat(string filename)
        {
            try
            {
                // Reads the file as text with encoding detection, joins its lines, trims and
                // lowercases the result, and checks for 'pk' at the start. Zip archives begin with
                // the bytes 'P' 'K', so a zip file gives true and an XML file starting with '<'
                // gives false.
                System.IO.StreamReader sr = new System.IO.StreamReader(filename, true);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                while ( sr.Peek() != -1 )
                {
                    sb.Append(sr.ReadLine());
                }
                sr.Close();
                string text = sb.ToString().Trim().ToLower();

                // Empty or whitespace-only content gives false. A single remaining character makes
                // Substring throw, which the catch also turns into false.
                if ( !string.IsNullOrWhiteSpace(text) && text.Substring(0, 2) == "pk" )
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any read error counts as not zip, so the caller goes on with the XML path.
                objLogger.Log(ex);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Clicked Navigate Home Button 
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the wizard through the shared navigation link without saving anything.
            objGlobalDPLink.NavigateHome();
        }
        #endregion

        #region Next Step Event Handling
        /// <summary>
        /// Checks if there is a 'Return'-Key pressed and dispatches it to the Nesxst-Step-Function
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void GoToNextStepExpander2(object sender, KeyEventArgs e)
        {
            // Return in step 2 acts like the skip button, which goes to the comment step with or
            // without a finished deletion.
            if(e.Key == Key.Return)
            {
                SkipEventMem_Click(sender, e);
            }
        }

        /// <summary>
        /// Checks if there is a 'Return'-Key pressed and dispatches it to the Save-Function
        /// </summary>
        /// <param name="sender">this</param>
        /// <param name="e">EventArgs</param>
        private void GoToNextStepExpander4(object sender, KeyEventArgs e)
        {
            // Return in step 4 opens the save dialog, just as the save button does.
            if (e.Key == Key.Return)
            {
                SaveECUFile_Click(sender, e);
            }
        }
        #endregion
    }
}
