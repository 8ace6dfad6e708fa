// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Zoom factor of the main window: a button showing the factor in percent that opens a drop-down
    /// with a slider. The factor is kept between <see cref="MinimumZoom"/> and <see cref="MaximumZoom"/>.
    /// </summary>
    public class ZoomControl : UserControl
    {
        private const double MinimumZoom = 0.5;
        private const double MaximumZoom = 2.0;

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(ZoomControl),
                new FrameworkPropertyMetadata(1.0, OnZoomChanged, CoerceZoom));

        public static readonly RoutedEvent ZoomChangedEvent =
            EventManager.RegisterRoutedEvent("ZoomChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZoomControl));

        private readonly ToggleButton objButton = new ToggleButton();
        private readonly Popup objDropDown = new Popup();
        private readonly Slider objSlider = new Slider();

        public ZoomControl()
        {
            objButton.Padding = new Thickness(4, 0, 4, 0);
            objButton.Checked += (s, e) => objDropDown.IsOpen = true;
            objButton.Unchecked += (s, e) => objDropDown.IsOpen = false;

            objSlider.Minimum = MinimumZoom;
            objSlider.Maximum = MaximumZoom;
            objSlider.Width = 150;
            objSlider.Margin = new Thickness(4);
            objSlider.Value = Zoom;
            objSlider.ValueChanged += (s, e) => Zoom = Math.Round(e.NewValue, 2);

            Border frame = new Border();
            frame.Background = SystemColors.ControlBrush;
            frame.BorderBrush = SystemColors.ActiveBorderBrush;
            frame.BorderThickness = new Thickness(1);
            frame.Child = objSlider;

            objDropDown.PlacementTarget = objButton;
            objDropDown.Placement = PlacementMode.Bottom;
            objDropDown.StaysOpen = false;
            objDropDown.Child = frame;
            objDropDown.Closed += (s, e) => objButton.IsChecked = false;

            Grid root = new Grid();
            root.Children.Add(objButton);
            root.Children.Add(objDropDown);
            Content = root;
            ShowZoom();
        }

        /// <summary>
        /// Occurs when the zoom factor has changed.
        /// </summary>
        public event RoutedEventHandler ZoomChanged
        {
            add { AddHandler(ZoomChangedEvent, value); }
            remove { RemoveHandler(ZoomChangedEvent, value); }
        }

        /// <summary>
        /// Gets or sets the zoom factor (1.0 is 100 %).
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Closes the drop-down if it is open.
        /// </summary>
        public void CloseWindow()
        {
            objDropDown.IsOpen = false;
        }

        private void ShowZoom()
        {
            objButton.Content = Math.Round(Zoom * 100).ToString(CultureInfo.InvariantCulture) + " %";
            if (objSlider.Value != Zoom)
            {
                objSlider.Value = Zoom;
            }
        }

        private static object CoerceZoom(DependencyObject d, object value)
        {
            double zoom = (double)value;
            if (double.IsNaN(zoom))
            {
                return 1.0;
            }

            return Math.Max(MinimumZoom, Math.Min(MaximumZoom, zoom));
        }

        private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomControl control = (ZoomControl)d;
            control.ShowZoom();
            control.RaiseEvent(new RoutedEventArgs(ZoomChangedEvent, control));
        }
    }
}
