// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the settings page's data link onto Settings.Instance).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using VDT.DiagnosticLayer.Defines;

namespace VDT.BasicApplicationLayer.Settings.DPAccess
{
    /// <summary>
    /// Binding source (a XAML resource) onto Settings.Instance.AllSettings. Every link sees the
    /// same settings: a value set through one link raises PropertyChanged and SettingsChanged on
    /// all living links (e.g. the settings page's and the main window's), and
    /// SettingsLanguageChanged / SettingsLanguageDescChanged for the language values.
    /// SettingsChangedFlag tells whether a change was not yet saved.
    /// </summary>
    public class SettingsDPLink : INotifyPropertyChanged
    {
        private static readonly WeakList<SettingsDPLink> lstLinks = new WeakList<SettingsDPLink>();
        private static bool bSettingsChangedFlag;

        public event PropertyChangedEventHandler PropertyChanged;

        public event RoutedEventHandler SettingsChanged;

        public event RoutedEventHandler SettingsLanguageChanged;

        public event RoutedEventHandler SettingsLanguageDescChanged;

        static SettingsDPLink()
        {
            Settings.SettingsReset += (s, e) => NotifyAll(null, true, true);
        }

        public SettingsDPLink()
        {
            lstLinks.Add(this);
        }

        private static CallaRelSetting All
        {
            get { return Settings.Instance.AllSettings; }
        }

        /// <summary>
        /// True after a value was changed through a link, until the page saves and clears it.
        /// </summary>
        public bool SettingsChangedFlag
        {
            get { return bSettingsChangedFlag; }
            set
            {
                if (bSettingsChangedFlag != value)
                {
                    bSettingsChangedFlag = value;
                    NotifyAll("SettingsChangedFlag", false, false, false);
                }
            }
        }

        #region Languages
        public LanguageCodesControl SelectedControlLanguage
        {
            get { return All.ApplicationSets.ActualControlLanguage; }
            set
            {
                if (All.ApplicationSets.ActualControlLanguage != value)
                {
                    All.ApplicationSets.ActualControlLanguage = value;
                    Settings.Instance.ApplyLanguage();
                    Changed("SelectedControlLanguage", true, false);
                }
            }
        }

        public LanguageCodesHelpDesc SelectedDescLanguage
        {
            get { return All.ApplicationSets.ActualHelpDescLanguage; }
            set
            {
                if (All.ApplicationSets.ActualHelpDescLanguage != value)
                {
                    All.ApplicationSets.ActualHelpDescLanguage = value;
                    Changed("SelectedDescLanguage", false, true);
                }
            }
        }

        public LanguageCodesHelpDesc SelectedRtLanguage
        {
            get { return All.ApplicationSets.ActualRtLanguage; }
            set
            {
                if (All.ApplicationSets.ActualRtLanguage != value)
                {
                    All.ApplicationSets.ActualRtLanguage = value;
                    Changed("SelectedRtLanguage", false, false);
                }
            }
        }
        #endregion

        #region Communication
        public ComProtocolTyp ProtocolPriority1
        {
            get { return All.Kommunikation.ProtocolPriority1; }
            set
            {
                if (!All.Kommunikation.ProtocolPriority1.Equals(value))
                {
                    All.Kommunikation.ProtocolPriority1 = value;
                    Changed("ProtocolPriority1", false, false);
                    ProtocolsChanged();
                }
            }
        }

        public ComProtocolTyp ProtocolPriority2
        {
            get { return All.Kommunikation.ProtocolPriority2; }
            set
            {
                if (!All.Kommunikation.ProtocolPriority2.Equals(value))
                {
                    All.Kommunikation.ProtocolPriority2 = value;
                    Changed("ProtocolPriority2", false, false);
                    ProtocolsChanged();
                }
            }
        }

        public ComProtocolTyp ProtocolPriority3
        {
            get { return All.Kommunikation.ProtocolPriority3; }
            set
            {
                if (!All.Kommunikation.ProtocolPriority3.Equals(value))
                {
                    All.Kommunikation.ProtocolPriority3 = value;
                    Changed("ProtocolPriority3", false, false);
                    ProtocolsChanged();
                }
            }
        }

        /// <summary>Protocols: KWP2000 is one of the priorities (the page's check box handlers change the priorities).</summary>
        public bool UseKWP
        {
            get { return All.Kommunikation.HasProtocol(ComProtocolTyp.KWP2000onCAN); }
        }

        /// <summary>Protocols: ISO 9141 is one of the priorities.</summary>
        public bool UseISO9141
        {
            get { return All.Kommunikation.UseISO9141; }
        }

        /// <summary>Protocols: UDS is one of the priorities.</summary>
        public bool UseUDS
        {
            get { return All.Kommunikation.HasProtocol(ComProtocolTyp.UDSonCAN); }
        }

        /// <summary>Connect when the program starts.</summary>
        public bool UseAutoComStart
        {
            get { return All.Kommunikation.UseAutoComStart; }
            set { SetFlag(value, All.Kommunikation.UseAutoComStart, v => All.Kommunikation.UseAutoComStart = v, "UseAutoComStart"); }
        }

