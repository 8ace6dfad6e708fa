/*
 * Page where the user picks a platform radio button, a software version from the combo box and the
 * columns to export, then builds the event list on a BackgroundWorker. Each export copies the
 * checkbox states into the shared showThisParameters object on the UI thread, disables both export
 * buttons and starts a fresh worker. Its DoWork calls EventListGenerator and wraps the outcome in
 * a ThreadResult. The completion handler either parses the returned markup and navigates to it, or
 * opens the written file. Navigating away sets CancledBackgroundTask and requests cancellation,
 * after which completion handlers ignore any result.
 */
#pragma warning disable 1591

namespace CallaRel.PlugIns
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Navigation;
    using System.Xml;
    using System.Windows.Markup;
    using System.Resources;

    using VDT.ApplicationFramework;
    using CallaRel.VDTMessageBox;
    using VDT.BasicApplicationLayer.Settings;
    using VDT.DiagnosticLayer.EventINIFile;
    using VDT.DiagnosticLayer.EventTabFile;
    using VDT.DiagnosticLayer.Defines;
    using VDT.BasicApplicationLayer.Excel;
    using VDT.BasicApplicationLayer.Excel.ExcelDefines;

    /// <summary>
    /// The VDT page for the event list maker.
    /// </summary>
    public partial class VDTEventListMaker : VDTPage
    {
        /// <summary>
        /// One instance is reused for every export. The UI thread fills it in CheckParameters and
        /// the export methods, and the worker thread reads it in EventListGenerator. The export
        /// buttons stay disabled while a worker runs, so it is not rewritten mid-read.
        /// </summary>
        private CreatEventListParameter showThisParameters = new CreatEventListParameter();
        /// <summary>
        /// Carries the outcome of a DoWork run back to the completion handler through e.Result. On
        /// success, Result holds the XAML markup or the written file path.
        /// </summary>
        internal class ThreadResult
        {
            private ResultTyp objResultTyp;
            private string strResult;
            private string strErrorMessage;
            private string strErrorStackTrace;

            public ResultTyp TypOfResult
            {
                get { return objResultTyp; }
                set { objResultTyp = value; }
            }

            public string Result
            {
                get { return strResult; }
                set { strResult = value; }
            }

            public string ErrorStackTrace
            {
                get { return strErrorStackTrace; }
                set { strErrorStackTrace = value; }
            }

            public string ErrorMessage
            {
                get { return strErrorMessage; }
                set { strErrorMessage = value; }
            }

        }
        /// <summary>
        /// Ok means Result is usable. Error means ErrorMessage, and maybe ErrorStackTrace, describe
        /// what went wrong.
        /// </summary>
        internal enum ResultTyp
        {
            Error,
            Ok,
        }

        /// <summary>
        /// Column switches and targets for one export. Each bool maps to one optional column, and
        /// GetFullDataArray emits them in its own fixed order, independent of declaration order
        /// here.
        /// </summary>
        internal class CreatEventListParameter
        {
            public bool ShowMANErrorText { get; set; }
            public bool ShowInstructions { get; set; }
            public bool ShowCauses { get; set; }
            public bool ShowSystemReaction { get; set; }
            public bool ShowSystemDescription { get; set; }
            public bool ShowVersionInformation { get; set; }
            public bool ShowCheckCondition { get; set; }
            public bool ShowSetCondition { get; set; }
            /// <summary>
            /// The flow document export sets this to an empty string. The workbook export sets it
            /// to the path picked in the save dialog.
            /// </summary>
            public string Filename { get; set; }
            /// <summary>
            /// The trimmed combo box text, used by EventTabManager to find the table. It also
            /// appears in the document title and the default file name.
            /// </summary>
            public string SoftwareVersion { get; set; }
            /// <summary>
            /// Adds the last column, filled from each entry's IsLooked value.
            /// </summary>
            public bool ShowKeepDown { get; set; }
            public bool ShowZenririxSPN_hex { get; set; }
            public bool ShowZenririxFMI_hex { get; set; }
            public bool ShowZenririxJFMI_hex { get; set; }
            public bool ShowZenririxPrio_hex { get; set; }
            public bool ShowZenririxSeverity_hex { get; set; }
            public bool ShowZenririxSH_hex { get; set; }

            public bool ShowMANSPN_hex { get; set; }
            public bool ShowMANPRIO_hex { get; set; }
            public bool ShowMANFMI_hex { get; set; }
            public bool ShowMANJFMI_hex { get; set; }
            public bool ShowMANSeverity_hex { get; set; }
            public bool ShowMANSH_hex { get; set; }

            public bool ShowEVOFMI_hex { get; set; }
            public bool ShowEVOSPN_hex { get; set; }
            public bool ShowEVOPrio_hex { get; set; }
            public bool ShowEVOJFMI_hex { get; set; }
            public bool ShowEVOSeverity_hex { get; set; }
            public bool ShowEVOSH_hex { get; set; }

            public bool ShowTorronixFMI_hex { get; set; }
            public bool ShowTorronixSPN_hex { get; set; }
            public bool ShowTorronixPrio_hex { get; set; }
            public bool ShowTorronixJFMI_hex { get; set; }
            public bool ShowTorronixSeverity_hex { get; set; }
            public bool ShowTorronixSH_hex { get; set; }

            public bool ShowIxranoSeverity_hex { get; set; }
            public bool ShowIxranoSH_hex { get; set; }

            public bool ShowBraritiaFMI_hex { get; set; }
            public bool ShowBraritiaSPN_hex { get; set; }
            public bool ShowBraritiaPrio_hex { get; set; }
            public bool ShowBraritiaSeverity_hex { get; set; }
            public bool ShowBraritiaSH_hex { get; set; }

            public bool ShowZenririxSPN_dez { get; set; }
            public bool ShowZenririxFMI_dez { get; set; }
            public bool ShowZenririxPrio_dez { get; set; }
            public bool ShowZenririxJFMI_dez { get; set; }
            public bool ShowZenririxSeverity_dez { get; set; }
            public bool ShowZenririxSH_dez { get; set; }

            public bool ShowMANSPN_dez { get; set; }
            public bool ShowMANPRIO_dez { get; set; }
            public bool ShowMANFMI_dez { get; set; }
            public bool ShowMANJFMI_dez { get; set; }
            public bool ShowMANSeverity_dez { get; set; }
            public bool ShowMANSH_dez { get; set; }

            public bool ShowTorronixFMI_dez { get; set; }
            public bool ShowTorronixSPN_dez { get; set; }
            public bool ShowTorronixPrio_dez { get; set; }
            public bool ShowTorronixJFMI_dez { get; set; }
            public bool ShowTorronixSeverity_dez { get; set; }
            public bool ShowTorronixSH_dez { get; set; }

            public bool ShowEVOFMI_dez { get; set; }
            public bool ShowEVOSPN_dez { get; set; }
            public bool ShowEVOPrio_dez { get; set; }
            public bool ShowEVOJFMI_dez { get; set; }
            public bool ShowEVOSeverity_dez { get; set; }
            public bool ShowEVOSH_dez { get; set; }

            public bool ShowIxranoSeverity_dez { get; set; }
            public bool ShowIxranoSH_dez { get; set; }

            public bool ShowBraritiaFMI_dez { get; set; }
            public bool ShowBraritiaSPN_dez { get; set; }
            public bool ShowBraritiaPrio_dez { get; set; }
            public bool ShowBraritiaSeverity_dez { get; set; }
            public bool ShowBraritiaSH_dez { get; set; }

            /// <summary>
            /// Returns the number of optional columns. GetFullDataArray adds this to its four fixed
            /// columns. For example, set condition plus Zenririx SPN hex and dec gives 3, so each
            /// row has 7 cells. ShowSystemDescription is counted here, but CheckParameters never
            /// sets it, so it stays false.
            /// </summary>
            public int GetCountOfTrue()
            {
                // Every bool property of this class is tested exactly once, 71 in all, so the
                // widest possible grid has 75 columns.
                int i32Count = 0;

                if (ShowSetCondition)
                    i32Count++;

                if (ShowCheckCondition)
                    i32Count++;

                if (ShowVersionInformation)
                    i32Count++;

                if (ShowSystemDescription)
                    i32Count++;

                if (ShowSystemReaction)
                    i32Count++;

                if (ShowCauses)
                    i32Count++;

                if (ShowInstructions)
                    i32Count++;

                if (ShowMANErrorText)
                    i32Count++;

                if (ShowKeepDown)
                    i32Count++;

                if (ShowZenririxSPN_hex)
                    i32Count++;

                if (ShowZenririxFMI_hex)
                    i32Count++;

                if (ShowZenririxPrio_hex)
                    i32Count++;

                if (ShowZenririxJFMI_hex)
                    i32Count++;

                if (ShowZenririxSeverity_hex)
                    i32Count++;

                if (ShowZenririxSH_hex)
                    i32Count++;

                if (ShowMANSPN_hex)
                    i32Count++;

                if (ShowMANPRIO_hex)
                    i32Count++;

                if (ShowMANFMI_hex)
                    i32Count++;

                if (ShowMANJFMI_hex)
                    i32Count++;

                if (ShowMANSeverity_hex)
                    i32Count++;

                if (ShowMANSH_hex)
                    i32Count++;

                if (ShowTorronixFMI_hex)
                    i32Count++;

                if (ShowTorronixSPN_hex)
                    i32Count++;

                if (ShowTorronixPrio_hex)
                    i32Count++;

                if (ShowTorronixJFMI_hex)
                    i32Count++;

                if (ShowTorronixSeverity_hex)
                    i32Count++;

                if (ShowTorronixSH_hex)
                    i32Count++;

                if (ShowEVOFMI_hex)
                    i32Count++;

                if (ShowEVOSPN_hex)
                    i32Count++;

                if (ShowEVOPrio_hex)
                    i32Count++;

                if (ShowEVOJFMI_hex)
                    i32Count++;

                if (ShowEVOSeverity_hex)
                    i32Count++;

                if (ShowEVOSH_hex)
                    i32Count++;

                if (ShowIxranoSeverity_hex)
                    i32Count++;

                if (ShowIxranoSH_hex)
                    i32Count++;

                // The Braritia flags are counted here in decimal/hex pairs. Only the count
                // matters, so their order relative to other flags has no effect.
                if (ShowBraritiaSPN_dez)
                    i32Count++;

                if (ShowBraritiaSPN_hex)
                    i32Count++;

                if (ShowBraritiaFMI_dez)
                    i32Count++;

                if (ShowBraritiaFMI_hex)
                    i32Count++;

                if (ShowBraritiaPrio_dez)
                    i32Count++;

                if (ShowBraritiaPrio_hex)
                    i32Count++;

                if (ShowBraritiaSeverity_dez)
                    i32Count++;

                if (ShowBraritiaSeverity_hex)
                    i32Count++;

                if (ShowBraritiaSH_dez)
                    i32Count++;

                if (ShowBraritiaSH_hex)
                    i32Count++;

                if (ShowZenririxSPN_dez)
                    i32Count++;

                if (ShowZenririxFMI_dez)
                    i32Count++;

                if (ShowZenririxPrio_dez)
                    i32Count++;

                if (ShowZenririxJFMI_dez)
                    i32Count++;

                if (ShowZenririxSeverity_dez)
                    i32Count++;

                if (ShowZenririxSH_dez)
                    i32Count++;

                if (ShowMANSPN_dez)
                    i32Count++;

                if (ShowMANPRIO_dez)
                    i32Count++;

                if (ShowMANFMI_dez)
                    i32Count++;

                if (ShowMANJFMI_dez)
                    i32Count++;

                if (ShowMANSeverity_dez)
                    i32Count++;

                if (ShowMANSH_dez)
                    i32Count++;

                if (ShowTorronixFMI_dez)
                    i32Count++;

                if (ShowTorronixSPN_dez)
                    i32Count++;

                if (ShowTorronixPrio_dez)
                    i32Count++;

                if (ShowTorronixJFMI_dez)
                    i32Count++;

                if (ShowTorronixSeverity_dez)
                    i32Count++;

                if (ShowTorronixSH_dez)
                    i32Count++;

                if (ShowEVOFMI_dez)
                    i32Count++;

                if (ShowEVOSPN_dez)
                    i32Count++;

                if (ShowEVOPrio_dez)
                    i32Count++;

                if (ShowEVOJFMI_dez)
                    i32Count++;

                if (ShowEVOSeverity_dez)
                    i32Count++;

                if (ShowEVOSH_dez)
                    i32Count++;

                if (ShowIxranoSeverity_dez)
                    i32Count++;

                if (ShowIxranoSH_dez)
                    i32Count++;

                return i32Count;
            }

            /// <summary>
            /// Counts the 24 severity and self-healing flags, exactly the columns inside the
            /// UDSDataTab block of GetFullDataArray. Entries without a UDS table get this many
            /// 'n.a.' cells, so their row stays as wide as the others.
            /// </summary>
            public int GetCountOfTrueSevAndSH()
            {
                int i32Count = 0;

                if (ShowZenririxSeverity_hex)
                    i32Count++;

                if (ShowZenririxSH_hex)
                    i32Count++;

                if (ShowZenririxSeverity_dez)
                    i32Count++;

                if (ShowZenririxSH_dez)
                    i32Count++;

                if (ShowMANSeverity_hex)
                    i32Count++;

                if (ShowMANSH_hex)
                    i32Count++;

                if (ShowMANSeverity_dez)
                    i32Count++;

                if (ShowMANSH_dez)
                    i32Count++;

                if (ShowTorronixSeverity_hex)
                    i32Count++;

                if (ShowTorronixSH_hex)
                    i32Count++;

                if (ShowTorronixSeverity_dez)
                    i32Count++;

                if (ShowTorronixSH_dez)
                    i32Count++;

                if (ShowEVOSeverity_hex)
                    i32Count++;

                if (ShowEVOSH_hex)
                    i32Count++;

                if (ShowEVOSeverity_dez)
                    i32Count++;

                if (ShowEVOSH_dez)
                    i32Count++;

                if (ShowIxranoSeverity_hex)
                    i32Count++;

                if (ShowIxranoSH_hex)
                    i32Count++;

                if (ShowIxranoSeverity_dez)
                    i32Count++;

                if (ShowIxranoSH_dez)
                    i32Count++;

                if (ShowBraritiaSeverity_dez)
                    i32Count++;

                if (ShowBraritiaSeverity_hex)
                    i32Count++;

                if (ShowBraritiaSH_dez)
                    i32Count++;

                if (ShowBraritiaSH_hex)
                    i32Count++;

                return i32Count;
            }
        }

        /// <summary>
        /// Supplies localized captions and messages for the message boxes on this page.
        /// </summary>
        ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Resources", typeof(VDT.Localization.Resources.Resources).Assembly);
        /// <summary>
        /// One list per platform radio button. LoadAvailableSoftwareVersions fills them by
        /// substring match, and SetSoftwareListForComboBox binds the one matching the checked
        /// button.
        /// </summary>
        List<string> SoftwareVersionsE300;
        List<string> SoftwareVersionsE3001;
        List<string> SoftwareVersionsE310;
        List<string> SoftwareVersionsE305;
        List<string> SoftwareVersionsM300;
        List<string> SoftwareVersionsDiwaHybrid;

        /// <summary>
        /// Used only to list the available software versions. Each export creates its own manager
        /// inside EventListGenerator.
        /// </summary>
        EventTabManager objEventTabManager;

        /// <summary>
        /// A new worker is created for each export, and the field keeps the latest one so a
        /// navigation away can cancel it.
        /// </summary>
        BackgroundWorker xpsWorker;
        BackgroundWorker excelWorker;
        /// <summary>
        /// Once true, both completion handlers ignore the worker's result. Each export resets it to
        /// false just before starting.
        /// </summary>
        bool CancledBackgroundTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="VDTEventListMaker"/> class.
        /// </summary>
        public VDTEventListMaker()
        {
            // The flag starts false so a first export is not ignored before any navigation has
            // happened.
            InitializeComponent();
            CancledBackgroundTask = false;
        }

        /// <summary>
        /// Event handler for loaded, loads the specific help file.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">EventArgs of the event.</param>
        private void VDTPage_Loaded_1(object sender, RoutedEventArgs e)
        {

            // Window Title is App Name - Page Title
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + Title;
            // The lists must exist before SetSoftwareListForComboBox reads them. If loading threw,
            // any list not yet created is left empty.
            LoadAvailableSoftwareVersions();
            // Lets a navigation away from this page cancel a running export. The handler
            // unsubscribes itself on its first call.
            NavigationService.Navigating += NavigationService_Navigating;
            // The help page name is stored locally and copied to the shared link, which the
            // framework presumably uses for its help button.
            HelpPage = "WindowServiceEventList.html";
            objGlobalDPLink.HelpPage = HelpPage;
            // Rebinds the combo box according to whichever radio button is checked. This overrides
            // the default set inside LoadAvailableSoftwareVersions.
            SetSoftwareListForComboBox();
        }

        void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Unsubscribing on the first call balances the one subscription made in Loaded, so a
            // later Loaded can subscribe again without adding duplicates.
            NavigationService.Navigating -= NavigationService_Navigating;
            // Set before cancellation is requested, so a worker that finishes anyway has its
            // result ignored. This handler also runs when the flow document export navigates to
            // its result, after that worker has completed.
            CancledBackgroundTask = true;

            // CancelAsync only raises CancellationPending. The generator loops poll it and stop
            // early, and the worker then completes normally.
            if (xpsWorker != null && xpsWorker.IsBusy)
            {
                xpsWorker.CancelAsync();
            }

            if (excelWorker != null && excelWorker.IsBusy)
            {
                excelWorker.CancelAsync();
            }
        }

        private void LoadAvailableSoftwareVersions()
        {
            try
            {
                this.objEventTabManager = new EventTabManager();

                // Returns every version name known to the event table manager. The loop below
                // sorts them into per-platform lists.
                List<string> allAvailableSoftwareVersions = this.objEventTabManager.GetAvailableSoftwareVersions();
                    
                this.SoftwareVersionsE300 = new List<string>();
                this.SoftwareVersionsE3001 = new List<string>();
                this.SoftwareVersionsE310 = new List<string>();
                this.SoftwareVersionsE305 = new List<string>();
                this.SoftwareVersionsM300 = new List<string>();
                this.SoftwareVersionsDiwaHybrid = new List<string>();

                // Each delimiter is matched as a substring anywhere in the version name, not as a
                // prefix.
                string strDelimterE300 = "E300-D";
                string strDelimterE3001 = "E300.1-D";
                string strDelimterE305 = "E305";
                string strDelimterE310 = "E310";
                string strDelimterM300 = "M300";
                string strDelimterDIWAhybrid = "E300.1-H";

                // The six tests are independent rather than else-if, so a name that contains two
                // delimiter strings is added to both lists.
                foreach (string swVersion in allAvailableSoftwareVersions)
                {
                    if (swVersion.IndexOf(strDelimterE300) >= 0)
                        this.SoftwareVersionsE300.Add(swVersion);
                    if (swVersion.IndexOf(strDelimterE3001) >= 0)
                        this.SoftwareVersionsE3001.Add(swVersion);
                    if (swVersion.IndexOf(strDelimterE305) >= 0)
                        this.SoftwareVersionsE305.Add(swVersion);
                    if (swVersion.IndexOf(strDelimterE310) >= 0)
                        this.SoftwareVersionsE310.Add(swVersion);
                    if (swVersion.IndexOf(strDelimterM300) >= 0)
                        this.SoftwareVersionsM300.Add(swVersion);
                    if (swVersion.IndexOf(strDelimterDIWAhybrid) >= 0)
                        this.SoftwareVersionsDiwaHybrid.Add(swVersion);
                }

                // sort list by version number
                SoftwareVersionsE3001.Sort(DownloadHelpers.CompareSoftwareVersions);

                // select E300 Controller by default
                ComboSoftwarePlatform.ItemsSource = this.SoftwareVersionsE300;
                // Selects the first version only when the list has one, because setting index 0 on
                // an empty list is not meaningful.
                if (SoftwareVersionsE300.Count > 0)
                    ComboSoftwarePlatform.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Errors are only logged. The page stays usable, and any version list not yet
                // created is left empty.
                this.objLogger.Log(ex);
                this.SoftwareVersionsE300 = this.SoftwareVersionsE300 ?? new List<string>();
                this.SoftwareVersionsE3001 = this.SoftwareVersionsE3001 ?? new List<string>();
                this.SoftwareVersionsE310 = this.SoftwareVersionsE310 ?? new List<string>();
                this.SoftwareVersionsE305 = this.SoftwareVersionsE305 ?? new List<string>();
                this.SoftwareVersionsM300 = this.SoftwareVersionsM300 ?? new List<string>();
                this.SoftwareVersionsDiwaHybrid = this.SoftwareVersionsDiwaHybrid ?? new List<string>();
            }
        }

        private void SetSoftwareListForComboBox()
        {
            // The first checked radio button in this order decides the list. With none checked,
            // the combo box is emptied, and an export then prompts for a software version.
            if (ControllerE300.IsChecked == true)
            {
                ComboSoftwarePlatform.ItemsSource = this.SoftwareVersionsE300;
                if (this.SoftwareVersionsE300.Count > 0)
                    ComboSoftwarePlatform.SelectedIndex = 0;
            }
            else if (ControllerE3001.IsChecked == true)
            {
                ComboSoftwarePlatform.ItemsSource = this.SoftwareVersionsE3001;
                if (this.SoftwareVersionsE3001.Count > 0)
                    ComboSoftwarePlatform.SelectedIndex = 0;
            }
            else if (ControllerE305.IsChecked == true)
            {
                ComboSoftwarePlatform.ItemsSource = this.SoftwareVersionsE305;
                if (this.SoftwareVersionsE305.Count > 0)
                    ComboSoftwarePlatform.SelectedIndex = 0;
            }
            else if (ControllerE310.IsChecked == true)
            {
                ComboSoftwarePlatform.ItemsSource = this.SoftwareVersionsE310;
                if (this.SoftwareVersionsE310.Count > 0)
                    ComboSoftwarePlatform.SelectedIndex = 0;
            }
            else if (ControllerM300.IsChecked == true)
            {
                ComboSoftwarePlatform.ItemsSource = this.SoftwareVersionsM300;
                if (this.SoftwareVersionsM300.Count > 0)
                    ComboSoftwarePlatform.SelectedIndex = 0;
            }
            else if (ControllerDIWAhybrid.IsChecked == true)
            {
                ComboSoftwarePlatform.ItemsSource = this.SoftwareVersionsDiwaHybrid;
                if (this.SoftwareVersionsDiwaHybrid.Count > 0)
                    ComboSoftwarePlatform.SelectedIndex = 0;
            }
            else
                ComboSoftwarePlatform.ItemsSource = null;
        }

        /// <summary>
        /// Each platform radio button only rebinds the combo box. The version selection resets to
        /// the first entry of the new list.
        /// </summary>
        private void ControllerE300_Click(object sender, RoutedEventArgs e)
        {
            this.SetSoftwareListForComboBox();
        }

        private void ControllerE3001_Click(object sender, RoutedEventArgs e)
        {
            this.SetSoftwareListForComboBox();
        }

        private void ControllerE305_Click(object sender, RoutedEventArgs e)
        {
            this.SetSoftwareListForComboBox();
        }

        private void ControllerE310_Click(object sender, RoutedEventArgs e)
        {
            this.SetSoftwareListForComboBox();
        }

        private void ControllerM300_Click(object sender, RoutedEventArgs e)
        {
            this.SetSoftwareListForComboBox();
        }

        private void ControllerDIWAhybrid_Click(object sender, RoutedEventArgs e)
        {
            this.SetSoftwareListForComboBox();
        }

        /// <summary>
        /// Workbook export. The button name keeps its spelling because other code uses it too.
        /// </summary>
        private void ExcleExport_Click(object sender, RoutedEventArgs e)
        {
            this.ExportToExcel();
        }

        private void FlowDocumentExport_Click(object sender, RoutedEventArgs e)
        {
            this.ExportToFlowDocument();
        }

        /// <summary>
        /// Starts the XAML export. The parameters are read on the UI thread before the worker
        /// starts, because the worker must not touch the checkboxes.
        /// </summary>
        private void ExportToFlowDocument()
        {
            try
            {
                // An indeterminate checkbox would make IsChecked.Value throw. The catch below logs
                // that and shows it.
                this.CheckParameters();
                // The selected combo item's text becomes the version key. A blank selection goes
                // to the prompt in the else branch.
                this.showThisParameters.SoftwareVersion = ComboSoftwarePlatform.SelectionBoxItem.ToString().Trim();

                if (this.showThisParameters.SoftwareVersion != "")
                {
                    // No file is involved in this export. The markup comes back in memory.
                    this.showThisParameters.Filename = "";

                    this.ProgressBar.Visibility = Visibility.Visible;
                    this.ProgressBar.Value = 0;
                    // Disabling both buttons keeps the shared parameters unchanged and allows only
                    // one worker at a time. The completion handler re-enables them.
                    this.ExcleExport.IsEnabled = false;
                    this.FlowDocumentExport.IsEnabled = false;
                    // Cleared so that an earlier navigation does not make this run's result get
                    // ignored.
                    this.CancledBackgroundTask = false;

                    // BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the thread
                    // that started it, so those handlers can touch the progress bar and buttons
                    // directly.
                    this.xpsWorker = new BackgroundWorker();
                    this.xpsWorker.WorkerReportsProgress = true;
                    this.xpsWorker.WorkerSupportsCancellation = true;
                    this.xpsWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.xpsWorker_DoWork);
                    this.xpsWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.xpsWorker_ProgressChanged);
                    this.xpsWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.xpsWorker_RunWorkerCompleted);

                    // Returns immediately. The list is built on a thread-pool thread in
                    // xpsWorker_DoWork.
                    this.xpsWorker.RunWorkerAsync();
                }
                else
                {
                    // Reached when no software version is selected. It prompts the user instead of
                    // starting a worker.
                    this.ShowResultMessageBox();
                }
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
                this.ShowExcMessageBox(ex);
            }
        }

        /// <summary>
        /// Restores the idle UI whatever the outcome, then acts on the result only when nothing
        /// cancelled it.
        /// </summary>
        private void xpsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.ProgressBar.Value = 0;
            this.ProgressBar.Visibility = Visibility.Collapsed;
            this.ExcleExport.IsEnabled = true;
            this.FlowDocumentExport.IsEnabled = true;

            // Results are ignored after a navigation away, even if the worker finished its work in
            // full.
            if (e.Result != null && !this.CancledBackgroundTask && !e.Cancelled)
            {
                try
                {
                    ThreadResult tR = e.Result as ThreadResult;

                    if (tR.TypOfResult == ResultTyp.Ok)
                    {
                        // Parses the markup built by CreateXamlList back into a FlowDocument and
                        // wraps it with the version name for display. Parse errors go to the catch
                        // block below.
                        VDTFlowDocument objFlowDoc = new VDTFlowDocument(XamlReader.Load(XmlReader.Create(new StringReader(tR.Result))) as FlowDocument, ComboSoftwarePlatform.SelectionBoxItem.ToString().Trim());

                        // This navigation raises the page's Navigating event. The handler sets the
                        // cancel flag, and the next export clears it again.
                        this.NavigationService.Navigate(objFlowDoc);
                    }
                    else
                    {
                        // Error results show their message and, when present, the stack trace.
                        this.ShowErrorMessageBox(tR);
                    }
                }
                catch (Exception ex)
                {
                    this.objLogger.Log(ex);
                    this.ShowExcMessageBox(ex);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and reads only showThisParameters, so it does not touch any WPF
        /// control. All failures are folded into a ThreadResult instead of escaping.
        /// </summary>
        private void xpsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = (sender as BackgroundWorker);

                // A fresh generator per run keeps its managers out of reach of any other export.
                EventListGenerator objEvList = new EventListGenerator(ProjectTyp.PRO);

                string strTempResult = objEvList.CreateXamlList(this.showThisParameters, worker);

                ThreadResult threadResult = new ThreadResult();
                threadResult.TypOfResult = ResultTyp.Ok;
                threadResult.Result = strTempResult;

                // The generator's empty-string failure becomes an error with a fixed message and
                // no stack trace.
                if (strTempResult == "")
                {
                    threadResult.TypOfResult = ResultTyp.Error;
                    threadResult.ErrorMessage = "EventTab failure";
                }

                e.Result = threadResult;
            }
            catch (Exception ex)
            {
                // Exceptions outside GetFullDataArray's own catch end up here, with message and
                // stack trace kept for the error box.
                this.objLogger.Log(ex);
                ThreadResult threadResult = new ThreadResult();
                threadResult.TypOfResult = ResultTyp.Error;
                threadResult.ErrorMessage = ex.Message.ToString();
                threadResult.ErrorStackTrace = ex.StackTrace.ToString();
                e.Result = threadResult;
            }
        }

        /// <summary>
        /// Values are the percentages reported by CreateXamlList and GetFullDataArray, ranging from
        /// 0 to 100.
        /// </summary>
        private void xpsWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.ProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Like the flow document export, but asks for a target path first. Cancelling the dialog
        /// ends the action without starting a worker.
        /// </summary>
        private void ExportToExcel()
        {
            try
            {
                this.CheckParameters();
                this.showThisParameters.SoftwareVersion = ComboSoftwarePlatform.SelectionBoxItem.ToString().Trim();

                if (this.showThisParameters.SoftwareVersion != "")
                {
                    // The dialog offers only .xml names. The chosen path is passed on to
                    // ExcelWorkbook as is.
                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    saveFileDialog.DefaultExt = ".xml";

                    saveFileDialog.Filter = @"XML documents (.xml)|*.xml";
                    // Proposes the software version as the file name.
                    saveFileDialog.FileName = this.showThisParameters.SoftwareVersion;
                    // Starts in the office export folder from the application settings.
                    saveFileDialog.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathOfficeExports;

                    // ShowDialog returns true only when the user confirmed a name. Otherwise
                    // nothing happens and the buttons stay enabled.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        this.showThisParameters.Filename = saveFileDialog.FileName;

                        this.ProgressBar.Visibility = Visibility.Visible;
                        this.ProgressBar.Value = 0;
                        this.ExcleExport.IsEnabled = false;
                        this.FlowDocumentExport.IsEnabled = false;
                        this.CancledBackgroundTask = false;

                        // Same worker setup as the flow document path, with the workbook handlers
                        // attached.
                        this.excelWorker = new BackgroundWorker();
                        this.excelWorker.WorkerReportsProgress = true;
                        this.excelWorker.WorkerSupportsCancellation = true;
                        this.excelWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.excelWorker_DoWork);
                        this.excelWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.excelWorker_ProgressChanged);
                        this.excelWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.excelWorker_RunWorkerCompleted);

                        this.excelWorker.RunWorkerAsync();
                    }
                }
                else
                {
                    this.ShowResultMessageBox();
                }
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
                this.ShowExcMessageBox(ex);
            }
        }

        /// <summary>
        /// Restores the idle UI first, then either opens the written file or shows the error.
        /// </summary>
        private void excelWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.ProgressBar.Value = 0;
            this.ProgressBar.Visibility = Visibility.Collapsed;
            this.ExcleExport.IsEnabled = true;
            this.FlowDocumentExport.IsEnabled = true;

            // Only the page's cancel flag is checked here. A result that arrives after a
            // navigation away is ignored.
            if (e.Result != null && !this.CancledBackgroundTask)
            {
                ThreadResult tR = e.Result as ThreadResult;

                if (tR.TypOfResult == ResultTyp.Ok)
                {
                    // Opens the file with the shell's default handler for its extension. The
                    // existence check skips the launch when the file is not there.
                    if (System.IO.File.Exists(tR.Result))
                        System.Diagnostics.Process.Start(tR.Result);
                }
                else
                {
                    this.ShowErrorMessageBox(tR);
                }
            }
        }

        /// <summary>
        /// Shows the result message box when no SW was selected.
        /// </summary>
        private void ShowResultMessageBox()
        {
            // All three texts come from resources. The two message texts are passed to
            // VDTMessageBox as its two message arguments.
            string strCaption = rm.GetString("EventList");
            string strMessage = rm.GetString("EventList_SelectSW");
            string strMessageMan = rm.GetString("EventList_SelectSWMan");
            VDTMessageBox.Show(strCaption, strMessage, strMessageMan, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Information);
        }
        /// <summary>
        /// Shows the error message box when a background worker error was handled. 
        /// </summary>
        /// <param name="result">The background worker result from the crashed background worker.</param>
        private void ShowErrorMessageBox(ThreadResult result)
        {
            // The worker's message and stack trace fill the two text slots. The stack trace is
            // null for the 'EventTab failure' case.
            string strCaption = rm.GetString("EventList");
            string strMessage = result.ErrorMessage;
            string strMessageMan = result.ErrorStackTrace;
            VDTMessageBox.Show(strCaption, strMessage, strMessageMan, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
        }
        /// <summary>
        /// Shows the exception message box.
        /// </summary>
        /// <param name="ex">The Exception.</param>
        private void ShowExcMessageBox(Exception ex)
        {
            // Used for exceptions caught on the UI thread. The same two-text layout is used as for
            // worker errors.
            string strCaption = rm.GetString("EventList");
            string strMessage = ex.Message.ToString();
            string strMessageMan = ex.StackTrace.ToString();
            VDTMessageBox.Show(strCaption, strMessage, strMessageMan, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
        }
        /// <summary>
        /// Handles the ProgressChanged event of the excelWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void excelWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Receives the 0..100 percentages reported during the workbook export.
            this.ProgressBar.Value = e.ProgressPercentage;
        }
        /// <summary>
        /// Handles the DoWork event of the excelWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        private void excelWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = (sender as BackgroundWorker);

                // A new generator for this run. CreateExcelList returns the path on success or an
                // empty string on any failure.
                EventListGenerator objEvList = new EventListGenerator(ProjectTyp.PRO);

                string strTempResult = objEvList.CreateExcelList(this.showThisParameters, worker);

                ThreadResult tR = new ThreadResult();
                tR.TypOfResult = ResultTyp.Ok;
                tR.Result = strTempResult;

                // An empty string covers bad table data, a grid that could not be built, and a
                // failed file write. All three show the same message.
                if (strTempResult == "")
                {
                    tR.TypOfResult = ResultTyp.Error;
                    tR.ErrorMessage = "EventTab failure";
                }

                e.Result = tR;
            }
            catch (Exception ex)
            {
                // Logs and packs the exception for the completion handler, which shows it on the
                // UI thread.
                this.objLogger.Log(ex);
                ThreadResult tR = new ThreadResult();
                tR.TypOfResult = ResultTyp.Error;
                tR.ErrorMessage = ex.Message.ToString();
                tR.ErrorStackTrace = ex.StackTrace.ToString();
                e.Result = tR;
            }
        }

        /// <summary>
        /// Handles the Click event of the NavigateHome control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Hands the navigation to the shared link object.
            objGlobalDPLink.NavigateHome();
        }

        /// <summary>
        /// Copies every checkbox into showThisParameters. No checkbox sets ShowSystemDescription,
        /// so it stays false. The method reads WPF controls, so it runs only on the UI thread and
        /// before any worker starts.
        /// </summary>
        private void CheckParameters()
        {
            //Bool text
            this.showThisParameters.ShowSetCondition = this.ExportEreignisSetzbedingung.IsChecked.Value;
            this.showThisParameters.ShowCheckCondition = this.ExportEreignisprüfbedingung.IsChecked.Value;
            this.showThisParameters.ShowSystemReaction = this.ExportSystemreaktion.IsChecked.Value;
            this.showThisParameters.ShowCauses = this.ExportUrsachen.IsChecked.Value;
            this.showThisParameters.ShowInstructions = this.ExportHandlungsanweisung.IsChecked.Value;
            this.showThisParameters.ShowMANErrorText = this.ExportMANFehlerart.IsChecked.Value;
            this.showThisParameters.ShowVersionInformation = this.ExportVersionsinformation.IsChecked.Value;
            this.showThisParameters.ShowKeepDown = this.ExportNachfolgendeFehlermeldung.IsChecked.Value;

            //de Zenririx
            this.showThisParameters.ShowZenririxSPN_hex = this.ExportSPNZenririx_hex.IsChecked.Value;
            this.showThisParameters.ShowZenririxSPN_dez = this.ExportSPNZenririx_dec.IsChecked.Value;
            this.showThisParameters.ShowZenririxFMI_hex = this.ExportFMIZenririx_hex.IsChecked.Value;
            this.showThisParameters.ShowZenririxFMI_dez = this.ExportFMIZenririx_dec.IsChecked.Value;
            this.showThisParameters.ShowZenririxPrio_hex = this.ExportPrioZenririx_hex.IsChecked.Value;
            this.showThisParameters.ShowZenririxPrio_dez = this.ExportPrioZenririx_dec.IsChecked.Value;
            this.showThisParameters.ShowZenririxJFMI_hex = this.ExportJ1939Zenririx_hex.IsChecked.Value;
            this.showThisParameters.ShowZenririxJFMI_dez = this.ExportJ1939Zenririx_dec.IsChecked.Value;
            this.showThisParameters.ShowZenririxSeverity_dez = this.ExportSeverityZenririx_dec.IsChecked.Value;
            this.showThisParameters.ShowZenririxSeverity_hex = this.ExportSeverityZenririx_hex.IsChecked.Value;
            this.showThisParameters.ShowZenririxSH_dez = this.ExportSHZenririx_dec.IsChecked.Value;
            this.showThisParameters.ShowZenririxSH_hex = this.ExportSHZenririx_hex.IsChecked.Value;

            //de MAN
            this.showThisParameters.ShowMANSPN_hex = this.ExportSPNMAN_hex.IsChecked.Value;
            this.showThisParameters.ShowMANSPN_dez = this.ExportSPNMAN_dec.IsChecked.Value;
            this.showThisParameters.ShowMANFMI_hex = this.ExportFMIMAN_hex.IsChecked.Value;
            this.showThisParameters.ShowMANFMI_dez = this.ExportFMIMAN_dec.IsChecked.Value;
            this.showThisParameters.ShowMANPRIO_hex = this.ExportPrioMAN_hex.IsChecked.Value;
            this.showThisParameters.ShowMANPRIO_dez = this.ExportPrioMAN_dec.IsChecked.Value;
            this.showThisParameters.ShowMANJFMI_hex = this.ExportJ1939MAN_hex.IsChecked.Value;
            this.showThisParameters.ShowMANJFMI_dez = this.ExportJ1939MAN_dec.IsChecked.Value;
            this.showThisParameters.ShowMANSeverity_dez = this.ExportSeverityMAN_dec.IsChecked.Value;
            this.showThisParameters.ShowMANSeverity_hex = this.ExportSeverityMAN_hex.IsChecked.Value;
            this.showThisParameters.ShowMANSH_dez = this.ExportSHMAN_dec.IsChecked.Value;
            this.showThisParameters.ShowMANSH_hex = this.ExportSHMAN_hex.IsChecked.Value;

            //de Torronix
            this.showThisParameters.ShowTorronixSPN_hex = this.ExportSPNTorronix_hex.IsChecked.Value;
            this.showThisParameters.ShowTorronixSPN_dez = this.ExportSPNTorronix_dec.IsChecked.Value;
            this.showThisParameters.ShowTorronixFMI_hex = this.ExportFMITorronix_hex.IsChecked.Value;
            this.showThisParameters.ShowTorronixFMI_dez = this.ExportFMITorronix_dec.IsChecked.Value;
            this.showThisParameters.ShowTorronixPrio_hex = this.ExportPrioTorronix_hex.IsChecked.Value;
            this.showThisParameters.ShowTorronixPrio_dez = this.ExportPrioTorronix_dec.IsChecked.Value;
            this.showThisParameters.ShowTorronixJFMI_hex = this.ExportJ1939Torronix_hex.IsChecked.Value;
            this.showThisParameters.ShowTorronixJFMI_dez = this.ExportJ1939Torronix_dec.IsChecked.Value;
            this.showThisParameters.ShowTorronixSeverity_dez = this.ExportSeverityTorronix_dec.IsChecked.Value;
            this.showThisParameters.ShowTorronixSeverity_hex = this.ExportSeverityTorronix_hex.IsChecked.Value;
            this.showThisParameters.ShowTorronixSH_dez = this.ExportSHTorronix_dec.IsChecked.Value;
            this.showThisParameters.ShowTorronixSH_hex = this.ExportSHTorronix_hex.IsChecked.Value;

            //de EVO
            this.showThisParameters.ShowEVOSPN_hex = this.ExportSPNSollaRex_hex.IsChecked.Value;
            this.showThisParameters.ShowEVOSPN_dez = this.ExportSPNSollaRex_dec.IsChecked.Value;
            this.showThisParameters.ShowEVOFMI_hex = this.ExportFMISollaRex_hex.IsChecked.Value;
            this.showThisParameters.ShowEVOFMI_dez = this.ExportFMISollaRex_dec.IsChecked.Value;
            this.showThisParameters.ShowEVOPrio_hex = this.ExportPrioSollaRex_hex.IsChecked.Value;
            this.showThisParameters.ShowEVOPrio_dez = this.ExportPrioSollaRex_dec.IsChecked.Value;
            this.showThisParameters.ShowEVOJFMI_hex = this.ExportJ1939SollaRex_hex.IsChecked.Value;
            this.showThisParameters.ShowEVOJFMI_dez = this.ExportJ1939SollaRex_dec.IsChecked.Value;
            this.showThisParameters.ShowEVOSeverity_dez = this.ExportSeveritySollaRex_dec.IsChecked.Value;
            this.showThisParameters.ShowEVOSeverity_hex = this.ExportSeveritySollaRex_hex.IsChecked.Value;
            this.showThisParameters.ShowEVOSH_dez = this.ExportSHSollaRex_dec.IsChecked.Value;
            this.showThisParameters.ShowEVOSH_hex = this.ExportSHSollaRex_hex.IsChecked.Value;

            //de Braritia
            this.showThisParameters.ShowBraritiaSPN_hex = this.ExportSPNBraritia_hex.IsChecked.Value;
            this.showThisParameters.ShowBraritiaSPN_dez = this.ExportSPNBraritia_dec.IsChecked.Value;
            this.showThisParameters.ShowBraritiaFMI_hex = this.ExportFMIBraritia_hex.IsChecked.Value;
            this.showThisParameters.ShowBraritiaFMI_dez = this.ExportFMIBraritia_dec.IsChecked.Value;
            this.showThisParameters.ShowBraritiaPrio_hex = this.ExportPrioBraritia_hex.IsChecked.Value;
            this.showThisParameters.ShowBraritiaPrio_dez = this.ExportPrioBraritia_dec.IsChecked.Value;
            this.showThisParameters.ShowBraritiaSeverity_dez = this.ExportSeverityBraritia_dec.IsChecked.Value;
            this.showThisParameters.ShowBraritiaSeverity_hex = this.ExportSeverityBraritia_hex.IsChecked.Value;
            this.showThisParameters.ShowBraritiaSH_dez = this.ExportSHBraritia_dec.IsChecked.Value;
            this.showThisParameters.ShowBraritiaSH_hex = this.ExportSHBraritia_hex.IsChecked.Value;

            //de Ixrano
            this.showThisParameters.ShowIxranoSeverity_dez = this.ExportSeverityIxrano_dec.IsChecked.Value;
            this.showThisParameters.ShowIxranoSeverity_hex = this.ExportSeverityIxrano_hex.IsChecked.Value;
            this.showThisParameters.ShowIxranoSH_dez = this.ExportSHIxrano_dec.IsChecked.Value;
            this.showThisParameters.ShowIxranoSH_hex = this.ExportSHIxrano_hex.IsChecked.Value;

        }
    }
}
