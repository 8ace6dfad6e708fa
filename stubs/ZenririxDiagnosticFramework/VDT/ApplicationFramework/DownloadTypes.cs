// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): part type of a single hex file download.
namespace VDT.ApplicationFramework
{
    /// <summary>
    /// Part type of a single hex file download (the slot of DownloadObject it goes into). The
    /// values are the indices of the download type box of the single hex file page.
    /// </summary>
    public enum DownloadTypes
    {
        Loader = 0,
        Software_DataSet = 1,
        Software = 2,
        DataSet = 3,
        Any = 4
    }
}
