// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Small state icon. The stand-in has no template; the state's name is its tool tip.
    /// </summary>
    public class StateIndicator : Control
    {
        public static readonly DependencyProperty StateFlagProperty =
            DependencyProperty.Register("StateFlag", typeof(StateIcons), typeof(StateIndicator),
                new FrameworkPropertyMetadata(StateIcons.None, OnStateFlagChanged));

        /// <summary>
        /// Gets or sets the shown state.
        /// </summary>
        public StateIcons StateFlag
        {
            get { return (StateIcons)GetValue(StateFlagProperty); }
            set { SetValue(StateFlagProperty, value); }
        }

        private static void OnStateFlagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StateIndicator)d).ToolTip = e.NewValue.ToString();
        }
    }
}
