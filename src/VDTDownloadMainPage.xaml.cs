/*
 * Presents a download start page with three paths: loading a dataset via ECU identification,
 * loading a single hex file, and E200 recovery. Each path has a button and a hyperlink whose click
 * handlers share one helper that navigates to a newly created target page. On Loaded the page sets
 * the window title and help page, subscribes to communication changes and runs CheckView.
 * CheckView is rerun on every communication change, and sets which paths are visible and enabled
 * from the ISO9141 setting, the developer flag of objSecurityManager, the bus connection state and
 * the connected ECU hardware type.
 */
using System.Windows.Controls;
using VDT.ApplicationFramework;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Automation;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.DiagnosticLayer;
using VDT.DiagnosticLayer.Defines;

namespace CallaRel.Pages
{
    public partial class VDTDownloadMainPage : VDTPage 
    {
        public VDTDownloadMainPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Anzeigen Eigenschafte bei Erhalt
        /// </summary>
        /// <param name="sender">Sender des Befehl</param>
        /// <param name="e">Route des Befehl</param>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The title joins the application name and this page's Title with " - ", so a page
            // titled "Download" gives "<ApplicationName> - Download".
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            HelpPage = "WindowDownload.html";
            objGlobalDPLink.HelpPage = HelpPage;
            // The handler reruns CheckView on every connection change, so the enabled states
            // follow connects and disconnects while the page is shown; the following CheckView
            // call covers the state at load time.
            objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            CheckView();
        }

        void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            CheckView();
        }


        /// <summary>
        /// Opacity 1.0 shows a disabled-icon overlay and 0.0 hides it, so each IsEnabled change is
        /// paired with an opacity change. Example: with ISO9141 on, the bus connected and hardware
        /// PluigTypeQMax, recovery and single file both end up disabled, whatever the developer
        /// flag says.
        /// </summary>
        private void CheckView()
        {
            // With ISO9141 communication the recovery controls are shown and enabled first, and
            // the connection check below may then disable them again.
            if (VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.Kommunikation.UseISO9141)
            {
                if (objSecurityManager.IsZenririxDeveloper)
                {
                    SingleFileButton.IsEnabled = true;
                    SingleFileHyperLink.IsEnabled = true;
                }
                else
                {
                    SingleFileButton.IsEnabled = false;
                    SingleFileHyperLink.IsEnabled = false;
                }
                SingleFileHyperLink.IsEnabled = true;
                SingleFileIconDisabled.Opacity = 0.0;

                E200RecoveryButton.Visibility = System.Windows.Visibility.Visible;
                E200RecoveryLinkLable.Visibility = System.Windows.Visibility.Visible;
                E200RecoveryIconDisabled.Visibility = System.Windows.Visibility.Visible;
                E200RecoveryIconEmpty.Visibility = System.Windows.Visibility.Visible;
                E200RecoveryButton.IsEnabled = true;
                E200RecoveryHyperLink.IsEnabled = true;
                E200RecoveryIconDisabled.Opacity = 0.0;

                // While the bus is connected, recovery is disabled, so it can only be started
                // without an active connection.
                if (objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.BusConnected)
                {
                    E200RecoveryButton.IsEnabled = false;
                    E200RecoveryHyperLink.IsEnabled = false;
                    E200RecoveryIconDisabled.Opacity = 1.0;
                    // For these three hardware types, single file download is also blocked while
                    // connected. This overrides the developer flag set above.
                    if ((objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.PluigTypGen8Lite) || (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.PluigTypeByte) ||
                        (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.PluigTypeQMax))
                    {
                        SingleFileButton.IsEnabled = false;
                        SingleFileHyperLink.IsEnabled = false;
                        SingleFileIconDisabled.Opacity = 1.0;
                    }
                }

            }
            else
            {
                // Without ISO9141, recovery is disabled and also hidden. Hidden keeps the
                // controls' layout space in WPF, so the page layout does not shift.
                E200RecoveryButton.IsEnabled = false;
                E200RecoveryHyperLink.IsEnabled = false;
                E200RecoveryIconDisabled.Opacity = 1.0;

                E200RecoveryButton.Visibility = System.Windows.Visibility.Hidden;
                E200RecoveryLinkLable.Visibility = System.Windows.Visibility.Hidden;
                E200RecoveryIconDisabled.Visibility = System.Windows.Visibility.Hidden;
                E200RecoveryIconEmpty.Visibility = System.Windows.Visibility.Hidden;

                // In this branch, only the developer flag of objSecurityManager decides whether
                // single file download is offered.
                if (objSecurityManager.IsZenririxDeveloper)
                {
                    SingleFileButton.IsEnabled = true;
                    SingleFileHyperLink.IsEnabled = true;
                    SingleFileIconDisabled.Opacity = 0.0;
                }
                else
                {
                    SingleFileButton.IsEnabled = false;
                    SingleFileHyperLink.IsEnabled = false;
                    SingleFileIconDisabled.Opacity = 1.0;
                }
            }
        }

        private void DataSetHyperLink_Click(object sender, RoutedEventArgs e)
        {
            GoToDataSetLoading();
        }

        private void DataSetButton_Click(object sender, RoutedEventArgs e)
        {
            GoToDataSetLoading();
        }

        /// <summary>
        /// A new page instance is created on every navigation, so each visit starts from a freshly
        /// built page.
        /// </summary>
        private void GoToDataSetLoading() 
        {
            VDTDownloadECUIdentification downloadDS = new VDTDownloadECUIdentification();
            this.NavigationService.Navigate(downloadDS);
        }

        private void SingleFileButton_Click(object sender, RoutedEventArgs e)
        {
            GoToSingleFileLoading();
        }

        private void SingleFileHyperLink_Click(object sender, RoutedEventArgs e)
        {
            GoToSingleFileLoading();
        }

        /// <summary>
        /// Hyperlink and button both reach this helper, so both entry points always lead to the
        /// same page.
        /// </summary>
        private void GoToSingleFileLoading()
        {
            VDTDownloadSingleHexFile downloadDS = new VDTDownloadSingleHexFile();
            this.NavigationService.Navigate(downloadDS);
        }
        private void E200RecoveryHyperLink_Click(object sender, RoutedEventArgs e)
        {
            StartRecoveryMode();
        }

        private void E200RecoveryButton_Click(object sender, RoutedEventArgs e)
        {
            StartRecoveryMode();
        }

        /// <summary>
        /// Both recovery controls call this method, and it only navigates. Whether the controls can
        /// be clicked is decided in CheckView.
        /// </summary>
        private void StartRecoveryMode()
        {
            VDTDownloadE200Recovery downloadDS = new VDTDownloadE200Recovery();
            this.NavigationService.Navigate(downloadDS);
        }
        /// <summary>
        /// kehrt zur Startseite zurück
        /// </summary>
        /// <param name="sender">Sender des Events</param>
        /// <param name="e">Route des Events</param>
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Going home is handed to objGlobalDPLink rather than to this page's
            // NavigationService.
            objGlobalDPLink.NavigateHome();
        }

    }
}
