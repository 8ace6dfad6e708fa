// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Raised by VDTFloatingTabControl when the selected tab changes.
    /// </summary>
    public delegate void TabSelectionSelectionChanged(object sender, EventArgs e);
}
