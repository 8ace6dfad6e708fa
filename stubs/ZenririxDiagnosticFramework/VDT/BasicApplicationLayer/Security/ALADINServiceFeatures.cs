// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses).
namespace VDT.BasicApplicationLayer.Security
{
    /// <summary>
    /// Service functions a licence can grant (none is granted by this stand-in).
    /// </summary>
    public enum ALADINServiceFeatures
    {
        ReprogMonkey,
        ECUFileListExport,
        DevTools,
        EventListExporter,
        DIWACalculation,
        ECUFileConverter,
        Reset,
        TransmissionInterfaceManager,
        StorePointSequence,
        EndOfLine,
        ActuatorTest,
        EventMonitor,
        VehicleMonitor,
        GearrangeTest,
        DigitalIOMux,
        BrakingTest,
        LoadTransmitterTest,
        SensorTest,
        ServiceData,
        KWPDIWAFlushCockpit,
        WarningLampTest,
        SORT
    }
}
