/*
 * Hosts the TIM editing control for the ECU that the global communication link is connected to. On
 * load the page subscribes to the link's communication changes and evaluates the current state at
 * once. Each later change runs CheckCommunicationState, unless a shown control reports a write in
 * progress. That method picks a KWP or UDS user control from the ECU's protocol, project and
 * hardware types, shows a status text when none fits, or clears everything when communication
 * stops. At most one control is held at a time, and the menu commands and MenuEdit's enabled state
 * follow whichever control exists.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.IO.Logging;
using System.Data;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaktionslogik für VDTTIMFunctionsPage.xaml
    /// </summary>
    public partial class VDTTIMFunctionsPage : VDTPage
    {
        /// <summary>
        /// Last ECU information object for which a control was shown. It is compared by reference
        /// to decide whether a running connection needs a new control, and it is reset to null when
        /// communication stops.
        /// </summary>
        private VDT.ApplicationFramework.CommunicationLayer.ECUinformation objLastConnectedECU;

        private VDTTIMFunctionsDIWAKWPUserControl TheControlKWP;
        private VDTTIMFunctionsDIWAUDSUserControl TheControlUDS;

        /// <summary>
        /// German defaults, used only until GetMessageTexts replaces them with localized resource
        /// texts when the page loads.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung ist keine TIM-Konfiguration verfügbar.";

        public VDTTIMFunctionsPage()
        {
            this.InitializeComponent();
        }

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again after the page was unloaded, so the references are cleared and
            // the following CheckCommunicationState builds a fresh control.
            TheControlKWP = null;
            TheControlUDS = null;
            objLastConnectedECU = null;
            
            GetMessageTexts();

            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + base.Title;
            // Subscribed here and removed in VDTPage_Unloaded, so the page reacts to communication
            // changes only while it is loaded.
            objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            CheckCommunicationState();

            HelpPage = "WindowServiceTIM.html";
            objGlobalDPLink.HelpPage = HelpPage;
        }

        private void VDTPage_Unloaded(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.CommunicationChanged -= objGlobalDPLink_CommunicationChanged;
        }

        private void GetMessageTexts()
        {
            System.Resources.ResourceManager RM = new System.Resources.ResourceManager(typeof(VDT.Localization.Resources.Messages));

            TXTComNotStarted = RM.GetString("ComNotStarted");
            TXTWaitForECU = RM.GetString("ComWaitStatus");
            TXTNoFunctionAvailable = RM.GetString("TIM_NA");
        }

        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            // Proceeds when no control is shown or when the shown control is not writing. While a
            // control's WritingInProgress is true the event is dropped, so the control is not torn
            // down mid-write; a dropped event is not replayed afterwards.
            if ( ( ( TheControlKWP == null ) && ( TheControlUDS == null ) ) ||
                ( ( TheControlUDS != null ) && (!TheControlUDS.WritingInProgress ) ) ||
                ( ( TheControlKWP != null ) && ( !TheControlKWP.WritingInProgress ) ) )
            {
                CheckCommunicationState();
            }
            else
            {
                // dont change the communication mode during an ongoing write process
            }
        }

        private void CheckCommunicationState()
        {
            // Stopped or stopping removes the control and forgets the ECU, so the next running
            // state always rebuilds the control.
            if ((objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.COMMUNICATION_STOPPED)
             || (objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.COMMUNICATION_STOPPING))
            {
                // kein Com
                ComChecker.Text = TXTComNotStarted;
                ThePanel.Children.Clear();
                TheMenu.Visibility = Visibility.Hidden;
                HideTIMcontrol();
                objLastConnectedECU = null;
            }
            else if (objGlobalDPLink.CommunicationState == VDT.ApplicationFramework.CommunicationLayer.CommunicationState.COMMUNICATION_RUNNING)
            {
                // The control is rebuilt only on the first connection or when the ECU information
                // object changes; reference inequality decides this, so a further running event for
                // the same object keeps the existing control.
                if ((objLastConnectedECU == null) || (objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation))
                {
                    // ECU-Wechsel oder erste Verbindung
                    ThePanel.Children.Clear();
                    TheMenu.Visibility = Visibility.Hidden;
                    HideTIMcontrol();

                    // A KWP ECU qualifies as a TCU with VT3 or VPS3 hardware, or as VSPLIT or
                    // VSPLIT3 with any hardware. UDS accepts the same TCU pairs but only VSPLIT3;
                    // for example, a UDS ECU of project VSPLIT gets the not-available text.
                    if( objGlobalDPLink.CommunicationEcuInformation.Protokoll == VDT.DiagnosticLayer.Defines.ComProtocolTyp.KWP2000 )
                    {
                        // alle Steg-Typen
                        if ((( objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.TCU) && (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.TCU_VT3))
                         || (( objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.TCU) && (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.TCU_VPS3))
                         || ((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.VSPLIT) || (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.VSPLIT3)))
                        {
                            // alle KWP-Steg Steuerungen
                            ComChecker.Text = "";
                            ShowTIMcontrolKWP();
                            // The ECU is remembered only when a control was shown. When no
                            // function is available the field stays null, so each further running
                            // event repeats this check and rewrites the text.
                            objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation; ;
                        }
                        else
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideTIMcontrol();
                        }
                    }
                    else if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == VDT.DiagnosticLayer.Defines.ComProtocolTyp.UDS)
                    {
                        // alle Stg-Typen
                        if (((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.TCU) && (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.TCU_VT3))
                         || ((objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.TCU) && (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == VDT.DiagnosticLayer.Defines.ECUHardwareTyp.TCU_VPS3))
                         || (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == VDT.DiagnosticLayer.Defines.ProjectTyp.VSPLIT3))
                        {
                            // alle UDS-Steg-Steuerungen
                            ComChecker.Text = "";
                            ShowTIMcontrolUDS();
                            objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation; ;
                        }
                        else
                        {
                            ComChecker.Text = TXTNoFunctionAvailable;
                            HideTIMcontrol();
                        }
                    }
                    else
                    {
                        ComChecker.Text = TXTNoFunctionAvailable;
                        HideTIMcontrol();
                    }
                }
            }
            else
            {
                // For any state other than stopped, stopping and running: if the ECU differs from
                // the one last shown, the control is removed and the wait text appears. For the
                // same ECU the control stays and the status text is emptied.
                if ((objLastConnectedECU == null) || (objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation))
                {
                    // noch keine Verbindung oder noch kein ECU-Status
                    HideTIMcontrol();
                    ComChecker.Text = TXTWaitForECU;
                }
                else
                {
                    // keine Änderung => nix tun
                    ComChecker.Text = "";
                }
            }
        }

        private void ShowTIMcontrolKWP()
        {
            // Collapses the status-text row to zero height; HideTIMcontrol restores it to 30.
            ComCheckerRow.Height = new GridLength(0);
            TheControlKWP = new VDTTIMFunctionsDIWAKWPUserControl();
            ThePanel.Children.Add(TheControlKWP);
            TheMenu.Visibility = Visibility.Visible;
            // Property changes of the control drive MenuEdit's enabled state through
            // TheControl_PropertyChanged.
            TheControlKWP.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TheControl_PropertyChanged);
        }

        private void ShowTIMcontrolUDS()
        {
            ComCheckerRow.Height = new GridLength(0);
            TheControlUDS = new VDTTIMFunctionsDIWAUDSUserControl();
            ThePanel.Children.Add(TheControlUDS);
            TheMenu.Visibility = Visibility.Visible;
            TheControlUDS.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(TheControl_PropertyChanged);
        }

        private void HideTIMcontrol()
        {
            TheMenu.Visibility = Visibility.Hidden;
            ComCheckerRow.Height = new GridLength(30);
            ThePanel.Children.Clear();

            // Handlers are detached before the references are dropped, so a removed control can no
            // longer change MenuEdit.
            if (TheControlKWP != null)
            {
                TheControlKWP.PropertyChanged -= TheControl_PropertyChanged;
            }
            if (TheControlUDS != null)
            {
                TheControlUDS.PropertyChanged -= TheControl_PropertyChanged;
            }

            TheControlKWP = null;
            TheControlUDS = null;
        }

        private void TheControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (TheControlKWP != null)
            {
                // MenuEdit is enabled while the control's BackgroundWorking is true. Each Show
                // method runs only after HideTIMcontrol has nulled both fields, so just one of
                // these two assignments takes effect.
                MenuEdit.IsEnabled = TheControlKWP.BackgroundWorking;
            }
            if (TheControlUDS != null)
            {
                MenuEdit.IsEnabled = TheControlUDS.BackgroundWorking;
            }
        }

        #region ButtonClicks

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }

        private void MenuEdit_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MenuSave_Click(object sender, RoutedEventArgs e)
        {
            // Save, load, load-from-file and both write commands act only on the KWP control;
            // while a UDS control is shown they do nothing.
            if (TheControlKWP != null)
            {
                TheControlKWP.SaveTIMDataLocal();
            }
        }

        private void MenuLoad_Click(object sender, RoutedEventArgs e)
        {
            if (TheControlKWP != null)
            {
                TheControlKWP.LoadTIMDataLocal();
            }
        }

        private void MenuLoadECUfile_Click(object sender, RoutedEventArgs e)
        {
            if (TheControlKWP != null)
            {
                TheControlKWP.LoadTIMDataFromECUFile();
            }
        }

        private void MenuWriteToECU_Click(object sender, RoutedEventArgs e)
        {
            if (TheControlKWP != null)
            {
                TheControlKWP.WriteToECU();
            }
        }

        private void MenuWriteToTIM_Click(object sender, RoutedEventArgs e)
        {
            if (TheControlKWP != null)
            {
                TheControlKWP.WriteToTIM();
            }
        }

        #endregion
    }
}
