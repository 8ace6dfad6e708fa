// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): kind of shift program configuration of a DIWA KWP ECU.
namespace VDT.DiagnosticLayer.SPconfiguration
{
    /// <summary>
    /// Kind of shift program configuration of a DIWA KWP ECU; Unknown until the ECU reported it.
    /// </summary>
    public enum DIWASPConfigurationVariants
    {
        Unknown,
        DIWA_KWP_EOL,
        DIWA_KWP_Klassik
    }
}
