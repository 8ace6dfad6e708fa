/*
 * Shows a braking test panel that matches the ECU the shared communication link is connected to.
 * On load the page fetches its localized messages, sets the window title and help page, subscribes
 * to communication changes and navigation, and runs CheckCommunicationState, which runs again on
 * every CommunicationChanged event. That method picks one of three panel controls by the ECU's
 * protocol and project type, keeps at most one of them in FunctionsGrid, and remembers the ECU it
 * was built for, so the same ECU does not cause a rebuild. The KWP and UDS panels report their
 * progress through state events that set ProgressBox text. Leaving the page by navigation or
 * unload stops the active panel's internal state machine through StopCommunicationLayer.
 */
#pragma warning disable 1591

namespace CallaRel.Pages
{
    using System.Diagnostics.CodeAnalysis;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using VDT.ApplicationFramework;
    using VDT.ApplicationFramework.CommunicationLayer;
    using VDT.DiagnosticLayer.Defines;
    using VDT.Localization.Resources;

    /// <summary>
    /// Interaktionslogik für VDTBrakingTest.xaml
    /// </summary>
    public partial class VDTBrakingTest : VDTPage
    {
        /// <summary>
        /// ECU information the current panel was built for, or null when no panel is shown.
        /// CheckCommunicationState compares it with != against the link's current ECU information,
        /// and while they match it leaves the running panel alone.
        /// </summary>
        private ECUinformation objLastConnectedECU;

        /// <summary>
        /// After CheckCommunicationState builds a panel, at most one of these three fields is
        /// non-null, because StopCommunicationLayer clears all three before a new panel is created.
        /// </summary>
        private VDTBrakingE200Control TheControlE200;
        private VDTBrakingKWPControl TheControlKWP;
        private VDTBrakingUDSControl TheControlUDS;

        /// <summary>
        /// Default texts, overwritten by GetMessageTexts on every load; ResourceManager.GetString
        /// returns null for a missing key, so a field can end up null.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist kein  Bremsgeber-Test verfügbar.";
        private string TXTreadEOL = "Prüfe EOL Konfiguration ...";
        private string TXTreadDataset = "Prüfe Datensatz Konfiguration ...";

        public VDTBrakingTest()
        {
            this.InitializeComponent();
        }

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Resetting these on every load makes the first check treat any connected ECU as
                // new and build a fresh panel.
                this.objLastConnectedECU = null;
                this.TheControlE200 = null;
                this.TheControlKWP = null;
                this.TheControlUDS = null;

                // Texts are loaded before CheckCommunicationState runs below, so its first message
                // is already localized.
                this.GetMessageTexts();

                VDTPage.objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
                this.HelpPage = "WindowServiceBraking.html";
                VDTPage.objGlobalDPLink.HelpPage = this.HelpPage;

                // Navigating fires before the page leaves, so the test is stopped even if Unloaded
                // comes late; the handler detaches itself then, and a repeated load adds it again.
                this.NavigationService.Navigating += this.NavigationService_Navigating;
                // Added here and removed in VDTPage_Unloaded, so each load and unload cycle leaves
                // the subscription balanced.
                VDTPage.objGlobalDPLink.CommunicationChanged += this.objGlobalDPLink_CommunicationChanged;

