// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Options of the help search box. The stand-in's box has no options popup, so these keep their
    /// defaults: all words must match and every source is searched.
    /// </summary>
    public class SearchOptions
    {
        public bool Option_SearchAnd { get; set; } = true;

        public bool Option_SourceProgHelp { get; set; } = true;

        public bool Option_SourceEventHelp { get; set; } = true;

        public bool Option_SourceDatasetDesc { get; set; } = true;

        public bool Option_SearchExactWording { get; set; }
    }
}
