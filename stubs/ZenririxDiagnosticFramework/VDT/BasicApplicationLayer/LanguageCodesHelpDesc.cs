// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer
{
    /// <summary>
    /// Language of the help and description texts (and of the runtime texts).
    /// </summary>
    public enum LanguageCodesHelpDesc
    {
        German = 0,
        English = 1
    }
}
