// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the parts of one download.
namespace VDT.ApplicationFramework
{
    /// <summary>
    /// The Intel hex contents (rows joined by '|') and names of the parts a download sends to the
    /// ECU. A part left null is not sent.
    /// </summary>
    public class DownloadObject
    {
        /// <summary>Name of the download, e.g. the hex file name without extension.</summary>
        public string DownloadIndetifier { get; set; }

        public string Loader { get; set; }

        public string LoaderName { get; set; }

        public string Software { get; set; }

        public string SoftwareName { get; set; }

        public string SCSoftware { get; set; }

        public string SoftwareSCName { get; set; }

        public string DataSet { get; set; }

        public string DatasetName { get; set; }

        /// <summary>A hex file of no known part type.</summary>
        public string AnyHex { get; set; }
    }
}
