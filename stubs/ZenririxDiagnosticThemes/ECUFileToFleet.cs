// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Raised by VDTFloatingTabControl when an ECU file is to be added to a fleet report.
    /// </summary>
    public delegate void ECUFileToFleet(object sender, string Filename);
}
