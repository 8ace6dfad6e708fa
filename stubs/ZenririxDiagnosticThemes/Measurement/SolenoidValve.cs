// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes.Measurement
{
    /// <summary>
    /// Picture of one solenoid valve. The stand-in's template is a plain text line of the state.
    /// </summary>
    public class SolenoidValve : Control
    {
        public SolenoidValve()
        {
            Template = VisualParts.TextTemplate(typeof(SolenoidValve), "State", "{0}");
        }

        /// <summary>
        /// State of a solenoid valve as the measurement pages show it.
        /// </summary>
        public enum SolenoidState
        {
            Activated,
            Deactivated,
            Off,
            SolenoidGearState1,
            SolenoidState1,
            Idle,
            LeakOut,
            LeakIn,
            NotPowerd,
            On,
            Clocked,
            off,
            on,
            controlled
        }

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(SolenoidState), typeof(SolenoidValve), new FrameworkPropertyMetadata(SolenoidState.Idle));

        /// <summary>
        /// Gets or sets the shown state (bound in XAML).
        /// </summary>
        public SolenoidState State
        {
            get { return (SolenoidState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
    }
}
