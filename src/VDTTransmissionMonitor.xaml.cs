/*
 * Shows a transmission monitor panel that matches the ECU of the current connection, or a status
 * text when no monitor can be shown. Loading the page subscribes to connection changes, and every
 * change runs CheckCommunicationState, which picks the KWP, E200 or UDS control from the ECU's
 * protocol and project type. At most one control lives in FunctionsGrid at a time;
 * HideVehicleMonitorControl stops its state machine and restores the status row. State events from
 * the KWP and UDS controls are turned into progress texts, and leaving or unloading the page stops
 * whichever control is running.
 */
using System;
using VDT.ApplicationFramework;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Resources;
using System.Reflection;
using VDT.Localization.Resources;

using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.Defines;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTTransmissionMonitor.xaml
    /// </summary>
    public partial class VDTTransmissionMonitor : VDTPage
    {
        /// <summary>
        /// ECU for which a monitor is currently shown; CheckCommunicationState compares it with the
        /// connection's ECU using != to decide whether the view must be rebuilt.
        /// </summary>
        private ECUinformation objLastConnectedECU;

        /// <summary>
        /// At most one of these three controls is non-null at a time; each is created by its Show
        /// method and stopped and cleared in HideVehicleMonitorControl,
        /// NavigationService_Navigating and VDTPage_Unloaded.
        /// </summary>
        private VDTTransmissionMonitorDIWAKWPControl TheControlKWP;
        private VDTTransmissionMonitorDIWAUDSControl TheControlUDS;
        private VDTTransmissionMonitorE200Control TheControlE200;

        /// <summary>
        /// Defaults only; GetMessageTexts overwrites all five texts from resources when the page
        /// loads.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist kein Getriebemonitor verfügbar.";

        private string TXTreadEOL = "Prüfe EOL Konfiguration ...";
        private string TXTreadDataset = "Prüfe Datensatz Konfiguration ...";


        /// <summary>
        /// Initializes a new instance of the <see cref="VDTTransmissionMonitor"/> class.
        /// </summary>
        public VDTTransmissionMonitor()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Texts must be loaded before CheckCommunicationState, because that call may already write
        /// them to ComChecker.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;

            // The Navigating handler removes itself when it runs, so each Loaded adds one
            // subscription that fires once.
            NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
            objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);

            // Builds the initial view from the connection state as it is now, since no
            // CommunicationChanged event may follow.
            CheckCommunicationState();

            base.HelpPage = "WindowServiceTransMonitoring.html";
            objGlobalDPLink.HelpPage = base.HelpPage;
        }

        /// <summary>
        /// Reads the localized messages that replace the field defaults.
        /// </summary>
        private void GetMessageTexts()
        {
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);

            // GetString returns null for a key with no entry, so a missing resource leaves that
            // field null rather than at its default.
            TXTComNotStarted = rm.GetString("ComNotStarted");
            TXTWaitForECU = rm.GetString("ComWaitStatus");
            TXTNoFunctionAvailable = rm.GetString("TransMon_NA");

            TXTreadEOL = rm.GetString("ComCheckEOL");
            TXTreadDataset = rm.GetString("ComCheckDataset");

        }

        /// <summary>
        /// Re-evaluates the whole view on every connection change from the global link.
        /// </summary>
        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            CheckCommunicationState();
        }

        /// <summary>
        /// Stops the running monitor before the page is left, so its state machine does not keep
        /// working after navigation; objLastConnectedECU is left as it is here.
        /// </summary>
        private void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
            if (TheControlKWP != null)
                TheControlKWP.StopInternalStateMachine();
            TheControlKWP = null;

            if (TheControlE200 != null)
                TheControlE200.StopInternalStateMachine();
            TheControlE200 = null;

            if (TheControlUDS != null)
                TheControlUDS.StopInternalStateMachine();
            TheControlUDS = null;

        }

        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so a later connection change does not call CheckCommunicationState on
            // an unloaded page.
            objGlobalDPLink.CommunicationChanged -= new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);

            if (TheControlKWP != null)
                TheControlKWP.StopInternalStateMachine();
            TheControlKWP = null;


            if (TheControlE200 != null)
                TheControlE200.StopInternalStateMachine();
            TheControlE200 = null;


            if (TheControlUDS != null)
                TheControlUDS.StopInternalStateMachine();
            TheControlUDS = null;
        }


        /// <summary>
        /// Maps connection state and ECU to one of three outcomes: a status text only, a monitor
        /// control for the ECU, or the "no function" text.
        /// </summary>
        private void CheckCommunicationState()
        {
            // With no connection or a failed one, any shown monitor is removed and the "not
            // started" text appears.
            if ((objGlobalDPLink.CommunicationState == CommunicationState.CommunicationNotStarted) ||
                (objGlobalDPLink.CommunicationState == CommunicationState.Failed))
            {
                ComChecker.Text = TXTComNotStarted;
                HideVehicleMonitorControl();
            }
            else if (objGlobalDPLink.CommunicationState == CommunicationState.Online)
            {
                // When online and the ECU is the one already shown, nothing changes, so repeated
                // Online events keep the running monitor and its state.
                if ((objLastConnectedECU == null) ||
                (objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation))
                {
                    // Removes the previous panel before a new control is chosen; Hide then stops
                    // any old control and clears objLastConnectedECU.
                    FunctionsGrid.Children.Clear();
                    HideVehicleMonitorControl();

                    // KWP2000
                    if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.KWP2000)
                    {
                        // Example: ProjektTyp DIWA20_4HV with HardwareTyp DIWA30_V1 gets the KWP
                        // monitor, while DIWA20_4HV with any other hardware gets the "not
                        // available" text.
                        if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWA31
                            || objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWA311
                            || objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWA30
                            || (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWA20_4HV && (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.DIWA30_V1
                            || objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.DIWA31_V1)))
                        {
                            ComChecker.Text = "";
                            ShowVehicleMonitorControlKWP();
                            // objLastConnectedECU is set only when a monitor is shown. On the "not
                            // available" paths HideVehicleMonitorControl clears it, so every later
                            // Online event checks this ECU again.
                            objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            return;
                        }
                        else
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideVehicleMonitorControl();
                            return;
                        }
                    }

                    else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.E200)
                    {
                        {
                            // E200 ECUs get their monitor whatever their project type.
                            ComChecker.Text = "";
                            ShowVehicleMonitorControlE200();
                            objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            return;
                        }
                    }

                    // ISO15765
                    else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.UDS)
                    {
                        // Over UDS only the DIWA31 and DIWA30 project types have a monitor.
                        if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWA31
                            || objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWA30)
                        {
                            ComChecker.Text = "";
                            ShowVehicleMonitorControlUDS();
                            objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            return;
                        }
                        else
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideVehicleMonitorControl();
                            return;
                        }
                    }
                    else
                    {
                        // Any protocol other than KWP2000, E200 or UDS has no monitor.
                        ComChecker.Text = TXTNoFunctionAvailable;
                        HideVehicleMonitorControl();
                        return;
                    }
                }
            }
            else
            {       // Other CommunicationState
                // Any other state, such as a connection still being set up: if the monitor shown
                // belongs to this ECU it is kept, otherwise it is removed and the page waits for
                // the ECU status.
                if ((objLastConnectedECU == null) ||
                (objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation))
                {
                    HideVehicleMonitorControl();
                    ComChecker.Text = TXTWaitForECU;
                }
                else
                {
                    // Same ECU as the monitor already shown, so only the status text is cleared.
                    ComChecker.Text = "";
                }
            }
        }

        /// <summary>
        /// Each Show method hides the status row by giving it height 0 and adds its control as the
        /// only child of FunctionsGrid; errors are logged, not rethrown.
        /// </summary>
        private void ShowVehicleMonitorControlKWP()
        {
            try
            {
                ComCheckerRow.Height = new GridLength(0);

                TheControlKWP = new VDTTransmissionMonitorDIWAKWPControl();
                // Progress texts come from this subscription; the UDS control uses a separate
                // handler with the same mapping.
                TheControlKWP.TransmissionMonitor_StateChangedEvent += new TransmissionMonitorKWPStateChanged(TheControl_TransmissionMonitor_StateChangedEvent);

                FunctionsGrid.Children.Add(TheControlKWP);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void ShowVehicleMonitorControlE200()
        {
            try
            {
                ComCheckerRow.Height = new GridLength(0);

                // The E200 control gets no state-change subscription, so ProgressBox is never
                // updated while it is shown.
                TheControlE200 = new VDTTransmissionMonitorE200Control();
                FunctionsGrid.Children.Add(TheControlE200);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void ShowVehicleMonitorControlUDS()
        {
            try
            {                
                ComCheckerRow.Height = new GridLength(0);

                TheControlUDS = new VDTTransmissionMonitorDIWAUDSControl();

                TheControlUDS.TransmissionMonitor_StateChangedEvent += new TransmissionMonitorUDSStateChanged(TheControlUDS_TransmissionMonitor_StateChangedEvent);

                FunctionsGrid.Children.Add(TheControlUDS);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Maps the UDS control's state to a progress text; for example readEOL shows TXTreadEOL,
        /// while pollData and any unlisted state clear the box.
        /// </summary>
        private void TheControlUDS_TransmissionMonitor_StateChangedEvent(object sender, DigitalIO_StateChangedEvent e)
        {
            try
            {
                switch (e.State)
                {
                    case DigitalIOStates.pollData:
                        ProgressBox.Text = "";
                        break;
                    case DigitalIOStates.readEOL:
                        ProgressBox.Text = TXTreadEOL;
                        break;
                    case DigitalIOStates.readDataset:
                        ProgressBox.Text = TXTreadDataset;
                        break;
                    default:
                        ProgressBox.Text = "";
                        break;
                }

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                ProgressBox.Text = "";
            }
        }

        /// <summary>
        /// Same state-to-text mapping for the KWP control; on an exception the box is cleared so no
        /// stale progress text remains.
        /// </summary>
        private void TheControl_TransmissionMonitor_StateChangedEvent(object sender, DigitalIO_StateChangedEvent e)
        {
            try
            {
                switch (e.State)
                {
                    case DigitalIOStates.pollData:
                        ProgressBox.Text = "";
                        break;
                    case DigitalIOStates.readEOL:
                        ProgressBox.Text = TXTreadEOL;
                        break;
                    case DigitalIOStates.readDataset:
                        ProgressBox.Text = TXTreadDataset;
                        break;
                    default:
                        ProgressBox.Text = "";
                        break;
                }

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                ProgressBox.Text = "";
            }
        }

        /// <summary>
        /// Returns the page to its status-text layout and stops any running control. It is safe to
        /// call when no control exists, because each control is checked for null.
        /// </summary>
        private void HideVehicleMonitorControl()
        {
            // Gives the status row back the 30-unit height that the Show methods set to 0.
            ComCheckerRow.Height = new GridLength(30);

            FunctionsGrid.Children.Clear();

            if (TheControlKWP != null)
                TheControlKWP.StopInternalStateMachine();
            TheControlKWP = null;

            if (TheControlE200 != null)
                TheControlE200.StopInternalStateMachine();
            TheControlE200 = null;

            if (TheControlUDS != null)
                TheControlUDS.StopInternalStateMachine();
            TheControlUDS = null;

            // The view is gone, so the same ECU coming back builds it again.
            objLastConnectedECU = null;
        }


        /// <summary>
        /// Stops the monitor before navigating home, so it is not left running during the
        /// navigation.
        /// </summary>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            HideVehicleMonitorControl();
            objGlobalDPLink.NavigateHome();
        }
    }
}
