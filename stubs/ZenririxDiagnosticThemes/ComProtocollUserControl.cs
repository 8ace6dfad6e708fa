// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Protocol choice of the connection bar: one toggle button each for KWP, UDS and ISO; the
    /// active protocol's button is shown pressed.
    /// </summary>
    public class ComProtocollUserControl : UserControl
    {
        public static readonly RoutedEvent KWPClickEvent =
            EventManager.RegisterRoutedEvent("KWPClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComProtocollUserControl));

        public static readonly RoutedEvent UDSClickEvent =
            EventManager.RegisterRoutedEvent("UDSClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComProtocollUserControl));

        public static readonly RoutedEvent ISOClickEvent =
            EventManager.RegisterRoutedEvent("ISOClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComProtocollUserControl));

        public static readonly DependencyProperty KWPIsActiveProperty =
            DependencyProperty.Register("KWPIsActive", typeof(bool), typeof(ComProtocollUserControl), new FrameworkPropertyMetadata(false, OnActiveChanged));

        public static readonly DependencyProperty UDSIsActiveProperty =
            DependencyProperty.Register("UDSIsActive", typeof(bool), typeof(ComProtocollUserControl), new FrameworkPropertyMetadata(false, OnActiveChanged));

        public static readonly DependencyProperty ISOIsActiveProperty =
            DependencyProperty.Register("ISOIsActive", typeof(bool), typeof(ComProtocollUserControl), new FrameworkPropertyMetadata(false, OnActiveChanged));

        private readonly ToggleButton objKWP;
        private readonly ToggleButton objUDS;
        private readonly ToggleButton objISO;

        public ComProtocollUserControl()
        {
            StackPanel row = VisualParts.Row();
            objKWP = AddProtocol(row, "KWP", KWPClickEvent);
            objUDS = AddProtocol(row, "UDS", UDSClickEvent);
            objISO = AddProtocol(row, "ISO", ISOClickEvent);
            Content = row;
        }

        /// <summary>
        /// Occurs when the user picks KWP 2000.
        /// </summary>
        public event RoutedEventHandler KWPClick
        {
            add { AddHandler(KWPClickEvent, value); }
            remove { RemoveHandler(KWPClickEvent, value); }
        }

        /// <summary>
        /// Occurs when the user picks UDS.
        /// </summary>
        public event RoutedEventHandler UDSClick
        {
            add { AddHandler(UDSClickEvent, value); }
            remove { RemoveHandler(UDSClickEvent, value); }
        }

        /// <summary>
        /// Occurs when the user picks ISO.
        /// </summary>
        public event RoutedEventHandler ISOClick
        {
            add { AddHandler(ISOClickEvent, value); }
            remove { RemoveHandler(ISOClickEvent, value); }
        }

        /// <summary>
        /// Gets or sets whether KWP 2000 is shown as the active protocol.
        /// </summary>
        public bool KWPIsActive
        {
            get { return (bool)GetValue(KWPIsActiveProperty); }
            set { SetValue(KWPIsActiveProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether UDS is shown as the active protocol.
        /// </summary>
        public bool UDSIsActive
        {
            get { return (bool)GetValue(UDSIsActiveProperty); }
            set { SetValue(UDSIsActiveProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether ISO is shown as the active protocol.
        /// </summary>
        public bool ISOIsActive
        {
            get { return (bool)GetValue(ISOIsActiveProperty); }
            set { SetValue(ISOIsActiveProperty, value); }
        }

        private ToggleButton AddProtocol(Panel row, string text, RoutedEvent clickEvent)
        {
            ToggleButton button = new ToggleButton();
            button.Content = text;
            button.Margin = new Thickness(1);
            button.Padding = new Thickness(4, 0, 4, 0);
            button.Click += (s, e) =>
            {
                // The pressed look follows the *IsActive properties, not the click.
                ShowActive();
                RaiseEvent(new RoutedEventArgs(clickEvent, this));
            };
            row.Children.Add(button);
            return button;
        }

        private void ShowActive()
        {
            objKWP.IsChecked = KWPIsActive;
            objUDS.IsChecked = UDSIsActive;
            objISO.IsChecked = ISOIsActive;
        }

        private static void OnActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ComProtocollUserControl)d).ShowActive();
        }
    }
}
