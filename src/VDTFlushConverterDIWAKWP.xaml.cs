/*
 * Shows the converter flush function for the connected control unit, but only when that unit
 * qualifies, and moves the user through a condition check before the flush control itself. On load
 * the page clears its state, loads localized texts, hooks the communication and navigation events,
 * and calls CheckCommunicationState. CheckCommunicationState decides what is shown. A new,
 * supported CAN unit gets the condition test control, and clicking its confirm button swaps in the
 * flush control. HideFlushControl is the shared teardown for unload, home navigation and
 * unsupported or lost connections. objLastConnectedECU, TheConditionCheck and TheControl hold the
 * state that these paths share.
 */
using System.Text;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using VDT.ApplicationFramework;
using VDT.DiagnosticLayer.Defines;
using VDT.Localization.Resources;
using VDT.ApplicationFramework.CommunicationLayer;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTFlushConverterDIWAKWP.xaml
    /// </summary>
    public partial class VDTFlushConverterDIWAKWP : VDTPage
    {
          #region Code behind definition

        /// <summary>
        /// The unit the condition check was last built for. While it matches the current unit,
        /// repeated Connected events leave the shown control alone. HideFlushControl sets it to
        /// null so the next check rebuilds the view.
        /// </summary>
        private VDT.ApplicationFramework.CommunicationLayer.ECUinformation objLastConnectedECU;

        /// <summary>
        /// The confirmation step shown first. TheControl is the flush control that replaces it;
        /// both are null after HideFlushControl.
        /// </summary>
        private VDTFlushConverterDIWAKWPConditionTestControl TheConditionCheck;
        private VDTFlushConverterDIWAKWPControl TheControl;

        // Page Texts definition
        string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        /// <summary>
        /// These German defaults are overwritten on every load by GetMessageTexts.
        /// </summary>
        string TXTWaitForECU = "Warte auf ECU-Status";
        string TXTNoFunctionAvailable = "Für diese Steuerung ist keine Ölwechseluntertützung verfügbar.";
        string TXTCheckConditions = "Prüfe Fahrzeugbedingungen für Ölwechseluntertützung";

        public VDTFlushConverterDIWAKWP()
        {
            this.InitializeComponent();
        }
        #endregion Code behind definition

        #region Local Events
        /// <summary>
        /// Handles the Loaded event of this page.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset on every load so the first CheckCommunicationState treats any connected unit
            // as new.
            objLastConnectedECU = null;
            TheConditionCheck = null;
            TheControl = null;

            // Texts must be loaded before CheckCommunicationState writes them into ComChecker.
            GetMessageTexts();

            VDTPage.objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            // The handler detaches itself when the page is left, so each load adds it once.
            this.NavigationService.Navigating += new NavigatingCancelEventHandler(NavigationService_Navigating);
            // Removed again on Unloaded, so communication changes re-run the check only while the
            // page is shown.
            VDTPage.objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            // Evaluated at once because the connection may already be up before the page loads.
            CheckCommunicationState();

            HelpPage = "WindowServiceOilChange.html";
            VDTPage.objGlobalDPLink.HelpPage = HelpPage;

        }

        /// <summary>
        /// Handles the Unloaded event of this page.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a new delegate works because delegate equality compares the target and the
            // method.
            VDTPage.objGlobalDPLink.CommunicationChanged -= new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            HideFlushControl();
        }

        private void GetMessageTexts()
        {
            // Reads the Messages resource set from the assembly that contains the Messages type.
            // GetString then picks strings for the current UI culture.
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);

            TXTComNotStarted = rm.GetString("ComNotStarted");
            TXTWaitForECU = rm.GetString("ComWaitStatus");
            TXTNoFunctionAvailable = rm.GetString("OilChange_NA");
            TXTCheckConditions = rm.GetString("OilChange_Check");
        }

        /// <summary>
        /// Handles the Click event of the NavigateHome control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // The flush control is reset before leaving so nothing keeps running after navigation.
            HideFlushControl();
            VDTPage.objGlobalDPLink.NavigateHome();
        }
        #endregion Local Events

        #region VDT Structure

        /// <summary>
        /// Handles the CommunicationChanged event of the objGlobalDPLink control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            CheckCommunicationState();
        }
        
        /// <summary>
        /// Handles the Navigating event of the NavigationService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigatingCancelEventArgs"/> instance containing the event data.</param>
        void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // The handler detaches itself first, so it runs once per load and resets any flush
            // control before the page is left.
            this.NavigationService.Navigating -= new NavigatingCancelEventHandler(NavigationService_Navigating);
            if (TheControl != null)
                TheControl.ResetControl();
        }
        #endregion VDT Structure


        #region Local Page behavior
        /// <summary>
        /// Checks the state of the communication.
        /// </summary>
        private void CheckCommunicationState()
        {
            // Without communication, the message is shown and all flush UI is torn down.
            if ((VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.Offline) ||
                (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.NoCommunication))
            {
                ComChecker.Text = TXTComNotStarted;
                HideFlushControl();
            }
            else if (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.Connected)
            {
                // Rebuilds only for a unit different from the remembered one, so a control that is
                // in use is not replaced.
                if ((objLastConnectedECU == null) || (objLastConnectedECU != VDTPage.objGlobalDPLink.CommunicationEcuInformation))
                {
                    // Cleared before the decision, so neither the supported nor the unsupported
                    // branch keeps stale children.
                    FunctionsGrid.Children.Clear();
                    if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.Protokoll == ComProtocolTyp.Can)
                     {
                         // Supported units are DICT projects with WAK3 hardware, or any DIWAK2 or
                         // DIWAK3 project whatever its hardware. For example, DICT on other
                         // hardware falls to the not-available text.
                         if (((VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DICT) &&
                             (VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.WAK3)) ||
                             (VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWAK2) ||
                             (VDTPage.objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == ProjectTyp.DIWAK3))
                        {
                            ComChecker.Text = "";
                            CheckFlushControl();
                            // The unit is remembered only on success. An unsupported unit leaves
                            // it null, so every event checks again.
                            objLastConnectedECU = VDTPage.objGlobalDPLink.CommunicationEcuInformation;
                        }
                        else
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideFlushControl();
                         }
                     }
                     else
                     {
                         // Units that are not on CAN are never supported.
                         ComChecker.Text = TXTNoFunctionAvailable;
                         HideFlushControl();
                     }
                }
            }
            else
            {
                // Any other state, such as waiting for the unit: a new or unknown unit tears the
                // view down, while the same unit keeps its control and clears the message.
                if ((objLastConnectedECU == null) ||
                    (objLastConnectedECU != VDTPage.objGlobalDPLink.CommunicationEcuInformation))
                {
                    HideFlushControl();
                    ComChecker.Text = TXTWaitForECU;
                }
                else
                {
                    ComChecker.Text = "";
                }
            }
        }

        private void CheckFlushControl()
        {
            ComChecker.Text = TXTCheckConditions;
            // The check text is set, but the row is collapsed to zero height, so the condition
            // control replaces the status line.
            ComCheckerRow.Height = new GridLength(0);

            // Only the condition check is added here; the flush control appears after the confirm
            // button is clicked.
            TheConditionCheck = new VDTFlushConverterDIWAKWPConditionTestControl();
            TheConditionCheck.ConditionsConfirmed.Click += new RoutedEventHandler(ConditionsConfirmed_Click);
            TheControl = new VDTFlushConverterDIWAKWPControl();
            FunctionsGrid.Children.Add(TheConditionCheck);
        }

        void ConditionsConfirmed_Click(object sender, RoutedEventArgs e)
        {
            // A fresh control is made on confirmation and replaces the one built in
            // CheckFlushControl.
            TheControl = new VDTFlushConverterDIWAKWPControl();
            ComCheckerRow.Height = new GridLength(0);
            FunctionsGrid.Children.Clear();
            FunctionsGrid.Children.Add(TheControl);
        }

        private void HideFlushControl()
        {
            // Restores the 30-unit status row so ComChecker messages are visible again.
            ComCheckerRow.Height = new GridLength(30);
            FunctionsGrid.Children.Clear();

            // Reset before the reference is dropped so the running control can stop itself.
            if (TheControl != null)
                TheControl.ResetControl();

            TheControl = null;

            TheConditionCheck = null;
            objLastConnectedECU = null;

        }
        #endregion Local Page behavior
    }
}
