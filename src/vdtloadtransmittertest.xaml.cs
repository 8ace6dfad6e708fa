/*
 * Hosts the load-transmitter control that fits the connected ECU and tears it down when the
 * connection changes or the page is left. Every communication change runs CheckCommunicationState.
 * It reads the global link's state and ECU information, picks the KWP, E200 or UDS control by
 * protocol and project type, and records in objLastConnectedECU the ECU the control was built for.
 * StopCommunicationLayer stops the chosen control's state machine. It runs on navigation away, on
 * unload, before a new control is built, and from HideBrakingTestControl, which also shows the
 * status row and empties the host grid.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Resources;

using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;

using VDT.DiagnosticLayer.Defines;

using VDT.BasicApplicationLayer.IO;

using VDT.Localization.Resources;

using System.Diagnostics.CodeAnalysis;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for LoadTransmitterTest
    /// </summary>
    public partial class VDTLoadTransmitterTest : VDTPage
    {
        #region class globales

        /// <summary>
        /// Default texts; GetMessageTexts replaces them from resources when the page loads.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist kein  Lastgeber-Test verfügbar.";

        /// <summary>
        /// ECU the current control was built for. It is compared with != against the link's current
        /// ECU information to decide whether the control must be rebuilt. It is reset to null
        /// whenever the control is hidden, so the next Connected state builds it again.
        /// </summary>
        private ECUinformation objLastConnectedECU;
        
        /// <summary>
        /// After CheckCommunicationState, at most one of these three is non-null, because all are
        /// cleared before one is created.
        /// </summary>
        private VDTLoadTransmitterE200Control TheControllE200;
        private VDTLoadTransmitterKWPControl TheControllKWP;
        private VDTLoadTransmitterUDSControl TheControllUDS;
        #endregion

        #region Konstructor

        /// <summary>
        /// Standard-Konstruktor
        /// </summary>
        public VDTLoadTransmitterTest()
        {
            InitializeComponent();
        }

        #endregion

        #region Base and exit events

        /// <summary>
        /// VDTPage_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Resets all state, so the first check after every load builds a new control.
                objLastConnectedECU = null;
                TheControllE200 = null;
                TheControllKWP = null;
                TheControllUDS = null;

                // Texts are loaded before CheckCommunicationState writes any of them to
                // ComChecker.
                GetMessageTexts();

                objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
                this.HelpPage = "WindowServiceLoadTransmitter.html";
                objGlobalDPLink.HelpPage = this.HelpPage;
                
                // eventhandler
                this.NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
                objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);

                // Runs the check once at load, so a connection that already exists is shown
                // without waiting for a change event.
                CheckCommunicationState();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// VDTPage_Unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same method and target removes the handler added on load.
            objGlobalDPLink.CommunicationChanged -= new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            
            StopCommunicationLayer();
        }

        private void GetMessageTexts()
        {
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            TXTComNotStarted = rm.GetString("ComNotStarted");
            TXTWaitForECU = rm.GetString("ComWaitStatus");

            TXTNoFunctionAvailable = rm.GetString("LoadTrans_NA");
        }

        /// <summary>
        /// objGlobalDPLink_CommunicationChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            CheckCommunicationState();
        }

        /// <summary>
        /// NavigationService_Navigating
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // The handler removes itself so it runs once per subscription, then stops the running
            // control's polling.
            this.NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
            StopCommunicationLayer();
        }


        /// <summary>
        /// CheckCommunicationState
        /// </summary>
        private void CheckCommunicationState()
        {
            try
            {
                //---------------------------------------------------------------

                if (objGlobalDPLink.CommunicationState == CommunicationState.NotStarted ||
                    objGlobalDPLink.CommunicationState == CommunicationState.Disconnected ||
                    objGlobalDPLink.CommunicationState == CommunicationState.Connecting)
                {
                    // NotStarted, Disconnected and Connecting all show the not-started text and
                    // remove any control.
                    ComChecker.Text = TXTComNotStarted;
                    HideBrakingTestControl();
                }
                else if (objGlobalDPLink.CommunicationState == CommunicationState.Connected)
                {
                    // reload control after great com (e.g. change of ECU)
                    if ((objLastConnectedECU == null) ||
                        (objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation))
                    {
                        // The old control is stopped and the grid emptied first, so only one state
                        // machine runs and the grid holds at most one child.
                        StopCommunicationLayer();
                        FunctionsGrid.Children.Clear();

                        // For KWP, only the project types Projekt_4fach, Hogan_AT5_Verreist and
                        // Projekt_8frw get the KWP control; any other KWP project gets the
                        // not-available text.
                        if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.Kwp)
                        {
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.Projekt_4fach ||
                                objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.Hogan_AT5_Verreist ||
                                objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.Projekt_8frw)
                            {
                                ComChecker.Text = "";

                                TheControllKWP = new VDTLoadTransmitterKWPControl();

                                ComCheckerRow.Height = new GridLength(0); // the row must be hide, for right display of the monitor

                                FunctionsGrid.Children.Add(TheControllKWP);

                                // Set only after the control is added. If creation throws, the
                                // value still differs from the link's ECU, and the next change
                                // event tries again.
                                objLastConnectedECU = (objGlobalDPLink.CommunicationEcuInformation);
                            }
                            else
                            {
                                ComChecker.Text = TXTNoFunctionAvailable;
                                HideBrakingTestControl();
                            }
                        }

                        else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.E200)
                        {
                            // For E200, only Hogan_AT5 is served.
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.Hogan_AT5)
                            {
                                ComChecker.Text = "";

                                TheControllE200 = new VDTLoadTransmitterE200Control();

                                ComCheckerRow.Height = new GridLength(0); // the row must be hide, for right display of the monitor

                                FunctionsGrid.Children.Add(TheControllE200);

                                objLastConnectedECU = (objGlobalDPLink.CommunicationEcuInformation);
                            }
                            else
                            {
                                ComChecker.Text = TXTNoFunctionAvailable;
                                HideBrakingTestControl();
                            }
                        }

                        else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.Uds)
                        {
                            // For UDS, Projekt_4fach and Projekt_VerreistUds are served.
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.Projekt_4fach ||
                                objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.Projekt_VerreistUds)
                            {
                                ComChecker.Text = "";

                                TheControllUDS = new VDTLoadTransmitterUDSControl();

                                ComCheckerRow.Height = new GridLength(0); // the row must be hide, for right display of the monitor

                                FunctionsGrid.Children.Add(TheControllUDS);

                                objLastConnectedECU = (objGlobalDPLink.CommunicationEcuInformation);
                            }
                            else
                            {
                                ComChecker.Text = TXTNoFunctionAvailable;
                                HideBrakingTestControl();
                            }
                        }
                        else
                        {
                            // Any other protocol has no load-transmitter test.
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideBrakingTestControl();
                        }
                    }
                }
                else
                {
                    // For any other state, a control already built for the same ECU stays and only
                    // the message is cleared. Otherwise the control is removed and the wait text
                    // shown.
                    if ((objLastConnectedECU == null) ||
                        (objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation))
                    {
                        HideBrakingTestControl();
                        ComChecker.Text = TXTWaitForECU;
                    }
                    else
                    {
                        ComChecker.Text = "";
                    }
                }

                
                //---------------------------------------------------------------
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// StopCommunicationLayer
        /// </summary>
        private void StopCommunicationLayer()
        {
            try
            {
                if (TheControllKWP != null)
                {
                    // For the KWP control, this also clears that control type's shared static
                    // machine.
                    TheControllKWP.StopInternalStateMachine();
                }

                if (TheControllE200 != null)
                {
                    TheControllE200.StopInternalStateMachine();
                }
                
                if (TheControllUDS != null)
                {
                    TheControllUDS.StopInternalStateMachine();
                }

                // All three are cleared whether or not a control existed.
                TheControllKWP = null;
                TheControllE200 = null;
                TheControllUDS = null;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// HideBrakingTestControl
        /// </summary>
        private void HideBrakingTestControl()
        {
            try
            {
                // Polling stops before the control leaves the grid.
                StopCommunicationLayer();

                // Opens the 30 px status row so that the message in ComChecker is visible.
                ComCheckerRow.Height = new GridLength(30); // the row must be show, for com check message

                FunctionsGrid.Children.Clear();
                // Null forces the next Connected check to build a control again.
                objLastConnectedECU = null;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        #endregion

        #region Base on button event

        /// <summary>
        /// NavigateHome_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }

        #endregion

        




    }
}
