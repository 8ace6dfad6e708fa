// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Animated background of the home pages. The stand-in has no template.
    /// </summary>
    public class ZenririxAurora : Control
    {
    }
}
