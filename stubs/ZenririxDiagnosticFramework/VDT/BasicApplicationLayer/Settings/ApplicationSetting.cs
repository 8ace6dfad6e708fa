// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: part of the settings saved as XML).
using System.Globalization;
using System.Xml.Serialization;

namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// General settings: languages, user data, background.
    /// </summary>
    public class ApplicationSetting
    {
        public ApplicationSetting()
        {
            // The program language follows the system's UI language until the user picks one.
            bool bGerman = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";
            ActualControlLanguage = bGerman ? LanguageCodesControl.German : LanguageCodesControl.English;
            ActualHelpDescLanguage = bGerman ? LanguageCodesHelpDesc.German : LanguageCodesHelpDesc.English;
            ActualRtLanguage = ActualHelpDescLanguage;
        }

        [XmlIgnore]
        public LanguageCodesControl ActualControlLanguage { get; set; }

        [XmlIgnore]
        public LanguageCodesHelpDesc ActualHelpDescLanguage { get; set; }

        /// <summary>
        /// Language of the runtime texts.
        /// </summary>
        [XmlIgnore]
        public LanguageCodesHelpDesc ActualRtLanguage { get; set; }

        // The languages are stored as numbers, since their enums have alias names.
        [XmlElement("ActualControlLanguage")]
        public int ActualControlLanguageCode
        {
            get { return (int)ActualControlLanguage; }
            set { ActualControlLanguage = (LanguageCodesControl)value; }
        }

        [XmlElement("ActualHelpDescLanguage")]
        public int ActualHelpDescLanguageCode
        {
            get { return (int)ActualHelpDescLanguage; }
            set { ActualHelpDescLanguage = (LanguageCodesHelpDesc)value; }
        }

        [XmlElement("ActualRtLanguage")]
        public int ActualRtLanguageCode
        {
            get { return (int)ActualRtLanguage; }
            set { ActualRtLanguage = (LanguageCodesHelpDesc)value; }
        }

        public bool ActivateAurora { get; set; }

        public bool ActivateUserImage { get; set; }

        public string UserImagePath { get; set; } = "";

        /// <summary>
        /// Sound file played for information messages; empty plays the system sound.
        /// </summary>
        public string IndividualSoundFile { get; set; } = "";

        public string UserFullName { get; set; } = "";

        public string UserPhone { get; set; } = "";

        /// <summary>
        /// The user's company or agency (VG), written into the service data.
        /// </summary>
        public string UserVG { get; set; } = "";

        public bool WriteUserDataWithServiceDataAutomatic { get; set; }
    }
}
