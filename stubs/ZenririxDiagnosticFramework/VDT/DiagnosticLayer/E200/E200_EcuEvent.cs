// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one event in the memory of an E200 ECU.
namespace VDT.DiagnosticLayer.E200
{
    /// <summary>
    /// One event of an E200 ECU's event memory.
    /// </summary>
    public class E200_EcuEvent
    {
        public int Priority { get; set; }
    }
}
