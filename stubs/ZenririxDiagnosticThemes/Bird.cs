// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Animated bird of the home page (an easter egg). The stand-in has no template.
    /// </summary>
    public class Bird : Control
    {
    }
}
