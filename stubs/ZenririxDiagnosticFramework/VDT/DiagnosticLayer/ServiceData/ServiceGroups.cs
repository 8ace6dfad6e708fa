// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the groups of the service data.
namespace VDT.DiagnosticLayer.ServiceData
{
    /// <summary>
    /// The groups (tabs) of the service data.
    /// </summary>
    public enum ServiceGroups
    {
        customer,
        vehicle,
        engine,
        transmission,
        service,
        hybrid,
        invTemplate,
        EarlyWarning,
        /// <summary>Name the service data page gives the transmission group.</summary>
        Transmission = transmission
    }
}
