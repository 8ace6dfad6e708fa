/*
 * Shows a modal WPF dialog in which the user picks one ECU entry from one upload recorded in an
 * ECU file. Assigning Filename through the CLR setter rebuilds the tree. The file is read with
 * ECUfileManager, each upload becomes a node labelled with its date and time, and each listed ECU
 * becomes a leaf that carries its upload and ECU indices. Selecting a leaf enables OK.
 * Double-click, Return or OK copies the leaf's indices into SelectedUploadID and SelectedECUID and
 * closes the dialog with DialogResult true, while Cancel closes it with false. Callers read the
 * two index properties after the dialog returns.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VDT.ApplicationFramework.CommunicationLayer;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Defines;
using VDT.DiagnosticLayer.ECUFile;

namespace CallaRel.Pages
{
    public partial class VDTECUFileUploadSelector : Window
    {
        public static readonly DependencyProperty FilenameProperty = DependencyProperty.Register("Filename", typeof(string), typeof(VDTECUFileUploadSelector), new PropertyMetadata(new PropertyChangedCallback(OnFilenamePropertyChanged)));
        public static readonly DependencyProperty SelectedUploadIDProperty = DependencyProperty.Register("SelectedUploadID", typeof(int), typeof(VDTECUFileUploadSelector), new PropertyMetadata(new PropertyChangedCallback(OnSelectedUploadIDPropertyChanged)));
        public static readonly DependencyProperty SelectedECUIDProperty = DependencyProperty.Register("SelectedECUID", typeof(int), typeof(VDTECUFileUploadSelector), new PropertyMetadata(new PropertyChangedCallback(OnSelectedECUIDPropertyChanged)));

        #region Properties

        /// <summary>
        /// Only this setter rebuilds the tree, because the registered change callback is empty. A
        /// binding or a direct SetValue call would store a new file name without refreshing
        /// UploadSelector.
        /// </summary>
        public string Filename
        {
            get { return (string)GetValue(FilenameProperty); }
            set
            {
                SetValue(FilenameProperty, value);
                FillUploadTreeViewer();
            }
        }

        /// <summary>
        /// Position of the chosen upload in ECUFileDataUploads. Uploads that show no node still use
        /// up a position, so the value can index the file's upload list directly.
        /// </summary>
        public int SelectedUploadID
        {
            get { return (int)GetValue(SelectedUploadIDProperty); }
            set { SetValue(SelectedUploadIDProperty, value); }
        }

        /// <summary>
        /// Position of the chosen ECU in its upload's ECUList. Invalid and filtered entries are
        /// counted too, so the value indexes the original list rather than the visible leaves.
        /// </summary>
        public int SelectedECUID
        {
            get { return (int)GetValue(SelectedECUIDProperty); }
            set { SetValue(SelectedECUIDProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// All three change callbacks are empty; the dialog does not react to changes of these
        /// properties.
        /// </summary>
        public static void OnFilenamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public static void OnSelectedUploadIDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public static void OnSelectedECUIDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// InitializeComponent must run first because setting Filename calls FillUploadTreeViewer,
        /// which touches UploadSelector. An empty file name fails File.Exists, so the tree starts
        /// out empty.
        /// </summary>
        public VDTECUFileUploadSelector()
        {
            InitializeComponent();
            this.Filename = string.Empty;
            this.SelectedECUID = 0;
            this.SelectedUploadID = 0;
        }

        /// <summary>
        /// Removes any application-wide cursor override, such as a wait cursor, so the normal
        /// cursor shows in this window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Displays all available uploads for the selected Ecu File
        /// </summary>
        private void FillUploadTreeViewer()
        {
            try
            {
                // If the file does not exist, the else branch empties the tree.
                if (File.Exists(Filename))
                {
                    UploadSelector.Items.Clear();

                    // Root node for the file. It is added to the tree only if at least one upload
                    // node ends up beneath it.
                    ECUFileTreeViewItem MainProjectTreeItem = new ECUFileTreeViewItem();
                    MainProjectTreeItem.ShortFilename = Path.GetFileName(Filename);
                    MainProjectTreeItem.Filename = Filename;

                    ECUfileManager fm = new ECUfileManager(Filename);
                    ECUFileData SCF = fm.GetECUData();

                    // If the data is null or not valid, the root gets no children and the tree is
                    // emptied further down.
                    if (SCF != null && SCF.DataIsValid)
                    {
                        if (SCF.ECUFileDataUploads != null && SCF.ECUFileDataUploads.Count > 0)
                        {
                            // The counter advances for every upload, including those with no ECUs.
                            // Example: with uploads [A with an empty list, B with ECUs], B's
                            // leaves get UploadNr 1.
                            int iUploadNr = 0;
                            foreach (ECUFileData.ECUFileDataUpload FileUpload in SCF.ECUFileDataUploads)
                            {
                                if (FileUpload.ECUList != null && FileUpload.ECUList.Count > 0)
                                {
                                    int iEcuNr = 0;
                                    UploadTreeViewItem UploadItem = new UploadTreeViewItem();
                                    UploadItem.Text = "Upload " + FileUpload.UploadDate.ToShortDateString() + " "
                                        + FileUpload.UploadDate.ToShortTimeString();

                                    foreach (ECUFileData.ECUFileDataUpload.ECU ECUItem in FileUpload.ECUList)
                                    {
                                        if (ECUItem.DataIsValid)
                                        {
                                            // ECU entries of these four project types are not
                                            // shown, but they still consume an ECU index.
                                            if (ECUItem.ProjectTyp != ProjectTyp.ProjectTypSCHEDULER_IMAGE
                                                && ECUItem.ProjectTyp != ProjectTyp.ProjectTypSTARTUPCODE
                                                && ECUItem.ProjectTyp != ProjectTyp.ProjectTypSPW3
                                                && ECUItem.ProjectTyp != ProjectTyp.ProjectTypSPW1)
                                            {
                                                ECUUploadTreeViewItem TempEcuItem = new ECUUploadTreeViewItem();
                                                // Label text is the hardware string, mileage and
                                                // operating hours, separated by three spaces.
                                                TempEcuItem.Text = Transformer.GetHardwareString(ECUItem.HardwareTyp) + "   " + ECUItem.Mileage + "   " + ECUItem.OperatingHours;
                                                TempEcuItem.UploadNr = iUploadNr;
                                                TempEcuItem.ECUNr = iEcuNr;
                                                UploadItem.Items.Add(TempEcuItem);
                                                // Handlers are attached to each leaf only, so their
                                                // sender is always an ECUUploadTreeViewItem.
                                                TempEcuItem.MouseDoubleClick += new MouseButtonEventHandler(TempEcuItem_MouseDoubleClick);
                                                TempEcuItem.KeyDown += new KeyEventHandler(TempEcuItem_KeyDown);
                                            }
                                        }
                                        // The counter increments outside the validity and type
                                        // checks. Example: for ECUList [invalid, valid], the
                                        // visible leaf gets ECUNr 1.
                                        iEcuNr++;
                                    }
                                    // An upload whose ECUs were all skipped gets no node.
                                    if (UploadItem.Items.Count > 0)
                                    {
                                        MainProjectTreeItem.Items.Add(UploadItem);
                                    }
                                }
                                iUploadNr++;
                            }
                        }
                    }

                    // Any leftover items are cleared when nothing survives, so the user never sees
                    // a bare file node.
                    if (MainProjectTreeItem.Items.Count > 0)
                        UploadSelector.Items.Add(MainProjectTreeItem);
                    else
                        UploadSelector.Items.Clear();
                }
                else
                {
                    UploadSelector.Items.Clear();
                }
            }
            catch (Exception Ex)
            {
                // Any failure while reading or building is logged, and the tree is left empty.
                Logger l = new Logger();
                l.Log(Ex);
                UploadSelector.Items.Clear();
            }
        }

        #region Episode 6.5.3 Item
        private void TempEcuItem_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the Return key confirms; all other keys are ignored.
                if (e.Key == Key.Return)
                {
                    ECUUploadTreeViewItem EUTV = (ECUUploadTreeViewItem)sender;
                    SelectedECUID = EUTV.ECUNr;
                    SelectedUploadID = EUTV.UploadNr;
                    // The indices are stored before DialogResult is set, because on a window
                    // opened with ShowDialog, setting DialogResult closes it and callers then read
                    // the indices.
                    this.DialogResult = true;
                }
            }
            catch (Exception Ex)
            {
                Logger l = new Logger();
                l.Log(Ex);
            }
        }

        /// <summary>
        /// There is no try block here; the cast holds because this handler is attached only to
        /// ECUUploadTreeViewItem leaves.
        /// </summary>
        private void TempEcuItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ECUUploadTreeViewItem EUTV = (ECUUploadTreeViewItem)sender;
            SelectedECUID = EUTV.ECUNr;
            SelectedUploadID = EUTV.UploadNr;
            this.DialogResult = true;
        }

        /// <summary>
        /// Selecting the file or upload node makes the cast throw. A null selection makes the
        /// member access throw. Either way the error is logged, OK is disabled, and the two IDs
        /// keep their previous values.
        /// </summary>
        private void UploadSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                ECUUploadTreeViewItem EUTV = (ECUUploadTreeViewItem)UploadSelector.SelectedItem;
                SelectedECUID = EUTV.ECUNr;
                SelectedUploadID = EUTV.UploadNr;
                OKButton.IsEnabled = true;
            }
            catch (Exception Ex)
            {
                Logger l = new Logger();
                l.Log(Ex);
                OKButton.IsEnabled = false;
            }
        }
        #endregion Episode 6.5.3 Item

        /// <summary>
        /// OK is enabled only after a leaf has been selected, so the cast normally succeeds. If it
        /// fails, the error is logged and the dialog stays open.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ECUUploadTreeViewItem EUTV = (ECUUploadTreeViewItem)UploadSelector.SelectedItem;
                SelectedECUID = EUTV.ECUNr;
                SelectedUploadID = EUTV.UploadNr;
                this.DialogResult = true;
            }
            catch (Exception Ex)
            {
                Logger l = new Logger();
                l.Log(Ex);
            }
        }

        /// <summary>
        /// Closes the dialog with false. SelectedUploadID and SelectedECUID keep whatever values a
        /// prior selection left in them.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false; ;
        }
        #endregion

        /// <summary>
        /// Tree node for one upload. Its header is a two-column grid with a fixed 40-pixel icon
        /// column followed by the label text.
        /// </summary>
        public class UploadTreeViewItem : TreeViewItem
        {
            System.Windows.Controls.Image ECUIconImage;
            TextBlock TXTFilename;

            public UploadTreeViewItem()
            {
                Grid G = new Grid();

                int iColumWidth = 40;

                ColumnDefinition C0 = new ColumnDefinition();
                C0.Width = new GridLength(iColumWidth);
                G.ColumnDefinitions.Add(C0);

                ColumnDefinition C1 = new ColumnDefinition();
                G.ColumnDefinitions.Add(C1);

                ECUIconImage = new Image();
                // The 16 by 16 icon is loaded from a relative URI at construction time.
                ECUIconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/Datum.png", UriKind.Relative));
                ECUIconImage.Width = 16;
                ECUIconImage.Height = 16;
                G.Children.Add(ECUIconImage);
                Grid.SetColumn(ECUIconImage, 0);

                TXTFilename = new TextBlock();
                G.Children.Add(TXTFilename);
                Grid.SetColumn(TXTFilename, 1);

                Header = G;
            }

            /// <summary>
            /// Reads and writes the header's TextBlock, so assigning Text updates the visible label
            /// directly.
            /// </summary>
            public string Text
            {
                get { return TXTFilename.Text; }
                set { TXTFilename.Text = value; }
            }
        }
        /// <summary>
        /// Leaf node for one ECU of an upload. It has the same two-column header as the upload
        /// node, with a different icon.
        /// </summary>
        public class ECUUploadTreeViewItem : TreeViewItem
        {
            private string strFilename;

            System.Windows.Controls.Image ECUIconImage;
            TextBlock TXTFilename;
            private int iUploadNr;
            private int iECUNr;

            public ECUUploadTreeViewItem()
            {
                // Both indices start at -1 until FillUploadTreeViewer assigns real positions.
                iUploadNr = -1;
                iECUNr = -1;
                Grid G = new Grid();

                int iColumWidth = 40;

                ColumnDefinition C0 = new ColumnDefinition();
                C0.Width = new GridLength(iColumWidth);
                G.ColumnDefinitions.Add(C0);

                ColumnDefinition C1 = new ColumnDefinition();
                G.ColumnDefinitions.Add(C1);

                ECUIconImage = new Image();
                ECUIconImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/ECU.png", UriKind.Relative));
                ECUIconImage.Width = 16;
                ECUIconImage.Height = 16;
                G.Children.Add(ECUIconImage);
                Grid.SetColumn(ECUIconImage, 0);

                TXTFilename = new TextBlock();
                G.Children.Add(TXTFilename);
                Grid.SetColumn(TXTFilename, 1);

                Header = G;
            }

            public int UploadNr
            {
                get { return iUploadNr; }
                set { iUploadNr = value; }
            }
            public int ECUNr
            {
                get { return iECUNr; }
                set { iECUNr = value; }
            }

            public string Text
            {
                get { return TXTFilename.Text; }
                set { TXTFilename.Text = value; }
            }

            /// <summary>
            /// Plain stored string backed by strFilename. It does not affect the header or the
            /// selection logic.
            /// </summary>
            public string ReportPath
            {
                get { return strFilename; }
                set { strFilename = value; }
            }
        }
    }
}
