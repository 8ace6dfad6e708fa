using System;
using System.Text;
using System.Windows.Controls;
using System.ComponentModel;
using VDT.BasicApplicationLayer;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.VDDFile;
using VDT.DiagnosticLayer.Defines;
using VDT.BasicApplicationLayer.Converter;
using System.IO;
using VDT.BasicApplicationLayer.Settings;
using FileNameMapping = VDT.BasicApplicationLayer.IO.FileNameMapping;

namespace CallaRel.Pages
{
#region DiwaDownload
    /// <summary>
    /// Containes all nessesary/needed overview data for DownloadPageViewModel
    /// </summary>
    public class DIWADownloadDataCollector : INotifyPropertyChanged
    {
        #region PropertyChanged

        /// <summary>
        /// event on change of any propertie
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notify on Property is Changed
        /// </summary>
        /// <param name="info"></param>
        private void NotifyPropertyChanged(String info)
        {
            // The null check means raising an event with no subscribers does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region PropertyReplies

        /// <summary>
        /// Contains by empty Properties General Description, that this info is not availible
        /// </summary>
        private string NotAvailable = "n.a.";

        /// <summary>
        ///  indicates that the selected hex file is a prototype (is important when load data set)
        /// </summary>
        private bool SelectedDataSetIsPrototypValue = false;

        /// <summary>
        ///  indicates that the selected hex file content is valid (is important when load data set)
        /// </summary>
        private bool SelectedDataSetContentIsValidValue = false;

        /// <summary>
        /// indicates that the selected data set file is in ECU (if is then are button load and load of selected data-set file ...'disabled')
        /// </summary>
        private bool SelectedDataSetIsInECUValue = false;


        /// <summary>
        /// indicks that the requested software is in ECU (if is then are button load and load of requested software file ...'disabled')
        /// </summary>
        private bool RequestedSoftwareIsInECUValue = false;


        /// <summary>
        /// indicates that the requested software file is invalid 
        /// </summary>
        private bool RequestedSoftwareContentIsValidValue = false;

        /// <summary>
        ///  indicates if a manual browse is necessary to select the approiate file
        /// </summary>
        private bool RequestedSoftwareUserSelectionNeededValue = false;

        /// <summary>
        /// indicates that the requested loader file is invalid 
        /// </summary>
        private bool RequestedLoaderContentIsValidValue = false;

        /// <summary>
        /// indks that the requested loader is in ECU (if is then are button load and load of requested loader file ...'disabled')
        /// </summary>
        private bool RequestedLoaderIsInECUValue = false;

        /// <summary>
        /// indicates if a manual browse is necessary to select the approiate file
        /// </summary>
        private bool RequestedLoaderUserSelectionNeededValue = false;

        /// <summary>
        /// indicates that the load is complete (determined from the checks in CheckLoadListCompleted())
        /// </summary>
        private bool LoadListReadyValue = false;

        /// <summary>
        /// indicates that the loader is included at laoding (determined from the checks in CheckLoadListCompleted())
        /// </summary>
        private bool LoadLoaderValue = false; 

        /// <summary>
        /// indicates that the software is included at laoding (determined from the checks in CheckLoadListCompleted())
        /// </summary>
        private bool LoadSoftwareValue = false; 
        
        /// <summary>
        /// indicates that the dataset is included in loading (determined from the checks in CheckLoadListCompleted())
        /// </summary>
        private bool LoadDataSetValue = false; 

        /// <summary>
        /// indicates that the Hardware on the loader and/or software is not suitable to the selected dataset
        /// </summary>
        private bool WarningHardwareCheckValue = false;

        /// <summary>
        /// indicates that the Projekt already loaded in ECU is not suitable to the selected dataset
        /// </summary>
        private bool WarningProjektCheckValue = false;

        /// <summary>
        /// indicates that the partnumber already loaded in ECU is not suitable to the selected dataset
        /// </summary>
        private bool WarningPartNoCheckValue = false;

        /// <summary>
        /// indicates that a prototype is to be loaded to the ECU 
        /// </summary>
        private bool WarningPrototypCheckValue = false;

        /// <summary>
        /// indicates that a full download (loader, software and dataset) is forced
        /// </summary>
        private bool forcedFullDownloadValue = false;




        /// <summary>
        /// Contains the date set name whichs is already in the ECU
        /// </summary>
        private string ActualInECUDataSetNameValue = string.Empty;

        /// <summary>
        /// Contains the software name whichs is already in the ECU
        /// </summary>
        private string ActualInECUSoftwareNameValue = string.Empty;

        /// <summary>
        /// Contains the loader name whichs is already in the ECU
        /// </summary>
        private string ActualInECULoaderNameValue = string.Empty;

        /// <summary>
        /// Contains the Hardware name whichs is already in the ECU
        /// </summary>
        private string ActualInECUHardwareNameValue = string.Empty;

        /// <summary>
        /// Contains the Project identifier whichs is already in the ECU
        /// </summary>
        private string ActualInECUProjectNameValue = string.Empty;

        /// <summary>
        ///  Contains the PartNo whichs is already in the ECU
        /// </summary>
        private string ActualInECUPartNoNameValue = string.Empty;

        /// <summary>
        /// indicks that the UpdateSupport is actived
        /// </summary>
        private string ActualInECUEOLconfiguredValue = string.Empty;

        /// <summary>
        /// RelativePartNo
        /// </summary>
        private string ActualInECURelativePartNoNameValue = string.Empty;


        /// <summary>
        /// File open filter general (overwritten at selecting the datasetfile)
        /// </summary>
        private string FileOpenFilterValue = string.Empty;

        /// <summary>
        /// File open filter of software (overwritten at CheckRequestedSoftware())
        /// </summary>
        private string FileOpenFilterSoftwareValue = string.Empty;

        /// <summary>
        /// File open filter of loader (overwritten at CheckRequestedLoader())
        /// </summary>
        private string FileOpenFilterLoaderValue = string.Empty;

        /// <summary>
        /// Contains the name of the in the dataset to load dataset in ECU
        /// </summary>
        private string SelectedDataSetNameValue = string.Empty;

        /// <summary>
        /// Contains the complete path of the to load dataset hex file
        /// </summary>
        private string SelectedDataSetFileValue = string.Empty;

        /// <summary>
        /// Contains the value of the in the dataset to load dataset in ECU
        /// </summary>
        private string SelectedDataSetContentValue = string.Empty;

        /// <summary>
        /// Contains the specification of the selected hex file
        /// </summary>
        private string SelectedDataSetInfoValue = string.Empty;

        /// <summary>
        /// Contains the engineinfo of the selected hex file
        /// </summary>
        private string SelectedDataSetEngineInfoValue = string.Empty;

        /// <summary>
        /// Contains the vehicleinfo of the selected hex file
        /// </summary>
        private string SelectedDataSetVehicleInfoValue = string.Empty;

        /// <summary>
        /// Contains the hardware name which is required by the selected dataset
        /// </summary>
        private string RequestedHardwareNameValue = string.Empty ;

        /// <summary>
        /// Contains the software name which is required by the selected dataset
        /// </summary>
        private string RequestedSoftwareNameValue = string.Empty ;

        /// <summary>
        /// Contains the the complete path of the required software hex filename by the selected dataset
        /// </summary>
        private string RequestedSoftwareFileValue = string.Empty ;

        /// <summary>
        /// Contains the software hex content by required software file of the selected data-set hex
        /// </summary>
        private string RequestedSoftwareContentValue = string.Empty;

        /// <summary>
        /// Contains the requested loader name/string by the software (and maybe the dataset)
        /// </summary>
        private string RequestedLoaderNameValue = string.Empty ;

        /// <summary>
        /// Contains the the complete path of the required loader hex filename by the selected dataset
        /// </summary>
        private string RequestedLoaderFileValue = string.Empty ;

        /// <summary>
        /// Contains the loader hex content by requested loader string get from software (maybe dataset)
        /// </summary>
        private string RequestedLoaderContentValue = string.Empty ;


        /// <summary>
        /// forcedFullDownload Value
        /// </summary>
        private bool forecdFullDownloadEnabledValue = true;
        #endregion

        #region Init
        /// <summary>
        /// Constructor. DIWADownloadDataCollector constructor.
        /// Do initialization to DIWADownloadDataCollector ViewModel
        /// </summary>
        public DIWADownloadDataCollector()
        {
            // The fields are assigned directly, so no change events fire. The dataset file filter
            // is not built from ECU data until ActualInECUDataSetName changes.
            ActualInECUSoftwareNameValue = NotAvailable;
            ActualInECULoaderNameValue = NotAvailable;
            ActualInECUHardwareNameValue = NotAvailable;
            ActualInECUProjectNameValue = NotAvailable;
            ActualInECUPartNoNameValue = NotAvailable;
            ActualInECURelativePartNoNameValue = NotAvailable;
            ActualInECUDataSetNameValue = NotAvailable;
            ActualInECUEOLconfiguredValue = NotAvailable;

            // Before any ECU data is known, every hex file is offered.
            FileOpenFilterValue = "Hex-File (*.hex)|*.hex";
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

            RequestedHardwareNameValue= NotAvailable;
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


            LoadListReadyValue = false;
            LoadLoaderValue = false;
            LoadSoftwareValue = false;
            LoadDataSetValue = false;

            WarningHardwareCheckValue = false;
            WarningProjektCheckValue = false;
            WarningPartNoCheckValue = false;
            WarningPrototypCheckValue = false;
            forcedFullDownloadValue = false;
            forecdFullDownloadEnabledValue = true;
            
        }

        #endregion

        #region Binding Properties
        /// <summary>
        /// indicates that the DataSetName which is in the ECU is loaded
        /// </summary>
        public string ActualInECUDataSetName
        {
            get { return ActualInECUDataSetNameValue; }
            set
            {
                if (value != ActualInECUDataSetNameValue)
                {
                    ActualInECUDataSetNameValue = value;
                    // These go through their own setters, so each derived value raises its own
                    // change event before this property's.
                    ActualInECUPartNoName = DownloadHelpers.GetPartNo(value);
                    ActualInECURelativePartNoName = DownloadHelpers.GetRelevantPartNo(value);
                    ActualInECURelevantProjectName = DownloadHelpers.GetRelevantProjectIdent(value);
                    // This is the only place the dataset filter is rebuilt. The ECU hardware name
                    // must therefore be set before the dataset name, or the filter leaves it out.
                    // The three derived values above are assigned first because GetFileOpenFilter
                    // reads them.
                    FileOpenFilter = GetFileOpenFilter();
                    NotifyPropertyChanged("ActualInECUDataSetName");
                }
            }
        }

        /// <summary>
        /// indicates that the software which is in the ECU is loaded 
        /// </summary>
        public string ActualInECUSoftwareName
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

        /// <summary>
        /// indicks that the UpdateSupport is actived
        /// </summary>
        public string ActualInECUEOLconfigured
        {
            get { return ActualInECUEOLconfiguredValue; }
            set
            {
                if (value != ActualInECUEOLconfiguredValue)
                {
                    ActualInECUEOLconfiguredValue = value;
                    NotifyPropertyChanged("ActualInECUEOLconfigured");
                }
            }
        }


        /// <summary>
        /// indicates that the loader which is in the ECU is loaded 
        /// </summary>
        public string ActualInECULoaderName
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
        /// indicates that the hardware which is in the ECU is loaded 
        /// </summary>
        public string ActualInECUHardwareName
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
        /// indicates that the Identifier of the project which is in the ECU is loaded 
        /// </summary>
        public string ActualInECURelevantProjectName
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
        /// indicates that the PartNo which is in the ECU is loaded 
        /// </summary>
        public string ActualInECUPartNoName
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
        /// indicates that the RelativePartNo which is in the ECU is loaded 
        /// </summary>
        public string ActualInECURelativePartNoName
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
        /// Contains the file open filter of selected hex file
        /// </summary>
        public string FileOpenFilter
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
        /// Contains the FileOpenFilter of requested software hex filename
        /// </summary>
        public string FileOpenFilterSoftware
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
        /// Contains the FileOpenFilter of requested loader hex filename
        /// </summary>
        public string FileOpenFilterLoader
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
        /// Contains the name of the dataset in FileSelectedDataSet
        /// </summary>
        public string SelectedDataSetName
        {
            get { return SelectedDataSetNameValue; }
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
        /// Contains the Specification of dataset in FileSelectedDataSet
        /// </summary>
        public string SelectedDataSetInfo
        {
            get { return SelectedDataSetInfoValue; }
            set
            {
                if (value != SelectedDataSetInfoValue)
                {
                    SelectedDataSetInfoValue = value;
                    NotifyPropertyChanged("SelectedDataSetInfo");
                }
            }
        }

        /// <summary>
        /// Contains the engine info of dataset in FileSelectedDataSet
        /// </summary>
        public string SelectedDataSetEngineInfo
        {
            get { return SelectedDataSetEngineInfoValue; }
            set
            {
                if (value != SelectedDataSetEngineInfoValue)
                {
                    SelectedDataSetEngineInfoValue = value;
                    NotifyPropertyChanged("SelectedDataSetEngineInfo");
                }
            }
        }

        /// <summary>
        /// Contains the vehicle info of dataset in FileSelectedDataSet
        /// </summary>
        public string SelectedDataSetVehicleInfo
        {
            get { return SelectedDataSetVehicleInfoValue; }
            set
            {
                if (value != SelectedDataSetVehicleInfoValue)
                {
                    SelectedDataSetVehicleInfoValue = value;
                    NotifyPropertyChanged("SelectedDataSetVehicleInfo");
                }
            }
        }

        /// <summary>
        /// Contains the file path of dataset in FileSelectedDataSet
        /// </summary>
        public string SelectedDataSetFile
        {
            get { return SelectedDataSetFileValue; }
            set
            {
                // Unlike the other setters there is no equality guard, so assigning the same path
                // again re-reads the file and re-runs every check. The order that follows matters.
                // Hardware and software come first because CheckRequestedLoader reads
                // RequestedSoftwareName. Software is checked a second time because its "user
                // selection needed" rule reads RequestedLoaderIsInECU. On the first pass that flag
                // still holds the value from the previous selection. CheckLoadListCompleted runs
                // last because it reads every flag the checks have set.
                SelectedDataSetFileValue = value;
                // reset on change of file (if no loading fails
                LoadListReady = false;

                // reset on change of hold dataset content
                SelectedDataSetContentIsValid= false;
                // These are cleared before the read, so an unreadable file leaves them false and
                // not carried over from the previous file.
                SelectedDataSetIsPrototyp = false;
                SelectedDataSetIsInECU= false;

                // set SelectedDataSetName to actual hex-file name name which the user wishs to load
                SelectedDataSetName = Path.GetFileNameWithoutExtension(value);

                // Read out SelectedDataSetContent from new value
                SelectedDataSetContent = DownloadHelper.GetHexContentFromFile(value, true);

                // If the dataset content is not "" then it must be valid
                if (SelectedDataSetContent != "")
                {
                    SelectedDataSetContentIsValid = true;

                    // evaluates SelectedDataSetIsPrototyp
                    string datasetPartnumber = DownloadHelpers.GetPartNo(value);
                    // The part number here is derived from the full path in value, not from
                    // SelectedDataSetName.
                    SelectedDataSetIsPrototyp = DownloadHelpers.CheckPrototypDataSet(datasetPartnumber);

                    // evaluates if SelectedDataSet is the same as the ActualInECUDataSetName which is alrady in the ECU
                    if (SelectedDataSetName == ActualInECUDataSetName)
                    {
                        // This is an exact, case-sensitive match of the file name without
                        // extension against the ECU dataset name.
                        SelectedDataSetIsInECU = true;
                    }
                    else
                    {
                        SelectedDataSetIsInECU = false;
                    }
                }

                // .. and also get the hardware which is associated with the selected hex-file id est: SelectedDataSetName
                CheckRequestedHardware();

                // .. and also get the software which is associated with the selected hex-file id est: SelectedDataSetName
                CheckRequestedSoftware();

                // .. and also get the loader which is associated with the selected hex-file id est: RequestedSoftwareContent
                CheckRequestedLoader();

                // .. and also get again the software because the loader may change
                CheckRequestedSoftware();

                CheckLoadListCompleted();
                // This is raised only after all dependent checks, so bindings see the new file
                // together with its final load flags.
                NotifyPropertyChanged("SelectedDataSetFile"); 
            }
        }

        /// <summary>
        /// Contains the content of dataset in FileSelectedDataSet
        /// </summary>
        public string SelectedDataSetContent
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
        /// indicates that the selected hex file is a prototype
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
        /// indicates that the selected hex file content is valid (is important when load data set)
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
        /// indicates that the selected data set which is the actual one in the ECU is loaded 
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
        /// Contains the name of the hardware selected hex-file requests
        /// </summary>
        public string RequestedHardwareName
        {
            get { return RequestedHardwareNameValue; }
            set
            {
                if (value !=RequestedHardwareNameValue)
                {
                    RequestedHardwareNameValue = value;
                    NotifyPropertyChanged("RequestedHardwareName");
                }
            }
        }
       
        /// <summary>
        /// Contains the name of the software whitch selected hex-file requests
        /// </summary>
        public string RequestedSoftwareName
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
        /// Contains the the complete path of the required software hex filename by the selected data set
        /// </summary>
        public string RequestedSoftwareFile
        {
            get { return RequestedSoftwareFileValue; }
            set { 
                
                if (value != RequestedSoftwareFileValue)
                {
                    RequestedSoftwareFileValue = value;

                    // A non-existent path, such as the n.a. reset value, only clears the valid
                    // flag. The old content and the browse flag are kept.
                    if (File.Exists(value))
                    {
                        RequestedSoftwareContent = DownloadHelper.GetHexContentFromFile(value, true);
                        if (RequestedSoftwareContent == "")
                        {
                            // indicates if a manual browse is necessary to select the approiate file
                            RequestedSoftwareUserSelectionNeeded = true;
                            // An existing file with no readable hex data needs a manual pick.
                            RequestedSoftwareContentIsValid = false;
                        }
                        else
                        {
                            // indicates if a manual browse is necessary to select the approiate file
                            RequestedSoftwareUserSelectionNeeded = false;
                            RequestedSoftwareContentIsValid = true;
                        }
                    }
                    else
                    {
                        RequestedSoftwareContentIsValid = false;
                    }

                    // This runs on every path change, so the load list is rebuilt several times
                    // during one dataset selection.
                    CheckLoadListCompleted();
                    NotifyPropertyChanged("RequestedSoftwareFile");
                }
            }
        }

        /// <summary>
        /// Contains the software  hex content by required software file of the selected data-set  hex
        /// </summary>
        public string RequestedSoftwareContent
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

        /// <summary>
        /// indicates that the requested software file is valid 
        /// </summary>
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
        /// indks that the requested software is in ECU (if is then are button load and load of requested loader file ...'disabled')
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
        /// indicates if a manual browse is NECESSARY to select the approiate file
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

        /// <summary>
        /// Contains the name/string of the loader whitch selected hex-file requests
        /// </summary>
        public string RequestedLoaderName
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
        /// Contains the the complete path of the required loader hex filename by the selected data-set
        /// </summary>
        public string RequestedLoaderFile
        {
            get { return RequestedLoaderFileValue; }
            set
            {
                if (value != RequestedLoaderFileValue)
                {
                    RequestedLoaderFileValue = value;

                    // A non-existent path, such as the n.a. reset value, only clears the valid
                    // flag. The old content and the browse flag are kept.
                    if (File.Exists(value))
                    {
                        RequestedLoaderContent = DownloadHelper.GetHexContentFromFile(value, true);
                        if (RequestedLoaderContent == "")
                        {
                            // indicates if a manual browse is necessary to select the approiate file
                            RequestedLoaderUserSelectionNeeded = true;
                            // An existing file with no readable hex data needs a manual pick.
                            RequestedLoaderContentIsValid = false;
                        }
                        else
                        {
                            // indicates if a manual browse is necessary to select the approiate file
                            RequestedLoaderUserSelectionNeeded = false;
                            RequestedLoaderContentIsValid = true;
                        }
                    }

                    else
                    {
                        RequestedLoaderContentIsValid = false;
                    }

                    // This runs on every path change, so the load list is rebuilt several times
                    // during one dataset selection.
                    CheckLoadListCompleted();
                    NotifyPropertyChanged("RequestedLoaderFile");
                }
            }
        }

        /// <summary>
        /// Contains the loader hex content by requested loader string get from software (maybe dataset)
        /// </summary>
        public string RequestedLoaderContent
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

        /// <summary>
        /// indicates that the requested loader  file is valid 
        /// </summary>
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
        /// indks that the requested loader is in ECU (if is then are button load and load of requested loader file ...'disabled')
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

        /// <summary>
        /// indicates if a manual browse is necessary to select the approiate file
        /// </summary>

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
        /// indicates that the load is complete (determined from the checks in CheckLoadListCompleted())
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
        /// indicates that the loader is included at laoding (determined from the checks in CheckLoadListCompleted())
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

        /// <summary>
        /// indicates that the software is included at laoding (determined from the checks in CheckLoadListCompleted())
        /// </summary>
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

        /// <summary>
        /// indicates that the dataset is included at laoding (determined from the checks in CheckLoadListCompleted())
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
        /// indicates that the Hardware on the loader and/or software is not suitable to the selected dataset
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

        /// <summary>
        /// indicates that the Projekt already loaded in ECU is not suitable to the selected dataset
        /// </summary>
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

        /// <summary>
        /// indicates that the partnumber already loaded in ECU is not suitable to the selected dataset
        /// </summary>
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


        /// <summary>
        /// indicates that a prototype is to be loaded to the ECU 
        /// </summary>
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
        /// indicates that a full download (loader, software and dataset) is forced
        /// </summary>
        public bool ForcedFullDownload
        {
            get { return forcedFullDownloadValue; }
            set
            {
                if (value != forcedFullDownloadValue)
                {
                    forcedFullDownloadValue = value;
                    // The load list is rebuilt before the notification, so the load flags are
                    // already current when the ForcedFullDownload change is raised.
                    CheckLoadListCompleted();
                    NotifyPropertyChanged("ForcedFullDownload");
                }
            }
        }


        /// <summary>
        /// indicates that the forced full download option is enabled
        /// </summary>
        public bool ForecdFullDownloadEnabled
        {
            get { return forecdFullDownloadEnabledValue; }
            set
            {
                if (value != forecdFullDownloadEnabledValue)
                {
                    forecdFullDownloadEnabledValue = value;
                    NotifyPropertyChanged("ForecdFullDownloadEnabled");
                }
            }
        }
        #endregion

        #region private Functions
        /// <summary>
        /// Generates a filter for the filedialog which filters the proper pdd files for the ECU.
        /// </summary>
        /// <Name> GetFileOpenFilter </Name>
        /// <returns> Filter </returns>
        private string GetFileOpenFilter()
        {
            try
            {
                string hwFilter = "";
                // The filter goes from most to least specific, so the dialog's first (default)
                // entry is the narrowest one. For example, hardware "HW", project "P1" and
                // relative part "123" give "Part No Filter|HW-P1*123*.hex|Project
                // Filter|HW-P1*.hex|Hardware Filter|HW-*.hex|Hex-File (*.hex)|*.hex".
                if (this.ActualInECUHardwareName != NotAvailable)
                    hwFilter = this.ActualInECUHardwareName;
                else
                    hwFilter = NotAvailable;

                string  prgFilter = "";
                if (this.ActualInECURelevantProjectName != NotAvailable)
                    prgFilter = "-" + this.ActualInECURelevantProjectName;
                else
                    prgFilter = NotAvailable;

                string filter = "";
                if (hwFilter != NotAvailable && prgFilter != NotAvailable && this.ActualInECURelativePartNoName!=NotAvailable)
                    filter = "Part No Filter|" + hwFilter + prgFilter + "*" + this.ActualInECURelativePartNoName + "*.hex";

                if (hwFilter != NotAvailable && prgFilter != NotAvailable)
                {
                    if (filter != "") filter = filter + "|";
                    filter = filter + "Project Filter|" + hwFilter + prgFilter + "*.hex";
                }

                if (hwFilter != NotAvailable)
                {
                    if (filter != "") filter = filter + "|";
                    filter = filter + "Hardware Filter|" + hwFilter + "-*.hex";
                }

                // The "|" joins each pair of entries. A filter string must alternate label and
                // pattern with no empty entry.
                if (filter != "")
                    filter = filter + "|";

                filter = filter + "Hex-File (*.hex)|*.hex";

                return filter;
            }
            catch (Exception e)
            {
                new Logger().Log(e);
                // On any failure the dialog still gets a working filter that shows all hex files.
                return "Hex-File (*.hex)|*.hex";
            }
        }

        /// <summary>
        /// Checks if the LoadList can be completed.
        /// </summary>
        private void CheckLoadListCompleted()
        {
            //Reset all Values
            this.LoadSoftware = false;
            this.LoadDataSet = false;
            this.LoadLoader = false;
            this.LoadListReady = false;
            this.WarningHardwareCheck = false;
            this.WarningProjektCheck = false;
            this.WarningPartNoCheck = false;
            this.WarningPrototypCheck = false;
            // It stays true on a hardware mismatch, so a forced download can still be chosen then.
            this.ForecdFullDownloadEnabled = true;

            // If the dataset is not allready in the ECU, let the user decide with some warnings about hardware, project and partnumber.
            if (this.RequestedHardwareName != this.ActualInECUHardwareName)
            {
                // The warnings are advisory. None of them clears LoadListReady, and they do not
                // depend on SelectedDataSetIsInECU.
                WarningHardwareCheck = true;
            }
            else
            {

                // This branch is reached only when the required hardware equals the ECU hardware
                // by exact, case-sensitive string comparison. On a hardware mismatch none of the
                // project, prototype or part-number warnings is raised and no load list is built,
                // unless ForcedFullDownload is set below.
                if (this.ActualInECUProjectNameValue != DownloadHelpers.GetRelevantProjectIdent(this.SelectedDataSetName))
                {
                    WarningProjektCheck = true;
                }
                if (this.SelectedDataSetIsPrototyp)
                {
                    WarningPrototypCheck = true;
                }
                if (this.ActualInECURelativePartNoName != DownloadHelpers.GetRelevantPartNo(this.SelectedDataSetName))
                {
                    WarningPartNoCheck = true;
                }

                //enebled/dissabeld ForecdFullDownloadEnabled
                if (!RequestedLoaderIsInECU && !RequestedSoftwareIsInECU)
                    ForecdFullDownloadEnabled = false;
                else
                    ForecdFullDownloadEnabled = true;


                // check if LoadList manual Completed (If the Loader can not read out/null,SelectedDataSetContent can not read out/null,Software can not read out/null)
                if (!RequestedLoaderIsInECU && this.RequestedLoaderContentIsValid && this.SelectedDataSetContentIsValid && this.RequestedSoftwareContentIsValid)
                {
                    // Only case 1: the loader is not in the ECU and all three contents are
                    // readable, so everything is flashed. The software is reloaded here even when
                    // RequestedSoftwareIsInECU is true. If any content is invalid, none of the
                    // three branches matches and LoadListReady stays false.
                    this.LoadLoader = true;
                    this.LoadSoftware = true;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }

                //If the Loader is Allready in the ECU, Just Software and DataSet loades
                else if (RequestedLoaderIsInECU && this.SelectedDataSetContentIsValid && !RequestedSoftwareIsInECU && this.RequestedSoftwareContentIsValid)
                {
                    // Case 2 is the loader already in the ECU and the software not. The software
                    // and dataset must both be readable. The loader content is not needed here, so
                    // a missing loader file does not block this case.
                    this.LoadLoader = false;
                    this.LoadSoftware = true;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }

                //If the Loader and Software Allready in the ECU, Just DataSet loades
                else if (RequestedLoaderIsInECU && this.SelectedDataSetContentIsValid && this.RequestedSoftwareIsInECU)
                {
                    // Case 3 is the loader and software both in the ECU, so only the dataset is
                    // flashed. This works even when neither hex file could be found, because their
                    // contents are not checked.
                    this.LoadLoader = false;
                    this.LoadSoftware = false;
                    this.LoadDataSet = true;
                    this.LoadListReady = true;
                }

            }

            // If User selected ForcedFullDownload manually then loader, software and dataset are loaded
            if (ForcedFullDownload)
            {
                // A forced full download overrides every branch above, including the hardware
                // mismatch. It needs all three contents valid. Otherwise it sets the browse flags
                // so the user can pick the missing loader or software file by hand.
                LoadLoader = true;
                LoadSoftware = true;
                LoadDataSet = true;
                // check if LoadList manual Completed (If the Loader can not read out/null,SelectedDataSetContent can not read out/null,Software can not read out/null)
                if (this.RequestedLoaderContentIsValid && this.SelectedDataSetContentIsValid && this.RequestedSoftwareContentIsValid)
                {
                    this.LoadListReady = true;
                }
                else
                {
                    // These flags are not reset at the top of this method. They stay set until a
                    // CheckRequested... call resets them or a readable file is assigned to
                    // RequestedLoaderFile or RequestedSoftwareFile.
                    if (!this.RequestedLoaderContentIsValid) { RequestedLoaderUserSelectionNeeded= true; }
                    if (!this.RequestedSoftwareContentIsValid) { RequestedSoftwareUserSelectionNeeded = true; }
                    
                    this.LoadListReady = false;
                }
            }
        }

        /// <summary>
        /// Gets the hardware name needed by the selected dataset.
        /// </summary>
        private void CheckRequestedHardware()
        {
            // This runs even for an invalid dataset, because it only uses the file name.
            RequestedHardwareName = DownloadHelpers.GetHardware(SelectedDataSetName);
        }

        /// <summary>
        /// Gets the software name needed by the selected dataset.
        /// </summary>
        private void CheckRequestedSoftware()
        {
            this.RequestedSoftwareName = NotAvailable;
            // Resetting to n.a. makes the later assignment differ from the current value. The
            // RequestedSoftwareFile setter therefore re-reads the file even when the same path is
            // found again.
            this.RequestedSoftwareFile = NotAvailable;
            this.RequestedSoftwareContent = NotAvailable;
            this.RequestedSoftwareContentIsValid = false;
            this.RequestedSoftwareIsInECU = false;

            //indicates if a manual browse is NECESSARY to select the approiate file
            this.RequestedSoftwareUserSelectionNeeded = false;
            // This placeholder pattern matches no real hex file until a software name is derived.
            this.FileOpenFilterSoftware = "n.a (*.n.a.)|*.n.a.";

            // The software is only needed if the selected data set is valid
            if (SelectedDataSetContentIsValid)
            {
                try
                {
                    // The software lies on the selected data-set filename (software is the portion of data-set which lies before the last dash "-)
                    int lastDash = SelectedDataSetNameValue.LastIndexOf('-');
                    // The software name is the text before the last dash of the dataset name. For
                    // example, "A-B-C" gives "A-B". A name without a dash makes LastIndexOf return
                    // -1. Substring then throws, and the catch below resets all software fields to
                    // n.a.
                    RequestedSoftwareName = SelectedDataSetNameValue.Substring(0, lastDash).Trim();

                    // evaluate FileOpenFilter
                    this.FileOpenFilterSoftware = "Software |" + RequestedSoftwareName + "*.hex";

                    // save the name of the request one for later use
                    string restoreBuildString = RequestedSoftwareName;
                    // The loop picks the newest build letter for which a file exists in any of the
                    // three software folders. i runs from 1 to 18, so letters 'a' (97) to 'r'
                    // (114) are tried. Passes 19 to 26 do nothing. Later letters overwrite earlier
                    // ones, so the highest letter found wins. For example, with base "X" and files
                    // "Xb.hex" and "Xd.hex" present, the name becomes "Xd" and
                    // charCodeRequestedBuild becomes 100. If no file is found, the name stays the
                    // bare base and the code stays 0.
                    int charCodeRequestedBuild = 0;

                    // Build database to automatically append the correct build of the requested software
                    for (int i = 1; i <= 26; i++)
                    {
                        // do not search for special builds = 19-26
                        if (i < 19)//lower case!!
                        {
                            // filn String represent the letter of the build 96+1=97 i.e. "a" - case sensitive!! 
                            string filn = Convert.ToChar(i + 96).ToString();
                            
                            // local build priority than network build
                            string lok = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware, restoreBuildString.Trim() + filn + ".hex");
                            //  network build file must also exist
                            string nw = Path.Combine(FileNameMapping.Instance.PathProgDataSoftware, restoreBuildString.Trim() + filn + ".hex");

                            // All three folder checks write the same name and code for a given
                            // letter. Their order therefore does not change the result; the build
                            // letter alone decides it.
                            string prog = Path.Combine(FileNameMapping.Instance.PathProgFilesSoftware, restoreBuildString.Trim() + filn + ".hex");
                            if (File.Exists(prog))
                            {
                                RequestedSoftwareName = restoreBuildString.Trim() + filn;
                                charCodeRequestedBuild = i + 96;
                            }

                            if (File.Exists(nw))
                            {
                                RequestedSoftwareName = restoreBuildString.Trim() + filn;
                                charCodeRequestedBuild = i + 96;
                            }

                            if (File.Exists(lok))
                            {
                                RequestedSoftwareName = restoreBuildString.Trim() + filn;
                                charCodeRequestedBuild = i + 96;
                            }
                        }
                    }

                    /*Is the build of the actual software (ActualInECUSoftwareName) higher 
                     * than the requested build then use the actual software*/

                    // If software(Actual-Software is not null) contains the same softwarename then you have to compare the softwarebuild
                    if (ActualInECUSoftwareName.IndexOf(restoreBuildString) >= 0 && ActualInECUSoftwareName != restoreBuildString)
                    {
                        // This compares the ECU build letter with the requested one. The suffix is
                        // taken from the character position just after the base name. Only a
                        // single-letter suffix outside 's' to 'z' (either case) takes part, so
                        // special builds and longer suffixes are never preferred.
                        try
                        {

                            // split actual name (getting the build character)  
                            // search for special builds - if found then - do not loading
                            string actualBuild = ActualInECUSoftwareName.Substring(restoreBuildString.Length).Trim();

                            //actual software build would be "s,t,u,..."-characters (special builds)
                            if (actualBuild.Length == 1 && actualBuild.ToLower() != "s" &&
                                                           actualBuild.ToLower() != "t" &&
                                                            actualBuild.ToLower() != "u" &&
                                                             actualBuild.ToLower() != "v" &&
                                                              actualBuild.ToLower() != "w" &&
                                                               actualBuild.ToLower() != "x" &&
                                                                 actualBuild.ToLower() != "y" &&
                                                            actualBuild.ToLower() != "z")
                            {
                                //Convert build character to numeric so it can compared 
                                int actualBuildNumerisch = Convert.ToInt32(actualBuild.ToCharArray()[0]);

                                //Requested charCode build is less than actual then use actual build
                                if (charCodeRequestedBuild < actualBuildNumerisch)
                                {
                                    // This keeps the newer ECU build. For example, requested "Xd"
                                    // has code 100 and ECU "Xf" has code 102, so "Xf" is used. The
                                    // match check below then marks the software as in the ECU.
                                    // When no build file was found, the code is 0, so any
                                    // one-letter ECU build wins.
                                    RequestedSoftwareName = ActualInECUSoftwareName;
                                }
                            }
                        }

                        catch (Exception e)
                        {
                            new Logger().Log(e);
                        }
                    }

                    // evaluete SelectedDataSetInfo
                    SelectedDataSetInfo = GetDataSetInfo(SelectedDataSetFile);
                    // evaluete SelectedDataSetEngineInfo
                    SelectedDataSetEngineInfo = GetDataSetEngineInfo(SelectedDataSetFile);
                    // evaluete SelectedDataSetVehicleInfo
                    SelectedDataSetVehicleInfo = GetDataSetVehicleInfo(SelectedDataSetFile);


                    // evaluates if RequestedSoftware is already inside the ECU because softwarename and requested one are equally
                    if (this.ActualInECUSoftwareName != null && this.RequestedSoftwareName != null && this.RequestedSoftwareName == this.ActualInECUSoftwareName)
                    {
                        // This is an exact string match, including the build letter, so "Xd" in
                        // the ECU does not satisfy a request for "Xe".
                        this.RequestedSoftwareIsInECU = true;
                    }

                    // check all three search locations for hex ressornce
                    string filename = Path.Combine( Settings.Instance.AllSettings.PathsAndFilesSets.PathSoftware , this.RequestedSoftwareName + ".hex");
                    // Only the first folder that holds the file is used, in this order: settings
                    // software path, then program-files path, then program-data path. This order
                    // differs from the loop above, but there only the letter matters.
                    if (File.Exists(filename))
                    {
                        RequestedSoftwareFile = filename;
                    }
                    else
                    {
                        filename = Path.Combine( FileNameMapping.Instance.PathProgFilesSoftware , this.RequestedSoftwareName + ".hex");

                        if (File.Exists(filename))
                        {
                            RequestedSoftwareFile = filename;
                        }
                        else
                        {
                            filename = Path.Combine( FileNameMapping.Instance.PathProgDataSoftware , this.RequestedSoftwareName + ".hex");
                            if (File.Exists(filename))
                            {
                                RequestedSoftwareFile = filename;
                            }
                            else
                            {
                                // indicates if a manual browse is NECESSARY to select the approiate file
                                if ((this.RequestedSoftwareIsInECU == false) || (this.RequestedLoaderIsInECU == false))
                                { this.RequestedSoftwareUserSelectionNeeded = true; }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Info, engine and vehicle texts set earlier in the try are not reset here.
                    new Logger().Log(e);
                    RequestedSoftwareName = NotAvailable;
                    RequestedSoftwareFile = NotAvailable;
                    RequestedSoftwareContent = NotAvailable;
                    RequestedSoftwareContentIsValid = false;
                    RequestedSoftwareIsInECU = false;
                }
            }
        }

        /// <summary>
        /// Gets the loader name needed by the selected dataset.
        /// </summary>
        private void CheckRequestedLoader()
        {
            // These resets come first so that an invalid dataset or a failed read leaves every
            // loader field at n.a. or false, never at the values of the previous selection.
            this.RequestedLoaderName = NotAvailable;
            this.RequestedLoaderFile = NotAvailable;
            this.RequestedLoaderContent = NotAvailable;
            this.RequestedLoaderContentIsValid = false;
            this.RequestedLoaderIsInECU = false;

            this.RequestedLoaderUserSelectionNeeded = false;
            // This placeholder pattern matches no real hex file until a loader name is read.
            this.FileOpenFilterLoader = "n.a (*.n.a.)|*.n.a.";

            // The loader is needed, so you have to read it from informations that are stord inside the hex code file if the selected data set is valid
            if (SelectedDataSetContentIsValid)
            {
                try
                {
                    // The loader string is needed if in the ECU is no Loader or a not valid loader as well
                    string LoaderString = this.GetRequestedLoaderString(SelectedDataSetFile, this.RequestedSoftwareName);
                    // If the loaderstring is read out then 
                    if (LoaderString != "")
                    {
                        this.RequestedLoaderName = LoaderString;
                        this.FileOpenFilterLoader = "Loader |" + LoaderString + ".hex";

                        // evaluates if RequestedLoader is already inside the ECU because loadername contains the requested one
                        if (this.ActualInECULoaderName != null && this.ActualInECULoaderName.Contains(this.RequestedLoaderName))
                        {
                            // This is a substring match. An ECU loader text that contains the
                            // requested name plus extra characters still counts as present. The
                            // n.a. default only matches a requested name that is itself contained
                            // in "n.a.".
                            this.RequestedLoaderIsInECU = true;
                        }

                        // evaluates the filepath of RequestedLoader
                        string filename = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathLoader, this.RequestedLoaderName + ".hex");
                        // The search order is settings loader path, then program-files path, then
                        // program-data path. The first existing file wins.
                        if (File.Exists(filename))
                        {
                            RequestedLoaderFile = filename;
                        }
                        else
                        {
                            filename = Path.Combine(FileNameMapping.Instance.PathProgFilesLoader, this.RequestedLoaderName + ".hex");
                            if (File.Exists(filename))
                            {
                                RequestedLoaderFile = filename;
                            }
                            else
                            {
                                filename = Path.Combine(FileNameMapping.Instance.PathProgDataLoader, this.RequestedLoaderName + ".hex");
                                if (File.Exists(filename))
                                {
                                    RequestedLoaderFile = filename;
                                }
                                else
                                {
                                    // indicates if a manual browse is NECESSARY to select the approiate file
                                    if (this.RequestedLoaderIsInECU == false) { this.RequestedLoaderUserSelectionNeeded = true; }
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
                    new Logger().Log(e);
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
        /// Gets the loader name needed by the software (this loader must be equal with the one in the diagnostic file).
        /// </summary>
        /// <Name> GetRequestedLoaderString </Name>
        /// <param name="FilenameDataSet">Full filename of the HexFile_Lo in the selected PDD file.</param>
        /// <param name="softwarename">Name of the software to show the dependencies fitting to the software version.</param>
        /// <returns>Loader</returns>
        
        private string GetRequestedLoaderString(string FilenameDataSet, string softwarename)
        {
          // This returns the loader name that the software or dataset requires. Some fixed
          // software name families map straight to a fixed loader name. All other software names
          // read the loader name out of the dataset hex. "" means no loader name could be read;
          // the caller treats "" as no loader.
          string Loader = "F05.08.00-U";
          // This is the fallback used when the dataset holds no readable loader name.
          string OldLoader = "F05.08.00-U";

            // E300 special cases
            if (softwarename.Contains("E300-D2"))
            {
                // These are Contains matches tested top to bottom, so the first matching pattern
                // decides. The trailing dot in the D5 patterns keeps "E300.1-D5.1." from matching
                // "E300.1-D5.10.". Only D5.0 to D5.7 are covered.
                Loader = "F04.04.07-U";
            }
            else if (softwarename.Contains("E300.1-D5.0."))
            {
                // Handle all build camp to same LoaderName
                Loader = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.1."))
            {
                // Handle all build camp to same LoaderName
                Loader = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.2."))
            {
                // Handle all build camp to same LoaderName
                Loader = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.3."))
            {
                // Handle all build camp to same LoaderName
                Loader = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.4."))
            {
                // Handle all build camp to same LoaderName
                Loader = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.5."))
            {
                // Handle all build camp to same LoaderName
                Loader = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.6."))
            {
                // Handle all build camp to same LoaderName
                Loader = "F05.05.03-U";
            }
            else if (softwarename.Contains("E300.1-D5.7."))
            {
                // Handle all build camp to same LoaderName
                Loader = "F05.05.03-U";
            }
            else
            {
                try
                {
                        // It starts empty because the characters read below are appended to it.
                        Loader = "";

                        // Get intell HexCode out of selected data set (FilenameDataSet)
                        string code = GetIntelHexCode(FilenameDataSet);

                        // The "E300.1-H" family stores the loader text at a different address. The
                        // test is a substring match on the software name.
                        int ADDRESS_LOADER1_VERSION = 0x00405F47;
                        if (softwarename.Contains("E300.1-H"))
                        {
                            ADDRESS_LOADER1_VERSION = 0x00405F27;
                        }

                        // 32 values are read from the calibration data of the dataset hex. Each
                        // space-separated token passes through Converter.strDezASCII2strChar and
                        // is appended as text.
                        string[] values = ECUData.GetValues(ADDRESS_LOADER1_VERSION, 0x00405E00, 32, CVariables.VARIABLE_CALIBRATION_DATA, code).DataString.Trim().Split(' ');
                      
                        foreach (string value in values)
                        {
                            Loader += Converter.strDezASCII2strChar(value);
                        }

                        // trim out the spaces and the endline character
                        Loader = Loader.Trim();

                        // if readout some how fails then use default loader name
                        if (Loader == "")
                        {
                            // An empty read falls back to the default name. Only an exception
                            // returns "", which CheckRequestedLoader turns into n.a.
                            Loader = OldLoader;
                        }

                    
                    return Loader;
                }
                catch (Exception e)
                {
                    new Logger().Log(e);
                    // RequestedLoaderName then becomes n.a. and RequestedLoaderContentIsValid
                    // stays false. A load list can then only be built in the branches where the
                    // loader is already in the ECU.
                    return "";
                }
            }

            return Loader;
        }

        /// <summary>
        /// Gets the dataset Information.
        /// </summary>
        /// <Name> GetDataSetInfo </Name>
        /// <param name="FilenameDataSet">Full filename of the HexFile_Lo in the selected PDD file.</param>
        /// <returns>Dataset Information</returns>
        private string GetDataSetInfo(string FilenameDataSet)
        {
                   
            try
            {
                // Engine and vehicle info use the same 32-value read at other addresses. Each call
                // parses the whole hex file again, and any failure yields "".
                const int ADDRESS_DIAGREVISION_VERSION = 0x00405E26;
                const int BYTE_COUNT_DIAGREVISION_VERSION = 32;
                string diagInformation = "";

                // Get intell HexCode out of selected data set (FilenameDataSet)
                string code = GetIntelHexCode(FilenameDataSet);

                // Read out information out of intell HexCode
                foreach (string value in ECUData.GetValues(ADDRESS_DIAGREVISION_VERSION, 0x00405E00, BYTE_COUNT_DIAGREVISION_VERSION, CVariables.VARIABLE_CALIBRATION_DATA, code).DataString.Trim().Split(' '))
                {
                    diagInformation += Converter.strDezASCII2strChar(value);
                }

                // trim out the spaces and the endline character
                diagInformation = diagInformation.Trim();

                // Pipe it to the dataset information context
                return diagInformation;

            }
            catch (Exception e)
            {
                new Logger().Log(e);
                return "";
            }
        } 

        /// <summary>
        /// Gets the DataSetEnginInfo.
        /// </summary>
        /// <Name> GetDataSetEngineInfo </Name>
        /// <param name="FilenameDataSet">Full filename of the HexFile_Lo in the selected PDD file.</param>
        /// <returns>Engininfo</returns>
        private string GetDataSetEngineInfo(string FilenameDataSet)
        {
            try
            {
                const int ADDRESS_DIAGREVISION_VERSION = 0x00405E86;
                const int BYTE_COUNT_DIAGREVISION_VERSION = 32;
                string diagInformation = "";

                // Get intell HexCode out of selected data set (FilenameDataSet)
                string code = GetIntelHexCode(FilenameDataSet);

                // Read out information out of intell HexCode
                foreach (string value in ECUData.GetValues(ADDRESS_DIAGREVISION_VERSION, 0x00405E00, BYTE_COUNT_DIAGREVISION_VERSION, CVariables.VARIABLE_CALIBRATION_DATA, code).DataString.Trim().Split(' '))
                {
                    diagInformation += Converter.strDezASCII2strChar(value);
                }

                // trim out the spaces and the endline character
                diagInformation = diagInformation.Trim();

                // Pipe it to the dataset information context
                return diagInformation;

            }
            catch (Exception e)
            {
                new Logger().Log(e);
                return "";
            }
        }

        /// <summary>
        /// Gets the DataSetVehicleInfo.
        /// </summary>
        /// <Name> GetDataSetVehicleInfo </Name>
        /// <param name="FilenameDataSet">Full filename of the HexFile_Lo in the selected PDD file.</param>
        /// <returns>Vehicleinfo</returns>
        private string GetDataSetVehicleInfo(string FilenameDataSet)
        {
            try
            {
                const int ADDRESS_DIAGREVISION_VERSION = 0x00405E66;
                const int BYTE_COUNT_DIAGREVISION_VERSION = 32;
                string diagInformation = "";

                // Get intell HexCode out of selected data set (FilenameDataSet)
                string code = GetIntelHexCode(FilenameDataSet);

                // Read out information out of intell HexCode
                foreach (string value in ECUData.GetValues(ADDRESS_DIAGREVISION_VERSION, 0x00405E00, BYTE_COUNT_DIAGREVISION_VERSION, CVariables.VARIABLE_CALIBRATION_DATA, code).DataString.Trim().Split(' '))
                {
                    diagInformation += Converter.strDezASCII2strChar(value);
                }

                // trim out the spaces and the endline character
                diagInformation = diagInformation.Trim();

                // Pipe it to the dataset information context
                return diagInformation;

            }
            catch (Exception e)
            {
                new Logger().Log(e);
                return "";
            }
        }

        /// <summary>
        /// Returns a string with the fullname of the dateset using settings path and name of the DataSet or nothing.
        /// </summary>
        /// <Name> GetDataSetFilename </Name>
        /// <param name="datasetName">Hexfilename of the Dataset.</param>
        /// <returns>Filename with Path, or empty string</returns>
        private string GetDataSetFilename(string datasetName)
        {
            // This only looks in the settings dataset path. "" means the file is not there.
            string hexfile = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathDataSet, datasetName + ".hex");

            if (File.Exists(hexfile))
            {
                return hexfile;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Extracts IntelHexCode out of a IntelHexFile.
        /// </summary>
        /// <Name> GetIntelHexCode </Name>
        /// <param name="Filename">Filename of a IntelHexFile which contains IntelHexCode.</param>
        /// <returns>IntelHexCode</returns>
        private string GetIntelHexCode(string Filename)
        {
            // Data is concatenated in file order and record addresses are not used, so gaps
            // between records are closed up in the result. Any line starting with ':' but shorter
            // than a record header throws, and the whole file then yields "".
            try
            {
                // Set the value for return.
                string hexString = "";

                // Read out the IntelHexFile.
                using (StreamReader newTask = new StreamReader(Filename, System.Text.Encoding.Default))
                {

                    // Type of format options.
                    string type = "";
                    StringBuilder SB = new StringBuilder();

                    int lastAddress = 0;

                    bool bFirstTime_ReadLast = true;
                    string strLine = "";

                    // Until the end of the file read out every line.
                    while ((strLine = newTask.ReadLine()) != null)
                    {
                        // Cut out beginning and ending blanks of the Line.
                        strLine = strLine.Trim();

                        // Check if the line is what it should be.
                        if (strLine.Length > 0 && strLine.Substring(0, 1) == ":")
                        {
                            // SB collects every record line but is never returned; only hexString
                            // is returned.
                            SB.Append(strLine + Environment.NewLine);
                            // After ':' come the byte count (2 characters) and the address (4
                            // characters), so the record type starts at index 7.
                            type = strLine.Substring(7, 2);

                            if (type == "04")
                            {
                                type = strLine.Substring(9, 4);
                            }

                            // Only data records (type "00") add to the result. A "04" record had
                            // its type replaced by its four address characters, so it never equals
                            // "00" and is skipped. For example, ":0400100001020304E2" has length
                            // 19, so 19 - 11 = 8 characters "01020304" are taken. The 9 header
                            // characters and the 2 checksum characters are dropped.
                            if (type == "00")
                            {
                                lastAddress = Convert.ToInt32(strLine.Substring(3, 4), 16);

                                if (bFirstTime_ReadLast)
                                {
                                    strLine.Substring(3, 4);
                                    System.Convert.ToInt32(strLine.Substring(1, 2), 16);
                                   
                                }
                                else
                                {
                                    Convert.ToInt32(strLine.Substring(1, 2), 16);
                                }

                                bFirstTime_ReadLast = false;

                                // return the hexString.
                                hexString += strLine.Substring(9, strLine.Length - 11);
                            }
                        }
                    }
                }

                // return the IntelHexCode.
                return hexString;
            }
            catch (Exception e)
            {
                // A read or parse failure returns "", the same value as a file with no data
                // records.
                new Logger().Log(e);
                return "";
            }
        }
    }
    #endregion DiwaDownload
}
#endregion
