// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: part of the settings saved as XML).
using System;
using System.IO;

namespace VDT.BasicApplicationLayer.Settings
{
    /// <summary>
    /// Folders of the user's files. The defaults lie under Documents\CallaRel.
    /// </summary>
    public class PathsAndFilesSetting
    {
        public string PathUploads { get; set; } = DefaultPath("Uploads");

        public string PathSoftware { get; set; } = DefaultPath("Software");

        public string PathDataSet { get; set; } = DefaultPath("DataSets");

        public string PathLoader { get; set; } = DefaultPath("Loader");

        public string PathServiceTemplates { get; set; } = DefaultPath("Templates");

        public string PathClones { get; set; } = DefaultPath("Clones");

        public string PathTemp { get; set; } = DefaultPath("Temp");

        public string PathOfficeExports { get; set; } = DefaultPath("OfficeExports");

        public string PathE200Software { get; set; } = DefaultPath("E200Software");

        public string PathFlashContainer { get; set; } = DefaultPath("FlashContainer");

        public string PathUserPathE200CODFiles { get; set; } = DefaultPath("E200COD");

        private static string DefaultPath(string strFolder)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CallaRel", strFolder);
        }
    }
}
