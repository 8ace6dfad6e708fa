/*
 * WPF page that identifies the connected ECU, reads its end-of-line (EOL) configuration in the
 * background and decides whether the user may go on to data-set selection for flashing. All state
 * is shared through three XAML resources: the DownloadECUIdentification object "ActualECUObject",
 * the NotifyBool "ECUisReadyForLoading" and the BackgroundWorkerIsBusy "BackgroundWorkerLock".
 * Communication changes copy identification data from the global link into the resource object.
 * The identification button runs a BackgroundWorker whose completion handler fills the EOL list
 * and flags. Every PropertyChanged on the resource object re-runs the readiness evaluation, and
 * the go-to-data-set button hands a copy of the object to the matching selection page.
 */
using System;
using CallaRel.VDTMessageBox;
using CallaRel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using VDT.DiagnosticLayer.Defines;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.ApplicationFramework;
using System.ComponentModel;
using System.Windows.Interop;
using System.Collections.ObjectModel;
using System.Resources;
using VDT.Localization;
using System.Diagnostics.CodeAnalysis;
using VDT.DiagnosticLayer.EOL.Observable;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Reflection;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTDownloadECUIdentification.xaml
    /// </summary>
    public partial class VDTDownloadECUIdentification:VDTPage
    {
        /// <summary>
        /// Localized status and dialog texts; they stay null until GetMessageTexts runs, either
        /// from Loaded or from SetFlashContainer.
        /// </summary>
        private string strTXTEOLconfigured;
        private string strTXTEOLnotconfigured;
        private string strTXTEOLnotError;
        private string strTXTEOLnotAvailable;
        private string strTXTECUbewerten;
        private string strTXTECUnotsupported;
        private string strTXTECUcanStart;
        private string strTXTLoadAFCHeader;
        private string strTXTLoadAFCText;
        private string strTXTLoadAFCTextButton;
        /// <summary>
        /// Path of a flash container handed over by SetFlashContainer; the empty default makes
        /// File.Exists return false, so no container is forwarded.
        /// </summary>
        private string strAladinFlashContainer = "";
        /// <summary>
        /// ECU information seen on the previous communication change, compared against the global
        /// link to detect a newly connected ECU; null means none yet.
        /// </summary>
        private ECUinformation objLastConnectedECU=null;
        /// <summary>
        /// Created lazily on the first identification and then reused, so its event handlers are
        /// attached exactly once.
        /// </summary>
        private BackgroundWorker IdentificationWorker;
        public VDTDownloadECUIdentification()
        {
            InitializeComponent();
        }

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The texts must be loaded before the status line and the communication handler use
            // them.
            GetMessageTexts();
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            // Starts in the "not evaluated" state until an identification has been read.
            CurrentECUInformation.Text = strTXTECUbewerten;
            Progressor.Visibility = Visibility.Hidden;
            // Collapses the EOL block so nothing from an earlier visit shows before a new read.
            HideEOLConfiguration();
            // From here on, each connect, disconnect or ECU change updates the resource object
            // through objGlobalDPLink_CommunicationChanged.
            objGlobalDPLink.CommunicationChanged += new RoutedEventHandler(objGlobalDPLink_CommunicationChanged);
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).PropertyChanged += new PropertyChangedEventHandler(VDTDownloadECUIdentification_PropertyChanged);
            // Without the flash feature, the most recent journal entry is removed, so Back does
            // not return to the page before this one.
            if (!objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.ALADIN_FLASH_ECU))
            {
                NavigationService.RemoveBackEntry();
            }
            ((BackgroundWorkerIsBusy)this.Resources["BackgroundWorkerLock"]).IsFree = true;
            ((NotifyBool)this.Resources["ECUisReadyForLoading"]).Value = false;
            // The help page is set both locally and on the global link so the shell's help opens
            // this page's topic.
            this.HelpPage = "WindowDownload.html";
            objGlobalDPLink.HelpPage = HelpPage;
        }

        /// <summary>
        /// Loads all texts from the shared Messages resource table. strTXTECUbewerten and
        /// strTXTEOLnotAvailable read the same key, "Warn_EolNotEvaluated".
        /// </summary>
        private void GetMessageTexts()
        {
            ResourceManager resources = new ResourceManager("VDT.Localization.Resources.Messages",
                typeof(VDT.Localization.Resources.Messages).Assembly);
            strTXTEOLconfigured = resources.GetString("Warn_EolConf");
            strTXTEOLnotconfigured = resources.GetString("Warn_NoEOL");
            strTXTEOLnotError = resources.GetString("Warn_EolFaulty");
            strTXTECUbewerten = resources.GetString("Warn_EolNotEvaluated");
            strTXTECUnotsupported = resources.GetString("Warn_EcuNotSupported");
            strTXTECUcanStart = resources.GetString("GoToDataset");
            strTXTEOLnotAvailable = resources.GetString("Warn_EolNotEvaluated");
            strTXTLoadAFCHeader = resources.GetString("AFCDownload");
            strTXTLoadAFCText = resources.GetString("AFCDownloadDesc");
            strTXTLoadAFCTextButton = resources.GetString("ReadAFCFile");
        }

        /// <summary>
        /// Keeps the resource object in step with the connection: a lost link or missing ECU clears
        /// it, and a different ECU reloads its identification without reading EOL data.
        /// </summary>
        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            // Forgetting objLastConnectedECU here makes the next connection count as a change,
            // even when the same ECU reappears.
            if (objGlobalDPLink.CommunicationState == CommunicationState.Offline
                ||
                objGlobalDPLink.CommunicationState == CommunicationState.NoECU)
            {
                ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ResetObjekt();
                ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLconfiguration = strTXTEOLnotAvailable;
                objLastConnectedECU = null;
            }
            else
            {
                //Die ECU hat sich geändert                
                if (objLastConnectedECU == null || objLastConnectedECU != objGlobalDPLink.CommunicationEcuInformation)
                {
                    // Clearing IdentificationIsRead puts the page back into "not evaluated"; the
                    // EOL data is read again only when the user presses the identification button.
                    objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                    ((DownloadECUIdentification)this.Resources["ActualECUObject"]).IdentificationIsRead = false;
                    ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLconfiguration = strTXTEOLnotAvailable;
                    // Copies only the identification fields the global link already holds; no new
                    // communication with the ECU happens here.
                    GetIdentificationFromGlobalObject();
                }
            }
        }

        /// <summary>
        /// Re-derives the status text and the ECUisReadyForLoading flag from the resource object,
        /// so any property change there re-runs this logic. Readiness starts false and is set true
        /// only by the supported hardware and protocol combinations below.
        /// </summary>
        private void VDTDownloadECUIdentification_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Resetting first keeps a stale EOL block or a stale ready flag from surviving a
            // change to an unsupported state.
            HideEOLConfiguration();
            ((NotifyBool)this.Resources["ECUisReadyForLoading"]).Value = false;
            if (((DownloadECUIdentification)this.Resources["ActualECUObject"]).IdentificationIsRead)
            {
                // The EOL table appears only when the list holds at least one entry; a configured
                // ECU whose parameters all equal their defaults yields an empty list and no table.
                if (((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLlist != null &&
                    ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLlist.Count > 0)
                {
                    ShowEOLConfiguration();
                }
                // E1 and E200 are accepted on any protocol, while E1_E2, ECU_Sim and Simulation2
                // are accepted here only over ECU_CAN. For example, E1_E2 over ECU_IP matches none
                // of the branches and ends up "not supported".
                if (((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp == ECUHardwareTyp.ECU_HW_E1
                    || (((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp == ECUHardwareTyp.ECU_HW_E1_E2
                    && ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ComProtocol == ComProtocolTyp.ECU_CAN
                   )
                    || ((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp == ECUHardwareTyp.ECU_HW_E200
                    || (((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp == ECUHardwareTyp.ECU_Sim
                    && ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ComProtocol == ComProtocolTyp.ECU_CAN
                   )
                   ||
                   (
                    ((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp == ECUHardwareTyp.ECU_Hw_Simulation2
                    && ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ComProtocol == ComProtocolTyp.ECU_CAN
                   )
                  )
                {
                    CurrentECUInformation.Text = strTXTECUcanStart;
                    ((NotifyBool)this.Resources["ECUisReadyForLoading"]).Value = true;
                }
                else if (((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp == ECUHardwareTyp.ECU_HW_E1_E2
                    && ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ComProtocol == ComProtocolTyp.ECU_CAN_2
                   )
                {
                    // E1_E2 is also accepted over the second CAN protocol, ECU_CAN_2.
                    CurrentECUInformation.Text = strTXTECUcanStart;
                    ((NotifyBool)this.Resources["ECUisReadyForLoading"]).Value = true;
                }
                else if (((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp == ECUHardwareTyp.ECU_Hw_K310e
                    || ((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp == ECUHardwareTyp.ECU_Hw_K310eR
                    || ((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp == ECUHardwareTyp.ECU_Hw_K313e
                    )
                {
                    // The K310e, K310eR and K313e families are loadable only over ECU_IP; any
                    // other protocol reports "not supported".
                    if (((DownloadECUIdentification)this.Resources["ActualECUObject"]).ComProtocol == ComProtocolTyp.ECU_IP)
                    {
                        CurrentECUInformation.Text = strTXTECUcanStart;
                        ((NotifyBool)this.Resources["ECUisReadyForLoading"]).Value = true;
                    }
                    else
                    {
                        CurrentECUInformation.Text = strTXTECUnotsupported;
                    }
                }
                else
                {
                    // Any hardware type not listed above is reported as not supported and stays
                    // not ready.
                    CurrentECUInformation.Text = strTXTECUnotsupported;
                }
            }
            else
            {
                // Until an identification has been read, the status stays "not evaluated" whatever
                // hardware is set.
                CurrentECUInformation.Text = strTXTECUbewerten;
            }

        }
        
        /// <summary>
        /// Copies the current identification from the global link's ECU information into the
        /// resource object. Part number, relevant part number and project ident are derived from
        /// the data-set string by DownloadHelpers.
        /// </summary>
        private void GetIdentificationFromGlobalObject()
        {
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp = objGlobalDPLink.CommunicationEcuInformation.HardwareTyp;
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).Software = objGlobalDPLink.CommunicationEcuInformation.Software;            
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).SCSoftware = objGlobalDPLink.CommunicationEcuInformation.SCSoftware;
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).DataSet = objGlobalDPLink.CommunicationEcuInformation.Dataset;
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).Loader = objGlobalDPLink.CommunicationEcuInformation.Loader;
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ComProtocol = objGlobalDPLink.CommunicationEcuInformation.Protokoll;
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ECUSerial = objGlobalDPLink.CommunicationEcuInformation.Seriennummer;
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).PartNumber = DownloadHelpers.GetPartNo(objGlobalDPLink.CommunicationEcuInformation.Dataset);
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).RelevantPartNumber = DownloadHelpers.GetRelevantPartNo(objGlobalDPLink.CommunicationEcuInformation.Dataset);
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ProjektKennung = DownloadHelpers.GetRelevantProjectIdent(objGlobalDPLink.CommunicationEcuInformation.Dataset);
            // For the K3xx family the part number derived from the data set is overwritten by
            // SteuerungNummerE200, so this block must stay after the PartNumber assignment above.
            if (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ECU_Hw_K310e 
                || objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ECU_Hw_K310eR
                || objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == ECUHardwareTyp.ECU_Hw_K313e
                )
            {
                ((DownloadECUIdentification)this.Resources["ActualECUObject"]).HalbzeugNummerE200 = objGlobalDPLink.CommunicationEcuInformation.HalbzeugNummerE200;
                ((DownloadECUIdentification)this.Resources["ActualECUObject"]).SteuerungNummerE200 = objGlobalDPLink.CommunicationEcuInformation.SteuerungNummerE200;
                ((DownloadECUIdentification)this.Resources["ActualECUObject"]).PartNumber = objGlobalDPLink.CommunicationEcuInformation.SteuerungNummerE200;
            }
        }

        /// <summary>
        /// Binds the grid one-way to the list instance held right now; because the completion
        /// handler replaces EOLlist with a new collection, the binding is set again on each call
        /// instead of once.
        /// </summary>
        private void ShowEOLConfiguration()
        {
            TheEOLGrid.Visibility = Visibility.Visible;
            Binding aBinding = new Binding();
            aBinding.Mode = BindingMode.OneWay;
            aBinding.Source = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLlist;
            TheEOLGrid.SetBinding(DataGrid.ItemsSourceProperty, aBinding);
            TheEOLGrid.IsEnabled = true;
            TheEOLGrid.IsReadOnly = true;
            // Callers already check for a non-empty list; the second check also collapses the
            // block when the method is called with an empty or null list.
            if (((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLlist != null &&
                    ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLlist.Count > 0)
            {
              
                TheEOLBlock.Visibility = Visibility.Visible;
            }
            else {
                TheEOLBlock.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Only the surrounding block is collapsed; the grid keeps its binding and visibility until
        /// the next ShowEOLConfiguration.
        /// </summary>
        private void HideEOLConfiguration()
        {
            TheEOLBlock.Visibility = Visibility.Collapsed;
        }

        private void ButtonGetIdentification_Click(object sender, RoutedEventArgs e)
        {
            // The button only starts the read; results arrive later in
            // IdentificationWorker_RunWorkerCompleted.
            GetIdentification();
        }

        /// <summary>
        /// Prepares the UI for a read and starts the background worker. The busy lock is cleared
        /// here and set back to free only in the completion handler.
        /// </summary>
        private void GetIdentification()
        {
            try
            {
                HideEOLConfiguration();
                ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = false;
                // Shows the progress bar that IdentificationWorker_ProgressChanged fills and the
                // completion handler hides again.
                Progressor.Visibility = Visibility.Visible;
                ((DownloadECUIdentification)this.Resources["ActualECUObject"]).IdentificationIsRead=false;
                ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLconfiguration = strTXTEOLnotAvailable;
                if (IdentificationWorker == null)
                {
                    IdentificationWorker =
                      new System.ComponentModel.BackgroundWorker();

                    // Must be true, because BackgroundWorker.ReportProgress throws
                    // InvalidOperationException otherwise, and the worker is handed to GetEOLdata
                    // for progress reports.
                    IdentificationWorker.WorkerReportsProgress = true;
                    IdentificationWorker.RunWorkerCompleted +=
                       new System.ComponentModel.RunWorkerCompletedEventHandler(IdentificationWorker_RunWorkerCompleted);
                    IdentificationWorker.ProgressChanged +=
                       new System.ComponentModel.ProgressChangedEventHandler(IdentificationWorker_ProgressChanged);
                    IdentificationWorker.DoWork +=
                       new System.ComponentModel.DoWorkEventHandler(IdentificationWorker_DoWork);
                }
                // RunWorkerAsync throws InvalidOperationException while a previous run is still
                // busy; that exception ends up in the catch below and is only logged.
                IdentificationWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }


        /// <summary>
        /// Raised on the UI thread by BackgroundWorker, so it may touch the progress bar directly.
        /// </summary>
        private void IdentificationWorker_ProgressChanged(object sender,
            System.ComponentModel.ProgressChangedEventArgs e)
        {
            try
            {
                Progressor.Value = e.ProgressPercentage;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it uses only its own Communication object and never
        /// touches controls or page resources. Whatever path it takes without an exception,
        /// e.Result ends up as a CommunicationResult with a ResultState of at least 0.
        /// </summary>
        private void IdentificationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker is needed so GetEOLdata can report progress through it.
            BackgroundWorker worker = sender as BackgroundWorker;
            Communication objCommunication = null;
            objCommunication = new Communication();
            objCommunication.StartCommunication();
            // Only E1_E2 and E200 hardware has its EOL data read; every other type skips straight
            // to an empty result.
            if (objCommunication.GetHardwareInfo() == ECUHardwareTyp.ECU_HW_E1_E2 || objCommunication.GetHardwareInfo() == ECUHardwareTyp.ECU_HW_E200
                )
            {
                CommunicationResult aResult = objCommunication.GetEOLdata(worker);
                e.Result = aResult;
                // A missing or negative result is replaced by a fresh result with state 0. For
                // example, a ResultState of -2 becomes a new object with state 0, which the
                // completion handler then treats as a successful read.
                if (aResult == null || aResult.ResultState < 0)
                {
                    aResult = new CommunicationResult();
                    aResult.ResultState = 0;
                    e.Result = aResult;
                }
            }
            else
            {
                // Hardware without EOL support still reports state 0, so the completion handler
                // marks the identification as read.
                CommunicationResult aResult = new CommunicationResult();
                aResult.ResultState = 0;
                e.Result = aResult;
            }

        }

        /// <summary>
        /// Runs on the UI thread once DoWork has finished or thrown. It frees the lock, refreshes
        /// the identification fields from the global link, and then converts the EOL result into
        /// EOLlist and the EOLconfiguration text.
        /// </summary>
        private void IdentificationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((BackgroundWorkerIsBusy)Resources["BackgroundWorkerLock"]).IsFree = true;
            Progressor.Visibility = Visibility.Hidden;
            // Refreshing the identification first means the readiness evaluation triggered by the
            // IdentificationIsRead changes below sees the current hardware type and protocol.
            GetIdentificationFromGlobalObject();
            // After an exception in DoWork, e.Result throws; the result then counts as missing.
            CommunicationResult aEOLResult = (e.Error == null) ? e.Result as CommunicationResult : null;
            
            ((DownloadECUIdentification)this.Resources["ActualECUObject"]).IdentificationIsRead = false;
            // A null result, which in practice comes from an exception in DoWork, and a negative
            // state fall to the else branch and its "EOL error" text.
            if (aEOLResult != null && aEOLResult.ResultState >= 0)
            {
                ((DownloadECUIdentification)this.Resources["ActualECUObject"]).IdentificationIsRead = true;
                // Faulty EOL data is reported as "not configured" rather than as an error, while
                // IdentificationIsRead stays true.
                if (aEOLResult.EOLdata.DataIsOk)
                {
                    if (aEOLResult.EOLdata.EOLisConfigured)
                    {
                        ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLlist = new ObservableCollection<EOLConfigurationClass>();
                        // Walks every EOL section and each parameter in it, flattening them into a
                        // single list for the grid.
                        foreach (string aKey in aEOLResult.EOLdata.EOLData.Keys)
                        {
                            foreach (VDT.DiagnosticLayer.EOL.Observable.EOLParameter aParameter in aEOLResult.EOLdata.EOLData[aKey].EOLParameters)
                            {
                                // Only valid parameters that differ from their default are listed;
                                // for example, a value of 5 with a default of 5 is skipped.
                                if (aParameter.ParameterIsOK && aParameter.Value != aParameter.Default)
                                {
                                    EOLConfigurationClass eolEntry = new EOLConfigurationClass();
                                    eolEntry.Name = aParameter.Name;
                                    // Values and defaults are stored as text, so the grid shows
                                    // them exactly as their ToString results.
                                    eolEntry.CurrentValue = aParameter.Value.ToString();
                                    eolEntry.DefaultValue = aParameter.Default.ToString();
                                    eolEntry.Unit = aParameter.Unit;
                                    ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLlist.Add(eolEntry);
                                }
                            }
                        }
                        ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLconfiguration = strTXTEOLconfigured;
                    }
                    else
                    {
                        ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLconfiguration = strTXTEOLnotconfigured;
                    }
                }
                else
                {
                    ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLconfiguration = strTXTEOLnotconfigured;
                }
            }
            else
            {
                ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLconfiguration = strTXTEOLnotError;
            }
        }

        /// <summary>
        /// Builds a new DownloadECUIdentification from the resource object and navigates to the
        /// selection page that fits the hardware family. Hardware types outside both lists cause no
        /// navigation.
        /// </summary>
        private void ButtonGoToSelectDataset_Click(object sender, RoutedEventArgs e)
        {
            // Value fields are copied, but EOLlist is assigned by reference, so the destination
            // page shares the same collection instance.
            DownloadECUIdentification IdentInformation=new DownloadECUIdentification();
            IdentInformation.DataSet = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).DataSet;
            IdentInformation.EOLconfiguration = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLconfiguration;
            IdentInformation.EOLlist = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).EOLlist;
            IdentInformation.HardwareTyp = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).HardwareTyp;
            IdentInformation.IdentificationIsRead = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).IdentificationIsRead;
            IdentInformation.Loader = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).Loader;
            IdentInformation.PartNumber = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).PartNumber;
            IdentInformation.ProjektKennung = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ProjektKennung;
            IdentInformation.RelevantPartNumber = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).RelevantPartNumber;
            IdentInformation.Software = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).Software;
            // HalbzeugNr is taken from the global link's ECU information rather than from the
            // resource object, which never stores it.
            IdentInformation.HalbzeugNr = objGlobalDPLink.CommunicationEcuInformation.HalbzeugNummer;
            IdentInformation.SCSoftware = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).SCSoftware;
            IdentInformation.ComProtocol = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ComProtocol;
            IdentInformation.ECUSerial = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).ECUSerial;
            IdentInformation.SteuerungNummerE200 = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).SteuerungNummerE200;
            IdentInformation.HalbzeugNummerE200 = ((DownloadECUIdentification)this.Resources["ActualECUObject"]).HalbzeugNummerE200;
            // This branch admits E1_E2, ECU_Sim and Simulation2 on any protocol, while the
            // readiness evaluation accepts them only over CAN.
            if (IdentInformation.HardwareTyp == ECUHardwareTyp.ECU_HW_E1
                || IdentInformation.HardwareTyp == ECUHardwareTyp.ECU_HW_E1_E2
                || IdentInformation.HardwareTyp == ECUHardwareTyp.ECU_HW_E200
                || IdentInformation.HardwareTyp == ECUHardwareTyp.ECU_Sim
                || IdentInformation.HardwareTyp == ECUHardwareTyp.ECU_Hw_Simulation2
                )
            {
                VDTDownloadDIWADataSetSelect aDestination = new VDTDownloadDIWADataSetSelect(IdentInformation);
                // A container is passed on only when the stored path names an existing file, so
                // the empty default and deleted files are ignored.
                if (System.IO.File.Exists(strAladinFlashContainer))
                {
                    aDestination.SetFlashContainer(strAladinFlashContainer);
                }
                this.NavigationService.Navigate(aDestination);
            }
            else if (IdentInformation.HardwareTyp == ECUHardwareTyp.ECU_Hw_K310e
                || IdentInformation.HardwareTyp == ECUHardwareTyp.ECU_Hw_K310eR
                || IdentInformation.HardwareTyp == ECUHardwareTyp.ECU_Hw_K313e
                )
            {
                // The K3xx family uses the DIWA3 selection page and otherwise follows the same
                // container handling.
                VDTDownloadDIWA3DataSetSelect aDestination = new VDTDownloadDIWA3DataSetSelect(IdentInformation);
                if (System.IO.File.Exists(strAladinFlashContainer))
                {
                    aDestination.SetFlashContainer(strAladinFlashContainer);
                }
                this.NavigationService.Navigate(aDestination);
            }
        }


        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the download flow through the global link rather than through this page's
            // NavigationService.
            objGlobalDPLink.NavigateHome();
        }

        /// <summary>
        /// Stores a flash container path to be preloaded on the data-set selection page. It also
        /// relabels the download button and shows an explanatory message box. It is called before
        /// the page is loaded, so it reads the texts itself.
        /// </summary>
        public void SetFlashContainer(string filename)
        {
            // Without this call the three AFC texts used below would still be null.
            GetMessageTexts();
            strAladinFlashContainer = filename;
            // The button keeps this label for the page's lifetime, because Loaded reads the texts
            // again but never resets the button content.
            ButtonGoToSelectDataset.Content = strTXTLoadAFCTextButton;
            VDTMessageBox.VDTMessageBox.Show(strTXTLoadAFCHeader, strTXTLoadAFCText, strTXTLoadAFCText);
        }
    }
}
