// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): evaluates adaption values of a DIWA ECU.
namespace VDT.DiagnosticLayer.AdaptionData
{
    /// <summary>
    /// Evaluates the stored adaption values. The maker's layout of those values is unknown, so the
    /// stand-in interprets none: every value of the analysis is not available.
    /// </summary>
    public class DIWAAdaptionManager
    {
        public DIWAAdaptionAnalysis GetDIWAAdaptionAnalysis(DIWAAdaptionData objData)
        {
            return new DIWAAdaptionAnalysis();
        }
    }
}
