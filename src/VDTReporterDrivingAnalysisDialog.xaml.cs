/*
 * Lets the user load up to four ECU files into slots A to D and reads each one with
 * ECUfileManager. Every valid ECU of every upload appears as a radio-button entry in that slot's
 * tree. The entry the user picks, or the first valid ECU in the file, supplies the slot's ECU
 * object, serial number and mileage. These per-slot fields are shared by every handler. After each
 * pick, selection or clear, CheckFiles compares the slots and enables OKDrivingReport only when A
 * and B are set, the serials agree and the mileages rise in order, and PutMessages then redraws
 * each slot's serial, mileage and the error text.
 */
using System;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;

using VDT.DiagnosticLayer.ECUFile;

namespace CallaRel.Pages
{
    /// <summary>
    /// Interaktionslogik für VDTReporterDrivingAnalysisDialog.xaml
    /// </summary>
    public partial class VDTReporterDrivingAnalysisDialog : VDT.ApplicationFramework.VDTPage
    {
        /// <summary>
        /// One dialog instance serves all four file buttons; the constructor limits it to .ecu
        /// files.
        /// </summary>
        OpenFileDialog dlgOpenFile;

        /// <summary>
        /// Registered without metadata, so the value is null until VDTPage_Loaded or
        /// ClearDrivingReport_Click assigns a new DoubleValueObject.
        /// </summary>
        public static readonly DependencyProperty Verbrauch1Property = DependencyProperty.Register
        (
            "Verbrauch1", typeof(DoubleValueObject), typeof(VDTReporterDrivingAnalysisDialog)
        );
        public DoubleValueObject Verbrauch1
        {
            get
            {
                return (DoubleValueObject)GetValue(Verbrauch1Property);
            }
            set
            {
                SetValue(Verbrauch1Property, value);
            }
        }
        /// <summary>
        /// Same pattern as Verbrauch1: null until the page assigns a fresh object on load or clear.
        /// </summary>
        public static readonly DependencyProperty Verbrauch2Property = DependencyProperty.Register
        (
            "Verbrauch2", typeof(DoubleValueObject), typeof(VDTReporterDrivingAnalysisDialog)
        );
        public DoubleValueObject Verbrauch2
        {
            get
            {
                return (DoubleValueObject)GetValue(Verbrauch2Property);
            }
            set
            {
                SetValue(Verbrauch2Property, value);
            }
        }
        /// <summary>
        /// Null before the first load; replaced by a new object on every load and on every clear.
        /// </summary>
        public static readonly DependencyProperty CostsPerLiterProperty = DependencyProperty.Register
        (
            "CostsPerLiter", typeof(DoubleValueObject), typeof(VDTReporterDrivingAnalysisDialog)
        );
        public DoubleValueObject CostsPerLiter
        {
            get
            {
                return (DoubleValueObject)GetValue(CostsPerLiterProperty);
            }
            set
            {
                SetValue(CostsPerLiterProperty, value);
            }
        }
        /// <summary>
        /// Like the other value properties, this is replaced, not reset, so earlier instances are
        /// dropped on load and clear.
        /// </summary>
        public static readonly DependencyProperty YearMileageProperty = DependencyProperty.Register
        (
            "YearMileage", typeof(DoubleValueObject), typeof(VDTReporterDrivingAnalysisDialog)
        );
        public DoubleValueObject YearMileage
        {
            get
            {
                return (DoubleValueObject)GetValue(YearMileageProperty);
            }
            set
            {
                SetValue(YearMileageProperty, value);
            }
        }
        /// <summary>
        /// Set to 1.25 on load; ClearDrivingReport_Click replaces it with a fresh object.
        /// </summary>
        public static readonly DependencyProperty CurrencyConversionProperty = DependencyProperty.Register
        (
            "CurrencyConversion", typeof(DoubleValueObject), typeof(VDTReporterDrivingAnalysisDialog)
        );
        public DoubleValueObject CurrencyConversion
        {
            get
            {
                return (DoubleValueObject)GetValue(CurrencyConversionProperty);
            }
            set
            {
                SetValue(CurrencyConversionProperty, value);
            }
        }
        /// <summary>
        /// The setter only stores the text; TXTWaehrungUnit_TextChanged is the writer here.
        /// </summary>
        private string strSecondaryCurrencyUnit = "";
        public string SecondaryCurrencyUnit
        {
            get
            {
                return strSecondaryCurrencyUnit;
            }
            set
            {
                strSecondaryCurrencyUnit = value;
            }
        }
        /// <summary>
        /// CheckFiles requires the A and B paths to name existing files; the C and D paths are
        /// stored and shown but never checked there.
        /// </summary>
        private string strFilenameA = "";
        public string FilenameA
        { 
            get
            {
                return strFilenameA;
            }
            set
            {
                strFilenameA = value;
            }
        }
        private string strFilenameB = "";
        public string FilenameB
        {
            get
            {
                return strFilenameB;
            }
            set
            {
                strFilenameB = value;
            }
        }
        private string strFilenameC = "";
        public string FilenameC
        {
            get
            {
                return strFilenameC;
            }
            set
            {
                strFilenameC = value;
            }
        }
        private string strFilenameD = "";
        public string FilenameD
        {
            get
            {
                return strFilenameD;
            }
            set
            {
                strFilenameD = value;
            }
        }
        /// <summary>
        /// Each slot's chosen ECU. Null means no valid ECU is selected, which CheckFiles and
        /// PutMessages treat as an empty slot.
        /// </summary>
        private VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU objEcuDataA;
        public VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU EcuDataA        
        {
            get
            {
                return objEcuDataA;
            }
            set
            {
                objEcuDataA = value;
            }
        }
        private VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU objEcuDataB;
        public VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU EcuDataB
        {
            get
            {
                return objEcuDataB;
            }
            set
            {
                objEcuDataB = value;
            }
        }
        private VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU objEcuDataC;
        public VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU EcuDataC
        {
            get
            {
                return objEcuDataC;
            }
            set
            {
                objEcuDataC = value;
            }
        }
        private VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU objEcuDataD;
        public VDT.DiagnosticLayer.ECUFile.ECUFileData.ECUFileDataUpload.ECU EcuDataD
        {
            get
            {
                return objEcuDataD;
            }
            set
            {
                objEcuDataD = value;
            }
        }
        /// <summary>
        /// Copied from the selected ECU and compared directly in CheckFiles, so they must be
        /// changed together with objEcuDataA to objEcuDataD.
        /// </summary>
        private string  strSeriennummerA = "";
        private string strSeriennummerB = "";
        private string strSeriennummerC = "";
        private string strSeriennummerD = "";
        /// <summary>
        /// Start at the not-available sentinel, which CheckFiles rejects for every slot it tests.
        /// </summary>
        private int iMileageA = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
        private int iMileageB = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
        private int iMileageC = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
        private int iMileageD = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;

