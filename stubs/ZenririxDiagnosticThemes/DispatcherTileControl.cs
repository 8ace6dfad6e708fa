// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Tile of the home pages. The stand-in is a button; without art it shows its name as text
    /// when nothing else was set as its content.
    /// </summary>
    public class DispatcherTileControl : Button
    {
        public DispatcherTileControl()
        {
            Loaded += DispatcherTileControl_Loaded;
        }

        private void DispatcherTileControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Content == null && !string.IsNullOrEmpty(Name))
            {
                Content = Name;
            }
        }
    }
}
