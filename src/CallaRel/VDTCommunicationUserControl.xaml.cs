/*
 * Shows the state of the diagnostic communication layer and the details of the ECUs it reports,
 * and lets the user start or stop communication, step through or switch ECUs and pick a protocol.
 * A long-running EndlessWorker owns a Communication object whose events arrive off the UI thread.
 * Each event is queued with Dispatcher.BeginInvoke into a Receive_ method that sets a dependency
 * property. Setters and change callbacks run the Visualisate methods, which restyle the controls
 * and copy the values into the static objGlobalDPLink. User commands run on lazily created
 * BackgroundWorkers, and a saved settings change stops and restarts communication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CallaRel.Pages;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Resources;
using System.ComponentModel;
using VDT.BasicApplicationLayer.IO.Logging;
using CallaRel.Pages;
using System.Windows.Resources;
using VDT.BasicApplicationLayer.Settings;
using VDT.BasicApplicationLayer.Threading;

namespace CallaRel
{
    public partial class VDTCommunicationUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static, so every instance of this control and any other code using the class share one
        /// Global object. The constructor replaces it on each construction.
        /// SetNewGlobalComVariables writes the current communication values into it,
        /// HomeButton_Click navigates through it, and its PageChanged event feeds ActualUserPage.
        /// </summary>
        public static VDT.ApplicationFramework.Global objGlobalDPLink = null;
        /// <summary>
        /// Created and started in UserControl_Loaded and kept for the life of the control. Its
        /// DoWork loop does not end on its own; it stops only when cancellation is requested on
        /// this worker.
        /// </summary>
        private BackgroundWorker EndlessWorker;

        #region strings
        /// <summary>
        /// These texts stay null until GetMessageTexts runs, which first happens in
        /// UserControl_Loaded. Any information text drawn before then, for example by the property
        /// sets in the constructor, uses null and shows an empty box.
        /// </summary>
        private string strTXTconnectTo;
        private string strTXTFatalError;
        private string strTXTNocommunication;
        private string strTXTcommunicationLayerBusy;
        private string strTXTuploadInProgress;
        private string strTXTdownloadInProgress;
        private string strTXTcommunicationLayerStartUp;
        private string strTXTRequestInProgress;

        #endregion

        #region variables
        // variables
        volatile object ActualUserPage = null;
        /// <summary>
        /// Receives EndlessWorker in UserControl_Loaded; nothing else in this class calls it.
        /// </summary>
        private BackgroundworkerObserver bwObserver;
        #endregion

        /// <summary>
        /// The property sets below each run the visualisation, so InitializeComponent must come
        /// first to create the named controls they write to.
        /// </summary>
        public VDTCommunicationUserControl()
        {
            InitializeComponent();

            // setting proterties
            ComunicationInformation = "";
            // Each of these sets runs the Visualisate methods straight away. ecuList is still null
            // while ecuInformation is set, so the ECU panel first takes its empty branch and shows
            // "0 of 0". The list then becomes an empty list rather than null.
            ecuInformation = new VDT.ApplicationFramework.CommunicationLayer.ECUinformation();
            CommunicationState = VDT.ApplicationFramework.CommunicationLayer.CommunicationState.noConnection;
            NrOfConnectedECUs = 0;
            NrOfAvailableECUs = 0;
            CommunicationProtocol = VDT.DiagnosticLayer.Defines.ComProtocolTyp.NONE;
            ecuList = new List<VDT.ApplicationFramework.CommunicationLayer.ECUinformation>();
            // Stays disabled until EndlessWorker reports progress 99, which happens once its
            // Communication object exists and has subscribed to its events.
            CommunicationButton.IsEnabled = false;

            // reate global object
            objGlobalDPLink = new VDT.ApplicationFramework.Global();
            // Keeps ActualUserPage in step with the page shown by the rest of the application.
            // EndlessWorker uses it to decide whether to poll the event memory.
            objGlobalDPLink.PageChanged += new RoutedEventHandler(objGlobalDPLink_PageChanged);
            // The two settings events work as a pair. CommunicationSetsChanged only marks that
            // something changed. CommunicationChangesSaved then restarts the communication once,
            // if a change was marked.
            Settings.Instance.AllSettings.Kommunikation.CommunicationChangesSaved += new CallaRelSetting.CommunicationChangesSavedEventHandler(Kommunikation_CommunicationChangesSaved);
            Settings.Instance.AllSettings.Kommunikation.CommunicationSetsChanged += new CallaRelSetting.CommunicationChangedEventHandler(Kommunikation_CommunicationSetsChanged);
        }
        /// <summary>
        /// Only reloads the localized texts into the fields. The information box keeps its old text
        /// until VisualisateComInfo runs again, for example on the next state or information
        /// change.
        /// </summary>
        public void ReloadTexts()
        {
            GetMessageTexts();
        }
        /// <summary>
        /// Runs when Global raises PageChanged and copies the current page object for the polling
        /// check in EndlessWorker_DoWork.
        /// </summary>
        void objGlobalDPLink_PageChanged(object sender, RoutedEventArgs e)
        {
            ActualUserPage = objGlobalDPLink.ActualPage;
        }

        #region configruation changes
        /// <summary>
        /// Set by CommunicationSetsChanged and cleared by the first CommunicationChangesSaved that
        /// follows. A save without a prior change does nothing.
        /// </summary>
        bool bSettingsChanged = false;
        /// <summary>
        /// Set when a restart is requested while StopComWorker is still running.
        /// StopComWorker_RunWorkerCompleted reads and clears it, then calls StartCom.
        /// </summary>
        bool bRestartAfterStop = false;
        void Kommunikation_CommunicationSetsChanged(object sender, EventArgs e)
        {
            bSettingsChanged = true;
        }
        void Kommunikation_CommunicationChangesSaved(object sender, EventArgs e)
        {
            // In stopped, noConnection, flashing or any error state, the flag is left set and
            // nothing is restarted. The same holds when no change was marked.
            if (bSettingsChanged == true)
            {
                bSettingsChanged = false; // disable flag, so only one com stop and start is called
                // check communication state and react on it
                if ((CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.idle) ||
                    (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting) ||
                    (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.uploadInProgress) ||
                    (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.downloadInProgress) ||
                    (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.requestInProgress) ||
                    (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.readProgrammingInfo))
                {
                    // Stop just starts its own BackgroundWorker and returns. While that worker is
                    // still busy, the start is left to its completion handler. If the start worker
                    // is still busy from an earlier call, this start is skipped without notice.
                    Stop();
                    // Runs Windows Forms message processing on the UI thread before the stop
                    // worker is checked.
                    System.Windows.Forms.Application.DoEvents();
                    if (StopComWorker != null && StopComWorker.IsBusy)
                    {
                        bRestartAfterStop = true;
                    }
                    else
                    {
                        StartCom();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs when the control is loaded. It starts the background loop, loads the localized
        /// texts, pushes the current values into the global object and redraws the information box.
        /// Any exception in these steps is logged, and the steps after it are skipped.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // WorkerReportsProgress and WorkerSupportsCancellation must be set before
                // RunWorkerAsync. Without the first, ReportProgress throws inside DoWork. Without
                // the second, cancellation cannot be requested.
                EndlessWorker = new BackgroundWorker();
                EndlessWorker.WorkerReportsProgress = true;
                EndlessWorker.WorkerSupportsCancellation = true;
                bwObserver = new BackgroundworkerObserver();
                bwObserver.AddBackgroundWorker(EndlessWorker);
                EndlessWorker.ProgressChanged += new ProgressChangedEventHandler(EndlessWorker_ProgressChanged);
                EndlessWorker.DoWork += new DoWorkEventHandler(EndlessWorker_DoWork);
                // The worker starts before the texts are loaded. Its ProgressChanged handler runs
                // on the UI thread, so it cannot run until this method returns.
                EndlessWorker.RunWorkerAsync();
                // Must come before VisualisateComInfo. Otherwise the information box would be
                // drawn with the null texts left from the constructor.
                GetMessageTexts();
                SetNewGlobalComVariables();
                VisualisateComInfo();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        /// <summary>
        /// Builds a ResourceManager for the Messages resources on each call and reads eight texts
        /// for the current UI culture. GetString returns null for a key it does not find, and that
        /// field then shows as empty text.
        /// </summary>
        void GetMessageTexts()
        {
            ResourceManager messages = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            strTXTconnectTo = messages.GetString("ComConnected");
            strTXTFatalError = messages.GetString("ComUnknownError");
            strTXTNocommunication = messages.GetString("ComNoCom");
            strTXTcommunicationLayerBusy = messages.GetString("ComCheck");
            strTXTuploadInProgress = messages.GetString("ComUpload");
            strTXTdownloadInProgress = messages.GetString("ComDownload");
            strTXTRequestInProgress = messages.GetString("ComRequest");
            strTXTcommunicationLayerStartUp = messages.GetString("ComInitialize");
        }
        #region DependecyPropertys

        #region CommunicationState

        /// <summary>
        /// The setter always calls DoVisual after SetValue. When the value really changes, the
        /// registered callback also runs the visualisation, so a real change is drawn twice.
        /// Changes that bypass this setter, such as bindings or direct SetValue calls, are drawn
        /// only through the callback.
        /// </summary>
        public VDT.ApplicationFramework.CommunicationLayer.CommunicationState CommunicationState
        {
            get { return (VDT.ApplicationFramework.CommunicationLayer.CommunicationState)GetValue(CommunicationStateProperty); }
            set { SetValue(CommunicationStateProperty, value); DoVisual(); }
        }

        // Using a DependencyProperty as the backing store for CommunicationState.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommunicationStateProperty =
            DependencyProperty.Register("CommunicationState", typeof(VDT.ApplicationFramework.CommunicationLayer.CommunicationState),
            typeof(VDTCommunicationUserControl), new PropertyMetadata(OnCommunicationStateChanged));

        #endregion

        #region CommunicationProtocol

        /// <summary>
        /// Same pattern as CommunicationState. The setter always runs DoVisual, so this is the only
        /// property here whose visualisation includes the protocol indicator on every set.
        /// </summary>
        public VDT.DiagnosticLayer.Defines.ComProtocolTyp CommunicationProtocol
        {
            get { return (VDT.DiagnosticLayer.Defines.ComProtocolTyp)GetValue(CommunicationProtocolProperty); }
            set { SetValue(CommunicationProtocolProperty, value); DoVisual(); }
        }

        // Using a DependencyProperty as the backing store for CommunicationProtocol.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommunicationProtocolProperty =
            DependencyProperty.Register("CommunicationProtocol", typeof(VDT.DiagnosticLayer.Defines.ComProtocolTyp),
            typeof(VDTCommunicationUserControl), new PropertyMetadata(OnCommunicationProtocolChanged));

        #endregion

        #region ComunicationInformation

        /// <summary>
        /// The registered name "CommunicationInformation" differs from the CLR property name
        /// ComunicationInformation. The text set here is shown only for states that
        /// VisualisateComInfo has no fixed message for.
        /// </summary>
        public string ComunicationInformation
        {
            get { return (string)GetValue(CommunicationInformationProperty); }
            set { SetValue(CommunicationInformationProperty, value); DoVisual(); }
        }

        // Using a DependencyProperty as the backing store for CommunicationInformation.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommunicationInformationProperty =
            DependencyProperty.Register("CommunicationInformation", typeof(string),
            typeof(VDTCommunicationUserControl), new PropertyMetadata(OnCommunicationInformationChanged));

        #endregion

        #region ecuInformation

        /// <summary>
        /// Unlike the state and protocol setters, this setter redraws only the ECU panel. The
        /// global object picks up the new value the next time VisualisateBallColor runs.
        /// </summary>
        public VDT.ApplicationFramework.CommunicationLayer.ECUinformation ecuInformation
        {
            get { return (VDT.ApplicationFramework.CommunicationLayer.ECUinformation)GetValue(ecuInformationProperty); }
            set { SetValue(ecuInformationProperty, value); VisualisateECUinformation(); }
        }

        // Using a DependencyProperty as the backing store for ecuInformation.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ecuInformationProperty =
            DependencyProperty.Register("ecuInformation", typeof(VDT.ApplicationFramework.CommunicationLayer.ECUinformation),
            typeof(VDTCommunicationUserControl), new PropertyMetadata(OnecuInformationChanged));

        #endregion

        #region ecuList

        /// <summary>
        /// The property holds the list reference itself. Setting the same list object again does
        /// not raise the change callback, but the setter still redraws the ECU panel.
        /// </summary>
        public List<VDT.ApplicationFramework.CommunicationLayer.ECUinformation> ecuList
        {
            get { return (List<VDT.ApplicationFramework.CommunicationLayer.ECUinformation>)GetValue(ecuListProperty); }
            set { SetValue(ecuListProperty, value); VisualisateECUinformation(); }
        }

        // Using a DependencyProperty as the backing store for ecuList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ecuListProperty =
            DependencyProperty.Register("ecuList", typeof(List<VDT.ApplicationFramework.CommunicationLayer.ECUinformation>),
            typeof(VDTCommunicationUserControl), new PropertyMetadata(OnecuListChanged));

        #endregion

        #region NrOfConnectedECUs

        /// <summary>
        /// Neither this setter nor its callback redraws anything. The value reaches objGlobalDPLink
        /// only through SetNewGlobalComVariables on the next ball colour update. NrOfAvailableECUs
        /// below works the same way.
        /// </summary>
        public int NrOfConnectedECUs
        {
            get { return (int)GetValue(NrOfConnectedECUsProperty); }
            set { SetValue(NrOfConnectedECUsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NrOfConnectedECUs.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NrOfConnectedECUsProperty =
            DependencyProperty.Register("NrOfConnectedECUs", typeof(int),
            typeof(VDTCommunicationUserControl), new PropertyMetadata(OnNrOfConnectedECUsChanged));

        #endregion

        #region NrOfAvailableECUs

        public int NrOfAvailableECUs
        {
            get { return (int)GetValue(NrOfAvailableECUsProperty); }
            set { SetValue(NrOfAvailableECUsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NrOfAvailableECUs.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NrOfAvailableECUsProperty =
            DependencyProperty.Register("NrOfAvailableECUs", typeof(int),
            typeof(VDTCommunicationUserControl), new PropertyMetadata(OnNrOfAvailableECUsChanged));
        #endregion

        #endregion

        #region dependency prop changed
        /// <summary>
        /// Runs only when SetValue stores a value that differs from the old one. It casts d to this
        /// control, so it assumes the property is set on an instance of this class. It does not
        /// call VisualisateProtocolControl, which the setter covers through DoVisual.
        /// </summary>
        public static void OnCommunicationStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((VDTCommunicationUserControl)d).VisualisateBallColor();
                ((VDTCommunicationUserControl)d).VisualisateComInfo();
                ((VDTCommunicationUserControl)d).VisualisateECUinformation();
                ((VDTCommunicationUserControl)d).VisualisateComButton();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// The only change callback that also refreshes the protocol indicator. A protocol change
        /// set without the CLR setter still updates the UDS, KWP and ISO flags.
        /// </summary>
        public static void OnCommunicationProtocolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((VDTCommunicationUserControl)d).VisualisateBallColor();
                ((VDTCommunicationUserControl)d).VisualisateComInfo();
                ((VDTCommunicationUserControl)d).VisualisateECUinformation();
                ((VDTCommunicationUserControl)d).VisualisateComButton();
                ((VDTCommunicationUserControl)d).VisualisateProtocolControl();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        public static void OnCommunicationInformationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((VDTCommunicationUserControl)d).VisualisateComInfo();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        public static void OnCommunicationTraceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((VDTCommunicationUserControl)d).VisualisateTrace();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        public static void OnecuInformationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((VDTCommunicationUserControl)d).VisualisateECUinformation();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        public static void OnecuListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((VDTCommunicationUserControl)d).VisualisateECUinformation();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        public static void OnNrOfConnectedECUsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static void OnNrOfAvailableECUsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Build the visualisation
        /// </summary>
        private void DoVisual()
        {
            // VisualisateBallColor runs first because it calls SetNewGlobalComVariables. The
            // global object is updated before the other panels redraw.
            VisualisateBallColor();
            VisualisateComInfo();
            VisualisateECUinformation();
            VisualisateComButton();
            VisualisateProtocolControl();
        }

        #region visualisation
        /// <summary>
        /// Picks one of four toggle styles from the state: green for flashing, idle and the
        /// transfer, request and programming-info states, and also for configurationError. Red is
        /// for transmissionError and unknownError, yellow for connecting, stopped and any unlisted
        /// state, and blue for noConnection. hardwareConflict keeps whatever style was set before.
        /// FindResource throws if a key is missing; the exception is logged and the style stays
        /// unchanged.
        /// </summary>
        private void VisualisateBallColor()
        {
            try
            {
                // Runs on every state, protocol, information and navigation update, so
                // objGlobalDPLink gets all six values each time the ball colour is refreshed.
                SetNewGlobalComVariables();
                if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.flashing)
                {
                    ZenririxBallButton.Style = FindResource("GreenToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.uploadInProgress)
                {
                    ZenririxBallButton.Style = FindResource("GreenToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.downloadInProgress)
                {
                    ZenririxBallButton.Style = FindResource("GreenToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.readProgrammingInfo)
                {
                    ZenririxBallButton.Style = FindResource("GreenToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.requestInProgress)
                {
                    ZenririxBallButton.Style = FindResource("GreenToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.configurationError)
                {
                    ZenririxBallButton.Style = FindResource("GreenToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.hardwareConflict)
                {
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.transmissionError)
                {
                    ZenririxBallButton.Style = FindResource("RedToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.idle)
                {
                    ZenririxBallButton.Style = FindResource("GreenToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
                {
                    ZenririxBallButton.Style = FindResource("YellowToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.stopped)
                {
                    ZenririxBallButton.Style = FindResource("YellowToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.noConnection)
                {
                    ZenririxBallButton.Style = FindResource("BlueToggelButton") as Style;
                }
                else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.unknownError)
                {
                    ZenririxBallButton.Style = FindResource("RedToggelButton") as Style;
                }
                else
                {
                    // States not listed end up yellow.
                    ZenririxBallButton.Style = FindResource("YellowToggelButton") as Style;
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// Change the text of info box
        /// </summary>
        private void VisualisateComInfo()
        {
            // Every branch reads the fields that GetMessageTexts filled. hardwareConflict leaves
            // the box unchanged, and states without a branch show the free text last received from
            // the communication layer.
            try
            {
                // The Home button is enabled again on every call and disabled only in the upload
                // and download branches below. After an upload, the next call with any other state
                // re-enables it.
                HomeButton.IsEnabled = true;
                // Cleared by progress 88 from EndlessWorker and set again by progress 77. While it
                // is false, the box keeps the fixed message from the 88 handler whatever the
                // state.
                if (bInfoTickerIsEnabled == true)
                {
                    if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.idle)
                    {
                        // The idle text is built as connect text, hardware text, two spaces and
                        // project text. Example: KWP2000 at baudrate 10400 appends " Baudrate:
                        // 10400". For UDS on DFI with TIMdata present, the whole text is rebuilt
                        // from connect text and hardware text with "  DIWA.6 " or "  DIWA.5 ", and
                        // the project text and baudrate are dropped.
                        string strInfo = strTXTconnectTo;
                        strInfo = strInfo + GetHardwareString() + "  " + GetProjektString();
                        if (ecuInformation.Protokoll == VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP2000)
                        {
                            strInfo = strInfo + " Baudrate: " + ecuInformation.KWPBaudrate;
                        }

                        if (ecuInformation.Protokoll == VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS &&
                            ecuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.DFI &&
                            ecuInformation.TIMdata != null)
                        {
                            // TIMdata is split on single spaces and the third token decides: "A B
                            // 6" gives "6", so DIWA.6; "A B 5" gives DIWA.5. With fewer than three
                            // tokens the index throws, and the catch below logs it and blanks the
                            // box.
                            if (ecuInformation.TIMdata.Split(' ')[2].Trim().ToLower() == "6")
                            {
                                strInfo = strTXTconnectTo + GetHardwareString() + "  DIWA.6 ";
                            }
                            else
                            {
                                strInfo = strTXTconnectTo + GetHardwareString() + "  DIWA.5 ";
                            }
                        }
                        CommunicationInformationBox.Text = strInfo;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.unknownError)
                    {
                        CommunicationInformationBox.Text = strTXTFatalError;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.noConnection)
                    {
                        CommunicationInformationBox.Text = strTXTNocommunication;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
                    {
                        CommunicationInformationBox.Text = strTXTcommunicationLayerBusy;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.configurationError)
                    {
                        // configurationError shows the same text as readProgrammingInfo and
                        // requestInProgress.
                        CommunicationInformationBox.Text = strTXTRequestInProgress;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.uploadInProgress)
                    {
                        CommunicationInformationBox.Text = strTXTuploadInProgress;
                        HomeButton.IsEnabled = false;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.downloadInProgress)
                    {
                        CommunicationInformationBox.Text = strTXTdownloadInProgress;
                        HomeButton.IsEnabled = false;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.stopped)
                    {
                        CommunicationInformationBox.Text = strTXTcommunicationLayerStartUp;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.readProgrammingInfo)
                    {
                        CommunicationInformationBox.Text = strTXTRequestInProgress;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.requestInProgress)
                    {
                        CommunicationInformationBox.Text = strTXTRequestInProgress;
                    }
                    else if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.hardwareConflict)
                    {
                    }
                    else
                    {
                        // Reached for flashing, transmissionError and any other state without its
                        // own branch. These show ComunicationInformation, the text from the last
                        // CommunicationInformationReceived event.
                        CommunicationInformationBox.Text = ComunicationInformation;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while building the text, such as a short TIMdata or a null
                // ecuInformation, leaves an empty information box rather than a partial one.
                new Logger().Log(ex);
                CommunicationInformationBox.Text = "";
            }
        }

        private void VisualisateTrace()
        {
            
        }

        /// <summary>
        /// Fills the ECU detail panel for the list entry at iActualShownECUNumber and sets which
        /// navigation and connect controls are usable. Later blocks override earlier ones, so the
        /// single-entry and non-idle checks have the final say over ConnectECU and SkipECUButton.
        /// </summary>
        private void VisualisateECUinformation()
        {
            try
            {
                if ((ecuList != null) &&
                         (ecuList.Count > 0))
                {
                    // The index is clamped to the list on every redraw, because the list can be
                    // replaced with a shorter one while an entry is shown. Example: index 4 with a
                    // new list of 3 entries falls back to 0, not to 2.
                    if (iActualShownECUNumber < 0)
                    {
                        iActualShownECUNumber = 0;
                    }
                    if (iActualShownECUNumber >= ecuList.Count)
                    {
                        iActualShownECUNumber = 0;
                    }

                    // All text fields below read from the shown list entry, not from
                    // ecuInformation. The one exception is the DFI/UDS project text.
                    TBhardware.Text = GetHardwareString(ecuList[iActualShownECUNumber].HardwareTyp);

                    if ((ecuList[iActualShownECUNumber].ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.DFI) &&
                        (ecuList[iActualShownECUNumber].Protokoll == VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS))
                    {
                        // This branch reads TIMdata from ecuInformation, the connected ECU, not
                        // from the shown list entry, and uses the same third-token rule as the
                        // information box. When that TIMdata is null, TBproject keeps the text it
                        // showed before.
                        if (ecuInformation.TIMdata != null)
                        {
                            if (ecuInformation.TIMdata.Split(' ')[2].Trim().ToLower() == "6")
                            {
                                TBproject.Text = "DIWA.6";
                            }
                            else
                            {
                                TBproject.Text = "DIWA.5";
                            }
                        }
                    }
                    else
                    {
                        TBproject.Text = GetProjektString(ecuList[iActualShownECUNumber].ProjektTyp, ecuList[iActualShownECUNumber].TIMdata);
                    }

                    if (ecuList[iActualShownECUNumber].Dataset != null)
                    {
                        TBdataset.Text = ecuList[iActualShownECUNumber].Dataset.ToString();
                    }
                    else
                    {
                        TBdataset.Text = "";
                    }
                    // For E200_ECU_LT, E200_ECU and FCV_05 the loader field shows
                    // SteuerungNummerE200 under the label "ECU. N°:". All other hardware shows
                    // Loader under "Loader:". The material field below uses the same hardware
                    // split.
                    if ((ecuList[iActualShownECUNumber].HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.E200_ECU_LT) ||
                        (ecuList[iActualShownECUNumber].HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.E200_ECU) ||
                        (ecuList[iActualShownECUNumber].HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.FCV_05))
                    {
                        if (ecuList[iActualShownECUNumber].SteuerungNummerE200 != null)
                        {
                            TBloader.Text = ecuList[iActualShownECUNumber].SteuerungNummerE200.ToString();
                        }
                        else
                        {
                            TBloader.Text = "";
                        }

                        LableLoader.Text = "ECU. N°:";
                    }
                    else
                    {
                        if (ecuList[iActualShownECUNumber].Loader != null)
                        {
                            TBloader.Text = ecuList[iActualShownECUNumber].Loader.ToString();
                        }
                        else
                        {
                            TBloader.Text = "";
                        }
                        LableLoader.Text = "Loader:";
                    }
                    if (ecuList[iActualShownECUNumber].Software != null)
                    {
                        TBSoftware.Text = ecuList[iActualShownECUNumber].Software.ToString();
                    }
                    else
                    {
                        TBSoftware.Text = "";
                    }
                    if (ecuList[iActualShownECUNumber].Seriennummer != null)
                    {
                        TBserial.Text = ecuList[iActualShownECUNumber].Seriennummer.ToString();
                    }
                    else
                    {
                        TBserial.Text = "";
                    }
                    if (ecuList[iActualShownECUNumber].SeriennummerUnit != null)
                    {
                        TBserialUnit.Text = ecuList[iActualShownECUNumber].SeriennummerUnit.ToString();
                    }
                    else
                    {
                        TBserialUnit.Text = "";
                    }
                    if (ecuList[iActualShownECUNumber].UnitModel != null)
                    {
                        TBUnitModel.Text = ecuList[iActualShownECUNumber].UnitModel.ToString();
                    }
                    else
                    {
                        TBUnitModel.Text = "";
                    }
                    // The event count is blank when it equals either i32NotAvailable or i32Error
                    // from the shared constants. Any other value, zero included, is shown as a
                    // number.
                    if ((ecuList[iActualShownECUNumber].NrOfEventMemEntries != VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable) &&
                        (ecuList[iActualShownECUNumber].NrOfEventMemEntries != VDT.BasicApplicationLayer.Defines.Constants.i32Error))
                    {
                        TBEventCounter.Text = ecuList[iActualShownECUNumber].NrOfEventMemEntries.ToString();
                    }
                    else
                    {
                        TBEventCounter.Text = "";
                    }
                    if ((ecuList[iActualShownECUNumber].HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.E200_ECU_LT) ||
                        (ecuList[iActualShownECUNumber].HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.E200_ECU) ||
                        (ecuList[iActualShownECUNumber].HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.FCV_05))
                    {
                        if (ecuList[iActualShownECUNumber].HalbzeugNummerE200 != null)
                        {
                            TBmaterial.Text = ecuList[iActualShownECUNumber].HalbzeugNummerE200.ToString();
                        }
                        else
                        {
                            TBmaterial.Text = "";
                        }
                    }
                    else
                    {
                        if (ecuList[iActualShownECUNumber].Sachnummer != null)
                        {
                            TBmaterial.Text = ecuList[iActualShownECUNumber].Sachnummer.ToString();
                        }
                        else
                        {
                            TBmaterial.Text = "";
                        }
                    }
                    // Shown 1-based: index 0 in a list of 3 entries reads "1 of 3", and the last
                    // one reads "3 of 3".
                    ECUListInformationBox.Text = (iActualShownECUNumber + 1).ToString() + " of " + ecuList.Count.ToString();
                    // An entry counts as active when its IFMobjID equals that of ecuInformation.
                    // The connect button is then hidden and a plain "Active" label is shown in its
                    // place; other entries get a visible Connect button.
                    if (ecuList[iActualShownECUNumber].IFMobjID == ecuInformation.IFMobjID)
                    {
                        ConnectECUText.Text = "Active";
                        ConnectECU.IsEnabled = false;
                        ConnectECU.Visibility = Visibility.Hidden;

                        ConnectECUPureText.Text = "Active";
                        ConnectECUPureText.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        ConnectECUText.Text = "Connect";
                        ConnectECUPureText.Text = "Connect";
                        ConnectECU.IsEnabled = true;
                        ConnectECU.Visibility = Visibility.Visible;
                        ConnectECUPureText.Visibility = Visibility.Hidden;
                    }
                    // With one entry there is nothing to step to or switch to. Navigation, skip
                    // and connect are disabled and the connect caption is cleared, even if that
                    // entry is the active one.
                    if (ecuList.Count == 1)
                    {
                        NextXXECUButton.IsEnabled = false;
                        PreviousECUButton.IsEnabled = false;
                        ConnectECU.IsEnabled = false;
                        ConnectECU.Visibility = Visibility.Hidden;
                        ConnectECUPureText.Visibility = Visibility.Hidden;
                        ConnectECUText.Text = "";
                        SkipECUButton.IsEnabled = false; 
                    }
                    else
                    {
                        NextXXECUButton.IsEnabled = true;
                        PreviousECUButton.IsEnabled = true;
                        SkipECUButton.IsEnabled = true;
                    }
                    // Outside idle no ECU may be connected or skipped, so connect and skip are
                    // turned off regardless of the choices above. Example: two entries while
                    // connecting makes ConnectECU visible first and then hides it here.
                    if (CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.idle)
                    {
                        ConnectECU.IsEnabled = false;
                        ConnectECU.Visibility = Visibility.Hidden;
                        ConnectECUPureText.Visibility = Visibility.Hidden;
                        SkipECUButton.IsEnabled = false;
                    }
                }
                else
                {
                    // Resetting to -1 marks that no entry is shown. The next button click first
                    // raises it to 0 before stepping.
                    iActualShownECUNumber = -1;
                    TBhardware.Text = "unknown";
                    TBproject.Text = "unknown";
                    TBloader.Text = "";
                    TBSoftware.Text = "";
                    TBdataset.Text = "";
                    TBserial.Text = "";
                    TBmaterial.Text = "";
                    TBserialUnit.Text = "";
                    TBUnitModel.Text = "";
                    TBEventCounter.Text = "";
                    ECUListInformationBox.Text = "0 of 0";
                    NextXXECUButton.IsEnabled = false;
                    PreviousECUButton.IsEnabled = false;
                    ConnectECU.IsEnabled = false;
                    ConnectECUText.Text = "";
                    ConnectECU.Visibility = Visibility.Hidden;
                    ConnectECUPureText.Visibility = Visibility.Hidden;
                    SkipECUButton.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                TBhardware.Text = "unknown";
                TBproject.Text = "unknown";
                TBloader.Text = "";
                TBSoftware.Text = "";
                TBdataset.Text = "";
                TBserial.Text = "";
                TBmaterial.Text = "";
                iActualShownECUNumber = -1;
                NextXXECUButton.IsEnabled = false;
                PreviousECUButton.IsEnabled = false;
                ConnectECU.IsEnabled = false;
                ConnectECUText.Text = "";
                ConnectECU.Visibility = Visibility.Hidden;
                ConnectECUPureText.Visibility = Visibility.Hidden;
                SkipECUButton.IsEnabled = false;
            }
        }
        /// <summary>
        /// Picks the start/stop icon from the state. Only transmissionError, stopped and
        /// noConnection show the play icon. All others, including states not listed, keep the
        /// default false and show pause.
        /// </summary>
        private void VisualisateComButton()
        {
            try
            {
                bool bPlayKnopf = false;
                switch (CommunicationState)
                {
                    case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting:
                        bPlayKnopf = false;
                        break;
                    case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.uploadInProgress:
                        bPlayKnopf = false;
                        break;
                    case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.downloadInProgress:
                        bPlayKnopf = false;
                        break;
                    case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.readProgrammingInfo:
                        bPlayKnopf = false;
                        break;
                    case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.transmissionError:
                        bPlayKnopf = true;
                        break;
                    case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.idle:
                        bPlayKnopf = false;
                        break;
                    case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.stopped:
                        bPlayKnopf = true;
                        break;
                    case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.noConnection:
                        bPlayKnopf = true;
                        break;
                    case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.unknownError:
                        bPlayKnopf = false;
                        break;
                    default:
                        break;
                };


                if (bPlayKnopf == true)
                {
                    PlayButtonImage.Source = FindResource("IconPlay") as ImageSource;
                }
                else
                {
                    PlayButtonImage.Source = FindResource("IconPause") as ImageSource;
                }

            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// All three protocol flags are cleared first, so at most one is set afterwards. For NONE
        /// or any other protocol all three stay off.
        /// </summary>
        private void VisualisateProtocolControl()
        {
            try
            {
                ProtocolViewer.UDSIsActive = false;
                ProtocolViewer.KWPIsActive = false;
                ProtocolViewer.ISOIsActive = false;

                if (CommunicationProtocol == VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP2000)
                {
                    ProtocolViewer.KWPIsActive = true;
                }
                if (CommunicationProtocol == VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS)
                {
                    ProtocolViewer.UDSIsActive = true;
                }
                if (CommunicationProtocol == VDT.DiagnosticLayer.Defines.ComProtocolTyp.ISO14229)
                {
                    ProtocolViewer.ISOIsActive = true;
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        #endregion

        /// <summary>
        /// Recreates the shared Global only if it is null. It then copies the state, protocol, both
        /// ECU counts, the ECU list and the current ECU into it. The list and ECU object are handed
        /// over as references, so Global sees the same instances this control holds.
        /// </summary>
        private void SetNewGlobalComVariables()
        {
            try
            {
                if (objGlobalDPLink == null)
                {
                    objGlobalDPLink = new VDT.ApplicationFramework.Global();
                }
                objGlobalDPLink.CommunicationState = CommunicationState;
                objGlobalDPLink.CommunicationProtocol = CommunicationProtocol;
                objGlobalDPLink.CommunicationNrOfConnectedECUs = NrOfConnectedECUs;
                objGlobalDPLink.CommunicationNrOfAvailableECUs = NrOfAvailableECUs;
                objGlobalDPLink.CommunicationEcuList = ecuList;
                objGlobalDPLink.CommunicationEcuInformation = ecuInformation;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        #region actual visualized ECU
        /// <summary>
        /// Index into ecuList of the entry shown in the detail panel; -1 means nothing is shown.
        /// Changed by the two navigation handlers and clamped or reset by
        /// VisualisateECUinformation.
        /// </summary>
        int iActualShownECUNumber = -1;

        /// <summary>
        /// Steps one entry back and wraps from the first entry to the last. The full DoVisual
        /// redraw also pushes the values to the global object again.
        /// </summary>
        private void PreviousECUButton_Click(object sender, RoutedEventArgs e)
        {
            if ((ecuList != null) && (ecuList.Count > 0))
            {
                if (iActualShownECUNumber < 0)
                {
                    iActualShownECUNumber = 0;
                }
                if (ecuList.Count == 1)
                {
                    iActualShownECUNumber = 0;
                }
                else
                {
                    // Example with 3 entries: index 0 becomes -1 and wraps to 2. An unset index -1
                    // is first raised to 0, so it also lands on 2.
                    iActualShownECUNumber--;
                    if (iActualShownECUNumber < 0)
                    {
                        iActualShownECUNumber = ecuList.Count - 1;
                    }
                }
            }
            else
            {
                iActualShownECUNumber = -1;
            }
            DoVisual();
        }

        /// <summary>
        /// Steps one entry forward and wraps from the last entry to the first, then redraws
        /// everything.
        /// </summary>
        private void NextXXECUButton_Click(object sender, RoutedEventArgs e)
        {
            if ((ecuList != null) && (ecuList.Count > 0))
            {
                if (iActualShownECUNumber < 0)
                {
                    iActualShownECUNumber = 0;
                }
                if (ecuList.Count == 1)
                {
                    iActualShownECUNumber = 0;
                }
                else
                {
                    // Example with 3 entries: index 2 becomes 3 and wraps to 0. An unset index -1
                    // is first raised to 0 and then stepped, so the first click shows the second
                    // entry, "2 of 3".
                    iActualShownECUNumber++;
                    if (iActualShownECUNumber >= ecuList.Count)
                    {
                        iActualShownECUNumber = 0;
                    }
                }
            }
            else
            {
                iActualShownECUNumber = -1;
            }
            DoVisual();
        }

        #endregion

        #region Community

        /// <summary>
        /// Runs on the EndlessWorker thread for the life of the control. It owns the one
        /// Communication object whose events feed this control, optionally starts communication,
        /// and then loops about every half second. The loop checks the version, polls the event
        /// memory on some pages and calls SetStayAwake. Exceptions inside the loop are logged per
        /// pass, so the loop carries on.
        /// </summary>
        private void EndlessWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Both events are raised outside the UI thread. Their handlers only queue work
                // onto the Dispatcher and never touch controls directly.
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunicator = new VDT.ApplicationFramework.CommunicationLayer.Communication();
                objCommunicator.CommunicationInformationReceived += new VDT.ApplicationFramework.CommunicationLayer.Communication.CommunicationInformationEventHandler(objCommunicator_CommunicationInformationReceived);
                objCommunicator.CommunicationStateChanged += new VDT.ApplicationFramework.CommunicationLayer.CommunicationStateEventHandler(objCommunicator_CommunicationStateChanged);

                BackgroundWorker worker = sender as BackgroundWorker;
                // ReportProgress values are used here as signals rather than percentages. 99
                // enables CommunicationButton, 88 hides the communication controls, and 77 shows
                // them again, all in EndlessWorker_ProgressChanged on the UI thread.
                worker.ReportProgress(99);
                bool bJavaVMState = false;

                // auto start communication after load
                if (Settings.Instance.AllSettings.Kommunikation.UseAutoComStart == true)
                {
                    // Reads the auto-start setting once, when the worker begins. A later change to
                    // that setting has no effect until the control is loaded again.
                    objCommunicator.StartCommunication();
                }

                // bJavaVMState starts as false, so a first "-1" answer reports 88 at once. A first
                // answer other than "-1" reports nothing, because the controls are already
                // visible. After that, only changes are reported: 88 when the answer becomes "-1",
                // and 77 when it stops being "-1".
                if (objCommunicator.GetVersionInfo(worker).Result.Trim() == "-1")
                {
                    if (bJavaVMState == false)
                    {
                        worker.ReportProgress(88);
                    }

                    bJavaVMState = true;
                }
                else
                {
                    if (bJavaVMState == true)
                    {
                        worker.ReportProgress(77);
                    }
                    bJavaVMState = false;
                }

                // iStayAwakeCounter starts above its limit, so SetStayAwake runs on the first
                // pass.
                int iDelayCounter = 0;
                int iStayAwakeCounter = 5000;

                while (true)
                {

                    try
                    {
                        // The cancellation check comes right after the sleep, so a cancel request
                        // is seen within about half a second. DoWork then returns without setting
                        // e.Cancel.
                        System.Threading.Thread.Sleep(500);
                        if (worker.CancellationPending == true)
                        {
                            return;
                        }

                        // The version check runs only when IsJobSynchFree is true, so it is
                        // skipped while a job is running. bJavaVMState then keeps its last value.
                        if (objCommunicator.IsJobSynchFree())
                        {
                            if (objCommunicator.GetVersionInfo(worker).Result.Trim() == "-1")
                            {
                                if (bJavaVMState == false)
                                {
                                    worker.ReportProgress(88);
                                }

                                bJavaVMState = true;
                            }
                            else
                            {
                                if (bJavaVMState == true)
                                {
                                    worker.ReportProgress(77);
                                }
                                bJavaVMState = false;
                            }
                        }

                        // Counts passes and acts when the count exceeds 10, so event polling is
                        // tried every eleventh pass, about every 5.5 seconds plus the time the
                        // work takes.
                        iDelayCounter = iDelayCounter + 1;
                        if (iDelayCounter > 10)
                        {
                            iDelayCounter = 0;
                            if (objCommunicator.IsJobSynchFree())
                            {
                                // Polls only while the page is a VDTDispatcher,
                                // VDTDispatcherService, VDTReporter or VDTSettings, compared by
                                // exact type. While ActualUserPage is still null, GetType throws.
                                // The inner catch logs it and the loop goes on without polling.
                                if (ActualUserPage.GetType() == typeof(VDTDispatcher) ||
                                    ActualUserPage.GetType() == typeof(VDTDispatcherService) ||
                                    ActualUserPage.GetType() == typeof(VDTReporter) ||
                                    ActualUserPage.GetType() == typeof(VDTSettings))
                                {
                                    objCommunicator.PollEventem(worker);
                                }
                            }
                        }

                        // After the first pass the counter resets to 0 and fires again when it
                        // passes 100. That is every 101 passes, about 50 seconds at 500 ms per
                        // pass.
                        iStayAwakeCounter = iStayAwakeCounter + 1;
                        if (iStayAwakeCounter > 100)
                        {
                            iStayAwakeCounter = 0;
                            VDT.ApplicationFramework.StayAwake.SetStayAwake();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging here rather than outside the loop keeps the worker running after
                        // a failed pass, such as a version query or a poll that throws.
                        new Logger().Log(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// BackgroundWorker raises ProgressChanged through the context that called RunWorkerAsync,
        /// here the UI thread, so controls can be changed directly. Values other than 99, 88 and 77
        /// are ignored.
        /// </summary>
        private void EndlessWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 99)
            {
                CommunicationButton.IsEnabled = true;
            }
            if (e.ProgressPercentage == 88)
            {
                // Hides start/stop, skip and the protocol selector and shrinks their columns to
                // zero width. It then writes a fixed message and stops state updates from
                // overwriting it by clearing bInfoTickerIsEnabled.
                CommunicationButton.Visibility = Visibility.Collapsed;
                SkipECUButton.Visibility = Visibility.Collapsed;
                ProtocolViewer.Visibility = Visibility.Collapsed;
                GridPlay.Width = new GridLength(0); 
                GridSkip.Width = new GridLength(0); 
                CommunicationInformationBox.Text = "No Zenririx Interface Manager Installation found!";
                bInfoTickerIsEnabled = false;
            }
            if (e.ProgressPercentage == 77)
            {
                // Undoes the 88 handler, setting both columns back to 20 and re-enabling the
                // information ticker. The box keeps its fixed message until the next state or
                // information change redraws it.
                CommunicationButton.Visibility = Visibility.Visible;
                SkipECUButton.Visibility = Visibility.Visible;
                ProtocolViewer.Visibility = Visibility.Visible;
                GridPlay.Width = new GridLength(20);
                GridSkip.Width = new GridLength(20); 
                bInfoTickerIsEnabled = true;
            }
        }

        /// <summary>
        /// Starts true so state texts are shown from the start. Only the 88 and 77 progress signals
        /// change it.
        /// </summary>
        bool bInfoTickerIsEnabled = true;

        /// <summary>
        /// Receive progress from communication layer
        /// Progress are CommunicationState, CommunicationInformation, ConnectedECUs and available ECUs
        /// This methode is running in a communication thread.
        /// Control settings need to switch the context to the UI thread if updates are necessary.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void objCommunicator_CommunicationStateChanged(object sender, VDT.ApplicationFramework.CommunicationLayer.StateEventArgs e)
        {
            // Queues six separate updates instead of one. Operations queued at the same priority
            // run in this order, so the state is applied first, with the old ECU list and
            // protocol. The protocol update comes last and its setter runs DoVisual, which pushes
            // the new counts, ECU and list to the global object in one final redraw.
            try
            {
                CommunicationStateDelegate del = new CommunicationStateDelegate(Receive_CommunicationState);
                object[] arg = { e.communicationState };
                // BeginInvoke returns at once, so this event handler does not wait for the UI
                // thread. The values are captured in the argument arrays when each call is queued.
                Dispatcher.BeginInvoke(del, arg);

                CommunicationNrOfConnectedECUsDelegate del1 = new CommunicationNrOfConnectedECUsDelegate(Receive_CommunicationNrOFConnectedECUs);
                arg = new object[] { e.NrOfConnectedECUs };
                Dispatcher.BeginInvoke(del1, arg);

                CommunicationNrOfAvailableECUsDelegate del2 = new CommunicationNrOfAvailableECUsDelegate(Receive_CommunicationNrOFAvailableECUs);
                arg = new object[] { e.NrOfAvailableECUs };
                Dispatcher.BeginInvoke(del2, arg);

                CommunicationECUinformationDelegate del3 = new CommunicationECUinformationDelegate(Receive_CommunicationECUinformation);
                arg = new object[] { e.ECUinfo };
                Dispatcher.BeginInvoke(del3, arg);

                CommunicationECUlistDelegate del4 = new CommunicationECUlistDelegate(Receive_CommunicationECUlist);
                arg = new object[] { e.ECUlist };
                Dispatcher.BeginInvoke(del4, arg);

                CommunicationProtocolDelegate del5 = new CommunicationProtocolDelegate(Receive_CommunicationProtcoll);
                arg = new object[] { e.Protocol };
                Dispatcher.BeginInvoke(del5, arg);
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// Receive Information events from communication layer
        /// This methode is running in a communication thread.
        /// Control settings need to switch the context to the UI thread if updates are necessary.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void objCommunicator_CommunicationInformationReceived(object sender, VDT.ApplicationFramework.CommunicationLayer.InformationEventArgs e)
        {
            try
            {
                // A single queued call. Receive_CommunicationInfo sets ComunicationInformation,
                // which shows in the box only for states without a fixed text.
                CommunicationInformationDelegate del = new CommunicationInformationDelegate(Receive_CommunicationInfo);
                object[] arg = { e.Info };
                Dispatcher.BeginInvoke(del, arg);
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        /// <summary>
        /// Receive comm state information, running in UI thread
        /// </summary>
        /// <param name="state"></param>
        private void Receive_CommunicationState(VDT.ApplicationFramework.CommunicationLayer.CommunicationState state)
        {
            try
            {
                // Runs on the UI thread through the Dispatcher, as do the other Receive_ methods.
                // The property setters may therefore update controls directly.
                CommunicationState = state;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// Receive comm info, running in UI thread
        /// </summary>
        /// <param name="info"></param>
        private void Receive_CommunicationInfo(string info)
        {
            try
            {
                ComunicationInformation = info;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// Receive nr of connected ECUs, running in UI thread
        /// </summary>
        /// <param name="connectedECUs"></param>
        private void Receive_CommunicationNrOFConnectedECUs(int connectedECUs)
        {
            try
            {
                NrOfConnectedECUs = connectedECUs;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// Receive nr of available ECUs, running in UI thread
        /// </summary>
        /// <param name="availableECUs"></param>
        private void Receive_CommunicationNrOFAvailableECUs(int availableECUs)
        {
            try
            {
                NrOfAvailableECUs = availableECUs;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// Receive ecu informations, running in UI thread
        /// </summary>
        /// <param name="ecuInfo"></param>
        private void Receive_CommunicationECUinformation(VDT.ApplicationFramework.CommunicationLayer.ECUinformation ecuInfo)
        {
            try
            {
                // Replacing ecuInformation changes which list entry counts as active, because the
                // panel compares IFMobjID with this object.
                ecuInformation = ecuInfo;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// Receive ecu list, running in UI thread
        /// </summary>
        /// <param name="ecuList"></param>
        private void Receive_CommunicationECUlist(List<VDT.ApplicationFramework.CommunicationLayer.ECUinformation> ecuList)
        {
            try
            {
                // The parameter hides the property, so this.ecuList is needed to set the property
                // rather than the parameter itself.
                this.ecuList = ecuList;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// Receive Protocol information, running in UI thread
        /// </summary>
        /// <param name="proto"></param>
        private void Receive_CommunicationProtcoll(VDT.DiagnosticLayer.Defines.ComProtocolTyp proto)
        {
            try
            {
                CommunicationProtocol = proto;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// The single start/stop button; the state decides whether it starts or stops.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            StartStopComLayer();
        }

        /// <summary>
        /// Stops in connecting, uploadInProgress, downloadInProgress, requestInProgress,
        /// readProgrammingInfo, flashing and idle, and starts in stopped and noConnection. Any
        /// other state, such as transmissionError, unknownError or configurationError, does
        /// nothing. Stop and StartCom only queue background work and return at once.
        /// </summary>
        public void StartStopComLayer()
        {
            switch (CommunicationState)
            {
                case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting:
                    Stop();
                    break;
                case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.uploadInProgress:
                    Stop();
                    break;
                case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.downloadInProgress:
                    Stop();
                    break;
                case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.requestInProgress:
                    Stop();
                    break;
                case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.readProgrammingInfo:
                    Stop();
                    break;
                case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.flashing:
                    Stop();
                    break;
                case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.idle:
                    Stop();
                    break;
                case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.stopped:
                    StartCom();
                    break;
                case VDT.ApplicationFramework.CommunicationLayer.CommunicationState.noConnection:
                    StartCom();
                    break;
                default:
                    break;
            };

        }

        /// <summary>
        /// Created on first use and reused after that, so its handlers are attached only once.
        /// </summary>
        BackgroundWorker StartComWorker = null;
        /// <summary>
        /// If a start is already running, the request is dropped without notice, which avoids the
        /// exception RunWorkerAsync throws on a busy worker. CommunicationButton stays disabled
        /// until RunWorkerCompleted runs on the UI thread.
        /// </summary>
        private void StartCom()
        {
            try
            {
                if (StartComWorker == null)
                {
                    StartComWorker = new BackgroundWorker();
                    StartComWorker.DoWork +=new DoWorkEventHandler(StartComWorker_DoWork);
                    StartComWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(StartComWorker_RunWorkerCompleted);
                }
                if (StartComWorker.IsBusy == false)
                {
                    CommunicationButton.IsEnabled = false;
                    StartComWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        void StartComWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CommunicationButton.IsEnabled = true;
        }
        /// <summary>
        /// Uses a new Communication object, not the one owned by EndlessWorker. State changes from
        /// the start reach this control only through the events on that object. Exceptions are
        /// logged here, so RunWorkerCompleted sees no error.
        /// </summary>
        void StartComWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunicator = new VDT.ApplicationFramework.CommunicationLayer.Communication();
                objCommunicator.StartCommunication();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        BackgroundWorker StopComWorker = null;
        /// <summary>
        /// Same pattern as StartCom: it creates the worker once, ignores requests while one is
        /// running and disables the button until completion.
        /// </summary>
        private void Stop()
        {
            try
            {
                if (StopComWorker == null)
                {
                    StopComWorker = new BackgroundWorker();
                    StopComWorker.DoWork += new DoWorkEventHandler(StopComWorker_DoWork);
                    StopComWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(StopComWorker_RunWorkerCompleted);
                }
                if (StopComWorker.IsBusy == false)
                {
                    CommunicationButton.IsEnabled = false;
                    StopComWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        /// <summary>
        /// Re-enables the button first. If a settings save asked for a restart while this stop was
        /// running, it clears the flag and starts again. StartCom then disables the button once
        /// more.
        /// </summary>
        void StopComWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CommunicationButton.IsEnabled = true;
            if (bRestartAfterStop)
            {
                bRestartAfterStop = false;
                StartCom();
            }
        }
        void StopComWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunicator = new VDT.ApplicationFramework.CommunicationLayer.Communication();
                objCommunicator.StopCommunication();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }


        /// <summary>
        /// Runs ECU switches one at a time. While a switch is running, SkipECUButton is disabled
        /// rather than CommunicationButton.
        /// </summary>
        BackgroundWorker SwitchWorker = null;

        private void NextECUButton_Click(object sender, RoutedEventArgs e)
        {
            // -1 asks SwitchWorker_DoWork for the parameterless SwicthECU, without naming a target
            // ECU.
            SwitchECU(-1);
        }

        private void ConnectECU_Click(object sender, RoutedEventArgs e)
        {
            // Needs a valid iActualShownECUNumber. VisualisateECUinformation makes the button
            // usable only when the list has more than one entry, the shown entry is not the active
            // one and the state is idle.
            SwitchECU(ecuList[iActualShownECUNumber].IFMobjID);
        }

        /// <summary>
        /// The target is passed to the worker as its argument, so a second click while a switch is
        /// running is dropped along with its target.
        /// </summary>
        private void SwitchECU(int toECU)
        {
            try
            {
                if (SwitchWorker == null)
                {
                    SwitchWorker = new BackgroundWorker();
                    SwitchWorker.DoWork += new DoWorkEventHandler(SwitchWorker_DoWork);
                    SwitchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SwitchWorker_RunWorkerCompleted);
                }
                if (SwitchWorker.IsBusy == false)
                {
                    SkipECUButton.IsEnabled = false;
                    SwitchWorker.RunWorkerAsync(toECU);
                }

            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        void SwitchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SkipECUButton.IsEnabled = true;
        }
        void SwitchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // e.Argument arrives as a boxed int from SwitchECU. -1 is the only value that
                // takes the parameterless path; any other value is passed on as an object ID.
                int iNextECU = (int)e.Argument;
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunicator = new VDT.ApplicationFramework.CommunicationLayer.Communication();
                if (iNextECU == -1)
                {
                    objCommunicator.SwicthECU();
                }
                else
                {
                    objCommunicator.SwicthECU(iNextECU);
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        /// <summary>
        /// Moves UDS to first priority by shifting the ones ahead of it down. Example: KWP, ISO,
        /// UDS becomes UDS, KWP, ISO. With KWP, UDS, ISO, the second check gives UDS, KWP, ISO. If
        /// UDS is already first, nothing changes. Nothing happens while the state is connecting.
        /// </summary>
        private void ProtocolViewer_UDSClick(object sender, RoutedEventArgs e)
        {
            ClearFocus();
            // only change when communication is NOT in connection state
            if (Settings.Instance.AllSettings.Kommunikation.ProtocolPriority3 == VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS && CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
            {
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority3 = Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2;
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2 = Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1;
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1 = VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS;
            }
            if (Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2 == VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS && CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
            {
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2 = Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1;
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1 = VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS;
            }

            // Restarts with the new order only if UDS is not already the active protocol. Clicking
            // the active protocol can still reorder the priorities without a restart.
            if (CommunicationProtocol != VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS && CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
            {
                SwitchProtocoll();
            }
        }

        /// <summary>
        /// Same reordering as the UDS handler, for KWP2000. Example: ISO, UDS, KWP becomes KWP,
        /// ISO, UDS, and a restart follows unless KWP2000 is already active.
        /// </summary>
        private void ProtocolViewer_KWPClick(object sender, RoutedEventArgs e)
        {
            ClearFocus();
            // only change when communication is NOT in connection state
            if (Settings.Instance.AllSettings.Kommunikation.ProtocolPriority3 == VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP2000 && CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
            {
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority3 = Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2;
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2 = Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1;
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1 = VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP2000;
            }
            if (Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2 == VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP2000 && CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
            {
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2 = Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1;
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1 = VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP2000;
            }

            if (CommunicationProtocol != VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP2000 && CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
            {
                SwitchProtocoll();
            }
        }

        /// <summary>
        /// Same reordering and restart rule for ISO14229.
        /// </summary>
        private void ProtocolViewer_ISOClick(object sender, RoutedEventArgs e)
        {
            ClearFocus();
            if (Settings.Instance.AllSettings.Kommunikation.ProtocolPriority3 == VDT.DiagnosticLayer.Defines.ComProtocolTyp.ISO14229 && CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
            {
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority3 = Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2;
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2 = Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1;
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1 = VDT.DiagnosticLayer.Defines.ComProtocolTyp.ISO14229;
            }
            if (Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2 == VDT.DiagnosticLayer.Defines.ComProtocolTyp.ISO14229 && CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
            {
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority2 = Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1;
                Settings.Instance.AllSettings.Kommunikation.ProtocolPriority1 = VDT.DiagnosticLayer.Defines.ComProtocolTyp.ISO14229;
            }

            if (CommunicationProtocol != VDT.DiagnosticLayer.Defines.ComProtocolTyp.ISO14229 && CommunicationState != VDT.ApplicationFramework.CommunicationLayer.CommunicationState.connecting)
            {
                SwitchProtocoll();
            }
        }

        BackgroundWorker SwitchProtocolWorker = null;
        /// <summary>
        /// Same single-run guard as StartCom and Stop. A protocol click while a switch is running
        /// still changes the priorities, but no second switch starts.
        /// </summary>
        private void SwitchProtocoll()
        {
            try
            {
                if (SwitchProtocolWorker == null)
                {
                    SwitchProtocolWorker = new BackgroundWorker();
                    SwitchProtocolWorker.DoWork += new DoWorkEventHandler(SwitchProtocolWorker_DoWork);
                    SwitchProtocolWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SwitchProtocolWorker_RunWorkerCompleted);
                }
                if (SwitchProtocolWorker.IsBusy == false)
                {
                    CommunicationButton.IsEnabled = false;
                    SwitchProtocolWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }
        void SwitchProtocolWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CommunicationButton.IsEnabled = true;
        }
        void SwitchProtocolWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Stop, DeleteProtocolFavorite and start run in that order on one new
                // Communication object. If any step throws, the remaining steps are skipped and
                // the exception is logged.
                VDT.ApplicationFramework.CommunicationLayer.Communication objCommunicator = new VDT.ApplicationFramework.CommunicationLayer.Communication();
                objCommunicator.StopCommunication();
                objCommunicator.DeleteProtocolFavorite();
                objCommunicator.StartCommunication();
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        #region focus
        /// <summary>
        /// Moves keyboard focus to ZenririxBallButton so the clicked protocol entry does not keep
        /// it.
        /// </summary>
        private void ClearFocus()
        {
            ZenririxBallButton.Focus();
        }
        #endregion

        /// <summary>
        /// Methode for closing the popup window when click outside of the popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Popup_Closed(object sender, EventArgs e)
        {
            // Unchecks the toggle when the popup closes, so its checked state matches the closed
            // popup.
            ZenririxBallButton.IsChecked = false;
        }

        /// <summary>
        /// Uses the project type and TIMdata of the connected ECU. The overload below takes values
        /// from any list entry; both call Transformer.GetProjektString.
        /// </summary>
        private string GetProjektString()
        {
            return GetProjektString(ecuInformation.ProjektTyp, ecuInformation.TIMdata);
        }
        private string GetProjektString(VDT.DiagnosticLayer.Defines.ProjectTyp projecttyp, string TIMdata)
        {
            return VDT.ApplicationFramework.CommunicationLayer.Transformer.GetProjektString(projecttyp, TIMdata);
        }

        /// <summary>
        /// Uses the hardware type of the connected ECU. The overload below is used for the shown
        /// list entry.
        /// </summary>
        private string GetHardwareString()
        {
            return GetHardwareString(ecuInformation.HardwareTyp);
        }
        private string GetHardwareString(VDT.DiagnosticLayer.Defines.ECUHardwareTyp hardware)
        {
            return VDT.ApplicationFramework.CommunicationLayer.Transformer.GetHardwareString(hardware);
        }
        #endregion

        /// <summary>
        /// Calls ShutDownLayer only while a download is running or the protocol is ISO14229. In all
        /// other cases the method does nothing, and it never touches EndlessWorker.
        /// </summary>
        public void ShutDown()
        {
            try
            {
                if (CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.downloadInProgress ||
                    CommunicationProtocol == VDT.DiagnosticLayer.Defines.ComProtocolTyp.ISO14229)
                {
                    VDT.ApplicationFramework.CommunicationLayer.Communication objCommunicator = new VDT.ApplicationFramework.CommunicationLayer.Communication();
                    objCommunicator.ShutDownLayer();
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
            }
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Navigation goes through the shared static Global object, not through this control.
            objGlobalDPLink.NavigateHome();
        }
    }
}
