// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one event of an event table.
using VDT.BasicApplicationLayer.Defines;

namespace VDT.DiagnosticLayer.EventTabFile
{
    /// <summary>
    /// One event of an event table: its code and, per customer, priority, SPN and FMI. A number
    /// the table does not give is Constants.i32NotAvailable.
    /// </summary>
    public class EventTabEntrie
    {
        public int EventCode { get; set; } = Constants.i32NotAvailable;

        public int PriorityZenririx { get; set; } = Constants.i32NotAvailable;

        public int PriorityMAN { get; set; } = Constants.i32NotAvailable;

        public int PriorityTorronix { get; set; } = Constants.i32NotAvailable;

        public int PrioritySollaRex { get; set; } = Constants.i32NotAvailable;

        public int SPNZenririx { get; set; } = Constants.i32NotAvailable;

        public int SPNMAN { get; set; } = Constants.i32NotAvailable;

        public int SPNTorronix { get; set; } = Constants.i32NotAvailable;

        public int SPNSollaRex { get; set; } = Constants.i32NotAvailable;

        public int FMIZenririx { get; set; } = Constants.i32NotAvailable;

        public int FMIMAN { get; set; } = Constants.i32NotAvailable;

        public int FMITorronix { get; set; } = Constants.i32NotAvailable;

        public int FMISollaRex { get; set; } = Constants.i32NotAvailable;

        public int FMIJ1939Zenririx { get; set; } = Constants.i32NotAvailable;

        public int FMIJ1939MAN { get; set; } = Constants.i32NotAvailable;

        public int FMIJ1939Torronix { get; set; } = Constants.i32NotAvailable;

        public int FMIJ1939SollaRex { get; set; } = Constants.i32NotAvailable;

        public bool IsLooked { get; set; }

        /// <summary>The UDS columns; null when the table has none for this event.</summary>
        public EventTabUDSData UDSDataTab { get; set; }
    }
}
