// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): E200 measurement window 46h, the state of the active actuator.
namespace VDT.DiagnosticLayer.Measurement.ISO9141
{
    /// <summary>
    /// Measurement window 46h (request "12 46") of an E200 ECU: the state of the actuator under
    /// test (the "2WH" variant), decoded as MeasurementWindowActuatorState describes.
    /// </summary>
    public class MeasurementWindow46h : MeasurementWindowActuatorState
    {
    }
}
