/*
 * Shows an end-of-line configuration control only while communication runs with a supported ECU,
 * and otherwise shows a status message with a home button. On load the page fetches localized
 * texts, subscribes to communication changes and checks the state once. After that, each change is
 * checked again unless the control is writing. ShowEOLControl and HideEOLCOntrol switch between
 * ControlGrid and MessageGrid and set or clear objLastConnectedECU. The navigation guard uses
 * ControlGrid's visibility to decide whether to ask before leaving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics.CodeAnalysis;
using VDT.ApplicationFramework;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer.Defines;
using System.Resources;


namespace CallaRel.Pages
{
	/// <summary>
	/// Interactionlogic for VDTEOL.xaml
	/// </summary>
	public partial class VDTEOL : VDTPage
	{
        /// <summary>
        /// The ECU for which the control was last built. It is compared with the current ECU
        /// information so the control is not rebuilt while the same ECU stays connected, and it is
        /// cleared whenever the control is hidden.
        /// </summary>
        private ECUinformation objLastConnectedECU;
        /// <summary>
        /// The control currently placed in ControlGrid, replaced on each ShowEOLControl. Its
        /// WritingInProgress flag stops state checks from running while it writes.
        /// </summary>
        private VDTEOLUserControl TheControl;

        #region resources
        /// <summary>
        /// German defaults, used only until GetMessageTexts replaces them during Loaded.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist keine EOL-Konfiguration verfügbar.";
        private string TXTCloseWindowTitle = "Fenster schließen";
        private string TXTCloseWindowMessage = "Achtung! Ungespeicherte Daten gehen verloren. ";
        #endregion


        /// <summary>
		/// Initializes a new instance of the <see cref="VDTEOL"/> class.
		/// </summary>
		public VDTEOL()
		{
			// Required to initialize variables
            InitializeComponent();
        }

		/// <summary>
		/// Handles the Loaded event of the VDTPage control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Resetting on every load makes the first check treat any running ECU as new, so the
            // control is built fresh.
            objLastConnectedECU = null;
            TheControl = null;
            GetMessageTexts();
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            // Checks the current state right away, because no change event may arrive while the
            // state stays the same.
            CheckCommunicationState();
            this.HelpPage = "WindowServiceEOL.html";
            objGlobalDPLink.HelpPage = this.HelpPage;
            this.NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
        }

        /// <summary>
        /// Present message box on leave page with an unsaved EOL variant
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void NavigationService_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                // Only navigation to a page of another type, or to a target not yet known, is
                // guarded, so moving to a new VDTEOL instance never prompts.
                if (e.Content == null || e.Content.GetType() != typeof(VDTEOL))
                {
                    // A visible ControlGrid means the EOL control is shown and may hold unsaved
                    // data. When it is hidden, there is nothing to lose, so the handler just
                    // unsubscribes.
                    if (ControlGrid.Visibility == Visibility.Visible)
                    {
                        // No is the default button, so pressing Enter keeps the user on the page.
                        if (MessageBox.Show(TXTCloseWindowMessage, TXTCloseWindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            e.Cancel = true;
                        }
                        else
                        {
                            // Unsubscribing once leaving is confirmed stops this page from
                            // prompting on later navigations of the same NavigationService.
                            this.NavigationService.Navigating -= NavigationService_Navigating;
                        }
                    }
                    else
                    {
                        this.NavigationService.Navigating -= NavigationService_Navigating;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged; navigation goes on unless Cancel was already set.
                objLogger.Log(ex);
            }
        }

		/// <summary>
		/// Handles the CommunicationChanged event of the objGlobalDPLink control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            // While a write is in progress, state changes are ignored so the control and its data
            // stay in place. A change skipped here is not checked again afterwards.
            if (TheControl == null || (TheControl != null && !TheControl.WritingInProgress))
            {
                CheckCommunicationState();
            }
        }

        #region internal helpers
        private void GetMessageTexts()
        {
            ResourceManager objResourceManager = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);
            TXTComNotStarted = objResourceManager.GetString("ComNotStarted");
            TXTWaitForECU = objResourceManager.GetString("ComWaitStatus");
            TXTNoFunctionAvailable = objResourceManager.GetString("EolNotSupported");
            TXTCloseWindowTitle = objResourceManager.GetString("Close");
            TXTCloseWindowMessage = objResourceManager.GetString("CloseUnsaved");
        }

		/// <summary>
		/// Checks the state of the communication.
		/// </summary>
        private void CheckCommunicationState()
        {
            // When there is no communication, the control is hidden and the last ECU is forgotten.
            if (objGlobalDPLink.CommunicationState == CommunicationState.STOPPED ||
                objGlobalDPLink.CommunicationState == CommunicationState.NOT_SET)
            {
                ComChecker.Text = TXTComNotStarted;
                HideEOLCOntrol();
            }
            else if (objGlobalDPLink.CommunicationState == CommunicationState.RUNNING)
            {
                // The control is built only for an ECU that differs from the last one. For
                // example, a second RUNNING event for the same ECU matches no branch and leaves
                // the control as it is.
                if (objLastConnectedECU == null || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                {
                    if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.KWP2000)
                    {
                        // && binds tighter than ||. The supported KWP2000 cases are VCM3 on RPI_CB
                        // or VICOS, VCM3_XFR or VCM3_XFRplus on any hardware, and VCM5 on RPI_CB
                        // or ALIX.
                        if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.VCM3 && objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.RPI_CB ||
                            objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.VCM3 && objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.VICOS ||
                            objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.VCM3_XFR ||
                            objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.VCM3_XFRplus ||
                            (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.VCM5 && (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.RPI_CB ||
                                objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ALIX)))
                        {
                            ComChecker.Text = "";
                            ShowEOLControl();
                            // This is recorded after showing, because ShowEOLControl leaves
                            // objLastConnectedECU untouched.
                            objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                        }
                        else
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideEOLCOntrol();
                        }
                    }
                    else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.UDS)
                    {
                        // For UDS, only VCM3_XFRplus or VCM3 on RPI_CB hardware is supported.
                        if (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.VCM3_XFRplus && objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.RPI_CB ||
                            objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.VCM3 && objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.RPI_CB)
                        {
                            ComChecker.Text = "";
                            ShowEOLControl();
                            objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                        }
                        else
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideEOLCOntrol();
                        }
                    }
                    else
                    {
                        // Any protocol other than KWP2000 or UDS has no EOL configuration.
                        ComChecker.Text = TXTNoFunctionAvailable;
                        HideEOLCOntrol();
                    }
                }
            }
            else
            {
                // For any state other than stopped, unset or running, an unknown or different ECU
                // hides the control and shows the wait text. If the ECU is the same as the one
                // shown, the control stays and the message is cleared.
                if (objLastConnectedECU == null || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                {
                    HideEOLCOntrol();
                    ComChecker.Text = TXTWaitForECU;
                }
                else
                {
                    ComChecker.Text = "";
                }
            }
        }

        /// <summary>
        /// Shows the EOL control.
        /// </summary>
        private void ShowEOLControl()
        {
            // A new instance is created on each call, so whatever the previous control held is
            // dropped with it.
            TheControl = new VDTEOLUserControl();
            ControlGrid.Children.Clear();
            ControlGrid.Children.Add(TheControl);
            ControlGrid.Visibility = Visibility.Visible;
            MessageGrid.Visibility = Visibility.Hidden;
            // The home button is offered only while the status message is shown.
            this.NavigateHome.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Hides the EOL control.
        /// </summary>
        private void HideEOLCOntrol()
        {
            ControlGrid.Visibility = Visibility.Hidden;
            MessageGrid.Visibility = Visibility.Visible;
            this.NavigateHome.Visibility = Visibility.Visible;
            // Clearing this makes the next RUNNING state rebuild the control even for the same
            // ECU.
            objLastConnectedECU = null;
        }
        #endregion

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Leaving the page from here still raises Navigating, so the guard above can run.
            objGlobalDPLink.NavigateHome();
        }
    }
}
