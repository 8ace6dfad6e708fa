// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): outcome of a report part.
namespace VDT.ReportingFramework
{
    /// <summary>
    /// Outcome of a report, of one of its uploads or of one ECU's page.
    /// </summary>
    public enum ReportingResultState
    {
        OK,
        Error,
        Failed
    }
}
