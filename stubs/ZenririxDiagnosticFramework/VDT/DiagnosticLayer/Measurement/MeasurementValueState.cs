// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): state of a measured value.
namespace VDT.DiagnosticLayer.Measurement
{
    /// <summary>
    /// State of a <see cref="MeasurementValue"/>. Idle (nothing measured yet) is the default.
    /// Valid and Normal are other names CallaRel uses for Ok.
    /// </summary>
    public enum MeasurementValueState
    {
        Idle = 0,
        Ok,
        OptionallyNotAvailable,
        NotValidated,
        DataOutOfScale,
        Valid = Ok,
        Normal = Ok
    }
}
