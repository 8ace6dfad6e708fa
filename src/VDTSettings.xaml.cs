/*
 * Provides a settings page that edits application settings through a data-provider object held in
 * the page resources, and saves or resets them through the shared settings singleton. On load it
 * fills in the localized message texts, the language menu check marks, combo boxes built from enum
 * descriptions, address-range and port tooltips, the protocol priority list, the licence file list
 * and the user file filters. Click and check handlers write the chosen folders, files, languages
 * and protocol slots straight into the provider, then redraw the view they affect. Licence files
 * are checked against the stored mail address and the expiry date before they are imported. The
 * filter list box serves as the working copy, and it is written back to the provider after each
 * add or delete.
 */
using CallaRel.VDTMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Forms;

using ZenririxDiagnosticThemes;
using VDT.DiagnosticLayer.Defines;
using VDT.BasicApplicationLayer;
using VDT.BasicApplicationLayer.Settings;
using VDT.BasicApplicationLayer.Settings.DPAccess;
using VDT.BasicApplicationLayer.Security;
using VDT.ApplicationFramework;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTSettings.xaml
    /// </summary>
    public partial class VDTSettings : VDTPage
    {

        #region Internal variables
                       
        /// <summary>
        /// One dialog instance is shared by all folder buttons, so its SelectedPath carries over
        /// and the last chosen folder becomes the starting point of the next browse.
        /// </summary>
        System.Windows.Forms.FolderBrowserDialog fldDialog;
        System.Windows.Forms.SaveFileDialog sfdDialog;
        System.Windows.Forms.OpenFileDialog ofdDialog;

        /// <summary>
        /// This is a class-wide command. The static constructor binds it to this page type, so
        /// every instance handles Save without binding it itself.
        /// </summary>
        public static RoutedCommand SaveCommand = new RoutedCommand("Save", typeof(VDTSettings));

        /// <summary>
        /// Returns the same object as SaveCommand.
        /// </summary>
        public static RoutedCommand Save
        {
            get { return SaveCommand; }
        }

        /// <summary>
        /// Settings data provider held in the page resources
        /// </summary>
        private SettingsDPLink objSettingsDPLink
        {
            // Looks the provider up in the page resources on every access, so it only works after
            // InitializeComponent has loaded them. A missing key gives null, and the first member
            // access on it then throws.
            get { return (SettingsDPLink)this.Resources["SettingsLink"]; }
        }

        private VDT.BasicApplicationLayer.Settings.Settings objSettings
        {
            // Always returns the shared Instance, so SaveSettings and Reset here act on that
            // object rather than on a copy held by the page.
            get { return VDT.BasicApplicationLayer.Settings.Settings.Instance; }
        }

        #endregion

        #region Resources
        /// <summary>
        /// These are fallback texts for the licence message boxes. GetMessageTexts replaces each of
        /// them with a localized resource when the page loads or the language changes.
        /// </summary>
        private string TXTBadMailHeader = "Fehlerhafte E-Mail Adr.";
        private string TXTBadMailMessage = "Diese Lizenz-Datei stimmt nicht mit Ihrer E-Mail Adresse überein.";
        private string TXTBadMailAdrDetails = "Die Lizenz Datei wurde für einen andere E-Mail Adr. erstellt. Kontrollieren Sie bitte die von Ihnen eingetrageneE-Mail Adresse";

        private string TXTBadFileHeader = "Fehlerhafte Lizenz Datei";
        private string TXTBadFileMessage = "Die Lizenz-Datei kann nicht ausgelesen werden.";
        private string TXTBadFileAdrDetails = "Es ist ein unbekannter Fehler in der Lizen-Datei aufgetreten.";

        private string TXTTimingFileHeader = "Abgelaufene Lizenz Datei";
        private string TXTTimingFileMessage = "Die Lizenz-Datei ist abgelaufen.";
        private string TXTTimingFileDetails = "Die Lizenz-Datei ist abgelaufen und kann nicht weiter verwendet werden. Bitte beantragen Sie eine neue Lizenz-Datei";

        /// <summary>
        /// Prefix put in front of the expiry date in each licence list row, followed by a space and
        /// the short date.
        /// </summary>
        private string TXTexpires = "läuft ab:";

        private string TXTOKFileHeader = "Lizenz Datei importiert";
        private string TXTOKFileMessage = "Die Lizenz-Datei wurde erfolgreich aktiviert.";
                         
        #endregion

        /// <summary>
        /// Runs once for the type, before the first page is created. It registers class handlers
        /// that cast the sender back to VDTSettings and forward to that instance's Save handlers.
        /// Any error is logged through a newly created Logger.
        /// </summary>
        static VDTSettings()
        {
            try
            {
                CommandManager.RegisterClassCommandBinding(typeof(VDTSettings),
                    new CommandBinding(Save,
                        (s, e) => ((VDTSettings)s).SaveHandler_Executed(s, e),
                        (s, ce) => ((VDTSettings)s).SaveHandler_CanExecute(s, ce)));
            }
            catch (Exception ex)
            {
                new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(ex);
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because objSettingsDPLink reads a resource it
        /// creates. If a step throws, the error is logged and the later steps are skipped.
        /// </summary>
        public VDTSettings()
        {
            try
            {
                InitializeComponent();

                fldDialog = new System.Windows.Forms.FolderBrowserDialog();
                sfdDialog = new SaveFileDialog();
                ofdDialog = new OpenFileDialog();
                // Keeps the address-range tooltips current whenever the provider reports a
                // settings change.
                objSettingsDPLink.SettingsChanged += new RoutedEventHandler(VDTSettings_SettingsChanged);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }


        /// <summary>
        /// The setup steps share one try block, so an exception in one step skips all later ones.
        /// GetMessageTexts runs first because FillLicenceTreeView uses the TXTexpires prefix it
        /// loads.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GetMessageTexts();
                // The title is the application name and this page's Title joined by " - ".
                objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
                SetLanguageCheckboxes();
                SetBaudrateComboBox();
                SetECUFileSeperatorsComboBox();
                SetLORSpeedLimitComboBox();
                SetLORTorqueLimitComboBox();
                SetAvailableKWPAdrRange();
                SetAvailableProtocols();
                FillLicenceTreeView();
                LoadFilter();
                HelpPage = "WindowSettings.html";
                objGlobalDPLink.HelpPage = HelpPage;    
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }


        #region Combo-Box Inits
        /// <summary>
        /// Lists the description of each ECUfileSeperator value in the order Enum.GetValues returns
        /// them, which is by underlying value. The items are therefore description strings, not
        /// enum names.
        /// </summary>
        private void SetECUFileSeperatorsComboBox()
        {
            List<string> cbOptions = new List<string>();
            foreach (System.Enum eValue in System.Enum.GetValues(typeof(ECUfileSeperator)))
            {
                cbOptions.Add(GetEnumDescriptionString(eValue));

            }
            this.CBSeperatorECU.ItemsSource = cbOptions;

        }
        /// <summary>
        /// One list instance is used as the source for all nine KWP baudrate combo boxes.
        /// </summary>
        private void SetBaudrateComboBox()
        {            
            List<string> cbOptions = new List<string>();
            foreach (System.Enum eValue in System.Enum.GetValues(typeof(KWPBaudrate)))
            {
                cbOptions.Add(GetEnumDescriptionString(eValue));

            }

            this.cbBaudrateE300.ItemsSource = cbOptions;
            this.cbBaudrateE305.ItemsSource = cbOptions;
            this.cbBaudrateE3001.ItemsSource = cbOptions;
            this.cbBaudrateE3002.ItemsSource = cbOptions;
            this.cbBaudrateE310.ItemsSource = cbOptions;
            this.cbBaudrateM300.ItemsSource = cbOptions;
            this.cbBaudrateE3xx.ItemsSource = cbOptions;
            this.cbBaudrateM3xx.ItemsSource = cbOptions;
            this.cbBaudrateGeneralKWP.ItemsSource = cbOptions;


            // A new list is created for UDS so the nine KWP boxes keep the list they were given.
            cbOptions = new List<string>();
            foreach (System.Enum eValue in System.Enum.GetValues(typeof(UDSBaudrate)))
            {
                cbOptions.Add(GetEnumDescriptionString(eValue));

            }
            this.cbBaudrateUDS.ItemsSource = cbOptions;

        }

        /// <summary>
        /// Follows the same pattern for the LOR speed classification values.
        /// </summary>
        private void SetLORSpeedLimitComboBox()
        {
            List<string> cbOptions = new List<string>();
            foreach (System.Enum eValue in System.Enum.GetValues(typeof(CallaRelSetting.ClassificationSpeedLOR)))
            {
                cbOptions.Add(GetEnumDescriptionString(eValue));

            }

            this.cbLORSpeed.ItemsSource = cbOptions;
        }
        /// <summary>
        /// Follows the same pattern for the LOR torque classification values.
        /// </summary>
        private void SetLORTorqueLimitComboBox()
        {
            List<string> cbOptions = new List<string>();
            foreach (System.Enum eValue in System.Enum.GetValues(typeof(CallaRelSetting.ClassificationTorqueLOR)))
            {
                cbOptions.Add(GetEnumDescriptionString(eValue));

            }

            this.cbLORTorque.ItemsSource = cbOptions;
        }

       
        /// <summary>
        /// Reads the DescriptionAttribute of the enum field whose name equals value.ToString(), and
        /// falls back to that name when the field has none. A value that matches no declared field,
        /// such as an undefined number whose ToString gives digits, makes GetField return null, and
        /// the call then throws NullReferenceException.
        /// </summary>
        string GetEnumDescriptionString(System.Enum value)
        {
            System.ComponentModel.DescriptionAttribute[] attributes;
            attributes = (System.ComponentModel.DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }
        #endregion

   
        #region Commands

        #region Save Command
        /// <summary>
        /// Save stays enabled at all times, whether or not SettingsChangedFlag is set.
        /// </summary>
        private void SaveHandler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Saves first and clears the changed flag only afterwards, so a throwing SaveSettings
        /// leaves the flag set. Setting Handled stops the command from routing any further.
        /// </summary>
        private void SaveHandler_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            objSettings.SaveSettings();
            objSettingsDPLink.SettingsChangedFlag = false;
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Get all available com-ports
        /// </summary>
        private string GetAvailableComports(string start)
        {
            // Builds a tooltip text: the heading, a blank line, then one trimmed, upper-case port
            // name per line. For example, heading "Ports" with ports com1 and COM3 gives the lines
            // "Ports", "", "COM1" and "COM3", each ending in a newline. When no port exists,
            // "n.a." follows the blank line instead.
            string[] ComPorts = System.IO.Ports.SerialPort.GetPortNames();

            string message = start + System.Environment.NewLine + System.Environment.NewLine;
            if (ComPorts.Length != 0)
            {
                foreach (string s in ComPorts)
                {
                    string Port = s.Trim().ToUpper();
                    message = message + Port + System.Environment.NewLine;
                }
                return message;
            }

            message = message + "n.a.";
            return message;
        }
        #endregion

        #region Class Functions
		/// <summary>
		/// Set the avaliable KWP-adress range
		/// </summary>
        private void SetAvailableKWPAdrRange()
        {
            // The tooltip is a fixed English line followed by the configured start and end
            // addresses as two-digit upper-case hex. For example, start 16 and end 31 give "0x10 -
            // 0x1F". The values are read from AllSettings on each call, which is why
            // SettingsChanged triggers this method again.
            string message = ".. available address range:";
            string message_E3xx = message + System.Environment.NewLine +
                    "0x" + objSettings.AllSettings.Kommunikation.KWP.E3xx.KWPadr_start.ToString("X2") +
                    " - 0x" + objSettings.AllSettings.Kommunikation.KWP.E3xx.KWPadr_end.ToString("X2");

            string message_M3xx = message + System.Environment.NewLine +
                "0x" + objSettings.AllSettings.Kommunikation.KWP.M3xx.KWPadr_start.ToString("X2") +
                " - 0x" + objSettings.AllSettings.Kommunikation.KWP.M3xx.KWPadr_end.ToString("X2");

            // The five E-variant info controls share the E3xx range, and only M300 shows the M3xx
            // range.
            KWP_ADR_E300_Info.ToolTip = message_E3xx;
            KWP_ADR_E3001_Info.ToolTip = message_E3xx;
            KWP_ADR_E3002_Info.ToolTip = message_E3xx;
            KWP_ADR_E305_Info.ToolTip = message_E3xx;
            KWP_ADR_E310_Info.ToolTip = message_E3xx;

            KWP_ADR_M300_Info.ToolTip = message_M3xx;

        }
        #endregion

        #region Save / Serach Folders
        /// <summary>
        /// Wired up in the constructor; it refreshes the address tooltips after any settings
        /// change.
        /// </summary>
        private void VDTSettings_SettingsChanged(object sender, RoutedEventArgs e)
        {
            SetAvailableKWPAdrRange();
        }

       
        private void ButtonFolderUploads_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves the stored folder unchanged, while OK writes the selected path
            // straight into the provider. The other folder buttons below work the same way, each
            // writing a different provider property.
            if (fldDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                objSettingsDPLink.FolderUploads = fldDialog.SelectedPath;
            }
        }

        private void ButtonFolderSoftware_Click(object sender, RoutedEventArgs e)
        {
            if (fldDialog.ShowDialog() == DialogResult.OK)
            {
                objSettingsDPLink.FolderSoftware = fldDialog.SelectedPath;
            }
        }

        private void ButtonFolderDataSet_Click(object sender, RoutedEventArgs e)
        {
            if (fldDialog.ShowDialog() == DialogResult.OK)
            {
                objSettingsDPLink.FolderDataSet = fldDialog.SelectedPath;
            }
        }

        private void ButtonFolderLoader_Click(object sender, RoutedEventArgs e)
        {
            if (fldDialog.ShowDialog() == DialogResult.OK)
            {
                objSettingsDPLink.FolderLoader = fldDialog.SelectedPath;
            }
        }

        private void ButtonFolderTemplates_Click(object sender, RoutedEventArgs e)
        {
            if (fldDialog.ShowDialog() == DialogResult.OK)
            {
                objSettingsDPLink.FolderTemplates = fldDialog.SelectedPath;
            }
        }

        private void ButtonFolderClones_Click(object sender, RoutedEventArgs e)
        {
            if (fldDialog.ShowDialog() == DialogResult.OK)
            {
                objSettingsDPLink.FolderClones = fldDialog.SelectedPath;
            }
        }

        private void ButtonFolderTemp_Click(object sender, RoutedEventArgs e)
        {
            if (fldDialog.ShowDialog() == DialogResult.OK)
            {
                objSettingsDPLink.FolderTemp = fldDialog.SelectedPath;
            }
        }

        private void ButtonFolderOfficeExport_Click(object sender, RoutedEventArgs e)
        {
            if (fldDialog.ShowDialog() == DialogResult.OK)
            {
                objSettingsDPLink.FolderOfficeExports = fldDialog.SelectedPath;
            }
        }
        #endregion

        #region Root / Menu Buttons
        /// <summary>
        /// Unlike Menu_Save_Click, this clears the changed flag before SaveSettings runs.
        /// </summary>
        private void SaveChanges_Click(object sender, RoutedEventArgs e)
        {
            objSettingsDPLink.SettingsChangedFlag = false;
            objSettings.SaveSettings();
        }

        /// <summary>
        /// Takes the same steps as the Save command handler: save, then clear the changed flag.
        /// </summary>
        private void Menu_Save_Click(object sender, RoutedEventArgs e)
        {
            objSettings.SaveSettings();
            objSettingsDPLink.SettingsChangedFlag = false;
        }

        private void Menu_Reset_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the work entirely to the settings singleton; nothing on this page is redrawn
            // here.
            objSettings.Reset();
        }

        private void Menu_Header_Language_Prog_Deutsch_Click(object sender, RoutedEventArgs e)
        {
            // Each program-language item stores its language code in the provider and then redraws
            // the check marks, so at most one program entry ends up checked.
            objSettingsDPLink.SelectedControlLanguage = LanguageCodesControl.German;
            SetLanguageCheckboxes();
        }

        private void Menu_Header_Language_Prog_Englisch_Click(object sender, RoutedEventArgs e)
        {
            objSettingsDPLink.SelectedControlLanguage = LanguageCodesControl.English;
            SetLanguageCheckboxes();
        }

        private void Menu_Header_Language_Prog_Italienisch_Click(object sender, RoutedEventArgs e)
        {
            objSettingsDPLink.SelectedControlLanguage = LanguageCodesControl.Italian;
            SetLanguageCheckboxes();
        }

        private void Menu_Header_Language_Prog_Spanisch_Click(object sender, RoutedEventArgs e)
        {
            objSettingsDPLink.SelectedControlLanguage = LanguageCodesControl.Spanish;
            SetLanguageCheckboxes();
        }

        private void Menu_Header_Language_Prog_Polnisch_Click(object sender, RoutedEventArgs e)
        {
            objSettingsDPLink.SelectedControlLanguage = LanguageCodesControl.Polish;
            SetLanguageCheckboxes();
        }

        private void Menu_Header_Language_Prog_Chinesisch_Click(object sender, RoutedEventArgs e)
        {
            objSettingsDPLink.SelectedControlLanguage = LanguageCodesControl.Chinese;
            SetLanguageCheckboxes();
        }

        private void Menu_Header_Language_Help_Deutsch_Click(object sender, RoutedEventArgs e)
        {
            // A help-language change also asks the global provider for a new help link before the
            // check marks are redrawn.
            objSettingsDPLink.SelectedDescLanguage = LanguageCodesHelpDesc.German;
            objGlobalDPLink.GetNewHelpLink();
            SetLanguageCheckboxes();
        }

        private void Menu_Header_Language_Help_Englisch_Click(object sender, RoutedEventArgs e)
        {
            objSettingsDPLink.SelectedDescLanguage = LanguageCodesHelpDesc.English;
            objGlobalDPLink.GetNewHelpLink();
            SetLanguageCheckboxes();
        }

        private void Menu_Header_Language_RT_Deutsch_Click(object sender, RoutedEventArgs e)
        {
            // The RT language uses the same two-value code type as the help language, but its own
            // provider property.
            objSettingsDPLink.SelectedRtLanguage = LanguageCodesHelpDesc.German;
            SetLanguageCheckboxes();
        }

        private void Menu_Header_Language_RT_Englisch_Click(object sender, RoutedEventArgs e)
        {
            objSettingsDPLink.SelectedRtLanguage = LanguageCodesHelpDesc.English;
            SetLanguageCheckboxes();
        }

        // Settings what to set, when certain value of SelectedLanguage selected
        private void SettingsDPLink_SettingsLanguageDescChanged(object sender, RoutedEventArgs e)
        {
        }

        private void GetMessageTexts()
        {
            // Opens the localization resource table, rebuilds the COM port tooltips from the ports
            // present right now, and copies each message text into the fields above.
            // ResourceManager.GetString looks up the current UI culture and returns null for an
            // unknown key, and that null would then replace the fallback text.
            System.Resources.ResourceManager resManager = new System.Resources.ResourceManager("VDT.Localization.Resources.Messages",
                typeof(VDT.Localization.Resources.Messages).Assembly);

            string message = GetAvailableComports(resManager.GetString("ComPorts"));
            // The three port info icons share one tooltip text, because each one lists the same
            // system ports.
            ComPortInfoRS.ToolTip = message;
            ComPortInfoBlue.ToolTip = message;
            ComPortInfoUSB.ToolTip = message;

            TXTBadMailHeader = resManager.GetString("Mail_Faulty");
            TXTBadMailMessage = resManager.GetString("LicenceNoMatch");
            TXTBadMailAdrDetails = resManager.GetString("Mail_Check");

            TXTBadFileHeader = resManager.GetString("LicenceFaulty");
            TXTBadFileMessage = resManager.GetString("LicenceFaulty2");
            TXTBadFileAdrDetails = resManager.GetString("LicenceUnknownError");

            TXTTimingFileHeader = resManager.GetString("LicenceExpired");
            TXTTimingFileMessage = resManager.GetString("LicenceExpired2");
            TXTTimingFileDetails = resManager.GetString("LicenceExpired3");

            TXTexpires = resManager.GetString("ExpireAt");

            TXTOKFileHeader = resManager.GetString("LicenceImport");
            TXTOKFileMessage = resManager.GetString("LicenceActive");

        }

        /// <summary>
        /// Set the checkboxes for the selected language of
        /// program, help and rt
        /// </summary>
        private void SetLanguageCheckboxes()
        {
            // Clears the program and help items before checking the one that matches the provider
            // value. A value with no matching case leaves that group unchecked. The RT items are
            // only ever set to true by this method.
            Menu_Header_Language_Prog_Deutsch.IsChecked = false;
            Menu_Header_Language_Prog_Englisch.IsChecked = false;
            Menu_Header_Language_Prog_Italienisch.IsChecked = false;
            Menu_Header_Language_Prog_Polnisch.IsChecked = false;
            Menu_Header_Language_Prog_Spanisch.IsChecked = false;
            Menu_Header_Language_Prog_Chinesisch.IsChecked = false;
            Menu_Header_Language_Help_Deutsch.IsChecked = false;
            Menu_Header_Language_Help_Englisch.IsChecked = false;


            switch (objSettingsDPLink.SelectedControlLanguage)
            {
                case LanguageCodesControl.German:
                    Menu_Header_Language_Prog_Deutsch.IsChecked = true;
                    break;
                case LanguageCodesControl.English:
                    Menu_Header_Language_Prog_Englisch.IsChecked = true;
                    break;
                case LanguageCodesControl.Spanish:
                    Menu_Header_Language_Prog_Spanisch.IsChecked = true;
                    break;
                case LanguageCodesControl.Italian:
                    Menu_Header_Language_Prog_Italienisch.IsChecked = true;
                    break;
                case LanguageCodesControl.Polish:
                    Menu_Header_Language_Prog_Polnisch.IsChecked = true;
                    break;
                case LanguageCodesControl.Chinese:
                    Menu_Header_Language_Prog_Chinesisch.IsChecked = true;
                    break;
            }
            switch (objSettingsDPLink.SelectedDescLanguage)
            {
                case LanguageCodesHelpDesc.German:
                    Menu_Header_Language_Help_Deutsch.IsChecked = true;
                    break;
                case LanguageCodesHelpDesc.English:
                    Menu_Header_Language_Help_Englisch.IsChecked = true;
                    break;
            }              
            switch (objSettingsDPLink.SelectedRtLanguage)
            {
                case LanguageCodesHelpDesc.German:
                    Menu_Header_Language_RT_Deutsch.IsChecked = true;
                    break;
                case LanguageCodesHelpDesc.English:
                    Menu_Header_Language_RT_Englisch.IsChecked = true;
                    break;
            }
        }
        #endregion

        // Reload texts if language has changed
        private void SettingsDPLink_SettingsLanguageChanged(object sender, RoutedEventArgs e)
        {
            // Reloads the message texts and the title, so later message boxes and the title bar
            // use the newly selected language.
            GetMessageTexts();
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;

        }

        #region BackgroundImage
        private void ButtonBackgroundImagePath_Click(object sender, RoutedEventArgs e)
        {
            // Only DefaultExt is set and no Filter, so the dialog lists all files. DefaultExt only
            // adds .jpg to a typed name that has no extension. Cancelling keeps the current image.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".jpg"; // Default file extension

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                this.objSettingsDPLink.UserBackgroundImage = dlg.FileName;
            }
        }
        #endregion

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            // Leaves navigation to the global provider shared through VDTPage.
            VDTPage.objGlobalDPLink.NavigateHome();
        }

        #region Communication

        #region CheckBoxes
        private void CBuseUDS_Checked(object sender, RoutedEventArgs e)
        {
            // Each protocol check box adds its protocol to the three priority slots, or removes
            // it, and then redraws the priority list.
            InsertProtocolToPriority(ComProtocolTyp.UDSonCAN);
            ProtocolChanged();
        }
        private void CBuseUDS_Unchecked(object sender, RoutedEventArgs e)
        {
            RemoveProtocolToPriority(ComProtocolTyp.UDSonCAN);
            ProtocolChanged();
        }
        private void CBuseKWP_Checked(object sender, RoutedEventArgs e)
        {
            InsertProtocolToPriority(ComProtocolTyp.KWP2000onCAN);
            ProtocolChanged();
        }
        private void CBuseKWP_Unchecked(object sender, RoutedEventArgs e)
        {
            RemoveProtocolToPriority(ComProtocolTyp.KWP2000onCAN);
            ProtocolChanged();
        }
        private void CBuseISO9141_Checked(object sender, RoutedEventArgs e)
        {
            InsertProtocolToPriority(ComProtocolTyp.ISO9141);
            ProtocolChanged();
        }
        private void CBuseISO9141_Unchecked(object sender, RoutedEventArgs e)
        {
            RemoveProtocolToPriority(ComProtocolTyp.ISO9141);
            ProtocolChanged();
        }
        #endregion

        #region Priority Buttons
        /// <summary>
        /// Add a protocol to the priority list
        /// </summary>
        /// <param name="theProtocol">The protocol to add</param>
        private void InsertProtocolToPriority(ComProtocolTyp theProtocol)
        {
            // A protocol already in any slot stays where it is. Otherwise it goes into the first
            // empty slot of 1 and 2; when both are taken it is written to slot 3, replacing what
            // is there. For example, P1=UDS with P2 and P3 empty, plus KWP, gives P2=KWP.
            if (this.objSettingsDPLink.ProtocolPriority1 == theProtocol
                       || this.objSettingsDPLink.ProtocolPriority2 == theProtocol
                       || this.objSettingsDPLink.ProtocolPriority3 == theProtocol)
            {
            }
            else
            {
                if (this.objSettingsDPLink.ProtocolPriority1 == ComProtocolTyp.NONE)
                {
                    this.objSettingsDPLink.ProtocolPriority1 = theProtocol;
                }
                else if (this.objSettingsDPLink.ProtocolPriority2 == ComProtocolTyp.NONE)
                {
                    this.objSettingsDPLink.ProtocolPriority2 = theProtocol;
                }
                else this.objSettingsDPLink.ProtocolPriority3 = theProtocol;
            }
        }
        /// <summary>
        /// // remove the protocol
        /// </summary>
        /// <param name="theProtocol">Protocol to remove</param>
        private void RemoveProtocolToPriority(ComProtocolTyp theProtocol)
        {
            // Checks slots from 3 down to 1, and each later slot moves up one place, so occupied
            // slots stay at the front. For example, with P1=UDS, P2=KWP and P3=ISO9141, removing
            // UDS gives P1=KWP, P2=ISO9141, P3=NONE. Removing KWP instead gives P1=UDS,
            // P2=ISO9141, P3=NONE. A protocol that is in no slot changes nothing.
            if (this.objSettingsDPLink.ProtocolPriority3 == theProtocol)
            {
                this.objSettingsDPLink.ProtocolPriority3 = ComProtocolTyp.NONE;
            }
            if (this.objSettingsDPLink.ProtocolPriority2 == theProtocol)
            {
                this.objSettingsDPLink.ProtocolPriority2 = this.objSettingsDPLink.ProtocolPriority3;
                this.objSettingsDPLink.ProtocolPriority3 = ComProtocolTyp.NONE;
            }
            if (this.objSettingsDPLink.ProtocolPriority1 == theProtocol)
            {
                this.objSettingsDPLink.ProtocolPriority1 = this.objSettingsDPLink.ProtocolPriority2;
                this.objSettingsDPLink.ProtocolPriority2 = this.objSettingsDPLink.ProtocolPriority3;
                this.objSettingsDPLink.ProtocolPriority3 = ComProtocolTyp.NONE;
            }
        }
        /// <summary>
        /// Action when a protocol has been changed
        /// </summary>
        private void ProtocolChanged()
        {
            try
            {
                // Wraps the list rebuild so that errors raised from check box or settings events
                // are logged instead of passed on.
                SetAvailableProtocols();
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void PriotityUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedIndex is 0-based, and newPriority becomes the 1-based slot number. Slot
                // 2 swaps with slot 1 and slot 3 swaps with slot 2; slot 1 is not swapped. After
                // the rebuild, the selection moves to index newPriority - 2, so index 2 (slot 3)
                // becomes index 1, and slot 1 gives -1, which clears the selection. With nothing
                // selected the index is -1, fails the range check, and nothing happens.
                Int32 newPriority = PriorityList.SelectedIndex;

                if (0 <= newPriority && newPriority <= 2)
                {
                    newPriority++;

                    // p2 to 1
                    if (newPriority == 2)
                    {
                        ComProtocolTyp saveprios = this.objSettingsDPLink.ProtocolPriority1;
                        this.objSettingsDPLink.ProtocolPriority1 = this.objSettingsDPLink.ProtocolPriority2;
                        this.objSettingsDPLink.ProtocolPriority2 = saveprios;
                    }
                    if (newPriority == 3)
                    {
                        ComProtocolTyp saveprios = this.objSettingsDPLink.ProtocolPriority2;
                        this.objSettingsDPLink.ProtocolPriority2 = this.objSettingsDPLink.ProtocolPriority3;
                        this.objSettingsDPLink.ProtocolPriority3 = saveprios;
                    }
                    SetAvailableProtocols();

                    PriorityList.SelectedIndex = newPriority - 2;
                    
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void PriotityDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Works the opposite way to PriotityUp: slot 1 swaps with slot 2 and slot 2 swaps
                // with slot 3, but only when the lower slot holds a protocol, so an entry is never
                // swapped into an empty slot. The selection is then set to index newPriority, so
                // index 0 (slot 1) becomes index 1.
                Int32 newPriority = PriorityList.SelectedIndex;

                if (0 <= newPriority && newPriority <= 2)
                {
                    newPriority++;

                    // p2 to 1
                    if (newPriority == 1)
                    {
                        if (this.objSettingsDPLink.ProtocolPriority2 != ComProtocolTyp.NONE)
                        {
                            ComProtocolTyp saveprios = this.objSettingsDPLink.ProtocolPriority2;
                            this.objSettingsDPLink.ProtocolPriority2 = this.objSettingsDPLink.ProtocolPriority1;
                            this.objSettingsDPLink.ProtocolPriority1 = saveprios;
                        }
                    }
                    if (newPriority == 2)
                    {
                        if (this.objSettingsDPLink.ProtocolPriority3 != ComProtocolTyp.NONE)
                        {
                            ComProtocolTyp saveprios = this.objSettingsDPLink.ProtocolPriority3;
                            this.objSettingsDPLink.ProtocolPriority3 = this.objSettingsDPLink.ProtocolPriority2;
                            this.objSettingsDPLink.ProtocolPriority2 = saveprios;
                        }
                    }
                    SetAvailableProtocols();

                    PriorityList.SelectedIndex = newPriority;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }


        private void SetAvailableProtocols()
        {
            // The null check covers calls made while PriorityList is still null. The list is
            // rebuilt from scratch and empty slots are skipped, so while the slots stay packed,
            // list index i shows slot i+1; the priority buttons rely on this.
            if (this.PriorityList != null)
            {
                if (this.PriorityList.Items.Count > 0)
                {
                    this.PriorityList.Items.Clear();
                }
                if (this.objSettingsDPLink.ProtocolPriority1 != ComProtocolTyp.NONE)
                {
                    // Each item reads as the slot label followed by the protocol's description,
                    // for example "P1 - " plus the UDS description.
                    this.PriorityList.Items.Add("P1 - " + GetEnumDescriptionString(objSettingsDPLink.ProtocolPriority1));
                }
                if (this.objSettingsDPLink.ProtocolPriority2 != ComProtocolTyp.NONE)
                {
                    this.PriorityList.Items.Add("P2 - " + GetEnumDescriptionString(objSettingsDPLink.ProtocolPriority2));
                }
                if (this.objSettingsDPLink.ProtocolPriority3 != ComProtocolTyp.NONE)
                {
                    this.PriorityList.Items.Add("P3 - " + GetEnumDescriptionString(objSettingsDPLink.ProtocolPriority3));
                }
            }
        }
        #endregion

        #endregion
        private void SettingsDPLink_SettingsChanged(object sender, RoutedEventArgs e)
        {
            // Redraws the priority list whenever the provider reports a change; errors are logged
            // by ProtocolChanged.
            ProtocolChanged();
        }

        #region License
        /// <summary>
        /// Internal function to set the license file
        /// </summary>
        /// <param name="filename">Licanse file</param>
        public void SetLicenceFile(string filename)
        {
            // Shows the user data tab first. Import needs a stored mail address. When it is blank,
            // a modal mail dialog asks for one, its text is copied into TextBoxUserMail, and the
            // import runs only if the dialog returns true.
            this.TabControlSettings.SelectedItem = this.TapControl_UserData;

            if (objSecurityManager.UserMailAdr.Trim() != string.Empty)
            {
                AddNewLicenceFile(filename);
            }
            else
            {
                VDTSettingsMailDialog mailDialog = new VDTSettingsMailDialog();
                if(mailDialog.ShowDialog() == true)
                {
                    this.TextBoxUserMail.Text = mailDialog.TextBoxUserMail.Text;
                    AddNewLicenceFile(filename);
                }
            }
        }

        private void AddLicenceFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                Microsoft.Win32.OpenFileDialog fDialog = new Microsoft.Win32.OpenFileDialog();
                // Only files with the .alc extension are listed. The chosen file goes through the
                // same checks as in SetLicenceFile, but without the mail prompt.
                fDialog.Filter = "ALADIN licence files|*.alc";

                if (fDialog.ShowDialog() == true)
                {
                    AddNewLicenceFile(fDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void AddNewLicenceFile(string filename)
        {
            try
            {
                // A null result from ReadLicenceFile is treated as an unreadable file and leads to
                // the faulty-file message.
                SecurityFileContent fileSecurityContent = SecurityFileManager.ReadLicenceFile(filename);


                if (fileSecurityContent != null)
                {

                    // The addresses match when they are equal after trimming and lower-casing, so
                    // " A@B " equals "a@b".
                    if (fileSecurityContent.UserMailAdr.Trim().ToLower() == objSecurityManager.UserMailAdr.Trim().ToLower())
                    {

                        // An expiry of zero ticks means no expiry and is always accepted.
                        // Otherwise the date must be now or later, and the security manager must
                        // also report a valid system time, so a future date is still refused while
                        // SystemTimeIsValid is false. Only this branch imports the file and
                        // refreshes the list.
                        if (fileSecurityContent.ExpireDate.Ticks == new DateTime(0).Ticks ||
                             (fileSecurityContent.ExpireDate.Ticks >= DateTime.Now.Ticks && objSecurityManager.SystemTimeIsValid))
                        {
                            objSecurityManager.ImportALCFile(filename);
                            FillLicenceTreeView();
                            VDTMessageBox.VDTMessageBox.Show(this.TXTOKFileHeader, this.TXTOKFileMessage,this.TXTOKFileMessage);
                        }
                        else //file timeout
                        {
                            VDTMessageBox.VDTMessageBox.Show(TXTTimingFileHeader, TXTTimingFileMessage, TXTTimingFileDetails);
                        }
                    }
                    else //fault e-mail
                    {
                        VDTMessageBox.VDTMessageBox.Show(TXTBadMailHeader, TXTBadMailMessage, TXTBadMailAdrDetails);
                    }
                }
                else //fault file
                {
                    VDTMessageBox.VDTMessageBox.Show(TXTBadFileHeader, TXTBadFileMessage, TXTBadFileAdrDetails);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        private void FillLicenceTreeView()
        {
            try
            {
                // Rebuilds the list from the security manager's imported files, one row per file
                // name key.
                this.LicencViewer.Items.Clear();

                foreach (string filename in objSecurityManager.ALCFiles.Keys)
                {
                    LicenceFileEntrieTreeViewItem item = new LicenceFileEntrieTreeViewItem();
                    item.Filename = filename;

                    // A zero-tick date shows no expiry text. Any other date shows the localized
                    // prefix and the date formatted as a short date in the current culture.
                    if (objSecurityManager.ALCFiles[filename].Ticks != new DateTime(0).Ticks)
                    {
                        item.Expires = this.TXTexpires + " " + objSecurityManager.ALCFiles[filename].ToShortDateString();
                    }
                    else
                    {
                        item.Expires = "";
                    }

                    this.LicencViewer.Items.Add(item);
                }

                // The viewer is collapsed when no file is listed, so an empty frame is not shown.
                if (this.LicencViewer.Items.Count >= 1)
                {
                    this.LicencViewer.Visibility = Visibility.Visible;
                }
                else
                {
                    this.LicencViewer.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// A tree item whose header is a three-column grid: a 12x12 file icon in a 25 px column,
        /// the file name in a 300 px column and the expiry text in a 140 px column.
        /// </summary>
        public class LicenceFileEntrieTreeViewItem : TreeViewItem
        {
            private Image FileIconImage;
            private TextBlock TXTFilename;
            private TextBlock TXTExpires;

            public LicenceFileEntrieTreeViewItem()
            {

                Grid myHeader = new Grid();

                ColumnDefinition CellDefs = new ColumnDefinition();
                CellDefs.Width = new GridLength(25);
                myHeader.ColumnDefinitions.Add(CellDefs);

                CellDefs = new ColumnDefinition();
                CellDefs.Width = new GridLength(300);
                myHeader.ColumnDefinitions.Add(CellDefs);

                CellDefs = new ColumnDefinition();
                CellDefs.Width = new GridLength(140);
                myHeader.ColumnDefinitions.Add(CellDefs);


                FileIconImage = new Image();
                // Each item loads its own icon bitmap from the relative path.
                FileIconImage.Source = new BitmapImage(new Uri("../Images/ALCFile.png", UriKind.Relative));
                FileIconImage.Width = 12;
                FileIconImage.Height = 12;
                myHeader.Children.Add(FileIconImage);
                Grid.SetColumn(FileIconImage, 0);

                TXTFilename = new TextBlock();
                myHeader.Children.Add(TXTFilename);
                Grid.SetColumn(TXTFilename, 1);

                TXTExpires = new TextBlock();
                myHeader.Children.Add(TXTExpires);
                Grid.SetColumn(TXTExpires, 2);

                this.Header = myHeader;
            }

            /// <summary>
            /// Filename and Expires just pass through to the header text blocks, so setting them
            /// changes the visible row directly.
            /// </summary>
            public string Filename
            {
                get { return this.TXTFilename.Text; }
                set { this.TXTFilename.Text = value; }
            }
            public string Expires
            {
                get { return this.TXTExpires.Text; }
                set { this.TXTExpires.Text = value; }
            }

        }
        #endregion

        #region sounds
        /// <summary>
        /// Open file-dialog for sound files
        /// </summary>
        private void ButtonSoundFilePath_Click(object sender, RoutedEventArgs e)
        {
            // The stored sound file is cleared before the dialog opens, so cancelling leaves it
            // empty rather than keeping the previous file. Only .wav files are listed.
            objSettingsDPLink.IndividualSoundFile = "";
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Sound files|*.wav";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                this.objSettingsDPLink.IndividualSoundFile = dlg.FileName;
            }

        }
        #endregion

        #region Filter

        /// <summary>
        /// Load the filters from config
        /// </summary>
        private void LoadFilter()
        {
            try
            {
                // Each stored filter becomes one list item of the form "name | filter" with both
                // parts trimmed, so name "Data" and filter "*.dat" give "Data | *.dat". SetFilter
                // and the delete button edit these items, and CustomFilterChanged writes them
                // back.
                this.CustomeFileFilter.Items.Clear();
                foreach (FileOpenFilter fofe in objSettingsDPLink.UserDefinedDatasetSelectionFilter)
                {
                    string name = fofe.Name.Trim();
                    string filter = fofe.Filter.Trim();
                    string item = name + " | " + filter;
                    this.CustomeFileFilter.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Add a filter for file open dialog
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonFilterAdd_Click(object sender, RoutedEventArgs e)
        {
            // Adding and changing both go through SetFilter, keyed by the name in TBFilterName.
            SetFilter();
        }

        /// <summary>
        /// Edit a filter for file open dialog
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonFilterEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only copies the selected entry back into the two text boxes. Nothing is stored
                // until Add is pressed, which then replaces the entry with the same name. With no
                // selection the cast gives null, Split throws, and the error is logged. Only the
                // text up to a second '|' becomes the filter, so "A | *.a|*.b" yields "*.a".
                string[] ss = ((string)this.CustomeFileFilter.SelectedItem).Split('|');
                string name = ss[0].Trim();
                string filter = ss[1].Trim();

                this.TBFilterName.Text = name;
                this.TBFilterFilter.Text = filter;
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }

        /// <summary>
        /// Delete a filter for file open dialog
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonFilterDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The remaining items are written back to the provider even when the removal
                // throws.
                this.CustomeFileFilter.Items.Remove(this.CustomeFileFilter.SelectedItem);
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }

            CustomFilterChanged();
        }

        /// <summary>
        /// Adds or change a filter
        /// </summary>
        private void SetFilter()
        {
            try
            {
                // Entries are matched by trimmed name. With the same name and a different filter,
                // the old entry is removed and the new one appended at the end. With the same name
                // and the same filter, nothing changes. A new name is appended. For example, list
                // "A | *.a" with input A and *.b becomes "A | *.b".
                string filtername = this.TBFilterName.Text.Trim();
                string filterstring = this.TBFilterFilter.Text.Trim();
                string item = filtername + " | " + filterstring;

                bool isAllreadyInList = false;
                bool isChanged = false;
                string EditItem = "";

                foreach (string listitem in this.CustomeFileFilter.Items)
                {
                    try
                    {
                        // An item that cannot be split into two parts is logged and skipped, and
                        // the scan goes on.
                        string[] ss = listitem.Split('|');
                        string name = ss[0].Trim();
                        string filter = ss[1].Trim();

                        if (name == filtername)
                        {
                            isAllreadyInList = true;

                            if (filter != filterstring)
                            {
                                isChanged = true;
                                EditItem = listitem;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        objLogger.Log(ex);
                    }
                }

                if (isAllreadyInList & isChanged)
                {
                    this.CustomeFileFilter.Items.Remove(EditItem);
                    this.CustomeFileFilter.Items.Add(item);
                }
                else if (!isAllreadyInList)
                {
                    this.CustomeFileFilter.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }

            // The provider is updated after every attempt, including one whose body threw.
            CustomFilterChanged();
        }

        /// <summary>
        /// Customs the filter changed. Save the actual filter in configuration
        /// </summary>
        private void CustomFilterChanged()
        {
            try
            {
                // Rebuilds FileOpenFilter objects from the list items in display order and assigns
                // the whole new list to the provider, replacing the previous one.
                List<FileOpenFilter> theFilter = new List<FileOpenFilter>();

                foreach (string listitem in this.CustomeFileFilter.Items)
                {
                    try
                    {
                        // An item without a '|' has no ss[1], so it throws; it is logged and left
                        // out of the saved list.
                        string[] ss = listitem.Split('|');
                        string name = ss[0].Trim();
                        string filter = ss[1].Trim();

                        FileOpenFilter newFilter = new FileOpenFilter();
                        newFilter.Filter = filter;
                        newFilter.Name = name;

                        theFilter.Add(newFilter);
                    }
                    catch (Exception ex)
                    {
                        objLogger.Log(ex);
                    }
                }

                objSettingsDPLink.UserDefinedDatasetSelectionFilter = theFilter;

            }
            catch (Exception ex)
            {
                objLogger.Log(ex);
            }
        }
        #endregion

    }
}
