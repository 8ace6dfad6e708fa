/*
 * Drives a page that scans a chosen folder for .ecu files and hands their paths to
 * ExcelExportManager for either a fleet export or a delta export, written as CSV or through the
 * non-CSV methods. User choices live in dependency properties, text boxes and checkboxes.
 * StartExportWorker copies them into plain fields on the UI thread, takes the shared
 * BackgroundWorkerLock resource and starts ExportWorker. On the background thread DoWork collects
 * paths through the recursive GetEcuFiles, calls one of four export methods, and returns the
 * produced file path, which RunWorkerCompleted opens if the file exists before freeing the lock.
 * Leaving the page or pressing abort only requests cancellation, and ProgressChanged turns numeric
 * progress codes into status text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Diagnostics;
using VDT.ApplicationFramework;
using VDT.Service;
using VDT.DiagnosticLayer.RuntimeData;
using VDT.DiagnosticLayer.ECUFile.SubClasses;

namespace CallaRel.Pages
{
    public partial class VDTEcuFileDataExport : VDTPage
    {
        /// <summary>
        /// Copied from CBIncludeSubfolders at each start. When true, GetEcuFiles descends into
        /// every subfolder; when false, only the start folder's own files are taken.
        /// </summary>
        bool IncludeSubfolders = false; //option
        /// <summary>
        /// Snapshot of ExportAsCSV. DoWork uses it to pick the two CSV export methods instead of
        /// ExportFleetData and ExportFleetDeltaData.
        /// </summary>
        bool exportToCSV = false;

        /// <summary>
        /// String properties registered with empty change callbacks and no default value, so each
        /// reads null until set. The export only sees them through the copies made in
        /// StartExportWorker.
        /// </summary>
        public static readonly DependencyProperty FleetOperatorProperty =
            DependencyProperty.Register("FleetOperator",
            typeof(string),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnFleetOperatorPropertyChanged)));

        public static readonly DependencyProperty FleetDescriptionProperty =
            DependencyProperty.Register("FleetDescription",
            typeof(string),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnFleetDescriptionPropertyChanged)));

        public static readonly DependencyProperty AuthorProperty =
            DependencyProperty.Register("Author",
            typeof(string),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnAuthorPropertyChanged)));

        /// <summary>
        /// Boolean export switches that share the empty OnPropertyChanged callback. The metadata
        /// gives no default, so each reads false until set, whatever the matching backing field
        /// below starts with.
        /// </summary>
        public static readonly DependencyProperty ExportEventMemProperty =
            DependencyProperty.Register("ExportEventMem",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportServiceDataProperty =
            DependencyProperty.Register("ExportServiceData",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportSPconfigurationProperty =
            DependencyProperty.Register("ExportSPconfiguration",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportSpecificParametersProperty =
            DependencyProperty.Register("ExportSpecificParameters",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportRuntimeDataProperty =
            DependencyProperty.Register("ExportRuntimeData",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportKeyDataProperty =
            DependencyProperty.Register("ExportKeyData",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportRuntimeDataE200Property =
            DependencyProperty.Register("ExportRuntimeDataE200",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportKeyDataE200Property =
            DependencyProperty.Register("ExportKeyDataE200",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportAdaptionProperty =
            DependencyProperty.Register("ExportAdaption",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportAdaptionhybridProperty =
            DependencyProperty.Register("ExportAdaptionhybrid",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportEOLProperty =
           DependencyProperty.Register("ExportEOL",
           typeof(bool),
           typeof(VDTEcuFileDataExport),
           new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportDataSetProperty =
            DependencyProperty.Register("ExportDataSet",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportFilterNewestECUProperty =
            DependencyProperty.Register("ExportFilterNewestECU",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportFilterMileageZeroProperty =
            DependencyProperty.Register("ExportFilterMileageZero",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ExportAsCSVProperty =
            DependencyProperty.Register("ExportAsCSV",
            typeof(bool),
            typeof(VDTEcuFileDataExport),
            new PropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));

        /// <summary>
        /// CLR wrappers over the dependency properties. GetValue and SetValue check thread access,
        /// so these work only on the UI thread. That is why StartExportWorker copies them into
        /// fields before the worker runs.
        /// </summary>
        public bool ExportFilterMileageZero
        {
            get { return (bool)GetValue(ExportFilterMileageZeroProperty); }
            set { SetValue(ExportFilterMileageZeroProperty, value); }
        }

        public bool ExportFilterNewestECU
        {
            get { return (bool)GetValue(ExportFilterNewestECUProperty); }
            set { SetValue(ExportFilterNewestECUProperty, value); }
        }

        public string FleetOperator
        {
            get { return (string)GetValue(FleetOperatorProperty); }
            set { SetValue(FleetOperatorProperty, value); }
        }

        public string FleetDescription
        {
            get { return (string)GetValue(FleetDescriptionProperty); }
            set { SetValue(FleetDescriptionProperty, value); }
        }

        public string Author
        {
            get { return (string)GetValue(AuthorProperty); }
            set { SetValue(AuthorProperty, value); }
        }

        public bool ExportEventMem
        {
            get { return (bool)GetValue(ExportEventMemProperty); }
            set { SetValue(ExportEventMemProperty, value); }
        }

        public bool ExportServiceData
        {
            get { return (bool)GetValue(ExportServiceDataProperty); }
            set { SetValue(ExportServiceDataProperty, value); }
        }

        public bool ExportSPconfiguration
        {
            get { return (bool)GetValue(ExportSPconfigurationProperty); }
            set { SetValue(ExportSPconfigurationProperty, value); }
        }

        public bool ExportSpecificParameters
        {
            get { return (bool)GetValue(ExportSpecificParametersProperty); }
            set { SetValue(ExportSpecificParametersProperty, value); }
        }

        public bool ExportRuntimeData
        {
            get { return (bool)GetValue(ExportRuntimeDataProperty); }
            set { SetValue(ExportRuntimeDataProperty, value); }
        }

        public bool ExportKeyData
        {
            get { return (bool)GetValue(ExportKeyDataProperty); }
            set { SetValue(ExportKeyDataProperty, value); }
        }

        public bool ExportRuntimeDataE200
        {
            get { return (bool)GetValue(ExportRuntimeDataE200Property); }
            set { SetValue(ExportRuntimeDataE200Property, value); }
        }

        public bool ExportKeyDataE200
        {
            get { return (bool)GetValue(ExportKeyDataE200Property); }
            set { SetValue(ExportKeyDataE200Property, value); }
        }

        public bool ExportAdaption
        {
            get { return (bool)GetValue(ExportAdaptionProperty); }
            set { SetValue(ExportAdaptionProperty, value); }
        }

        public bool ExportAdaptionhybrid
        {
            get { return (bool)GetValue(ExportAdaptionhybridProperty); }
            set { SetValue(ExportAdaptionhybridProperty, value); }
        }

        public bool ExportEOL
        {
            get { return (bool)GetValue(ExportEOLProperty); }
            set { SetValue(ExportEOLProperty, value); }
        }

        public bool ExportDataSet
        {
            get { return (bool)GetValue(ExportDataSetProperty); }
            set { SetValue(ExportDataSetProperty, value); }
        }

        public bool ExportAsCSV
        {
            get { return (bool)GetValue(ExportAsCSVProperty); }
            set { SetValue(ExportAsCSVProperty, value); }
        }

        /// <summary>
        /// Empty. Changing any of these properties has no immediate effect; their values are read
        /// only when an export starts.
        /// </summary>
        public static void OnAuthorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static void OnFleetOperatorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static void OnFleetDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Start folder for the scan. It is set by the folder dialog, or from TXTStartFolder when
        /// the text names an existing folder. It stays "" until then, and an empty path makes the
        /// scan find nothing.
        /// </summary>
        string ExportStartPath = "";
        /// <summary>
        /// Worker-side copies of the page settings, filled by StartExportWorker on the UI thread
        /// and read by DoWork on the background thread. The initial values here are overwritten on
        /// every start.
        /// </summary>
        string strFleetDescription = "";
        string strFleetOperator = "";
        string strFleetAuthor = "";
        bool exportEventMem = true;
        bool exportServiceData = true;
        bool exportSPconfiguration = true;
        bool exportSpecificParameters = true;
        bool exportKeyData = true;
        bool exportRuntimeData = true;
        bool exportKeyDataE200 = true;
        bool exportRuntimeDataE200 = true;
        bool exportAdaptionData = true;
        bool exportAdaptionDataHybrid = false;
        bool exportEOL = false;
        bool exportDataSet = false;
        /// <summary>
        /// Null when runtime data export is off. Otherwise it holds the decimal IDs of the checked
        /// runtime boxes, and is empty when none is checked.
        /// </summary>
        List<int> exportRuntimeIDs; //specify runtime data id's

        /// <summary>
        /// Filter snapshots taken from ExportFilterNewestECU and ExportFilterMileageZero, passed
        /// unchanged to every export method.
        /// </summary>
        bool exportOnlyNewestECUSerial = false;
        bool exportOnlyMileageNotZero = false;

        //Delta export settings
        bool IsDeltaExport = false;
        /// <summary>
        /// Delta settings are read from the page only when delta mode is selected. In fleet mode
        /// they keep their last values, but DoWork then takes the fleet branch and never passes
        /// them.
        /// </summary>
        bool exportDeltaAllFiles = false;
        int exportDeltaNrOfDeltas = 1; //option
        bool exportDeltaMinMileage = false; //option
        int exportDeltaMinMileageValue = 100; //option
        bool exportDeltaMinHours = false; //option
        int exportDeltaMinHoursValue = 100; //option
        bool exportDeltaIncludeNewestECUFile = false;
        /// <summary>
        /// Trimmed text of TXTdeltaFolder, passed as the last argument of both delta export
        /// methods. The page load seeds the box with the configured temp path.
        /// </summary>
        string exportDeltaTempDeltaPath = "";

        /// <summary>
        /// Created on the first export and reused afterwards, so its handlers are attached only
        /// once. It is null before the first export, which both cancel paths check.
        /// </summary>
        private BackgroundWorker ExportWorker;

        /// <summary>
        /// Codes passed as ProgressPercentage to ReportProgress; they pick a status message rather
        /// than a percentage. Code 0 carries a FolderProgress, and 5 to 7 carry a string.
        /// </summary>
        int progressId_Analyse = 0;
        int progressId_AnalyseECUFiles = 5;
        int progressId_SortDeltas = 6;
        int progressId_CreateDeltas = 7;

        /// <summary>
        /// Every runtime field definition from RuntimeDataManager, loaded once in the constructor
        /// and used to build the checkbox list.
        /// </summary>
        List<RuntimeDataField> ALLDefiniedRuntimeFields;
        /// <summary>
        /// One checkbox per runtime field, in definition order. StartExportWorker reads the checked
        /// IDs from these. The Select All box is not in this list; it lives only among the
        /// BDComboBox items.
        /// </summary>
        List<CheckBox> TheRuntimeBoxes;
        /// <summary>
        /// Select All entry at the top of the runtime drop-down. Its Checked and Unchecked events
        /// set or clear every box in TheRuntimeBoxes.
        /// </summary>
        CheckBox OnOffBox;

        /// <summary>
        /// Builds the runtime field picker inside BDComboBox and decides whether the CSV option is
        /// visible for the logged-in user.
        /// </summary>
        public VDTEcuFileDataExport()
        {
            // Must run first, because BDComboBox and CSVExport are created by the XAML load and
            // are null before it.
            InitializeComponent();

            RuntimeDataManager tempRDM = new RuntimeDataManager();
            ALLDefiniedRuntimeFields = tempRDM.GetAllRuntimeFieldDefinitions();
            TheRuntimeBoxes = new List<CheckBox>();

            OnOffBox = new CheckBox();
            OnOffBox.Name = "OnOffBox";
            OnOffBox.Content = "Select All";
            OnOffBox.Checked += new RoutedEventHandler(OnOffBox_Checked);
            OnOffBox.Unchecked += new RoutedEventHandler(OnOffBox_Unchecked);
            // Added before the field boxes, so the select-all entry sits at the top of the
            // drop-down.
            BDComboBox.Items.Add(OnOffBox);

            foreach (RuntimeDataField rdfi in ALLDefiniedRuntimeFields)
            {
                CheckBox newCheckBox = new CheckBox();
                // The name carries the ID in decimal after the three-character prefix, which
                // StartExportWorker strips with Substring(3). For example, ID 26 gives "Id_26".
                newCheckBox.Name = "Id_" + rdfi.ID.ToString();
                newCheckBox.Height = 20;
                // The label shows the ID as four hex digits: ID 26 shows "Id 001Ah  " followed by
                // the field name.
                newCheckBox.Content = "Id " + rdfi.ID.ToString("X4") + "h  " + rdfi.FieldName;
                BDComboBox.Items.Add(newCheckBox);
                this.TheRuntimeBoxes.Add(newCheckBox);
            }

            // Compares the lowercased mail address of the current user with two fixed addresses,
            // and only those users see the CSV checkbox. The box is unchecked in both branches, so
            // it starts off for everyone.
            if ((objSecurityManager.UserMailAdr.ToLower() == "first.user@company.example") || (objSecurityManager.UserMailAdr.ToLower() == "second.user@company.example"))
            {
                CSVExport.Visibility = System.Windows.Visibility.Visible;
                CSVExport.IsChecked = false;
            }
            else
            {
                CSVExport.Visibility = System.Windows.Visibility.Collapsed;
                CSVExport.IsChecked = false;
            }
        }

        /// <summary>
        /// Clears every runtime field box when Select All is unticked. The name test leaves any box
        /// called OnOffBox untouched.
        /// </summary>
        void OnOffBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (CheckBox cb in TheRuntimeBoxes)
            {
                if (cb.Name != "OnOffBox")
                {
                    cb.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Ticks every runtime field box when Select All is ticked, the mirror of the handler
        /// above.
        /// </summary>
        void OnOffBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (CheckBox cb in TheRuntimeBoxes)
            {
                if (cb.Name != "OnOffBox")
                {
                    cb.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Runs on each Loaded event. It hooks navigation so that leaving the page cancels a
        /// running export, sets the help page on the page and on the global link, fills the delta
        /// folder box and sets the window title.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Removed again by the handler itself on the first Navigating event, so each load
            // leaves at most one live subscription.
            NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
            HelpPage = "WindowServiceECUFileExport.html";
            VDTPage.objGlobalDPLink.HelpPage = "WindowServiceECUFileExport.html";
            // Overwrites whatever the delta folder box held with the configured temp path each
            // time the page loads.
            TXTdeltaFolder.Text = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathTemp;
            VDTPage.objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
        }

        /// <summary>
        /// Unsubscribes itself first. Removal works with a new delegate because delegates compare
        /// equal by target and method.
        /// </summary>
        private void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
            // CancelAsync only sets CancellationPending, so the worker stops only where code
            // checks that flag, such as each folder entered by GetEcuFiles.
            if (ExportWorker != null)
            {
                ExportWorker.CancelAsync();
            }
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            VDTPage.objGlobalDPLink.NavigateHome();
        }

        /// <summary>
        /// Opens a WinForms folder picker. On OK, both ExportStartPath and the text box take the
        /// chosen path, and setting the text also runs TXTStartFolder_TextChanged, which stores the
        /// same path again.
        /// </summary>
        private void ButtonFolderSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog browse = new System.Windows.Forms.FolderBrowserDialog();
                // The picker starts at ExportStartPath only when the typed text names an existing
                // folder.
                if (Directory.Exists(this.TXTStartFolder.Text.Trim()))
                {
                    browse.SelectedPath = ExportStartPath;
                }
                if (browse.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.ExportStartPath = browse.SelectedPath;
                    this.TXTStartFolder.Text = this.ExportStartPath;
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        /// <summary>
        /// Updates ExportStartPath only when the trimmed text names an existing folder. While the
        /// user types a partial path, the last valid folder stays in effect. The stored value is
        /// the untrimmed text.
        /// </summary>
        private void TXTStartFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (Directory.Exists(this.TXTStartFolder.Text.Trim()))
                {
                    this.ExportStartPath = this.TXTStartFolder.Text;
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
                // After an error the start path is cleared, so the next scan finds no files.
                this.ExportStartPath = "";
            }
        }

        /// <summary>
        /// On Return, pushes the Text binding to its source at once instead of waiting for the
        /// default LostFocus update. Any error, such as the box having no Text binding, is only
        /// logged.
        /// </summary>
        private void TXTStartFolder_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Control thisControl = sender as Control;
                if (e.Key == Key.Return)
                {
                    thisControl.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            StartExportWorker();
        }

        /// <summary>
        /// Swallows every key except main-row and keypad digits, Backspace, Delete, NumLock and the
        /// left and right arrows, so typing puts only digits into the numeric boxes. An empty box
        /// still gets through, and StartExportWorker then reports the conversion error.
        /// </summary>
        private void Numeric_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((!(e.Key >= Key.D0 && e.Key <= Key.D9))
                && (!(e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                && e.Key != Key.Back
                && e.Key != Key.Delete
                && e.Key != Key.NumLock
                && e.Key != Key.Left
                && e.Key != Key.Right)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Index 0 shows the fleet panel and any other index shows the delta panel.
        /// StartExportWorker treats only index 1 as delta mode.
        /// </summary>
        private void FleetOrDeltaSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FleetOrDeltaSelection.SelectedIndex == 0)
            {
                ShowFleetMode();
            }
            else
            {
                ShowDeltaMode();
            }
        }

        /// <summary>
        /// Shows the fleet panel, hides the delta panel and sets the flexible row to 100.
        /// ShowDeltaMode does the reverse and uses 230.
        /// </summary>
        private void ShowFleetMode()
        {
            try
            {
                // Skips the switch while either panel is still null, as can happen if the
                // selection changes while the XAML is still being built.
                if ((FleetExportCharacteristica != null)
                    && (DeltaExportCharacteristica != null))
                {
                    FleetExportCharacteristica.Visibility = System.Windows.Visibility.Visible;
                    DeltaExportCharacteristica.Visibility = System.Windows.Visibility.Collapsed;
                    FlexRow.Height = new GridLength(100);
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        private void ShowDeltaMode()
        {
            try
            {
                if ((FleetExportCharacteristica != null)
                    && (DeltaExportCharacteristica != null))
                {
                    FleetExportCharacteristica.Visibility = System.Windows.Visibility.Collapsed;
                    DeltaExportCharacteristica.Visibility = System.Windows.Visibility.Visible;
                    FlexRow.Height = new GridLength(230);
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        /// <summary>
        /// Empty. The delta folder text is read only when an export starts.
        /// </summary>
        private void TXTdeltaFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same Return handling as TXTStartFolder_KeyDown: pushes the Text binding to its source
        /// and only logs failures.
        /// </summary>
        private void TXTdeltaFolder_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Control thisControl = sender as Control;
                if (e.Key == Key.Return)
                {
                    thisControl.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        /// <summary>
        /// Starts the picker at the typed delta folder if it exists. On OK, the choice is written
        /// back into TXTdeltaFolder, which StartExportWorker reads.
        /// </summary>
        private void ButtonDeltaFolderSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog browse = new System.Windows.Forms.FolderBrowserDialog();
                if (Directory.Exists(this.TXTdeltaFolder.Text.Trim()))
                {
                    browse.SelectedPath = this.TXTdeltaFolder.Text;
                }
                if (browse.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.TXTdeltaFolder.Text = browse.SelectedPath;
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        /// <summary>
        /// Progress payload for the folder scan: the running count of files found so far and the
        /// folder just scanned. ExportWorker_ProgressChanged shows it under code 0.
        /// </summary>
        internal class FolderProgress
        {
            private long iNrOFFiles = 0;
            private string strCurrentFolder = "";

            public long NrOfFiles
            {
                get { return iNrOFFiles; }
                set { iNrOFFiles = value; }
            }

            public string CurrentFolder
            {
                get { return strCurrentFolder; }
                set { strCurrentFolder = value; }
            }
        }

        /// <summary>
        /// Runs on the UI thread. If BackgroundWorkerLock is taken, the call does nothing.
        /// Otherwise it snapshots every setting into fields, marks the lock busy, shows the abort
        /// button and starts the worker. Only ExportWorker_RunWorkerCompleted frees the lock again.
        /// </summary>
        private void StartExportWorker()
        {
            if (((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree)
            {
                this.IncludeSubfolders = this.CBIncludeSubfolders.IsChecked.Value;

                strFleetDescription = FleetDescription;
                strFleetOperator = FleetOperator;
                strFleetAuthor = Author;
                exportEventMem = ExportEventMem;
                exportServiceData = ExportServiceData;
                exportSPconfiguration = ExportSPconfiguration;
                exportSpecificParameters = ExportSpecificParameters;
                exportKeyData = ExportKeyData;
                exportRuntimeData = ExportRuntimeData;
                exportKeyDataE200 = ExportKeyDataE200;
                exportRuntimeDataE200 = ExportRuntimeDataE200;
                exportAdaptionData = ExportAdaption;
                exportAdaptionDataHybrid = ExportAdaptionhybrid;
                exportEOL = ExportEOL;
                exportDataSet = ExportDataSet;
                exportOnlyNewestECUSerial = ExportFilterNewestECU;
                exportOnlyMileageNotZero = ExportFilterMileageZero;
                // Fleet mode unless the selection index is 1 below.
                IsDeltaExport = false;
                exportToCSV = ExportAsCSV;

                try
                {
                    if (FleetOrDeltaSelection.SelectedIndex == 1)
                    {
                        IsDeltaExport = true;
                        exportDeltaAllFiles = AllPossibleDeltaFiles.IsChecked.Value;
                        // Convert.ToInt32 throws FormatException on empty or non-numeric text and
                        // OverflowException beyond int range, for example "" or "99999999999".
                        // Either error lands in the catch below.
                        exportDeltaNrOfDeltas = System.Convert.ToInt32(NrOfDeltaFiles.Text);
                        exportDeltaMinMileage = DeltaFileMinMileage.IsChecked.Value;
                        exportDeltaMinMileageValue = System.Convert.ToInt32(DeltaFileMinMileageValue.Text);
                        exportDeltaMinHours = DeltaFileMinHours.IsChecked.Value;
                        exportDeltaMinHoursValue = System.Convert.ToInt32(DeltaFileMinHoursValue.Text);
                        exportDeltaIncludeNewestECUFile = Includenewestfile.IsChecked.Value;
                        exportDeltaTempDeltaPath = TXTdeltaFolder.Text.Trim();
                    }
                }
                catch (Exception Ex)
                {
                    // Returns before the lock is taken or the worker started, so a bad delta value
                    // leaves the page ready for another try.
                    objLogger.Log(Ex);
                    MessageBox.Show(Ex.Message.ToString(), "Delta Export error!", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (exportRuntimeData == true)
                {
                    // Rebuilt on each start, so boxes unticked since the last export are dropped.
                    exportRuntimeIDs = new List<int>();

                    foreach (CheckBox cb in TheRuntimeBoxes)
                    {
                        if ((cb.IsChecked == true) && (cb.Name != "OnOffBox"))
                        {
                            // Parses the decimal ID back from the name: "Id_26".Substring(3) is
                            // "26", giving 26.
                            int tempID = System.Convert.ToInt32(cb.Name.Substring(3));
                            exportRuntimeIDs.Add(tempID);
                        }
                    }
                }
                else
                {
                    exportRuntimeIDs = null;
                }
                
                // The worker and its handlers are made once and reused. A second RunWorkerAsync on
                // a busy worker would throw, and the lock check at the top keeps that from
                // happening.
                if (ExportWorker == null)
                {
                    ExportWorker = new BackgroundWorker();
                    ExportWorker.WorkerSupportsCancellation = true;
                    ExportWorker.WorkerReportsProgress = true;
                    ExportWorker.DoWork += new DoWorkEventHandler(ExportWorker_DoWork);
                    ExportWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExportWorker_RunWorkerCompleted);
                    ExportWorker.ProgressChanged += new ProgressChangedEventHandler(ExportWorker_ProgressChanged);
                }
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = false;
                ExportAbortButton.Visibility = System.Windows.Visibility.Visible;
                // RunWorkerCompleted will be raised back on this UI thread when DoWork ends.
                ExportWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Abort button handler. It only requests cancellation; the button and the lock are reset
        /// when the worker completes.
        /// </summary>
        private void CancleExport(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExportWorker != null)
                {
                    ExportWorker.CancelAsync();
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress call and maps the code in
        /// ProgressPercentage to a status line. Codes 2, 3 and 4 have no named field here, and 3
        /// and 4 show the same text. Any other code leaves the text unchanged.
        /// </summary>
        private void ExportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (e.ProgressPercentage == progressId_Analyse)
                {
                    // Code 0 is sent by GetEcuFiles with a FolderProgress; the other codes expect
                    // a string.
                    FolderProgress temp = e.UserState as FolderProgress;

                    this.ProgressBox.Text = "Prepare data export:   Total files found: " + temp.NrOfFiles + "    Analyse folder: " + temp.CurrentFolder;
                }
                else if (e.ProgressPercentage == progressId_AnalyseECUFiles)
                {
                    string temp = (string)e.UserState;
                    this.ProgressBox.Text = "Analyse ECU-Files for Delta calculation: " + temp;
                }
                else if (e.ProgressPercentage == progressId_SortDeltas)
                {
                    string temp = (string)e.UserState;
                    this.ProgressBox.Text = "Sort ECU-Files for Delta calculation: " + temp;
                }
                else if (e.ProgressPercentage == progressId_CreateDeltas)
                {
                    string temp = (string)e.UserState;
                    this.ProgressBox.Text = "Create Delta files for: " + temp;
                }
                else if (e.ProgressPercentage == 2)
                {
                    string temp = (string)e.UserState;
                    this.ProgressBox.Text = "Export data: " + temp;
                }
                else if (e.ProgressPercentage == 3)
                {
                    string temp = (string)e.UserState;
                    this.ProgressBox.Text = "Analysing & filtering data: " + temp;
                }
                else if (e.ProgressPercentage == 4)
                {
                    string temp = (string)e.UserState;
                    this.ProgressBox.Text = "Analysing & filtering data: " + temp;
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, whether it finished, was cancelled or caught an
        /// error. It hides the abort button, plays a sound, frees the lock and sets the arrow
        /// cursor.
        /// </summary>
        private void ExportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ExportAbortButton.Visibility = System.Windows.Visibility.Hidden;
                VDT.BasicApplicationLayer.Sound.PlaySounds.PlayInform();
                ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // Result is null when DoWork stopped after a cancelled scan, and "" when no files
                // were found or an error was caught. File.Exists is false for both, giving the
                // no-data message. DoWork never sets Cancel and catches its own errors, so reading
                // Result here does not throw.
                string dataFile = (string)e.Result;

                if (System.IO.File.Exists(dataFile))
                {
                    this.ProgressBox.Text = "Export Ready!";
                    // Hands the produced file to the shell, which opens it with the application
                    // registered for its type.
                    System.Diagnostics.Process.Start(dataFile);
                }
                else
                {
                    this.ProgressBox.Text = "No export data available!";
                }
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
            }
        }

        /// <summary>
        /// Runs on a background thread and reads only the snapshot fields. It collects the .ecu
        /// paths first. Unless cancellation was requested during the scan, it then calls one of
        /// four ExcelExportManager methods, chosen by exportToCSV and IsDeltaExport. The returned
        /// path becomes e.Result.
        /// </summary>
        private void ExportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                // Starts with an empty list, which the recursive scan fills and returns.
                List<string> FileNames = GetEcuFiles(ExportStartPath, worker, IncludeSubfolders, new List<string>());

                // After a cancelled scan nothing is exported and Result stays null.
                if (!worker.CancellationPending)
                {
                    ExcelExportManager dataManager = new ExcelExportManager();

                    // With no files, Result is "". For example, ExportStartPath is "" before any
                    // folder is chosen, GetFiles("") throws and is logged, the list stays empty,
                    // and this branch's else is taken.
                    if (FileNames.Count > 0)
                    {
                        if (exportToCSV)
                        {
                            if (IsDeltaExport == false)
                            {
                                // Fleet export as CSV, with the same argument order as
                                // ExportFleetData.
                                string dataFile = dataManager.ExportFleetDataCSV(FileNames, strFleetOperator,
                                                                    strFleetDescription, strFleetAuthor, worker,
                                                                    exportEventMem,
                                                                    exportServiceData,
                                                                    exportSPconfiguration,
                                                                    exportSpecificParameters,
                                                                    exportKeyData,
                                                                    exportKeyDataE200,
                                                                    exportRuntimeData,
                                                                    exportRuntimeDataE200,
                                                                    exportAdaptionData,
                                                                    exportAdaptionDataHybrid,
                                                                    exportEOL,
                                                                    exportDataSet,
                                                                    exportRuntimeIDs,
                                                                    exportOnlyNewestECUSerial,
                                                                    exportOnlyMileageNotZero);

                                e.Result = dataFile;
                            }
                            else
                            {
                                // Delta export as CSV: the fleet arguments plus the eight delta
                                // settings, in the same order as ExportFleetDeltaData.
                                string dataFile = dataManager.ExportFleetDeltaDataCSV(FileNames, strFleetOperator,
                                                                    strFleetDescription, strFleetAuthor,
                                                                    worker,
                                                                    exportEventMem,
                                                                    exportServiceData,
                                                                    exportSPconfiguration,
                                                                    exportSpecificParameters,
                                                                    exportKeyData,
                                                                    exportKeyDataE200,
                                                                    exportRuntimeData,
                                                                    exportRuntimeDataE200,
                                                                    exportAdaptionData,
                                                                    exportAdaptionDataHybrid,
                                                                    exportEOL,
                                                                    exportDataSet,
                                                                    exportRuntimeIDs,
                                                                    exportOnlyNewestECUSerial,
                                                                    exportOnlyMileageNotZero,
                                                                    exportDeltaAllFiles,
                                                                    exportDeltaNrOfDeltas,
                                                                    exportDeltaMinMileage,
                                                                    exportDeltaMinMileageValue,
                                                                    exportDeltaMinHours,
                                                                    exportDeltaMinHoursValue,
                                                                    exportDeltaIncludeNewestECUFile,
                                                                    exportDeltaTempDeltaPath);

                                e.Result = dataFile;
                            }
                        }
                        else
                        {
                            if (IsDeltaExport == false)
                            {
                                // Fleet export without CSV; the returned path is handed to
                                // RunWorkerCompleted through Result.
                                string dataFile = dataManager.ExportFleetData(FileNames, strFleetOperator,
                                                                    strFleetDescription, strFleetAuthor, worker,
                                                                    exportEventMem,
                                                                    exportServiceData,
                                                                    exportSPconfiguration,
                                                                    exportSpecificParameters,
                                                                    exportKeyData,
                                                                    exportKeyDataE200,
                                                                    exportRuntimeData,
                                                                    exportRuntimeDataE200,
                                                                    exportAdaptionData,
                                                                    exportAdaptionDataHybrid,
                                                                    exportEOL,
                                                                    exportDataSet,
                                                                    exportRuntimeIDs,
                                                                    exportOnlyNewestECUSerial,
                                                                    exportOnlyMileageNotZero);
                                e.Result = dataFile;
                            }
                            else
                            {
                                // Delta export without CSV, taking the same trailing delta
                                // settings as the CSV variant.
                                string dataFile = dataManager.ExportFleetDeltaData(FileNames, strFleetOperator,
                                                                    strFleetDescription, strFleetAuthor,
                                                                    worker,
                                                                    exportEventMem,
                                                                    exportServiceData,
                                                                    exportSPconfiguration,
                                                                    exportSpecificParameters,
                                                                    exportKeyData,
                                                                    exportKeyDataE200,
                                                                    exportRuntimeData,
                                                                    exportRuntimeDataE200,
                                                                    exportAdaptionData,
                                                                    exportAdaptionDataHybrid,
                                                                    exportEOL,
                                                                    exportDataSet,
                                                                    exportRuntimeIDs,
                                                                    exportOnlyNewestECUSerial,
                                                                    exportOnlyMileageNotZero,
                                                                    exportDeltaAllFiles,
                                                                    exportDeltaNrOfDeltas,
                                                                    exportDeltaMinMileage,
                                                                    exportDeltaMinMileageValue,
                                                                    exportDeltaMinHours,
                                                                    exportDeltaMinHoursValue,
                                                                    exportDeltaIncludeNewestECUFile,
                                                                    exportDeltaTempDeltaPath);
                                e.Result = dataFile;
                            }
                        }
                    }
                    else
                    {
                        e.Result = "";
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any exception ends with Result "", so RunWorkerCompleted shows the no-data
                // message after this box is closed.
                objLogger.Log(Ex);
                MessageBox.Show("Data export error! " + Environment.NewLine + Ex.Message.ToString() + Environment.NewLine + Ex.StackTrace.ToString(),
                    "Data Export Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Result = "";
            }
        }

        /// <summary>
        /// Depth-first scan. It adds the *.ecu paths in path to Files and reports code 0 with the
        /// running total. When includeSubs is set, it recurses into each subfolder with the same
        /// list. For example, folder A with 2 files and subfolder B with 3 reports totals 2 then 5
        /// and returns 5 paths.
        /// </summary>
        private List<string> GetEcuFiles(string path, BackgroundWorker worker, bool includeSubs, List<string> Files)
        {
            // Checked at each folder entered, so a cancel request also cuts off the remaining
            // recursion. Paths gathered so far are still returned.
            if (!worker.CancellationPending)
            {
                string currentPath = "";
                try
                {
                    // Lists only this folder's own files. A three-letter extension pattern such as
                    // *.ecu also matches longer extensions that begin with .ecu.
                    string[] ReportFiles = Directory.GetFiles(path, "*.ecu");
                    // The folder being scanned; if GetFiles throws, it stays "".
                    currentPath = path;
                    if (ReportFiles != null)
                    {
                        foreach (string file in ReportFiles)
                        {
                            Files.Add(file);
                        }
                    }
                }
                catch (Exception Ex)
                {
                    objLogger.Log(Ex);
                }
                // Reported even when the folder could not be read. In that case the count is
                // unchanged and the folder shown is empty.
                FolderProgress tempPath = new FolderProgress();
                tempPath.NrOfFiles = Files.Count;
                tempPath.CurrentFolder = currentPath;
                worker.ReportProgress(progressId_Analyse, tempPath);

                string[] Foldel = null;
                try
                {
                    // Subfolders are listed even when includeSubs is false, but they are used only
                    // below. If listing fails, the error is logged and nothing is descended into.
                    Foldel = Directory.GetDirectories(path);
                }
                catch (Exception Ex)
                {
                    objLogger.Log(Ex);
                }

                if (includeSubs && (Foldel != null))
                {
                    foreach (string file in Foldel)
                    {
                        // The same list is passed down and handed back, so every path ends up in
                        // one list, ordered by folder as visited.
                        Files = GetEcuFiles(file, worker, includeSubs, Files);
                    }
                }
            }
            // Returns the list unchanged when cancellation was already pending on entry.
            return Files;
        }
    }
}
