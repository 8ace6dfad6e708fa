// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes.Measurement
{
    /// <summary>
    /// Digital meter of a measurement page. The stand-in has no template and no members of its own.
    /// </summary>
    public class DigitalMeterControl : Control
    {
    }
}
