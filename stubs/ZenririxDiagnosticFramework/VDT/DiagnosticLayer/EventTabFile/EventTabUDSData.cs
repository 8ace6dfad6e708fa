// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the UDS columns of an event table entry.
using VDT.BasicApplicationLayer.Defines;

namespace VDT.DiagnosticLayer.EventTabFile
{
    /// <summary>
    /// The UDS columns of an event table entry. A number the table does not give is
    /// Constants.i32NotAvailable.
    /// </summary>
    public class EventTabUDSData
    {
        public int PriorityBraritia { get; set; } = Constants.i32NotAvailable;

        public int SPNBraritia { get; set; } = Constants.i32NotAvailable;

        public int FMIBraritia { get; set; } = Constants.i32NotAvailable;

        public int SeverityZenririx { get; set; } = Constants.i32NotAvailable;

        public int SeverityMAN { get; set; } = Constants.i32NotAvailable;

        public int SeverityTorronix { get; set; } = Constants.i32NotAvailable;

        public int SeveritySollaRex { get; set; } = Constants.i32NotAvailable;

        public int SeverityBraritia { get; set; } = Constants.i32NotAvailable;

        public int SeverityIxrano { get; set; } = Constants.i32NotAvailable;

        public int SelfHealingZenririx { get; set; } = Constants.i32NotAvailable;

        public int SelfHealingMAN { get; set; } = Constants.i32NotAvailable;

        public int SelfHealingTorronix { get; set; } = Constants.i32NotAvailable;

        public int SelfHealingSollaRex { get; set; } = Constants.i32NotAvailable;

        public int SelfHealingBraritia { get; set; } = Constants.i32NotAvailable;

        public int SelfHealingIxrano { get; set; } = Constants.i32NotAvailable;
    }
}
