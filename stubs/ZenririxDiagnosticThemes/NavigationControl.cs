// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Navigation bar of a service page; its content is the page's own navigation button.
    /// </summary>
    public class NavigationControl : ContentControl
    {
    }
}
