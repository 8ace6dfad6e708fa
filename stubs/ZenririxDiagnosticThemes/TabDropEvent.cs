// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Raised by VDTFloatingTabControl when something is dropped on it.
    /// </summary>
    public delegate void TabDropEvent(object sender, DragEventArgs e);
}
