// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Raised by SelectionBox when its popup opens.
    /// </summary>
    public delegate void SelectionBox_PopupOpendEvent(object sender, EventArgs e);
}
