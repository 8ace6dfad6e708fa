// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): a row of the E200 assignment table.
namespace VDT.DiagnosticLayer.ZuordTabX
{
    /// <summary>
    /// A row of the E200 assignment table: which data set (part number) and software belong to a
    /// semi-finished part (Halbzeug) and control unit part number (Steuerung), with vehicle
    /// information.
    /// </summary>
    public class ObservableZuordEntrie
    {
        public string HalbzeugSachnummer { get; set; } = "";

        public string SteuerungSachnummer { get; set; } = "";

        public string DatensatzSachnummer { get; set; } = "";

        public string SoftwareVersion { get; set; } = "";

        public string Vehicle { get; set; } = "";

        public string Motor { get; set; } = "";

        public string Getriebebauart { get; set; } = "";

        public string OEM { get; set; } = "";

        public ZuordTabEntrie.Source DataSource { get; set; }
    }
}
