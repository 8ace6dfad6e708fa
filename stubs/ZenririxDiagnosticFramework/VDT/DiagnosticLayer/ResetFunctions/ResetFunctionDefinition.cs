// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one reset function.
namespace VDT.DiagnosticLayer.ResetFunctions
{
    /// <summary>
    /// One reset function: its ID (for the user's rights), names and access over KWP and UDS.
    /// </summary>
    public class ResetFunctionDefinition
    {
        public int ID { get; set; }

        public string NameDE { get; set; } = "";

        public string NameEN { get; set; } = "";

        public ResetFunctionAccess KWPAccess { get; set; } = new ResetFunctionAccess();

        public ResetFunctionAccess UDSAccess { get; set; } = new ResetFunctionAccess();
    }
}
