/*
 * Code-behind for the main window, which lays out a main page frame, a help column and a trace row
 * in one grid and lets the user resize or collapse the side frames through routed commands,
 * buttons and splitters. The static constructor creates the commands and binds them once for the
 * class. Each binding calls the handler on the window instance that raised it. On construction the
 * window restores its position from the registry; on Loaded it creates the dispatcher, trace and
 * help pages, restores the grid layout and opens any files named on the command line. Closing
 * writes window geometry, collapse flags, split factors and zoom back to the registry, then shuts
 * down communication, background workers and other windows. The registry object created while
 * restoring the position is reused by RecoverGrid, so construction must come before Loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.ApplicationInformation;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Settings.DPAccess;
using VDT.BasicApplicationLayer.Threading;
using CallaRel.Pages;

namespace CallaRel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        ///Members
        ///
        private ViewModel _vm;
        protected CApplicationInformation objAppInfo;
        /// <summary>
        /// Static, yet replaced with a new instance by every constructor; it carries the window
        /// title, home clicks, zoom, current page and help page between this window and the hosted
        /// pages.
        /// </summary>
        private static Global objGlobalDPLink;
        private BackgroundworkerObserver bwObserver;
        private WindowObserver winObserver;
        /// <summary>
        /// Shared by every MainWindow instance and created only once, in LoadConstructor; the
        /// dispatcher page receives both by ref, so it works on the same report and service pages
        /// this window navigates to.
        /// </summary>
        static VDTReporter Reporterpage;
        static VDTDispatcherService ServiceDispatcherpage;
        /// <summary>
        /// Created in the static constructor; each read-only property below returns the same
        /// instance as its field.
        /// </summary>
        public static RoutedCommand ZoomOutCommand;
        public static RoutedCommand ZoomInCommand;
        public static RoutedCommand HelpOutCommand;
        public static RoutedCommand HelpInCommand;
        public static RoutedCommand HelpToggleCommand;
        public static RoutedCommand HelpCommCommand;
        public static RoutedCommand TraceToggleCommand;
        public static RoutedCommand TraceOutCommand;
        public static RoutedCommand TraceInCommand;
        public static RoutedCommand ComLayerCommand;
        public static RoutedCommand FullScreenCommand;

        public static RoutedCommand HelpToggle
        {
            get { return HelpToggleCommand; }
        }

        public static RoutedCommand HelpComm
        {
            get { return HelpCommCommand; }
        }

        public static RoutedCommand HelpOut
        {
            get { return HelpOutCommand; }
        }

        public static RoutedCommand HelpIn
        {
            get { return HelpInCommand; }
        }

        public static RoutedCommand ZoomOut
        {
            get { return ZoomOutCommand; }
        }

        public static RoutedCommand ZoomIn
        {
            get { return ZoomInCommand; }
        }

        public static RoutedCommand TraceToggle
        {
            get { return TraceToggleCommand; }
        }
        public static RoutedCommand TraceOut
        {
            get { return TraceOutCommand; }
        }

        public static RoutedCommand TraceIn
        {
            get { return TraceInCommand; }
        }

        public static RoutedCommand ComLayer
        {
            get { return ComLayerCommand; }
        }
        public static RoutedCommand FullScreen
        {
            get { return FullScreenCommand; }
        }

        /// <summary>
        /// Value names under the subkey named in RegistrySubKey; WriteWindowToRegistry writes them,
        /// RecoverLastWindowLoaction reads the first five and RecoverGrid reads the collapse, split
        /// and zoom values.
        /// </summary>
        string RegistryKeyPosLeft = "LastLocationLeft";
        string RegistryKeyPosTop = "LastLocationTop";
        string RegistryKeyWidth = "LastWidth";
        string RegistryKeyHeight = "LastHeight";
        string RegistryKeyWindowState = "LastState";
        string RegistryKeyHelpCollapse = "SplitHelpCollapse";
        string RegistryKeyTraceCollapse = "SplitTraceCollapse";
        string RegistryKeyHelpSplitFactor = "SplitHelpFactor";
        string RegistryKeyTraceSplitFactor = "SplitTraceFactor";
        string RegistryKeyZoomFactor = "LastZoomFactor";
        string RegistrySubKey = "Startup Behaviour";

        /// <summary>
        /// Share of the master panel held by the main column or row, saved when a frame collapses
        /// and used again to size it on expand; 0.34 applies until the registry or a collapse
        /// replaces it.
        /// </summary>
        private double dLastColumnSplitFactor = 0.34d;
        private double dLastRowSplitFactor = 0.34d;
        /// <summary>
        /// Star units moved between main and side frame by one plus or minus step, for the help
        /// column and the trace row alike.
        /// </summary>
        private double SteppWidth = 10d;

        /// <summary>
        /// Smallest screen height and width across all screens, found in RecoverLastWindowLoaction
        /// and used by Window_SizeChanged as the size limit.
        /// </summary>
        private int screenMaxHeight;
        private int screenMaxWidth;

        /// <summary>
        /// Created in RecoverLastWindowLoaction and reused by RecoverGrid, which has no null check,
        /// so the constructor must run before Window_Loaded; WriteWindowToRegistry replaces it with
        /// a new instance.
        /// </summary>
        private RegistryAccessClass objWinRegAccess;
        /// <summary>
        /// True while the frame is collapsed to zero size; the toggle, plus and minus handlers and
        /// the saved registry state all branch on these flags.
        /// </summary>
        private bool bCollapseTraceFrame = false;
        private bool bCollapseHelpFrame = false;

        /// <summary>
        /// Assigned in Window_Loaded and null before it, which is why the help and home handlers
        /// test them for null.
        /// </summary>
        private VDTTRacer objTraceWindow;
        private VDTDispatcher objDispatcher;
        private VDTHelp objHelp;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainWindow()
        {
            // Must run first: LoadConstructor uses CommunicationControl and sets window geometry,
            // which exist only after the XAML is loaded.
            InitializeComponent();
            LoadConstructor();
        }

        /// <summary>
        /// Refresh all texts on language change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsDPLink_SettingsChanged(object sender, RoutedEventArgs e)
        {
            // objDispatcher is assigned in Window_Loaded; both calls refresh language-dependent
            // text held outside this window.
            CommunicationControl.ReloadTexts();
            objDispatcher.GetMessageTexts();
        }

        /// <summary>
        /// Runs once per process, before any MainWindow exists; RegisterClassCommandBinding makes
        /// the bindings apply to every MainWindow without per-instance CommandBindings.
        /// </summary>
        static MainWindow()
        {
            Reporterpage = null;
            ServiceDispatcherpage = null;
            ZoomOutCommand = new RoutedCommand("ZoomOut", typeof (MainWindow));
            ZoomInCommand = new RoutedCommand("ZoomIn", typeof (MainWindow));
            HelpOutCommand = new RoutedCommand("HelpOut", typeof (MainWindow));
            HelpInCommand = new RoutedCommand("HelpIn", typeof (MainWindow));
            HelpToggleCommand = new RoutedCommand("HelpToggle", typeof (MainWindow));
            HelpCommCommand = new RoutedCommand("HelpComm", typeof (MainWindow));
            TraceToggleCommand = new RoutedCommand("TraceToggle", typeof (MainWindow));
            TraceOutCommand = new RoutedCommand("TraceOut", typeof(MainWindow));
            TraceInCommand = new RoutedCommand("TraceIn", typeof(MainWindow));
            ComLayerCommand = new RoutedCommand("ComLayer", typeof(MainWindow));
            FullScreenCommand = new RoutedCommand("FullScreen", typeof(MainWindow));
            // Each lambda casts the sender to MainWindow and calls the matching instance handler
            // with the original arguments; HelpComm is registered without a CanExecute handler.
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(HelpToggle, (s, e) => ((MainWindow)s).HelpFrameToggleHandler_Executed(s, e), (s, ce) => ((MainWindow)s).HelpFrameToggleHandler_CanExecute(s, ce)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(HelpComm, (s, e) => ((MainWindow)s).HelpCommHandler_Executed(s, e)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(HelpOut, (s, e) => ((MainWindow)s).HelpFramePlusHandler_Executed(s, e), (s, ce) => ((MainWindow)s).HelpFramePlusHandler_CanExecute(s, ce)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(HelpIn, (s, e) => ((MainWindow)s).HelpFrameMinusHandler_Executed(s, e), (s, ce) => ((MainWindow)s).HelpFrameMinusHandler_CanExecute(s, ce)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(ZoomIn, (s, e) => ((MainWindow)s).ZoomInHandler_Executed(s, e), (s, ce) => ((MainWindow)s).ZoomInHandler_CanExecute(s, ce)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(ZoomOut, (s, e) => ((MainWindow)s).ZoomOutHandler_Executed(s, e), (s, ce) => ((MainWindow)s).ZoomOutHandler_CanExecute(s, ce)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(TraceToggle, (s, e) => ((MainWindow)s).TraceFrameToggleHandler_Executed(s, e), (s, ce) => ((MainWindow)s).TraceFrameToggleHandler_CanExecute(s, ce)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(TraceIn, (s, e) => ((MainWindow)s).TraceFrameMinusHandler_Executed(s, e), (s, ce) => ((MainWindow)s).TraceFrameMinusHandler_CanExecute(s, ce)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(TraceOut, (s, e) => ((MainWindow)s).TraceFramePlusHandler_Executed(s, e), (s, ce) => ((MainWindow)s).TraceFramePlusHandler_CanExecute(s, ce)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(ComLayer, (s, e) => ((MainWindow)s).ComLayerHandler_Executed(s, e), (s, ce) => ((MainWindow)s).ComLayerHandler_CanExecute(s, ce)));
            CommandManager.RegisterClassCommandBinding(typeof(MainWindow), new CommandBinding(FullScreen, (s, e) => ((MainWindow)s).FullScreenHandler_Executed(s, e), (s, ce) => ((MainWindow)s).FullScreenHandler_CanExecute(s, ce)));

            
        }

        /// <summary>
        /// ExecutedRoutedEventArgs derives from RoutedEventArgs, so the command can reuse the
        /// button's click logic unchanged, including setting Handled.
        /// </summary>
        private void HelpCommHandler_Executed(object s, ExecutedRoutedEventArgs e)
        {
            ButtonHelpCommMain_Click(s, e);
        }

        /// <summary>
        /// Runs inside the constructor after InitializeComponent; Window_Loaded later depends on
        /// the shared pages, objGlobalDPLink and objWinRegAccess set up here.
        /// </summary>
        private void LoadConstructor()
        {
            bwObserver = new BackgroundworkerObserver();
            winObserver = new WindowObserver();

            // Only the first window creates these; later windows reuse the static instances.
            if (Reporterpage == null)
            {
                Reporterpage = new VDTReporter();
            }
            if (ServiceDispatcherpage== null)
            {
                ServiceDispatcherpage = new VDTDispatcherService();
            }

            objGlobalDPLink = new Global();

            // Sets Left, Top, size and state before the window is shown, and creates
            // objWinRegAccess, which RecoverGrid uses later.
            RecoverLastWindowLoaction();
            
            _vm = new ViewModel();
            DataContext = _vm;

            // The title shown is bound through the view model, so changes raised by Global are
            // copied into AppTitle; the literal set just after is the start value until the first
            // change.
            objGlobalDPLink.WindowTitleChanged += new RoutedEventHandler(GlobalDPLink_WindowTitleChanged);

            _vm.AppTitle = "CallaRel";

            // Home clicks raised through Global and the trace button inside CommunicationControl
            // both end in handlers of this window.
            objGlobalDPLink.HomeClick += new RoutedEventHandler(HomeButton_Click);
            CommunicationControl.TraceButton.Click += new RoutedEventHandler(TraceButton_Click);

            // Raises the priority of the calling thread, the UI thread here; StayAwake is cleared
            // again at the end of Window_Closing.
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            StayAwake.SetStayAwake();
   
        }

        /// <summary>
        /// Handles an argument list delivered while the window already runs: it applies the same
        /// file rules as CheckCommandLineParams, then shows, restores and activates the window.
        /// </summary>
        public void NewCommandLineParameters(IList<string> args)

        {

            try

            {

                if (args != null)

                {

                    List<string> myList = args.ToList();



                    // A list of one element is ignored, matching the layout of GetCommandLineArgs,
                    // where the first element is the executable; with two or more every element is
                    // tested, and a non-file element simply matches no branch.
                    if (myList != null && myList.Count > 1)

                    {

                        bool bNavigateToagainMainPage = false;



                        foreach (string fileName in myList)

                        {

                            // The extension test lower-cases the extension, so "A.ECU" and "a.ecu"
                            // both match; each report file gets its own CreateReport call with a
                            // one-element list.
                            if (File.Exists(fileName) && Path.GetExtension(fileName).ToString().ToLower() == ".ecu")

                            {

                                List<string> stringList = new List<string>();

                                stringList.Add(fileName);

                                Reporterpage.CreateReport(stringList);

                                bNavigateToagainMainPage = true;

                            }

                            else if (File.Exists(fileName) && Path.GetExtension(fileName).ToString().ToLower() == ".alc")

                            {

                                // Settings and download pages are navigated to at once inside the
                                // loop, so with several files the last navigation wins, and any
                                // report file moves the frame to the report page after the loop.
                                ALCFileCommandLineParams(fileName);

                            }

                            else if (File.Exists(fileName) && Path.GetExtension(fileName).ToString().ToLower() == ".afc")

                            {

                                AFCFileCommandLineParams(fileName);

                            }

                        }



                        if (bNavigateToagainMainPage)

                        {

                            MainFrame.Navigate(Reporterpage);

                        }



                        // Only when files were passed: an empty or one-element list leaves
                        // visibility, state and focus untouched.
                        if (!this.IsVisible)

                            this.Show();



                        if (this.WindowState == WindowState.Minimized)

                            this.WindowState = WindowState.Normal;



                        // According to some sources these steps gurantee that an app will be brought to foreground.

                        this.Activate();

                        this.Topmost = true;

                        this.Topmost = false;

                        this.Focus();

                    }

                }

            }

            catch (Exception ex)

            {

                // Unlike CheckCommandLineParams, errors here are also shown to the user with
                // message and stack trace.
                Logger objLogger = new Logger();

                objLogger.Log(ex);

                System.Windows.MessageBox.Show(ex.Message + ex.StackTrace);

            }

        }



        /// <summary>
        /// Event handler listener for changed on the windows title.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GlobalDPLink_WindowTitleChanged(object sender, RoutedEventArgs e)
        {
            _vm.AppTitle = objGlobalDPLink.WindowTitle;
        }

        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Order matters: frames receive their pages first, RecoverGrid runs once the panel has
        /// actual sizes, and command-line files may then navigate away from the dispatcher page;
        /// any exception skips all later steps.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                objTraceWindow = new VDTTRacer();
                TraceFrame.Navigate(objTraceWindow);
                // Passed by ref, so the dispatcher works on the same shared report and service
                // page instances.
                objDispatcher = new VDTDispatcher(ref Reporterpage, ref ServiceDispatcherpage);

                MainFrame.Navigate(objDispatcher);

                // Runs before objHelp exists, so restoring the help column does not touch the help
                // page.
                RecoverGrid();

                CheckCommandLineParams();

                objAppInfo = new CApplicationInformation();

                ((SettingsDPLink)Resources["SettingsLink"]).SettingsChangedFlag = false;

                // The help page is created last; until then the help handlers skip navigation
                // because objHelp is null.
                objHelp = new VDTHelp();

                HelpFrame.Navigate(objHelp);
            }
            catch (Exception ex)
            {
                Logger objLogger = new Logger();
                objLogger.Log(ex);

                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Environment.GetCommandLineArgs puts the executable path first; it fails the extension
        /// tests, so only real arguments have effect. Errors are only logged here.
        /// </summary>
        private void CheckCommandLineParams()
        {
            string[] arguments = Environment.GetCommandLineArgs();

            try
            {
                List<string> myList = arguments.ToList();

                if (myList != null && myList.Count > 1)
                {
                    bool bNavigateToagainMainPage = false;

                    foreach (string fileName in myList)
                    {
                        if (File.Exists(fileName) && Path.GetExtension(fileName).ToString().ToLower() == ".ecu")
                        {
                            List<string> stringList = new List<string>();
                            stringList.Add(fileName);
                            Reporterpage.CreateReport(stringList);

                            bNavigateToagainMainPage = true;
                        }
                        else if (File.Exists(fileName) && Path.GetExtension(fileName).ToString().ToLower() == ".alc")
                        {
                            ALCFileCommandLineParams(fileName);
                        }
                        else if (File.Exists(fileName) && Path.GetExtension(fileName).ToString().ToLower() == ".afc")
                        {
                            AFCFileCommandLineParams(fileName);
                        }
                    }

                    if (bNavigateToagainMainPage)
                    {
                        MainFrame.Navigate(Reporterpage);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger objLogger = new Logger();
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Navigates to the settings page first and hands it the licence file afterwards.
        /// </summary>
        private void ALCFileCommandLineParams(string Filename)
        {
            VDTSettings objSettings = new VDTSettings();
            MainFrame.Navigate(objSettings);

            objSettings.SetLicenceFile(Filename);
        }

        /// <summary>
        /// Hands the container file to the download page before navigating to it.
        /// </summary>
        private void AFCFileCommandLineParams(string filename)
        {
            VDTDownloadECUIdentification objDL = new VDTDownloadECUIdentification();

            objDL.SetFlashContainer(filename);

            MainFrame.Navigate(objDL);
        }
        #region Toggle Help Frame

        #region Collapse

        /// <summary>
        /// All CanExecute handlers in this file always allow their command; the Executed handlers
        /// check state themselves.
        /// </summary>
        private void HelpFrameToggleHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Unlike the collapse button, the command navigates the help page even when the frame is
        /// about to collapse, then flips the state.
        /// </summary>
        private void HelpFrameToggleHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (objHelp!=null)
            {
                objHelp.NavigateToActHelp();
            }
            CollapseHelpFrame(!bCollapseHelpFrame);
            e.Handled = true;
        }

        /// <summary>
        /// The help page is refreshed only when the frame is collapsed and is about to open.
        /// </summary>
        private void HelpFrameCollapseButton_Click(object sender, RoutedEventArgs e)
        {
            if (objHelp != null && bCollapseHelpFrame)
            {
                objHelp.NavigateToActHelp();
            }
            CollapseHelpFrame(!bCollapseHelpFrame);
            e.Handled = true;
        }

        #endregion

        #region Minus

        private void HelpFrameMinusHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// While help is collapsed the minus button is disabled, so the command opens the frame
        /// instead of resizing; Handled is set only on that path.
        /// </summary>
        private void HelpFrameMinusHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (HelpFrameMinusButton.IsEnabled)
            {
                HelpFrameMinus();
            }
            else
            {
                CollapseHelpFrame(!bCollapseHelpFrame);
                e.Handled = true;
            }
        }

        private void HelpFrameMinusButton_Click(object sender, RoutedEventArgs e)
        {
            HelpFrameMinus();
        }

        /// <summary>
        /// Widens the help column by moving SteppWidth star units from the main column. Example:
        /// main 50*, MinWidth 45, step 10 gives 40, which is at most 45, so only 5 moves and main
        /// ends at 45* while help gains 5*.
        /// </summary>
        private void HelpFrameMinus()
        {
            // The splitter is widened first so it is grabbable again after a resize.
            SetBigColumeSplitter();

            GridLength LengthHelp = new GridLength(ColumnHelpFrame.Width.Value + SteppWidth, GridUnitType.Star);
            GridLength LengthApplication = new GridLength(ColumnMasterFrame.Width.Value - SteppWidth, GridUnitType.Star);

            if (LengthApplication.Value <= ColumnMasterFrame.MinWidth)
            {
                double dMem = ColumnMasterFrame.Width.Value - ColumnMasterFrame.MinWidth;
                LengthHelp = new GridLength(ColumnHelpFrame.Width.Value + dMem, GridUnitType.Star);
                LengthApplication = new GridLength(ColumnMasterFrame.Width.Value - dMem, GridUnitType.Star);
                ColumnHelpFrame.Width = LengthHelp;
                ColumnMasterFrame.Width = LengthApplication;
            }
            else
            {
                ColumnHelpFrame.Width = LengthHelp;
                ColumnMasterFrame.Width = LengthApplication;
            }
        }

        #endregion

        #region Plus

        private void HelpFramePlusHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void HelpFramePlusHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (HelpFramePlusButton.IsEnabled)
            {
                HelpFramePlus();
            }
        }

        private void HelpFramePlusButton_Click(object sender, RoutedEventArgs e)
        {
            HelpFramePlus();
        }
        /// <summary>
        /// Narrows the help column by SteppWidth; a result of zero or less collapses the frame
        /// instead. Example: help 8* minus 10 gives -2, so CollapseHelpFrame(true) runs and the
        /// widths stay unchanged.
        /// </summary>
        private void HelpFramePlus()
        {
            GridLength LengthHelp = new GridLength(ColumnHelpFrame.Width.Value - SteppWidth, GridUnitType.Star);
            GridLength LengthApplication = new GridLength(ColumnMasterFrame.Width.Value + SteppWidth, GridUnitType.Star);

            if (LengthHelp.Value <= 0)
            {
                CollapseHelpFrame(true);
            }
            else
            {
                ColumnHelpFrame.Width = LengthHelp;
                ColumnMasterFrame.Width = LengthApplication;
                SetBigColumeSplitter();
            }
        }

        #endregion

        /// <summary>
        /// Collapsing measures the current split before zeroing the help column, and expanding
        /// rebuilds both widths from that factor. Both columns use star sizing, so only their ratio
        /// matters. Example: panel 1000 px, factor 0.66, collapsed splitter 1 gives main 660* and
        /// help 339*.
        /// </summary>
        private void CollapseHelpFrame(bool DoCollapse)
        {
            if (DoCollapse)
            {
                try
                {
                    // Save actual size
                    dLastColumnSplitFactor = ColumnMasterFrame.ActualWidth / MasterApplicationPanel.ActualWidth;

                    // Change Collumn sizes
                    ColumnHelpFrame.Width = new GridLength(0, GridUnitType.Star);
                    // 0* against 1* gives the whole width to the main column while the grid keeps
                    // the column definitions.
                    ColumnMasterFrame.Width = new GridLength(1, GridUnitType.Star);

                    // Buttons and the help frame are disabled while collapsed; the expand branch
                    // enables them again.
                    bCollapseHelpFrame = true;
                    HelpFrameMinusButton.IsEnabled = false;
                    HelpFramePlusButton.IsEnabled = false;
                    HelpFrame.IsEnabled = false;
                    SetSmallColumeSplitter();
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
            else
            {
                try
                {
                    // Change Collumn sizes
                    ColumnMasterFrame.Width = new GridLength(MasterApplicationPanel.ActualWidth * dLastColumnSplitFactor, GridUnitType.Star);
                    // The splitter width read here is still the small one, since
                    // SetBigColumeSplitter runs afterwards.
                    ColumnHelpFrame.Width = new GridLength(MasterApplicationPanel.ActualWidth - ColumnMasterFrame.Width.Value - ColumnSplitterFrame.Width.Value, GridUnitType.Star);

                    bCollapseHelpFrame = false;
                    HelpFrameMinusButton.IsEnabled = true;
                    HelpFramePlusButton.IsEnabled = true;
                    HelpFrame.IsEnabled = true;
                    SetBigColumeSplitter();
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
        }

        /// <summary>
        /// After a manual drag the collapse flag and buttons follow the width the user left: zero
        /// or less counts as collapsed.
        /// </summary>
        private void ApplicationSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (ColumnHelpFrame.Width.Value <= 0)
            {
                bCollapseHelpFrame = true;
                HelpFrameMinusButton.IsEnabled = false;
                HelpFramePlusButton.IsEnabled = false;
                SetSmallColumeSplitter();
            }
            else
            {
                bCollapseHelpFrame = false;
                HelpFrameMinusButton.IsEnabled = true;
                HelpFramePlusButton.IsEnabled = true;
                SetBigColumeSplitter();
            }
        }

        /// <summary>
        /// Widens the splitter under the mouse so a collapsed column can be dragged open.
        /// </summary>
        private void ApplicationSplitter_MouseEnter(object sender, MouseEventArgs e)
        {
            SetBigColumeSplitter();
        }

        /// <summary>
        /// Leaving the splitter narrows it again only when the help frame is collapsed.
        /// </summary>
        private void ApplicationSplitter_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!bCollapseHelpFrame)
            {
                SetBigColumeSplitter();
            }
            else
            {
                SetSmallColumeSplitter();
            }
        }

        /// <summary>
        /// GridLength(5) is a pixel width; the big splitter is 5 px and focusable.
        /// </summary>
        private void SetBigColumeSplitter()
        {
            ColumnSplitterFrame.Width = new GridLength(5);
            ApplicationSplitter.Width = 5;
            ApplicationSplitter.Focusable = true;
        }

        /// <summary>
        /// Collapsed state keeps a 1 px splitter column, so the help column can still be reached by
        /// dragging.
        /// </summary>
        private void SetSmallColumeSplitter()
        {
            ColumnSplitterFrame.Width = new GridLength(1);
            ApplicationSplitter.Width = 1;
            ApplicationSplitter.Focusable = false;
        }

        #endregion

        #region Trace-Window

        #region Toggle

        private void TraceFrameToggleHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Same toggle as TraceButton_Click, reached through the command.
        /// </summary>
        private void TraceFrameToggleHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (bCollapseTraceFrame)
            {
                ToggleTraceFrame(false);
            }
            else
            {
                ToggleTraceFrame(true);
            }
        }

        #endregion

        #region Minus

        private void TraceFrameMinusHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Enlarges the trace row by SteppWidth taken from the main row, clamped at
        /// RowMasterFrame.MinHeight as in HelpFrameMinus; when the trace frame is collapsed it
        /// opens it instead.
        /// </summary>
        private void TraceFrameMinusHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!bCollapseTraceFrame)
            {
                SetBigRowSplitter();

                GridLength LengthTrace = new GridLength(RowTraceFrame.Height.Value + SteppWidth, GridUnitType.Star);
                GridLength LengthApplication = new GridLength(RowMasterFrame.Height.Value - SteppWidth, GridUnitType.Star);

                if (LengthApplication.Value <= RowMasterFrame.MinHeight)
                {
                    double dMem = RowMasterFrame.Height.Value - RowMasterFrame.MinHeight;
                    LengthTrace = new GridLength(RowTraceFrame.Height.Value + dMem, GridUnitType.Star);
                    LengthApplication = new GridLength(RowMasterFrame.Height.Value - dMem, GridUnitType.Star);
                    RowTraceFrame.Height = LengthTrace;
                    RowMasterFrame.Height = LengthApplication; 


                }
                else
                {
                    RowTraceFrame.Height = LengthTrace;
                    RowMasterFrame.Height = LengthApplication; 
                }

                e.Handled = true;
            }
            else
            {
                ToggleTraceFrame(false);
            }
        }

        #endregion

        #region Plus

        private void TraceFramePlusHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Shrinks the trace row by SteppWidth, collapsing it once the result is 20 or less.
        /// Example: trace 25* minus 10 gives 15, so the row collapses; a collapsed row gives -10
        /// and stays collapsed.
        /// </summary>
        private void TraceFramePlusHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridLength LengthTrace = new GridLength(RowTraceFrame.Height.Value - SteppWidth, GridUnitType.Star);
            GridLength LengthApplication = new GridLength(RowMasterFrame.Height.Value + SteppWidth, GridUnitType.Star);

            if (LengthTrace.Value <= 20)
            {
                ToggleTraceFrame(true);
            }
            else
            {
                RowTraceFrame.Height = LengthTrace;
                RowMasterFrame.Height = LengthApplication;
                SetBigRowSplitter();
            }
        }
        #endregion

        /// <summary>
        /// Wired to the trace button of CommunicationControl in LoadConstructor.
        /// </summary>
        private void TraceButton_Click(object sender, RoutedEventArgs e)
        {
            if (bCollapseTraceFrame)
            {
                ToggleTraceFrame(false);
            }
            else
            {
                ToggleTraceFrame(true);
            }
        }

        /// <summary>
        /// Same scheme as CollapseHelpFrame for rows. Example: panel 800 px, factor 0.75 and a
        /// collapsed splitter of 0 give main 600* and trace 200*; the splitter height is read as
        /// ActualHeight, not Height.Value.
        /// </summary>
        private void ToggleTraceFrame(bool DoCollapse)
        {
            if (DoCollapse)
            {
                try
                {
                    // Save actual size
                    dLastRowSplitFactor = RowMasterFrame.ActualHeight / MasterApplicationPanel.ActualHeight;

                    // Change Collumn sizes
                    RowMasterFrame.Height = new GridLength(1, GridUnitType.Star);
                    RowTraceFrame.Height = new GridLength(0, GridUnitType.Star);

                    TraceFrame.IsEnabled = false;
                    bCollapseTraceFrame = true; 
                    SetSmallRowSplitter();
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
            else
            {
                try
                {
                    // Change Collumn sizes
                    double dSumHeight = MasterApplicationPanel.ActualHeight;
                    RowMasterFrame.Height = new GridLength(dSumHeight * dLastRowSplitFactor, GridUnitType.Star);
                    RowTraceFrame.Height = new GridLength(MasterApplicationPanel.ActualHeight - RowMasterFrame.Height.Value - RowSplitterFrame.ActualHeight, GridUnitType.Star);

                    bCollapseTraceFrame = false;
                    TraceFrame.IsEnabled = true;
                    SetBigRowSplitter();
                }
                catch (Exception ex)
                {
                    Logger objLogger = new Logger();
                    objLogger.Log(ex);
                }
            }
        }

        /// <summary>
        /// Rows use 5 px when open and 0 px when collapsed, so unlike the help column a collapsed
        /// trace row leaves no splitter to drag.
        /// </summary>
        private void SetBigRowSplitter()
        {
            RowSplitterFrame.Height = new GridLength(5);
            TraceSplitter.Height = 5;
            TraceSplitter.Focusable = false;
        }

        private void SetSmallRowSplitter()
        {
            RowSplitterFrame.Height = new GridLength(0);
            TraceSplitter.Height = 0;
            TraceSplitter.Focusable = false;
        }
        #endregion

        /// <summary>
        /// Click Handler to nagivate to main page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns the main frame to the dispatcher page; before Window_Loaded there is no page
            // to return to.
            if (objDispatcher != null)
            {
                MainFrame.Navigate(objDispatcher);
            }
        }

        
        /// <summary>
        /// Closing hanlder to write window size to registry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Geometry is saved first, while sizes and split values still describe the visible
            // layout; the close is never cancelled.
            WriteWindowToRegistry();

            // A new manager instance is asked to destroy all floating windows.
            ZenririxDiagnosticThemes.FloatingWindows.VDTFloatingWindowManager objFloatManager = new ZenririxDiagnosticThemes.FloatingWindows.VDTFloatingWindowManager();
            objFloatManager.DestroyAllWindows();

            // Display shutdown message
            this.Title = "Zenririx ALADIN is in ecu save shutdown mode";
            // Title, shutdown icon and minimizing mark the window as shutting down while the calls
            // below run.
            this.Icon = BitmapFrame.Create(Application.GetResourceStream(new Uri("Images/Shutdown.ico", UriKind.RelativeOrAbsolute)).Stream);
            this.WindowState = WindowState.Minimized;

            // Pumps pending window messages so the title, icon and state change can be processed
            // before the shutdown calls below.
            System.Windows.Forms.Application.DoEvents();

            // Communication is shut down before the background workers are killed and the
            // remaining windows closed.
            CommunicationControl.ShutDown();
                        
            bwObserver.KillAllWorkers();
            winObserver.CloseAllWindows();
            StayAwake.Clear();
        }

        /// <summary>
        /// Every value is written as text. Size, position and zoom use the en-US culture, so 1024.5
        /// is written with a dot; the split factors use the current culture, and RecoverGrid reads
        /// them back the same way.
        /// </summary>
        private void WriteWindowToRegistry()
        {
            
            try
            {
                // Both factors are pixel ratios, which CollapseHelpFrame and ToggleTraceFrame
                // multiply by the panel size again. Example: a 660 px part of a 1000 px panel
                // gives 0.66.
                dLastColumnSplitFactor = ColumnMasterFrame.ActualWidth / MasterApplicationPanel.ActualWidth;
                dLastRowSplitFactor = RowMasterFrame.ActualHeight / MasterApplicationPanel.ActualHeight;

                Size lastSize = new Size(this.Width, this.Height);
                double lastLocationLeft = this.Left;
                double lastLocatoinTop = this.Top;
                WindowState lastState = this.WindowState;
                double dZoomFactor = ZoomControlFactor.Zoom;

                #region Write last size and position to registry

                objWinRegAccess = new RegistryAccessClass();
                objWinRegAccess.SetRegistrySValue(lastSize.Width.ToString(new CultureInfo("en-US")), RegistryKeyWidth, RegistrySubKey, true, RegistryKeyBase.Local);
                objWinRegAccess.SetRegistrySValue(lastSize.Height.ToString(new CultureInfo("en-US")), RegistryKeyHeight, RegistrySubKey, true, RegistryKeyBase.Local);

                objWinRegAccess.SetRegistrySValue(lastLocationLeft.ToString(new CultureInfo("en-US")), RegistryKeyPosLeft, RegistrySubKey, true, RegistryKeyBase.Local);
                objWinRegAccess.SetRegistrySValue(lastLocatoinTop.ToString(new CultureInfo("en-US")), RegistryKeyPosTop, RegistrySubKey, true, RegistryKeyBase.Local);
                // WindowState and the two flags are stored through ToString, giving texts such as
                // "Maximized" or "True" that RecoverLastWindowLoaction and Convert.ToBoolean parse
                // back.
                objWinRegAccess.SetRegistrySValue(lastState.ToString(), RegistryKeyWindowState, RegistrySubKey, true, RegistryKeyBase.Local);

                objWinRegAccess.SetRegistrySValue(bCollapseHelpFrame.ToString(), RegistryKeyHelpCollapse, RegistrySubKey, true, RegistryKeyBase.Local);
                objWinRegAccess.SetRegistrySValue(bCollapseTraceFrame.ToString(), RegistryKeyTraceCollapse, RegistrySubKey, true, RegistryKeyBase.Local);

                objWinRegAccess.SetRegistrySValue(dLastColumnSplitFactor.ToString(), RegistryKeyHelpSplitFactor, RegistrySubKey, true, RegistryKeyBase.Local);
                objWinRegAccess.SetRegistrySValue(dLastRowSplitFactor.ToString(), RegistryKeyTraceSplitFactor, RegistrySubKey, true, RegistryKeyBase.Local);
                objWinRegAccess.SetRegistrySValue(dZoomFactor.ToString(new CultureInfo("en-US")), RegistryKeyZoomFactor, RegistrySubKey, true, RegistryKeyBase.Local);

                #endregion

            }
            catch (Exception ex)
            {
                Logger objLogger = new Logger();
                objLogger.Log(ex);
            }

        }

        /// <summary>
        /// Restores window geometry, falling back to maximized at 0,0 when any of the five values
        /// is missing, then clamps size and checks the origin against every screen.
        /// </summary>
        private void RecoverLastWindowLoaction()
        {
            try
            {
                // Window location and size
                String sValue1;
                String sValue2;
                String sValue3;
                String sValue4;
                String sValue5;


                // Kept in the field because RecoverGrid reads the remaining values with this same
                // object.
                objWinRegAccess = new RegistryAccessClass();

                sValue1 = objWinRegAccess.GetRegistrySValue(RegistryKeyWidth, RegistrySubKey, RegistryKeyBase.Local);
                sValue2 = objWinRegAccess.GetRegistrySValue(RegistryKeyHeight, RegistrySubKey, RegistryKeyBase.Local);
                sValue3 = objWinRegAccess.GetRegistrySValue(RegistryKeyPosLeft, RegistrySubKey, RegistryKeyBase.Local);
                sValue4 = objWinRegAccess.GetRegistrySValue(RegistryKeyPosTop, RegistrySubKey, RegistryKeyBase.Local);
                sValue5 = objWinRegAccess.GetRegistrySValue(RegistryKeyWindowState, RegistrySubKey, RegistryKeyBase.Local);

                // All five values must be present; a single Constants.strError result selects the
                // maximized fallback.
                if ((sValue2 != Constants.strError) && (sValue1 != Constants.strError) && (sValue3 != Constants.strError) && (sValue4 != Constants.strError) && (sValue5 != Constants.strError))
                {
                    Size lastSize = new Size(Convert.ToDouble(sValue1, new CultureInfo("en-US")), Convert.ToDouble(sValue2, new CultureInfo("en-US")));
                    double Xpos = Convert.ToDouble(sValue3, new CultureInfo("en-US"));
                    double Ypos = Convert.ToDouble(sValue4, new CultureInfo("en-US"));
                    WindowState lastState;


                    // The text comes from WindowState.ToString; any text not listed gives Normal.
                    switch (sValue5)
                    {
                        case "Maximized":
                            lastState = WindowState.Maximized;
                            break;
                        case "Minimized":
                            lastState = WindowState.Maximized;
                            break;
                        case "Normal":
                            lastState = WindowState.Normal;
                            break;
                        default:
                            lastState = WindowState.Normal;
                            break;
                    }

                    Left = Xpos;
                    Top = Ypos;
                    this.Width = lastSize.Width;
                    this.Height = lastSize.Height;
                    WindowState = lastState;
                }
                else
                {
                    Left = 0;
                    Top = 0;
                    WindowState = WindowState.Maximized;
                }

                // Sizes outside the accepted range get fixed defaults. Example: a stored width of
                // 3000 becomes 1024, a height of 50 becomes 786.
                if (this.Width < 100 || this.Width > 2500)
                {
                    this.Width = 1024;
                }

                if (this.Height < 100 || this.Height > 1400)
                {
                    this.Height = 786;
                }
                // Takes the smallest bounds over all screens, starting from 4000 high and 2000
                // wide. Example: screens 1920x1080 and 1280x1024 give width 1280 and height 1024.
                System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
                screenMaxHeight = 4000;
                screenMaxWidth = 2000;

                foreach (var item in screens)
                {
                    if (item.Bounds.Height < screenMaxHeight)
                        screenMaxHeight = item.Bounds.Height;
                    if (item.Bounds.Width < screenMaxWidth)
                        screenMaxWidth = item.Bounds.Width;

                }
                
                // bOnScreen turns true when the window origin lies inside the bounds of any
                // screen; it stays false when the origin is outside all of them, and false makes
                // the window reset to maximized at 0,0.
                bool bOnScreen = false;
                foreach (var item in screens)
                {
                    // The bounds test includes the right and bottom edges.
                    if (Left >= item.Bounds.Left && Left <= item.Bounds.Right && Top >= item.Bounds.Top && Top <= item.Bounds.Bottom)
                        bOnScreen = true;
                }

                if (!bOnScreen)
                {
                    // An origin off every screen falls back to the same maximized default used
                    // when registry values are missing.
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    Left = 0;
                    Top = 0;
                    WindowState = WindowState.Maximized;
                }
              
            }
            catch (Exception ex)
            {
                // Any failure while reading or parsing falls back to maximized at 0,0; a failure
                // of that fallback is only logged.
                Logger objLogger = new Logger();
                objLogger.Log(ex);

                try
                {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                Left = 0;
                Top = 0;
                WindowState = WindowState.Maximized;
                }
                catch (Exception ex1)
                {
                    objLogger.Log(ex1);
                }
            }
        }

        /// <summary>
        /// Restores the split factors, the collapse states of help and trace frame and the zoom from the registry.
        /// </summary>
        /// <note>
        /// Order of calls CollapseHelpFrame, ToggleTraceFrame must be as it is due to flags
        /// </note>
        private void RecoverGrid()
        {
            
            // Reads the help and trace values and the zoom with the registry object created by
            // RecoverLastWindowLoaction.
            try
            {
                string sValue1;
                string sValue2;
                string sValue3;
                string sValue4;
                string sValue5;

                sValue1 = objWinRegAccess.GetRegistrySValue(RegistryKeyHelpSplitFactor, RegistrySubKey, RegistryKeyBase.Local);
                sValue2 = objWinRegAccess.GetRegistrySValue(RegistryKeyHelpCollapse, RegistrySubKey, RegistryKeyBase.Local);
                sValue3 = objWinRegAccess.GetRegistrySValue(RegistryKeyTraceSplitFactor, RegistrySubKey, RegistryKeyBase.Local);
                sValue4 = objWinRegAccess.GetRegistrySValue(RegistryKeyTraceCollapse, RegistrySubKey, RegistryKeyBase.Local);
                sValue5 = objWinRegAccess.GetRegistrySValue(RegistryKeyZoomFactor, RegistrySubKey, RegistryKeyBase.Local);
                // With neither collapse flag stored, both frames start collapsed.
                bool bCollapseHelp = true;
                bool bCollapseTrace = true;

                // If either flag is stored, all five values are converted; a missing or malformed
                // one throws, and the catch then skips both collapse calls.
                if ((sValue2 != Constants.strError) || (sValue4 != Constants.strError))
                {
                    bCollapseHelp = Convert.ToBoolean(sValue2);
                    bCollapseTrace = Convert.ToBoolean(sValue4);

                    dLastColumnSplitFactor = Convert.ToDouble(sValue1);
                    dLastRowSplitFactor = Convert.ToDouble(sValue3);
                    double dZoom = Convert.ToDouble(sValue5, new CultureInfo("en-US"));

                    // The zoom is applied to the control and published through Global so pages can
                    // read it.
                    ZoomControlFactor.Zoom = dZoom;
                    objGlobalDPLink.ActualZoom = ZoomControlFactor.Zoom;
                }

                // Collapsing measures and overwrites dLastColumnSplitFactor from the current
                // layout, while expanding uses the factor loaded above.
                CollapseHelpFrame(bCollapseHelp);

                // Same rule for the trace row and dLastRowSplitFactor.
                ToggleTraceFrame(bCollapseTrace);
                
            }
            catch (Exception ex)
            {
                Logger objLogger = new Logger();
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Outside maximized state the window is limited to the smallest screen; a size below 100
        /// also jumps to that limit. Example: width 80 with screenMaxWidth 1280 becomes 1280.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState != WindowState.Maximized)
            {
                if (this.Width < 100 || this.Width > screenMaxWidth)
                {
                    this.Width = screenMaxWidth;
                }

                if (this.Height < 100 || this.Height > screenMaxHeight)
                {
                    this.Height = screenMaxHeight;
                }
            }

            // Close eventual open dropdown windows
            ZoomControlFactor.CloseWindow();
        }

        /// <summary>
        /// Moving the window closes any open zoom dropdown, as a resize does.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            ZoomControlFactor.CloseWindow();
        }

        private delegate void ArgsDelegate0();

        private void ZoomInHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ZoomOutHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Each zoom command changes the factor by 0.05; ZoomControlFactor_ZoomChanged then
        /// publishes the new value.
        /// </summary>
        private void ZoomInHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomControlFactor.Zoom = ZoomControlFactor.Zoom + 0.05;

            e.Handled = true;
        }

        private void ZoomOutHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ZoomControlFactor.Zoom = ZoomControlFactor.Zoom - 0.05;

            e.Handled = true;
        }

        /// <summary>
        /// Keeps Global.ActualZoom equal to the control's zoom after any change, whether from
        /// commands or the control.
        /// </summary>
        private void ZoomControlFactor_ZoomChanged(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.ActualZoom = ZoomControlFactor.Zoom;
        }

        #region COMLayer

        private void ComLayerHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Starts or stops the communication layer through CommunicationControl.
        /// </summary>
        private void ComLayerHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CommunicationControl.StartStopComLayer();
        }

        #endregion

        #region Fullscreen

        private void FullScreenHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void FullScreenHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SwitchFullScreenMode();
        }

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchFullScreenMode();
        }

        /// <summary>
        /// WindowStyle None marks full-screen mode. Entering sets Topmost and maximizes; leaving
        /// always returns to Normal with a border, whatever state the window had before.
        /// </summary>
        private void SwitchFullScreenMode()
        {

            if (WindowStyle != WindowStyle.None)
            {
                WindowStyle = WindowStyle.None;
                Topmost = true;
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
                WindowState = WindowState.Normal;
                Topmost = false;
            }
        }

        #endregion

        /// <summary>
        /// Publishes the page now shown in the main frame through Global.ActualPage.
        /// </summary>
        private void MainFrame_Navigated(object sender, NavigationEventArgs e)
        {
            try
            {
                objGlobalDPLink.ActualPage = e.Content;
            }
            catch (Exception ex)
            {
                Logger objLogger = new Logger();
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Points the help at a fixed page, refreshes the help frame if it exists and opens the
        /// frame only when collapsed, so it never collapses it.
        /// </summary>
        private void ButtonHelpCommMain_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.HelpPage = "COMTECH_Interfaces.html";
            if (objHelp != null)
            {
                objHelp.NavigateToActHelp();
            }
            if (bCollapseHelpFrame)
            {
                CollapseHelpFrame(!bCollapseHelpFrame);
            }
            e.Handled = true;
        }
    }
}
