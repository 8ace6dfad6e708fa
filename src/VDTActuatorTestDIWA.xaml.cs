/*
 * Runs an actuator test page: when communication is up and an ECU is reported, it picks a test
 * flow from the ECU's protocol and project type. It first puts a vehicle-condition check control
 * into FunctionsGrid, and that control's ConditionsConfirmed button swaps in the matching KWP, UDS
 * or E200 test control. CheckCommunicationState is the hub, called on load and on each
 * CommunicationChanged event, and objLastConnectedECU records which ECU the grid was built for.
 * The teardown paths reset tests, stop state machines and drop references. In the E200 flow
 * navigation is disabled, so Home leads to a finish control whose LeaveWindow event re-enables
 * navigation and goes home.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using VDT.Localization;
using VDT.ApplicationFramework;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTActuatorTestDIWA.xaml
    /// </summary>
    public partial class VDTActuatorTestDIWA : VDTPage
    {
        /// <summary>
        /// ECU information the grid was last built for; set only when a test flow was started, and
        /// cleared by HideSolenoidTestControl so the next ECUavailable event builds the grid again.
        /// </summary>
        private VDT.ApplicationFramework.CommunicationLayer.ECUinformation objLastConnectedECU;
        /// <summary>
        /// At most one of these three test controls is in FunctionsGrid at a time; each is created
        /// only after its condition check is confirmed.
        /// </summary>
        private VDTActuatorTestDIWAKWPControl TheControlKWP;
        private VDTActuatorTestDIWA3E200Control TheControlE200;
        private VDTActuatorTestDIWAUDSControl TheControlUDS;
        /// <summary>
        /// Condition-check controls shown before a test control; their ConditionsConfirmed button
        /// moves the page on to the actual test.
        /// </summary>
        private VDTActuatorTestDIWAKWPConditionTestControl TheConditionCheckKWP;
        private VDTActuatorTestDIWAUDSConditionTestControl TheConditionCheckUDS;
        private VDTActuatorTestDIWAE200ConditionTestControl TheConditionCheckE200;
        /// <summary>
        /// Finish control shown when a Home request is refused or redirected; it lives until it
        /// raises event_LeaveWindow.
        /// </summary>
        private VDTActuatorTestFineE200Control fineControl;
        /// <summary>
        /// German defaults, replaced on load by GetMessageTexts with texts from the localization
        /// resources.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist kein Aktortest verfügbar.";
        private string TXTCheckConditions = "Prüfe Fahrzeugbedingungen für Aktortest";

        public VDTActuatorTestDIWA()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Order matters: texts are loaded before CheckCommunicationState writes any of them to
        /// ComChecker, and the handlers are hooked before that first check.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();

            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + base.Title;
            EnableNavigation();
            // The page subscribes on every load because NavigationService_Navigating removes
            // itself on the first navigation away.
            base.NavigationService.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(this.NavigationService_Navigating);
            objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            objGlobalDPLink.HomeClickRedirected += new System.Windows.RoutedEventHandler(objGlobalDPLink_HomeClickRedirected);
            CheckCommunicationState();
            base.HelpPage = "WindowServiceActor.html";
            objGlobalDPLink.HelpPage = this.HelpPage;
        }

        /// <summary>
        /// Looks each message up by key in the Messages resources of the localization assembly; the
        /// result depends on the current UI culture.
        /// </summary>
        private void GetMessageTexts()
        {
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            TXTComNotStarted = rm.GetString("ComNotStarted");
            TXTWaitForECU = rm.GetString("ComWaitStatus");
            TXTNoFunctionAvailable = rm.GetString("Sole_NA");
            TXTCheckConditions = rm.GetString("Sole_CondCheck");
        }

        /// <summary>
        /// Runs when navigation away starts: it stops running tests and the E200 condition state
        /// machine so nothing keeps talking to the ECU after the page is left.
        /// </summary>
        private void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Unsubscribing with a new delegate works because delegates compare equal by target
            // and method; the handler fires once per load.
            this.NavigationService.Navigating -= new System.Windows.Navigation.NavigatingCancelEventHandler(this.NavigationService_Navigating);
            if (this.TheControlKWP != null)
            {
                this.TheControlKWP.ResetTest();
            }
            if (this.TheControlUDS != null)
            {
                this.TheControlUDS.ResetTest();
            }
            if (this.TheControlE200 != null)
            {
                this.TheControlE200.ResetTest();
                this.TheControlE200 = null;
            }
            if (this.TheConditionCheckE200 != null)
            {
                this.TheConditionCheckE200.StopInternalStateMachine();
                this.TheConditionCheckE200 = null;
            }
            if (this.TheConditionCheckUDS != null)
            {
                this.TheConditionCheckUDS = null;
            }
            if (this.TheConditionCheckKWP != null)
            {
                this.TheConditionCheckKWP = null;
            }
        }

        /// <summary>
        /// Detaching from the shared objGlobalDPLink events keeps a page that is no longer shown
        /// from reacting to communication changes or Home redirects.
        /// </summary>
        private void VDTPage_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            objGlobalDPLink.CommunicationChanged -= new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            objGlobalDPLink.HomeClickRedirected -= new System.Windows.RoutedEventHandler(objGlobalDPLink_HomeClickRedirected);
            // Also re-enables navigation and clears the grid, so a later visit starts from the
            // status text.
            HideSolenoidTestControl();
        }
        
        void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            CheckCommunicationState();
        }

        /// <summary>
        /// Maps the link's communication state to the page: not started shows a message and tears
        /// down; ECUavailable dispatches by protocol; any other state either waits or keeps the
        /// current ECU's test.
        /// </summary>
        private void CheckCommunicationState()
        {
            // NotInitialized and Nothing both mean no communication, so any test shown is removed
            // regardless of objLastConnectedECU.
            if ((objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.NotInitialized) || (objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.Nothing))
            {
                ComChecker.Text = TXTComNotStarted;
                HideSolenoidTestControl();
            }
            else if (objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.ECUavailable)
            {
                // The grid is rebuilt only when the ECU information differs from the one last
                // shown; the previous ECU's tests are torn down first. Repeated
                // CommunicationChanged events for the same ECU leave a running test in place.
                if ((objLastConnectedECU == null) || (objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation))
                {
                    HideSolenoidTestControl();
                    // Dispatch by protocol: KWP1281 uses the KWP flow, KWP2000 the UDS-named flow,
                    // 3E200 the E200 flow; every other protocol has no actuator test.
                    if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP1281)
                    {
                        // Project types accepted for KWP1281: DIWAiV_SPST, DIWAiV_SPST_KV150B,
                        // DIWA_Robur, or SST only with DIWA or DIWAiV_XC hardware.
                        if ((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAiV_SPST) ||
                            (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAiV_SPST_KV150B) ||
                            (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWA_Robur) ||
                            ((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.SST) && ((objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.DIWA) || (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.DIWAiV_XC)))
                           )
                        {
                            this.ComChecker.Text = "";
                            CheckSolenoidTestControlKWP();
                            // Recorded only after the condition check has been added, so a later
                            // event for the same ECU leaves it alone.
                            this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                        }
                        else
                        {
                            // objLastConnectedECU stays null here, so each further
                            // CommunicationChanged event runs the dispatch again.
                            this.ComChecker.Text = TXTNoFunctionAvailable;
                            HideSolenoidTestControl();
                        }
                    }
                    else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP2000)
                    {
                        if ((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAiV_SPST) ||
                            (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWA_Robur)
                           )
                        {
                            this.ComChecker.Text = "";
                            CheckSolenoidTestControlUDS();
                            this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                        }
                        else
                        {
                            this.ComChecker.Text = TXTNoFunctionAvailable;
                            HideSolenoidTestControl();
                        }
                    }
                    else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == VDT.DiagnosticLayer.Defines.ComProtocolTyp._3E200)
                    {
                        // 3E200 has no project-type filter: every ECU on this protocol gets the
                        // E200 flow.
                        this.ComChecker.Text = "";
                        CheckSolenoidTestControlE200();
                        this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                    }
                    else
                    {
                        this.ComChecker.Text = TXTNoFunctionAvailable;
                        HideSolenoidTestControl();
                    }
                }
            }
            else
            {
                // Any state other than not-started or ECUavailable: a different or no recorded ECU
                // means the grid is cleared until the ECU reports.
                if ((objLastConnectedECU == null) || (objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation))
                {
                    HideSolenoidTestControl();
                    this.ComChecker.Text = TXTWaitForECU;
                }
                else
                {
                    // Same ECU as the one shown, so the running test stays and only the status
                    // text is cleared.
                    this.ComChecker.Text = "";
                }
            }
        }

        /// <summary>
        /// Collapsing ComCheckerRow to zero height hides the status text while the condition check
        /// fills FunctionsGrid.
        /// </summary>
        private void CheckSolenoidTestControlKWP()
        {
            this.ComChecker.Text = TXTCheckConditions;
            this.ComCheckerRow.Height = new GridLength(0);
            this.TheConditionCheckKWP = new Pages.VDTActuatorTestDIWAKWPConditionTestControl();
            // The confirm button is the only way from the condition check to the KWP test control.
            this.TheConditionCheckKWP.ConditionsConfirmed.Click += new RoutedEventHandler(ConditionsConfirmedKWP_Click);
            this.FunctionsGrid.Children.Add(this.TheConditionCheckKWP);
        }

        /// <summary>
        /// Replaces the KWP condition check with the KWP test control, built for a project type
        /// that may differ from the ECU's reported one.
        /// </summary>
        void ConditionsConfirmedKWP_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // objProject starts as the connected ECU's project type; only DIWAiV_SPST gets the
            // TIMdata check below.
            VDT.DiagnosticLayer.Defines.ProjectTyp objProject = objGlobalDPLink.CommunicationEcuInformation.ProjektTyp;            
            // if Projekttyp == DIWAiV_SPST and Software ID EPSS1472_1_00244B8.ASW AC 6
            // then is a KV60 only with extended geometry calculation!
            if (objProject == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAiV_SPST)
            {
                try
                {
                    // TIMdata is split on single spaces and the third token compared. For
                    // "EPSS1472_1_00244B8.ASW AC 6" the tokens are the file name, "AC" and "6", so
                    // the project becomes DIWA_Robur; Split keeps empty entries, so doubled spaces
                    // shift the index.
                    if (objGlobalDPLink.CommunicationEcuInformation.TIMdata.Trim().Split(' ')[2].Trim().ToLower() == "6")
                    {
                        objProject = VDT.DiagnosticLayer.Defines.ProjectTyp.DIWA_Robur;
                    }
                }
                catch (Exception exc)
                {
                    // Null TIMdata or fewer than three tokens throws here; the error is logged and
                    // the test runs as DIWAiV_SPST.
                    objLogger.Log(exc);
                    objProject = VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAiV_SPST;
                }
            }            
            this.TheControlKWP = new Pages.VDTActuatorTestDIWAKWPControl(objProject);
            this.ComCheckerRow.Height = new GridLength(0);
            // Clearing the grid removes the condition check control, leaving the test control as
            // the only child.
            this.FunctionsGrid.Children.Clear();
            this.FunctionsGrid.Children.Add(this.TheControlKWP);
        }

        /// <summary>
        /// Same pattern as the KWP path, used for KWP2000 ECUs; the confirm button leads to
        /// ConditionsConfirmed_Click.
        /// </summary>
        private void CheckSolenoidTestControlUDS()
        {
            this.ComChecker.Text = TXTCheckConditions;
            this.ComCheckerRow.Height = new GridLength(0);
            this.TheConditionCheckUDS = new Pages.VDTActuatorTestDIWAUDSConditionTestControl();
            this.TheConditionCheckUDS.ConditionsConfirmed.Click += new RoutedEventHandler(ConditionsConfirmed_Click);
            this.FunctionsGrid.Children.Add(this.TheConditionCheckUDS);
        }

        /// <summary>
        /// Same project-type derivation as ConditionsConfirmedKWP_Click, but builds the UDS test
        /// control.
        /// </summary>
        void ConditionsConfirmed_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // objProject starts as the connected ECU's project type; only DIWAiV_SPST gets the
            // TIMdata check below.
            VDT.DiagnosticLayer.Defines.ProjectTyp objProject = objGlobalDPLink.CommunicationEcuInformation.ProjektTyp;
            // if Projekttyp == DIWAiV_SPST and Software ID EPSS1472_1_00244B8.ASW AC 6
            // then is a KV60 only with extended geometry calculation!
            if (objProject == VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAiV_SPST)
            {
                try
                {
                    // Same third-token check as the KWP handler; a short or null TIMdata falls to
                    // the catch below.
                    if (objGlobalDPLink.CommunicationEcuInformation.TIMdata.Trim().Split(' ')[2].Trim().ToLower() == "6")
                    {
                        objProject = VDT.DiagnosticLayer.Defines.ProjectTyp.DIWA_Robur;
                    }
                }
                catch (Exception exc)
                {
                    objLogger.Log(exc);
                    objProject = VDT.DiagnosticLayer.Defines.ProjectTyp.DIWAiV_SPST;
                }
            }
            this.TheControlUDS = new Pages.VDTActuatorTestDIWAUDSControl(objProject);
            this.ComCheckerRow.Height = new GridLength(0);
            this.FunctionsGrid.Children.Clear();
            this.FunctionsGrid.Children.Add(this.TheControlUDS);
        }

        /// <summary>
        /// Navigation is disabled as soon as the E200 condition check starts, so Home is routed to
        /// the finish control from here on.
        /// </summary>
        private void CheckSolenoidTestControlE200()
        {
            this.ComChecker.Text = TXTCheckConditions;
            this.DisableNavigation();
            this.ComCheckerRow.Height = new GridLength(0);
            this.TheConditionCheckE200 = new Pages.VDTActuatorTestDIWAE200ConditionTestControl();
            this.TheConditionCheckE200.ConditionsConfirmed.Click += new RoutedEventHandler(ConditionsConfirmedE200_Click);
            this.FunctionsGrid.Children.Add(this.TheConditionCheckE200);
        }

        /// <summary>
        /// Swaps the E200 condition check for the E200 test control; navigation stays disabled
        /// while the test runs.
        /// </summary>
        void ConditionsConfirmedE200_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                this.DisableNavigation();
                this.TheControlE200 = new Pages.VDTActuatorTestDIWA3E200Control();
                this.ComCheckerRow.Height = new GridLength(0);
                this.FunctionsGrid.Children.Clear();
                this.FunctionsGrid.Children.Add(this.TheControlE200);
                // The condition check's state machine is stopped after the grid swap; dropping the
                // reference without stopping it would leave the state machine running.
                if (this.TheConditionCheckE200 != null)
                {
                    this.TheConditionCheckE200.StopInternalStateMachine();
                }
                this.TheConditionCheckE200 = null;
            }
            catch (Exception exc)
            {
                // Errors are only logged, so the page keeps whatever grid content and navigation
                // state it reached.
                objLogger.Log(exc);
            }
        }

        /// <summary>
        /// Central teardown: restores navigation and the status row, empties the grid, resets any
        /// test control and stops the E200 condition state machine.
        /// </summary>
        private void HideSolenoidTestControl()
        {
            EnableNavigation();
            // Clearing the recorded ECU makes the next ECUavailable event build the grid again
            // even for the same ECU.
            this.objLastConnectedECU = null;
            // Gives the status row back its height so ComChecker text is visible again.
            this.ComCheckerRow.Height = new GridLength(30);
            this.FunctionsGrid.Children.Clear();
            if (this.TheControlKWP != null)
            {
                this.TheControlKWP.ResetTest();
            }
            this.TheControlKWP = null;
            if (this.TheControlUDS != null)
            {
                this.TheControlUDS.ResetTest();
            }
            this.TheControlUDS = null;
            if (this.TheControlE200 != null)
            {
                this.TheControlE200.ResetTest();
                this.TheControlE200 = null;
            }
            this.TheControlE200 = null;
            if (this.TheConditionCheckE200 != null)
            {
                this.TheConditionCheckE200.StopInternalStateMachine();
                this.TheConditionCheckE200 = null;
            }
            this.TheConditionCheckE200 = null;
            this.TheConditionCheckKWP = null;
            this.TheConditionCheckUDS = null;
        }

        /// <summary>
        /// Home is honoured directly only while navigation is allowed; in the E200 flow it is
        /// turned into the finish sequence.
        /// </summary>
        private void NavigateHome_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // NavigateHomeAllowed is false only between DisableNavigation and EnableNavigation,
            // which on this page happens in the E200 flow.
            if (objGlobalDPLink.NavigateHomeAllowed)
            {
                HideSolenoidTestControl();
                objGlobalDPLink.NavigateHome();
            }
            else
            {
                ShowFinishControlviaGRS();
            }
        }

        /// <summary>
        /// Raised by the shared link when a Home click made elsewhere is redirected; it leads to
        /// the same finish sequence as a refused Home click here.
        /// </summary>
        void objGlobalDPLink_HomeClickRedirected(object sender, RoutedEventArgs e)
        {
            ShowFinishControlviaGRS();
        }

        /// <summary>
        /// Disables the page's own navigation controls and the application-wide Home permission
        /// together, so both paths go through the finish control.
        /// </summary>
        private void DisableNavigation()
        {
            this.NavControl.IsEnabled = false;
            objGlobalDPLink.NavigateHomeAllowed = false;
        }

        private void EnableNavigation()
        {
            this.NavControl.IsEnabled = true;
            objGlobalDPLink.NavigateHomeAllowed = true;
        }

        /// <summary>
        /// Replaces whatever test is running with the finish control. Unlike
        /// HideSolenoidTestControl it does not re-enable navigation or clear objLastConnectedECU,
        /// so navigation stays locked until the finish control signals leave.
        /// </summary>
        private void ShowFinishControlviaGRS()
        {
            this.fineControl = new VDTActuatorTestFineE200Control();
            // The subscription is made before the control is shown, so a leave signal from it
            // always reaches fineControl_event_LeaveWindow.
            this.fineControl.event_LeaveWindow += new FineAktorTestEvent(fineControl_event_LeaveWindow);

            if (this.TheControlKWP != null)
            {
                this.TheControlKWP.ResetTest();
            }
            this.TheControlKWP = null;
            if (this.TheControlUDS != null)
            {
                this.TheControlUDS.ResetTest();
            }
            this.TheControlUDS = null;
            if (this.TheControlE200 != null)
            {
                this.TheControlE200.ResetTest();
                this.TheControlE200 = null;
            }
            this.TheControlE200 = null;
            if (this.TheConditionCheckE200 != null)
            {
                this.TheConditionCheckE200.StopInternalStateMachine();
                this.TheConditionCheckE200 = null;
            }
            this.TheConditionCheckE200 = null;
            this.TheConditionCheckKWP = null;
            // The status row stays collapsed so the finish control fills the grid.
            this.ComCheckerRow.Height = new GridLength(0);
            this.FunctionsGrid.Children.Clear();
            this.FunctionsGrid.Children.Add(this.fineControl);
        }

        /// <summary>
        /// Ends the finish sequence: stops the finish control's state machine and releases it.
        /// </summary>
        private void fineControl_event_LeaveWindow(object sender, EventArgs e)
        {
            this.fineControl.StopInternalStateMachine();
            this.fineControl = null;
            // Navigation is re-enabled before NavigateHome so the home request is allowed; the
            // navigation then triggers NavigationService_Navigating for any remaining cleanup.
            EnableNavigation();
            objGlobalDPLink.NavigateHome();
        }

    }
}
