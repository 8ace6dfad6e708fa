// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Download panel of the DIWA (KWP) and DIWA UDS download pages: loader and software choice, full forced download, progress and messages.
    /// </summary>
    public class DIWADataSetDownloadVisual : DataSetDownloadVisual
    {
        private readonly ProgressBar objLoaderBar;

        public DIWADataSetDownloadVisual()
        {
            objLoaderBar = AddFileChoice("Loader", "RequestedLoaderName", (s, e) => Raise(LoaderSelection, e));
        }

        /// <summary>
        /// Occurs when the user wants to choose the loader file.
        /// </summary>
        public event RoutedEventHandler LoaderSelection;

        /// <summary>
        /// Gets or sets the loader progress in percent.
        /// </summary>
        public int ProgressBarLoaderValue
        {
            get { return (int)objLoaderBar.Value; }
            set { objLoaderBar.Value = value; }
        }
    }
}
