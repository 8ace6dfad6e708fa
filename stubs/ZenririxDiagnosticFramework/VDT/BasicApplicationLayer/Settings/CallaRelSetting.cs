// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the settings tree saved as XML).
using System;
using System.Xml.Serialization;

namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// All settings of the program (Settings.Instance.AllSettings). Serialized with
    /// XmlSerializer into the user's settings file.
    /// </summary>
    [XmlRoot("CallaRelSettings")]
    public class CallaRelSetting
    {
        /// <summary>
        /// Raised by the communication settings when they were saved.
        /// </summary>
        public delegate void CommunicationChangesSavedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised by the communication settings when one of them changed.
        /// </summary>
        public delegate void CommunicationChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Speed classes of the LOR evaluation offered in the settings page.
        /// </summary>
        public enum ClassificationSpeedLOR
        {
        }

        /// <summary>
        /// Torque classes of the LOR evaluation offered in the settings page.
        /// </summary>
        public enum ClassificationTorqueLOR
        {
        }

        public ApplicationSetting ApplicationSets { get; set; } = new ApplicationSetting();

        public CommunicationSetting Kommunikation { get; set; } = new CommunicationSetting();

        public PathsAndFilesSetting PathsAndFilesSets { get; set; } = new PathsAndFilesSetting();

        public ReportingSetting ReportingSets { get; set; } = new ReportingSetting();
    }
}
