// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: part of the settings saved as XML).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VDT.DiagnosticLayer.Defines;

namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// Communication and upload settings. A changed value raises CommunicationSetsChanged;
    /// Settings.SaveSettings raises CommunicationChangesSaved.
    /// </summary>
    public class CommunicationSetting
    {
        private ComProtocolTyp objProtocolPriority1 = ProtocolByName("UDSonCAN");
        private ComProtocolTyp objProtocolPriority2 = ProtocolByName("KWP2000onCAN");
        private ComProtocolTyp objProtocolPriority3 = ProtocolByName("NONE");
        private bool bUseAutoComStart;
        private bool bUseBlueComInterface;
        private bool bUseSmartCase;
        private bool bUseRS232Interface;
        private bool bMultiECUUpload;
        private bool bCompressECUFiles;
        private bool bECUfileUseTimeName = true;
        private ECUfileSeperator objECUfileSeperator = ECUfileSeperator.Underscore;

        public event CallaRelSetting.CommunicationChangesSavedEventHandler CommunicationChangesSaved;

        public event CallaRelSetting.CommunicationChangedEventHandler CommunicationSetsChanged;

        /// <summary>Protocol tried first when connecting.</summary>
        [XmlIgnore]
        public ComProtocolTyp ProtocolPriority1
        {
            get { return objProtocolPriority1; }
            set { Set(ref objProtocolPriority1, value); }
        }

        /// <summary>Protocol tried second when connecting.</summary>
        [XmlIgnore]
        public ComProtocolTyp ProtocolPriority2
        {
            get { return objProtocolPriority2; }
            set { Set(ref objProtocolPriority2, value); }
        }

        /// <summary>Protocol tried third when connecting.</summary>
        [XmlIgnore]
        public ComProtocolTyp ProtocolPriority3
        {
            get { return objProtocolPriority3; }
            set { Set(ref objProtocolPriority3, value); }
        }

        // The protocols are stored by name, so the file stays readable whatever the enum's numbers.
        [XmlElement("ProtocolPriority1")]
        public string ProtocolPriority1Name
        {
            get { return ProtocolPriority1.ToString(); }
            set { ProtocolPriority1 = ProtocolByName(value); }
        }

        [XmlElement("ProtocolPriority2")]
        public string ProtocolPriority2Name
        {
            get { return ProtocolPriority2.ToString(); }
            set { ProtocolPriority2 = ProtocolByName(value); }
        }

        [XmlElement("ProtocolPriority3")]
        public string ProtocolPriority3Name
        {
            get { return ProtocolPriority3.ToString(); }
            set { ProtocolPriority3 = ProtocolByName(value); }
        }

        public bool UseAutoComStart
        {
            get { return bUseAutoComStart; }
            set { Set(ref bUseAutoComStart, value); }
        }

        public bool UseBlueComInterface
        {
            get { return bUseBlueComInterface; }
            set { Set(ref bUseBlueComInterface, value); }
        }

        public bool UseSmartCase
        {
            get { return bUseSmartCase; }
            set { Set(ref bUseSmartCase, value); }
        }

        public bool UseRS232Interface
        {
            get { return bUseRS232Interface; }
            set { Set(ref bUseRS232Interface, value); }
        }

        /// <summary>True while ISO 9141 is one of the protocol priorities, so the two never disagree.</summary>
        public bool UseISO9141
        {
            get { return HasProtocol(ComProtocolTyp.ISO9141); }
        }

        public bool MultiECUUpload
        {
            get { return bMultiECUUpload; }
            set { Set(ref bMultiECUUpload, value); }
        }

        public bool CompressECUFiles
        {
            get { return bCompressECUFiles; }
            set { Set(ref bCompressECUFiles, value); }
        }

        /// <summary>Whether .ecu file names contain the date and time.</summary>
        public bool ECUfileUseTimeName
        {
            get { return bECUfileUseTimeName; }
            set { Set(ref bECUfileUseTimeName, value); }
        }

        /// <summary>Separator between the parts of .ecu file names.</summary>
        public ECUfileSeperator ECUfileSeperatorString
        {
            get { return objECUfileSeperator; }
            set { Set(ref objECUfileSeperator, value); }
        }

        /// <summary>User-defined filters of the data set file dialogs.</summary>
        public List<FileOpenFilter> UserDataSetFilter { get; set; } = new List<FileOpenFilter>();

        public KWPSetting KWP { get; set; } = new KWPSetting();

        /// <summary>
        /// Whether the protocol is one of ProtocolPriority1-3.
        /// </summary>
        internal bool HasProtocol(ComProtocolTyp objProtocol)
        {
            return ProtocolPriority1 == objProtocol || ProtocolPriority2 == objProtocol || ProtocolPriority3 == objProtocol;
        }

        /// <summary>
        /// Raises CommunicationChangesSaved (called by Settings.SaveSettings).
        /// </summary>
        internal void OnSaved()
        {
            CommunicationChangesSaved?.Invoke(this, EventArgs.Empty);
        }

        private void Set<T>(ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                CommunicationSetsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The protocol of the given name, or the enum's default when it has no such member.
        /// </summary>
        private static ComProtocolTyp ProtocolByName(string strName)
        {
            ComProtocolTyp objProtocol;
            if (!string.IsNullOrEmpty(strName) && Enum.TryParse(strName, false, out objProtocol) && Enum.IsDefined(typeof(ComProtocolTyp), objProtocol))
            {
                return objProtocol;
            }
            return default(ComProtocolTyp);
        }
    }
}
