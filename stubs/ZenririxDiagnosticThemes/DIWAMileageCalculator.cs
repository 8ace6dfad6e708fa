// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Mileage calculator of the DIWA calculator page. The stand-in is empty.
    /// </summary>
    public class DIWAMileageCalculator : UserControl
    {
    }
}
