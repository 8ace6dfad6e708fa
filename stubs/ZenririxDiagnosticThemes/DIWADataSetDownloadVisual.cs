// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// Download panel of the DIWA (KWP) and DIWA UDS download pages: loader and software choice, full forced download, progress and messages.
    /// The stand-in is made of plain buttons, a check box, progress bars and a message list.
    /// </summary>
    public class DIWADataSetDownloadVisual : UserControl
    {
        private readonly NewsTicker objTicker = new NewsTicker();
        private readonly ProgressBar objLoaderBar;
        private readonly ProgressBar objSoftwareBar;
        private readonly ProgressBar objDataSetBar;

        public DIWADataSetDownloadVisual()
        {
            StackPanel buttons = VisualParts.Row();
            VisualParts.AddButton(buttons, "Loader ...", (s, e) => Raise(LoaderSelection, e));
            VisualParts.AddButton(buttons, "Software ...", (s, e) => Raise(SoftwareSelection, e));
            VisualParts.AddButton(buttons, "Download", (s, e) => Raise(Download, e));
            VisualParts.AddCheckBox(buttons, "Full forced download",
                (s, e) => Raise(FullForcedDownloadChecked, e),
                (s, e) => Raise(FullForcedDownloadUnChecked, e));

            StackPanel bars = new StackPanel();
            objLoaderBar = VisualParts.AddProgressBar(bars, "Loader");
            objSoftwareBar = VisualParts.AddProgressBar(bars, "Software");
            objDataSetBar = VisualParts.AddProgressBar(bars, "Data set");

            Content = VisualParts.Stack(buttons, bars, objTicker);
        }

        #region Events

        /// <summary>
        /// Occurs when the user starts the download.
        /// </summary>
        public event RoutedEventHandler Download;

        /// <summary>
        /// Occurs when the user wants to choose the software file.
        /// </summary>
        public event RoutedEventHandler SoftwareSelection;

        /// <summary>
        /// Occurs when the user wants to choose the loader file.
        /// </summary>
        public event RoutedEventHandler LoaderSelection;

        /// <summary>
        /// Occurs when the full forced download box is checked.
        /// </summary>
        public event RoutedEventHandler FullForcedDownloadChecked;

        /// <summary>
        /// Occurs when the full forced download box is unchecked.
        /// </summary>
        public event RoutedEventHandler FullForcedDownloadUnChecked;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the communication state shown by the visual (kept only).
        /// </summary>
        public CommunicationVisualStates CommunicationVisualState { get; set; }

        /// <summary>
        /// Gets or sets the loader progress in percent.
        /// </summary>
        public int ProgressBarLoaderValue
        {
            get { return (int)objLoaderBar.Value; }
            set { objLoaderBar.Value = value; }
        }

        /// <summary>
        /// Gets or sets the software progress in percent.
        /// </summary>
        public int ProgressBarSoftwareValue
        {
            get { return (int)objSoftwareBar.Value; }
            set { objSoftwareBar.Value = value; }
        }

        /// <summary>
        /// Gets or sets the data set progress in percent.
        /// </summary>
        public int ProgressBarDataSetValue
        {
            get { return (int)objDataSetBar.Value; }
            set { objDataSetBar.Value = value; }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Adds a message.
        /// </summary>
        public void NewMessage(string message, StateIcons icon)
        {
            objTicker.NewMessage(message, icon);
        }

        /// <summary>
        /// Changes the icon of the newest message.
        /// </summary>
        public void UpdateMessage(StateIcons icon)
        {
            objTicker.UpdateMessage(icon);
        }

        /// <summary>
        /// Changes text and icon of the newest message.
        /// </summary>
        public void UpdateMessage(string message, StateIcons icon)
        {
            objTicker.UpdateMessage(message, icon);
        }

        /// <summary>
        /// Removes all messages.
        /// </summary>
        public void Clear()
        {
            objTicker.Clear();
        }

        #endregion

        private void Raise(RoutedEventHandler handler, RoutedEventArgs e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
