// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Window that holds a tab torn off a <see cref="VDTFloatingTabControl"/>.
    /// </summary>
    public class VDTFloatingWindow : Window
    {
        /// <summary>
        /// Gets or sets what kind of content the window shows (taken over from the tab).
        /// </summary>
        public object ContentTyp { get; set; }
    }
}
