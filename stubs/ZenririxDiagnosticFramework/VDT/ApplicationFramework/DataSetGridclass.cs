// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): a row of the fitting data sets grid.
namespace VDT.ApplicationFramework
{
    /// <summary>
    /// A data set file that fits an ECU (see DownloadHelpers.GetFittingDatasets).
    /// </summary>
    public class DataSetGridclass
    {
        /// <summary>Full path of the data set's .hex file.</summary>
        public string Filename { get; set; }
    }
}
