/*
 * Reads a control unit's EOL configuration on a background worker, lists its available groups in a
 * selector and their parameters in a grid, writes edited values back on a second worker, and can
 * merge parameter values from an ECU file after the user confirms them. On load the page localizes
 * its message texts, sets the user-level flag from the security manager and starts the read. The
 * read's completion builds the group list, and selecting its first entry fills the grid. The field
 * theEOLConfiguration is the shared state: the read sets or clears it, and selection, reset, write
 * and import all work on it. Flag objects in the control's resources (worker lock, writable flags,
 * user level) are switched around each background run, and each failed or empty read falls back to
 * a one-entry placeholder list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Resources;
using System.Reflection;
using System.ComponentModel;

using VDT;
using VDT.ApplicationFramework;

using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer;

using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.Security;

using VDT.BasicApplicationLayer.Sound;

using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.EOL;
using VDT.DiagnosticLayer.EOL.Observable;



using CallaRel;

using VDT.BasicApplicationLayer.IO.Logging;



namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTEOLUserControl.xaml
    /// </summary>
    public partial class VDTEOLUserControl : UserControl
    {

        #region Fields

        /// <summary>
        /// The message texts
        /// </summary>

        string TXTnoEOLavailable = "Keine EOL Daten verfügbar";
        /// <summary>
        /// German defaults for the message texts. GetMessageTexts reassigns every one of them from
        /// the localized resource table on load except the two serial-number texts further down,
        /// which always keep these values.
        /// </summary>
        string TXTreadEOLCheckCom = "... prüfe Kommunikation";
        string TXTreadEOLReadConfig = "... lese EOL Konfiguration";
        string TXTnoEOLData = "...diese ECU kann nicht über EOL konfiguriert werden!";
        string TXTreadError = "...EOL Lesefehler!";
        string TXTreadErrorConfig = "... ungültiges EOL Konfigurations-File";
        string TXTreadUnknownError = " ... unbekannter EOL Lesefehler";
        string TXTwriteEOL = "...schreibe EOL Konfiguration";
        string TXTwriteEOLok = "... EOL Konfiguration erfolgreich durchgefürht!";
        string TXTwriteEOLerror = "... Fehler bei der EOL Konfiguration!";
        /// <summary>
        /// The _1 to _5 texts are chosen by the numeric code parsed from a failed write result in
        /// WriteEOlworker_RunWorkerCompleted: code "1" selects _1, code "2" selects _2, and so on
        /// up to "5".
        /// </summary>
        string TXTwriteEOLerror_1 = "... Gruppe erfolgreich gespeichert";
        string TXTwriteEOLerror_2 = "Parameter konnte von ECU nicht zurückgelesen werden. Kommunikationsfehler!";
        string TXTwriteEOLerror_3 = "Parameter von ECU nicht übernommen. Die Parameter können nicht konfiguriert werden.";
        string TXTwriteEOLerror_4 = "Gruppe von ECU nicht akzeptiert. Gruppe kann nicht geschrieben werden";
        string TXTwriteEOLerror_5 = "Kommunikationsfehler. Gruppe konnte nicht geschrieben werden";

        /// <summary>
        /// One of these two is set as a group's tooltip when the read completes, depending on that
        /// group's IsOverwriteSafe flag.
        /// </summary>
        string TXTToolTipIsOverwritten = "Diese Gruppe wird durch einen neuen Datensatz überschrieben!";
        string TXTToolTipIsOverwriteSave = "Diese Gruppe bleibt beim Laden eines Datensatzes erhalten!";

        /// <summary>
        /// Combined by ShowConfigVersion into a line such as prefix, space, right, where the right
        /// depends on AccessEOLService at that moment.
        /// </summary>
        string TXTrightRead = "Lesen";
        string TXTrightReadWrite = "Lesen und Schreiben";
        string TXTrights = "Berechtigung: ";

        /// <summary>
        /// Used by OpenSingleUploadECU when the ECU file's serial number differs from the connected
        /// unit's; GetMessageTexts never reloads these two.
        /// </summary>
        string TXTecuSerialNumberHeader = "Seriennummern unterschiedlich";
        string TXTecuSerialNumberText = "Die Seriennummern zwischen ECU-File und angeschlossenem Steurgerät sind nicht identisch. Wollen Sie die EOL Daten trotzdem einlesen.";

        /// <summary>
        /// Prefixes for import warnings, which SynchronizeEOLBlock builds as prefix + " [ " + name
        /// + " ] " + reason.
        /// </summary>
        string TXTGroup = "Gruppe";
        string TXTParameter = "Parameter";

        /// <summary>
        /// The reason suffixes appended to those warnings, one per kind of mismatch found during
        /// import.
        /// </summary>
        string TXTNotExisting = "existiert nicht in der ECU / ECU-File";
        string TXTNotWriteable = "ist schreibgeschützt";
        string TXTNotAvailable = "ist nicht verfügbar in der ECU / ECU-File";
        string TXTInvalidArea = "ist außerhalb des Wertebereichs";

        /// <summary>
        /// Header and text pairs for the message boxes that end an import: success, partial
        /// failure, invalid file, nothing changed, and only warnings.
        /// </summary>
        string TXTImportReadyHeader = "Import erfolgreich!";
        string TXTImportReadyText = "Parameter erfolgreich aus ECU-File geladen. Sie können die Daten jetzt ins Steuergerät speichern.";

        string TXTImportErrorHeader = "Import Fehler!";
        string TXTImportErrorText = "Fehler beim Datenimport";

        string TXTImportInvalidFileHeader = "Invalid ECU-File!";
        string TXTImportInvalidFileText = "Das ECU-File enhält keine gültige ECU-File Konfiguration.";

        string TXTImportNoChangeHeader = "Keine veränderten Daten!";
        string TXTImportNoChangeText = "Die EOL Konfiguration des ECU-File ergibt keine Datenveränderung!";

        string TXTImportOnlyWarningsHeader = "Import nicht möglich!";
        string TXTImportOnlyWarningsText = "Die Konfiguration des ECU-File kann nicht importiert werden!";
                
        /// <summary>
        /// Security instance
        /// </summary>
        SecurityManager objSecurity = new SecurityManager();

        /// <summary>
        /// Flag, checking the write progress
        /// </summary>
        public bool WritingInProgress = false;

        /// <summary>
        /// Global link to DiagnosticPilot
        /// </summary>
        public static Global objGlobalDPLink;


        /// <summary>
        /// (local) EOL configuration instance
        /// </summary>
        VDT.DiagnosticLayer.EOL.Observable.EOLConfiguration theEOLConfiguration;
        

        
        /// <summary>
        /// (local) EOL group list
        /// </summary>
        List<EOLDisplayGroup> EOlgroupList;

        /// <summary>
        /// Actual help language control
        /// </summary>
        LanguageCodesControl actualHelpLanguage;

        /// <summary>
        /// (local) BackgroundWorker instance
        /// </summary>
        BackgroundWorker ReadEOlworker;

        /// <summary>
        /// (local) BackgroundWorker instance
        /// </summary>
        BackgroundWorker WriteEOlworker;

        #endregion Fields



        #region Methods



        /// <summary>
        /// EOL User Control Constructor
        /// </summary>
        public VDTEOLUserControl()
        {
            // Loads the XAML, which also creates the Resources dictionary entries that the later
            // methods look up by key and cast to their flag types.
            InitializeComponent();
        }

        /// <summary>
        /// EOL View
        /// Is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Lock write access
            BooleanValue objMinOneGroupIsWriteable = (BooleanValue)Resources["MinOneGroupIsWriteable"];
            // Cleared before anything else so that no group counts as writable until a completed
            // read finds one that is not read-only.
            objMinOneGroupIsWriteable.Value = false;


            //Get actual control language
            actualHelpLanguage = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage;

            //Get non english texts
            GetMessageTexts();
            
            //Check user level i.e. write access
            CheckUserLevel();

            //Loading EOL data
            LoadEOL();
        }

        /// <summary>
        /// Gets the language dependent message texts.
        /// </summary>
        void GetMessageTexts()
        {
            #region Messages Language Text

            // The lookup uses the current UI culture; a key the table lacks makes GetString return
            // null, which would then replace the German default.
            ResourceManager rmMessages = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            TXTnoEOLavailable = rmMessages.GetString("NoEolData");
            TXTreadEOLCheckCom = rmMessages.GetString("ComCheck");
            TXTreadEOLReadConfig = rmMessages.GetString("ReadEol");
            TXTnoEOLData = rmMessages.GetString("EolNoSupportSw");
            TXTreadError = rmMessages.GetString("EolReadError");
            TXTreadErrorConfig = rmMessages.GetString("EolInvalidConfig");
            TXTreadUnknownError = rmMessages.GetString("EolUnknownReadError");
                       
            TXTwriteEOL = rmMessages.GetString("WriteEol");
            TXTwriteEOLok = rmMessages.GetString("EolSuccess");
            TXTwriteEOLerror = rmMessages.GetString("EolError");
            TXTwriteEOLerror_1 = rmMessages.GetString("GroupWritten");
            TXTwriteEOLerror_2 = rmMessages.GetString("Eol_ErrorWriteBack");
            TXTwriteEOLerror_3 = rmMessages.GetString("Eol_ErrorNotAccepted");
            TXTwriteEOLerror_4 = rmMessages.GetString("Eol_GroupNotAccepted");
            // Reads the same key as TXTreadUnknownError, so a write error with code 5 shows that
            // text.
            TXTwriteEOLerror_5 = rmMessages.GetString("EolUnknownReadError");

            TXTToolTipIsOverwritten = rmMessages.GetString("Group_Overwrite");
            TXTToolTipIsOverwriteSave = rmMessages.GetString("Group_NoOverwrite");
            
            TXTrightRead = rmMessages.GetString("Eol_Read");
            TXTrightReadWrite = rmMessages.GetString("Eol_ReadWrite");
            TXTrights = rmMessages.GetString("Authorization");

            TXTGroup = rmMessages.GetString("EolGroup");
            TXTParameter = rmMessages.GetString("EolParameter");

            TXTNotExisting = rmMessages.GetString("Eol_notExisting");
            TXTNotWriteable = rmMessages.GetString("Eol_notWriteable");
            TXTNotAvailable = rmMessages.GetString("Eol_notAvailabe");
            TXTInvalidArea = rmMessages.GetString("Eol_outOfRange");

            TXTImportReadyHeader = rmMessages.GetString("Eol_ImportSuc");
            TXTImportReadyText = rmMessages.GetString("Eol_ParameterLoaded");

            TXTImportErrorHeader = rmMessages.GetString("Eol_ImportErr");
            TXTImportErrorText = rmMessages.GetString("Eol_ImportErrDesc");

            TXTImportInvalidFileHeader = rmMessages.GetString("Eol_invalidECUfile");
            TXTImportInvalidFileText = rmMessages.GetString("Eol_noValidConf");

            TXTImportNoChangeHeader = rmMessages.GetString("Eol_noDataChanges");
            TXTImportNoChangeText = rmMessages.GetString("Eol_NoChange");

            TXTImportOnlyWarningsHeader = rmMessages.GetString("Eol_ImportNotPossible");
            TXTImportOnlyWarningsText = rmMessages.GetString("Eol_NoImportConfEcu");
            

            #endregion Messages Language Text
        }

        /// <summary>
        /// Checks the user level.
        /// </summary>
        void CheckUserLevel()
        {

            // Replaces the field's instance; ShowConfigVersion later queries this same object, so
            // both the flag and the displayed rights come from one manager.
            objSecurity = new SecurityManager();
            // The user-level flag is only computed here, and CheckUserLevel runs only from
            // UserControl_Loaded, not on each reload.
            if(objSecurity.AccessEOLService())
            {
                //Allow write access
                NotifyBool objNBool = (NotifyBool)Resources["UserLevelIsFree"];
                objNBool.Value = true;
            }
            else
            {
                //Lock write access
                NotifyBool objNBool = (NotifyBool)Resources["UserLevelIsFree"];
                objNBool.Value = false;
            }
        }

        /// <summary>
        /// Loads the EOL.
        /// </summary>
        void LoadEOL()
        {
            // The static link is shared by every instance of this control and created once on the
            // first load; NavigateHome_Click depends on it having been set here.
            if (objGlobalDPLink == null)
            {
                objGlobalDPLink = new Global();
            }        

            ///START - Lock to write access
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            // Before the read starts the worker lock is taken and both writable flags are cleared,
            // so write-related state stays off until ReadEOlworker_RunWorkerCompleted evaluates
            // the new data.
            BooleanValue objActiveGroupIsWriteable = (BooleanValue)Resources["ActiveGroupIsWriteable"];
            ((BooleanValue)Resources["ActiveGroupIsWriteable"]).Value = false;
            BooleanValue objMinOneGroupIsWriteable = (BooleanValue)Resources["MinOneGroupIsWriteable"];
            objMinOneGroupIsWriteable.Value = false;
            ///END - Lock to write access
            

            DesciptionFrame.Document.Blocks.Clear();

            // The bar restarts at zero and the status starts with the communication-check text,
            // which stays until the first progress report arrives.
            ShowProgressBar();
            ProgressBox.Text = TXTreadEOLCheckCom;

            // The worker and its three handlers are created once and reused by later reloads, so
            // the handlers are never attached twice; calling RunWorkerAsync while the worker is
            // still busy throws InvalidOperationException.
            if (ReadEOlworker == null)
            {
                ReadEOlworker = new BackgroundWorker();
                ReadEOlworker.WorkerReportsProgress = true;
                ReadEOlworker.ProgressChanged += new ProgressChangedEventHandler(ReadEOlworker_ProgressChanged);
                ReadEOlworker.DoWork += new DoWorkEventHandler(ReadEOlworker_DoWork);
                ReadEOlworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReadEOlworker_RunWorkerCompleted);
            }
            // DoWork then runs on a thread-pool thread, while ProgressChanged and
            // RunWorkerCompleted come back on the UI thread that started the worker.
            ReadEOlworker.RunWorkerAsync();

        }

        /// <summary>
        /// Shows the progress.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void ReadEOlworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Maps the reported block ID to a status text: 105 shows the communication-check text,
            // 103 the read-config text, 104 a "Read group: n of m" counter, and any other ID
            // clears the text. A UserState that is not a ProgressArgs leaves progressArgs null,
            // which throws here and is logged, leaving a blank status.
            try
            {
                //Set new progressbar value
                TheProgressor.Value = e.ProgressPercentage;

                //Cast Userstate data of Communication to ProgressArgs
                ProgressArgs progressArgs = e.UserState as ProgressArgs;

                //Check which step is actual in communication
                if (progressArgs.BlockID == 105)
                {
                    //...Prüfe Kommunikation
                    ProgressBox.Text = TXTreadEOLCheckCom;
                }
                else if (progressArgs.BlockID == 103)
                {
                    //... lese Konfiguration
                    ProgressBox.Text = TXTreadEOLReadConfig;
                }
                else if (progressArgs.BlockID == 104)
                {
                    //Read group ...
                    ProgressBox.Text = "  Read group: " + progressArgs.CurrentStep.ToString() + " of " + progressArgs.NrOfSteps.ToString();
                }
                else
                {
                    //... nichts
                    ProgressBox.Text = "";
                }
            }
            catch (Exception ex)
            {
                // Only the status text is reset; the progress value set above stays.
                new Logger().Log(ex);
                ProgressBox.Text = "";
            }
        }

        /// <summary>
        /// Does on reading the EOL stuff after communication
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        private void ReadEOlworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after the read: it releases the lock, then branches on
            // ResultState (0 or above with valid data builds the group list; -1, -2, -3 and
            // anything else show their texts and the placeholder list) and finally shows the
            // version info. An exception from the worker makes reading e.Result throw, and a null
            // result fails on ResultState; both end in the catch below.
            try
            {
                //### Unlock write access
                BackgroundWorkerIsBusy objLock = (BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"];
                // Released before the result is inspected, so the lock is free again whichever
                // branch follows, including the catch.
                objLock.IsFree = true;

                //### Lock write access
                BooleanValue objMinOneGroupIsWriteable = (BooleanValue)Resources["MinOneGroupIsWriteable"];
                // Reset here so that only the loop below can raise it again, when it finds a group
                // that is not read-only.
                objMinOneGroupIsWriteable.Value = false;
                ///END - Lock to write access
                            
                //Hide progress bar
                HideProgressBar();

                // The sound plays on every completion that gets this far, whether or not data was
                // found.
                PlaySounds.PlayInform();

                //Get complete communication result
                CommunicationResult cRes = e.Result as CommunicationResult;
                
                //Check result value
                if (cRes.ResultState >= 0)
                {
                    //### Data available and valid
                    if (cRes.EOLdata.DataIsOk)
                    {
                        //Get EOLConfiguration instance
                        theEOLConfiguration = cRes.EOLdata;
                        // A new list for each read; the old list stays with whatever still
                        // references it and is dropped from the selector by the new binding below.
                        EOlgroupList = new List<EOLDisplayGroup>();

                        //Clear message text
                        ProgressBox.Text = "";
                        //Build EOL Group List for display

                        foreach (string strgroupKey in theEOLConfiguration.EOLData.Keys)
                        {
                            // Each pass points the grid at the current group's parameters; these
                            // assignments are superseded when SelectedIndex is set to 0 below and
                            // EOLGroupSelector_SelectionChanged loads the first listed group.
                            ParameterDataGrid.ItemsSource = theEOLConfiguration.EOLData[strgroupKey].parameters;

                            // Starts with Name, so any control language without a case in the
                            // switch keeps this name; for example a language other than the five
                            // listed shows the Name text.
                            string actGroupName = theEOLConfiguration.EOLData[strgroupKey].Name;
                            switch (actualHelpLanguage)
                            {
                                case LanguageCodesControl.GermanControl:
                                    actGroupName = theEOLConfiguration.EOLData[strgroupKey].Name;
                                    break;
                                case LanguageCodesControl.EnglishControl:
                                    actGroupName = theEOLConfiguration.EOLData[strgroupKey].NameEN;
                                    break;
                                case LanguageCodesControl.SpanishControl:
                                    actGroupName = theEOLConfiguration.EOLData[strgroupKey].NameES;
                                    break;
                                case LanguageCodesControl.ItalianControl:
                                    actGroupName = theEOLConfiguration.EOLData[strgroupKey].NameIT;
                                    break;
                                case LanguageCodesControl.PolishControl:
                                    actGroupName = theEOLConfiguration.EOLData[strgroupKey].NamePL;
                                    break;
                            }
                           

                            // Groups that are not available get no entry in the selector, but the
                            // writable check further down still looks at them.
                            if (theEOLConfiguration.EOLData[strgroupKey].IsAvailable)
                            {
                                EOLDisplayGroup objEOLGroup = new EOLDisplayGroup();
                                objEOLGroup.DisplayName = actGroupName;
                                objEOLGroup.Key = strgroupKey;

                                // The tooltip tells whether the group keeps its values when a data
                                // set is loaded.
                                if (theEOLConfiguration.EOLData[strgroupKey].IsOverwriteSafe)
                                {
                                    objEOLGroup.ToolTip = TXTToolTipIsOverwriteSave;
                                }
                                else
                                {
                                    objEOLGroup.ToolTip = TXTToolTipIsOverwritten;
                                }

                                objEOLGroup.IsConfigurated = theEOLConfiguration.EOLData[strgroupKey].IsConfigurated;
                                objEOLGroup.IsReadOnly = theEOLConfiguration.EOLData[strgroupKey].IsReadOnly;

                                // Each new display item listens to its configuration group, so
                                // property changes on the group update the item's state through
                                // SetNewGroupState.
                                theEOLConfiguration.EOLData[strgroupKey].PropertyChanged += new PropertyChangedEventHandler(objEOLGroup.SetNewGroupState);

                                EOlgroupList.Add(objEOLGroup);
                            }

                            //Watch group states
                            if (!(theEOLConfiguration.EOLData[strgroupKey].IsReadOnly))
                            {
                                //Allow write access
                                BooleanValue objMinOneGroupIsWriteable1 = (BooleanValue)Resources["MinOneGroupIsWriteable"];
                                // One group that is not read-only is enough to set the flag, and
                                // it is checked for every group, listed or not.
                                objMinOneGroupIsWriteable1.Value = true;
                            }
                        }

                        //Check count of EOL_Group_List
                        if (EOlgroupList.Count <= 0)
                        {
                            // No available group was found: the flag is forced off again and the
                            // page switches to the placeholder state.
                            objMinOneGroupIsWriteable.Value = false;
                            ProgressBox.Text = TXTnoEOLData;
                            EOlgroupList = null;
                            theEOLConfiguration = null;
                            NoDataListBoX();
                            ParameterDataGrid.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            //Show EOL Group List on Grid
                            EOLGroupSelector.Visibility = Visibility.Visible;
                            // The selector and the grid become visible only when at least one
                            // group was listed.
                            ParameterDataGrid.Visibility = Visibility.Visible;

                            //Build binding for EOL_Group_List
                            Binding lbinding = new Binding();
                            // The binding source is a plain List, which raises no change
                            // notifications, so new content always arrives by binding a new list,
                            // as each read does.
                            lbinding.Mode = BindingMode.OneWay;
                            // After the binding, setting SelectedIndex to 0 fires
                            // EOLGroupSelector_SelectionChanged, which loads the first listed
                            // group into the grid and sets the active-group flag.
                            lbinding.Source = EOlgroupList;

                            //Set EOL_Group_List binding on control
                            EOLGroupSelector.SetBinding(ListBox.ItemsSourceProperty, lbinding);

                            //Set index on first listing element
                            EOLGroupSelector.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        //EOL Config not available
                        ProgressBox.Text = TXTnoEOLData;
                        // ResultState was 0 or above but the data failed its own check; this is
                        // treated like a unit without EOL support.
                        EOlgroupList = null;
                        theEOLConfiguration = null;
                        NoDataListBoX();
                        ParameterDataGrid.Visibility = Visibility.Hidden;
                    }
                }
                else if (cRes.ResultState == -1)
                {
                    //EOL Config loaded but no data available
                    ProgressBox.Text = TXTreadErrorConfig;
                    // ResultState -1 shows the invalid-config text.
                    EOlgroupList = null;
                    theEOLConfiguration = null;
                    NoDataListBoX();
                    ParameterDataGrid.Visibility = Visibility.Hidden;
                }
                else if (cRes.ResultState == -2)
                {
                    //EOL Config not available
                    ProgressBox.Text = TXTnoEOLData;
                    // ResultState -2 shows the same no-EOL text as invalid data.
                    EOlgroupList = null;
                    theEOLConfiguration = null;
                    NoDataListBoX();
                    ParameterDataGrid.Visibility = Visibility.Hidden;
                }
                else if (cRes.ResultState == -3)
                {
                    //Read error
                    ProgressBox.Text = TXTreadError;
                    // ResultState -3 shows the read-error text.
                    EOlgroupList = null;
                    theEOLConfiguration = null;
                    NoDataListBoX();
                    ParameterDataGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Any other negative ResultState, for example -4, is shown as a read error
                    // too.
                    ProgressBox.Text = TXTreadError;
                    EOlgroupList = null;
                    theEOLConfiguration = null;
                    NoDataListBoX();
                    ParameterDataGrid.Visibility = Visibility.Hidden;
                }

                // Runs after every branch above; when theEOLConfiguration was just set to null it
                // prints the version as not available.
                ShowConfigVersion();
            }
            catch (Exception ex)
            {
                // Any exception while handling the result ends here, including a worker exception
                // re-thrown when e.Result is read.
                new Logger().Log(ex);
                //Show message
                ProgressBox.Text = TXTwriteEOLerror;
                // The message box shows the exception message, the control's ToString and the
                // stack trace; the status text is then overwritten with the unknown read error
                // text.
                CallaRel.VDTMessageBox.VDTMessageBox.Show(TXTwriteEOLerror, ex.Message + (this.ToString()) + ex.StackTrace.ToString(), "", CallaRel.VDTMessageBox.VDTMessageBoxButtons.OK, CallaRel.VDTMessageBox.VDTMessageBoxImage.Error);
                ProgressBox.Text = TXTreadUnknownError;
                EOlgroupList = null;
                theEOLConfiguration = null;
                NoDataListBoX();
                ParameterDataGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Trys to initiate communication to read the EOL data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        private void ReadEOlworker_DoWork(object sender, DoWorkEventArgs e)
        {
            //Get Background worker instance
            BackgroundWorker actualWorker = sender as BackgroundWorker;

            //Create Communication instance
            Communication objComm = null;
            // A new Communication object per run; GetEOLdata receives the worker so it can report
            // progress, and its return value becomes e.Result for
            // ReadEOlworker_RunWorkerCompleted.
            objComm = new Communication();
            
            //Start communication (i.e.)
            objComm.StartCommunication();

            //Read EOL data
            e.Result = objComm.GetEOLdata(actualWorker);
        }

        /// <summary>
        /// Noes data list box.
        /// </summary>
        void NoDataListBoX()
        {
            // Every caller has already set EOlgroupList and theEOLConfiguration to null; this
            // replaces the list with a single read-only entry carrying the no-data text.
            EOLGroupSelector.ItemsSource = null;
            EOLGroupSelector.Visibility = Visibility.Visible;
            EOlgroupList = new List<EOLDisplayGroup>();

            EOLDisplayGroup objEOLGroup = new EOLDisplayGroup();
            objEOLGroup.DisplayName = TXTnoEOLavailable;
            // The key "-1" never matches a configuration group; with theEOLConfiguration null, the
            // selection and reset handlers throw on this entry and log the exception.
            objEOLGroup.Key = "-1";
            objEOLGroup.IsReadOnly = true;
            EOlgroupList.Add(objEOLGroup);

            //Build binding for EOL_Group_List
            Binding lbinding = new Binding();
            lbinding.Mode = BindingMode.OneWay;
            lbinding.Source = EOlgroupList;

            //Set EOL_Group_List binding on control
            EOLGroupSelector.SetBinding(ListBox.ItemsSourceProperty, lbinding);
        }

        /// <summary>
        /// Writes the EOL.
        /// </summary>
        void WriteEOL()
        {
            // Set before the worker starts and cleared first thing in
            // WriteEOlworker_RunWorkerCompleted; it is public, so other code can check whether a
            // write is running.
            WritingInProgress = true;           

            ShowProgressBar();
            ProgressBox.Text = TXTwriteEOL;

            ///START - Lock to write access
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
            ///END - Lock to write access

            

            if (WriteEOlworker == null)
            {
                // Created once, like the read worker, so repeated writes reuse it without stacking
                // handlers.
                WriteEOlworker = new BackgroundWorker();
                WriteEOlworker.WorkerReportsProgress = true;
                WriteEOlworker.ProgressChanged += new ProgressChangedEventHandler(WriteEOlworker_ProgressChanged);
                WriteEOlworker.DoWork += new DoWorkEventHandler(WriteEOlworker_DoWork);
                WriteEOlworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WriteEOlworker_RunWorkerCompleted);
            }
            // The writable flags are not cleared here; only the worker lock is taken for the
            // duration of the write.
            WriteEOlworker.RunWorkerAsync();
        }

        /// <summary>
        /// Shows the progress of the EOLWriteciOn to set the EOL data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void WriteEOlworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            //Set new progressbar value
            TheProgressor.Value = e.ProgressPercentage;

            //Cast Userstate data of Communication to ProgressArgs
            ProgressArgs progressArgs = e.UserState as ProgressArgs;

            //Check which step is actual in communication
            if (progressArgs.BlockID == 105)
            {
                //...Prüfe Kommunikation
                ProgressBox.Text = TXTreadEOLCheckCom;
            }

            // This if starts a new chain, so block 105 sets the check text and then falls through
            // without another match. 103 and 104 show the same texts as during a read, 102 shows
            // the write text, and any other ID leaves the previous text.
            if (progressArgs.BlockID == 103)
            {
                //... lese Konfiguration
                ProgressBox.Text = TXTreadEOLReadConfig;
            }
            else if (progressArgs.BlockID == 104)
            {
                //Read group ...
                ProgressBox.Text = "  Read group: " + progressArgs.CurrentStep.ToString() + " of " + progressArgs.NrOfSteps.ToString();
            }
            else if (progressArgs.BlockID == 102)
            {
                //Write EOL
                ProgressBox.Text = TXTwriteEOL;
            }
        }

        /// <summary>
        /// Does after the EOL data has been writen to ECU.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        private void WriteEOlworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before the try, so the flag is reset even when the result handling fails.
            WritingInProgress = false;


            try
            {


                // The sound plays, the lock is released and the bar is hidden before the result is
                // examined, so all three happen for success and failure alike.
                PlaySounds.PlayInform();

                ///START - Unlock to write access
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
                ///END - Unlock to write access

                //Hide progress bar
                HideProgressBar();

                //Get complete communication result
                CommunicationResult cRes = e.Result as CommunicationResult;

                //Check result value
                if (cRes.ResultState >= 0)
                {
                    // ResultState 0 or above counts as a complete successful write.
                    ProgressBox.Text = TXTwriteEOLok;
                }
                else if (cRes.ResultState == -1)
                {
                    //Show message
                    ProgressBox.Text = TXTwriteEOLerror;

                    string[] strArrErrorValues;
                    string strErrorMessages = "";
                    // For ResultState -1, Result holds entries of the form address-code, each
                    // followed by a semicolon; every entry becomes one line of the error box.
                    string strResult = cRes.Result;
                    strArrErrorValues = strResult.Split(';');

                    // The loop stops before the last split element, which is the empty text after
                    // a trailing semicolon: "12-3;40-1;" splits into "12-3", "40-1" and "", and
                    // only the first two are handled.
                    for (int i = 0; i < strArrErrorValues.GetLength(0) - 1; i++)
                    {
                        string[] strArrSubValues = strArrErrorValues[i].Split('-');

                        // An entry without a '-' has no second element, so the next line throws
                        // and the catch below reports the exception instead.
                        string strAdress = strArrSubValues[0];
                        string strCode = strArrSubValues[1];

                        // Codes other than 1 to 5 keep this fallback text; the code is trimmed
                        // before comparing, so " 3" still selects the text for code 3.
                        string strErrorText = "unknown error!";

                        if (strCode.Trim() == "1")
                        {
                            strErrorText = TXTwriteEOLerror_1;
                        }
                        else if (strCode.Trim() == "2")
                        {
                            strErrorText = TXTwriteEOLerror_2;
                        }
                        else if (strCode.Trim() == "3")
                        {
                            strErrorText = TXTwriteEOLerror_3;
                        }
                        else if (strCode.Trim() == "4")
                        {
                            strErrorText = TXTwriteEOLerror_4;
                        }
                        else if (strCode.Trim() == "5")
                        {
                            strErrorText = TXTwriteEOLerror_5;
                        }


                        // The address and the text are joined without a separator; entry "12-3"
                        // gives "EOL Group: 12" followed directly by the code-3 text.
                        strErrorMessages = strErrorMessages + "EOL Group: " + strAdress + strErrorText + Environment.NewLine;
                    }

                    //Show what went wrong
                    CallaRel.VDTMessageBox.VDTMessageBox.Show(TXTwriteEOLerror, TXTwriteEOLerror, strErrorMessages, CallaRel.VDTMessageBox.VDTMessageBoxButtons.OK, CallaRel.VDTMessageBox.VDTMessageBoxImage.Error);
                }
                else
                {
                    // Other negative states only set the status text and show no box.
                    ProgressBox.Text = TXTwriteEOLerror;
                }
                
            }
            catch (Exception ex)
            {
                // Covers a null or failed result as well as a malformed error string; the box
                // shows message, control name and stack trace.
                new Logger().Log(ex);
                //Show message
                ProgressBox.Text = TXTwriteEOLerror;
                CallaRel.VDTMessageBox.VDTMessageBox.Show(TXTwriteEOLerror, ex.Message + (this.ToString()) +  ex.StackTrace.ToString(), "", CallaRel.VDTMessageBox.VDTMessageBoxButtons.OK, CallaRel.VDTMessageBox.VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Trys to initiate communication to send the EOL data to control unit.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        private void WriteEOlworker_DoWork(object sender, DoWorkEventArgs e)
        {


            //Get Background worker instance
            BackgroundWorker actualWorker = sender as BackgroundWorker;

            //Create Communication instance
            Communication objComm = null;
            // A fresh Communication per write; SetEOLdata reads theEOLConfiguration.EOLData from
            // this background thread, so that field has to hold a loaded configuration while the
            // write runs.
            objComm = new Communication();

            //Start communication (i.e.)
            objComm.StartCommunication();

            //Write EOL data
            e.Result = objComm.SetEOLdata(actualWorker, theEOLConfiguration.EOLData, true); 
        }

        /// <summary>
        /// Eolgroup selectors the selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void EOLGroupSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //Get selected index
                int SelActualEOLgroupIndex = EOLGroupSelector.SelectedIndex;
                // The selector is bound to EOlgroupList, so its index addresses the same list.
                // When the selection is cleared the index is -1 and the lookup throws; the catch
                // only logs it and the grid keeps its previous content.
                string strSelectedGroupKey = EOlgroupList[SelActualEOLgroupIndex].Key;

                
                //Get group
                ParameterDataGrid.ItemsSource = theEOLConfiguration.EOLData[strSelectedGroupKey].parameters;
                // A read-only group both locks the grid's editing and disables the grid, so its
                // rows cannot even be selected.
                if (theEOLConfiguration.EOLData[strSelectedGroupKey].IsReadOnly)
                {
                    //Disable editing
                    ParameterDataGrid.IsReadOnly = true;
                    ParameterDataGrid.IsEnabled = false;
                }
                else
                {
                    //Enable editing
                    ParameterDataGrid.IsReadOnly = false;
                    ParameterDataGrid.IsEnabled = true;
                }

                //Set write access of the active group
                BooleanValue objActiveGroupIsWriteable = (BooleanValue)Resources["ActiveGroupIsWriteable"];
                // Mirrors the grid's state into the shared flag: writable exactly when the
                // selected group is not read-only.
                objActiveGroupIsWriteable.Value = !(theEOLConfiguration.EOLData[strSelectedGroupKey].IsReadOnly);
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        /// <summary>
        /// Parameters the data grid selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ParameterDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the selected parameter's description, German text for the German control
            // language and English for all others. When nothing is selected selParam is null, the
            // access throws, and the catch shows the version and rights text instead.
            try
            {
                //Get actual selected parameter
                VDT.DiagnosticLayer.EOL.Observable.EOLParameter selParam = ParameterDataGrid.SelectedItem as VDT.DiagnosticLayer.EOL.Observable.EOLParameter;

                // Cleared first so the description replaces, rather than extends, what was shown
                // before.
                DesciptionFrame.Document.Blocks.Clear();

                if (actualHelpLanguage == LanguageCodesControl.GermanControl)
                {
                    DesciptionFrame.AppendText(selParam.DesciptionDE.Trim());
                }
                else
                {
                    DesciptionFrame.AppendText(selParam.DesciptionEN.Trim());
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                ShowConfigVersion();
            }
        }

        /// <summary>
        /// Hides the progress bar.
        /// </summary>
        void HideProgressBar()
        {
            // Reset to zero on hide so the next ShowProgressBar starts from an empty bar.
            TheProgressor.Value = 0;
            TheProgressor.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Shows the progress bar.
        /// </summary>
        void ShowProgressBar()
        {
            // Used before both reads and writes; the status text is set by the caller.
            TheProgressor.Value = 0;
            TheProgressor.Visibility = System.Windows.Visibility.Visible;
            
        }
    
        /// <summary>
        /// Writes the new configuration to control-unit.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Starts the write of the whole loaded configuration.
            WriteEOL();
        }

        /// <summary>
        /// Reads the control-unit.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Reloads from the unit, rebuilding the list and the grid from scratch.
            LoadEOL();
        }

        #region Context Menu

        /// <summary>
        /// Resets the selected group.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Menu_Reset_Group_Click(object sender, RoutedEventArgs e)
        {
            // Resets only the selected group, and only when it is available and not read-only; the
            // placeholder entry throws on the lookup and the exception is logged.
            try
            {
                //Get selected index
                int SelActualEOLgroupIndex = EOLGroupSelector.SelectedIndex;
                string strSelectedGroupKey = EOlgroupList[SelActualEOLgroupIndex].Key;

                // The same availability and write checks as the reset-all handler, so a read-only
                // group is never reset from either menu item.
                if ((theEOLConfiguration.EOLData[strSelectedGroupKey].IsAvailable) && (!theEOLConfiguration.EOLData[strSelectedGroupKey].IsReadOnly))
                {
                    theEOLConfiguration.EOLData[strSelectedGroupKey].RestGroup();
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        /// <summary>
        /// Resets all groups.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Menu_Reset_All_Click(object sender, RoutedEventArgs e)
        {
            // Iterates every group in the configuration, including unavailable ones left out of
            // the selector, and resets those that pass the same two checks.
            foreach (string strGroupKey in theEOLConfiguration.EOLData.Keys)
            {
                if ((theEOLConfiguration.EOLData[strGroupKey].IsAvailable) && (!theEOLConfiguration.EOLData[strGroupKey].IsReadOnly))
                {
                    theEOLConfiguration.EOLData[strGroupKey].RestGroup();
                }
            }
        }

        /// <summary>
        /// Reads the ECU file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Menu_Read_ECU_File_Click(object sender, RoutedEventArgs e)
        {
            // Opens an ECU file and, after confirmation, merges its parameter values into the
            // loaded configuration.
            ReadDatafromECUFile();
        }

        /// <summary>
        /// Reads the datafrom ecu file.
        /// </summary>
        void ReadDatafromECUFile()
        {
            // Lets the user pick an ECU file and reduces it to one ECU: none valid shows the
            // invalid-file message, one is opened directly, several go through a selector dialog.
            // When the unit's serial number is neither of the two sentinel constants, the first
            // filter entry lists only files whose names contain it, e.g. serial 1234 gives
            // "*1234*.ecu", with all .ecu files as the second entry.
            try
            {
                //Create Open File Dialog
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();

                //Default extension definition
                ofd.DefaultExt = ".ecu";

                //Filter the selection
                if ((theEOLConfiguration.ECUSerialNumber.Trim() != Constants.strNotAvailable) && (theEOLConfiguration.ECUSerialNumber.Trim() != Constants.strError))
                {
                    //Filter serial number and all ecu files
                    ofd.Filter = "ECU Serial Filter|*" + theEOLConfiguration.ECUSerialNumber + "*.ecu|ECU files|*.ecu";
                }
                else
                {
                    //Filter ecu files
                    ofd.Filter = "ECU files|*.ecu";
                }                

                //Loads and shows the file dialog
                if (ofd.ShowDialog()== true)
                {
                    //Set mouse cursor to wait
                    Mouse.OverrideCursor = Cursors.Wait;

                    //Create ECUfile manager and read ECU data
                    VDT.DiagnosticLayer.ECUFile.ECUfileManager objECUfileMan = new VDT.DiagnosticLayer.ECUFile.ECUfileManager(ofd.FileName);
                    // A null or invalid parse result is reported as an invalid file.
                    VDT.DiagnosticLayer.ECUFile.ECUFileData objECUfileData = objECUfileMan.GetECUData();
                    if (objECUfileData != null && objECUfileData.DataIsValid)
                    {
                        //Check version 6.5
                        if (objECUfileData.ECUFileDataUploads != null
                            && objECUfileData.ECUFileDataUploads.Count > 0)
                        {
                            //Get list of all valid ecu
                            List<VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU> allValidECU = new List<VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU>();
                            // Collects valid ECUs only from valid uploads with a non-empty ECU
                            // list; a file whose uploads are all invalid ends with zero and is
                            // reported as invalid.
                            foreach (VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload upload in objECUfileData.ECUFileDataUploads)
                            {
                                if (upload.ECUList != null && upload.ECUList.Count > 0
                                    && upload.DataIsValid)
                                {                                    
                                    foreach (VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU actECU in upload.ECUList)
                                    {
                                        if (actECU.DataIsValid)
                                            allValidECU.Add(actECU);
                                    }
                                }
                            }

                            // Zero valid ECUs is an invalid file, one is opened without asking,
                            // and two or more require the user to choose.
                            if (allValidECU.Count == 0)
                            {
                                //invalid file
                                ECUFileInvalidMessage();
                            }
                            else if (allValidECU.Count == 1)
                            {
                                //Open single element
                                OpenSingleUploadECU(allValidECU[0]);
                            }
                            else
                            {
                                //Let user select the upload and the ecu
                                VDTECUFileUploadSelector objECUselector = new VDTECUFileUploadSelector();
                                // The selector receives only the file name and returns an upload
                                // index and an ECU index.
                                objECUselector.Filename = ofd.FileName;
                                if (objECUselector.ShowDialog() == true)
                                {
                                    //Set mouse cursor to wait
                                    Mouse.OverrideCursor = Cursors.Wait;

                                    // Both indices address the full, unfiltered lists of
                                    // objECUfileData, not allValidECU, so the selector's IDs must
                                    // follow those positions; the cursor is set to wait again for
                                    // the import that follows.
                                    OpenSingleUploadECU(objECUfileData.ECUFileDataUploads[objECUselector.SelectedUploadID].ECUList[objECUselector.SelectedECUID]);
                                }
                            }
                        }
                        else
                        {
                            //invalid file
                            ECUFileInvalidMessage();
                        }
                    }
                    else
                    {
                        //invalid file
                        ECUFileInvalidMessage();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, the selector, the import or the synchronization all
                // land here and are shown as an invalid file.
                new Logger().Log(ex);
                //invalid file
                ECUFileInvalidMessage();
            }
            finally
            {
                //Set mouse cursor to default
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the single upload ECU data.
        /// </summary>
        /// <param name="ecu">The ecu.</param>
        void OpenSingleUploadECU(VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU ecu)
        {
            //Check ECU serial number
            if (ecu.SerialNumber == theEOLConfiguration.ECUSerialNumber)
            {
                // The serial numbers are compared exactly, without trimming; a match imports
                // without asking.
                ImportECUData(ecu);
            }
            else
            {
                //Serial numbers not equal --> Ask
                if (System.Windows.MessageBox.Show(TXTecuSerialNumberText, TXTecuSerialNumberHeader, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    // On a mismatch the import runs only if the user answers OK; Cancel ends the
                    // import silently.
                    ImportECUData(ecu);
                }
            }
                                    
         }

        /// <summary>
        /// Synchronize EOL Data and ECU-file data.
        /// </summary>
        void ImportECUData(VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU ecu)
        {
                       
            //Get EOL configuration from ECU-file
            VDT.DiagnosticLayer.EOL.EOLManager objEOLman = new EOLManager();

        
            //Check diagnostic type
            if (ecu.Typ == typeof(VDT.DiagnosticLayer.ECUFile.UDS_DIWA6_ECUFile))
            {                
                // The ECU entry's Typ selects the file class and the project type passed to
                // GetEOLData; each branch imports only when that file object reports valid data.
                VDT.DiagnosticLayer.ECUFile.UDS_DIWA6_ECUFile ucCanSlave = ecu.Object as VDT.DiagnosticLayer.ECUFile.UDS_DIWA6_ECUFile;
                if (ucCanSlave.DataIsValid)
                {
                    // The UDS file is read with the DIWA6 slave project type.
                    VDT.DiagnosticLayer.EOL.EOLConfiguration objEOLConfigData = objEOLman.GetEOLData(ucCanSlave.SIDData.SIDValues, ProjectTyp.UCCAN_Slave_DIWA6);
                    SynchronizeEOLBlock(objEOLConfigData);
                }
                else
                {
                    ECUFileInvalidMessage();
                }
            }
            else if (ecu.Typ == typeof(VDT.DiagnosticLayer.ECUFile.KWP_DIWA5_ECUFile))
            {
                VDT.DiagnosticLayer.ECUFile.KWP_DIWA5_ECUFile ecuKWP = ecu.Object as VDT.DiagnosticLayer.ECUFile.KWP_DIWA5_ECUFile;
                if (ecuKWP.DataIsValid)
                {
                    // The KWP DIWA5 file uses the KWP_DIWA5 project type.
                    VDT.DiagnosticLayer.EOL.EOLConfiguration objEOLConfigData = objEOLman.GetEOLData(ecuKWP.SIDData.SIDValues, ProjectTyp.KWP_DIWA5);
                    SynchronizeEOLBlock(objEOLConfigData);
                }
                else
                {
                    ECUFileInvalidMessage();
                }
            }
            else if (ecu.Typ == typeof(VDT.DiagnosticLayer.ECUFile.KWP_DIWA5H_ECUFile))
            {
                VDT.DiagnosticLayer.ECUFile.KWP_DIWA5H_ECUFile ecuKWP = ecu.Object as VDT.DiagnosticLayer.ECUFile.KWP_DIWA5H_ECUFile;
                if (ecuKWP.DataIsValid)
                {
                    // The DIWA5H variant is read with the same KWP_DIWA5 project type as the plain
                    // DIWA5 file.
                    VDT.DiagnosticLayer.EOL.EOLConfiguration objEOLConfigData = objEOLman.GetEOLData(ecuKWP.SIDData.SIDValues, ProjectTyp.KWP_DIWA5);
                    SynchronizeEOLBlock(objEOLConfigData);
                }
                else
                {
                    ECUFileInvalidMessage();
                }
            }
            else if (ecu.Typ == typeof(VDT.DiagnosticLayer.ECUFile.KWP_DIWA3_E310_ECUFile))
            {
                VDT.DiagnosticLayer.ECUFile.KWP_DIWA3_E310_ECUFile ucCanSlave = ecu.Object as VDT.DiagnosticLayer.ECUFile.KWP_DIWA3_E310_ECUFile;
                if (ucCanSlave.DataIsValid)
                {
                    // The E310 file is read with the DIWA5 slave project type.
                    VDT.DiagnosticLayer.EOL.EOLConfiguration objEOLConfigData = objEOLman.GetEOLData(ucCanSlave.SIDData.SIDValues, ProjectTyp.UCCAN_Slave_DIWA5);
                    SynchronizeEOLBlock(objEOLConfigData);
                }
                else
                {
                    ECUFileInvalidMessage();
                }
            }
            else
            {
                // Any other file type is reported as an invalid file.
                ECUFileInvalidMessage();
            }
        }

        /// <summary>
        /// Synchronizes the EOL block.
        /// </summary>
        /// <param name="eolDataECUfile">The EOL data ECUfile.</param>
        void SynchronizeEOLBlock(VDT.DiagnosticLayer.EOL.EOLConfiguration eolDataECUfile)
        {
            //List for changed data
            List<EOLparamterImportClass> changedParameters = new List<EOLparamterImportClass>();
            // Compares the loaded configuration with the file's configuration in two passes. The
            // first walks the unit's groups and parameters, collecting importable value changes
            // and warnings; the second walks the file's groups and parameters and warns about
            // those the unit lacks. Parameters are matched by Name, and with duplicate names the
            // first match is used. Nothing is changed until the user confirms in the synchronizing
            // dialog.
            List<string> warnings = new List<string>();

            //Go threw all groups and parameters to compare the values
            foreach (string groupKey in theEOLConfiguration.EOLData.Keys)
            {
                //Check if correct group is available
                if (eolDataECUfile.EOLData.ContainsKey(groupKey))
                {
                    foreach (VDT.DiagnosticLayer.EOL.Observable.EOLParameter parameter in theEOLConfiguration.EOLData[groupKey].EOLParameters)
                    {
                        // A parameter the file's group does not contain gets a not-existing
                        // warning.
                        if (eolDataECUfile.EOLData[groupKey].EOLParameters.Any(x => x.Name == parameter.Name))
                        {
                            //EOL-File parameter
                            VDT.DiagnosticLayer.EOL.EOLParameter actParamECUfile = eolDataECUfile.EOLData[groupKey].EOLParameters.First(x => x.Name == parameter.Name);
                            // Equal values produce neither a change nor a warning. A difference is
                            // importable only when the file value lies within the unit's Min and
                            // Max: with Min 0, Max 10 and a current value of 5, a file value of 8
                            // becomes a change from 5 to 8, while 12 gives an out-of-range
                            // warning.
                            if (parameter.Value != actParamECUfile.Value)
                            {
                                //Check import range
                                if (actParamECUfile.Value >= parameter.Min && actParamECUfile.Value <= parameter.Max)
                                {
                                    //Check if parameters are valid and is not a secure function parameter
                                    if (actParamECUfile.ValueState == EOLparameterState.OK && parameter.ValueState == EOLparameterState.OK
                                        && parameter.ParameterIsSecureFunction == false && actParamECUfile.ParameterIsSecureFunction == false)
                                    {
                                        //Check group write access
                                        if (!theEOLConfiguration.EOLData[groupKey].IsReadOnly)
                                        {
                                            //Create import class
                                            EOLparamterImportClass objChanges = new EOLparamterImportClass();
                                            // The group is labelled with its German name for the
                                            // German control language and its English name for
                                            // every other language.
                                            if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == LanguageCodesControl.GermanControl)
                                                objChanges.Group = theEOLConfiguration.EOLData[groupKey].Name;
                                            else
                                                objChanges.Group = theEOLConfiguration.EOLData[groupKey].NameEN;
                                            // GroupKey and Parameter are stored so the confirmed
                                            // import can find the same parameter again by key and
                                            // name.
                                            objChanges.Parameter = parameter.Name;
                                            objChanges.OldValue = parameter.Value;
                                            objChanges.NewValue = actParamECUfile.Value;
                                            objChanges.GroupKey = groupKey;

                                            //Add to list
                                            changedParameters.Add(objChanges);
                                        }
                                        else
                                        {
                                            //Group/parameter is read-only
                                            string groupName = "";
                                            if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == LanguageCodesControl.GermanControl)
                                                groupName = theEOLConfiguration.EOLData[groupKey].Name;
                                            else
                                                groupName = theEOLConfiguration.EOLData[groupKey].NameEN;

                                            // Added once per differing parameter, so a read-only
                                            // group with several differing values appears several
                                            // times in the warnings.
                                            string strTMP = TXTGroup +" [ "+groupName+" ] "+ TXTNotWriteable;

                                            warnings.Add(strTMP);
                                        }
                                    }
                                    else
                                    {
                                        //Parameter not available
                                        string paramName = actParamECUfile.Name;
                                        // Raised when either parameter's state is not OK or either
                                        // one is a secure-function parameter; both cases use the
                                        // not-available text.
                                        string strTMP = TXTParameter + " [ " + paramName+" ] "+ TXTNotAvailable;
                                        warnings.Add(strTMP);
                                    }                                                                
                                }
                                else
                                {
                                    //Parameter out of range
                                    string paramName = actParamECUfile.Name;
                                    // The range check uses the unit's limits, not the file's.
                                    string strTMP = TXTParameter + " [ " + paramName + " ] " + TXTInvalidArea;
                                    warnings.Add(strTMP);
                                }
                            }
                        }
                        else
                        {
                            //add warning to current list
                            string paramName = parameter.Name;
                            // Found on the unit but missing from the file's group.
                            string strTMP = TXTParameter + " [ " + paramName + " ] " + TXTNotExisting;
                            warnings.Add(strTMP);
                        }
                    }
                }
                else
                {
                    //add warning to current list
                    string groupName = "";
                    if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == LanguageCodesControl.GermanControl)
                        groupName = theEOLConfiguration.EOLData[groupKey].Name;
                    else
                        groupName = theEOLConfiguration.EOLData[groupKey].NameEN;

                    // The whole group is missing from the file, so none of its parameters is
                    // checked.
                    string strTMP = TXTGroup + " [ " + groupName + " ] " + TXTNotExisting;
                    warnings.Add(strTMP);
                }
            }

            //Go threw the ECU-EOL data to check if anything is out of sync with control unit
            foreach (string groupKey in eolDataECUfile.EOLData.Keys)
            {
                //Check if correct group is available
                if (theEOLConfiguration.EOLData.ContainsKey(groupKey))
                {
                    // The second pass only looks for names the unit lacks; values were already
                    // compared in the first pass.
                    foreach (VDT.DiagnosticLayer.EOL.EOLParameter parameter in eolDataECUfile.EOLData[groupKey].EOLParameters)
                    {
                        // A parameter only the file has gets the same not-existing text as the
                        // reverse case.
                        if (!theEOLConfiguration.EOLData[groupKey].EOLParameters.Any(x => x.Name == parameter.Name))
                        {
                            //add warning to current list
                            string paramName = parameter.Name;
                            string strTMP = TXTParameter + " [ " + paramName + " ] " + TXTNotExisting;
                            warnings.Add(strTMP);
                        }
                    }
                }
                else
                {
                    //add warning to current list
                    //Get actual language name/postfix
                    string groupName = "";
                    if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.ApplicationSets.ActualControlLanguage == LanguageCodesControl.GermanControl)
                        groupName = eolDataECUfile.EOLData[groupKey].Name;
                    else
                        groupName = eolDataECUfile.EOLData[groupKey].NameEN;

                    // A group only the file has is named from the file's own configuration, since
                    // the unit has no entry for it.
                    string strTMP = TXTGroup + " [ " + groupName + " ] " + TXTNotExisting;
                    warnings.Add(strTMP);
                }
            }
            //Check changes --> List count
            if (changedParameters.Count > 0)
            {
                //Write changed parameters in list box and ask for parameter import
                VDTEOLImportSynchronizingBox objSyncBox = new VDTEOLImportSynchronizingBox();
                // The dialog shows both the changes and the warnings; only the changes are applied
                // after OK.
                objSyncBox.SetChanges(changedParameters);
                objSyncBox.SetWarnings(warnings);
                //Wait for user action
                if (objSyncBox.ShowDialog() == true)
                {
                    // One failed change clears success, but changes already applied stay applied
                    // and the remaining ones are still tried.
                    bool success = true;
                    //Synchronize EOL-Data on User DiaLog OK (Bedienereingabe OK)
                    foreach (EOLparamterImportClass changeParam in changedParameters)
                    {
                        //Import parameters
                        try
                        {
                            // The parameter is found again by group key and name; a missing one
                            // throws and only that change fails.
                            theEOLConfiguration.EOLData[changeParam.GroupKey].EOLParameters
                        .First(x => x.Name == changeParam.Parameter).Value = changeParam.NewValue;
                            // The group's configured state is rechecked after each applied change.
                            theEOLConfiguration.EOLData[changeParam.GroupKey].CheckConfigurated();
                        }
                        catch (Exception ex)
                        {
                            new Logger().Log(ex);
                            success = false;
                        }
                    }

                    // The result box appears only after OK in the dialog; Cancel ends the import
                    // without a message.
                    if (success)
                        System.Windows.MessageBox.Show(TXTImportReadyText, TXTImportReadyHeader, MessageBoxButton.OK, MessageBoxImage.Information);
                    else
                        System.Windows.MessageBox.Show(TXTImportErrorText, TXTImportErrorHeader, MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
            else if (warnings != null && warnings.Count > 0)
            {
                // Warnings without any importable change show the import-not-possible box and
                // apply nothing.
                System.Windows.MessageBox.Show(TXTImportOnlyWarningsText, TXTImportOnlyWarningsHeader, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // Neither changes nor warnings: the file's values already match the unit.
                System.Windows.MessageBox.Show(TXTImportNoChangeText, TXTImportNoChangeHeader, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        

        /// <summary>
        /// ECU file invalid message.
        /// </summary>
        void ECUFileInvalidMessage()
        {
                // Shared by every invalid-file path: bad parse, no valid ECU, invalid or unknown
                // file type, and any exception during the import.
                System.Windows.MessageBox.Show(TXTImportInvalidFileText, TXTImportInvalidFileHeader, MessageBoxButton.OK, MessageBoxImage.Stop);
        }

        #endregion Context Menu

        #region Texttemplates

        /// <summary>
        /// Shows the config version.
        /// </summary>
        void ShowConfigVersion()
        {
            // Replaces the description area with two lines, the configuration version and the
            // user's rights; any failure is only logged.
            try
            {


                DesciptionFrame.Document.Blocks.Clear();
                // An empty range at the end of the freshly cleared document; setting its Text
                // below inserts the text there.
                TextRange txtR = new TextRange(DesciptionFrame.Document.ContentEnd, DesciptionFrame.Document.ContentEnd);

                // With no configuration loaded, or no config file available, the version line
                // reads "not available".
                string version = "";
                if (theEOLConfiguration != null && theEOLConfiguration.ConfigFileIsAvailable)
                {
                    version = "EOL Configuration version: " + theEOLConfiguration.ConfigVersion + Environment.NewLine;
                }
                else
                {
                    version = "EOL Configuration version: not available" + Environment.NewLine;
                }

                string eolRight = "";
                // Asks the security manager again, so the rights shown follow its current answer
                // rather than the flag set at load.
                if (objSecurity.AccessEOLService())
                {
                    eolRight = TXTrights + " " + TXTrightReadWrite + Environment.NewLine;
                }
                else
                {
                    eolRight = TXTrights + " " + TXTrightRead + Environment.NewLine;
                }


                //Set description
                txtR.Text = version + eolRight;
                // The colour is applied only to the inserted range, so it covers exactly these two
                // lines.
                txtR.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Color.FromArgb(255, 45, 66, 117)));
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

   #endregion Texttemplates

        /// <summary>
        /// Navigates back Home.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Uses the static link created in LoadEOL.
            objGlobalDPLink.NavigateHome();
        }


        #endregion Methods             
    }
}
