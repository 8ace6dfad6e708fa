/*
 * Hosts a page that picks one sensor-test view from the connected ECU's protocol and project type,
 * and keeps that view in step with the communication state. Loading the page reads the localized
 * texts, sets the title and help page, subscribes to navigation and communication-change events,
 * and then runs CheckCommunicationState. Every later communication change runs that check again.
 * The check either shows a status text in ComChecker with the functions grid emptied, or creates a
 * KWP, E200 or UDS control, puts it in FunctionsGrid and remembers the ECU info in
 * objLastConnectedECU. Leaving the page, by navigation or unload, stops the active control's state
 * machine through StopCommunicationLayer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Defines;
using VDT.Localization.Resources;
using ZenririxDiagnosticThemes;

namespace CallaRel.Pages
{
    public partial class VDTSensorTest : VDTPage
    {
        #region Properties
        /// <summary>
        /// Holds the ECU info the current view was built for. It is compared with the link's
        /// current info so an unchanged ECU keeps its view, and it is reset to null whenever the
        /// view is hidden.
        /// </summary>
        private ECUinformation objLastConnectedECU;
        /// <summary>
        /// Kept so that Unloaded detaches the Navigating handler from the same instance it was
        /// attached to on load.
        /// </summary>
        private NavigationService objSubscribedNavigationService;
        /// <summary>
        /// Each path that creates one of these three controls first calls StopCommunicationLayer,
        /// which nulls all three, so at most one is set after a successful build.
        /// </summary>
        private VDTSensorTestE200Control TheControlE200;
        private VDTSensorTestKWPControl TheControlKWP;
        private VDTSensorTestUDSControl TheControlUDS;

        /// <summary>
        /// These German defaults stand until GetMessageTexts replaces them with localized strings
        /// on load.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist kein  Bremsgeber-Test verfügbar.";
        #endregion

        #region Constructor
        public VDTSensorTest()
        {
            InitializeComponent();
        }
        #endregion

        #region Events
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Per-view state is reset first, so a page that is loaded again after navigation
                // builds its view anew instead of relying on an earlier ECU reference.
                objLastConnectedECU = null;
                TheControlE200 = null;
                TheControlKWP = null;
                TheControlUDS = null;

                // Texts must be loaded before CheckCommunicationState, which writes them into
                // ComChecker.
                GetMessageTexts();
                objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
                this.HelpPage = "WindowServiceSensors.html";
                objGlobalDPLink.HelpPage = this.HelpPage;

                objSubscribedNavigationService = this.NavigationService;
                objSubscribedNavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
                objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);

                // This is the first evaluation; later ones come from CommunicationChanged.
                CheckCommunicationState();
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing with a new delegate instance works because delegate equality compares the
            // target and the method.
            objGlobalDPLink.CommunicationChanged -= new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            if (objSubscribedNavigationService != null)
            {
                objSubscribedNavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
                objSubscribedNavigationService = null;
            }
            // Stops any running state machine so its background polling does not go on after the
            // page is unloaded.
            this.StopCommunicationLayer();
        }

        private void GetMessageTexts()
        {
            System.Resources.ResourceManager objLocal = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            this.TXTComNotStarted = objLocal.GetString("ComNotStarted");
            this.TXTWaitForECU = objLocal.GetString("ComWaitStatus");
            this.TXTNoFunctionAvailable = objLocal.GetString("SensorT_NA");
        }

        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            CheckCommunicationState();
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Polling is stopped as soon as navigation away begins, before the page unloads.
            this.StopCommunicationLayer();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Maps the link's CommunicationState to the UI. Error, Stopped and PortWatcher show the
        /// not-started text and hide the view. NewEcuInfoAvaiable builds a view for a new ECU. Any
        /// other state shows the waiting text unless the current ECU already has a view.
        /// </summary>
        private void CheckCommunicationState()
        {
            try
            {
                if (objGlobalDPLink.CommunicationState == CommunicationState.Error
                    || objGlobalDPLink.CommunicationState == CommunicationState.Stopped
                    || objGlobalDPLink.CommunicationState == CommunicationState.PortWatcher)
                {
                    ComChecker.Text = this.TXTComNotStarted;

                    HideBrakingTestControl();
                }
                else if (objGlobalDPLink.CommunicationState == CommunicationState.NewEcuInfoAvaiable)
                {
                    // A view is rebuilt only when none exists or the ECU info differs from the one
                    // it was built for, so repeated notifications for the same info keep the
                    // running view.
                    if (objLastConnectedECU == null
                         || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                    {
                        // Cleared before adding, so FunctionsGrid holds at most one sensor view;
                        // the previous view's state machine is stopped first.
                        this.StopCommunicationLayer();
                        // The grid is cleared before anything is added, so it holds at most one
                        // sensor view. The previous view's state machine has already been stopped
                        // by the call above.
                        FunctionsGrid.Children.Clear();

                        // ISO14230
                        if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.KWP2000)
                        {
                            // Under KWP2000 only the LINIE, EWBA and KWSM project types get a
                            // view; any other project gets the not-available text.
                            if ((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.LINIE)
                                || (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.EWBA)
                                || (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.KWSM))
                            {
                                // An empty text together with a zero-height ComCheckerRow hides
                                // the status row while the view is shown; HideBrakingTestControl
                                // sets the row back to 30.
                                ComChecker.Text = "";

                                TheControlKWP = new VDTSensorTestKWPControl();

                                ComCheckerRow.Height = new GridLength(0);
                                FunctionsGrid.Children.Add(TheControlKWP);
                                // The ECU is recorded only when a view was built. Unsupported
                                // combinations leave the field null through
                                // HideBrakingTestControl, so a later notification tries again.
                                objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                ComChecker.Text = this.TXTNoFunctionAvailable;
                                HideBrakingTestControl();
                            }
                        }
                        else
                        // ISO9141
                        if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.E200)
                        {
                            // Under E200 only the HY3FCV project type has a view.
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.HY3FCV)
                            {
                                ComChecker.Text = "";

                                TheControlE200 = new VDTSensorTestE200Control();

                                ComCheckerRow.Height = new GridLength(0);
                                FunctionsGrid.Children.Add(TheControlE200);

                                objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                ComChecker.Text = this.TXTNoFunctionAvailable;
                                HideBrakingTestControl();
                            }
                        }
                        else
                        // ISO15765
                        if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.ISO15765)
                        {
                            // Under ISO15765 the LINIE and LINIE_UDS project types share the UDS
                            // view.
                            if ((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.LINIE)
                                || (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.LINIE_UDS))
                            {
                                ComChecker.Text = "";

                                TheControlUDS = new VDTSensorTestUDSControl();

                                ComCheckerRow.Height = new GridLength(0);
                                FunctionsGrid.Children.Add(TheControlUDS);

                                objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                ComChecker.Text = this.TXTNoFunctionAvailable;
                                HideBrakingTestControl();
                            }
                        }
                        else
                        {
                            // Any other protocol has no sensor test.
                            ComChecker.Text = this.TXTNoFunctionAvailable;
                            HideBrakingTestControl();
                        }
                    }
                }
                else
                {
                    // In any other state, a view that belongs to the current ECU info stays and
                    // only the text is cleared. Otherwise the view is dropped and the waiting text
                    // is shown, for example when the ECU info has changed but NewEcuInfoAvaiable
                    // has not arrived yet.
                    if (objLastConnectedECU == null
                        || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                    {
                        HideBrakingTestControl();
                        ComChecker.Text = this.TXTWaitForECU;
                    }
                    else
                    {
                        ComChecker.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Stops each non-null control's state machine and then nulls all three references. An
        /// exception from one stop is logged and skips the remaining steps.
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
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Returns to the no-view state: stops polling, forgets the ECU so the next
        /// NewEcuInfoAvaiable rebuilds, shows the 30-pixel status row and removes the view from the
        /// grid.
        /// </summary>
        private void HideBrakingTestControl()
        {
            try
            {
                this.StopCommunicationLayer();
                objLastConnectedECU = null;
                ComCheckerRow.Height = new GridLength(30);
                FunctionsGrid.Children.Clear();
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }
        #endregion

        #region Event Handler
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
        #endregion
    }
}
