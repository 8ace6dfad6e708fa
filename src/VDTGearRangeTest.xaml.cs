/*
 * Hosts the gear-range-selector test and chooses which test control to show from the communication
 * state and the connected ECU. CheckCommunicationState runs when the page loads and on each
 * CommunicationChanged notification. Once communication has started, it matches the ECU's protocol
 * and project type to the KWP, E200 or UDS control, or shows a not-available message. TheControl
 * and objLastConnectedECU record the shown control and the ECU it was built for, so repeated
 * notifications for that ECU leave the control in place. Leaving, unloading or hiding calls
 * StopCommunicationLayer, which stops the control's polling state machine before dropping it.
 */
namespace CallaRel.Pages
{
    using System;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;

    using VDT.ApplicationFramework;
    using VDT.BasicApplicationLayer.IO.Logging;
    using VDT.DiagnosticLayer.Defines;
    using VDT.ApplicationFramework.CommunicationLayer;
    

    using ZenririxDiagnosticThemes;

    public partial class VDTGearRangeTest : VDTPage
    {
        /// <summary>
        /// ECU the current control was built for; it is null whenever no control is shown, which
        /// forces a rebuild on the next Started state.
        /// </summary>
        private ECUinformation objLastConnectedECU;
        /// <summary>
        /// Typed as Object so one field can hold any of the three test controls;
        /// StopCommunicationLayer tells them apart by their exact type.
        /// </summary>
        private Object TheControl = null;

        /// <summary>
        /// German defaults, replaced by localized resources in GetMessageTexts when the page loads.
        /// </summary>
        private String TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private String TXTWaitForECU = "Warte auf ECU-Status";
        private String TXTNoFunctionAvailable = "Für diese Steuerung ist kein Tastenschalter-Test verfügbar.";
        private String TXTTestDescription = "Betätigen Sie nacheinander die einzelnen Tasten des Tastenschalters.";
        
        public VDTGearRangeTest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the stored ECU and control so a reloaded page rebuilds its control, registers the
        /// handlers, and then evaluates the current state once so the page is filled without
        /// waiting for a CommunicationChanged notification.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.objLastConnectedECU = null;

                this.TheControl = null;

                this.GetMessageTexts();

                // The window title reads the application name, a dash, and this page's title.
                objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + base.Title;
                base.HelpPage = "WindowServiceGearRangeSelector.html";
                objGlobalDPLink.HelpPage = base.HelpPage;

                // Removed again in NavigationService_Navigating, so it is added afresh on each
                // load.
                base.NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);

                objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);

                this.CheckCommunicationState();
            }
            catch (Exception exc)
            {
                this.objLogger.Log(exc);
            }
        }

        /// <summary>
        /// Unsubscribes itself and stops polling as soon as navigation away from the page begins.
        /// </summary>
        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            this.NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
            this.StopCommunicationLayer();
        }
        
        /// <summary>
        /// A new delegate for the same method and target compares equal to the one added on load,
        /// so this removal detaches it.
        /// </summary>
        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.CommunicationChanged -= new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            this.StopCommunicationLayer();
        }

        private void GetMessageTexts()
        {
            ResourceManager objTextResources = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            this.TXTComNotStarted = objTextResources.GetString("ComNotStarted");
            this.TXTWaitForECU = objTextResources.GetString("ComWaitStatus");
            this.TXTNoFunctionAvailable = objTextResources.GetString("GearRange_NA");
            this.TXTTestDescription = objTextResources.GetString("GearRange_PressButtons");
        }

        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            this.CheckCommunicationState();
        }

        /// <summary>
        /// Error, NotStarted and Starting hide the control and show the not-started text. Started
        /// builds a control only if none exists for the current ECU; the old one is stopped and
        /// removed first. KWP2000HbCAN with ZF, EST1 or EST2 gets the KWP control, ETHERNET with
        /// E200 gets the E200 control, and UDS with ZF or EST3 gets the UDS control; any other pair
        /// shows the not-available text. In any other state, the control is hidden with the wait
        /// text unless it belongs to the reported ECU.
        /// </summary>
        private void CheckCommunicationState()
        {
            try
            {
                if (objGlobalDPLink.CommunicationState == CommunicationState.Error || objGlobalDPLink.CommunicationState == CommunicationState.NotStarted || objGlobalDPLink.CommunicationState == CommunicationState.Starting)
                {
                    this.ComChecker.Text = this.TXTComNotStarted;

                    this.HideGearRangeTestTestControl();
                }
                else if (objGlobalDPLink.CommunicationState == CommunicationState.Started)
                {
                    // Keeps repeated Started notifications for the same ECU from rebuilding the
                    // control and restarting its polling.
                    if (this.objLastConnectedECU == null || this.objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                    {
                        this.StopCommunicationLayer();
                        this.FunctionsGrid.Children.Clear();

                        if(objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.KWP2000HbCAN)
                        {
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.ZF || objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.EST1 || objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.EST2)
                            {
                                this.PressButtons.Text = this.TXTTestDescription;
                                this.ComChecker.Text = "";
                                this.TheControl = new VDTGearRangeSelectorTestKWPControl();
                                // Collapsing the status row gives its space to the test control;
                                // HideGearRangeTestTestControl restores it to 30 pixels.
                                this.ComCheckerRow.Height = new GridLength(0);
                                this.FunctionsGrid.Children.Add((VDTGearRangeSelectorTestKWPControl)this.TheControl);
                                // Stored only after a control is added, so an unsupported ECU is
                                // checked again on every notification.
                                this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                this.ComChecker.Text = this.TXTNoFunctionAvailable;

                                this.HideGearRangeTestTestControl();
                            } 
                        }
                        else if(objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.ETHERNET)
                        {
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.E200)
                            {
                                this.ComChecker.Text = "";
                                this.PressButtons.Text = this.TXTTestDescription;
                                this.TheControl = new VDTGearRangeSelectorTestE200Control();
                                this.ComCheckerRow.Height = new GridLength(0);
                                this.FunctionsGrid.Children.Add((VDTGearRangeSelectorTestE200Control)this.TheControl);
                                this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                this.ComChecker.Text = this.TXTNoFunctionAvailable;

                                this.HideGearRangeTestTestControl();
                            } 
                        }
                        else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.UDS)
                        {
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.ZF || objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.EST3)
                            {
                                this.PressButtons.Text = this.TXTTestDescription;
                                this.ComChecker.Text = "";
                                this.TheControl = new VDTGearRangeSelectorTestUDSControl();
                                this.ComCheckerRow.Height = new GridLength(0);
                                this.FunctionsGrid.Children.Add((VDTGearRangeSelectorTestUDSControl)this.TheControl);
                                this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                this.ComChecker.Text = this.TXTNoFunctionAvailable;

                                this.HideGearRangeTestTestControl();
                            }
                        }
                        else
                        {
                            this.ComChecker.Text = this.TXTNoFunctionAvailable;

                            this.HideGearRangeTestTestControl();
                        }

                    }
                }
                else
                {
                    // A control is kept only when it was built for the ECU now reported; otherwise
                    // it is hidden until Started arrives again.
                    if (this.objLastConnectedECU == null || this.objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                    {
                        this.HideGearRangeTestTestControl();
                        this.ComChecker.Text = this.TXTWaitForECU;
                    }
                    else
                    {
                        this.ComChecker.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {                
                this.objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Stops and removes the current control and clears the stored ECU, so the next Started
        /// state builds a new one, and reopens the status row for the message text.
        /// </summary>
        private void HideGearRangeTestTestControl()
        {
            try
            {
                this.StopCommunicationLayer();
                this.objLastConnectedECU = null;
                this.ComCheckerRow.Height = new GridLength(30);
                this.PressButtons.Text = "";
                this.FunctionsGrid.Children.Clear();
                this.TheControl = null;
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Stops the polling of whichever control is held, matching only its exact type, and then
        /// drops the reference. For the KWP control this stops and releases its static state
        /// machine, so a later KWP control starts a new one.
        /// </summary>
        private void StopCommunicationLayer()
        {
            try
            {
                if (this.TheControl != null)
                {
                    if (this.TheControl.GetType() == typeof(VDTGearRangeSelectorTestKWPControl))
                    {
                        ((VDTGearRangeSelectorTestKWPControl)this.TheControl).StopInternalStateMachine();
                    }
                    if (this.TheControl.GetType() == typeof(VDTGearRangeSelectorTestE200Control))
                    {
                        ((VDTGearRangeSelectorTestE200Control)this.TheControl).StopInternalStateMachine();
                    }
                    if (this.TheControl.GetType() == typeof(VDTGearRangeSelectorTestUDSControl))
                    {
                        ((VDTGearRangeSelectorTestUDSControl)this.TheControl).StopInternalStateMachine();
                    }
                }
                // Cleared even when no type matched, so a second call, such as Unloaded after
                // Navigating, does not stop the same control again.
                this.TheControl = null;
            }
            catch (Exception ex)
            {
                this.objLogger.Log(ex);
            }
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
    }
}
