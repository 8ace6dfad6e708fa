namespace CallaRel.Pages
{
    using System;
    using System.Resources;
    using System.Windows;
    using System.Windows.Navigation;
    using VDT.BasicApplicationLayer.IO.Logging;
    using VDT.Localization.Resources;
    using VDT.ApplicationFramework;
    using VDT.ApplicationFramework.CommunicationLayer;
    using VDT.DiagnosticLayer;
    using VDT.DiagnosticLayer.Defines;

    /// <summary>
    /// Interaction logic for RelaisTest.xaml Diagnostic page for Relais Test.
    /// </summary>
    public partial class VDTRelaisTest : VDTPage
    {
        /// <summary>
        /// The last connected ECU
        /// </summary>
        private ECUinformation objLastConnectedECU;

        /// <summary>
        /// The test control
        /// </summary>
        private VDTRelaisTestE200Control TheControlE200;

        /// <summary>
        /// The test control
        /// </summary>
        private VDTRelaisTestE200ConditionsControl TheConditionCheckE200;

        /// <summary>
        /// Final Text Control
        /// </summary>
        private VDTActuatorTestFineE200Control fineControl;

        /// <summary>
        /// Text: communication not started
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";

        /// <summary>
        /// Text: waiting for the ECU state
        /// </summary>
        private string TXTWaitForECU = "Warte auf ECU-Status";

        /// <summary>
        /// Text: no relais test available for this ECU
        /// </summary>
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist kein Relais-Test verfügbar.";

        /// <summary>
        /// Text: no relais test available for this semi-finished product
        /// </summary>
        private string TXTNoFunctionAvailableHalbzeug = "Für dieses halbzeug ist kein Relais-Test verfügbar.";

        /// <summary>
        /// Text: checking vehicle conditions
        /// </summary>
        private string TXTCheckConditions = "Prüfe Fahrzeugbedingungen für Relais-Test";

        /// <summary>
        /// Constructor
        /// </summary>
        public VDTRelaisTest()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the Loaded event of the VDTPage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Register Navigation Events / methods
            this.NavigationService.Navigating += this.NavigationService_Navigating;
            // Both handlers are attached on every Loaded and detached again in Unloaded.
            objGlobalDPLink.CommunicationChanged += this.objGlobalDPLink_CommunicationChanged;
            objGlobalDPLink.HomeClickRedirected += this.objGlobalDPLink_HomeClickRedirected;

            // Objects    
            this.GetMessageTexts();
            // The window title is shared through objGlobalDPLink, so this page overwrites whatever
            // title the previous page set.
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            // Navigation starts unlocked, and CheckCommunicationState below locks it again only
            // when it creates a test control or finds one still running.
            this.EnableNavigation();

            // Init the Control
            this.CheckCommunicationState();
        }

        /// <summary>
        /// Handles the Unloaded event of the VDTPage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the page resets a running test, stops the condition check and unlocks
            // navigation, so no relay output is left driven after the page is gone.
            objGlobalDPLink.CommunicationChanged -= this.objGlobalDPLink_CommunicationChanged;
            objGlobalDPLink.HomeClickRedirected -= this.objGlobalDPLink_HomeClickRedirected;
            this.HideRelaisTestControl();
        }

        #region Message Text
        /// <summary>
        /// Set Texts of Actuatic Test Control
        /// </summary>
        private void GetMessageTexts()
        {
            // The built-in German strings stay as fallbacks only until this runs. GetString
            // returns null for a missing key, and that null then replaces the fallback.
            ResourceManager ressourcemanager = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            this.TXTComNotStarted = ressourcemanager.GetString("ComNotStarted"); // "Die Kommunikation ist nicht gestartet";
            this.TXTWaitForECU = ressourcemanager.GetString("ComWaitStatus"); // "Warte auf ECU-Status";
            this.TXTNoFunctionAvailable = ressourcemanager.GetString("RelayTest_NA"); // "Für diese Steuerung ist kein Relais-Test verfügbar";
            this.TXTCheckConditions = ressourcemanager.GetString("RelayTest_Cond"); // "Prüfe Fahrzeugbedingungen für Relais-Test";
            this.TXTNoFunctionAvailableHalbzeug = ressourcemanager.GetString("RelayTest_NoSupport"); // "Für dieses halbzeug ist kein Relais-Test verfügbar";
        }
        #endregion

        #region Communication State
        /// <summary>
        /// Checks the state of the communication.
        /// </summary>
        private void CheckCommunicationState()
        {
            // notStarted and NotAvailable are handled alike: there is nothing to test, so any
            // running test is torn down.
            if (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.notStarted ||
                VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.NotAvailable)
            {
                // not initialised
                this.ComChecker.Text = this.TXTComNotStarted;
                this.HideRelaisTestControl();
            }
            else if (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.ready)
            {
                // Communication works well
                if (this.objLastConnectedECU == null || (object)this.objLastConnectedECU != (object)VDTPage.objGlobalDPLink.CommunicationEcuInformation)
                {
                    // A different ECU object, compared by reference rather than by content, means
                    // the previous unit's controls no longer apply, so the grid is rebuilt from
                    // scratch.
                    this.FunctionsGrid.Children.Clear();

                    // Only the KWP2000_E200_CAN protocol has a relay test here, and every other
                    // protocol gets the not-available text.
                    if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.KWP2000_E200_CAN)
                    {
                        // Trim matters because the listed numbers are matched exactly, so a padded
                        // value such as " 56.3599.42" would otherwise slip past the block list.
                        string AktuellesHalbzeug = VDTPage.objGlobalDPLink.CommunicationEcuInformation.HalbzeugNummerE200.Trim();
                        // These part numbers are refused even though their protocol matches.
                        if (AktuellesHalbzeug == "56.3599.42" || AktuellesHalbzeug == "56.3600.42" || AktuellesHalbzeug == "68.0218.12"
                            || AktuellesHalbzeug == "68.0598.12" || AktuellesHalbzeug == "68.1300.11")
                        {
                            // objLastConnectedECU is not set on this path, so every later ready
                            // event re-runs the part number check and shows this text again.
                            this.ComChecker.Text = this.TXTNoFunctionAvailableHalbzeug;
                            this.HideRelaisTestControl();
                            return;
                        }
                        // The empty text is overwritten straight away by the condition prompt in
                        // CheckRelaisTestControlE200.
                        this.ComChecker.Text = "";
                        // init E200 relais test
                        this.CheckRelaisTestControlE200();
                        // The ECU is remembered only after the controls are built, so later ready
                        // events for the same unit take the "is running" branch instead of
                        // rebuilding.
                        this.objLastConnectedECU = VDTPage.objGlobalDPLink.CommunicationEcuInformation;
                    }
                    else
                    {
                        // objLastConnectedECU is left unset here as well, so the unsupported
                        // result is evaluated again on every ready event.
                        this.ComChecker.Text = this.TXTNoFunctionAvailable;
                        this.HideRelaisTestControl();
                    }
                }
                else
                {
                    // Is Running
                    if (this.TheControlE200 != null || this.TheConditionCheckE200 != null)
                    {
                        // While the condition check or the test is active, a repeated ready event
                        // only re-locks navigation and keeps the controls that are already there.
                        this.DisableNavigation();
                        return;
                    }
                }
            }
            else
            {
                // In any other state, such as connecting, the controls are kept only if the unit
                // is the one already set up, and the page otherwise waits.
                if (this.objLastConnectedECU == null || (object)this.objLastConnectedECU != (object)VDTPage.objGlobalDPLink.CommunicationEcuInformation)
                {
                    // wait for ECU-State
                    this.HideRelaisTestControl();
                    this.ComChecker.Text = this.TXTWaitForECU;
                }
                else
                {
                    // For the same unit the waiting text is cleared so the existing controls stay
                    // visible without a status line.
                    this.ComChecker.Text = "";
                }
            }
        }
        #endregion Communication State

        #region Delegate-Methods
        /// <summary>
        /// Handles the CommunicationChanged event of the objGlobalDPLink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            // The event can arrive many times for one unit, and CheckCommunicationState relies on
            // objLastConnectedECU to avoid rebuilding the controls each time.
            this.CheckCommunicationState();
        }

        /// <summary>
        /// Handles the Navigating event of the NavigationService.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigatingCancelEventArgs"/> instance containing the event data.</param>
        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            this.NavigationService.Navigating -= this.NavigationService_Navigating;
            // Any navigation away first resets the relay test so that outputs are not left active.
            if (this.TheControlE200 != null)
                this.TheControlE200.ResetTest();
        }

        /// <summary>
        /// Checks the relais test control e200.
        /// </summary>
        private void CheckRelaisTestControlE200()
        {
            // Hide Control for Communication Checker
            this.ComChecker.Text = TXTCheckConditions;
            // The status row is collapsed to zero height, which hides the "checking conditions"
            // text that was just set.
            this.ComCheckerRow.Height = new GridLength(0);

            // Create Relais Control
            this.TheConditionCheckE200 = new VDTRelaisTestE200ConditionsControl();
            // Confirming the conditions is the only path that moves the page from the condition
            // check to the actual relay test.
            this.TheConditionCheckE200.ConditionsConfirmed.Click += this.ConditionsConfirmed_Click;

            // Disable Navigation
            this.DisableNavigation();

            // Add Control
            this.FunctionsGrid.Children.Add(TheConditionCheckE200);
        }

        /// <summary>
        /// Handles the Click event of the ConditionsConfirmed control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ConditionsConfirmed_Click(object sender, RoutedEventArgs e)
        {
            // A failure while swapping controls is logged and not rethrown, so the page may be
            // left with the condition check and navigation still locked.
            try
            {
                // Disable Navigation
                this.DisableNavigation();

                // Create Relais Control
                this.TheControlE200 = new VDTRelaisTestE200Control();

                // Hide Control for Communication Checker
                this.ComCheckerRow.Height = new GridLength(0);

                // Reset Control
                this.FunctionsGrid.Children.Clear();

                // Add Control
                this.FunctionsGrid.Children.Add(TheControlE200);

                // The condition control's state machine is stopped before the reference is
                // dropped. Removing the control from the grid alone does not stop it.
                if (this.TheConditionCheckE200 != null)
                    this.TheConditionCheckE200.StopInternalStateMachine();
                this.TheConditionCheckE200 = null;
            }
            catch (Exception ex)
            {
                // The logger is a shared VDTPage member.
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Hides the relais test control.
        /// </summary>
        private void HideRelaisTestControl()
        {
            // This is the common teardown: it unlocks navigation, restores the status row and
            // removes every test control.
            this.EnableNavigation();
            this.objLastConnectedECU = null;
            // 30 matches the ComCheckerRow height in the XAML, so the status text is visible again
            // after teardown.
            this.ComCheckerRow.Height = new GridLength(30); // normal height for the checker text 
            this.FunctionsGrid.Children.Clear();

            // stop test
            if (this.TheControlE200 != null)
                this.TheControlE200.ResetTest();

            // cleanup
            this.TheControlE200 = null;

            // Both controls are stopped before their references are cleared, so no test keeps
            // running after it is unreachable.
            if (this.TheConditionCheckE200 != null)
                this.TheConditionCheckE200.StopInternalStateMachine();

            this.TheConditionCheckE200 = null;
            this.TheConditionCheckE200 = null;
        }
        #endregion Delegate-Methods

        #region Reimplement Navigation
        /// <summary>
        /// Handles the Click event of the NavigateHome control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // NavigateHomeAllowed is false while a test is locked. In that case Home does not
            // leave the page and shows the closing step instead.
            if (VDTPage.objGlobalDPLink.NavigateHomeAllowed)
            {
                this.HideRelaisTestControl();
                // Teardown runs before NavigateHome so the test is reset while this page still
                // owns it.
                VDTPage.objGlobalDPLink.NavigateHome();
            }
            else
            {
                // show user confirmation control
                this.ShowFinishControlviaGRS();
            }
        }

        /// <summary>
        /// Handles the HomeClickRedirected event of the objGlobalDPLink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void objGlobalDPLink_HomeClickRedirected(object sender, RoutedEventArgs e)
        {
            // show user confirmation control        
            this.ShowFinishControlviaGRS();
        }

        /// <summary>
        /// Disables the navigation.
        /// </summary>
        private void DisableNavigation()
        {
            // The local navigation control and the global home permission are always switched
            // together.
            this.NavControl.IsEnabled = false;
            VDTPage.objGlobalDPLink.NavigateHomeAllowed = false;
        }

        /// <summary>
        /// Enables the navigation.
        /// </summary>
        private void EnableNavigation()
        {
            this.NavControl.IsEnabled = true;
            // This mirrors DisableNavigation, and both flags must be restored, otherwise Home
            // stays redirected.
            VDTPage.objGlobalDPLink.NavigateHomeAllowed = true;
        }

        /// <summary>
        /// Show user confirmation control
        /// </summary>
        private void ShowFinishControlviaGRS()
        {
            // A new closing control is created on every call, so repeated Home clicks replace the
            // previous one.
            this.fineControl = new VDTActuatorTestFineE200Control();
            // Leaving the page is deferred until the closing control raises event_LeaveWindow.
            this.fineControl.event_LeaveWindow += new FineAktorTestEvent(this.fineControl_event_LeaveWindow);

            // Stop the actuator test control
            if (this.TheControlE200 != null)
                this.TheControlE200.ResetTest();

            // cleanup
            this.TheControlE200 = null;
            if (this.TheConditionCheckE200 != null)
                this.TheConditionCheckE200.StopInternalStateMachine();
            this.TheConditionCheckE200 = null;

            // Hide Checker text
            this.ComCheckerRow.Height = new GridLength(0);

            // Add the final resume control to the conrol of the page
            this.FunctionsGrid.Children.Clear();
            // Navigation stays locked at this point and is unlocked only in
            // fineControl_event_LeaveWindow.
            this.FunctionsGrid.Children.Add(this.fineControl);
        }

        /// <summary>
        /// Handles the event_LeaveWindow event of the fineControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void fineControl_event_LeaveWindow(object sender, EventArgs e)
        {
            // stop the control
            this.fineControl.StopInternalStateMachine();
            // The closing control's state machine is stopped before the reference is dropped so it
            // does not keep running after the page is left.
            this.fineControl = null;

            // Leave the page
            this.EnableNavigation();
            // Navigation is enabled first because NavigateHome checks NavigateHomeAllowed.
            VDTPage.objGlobalDPLink.NavigateHome();
        }
        #endregion
    }
}
