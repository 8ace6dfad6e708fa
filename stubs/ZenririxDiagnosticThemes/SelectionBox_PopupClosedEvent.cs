// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Raised by SelectionBox when its popup closes.
    /// </summary>
    public delegate void SelectionBox_PopupClosedEvent(object sender, EventArgs e);
}
