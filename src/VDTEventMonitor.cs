/*
 * Page that shows an event monitor control matching the protocol of the currently connected ECU,
 * or a status text when no monitor applies. On load it resets its state, loads localized texts,
 * subscribes to communication changes and navigation, and runs CheckCommunicationState once. Each
 * communication change re-runs that check, which either calls ShowMonitorcontrol to build the KWP,
 * UDS or E200 control, or HideMonitorControl to stop and discard it. The shared fields are
 * objLastConnectedECU and the three control references. Unloading or navigating away stops any
 * running control's state machine.
 */
using System;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.Defines;

namespace CallaRel.Pages
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    using VDT.ApplicationFramework;
    using VDT.Localization.Resources;

    /// <summary>
    /// Interaction logic for VDTEventMonitor.xaml
    /// </summary>
    public partial class VDTEventMonitor
    {
        /// <summary>
        /// ECU for which a monitor control was last shown. It is compared with != against the
        /// current ECU information to detect a new ECU. It is set only when a supported ECU is
        /// found and cleared only in VDTPage_Loaded.
        /// </summary>
        private ECUinformation objLastConnectedECU;

        /// <summary>
        /// At most one of the three control fields is non-null at a time: ShowMonitorcontrol calls
        /// StopCom, which nulls all three, before it creates the control for the current protocol.
        /// </summary>
        private VDTEventMonitorKWPControl TheControlKWP;

        private VDTEventMonitorUDSControl TheControlUDS;

        private VDTEventMonitorE200Control TheControlE200;


        /// <summary>
        /// Initializes a new instance of the VDTEventMonitor class.
        /// </summary>
        public VDTEventMonitor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the Loaded event of the page.
        /// </summary>
        /// <param name="sender">
        /// sender of this event
        /// </param>
        /// <param name="e">
        /// arguments for this event
        /// </param>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
           
            // Cleared on every load, so a reloaded page treats the connected ECU as new and builds
            // a fresh control.
            this.objLastConnectedECU = null;
            this.TheControlKWP = null;
            this.TheControlUDS = null;
            this.TheControlE200 = null;

            // Must run before CheckCommunicationState, which writes these texts into ComChecker.
            GetMessageTexts();

            VDTPage.objGlobalDPLink.WindowTitle = this.objAppInfo.ApplicationName + " - " + this.Title;

            // The handler removes itself on the first Navigating event, so each load adds one
            // subscription and the next navigation removes it.
            this.NavigationService.Navigating += NavigationService_Navigating;

            // Paired with the removal in VDTPage_Unloaded.
            VDTPage.objGlobalDPLink.CommunicationChanged += this.objGlobalDPLink_CommunicationChanged;

            // The initial check is needed because CommunicationChanged reports only later changes,
            // not the state already present at load.
            this.CheckCommunicationState();
            this.HelpPage = "WindowServiceEventMem.html";
            VDTPage.objGlobalDPLink.HelpPage = this.HelpPage;
        }


        #region private methode

        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            VDTPage.objGlobalDPLink.CommunicationChanged -= this.objGlobalDPLink_CommunicationChanged;
            this.StopCom();
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            this.NavigationService.Navigating -= NavigationService_Navigating;
            this.StopCom();
        }

        /// <summary>
        /// Stops the internal state machine of whichever control exists, then drops all three
        /// references. With no control present it only sets the fields to null.
        /// </summary>
        private void StopCom()
        {
            if (this.TheControlKWP != null)
            {
                this.TheControlKWP.StopInternalStateMachine();
            }

            this.TheControlKWP = null;

            if (this.TheControlUDS != null)
            {
                this.TheControlUDS.StopInternalStateMachine();
            }

            this.TheControlUDS = null;

            if (this.TheControlE200 != null)
            {
                this.TheControlE200.StopInternalStateMachine();
            }

            this.TheControlE200 = null;
        }


        #region Texte
        /// <summary>
        /// German defaults, replaced at load by GetMessageTexts.
        /// </summary>
        string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        string TXTFunctionSet = "Event Monitor werden freigeschaltet";
        string TXTWaitForECU = "Warte auf ECU-Status";
        string TXTNoFunctionAvailable = "Für diese Steuerung ist keine Event Monitor verfügbar.";

        private void GetMessageTexts()
        {
            
            // Looks up the strings for the current UI culture. GetString returns null for a
            // missing key, which would leave ComChecker blank.
            System.Resources.ResourceManager manager = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            this.TXTComNotStarted = manager.GetString("ComNotStarted");
            this.TXTFunctionSet = manager.GetString("EM_Wait");
            this.TXTWaitForECU = manager.GetString("ComWaitStatus");
            this.TXTNoFunctionAvailable = manager.GetString("EM_NA");
        }

        #endregion //Texte

        /// <summary>
        /// EventHandler bei Änderung der Kommunikationsstatus
        /// </summary>
        /// <param name="sender">Window</param>
        /// <param name="e">Routed Event Arguments</param>
        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            // While the KWP control reports a reset in progress, changes are ignored. Otherwise
            // the connection drop during the reset would reach CheckCommunicationState and could
            // hide and discard the running KWP control.
            if (this.TheControlKWP == null || !this.TheControlKWP.ResetInProgress)
            {
                this.CheckCommunicationState();
            }
        }

        /// <summary>
        /// Methode zur Pruefung, ob Kommunikation exisitert und ob es für die ECU
        /// und das Protokoll entsprechende Funktion vorhanden sind
        /// </summary>
        private void CheckCommunicationState()
        {
            // Without a connection any running control is stopped and only the message is shown.
            if (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.ctNO_COMMUNICATION_EXISTING ||
               VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.ctNOT_CONNECTED)
            {
                // Noch keine Kommunikation
                this.ComChecker.Text = this.TXTComNotStarted;
                this.HideMonitorControl();
                return;
            }

            // pruefen ob Kommunikationszustand OK ist
            if (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.ctCOM_OK)
            {
                // A control is only rebuilt when the ECU differs from the last one shown. A
                // repeated COM_OK for the same ECU leaves the running control as it is.
                if (this.objLastConnectedECU == null || this.objLastConnectedECU != VDTPage.objGlobalDPLink.CommunicationEcuInformation)
                { // Eine neue ECU wurde erkannt

                    if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.ctPROT_KWP)
                    {
                        // KWP is supported for four project types outright; for
                        // DCTC_Typ05_DDC_7500 only with hardware VDC_7500, PDC_NG_7007 or
                        // DDC_7500; and for hardware PDC_7005, PDC_NG_7009 or VDC_7503 whatever
                        // the project. Example: project Typ05 with hardware PDC_7005 passes
                        // through the last group.
                        if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.ctPROJ_DCTC_Typ03 ||
                            VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.ctPROJ_DCTC_Typ04 ||
                            VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.ctPROJ_RALLY ||
                            VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.ctPROJ_RALLY2 ||
                            (VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.ctPROJ_DCTC_Typ05_DDC_7500 &&
                            (VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ctECU_VDC_7500 ||
                             VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ctECU_PDC_NG_7007 ||
                             VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ctECU_DDC_7500)) ||
                            (VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ctECU_PDC_7005 ||
                            VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ctECU_PDC_NG_7009 ||
                            VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ctECU_VDC_7503))
                        {
                            // The ECU is recorded only on success, so an unsupported ECU is
                            // checked again on the next change.
                            this.ComChecker.Text = "";
                            this.objLastConnectedECU = VDTPage.objGlobalDPLink.CommunicationEcuInformation;
                            this.ShowMonitorcontrol();
                        }
                        else
                        {
                            this.ComChecker.Text = this.TXTNoFunctionAvailable;
                            this.HideMonitorControl();
                        }
                        // Returning here keeps the UDS and E200 checks from running for a KWP ECU.
                        return;
                    }

                    if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.ctPROT_UDS)
                    {
                        // UDS monitoring is offered only for VDC_7500 hardware.
                        if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ctECU_VDC_7500)
                        {
                            this.ComChecker.Text = "";
                            this.objLastConnectedECU = VDTPage.objGlobalDPLink.CommunicationEcuInformation;
                            this.ShowMonitorcontrol();
                        }
                        else
                        {
                            this.ComChecker.Text = this.TXTNoFunctionAvailable;
                            this.HideMonitorControl();
                        }
                        return;
                    }

                    // Every E200 ECU is supported; any other protocol gets the not-available text.
                    if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.ctPROT_E200)
                    {
                        this.ComChecker.Text = "";
                        this.objLastConnectedECU = VDTPage.objGlobalDPLink.CommunicationEcuInformation;
                        this.ShowMonitorcontrol();
                    }
                    else
                    {
                        this.ComChecker.Text = this.TXTNoFunctionAvailable;
                        this.HideMonitorControl();
                    }

                    return;
                }
            }
            else
            {
                // Communication is being set up but isn't OK yet. If the ECU differs from the one
                // last shown, the wait text is shown and any control is stopped. For the same ECU
                // the existing control is kept and only the message is cleared.
                if (this.objLastConnectedECU == null || this.objLastConnectedECU != VDTPage.objGlobalDPLink.CommunicationEcuInformation)
                {                    // Kommunikation ist am werden aber noch nicht OK
                    // aber vorher war die Kommunikation weg oder noch nicht existent
                    this.ComChecker.Text = this.TXTWaitForECU;
                    this.HideMonitorControl();
                    return;
                }
                else
                {
                    // der letzt bekannte Zustand wird weiter genutzt
                    this.ComChecker.Text = "";
                }

            }
        }

        /// <summary>
        /// Richtiges UserControl in Grid einbetten
        /// </summary>
        private void ShowMonitorcontrol()
        {
            // Stops and drops any previous control first, so its state machine doesn't keep
            // running next to the new one.
            this.StopCom();
            // Relies on objLastConnectedECU having just been set by CheckCommunicationState; it is
            // read without a null check.
            if (this.objLastConnectedECU.Protokoll == ComProtocolTyp.ctPROT_KWP)
            {
                this.TheControlKWP = new VDTEventMonitorKWPControl();
                // Clearing first leaves exactly one control in the grid.
                this.ControlGrid.Children.Clear();
                this.ControlGrid.Children.Add(this.TheControlKWP);
            }
            else if (this.objLastConnectedECU.Protokoll == ComProtocolTyp.ctPROT_UDS)
            {
                this.TheControlUDS = new VDTEventMonitorUDSControl();
                this.ControlGrid.Children.Clear();
                this.ControlGrid.Children.Add(this.TheControlUDS);
            }
            else if (this.objLastConnectedECU.Protokoll == ComProtocolTyp.ctPROT_E200)
            {
                this.TheControlE200 = new VDTEventMonitorE200Control();
                this.ControlGrid.Children.Clear();
                this.ControlGrid.Children.Add(this.TheControlE200);
            }

            // Swaps the grids: the monitor becomes visible, and the message and the home button
            // are hidden while a monitor is shown.
            this.ControlGrid.Visibility = Visibility.Visible;
            this.MessageGrid.Visibility = Visibility.Hidden;
            this.NavigateHome.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Does the same stopping and nulling as StopCom, then empties the grid and shows the
        /// message grid and home button. It leaves objLastConnectedECU unchanged.
        /// </summary>
        private void HideMonitorControl()
        {
            // beim einem Protokollwechsel muessen die Tasks und der Zaehlmanagers der Monitore
            // deaktiviert werden, wenn diese noch aktiv sind
            if (this.TheControlKWP != null)
            {
                this.TheControlKWP.StopInternalStateMachine();
            }
            if (this.TheControlUDS != null)
            {
                this.TheControlUDS.StopInternalStateMachine();
            }
            if (this.TheControlE200 != null)
            {
                this.TheControlE200.StopInternalStateMachine();
            }

            this.TheControlKWP = null;
            this.TheControlUDS = null;
            this.TheControlE200 = null;

            this.ControlGrid.Children.Clear();
            this.ControlGrid.Visibility = Visibility.Hidden;
            this.MessageGrid.Visibility = Visibility.Visible;
            this.NavigateHome.Visibility = Visibility.Visible;
        }

        #endregion

        /// <summary>
        /// EventMethode, die den Zurück-Button umsetzt
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Routed Event Arguments</param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Navigation away also raises Navigating, whose handler stops any running control.
            VDTPage.objGlobalDPLink.NavigateHome();
        }


    }
}
