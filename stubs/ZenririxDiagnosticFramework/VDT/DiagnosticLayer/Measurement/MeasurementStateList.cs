// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): state codes an ECU reports with a measurement.
using System.Collections.Generic;

namespace VDT.DiagnosticLayer.Measurement
{
    /// <summary>
    /// State codes (for example of the load transmitter or the temperature sensor) that are set
    /// in a measurement window. Empty when nothing was reported.
    /// </summary>
    public class MeasurementStateList
    {
        public MeasurementStateList()
        {
            StateList = new List<int>();
        }

        public List<int> StateList { get; set; }
    }
}
