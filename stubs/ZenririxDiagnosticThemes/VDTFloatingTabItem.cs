// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Tab of a <see cref="VDTFloatingTabControl"/>. Its header shows <see cref="Title"/> and a close
    /// button; <see cref="TitelToolTip"/> is the header's tool tip.
    /// </summary>
    public class VDTFloatingTabItem : TabItem
    {
        private readonly TextBlock objTitle = new TextBlock();
        private string strTitle;
        private string strTitelToolTip;

        public VDTFloatingTabItem()
        {
            Button close = new Button();
            close.Content = "x";
            close.Margin = new Thickness(6, 0, 0, 0);
            close.Padding = new Thickness(3, 0, 3, 0);
            close.Click += Close_Click;

            StackPanel header = new StackPanel();
            header.Orientation = Orientation.Horizontal;
            header.Children.Add(objTitle);
            header.Children.Add(close);
            Header = header;
        }

        /// <summary>
        /// Gets or sets the title shown on the tab.
        /// </summary>
        public string Title
        {
            get { return strTitle; }
            set
            {
                strTitle = value;
                objTitle.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the tab's tool tip text (may be null).
        /// </summary>
        public string TitelToolTip
        {
            get { return strTitelToolTip; }
            set
            {
                strTitelToolTip = value;
                objTitle.ToolTip = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        /// <summary>
        /// Gets or sets data the owner keeps with the tab.
        /// </summary>
        public object SpecialMemory { get; set; }

        /// <summary>
        /// Gets or sets what kind of content the tab shows (the owner's own value).
        /// </summary>
        public object ContentTyp { get; set; }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(this);
            if (owner != null)
            {
                owner.Items.Remove(this);
            }
        }
    }
}
