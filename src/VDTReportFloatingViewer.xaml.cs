/*
 * Shows generated reports as tabs of a floating tab control, each tab holding a browser inside a
 * frame with hidden navigation that is pointed at a report HTML file. The SetNew methods,
 * ReloadReport and CreateTab build the tabs, while GetRunningReportNumber and ExistTab number
 * their titles per report type, restarting at one once no docked tab or floating window of that
 * type remains. When the selection changes, RefreshTabInfo copies the selected tab's title,
 * tooltip and stored ECU file list into the Title and FullECUFilenameList properties and then
 * raises event_TabSelectionChanged. Dropped .ecu files, and requests to move a file into a fleet
 * or delta report, are passed on to this page's own subscribers with the page as sender.
 */
namespace CallaRel.Pages
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Resources;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using VDT.ApplicationFramework;
    using VDT.ApplicationFramework.CommunicationLayer;
    using VDT.BasicApplicationLayer.ApplicationInformation;
    using VDT.Localization.Resources;
    using ZenririxDiagnosticThemes;
    using VDT.ReportingFramework;

    #endregion

    /// <summary>
    /// Used for showing the reports
    /// </summary>
    public partial class VDTReportFloatingViewer : VDTPage
    {
        #region Properties

        /// <summary>
        /// Gets or sets the list with the fullecu filenames
        /// </summary>
        public List<string> FullECUFilenameList
        {
            // Returns the list taken from the selected tab's SpecialMemory by reference, so
            // changing its contents changes the list kept by that tab; RefreshTabInfo and
            // VDTPage_Loaded always leave an empty list rather than null.
            get
            {
                return this.strFullECUFilenameList;
            }

            // A value set here lasts only until the next load or selection change, when
            // VDTPage_Loaded or RefreshTabInfo overwrite it.
            set
            {
                strFullECUFilenameList = value;
            }
        }

        /// <summary>
        /// Gets or sets the current title
        /// </summary>
        public string Title
        {
            // Holds the selected tab's Title, followed by a space and its TitelToolTip when that
            // tooltip is neither null nor empty.
            get
            {
                return strTitleName;
            }

            // Like the list setter, a value set here is replaced by the next RefreshTabInfo or
            // VDTPage_Loaded.
            set
            {
                strTitleName = value;
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Backing fields of Title and FullECUFilenameList, written by RefreshTabInfo and
        /// VDTPage_Loaded.
        /// </summary>
        private string strTitleName;
        private List<string> strFullECUFilenameList;
        /// <summary>
        /// Last number handed out per report type by GetRunningReportNumber; each is reset to zero
        /// when no tab or window of its type is open and is then incremented, so the first title of
        /// a type ends in 1.
        /// </summary>
        private int iRunningSingleFileNumber;
        private int iRunningDeltaFileNumber;
        private int iRunningFleetFileNumber;
        private int iRunningGentelDriverFileNumber;

        /// <summary>
        /// Resource manager to find language dependent resources
        /// </summary>
        private ResourceManager rm = new ResourceManager( "VDT.Localization.Resources.Resources", typeof( Resources ).Assembly );

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public VDTReportFloatingViewer()
        {
            // InitializeComponent must run first so that FloatingTabControl exists before its
            // events are subscribed.
            InitializeComponent();
            // These two handlers are attached once per instance, unlike the ECUFileTo handlers,
            // which are attached in VDTPage_Loaded and detached in VDTPage_Unloaded.
            FloatingTabControl.event_TabSelectionSelectionChanged +=
                new TabSelectionSelectionChanged( FloatingTabControl_event_TabSelectionSelectionChanged );
            FloatingTabControl.event_TabDropEvent += new TabDropEvent( FloatingTabControl_event_TabDropEvent );
        }

        #endregion Constructor

        #region Event methods

        /// <summary>
        /// Use for reg. the global dp link
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The eventargs</param>
        private void VDTPage_Loaded( object sender,
                                    System.Windows.RoutedEventArgs e )
        {
            // Sets the help page both on this page and on the shared global link object.
            HelpPage = "WindowReporting.html";
            objGlobalDPLink.HelpPage = HelpPage;
            // Clears the exposed title and file list on every load; they stay empty until a
            // selection change runs RefreshTabInfo, even if tabs already exist.
            strTitleName = "";
            strFullECUFilenameList = new List<string>();
            // Focuses the last entry in Items, which is where every report method appends its new
            // tab.
            if ( FloatingTabControl.Items != null
                 && FloatingTabControl.Items.Count > 0 )
            {
                ( (VDTFloatingTabItem)FloatingTabControl.Items[FloatingTabControl.Items.Count - 1] ).Focus();
            }

            // Subscribed here and removed in VDTPage_Unloaded, so each load and unload pair adds
            // and removes exactly one handler per event.
            FloatingTabControl.event_ECUFileToDifferenz +=
                new ZenririxDiagnosticThemes.ECUFileToDifferenz( FloatingTabControl_event_ECUFileToDifferenz );
            FloatingTabControl.event_ECUFileToFleet +=
                new ZenririxDiagnosticThemes.ECUFileToFleet( FloatingTabControl_event_ECUFileToFleet );
        }

        /// <summary>
        /// Use for dereg. the global dp link
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The eventargs</param>
        private void VDTPage_Unloaded( object sender,
                                      System.Windows.RoutedEventArgs e )
        {
            // Removing a newly created delegate still detaches the handler because delegate
            // removal matches on target object and method, not on the instance added in
            // VDTPage_Loaded.
            FloatingTabControl.event_ECUFileToDifferenz -=
                new ZenririxDiagnosticThemes.ECUFileToDifferenz( FloatingTabControl_event_ECUFileToDifferenz );
            FloatingTabControl.event_ECUFileToFleet -=
                new ZenririxDiagnosticThemes.ECUFileToFleet( FloatingTabControl_event_ECUFileToFleet );
        }

        /// <summary>
        /// Occurs when one tab item has been selected
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The eventargs of the event</param>
        private void FloatingTabControl_event_TabSelectionSelectionChanged( object sender,
                                                                           EventArgs e )
        {
            // Title and file list are refreshed before event_TabSelectionChanged is raised, so
            // subscribers reading the properties already see the new selection.
            RefreshTabInfo( sender,
                            e );
        }

        /// <summary>
        /// Use for refresh the title and fullecu name
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The eventargs of the event</param>
        private void RefreshTabInfo( object sender,
                                    EventArgs e )
        {
            // The first try block fills the properties and the second raises the event, so a
            // failure while reading the tab still lets subscribers be notified, with empty values.
            try
            {
                // Only a selected tab with a non-null SpecialMemory yields values; tabs made by
                // ReloadReport keep SpecialMemory null, so selecting one clears Title as well as
                // the list.
                if ( ( FloatingTabControl.SelectedItem != null )
                     && ( ( (VDTFloatingTabItem)FloatingTabControl.SelectedItem ).SpecialMemory != null ) )
                {
                    // The cast throws if SpecialMemory holds anything other than a List<string>,
                    // which lands in the catch and resets both values; on success the field refers
                    // to the tab's own list object.
                    strFullECUFilenameList = (List<string>)( (VDTFloatingTabItem)FloatingTabControl.SelectedItem ).SpecialMemory;
                    if ( ( (VDTFloatingTabItem)FloatingTabControl.SelectedItem ).TitelToolTip != null &&
                         ( (VDTFloatingTabItem)FloatingTabControl.SelectedItem ).TitelToolTip !=
                            string.Empty )
                    {
                        // For example, a tab Title "T 2" with tooltip "x" gives "T 2 x"; tabs from
                        // the delta, fleet and driver methods have a null tooltip and take the
                        // else branch.
                        strTitleName = ( (VDTFloatingTabItem)FloatingTabControl.SelectedItem ).Title + " "
                                       + ( (VDTFloatingTabItem)FloatingTabControl.SelectedItem ).
                                             TitelToolTip;
                    }
                    else
                    {
                        strTitleName = ( (VDTFloatingTabItem)FloatingTabControl.SelectedItem ).Title;
                    }
                }
                else
                {
                    // No selection or no stored list gives an empty title and a fresh empty list,
                    // never null.
                    strTitleName = "";
                    strFullECUFilenameList = new List<string>();
                }
            }
            catch ( Exception err )
            {
                // Errors are logged, not rethrown, and leave the same empty state as the else
                // branch.
                objLogger.Log( err );
                strTitleName = "";
                strFullECUFilenameList = new List<string>();
            }

            try
            {
                // The null check skips raising when nobody has subscribed; the tab control's
                // sender and arguments are passed through unchanged.
                if ( event_TabSelectionChanged != null )
                {
                    event_TabSelectionChanged( sender,
                                              e );
                }
            }
            catch ( Exception err )
            {
                // Exceptions thrown by subscribers are logged here so they do not escape into the
                // tab control's event.
                objLogger.Log( err );
            }
        }

        #endregion Event methods

        #region Report refreshing

        /// <summary>
        /// Sets a new generel driver report
        /// </summary>
        /// <param name="Report">Contains the report informations</param>
        public void SetNewGentelDriverReport( ReportResult Report )
        {
            // A tab is shown only when the report and its upload are not Failed and there is
            // exactly one upload holding exactly one ECU; any other shape is ignored without
            // logging, and the ECU entry's own State is not checked here, unlike in SetNewReport.
            try
            {
                if ( Report != null && Report.State != ReportingResultState.Failed && Report.UploadList != null &&
                     Report.UploadList.Count == 1 )
                {
                    ReportResult.ReportUploadResult reportupload = Report.UploadList[0];
                    if ( reportupload.State != ReportingResultState.Failed && reportupload.ECUList != null &&
                         reportupload.ECUList.Count == 1 )
                    {
                        ReportResult.ReportUploadResult.ReportECUResult reportResult = reportupload.ECUList[0];

                        VDTFloatingTabItem tab = new VDTFloatingTabItem();
                        // The running number is taken before the tab is added, so ExistTab sees
                        // only earlier tabs; with no driver tab or window open this yields 1.
                        tab.Title = rm.GetString( "Report_Driver" ) + " " + GetRunningReportNumber( HTMLReportTyp.GentelDriverReport );
                        // A null tooltip makes RefreshTabInfo use the title alone.
                        tab.TitelToolTip = null;
                        // RefreshTabInfo later exposes this ECU file list through
                        // FullECUFilenameList when the tab is selected.
                        tab.SpecialMemory = reportResult.OrginalECUFileList;
                        // ContentTyp is what ExistTab matches to decide whether numbering for this
                        // type restarts.
                        tab.ContentTyp = HTMLReportTyp.GentelDriverReport;
                        VDTBrowser htmlbrowser = new VDTBrowser();
                        // The browser is navigated to the report file first, then placed in a
                        // frame whose navigation bar is hidden and which stretches to fill the
                        // tab.
                        htmlbrowser.Navigate( reportResult.ReportFilename );
                        Frame frame = new Frame();
                        frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
                        frame.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        frame.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        frame.Content = htmlbrowser;
                        tab.Content = frame;
                        // The tab is added to Items before it is focused; focusing it after the
                        // add, again after the frame navigation and finally focusing the browser
                        // leaves the new report selected with the browser holding focus.
                        FloatingTabControl.Items.Add( tab );
                        tab.Focus();

                        frame.Navigate( htmlbrowser );
                        tab.Focus();
                        htmlbrowser.Focus();
                    }
                }
            }
            catch ( Exception err )
            {
                // Failures are logged and not passed to the caller; a tab already added by then
                // stays in Items.
                objLogger.Log( err );
            }
        }

        /// <summary>
        /// Sets a new delta report
        /// </summary>
        /// <param name="Report">Contains the report informations</param>
        public void SetNewDeltaReport( ReportResult Report )
        {
            // Same shape checks and tab construction as SetNewGentelDriverReport, differing only
            // in the title resource and report type.
            try
            {
                if ( Report != null && Report.State != ReportingResultState.Failed && Report.UploadList != null &&
                     Report.UploadList.Count == 1 )
                {
                    ReportResult.ReportUploadResult reportupload = Report.UploadList[0];
                    if ( reportupload.State != ReportingResultState.Failed && reportupload.ECUList != null &&
                         reportupload.ECUList.Count == 1 )
                    {
                        ReportResult.ReportUploadResult.ReportECUResult reportResult = reportupload.ECUList[0];

                        VDTFloatingTabItem tab = new VDTFloatingTabItem();
                        // Delta tabs have their own counter: if delta tabs numbered 1 and 2 were
                        // opened and one is still open, the next delta tab gets 3 regardless of
                        // other report types.
                        tab.Title = rm.GetString( "Report_Delta" ) + " " + GetRunningReportNumber( HTMLReportTyp.DeltaReport );
                        tab.TitelToolTip = null;
                        tab.SpecialMemory = reportResult.OrginalECUFileList;
                        tab.ContentTyp = HTMLReportTyp.DeltaReport;
                        VDTBrowser htmlbrowser = new VDTBrowser();
                        htmlbrowser.Navigate( reportResult.ReportFilename );
                        Frame frame = new Frame();
                        frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
                        frame.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        frame.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        frame.Content = htmlbrowser;
                        tab.Content = frame;
                        FloatingTabControl.Items.Add( tab );
                        tab.Focus();

                        frame.Navigate( htmlbrowser );
                        tab.Focus();
                        htmlbrowser.Focus();
                    }
                }
            }
            catch ( Exception err )
            {
                objLogger.Log( err );
            }
        }

        /// <summary>
        /// Sets a new fleet report
        /// </summary>
        /// <param name="Report">Contains the report informations</param>
        public void SetNewFleetReport( ReportResult Report )
        {
            // Same shape checks and tab construction as the driver and delta methods, with the
            // fleet report type.
            try
            {
                if ( Report != null && Report.State != ReportingResultState.Failed && Report.UploadList != null &&
                     Report.UploadList.Count == 1 )
                {
                    ReportResult.ReportUploadResult reportupload = Report.UploadList[0];
                    if ( reportupload.State != ReportingResultState.Failed && reportupload.ECUList != null &&
                         reportupload.ECUList.Count == 1 )
                    {
                        ReportResult.ReportUploadResult.ReportECUResult reportResult = reportupload.ECUList[0];

                        VDTFloatingTabItem tab = new VDTFloatingTabItem();
                        // Fleet tabs take their title from the Report_Compare resource but use
                        // FleetReport as type and counter.
                        tab.Title = rm.GetString( "Report_Compare" ) + " " + GetRunningReportNumber( HTMLReportTyp.FleetReport );
                        tab.TitelToolTip = null;
                        tab.SpecialMemory = reportResult.OrginalECUFileList;
                        tab.ContentTyp = HTMLReportTyp.FleetReport;
                        VDTBrowser htmlbrowser = new VDTBrowser();
                        htmlbrowser.Navigate( reportResult.ReportFilename );
                        Frame frame = new Frame();
                        frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
                        frame.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        frame.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        frame.Content = htmlbrowser;
                        tab.Content = frame;
                        FloatingTabControl.Items.Add( tab );
                        tab.Focus();
                        frame.Navigate( htmlbrowser );
                        tab.Focus();
                        htmlbrowser.Focus();
                    }
                }
            }
            catch ( Exception err )
            {
                objLogger.Log( err );
            }
        }

        /// <summary>
        /// sets a new report
        /// </summary>
        /// <param name="Report">Contains the result informations</param>
        public void SetNewReport( ReportResult Report )
        {
            // Unlike the three single-report methods, any number of uploads and ECUs is accepted
            // and one tab is opened per ECU whose report, upload and own state are not Failed;
            // failed entries are skipped silently.
            try
            {
                if ( Report != null && Report.State != ReportingResultState.Failed && Report.UploadList != null &&
                     Report.UploadList.Count > 0 )
                {
                    // Counted over all uploads, failed ones included, so a report with one good
                    // and one failed upload still marks its tabs as needing extra title details.
                    int CountUploads = Report.UploadList.Count;
                    //Loop for the uploads
                    foreach ( ReportResult.ReportUploadResult reportupload in Report.UploadList )
                    {
                        if ( reportupload.State != ReportingResultState.Failed && reportupload.ECUList != null &&
                             reportupload.ECUList.Count > 0 )
                        {
                            // Counted per upload, again including failed ECU entries.
                            int CountECUs = reportupload.ECUList.Count;
                            //Loop for the ECUs in each upload
                            foreach ( ReportResult.ReportUploadResult.ReportECUResult reportResult in reportupload.ECUList )
                            {
                                if ( reportResult.State != ReportingResultState.Failed )
                                {
                                    bool NeedAdditionTitleInfo = false;

                                    // Extra tooltip details are added whenever tabs could share
                                    // the basic file name: 1 upload with 2 ECUs gives both tabs
                                    // the details, as do 2 uploads with 1 ECU each, while 1 upload
                                    // with 1 ECU uses the file name alone.
                                    if ( CountECUs > 1 || CountUploads > 1 )
                                    {
                                        NeedAdditionTitleInfo = true;
                                    }

                                    // Every tab takes the report's BasicFilename; CreateTab
                                    // appends the ECU details when the flag is set.
                                    CreateTab( reportResult,
                                               Report.BasicFilename,
                                               NeedAdditionTitleInfo );
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception err )
            {
                // A failure ends both loops, so tabs already created stay and the remaining ECUs
                // get none.
                objLogger.Log( err );
            }
        }

        /// <summary>
        /// Reloads an ecu report from a specific folder
        /// </summary>
        /// <param name="FilenameStartpage">The ecu report startpage</param>
        /// <param name="Titel">The title of the report</param>
        /// <param name="typ">What report should loaded</param>
        public void ReloadReport( string FilenameStartpage,
                                 string Titel,
                                 HTMLReportTyp typ )
        {
            try
            {
                // A null or nonexistent start page is ignored without logging.
                if ( FilenameStartpage != null && File.Exists( FilenameStartpage ) )
                {
                    VDTFloatingTabItem tab = new VDTFloatingTabItem();
                    // Because SpecialMemory is set to null below, RefreshTabInfo does not read
                    // this tooltip into the page Title.
                    tab.TitelToolTip = Titel;
                    // Each branch picks the title resource and counter of one type; the checks
                    // compare the same value against different types, so at most one branch runs.
                    if ( typ == HTMLReportTyp.FleetReport )
                    {
                        tab.Title = rm.GetString( "Report_Compare" ) + " " + GetRunningReportNumber( HTMLReportTyp.FleetReport );
                        tab.ContentTyp = HTMLReportTyp.FleetReport;
                    }
                    if ( typ == HTMLReportTyp.DeltaReport )
                    {
                        tab.Title = rm.GetString( "Report_Delta" ) + " " + GetRunningReportNumber( HTMLReportTyp.DeltaReport );
                        tab.ContentTyp = HTMLReportTyp.DeltaReport;
                    }
                    if ( typ == HTMLReportTyp.GentelDriverReport )
                    {
                        tab.Title = rm.GetString( "Report_Driver" ) + " " + GetRunningReportNumber( HTMLReportTyp.GentelDriverReport );
                        tab.ContentTyp = HTMLReportTyp.GentelDriverReport;
                    }
                    if ( typ == HTMLReportTyp.SingleECUReport )
                    {
                        tab.Title = rm.GetString( "ECUReport" ) + " " + GetRunningReportNumber( HTMLReportTyp.SingleECUReport );
                        tab.ContentTyp = HTMLReportTyp.SingleECUReport;
                    }
                    // No ECU file list is kept for reloaded reports, so selecting such a tab
                    // empties FullECUFilenameList.
                    tab.SpecialMemory = null;
                    VDTBrowser htmlbrowser = new VDTBrowser();
                    htmlbrowser.Navigate( FilenameStartpage );
                    Frame frame = new Frame();
                    frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
                    frame.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    frame.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    // Here the browser is not assigned as frame content beforehand; it only
                    // reaches the frame through frame.Navigate below.
                    tab.Content = frame;

                    FloatingTabControl.Items.Add( tab );
                    tab.Focus();
                    frame.Navigate( htmlbrowser );
                    tab.Focus();
                    htmlbrowser.Focus();
                }
            }
            catch ( Exception err )
            {
                objLogger.Log( err );
            }
        }

        /// <summary>
        /// Creates a tab to the display
        /// </summary>
        /// <param name="ecu">The ecu informations</param>
        /// <param name="Filename">The filename for the tabtitle</param>
        /// <param name="NeedAdditionTitleInfo">Indicator to show additional ecu informations in the title</param>
        private void CreateTab( ReportResult.ReportUploadResult.ReportECUResult ecu,
                               string Filename,
                               bool NeedAdditionTitleInfo )
        {
            VDTFloatingTabItem tab = new VDTFloatingTabItem();

            if ( !NeedAdditionTitleInfo )
            {
                // With a single ECU in a single upload the tooltip is just the file name.
                tab.TitelToolTip = Filename;
            }
            else
            {
                // Otherwise the tooltip joins file name, " - ", the hardware text from
                // Transformer, mileage and operating hours with spaces, e.g. "f - H 1200 35" for
                // made-up values.
                tab.TitelToolTip = Filename + " - " + Transformer.GetHardwareString( ecu.HardwareTyp )
                                   + " " + ecu.Mileage + " " + ecu.OperatingHours;
            }

            CApplicationInformation objAppInfo = new CApplicationInformation();

            // Every tab built here counts as a single ECU report for title and numbering.
            tab.Title = rm.GetString( "ECUReport" ) + " " + GetRunningReportNumber( HTMLReportTyp.SingleECUReport );
            // This list is what RefreshTabInfo exposes as FullECUFilenameList for the tab.
            tab.SpecialMemory = ecu.OrginalECUFileList;

            tab.ContentTyp = HTMLReportTyp.SingleECUReport;

            VDTBrowser htmlbrowser = new VDTBrowser();
            htmlbrowser.Navigate( ecu.ReportFilename );
            Frame frame = new Frame();
            frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            frame.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            frame.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            tab.Content = frame;

            FloatingTabControl.Items.Add( tab );
            tab.Focus();
            // Same add, focus, navigate and focus order as the other report methods, so the new
            // tab ends up selected with its browser focused.
            frame.Navigate( htmlbrowser );
            tab.Focus();
            htmlbrowser.Focus();
        }

        #endregion Report refreshing

        #region Generel methods

        /// <summary>
        /// Use for determine the report counter running number for non existing tabs
        /// </summary>
        /// <param name="reportingTyp">The reporting report typ</param>
        /// <returns>The counter for the specific report typ (starts with one) or -1 when an error occured</returns>
        private int GetRunningReportNumber( HTMLReportTyp reportingTyp )
        {
            // Starts at 1, so a report type not handled by the switch gets 1 without touching any
            // counter.
            int iReturnValue = 1;
            try
            {
                // Checked before the caller adds its new tab, so the result reflects only tabs
                // already present.
                bool isTabExist = ExistTab( reportingTyp );

                switch ( reportingTyp )
                {
                    // Example: with ECU tabs 1 and 2 open the counter is 2 and the next tab gets
                    // 3; closing only tab 1 keeps counting, so numbers are not reused while any
                    // tab of the type remains, and once all are closed the next gets 1.
                    case HTMLReportTyp.SingleECUReport:
                        if ( !isTabExist )
                        {
                            iRunningSingleFileNumber = 0;
                        }
                        iRunningSingleFileNumber++;
                        iReturnValue = iRunningSingleFileNumber;
                        break;

                    case HTMLReportTyp.DeltaReport:
                        if ( !isTabExist )
                        {
                            iRunningDeltaFileNumber = 0;
                        }
                        iRunningDeltaFileNumber++;
                        iReturnValue = iRunningDeltaFileNumber;
                        break;

                    case HTMLReportTyp.FleetReport:
                        if ( !isTabExist )
                        {
                            iRunningFleetFileNumber = 0;
                        }
                        iRunningFleetFileNumber++;
                        iReturnValue = iRunningFleetFileNumber;
                        break;

                    case HTMLReportTyp.GentelDriverReport:
                        if ( !isTabExist )
                        {
                            iRunningGentelDriverFileNumber = 0;
                        }
                        iRunningGentelDriverFileNumber++;
                        iReturnValue = iRunningGentelDriverFileNumber;
                        break;
                }
                return iReturnValue;
            }
            catch ( Exception err )
            {
                objLogger.Log( err );
                // -1 signals an error; callers append it to the tab title as it is.
                return -1;
            }
        }

        /// <summary>
        /// Indicated if a speicifica report tab exist
        /// </summary>
        /// <param name="reportingTyp">The typ of the report</param>
        /// <returns>True if one ore more specific tabs exist, othterwise false</returns>
        private bool ExistTab( HTMLReportTyp reportingTyp )
        {
            try
            {
                // The loops keep running after a match; the result only depends on whether any
                // match exists.
                bool bIsSpecificTabExist = false;

                // Each item is cast to VDTFloatingTabItem; an item of another type throws and
                // lands in the catch.
                foreach ( VDTFloatingTabItem tabItem in FloatingTabControl.Items )
                {
                    if ( (HTMLReportTyp)tabItem.ContentTyp == reportingTyp )
                    {
                        bIsSpecificTabExist = true;
                    }
                }

                // Tabs torn off into floating windows count too, so numbering continues while such
                // a window is still open.
                List<VDTFloatingWindow> list = FloatingTabControl.GetWindowList();
                if ( list != null )
                {
                    foreach ( VDTFloatingWindow window in list )
                    {
                        if ( (HTMLReportTyp)window.ContentTyp == reportingTyp )
                        {
                            bIsSpecificTabExist = true;
                        }
                    }
                }

                return bIsSpecificTabExist;
            }
            catch ( Exception err )
            {
                objLogger.Log( err );
                // Returning true on error makes the caller keep counting instead of restarting at
                // 1.
                return true;
            }
        }

        #endregion Generel methods

        #region Eventhandling

        /// <summary>
        /// Occurs when a drop event was handled
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The eventargs</param>
        private void FloatingTabControl_event_TabDropEvent( object sender,
                                                           System.Windows.DragEventArgs e )
        {
            try
            {
                // Only a DataObject carrying a file drop list is handled; other drag data is
                // ignored.
                System.Windows.DataObject dataObject = e.Data as System.Windows.DataObject;
                if ( dataObject != null && dataObject.ContainsFileDropList() )
                {
                    foreach ( string Filename in dataObject.GetFileDropList() )
                    {
                        // A dropped file is passed on only if it exists and has the .ecu
                        // extension, compared case-insensitively through ToLower.
                        if ( File.Exists( Filename ) && Path.GetExtension( Filename ).ToLower() == ".ecu" )
                        {
                            if ( event_ECUFileDrop != null )
                            {
                                // event_ECUFileDrop is raised once per accepted file, with this
                                // page as sender.
                                event_ECUFileDrop( this,
                                                  Filename );
                            }
                        }

                        // A dropped folder contributes the .ecu files directly inside it;
                        // subfolders are not searched because GetFiles is called without a search
                        // option.
                        if ( Directory.Exists( Filename ) )
                        {
                            string[] files = Directory.GetFiles( Filename,
                                                                "*.ecu" );
                            if ( files != null )
                            {
                                foreach ( string file in files )
                                {
                                    // The extension is checked again because a three-letter
                                    // pattern such as *.ecu can also match longer extensions that
                                    // begin with .ecu.
                                    if ( Path.GetExtension( file ).ToLower() == ".ecu" )
                                    {
                                        if ( event_ECUFileDrop != null )
                                        {
                                            event_ECUFileDrop( this,
                                                              file );
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception err )
            {
                // An exception ends processing of the remaining dropped entries; files already
                // passed on are not taken back.
                objLogger.Log( err );
            }
        }

        #endregion Eventhandling

        #region Events

        /// <summary>
        /// Occurs when the selected tab has changed
        /// </summary>
        public event VDTReportFloatingViewerSelectionChanged event_TabSelectionChanged;

        /// <summary>
        /// Occurs when an ecu file was dropped
        /// </summary>
        public event ECUFileDropEvent event_ECUFileDrop;

        /// <summary>
        /// Re-raised from the tab control's events of the same delegate types, with this page as
        /// sender.
        /// </summary>
        public event ECUFileToFleet event_ECUFileToFleet;
        public event ECUFileToDifferenz event_ECUFileToDifferenz;

        /// <summary>
        /// Occurs when a ecu was succesfully dropped to fleet report
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="Filename">The filename of the upload file which have to be converted to fleet</param>
        private void FloatingTabControl_event_ECUFileToFleet( object sender,
                                                             string Filename )
        {
            try
            {
                // Forwarded only while a subscriber exists; exceptions from subscribers are
                // logged, not passed back to the tab control.
                if ( event_ECUFileToFleet != null )
                {
                    event_ECUFileToFleet( this,
                                         Filename );
                }
            }
            catch ( Exception err )
            {
                objLogger.Log( err );
            }
        }

        /// <summary>
        /// Occurs when a ecu was succesfully dropped to delta report
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="Filename">The filename of the upload file which have to be converted to delta</param>
        private void FloatingTabControl_event_ECUFileToDifferenz( object sender,
                                                                 string Filename )
        {
            try
            {
                // Same forwarding as for fleet, here for files moved to a delta report.
                if ( event_ECUFileToDifferenz != null )
                {
                    event_ECUFileToDifferenz( this,
                                             Filename );
                }
            }
            catch ( Exception err )
            {
                objLogger.Log( err );
            }
        }

        #endregion
    }
}
