/*
 * Lets the user start an E200 recovery connection over a chosen interface on a background worker,
 * then builds an ECU identification record and opens a data set selection page once the global
 * link reports the connection as established. On load the page subscribes to the global link's
 * CommunicationChanged event, fills or hides the interface selector from the communication
 * settings, and sets the start button's enabled state. On unload it removes that subscription. The
 * selector's choice is kept in PreferedInterface and copied into _PreferedInterface on the UI
 * thread just before the worker starts. Navigation happens only in the event handler when the
 * state becomes Established. Any other state only re-evaluates the button.
 */
using System.Windows.Controls;
using VDT.ApplicationFramework;
using VDT.DiagnosticLayer.Defines;
using System.ComponentModel;
using VDT.ApplicationFramework.CommunicationLayer;

namespace CallaRel.Pages
{
    public partial class VDTDownloadE200Recovery : VDT.ApplicationFramework.VDTPage
    {
        /// <summary>
        /// Set by the selector's SelectionChanged handler. If the selector is hidden and this page
        /// never selects anything, it keeps the enum's default value.
        /// </summary>
        private ComInterfaceTyp PreferedInterface;
        /// <summary>
        /// Created on the first start request and reused after that. CheckComState treats null as
        /// "never started".
        /// </summary>
        private BackgroundWorker StartComWorker;
        /// <summary>
        /// Copy of PreferedInterface taken in StartCom, so DoWork reads the value chosen at click
        /// time even if the selection changes during the run.
        /// </summary>
        private ComInterfaceTyp _PreferedInterface;

        public VDTDownloadE200Recovery()
        {
            InitializeComponent();
        }

        private void VDTPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            VDTPage.objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            // Must be balanced by the removal in VDTPage_Unloaded, or the global link keeps
            // calling this page after it leaves. Removing with a new delegate works because
            // delegates compare equal by target and method.
            VDTPage.objGlobalDPLink.CommunicationChanged += new System.Windows.RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            this.HelpPage = "WindowDownload.html";
            VDTPage.objGlobalDPLink.HelpPage = this.HelpPage;
            // The selector is filled before the button state is checked.
            CheckInterfaceSelectionAreaVisibility();
            CheckComState();
        }

