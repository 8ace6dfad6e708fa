// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer
{
    /// <summary>
    /// Language of the program's texts. The callers use several names for one language
    /// (German, GermanControl, de, de_DE); these are aliases with the same value.
    /// </summary>
    public enum LanguageCodesControl
    {
        German = 0,
        English = 1,
        Italian = 2,
        Spanish = 3,
        Polish = 4,
        Chinese = 5,

        GermanControl = German,
        EnglishControl = English,
        ItalianControl = Italian,
        SpanishControl = Spanish,
        PolishControl = Polish,
        de = German,
        de_DE = German,
        en_US = English
    }
}
