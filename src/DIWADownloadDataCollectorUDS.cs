/*
 * Holds the bindable state for picking a data set hex file and working out which software and
 * loader files must be downloaded with it, judged against what the ECU currently reports. Setting
 * SelectedDataSetFile drives the main path: it reads the file, marks it valid, prototype or
 * already in the ECU, then derives the requested hardware, software and loader.
 * CheckLoadListCompleted turns those results into the Load* flags, the warnings and LoadListReady.
 * The checks read the ActualInECU* values at the moment they run, and changing those values
 * afterwards does not rerun them. Setting RequestedSoftwareFile, RequestedLoaderFile or
 * ForcedFullDownload reruns CheckLoadListCompleted. The string "n.a." marks every value that is
 * not known.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

using VDT.BasicApplicationLayer.Settings;
using VDT.ApplicationFramework;

namespace CallaRel.Pages
{
    /// <summary>
    /// Each public property raises PropertyChanged with its own name; most setters only do so when
    /// the value really changes, while SelectedDataSetFile always reruns its whole chain.
    /// </summary>
    public class DIWADownloadDataCollectorUDS : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Field initializers, including NotAvailable, have already run when this body starts, so
        /// every assignment below stores the "n.a." marker rather than null.
        /// </summary>
        public DIWADownloadDataCollectorUDS()
        {
            ActualInECUSoftwareNameValue = NotAvailable;
            ActualInECULoaderNameValue = NotAvailable;
            ActualInECUHardwareNameValue = NotAvailable;
            ActualInECUProjectNameValue = NotAvailable;
            ActualInECUPartNoNameValue = NotAvailable;
            ActualInECURelativePartNoNameValue = NotAvailable;
            ActualInECUDataSetNameValue = NotAvailable;
            ActualInECUEOLconfiguredValue = NotAvailable;
            // Until ActualInECUDataSetName is set and GetFileOpenFilter builds a narrower list,
            // the data set dialog offers only plain hex files.
            FileOpenFilterValue = "Hex-File (*.hex)|*.hex";
            // The software and loader dialogs start with the same placeholder pattern that
            // CheckRequestedSoftware and CheckRequestedLoader reset to before they look for real
            // files.
            FileOpenFilterSoftwareValue = "n.a (*.n.a.)|*.n.a.";
            FileOpenFilterLoaderValue = "n.a (*.n.a.)|*.n.a.";

            SelectedDataSetNameValue = NotAvailable;
            SelectedDataSetFileValue = NotAvailable;
            SelectedDataSetContentValue = NotAvailable;
            SelectedDataSetInfoValue = NotAvailable;
            SelectedDataSetEngineInfoValue = NotAvailable;
            SelectedDataSetVehicleInfoValue = NotAvailable;
            SelectedDataSetIsPrototypValue = false;
            SelectedDataSetContentIsValidValue = false;
            SelectedDataSetIsInECUValue = false;


            // The Requested* values stay unknown until a data set is selected, because only the
            // SelectedDataSetFile chain recomputes them.
            RequestedHardwareNameValue = NotAvailable;
            RequestedSoftwareNameValue = NotAvailable;
            RequestedSoftwareFileValue = NotAvailable;
            RequestedSoftwareContentValue = NotAvailable;
            RequestedSoftwareContentIsValidValue = false;
            RequestedSoftwareIsInECUValue = false;
            RequestedSoftwareUserSelectionNeededValue = false;
            RequestedLoaderNameValue = NotAvailable;
            RequestedLoaderFileValue = NotAvailable;
            RequestedLoaderContentValue = NotAvailable;
            RequestedLoaderContentIsValidValue = false;
            RequestedLoaderIsInECUValue = false;
            RequestedLoaderUserSelectionNeededValue = false;

            // Nothing is planned for download until CheckLoadListCompleted has run at least once.
            LoadListReadyValue = false;
            LoadLoaderValue = false;
            LoadSoftwareValue = false;
            LoadDataSetValue = false;           

            WarningHardwareCheckValue = false;
            WarningProjektCheckValue = false;
            WarningPartNoCheckValue = false;
            WarningPrototypCheckValue = false;

            // A forced full download starts off, and the option starts enabled;
            // CheckLoadListCompleted recomputes whether it is enabled.
            forcedFullDownloadValue = false;
            forecdFullDownloadEnabledValue = true;
        }
        /// <summary>
        /// Property names are passed as literal strings, so a renamed property needs its string
        /// changed too, or bindings stop updating; the null check skips raising when nobody has
        /// subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Unknown values are recognised by comparing against this text, for example in
        /// GetFileOpenFilter and CheckLoaderIsUDS, so every reset must use this same string.
        /// </summary>
        private string NotAvailable = "n.a.";
        private string ActualInECUDataSetNameValue = string.Empty;
        /// <summary>
        /// Gets or sets ActualInECUDataSetName
        /// </summary>
        public string ActualInECUDataSetName
        {
            get { return ActualInECUDataSetNameValue; }
            set
            {
                // Besides storing the name, the setter derives the part number, the relevant part
                // number and the relevant project from it and then rebuilds FileOpenFilter. That
                // order matters, because GetFileOpenFilter reads the two relevant values.
                // ActualInECUHardwareName is not derived here, so it must already be set for the
                // filter to include hardware.
                if (value != ActualInECUDataSetNameValue)
                {
                    ActualInECUDataSetNameValue = value;
                    this.ActualInECUPartNoName = DownloadHelpers.GetPartNo(value);
                    this.ActualInECURelativePartNoName = DownloadHelpers.GetRelevantPartNo(value); //relevant Partno   
                    this.ActualInECURelevantProjectName = DownloadHelpers.GetRelevantProjectIdent(value);
                    this.FileOpenFilter = this.GetFileOpenFilter();
                    this.NotifyPropertyChanged("ActualInECUDataSetName");
                }
            }
        }

        /// <summary>
        /// This is the software name the ECU reports; CheckRequestedSoftware compares it with names
        /// found on disk and may adopt it as the requested software.
        /// </summary>
        private string ActualInECUSoftwareNameValue = string.Empty;
        /// <summary>
        /// Gets or sets ActualInECUSoftwareName
        /// </summary>
        public string ActualInECUSoftwareName
        {
            get { return ActualInECUSoftwareNameValue; }
            set
            {
                if (value != ActualInECUSoftwareNameValue)
                {
                    ActualInECUSoftwareNameValue = value;
                    this.NotifyPropertyChanged("ActualInECUSoftwareName");
                }
            }
        }

        /// <summary>
        /// The ECU's EOL value is stored and published here; nothing in this class reads it.
        /// </summary>
        private string ActualInECUEOLconfiguredValue = string.Empty;
        /// <summary>
        /// Gets or sets ActualInECUEOLconfigured
        /// </summary>
        public string ActualInECUEOLconfigured
        {
            get { return ActualInECUEOLconfiguredValue; }
            set
            {
                if (value != ActualInECUEOLconfiguredValue)
                {
                    ActualInECUEOLconfiguredValue = value;
                    this.NotifyPropertyChanged("ActualInECUEOLconfigured");
                }
            }
        }

        /// <summary>
        /// This is the loader name the ECU reports; CheckRequestedLoader counts the requested
        /// loader as present when it appears anywhere inside this text.
        /// </summary>
        private string ActualInECULoaderNameValue = string.Empty;
        /// <summary>
        /// Gets or sets ActualInECULoaderName
        /// </summary>
        public string ActualInECULoaderName
        {
            get { return ActualInECULoaderNameValue; }
            set
            {
                if (value != ActualInECULoaderNameValue)
                {
                    ActualInECULoaderNameValue = value;
                    this.NotifyPropertyChanged("ActualInECULoaderName");
                }
            }
        }

        /// <summary>
        /// The hardware the ECU reports; when RequestedHardwareName differs from it,
        /// CheckLoadListCompleted raises the hardware warning and skips every other check.
        /// </summary>
        private string ActualInECUHardwareNameValue = string.Empty;
        /// <summary>
        /// Gets or sets ActualInECUHardwareName
        /// </summary>
        public string ActualInECUHardwareName
        {
            get { return ActualInECUHardwareNameValue; }
            set
            {
                if (value != ActualInECUHardwareNameValue)
                {
                    ActualInECUHardwareNameValue = value;
                    this.NotifyPropertyChanged("ActualInECUHardwareName");
                }
            }
        }

        /// <summary>
        /// The field name differs from its property. CheckLoadListCompleted reads this field
        /// directly when it compares against the project taken from the selected data set.
        /// </summary>
        private string ActualInECUProjectNameValue = string.Empty;
        /// <summary>
        /// Gets or sets ActualInECURelevantProjectName
        /// </summary>
        public string ActualInECURelevantProjectName
        {
            get { return ActualInECUProjectNameValue; }
            set
            {
                if (value != ActualInECUProjectNameValue)
                {
                    ActualInECUProjectNameValue = value;
                    this.NotifyPropertyChanged("ActualInECURelevantProjectName");
                }
            }
        }

        /// <summary>
        /// This is filled from the ECU data set name by the ActualInECUDataSetName setter; it is
        /// not set anywhere else in this class.
        /// </summary>
        private string ActualInECUPartNoNameValue = string.Empty;
        /// <summary>
        /// Gets or sets ActualInECUPartNoName
        /// </summary>
        public string ActualInECUPartNoName
        {
            get { return ActualInECUPartNoNameValue; }
            set
            {
                if (value != ActualInECUPartNoNameValue)
                {
                    ActualInECUPartNoNameValue = value;
                    this.NotifyPropertyChanged("ActualInECUPartNoName");
                }
            }
        }

        /// <summary>
        /// This value comes from GetRelevantPartNo on the ECU data set name. It joins the part
        /// number file filter and is compared with the selected data set's relevant part number.
        /// </summary>
        private string ActualInECURelativePartNoNameValue = string.Empty;
        /// <summary>
        /// Gets or sets ActualInECURelativePartNoName
        /// </summary>
        public string ActualInECURelativePartNoName
        {
            get { return ActualInECURelativePartNoNameValue; }
            set
            {
                if (value != ActualInECURelativePartNoNameValue)
                {
                    ActualInECURelativePartNoNameValue = value;
                    this.NotifyPropertyChanged("ActualInECURelativePartNoName");
                }
            }
        }


        /// <summary>
        /// The text uses the file dialog filter format of alternating description and pattern
        /// separated by "|", so every entry must keep that pairing.
        /// </summary>
        private string FileOpenFilterValue = string.Empty;
        /// <summary>
        /// Gets or sets FileOpenFilter
        /// </summary>
        public string FileOpenFilter
        {
            get { return FileOpenFilterValue; }
            set
            {
                if (value != FileOpenFilterValue)
                {
                    FileOpenFilterValue = value;
                    this.NotifyPropertyChanged("FileOpenFilter");
                }
            }
        }
        /// <summary>
        /// CheckRequestedSoftware sets this to a pattern built from the requested software base
        /// name, so the user can pick a software file by hand.
        /// </summary>
        private string FileOpenFilterSoftwareValue = string.Empty;
        /// <summary>
        /// Gets or sets FileOpenFilterSoftware
        /// </summary>
        public string FileOpenFilterSoftware
        {
            get { return FileOpenFilterSoftwareValue; }
            set
            {
                if (value != FileOpenFilterSoftwareValue)
                {
                    FileOpenFilterSoftwareValue = value;
                    this.NotifyPropertyChanged("FileOpenFilterSoftware");
                }
            }
        }

        /// <summary>
        /// CheckRequestedLoader sets this to the exact requested loader file name, so a manual pick
        /// is limited to that one name.
        /// </summary>
        private string FileOpenFilterLoaderValue = string.Empty;
        /// <summary>
        /// Gets or sets FileOpenFilterLoader
        /// </summary>
        public string FileOpenFilterLoader
        {
            get { return FileOpenFilterLoaderValue; }
            set
            {
                if (value != FileOpenFilterLoaderValue)
                {
                    FileOpenFilterLoaderValue = value;
                    this.NotifyPropertyChanged("FileOpenFilterLoader");
                }
            }
        }

        /// <summary>
        /// This is the selected file name without folder and extension; the software base name, the
        /// hardware, the project and the relevant part number are all parsed from it.
        /// </summary>
        private string SelectedDataSetNameValue = string.Empty;
        /// <summary>
        /// Gets or sets SelectedDataSetName
        /// </summary>
        public string SelectedDataSetName
        {
            get { return SelectedDataSetNameValue; }
            set
            {
                if (value != SelectedDataSetNameValue)
                {
                    SelectedDataSetNameValue = value;
                    this.NotifyPropertyChanged("SelectedDataSetName");
                }
            }
        }
        /// <summary>
        /// This is text read from the selected data set file by GetDataSetInfo; it is refreshed
        /// only when CheckRequestedSoftware gets past parsing the software name.
        /// </summary>
        private string SelectedDataSetInfoValue = string.Empty;
        /// <summary>
        /// Gets or sets SelectedDataSetInfo
        /// </summary>
        public string SelectedDataSetInfo
        {
            get { return SelectedDataSetInfoValue; }
            set
            {
                if (value != SelectedDataSetInfoValue)
                {
                    SelectedDataSetInfoValue = value;
                    this.NotifyPropertyChanged("SelectedDataSetInfo");
                }
            }
        }
        /// <summary>
        /// This is engine text read from the data set file by GetDataSetEngineInfo; it is refreshed
        /// under the same conditions as SelectedDataSetInfo.
        /// </summary>
        private string SelectedDataSetEngineInfoValue = string.Empty;
        /// <summary>
        /// Gets or sets SelectedDataSetEngineInfo
        /// </summary>
        public string SelectedDataSetEngineInfo
        {
            get { return SelectedDataSetEngineInfoValue; }
            set
            {
                if (value != SelectedDataSetEngineInfoValue)
                {
                    SelectedDataSetEngineInfoValue = value;
                    this.NotifyPropertyChanged("SelectedDataSetEngineInfo");
                }
            }
        }
        /// <summary>
        /// This is vehicle text read from the data set file by GetDataSetVehicleInfo; it is
        /// refreshed under the same conditions as SelectedDataSetInfo.
        /// </summary>
        private string SelectedDataSetVehicleInfoValue = string.Empty;
        /// <summary>
        /// Gets or sets SelectedDataSetVehicleInfo
        /// </summary>
        public string SelectedDataSetVehicleInfo
        {
            get { return SelectedDataSetVehicleInfoValue; }
            set
            {
                if (value != SelectedDataSetVehicleInfoValue)
                {
                    SelectedDataSetVehicleInfoValue = value;
                    this.NotifyPropertyChanged("SelectedDataSetVehicleInfo");
                }
            }
        }
        /// <summary>
        /// Assigning a path here starts the whole evaluation. This setter has no equality check, so
        /// assigning the same path again rereads the file and reruns every check.
        /// </summary>
        private string SelectedDataSetFileValue = string.Empty;
        /// <summary>
        /// Gets or sets SelectedDataSetFile
        /// </summary>
        public string SelectedDataSetFile
        {
            get
            {
                return this.SelectedDataSetFileValue;
            }
            set
            {
                this.SelectedDataSetFileValue = value;
                // The derived flags are cleared first, so a file that yields no content leaves
                // them false instead of keeping the previous selection's results.
                this.LoadListReady = false;
                this.SelectedDataSetContentIsValid = false;
                this.SelectedDataSetIsPrototyp = false;
                this.SelectedDataSetIsInECU = false;

                this.SelectedDataSetName = Path.GetFileNameWithoutExtension(value);
                // An empty result counts as unusable content. Only non-empty content marks the
                // selection valid and enables the prototype and in-ECU checks.
                this.SelectedDataSetContent = DownloadHelper.GetHexContentFromFile(value, true);
                if (this.SelectedDataSetContent != "")
                {
                    this.SelectedDataSetContentIsValid = true;

                    // The part number for the prototype check is taken from the full path passed
                    // in, not from SelectedDataSetName.
                    string tmpPartNoFromFile = DownloadHelpers.GetPartNo(value);
                    this.SelectedDataSetIsPrototyp = DownloadHelpers.CheckPrototypDataSet(tmpPartNoFromFile);
                    // The match is an exact, case-sensitive string comparison; for example a file
                    // "X-1.hex" counts as in the ECU only when ActualInECUDataSetName is exactly
                    // "X-1".
                    if (this.SelectedDataSetName == this.ActualInECUDataSetName)
                    {
                        this.SelectedDataSetIsInECU = true;
                    }
                    else
                    {
                        this.SelectedDataSetIsInECU = false;
                    }
                }

                // Hardware and software come before the loader, because CheckRequestedLoader
                // passes RequestedSoftwareName to GetRequestedLoaderString. The second software
                // pass runs with RequestedLoaderIsInECU already set for this selection, which its
                // last branch reads. CheckLoadListCompleted comes last because it reads all of
                // these results.
                this.CheckRequestedHardware();
                this.CheckRequestedSoftware();
                this.CheckRequestedLoader();
                this.CheckRequestedSoftware();
                this.CheckLoadListCompleted();
                this.NotifyPropertyChanged("SelectedDataSetFile");
            }
        }
        /// <summary>
        /// This holds whatever the hex reader returned for the data set; an empty string is what
        /// makes SelectedDataSetContentIsValid false.
        /// </summary>
        private string SelectedDataSetContentValue = string.Empty;
        /// <summary>
        /// Gets or sets SelectedDataSetContent
        /// </summary>
        public string SelectedDataSetContent
        {
            get { return SelectedDataSetContentValue; }
            set
            {
                if (value != SelectedDataSetContentValue)
                {
                    SelectedDataSetContentValue = value;
                    this.NotifyPropertyChanged("SelectedDataSetContent");
                }
            }
        }
        /// <summary>
        /// This is set from CheckPrototypDataSet on the file's part number; when true,
        /// CheckLoadListCompleted raises WarningPrototypCheck without blocking the download.
        /// </summary>
        private bool SelectedDataSetIsPrototypValue = false;
        /// <summary>
        /// Gets or sets SelectedDataSetIsPrototyp
        /// </summary>
        public bool SelectedDataSetIsPrototyp
        {
            get { return SelectedDataSetIsPrototypValue; }
            set
            {
                if (value != SelectedDataSetIsPrototypValue)
                {
                    SelectedDataSetIsPrototypValue = value;
                    this.NotifyPropertyChanged("SelectedDataSetIsPrototyp");
                }
            }
        }
        private bool SelectedDataSetContentIsValidValue = false;
        /// <summary>
        /// Gets or sets SelectedDataSetContentIsValid
        /// </summary>
        public bool SelectedDataSetContentIsValid
        {
            get { return SelectedDataSetContentIsValidValue; }
            set
            {
                if (value != SelectedDataSetContentIsValidValue)
                {
                    SelectedDataSetContentIsValidValue = value;
                    this.NotifyPropertyChanged("SelectedDataSetContentIsValid");
                }
            }
        }

        private bool SelectedDataSetIsInECUValue = false;
        /// <summary>
        /// Gets or sets SelectedDataSetIsInECU
        /// </summary>
        public bool SelectedDataSetIsInECU
        {
            get { return SelectedDataSetIsInECUValue; }
            set
            {
                if (value != SelectedDataSetIsInECUValue)
                {
                    SelectedDataSetIsInECUValue = value;
                    this.NotifyPropertyChanged("SelectedDataSetIsInECU");
                }
            }
        }

        /// <summary>
        /// This is derived from the selected data set name by CheckRequestedHardware; both sides
        /// start as "n.a.", so they compare equal before anything is known.
        /// </summary>
        private string RequestedHardwareNameValue = string.Empty;
        /// <summary>
        /// Gets or sets RequestedHardwareName
        /// </summary>
        public string RequestedHardwareName
        {
            get { return RequestedHardwareNameValue; }
            set
            {
                if (value != RequestedHardwareNameValue)
                {
                    RequestedHardwareNameValue = value;
                    this.NotifyPropertyChanged("RequestedHardwareName");
                }
            }
        }

        /// <summary>
        /// CheckRequestedSoftware sets this to the base name plus the highest version letter found
        /// on disk, or to the ECU's name when that has a later letter.
        /// </summary>
        private string RequestedSoftwareNameValue = string.Empty;
        /// <summary>
        /// Gets or sets RequestedSoftwareName
        /// </summary>
        public string RequestedSoftwareName
        {
            get { return RequestedSoftwareNameValue; }
            set
            {
                if (value != RequestedSoftwareNameValue)
                {
                    RequestedSoftwareNameValue = value;
                    this.NotifyPropertyChanged("RequestedSoftwareName");
                }
            }
        }

        /// <summary>
        /// Assigning a path reads the software content and then recomputes the load list. Thanks to
        /// the equality check, assigning the same path again neither rereads the file nor reruns
        /// the checks.
        /// </summary>
        private string RequestedSoftwareFileValue = string.Empty;
        /// <summary>
        /// Gets or sets RequestedSoftwareFile
        /// </summary>
        public string RequestedSoftwareFile
        {
            get { return RequestedSoftwareFileValue; }
            set
            {
                if (value != RequestedSoftwareFileValue)
                {
                    RequestedSoftwareFileValue = value;
                    // File.Exists is false for the "n.a." marker, so a reset marks the content
                    // invalid without reading anything; RequestedSoftwareContent itself is left as
                    // it was.
                    if (File.Exists(value))
                    {
                        // Unlike the data set and loader reads, this call also gets the selected
                        // data set path.
                        this.RequestedSoftwareContent = DownloadHelper.GetHexContentFromFile(value, this.SelectedDataSetFile, true);
                        // An existing file whose content comes back empty asks the user to choose
                        // a file, while non-empty content marks it valid and clears that request.
                        if (this.RequestedSoftwareContent == "")
                        {
                            this.RequestedSoftwareUserSelectionNeeded = true;
                            this.RequestedSoftwareContentIsValid = false;
                        }
                        else
                        {
                            this.RequestedSoftwareUserSelectionNeeded = false;
                            this.RequestedSoftwareContentIsValid = true;
                        }
                    }
                    else
                    {
                        this.RequestedSoftwareContentIsValid = false;
                    }
                    // The load list is recomputed on every change, so a file the user picks in the
                    // dialog can complete a list that was not ready.
                    this.CheckLoadListCompleted();
                    this.NotifyPropertyChanged("RequestedSoftwareFile");
                }
            }
        }
        private string RequestedSoftwareContentValue = string.Empty;
        /// <summary>
        /// Gets or sets RequestedSoftwareContent
        /// </summary>
        public string RequestedSoftwareContent
        {
            get { return RequestedSoftwareContentValue; }
            set
            {
                if (value != RequestedSoftwareContentValue)
                {
                    RequestedSoftwareContentValue = value;
                    this.NotifyPropertyChanged("RequestedSoftwareContent");
                }
            }
        }

        /// <summary>
        /// This is true only after a non-empty read of RequestedSoftwareFile. It is one of the
        /// conditions in every load list case that includes software.
        /// </summary>
        private bool RequestedSoftwareContentIsValidValue = false;
        /// <summary>
        /// Gets or sets RequestedSoftwareContentIsValid
        /// </summary>
        public bool RequestedSoftwareContentIsValid
        {
            get { return RequestedSoftwareContentIsValidValue; }
            set
            {
                if (value != RequestedSoftwareContentIsValidValue)
                {
                    RequestedSoftwareContentIsValidValue = value;
                    this.NotifyPropertyChanged("RequestedSoftwareContentIsValid");
                }
            }
        }

        /// <summary>
        /// This is true only when RequestedSoftwareName equals ActualInECUSoftwareName exactly; it
        /// decides which load list case applies.
        /// </summary>
        private bool RequestedSoftwareIsInECUValue = false;
        /// <summary>
        /// Gets or sets RequestedSoftwareIsInECU
        /// </summary>
        public bool RequestedSoftwareIsInECU
        {
            get { return RequestedSoftwareIsInECUValue; }
            set
            {
                if (value != RequestedSoftwareIsInECUValue)
                {
                    RequestedSoftwareIsInECUValue = value;
                    this.NotifyPropertyChanged("RequestedSoftwareIsInECU");
                }
            }
        }

        /// <summary>
        /// This is raised when no software file is found in any of the three folders, when the file
        /// reads empty, or when a forced full download lacks valid software content.
        /// </summary>
        private bool RequestedSoftwareUserSelectionNeededValue = false;
        /// <summary>
        /// Gets or sets RequestedSoftwareUserSelectionNeeded
        /// </summary>
        public bool RequestedSoftwareUserSelectionNeeded
        {
            get { return RequestedSoftwareUserSelectionNeededValue; }
            set
            {
                if (value != RequestedSoftwareUserSelectionNeededValue)
                {
                    RequestedSoftwareUserSelectionNeededValue = value;
                    this.NotifyPropertyChanged("RequestedSoftwareUserSelectionNeeded");
                }
            }
        }
        /// <summary>
        /// This is the loader name from GetRequestedLoaderString, or "n.a." when none could be
        /// found; CheckLoaderIsUDS inspects it.
        /// </summary>
        private string RequestedLoaderNameValue = string.Empty;
        /// <summary>
        /// Gets or sets RequestedLoaderName
        /// </summary>
        public string RequestedLoaderName
        {
            get { return RequestedLoaderNameValue; }
            set
            {
                if (value != RequestedLoaderNameValue)
                {
                    RequestedLoaderNameValue = value;
                    this.NotifyPropertyChanged("RequestedLoaderName");
                }
            }
        }

        /// <summary>
        /// This setter behaves like RequestedSoftwareFile: it reads the loader hex when the path
        /// exists, sets the validity and user-choice flags, then recomputes the load list.
        /// </summary>
        private string RequestedLoaderFileValue = string.Empty;
        /// <summary>
        /// Gets or sets RequestedLoaderFile
        /// </summary>
        public string RequestedLoaderFile
        {
            get { return RequestedLoaderFileValue; }
            set
            {
                if (value != RequestedLoaderFileValue)
                {
                    RequestedLoaderFileValue = value;
                    if (File.Exists(value))
                    {
                        // The loader read passes only the loader path, without the data set path.
                        this.RequestedLoaderContent = DownloadHelper.GetHexContentFromFile(value, true);
                        if (this.RequestedLoaderContent == "")
                        {
                            this.RequestedLoaderUserSelectionNeeded = true;
                            this.RequestedLoaderContentIsValid = false;
                        }
                        else
                        {
                            this.RequestedLoaderUserSelectionNeeded = false;
                            this.RequestedLoaderContentIsValid = true;
                        }
                    }
                    else
                    {
                        this.RequestedLoaderContentIsValid = false;

                    }
                    this.CheckLoadListCompleted();
                    this.NotifyPropertyChanged("RequestedLoaderFile");

                }
            }
        }
        /// <summary>
        /// This holds the loader content as returned by the hex reader; empty means the file could
        /// not be used.
        /// </summary>
        private string RequestedLoaderContentValue = string.Empty;
        /// <summary>
        /// Gets or sets RequestedLoaderContent
        /// </summary>
        public string RequestedLoaderContent
        {
            get { return RequestedLoaderContentValue; }
            set
            {
                if (value != RequestedLoaderContentValue)
                {
                    RequestedLoaderContentValue = value;
                    this.NotifyPropertyChanged("RequestedLoaderContent");
                }
            }
        }

        /// <summary>
        /// This is required for the full download case and for a forced full download; the other
        /// cases do not need it.
        /// </summary>
        private bool RequestedLoaderContentIsValidValue = false;
        /// <summary>
        /// Gets or sets RequestedLoaderContentIsValid
        /// </summary>
        public bool RequestedLoaderContentIsValid
        {
            get { return RequestedLoaderContentIsValidValue; }
            set
            {
                if (value != RequestedLoaderContentIsValidValue)
                {
                    RequestedLoaderContentIsValidValue = value;
                    this.NotifyPropertyChanged("RequestedLoaderContentIsValid");
                }
            }
        }

        /// <summary>
        /// This is set by a substring match against the ECU's loader name, not an equality test, so
        /// extra text around the name in the ECU still counts as a match.
        /// </summary>
        private bool RequestedLoaderIsInECUValue = false;
        /// <summary>
        /// Gets or sets RequestedLoaderIsInECU
        /// </summary>
        public bool RequestedLoaderIsInECU
        {
            get { return RequestedLoaderIsInECUValue; }
            set
            {
                if (value != RequestedLoaderIsInECUValue)
                {
                    RequestedLoaderIsInECUValue = value;
                    this.NotifyPropertyChanged("RequestedLoaderIsInECU");
                }
            }
        }

        /// <summary>
        /// This is raised when the loader file is missing everywhere and the loader is not in the
        /// ECU, when it reads empty, or when a forced full download lacks valid loader content.
        /// </summary>
        private bool RequestedLoaderUserSelectionNeededValue = false;
        /// <summary>
        /// Gets or sets RequestedLoaderUserSelectionNeeded
        /// </summary>
        public bool RequestedLoaderUserSelectionNeeded
        {
            get { return RequestedLoaderUserSelectionNeededValue; }
            set
            {
                if (value != RequestedLoaderUserSelectionNeededValue)
                {
                    RequestedLoaderUserSelectionNeededValue = value;
                    this.NotifyPropertyChanged("RequestedLoaderUserSelectionNeeded");
                }
            }
        }
        /// <summary>
        /// This is true only when CheckLoadListCompleted finds a combination whose parts all have
        /// valid content and the loader passes CheckLoaderIsUDS.
        /// </summary>
        private bool LoadListReadyValue = false;
        /// <summary>
        /// Gets or sets LoadListReady
        /// </summary>
        public bool LoadListReady
        {
            get
            {
                return LoadListReadyValue;
            }
            set
            {
                if (value != LoadListReadyValue)
                {
                    LoadListReadyValue = value;
                    this.NotifyPropertyChanged("LoadListReady");
                }
            }
        }
        /// <summary>
        /// Together with LoadSoftware and LoadDataSet, this says which parts go into the download;
        /// only CheckLoadListCompleted sets them.
        /// </summary>
        private bool LoadLoaderValue = false;
        /// <summary>
        /// Gets or sets LoadLoader
        /// </summary>
        public bool LoadLoader
        {
            get { return LoadLoaderValue; }
            set
            {
                if (value != LoadLoaderValue)
                {
                    LoadLoaderValue = value;
                    this.NotifyPropertyChanged("LoadLoader");
                }
            }
        }
        private bool LoadSoftwareValue = false;
        /// <summary>
        /// Gets or sets LoadSoftware
        /// </summary>
        public bool LoadSoftware
        {
            get { return LoadSoftwareValue; }
            set
            {
                if (value != LoadSoftwareValue)
                {
                    LoadSoftwareValue = value;
                    this.NotifyPropertyChanged("LoadSoftware");
                }
            }
        }
        private bool LoadDataSetValue = false;
        /// <summary>
        /// Gets or sets LoadDataSet
        /// </summary>
        public bool LoadDataSet
        {
            get { return LoadDataSetValue; }
            set
            {
                if (value != LoadDataSetValue)
                {
                    LoadDataSetValue = value;
                    this.NotifyPropertyChanged("LoadDataSet");
                }
            }
        }
        /// <summary>
        /// This is set when the hardware derived from the data set name differs from the ECU's; the
        /// project, part number and prototype warnings are then not evaluated.
        /// </summary>
        private bool WarningHardwareCheckValue = false;
        /// <summary>
        /// Gets or sets WarningHardwareCheck
        /// </summary>
        public bool WarningHardwareCheck
        {
            get { return WarningHardwareCheckValue; }
            set
            {
                if (value != WarningHardwareCheckValue)
                {
                    WarningHardwareCheckValue = value;
                    this.NotifyPropertyChanged("WarningHardwareCheck");
                }
            }
        }
        /// <summary>
        /// This is set when the project taken from the selected data set name differs from the
        /// ECU's relevant project; it does not block LoadListReady.
        /// </summary>
        private bool WarningProjektCheckValue = false;
        /// <summary>
        /// Gets or sets WarningProjektCheck
        /// </summary>
        public bool WarningProjektCheck
        {
            get { return WarningProjektCheckValue; }
            set
            {
                if (value != WarningProjektCheckValue)
                {
                    WarningProjektCheckValue = value;
                    this.NotifyPropertyChanged("WarningProjektCheck");
                }
            }
        }
        /// <summary>
        /// This is set when the relevant part number of the selected data set differs from the
        /// ECU's; it does not block LoadListReady.
        /// </summary>
        private bool WarningPartNoCheckValue = false;
        /// <summary>
        /// Gets or sets WarningPartNoCheck
        /// </summary>
        public bool WarningPartNoCheck
        {
            get { return WarningPartNoCheckValue; }
            set
            {
                if (value != WarningPartNoCheckValue)
                {
                    WarningPartNoCheckValue = value;
                    this.NotifyPropertyChanged("WarningPartNoCheck");
                }
            }
        }

        private bool WarningPrototypCheckValue = false;
        /// <summary>
        /// Gets or sets WarningPrototypCheck
        /// </summary>
        public bool WarningPrototypCheck
        {
            get { return WarningPrototypCheckValue; }
            set
            {
                if (value != WarningPrototypCheckValue)
                {
                    WarningPrototypCheckValue = value;
                    this.NotifyPropertyChanged("WarningPrototypCheck");
                }
            }
        }
        /// <summary>
        /// Unlike the other warnings this one is not reset at the start of CheckLoadListCompleted,
        /// but it is assigned at that method's end on every run.
        /// </summary>
        private bool WarningLoaderCheckValue = false;
        /// <summary>
        /// Gets or sets WarningLoaderCheck
        /// </summary>
        public bool WarningLoaderCheck
        {
            get { return WarningLoaderCheckValue; }
            set
            {
                if (value != WarningLoaderCheckValue)
                {
                    WarningLoaderCheckValue = value;
                    this.NotifyPropertyChanged("WarningLoaderCheck");
                }
            }
        }

        /// <summary>
        /// Changing this flag reruns CheckLoadListCompleted at once, so the Load* flags and
        /// LoadListReady follow the toggle immediately.
        /// </summary>
        private bool forcedFullDownloadValue = false;
        /// <summary>
        /// Gets or sets ForcedFullDownload
        /// </summary>
        public bool ForcedFullDownload
        {
            get { return forcedFullDownloadValue; }
            set
            {
                if (value != forcedFullDownloadValue)
                {
                    forcedFullDownloadValue = value;                    
                    this.CheckLoadListCompleted();
                    this.NotifyPropertyChanged("ForcedFullDownload");


                }
            }
        }

        /// <summary>
        /// This is recomputed by CheckLoadListCompleted. It is false only when the hardware matches
        /// and neither the requested loader nor the requested software is in the ECU, which is the
        /// case where the first load list case already requires all three parts.
        /// </summary>
        private bool forecdFullDownloadEnabledValue = true;
        /// <summary>
        /// Gets or sets ForecdFullDownloadEnabled
        /// </summary>
        public bool ForecdFullDownloadEnabled
        {
            get { return forecdFullDownloadEnabledValue; }
            set
            {
                if (value != forecdFullDownloadEnabledValue)
                {
                    forecdFullDownloadEnabledValue = value;
                    this.NotifyPropertyChanged("ForecdFullDownloadEnabled");
                }
            }
        }

        #region Methods 

        /// <summary>
        /// Filters are built from most to least specific, and each entry is added only when its
        /// parts are known. For example, hardware "H1", project "P2" and relevant part number "123"
        /// give "Part No Filter|H1-P2*123*.hex|Project Filter|H1-P2*.hex|Hardware
        /// Filter|H1-*.hex|Hex-File (*.hex)|*.hex".
        /// </summary>
        private string GetFileOpenFilter()
        {
            try
            {

                string Hardware = "";
                string Project = "";
                // Unknown parts keep the "n.a." marker, so the later checks only need to compare
                // against it.
                if (ActualInECUHardwareName != NotAvailable)
                {
                    Hardware = ActualInECUHardwareName;
                }
                else
                {
                    Hardware = NotAvailable;
                }
                // A known project gets a leading dash, so hardware and project join as
                // "hardware-project" in the patterns.
                if (ActualInECURelevantProjectName != NotAvailable)
                {
                    Project = "-" + ActualInECURelevantProjectName;
                }
                else
                {
                    Project = NotAvailable;
                }
                string FileOpenFilter = "";
                // The part number filter needs all three parts, and the project filter needs
                // hardware and project.
                if ((Hardware != NotAvailable) && (Project != NotAvailable) && (ActualInECURelativePartNoName != NotAvailable))
                {
                    FileOpenFilter = "Part No Filter|" + Hardware + Project + "*" + ActualInECURelativePartNoName + "*.hex";
                }
                if ((Hardware != NotAvailable) && (Project != NotAvailable))
                {
                    // A "|" separator is added only between entries, because a filter string must
                    // not start with an empty pair.
                    if (FileOpenFilter != "")
                    {
                        FileOpenFilter += "|";
                    }
                    FileOpenFilter += "Project Filter|" + Hardware + Project + "*.hex";
                }
                if (Hardware != NotAvailable)
                {
                    if (FileOpenFilter != "")
                    {
                        FileOpenFilter += "|";
                    }
                    FileOpenFilter += "Hardware Filter|" + Hardware + "-*.hex";
                }
                if (FileOpenFilter != "")
                {
                    FileOpenFilter += "|";
                }
                // The plain hex entry is always last, so the dialog can still show every hex file
                // even when nothing about the ECU is known.
                FileOpenFilter += "Hex-File (*.hex)|*.hex";
                return FileOpenFilter;
               
            }
            catch (Exception ex)
            {
                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                logger.Log(ex);
                return "Hex-File (*.hex)|*.hex";
            }
        }


        /// <summary>
        /// Every output is reset first, so flags from an earlier run never survive. The decisions
        /// are taken in a fixed order: hardware gate, warnings, the three normal cases, the forced
        /// full download override and finally the loader check, which can still veto readiness.
        /// </summary>
        private void CheckLoadListCompleted()
        {
            this.LoadSoftware = false;
            this.LoadDataSet = false;
            this.LoadLoader = false;
            this.LoadListReady = false;


            this.WarningHardwareCheck = false;
            this.WarningProjektCheck = false;
            this.WarningPartNoCheck = false;
            this.WarningPrototypCheck = false;
            this.ForecdFullDownloadEnabled = true;

            // On a hardware mismatch only this warning is set and no Load* flag is turned on. The
            // forced full download block below still runs, because it sits outside this if and
            // else.
            if (RequestedHardwareName != ActualInECUHardwareName)    // Hardwaue anders in ECU
            {
                this.WarningHardwareCheck = true;
            }
            else
            {

                // Here the backing field of ActualInECURelevantProjectName is compared with the
                // project ident of the selected data set name.
                if (this.ActualInECUProjectNameValue != DownloadHelpers.GetRelevantProjectIdent(this.SelectedDataSetName))
                {
                    this.WarningProjektCheck = true;
                }

                if (this.SelectedDataSetIsPrototyp)
                {
                    this.WarningPrototypCheck = true;
                }

                // For example, if the ECU reports relevant part number "123" and the selected name
                // yields "124", the part number warning is raised but the load list can still
                // become ready.
                if (this.ActualInECURelativePartNoName != (DownloadHelpers.GetRelevantPartNo(this.SelectedDataSetName)))
                {
                    this.WarningPartNoCheck = true;
                }


                if (!this.RequestedLoaderIsInECU && !this.RequestedSoftwareIsInECU)
                {
                    this.ForecdFullDownloadEnabled = false;
                }
                else
                {
                    this.ForecdFullDownloadEnabled = true;
                }

                // There are three cases. If the loader is not in the ECU, all three parts are
                // loaded and all three must be valid. If the loader is in the ECU but the software
                // is not, software and data set are loaded. If both are in the ECU, only the data
                // set is loaded. When no case matches, everything stays false; for example the
                // loader is in the ECU but the software content is invalid.
                if ((!this.RequestedLoaderIsInECU) && (this.RequestedLoaderContentIsValid) && (this.SelectedDataSetContentIsValid) && (this.RequestedSoftwareContentIsValid))
                {
                    this.LoadLoader = true;
                    this.LoadSoftware = true;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }
                else if ((this.RequestedLoaderIsInECU) && (this.SelectedDataSetContentIsValid) && (!this.RequestedSoftwareIsInECU) && (this.RequestedSoftwareContentIsValid))
                {
                    this.LoadLoader = false;
                    this.LoadSoftware = true;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }
                else if ((this.RequestedLoaderIsInECU) && (this.SelectedDataSetContentIsValid) && (this.RequestedSoftwareIsInECU))
                {
                    this.LoadLoader = false;
                    this.LoadSoftware = false;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }
            }
            // A forced full download sets all three Load* flags regardless of the earlier result.
            // It is ready only when all three contents are valid, and otherwise it asks the user
            // to pick whichever of loader or software is missing.
            if (this.ForcedFullDownload == true)
            {
                this.LoadLoader = true;
                this.LoadSoftware = true;
                this.LoadDataSet = true;
                if ((this.RequestedLoaderContentIsValid) && (this.SelectedDataSetContentIsValid) && (this.RequestedSoftwareContentIsValid))
                {
                    this.LoadListReady = true;
                }
                else
                {
                    if (!this.RequestedLoaderContentIsValid)
                    {
                        this.RequestedLoaderUserSelectionNeeded = true;
                    }
                    if (!this.RequestedSoftwareContentIsValid)
                    {
                        this.RequestedSoftwareUserSelectionNeeded = true;
                    }
                    this.LoadListReady = false;

                }
            }
            // This check runs last, so it overrides readiness from either branch above. A loader
            // name still at "n.a." fails it, which leaves LoadListReady false and sets
            // WarningLoaderCheck.
            if (!this.CheckLoaderIsUDS())
            {
                this.LoadListReady = false;
                this.WarningLoaderCheck = true;
            }
            else
            {
                this.WarningLoaderCheck = false;
            }


        }

        // Requested Hardware ermitteln anhand Name des Seldected Datensatz
        private void CheckRequestedHardware()
        {
            // The result is only stored here; CheckLoadListCompleted compares it with
            // ActualInECUHardwareName.
            this.RequestedHardwareName = DownloadHelpers.GetHardware(this.SelectedDataSetName);

        }

        /// <summary>
        /// The software is resolved from the data set name: the text before the last dash is the
        /// base name, the highest version letter found on disk is added, and the ECU's version can
        /// win if it is later. The method then looks for the matching file.
        /// </summary>
        private void CheckRequestedSoftware()
        {
            // Every reset value goes through its setter; setting RequestedSoftwareFile to "n.a."
            // marks the content invalid and triggers a load list check on its own.
            this.RequestedSoftwareName = NotAvailable;
            this.RequestedSoftwareFile = NotAvailable;
            this.RequestedSoftwareContent = NotAvailable;
            this.RequestedSoftwareContentIsValid = false;
            this.RequestedSoftwareIsInECU = false;
            this.RequestedSoftwareUserSelectionNeeded = false;
            this.FileOpenFilterSoftware = "n.a (*.n.a.)|*.n.a.";
            // Without valid data set content the method stops after the reset, so the software
            // values stay "n.a.".
            if (this.SelectedDataSetContentIsValid == true)
            {

                try
                {


                    // For example, "ABC-12-7" gives the base name "ABC-12". A name without any
                    // dash makes LastIndexOf return -1, Substring then throws, and the catch below
                    // resets the software values.
                    int RequestedSoftwareNameIndex = this.SelectedDataSetNameValue.LastIndexOf('-');
                    this.RequestedSoftwareName = this.SelectedDataSetNameValue.Substring(0, RequestedSoftwareNameIndex).Trim();
                    this.FileOpenFilterSoftware = "Software |" + this.RequestedSoftwareName + "*.hex";

                    string RequestedSoftwareBasisName = this.RequestedSoftwareName;
                    int LastVersionDigit = 0;
                    // Only i from 1 to 18 is probed, which gives the letters a to r through i +
                    // 96. Because the letters ascend, the last hit is the highest letter found in
                    // any of the three folders.
                    for (int i = 1; i <= 26; i++)
                    {
                        if (i < 19)
                        {
                            string tmpText = Convert.ToChar(i + 96).ToString();
                            string tmpSoftwareFilename = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware, RequestedSoftwareBasisName.Trim() + tmpText + ".hex");
                            string tmpSoftwareFilenameDataRep = Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgDataSoftware, RequestedSoftwareBasisName.Trim() + tmpText + ".hex");
                            string tmpSoftwareFilenameProgramFiles = Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgFilesSoftware, RequestedSoftwareBasisName.Trim() + tmpText + ".hex");
                            // For example, if only base+"a" and base+"c" exist somewhere, the name
                            // ends as base+"c" and LastVersionDigit as 99.
                            if (File.Exists(tmpSoftwareFilenameProgramFiles))
                            {
                                this.RequestedSoftwareName = RequestedSoftwareBasisName.Trim() + tmpText;
                                LastVersionDigit = i + 96;

                            }
                            if (File.Exists(tmpSoftwareFilenameDataRep))
                            {
                                this.RequestedSoftwareName = RequestedSoftwareBasisName.Trim() + tmpText;
                                LastVersionDigit = i + 96;

                            }
                            if (File.Exists(tmpSoftwareFilename))
                            {
                                this.RequestedSoftwareName = RequestedSoftwareBasisName.Trim() + tmpText;
                                LastVersionDigit = i + 96;

                            }
                        }

                    }

                    // The ECU's software is considered only when it contains the base name and
                    // differs from it. The suffix is the text after the first base-name-length
                    // characters, trimmed.
                    if (this.ActualInECUSoftwareName.IndexOf(RequestedSoftwareBasisName) >= 0)
                    {
                        if (this.ActualInECUSoftwareName != RequestedSoftwareBasisName)
                        {
                            try
                            {
                                string ActualInECUSoftwareNameVersionLastDigitString = this.ActualInECUSoftwareName.Substring(RequestedSoftwareBasisName.Length).Trim();
                                // Only a one-character suffix counts, and the letters s to z in
                                // either case are ignored.
                                if (ActualInECUSoftwareNameVersionLastDigitString.Length == 1)
                                {
                                    if (ActualInECUSoftwareNameVersionLastDigitString.ToLower() != "s")
                                    {
                                        if (ActualInECUSoftwareNameVersionLastDigitString.ToLower() != "t")
                                        {
                                            if (ActualInECUSoftwareNameVersionLastDigitString.ToLower() != "u")
                                            {
                                                if (ActualInECUSoftwareNameVersionLastDigitString.ToLower() != "v")
                                                {
                                                    if (ActualInECUSoftwareNameVersionLastDigitString.ToLower() != "w")
                                                    {
                                                        if (ActualInECUSoftwareNameVersionLastDigitString.ToLower() != "x")
                                                        {
                                                            if (ActualInECUSoftwareNameVersionLastDigitString.ToLower() != "y")
                                                            {
                                                                if (ActualInECUSoftwareNameVersionLastDigitString.ToLower() != "z")
                                                                {
                                                                    // The compared value is the character code of the
                                                                    // original character, so an uppercase suffix has a
                                                                    // lower code than any lowercase letter. If no file
                                                                    // was found, LastVersionDigit is 0, so any accepted
                                                                    // suffix wins. For example, disk up to "c" (99) and
                                                                    // ECU "e" (101) makes the ECU's name the requested
                                                                    // software.
                                                                    int ActualInECUSoftwareNameVersionLastDigit = Convert.ToInt32(ActualInECUSoftwareNameVersionLastDigitString.ToCharArray()[0]);


                                                                    if (LastVersionDigit < ActualInECUSoftwareNameVersionLastDigit)
                                                                    {
                                                                        this.RequestedSoftwareName = this.ActualInECUSoftwareName;
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }


                            }
                            catch (Exception exep)
                            {
                                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                                logger.Log(exep);
                            }

                        }
                    }
                    // The three info texts are read here, so they refresh only for valid data sets
                    // whose base name could be parsed.
                    this.SelectedDataSetInfo = this.GetDataSetInfo(this.SelectedDataSetFile);
                    this.SelectedDataSetEngineInfo = this.GetDataSetEngineInfo(this.SelectedDataSetFile);
                    this.SelectedDataSetVehicleInfo = this.GetDataSetVehicleInfo(this.SelectedDataSetFile);
                    // This is an exact equality test, so a requested name with a different version
                    // letter counts as not in the ECU.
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

                    // The search order is the configured software folder, then the program-files
                    // folder, then the program-data folder. Assigning RequestedSoftwareFile reads
                    // the content through that setter.
                    string tmpFilename1 = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware, this.RequestedSoftwareName + ".hex");
                    if (File.Exists(tmpFilename1))
                    {
                        this.RequestedSoftwareFile = tmpFilename1;
                    }
                    else
                    {
                        tmpFilename1 = Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgFilesSoftware, this.RequestedSoftwareName + ".hex");
                        if (File.Exists(tmpFilename1))
                        {
                            this.RequestedSoftwareFile = tmpFilename1;
                        }
                        else
                        {
                            tmpFilename1 = Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgDataSoftware, this.RequestedSoftwareName + ".hex");
                            if (File.Exists(tmpFilename1))
                            {
                                this.RequestedSoftwareFile = tmpFilename1;
                            }
                            else
                            {
                                // A missing file asks for a manual pick unless both software and
                                // loader are in the ECU. RequestedLoaderIsInECU comes from
                                // CheckRequestedLoader, which is why SelectedDataSetFile calls
                                // this method a second time.
                                if (!this.RequestedSoftwareIsInECU || !this.RequestedLoaderIsInECU)
                                {
                                    this.RequestedSoftwareUserSelectionNeeded = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception exep)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    logger.Log(exep);
                    this.RequestedSoftwareName = NotAvailable;
                    this.RequestedSoftwareFile = NotAvailable;
                    this.RequestedSoftwareContent = NotAvailable;
                    this.RequestedSoftwareContentIsValid = false;
                    this.RequestedSoftwareIsInECU = false;
                }

            }
        }

        /// <summary>
        /// The loader is resolved from the requested software name and the data set content,
        /// checked for presence in the ECU, and then looked up on disk in three folders.
        /// </summary>
        private void CheckRequestedLoader()
        {
            // The reset runs through the setters, so setting RequestedLoaderFile to "n.a." marks
            // the loader content invalid and reruns the load list check.
            this.RequestedLoaderName = NotAvailable;
            this.RequestedLoaderFile = NotAvailable;
            this.RequestedLoaderContent = NotAvailable;
            this.RequestedLoaderContentIsValid = false;
            this.RequestedLoaderIsInECU = false;
            this.RequestedLoaderUserSelectionNeeded = false;
            this.FileOpenFilterLoader = "n.a (*.n.a.)|*.n.a.";
            if (this.SelectedDataSetContentIsValid == true)
            {
                try
                {
                    // This depends on RequestedSoftwareName being final for this selection. An
                    // empty result means the lookup failed, and the name then stays "n.a.".
                    string tmpLoaderName = this.GetRequestedLoaderString(this.SelectedDataSetFile, this.RequestedSoftwareName);
                    if (tmpLoaderName != "")
                    {
                        this.RequestedLoaderName = tmpLoaderName;
                        this.FileOpenFilterLoader = "Loader |" + tmpLoaderName + ".hex";
                        if (this.ActualInECULoaderName != null)
                        {
                            // The test is a substring match: the requested name only has to appear
                            // somewhere inside the loader text the ECU reports.
                            if (this.ActualInECULoaderName.Contains(tmpLoaderName))
                            {
                                this.RequestedLoaderIsInECU = true;
                            }
                        }
                        // The folders are searched in the same order as for software: the
                        // configured loader folder, then program files, then program data.
                        string tmpFilename = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathLoader, this.RequestedLoaderName + ".hex");
                        if (File.Exists(tmpFilename))
                        {
                            this.RequestedLoaderFile = tmpFilename;
                        }
                        else
                        {
                            tmpFilename = Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgFilesLoader, this.RequestedLoaderName + ".hex");
                            if (File.Exists(tmpFilename))
                            {
                                this.RequestedLoaderFile = tmpFilename;
                            }
                            else
                            {
                                tmpFilename = Path.Combine(VDT.BasicApplicationLayer.IO.FileNameMapping.Instance.PathProgDataLoader, this.RequestedLoaderName + ".hex");
                                if (File.Exists(tmpFilename))
                                {
                                    this.RequestedLoaderFile = tmpFilename;
                                }
                                else
                                {
                                    // When the loader is already in the ECU, a missing file does
                                    // not ask the user for a pick.
                                    if (!this.RequestedLoaderIsInECU)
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
                catch (Exception exep)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    logger.Log(exep);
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
        /// The loader passes only when its name contains "-L". The "n.a." marker fails, and a null
        /// name throws inside the try and also yields false.
        /// </summary>
        private bool CheckLoaderIsUDS()
        {

            try
            {
                if (this.RequestedLoaderName.Contains("-L"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exep)
            {
                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                logger.Log(exep);
                return false;
            }
        }


        /// <summary>
        /// Known software name fragments are checked in order and the first match picks a fixed
        /// loader name. Any other software has its loader name read from the data set file, and ""
        /// is returned on failure so the caller keeps "n.a.".
        /// </summary>
        private string GetRequestedLoaderString(string FilenameDataSet, string softwarename)
        {
            string RequestedLoaderName = "F05.08.00-U";
            string LoaderNameDefault = "F05.08.00-U";
            if (softwarename.Contains("E300-D2"))
            {
                RequestedLoaderName = "F04.04.07-U";
            }
            else if (softwarename.Contains("E300.1-D5.0."))
            {
                RequestedLoaderName = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.1."))
            {
                RequestedLoaderName = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.2."))
            {
                RequestedLoaderName = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.3."))
            {
                RequestedLoaderName = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.4."))
            {
                RequestedLoaderName = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.5."))
            {
                RequestedLoaderName = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.6."))
            {
                RequestedLoaderName = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.7."))
            {
                RequestedLoaderName = "F05.05.03-U";
            }
            else
            {
                try
                {
                    RequestedLoaderName = "";
                    string tmpFilecode = GetIntelHexCode(FilenameDataSet);

                    // One of two fixed addresses is chosen, depending on whether the software name
                    // contains "E300.1-H".
                    int AddressVarianteLoader = 4218695;
                    if (softwarename.Contains("E300.1-H"))
                    {
                        AddressVarianteLoader = 4218663;
                    }

                    // The extracted data set code is queried for 32 byte values at the chosen
                    // address. The space-separated tokens of the result are each passed through
                    // strDezASCII2strChar and joined.
                    string[] spstr = (VDT.DiagnosticLayer.VDDFile.ECUData.GetValues(AddressVarianteLoader, 4218368, 32, VDT.DiagnosticLayer.Defines.CVariables.Cbyte, tmpFilecode).DataString).Trim().Split(' ');

                    foreach (string g in spstr)
                    {
                        RequestedLoaderName = RequestedLoaderName + VDT.BasicApplicationLayer.Converter.Converter.strDezASCII2strChar(g);
                    }

                    RequestedLoaderName = RequestedLoaderName.Trim();
                    // If the text read from the file is empty after trimming, the default loader
                    // name is used instead.
                    if (RequestedLoaderName == "")
                    {
                        RequestedLoaderName = LoaderNameDefault;
                    }
                    return RequestedLoaderName; ;
                }
                catch (Exception exep)
                {
                    VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                    logger.Log(exep);
                    return "";
                }
            }
            return RequestedLoaderName;
        }

        /// <summary>
        /// This reads the info text in the same way as the loader name: the hex data is extracted,
        /// 32 byte values are fetched at a fixed address, and the converted tokens are joined. Any
        /// exception is logged and gives "".
        /// </summary>
        private string GetDataSetInfo(string FilenameDataSet)
        {
            try
            {
                string DataSetInfo = "";

                //  Decode Flashdata
                string tmpFilecode = GetIntelHexCode(FilenameDataSet);
                
                    string[] spstr = (VDT.DiagnosticLayer.VDDFile.ECUData.GetValues(4218406, 4218368, 32, VDT.DiagnosticLayer.Defines.CVariables.Cbyte, tmpFilecode).DataString).Trim().Split(' ');
                    foreach (string g in spstr)
                    {
                        DataSetInfo = DataSetInfo + VDT.BasicApplicationLayer.Converter.Converter.strDezASCII2strChar(g);
                    }

                    DataSetInfo = DataSetInfo.Trim();
                    return DataSetInfo;
               
            }
            catch (Exception exep)
            {
                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                logger.Log(exep);
                return "";
            }
        }

        /// <summary>
        /// This differs from GetDataSetInfo only in the first address passed to GetValues; a
        /// failure returns an empty string.
        /// </summary>
        private string GetDataSetEngineInfo(string FilenameDataSet)
        {
            try
            {
                string DataSetInfo = "";

                //  Decode Flashdata
                string tmpFilecode = GetIntelHexCode(FilenameDataSet);

                    string[] spstr = (VDT.DiagnosticLayer.VDDFile.ECUData.GetValues(4218502, 4218368, 32, VDT.DiagnosticLayer.Defines.CVariables.Cbyte, tmpFilecode).DataString).Trim().Split(' ');

                    foreach (string g in spstr)
                    {
                        DataSetInfo = DataSetInfo + VDT.BasicApplicationLayer.Converter.Converter.strDezASCII2strChar(g);
                    }

                    DataSetInfo = DataSetInfo.Trim();
                    return DataSetInfo;
                
            }
            catch (Exception exep)
            {
                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                logger.Log(exep);
                return "";


            }
        }
        /// <summary>
        /// This also differs from GetDataSetInfo only in the first address passed to GetValues; a
        /// failure returns an empty string.
        /// </summary>
        private string GetDataSetVehicleInfo(string FilenameDataSet)
        {
            try
            {
                string DataSetInfo = "";

                //  Decode Flashdata
                string tmpFilecode = GetIntelHexCode(FilenameDataSet);
             
                    string[] spstr = (VDT.DiagnosticLayer.VDDFile.ECUData.GetValues(4218470, 4218368, 32, VDT.DiagnosticLayer.Defines.CVariables.Cbyte, tmpFilecode).DataString).Trim().Split(' ');

                    foreach (string g in spstr)
                    {
                        DataSetInfo = DataSetInfo + VDT.BasicApplicationLayer.Converter.Converter.strDezASCII2strChar(g);
                    }

                    DataSetInfo = DataSetInfo.Trim();
                    return DataSetInfo;
                
            }
            catch (Exception exep)
            {
                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                logger.Log(exep);
                return "";

            }
        }

        /// <summary>
        /// Only the configured data set folder is searched; when the file is missing the result is
        /// "", not the "n.a." marker.
        /// </summary>
        private string GetDataSetFilename(string datasetName)
        {
            string tmpFilename1 = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathDataSet, datasetName + ".hex");
            if (File.Exists(tmpFilename1))
            {
                return tmpFilename1;
            }
            else
            {
                return "";
            }

        }


        /// <summary>
        ///  Aus Intelhex File den Code extrahieren
        /// </summary>
        /// <param name="Filename">Name des Files</param>
        /// <returns>Code (DataFlash Area)</returns>
        private string GetIntelHexCode(string Filename)
        {
            // Each line is an Intel HEX record ":LLAAAATT" followed by data and a two-character
            // checksum. For example, ":0300300002337A1E" has length 17 and contributes
            // Substring(9, 6), which is "02337A".
            try
            {
                string Codefile = "";
                // The file is read with the system's default text encoding, and the reader is
                // closed when the block ends, even on an exception.
                using (StreamReader sr = new StreamReader(Filename, System.Text.Encoding.Default))
                {
                    string EntryType = "";
                    StringBuilder HexCode = new StringBuilder();
                    int LowWordAddress = 0;
                    int LengthHexRow = 0;
                    bool FirstCodeString = true;
                    string CodeString = "";


                    while ((CodeString = sr.ReadLine()) != null)
                    {
                        CodeString = CodeString.Trim();
                        // Lines are trimmed, and any line that does not start with ':' is skipped.
                        if (CodeString.Length > 0 && CodeString[0] == ':')//if data
                        {
                            HexCode.Append(CodeString + System.Environment.NewLine);
                            // For an extended linear address record (type 04) the type text is
                            // replaced by four characters, which can never equal "00", so only
                            // data records add to the result.
                            EntryType = CodeString.Substring(7, 2);
                            if (EntryType == "04")
                            {
                                EntryType = CodeString.Substring(9, 4);
                            }
                            if (EntryType == "00")
                            {
                                LowWordAddress = Convert.ToInt32(CodeString.Substring(3, 4), 16);
                                if (FirstCodeString)
                                {
                                    string FirstAddress = CodeString.Substring(3, 4);
                                    LengthHexRow = Convert.ToInt32(CodeString.Substring(1, 2), 16);
                                }
                                else
                                {
                                    LengthHexRow = Convert.ToInt32(CodeString.Substring(1, 2), 16);
                                }
                                FirstCodeString = false;
                                {
                                    // Data fields are joined in file order; addresses are not used
                                    // to place them, so gaps between records do not appear in the
                                    // result.
                                    Codefile = Codefile + CodeString.Substring(9, CodeString.Length - 11);
                                }


                            }
                        }
                    }

                }
                // The result is "" when the file holds no data records; a record shorter than 11
                // characters throws in Substring and also ends in "" through the catch.
                return Codefile;
            }
            catch (Exception exep)
            {
                VDT.BasicApplicationLayer.IO.Logging.Logger logger = new VDT.BasicApplicationLayer.IO.Logging.Logger();
                logger.Log(exep);
                return "";
            }


        }
        #endregion

    }
}