        private void VDTPage_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            VDTPage.objGlobalDPLink.CommunicationChanged -= new System.Windows.RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
        }

        private readonly string TXT_Interface_RS232 = "RS232";
        private readonly string TXT_Interface_BlueCom = "BlueCom";
        private readonly string TXT_Interface_SmartCase = "SmartCase";

        private void CheckInterfaceSelectionAreaVisibility()
        {
            bool blueCom = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.Kommunikation.UseBlueComInterface;
            bool smartCase = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.Kommunikation.UseSmartCase;
            bool rs232 = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.Kommunikation.UseRS232Interface;

            // Hides the selector when exactly one interface is enabled. For example, BlueCom off,
            // SmartCase on and RS232 off makes the XOR true, so the selector is hidden. BlueCom on
            // with the other two off also hides it. RS232 and SmartCase both on without BlueCom
            // gives a false XOR, so the selector is shown with two entries.
            if ((!blueCom && (smartCase ^ rs232)) ||
                (blueCom && !(smartCase || rs232)))
            {
                this.InterfaceSelectionGrid.Visibility = System.Windows.Visibility.Collapsed;
                // A zero row height keeps the collapsed grid from leaving an empty gap.
                this.InterfaceSelectionRow.Height = new System.Windows.GridLength(0.0);
            }
            else
            {
                // Clearing first stops a reloaded page from adding the entries twice.
                this.InterfaceComboBox.Items.Clear();

                // The order RS232, BlueCom, SmartCase decides which interface index 0 preselects.
                if(rs232)
                {
                    this.InterfaceComboBox.Items.Add(TXT_Interface_RS232);
                }

                if (blueCom)
                {
                    this.InterfaceComboBox.Items.Add(TXT_Interface_BlueCom);
                }

                if (smartCase)
                {
                    this.InterfaceComboBox.Items.Add(TXT_Interface_SmartCase);
                }
                
                // Changing the index raises SelectionChanged, which sets PreferedInterface to the
                // first listed interface.
                this.InterfaceComboBox.SelectedIndex = 0;
            }
        }

        private void SimulateE200_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            StartCom();
        }

        private void StartCom()
        {
            try
            {
                // The handlers are attached only here, once, so repeated clicks do not stack them.
                if (StartComWorker == null)
                {
                    StartComWorker = new BackgroundWorker();
                    StartComWorker.DoWork += new DoWorkEventHandler(StartComWorker_DoWork);
                    StartComWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(StartComWorker_RunWorkerCompleted);
                }

                // A click while a run is in progress is ignored. The button is also disabled for
                // the length of the run.
                if (!StartComWorker.IsBusy)
                {
                    SimulateE200.IsEnabled = false;
                    _PreferedInterface = PreferedInterface;
                    StartComWorker.RunWorkerAsync();
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged and not rethrown, so the button keeps whatever state it had.
                objLogger.Log(ex);
            }
        }

        private void StartComWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread because the worker was started from it. It re-enables the
            // button whether the connection attempt succeeded or failed.
            SimulateE200.IsEnabled = true;
        }

        private void StartComWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // A new Communication object is used for each run. Exceptions are caught here, so
                // the completed handler always sees a normal finish.
                Communication objCom = new Communication();
                objCom.StartE200RecoveryCommunication(_PreferedInterface);
            }
            catch (System.Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void InterfaceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset first, so a value that matches none of the texts leaves Unknown. If nothing is
            // selected, SelectedValue is null, ToString throws, and the catch logs it with Unknown
            // kept.
            PreferedInterface = ComInterfaceTyp.Unknown;
            try
            {
                if (InterfaceComboBox.SelectedValue.ToString() == TXT_Interface_RS232)
                {
                    PreferedInterface = ComInterfaceTyp.RS232;
                }

                if (InterfaceComboBox.SelectedValue.ToString() == TXT_Interface_BlueCom)
                {
                    PreferedInterface = ComInterfaceTyp.Bluecom;
                }

                if (InterfaceComboBox.SelectedValue.ToString() == TXT_Interface_SmartCase)
                {
                    PreferedInterface = ComInterfaceTyp.SmartCase;
                }
            }
            catch (System.Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void CheckComState()
        {
            // Starting is allowed only while the link is not connected or is switching to not
            // connected.
            if (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.NotConnected
                || VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.ChangeToNOTCONNECTED)
            {
                SimulateE200.IsEnabled = true;
            }
            else
            {
                // While connected, a running worker leaves the button alone, because StartCom
                // disabled it and the completed handler re-enables it. Otherwise the button is
                // disabled.
                if (StartComWorker != null)
                {
                    if (!StartComWorker.IsBusy)
                    {
                        SimulateE200.IsEnabled = false;
                    }
                }
                else
                {
                    SimulateE200.IsEnabled = false;
                }
            }
        }

        private void objGlobalDPLink_CommunicationChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (VDTPage.objGlobalDPLink.CommunicationState == CommunicationState.Established)
            {
                // Communication established, collect the ECU identification and switch to the data set selection page
                DownloadECUIdentification ECUInformation = new DownloadECUIdentification();
                ECUInformation.HardwareTyp = VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp;
                ECUInformation.Software = VDTPage.objGlobalDPLink.CommunicationEcuInformation.Software;
                ECUInformation.SCSoftware = VDTPage.objGlobalDPLink.CommunicationEcuInformation.SCSoftware;
                ECUInformation.DataSet = VDTPage.objGlobalDPLink.CommunicationEcuInformation.Dataset;
                ECUInformation.Loader = VDTPage.objGlobalDPLink.CommunicationEcuInformation.Loader;
                ECUInformation.ComProtocol = VDTPage.objGlobalDPLink.CommunicationEcuInformation.Protokoll;
                ECUInformation.ECUSerial = VDTPage.objGlobalDPLink.CommunicationEcuInformation.Seriennummer;
                ECUInformation.PartNumber = DownloadHelpers.GetPartNo(VDTPage.objGlobalDPLink.CommunicationEcuInformation.Dataset);
                ECUInformation.RelevantPartNumber = DownloadHelpers.GetRelevantPartNo(VDTPage.objGlobalDPLink.CommunicationEcuInformation.Dataset);
                ECUInformation.ProjektKennung = DownloadHelpers.GetRelevantProjectIdent(VDTPage.objGlobalDPLink.CommunicationEcuInformation.Dataset);

                // For the E200 family the E200 numbers are copied, and the part number derived
                // from the data set is replaced by SteuerungNummerE200.
                if ((VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDSE200BoardAND)
                    || (VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDSE200BoardEUR)
                    || (VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDSE200Recovery)   
                    || (VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDS3E200BoardEUR)
                    )
                {
                    ECUInformation.HalbzeugNummerE200 = VDTPage.objGlobalDPLink.CommunicationEcuInformation.HalbzeugNummerE200;
                    ECUInformation.SteuerungNummerE200 = VDTPage.objGlobalDPLink.CommunicationEcuInformation.SteuerungNummerE200;
                    ECUInformation.PartNumber = VDTPage.objGlobalDPLink.CommunicationEcuInformation.SteuerungNummerE200;

                    // Only the recovery hardware type sets this flag.
                    if (VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDSE200Recovery)
                    {
                        ECUInformation.IsE200Recovery = true;
                    }
                }

                // SDS3 boards go to the DIWA selection page. This list and the next name different
                // hardware types, so at most one page is opened. Any other type stays on this
                // page.
                if ((ECUInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDS3Board) || (ECUInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDS3EURBoard) || (ECUInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDS3ANDBoard) || (ECUInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDS3ANDPOTBoard))
                {
                    VDTDownloadDIWADataSetSelect NextPage = new VDTDownloadDIWADataSetSelect(ECUInformation);
                    this.NavigationService.Navigate(NextPage);
                }

                // E200 boards, including recovery, go to the DIWA3 selection page.
                if ((ECUInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDSE200BoardAND)
                    || (VDTPage.objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDSE200Recovery)
                    || (ECUInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDSE200BoardEUR)
                    || (ECUInformation.HardwareTyp == ECUHardwareTyp.ZenririxSDS3E200BoardEUR)
                    )
                {
                    VDTDownloadDIWA3DataSetSelect NextPage = new VDTDownloadDIWA3DataSetSelect(ECUInformation);
                    this.NavigationService.Navigate(NextPage);
                }
            }
            else
            {
                // Every state other than Established only re-evaluates whether the start button is
                // enabled.
                CheckComState();
            }
        }

        private void NavigateHome_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Leaves this page through the global link.
            VDTPage.objGlobalDPLink.NavigateHome();
        }
    }
}
