/*
 * Dialog that lists the files of a container as a flat tree and returns the one the user picks.
 * The caller passes full paths to SetHexFileItems, which builds one item per path; each item shows
 * only the file name beside an icon but keeps the full path. Selecting an item stores its path and
 * enables the select button, while double-clicking an item stores its path and closes the dialog
 * with a true result straight away. After the dialog closes with true, the caller reads
 * SelectedFilename for the stored full path.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaction logic for VDTDownloadAFCSelectDialog.xaml
    /// </summary>
    public partial class VDTDownloadAFCSelectDialog : Window
    {
        /// <summary>
        /// TreeView item that shows one file of the container with an icon
        /// </summary>
        public class HexFileEntrieTreeViewItem : TreeViewItem
        {
            /// <summary>
            /// Raised on a double click with the item's full path; the dialog subscribes to it for
            /// each item it creates.
            /// </summary>
            public event FileDoubleClickedEventHandler FileSelected;
            protected virtual void OnFileSelected(FileChangedEvents e)
            {
                if (FileSelected != null)
                    FileSelected(this, e);
            }

            private Image FileIconImage;
            private TextBlock TXTFilename;
            private string strFullFilename;

            /// <summary>
            /// The header is a two-column grid with the icon in the first column and the file name
            /// in the second. The full path starts empty until the caller sets FullFilename.
            /// </summary>
            public HexFileEntrieTreeViewItem()
            {
                strFullFilename = "";
                Grid itemContent = new Grid();
                ColumnDefinition ColDef = new ColumnDefinition();
                // The icon column is 25 units wide and the name column is 300, so long names are
                // clipped rather than widening the row.
                ColDef.Width = new GridLength(25.0f);
                itemContent.ColumnDefinitions.Add(ColDef);
                ColDef = new ColumnDefinition();
                ColDef.Width = new GridLength(300.0);
                itemContent.ColumnDefinitions.Add(ColDef);
                FileIconImage = new Image();
                // The relative URI is resolved against the application's base location, so the
                // image must sit in an Images folder one level above this code's location.
                FileIconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/ALCFile.png", UriKind.Relative));
                FileIconImage.Width = 12;
                FileIconImage.Height = 12;
                itemContent.Children.Add(FileIconImage);
                Grid.SetColumn(FileIconImage, 0);
                TXTFilename = new TextBlock();
                itemContent.Children.Add(TXTFilename);
                Grid.SetColumn(TXTFilename, 1);
                this.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(HexFileEntrieTreeViewItem_MouseDoubleClick);
                this.Header = itemContent;
            }

            void HexFileEntrieTreeViewItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
                // The event carries strFullFilename, not the displayed name, so the receiver gets
                // the full path.
                this.OnFileSelected(new FileChangedEvents(strFullFilename));
            }

            public string FullFilename
            {
                get { return strFullFilename; }
                set { strFullFilename = value; }
            }
            /// <summary>
            /// Reads and writes the TextBlock directly; this is the short name shown to the user,
            /// separate from FullFilename.
            /// </summary>
            public string Filename
            {
                get { return TXTFilename.Text; }
                set { TXTFilename.Text = value; }
            }
        }

        /// <summary>
        /// This method can be used to set the HEX-Filenames in the TreeView to populate the GUI.
        /// - It will create oneTreeViewItem per file ordnered at top level without class levels or subtrees
        /// </summary>
        /// <param name="Filenames">Full paths of the files in the container</param>
        public void SetHexFileItems(System.Collections.Generic.List<string> Filenames)
        {
            // Existing items are removed and the select button is disabled first, so an earlier
            // selection can't be confirmed against the new list.
            try
            {
                // Clear FileSelector
                FileSelector.Items.Clear();
                // Disable select button
                ButtonSelect.IsEnabled = false;
                // Add Filenames
                foreach (string Filename in Filenames)
                {
                    HexFileEntrieTreeViewItem newItem = new HexFileEntrieTreeViewItem();
                    
                    newItem.FullFilename = Filename;
                    // Only the last path segment is displayed; for example, "C:\data\app.hex" is
                    // shown as "app.hex" while the item keeps the full path.
                    newItem.Filename = System.IO.Path.GetFileName(Filename);
                    
                    // Add fileselected event to mark the file
                    newItem.FileSelected += new FileDoubleClickedEventHandler(newItem_FileSelected);
                    // Items are added at top level in the order given; duplicate paths give
                    // duplicate rows.
                    FileSelector.Items.Add(newItem);
                }
            }
            catch (Exception ex)
            {
                // A null list or any failure while building is logged here; items added before the
                // failure stay in the tree, and the button stays disabled.
                VDT.BasicApplicationLayer.IO.Logging.Logger TestLogger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                TestLogger.Log(ex);
                this.ButtonSelect.IsEnabled = false;
            }
        }

        /// <summary>
        /// Method for the event when a item is double clicked to auto select and apply/OK the selected file
        /// </summary>
        /// <param name="sender">The double clicked item</param>
        /// <param name="e">Holds the full filename of the item</param>
        void newItem_FileSelected(object sender, FileChangedEvents e)
        {
            // Save Filename
            this.strSelectedFilename = e.Filename;
            // Enable the button
            this.ButtonSelect.IsEnabled = true;
            // Setting DialogResult closes the modal dialog at once, so a double click acts as
            // select plus OK in one step.
            this.DialogResult = true;
        }


        public delegate void FileDoubleClickedEventHandler(object sender, FileChangedEvents e);


        /// <summary>
        /// Event arguments that carry one file name; the parameterless constructor starts it as an
        /// empty string.
        /// </summary>
        public class FileChangedEvents : EventArgs
        {
            private string strFilename;

            public FileChangedEvents()
            {
                this.strFilename = "";
            }
            
            public FileChangedEvents(string filename)
            {
                this.strFilename = filename;
            }

            public string Filename
            {
                get { return (this.strFilename); }
                set { this.strFilename = value; }
            }
        }

        #region Main dialog stuff
    /// <summary>
    /// The four labels are set as defaults here; the caller can change them after construction. The
    /// selected filename starts empty.
    /// </summary>
    public VDTDownloadAFCSelectDialog()
    {
      InitializeComponent();
     // Title is this class's own dependency property, so this assignment goes through
     // TitleProperty rather than the base window's Title.
     this.Title = "Flash-Container Content";
      this.Header = "Files in Container";
      this.OKButtonLabel = "OK";
      this.CancelButtonLabel = "Cancel";
      strSelectedFilename = "";
    }

    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }

        /// <summary>
        /// Each of the four label properties is registered with a change callback whose body is
        /// empty, so a change only updates the stored value.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(VDTDownloadAFCSelectDialog), new PropertyMetadata(OnTitlePropertyChanged));

        public static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(VDTDownloadAFCSelectDialog), new PropertyMetadata(OnHeaderPropertyChanged));

        public static void OnHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public string OKButtonLabel
        {
            get { return (string)GetValue(OKButtonLabelProperty); }
            set { SetValue(OKButtonLabelProperty, value); }
        }

        public static readonly DependencyProperty OKButtonLabelProperty =
            DependencyProperty.Register("OKButtonLabel", typeof(string), typeof(VDTDownloadAFCSelectDialog), new PropertyMetadata(OnOKButtonLabelPropertyChanged));

        public static void OnOKButtonLabelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public string CancelButtonLabel
        {
            get { return (string)GetValue(CancelButtonLabelProperty); }
            set { SetValue(CancelButtonLabelProperty, value); }
        }

        public static readonly DependencyProperty CancelButtonLabelProperty =
            DependencyProperty.Register("CancelButtonLabel", typeof(string), typeof(VDTDownloadAFCSelectDialog), new PropertyMetadata(OnCancelButtonLabelPropertyChanged));

        public static void OnCancelButtonLabelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

    #endregion
        #region TreeView lists and setup
    /// <summary>
    /// Holds the full path of the last selected or double-clicked item, or an empty string if
    /// neither has happened.
    /// </summary>
    private string strSelectedFilename;
    /// <summary>
    /// Property to get the selected filename. Attention that the fullpath is contained.
    /// </summary>
    public string SelectedFilename { get { return (strSelectedFilename); } }

    /// <summary>
    /// A null NewValue, or an item that isn't a file entry, returns early and keeps the previous
    /// path and button state.
    /// </summary>
    private void FileSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      HexFileEntrieTreeViewItem selectedItem = e.NewValue as HexFileEntrieTreeViewItem;
      if (selectedItem == null)
        return;
      // Save selected filename
      strSelectedFilename = selectedItem.FullFilename;
      // Enable the button
      this.ButtonSelect.IsEnabled = true;
    }

    #endregion
        #region Selection buttons and related methods
    /// <summary>
    /// Closes the dialog with a true result; the path stored by the last selection is then
    /// available through SelectedFilename.
    /// </summary>
    private void ButtonSelect_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }

    /// <summary>
    /// A false result closes the dialog, but the stored filename is not cleared, so callers should
    /// check the result before reading it.
    /// </summary>
    private void ButtonCancle_Click(object sender, RoutedEventArgs e)
    {
     DialogResult = false;
    }
#endregion
  }
}
