/*
 * Hosts the digital I/O view for whichever ECU the global communication link is connected to,
 * choosing one of three child controls by protocol and project type. Page load resets the
 * remembered ECU and control fields, loads localized texts, hooks navigation and
 * communication-change events, and runs CheckCommunicationState, which then runs again on every
 * communication change. That method either shows a status text in ComChecker and empties
 * FunctionsGrid, or creates the matching control, collapses the status row and remembers the ECU
 * so the same ECU is not rebuilt. Leaving the page, by navigation or unload, stops the child
 * controls' state machines through StopCommunicationLayer.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using VDT.ApplicationFramework;
using VDT.DiagnosticLayer.Defines;
using VDT.ApplicationFramework.CommunicationLayer;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTDigitalIO.xaml
    /// </summary>
    public partial class VDTDigitalIO : VDTPage
    {
        #region private types

        /// <summary>
        /// ECU for which a control was last built; null means none is shown.
        /// CheckCommunicationState compares it with != against the link's current ECU information
        /// to decide whether to rebuild, and sets it only after a supported control has been added.
        /// </summary>
        private ECUinformation objLastConnectedECU = null;

        /// <summary>
        /// Child controls created by CheckCommunicationState. StopCommunicationLayer stops each one
        /// that is non-null and then clears all three, so it can be called repeatedly without harm.
        /// </summary>
        private VDTDigitalIOE200Control TheControlE200 = null;
        private VDTDigitalIOKWPControl TheControlKWP = null;
        private VDTDigitalIOUDSControl TheControlUDS = null;

        #endregion

        #region private messages

        /// <summary>
        /// German defaults. GetMessageTexts replaces them with localized resource strings on page
        /// load, and they are then shown in ComChecker as status texts and in ProgressBox as
        /// progress texts.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist keine Digital IO Anzeige verfügbar.";
        private string TXTreadEOL = "Prüfe EOL Konfiguration ...";
        private string TXTreadDataset = "Prüfe Datensatz Konfiguration ...";

        #endregion

        public VDTDigitalIO()
        {
            InitializeComponent();
        }

        #region local events

        /// <summary>
        /// Fields are reset first because Loaded can run again for the same page instance, and a
        /// stale objLastConnectedECU would make CheckCommunicationState skip building the control.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                objLastConnectedECU = null;
                TheControlE200 = null;
                TheControlKWP = null;
                TheControlUDS = null;

                // Texts must be loaded before CheckCommunicationState, which writes them to
                // ComChecker.
                GetMessageTexts();
                objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
                this.HelpPage = "WindowServiceDigitalIO.html";
                objGlobalDPLink.HelpPage = this.HelpPage;
                ProgressBox.Text = "";
                // Navigating away stops the child state machines before the page leaves. The
                // handler removes itself on its first call, and the next Loaded adds it again.
                this.NavigationService.Navigating += new System.Windows.Navigation.NavigatingCancelEventHandler(NavigationService_Navigating);
                // Every change of link state re-runs the same check, so the page follows connects,
                // disconnects and ECU switches while it is shown.
                objGlobalDPLink.CommunicationChanged += new System.Windows.RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
                // Initial evaluation, because the link may already be connected when the page
                // appears.
                CheckCommunicationState();
            }

            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Unsubscribing here keeps a page that is no longer shown from reacting to link changes.
        /// The -= with a new delegate works because delegates to the same method on the same target
        /// compare equal.
        /// </summary>
        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            StopCommunicationLayer();
            objGlobalDPLink.CommunicationChanged -= new System.Windows.RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
        }

        #endregion

        #region local functions

        /// <summary>
        /// sets the messagetexts by read from the language and culture resources
        /// </summary>
        private void GetMessageTexts()
        {
            // Looks up keys in the Messages resources of the localization assembly for the current
            // UI culture. GetString returns null for a missing key.
            System.Resources.ResourceManager myResMan = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            TXTComNotStarted = myResMan.GetString("ComNotStarted");
            TXTWaitForECU = myResMan.GetString("ComWaitStatus");
            TXTNoFunctionAvailable = myResMan.GetString("ComIOTestNA");
            TXTreadEOL = myResMan.GetString("ComCheckEOL");
            TXTreadDataset = myResMan.GetString("ComCheckDataset");
        }

        #endregion

        #region events

        private void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            this.NavigationService.Navigating -= new System.Windows.Navigation.NavigatingCancelEventHandler(NavigationService_Navigating);
            StopCommunicationLayer();
        }

        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            CheckCommunicationState();
        }

        /// <summary>
        /// There are three outcomes, chosen by link state. Stopped-like states clear everything and
        /// forget the ECU. StateStarted builds a control once per new ECU. Any other state shows a
        /// waiting text unless the same ECU is still shown. Example: state StateStarted, protocol
        /// ISO_14230_4_KWP_FAST and project LUC_VFV produce a KWP control, a status row of height 0
        /// and a set objLastConnectedECU; a second call with the same ECU then does nothing.
        /// </summary>
        private void CheckCommunicationState()
        {
            try
            {
                if (objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.StateFatalErrorOccurred ||
                    objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.StateNotStarted ||
                    objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.StateStopped)
                {
                    ComChecker.Text = TXTComNotStarted;
                    this.HideDigitalIOControl();
                    // Forgetting the ECU forces a rebuild when the link starts again, even for the
                    // same ECU.
                    objLastConnectedECU = null;
                }
                else if (objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.StateStarted)
                {
                    // Skips the whole block while the remembered ECU is still current, so repeated
                    // StateStarted notifications leave the running control untouched.
                    if (objLastConnectedECU == null || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                    {
                        // Removes any previous child from view before a new one is chosen. The
                        // unsupported cases below also stop the state machines, through
                        // HideDigitalIOControl.
                        FunctionsGrid.Children.Clear();

                        if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.ISO_14230_4_KWP_FAST)
                        {
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.FlyBy ||
                                objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.LUC_HFV ||
                                objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.LUC_VFV)
                            {
                                ComChecker.Text = "";
                                TheControlKWP = new VDTDigitalIOKWPControl();
                                TheControlKWP.DigitalIO_KWP_StateChangedEvent += new DigitalIOStateChanged(TheControlKWP_DigitalIO_KWP_StateChangedEvent);
                                // Collapsing the status row gives the child control the space;
                                // HideDigitalIOControl restores the row to 30.
                                ComCheckerRow.Height = new GridLength(0);
                                FunctionsGrid.Children.Add(TheControlKWP);
                                objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                // objLastConnectedECU is not set in unsupported cases, so every
                                // later StateStarted notification repeats this evaluation.
                                ComChecker.Text = TXTNoFunctionAvailable;
                                this.HideDigitalIOControl();
                            }
                        }
                        else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.ISO_9141_2_5_BAUD)
                        {
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.LUC_DL_HFV)
                            {
                                ComChecker.Text = "";
                                // No progress handler is attached here, because the E200 control
                                // class declares no state-changed event, so ProgressBox is not
                                // updated for this protocol.
                                TheControlE200 = new VDTDigitalIOE200Control();
                                ComCheckerRow.Height = new GridLength(0);
                                FunctionsGrid.Children.Add(TheControlE200);
                                objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                ComChecker.Text = TXTNoFunctionAvailable;
                                this.HideDigitalIOControl();
                            }
                        }
                        else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.ISO_14230_4_UDS)
                        {
                            if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.FlyBy || 
                                objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.LUC_HP_VFV)
                            {
                                ComChecker.Text = "";
                                TheControlUDS = new VDTDigitalIOUDSControl();
                                TheControlUDS.DigitalIO_UDS_StateChangedEvent += new DigitalIOStateChanged(TheControlUDS_DigitalIO_UDS_StateChangedEvent);
                                ComCheckerRow.Height = new GridLength(0);
                                FunctionsGrid.Children.Add(TheControlUDS);
                                objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                            }
                            else
                            {
                                ComChecker.Text = TXTNoFunctionAvailable;
                                this.HideDigitalIOControl();
                            }
                        }
                        else
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            this.HideDigitalIOControl();
                        }
                    }
                }
                else // Fall in dem wir nicht wissen, ob Verbindung vorhanden ist. 
                {
                    // For intermediate states, a control already shown for the same ECU is kept
                    // and only the status text is cleared. Otherwise the view is emptied and the
                    // waiting text is shown, without forgetting objLastConnectedECU.
                    if (objLastConnectedECU == null || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                    {
                        this.HideDigitalIOControl();
                        ComChecker.Text = TXTWaitForECU;
                    }
                    else
                    {
                        ComChecker.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Stops the child state machines before clearing the grid, so no background polling
        /// continues for controls that are removed. It then reopens the 30-unit status row for
        /// ComChecker.
        /// </summary>
        private void HideDigitalIOControl()
        {
            try
            {
                StopCommunicationLayer();
                ComCheckerRow.Height = new GridLength(30);
                FunctionsGrid.Children.Clear();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Called from unload, from navigation and from HideDigitalIOControl. Each control is
        /// null-checked, so a call with nothing set only clears the fields.
        /// </summary>
        private void StopCommunicationLayer()
        {
            try
            {
                if (TheControlKWP != null)
                {
                    TheControlKWP.StopInternalStateMachine();
                }

                if (TheControlE200 != null)
                {
                    TheControlE200.StopInternalStateMachine();
                }

                if (TheControlUDS != null)
                {
                    TheControlUDS.StopInternalStateMachine();
                }

                TheControlKWP = null;
                TheControlE200 = null;
                TheControlUDS = null;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Maps the child's reported state to ProgressBox: reading EOL and reading the data set
        /// show their texts, while polling and any other state clear it. Example: readEOL shows
        /// TXTreadEOL until a later pollData clears it.
        /// </summary>
        private void TheControlUDS_DigitalIO_UDS_StateChangedEvent(object sender, DigitalIO_StateChangedEvent e)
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
        /// Same mapping as the UDS handler. A failure while setting the text is logged and the box
        /// is cleared.
        /// </summary>
        private void TheControlKWP_DigitalIO_KWP_StateChangedEvent(object sender, DigitalIO_StateChangedEvent e)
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

        #endregion

        /// <summary>
        /// Delegates home navigation to the global link object.
        /// </summary>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
    }
}