        /// <summary>
        /// Localized error texts filled by GetMessageTexts; CheckFiles picks one of them, or none,
        /// for LableMessage.
        /// </summary>
        private string strMessageInvalidSerialNumbers = "";
        private string strMessageInvalidMileages = "";

        /// <summary>
        /// Builds the shared file dialog and loads the message texts before the page is first
        /// shown.
        /// </summary>
        public VDTReporterDrivingAnalysisDialog()
        {
            InitializeComponent();

            dlgOpenFile = new OpenFileDialog();
            dlgOpenFile.DefaultExt = ".ecu";
            dlgOpenFile.Filter = "ECU files|*.ecu";

            GetMessageTexts();
        }

        /// <summary>
        /// Reloads the message texts and redraws the slot state on each load. It then replaces all
        /// five value objects, so values entered before a reload are discarded.
        /// </summary>
        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            GetMessageTexts();
            CheckFiles();
            Verbrauch1 = new DoubleValueObject();
            Verbrauch2 = new DoubleValueObject();
            CostsPerLiter = new DoubleValueObject();
            YearMileage = new DoubleValueObject();
            CurrencyConversion = new DoubleValueObject();
            // Only CurrencyConversion gets a starting value; the other four begin as plain new
            // instances.
            CurrencyConversion.Value = 1.25;

