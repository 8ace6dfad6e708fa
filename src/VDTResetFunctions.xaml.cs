/*
 * Shows the reset functions that the connected ECU supports and lets the user open them as panel
 * controls. On load, the page reads localized status texts and the reset-function definition. It
 * then subscribes to communication changes, and each change runs CheckCommunicationState. When the
 * link is online or in password state, SetPossibleResetFunctions rebuilds ThePanel only if the
 * reported ECU object differs from the remembered one. It filters definitions by protocol, project
 * type and security access, and folds adaption and slip entries into combined controls.
 * objLastConnectedECU and iNumberOfResetFunktiones carry the panel state between calls.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using VDT.ApplicationFramework;
using ApplicationFramework = VDT.ApplicationFramework;
using DiagnosticLayer = VDT.DiagnosticLayer;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for RessetFunctions
    /// </summary>
    public partial class VDTResetFunctions : VDT.ApplicationFramework.VDTPage
    {
        #region Private Member
        /// <summary>
        /// The actual reset functions definition
        /// </summary>
        private DiagnosticLayer.ResetFunctions.ResetFuntionsObject theDefinition;

        /// <summary>
        /// The instance of the last logged in ECU => set new possible functions
        /// </summary>
        private ApplicationFramework.CommunicationLayer.ECUinformation objLastConnectedECU;

        /// <summary>
        /// Count the number of reset functions
        /// </summary>
        private Int32 iNumberOfResetFunktiones;

        /// <summary>
        /// German defaults that stay in use only until GetMessageTexts replaces them with the
        /// resource strings on load.
        /// </summary>
        private string TXTComNotStarted = "Die Kommunikation ist nicht gestartet";
        private string TXTFunctionSet = "Rücksetztfunktionen werden freigeschaltet";
        private string TXTWaitForECU = "Warte auf ECU-Status";
        private string TXTNoFunctionAvailable = "Für diese Steuerung sind keine Reset-Funktionen verfügbar.";
        private string TXTAvailableFunctions = "Verfügbare Resetfunktionen:";
        #endregion

        #region Initialisation functions
        /// <summary>
        /// Constructor
        /// </summary>
        public VDTResetFunctions()
        {
            // Builds the XAML-defined controls (ThePanel, ComChecker, LableConfigVersion) that
            // every other method writes to.
            this.InitializeComponent();
        }

        /// <summary>
        /// load the basic information for displaying the parameter set (login window)
        /// </summary>
        /// <param name="sender">the sending object</param>
        /// <param name="e">the event parameter</param>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Texts are loaded first so that CheckCommunicationState below already writes
            // localized status messages.
            GetMessageTexts();

            // Composes the title as application name, " - " and page title, e.g. "App - Reset".
            objGlobalDPLink.WindowTitle = this.objAppInfo.ApplicationName + " - " + this.Title;
            
            // The definition must be loaded before the first CheckCommunicationState, because
            // SetPossibleResetFunctions reads theDefinition when building the panel.
            this.LoadResetFunctionsDefinition();

            // From here on, every communication change re-evaluates the panel through
            // objGlobalDPLink_CommunicationChanged.
            objGlobalDPLink.CommunicationChanged += new System.Windows.RoutedEventHandler(this.objGlobalDPLink_CommunicationChanged);

            // Runs once immediately, so the panel reflects a connection that already exists when
            // the page opens.
            this.CheckCommunicationState();

            // The page's help file is also handed to the global link so that the shared help
            // action opens it.
            this.HelpPage = "WindowServiceReset.html";
            objGlobalDPLink.HelpPage = this.HelpPage;
        }

        private void GetMessageTexts()
        {
            // Reads the five status texts by key from the shared Messages resource of the
            // localization assembly.
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            this.TXTComNotStarted = rm.GetString("ComNotStarted");
            this.TXTFunctionSet = rm.GetString("Reset_Check");
            this.TXTWaitForECU = rm.GetString("ComWaitStatus");
            this.TXTNoFunctionAvailable = rm.GetString("Reset_NA");
            this.TXTAvailableFunctions = rm.GetString("Reset_Available");
        }


        #endregion
        #region Private functions
        /// <summary>
        /// load the actual reset function definition
        /// </summary>
        private void LoadResetFunctionsDefinition()
        {
            // A new manager is created for each load; its returned definition is kept in
            // theDefinition for all later panel rebuilds.
            DiagnosticLayer.ResetFunctions.ResetFunctionsDefinitonManager objResetManager = new DiagnosticLayer.ResetFunctions.ResetFunctionsDefinitonManager();

            this.theDefinition = objResetManager.GetResetFunctionsDefinition();

            if (this.theDefinition != null)
            {
                // Shows the revision as "major.minor", e.g. major 2 and minor 5 give "2.5".
                this.LableConfigVersion.Content = this.theDefinition.MajorRevisionNumber.ToString() + "." + this.theDefinition.MinorRevisionNumber.ToString();
            }
            else
            {
                // Shown when the manager returns no definition; the panel can then only hold the
                // hardware-specific extra controls.
                this.LableConfigVersion.Content = "n.a.";
            }
        }

        /// <summary>
        /// the global communication link state has been changed
        /// </summary>
        /// <param name="sender">the sending object</param>
        /// <param name="e">the event parameter</param>
        private void objGlobalDPLink_CommunicationChanged(object sender, RoutedEventArgs e)
        {
            // Every communication change takes the same path as the initial check on load.
            this.CheckCommunicationState();
        }

        /// <summary>
        /// Check the communication state and set the status information
        /// </summary>
        private void CheckCommunicationState()
        {
            // No link or a dropped link empties the panel, so stale functions from the previous
            // ECU are never shown.
            if (objGlobalDPLink.CommunicationState == ApplicationFramework.CommunicationLayer.CommunicationState.CommunicationNotStarted ||
               objGlobalDPLink.CommunicationState == ApplicationFramework.CommunicationLayer.CommunicationState.DisConnected)
            {
                this.ComChecker.Text = this.TXTComNotStarted;
                // The ECU is cleared too, so reconnecting the same information object builds the
                // panel again.
                this.ThePanel.Children.Clear();
                this.objLastConnectedECU = null;
            }
            else if (objGlobalDPLink.CommunicationState == ApplicationFramework.CommunicationLayer.CommunicationState.OnLine ||
                     objGlobalDPLink.CommunicationState == ApplicationFramework.CommunicationLayer.CommunicationState.Password)
            {
                // A count of zero means no function has been placed yet, so the user sees that
                // functions are being enabled.
                if (this.iNumberOfResetFunktiones == 0)
                {
                    // not displayed yet
                    this.ComChecker.Text = this.TXTFunctionSet;
                }
                // Called on every online or password notification; the method itself decides
                // whether the panel really needs rebuilding.
                this.SetPossibleResetFunctions();
            }
            else
            {
                // For any other link state, the wait text appears only while the panel is empty;
                // an already built panel keeps its entries and just loses the status text.
                if (this.ThePanel.Children.Count == 0)
                {
                    this.ComChecker.Text = this.TXTWaitForECU;
                }
                else
                {
                    this.ComChecker.Text = "";
                }
            }
        }

        /// <summary>
        /// Set the reset functions which could be executed
        /// </summary>
        private void SetPossibleResetFunctions()
        {
            // A rebuild happens only when no ECU is remembered or the link reports an ECU object
            // that compares unequal to the remembered one. Otherwise, the panel and count stay as
            // they are, and only the final status text is refreshed.
            if (this.objLastConnectedECU == null || objGlobalDPLink.CommunicationEcuInformation != this.objLastConnectedECU)
            {
                this.ThePanel.Children.Clear();
                this.objLastConnectedECU = objGlobalDPLink.CommunicationEcuInformation;
                // The count restarts with the cleared panel; it is also the basis for the status
                // text and for the conditional extra controls below.
                this.iNumberOfResetFunktiones = 0;
                bool bResetAdapt = false;
                bool bResetSlip = false;
                DiagnosticLayer.ResetFunctions.ResetFunctionDefinition objAdaptSelected = null;
                DiagnosticLayer.ResetFunctions.ResetFunctionDefinition objSlipSelected = null;

                // When LoadResetFunctionsDefinition found no definition, theDefinition is null
                // and this loop is skipped.
                if (this.theDefinition != null)
                foreach (DiagnosticLayer.ResetFunctions.ResetFunctionDefinition itemDefinition in this.theDefinition.FunctionsList)
                {
                    // KWP1281 ECUs are matched through each definition's KWPAccess section, and
                    // UDS ECUs through UDSAccess below. An ECU has one protocol, so at most one of
                    // the two blocks handles an item.
                    if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == DiagnosticLayer.Defines.ComProtocolTyp.KWP1281)
                    {
                        // search for a match between ecu type and reset function - KWP
                        DiagnosticLayer.Defines.ProjectTyp CheckType = objGlobalDPLink.CommunicationEcuInformation.ProjektTyp;
                        // special case for Icotronic GPC-S / XRSL
                        if (objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == DiagnosticLayer.Defines.ECUHardwareTyp.ZENRIRIX5_XRSL)
                        {
                            // For this hardware type, the project list is checked against ICOSISSL
                            // instead of the ECU's own project type.
                            CheckType = DiagnosticLayer.Defines.ProjectTyp.ICOSISSL;
                        }
                        if (itemDefinition.KWPAccess.ValidProjectList.Contains(CheckType))
                        {
                            // special handling for ST (adapt, slip) / IW TPO (oil, oil)
                            if (VDTPage.objSecurityManager.IsDefaultMode)
                            {
                                // In default mode, items with KWP SID 0x07 or 0x1C are held back
                                // as the adaption and slip candidates. They skip the per-ID access
                                // check below and reach the panel only through the block after the
                                // loop. If several items share a SID, the last one wins.
                                if (itemDefinition.KWPAccess.SID == 0x07 || itemDefinition.KWPAccess.SID == 0x1C)
                                {
                                    if (itemDefinition.KWPAccess.SID == 0x07)
                                    {
                                        bResetAdapt = true;
                                        objAdaptSelected = itemDefinition;
                                    }
                                    if (itemDefinition.KWPAccess.SID == 0x1C)
                                    {
                                        bResetSlip = true;
                                        objSlipSelected = itemDefinition;
                                    }
                                    // Skips the normal control creation for the held-back item.
                                    continue;
                                }
                            }

                            // only show the allowed functions
                            if (VDTPage.objSecurityManager.AccessResetService(itemDefinition.ID))
                            {
                                // Each matching, permitted definition gets its own control, and
                                // the count grows by one.
                                VDTResetFunctionUserControl oResetFunction = new VDTResetFunctionUserControl(itemDefinition);
                                this.ThePanel.Children.Add(oResetFunction);
                                this.iNumberOfResetFunktiones++;
                            }
                        }
                    }
                    // Unlike the KWP branch, the UDS branch checks the ECU's project type
                    // directly, with no hardware-specific substitution.
                    if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == DiagnosticLayer.Defines.ComProtocolTyp.UDS &&
                        itemDefinition.UDSAccess.ValidProjectList.Contains(objGlobalDPLink.CommunicationEcuInformation.ProjektTyp))
                    {
                        if (VDTPage.objSecurityManager.IsDefaultMode)
                        {
                            // The UDS counterparts of the held-back items are SID 0x00 for
                            // adaption and SID 0x06 for slip.
                            if (itemDefinition.UDSAccess.SID == 0x00 || itemDefinition.UDSAccess.SID == 0x06)
                            {
                                // Adaption
                                if (itemDefinition.UDSAccess.SID == 0x00)
                                {
                                    bResetAdapt = true;
                                    objAdaptSelected = itemDefinition;
                                }
                                // A SID 0x00 item stops here; only a SID 0x06 item goes on to be
                                // marked as the slip candidate.
                                if (itemDefinition.UDSAccess.SID != 0x06)
                                {
                                    continue;
                                }
                                bResetSlip = true;
                                objSlipSelected = itemDefinition;
                                continue;
                            }
                        }

                        // only show the allowed functions
                        if (VDTPage.objSecurityManager.AccessResetService(itemDefinition.ID))
                        {
                            VDTResetFunctionUserControl oResetFunction = new VDTResetFunctionUserControl(itemDefinition);
                            this.ThePanel.Children.Add(oResetFunction);
                            this.iNumberOfResetFunktiones++;
                        }
                    }
                }

                // special for ST
                if (bResetAdapt && bResetSlip)
                {
                    // When both candidates were found, they become one control driven by a list of
                    // two definitions, adaption first. The new names are written into the adaption
                    // definition object held in theDefinition, so that item keeps them for later
                    // rebuilds.
                    List<DiagnosticLayer.ResetFunctions.ResetFunctionDefinition> itemList = new List<DiagnosticLayer.ResetFunctions.ResetFunctionDefinition>();
                    objAdaptSelected.NameDE = "Adaption und Slip-Speicher löschen";
                    objAdaptSelected.NameEN = "Delete adaption and slip data";
                    itemList.Add(objAdaptSelected);
                    itemList.Add(objSlipSelected);
                    VDTResetFunctionUserControl objAdaptSlipReset = new VDTResetFunctionUserControl(itemList);
                    this.ThePanel.Children.Add(objAdaptSlipReset);
                    this.iNumberOfResetFunktiones++;
                }
                else if (bResetAdapt)
                {
                    // Only an adaption candidate was found, so it gets an ordinary single control.
                    VDTResetFunctionUserControl objAdaptReset = new VDTResetFunctionUserControl(objAdaptSelected);
                    this.ThePanel.Children.Add(objAdaptReset);
                    this.iNumberOfResetFunktiones++;
                }
                else if (bResetSlip)
                {
                    // Only a slip candidate was found, so it gets an ordinary single control.
                    VDTResetFunctionUserControl objSlipReset = new VDTResetFunctionUserControl(objSlipSelected);
                    this.ThePanel.Children.Add(objSlipReset);
                    this.iNumberOfResetFunktiones++;
                }

                // new special behavior for
                if (this.iNumberOfResetFunktiones > 0 && objGlobalDPLink.CommunicationEcuInformation.Protokoll == DiagnosticLayer.Defines.ComProtocolTyp.KWP1281)
                {
                    // The KWP runtime/oil-temperature control is added only when at least one
                    // other function is already on the panel. The hardware must be one of three
                    // heat-exchanger types and the project type SIDE_SELECT or HEAT_EXCHANGER.
                    if ((objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == DiagnosticLayer.Defines.ECUHardwareTyp.HEAT_EXCHANGER_S2 ||
                        objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == DiagnosticLayer.Defines.ECUHardwareTyp.HEAT_EXCHANGER_C ||
                        objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == DiagnosticLayer.Defines.ECUHardwareTyp.HEAT_EXCHANGER_C2)
                        &&
                        (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == DiagnosticLayer.Defines.ProjectTyp.SIDE_SELECT ||
                         objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == DiagnosticLayer.Defines.ProjectTyp.HEAT_EXCHANGER))
                    {
                        // Access is checked with the fixed ID 1024 rather than a definition's ID.
                        if (VDTPage.objSecurityManager.AccessResetService(1024))  // #5661 /* #5880 */ /* #6085 */
                        {
                            VDTResetFunctionRuntimeOilTempKWPControl ResetTPOilTemp = new VDTResetFunctionRuntimeOilTempKWPControl();
                            this.ThePanel.Children.Add(ResetTPOilTemp);
                            this.iNumberOfResetFunktiones++;
                        }
                    }
                }

                // new special behavior for
                if (this.iNumberOfResetFunktiones > 0 && objGlobalDPLink.CommunicationEcuInformation.Protokoll == DiagnosticLayer.Defines.ComProtocolTyp.UDS)
                {
                    // The UDS variant has the same rule as the KWP one above, but accepts only the
                    // C and C2 hardware types.
                    if ((objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == DiagnosticLayer.Defines.ECUHardwareTyp.HEAT_EXCHANGER_C ||
                        objGlobalDPLink.CommunicationEcuInformation.HardwareTyp == DiagnosticLayer.Defines.ECUHardwareTyp.HEAT_EXCHANGER_C2)
                        &&
                        (objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == DiagnosticLayer.Defines.ProjectTyp.SIDE_SELECT ||
                         objGlobalDPLink.CommunicationEcuInformation.ProjektTyp == DiagnosticLayer.Defines.ProjectTyp.HEAT_EXCHANGER))
                    {
                        if (VDTPage.objSecurityManager.AccessResetService(1024))  // #5661 /* #5880 */ /* #6085 */
                        {
                            // The UDS control is added under the same access ID 1024 as the KWP
                            // one.
                            VDTResetFunctionRuntimeOilTempUDSControl ResetTPOilTemp = new VDTResetFunctionRuntimeOilTempUDSControl();
                            this.ThePanel.Children.Add(ResetTPOilTemp);
                            this.iNumberOfResetFunktiones++;
                        }
                    }
                }

                // special for E200 (adaption for new ACI cassette) => FSP 3237
                if (objGlobalDPLink.CommunicationEcuInformation.Protokoll == DiagnosticLayer.Defines.ComProtocolTyp.CAN2010 &&
                    VDTPage.objSecurityManager.AccessResetService(1)) // #5661
                {
                    // For CAN2010 ECUs with access ID 1 granted, this control is added without any
                    // definition match and regardless of the count. It can therefore be the only
                    // entry on the panel.
                    VDTResetFunctionAdaptionE200UserControl resetAdaption = new VDTResetFunctionAdaptionE200UserControl();
                    this.ThePanel.Children.Add(resetAdaption);
                    this.iNumberOfResetFunktiones++;
                }
            }

            // set the defalt text
            if (this.iNumberOfResetFunktiones > 0)
            {
                // Runs whether or not the panel was rebuilt; any placed control clears the status
                // text.
                this.ComChecker.Text = "";
            }
            else
            {
                // With nothing placed (no definition, no match or no access), the user is told
                // that this ECU has no reset functions.
                this.ComChecker.Text = this.TXTNoFunctionAvailable;
            }
        }
        #endregion

        #region GUI Callbacks

        /// <summary>
        /// Navigate to the start page
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">The event parameter</param>
        private void NavigateHome_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The global link performs the navigation to the start page.
            objGlobalDPLink.NavigateHome();
        }
        #endregion
    }
}
