// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Drop-down box: a button showing <see cref="Header"/> that opens a popup with <see cref="TheContent"/>.
    /// </summary>
    public class SelectionBox : UserControl
    {
        private readonly ToggleButton objButton = new ToggleButton();
        private readonly Popup objPopup = new Popup();
        private UIElement objContent;

        public SelectionBox()
        {
            objButton.HorizontalContentAlignment = HorizontalAlignment.Left;
            objButton.Checked += (s, e) => objPopup.IsOpen = true;
            objButton.Unchecked += (s, e) => objPopup.IsOpen = false;

            objPopup.PlacementTarget = objButton;
            objPopup.Placement = PlacementMode.Bottom;
            objPopup.StaysOpen = false;
            objPopup.Opened += ObjPopup_Opened;
            objPopup.Closed += ObjPopup_Closed;

            Grid root = new Grid();
            root.Children.Add(objButton);
            root.Children.Add(objPopup);
            Content = root;
        }

        /// <summary>
        /// Occurs when the popup has opened.
        /// </summary>
        public event SelectionBox_PopupOpendEvent event_PopupOpen;

        /// <summary>
        /// Occurs when the popup has closed.
        /// </summary>
        public event SelectionBox_PopupClosedEvent event_PopupClose;

        /// <summary>
        /// Gets or sets the text or element shown on the box.
        /// </summary>
        public object Header
        {
            get { return objButton.Content; }
            set { objButton.Content = value; }
        }

        /// <summary>
        /// Gets or sets the element shown in the popup.
        /// </summary>
        public UIElement TheContent
        {
            get { return objContent; }
            set
            {
                objContent = value;
                Border frame = new Border();
                frame.Background = SystemColors.WindowBrush;
                frame.BorderBrush = SystemColors.ActiveBorderBrush;
                frame.BorderThickness = new Thickness(1);
                frame.Child = value;
                objPopup.Child = frame;
            }
        }

        private void ObjPopup_Opened(object sender, EventArgs e)
        {
            if (event_PopupOpen != null)
            {
                event_PopupOpen(this, e);
            }
        }

        private void ObjPopup_Closed(object sender, EventArgs e)
        {
            objButton.IsChecked = false;
            if (event_PopupClose != null)
            {
                event_PopupClose(this, e);
            }
        }
    }
}