            // The help page name is also copied to the static objGlobalDPLink.
            this.HelpPage = "WindowReporting.html";
            VDT.ApplicationFramework.VDTPage.objGlobalDPLink.HelpPage = HelpPage;
        }

        /// <summary>
        /// Looks up the two error texts by key in the Messages resources; ResourceManager.GetString
        /// returns null for a key it does not find.
        /// </summary>
        private void GetMessageTexts()
        {
            ResourceManager rm = new ResourceManager("VDT.Localization.Resources.Messages",
                typeof(VDT.Localization.Resources.Messages).Assembly);
            strMessageInvalidSerialNumbers = rm.GetString("Drivers_Error1");
            strMessageInvalidMileages = rm.GetString("Drivers_Error2");
        }

        /// <summary>
        /// Picks the file for slot A, rebuilds its tree and re-runs the slot checks.
        /// </summary>
        private void ButtonFileA_Click(object sender, RoutedEventArgs e)
        {
            bool? dlgResult = dlgOpenFile.ShowDialog();
            // On cancel the previous file and unit stay; CheckFiles still runs and redraws the
            // fields unchanged. A new file first empties the slot, so if it yields no valid unit
            // the slot holds none, because CreateTreeViewItem only writes the slot when it finds
            // one.
            if (dlgResult == true)
            {
                strFilenameA = dlgOpenFile.FileName;
                objEcuDataA = null;
                strSeriennummerA = "";
                iMileageA = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
                FileA.Text = FilenameA;
                // Opens the details row so the tree is visible; ClearDrivingReport_Click sets it
                // back to 0.
                FileADetailsRow.Height = new GridLength(100.0d);
                FileSelectorA.Items.Clear();
                // CreateTreeViewItem writes the slot's ECU, serial and mileage as a side effect.
                // It returns null when the file holds no valid ECU.
                FileSelectorA.Items.Add(CreateTreeViewItem(FilenameA, "A")); 
            }
            CheckFiles();             
        }

        /// <summary>
        /// Same sequence for slot B. B is mandatory, so a pick here that yields no valid ECU keeps
        /// OKDrivingReport disabled.
        /// </summary>
        private void ButtonFileB_Click(object sender, RoutedEventArgs e)
        {
            bool? dlgResult = dlgOpenFile.ShowDialog();
            if (dlgResult == true)
            {
                strFilenameB = dlgOpenFile.FileName;
                objEcuDataB = null;
                strSeriennummerB = "";
                iMileageB = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
                FileB.Text = FilenameB;
                FileBDetailsRow.Height = new GridLength(100.0d);
                FileSelectorB.Items.Clear();
                FileSelectorB.Items.Add(CreateTreeViewItem(FilenameB, "B")); 
            }
            CheckFiles();             
        }

        /// <summary>
        /// CheckFiles accepts C and D only as a pair. Either both have no ECU, or both have serials
        /// matching A's and mileages that continue A and B's order.
        /// </summary>
        private void ButtonFileC_Click(object sender, RoutedEventArgs e)
        {
            bool? dlgResult = dlgOpenFile.ShowDialog();
            if (dlgResult == true)
            {
                strFilenameC = dlgOpenFile.FileName;
                objEcuDataC = null;
                strSeriennummerC = "";
                iMileageC = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
                FileC.Text = FilenameC;
                FileCDetailsRow.Height = new GridLength(100.0d);
                FileSelectorC.Items.Clear();
                FileSelectorC.Items.Add(CreateTreeViewItem(FilenameC, "C")); 
            }
            CheckFiles();             
        }

