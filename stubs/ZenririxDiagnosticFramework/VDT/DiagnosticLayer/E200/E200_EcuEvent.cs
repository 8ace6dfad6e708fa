// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one event in the memory of an E200 ECU.
namespace VDT.DiagnosticLayer.E200
{
    /// <summary>
    /// One event of an E200 ECU's event memory (see E200_EventMemory for its bytes).
    /// </summary>
    public class E200_EcuEvent
    {
        public int Priority { get; set; }

        /// <summary>How often the event occurred.</summary>
        internal int Frequency { get; set; }

        internal int ErrorLocation { get; set; }

        internal int ErrorTyp { get; set; }
    }
}
