/*
 * Drives the SORT page: it watches the connection state and, for a connected ECU, shows either a
 * confirmation control or a message that the function is not available. Each load resets the
 * remembered ECU, loads localized texts, subscribes to navigation and communication changes, and
 * evaluates the state at once. CheckCommunicationState is the central decision. It is re-run on
 * every CommunicationChanged notification and chooses between a not-started text, a waiting text,
 * a not-available text, or the KWP confirmation control. Confirming swaps in the KWP driver
 * control, and cancelling navigates home. Unloading or navigating away stops that driver control
 * and drops all control references.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.ApplicationFramework.CommunicationLayer;

using System.Diagnostics.CodeAnalysis;
using VDT.DiagnosticLayer.Defines;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTSORTDriver.xaml
    /// </summary>
    public partial class VDTSORTDriver : VDTPage
    {
        /// <summary>
        /// Remembers the ECU for which the KWP confirmation control was built.
        /// CheckCommunicationState compares it with the current ECU to decide whether to rebuild,
        /// and HideBrakingTestControl clears it so the next connection rebuilds.
        /// </summary>
        VDT.ApplicationFramework.CommunicationLayer.ECUinformation objLastConnectedECU = null;

        VDTSORTConfirmeUDSControl AvailableCheckControlUDS = null;
        VDTSORTConfirmeKWPControl AvailableCheckControlKWP = null;
        /// <summary>
        /// Created on the first confirmation click and reused until StopCommunicationLayer drops
        /// it.
        /// </summary>
        VDTSORTDriverKWPControl TheControlKWP = null;
        VDTSORTDriverUDSControl TheControlUDS = null;

        /// <summary>
        /// German defaults, replaced by localized resource strings on each load in GetMessageTexts.
        /// </summary>
        string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        string TXTWaitForECU = "Warte auf ECU-Status";
        string TXTNoFunctionAvailable = "Für diese Steuerung ist kein SORT Fahrautomat verfügbar.";


        /// <summary>
        /// Konstruktor
        /// </summary>
        public VDTSORTDriver()
        {
            InitializeComponent();
        }

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Forgetting the ECU makes the first state check after a load build the controls
                // anew, even if the same ECU is still connected.
                objLastConnectedECU = null;
                AvailableCheckControlUDS = null;
                AvailableCheckControlKWP = null;

                // Must run before CheckCommunicationState, which writes these texts into
                // ComChecker.
                GetMessageTexts();
                
                objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + Title;
                // The handler detaches itself when the page is left, so each load adds it once.
                NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
                objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);

                CheckCommunicationState();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler added on load.
            objGlobalDPLink.CommunicationChanged -= new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            StopCommunicationLayer();
        }

        private void GetMessageTexts()
        {
            // Reads from the Messages resource set in the assembly that defines that type, using
            // the current UI culture.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            TXTComNotStarted = rm.GetString("ComNotStarted");
            TXTWaitForECU = rm.GetString("ComWaitStatus");
            TXTNoFunctionAvailable = rm.GetString("SORT_NA");
        }

        void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            CheckCommunicationState();
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
            StopCommunicationLayer();
        }

        private void CheckCommunicationState()
        {
            try
            {
                // These three states mean no ECU session. The page shows the not-started text and
                // tears down any shown control.
                if (objGlobalDPLink.CommunicationState == CommunicationState.NotOpened
                    || objGlobalDPLink.CommunicationState == CommunicationState.Opened
                    || objGlobalDPLink.CommunicationState == CommunicationState.NotAvailable)
                {
                    ComChecker.Text = TXTComNotStarted;
                    HideBrakingTestControl();
                }
                else if (objGlobalDPLink.CommunicationState == CommunicationState.ConnectedECU)
                {
                    // Only a new or different ECU rebuilds the grid. For the same ECU the current
                    // control, whether confirmation or driver, stays as it is.
                    if (objLastConnectedECU == null || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                    {
                        FunctionsGrid.Children.Clear();

                        if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.KWP)
                        {
                            // Only these four KWP project types offer the SORT driver. Any other
                            // KWP ECU, every UDS ECU and any other protocol get the not-available
                            // text instead.
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.nWANDLG5S
                                || objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.nWANDLG90
                                || objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.nWANDLG50
                                || objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.nWANDLG10)
                            {
                                ComChecker.Text = "";

                                AvailableCheckControlKWP = new VDTSORTConfirmeKWPControl();
                                AvailableCheckControlKWP.SortConfirmed.Click += new RoutedEventHandler(SortConfirmedKWP_Click);
                                AvailableCheckControlKWP.SortCancel.Click += new RoutedEventHandler(SortCancel_Click);
                                // Collapsing the row hides the status text while a control fills
                                // the page. HideBrakingTestControl sets it back to 30.
                                ComCheckerRow.Height = new GridLength(0);

                                FunctionsGrid.Children.Clear();
                                FunctionsGrid.Children.Add(AvailableCheckControlKWP);

                                // Stored only on this path. After a not-available result the field
                                // stays null, so every later ConnectedECU notification evaluates
                                // the ECU again.
                                objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                ComChecker.Text = TXTNoFunctionAvailable;
                                HideBrakingTestControl();
                            }
                        }
                        else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.UDS)
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideBrakingTestControl();
                        }
                        else
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideBrakingTestControl();
                        }
                    }
                }
                else
                {
                    // Any other state, e.g. while a connection is being set up: if the grid still
                    // belongs to the current ECU it is kept and only the text is cleared,
                    // otherwise the page resets and waits.
                    if (objLastConnectedECU == null || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                    {
                        HideBrakingTestControl();
                        ComChecker.Text = TXTWaitForECU;
                    }
                    else
                    {
                        ComChecker.Text = "";
                        //Das TestAvailableControl ist schon aktiv nichts weiter machen
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void SortConfirmedKWP_Click(object sender, RoutedEventArgs e)
        {
            // Reuses an existing driver control. After StopCommunicationLayer has cleared it, a
            // fresh one is built.
            if (TheControlKWP == null)
            {
                TheControlKWP = new VDTSORTDriverKWPControl();
            }

            ComCheckerRow.Height = new GridLength(0);

            // Replaces the confirmation control, so the grid holds exactly one child.
            FunctionsGrid.Children.Clear();
            FunctionsGrid.Children.Add(TheControlKWP);
        }

        private void SortConfirmedUDS_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SortCancel_Click(object sender, RoutedEventArgs e)
        {
            // Wired to the confirmation control's cancel button, so declining leaves the page.
            objGlobalDPLink.NavigateHome();
        }

        private void StopCommunicationLayer()
        {
            try
            {
                if (TheControlKWP != null)
                {
                    // The driver control is told to stop before its reference is dropped, because
                    // nothing else here would end its work.
                    TheControlKWP.StopInternalStateMachine();
                }

                // Clearing all references means the next connection and confirmation create new
                // controls.
                AvailableCheckControlKWP = null;
                AvailableCheckControlUDS = null;
                TheControlUDS = null;
                TheControlKWP = null;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void HideBrakingTestControl()
        {
            try
            {
                StopCommunicationLayer();

                // Restores the message row that the confirmation and driver controls collapse to
                // zero.
                ComCheckerRow.Height = new GridLength(30);

                FunctionsGrid.Children.Clear();
                // Forgetting the ECU forces the next ConnectedECU notification to rebuild the
                // controls.
                objLastConnectedECU = null;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
    }
}
