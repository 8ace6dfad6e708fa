// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): wiring of a flexible ECU port.
namespace VDT.DiagnosticLayer.Measurement
{
    /// <summary>
    /// Wiring of one flexible input or output (FLEXI/FLEXO) of a DIWA ECU, as the pages read it
    /// from the data set.
    /// </summary>
    public class FLEXport
    {
        /// <summary>Port name, e.g. "FLEXI 3".</summary>
        public string PortName { get; set; }

        /// <summary>Plug and pin, e.g. "ECU plug C pin 3".</summary>
        public string PlugDescription { get; set; }

        /// <summary>The signal logic is inverted.</summary>
        public bool Inverted { get; set; }

        /// <summary>The port switches high side.</summary>
        public bool HiSideActive { get; set; }
    }
}
