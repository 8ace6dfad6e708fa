// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): kind of an ECU reply.
namespace VDT.DiagnosticLayer.Defines
{
    /// <summary>
    /// Whether an ECU reply was positive or negative (a negative reply starts with 7F). CallaRel
    /// uses three spellings of each; they are the same two values.
    /// </summary>
    public enum ResponseTyp
    {
        Positiv = 0,
        Negaitv = 1,
        POSITIVE = Positiv,
        NEGATIVE = Negaitv,
        PositiveResponse = Positiv,
        NegativeResponse = Negaitv
    }
}
