// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Download panel of the DIWA.3 (E200) download page: software choice, full forced download, progress and messages
    /// (all of DataSetDownloadVisual).
    /// </summary>
    public class DIWA3DataSetDownloadVisual : DataSetDownloadVisual
    {
    }
}