        /// <summary>
        /// The result is compared with == true because ShowDialog returns a nullable bool, and a
        /// null result counts as cancel.
        /// </summary>
        private void ButtonFileD_Click(object sender, RoutedEventArgs e)
        {
            bool? dlgResult = dlgOpenFile.ShowDialog();
            if (dlgResult == true)
            {
                strFilenameD = dlgOpenFile.FileName;
                objEcuDataD = null;
                strSeriennummerD = "";
                iMileageD = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
                FileD.Text = FilenameD;
                FileDDetailsRow.Height = new GridLength(100.0d);
                FileSelectorD.Items.Clear();
                FileSelectorD.Items.Add(CreateTreeViewItem(FilenameD,"D")); 
            }
            CheckFiles();             
        }

        /// <summary>
        /// Builds the tree for one file: a root item named after the file, one child per upload
        /// with at least one valid ECU, and one radio entry per valid ECU under it. The first valid
        /// ECU across all uploads is checked and written into the slot named by WorkingTitle. Any
        /// title other than A, B or C is treated as D. Returns null when the file is missing, fails
        /// to parse or yields no valid ECU.
        /// </summary>
        private ECUFileTreeViewItem CreateTreeViewItem(string Filename, string WorkingTitle)
        {
            if (File.Exists(Filename))
            {
                try
                {
                    ECUFileTreeViewItem e = new ECUFileTreeViewItem();
                    e.ShortFilename = System.IO.Path.GetFileName(Filename);
                    e.Filename = Filename;
                    // bFirst spans the whole file, so at most one ECU per file is pre-checked even
                    // when the file has several uploads.
                    bool bFirst = false;
                    ECUFileData ecu = new ECUfileManager(Filename).GetECUData();
                    // With invalid data or an empty upload list, the loop is skipped and the
                    // empty-root check below returns null.
                    if (ecu.DataIsValid && ecu.ECUFileDataUploads != null && ecu .ECUFileDataUploads.Count > 0)
                    {
                        foreach (ECUFileData.ECUFileDataUpload uploads in ecu.ECUFileDataUploads)
                        {
                            if (uploads.ECUList != null && uploads.ECUList.Count > 0)
                            {
                                UploadTreeViewItem up = new UploadTreeViewItem();
                                // Shows the upload's date and time in the current culture's short
                                // formats.
                                up.Text = "Upload " + uploads.UploadDate.ToShortDateString() + " " + uploads.UploadDate.ToShortTimeString();
                                foreach (ECUFileData.ECUFileDataUpload.ECU tmpECU in uploads.ECUList)
                                {
                                    if (tmpECU.DataIsValid)
                                    {
                                        ECUUploadTreeViewItem ecutree = new ECUUploadTreeViewItem();
                                        // Row text is the hardware name, the mileage and the
                                        // operating hours, separated by three spaces.
                                        ecutree.Text = VDT.ApplicationFramework.CommunicationLayer.Transformer.GetHardwareString(tmpECU.HardwareTyp) + "   " + tmpECU.Mileage + "   " + tmpECU.OperatingHours; 
                                        ecutree.ecuData = tmpECU;
                                        // Each slot has its own radio group, so checking an ECU
                                        // unchecks the others in the same file but not those in
                                        // other slots.
                                        ecutree.therRadioButton.GroupName = "Group" + WorkingTitle;
                                        if (!bFirst)
                                        {
                                            // Setting IsChecked in code does not raise the radio
                                            // button's Click, so the slot fields are written here
                                            // directly instead of through the selection handler.
                                            ecutree.IsChecked = true;
                                            bFirst = true;
                                            if (WorkingTitle == "A")
                                            {
                                                objEcuDataA = tmpECU;
                                                strSeriennummerA = tmpECU.SerialNumber;
                                                iMileageA = tmpECU.MileageValue;
                                            }
                                            else if (WorkingTitle == "B")
                                            {
                                                objEcuDataB = tmpECU;
                                                strSeriennummerB = tmpECU.SerialNumber;
                                                iMileageB = tmpECU.MileageValue;
                                            }
                                            else if (WorkingTitle == "C")
                                            {
                                                objEcuDataC = tmpECU;
                                                strSeriennummerC = tmpECU.SerialNumber;
                                                iMileageC = tmpECU.MileageValue;
                                            }
                                            else
                                            {
                                                objEcuDataD = tmpECU;
                                                strSeriennummerD = tmpECU.SerialNumber;
                                                iMileageD = tmpECU.MileageValue;
                                            }
                                        }
                                        else
                                        {
                                            ecutree.IsChecked = false;
                                        }
                                        up.Items.Add(ecutree);
                                        // The handler is chosen by slot; later clicks on this
                                        // entry overwrite that slot's ECU, serial and mileage.
                                        if (WorkingTitle == "A")
                                        {
                                            ecutree.SelectionChanged += GroupASelectionChanged;
                                        }
                                        else if (WorkingTitle == "B")
                                        {
                                            ecutree.SelectionChanged += GroupBSelectionChanged;
                                        }
                                        else if (WorkingTitle == "C")
                                        {
                                            ecutree.SelectionChanged += GroupCSelectionChanged;
                                        }
                                        else
                                        {
                                            ecutree.SelectionChanged += GrouDCSelectionChanged;
                                        }
                                    }
                                }
                                // An upload whose ECUs were all invalid is dropped rather than
                                // shown empty.
                                if (up.Items.Count > 0)
                                {
                                    e.Items.Add(up);
                                }
                            }
                        }
                    }
                    // A root with no uploads is discarded, and the button handler then adds the
                    // null result to the selector.
                    if (e.Items.Count > 0)
                    {
                        return e;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception Exc)
                {
                    // Parse or I/O failures are logged and reported as null. Slot fields written
                    // before the failure keep the values already set.
                    objLogger.Log(Exc);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Signature for ECUUploadTreeViewItem.SelectionChanged; the four slot handlers from
        /// GroupASelectionChanged to GrouDCSelectionChanged match it.
        /// </summary>
        public delegate void SelectionChangedEventHandler(object sender, System.EventArgs e);

        /// <summary>
        /// Tree node for one upload: a 16×16 date icon in a 40-pixel column and the text in the
        /// remaining width.
        /// </summary>
        public class UploadTreeViewItem : TreeViewItem
        {

            Image ECUIconImage;
            TextBlock TXTFilename;

            public UploadTreeViewItem()
            {
                Grid g = new Grid();
                int iOffset = 40;
                ColumnDefinition c = new ColumnDefinition();
                c.Width = new GridLength(iOffset);
                g.ColumnDefinitions.Add(c);
                c = new ColumnDefinition();
                g.ColumnDefinitions.Add(c);
                ECUIconImage = new Image();
                // A relative URI, resolved against the application's base location when the image
                // loads.
                ECUIconImage.Source = new BitmapImage(new Uri("../Images/Datum.png", UriKind.Relative));
                ECUIconImage.Width = 16.0d;
                ECUIconImage.Height = 16.0d;
                g.Children.Add(ECUIconImage);
                Grid.SetColumn(ECUIconImage, 0);

                TXTFilename = new TextBlock();
                g.Children.Add(TXTFilename);
                Grid.SetColumn(TXTFilename, 1);
              
                // The grid becomes the header, so Text reads and writes the header's TextBlock
                // directly.
                this.Header= g;
 
            }

            public string Text
            {
                get
                {
                    return TXTFilename.Text;
                }
                set
                {
                    TXTFilename.Text = value;
                }
            }
        }

        /// <summary>
        /// Tree node for one ECU, with icon, radio button and text in columns of 25 and 40 pixels
        /// plus the rest. Clicking the radio button raises SelectionChanged with this entry as
        /// sender, so the slot handler can read ecuData.
        /// </summary>
        public class ECUUploadTreeViewItem : TreeViewItem
        {
            public event SelectionChangedEventHandler SelectionChanged;
            /// <summary>
            /// Raises SelectionChanged only when a handler is attached.
            /// </summary>
            protected virtual void OnSelectionChanged(EventArgs e)
            {
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, e);
                }
            }

            Image ECUIconImage;
            TextBlock TXTFilename;
            RadioButton Rbutton;
            /// <summary>
            /// The ECU this entry stands for; null until CreateTreeViewItem assigns it.
            /// </summary>
            private ECUFileData.ECUFileDataUpload.ECU objdata;

            public ECUUploadTreeViewItem()
            {
                objdata = null;
                Grid g = new Grid();
                int iOffset1 = 25;
                int iOffset2 = 40;

                ColumnDefinition c = new ColumnDefinition();
                c.Width = new GridLength(iOffset1);
                g.ColumnDefinitions.Add(c);
                c = new ColumnDefinition();
                c.Width = new GridLength(iOffset2);
                g.ColumnDefinitions.Add(c);
                c = new ColumnDefinition();
                g.ColumnDefinitions.Add(c);
                ECUIconImage = new Image();
                ECUIconImage.Source = new BitmapImage(new Uri("../Images/ECU.png", UriKind.Relative));
                ECUIconImage.Width = 16.0d;
                ECUIconImage.Height = 16.0d;
                g.Children.Add(ECUIconImage);
                Grid.SetColumn(ECUIconImage, 0);

                Rbutton = new RadioButton();
                Rbutton.Height = 18.0d;
                Rbutton.Width = 18.0d;
                g.Children.Add(Rbutton);
                Grid.SetColumn(Rbutton, 1);



                TXTFilename = new TextBlock();
                g.Children.Add(TXTFilename);
                Grid.SetColumn(TXTFilename, 2);

                this.Header = g;

                // Only user clicks reach this handler. Clicking an already checked button raises
                // SelectionChanged again.
                Rbutton.Click += new RoutedEventHandler(Rbutton_Click);
            }

            private void Rbutton_Click(object sender, RoutedEventArgs e)
            {
                OnSelectionChanged(e);
            }

            /// <summary>
            /// An indeterminate (null) radio state reads as false.
            /// </summary>
            public bool IsChecked
            {
                get
                {
                    return (Rbutton.IsChecked == true);
                }
                set
                {
                    Rbutton.IsChecked = value;
                }

            }
            public string Text
            {
                get
                {
                    return TXTFilename.Text;
                }
                set
                {
                    TXTFilename.Text = value;
                }
            }
            /// <summary>
            /// CreateTreeViewItem uses the getter to set the radio group name per slot.
            /// </summary>
            public RadioButton therRadioButton
            {
                get
                {
                    return Rbutton;
                }
                set
                {
                    Rbutton = value;
                }
            }
            public ECUFileData.ECUFileDataUpload.ECU ecuData
            {
                get
                {
                    return objdata;
                }
                set
                {
                    objdata = value;
                }
            }
        }
        
        /// <summary>
        /// Handles a click on a slot A entry by copying its ECU, serial and mileage into the slot,
        /// then re-running CheckFiles. If ecuData is null, the slot becomes empty but keeps its
        /// earlier serial and mileage. Any exception is logged, leaves the slot's ECU null and
        /// skips CheckFiles.
        /// </summary>
        private void GroupASelectionChanged(object sender, System.EventArgs e)
        {
            try
            {
                ECUUploadTreeViewItem item = sender as ECUUploadTreeViewItem;
                objEcuDataA = item.ecuData;
                if (objEcuDataA != null)
                {
                    strSeriennummerA = objEcuDataA.SerialNumber;
                    iMileageA = objEcuDataA.MileageValue;
                }
                CheckFiles();
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
                objEcuDataA = null;
            }
        }
        /// <summary>
        /// Slot B counterpart. Because B is mandatory, an entry with null ecuData disables
        /// OKDrivingReport at the check that follows.
        /// </summary>
        private void GroupBSelectionChanged(object sender, System.EventArgs e)
        {
            try
            {
                ECUUploadTreeViewItem item = sender as ECUUploadTreeViewItem;
                objEcuDataB = item.ecuData;
                if (objEcuDataB != null)
                {
                    strSeriennummerB = objEcuDataB.SerialNumber;
                    iMileageB = objEcuDataB.MileageValue;
                }
                CheckFiles();
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
                objEcuDataB = null;
            }
        }
        /// <summary>
        /// Slot C counterpart. A null ecuData makes C count as empty, so CheckFiles then accepts
        /// the C and D pair only if D is empty too.
        /// </summary>
        private void GroupCSelectionChanged(object sender, System.EventArgs e)
        {
            try
            {
                ECUUploadTreeViewItem item = sender as ECUUploadTreeViewItem;
                objEcuDataC = item.ecuData;
                if (objEcuDataC != null)
                {
                    strSeriennummerC = objEcuDataC.SerialNumber;
                    iMileageC = objEcuDataC.MileageValue;
                }
                CheckFiles();
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
                objEcuDataC = null;
            }
        }
        /// <summary>
        /// Slot D counterpart, wired for every WorkingTitle other than A, B or C.
        /// </summary>
        private void GrouDCSelectionChanged(object sender, System.EventArgs e)
        {
            try
            {
                ECUUploadTreeViewItem item = sender as ECUUploadTreeViewItem;
                objEcuDataD = item.ecuData;
                if (objEcuDataD != null)
                {
                    strSeriennummerD = objEcuDataD.SerialNumber;
                    iMileageD = objEcuDataD.MileageValue;
                }
                CheckFiles();
            }
            catch (Exception Ex)
            {
                objLogger.Log(Ex);
                objEcuDataD = null;
            }
        }
        /// <summary>
        /// Decides whether OKDrivingReport is enabled and which message to show. Both A and B paths
        /// must exist and both slots must hold an ECU; otherwise the button is disabled and no
        /// message is shown. The serial test runs before the mileage test, so mismatching serials
        /// always produce the serial message.
        /// </summary>
        private void CheckFiles()
        {
            string strMessage = "";

            try
            {

                if (File.Exists(FilenameA) && File.Exists(FilenameB))
                {
                    if (objEcuDataA != null && objEcuDataB != null)
                    {
                        // A's serial must equal B's, and C and D must either both equal A or both
                        // have no ECU. Example: with C matching and D empty, the both-null branch
                        // fails, and the pair branch needs D's serial, which is empty after a
                        // reset, to equal A's.
                        if (strSeriennummerA == strSeriennummerB &&
                            (((strSeriennummerC == strSeriennummerA)
                            && (strSeriennummerD == strSeriennummerA)) ||
                            ((objEcuDataC == null) && (objEcuDataD == null))))
                        {

                            // Mileages must rise: A below B, B at most C and C below D, with none
                            // of the tested ones at the sentinel; otherwise C and D must both be
                            // empty. Example: 1000, 2000, 2000, 3000 passes, and 1000, 2000 with C
                            // and D empty passes. 2000, 2000 fails because A must be strictly
                            // below B.
                            if ((iMileageA < iMileageB)
                                && (iMileageA != VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable)
                                && (iMileageB != VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable)
                                && (((iMileageB <= iMileageC)
                                && (iMileageC != VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable)
                                && (iMileageC < iMileageD)
                                && (iMileageD != VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable))
                                || ((objEcuDataC == null) && (objEcuDataD == null))))
                            {
                                OKDrivingReport.IsEnabled = true;
                                strMessage = "";
                            }
                            else
                            {
                                strMessage = strMessageInvalidMileages;
                                OKDrivingReport.IsEnabled = false;
                            }
                        }
                        else
                        {
                            strMessage = strMessageInvalidSerialNumbers;
                            OKDrivingReport.IsEnabled = false;
                        }
                    }
                    else
                    {
                        // Both files exist but a slot has no valid ECU, so the button is switched
                        // off without a message.
                        OKDrivingReport.IsEnabled = false;
                        strMessage = "";
                    }
                }
                else
                {
                    OKDrivingReport.IsEnabled = false;
                    strMessage = "";
                }
            }
            catch (Exception e)
            {
                // On an exception the button keeps its previous state and strMessage its last
                // assigned value; the fields are still redrawn below.
                objLogger.Log(e);
            }
            PutMessages(strMessage);
        }

        /// <summary>
        /// Redraws each slot's serial and mileage fields from the slot fields, then shows Message.
        /// A slot without an ECU shows empty fields even when its serial or mileage fields still
        /// hold values. The mileage is printed as a raw integer with a km suffix.
        /// </summary>
        private void PutMessages(string Message)
        {
            try
            {
                if (objEcuDataA != null)
                {
                    TXTMileageA.Text = iMileageA.ToString() + " km";
                    TXTSerialA.Text = strSeriennummerA;
                }
                else
                {
                    TXTMileageA.Text = "";
                    TXTSerialA.Text = "";
                }
                if (objEcuDataB != null)
                {
                    TXTMileageB.Text = iMileageB.ToString() + " km";
                    TXTSerialB.Text = strSeriennummerB;
                }
                else
                {
                    TXTMileageB.Text = "";
                    TXTSerialB.Text = "";
                }
                if (objEcuDataC != null)
                {
                    TXTMileageC.Text = iMileageC.ToString() + " km";
                    TXTSerialC.Text = strSeriennummerC;
                }
                else
                {
                    TXTMileageC.Text = "";
                    TXTSerialC.Text = "";
                }
                if (objEcuDataD != null)
                {
                    TXTMileageD.Text = iMileageD.ToString() + " km";
                    TXTSerialD.Text = strSeriennummerD;
                }
                else
                {
                    TXTMileageD.Text = "";
                    TXTSerialD.Text = "";
                }
                LableMessage.Text = Message;
            }
            catch (Exception e)
            {
                objLogger.Log(e);
            }
        }

        /// <summary>
        /// Returns all four slots to their start state: paths, serials, mileages and ECUs are
        /// reset, the trees emptied, the details rows collapsed and the value objects replaced.
        /// With empty paths, CheckFiles then disables OKDrivingReport and PutMessages blanks every
        /// field and the message.
        /// </summary>
        private void ClearDrivingReport_Click(object sender, RoutedEventArgs e)
        {
        
            strFilenameA = "";
            strFilenameB = "";
            strFilenameC = "";
            strFilenameD = "";
            strSeriennummerA = "";
            strSeriennummerB = "";
            strSeriennummerC = "";
            strSeriennummerD = "";
            iMileageA = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
            iMileageB = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
            iMileageC = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
            iMileageD = VDT.BasicApplicationLayer.Defines.Constants.i32NotAvailable;
            objEcuDataA = null;
            objEcuDataB = null;
            objEcuDataC = null;
            objEcuDataD = null;
            FileSelectorA.Items.Clear();
            FileSelectorB.Items.Clear();
            FileSelectorC.Items.Clear();
            FileSelectorD.Items.Clear();

            FileA.Text = "";
            FileADetailsRow.Height = new GridLength(0.0d);
            FileB.Text = "";
            FileBDetailsRow.Height = new GridLength(0.0d);
            FileC.Text = "";
            FileCDetailsRow.Height = new GridLength(0.0d);
            FileD.Text = "";
            FileDDetailsRow.Height = new GridLength(0.0d);


            // Replacing the value objects discards the entered values; CurrencyConversion is not
            // given the 1.25 that the Loaded handler sets.
            Verbrauch1 = new DoubleValueObject();
            Verbrauch2 = new DoubleValueObject();
            CostsPerLiter = new DoubleValueObject();
            YearMileage = new DoubleValueObject();
            CurrencyConversion = new DoubleValueObject();
            CurrencyConversion = new DoubleValueObject();
            CheckFiles();
        }

        /// <summary>
        /// Copies the unit text on every text change; nothing else in this page reads it.
        /// </summary>
        private void TXTWaehrungUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
            SecondaryCurrencyUnit = TXTWaehrungUnit.Text;
        }
    }
}
