// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Number field with up and down buttons. The stand-in has no template and no members of its own.
    /// </summary>
    public class NumericUpDown : Control
    {
    }
}
