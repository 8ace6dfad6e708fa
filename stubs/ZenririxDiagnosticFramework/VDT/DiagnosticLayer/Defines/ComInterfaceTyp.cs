// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the diagnostic interface types.
namespace VDT.DiagnosticLayer.Defines
{
    /// <summary>
    /// Kind of diagnostic interface hardware. Members in the order CallaRel first uses them.
    /// </summary>
    public enum ComInterfaceTyp
    {
        Unknown,
        RS232,
        Bluecom,
        SmartCase
    }
}
