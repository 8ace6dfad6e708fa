// Stand-in for the maker's WPF control library ZenririxDiagnosticThemes (plain: only what CallaRel uses).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZenririxDiagnosticThemes
{
    /// <summary>
    /// What the download panels of the download pages share: software choice, download, full forced download,
    /// progress of software and data set, and messages. A panel adds the choices of its other files before these.
    /// The stand-in is made of plain buttons, a check box, progress bars and a message list, under text lines that show
    /// the names and warnings of the page's data collector (the DataContext); Download is enabled only while its
    /// LoadListReady is true.
    /// </summary>
    public abstract class DataSetDownloadVisual : UserControl
    {
        private readonly NewsTicker objTicker = new NewsTicker();
        private readonly StackPanel objNames = new StackPanel();
        private readonly StackPanel objFileButtons = VisualParts.Row();
        private readonly StackPanel objFileBars = new StackPanel();
        private readonly ProgressBar objSoftwareBar;
        private readonly ProgressBar objDataSetBar;

        internal DataSetDownloadVisual()
        {
            VisualParts.AddBoundText(objNames, "SelectedDataSetName", "Data set: {0}");
            VisualParts.AddBoundText(objNames, "RequestedSoftwareName", "Software: {0}");
            StackPanel warnings = new StackPanel();
            string[,] astrWarnings = { { "WarningHardwareCheck", "hardware" }, { "WarningProjektCheck", "project" },
                { "WarningPartNoCheck", "part number" }, { "WarningPrototypCheck", "prototype" }, { "WarningLoaderCheck", "loader" } };
            for (int i = 0; i < astrWarnings.GetLength(0); i++)
            {
                Binding visible = new Binding(astrWarnings[i, 0]);
                visible.Converter = new BooleanToVisibilityConverter();
                visible.FallbackValue = Visibility.Collapsed;
                TextBlock warning = new TextBlock();
                warning.Text = "Warning: " + astrWarnings[i, 1];
                warning.Margin = new Thickness(2);
                warning.SetBinding(VisibilityProperty, visible);
                warnings.Children.Add(warning);
            }

            StackPanel buttons = VisualParts.Row();
            buttons.Children.Add(objFileButtons);
            VisualParts.AddButton(buttons, "Software ...", (s, e) => Raise(SoftwareSelection, e));
            VisualParts.AddButton(buttons, "Download", (s, e) => Raise(Download, e)).SetBinding(IsEnabledProperty, "LoadListReady");
            VisualParts.AddCheckBox(buttons, "Full forced download",
                (s, e) => Raise(FullForcedDownloadChecked, e),
                (s, e) => Raise(FullForcedDownloadUnChecked, e));

            StackPanel bars = new StackPanel();
            bars.Children.Add(objFileBars);
            objSoftwareBar = VisualParts.AddProgressBar(bars, "Software");
            objDataSetBar = VisualParts.AddProgressBar(bars, "Data set");

            Content = VisualParts.Stack(objNames, warnings, buttons, bars, objTicker);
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

        /// <summary>
        /// Adds the choice of one more file (its button and progress bar) before the software's, in the order of the calls,
        /// and a line with its name, the collector's property at strNamePath.
        /// </summary>
        internal ProgressBar AddFileChoice(string strFile, string strNamePath, RoutedEventHandler click)
        {
            VisualParts.AddBoundText(objNames, strNamePath, strFile + ": {0}");
            VisualParts.AddButton(objFileButtons, strFile + " ...", click);
            return VisualParts.AddProgressBar(objFileBars, strFile);
        }

        internal void Raise(RoutedEventHandler handler, RoutedEventArgs e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
