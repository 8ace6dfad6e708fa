// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the description of one event code.
using VDT.BasicApplicationLayer.Defines;

namespace VDT.DiagnosticLayer.EventINIFile
{
    /// <summary>
    /// The description of one event code. DataIsValid is false when the description file has
    /// none; then the texts are Constants.strNotAvailable and the codes Constants.i32NotAvailable.
    /// </summary>
    public class EventINIDesciprtionData
    {
        public bool DataIsValid { get; set; }

        /// <summary>The event code as six hex digits, e.g. "00ABCD".</summary>
        public string FaultCodeHex { get; set; } = Constants.strNotAvailable;

        public int LocationCode { get; set; } = Constants.i32NotAvailable;

        public int TypeCode { get; set; } = Constants.i32NotAvailable;

        public string FaultLocation { get; set; } = Constants.strNotAvailable;

        public string FaultType { get; set; } = Constants.strNotAvailable;

        public string SetConditions { get; set; } = Constants.strNotAvailable;

        public string TestConditions { get; set; } = Constants.strNotAvailable;

        public string SystemResponse { get; set; } = Constants.strNotAvailable;

        public string PossibleCauses { get; set; } = Constants.strNotAvailable;

        public string Instruction { get; set; } = Constants.strNotAvailable;

        public string VersionsInformation { get; set; } = Constants.strNotAvailable;

        public string SystemDescription { get; set; } = Constants.strNotAvailable;

        public string ToDoLocation { get; set; } = Constants.strNotAvailable;
    }
}
