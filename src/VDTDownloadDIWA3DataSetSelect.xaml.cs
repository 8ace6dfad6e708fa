/*
 * Lets the user choose an E200 data set for the ECU passed to the constructor, either from a
 * filterable grid of data sets or from an .afc flash container file, then opens VDTDownloadDIWA3
 * with the chosen set. The grid is loaded only when the user has DATASET_UPLOAD_ACCESS_E200 and
 * the ECU is not in E200 recovery; otherwise only the container path is shown. Picking a grid row
 * and accepting a container both write into the shared "ActualSelectedDataSet" resource, which
 * ButtonGoToLoadList_Click reads to build the next page. A container passes user, expiry, serial
 * and hardware checks in SetSelectedAFCFile, then CheckZuordTab2MaterialNumber. Message texts must
 * be loaded before any message box, so both Loaded and SetFlashContainer call GetMessageTexts
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using VDT.DiagnosticLayer.ZuordTabX;
using System.ComponentModel;
using VDT.BasicApplicationLayer.Security;
using VDT.BasicApplicationLayer.Settings;
using CallaRel.VDTMessageBox;
using VDT.ApplicationFramework;
using System.IO;
using System.Resources;
using VDT.DiagnosticLayer.AFCfile;
using System.Diagnostics.CodeAnalysis;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTDownloadDIWA3DataSetSelect.xaml
    /// </summary>
    public partial class VDTDownloadDIWA3DataSetSelect : VDTPage
    {
        #region Private Attributes

        /// <summary>
        /// ECU identification given to the constructor; its HalbzeugNummerE200,
        /// SteuerungNummerE200, ECUSerial and IsE200Recovery drive loading, filtering and every
        /// container check.
        /// </summary>
        private DownloadECUIdentification objActualECUIdentification;
        /// <summary>
        /// Created only when the constructor's access condition holds; otherwise both stay null,
        /// which UpdateZuordTabUserData checks before merging container entries.
        /// </summary>
        private ZuordTabXManager objManager;
        private ObservableZuordTab observCollection;

        /// <summary>
        /// Localized message box texts, null until GetMessageTexts has run.
        /// </summary>
        private string TXTUserNotallowedDetails;
        private string TXTUserNotallowedMessage;
        private string InvalidAFC_Title;

        private string TXTTimeExpiredDetails;
        private string TXTTimeExpiredMessage;

        private string TXTSerialDetails;
        private string TXTSerialMessage;

        private string TXTHardwareDetails;
        private string TXTHardwareMessage;
        private string TXTHardwareTitle;

        private string TXTUnknownErrorDetails;
        private string TXTUnknownErrorMessage;

        #endregion Private Attributes

        public VDTDownloadDIWA3DataSetSelect(DownloadECUIdentification actualECUIdentification)
        {
            this.InitializeComponent();
            objActualECUIdentification = actualECUIdentification;

            // This condition must match the one in VDTPage_Loaded, because LoadDataGrid
            // dereferences observCollection, which is only created here.
            if (objSecurityManager.AccessFeature(ALADINMainFeatures.DATASET_UPLOAD_ACCESS_E200) && !objActualECUIdentification.IsE200Recovery)
            {
                objManager = new ZuordTabXManager();
                observCollection = objManager.GetDataSets(actualECUIdentification.HalbzeugNummerE200, true);
            }
            else
            {
                // Zero row heights plus collapsed grids remove the filter and selection area from
                // the layout, leaving only the flash container selection.
                RowHeightFilter.Height = new GridLength(0);
                RowHeightSelection.Height = new GridLength(0);

                SelectionFilterGrid.Visibility = Visibility.Collapsed;
                SelectionGrid.Visibility = Visibility.Collapsed;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;

            if (objSecurityManager.AccessFeature(ALADINMainFeatures.DATASET_UPLOAD_ACCESS_E200) && !objActualECUIdentification.IsE200Recovery)
            {
                LoadDataGrid();
            }
            this.HelpPage = "WindowDownload.html";
            objGlobalDPLink.HelpPage = HelpPage;
        }

        /// <summary>
        /// Binds the grid to the collection view and the three filter boxes to the collection's
        /// filter properties; needs observCollection, so it runs only under the constructor's
        /// access condition.
        /// </summary>
        private void LoadDataGrid()
        {
            ZuOrdTabPresenter.ItemsSource = observCollection.collectionview;

            // A TextBox Text binding updates its source on lost focus by default; the KeyDown
            // handlers also push the text when Return is pressed.
            Binding ControlBinding = new Binding("SteuerungFilter");
            ControlBinding.Source = observCollection;
            FilterSteuerung.SetBinding(TextBox.TextProperty, ControlBinding);

            ControlBinding = new Binding("SoftwareFilter");
            ControlBinding.Source = observCollection;
            FilterSoftware.SetBinding(TextBox.TextProperty, ControlBinding);

            ControlBinding = new Binding("DatensatzFilter");
            ControlBinding.Source = observCollection;
            FilterDatensatz.SetBinding(TextBox.TextProperty, ControlBinding);

            // Pre-filters on the first seven characters of a ten-character SteuerungNummerE200,
            // lowercased; for example "ABCDEFG123" gives "abcdefg". Setting the source property
            // makes the bound FilterSteuerung box show the value.
            if (objActualECUIdentification != null && objActualECUIdentification.SteuerungNummerE200 != null && objActualECUIdentification.SteuerungNummerE200.Length == 10)
            {
                string Filter = objActualECUIdentification.SteuerungNummerE200.Substring(0, 7).ToLower().Trim();
                observCollection.SteuerungFilter = Filter;
            }


            // Selects the first row so the page opens with a data set chosen; an exception here is
            // logged and the page stays usable.
            try
            {
                ZuOrdTabPresenter.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Texts are loaded on Loaded and by SetFlashContainer, whose message boxes may come
        /// before the page is loaded.
        /// </summary>
        private void GetMessageTexts()
        {
            // ResourceManager.GetString returns null for a key that is missing from the resources.
            System.Resources.ResourceManager rs = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages", typeof(VDT.Localization.Resources.Messages).Assembly);

            TXTUserNotallowedDetails = rs.GetString("AFCNotAllowedDetails");
            TXTUserNotallowedMessage = rs.GetString("AFCNotAllowedMessage");
            InvalidAFC_Title = rs.GetString("AFC_Title");

            TXTTimeExpiredDetails = rs.GetString("AFCExpiredDetails");
            TXTTimeExpiredMessage = rs.GetString("AFCExpiredMessage");

            TXTSerialDetails = rs.GetString("AFCEcuDetails");
            TXTSerialMessage = rs.GetString("AFCEcuMessage");

            TXTUnknownErrorDetails = rs.GetString("AFCOpenDetails");
            TXTUnknownErrorMessage = rs.GetString("AFCOpenMessage");

            TXTHardwareMessage = rs.GetString("AFCHwDetails");
            TXTHardwareDetails = rs.GetString("AFCHwMessage");
            TXTHardwareTitle = rs.GetString("AFCHwTitle");
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }

        #region Selection and Filter

        /// <summary>
        /// On Return, writes the box text into its binding source at once, so the filter applies
        /// without leaving the box; a sender that is not a Control, or a box without a Text
        /// binding, throws and is logged.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void FilterSteuerung_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Control thisControl = sender as Control;
                if (e.Key == Key.Return)
                {
                    thisControl.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Same Return handling as FilterSteuerung_KeyDown, for the software filter.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void FilterSoftware_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Control thisControl = sender as Control;
                if (e.Key == Key.Return)
                {
                    thisControl.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Same Return handling as FilterSteuerung_KeyDown, for the data set filter.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void FilterDatensatz_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Control thisControl = sender as Control;
                if (e.Key == Key.Return)
                {
                    thisControl.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Clears the shown container name, so the text box holds a file name only while a
        /// container is the current selection.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void ZuOrdTabPresenter_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                AFCFileSelector.Text = "";

                // When the selection is empty this is null, the next property access throws, and
                // the catch logs it, so the shared data set is left as it was.
                ObservableZuordEntrie selectedEntry = (ObservableZuordEntrie)ZuOrdTabPresenter.SelectedItem;

                string path = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathUserPathE200CODFiles;
                // Dots are removed from DatensatzSachnummer and ".cod" appended; for example
                // "A.123.456" becomes "A123456.cod" inside the configured E200 COD folder.
                string filename = selectedEntry.DatensatzSachnummer.Replace(".", "") + ".cod";
                filename = System.IO.Path.Combine(path, filename);

                // Shared page resource that holds the current choice; ButtonGoToLoadList_Click and
                // CheckZuordTab2MaterialNumber use the same instance.
                E200SelectedDataSetInformation actualSelectedDataSet = (E200SelectedDataSetInformation)Resources["ActualSelectedDataSet"];
                // Grid selections always pass true as the third argument, where the container path
                // passes its computed ignoreChecks value.
                actualSelectedDataSet.SetNewDataSet(filename, objActualECUIdentification, true, selectedEntry);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }

        }

        #endregion Selection and Filter

        #region Flash Container

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void ButtonAFCSelect_Click(object sender, RoutedEventArgs e)
        {
            SelectDataSetViaAFC();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        private void ButtonGoToLoadList_Click(object sender, RoutedEventArgs e)
        {
            // Reads whichever data set was stored last, from the grid or from a container, and
            // combines it with the ECU identification to open the download page.
            E200SelectedDataSetInformation actualSelectedDataSet = (E200SelectedDataSetInformation)Resources["ActualSelectedDataSet"];

            string steuerungsSachnummer = actualSelectedDataSet.SteuerungsSachnummer;
            string steuerungsIdentification = objActualECUIdentification.SteuerungNummerE200;
            string datensatzInhalt = actualSelectedDataSet.DataSetContent;
            string datensatzName = actualSelectedDataSet.DataSetName;
            bool selectedDataSetIsInECU = actualSelectedDataSet.SelectedDataSetIsInECU;
            bool SelectetDataSetIsPrototyp = actualSelectedDataSet.IsPrototyp;
            string requestedHardwareIdentification = objActualECUIdentification.Software;
            string requestedSoftwareIdentification = actualSelectedDataSet.RequestedSoftwareName;
            string infoOEM = actualSelectedDataSet.InfoOEM;
            string infoVehicle = actualSelectedDataSet.InfoVehicle;
            string infoEngine = actualSelectedDataSet.InfoEngine;
            string infoTransmission = actualSelectedDataSet.InfoTransmission;

            // The arguments are positional, so their order must follow the VDTDownloadDIWA3
            // constructor exactly; both software and hardware values are strings.
            VDTDownloadDIWA3 downloadDIWA3 = new VDTDownloadDIWA3(steuerungsSachnummer, steuerungsIdentification, requestedSoftwareIdentification, requestedHardwareIdentification, datensatzName, datensatzInhalt, selectedDataSetIsInECU, SelectetDataSetIsPrototyp, infoOEM, infoVehicle, infoEngine, infoTransmission);
            NavigationService.Navigate(downloadDIWA3);
        }

        /// <summary>
        /// Public entry point for opening a container directly; it may run before Loaded, so it
        /// loads the message texts first.
        /// </summary>
        public void SetFlashContainer(String filename)
        {
            GetMessageTexts();
            SetSelectedAFCFile(filename);
        }

        private void SelectDataSetViaAFC()
        {
            try
            {
                // Cleared before the dialog, so a cancelled or rejected choice leaves no file name
                // shown.
                AFCFileSelector.Text = "";

                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = "*.afc";
                dlg.InitialDirectory = VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathFlashContainer;
                dlg.Filter = this.GetFileOpenFilter();
                
                // ShowDialog returns a nullable bool; only true means a file was picked, while
                // false or null cancel.
                bool? result = dlg.ShowDialog();

                if (result == true)
                {
                    SetSelectedAFCFile(dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Accepts a container only if the name is non-empty, the file exists and the lowercased
        /// name contains ".afc" anywhere; any other input returns with no message. Checks then run
        /// in order: user rights, expiry, serial, hardware and data set match, and each failure
        /// shows one error box.
        /// </summary>
        private void SetSelectedAFCFile(String filename)
        {
            string AFCFilename = filename;

            if (AFCFilename != String.Empty && File.Exists(AFCFilename) && AFCFilename.ToLower().Contains(".afc"))
            {
                AFCfileManager objLex200fdl = new AFCfileManager();

                AFCfileContainer containerExtract = objLex200fdl.ExtractAFCFile(AFCFilename);

                if (containerExtract != null)
                {

                    // Lowercased and trimmed so the comparison with the logged-in user's address
                    // ignores case and surrounding spaces.
                    string userEmail = containerExtract.UserMailAdr.Trim().ToLower();

                    bool userIsAllowed = false;

                    // Feature access alone grants the right to use any container.
                    if (objSecurityManager.AccessFeature(ALADINMainFeatures.DATASET_UPLOAD_ACCESS_E200))
                    {
                        userIsAllowed = true;
                    }

                    // Without feature access, a container marked FlashWithoutRights is allowed
                    // when it names no user or names the logged-in user; every other case is
                    // refused.
                    if (containerExtract.FlashWithoutRights && !objSecurityManager.AccessFeature(ALADINMainFeatures.DATASET_UPLOAD_ACCESS_E200))
                    {
                        if (userEmail == "")
                        {
                            userIsAllowed = true;
                        }
                        else if (userEmail == objSecurityManager.UserMailAdr.Trim().ToLower())
                        {
                            userIsAllowed = true;
                        }
                    }

                    if (!userIsAllowed)
                    {
                        VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTUserNotallowedMessage, TXTUserNotallowedDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    }
                    else if (containerExtract.ExpireDate == new DateTime(0) || (containerExtract.ExpireDate.Ticks > DateTime.Now.Ticks && objSecurityManager.SystemTimeIsValid))
                    {
                        // ECUSerial -1 skips both the serial comparison and the
                        // IsE200FlashContainer test.
                        if (containerExtract.ECUSerial == -1)
                        {
                            // Process checks are ignored when the user has feature access or the
                            // container grants UserRightEvadeProcessChecks.
                            bool ignoreChecks = false;

                            if (objSecurityManager.AccessFeature(ALADINMainFeatures.DATASET_UPLOAD_ACCESS_E200))
                            {
                                ignoreChecks = true;
                            }

                            if (containerExtract.UserRightEvadeProcessChecks)
                            {
                                ignoreChecks = true;
                            }

                            // Merges matching container entries into the grid collection before
                            // the check, whether or not the check then succeeds.
                            UpdateZuordTabUserData(containerExtract);

                            // The file name is shown only when the data set was accepted and
                            // stored.
                            if (CheckZuordTab2MaterialNumber(containerExtract.E200DataSetCodFullFileName, objActualECUIdentification, ignoreChecks, containerExtract.E200zuordData))
                            {
                                AFCFileSelector.Text = AFCFilename;
                            }
                        }
                        else
                        {
                            try
                            {
                                // An ECU whose serial reads "n.a." cannot match a serial-bound
                                // container.
                                if (objActualECUIdentification.ECUSerial == "n.a.")
                                {
                                    VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTSerialMessage, TXTSerialDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                                }
                                else
                                {
                                    // Keeps only the digits, so "SN-00123A" becomes "00123", and
                                    // Convert.ToInt32 gives 123, making leading zeros irrelevant.
                                    // A result with no digits or too many throws in
                                    // Convert.ToInt32, and the catch below shows the serial
                                    // message.
                                    string serial = ExtractE200Serial(objActualECUIdentification.ECUSerial);

                                    if (serial != "n.a.")
                                    {
                                        if (Convert.ToInt32(serial) == containerExtract.ECUSerial)
                                        {
                                            // The serial matched, but a container that is not an
                                            // E200 flash container is refused with the hardware
                                            // message.
                                            if (containerExtract.IsE200FlashContainer)
                                            {
                                                bool ignoreChecks = false;

                                                if (objSecurityManager.AccessFeature(ALADINMainFeatures.DATASET_UPLOAD_ACCESS_E200))
                                                {
                                                    ignoreChecks = true;
                                                }

                                                if (containerExtract.UserRightEvadeProcessChecks)
                                                {
                                                    ignoreChecks = true;
                                                }

                                                UpdateZuordTabUserData(containerExtract);

                                                if (CheckZuordTab2MaterialNumber(containerExtract.E200DataSetCodFullFileName, objActualECUIdentification, ignoreChecks, containerExtract.E200zuordData))
                                                {
                                                    AFCFileSelector.Text = AFCFilename;
                                                }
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
                                    else
                                    {
                                        VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTSerialMessage, TXTSerialDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                objLogger.Log(ex);
                                VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTSerialMessage, TXTSerialDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                            }
                        }
                    }
                    else
                    {
                        // Reached for a past expiry date, or for a future one when the system time
                        // is not valid.
                        VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTTimeExpiredMessage, TXTTimeExpiredDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    }
                }
                else
                {
                    // ExtractAFCFile returned null, so the container could not be read.
                    VDTMessageBox.VDTMessageBox.Show(InvalidAFC_Title, TXTUnknownErrorMessage, TXTUnknownErrorDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Builds a string of the ASCII digits 0 to 9 in their input order and drops every other
        /// character. Input with no digits returns an empty string; "n.a." is returned only if an
        /// exception occurs, for example on null input.
        /// </summary>
        private String ExtractE200Serial(String serial)
        {
            try
            {
                string retval = "";
                string input = serial;

                foreach (char c in input)
                {
                    if (c == '0')
                    {
                        retval += c.ToString();
                    }

                    if (c == '1')
                    {
                        retval += c.ToString();
                    }

                    if (c == '2')
                    {
                        retval += c.ToString();
                    }

                    if (c == '3')
                    {
                        retval += c.ToString();
                    }

                    if (c == '4')
                    {
                        retval += c.ToString();
                    }

                    if (c == '5')
                    {
                        retval += c.ToString();
                    }

                    if (c == '6')
                    {
                        retval += c.ToString();
                    }

                    if (c == '7')
                    {
                        retval += c.ToString();
                    }

                    if (c == '8')
                    {
                        retval += c.ToString();
                    }

                    if (c == '9')
                    {
                        retval += c.ToString();
                    }
                }


                // The result holds only digits, so Trim leaves it unchanged.
                input = retval.Trim();

                return input;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);

                return "n.a.";
            }
        }

        /// <summary>
        /// Adds the container's entries whose HalbzeugSachnummer equals the ECU's
        /// HalbzeugNummerE200, trimmed and ignoring case, to the grid collection, marks them as
        /// coming from a file, and stores the collection back through the manager. The merge is
        /// skipped when the grid was never loaded.
        /// </summary>
        private void UpdateZuordTabUserData(AFCfileContainer theAFCContainer)
        {
            try
            {
                if (ZuOrdTabPresenter.Visibility == Visibility.Visible)
                {
                    ZuOrdTabPresenter.SelectedItem = null;
                }

                if (observCollection != null && objManager != null)
                {
                    // A null E200zuordData throws here; the catch logs it and the check that
                    // follows still runs.
                    foreach (ObservableZuordEntrie obsZuordEntrie in theAFCContainer.E200zuordData)
                    {
                        if (obsZuordEntrie.HalbzeugSachnummer.Trim().ToLower() == objActualECUIdentification.HalbzeugNummerE200.Trim().ToLower())
                        {
                            obsZuordEntrie.DataSource = ZuordTabEntrie.Source.File;
                            observCollection.AddEntrie(obsZuordEntrie);
                        }
                    }

                    objManager.SetDataSets(observCollection);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Decides whether the container's data set fits the ECU and, if it does, stores it in the
        /// shared resource and returns true. Recovery ECUs accept the container without a
        /// HalbzeugSachnummer match; other ECUs need a matching entry. Every false result shows a
        /// message, apart from exceptions, which are only logged.
        /// </summary>
        private Boolean CheckZuordTab2MaterialNumber(string FullFilenameCOD, DownloadECUIdentification ecuIdntObject, Boolean USerIsAllowed2IgnorProcess, List<ObservableZuordEntrie> zuordList)
        {
            try
            {
                // Recovery takes the last entry of the list and always passes true for the ignore
                // flag; an empty list stores a null entry, and a null list throws and returns
                // false.
                if (objActualECUIdentification.IsE200Recovery)
                {
                    ObservableZuordEntrie ZuOrd = null;
                    List<string> HalbzeugList = new List<string>();

                    foreach (ObservableZuordEntrie obsZuordEntrie in zuordList)
                    {
                        if (!HalbzeugList.Contains(obsZuordEntrie.HalbzeugSachnummer.Trim().ToLower()))
                        {
                            HalbzeugList.Add(obsZuordEntrie.HalbzeugSachnummer.Trim().ToLower());
                        }
                        ZuOrd = obsZuordEntrie;
                    }

                    E200SelectedDataSetInformation actualSelectedDataSet = (E200SelectedDataSetInformation)Resources["ActualSelectedDataSet"];
                    actualSelectedDataSet.SetNewDataSet(FullFilenameCOD, objActualECUIdentification, true, ZuOrd);

                    return true;
                }
                else if (zuordList != null)
                {
                    // The last entry whose HalbzeugSachnummer matches the ECU wins. For entries
                    // "H1", "h1 " and "H2" with ECU "h1", the second one is chosen, and
                    // HalbzeugList becomes "h1" and "h2".
                    ObservableZuordEntrie ZuOrd = null;
                    List<string> HalbzeugList = new List<string>();

                    foreach (ObservableZuordEntrie obsZuordEntrie in zuordList)
                    {
                        if (!HalbzeugList.Contains(obsZuordEntrie.HalbzeugSachnummer.Trim().ToLower()))
                        {
                            HalbzeugList.Add(obsZuordEntrie.HalbzeugSachnummer.Trim().ToLower());
                        }

                        if (obsZuordEntrie.HalbzeugSachnummer.Trim().ToLower() == objActualECUIdentification.HalbzeugNummerE200.Trim().ToLower())
                        {
                            ZuOrd = obsZuordEntrie;
                        }
                    }

                    if (ZuOrd != null)
                    {
                        E200SelectedDataSetInformation actualSelectedDataSet = (E200SelectedDataSetInformation)Resources["ActualSelectedDataSet"];
                        actualSelectedDataSet.SetNewDataSet(FullFilenameCOD, objActualECUIdentification, USerIsAllowed2IgnorProcess, ZuOrd);

                        return true;
                    }
                    else
                    {
                        // No entry matched, so the message lists the ECU's number and each
                        // distinct normalized container number on its own line; with ECU "H3" and
                        // the list above it shows h1 and h2.
                        string HalbzeugSNs = "";

                        foreach (string HalbzeugSN in HalbzeugList)
                        {
                            HalbzeugSNs += System.Environment.NewLine + HalbzeugSN;
                        }


                        VDTMessageBox.VDTMessageBox.Show(TXTHardwareTitle, TXTHardwareMessage, TXTHardwareDetails + System.Environment.NewLine
                                                            + "Semi-finished N° ECU: " + objActualECUIdentification.HalbzeugNummerE200.Trim() + System.Environment.NewLine + System.Environment.NewLine
                                                            + "Semi-finished N° dataset: " + System.Environment.NewLine + HalbzeugSNs, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    }
                }
                else
                {
                    // A container without entries is reported as a hardware mismatch.
                    VDTMessageBox.VDTMessageBox.Show(TXTHardwareTitle, TXTHardwareMessage, TXTHardwareDetails, VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                }

                return false;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);

                return false;
            }
        }

        /// <summary>
        /// Builds the OpenFileDialog filter as pipe-separated description and pattern pairs; the
        /// first pair is the one the dialog starts with. For SteuerungNummerE200 "ABCDEFG123" the
        /// result is "ECU Nr Filter|E200-*ABCDEFG*.afc|Hardware Filter|E200-*.afc|Flash Container
        /// (.afc)|*.afc".
        /// </summary>
        private String GetFileOpenFilter()
        {
            try
            {
                string Filter = "";
                string IdentFilterString = "";
                string HardwareFilterString = "E200";

                // A null SteuerungNummerE200 passes the first test and throws on Length, so the
                // catch returns the plain .afc filter.
                if (objActualECUIdentification.SteuerungNummerE200 != "n.a." && objActualECUIdentification.SteuerungNummerE200.Length == 10)
                {
                    string ECUNumber = objActualECUIdentification.SteuerungNummerE200.Substring(0, 7);

                    IdentFilterString = "ECU Nr Filter|E200-*" + ECUNumber + "*.afc";
                }
                else
                {
                    IdentFilterString = "n.a.";
                }

                if (IdentFilterString != "n.a.")
                {
                    Filter = IdentFilterString + "|";
                }
                else
                {
                    Filter = "";
                }

                // Recovery ECUs drop the ECU number pair, so the dialog starts with the hardware
                // filter.
                if (objActualECUIdentification.IsE200Recovery)
                {
                    Filter = "";
                }


                Filter = Filter + "Hardware Filter|" + HardwareFilterString + "-*.afc";

                Filter = Filter + "|Flash Container (.afc)|*.afc";

                return Filter;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
                return "Flash Container (.afc)|*.afc";
            }
        }

        #endregion Flash Container

    }
}
