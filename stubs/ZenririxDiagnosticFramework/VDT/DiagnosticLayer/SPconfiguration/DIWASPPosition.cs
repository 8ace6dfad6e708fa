// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): position of the shift program input of a DIWA ECU.
namespace VDT.DiagnosticLayer.SPconfiguration
{
    /// <summary>
    /// Position of the shift program (SP) input: on ground, open or on 24 V. The KWP page uses the
    /// SPPosition_ names, the UDS page the short ones; Unknown until the ECU reported a position.
    /// </summary>
    public enum DIWASPPosition
    {
        Unknown,
        SPPosition_GND,
        SPPosition_OPEN,
        SPPosition_24V,
        GND = SPPosition_GND,
        OPEN = SPPosition_OPEN,
        V24 = SPPosition_24V
    }
}
