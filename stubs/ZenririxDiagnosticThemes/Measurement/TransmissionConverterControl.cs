// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes.Measurement
{
    /// <summary>
    /// Picture of the torque converter for the flush function: filling level and a time text.
    /// The stand-in's template is plain text lines of the values.
    /// </summary>
    public class TransmissionConverterControl : Control
    {
        public TransmissionConverterControl()
        {
            Template = VisualParts.TextTemplate(typeof(TransmissionConverterControl), "FillingLevel", "Filling level: {0} %", "TimeLabel", "{0}");
        }

        public static readonly DependencyProperty FillingLevelProperty =
            DependencyProperty.Register("FillingLevel", typeof(int), typeof(TransmissionConverterControl), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty TimeLabelProperty =
            DependencyProperty.Register("TimeLabel", typeof(string), typeof(TransmissionConverterControl), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets the filling level in percent.
        /// </summary>
        public int FillingLevel
        {
            get { return (int)GetValue(FillingLevelProperty); }
            set { SetValue(FillingLevelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the time text, for example "120 sec".
        /// </summary>
        public string TimeLabel
        {
            get { return (string)GetValue(TimeLabelProperty); }
            set { SetValue(TimeLabelProperty, value); }
        }
    }
}
