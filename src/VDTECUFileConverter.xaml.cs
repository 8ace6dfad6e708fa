/*
 * Collects .ecu file paths into an input tree and then, on a background worker, writes each listed
 * file into a chosen export folder. Paths enter the tree from a multi-select file dialog, from a
 * folder scan on a second background worker, or from drag and drop. For each file the conversion
 * worker does one of three things: it unpacks a zip archive in memory, it deserializes the XML
 * container and writes each contained ECU entry as its own .ecu file, or it copies the file as it
 * is. It reports a "TRUE_" or "FALSE_" prefixed path to the UI thread, which moves successful
 * files to the output tree and marks failed ones. The fields StartPath, IncludeSubfolders,
 * ExportPath and ListOfFilenames are set on the UI thread before RunWorkerAsync and read by the
 * workers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

using CallaRel.VDTMessageBox;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.IO.XML;
using VDT.BasicApplicationLayer.IO.Zip;
using VDT.DiagnosticLayer.ECUFile;
using VDT.Localization.Resources;

namespace CallaRel.Pages
{
    /// <summary>
    /// Representation of the VDT page to convert ECU files between versions.
    /// Inherits from <see cref="VDTPage"/>.
    /// </summary>
    public partial class VDTECUFileConverter : VDTPage
    {
        #region Members

        /// <summary>
        /// Picks the export folder in ConvertButton_Click, while dlgFolderBrowser picks the root
        /// for the folder scan. All three dialogs are null until VDTPage_Loaded creates them.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog dlgSaveFolder;
        private System.Windows.Forms.FolderBrowserDialog dlgFolderBrowser;
        private OpenFileDialog dlgOpenFile;
        /// <summary>
        /// Created on the first folder add and reused afterwards, so its event handlers are
        /// attached only once.
        /// </summary>
        private BackgroundWorker addFolderBW;
        private BackgroundWorker ConverterWorker;
        /// <summary>
        /// Defaults that GetMessageTexts overwrites with localized texts when the page loads.
        /// </summary>
        private string strRunningText = "Converting: ";
        private string strReadyText = "Converter ready!";
        /// <summary>
        /// Written on the UI thread just before addFolderBW starts, and read by AddFolderRek on the
        /// worker thread.
        /// </summary>
        private string StartPath = "";
        private bool IncludeSubfolders = true;
        /// <summary>
        /// ExportPath and ListOfFilenames hold a snapshot taken before the conversion worker
        /// starts. The worker walks this plain list of paths instead of the tree, whose items
        /// change while progress is reported.
        /// </summary>
        private string ExportPath = "";
        private List<string> ListOfFilenames = new List<string>();
        #endregion

        /// <summary>
        /// Constructor of the VDT page.
        /// </summary>
        public VDTECUFileConverter()
        {
            this.InitializeComponent();
        }

        #region Event Handlers

        private void VDTPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The filter and the default extension limit the dialog to .ecu files, and Multiselect
            // lets AddFileButton_Click add many files at once.
            dlgOpenFile = new OpenFileDialog();
            dlgOpenFile.DefaultExt = ".ecu";
            dlgOpenFile.Filter = "ECU files|*.ecu";
            dlgOpenFile.Multiselect = true;
            dlgFolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            dlgSaveFolder = new System.Windows.Forms.FolderBrowserDialog();

            // Both trees start empty, and the progress text stays hidden until a conversion
            // starts.
            this.InputFilesTree.Items.Clear();
            this.OutputFilesTree.Items.Clear();
            this.ProgressBox.Visibility = Visibility.Hidden;
            this.ProgressBox.Text = "";
            GetMessageTexts();
            objGlobalDPLink.WindowTitle = objAppInfo.ApplicationName + " - " + this.Title;
        }

        private void GetMessageTexts()
        {
            // Reads the Messages resource set from the assembly that defines Messages and replaces
            // the default texts from the field initializers.
            ResourceManager manager = new ResourceManager("VDT.Localization.Resources.Messages", typeof(Messages).Assembly);
            strRunningText = manager.GetString("Convert");
            strReadyText = manager.GetString("ConvertFinished");
        }

        private void NavigateHome_Click(object sender, RoutedEventArgs e)
        {
            objGlobalDPLink.NavigateHome();
        }

        private void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ProgressBox.Text = "";
                // WPF's ShowDialog returns bool?, so comparing with true treats both cancel and
                // null as "nothing chosen".
                if (this.dlgOpenFile.ShowDialog() == true)
                {
                    // The finally block restores the arrow cursor on every path, including a
                    // cancelled dialog or an exception.
                    Mouse.OverrideCursor = Cursors.Wait;
                    string[] Filenames = dlgOpenFile.FileNames;
                    if (Filenames != null)
                    {
                        if (Filenames.GetLength(0) > 0)
                        {
                            for (int i = 0; i < Filenames.GetLength(0); i++)
                            {
                                // Repeats the filter check without regard to case, so "A.ECU" is
                                // also accepted.
                                if (Path.GetExtension(Filenames[i]).ToLower() == ".ecu")
                                {
                                    // CreateTreeViewItem returns null for a path that no longer
                                    // exists, and AddTreeViewItemInputTree skips paths already in
                                    // the tree.
                                    ECUFileTreeViewItem nChild = CreateTreeViewItem(Filenames[i]);
                                    if (nChild != null)
                                    {
                                        AddTreeViewItemInputTree(nChild);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                VDTMessageBox.VDTMessageBox.Show("Error!", exp.Message.ToString(), exp.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ProgressBox.Text = "";
                // The scan runs on addFolderBW. Items are added to the tree in
                // addFolderBW_ProgressChanged on the UI thread, not in the worker.
                if (this.dlgFolderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // IsChecked is bool?; a null value would throw at .Value and land in the
                        // inner catch.
                        IncludeSubfolders = SubFolders.IsChecked.Value;
                        Mouse.OverrideCursor = Cursors.Wait;
                        if (addFolderBW == null)
                        {
                            addFolderBW = new BackgroundWorker();
                            addFolderBW.WorkerReportsProgress = true;
                            addFolderBW.WorkerSupportsCancellation = true;
                            addFolderBW.ProgressChanged += new ProgressChangedEventHandler(addFolderBW_ProgressChanged);
                            addFolderBW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(addFolderBW_RunWorkerCompleted);
                            addFolderBW.DoWork += new DoWorkEventHandler(addFolderBW_DoWork);
                        }
                        StartPath = dlgFolderBrowser.SelectedPath;
                        // Convert stays disabled during the scan and is re-enabled in
                        // addFolderBW_RunWorkerCompleted. Calling RunWorkerAsync while a scan is
                        // still running throws InvalidOperationException; the inner catch then
                        // resets the cursor, and the running scan re-enables the button later.
                        ConvertButton.IsEnabled = false;
                        addFolderBW.RunWorkerAsync();
                    }
                    catch (Exception exp)
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        objLogger.Log(exp);
                        VDTMessageBox.VDTMessageBox.Show("Error!", exp.Message.ToString(), exp.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
                    }
                }
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                VDTMessageBox.VDTMessageBox.Show("Error!", exp.Message.ToString(), exp.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
            }
        }

        private void addFolderBW_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread and passes the worker down so the recursion can check for
            // cancellation and report each file.
            BackgroundWorker worker = sender as BackgroundWorker;
            AddFolderRek(StartPath, worker);
        }

        private void addFolderBW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread once AddFolderRek returns.
            Mouse.OverrideCursor = Cursors.Arrow;
            ConvertButton.IsEnabled = true;
        }

        private void addFolderBW_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState carries the full path reported by AddFolderRek. The percentage, which is
            // always 1 there, is ignored.
            string Filename = (string)e.UserState;
            ECUFileTreeViewItem nChild = CreateTreeViewItem(Filename);
            if (nChild != null)
            {
                AddTreeViewItemInputTree(nChild);
            }
        }

        /// <summary>
        /// Walks the tree depth-first: it reports the files of the current folder, then recurses
        /// into each subfolder when IncludeSubfolders is set. Each call has its own try, so an
        /// error in one folder is logged and abandons only that folder and what lies below it, and
        /// the caller goes on with the sibling folders. CancellationPending is checked on entry and
        /// before each file.
        /// </summary>
        private void AddFolderRek(string path, BackgroundWorker worker)
        {
            try
            {
                if (!worker.CancellationPending)
                {
                    // On Windows a three-letter pattern like "*.ecu" also matches longer
                    // extensions such as ".ecux", and the extension check below filters those out.
                    string[] Filenames = System.IO.Directory.GetFiles(path, "*.ecu");
                    if (Filenames != null)
                    {
                        foreach (string val in Filenames)
                        {
                            if (worker.CancellationPending)
                                break;
                            if (Path.GetExtension(val).ToLower() == ".ecu")
                            {
                                worker.ReportProgress(1, val);
                                // Pauses half a second after each reported file, so a folder with
                                // 10 .ecu files takes at least 5 seconds to scan.
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                    }
                    string[] Folders = System.IO.Directory.GetDirectories(path);
                    if (IncludeSubfolders)
                    {
                        foreach (string val in Folders)
                        {
                            AddFolderRek(val, worker);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
            }
        }

        /// <summary>
        /// Returns an item only if the file exists at call time, and null otherwise or if building
        /// the item throws. ShortFilename is what the tree shows, while Filename keeps the full
        /// path used for duplicate checks and conversion.
        /// </summary>
        private ECUFileTreeViewItem CreateTreeViewItem(string Filename)
        {
            if (File.Exists(Filename))
            {
                try
                {
                    ECUFileTreeViewItem child
                        = new ECUFileTreeViewItem { ShortFilename = Path.GetFileName(Filename), Filename = Filename };
                    return child;
                }
                catch (Exception exp)
                {
                    objLogger.Log(exp);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds the item unless an item with the same full path is already present. The match uses
        /// ordinal string equality, so the same file written with different casing counts as new.
        /// Every item is cast to ECUFileTreeViewItem, and any exception clears the whole input tree
        /// after logging.
        /// </summary>
        private void AddTreeViewItemInputTree(ECUFileTreeViewItem newChild)
        {
            try
            {
                bool itemExists = false;
                foreach (var child in this.InputFilesTree.Items)
                {
                    if (((ECUFileTreeViewItem)child).Filename == newChild.Filename)
                    {
                        itemExists = true;
                    }
                }
                if (!itemExists)
                {
                    this.InputFilesTree.Items.Add(newChild);
                }
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                this.InputFilesTree.Items.Clear();
            }
        }

        /// <summary>
        /// Does the same duplicate check and add as AddTreeViewItemInputTree, but for the output
        /// tree, which is cleared on error.
        /// </summary>
        private void AddTreeViewItemOutputTree(ECUFileTreeViewItem newChild)
        {
            try
            {
                bool itemExists = false;
                foreach (var child in this.OutputFilesTree.Items)
                {
                    if (((ECUFileTreeViewItem)child).Filename == newChild.Filename)
                    {
                        itemExists = true;
                    }
                }
                if (!itemExists)
                {
                    this.OutputFilesTree.Items.Add(newChild);
                }
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                this.OutputFilesTree.Items.Clear();
            }
        }

        /// <summary>
        /// Clears only the input list; the output tree keeps the results of the last conversion.
        /// </summary>
        private void ClearFiles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.InputFilesTree.Items.Clear();
                this.ProgressBox.Text = "";
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                VDTMessageBox.VDTMessageBox.Show("Error!", exp.Message.ToString(), exp.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// On Delete, removes the selected item and selects a neighbour. It first tries the item
        /// that now sits at the deleted index, then the one before it, then the first item, logging
        /// each failed attempt. Example: with A, B, C and C deleted at index 2, nothing is left at
        /// index 2, so B at index 1 is selected. Deleting the only item fails all three attempts.
        /// </summary>
        private void InputFilesTree_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // The index is taken before the removal so it can point at the item that moves
                    // into the freed slot.
                    int delIndex = this.InputFilesTree.Items.IndexOf(this.InputFilesTree.SelectedItem);
                    if (this.InputFilesTree.SelectedItem != null && this.InputFilesTree.SelectedItem.GetType() == typeof(ECUFileTreeViewItem))
                    {
                        this.InputFilesTree.Items.RemoveAt(this.InputFilesTree.Items.IndexOf(this.InputFilesTree.SelectedItem));
                        try
                        {
                            ((ECUFileTreeViewItem)this.InputFilesTree.Items.GetItemAt(delIndex)).IsSelected = true;
                        }
                        catch (Exception exp1)
                        {
                            objLogger.Log(exp1);
                            try
                            {
                                ((ECUFileTreeViewItem)this.InputFilesTree.Items.GetItemAt(delIndex - 1)).IsSelected = true;
                            }
                            catch (Exception exp2)
                            {
                                objLogger.Log(exp2);
                                try
                                {
                                    ((ECUFileTreeViewItem)this.InputFilesTree.Items.GetItemAt(0)).IsSelected = true;
                                }
                                catch (Exception exp3)
                                {
                                    objLogger.Log(exp3);
                                }
                            }
                        }
                    }
                }
                this.ProgressBox.Text = "";
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                VDTMessageBox.VDTMessageBox.Show("Error!", exp.Message.ToString(), exp.StackTrace.ToString(), VDTMessageBoxButtons.OK, VDTMessageBoxImage.Error);
            }
        }
        #endregion

        /// <summary>
        /// Drop accepts both files and folders. Errors are only logged, with no message box, and
        /// the cursor is reset in finally.
        /// </summary>
        private void InputFilesTree_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Payloads that are not a DataObject with a file drop list are ignored.
                if (e.Data is System.Windows.DataObject && ((System.Windows.DataObject)e.Data).ContainsFileDropList())
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    foreach (string val in ((System.Windows.DataObject)e.Data).GetFileDropList())
                    {
                        // Each dropped path is checked both as a file and as a folder,
                        // independently.
                        if (File.Exists(val))
                        {
                            if (Path.GetExtension(val).ToLower() == ".ecu")
                            {
                                ECUFileTreeViewItem nChild = CreateTreeViewItem(val);
                                if (nChild != null)
                                {
                                    AddTreeViewItemInputTree(nChild);
                                }
                            }
                        }
                        if (Directory.Exists(val))
                        {
                            // Only the top level of the dropped folder is searched, regardless
                            // of the subfolder checkbox.
                            string Folder = val;
                            {
                                string[] Filenames = System.IO.Directory.GetFiles(Folder, "*.ecu");
                                if (Filenames != null)
                                {
                                    foreach (string val2 in Filenames)
                                    {
                                        if (Path.GetExtension(val2).ToLower() == ".ecu")
                                        {
                                            ECUFileTreeViewItem nChild = CreateTreeViewItem(val2);
                                            if (nChild != null)
                                            {
                                                AddTreeViewItemInputTree(nChild);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                this.ProgressBox.Text = "";
            }
            catch(Exception exp)
            {
                objLogger.Log(exp);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Creates ConverterWorker on first use. A conversion starts only when the worker is idle
        /// and the input tree is not empty; a click while the worker is busy and items exist does
        /// nothing.
        /// </summary>
        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ConverterWorker == null)
                {
                    ConverterWorker = new BackgroundWorker();
                    ConverterWorker.WorkerReportsProgress = true;
                    ConverterWorker.WorkerSupportsCancellation = true;
                    ConverterWorker.DoWork += new DoWorkEventHandler(ConverterWorker_DoWork);
                    ConverterWorker.ProgressChanged += new ProgressChangedEventHandler(ConverterWorker_ProgressChanged);
                    ConverterWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ConverterWorker_RunWorkerCompleted);
                }
                if (!ConverterWorker.IsBusy && InputFilesTree.Items.Count != 0)
                {
                    dlgSaveFolder.ShowNewFolderButton = true;
                    if (dlgSaveFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Takes a snapshot of the export folder and all input paths before the
                        // worker starts, since DoWork reads only these fields.
                        ExportPath = dlgSaveFolder.SelectedPath;
                        ListOfFilenames = new List<string>();

                        // Every item in the input tree is cast to ECUFileTreeViewItem, which holds
                        // as long as items are only added through CreateTreeViewItem.
                        foreach (ECUFileTreeViewItem val in this.InputFilesTree.Items)
                        {
                            ListOfFilenames.Add(val.Filename);
                        }
                        if (ListOfFilenames.Count > 0)
                        {
                            this.ProgressBox.Visibility = Visibility.Visible;
                            this.ProgressBox.Text = "";
                            ConvertButton.IsEnabled = false;
                            // The output tree is cleared for each run, so it shows only the files
                            // converted this time.
                            OutputFilesTree.Items.Clear();
                            ConverterWorker.RunWorkerAsync();
                        }
                        else
                        {
                            MessageBox.Show("Ecu-file converter warning! "
                                + Environment.NewLine
                                + "No ecu-files selected",
                                "Ecu-file converter warning!",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
                else if (InputFilesTree.Items.Count == 0)
                {
                    // Shown only when the input tree is empty.
                    MessageBox.Show("Ecu-file converter warning! "
                    + Environment.NewLine
                    + "No ecu-files selected",
                    "Ecu-file converter warning!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                // Re-enables the button after an error so another attempt can be made.
                ConvertButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns, also when DoWork ended in its catch block.
        /// </summary>
        private void ConverterWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ConvertButton.IsEnabled = true;
            this.ProgressBox.Text = strReadyText;
        }

        /// <summary>
        /// Decodes the worker's marker string. A "TRUE_" prefix removes the matching input item and
        /// adds an output item, and any other value marks the input item as failed. The output item
        /// is built from the source path, so CreateTreeViewItem needs the source file to still
        /// exist.
        /// </summary>
        private void ConverterWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                string Filename = "";

                string Workerstate = (string)e.UserState;
                if (Workerstate.IndexOf("TRUE_") == 0)
                {
                    // Strips the marker and trims whitespace. Example: "TRUE_C:\in\a.ecu" becomes
                    // "C:\in\a.ecu", which must match an input item's Filename exactly.
                    Filename = Workerstate.Replace("TRUE_", "").Trim();
                    int iDel = -1;
                    foreach (var val in this.InputFilesTree.Items)
                    {
                        if (((ECUFileTreeViewItem)val).Filename == Filename)
                        {
                            iDel = this.InputFilesTree.Items.IndexOf(val);
                        }
                    }
                    if (iDel >= 0)
                    {
                        this.InputFilesTree.Items.RemoveAt(iDel);
                    }
                    ECUFileTreeViewItem OutputFile = CreateTreeViewItem(Filename);
                    AddTreeViewItemOutputTree(OutputFile);
                }
                else
                {
                    // A failed file stays in the input tree with "Error at: " added to its name. A
                    // second failed run adds it again: "a.ecu" becomes "Error at: a.ecu" and then
                    // "Error at: Error at: a.ecu".
                    Filename = Workerstate.Replace("FALSE_", "").Trim();
                    foreach (var val in this.InputFilesTree.Items)
                    {
                        if (((ECUFileTreeViewItem)val).Filename == Filename)
                        {
                            ((ECUFileTreeViewItem)val).ShortFilename = "Error at: " + ((ECUFileTreeViewItem)val).ShortFilename;
                        }
                    }
                }

                // Shows the percentage computed in ConverterWorker_DoWork after the running text.
                this.ProgressBox.Text = this.strRunningText + " " + e.ProgressPercentage + " %";
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
            }
        }

        /// <summary>
        /// Converts each path in ListOfFilenames in order and reports one marker per file. An
        /// exception from any step is caught outside the loop, so it stops the remaining files,
        /// shows an error box, and RunWorkerCompleted still follows.
        /// </summary>
        private void ConverterWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                if (InputFilesTree.Items.Count != 0)
                {
                    // Number is taken once, before the loop, when it still equals the length of
                    // ListOfFilenames because the list was filled from the tree just before.
                    // Counter starts at 1 so that the last file reports 100.
                    Int32 Number = InputFilesTree.Items.Count;
                    Int32 Counter = 1;
                    foreach (var val in ListOfFilenames)
                    {
                        bool retVal = false;
                        object outContent;
                        ECUFileContainer cnt;

                        // Plain XML deserialization is tried on every file before the zip check,
                        // but its result is used only when the file is not a zip.
                        object xmlObject = XMLSerializer.Deserialize(typeof(ECUFileContainer), val, System.Text.Encoding.Unicode);

                        // A zip archive is opened with ECUFileCreator.ECUFilePasswort and must
                        // hold exactly one entry. Otherwise retVal stays false and the file is
                        // reported as "FALSE_".
                        if (Helper.IsZipFormat(val))
                        {
                            // unzip file
                            // extract to memory
                            List<VirtualTextFile> virtFile = VirtualCompress.ZipToVirtual(ECUFileCreator.ECUFilePasswort, val);
                            if (virtFile != null && virtFile.Count == 1)
                            {
                                VirtualTextFile saveFile = (VirtualTextFile)virtFile[0];
                                outContent = XMLSerializer.Deserialize(typeof(ECUFileContainer), saveFile.Content, false, System.Text.Encoding.Unicode);
                                // If the content is not an ECUFileContainer, cnt is null, and
                                // CopyFromXMLContainer then fails inside its try and returns
                                // false.
                                cnt = outContent as ECUFileContainer;
                                retVal = CopyFromXMLContainer(val, ExportPath, cnt);
                            }
                        }
                        else if (xmlObject != null)
                        {
                            cnt = xmlObject as ECUFileContainer;
                            retVal = CopyFromXMLContainer(val, ExportPath, cnt);
                        }
                        else
                        {
                            //copy old file to new folder
                            retVal = DirectCopy(val, ExportPath);
                        }

                        // Integer percentage; with 3 files it gives 100*1/3 = 33, then 66, then
                        // 100.
                        int prce = (int)(100.0 * Counter / Number);
                        string retStr = "TRUE_" + val;
                        if (!retVal)
                        {
                            retStr = "FALSE_" + val;
                        }
                        // ReportProgress hands the marker to ConverterWorker_ProgressChanged on
                        // the UI thread.
                        worker.ReportProgress(prce, retStr);
                        Counter++;
                    }
                }
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                MessageBox.Show("Ecu-file converter error! "
                    + Environment.NewLine
                    + exp.Message.ToString() + Environment.NewLine + exp.StackTrace.ToString(),
                    "Ecu-file converter error!",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies the file under its own name into the target folder and overwrites any existing
        /// file there. Returns false after logging on any failure.
        /// </summary>
        private bool DirectCopy(string quelle, string ziel)
        {
            try
            {
                string nDatei = Path.GetFileName(quelle);
                File.Copy(quelle, Path.Combine(ziel, nDatei), true);
                return true;
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                return false;
            }
        }

        /// <summary>
        /// Writes each ECU entry of every Upload as a separate file named after the source. The
        /// first is "name.ecu", later ones "name_2.ecu", "name_3.ecu" and so on, with the counter
        /// running across all uploads. Example: two uploads holding 1 and 2 ECUs give x.ecu,
        /// x_2.ecu and x_3.ecu. It returns false for a null or empty UploadList, and on any
        /// exception, after logging; files already written stay on disk.
        /// </summary>
        private bool CopyFromXMLContainer(string quelle, string ziel, ECUFileContainer container)
        {
            try
            {
                int counter = 1;
                string basisName = Path.GetFileNameWithoutExtension(quelle);
                if (container.UploadList != null && container.UploadList.Count > 0)
                {
                    foreach (Upload up in container.UploadList)
                    {
                        foreach (ECU e in up.ECUList)
                        {
                            string nDatei = Path.Combine(ziel, basisName + ".ecu");
                            if (counter > 1)
                            {
                                nDatei = Path.Combine(ziel, basisName + "_" + counter + ".ecu");
                            }
                            // Builds an INI accessor from the entry's content and saves a copy to
                            // the computed path.
                            CIniFileAccess m = new CIniFileAccess(e.ECUFilecontent, false);
                            m.SaveCopy(nDatei);
                            counter++;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exp)
            {
                objLogger.Log(exp);
                return false;
            }
        }
    }
}
