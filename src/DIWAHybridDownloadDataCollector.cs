/*
 * Collects everything needed to decide what to download to a device: the identifiers currently in
 * the ECU, the data-set hex file the user picks, and the software, SC software and loader files
 * that data set calls for, plus a summary of what must be loaded. Each public property raises
 * PropertyChanged only when its value really changes, so a bound view is refreshed without
 * redundant events. Setting ActualInECUDataSetName derives part number, project ident and the
 * file-open filter. Setting SelectedDataSetFile reads the file and runs the Check helpers in a
 * fixed order; each one finds its file in up to three directories, and CheckLoadListCompleted then
 * sets the Load flags, warnings and LoadListReady. The checks compare against the actual-in-ECU
 * values, so those should be set before a data-set file is selected.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using VDT.BasicApplicationLayer.Settings;

namespace CallaRel.Pages
{
    /// <summary>
    /// View-model for one download decision; the UI binds to its properties, and the decision logic
    /// lives in the setters of ActualInECUDataSetName, SelectedDataSetFile, the three
    /// Requested*File properties and ForcedFullDownload.
    /// </summary>
    public class DIWAHybridDownloadDataCollector : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with the public property name whenever a setter stores a different value; derived
        /// properties raise their own events before the property that triggered them.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached; callers pass the public property name rather
        /// than the backing field name so bindings resolve.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Sentinel for a value that is unknown or not found. GetFileOpenFilter tests for it with
        /// !=, so a real identifier that happened to equal this text would be treated as missing.
        /// </summary>
        private readonly string NotAvailable = "n.a.";

        /// <summary>
        /// Writes backing fields directly, so no PropertyChanged events fire during construction
        /// and none of the derived logic in the setters runs.
        /// </summary>
        public DIWAHybridDownloadDataCollector()
        {
            //Actual in ECU
            this.ActualInECUSoftwareNameValue = NotAvailable;
            // All ECU identifiers start as the NotAvailable sentinel until the caller assigns
            // values read from the device.
            this.ActualInECUSCSoftwareNameValue = NotAvailable;
            this.ActualInECULoaderNameValue = NotAvailable;
            this.ActualInECUHardwareNameValue = NotAvailable;
            this.ActualInECUProjectNameValue = NotAvailable;
            this.ActualInECUPartNoNameValue = NotAvailable;
            this.ActualInECURelativePartNoNameValue = NotAvailable;
            // Assigned to the field, so part number, relative part number and project ident are
            // not derived here; they keep their own NotAvailable values.
            this.ActualInECUDataSetNameValue = NotAvailable;
            // Filter strings use the display|pattern pair format of the Windows file dialogs; this
            // default lets any hex file be chosen.
            this.FileOpenFilterValue = "Hex-File (*.hex)|*.hex";
            // Placeholder filter for the software dialog; CheckRequestedSoftware replaces it once
            // a valid data set is selected.
            this.FileOpenFilterSoftwareValue = "n.a (*.n.a.)|*.n.a.";
            // Placeholder for the loader dialog, replaced by CheckRequestedLoader when a loader
            // name is found. FileOpenFilterSCSoftwareValue is not set here and keeps its field
            // initializer.
            this.FileOpenFilterLoaderValue = "n.a (*.n.a.)|*.n.a.";

            //User-Selection
            this.SelectedDataSetNameValue = NotAvailable;
            this.SelectedDataSetFileValue = NotAvailable;
            this.SelectedDataSetContentValue = NotAvailable;
            // Selection flags start false; they only become true inside the SelectedDataSetFile
            // setter after a successful read.
            this.SelectedDataSetIsPrototypValue = false;
            this.SelectedDataSetContentIsValidValue = false;
            this.SelectedDataSetIsInECUValue = false;

            //Requested
            //-----Hardware
            this.RequestedHardwareNameValue = NotAvailable;
            //-----Software
            this.RequestedSoftwareNameValue = NotAvailable;
            this.RequestedSoftwareFileValue = NotAvailable;
            this.RequestedSoftwareContentValue = NotAvailable;
            // Requested components start invalid and not in the ECU, so no load combination in
            // CheckLoadListCompleted can match before a data set is chosen.
            this.RequestedSoftwareContentIsValidValue = false;
            this.RequestedSoftwareIsInECUValue = false;
            this.RequestedSoftwareUserSelectionNeededValue = false;
            //-----SCSoftware
            this.RequestedSCSoftwareNameValue = NotAvailable;
            this.RequestedSCSoftwareFileValue = NotAvailable;
            this.RequestedSCSoftwareContentValue = NotAvailable;
            this.RequestedSCSoftwareContentIsValidValue = false;
            this.RequestedSCSoftwareIsInECUValue = false;
            this.RequestedSCSoftwareUserSelectionNeededValue = false;
            //-----Loader
            this.RequestedLoaderNameValue = NotAvailable;
            this.RequestedLoaderFileValue = NotAvailable;
            this.RequestedLoaderContentValue = NotAvailable;
            this.RequestedLoaderContentIsValidValue = false;
            this.RequestedLoaderIsInECUValue = false;
            this.RequestedLoaderUserSelectionNeededValue = false;

            //Summary
            this.LoadListReadyValue = false;
            this.LoadLoaderValue = false;
            this.LoadSCSoftwareValue = false;
            this.LoadSoftwareValue = false;
            this.LoadDataSetValue = false;
            this.WarningHardwareCheckValue = false;
            this.WarningProjektCheckValue = false;
            this.WarningPartNoCheckValue = false;
            this.WarningPrototypCheckValue = false;
            // Forced full download is off by default; turning it on later recomputes the summary
            // through its setter.
            this.forcedFullDownloadValue = false;
        }

        /// <summary>
        /// The setter pattern used by all properties below: compare with the backing field (string
        /// value equality for strings), store, then notify. Assigning the value already held is a
        /// no-op and raises no event.
        /// </summary>
        public String ActualInECUSoftwareName
        {
            get { return ActualInECUSoftwareNameValue; }
            set
            {
                if (value != ActualInECUSoftwareNameValue)
                {
                    ActualInECUSoftwareNameValue = value;
                    NotifyPropertyChanged("ActualInECUSoftwareName");
                }
            }
        }

        public String ActualInECUSCSoftwareName
        {
            get { return ActualInECUSCSoftwareNameValue; }
            set
            {
                if (value != ActualInECUSCSoftwareNameValue)
                {
                    ActualInECUSCSoftwareNameValue = value;
                    NotifyPropertyChanged("ActualInECUSCSoftwareName");
                }
            }
        }

        public String ActualInECULoaderName
        {
            get { return ActualInECULoaderNameValue; }
            set
            {
                if (value != ActualInECULoaderNameValue)
                {
                    ActualInECULoaderNameValue = value;
                    NotifyPropertyChanged("ActualInECULoaderName");
                }
            }
        }

        /// <summary>
        /// Read by GetFileOpenFilter and CheckLoadListCompleted. Changing it does not rebuild
        /// FileOpenFilter, so it should be set before ActualInECUDataSetName for the hardware part
        /// of the filter to be used.
        /// </summary>
        public String ActualInECUHardwareName
        {
            get { return ActualInECUHardwareNameValue; }
            set
            {
                if (value != ActualInECUHardwareNameValue)
                {
                    ActualInECUHardwareNameValue = value;
                    NotifyPropertyChanged("ActualInECUHardwareName");
                }
            }
        }

        /// <summary>
        /// The public name differs from its backing field ActualInECUProjectNameValue; the event
        /// carries the public name, while CheckLoadListCompleted reads the field directly.
        /// </summary>
        public String ActualInECURelevantProjectName
        {
            get { return ActualInECUProjectNameValue; }
            set
            {
                if (value != ActualInECUProjectNameValue)
                {
                    ActualInECUProjectNameValue = value;
                    NotifyPropertyChanged("ActualInECURelevantProjectName");
                }
            }
        }

        /// <summary>
        /// Set by the ActualInECUDataSetName setter from the helper's part-number extraction; it
        /// can also be assigned on its own.
        /// </summary>
        public String ActualInECUPartNoName
        {
            get { return ActualInECUPartNoNameValue; }
            set
            {
                if (value != ActualInECUPartNoNameValue)
                {
                    ActualInECUPartNoNameValue = value;
                    NotifyPropertyChanged("ActualInECUPartNoName");
                }
            }
        }

        /// <summary>
        /// Used both in the Part No filter pattern and in the part-number warning of
        /// CheckLoadListCompleted.
        /// </summary>
        public String ActualInECURelativePartNoName
        {
            get { return ActualInECURelativePartNoNameValue; }
            set
            {
                if (value != ActualInECURelativePartNoNameValue)
                {
                    ActualInECURelativePartNoNameValue = value;
                    NotifyPropertyChanged("ActualInECURelativePartNoName");
                }
            }
        }

        /// <summary>
        /// Setting this value cascades: the three derived identifiers are recomputed from the same
        /// string, then the dialog filter is rebuilt from them.
        /// </summary>
        public String ActualInECUDataSetName
        {
            get { return ActualInECUDataSetNameValue; }
            set
            {
                if (value != ActualInECUDataSetNameValue)
                {
                    ActualInECUDataSetNameValue = value;
                    // Each derived setter raises its own event if its value changes, so listeners
                    // see these before ActualInECUDataSetName itself.
                    this.ActualInECUPartNoName = VDT.ApplicationFramework.DownloadHelpers.GetPartNo(value);
                    this.ActualInECURelativePartNoName = VDT.ApplicationFramework.DownloadHelpers.GetRelevantPartNo(value);
                    this.ActualInECURelevantProjectName = VDT.ApplicationFramework.DownloadHelpers.GetRelevantProjectIdent(value);
                    // Must come after the three derived assignments because GetFileOpenFilter
                    // reads the project ident and relative part number produced just above.
                    this.FileOpenFilter = GetFileOpenFilter();
                    // Raised last, after all dependent properties are consistent with the new
                    // name.
                    NotifyPropertyChanged("ActualInECUDataSetName");
                }
            }
        }

        /// <summary>
        /// Normally written only by the ActualInECUDataSetName setter; holds the combined filter
        /// list produced by GetFileOpenFilter.
        /// </summary>
        public String FileOpenFilter
        {
            get { return FileOpenFilterValue; }
            set
            {
                if (value != FileOpenFilterValue)
                {
                    FileOpenFilterValue = value;
                    NotifyPropertyChanged("FileOpenFilter");
                }
            }
        }

        /// <summary>
        /// Narrowed to the exact expected software file name by CheckRequestedSoftware, or reset to
        /// the placeholder when no valid data set exists.
        /// </summary>
        public String FileOpenFilterSoftware
        {
            get { return FileOpenFilterSoftwareValue; }
            set
            {
                if (value != FileOpenFilterSoftwareValue)
                {
                    FileOpenFilterSoftwareValue = value;
                    NotifyPropertyChanged("FileOpenFilterSoftware");
                }
            }
        }

        /// <summary>
        /// Narrowed to the expected SC software file name by CheckRequestedSCSoftware.
        /// </summary>
        public String FileOpenFilterSCSoftware
        {
            get { return FileOpenFilterSCSoftwareValue; }
            set
            {
                if (value != FileOpenFilterSCSoftwareValue)
                {
                    FileOpenFilterSCSoftwareValue = value;
                    NotifyPropertyChanged("FileOpenFilterSCSoftware");
                }
            }
        }

        /// <summary>
        /// Narrowed to the expected loader file name by CheckRequestedLoader when a loader name
        /// could be read.
        /// </summary>
        public String FileOpenFilterLoader
        {
            get { return FileOpenFilterLoaderValue; }
            set
            {
                if (value != FileOpenFilterLoaderValue)
                {
                    FileOpenFilterLoaderValue = value;
                    NotifyPropertyChanged("FileOpenFilterLoader");
                }
            }
        }

        /// <summary>
        /// Derived from the selected file path; CheckRequestedHardware, CheckRequestedSoftware and
        /// CheckLoadListCompleted all work from this name rather than the path.
        /// </summary>
        public String SelectedDataSetName
        {
            get { return SelectedDataSetNameValue ; }
            set
            {
                if (value != SelectedDataSetNameValue)
                {
                    SelectedDataSetNameValue = value;
                    NotifyPropertyChanged("SelectedDataSetName");
                }
            }
        }

        /// <summary>
        /// Main entry point of the decision flow. Assigning a path re-reads the data set and
        /// recomputes every requested component and the summary.
        /// </summary>
        public String SelectedDataSetFile
        {
            get { return SelectedDataSetFileValue; }
            set
            {
                if (value != SelectedDataSetFileValue)
                {
                    SelectedDataSetFileValue = value;
                    // Validity and match flags are cleared first so that a failed read leaves them
                    // false rather than carrying over from the previous file.
                    this.LoadListReady = false;
                    this.SelectedDataSetContentIsValid = false;
                    this.SelectedDataSetIsPrototyp = false;
                    this.SelectedDataSetIsInECU = false;

                    // File name without folder or extension, e.g. a path ending in AB-CD-07.hex
                    // gives AB-CD-07; this name is later split at its last hyphen to find the
                    // software name.
                    this.SelectedDataSetName = System.IO.Path.GetFileNameWithoutExtension(value);

                    // The code treats an empty result from GetHexContentFromFile as a failed read,
                    // as the check below shows.
                    this.SelectedDataSetContent = DownloadHelper.GetHexContentFromFile(value, true);

                    // Only on a successful read are validity, prototype status and ECU match
                    // evaluated; otherwise they stay false from the reset above.
                    if (this.SelectedDataSetContent != "") //No Error
                    {
                        this.SelectedDataSetContentIsValid = true;

                        // The part number is taken from the full path passed in, and the prototype
                        // check is made on that part number.
                        string act_PartNo = VDT.ApplicationFramework.DownloadHelpers.GetPartNo(value);
                        this.SelectedDataSetIsPrototyp = VDT.ApplicationFramework.DownloadHelpers.CheckPrototypDataSet(act_PartNo);
                        
                        // Exact, case-sensitive comparison of the file name without extension with
                        // the data-set name reported by the ECU.
                        if (this.SelectedDataSetName == this.ActualInECUDataSetName)
                        {
                            this.SelectedDataSetIsInECU = true;
                        }
                        else
                        {
                            this.SelectedDataSetIsInECU = false;
                        }
                    }

                    // Hardware comes first because CheckLoadListCompleted compares it with the ECU
                    // hardware.
                    this.CheckRequestedHardware();
                    this.CheckRequestedSoftware();
                    this.CheckRequestedSCSoftware();
                    // The loader check runs after the first SC software and software checks, so
                    // those first passes read the loader flags left by the previous selection.
                    this.CheckRequestedLoader();
                    // SC software and software are checked again now that the loader result is
                    // current: CheckRequestedSCSoftware reads RequestedLoaderIsInECU, and
                    // CheckRequestedSoftware reads both the SC software and loader flags, to
                    // decide whether a manual file selection is needed.
                    this.CheckRequestedSCSoftware();
                    this.CheckRequestedSoftware();
                    // Run last so the summary reflects all four freshly computed components; the
                    // Requested*File setters also call it along the way, but with partial state.
                    this.CheckLoadListCompleted();

                    // Raised only after the whole recomputation, so a listener sees final values
                    // of all dependent properties.
                    NotifyPropertyChanged("SelectedDataSetFile");
                }
            }
        }

        /// <summary>
        /// Holds the hex content of the selected data set, or an empty string when the read failed.
        /// </summary>
        public String SelectedDataSetContent
        {
            get { return SelectedDataSetContentValue; }
            set
            {
                if (value != SelectedDataSetContentValue)
                {
                    SelectedDataSetContentValue = value;
                    NotifyPropertyChanged("SelectedDataSetContent");
                }
            }
        }

        /// <summary>
        /// Set from the prototype check on the selected file's part number; when true,
        /// CheckLoadListCompleted raises the prototype warning.
        /// </summary>
        public bool SelectedDataSetIsPrototyp
        {
            get { return SelectedDataSetIsPrototypValue; }
            set
            {
                if (value != SelectedDataSetIsPrototypValue)
                {
                    SelectedDataSetIsPrototypValue = value;
                    NotifyPropertyChanged("SelectedDataSetIsPrototyp");
                }
            }
        }

        /// <summary>
        /// True only when the selected file's content was read as non-empty; every load combination
        /// in CheckLoadListCompleted requires it.
        /// </summary>
        public bool SelectedDataSetContentIsValid
        {
            get { return SelectedDataSetContentIsValidValue; }
            set
            {
                if (value != SelectedDataSetContentIsValidValue)
                {
                    SelectedDataSetContentIsValidValue = value;
                    NotifyPropertyChanged("SelectedDataSetContentIsValid");
                }
            }
        }

        /// <summary>
        /// Informational flag; CheckLoadListCompleted does not read it, so the data set is included
        /// whenever a load combination matches.
        /// </summary>
        public bool SelectedDataSetIsInECU
        {
            get { return SelectedDataSetIsInECUValue; }
            set
            {
                if (value != SelectedDataSetIsInECUValue)
                {
                    SelectedDataSetIsInECUValue = value;
                    NotifyPropertyChanged("SelectedDataSetIsInECU");
                }
            }
        }

        /// <summary>
        /// Set by CheckRequestedHardware from the selected data-set name; compared with
        /// ActualInECUHardwareName for the hardware warning.
        /// </summary>
        public String RequestedHardwareName
        {
            get { return RequestedHardwareNameValue; }
            set
            {
                if (value != RequestedHardwareNameValue)
                {
                    RequestedHardwareNameValue = value;
                    NotifyPropertyChanged("RequestedHardwareName");
                }
            }
        }

        /// <summary>
        /// Data-set name up to its last hyphen, or NotAvailable when the data set is invalid or the
        /// name has no hyphen.
        /// </summary>
        public String RequestedSoftwareName
        {
            get { return RequestedSoftwareNameValue; }
            set
            {
                if (value != RequestedSoftwareNameValue)
                {
                    RequestedSoftwareNameValue = value;
                    NotifyPropertyChanged("RequestedSoftwareName");
                }
            }
        }

        /// <summary>
        /// Assigning a path loads and validates the software file at once, then recomputes the
        /// summary.
        /// </summary>
        public String RequestedSoftwareFile
        {
            get { return RequestedSoftwareFileValue; }
            set
            {
                if (value != RequestedSoftwareFileValue)
                {
                    RequestedSoftwareFileValue = value;


                    // A missing path, including the NotAvailable placeholder used during resets,
                    // skips the read and only marks the content invalid.
                    if (System.IO.File.Exists(value))
                    {
                        this.RequestedSoftwareContent = DownloadHelper.GetHexContentFromFile(value, true);

                        // An existing file whose content comes back empty needs a manual
                        // selection; a good read clears that request.
                        if (this.RequestedSoftwareContent == "") //Error
                        {
                            this.RequestedSoftwareUserSelectionNeeded = true;
                            this.RequestedSoftwareContentIsValid = false;
                        }
                        else //No Error
                        {
                            this.RequestedSoftwareUserSelectionNeeded = false;
                            this.RequestedSoftwareContentIsValid = true;
                        }
                    }
                    else
                    {
                        // RequestedSoftwareUserSelectionNeeded is left as it was here; the Check
                        // helpers and the forced full download path decide it for missing files.
                        this.RequestedSoftwareContentIsValid = false;
                    }

                    // Recomputed on every change so LoadListReady follows the latest software
                    // validity.
                    this.CheckLoadListCompleted();

                    NotifyPropertyChanged("RequestedSoftwareFile");
                }
            }
        }

        public String RequestedSoftwareContent
        {
            get { return RequestedSoftwareContentValue; }
            set
            {
                if (value != RequestedSoftwareContentValue)
                {
                    RequestedSoftwareContentValue = value;
                    NotifyPropertyChanged("RequestedSoftwareContent");
                }
            }
        }

        public bool RequestedSoftwareContentIsValid
        {
            get { return RequestedSoftwareContentIsValidValue; }
            set
            {
                if (value != RequestedSoftwareContentIsValidValue)
                {
                    RequestedSoftwareContentIsValidValue = value;
                    NotifyPropertyChanged("RequestedSoftwareContentIsValid");
                }
            }
        }

        /// <summary>
        /// Set only when the derived software name equals the ECU's software name exactly.
        /// </summary>
        public bool RequestedSoftwareIsInECU
        {
            get { return RequestedSoftwareIsInECUValue; }
            set
            {
                if (value != RequestedSoftwareIsInECUValue)
                {
                    RequestedSoftwareIsInECUValue = value;
                    NotifyPropertyChanged("RequestedSoftwareIsInECU");
                }
            }
        }

        /// <summary>
        /// Tells the UI to ask the user for the software file; set when no file is found and
        /// something in the ECU must be updated, when the file read fails, or under forced download
        /// with invalid content.
        /// </summary>
        public bool RequestedSoftwareUserSelectionNeeded
        {
            get { return RequestedSoftwareUserSelectionNeededValue; }
            set
            {
                if (value != RequestedSoftwareUserSelectionNeededValue)
                {
                    RequestedSoftwareUserSelectionNeededValue = value;
                    NotifyPropertyChanged("RequestedSoftwareUserSelectionNeeded");
                }
            }
        }

        public String RequestedSCSoftwareName
        {
            get { return RequestedSCSoftwareNameValue; }
            set
            {
                if (value != RequestedSCSoftwareNameValue)
                {
                    RequestedSCSoftwareNameValue = value;
                    NotifyPropertyChanged("RequestedSCSoftwareName");
                }
            }
        }

        /// <summary>
        /// Same loading and validation sequence as RequestedSoftwareFile, applied to the SC
        /// software file.
        /// </summary>
        public String RequestedSCSoftwareFile
        {
            get { return RequestedSCSoftwareFileValue; }
            set
            {
                if (value != RequestedSCSoftwareFileValue)
                {
                    RequestedSCSoftwareFileValue = value;

                    // A non-existent path only marks the content invalid and leaves the selection
                    // request unchanged.
                    if (System.IO.File.Exists(value))
                    {
                        this.RequestedSCSoftwareContent = DownloadHelper.GetHexContentFromFile(value, true);

                        // An empty result from the read requests a manual selection; a non-empty
                        // one clears it.
                        if (this.RequestedSCSoftwareContent == "") //Error
                        {
                            this.RequestedSCSoftwareUserSelectionNeeded = true;
                            this.RequestedSCSoftwareContentIsValid = false;
                        }
                        else //No Error
                        {
                            this.RequestedSCSoftwareUserSelectionNeeded = false;
                            this.RequestedSCSoftwareContentIsValid = true;
                        }
                    }
                    else
                    {
                        this.RequestedSCSoftwareContentIsValid = false;
                    }

                    // Keeps the summary in step with the SC software validity.
                    this.CheckLoadListCompleted();

                    NotifyPropertyChanged("RequestedSCSoftwareFile");
                }
            }
        }

        public String RequestedSCSoftwareContent
        {
            get { return RequestedSCSoftwareContentValue; }
            set
            {
                if (value != RequestedSCSoftwareContentValue)
                {
                    RequestedSCSoftwareContentValue = value;
                    NotifyPropertyChanged("RequestedSCSoftwareContent");
                }
            }
        }

        public bool RequestedSCSoftwareContentIsValid
        {
            get { return RequestedSCSoftwareContentIsValidValue; }
            set
            {
                if (value != RequestedSCSoftwareContentIsValidValue)
                {
                    RequestedSCSoftwareContentIsValidValue = value;
                    NotifyPropertyChanged("RequestedSCSoftwareContentIsValid");
                }
            }
        }

        /// <summary>
        /// Set by CheckRequestedSCSoftware when the trimmed ECU SC software name is non-empty and
        /// occurs inside the requested name.
        /// </summary>
        public bool RequestedSCSoftwareIsInECU
        {
            get { return RequestedSCSoftwareIsInECUValue; }
            set
            {
                if (value != RequestedSCSoftwareIsInECUValue)
                {
                    RequestedSCSoftwareIsInECUValue = value;
                    NotifyPropertyChanged("RequestedSCSoftwareIsInECU");
                }
            }
        }

        public bool RequestedSCSoftwareUserSelectionNeeded
        {
            get { return RequestedSCSoftwareUserSelectionNeededValue; }
            set
            {
                if (value != RequestedSCSoftwareUserSelectionNeededValue)
                {
                    RequestedSCSoftwareUserSelectionNeededValue = value;
                    NotifyPropertyChanged("RequestedSCSoftwareUserSelectionNeeded");
                }
            }
        }

        public String RequestedLoaderName
        {
            get { return RequestedLoaderNameValue; }
            set
            {
                if (value != RequestedLoaderNameValue)
                {
                    RequestedLoaderNameValue = value;
                    NotifyPropertyChanged("RequestedLoaderName");
                }
            }
        }

        /// <summary>
        /// Same loading and validation sequence as the other Requested*File setters, for the loader
        /// file.
        /// </summary>
        public String RequestedLoaderFile
        {
            get { return RequestedLoaderFileValue; }
            set
            {
                if (value != RequestedLoaderFileValue)
                {
                    RequestedLoaderFileValue = value;

                    // A missing path marks the loader content invalid without touching the
                    // selection request.
                    if (System.IO.File.Exists(value))
                    {
                        this.RequestedLoaderContent = DownloadHelper.GetHexContentFromFile(value, true);

                        // Empty content from an existing file requests a manual selection; good
                        // content clears it.
                        if (this.RequestedLoaderContent == "") //Error
                        {
                            this.RequestedLoaderUserSelectionNeeded = true;
                            this.RequestedLoaderContentIsValid = false;
                        }
                        else //No Error
                        {
                            this.RequestedLoaderUserSelectionNeeded = false;
                            this.RequestedLoaderContentIsValid = true;
                        }
                    }
                    else
                    {
                        this.RequestedLoaderContentIsValid = false;
                    }

                    // Keeps the summary in step with the loader validity.
                    this.CheckLoadListCompleted();

                    NotifyPropertyChanged("RequestedLoaderFile");
                }
            }
        }

        public String RequestedLoaderContent
        {
            get { return RequestedLoaderContentValue; }
            set
            {
                if (value != RequestedLoaderContentValue)
                {
                    RequestedLoaderContentValue = value;
                    NotifyPropertyChanged("RequestedLoaderContent");
                }
            }
        }

        public bool RequestedLoaderContentIsValid
        {
            get { return RequestedLoaderContentIsValidValue; }
            set
            {
                if (value != RequestedLoaderContentIsValidValue)
                {
                    RequestedLoaderContentIsValidValue = value;
                    NotifyPropertyChanged("RequestedLoaderContentIsValid");
                }
            }
        }

        /// <summary>
        /// Set by CheckRequestedLoader when the ECU loader name contains the requested loader name;
        /// when false, the full load combination is the only one that can match.
        /// </summary>
        public bool RequestedLoaderIsInECU
        {
            get { return RequestedLoaderIsInECUValue; }
            set
            {
                if (value != RequestedLoaderIsInECUValue)
                {
                    RequestedLoaderIsInECUValue = value;
                    NotifyPropertyChanged("RequestedLoaderIsInECU");
                }
            }
        }

        public bool RequestedLoaderUserSelectionNeeded
        {
            get { return RequestedLoaderUserSelectionNeededValue; }
            set
            {
                if (value != RequestedLoaderUserSelectionNeededValue)
                {
                    RequestedLoaderUserSelectionNeededValue = value;
                    NotifyPropertyChanged("RequestedLoaderUserSelectionNeeded");
                }
            }
        }

        /// <summary>
        /// True only when CheckLoadListCompleted finds a load combination whose required contents
        /// are all valid, or a forced full download with all four contents valid.
        /// </summary>
        public bool LoadListReady
        {
            get { return LoadListReadyValue; }
            set
            {
                if (value != LoadListReadyValue)
                {
                    LoadListReadyValue = value;
                    NotifyPropertyChanged("LoadListReady");
                }
            }
        }

        /// <summary>
        /// Output of CheckLoadListCompleted: whether the loader is part of this download.
        /// </summary>
        public bool LoadLoader
        {
            get { return LoadLoaderValue; }
            set
            {
                if (value != LoadLoaderValue)
                {
                    LoadLoaderValue = value;
                    NotifyPropertyChanged("LoadLoader");
                }
            }
        }

        public bool LoadSoftware
        {
            get { return LoadSoftwareValue; }
            set
            {
                if (value != LoadSoftwareValue)
                {
                    LoadSoftwareValue = value;
                    NotifyPropertyChanged("LoadSoftware");
                }
            }
        }

        public bool LoadSCSoftware
        {
            get { return LoadSCSoftwareValue; }
            set
            {
                if (value != LoadSCSoftwareValue)
                {
                    LoadSCSoftwareValue = value;
                    NotifyPropertyChanged("LoadSCSoftware");
                }
            }
        }

        /// <summary>
        /// Output flag; in every combination that sets LoadListReady, the data set is included.
        /// </summary>
        public bool LoadDataSet
        {
            get { return LoadDataSetValue; }
            set
            {
                if (value != LoadDataSetValue)
                {
                    LoadDataSetValue = value;
                    NotifyPropertyChanged("LoadDataSet");
                }
            }
        }

        /// <summary>
        /// When true, CheckLoadListCompleted skips the project, part-number and prototype checks
        /// and every normal load combination.
        /// </summary>
        public bool WarningHardwareCheck
        {
            get { return WarningHardwareCheckValue; }
            set
            {
                if (value != WarningHardwareCheckValue)
                {
                    WarningHardwareCheckValue = value;
                    NotifyPropertyChanged("WarningHardwareCheck");
                }
            }
        }

        public bool WarningProjektCheck
        {
            get { return WarningProjektCheckValue; }
            set
            {
                if (value != WarningProjektCheckValue)
                {
                    WarningProjektCheckValue = value;
                    NotifyPropertyChanged("WarningProjektCheck");
                }
            }
        }

        public bool WarningPartNoCheck
        {
            get { return WarningPartNoCheckValue; }
            set
            {
                if (value != WarningPartNoCheckValue)
                {
                    WarningPartNoCheckValue = value;
                    NotifyPropertyChanged("WarningPartNoCheck");
                }
            }
        }

        public bool WarningPrototypCheck
        {
            get { return WarningPrototypCheckValue; }
            set
            {
                if (value != WarningPrototypCheckValue)
                {
                    WarningPrototypCheckValue = value;
                    NotifyPropertyChanged("WarningPrototypCheck");
                }
            }
        }

        /// <summary>
        /// Turning this on or off recomputes the summary immediately, so the Load flags and
        /// LoadListReady follow without re-selecting the data set.
        /// </summary>
        public bool ForcedFullDownload
        {
            get { return forcedFullDownloadValue; }
            set
            {
                if (value != forcedFullDownloadValue)
                {
                    forcedFullDownloadValue = value;
                    CheckLoadListCompleted();
                    NotifyPropertyChanged("ForcedFullDownload");
                }
            }
        }

        #region Private-Helper

        /// <summary>
        /// Builds the dialog filter list from most to least specific. Example with hardware H1,
        /// project P2 and relative part number 77: Part No Filter|H1-P2*77*.hex|Project
        /// Filter|H1-P2*.hex|Hardware Filter|H1-*.hex|Hex-File (*.hex)|*.hex. With only hardware
        /// known the list is Hardware Filter|H1-*.hex|Hex-File (*.hex)|*.hex.
        /// </summary>
        private string GetFileOpenFilter()
        {
            try
            {
                string act_Hardware = "";
                string act_Project = "";

                // Unknown values stay as the NotAvailable sentinel so the checks below can exclude
                // entries that would need them.
                if (this.ActualInECUHardwareName != NotAvailable)
                {                    
                    act_Hardware = this.ActualInECUHardwareName;
                }
                else
                {
                    act_Hardware = NotAvailable;
                }

                if (this.ActualInECURelevantProjectName != NotAvailable)
                {
                    // The leading hyphen joins hardware and project in the pattern, giving H1-P2
                    // rather than H1P2.
                    act_Project = "-" + this.ActualInECURelevantProjectName;
                }
                else
                {
                    act_Project = NotAvailable;
                }

                string filter = "";
                // The part-number entry needs all three identifiers; the project entry needs two
                // and the hardware entry only one, so each known level adds one entry.
                if (act_Hardware != NotAvailable && act_Project != NotAvailable && this.ActualInECURelativePartNoName != NotAvailable)
                {
                    filter = "Part No Filter|" + act_Hardware + act_Project + "*" + this.ActualInECURelativePartNoName + "*.hex";
                }

                if (act_Hardware != NotAvailable && act_Project != NotAvailable)
                {
                    // A pipe is added only between entries, never before the first one.
                    if (filter != "")
                    {
                        filter += "|";
                    }
                    filter += "Project Filter|" + act_Hardware + act_Project + "*.hex";
                }

                if (act_Hardware != NotAvailable)
                {
                    if (filter != "")
                    {
                        filter += "|";
                    }
                    filter += "Hardware Filter|" + act_Hardware + "-*.hex";
                }

                if (filter != "")
                {
                    filter += "|";
                }
                // The generic hex entry is appended in every non-exception case, so any hex file
                // can still be chosen.
                filter += "Hex-File (*.hex)|*.hex";

                return filter;
            }
            catch
            {
                // On any exception the dialog falls back to the plain hex filter.
                return "Hex-File (*.hex)|*.hex";
            }
        }

        /// <summary>
        /// Runs even when the data set could not be read, because it only needs the file name.
        /// </summary>
        private void CheckRequestedHardware()
        {
            this.RequestedHardwareName = VDT.ApplicationFramework.DownloadHelpers.GetHardware(this.SelectedDataSetName);
        }

        /// <summary>
        /// Resets all software state through the setters first, so an invalid data set leaves
        /// placeholders. The RequestedSoftwareFile assignment re-enters its setter and recomputes
        /// the summary.
        /// </summary>
        private void CheckRequestedSoftware()
        {
            this.RequestedSoftwareName = NotAvailable;
            this.RequestedSoftwareFile = NotAvailable;
            this.RequestedSoftwareContent = NotAvailable;
            this.RequestedSoftwareContentIsValid = false;
            this.RequestedSoftwareIsInECU = false;
            this.RequestedSoftwareUserSelectionNeeded = false;
            this.FileOpenFilterSoftware = "n.a (*.n.a.)|*.n.a.";

            // Nothing is derived from an unreadable data set; the placeholders set above remain.
            if(this.SelectedDataSetContentIsValid)
            {
                try
                {
                    // Software name is the data-set name up to its last hyphen, e.g. AB-CD-07
                    // gives AB-CD. A name without a hyphen gives -1, Substring throws, and the
                    // catch below resets the state.
                    int iPos = this.SelectedDataSetNameValue.LastIndexOf('-');
                    this.RequestedSoftwareName = this.SelectedDataSetNameValue.Substring(0, iPos);

                    // The dialog filter matches only the exact expected file name.
                    this.FileOpenFilterSoftware = "Software |" + this.RequestedSoftwareName + ".hex";

                    // Exact equality with the ECU software name marks the software as already
                    // present.
                    if (this.ActualInECUSoftwareName != null)
                    {
                        if (this.RequestedSoftwareName != null)
                        {
                            if (this.RequestedSoftwareName == this.ActualInECUSoftwareName)
                            {
                                this.RequestedSoftwareIsInECU = true;
                            }
                        }
                    }

                    // Search order is the configured software path, then the program-files path,
                    // then the program-data path; the first existing file is assigned, and its
                    // setter reads and validates it.
                    string File = System.IO.Path.Combine(VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware, this.RequestedSoftwareName + ".hex");
                    if (System.IO.File.Exists(File))
                    {
                        this.RequestedSoftwareFile = File;
                    }
                    else
                    {
                        File = System.IO.Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgFilesSoftware, this.RequestedSoftwareName + ".hex");
                        if (System.IO.File.Exists(File))
                        {
                            this.RequestedSoftwareFile = File;
                        }
                        else
                        {
                            File = System.IO.Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgDataSoftware, this.RequestedSoftwareName + ".hex");
                            if (System.IO.File.Exists(File))
                            {
                                this.RequestedSoftwareFile = File;
                            }
                            else
                            {
                                // Asks the user only when no file was found and at least one of
                                // software, SC software or loader is not already in the ECU; the
                                // SC and loader flags read here are why the software check is
                                // repeated after them.
                                if (!this.RequestedSoftwareIsInECU || !this.RequestedSCSoftwareIsInECU || !this.RequestedLoaderIsInECU) //Get new files, if something in ECU has to be updated
                                {
                                    this.RequestedSoftwareUserSelectionNeeded = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logs and resets name, file, content and flags; the selection request and
                    // dialog filter keep whatever was set before the failure.
                    new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(e);
                    this.RequestedSoftwareName = NotAvailable;
                    this.RequestedSoftwareFile = NotAvailable;
                    this.RequestedSoftwareContent = NotAvailable;
                    this.RequestedSoftwareContentIsValid = false;
                    this.RequestedSoftwareIsInECU = false;
                }
            }
        }

        /// <summary>
        /// Same reset-then-derive structure as CheckRequestedSoftware, but the SC software name is
        /// read from the data-set hex content instead of from its file name.
        /// </summary>
        private void CheckRequestedSCSoftware()
        {
            this.RequestedSCSoftwareName = NotAvailable;
            this.RequestedSCSoftwareFile = NotAvailable;
            this.RequestedSCSoftwareContent = NotAvailable;
            this.RequestedSCSoftwareContentIsValid = false;
            this.RequestedSCSoftwareIsInECU = false;
            this.RequestedSCSoftwareUserSelectionNeeded = false;
            this.FileOpenFilterSCSoftware = "n.a (*.n.a.)|*.n.a.";

            // Runs only for a readable data set; otherwise the placeholders set above remain.
            if (this.SelectedDataSetContentIsValid)
            {
                try
                {
                    int iPos = this.SelectedDataSetNameValue.LastIndexOf('-');

                    // Returns the name read from the data set, a fixed fallback name when the read
                    // area is blank, or an empty string on failure.
                    string scsoftware = GetRequestedSCSoftwareString(this.SelectedDataSetFile, this.RequestedSoftwareName);

                    this.RequestedSCSoftwareName = scsoftware;
                    this.FileOpenFilterSCSoftware = "Software |" + this.RequestedSCSoftwareName + ".hex";

                    if (this.ActualInECUSCSoftwareName != null)
                    {
                        if (this.RequestedSCSoftwareName != null)
                        {
                            // Containment test: the trimmed ECU value must occur inside the
                            // requested name, e.g. ECU value X2 (with padding) matches requested
                            // A-X2-B. A blank ECU value never counts as present.
                            if (this.RequestedSCSoftwareName.IndexOf(this.ActualInECUSCSoftwareName.Trim()) >= 0 && this.ActualInECUSCSoftwareName.Trim() != string.Empty)
                            {
                                this.RequestedSCSoftwareIsInECU = true;
                            }
                        }
                    }

                    // Same three-directory search as for software, using the software paths.
                    string File = System.IO.Path.Combine(VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware, this.RequestedSCSoftwareName + ".hex");
                    if (System.IO.File.Exists(File))
                    {
                        this.RequestedSCSoftwareFile = File;
                    }
                    else
                    {
                        File = System.IO.Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgFilesSoftware, this.RequestedSCSoftwareName + ".hex");
                        if (System.IO.File.Exists(File))
                        {
                            this.RequestedSCSoftwareFile = File;
                        }
                        else
                        {
                            File = System.IO.Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgDataSoftware, this.RequestedSCSoftwareName + ".hex");
                            if (System.IO.File.Exists(File))
                            {
                                this.RequestedSCSoftwareFile = File;
                            }
                            else
                            {
                                // Only SC software and loader presence are considered here, unlike
                                // the software check, which also looks at the software itself.
                                if (!this.RequestedSCSoftwareIsInECU || !this.RequestedLoaderIsInECU) //Get new files, if something in ECU has to be updated
                                {
                                    this.RequestedSCSoftwareUserSelectionNeeded = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Logs and resets name, file, content and flags; the selection request and
                    // filter keep their earlier values.
                    new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(e);
                    this.RequestedSCSoftwareName = NotAvailable;
                    this.RequestedSCSoftwareFile = NotAvailable;
                    this.RequestedSCSoftwareContent = NotAvailable;
                    this.RequestedSCSoftwareContentIsValid = false;
                    this.RequestedSCSoftwareIsInECU = false;
                }
            }
        }

        /// <summary>
        /// Resets loader state, then reads the loader name from the data-set hex content and
        /// searches the loader directories.
        /// </summary>
        private void CheckRequestedLoader()
        {
            this.RequestedLoaderName = NotAvailable;
            this.RequestedLoaderFile = NotAvailable;
            this.RequestedLoaderContent = NotAvailable;
            this.RequestedLoaderContentIsValid = false;
            this.RequestedLoaderIsInECU = false;
            this.RequestedLoaderUserSelectionNeeded = false;
            this.FileOpenFilterLoader = "n.a (*.n.a.)|*.n.a.";

            if (this.SelectedDataSetContentIsValid)
            {
                try
                {
                    // An empty string means the read failed; a blank read area already yields the
                    // fixed fallback name instead.
                    string loader = GetRequestedLoaderString(this.SelectedDataSetFile, this.RequestedSoftwareName);

                    // With no loader name, the file search is skipped and all loader values stay
                    // as reset.
                    if (loader != "")
                    {
                        this.RequestedLoaderName = loader;
                        this.FileOpenFilterLoader = "Loader |" + this.RequestedLoaderName + ".hex";

                        if (this.ActualInECULoaderName != null)
                        {
                            // The comparison runs the opposite way from the SC software check: the
                            // ECU loader name must contain the requested name.
                            if (this.ActualInECULoaderName.Contains(this.RequestedLoaderName))
                            {
                                this.RequestedLoaderIsInECU = true;
                            }
                        }

                       // Loader files are searched in the loader paths: the configured loader
                       // path, then program files, then program data.
                       string File = System.IO.Path.Combine(VDT.BasicApplicationLayer.Settings.Settings.Instance.AllSettings.PathsAndFilesSets.PathLoader, this.RequestedLoaderName + ".hex");
                        if (System.IO.File.Exists(File))
                        {
                           this.RequestedLoaderFile = File;
                        }
                        else
                        {
                            File = System.IO.Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgFilesLoader, this.RequestedLoaderName + ".hex");
                            if (System.IO.File.Exists(File))
                            {
                                this.RequestedLoaderFile = File;
                            }
                            else
                            {
                                File = System.IO.Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgDataLoader, this.RequestedLoaderName + ".hex");
                                if (System.IO.File.Exists(File))
                                {
                                    this.RequestedLoaderFile = File;
                                }
                                else
                                {
                                    // A manual selection is requested only when the loader must be
                                    // updated; a loader already in the ECU needs no file.
                                    if (!this.RequestedLoaderIsInECU) //Get new Loaderfiles, if Loader in Download has to be updated
                                    {
                                        this.RequestedLoaderUserSelectionNeeded = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        this.RequestedLoaderName = NotAvailable;
                    }
                }
                catch (Exception e)
                {
                    // Unlike the other two checks, this catch also clears the selection request
                    // and the dialog filter.
                    new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(e);
                    this.RequestedLoaderName = NotAvailable;
                    this.RequestedLoaderFile = NotAvailable;
                    this.RequestedLoaderContent = NotAvailable;
                    this.RequestedLoaderContentIsValid = false;
                    this.RequestedLoaderIsInECU = false;
                    this.RequestedLoaderUserSelectionNeeded = false;
                    this.FileOpenFilterLoader = "n.a (*.n.a.)|*.n.a.";
                }
            }
        }

        /// <summary>
        /// Reads a fixed region of the data-set image via ECUData.GetValues and turns the returned
        /// tokens into the loader name. Returns the fallback name when the region decodes to blank,
        /// and an empty string when any step throws.
        /// </summary>
        private string GetRequestedLoaderString(string FilenameDataSet, string softwarename)
        {
            string Loader = "M300-L1.1.0.1-U";
            string loaderExpern = "M300-L1.1.0.1-U";

            try
            {
                // Cleared so the result is built only from the decoded tokens, or from the
                // fallback assigned below.
                Loader = "";
                // The whole file is re-read here, separately from the content read by the
                // SelectedDataSetFile setter.
                string Code = this.GetIntelHexCode(FilenameDataSet);

                string retVal = VDT.DiagnosticLayer.VDDFile.ECUData.GetValues(0x405F27, 0x405E00, 32, (VDT.DiagnosticLayer.Defines.CVariables)0, Code).DataString;
                // DataString is trimmed and split on single spaces; each token is passed to
                // strDezASCII2strChar and the results are joined in order.
                string[] s = retVal.Trim().Split(' ');

                foreach (string g in s)
                {
                    Loader += VDT.BasicApplicationLayer.Converter.Converter.strDezASCII2strChar(g);
                }
                // After trimming, a result made only of whitespace counts as empty and takes the
                // fallback below.
                Loader = Loader.Trim();

                if (Loader == "")
                {
                    Loader = loaderExpern;
                }

                return Loader;
            }
            catch (Exception e)
            {
                new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(e);
                // Failure is signalled by an empty string, which CheckRequestedLoader treats as no
                // loader name.
                return "";
            }
        }

        /// <summary>
        /// Same decoding as GetRequestedLoaderString with a different first address argument; a
        /// blank result gives the fixed SC software fallback name, and an exception gives an empty
        /// string.
        /// </summary>
        private string GetRequestedSCSoftwareString(string FilenameDataSet, string softwarename)
        {
            string SCSoftware = "";
            string scsoftwareExpern = "M300-PS2.0.0.0-P2.0.0.0";

            try
            {
                SCSoftware = "";
                // Re-reads the data-set file into one data string for GetValues.
                string Code = this.GetIntelHexCode(FilenameDataSet);

                string retVal = VDT.DiagnosticLayer.VDDFile.ECUData.GetValues(0x405F47, 0x405E00, 32, (VDT.DiagnosticLayer.Defines.CVariables)0, Code).DataString;
                string[] s = retVal.Trim().Split(' ');

                foreach (string g in s)
                {
                    SCSoftware += VDT.BasicApplicationLayer.Converter.Converter.strDezASCII2strChar(g);
                }
                // Trimming makes a whitespace-only result take the fallback below.
                SCSoftware = SCSoftware.Trim();

                if (SCSoftware == "")
                {
                    SCSoftware = scsoftwareExpern;
                }

                return SCSoftware;
            }
            catch (Exception e)
            {
                new VDT.BasicApplicationLayer.IO.Logging.Logger().Log(e);
                // An empty string here still becomes RequestedSCSoftwareName, and the file search
                // then looks for a file named only by the extension.
                return "";
            }
            
        }

        /// <summary>
        /// Parses Intel HEX text and returns the concatenated data fields of the data records in
        /// file order, with record addresses discarded. Returns an empty string if the file cannot
        /// be opened or a line is too short for the fixed offsets.
        /// </summary>
        private string GetIntelHexCode(string Filename)
        {
            try
            {
                string s_Code = "";
                // Opened with the system default encoding; the using block closes the file even if
                // parsing throws.
                using (System.IO.StreamReader s = new System.IO.StreamReader(Filename, Encoding.Default))
                {
                    string Type = "";
                    StringBuilder str = new StringBuilder();
                    Int32 BaseAddress = 0;
                    Boolean first = true;
                    string readLine;
                    while ((readLine = s.ReadLine()) != null)
                    {
                        // Trimming removes leading spaces and stray carriage returns so the colon
                        // check and fixed offsets line up.
                        readLine = readLine.Trim(); //trim line

                        // Lines that do not start with the record mark are ignored.
                        if (readLine.Length > 0 && readLine[0] == ':') //valid row?
                        {
                            str.Append(readLine + Environment.NewLine);
                            // Characters 7 and 8 hold the record type of an Intel HEX line laid
                            // out as colon, length (2), address (4), type (2), data, checksum (2).
                            Type = readLine.Substring(7, 2);
                            if (Type == "04")
                            {
                                // For an extended address record, Type becomes the four-character
                                // address field, so that record is never taken as data by the
                                // check below.
                                Type = readLine.Substring(9, 4);
                            }
                            if (Type == "00") //Data
                            {
                                BaseAddress = Convert.ToInt32(readLine.Substring(3, 4), 16);
                                UInt32 Addr, free;
                                if (first)
                                {
                                    Addr = (UInt32)Convert.ToInt32(readLine.Substring(3, 4), 16);
                                    free = (UInt32)Convert.ToInt32(readLine.Substring(1, 2), 16);
                                    first = false;
                                }
                                else
                                    free = (UInt32)Convert.ToInt32(readLine.Substring(1, 2), 16);
                                // Data starts at index 9 and the last two characters are the
                                // checksum. Example: :0300300002337A1E has length 17, so
                                // Substring(9, 6) yields 02337A.
                                s_Code += readLine.Substring(9, readLine.Length - 11);
                            }
                        }
                    }
                }
                return s_Code;
            }
            catch
            {
                // Any exception, such as a missing file or a malformed short line, yields an empty
                // string.
                return "";
            }
        }

        /// <summary>
        /// Recomputes the summary from scratch: every Load flag and warning is cleared, the normal
        /// combinations are evaluated unless the hardware differs, and a forced full download
        /// overrides the result.
        /// </summary>
        private void CheckLoadListCompleted()
        {
            this.LoadSoftware = false;
            this.LoadSCSoftware = false;
            this.LoadDataSet = false;
            this.LoadLoader = false;
            this.LoadListReady = false;

            this.WarningHardwareCheck = false;
            this.WarningProjektCheck = false;
            this.WarningPartNoCheck = false;
            this.WarningPrototypCheck = false;

            // A hardware mismatch sets only this warning and skips every load combination; an ECU
            // hardware name equal to the literal M3xx is exempt from the mismatch.
            if(this.RequestedHardwareName != this.ActualInECUHardwareName && this.ActualInECUHardwareName != "M3xx")
            {
                this.WarningHardwareCheck = true;
            }
            else
            {
                // Reads the project backing field directly and compares it with the ident derived
                // from the selected data-set name.
                if (this.ActualInECUProjectNameValue != VDT.ApplicationFramework.DownloadHelpers.GetRelevantProjectIdent(this.SelectedDataSetName))
                {
                    this.WarningProjektCheck = true;
                }

                if (this.SelectedDataSetIsPrototyp)
                {
                    this.WarningPrototypCheck = true;
                }

                // Warns when the ECU's relative part number differs from the one derived from the
                // selected data-set name.
                if (this.ActualInECURelativePartNoName != VDT.ApplicationFramework.DownloadHelpers.GetRelevantPartNo(this.SelectedDataSetName))
                {
                    this.WarningPartNoCheck = true;
                }

                // Four cases are tested in order, each including the data set. Loader not in ECU:
                // load everything. Loader present but SC software not: skip the loader. Loader and
                // SC present but software not: software and data set. All present: data set only.
                // Only the contents to be loaded must be valid; if none matches, LoadListReady
                // stays false.
                if (!this.RequestedLoaderIsInECU && this.RequestedLoaderContentIsValid && this.SelectedDataSetContentIsValid && this.RequestedSCSoftwareContentIsValid && this.RequestedSoftwareContentIsValid)
                {
                    this.LoadLoader = true;
                    this.LoadSCSoftware = true;
                    this.LoadSoftware = true;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }
                else if (this.RequestedLoaderIsInECU && !this.RequestedSCSoftwareIsInECU && this.SelectedDataSetContentIsValid && this.RequestedSCSoftwareContentIsValid && this.RequestedSoftwareContentIsValid)
                {
                    this.LoadLoader = false;
                    this.LoadSoftware = true;
                    this.LoadSCSoftware = true;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }
                else if (this.RequestedLoaderIsInECU && this.RequestedSCSoftwareIsInECU && this.SelectedDataSetContentIsValid && !this.RequestedSoftwareIsInECU && this.RequestedSoftwareContentIsValid)
                {
                    this.LoadLoader = false;
                    this.LoadSCSoftware = false;
                    this.LoadSoftware = true;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }
                else if (this.RequestedLoaderIsInECU && this.RequestedSCSoftwareIsInECU && this.SelectedDataSetContentIsValid && this.RequestedSoftwareIsInECU)
                {
                    this.LoadLoader = false;
                    this.LoadSoftware = false;
                    this.LoadSCSoftware = false;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }
            }

            // Applies even after a hardware warning: all four components are loaded, and
            // LoadListReady is set only if all four contents are valid.
            if(this.ForcedFullDownload)
            {
                this.LoadLoader = true;
                this.LoadSoftware = true;
                this.LoadSCSoftware = true;
                this.LoadDataSet = true;

                if(this.RequestedLoaderContentIsValid && this.SelectedDataSetContentIsValid && this.RequestedSCSoftwareContentIsValid && this.RequestedSoftwareContentIsValid)
                {
                    this.LoadListReady = true;
                }
                else
                {
                    // Each invalid component is flagged for manual selection; an invalid data set
                    // gets no such flag, and the list simply stays not ready.
                    if (!this.RequestedLoaderContentIsValid)
                    {
                        this.RequestedLoaderUserSelectionNeeded = true;
                    }
                    if (!this.RequestedSoftwareContentIsValid)
                    {
                        this.RequestedSoftwareUserSelectionNeeded = true;
                    }
                    if (!this.RequestedSCSoftwareContentIsValid)
                    {
                        this.RequestedSCSoftwareUserSelectionNeeded = true;
                    }

                    this.LoadListReady = false;
                }

            }
        }
        #endregion

        #region Member
        //ActualInECU
        private String ActualInECUDataSetNameValue;
        /// <summary>
        /// Backing fields below are read and written directly only by the constructor and a few
        /// helpers; all other writes go through the properties so events fire.
        /// </summary>
        private String ActualInECUSoftwareNameValue;
        private String ActualInECUSCSoftwareNameValue;
        private String ActualInECULoaderNameValue;
        private String ActualInECUHardwareNameValue;
        private String ActualInECUProjectNameValue;
        private String ActualInECUPartNoNameValue;
        private String ActualInECURelativePartNoNameValue;
        /// <summary>
        /// Rebuilt by the ActualInECUDataSetName setter through GetFileOpenFilter.
        /// </summary>
        private String FileOpenFilterValue;
        private String FileOpenFilterSoftwareValue;
        /// <summary>
        /// The constructor does not set this field, so it stays an empty string until
        /// CheckRequestedSCSoftware first assigns a filter.
        /// </summary>
        private String FileOpenFilterSCSoftwareValue = string.Empty;
        private String FileOpenFilterLoaderValue;

        //Selected 
        private String SelectedDataSetNameValue;
        private String SelectedDataSetFileValue;
        private String SelectedDataSetContentValue;
        private bool SelectedDataSetIsPrototypValue;
        private bool SelectedDataSetContentIsValidValue;
        private bool SelectedDataSetIsInECUValue;
        /// <summary>
        /// Backing field of ForcedFullDownload; read by CheckLoadListCompleted through the
        /// property.
        /// </summary>
        private bool forcedFullDownloadValue;

        //Requested
        private String RequestedHardwareNameValue;

        private String RequestedSoftwareNameValue;
        private String RequestedSoftwareFileValue;
        private String RequestedSoftwareContentValue;
        private bool RequestedSoftwareContentIsValidValue;
        private bool RequestedSoftwareIsInECUValue;
        private bool RequestedSoftwareUserSelectionNeededValue;

        private String RequestedSCSoftwareNameValue;
        private String RequestedSCSoftwareFileValue;
        private String RequestedSCSoftwareContentValue;
        private bool RequestedSCSoftwareContentIsValidValue;
        private bool RequestedSCSoftwareIsInECUValue;
        private bool RequestedSCSoftwareUserSelectionNeededValue;

        private String RequestedLoaderNameValue;
        private String RequestedLoaderFileValue;
        private String RequestedLoaderContentValue;
        private bool RequestedLoaderContentIsValidValue;
        private bool RequestedLoaderIsInECUValue;
        private bool RequestedLoaderUserSelectionNeededValue;

        //Summary
        private bool LoadListReadyValue;
        /// <summary>
        /// Summary fields are written only through their properties by CheckLoadListCompleted,
        /// apart from the constructor's initial false values.
        /// </summary>
        private bool LoadLoaderValue;
        private bool LoadSoftwareValue;
        private bool LoadSCSoftwareValue;
        private bool LoadDataSetValue;
        private bool WarningHardwareCheckValue;
        private bool WarningProjektCheckValue;
        private bool WarningPartNoCheckValue;
        private bool WarningPrototypCheckValue;
        #endregion

    }
}
