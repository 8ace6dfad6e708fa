// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the signals of the gear range selector.
using System.Collections.Generic;

namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Signals of the gear range selector as an E200 ECU reads them (measurement window 24h).
    /// Every signal is UnknownState until a window reply was decoded.
    /// </summary>
    public class GearRangeSelectorSignals
    {
        public SignalStates D { get; set; }
        public SignalStates N { get; set; }
        public SignalStates R { get; set; }
        public SignalStates Key1 { get; set; }
        public SignalStates Key2 { get; set; }
        public SignalStates Key3 { get; set; }

        /// <summary>The set signals, e.g. "N", or "-" when none is set.</summary>
        public override string ToString()
        {
            List<string> active = new List<string>();
            if (D == SignalStates.TRUE) active.Add("D");
            if (N == SignalStates.TRUE) active.Add("N");
            if (R == SignalStates.TRUE) active.Add("R");
            if (Key1 == SignalStates.TRUE) active.Add("Key1");
            if (Key2 == SignalStates.TRUE) active.Add("Key2");
            if (Key3 == SignalStates.TRUE) active.Add("Key3");
            return active.Count > 0 ? string.Join(" ", active) : "-";
        }
    }
}
