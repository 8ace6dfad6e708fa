// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Picture of a relay for the relay test. The stand-in's template is a plain text line of the state.
    /// </summary>
    public class AnimatedRelay : Control
    {
        public AnimatedRelay()
        {
            Template = VisualParts.TextTemplate(typeof(AnimatedRelay), "IsSwitchedOn", "Switched on: {0}");
        }

        public static readonly DependencyProperty IsSwitchedOnProperty =
            DependencyProperty.Register("IsSwitchedOn", typeof(bool), typeof(AnimatedRelay), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets whether the relay is shown switched on.
        /// </summary>
        public bool IsSwitchedOn
        {
            get { return (bool)GetValue(IsSwitchedOnProperty); }
            set { SetValue(IsSwitchedOnProperty, value); }
        }
    }
}
