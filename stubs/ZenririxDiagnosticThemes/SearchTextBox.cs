// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Search box of the help page: a text box that raises <see cref="OnSearch"/> when Enter is pressed.
    /// The search progress is shown as the box's tool tip.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent OnSearchEvent =
            EventManager.RegisterRoutedEvent("OnSearch", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        private readonly SearchOptions objSearchOptions = new SearchOptions();

        /// <summary>
        /// Occurs when the user starts a search.
        /// </summary>
        public event RoutedEventHandler OnSearch
        {
            add { AddHandler(OnSearchEvent, value); }
            remove { RemoveHandler(OnSearchEvent, value); }
        }

        /// <summary>
        /// Gets the search options.
        /// </summary>
        public SearchOptions SearchOptions
        {
            get { return objSearchOptions; }
        }

        /// <summary>
        /// Hides the options popup (the stand-in has none).
        /// </summary>
        public void HidePopup()
        {
        }

        /// <summary>
        /// Shows the search progress in percent; 0 clears it.
        /// </summary>
        public void SetProgress(int percent)
        {
            ToolTip = percent > 0 ? percent + " %" : null;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                RaiseEvent(new RoutedEventArgs(OnSearchEvent, this));
            }
        }
    }
}
