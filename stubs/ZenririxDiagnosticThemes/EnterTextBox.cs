// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Text box for service data entries; the stand-in is a plain TextBox.
    /// </summary>
    public class EnterTextBox : TextBox
    {
    }
}
