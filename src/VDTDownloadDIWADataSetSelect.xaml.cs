/*
 * Provides a WPF page for choosing the data set to flash onto an identified control unit. The data
 * set can come from a grid of matching data sets, from a file dialog, or from a flash container
 * (.afc), whose rights, expiry and serial binding are checked before use. A chosen file is copied
 * into the configured data set folder unless a file of that name is already there, and it is
 * recorded in the page's "ActualSelectedDataSet" resource. The load-list button later reads that
 * resource and opens a download page chosen by hardware type and protocol. The result of the
 * DownloadECU feature check decides the dialog folder, the filters and the ignore-checks flag
 * passed with each selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using VDT.ApplicationFramework;
using CallaRel.VDTMessageBox;
using VDT.DiagnosticLayer.Defines;
using VDT.BasicApplicationLayer.Settings;



using System.Resources;
using System.Reflection;
using VDT.Localization.Resources;
using VDT.DiagnosticLayer.AFCfile;

namespace CallaRel.Pages
{
    public partial class VDTDownloadDIWADataSetSelect : VDTPage
    {
        /// <summary>
        /// Data sets matching the unit, bound one-way to the grid; replaced by an empty collection
        /// when listing throws.
        /// </summary>
        ObservableCollection<DataSetGridclass> objAllDataSets;
        /// <summary>
        /// Unit identification from the constructor; the listing, the filters, the container checks
        /// and the navigation read hardware, part numbers, project code, serial and protocol from
        /// it.
        /// </summary>
        DownloadECUIdentification objActualECUIdentification;
        /// <summary>
        /// Localized error-box texts filled by GetMessageTexts; they stay null until it has run.
        /// </summary>
        string TXTUserNotallowedDetails;
        string TXTUserNotallowedMessage;
        string InvalidAFC_Title;
        string TXTTimeExpiredDetails;
        string TXTTimeExpiredMessage;
        string TXTSerialDetails;
        string TXTSerialMessage;
        string TXTHardwareDetails;
        string TXTHardwareMessage;
        string TXTHardwareTitle;
        string TXTUnknownErrorDetails;
        string TXTUnknownErrorMessage;



        /// <summary>
        /// Only stores the identification; data sets are listed once the Loaded event fires.
        /// </summary>
        public VDTDownloadDIWADataSetSelect(DownloadECUIdentification actualECUIdentification)
        {
            InitializeComponent();
            objActualECUIdentification = actualECUIdentification;
        }

        /// <summary>
        /// Loads the texts first so that any later error box has them, then sets the shared window
        /// title and help page around filling the grid.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();

            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
            GetAllDataSetsList();

            objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.DownloadECU);

            this.HelpPage = "WindowDownload.html";
            objGlobalDPLink.HelpPage = this.HelpPage;
        }

        private void GetMessageTexts()
        {
            // Reads from the Messages table of the localization assembly; a key missing from the
            // table yields null.
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            TXTUserNotallowedDetails = rm.GetString("AFCNotAllowedDetails");
            TXTUserNotallowedMessage = rm.GetString("AFCNotAllowedMessage");
            InvalidAFC_Title = rm.GetString("AFC_Title");
            TXTTimeExpiredDetails = rm.GetString("AFCExpiredDetails");
            TXTTimeExpiredMessage = rm.GetString("AFCExpiredMessage");
            TXTSerialDetails = rm.GetString("AFCEcuDetails");
            TXTSerialMessage = rm.GetString("AFCEcuMessage");
            TXTUnknownErrorDetails = rm.GetString("AFCOpenDetails");
            TXTUnknownErrorMessage = rm.GetString("AFCOpenMessage");
            TXTHardwareMessage = rm.GetString("AFCHwDetails");
            TXTHardwareDetails = rm.GetString("AFCHwMessage");
            TXTHardwareTitle = rm.GetString("AFCHwTitle");
        }

        /// <summary>
        /// Entry for a container chosen outside this page; texts are loaded here because Loaded may
        /// not have run yet.
        /// </summary>
        public void SetFlashContainer(string filename)
        {
            GetMessageTexts();
            SelectFlashContainer(filename);
        }

        /// <summary>
        /// Fills the grid with data sets fitting the unit and shows it only when at least one entry
        /// exists.
        /// </summary>
        private void GetAllDataSetsList()
        {
            try
            {
                // Hidden up front, so an early return for a user without the feature, or an
                // exception, leaves the grid hidden.
                TheDataGRidBlock.Visibility = Visibility.Collapsed;

                if (objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.DownloadECU) == false)
                    return;

                // Special-case data sets are matched by the data set alone; all others by
                // hardware, relevant part number and project code.
                if (DownloadHelpers.isSpecialCase(objActualECUIdentification.DataSet))
                {
                    objAllDataSets = DownloadHelpers.GetSpecialFittingDatasets(objActualECUIdentification.DataSet);
                }
                else
                {
                    objAllDataSets = DownloadHelpers.GetFittingDatasets(objActualECUIdentification.Hardware, objActualECUIdentification.RelevantPartNumber, objActualECUIdentification.ProjektKennung);
                }

                // The collection itself is the source, so a null result simply gives an empty
                // grid.
                Binding binding = new Binding
                {
                    Mode = BindingMode.OneWay,
                    Source = objAllDataSets
                };
                TheDataSetGrid.SetBinding(DataGrid.ItemsSourceProperty, binding);

                if (objAllDataSets != null && objAllDataSets.Count > 0)
                {
                    TheDataGRidBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    TheDataGRidBlock.Visibility = Visibility.Collapsed;
                }

                // The prototype warning is shown only while the grid is visible, so it never
                // appears above an empty list.
                if (DownloadHelpers.CheckPrototypDataSet(objActualECUIdentification.PartNumber) && TheDataGRidBlock.Visibility == Visibility.Visible)
                {
                    Textbox_PrototypeWarn.Visibility = Visibility.Visible;
                }
                else
                {
                    Textbox_PrototypeWarn.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                // After a failure the grid stays collapsed from the first step and the warning
                // keeps its earlier state.
                objAllDataSets = new ObservableCollection<DataSetGridclass>();
            }
        }


        /// <summary>
        /// Copies the file into the data set folder under its own name, then hands the original
        /// path and the flag to the selection resource.
        /// </summary>
        private void SelectDataSet(string Filename, bool UserIsAllwodToIgnorProcessChecks)
        {
            try
            {
                String sourceFileName = Filename;
                String targetFileName = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathDataSet, Path.GetFileName(Filename));

                // An existing target is never overwritten, so a different file with the same name
                // keeps the earlier copy in the folder.
                if (!File.Exists(targetFileName))
                {
                    File.Copy(sourceFileName, targetFileName);
                }
            }
            catch (Exception ex)
            {
                // A failed copy is only logged; the selection below still goes ahead with the
                // source path.
                objLogger.Log(ex);
            }

            // The resource must be declared in the page's markup; if it is absent or of another
            // type, this cast throws out of this method.
            SelectedDataSetInformation objSDSI = (SelectedDataSetInformation)Resources["ActualSelectedDataSet"];
            objSDSI.SetNewDataSet(Filename, objActualECUIdentification, UserIsAllwodToIgnorProcessChecks);
        }

        /// <summary>
        /// Builds an OpenFileDialog filter of alternating label and pattern pairs, narrowest first.
        /// For example, hardware H1, project P2 and relevant part 123 give "Part No
        /// Filter|H1-P2*123*.hex|Project Filter|H1-P2*.hex|Hardware Filter|H1-*.hex|", followed by
        /// the hex and container entries and any user filters.
        /// </summary>
        private string GetFileOpenFilter()
        {
            try
            {
                string HardWare = "";
                string PrjKnz = "";

                // A free hardware type counts as unknown, which removes all three hardware-based
                // filters.
                if (objActualECUIdentification.HardwareTyp != ECUHardwareTyp.DIWAFREE)
                    HardWare = objActualECUIdentification.Hardware;
                else
                    HardWare = "n.a.";


                // The leading dash is built in here so that the patterns read hardware-project.
                if (objActualECUIdentification.ProjektKennung != "n.a.")
                    PrjKnz = "-" + objActualECUIdentification.ProjektKennung;
                else
                    PrjKnz = "n.a.";

                string ret = "";

                // Each narrower filter needs every one of its parts known; "n.a." marks an unknown
                // part.
                if (HardWare != "n.a." && PrjKnz != "n.a." && objActualECUIdentification.RelevantPartNumber != "n.a.")
                    ret = "Part No Filter|" + HardWare + PrjKnz + "*" + objActualECUIdentification.RelevantPartNumber + "*.hex";

                if (HardWare != "n.a." && PrjKnz != "n.a.")
                {
                    // A separator is added only between pairs, so the string never starts or ends
                    // with "|".
                    if (ret != "")
                        ret += "|";
                    ret += "Project Filter|" + HardWare + PrjKnz + "*.hex";
                }

                if (HardWare != "n.a.")
                {
                    if (ret != "")
                        ret += "|";
                    ret += "Hardware Filter|" + HardWare + "-*.hex";
                }

                if (ret != "")
                    ret += "|";
                ret += "Hex Files (.hex)|*.hex|" +
                             "Flash Container (.afc)|*.afc";




                // User-defined filters from the settings follow the built-in ones.
                foreach (FileOpenFilter element in Settings.Instance.AllSettings.Kommunikation.UserDataSetFilter)
                {
                    if (ret != "")
                        ret += "|";

                    ret += element.Name + "|" + element.Filter;
                }

                return ret;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                // On any error, only the two generic filters are offered.
                return "Hex Files (.hex)|*.hex|" +
                          "Flash Container (.afc)|*.afc";
            }
        }

        /// <summary>
        /// Same scheme as GetFileOpenFilter but with .afc patterns only and no user filters; it is
        /// used for users without the feature.
        /// </summary>
        private string GetFileOpenFilterAFC()
        {
            try
            {
                string HardWare = "";
                string PrjKnz = "";

                if (objActualECUIdentification.HardwareTyp != ECUHardwareTyp.DIWAFREE)
                    HardWare = objActualECUIdentification.Hardware;
                else
                    HardWare = "n.a.";


                if (objActualECUIdentification.ProjektKennung != "n.a.")
                    PrjKnz = "-" + objActualECUIdentification.ProjektKennung;
                else
                    PrjKnz = "n.a.";

                string ret = "";

                if (HardWare != "n.a." && PrjKnz != "n.a." && objActualECUIdentification.RelevantPartNumber != "n.a.")
                    ret = "Part No Filter|" + HardWare + PrjKnz + "*" + objActualECUIdentification.RelevantPartNumber + "*.afc";

                if (HardWare != "n.a." && PrjKnz != "n.a.")
                {
                    if (ret != "")
                        ret += "|";
                    ret += "Project Filter|" + HardWare + PrjKnz + "*.afc";
                }

                if (HardWare != "n.a.")
                {
                    if (ret != "")
                        ret += "|";
                    ret += "Hardware Filter|" + HardWare + "-*.afc";
                }

                if (ret != "")
                    ret += "|";
                ret += "Flash Container (.afc)|*.afc";

                return ret;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                return "Flash Container (.afc)|*.afc";
            }
        }


        /// <summary>
        /// When the selection is cleared, the null item makes the property access throw, which is
        /// caught and logged.
        /// </summary>
        private void TheDataSetGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataSetGridclass selItem = (DataSetGridclass)TheDataSetGrid.SelectedItem;
                // The ignore-checks flag is the user's DownloadECU feature right.
                SelectDataSet(selItem.Filename, objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.DownloadECU));
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        /// <summary>
        /// With the feature, the user browses the data set folder with hex-first filters; without
        /// it, the flash container folder with container filters only.
        /// </summary>
        private void Button_DataSetSelect_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            if (objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.DownloadECU))
            {
                dlg.DefaultExt = "*.hex";
                dlg.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathDataSet;
                dlg.Filter = GetFileOpenFilter();
            }
            else
            {
                dlg.DefaultExt = "*.afc";
                dlg.InitialDirectory = Settings.Instance.AllSettings.PathsAndFilesSets.PathFlashContainer;
                dlg.Filter = GetFileOpenFilterAFC();
            }

            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                // Any path containing ".afc", in any case, goes through the container checks
                // whatever the user's rights.
                if (dlg.FileName.ToLower().Contains(".afc"))
                {
                    SelectFlashContainer(dlg.FileName);
                    return;
                }

                // Other files are accepted only from users with the feature; for anyone else the
                // choice is dropped without a message.
                if (objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.DownloadECU))
                {
                    SelectDataSet(dlg.FileName, true);
                }
            }
        }
        /// <summary>
        /// Checks a container in a fixed order: readable, released for this user, not expired,
        /// serial matching, not an E200 container. The first failing check shows its error box and
        /// stops; a container that passes every check has its data set handed to SelectDataSet.
        /// </summary>
        private void SelectFlashContainer(string filename)
        {
            AFCfileManager MAFCfileManager = new AFCfileManager();
            AFCfileContainer SelectedContainer = MAFCfileManager.ExtractAFCFile(filename);

            if (SelectedContainer != null)
            {
                // Addresses are compared without surrounding whitespace and case-insensitively.
                String EMailAddrFromFile = SelectedContainer.UserMailAdr.Trim().ToLower();

                Boolean ReleaseFlag = false;

                if (objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.DownloadECU))
                {
                    ReleaseFlag = true;
                }

                // Without the feature, release needs both the container's flash-without-rights
                // flag and an empty address or one equal to the logged-on user's.
                if ((SelectedContainer.FlashWithoutRights) &&
                      (objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.DownloadECU) == false))

                {
                    if (EMailAddrFromFile == "")
                    {
                        ReleaseFlag = true;
                    }
                    else if (EMailAddrFromFile == objSecurityManager.UserMailAdr.Trim().ToLower())
                    {
                        ReleaseFlag = true;
                    }
                }

                if (ReleaseFlag == false)
                {
                    VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTUserNotallowedMessage, TXTUserNotallowedDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    return;
                }

                // Zero ticks means no expiry. Otherwise the expiry must lie in the future and the
                // system time must be flagged valid, so an expiry tomorrow with invalid system
                // time still shows the expired message.
                if ((SelectedContainer.ExpireDate == new DateTime(0)) || (SelectedContainer.ExpireDate.Ticks > DateTime.Now.Ticks && objSecurityManager.SystemTimeIsValid))
                {
                    // A serial of -1 means the container is not bound to one unit.
                    if (SelectedContainer.ECUSerial == -1)
                    {
                        // Process checks may be ignored if the user has the feature or the
                        // container grants the evade right.
                        Boolean MyRemoveDone = false;

                        if (objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.DownloadECU))
                        {
                            MyRemoveDone = true;
                        }

                        if (SelectedContainer.UserRightEvadeProcessChecks)
                             MyRemoveDone = true;

                        SelectDataSet(SelectedContainer.DataSetFullFileName, MyRemoveDone);
                        return;
                    }
                    else
                    {
                        // A bound container needs a known unit serial; a non-numeric or
                        // overflowing serial makes Convert.ToInt32 throw, which gives the same
                        // serial error box.
                        try
                        {
                            if (objActualECUIdentification.ECUSerial == "n.a.")
                            {
                                VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTSerialMessage, TXTSerialDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                            }
                            else if (Convert.ToInt32(objActualECUIdentification.ECUSerial) ==
                                     SelectedContainer.ECUSerial)
                            {
                                // Even with a matching serial, an E200 container is rejected with
                                // the hardware message.
                                if (SelectedContainer.IsE200FlashContainer == false)
                                {
                                    Boolean MyRemoveDone = false;

                                    if (objSecurityManager.AccessFeature(VDT.BasicApplicationLayer.Security.ALADINMainFeatures.DownloadECU))
                                    {
                                        MyRemoveDone = true;
                                    }

                                    if (SelectedContainer.UserRightEvadeProcessChecks)
                                        MyRemoveDone = true;

                                    SelectDataSet(SelectedContainer.DataSetFullFileName, MyRemoveDone);
                                }
                                else
                                {
                                    VDTMessageBox.VDTMessageBox.Show(TXTHardwareTitle, TXTHardwareMessage, TXTHardwareDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                                }
                            }
                            else
                            {
                                VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTSerialMessage, TXTSerialDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            objLogger.Log(ex);
                            VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTSerialMessage, TXTSerialDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                        }

                        return;
                    }
                }
                else
                {
                    VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTTimeExpiredMessage, TXTTimeExpiredDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                }
            }
            else
            {
                // A null result from the extraction is reported as a container that could not be
                // opened.
                VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTUnknownErrorMessage, TXTUnknownErrorDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
            }
        }
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }
        /// <summary>
        /// Opens the download page for HW3_3, HW6_0 and HW7_0 units by protocol (Kwp20 or Uds50),
        /// and the hybrid page for both DIWAMID types. Each page gets the file name from the
        /// selection resource; any other combination leaves this page open.
        /// </summary>
        private void ButtonGoToLoadList_Click(object sender, RoutedEventArgs e)
        {
            if ((objActualECUIdentification.HardwareTyp == ECUHardwareTyp.HW3_3) ||
                (objActualECUIdentification.HardwareTyp == ECUHardwareTyp.HW6_0) ||
                (objActualECUIdentification.HardwareTyp == ECUHardwareTyp.HW7_0))
            {
                if (objActualECUIdentification.ComProtocol == ComProtocolTyp.Kwp20)
                {
                    VDTDownloadDIWA MyNextStep = new VDTDownloadDIWA(((SelectedDataSetInformation)Resources["ActualSelectedDataSet"]).DataSetFullFilename);
                    NavigationService.Navigate(MyNextStep);
                }
                else if (objActualECUIdentification.ComProtocol == ComProtocolTyp.Uds50)
                {
                    VDTDownloadDIWAUDS MyNextStep = new VDTDownloadDIWAUDS(((SelectedDataSetInformation)Resources["ActualSelectedDataSet"]).DataSetFullFilename);
                    NavigationService.Navigate(MyNextStep);
                }
            }
            else if ((objActualECUIdentification.HardwareTyp == ECUHardwareTyp.DIWAMID) ||
                     (objActualECUIdentification.HardwareTyp == ECUHardwareTyp.DIWAMIDChinaBus))
            {
                VDTDownloadDIWAhybrid MyNextStep = new VDTDownloadDIWAhybrid(((SelectedDataSetInformation)Resources["ActualSelectedDataSet"]).DataSetFullFilename);
                NavigationService.Navigate(MyNextStep);
            }
        }
    }
}