                // Run once now so the page reflects the state that already exists at load time,
                // without waiting for the next event.
                this.CheckCommunicationState();
            }
            catch (System.Exception VDTException)
            {
                // Any failure in setup is logged and not rethrown; the steps after the failing one
                // are skipped.
                objLogger.Log(VDTException);
            }
        }

        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps a late CommunicationChanged event from rebuilding a panel
            // after the page has gone.
            VDTPage.objGlobalDPLink.CommunicationChanged -= this.objGlobalDPLink_CommunicationChanged;
            this.StopCommunicationLayer();
        }

        private void GetMessageTexts()
        {
            // Looks up the Messages resources in the assembly that defines the Messages type,
            // using the current UI culture.
            ResourceManager manager = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);

            this.TXTComNotStarted = manager.GetString("ComNotStarted");
            this.TXTWaitForECU = manager.GetString("ComWaitStatus");
            this.TXTNoFunctionAvailable = manager.GetString("ComBrakingTestNA");
            this.TXTreadEOL = manager.GetString("ComCheckEOL");
            this.TXTreadDataset = manager.GetString("ComCheckDataset");
        }

        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            this.CheckCommunicationState();
        }

        private void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Detaching here is needed because Loaded attaches the handler again on each visit;
            // without it, handlers would pile up.
            this.NavigationService.Navigating -= this.NavigationService_Navigating;
            this.StopCommunicationLayer();
        }

        private void CheckCommunicationState()
        {
            try
            {
                // These three states all count as no active communication: the message is shown
                // and any panel is removed.
                if (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.STATE_NotStarted
                    || VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.STATE_Error
                    || VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.STATE_Stopped)
                {
                    this.ComChecker.Text = this.TXTComNotStarted;
                    this.HideBrakingTestControl();
                }
                else
                {
                    // A panel is rebuilt only when the ECU differs from the stored one; a repeated
                    // Started notification for the same ECU does nothing, so a running test keeps
                    // its state.
                    if (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.STATE_Started)
                    {
                        if (this.objLastConnectedECU == null || this.objLastConnectedECU != VDTPage.objGlobalDPLink.CommunicationEcuInformation)
                        {
                            // Clearing first keeps at most one panel in FunctionsGrid; the
                            // previous panel's state machine is stopped and its field cleared
                            // before the new panel is built.
                            this.StopCommunicationLayer();
                            this.FunctionsGrid.Children.Clear();

                            // Panel selection: KWP with TRS, SIP or TOS gives the KWP panel; E200
                            // with CI gives the E200 panel; UDS with TRS or ExtZF gives the UDS
                            // panel. Any other pair, for example UDS with SIP, shows the
                            // not-available text instead.
                            if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.KWP)
                            {
                                if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.TRS || VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.SIP || VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.TOS)
                                {
                                    this.ComChecker.Text = string.Empty;
                                    this.TheControlKWP = new VDTBrakingKWPControl();
                                    this.TheControlKWP.BrakingTest_StateChangedEvent += this.TheControlKWP_BrakingTest_StateChangedEvent;

                                    // Collapsing the message row to zero height hands its space to
                                    // the panel; HideBrakingTestControl sets it back to 30.
                                    this.ComCheckerRow.Height = new GridLength(0);
                                    this.FunctionsGrid.Children.Add(this.TheControlKWP);
                                    // The ECU is stored only when a panel was built. The
                                    // not-available branches call HideBrakingTestControl, which
                                    // sets it to null, so every later Started notification checks
                                    // the ECU again and shows the message again.
                                    this.objLastConnectedECU = VDTPage.objGlobalDPLink.CommunicationEcuInformation;
                                }
                                else
                                {
                                    this.ComChecker.Text = this.TXTNoFunctionAvailable;
                                    this.HideBrakingTestControl();
                                }
                            }
                            else if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.E200)
                            {
                                if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.CI)
                                {
                                    this.ComChecker.Text = string.Empty;
                                    // No state event is subscribed for the E200 panel, so
                                    // ProgressBox is not updated while it runs.
                                    this.TheControlE200 = new VDTBrakingE200Control();

                                    this.ComCheckerRow.Height = new GridLength(0);
                                    this.FunctionsGrid.Children.Add(this.TheControlE200);
                                    this.objLastConnectedECU = VDTPage.objGlobalDPLink.CommunicationEcuInformation;
                                }
                                else
                                {
                                    this.ComChecker.Text = this.TXTNoFunctionAvailable;
                                    this.HideBrakingTestControl();
                                }
                            }
                            else if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.UDS)
                            {
                                if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.TRS || VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.ExtZF)
                                {
                                    this.ComChecker.Text = string.Empty;
                                    this.TheControlUDS = new VDTBrakingUDSControl();
                                    this.TheControlUDS.BrakingTest_StateChangedEvent += this.TheControlUDS_BrakingTest_StateChangedEvent;

                                    this.ComCheckerRow.Height = new GridLength(0);
                                    this.FunctionsGrid.Children.Add(this.TheControlUDS);
                                    this.objLastConnectedECU = VDTPage.objGlobalDPLink.CommunicationEcuInformation;
                                }
                                else
                                {
                                    this.ComChecker.Text = this.TXTNoFunctionAvailable;
                                    this.HideBrakingTestControl();
                                }
                            }
                            else
                            {
                                this.ComChecker.Text = this.TXTNoFunctionAvailable;
                                this.HideBrakingTestControl();
                            }
                        }
                    }
                    else
                    {
                        // Reached for any state besides Started and the three stopped states. An
                        // unknown or changed ECU removes the panel and shows the wait text. If the
                        // ECU is the same, the panel stays and only the message is cleared.
                        if (this.objLastConnectedECU == null || this.objLastConnectedECU != VDTPage.objGlobalDPLink.CommunicationEcuInformation)
                        {
                            this.HideBrakingTestControl();
                            this.ComChecker.Text = this.TXTWaitForECU;
                        }
                        else
                        {
                            this.ComChecker.Text = string.Empty;
                        }
                    }
                }
            }
            catch (System.Exception VDTException)
            {
                objLogger.Log(VDTException);
            }
        }

        /// <summary>
        /// Maps the UDS panel's state to ProgressBox text: readEOL and readDataset show their check
        /// messages, while pollData and every other state clear the box.
        /// </summary>
        private void TheControlUDS_BrakingTest_StateChangedEvent(object sender, DigitalIO_StateChangedEvent e)
        {
            try
            {
                switch (e.State)
                {
                    case DigitalIOStates.pollData:
                        this.ProgressBox.Text = string.Empty;
                        break;

                    case DigitalIOStates.readEOL:
                        this.ProgressBox.Text = this.TXTreadEOL;
                        break;

                    case DigitalIOStates.readDataset:
                        this.ProgressBox.Text = this.TXTreadDataset;
                        break;

                    default:
                        this.ProgressBox.Text = string.Empty;
                        break;
                }
            }
            catch (System.Exception VDTException)
            {
                // On failure the exception is logged and the box is cleared, so no stale progress
                // text remains.
                objLogger.Log(VDTException);
                this.ProgressBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Same mapping as the UDS handler, applied to the KWP panel's state events.
        /// </summary>
        private void TheControlKWP_BrakingTest_StateChangedEvent(object sender, DigitalIO_StateChangedEvent e)
        {
            try
            {
                switch (e.State)
                {
                    case DigitalIOStates.pollData:
                        this.ProgressBox.Text = string.Empty;
                        break;

                    case DigitalIOStates.readEOL:
                        this.ProgressBox.Text = this.TXTreadEOL;
                        break;

                    case DigitalIOStates.readDataset:
                        this.ProgressBox.Text = this.TXTreadDataset;
                        break;

                    default:
                        this.ProgressBox.Text = string.Empty;
                        break;
                }
            }
            catch (System.Exception VDTException)
            {
                objLogger.Log(VDTException);
                this.ProgressBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Stops the state machine of whichever panel field is set, then clears all three fields.
        /// If a stop call throws, the exception is logged, and the later stops and the clearing of
        /// the fields are skipped.
        /// </summary>
        private void StopCommunicationLayer()
        {
            try
            {
                if (this.TheControlKWP != null)
                {
                    this.TheControlKWP.StopInternalStateMachine();
                }

                if (this.TheControlE200 != null)
                {
                    this.TheControlE200.StopInternalStateMachine();
                }

                if (this.TheControlUDS != null)
                {
                    this.TheControlUDS.StopInternalStateMachine();
                }

                this.TheControlKWP = null;
                this.TheControlE200 = null;
                this.TheControlUDS = null;
            }
            catch (System.Exception VDTException)
            {
                objLogger.Log(VDTException);
            }
        }

        /// <summary>
        /// Returns the page to message-only mode. It stops the panel, forgets the ECU so the next
        /// Started state builds a new panel, restores the 30-pixel message row and empties
        /// FunctionsGrid.
        /// </summary>
        private void HideBrakingTestControl()
        {
            try
            {
                this.StopCommunicationLayer();
                this.objLastConnectedECU = null;
                this.ComCheckerRow.Height = new GridLength(30);
                this.FunctionsGrid.Children.Clear();
            }
            catch (System.Exception VDTException)
            {
                objLogger.Log(VDTException);
            }
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Navigation goes through the shared link and not through this page's
            // NavigationService.
            objGlobalDPLink.NavigateHome();
        }
    }
}
#pragma warning restore 1591
