// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): kinds of HTML report.
namespace VDT.ReportingFramework
{
    /// <summary>
    /// Kind of an HTML report shown in a report tab.
    /// </summary>
    public enum HTMLReportTyp
    {
        GentelDriverReport,
        DeltaReport,
        FleetReport,
        SingleECUReport
    }
}
