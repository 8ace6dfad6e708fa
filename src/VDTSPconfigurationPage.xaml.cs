/*
 * Shows one of three SP configuration panels, chosen by the communication state and by the
 * protocol, project type and hardware of the connected ECU. Loaded resets the page, loads the
 * message texts, subscribes to CommunicationChanged and runs CheckCommunicationState once, and
 * each later change event runs it again. The shown panel sits in FunctionsGrid and in one of three
 * fields, while objLastConnectedECU records which ECU it was built for, so a repeated Connected
 * event for the same ECU keeps the running panel. HideSPControl is the single teardown path: it
 * stops the panel's state machine, empties the grid and restores the status row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using System.Reflection;
using VDT.DiagnosticLayer.Defines;
using VDT.Localization;

namespace CallaRel.Pages
{
    public partial class VDTSPconfigurationPage : VDTPage
    {

        /// <summary>
        /// German defaults, overwritten on each load by GetMessageTexts before
        /// CheckCommunicationState writes any of them to ComChecker.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist keine SP-Konfiguration verfügbar.";
        /// <summary>
        /// ECU the current panel was built for; set only when a panel is shown and cleared when
        /// communication stops or None.
        /// </summary>
        private ECUinformation objLastConnectedECU;
        /// <summary>
        /// At most one of these three holds a control at a time, because every Show method runs
        /// only right after HideSPControl has nulled all three.
        /// </summary>
        private VDTSPconfigurationDIWAKWPUserControl TheControlE300KWP;
        private VDTSPconfigurationDIWAUDSUserControl TheControlE300UDS;
        private VDTSPconfigurationDIWAE200UserControl TheControlE200;


        public VDTSPconfigurationPage()
        {
            InitializeComponent();
        }

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Resetting here means a reloaded page builds a fresh panel even if the same ECU is
            // still connected.
            objLastConnectedECU = null;
            TheControlE300KWP = null;
            TheControlE300UDS = null;
            TheControlE200 = null;
            GetMessageTexts();
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + Title;
            // The handler detaches itself when the page is left, so each load adds it once.
            NavigationService.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(NavigationService_Navigating);
            // Unloaded removes this handler again, so each load keeps exactly one subscription.
            objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            // Evaluates the state already in effect, since no change event fires for it.
            this.CheckCommunicationState();
            this.HelpPage = "WindowServiceSP.html";
            VDTPage.objGlobalDPLink.HelpPage = this.HelpPage;
        }

        private void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            NavigationService.Navigating -= new System.Windows.Navigation.NavigatingCancelEventHandler(NavigationService_Navigating);
            // Only stops the state machines; the controls stay in the grid and fields until
            // Unloaded calls HideSPControl.
            if (null != this.TheControlE300KWP)
            {
                this.TheControlE300KWP.StopInternalStateMachine();
            }
            if (null != this.TheControlE200)
            {
                this.TheControlE200.StopInternalStateMachine();
            }
            if (null != this.TheControlE300UDS)
            {
                this.TheControlE300UDS.StopInternalStateMachine();
            }
        }

        private void GetMessageTexts()
        {            
            // Replaces the field defaults with the strings for the current UI culture.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            TXTComNotStarted = rm.GetString("ComNotStarted");
            TXTWaitForECU = rm.GetString("ComWaitStatus");
            TXTNoFunctionAvailable = rm.GetString("Sp_NA");
        }

        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            this.CheckCommunicationState();
        }

        private void CheckCommunicationState()
        {
            // Clearing the last ECU makes a later connect rebuild the panel even when the same ECU
            // returns.
            if ((objGlobalDPLink.CommunicationState == CommunicationState.Stopped) || (objGlobalDPLink.CommunicationState == CommunicationState.None))
            {
                ComChecker.Text = TXTComNotStarted;
                this.HideSPControl();
                this.objLastConnectedECU = null;
            }
            else if (objGlobalDPLink.CommunicationState == CommunicationState.Connected)
            {
                // The current ECU is compared with != to the one the panel was built for, and only
                // a new or different ECU rebuilds; otherwise the running panel is left alone.
                if (null == this.objLastConnectedECU || this.objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                {
                    // Removes the old panel from the grid and stops its state machine before a
                    // new panel is created.
                    this.HideSPControl();
                    // E300
                    if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.KWP)
                    {
                        // KWP is supported for DIWA_V, DIWA_V_9 and DIWA_V_29 of any hardware, and
                        // for VR_3 only on ETCM or CLH_ETCM hardware; for example VR_3 on other
                        // hardware falls to the else branch and shows the Sp_NA text.
                        if ((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWA_V) ||
                            (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWA_V_9) ||
                            (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWA_V_29) ||
                            ((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.VR_3) &&
                            ((objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ETCM) ||
                             (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.CLH_ETCM))))
                        {
                            this.ComChecker.Text = "";
                            this.ShowSPcontrolE300KWP();
                            this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                        }
                        else
                        {
                            // objLastConnectedECU is not updated here, so every Connected event
                            // for this ECU passes the check above again and shows the same
                            // message.
                            this.ComChecker.Text = TXTNoFunctionAvailable;
                            this.HideSPControl();
                        }
                    }
                    else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.UDS)
                    {
                        // UDS ECUs get the panel whatever their project or hardware type.
                        this.ComChecker.Text = "";
                        this.ShowSPcontrolE300UDS();
                        this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                    }
                    // E200
                    else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.E200_CAN)
                    {
                        this.ComChecker.Text = "";
                        this.ShowSPcontrolE200();
                        this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                    }
                    else
                    {
                        this.ComChecker.Text = TXTNoFunctionAvailable;
                        this.HideSPControl();
                    }
                }
            }
            else
            {
                // Any state other than Stopped, None or Connected: a panel built for the current
                // ECU stays and the text is blanked, otherwise the page hides the panel and waits
                // for ECU status.
                if (null == this.objLastConnectedECU || this.objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                {
                    this.HideSPControl();
                    this.ComChecker.Text = TXTWaitForECU;
                }
                else
                {
                    this.ComChecker.Text = "";
                }
            }
        }


        private void ShowSPcontrolE300KWP()
        {
            // Collapses the status-text row to zero height so the panel gets the space;
            // HideSPControl sets it back to 30.
            this.ComCheckerRow.Height = new System.Windows.GridLength(0);
            this.TheControlE300KWP = new VDTSPconfigurationDIWAKWPUserControl();
            this.FunctionsGrid.Children.Add(this.TheControlE300KWP);
        }

        private void ShowSPcontrolE300UDS()
        {
            this.ComCheckerRow.Height = new System.Windows.GridLength(0);
            this.TheControlE300UDS = new VDTSPconfigurationDIWAUDSUserControl();
            this.FunctionsGrid.Children.Add(this.TheControlE300UDS);
        }

        private void ShowSPcontrolE200()
        {
            this.ComCheckerRow.Height = new System.Windows.GridLength(0);
            this.TheControlE200 = new VDTSPconfigurationDIWAE200UserControl();
            this.FunctionsGrid.Children.Add(this.TheControlE200);
        }

        private void HideSPControl()
        {
            this.ComCheckerRow.Height = new System.Windows.GridLength(30);
            // Removes every child of FunctionsGrid, then stops and drops whichever panel field is
            // set.
            this.FunctionsGrid.Children.Clear();
            if (null != this.TheControlE300KWP)
            {
                this.TheControlE300KWP.StopInternalStateMachine();
            }
            this.TheControlE300KWP = null;
            if (null != this.TheControlE300UDS)
            {
                this.TheControlE300UDS.StopInternalStateMachine();
            }
            this.TheControlE300UDS = null;
            if (null != this.TheControlE200)
            {
                this.TheControlE200.StopInternalStateMachine();
            }
            this.TheControlE200 = null;
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Stops the panel's state machine before leaving the page.
            this.HideSPControl();
            objGlobalDPLink.NavigateHome();
        }

        private void VDTPage_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Pairs with the subscription in Loaded, and the panel is torn down since the page is
            // no longer shown.
            objGlobalDPLink.CommunicationChanged -= new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            this.HideSPControl();
        }
    }
}