        /// <summary>Diagnostic interface: RS232.</summary>
        public bool UseRS232Interface
        {
            get { return All.Kommunikation.UseRS232Interface; }
            set { SetFlag(value, All.Kommunikation.UseRS232Interface, v => All.Kommunikation.UseRS232Interface = v, "UseRS232Interface"); }
        }

        /// <summary>Diagnostic interface: BlueCom.</summary>
        public bool UseBlueComInterface
        {
            get { return All.Kommunikation.UseBlueComInterface; }
            set { SetFlag(value, All.Kommunikation.UseBlueComInterface, v => All.Kommunikation.UseBlueComInterface = v, "UseBlueComInterface"); }
        }

        /// <summary>Diagnostic interface: SmartCase.</summary>
        public bool UseSmartCase
        {
            get { return All.Kommunikation.UseSmartCase; }
            set { SetFlag(value, All.Kommunikation.UseSmartCase, v => All.Kommunikation.UseSmartCase = v, "UseSmartCase"); }
        }

        /// <summary>Upload: read every ECU on the bus.</summary>
        public bool MultiECUUpload
        {
            get { return All.Kommunikation.MultiECUUpload; }
            set { SetFlag(value, All.Kommunikation.MultiECUUpload, v => All.Kommunikation.MultiECUUpload = v, "MultiECUUpload"); }
        }

        /// <summary>Upload: compress the .ecu files written.</summary>
        public bool CompressECUFiles
        {
            get { return All.Kommunikation.CompressECUFiles; }
            set { SetFlag(value, All.Kommunikation.CompressECUFiles, v => All.Kommunikation.CompressECUFiles = v, "CompressECUFiles"); }
        }

        /// <summary>
        /// Upload: separator of the .ecu file name parts, as the text the settings page lists
        /// for it (the value's Description); a text of no value is ignored.
        /// </summary>
        public string ECUfileSeperatorString
        {
            get { return DescriptionOf(All.Kommunikation.ECUfileSeperatorString); }
            set
            {
                foreach (ECUfileSeperator objSeperator in Enum.GetValues(typeof(ECUfileSeperator)))
                {
                    if (DescriptionOf(objSeperator) == value && objSeperator != All.Kommunikation.ECUfileSeperatorString)
                    {
                        All.Kommunikation.ECUfileSeperatorString = objSeperator;
                        Changed("ECUfileSeperatorString", false, false);
                    }
                }
            }
        }

        /// <summary>
        /// The user-defined filters of the data set dialogs; setting it replaces the whole list.
        /// </summary>
        public List<FileOpenFilter> UserDefinedDatasetSelectionFilter
        {
            get { return new List<FileOpenFilter>(All.Kommunikation.UserDataSetFilter); }
            set
            {
                All.Kommunikation.UserDataSetFilter.Clear();
                if (value != null)
                {
                    All.Kommunikation.UserDataSetFilter.AddRange(value);
                }
                Changed("UserDefinedDatasetSelectionFilter", false, false);
            }
        }
        #endregion

        #region User data
        public string UserFullName
        {
            get { return All.ApplicationSets.UserFullName; }
            set { SetPath(value, All.ApplicationSets.UserFullName, v => All.ApplicationSets.UserFullName = v, "UserFullName"); }
        }

        public string UserPhone
        {
            get { return All.ApplicationSets.UserPhone; }
            set { SetPath(value, All.ApplicationSets.UserPhone, v => All.ApplicationSets.UserPhone = v, "UserPhone"); }
        }

        public string UserVG
        {
            get { return All.ApplicationSets.UserVG; }
            set { SetPath(value, All.ApplicationSets.UserVG, v => All.ApplicationSets.UserVG = v, "UserVG"); }
        }

        public bool WriteUserDataWithServiceDataAutomatic
        {
            get { return All.ApplicationSets.WriteUserDataWithServiceDataAutomatic; }
            set { SetFlag(value, All.ApplicationSets.WriteUserDataWithServiceDataAutomatic, v => All.ApplicationSets.WriteUserDataWithServiceDataAutomatic = v, "WriteUserDataWithServiceDataAutomatic"); }
        }
        #endregion

        #region Appearance and sound
        /// <summary>
        /// The aurora style of the main menu.
        /// </summary>
        public bool ActivateAurora
        {
            get { return All.ApplicationSets.ActivateAurora; }
            set { SetFlag(value, All.ApplicationSets.ActivateAurora, v => All.ApplicationSets.ActivateAurora = v, "ActivateAurora"); }
        }

        /// <summary>
        /// Background image of the main menu; a non-empty path switches the user image on.
        /// </summary>
        public string UserBackgroundImage
        {
            get { return All.ApplicationSets.UserImagePath; }
            set
            {
                string strValue = value ?? "";
                if (All.ApplicationSets.UserImagePath != strValue)
                {
                    All.ApplicationSets.UserImagePath = strValue;
                    All.ApplicationSets.ActivateUserImage = strValue.Trim() != "";
                    Changed("UserBackgroundImage", false, false);
                }
            }
        }

