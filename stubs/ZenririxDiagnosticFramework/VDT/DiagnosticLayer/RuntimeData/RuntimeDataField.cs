// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the definition of one runtime data field.
namespace VDT.DiagnosticLayer.RuntimeData
{
    /// <summary>
    /// The definition of one runtime data field of an ECU: its ID and name.
    /// </summary>
    public class RuntimeDataField
    {
        public int ID { get; set; }

        public string FieldName { get; set; } = "";
    }
}
