// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Download panel of the hybrid download page: loader, SC software and software choice, full forced download, progress and messages.
    /// </summary>
    public class DIWAHybridDataSetDownloadVisual : DataSetDownloadVisual
    {
        private readonly ProgressBar objLoaderBar;
        private readonly ProgressBar objSCSoftwareBar;

        public DIWAHybridDataSetDownloadVisual()
        {
            objLoaderBar = AddFileChoice("Loader", "RequestedLoaderName", (s, e) => Raise(LoaderSelection, e));
            objSCSoftwareBar = AddFileChoice("SC software", "RequestedSCSoftwareName", (s, e) => Raise(SCSoftwareSelection, e));
        }

        /// <summary>
        /// Occurs when the user wants to choose the loader file.
        /// </summary>
        public event RoutedEventHandler LoaderSelection;

        /// <summary>
        /// Occurs when the user wants to choose the SC software file.
        /// </summary>
        public event RoutedEventHandler SCSoftwareSelection;

        /// <summary>
        /// Gets or sets the loader progress in percent.
        /// </summary>
        public int ProgressBarLoaderValue
        {
            get { return (int)objLoaderBar.Value; }
            set { objLoaderBar.Value = value; }
        }

        /// <summary>
        /// Gets or sets the SC software progress in percent.
        /// </summary>
        public int ProgressBarSCSoftwareValue
        {
            get { return (int)objSCSoftwareBar.Value; }
            set { objSCSoftwareBar.Value = value; }
        }
    }
}