        /// <summary>
        /// Sound file for information messages; empty plays the system sound.
        /// </summary>
        public string IndividualSoundFile
        {
            get { return All.ApplicationSets.IndividualSoundFile; }
            set { SetPath(value, All.ApplicationSets.IndividualSoundFile, v => All.ApplicationSets.IndividualSoundFile = v, "IndividualSoundFile"); }
        }
        #endregion

        #region Reporting
        /// <summary>
        /// The event priorities (Prio1-8) that the event monitors show; the page binds each one.
        /// </summary>
        public EventMemoryFilterSetting EventMemoryFilter
        {
            get { return All.ReportingSets.EventMemoryFilter; }
        }
        #endregion

        #region Folders
        public string FolderUploads
        {
            get { return All.PathsAndFilesSets.PathUploads; }
            set { SetPath(value, All.PathsAndFilesSets.PathUploads, v => All.PathsAndFilesSets.PathUploads = v, "FolderUploads"); }
        }

        public string FolderSoftware
        {
            get { return All.PathsAndFilesSets.PathSoftware; }
            set { SetPath(value, All.PathsAndFilesSets.PathSoftware, v => All.PathsAndFilesSets.PathSoftware = v, "FolderSoftware"); }
        }

        public string FolderDataSet
        {
            get { return All.PathsAndFilesSets.PathDataSet; }
            set { SetPath(value, All.PathsAndFilesSets.PathDataSet, v => All.PathsAndFilesSets.PathDataSet = v, "FolderDataSet"); }
        }

        public string FolderLoader
        {
            get { return All.PathsAndFilesSets.PathLoader; }
            set { SetPath(value, All.PathsAndFilesSets.PathLoader, v => All.PathsAndFilesSets.PathLoader = v, "FolderLoader"); }
        }

        public string FolderTemplates
        {
            get { return All.PathsAndFilesSets.PathServiceTemplates; }
            set { SetPath(value, All.PathsAndFilesSets.PathServiceTemplates, v => All.PathsAndFilesSets.PathServiceTemplates = v, "FolderTemplates"); }
        }

        public string FolderClones
        {
            get { return All.PathsAndFilesSets.PathClones; }
            set { SetPath(value, All.PathsAndFilesSets.PathClones, v => All.PathsAndFilesSets.PathClones = v, "FolderClones"); }
        }

        public string FolderTemp
        {
            get { return All.PathsAndFilesSets.PathTemp; }
            set { SetPath(value, All.PathsAndFilesSets.PathTemp, v => All.PathsAndFilesSets.PathTemp = v, "FolderTemp"); }
        }

        public string FolderOfficeExports
        {
            get { return All.PathsAndFilesSets.PathOfficeExports; }
            set { SetPath(value, All.PathsAndFilesSets.PathOfficeExports, v => All.PathsAndFilesSets.PathOfficeExports = v, "FolderOfficeExports"); }
        }
        #endregion

        private void SetFlag(bool value, bool current, Action<bool> setter, string strProperty)
        {
            if (value != current)
            {
                setter(value);
                Changed(strProperty, false, false);
            }
        }

        /// <summary>
        /// A protocol priority changed: the protocol check boxes that follow the priorities read
        /// them again.
        /// </summary>
        private static void ProtocolsChanged()
        {
            foreach (string strProperty in new[] { "UseKWP", "UseISO9141", "UseUDS" })
            {
                NotifyAll(strProperty, false, false, false);
            }
        }

        /// <summary>
        /// The Description of an enum value, else its name.
        /// </summary>
        private static string DescriptionOf(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        private void SetPath(string value, string current, Action<string> setter, string strProperty)
        {
            string strValue = value ?? "";
            if (strValue != current)
            {
                setter(strValue);
                Changed(strProperty, false, false);
            }
        }

        private void Changed(string strProperty, bool bLanguage, bool bLanguageDesc)
        {
            bSettingsChangedFlag = true;
            NotifyAll(strProperty, bLanguage, bLanguageDesc);
        }

        private static void NotifyAll(string strProperty, bool bLanguage, bool bLanguageDesc)
        {
            NotifyAll(strProperty, bLanguage, bLanguageDesc, true);
        }

        private static void NotifyAll(string strProperty, bool bLanguage, bool bLanguageDesc, bool bSettings)
        {
            foreach (SettingsDPLink link in lstLinks.Alive(false))
            {
                link.PropertyChanged?.Invoke(link, new PropertyChangedEventArgs(strProperty));
                if (strProperty != "SettingsChangedFlag")
                {
                    link.PropertyChanged?.Invoke(link, new PropertyChangedEventArgs("SettingsChangedFlag"));
                }
                if (bSettings)
                {
                    link.SettingsChanged?.Invoke(link, new RoutedEventArgs());
                }
                if (bLanguage)
                {
                    link.SettingsLanguageChanged?.Invoke(link, new RoutedEventArgs());
                }
                if (bLanguageDesc)
                {
                    link.SettingsLanguageDescChanged?.Invoke(link, new RoutedEventArgs());
                }
            }
        }
    }
}
