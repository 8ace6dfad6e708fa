// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Raised by VDTFloatingTabControl when an ECU file is to be added to a delta report.
    /// </summary>
    public delegate void ECUFileToDifferenz(object sender, string Filename);
}
