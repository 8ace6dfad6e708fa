// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the 24 V shift program configuration.
namespace VDT.DiagnosticLayer.SPconfiguration
{
    /// <summary>
    /// Settings of the shift program on 24 V: the largest SensoTop slider value in percent (100
    /// unless the ECU's variant limits it).
    /// </summary>
    public class DIWASPConfigurationV24
    {
        public int SensoTopSliderMax { get; set; } = 100;
    }
}
