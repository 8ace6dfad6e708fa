/*
 * Holds the state a download page binds to while it decides what to flash onto an ECU: the data
 * set the user picked, the software that data set needs, what the ECU already reports, and the
 * resulting load plan. SetDatSet is the main entry point. It copies the selection into properties,
 * compares part numbers, then looks for the needed software's hex file under the E200 software
 * path. After that it calls CheckLoadListCompleted, which turns those flags into LoadSoftware,
 * LoadDataSet and LoadListReady. Changing RequestedSoftwareFile or ForcedFullDownload later runs
 * that same decision again. Every property raises PropertyChanged only when its value actually
 * changes.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using VDT.BasicApplicationLayer.Settings;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.IO;
using VDT.ApplicationFramework;

namespace CallaRel.Pages
{
    /// <summary>
    /// Every property follows one pattern: a backing field, a getter, and a setter that compares
    /// with != and raises PropertyChanged only on a real change. Assigning the same value again is
    /// therefore silent, and any side effects in a setter run only when the value differs.
    /// </summary>
    public class DIWA3DownloadDataCollector : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check keeps a raise with no subscribers from throwing. The info string must
        /// match the bound property's name exactly, or listeners will not refresh that property.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Placeholder text that the software fields are reset to when no name or file can be
        /// determined.
        /// </summary>
        private string NotAvailable = "n.a.";

        private string ActualInECUDataSetNameValue = string.Empty;

        public string ActualInECUDataSetName
        {
            get
            {
                return ActualInECUDataSetNameValue;
            }
            set
            {
                // A new value also refreshes three derived properties through the DownloadHelpers
                // methods. Each of those raises its own PropertyChanged before this property
                // raises its own, so a listener to ActualInECUDataSetName already sees the updated
                // part number and project values.
                if (value != ActualInECUDataSetNameValue)
                {
                    ActualInECUDataSetNameValue = value;

                    ActualInECUPartNoName = DownloadHelpers.GetPartNo (value);
                    ActualInECURelativePartNoName = DownloadHelpers.GetRelevantPartNo (value);
                    ActualInECURelevantProjectName = DownloadHelpers.GetRelevantProjectIdent (value);

                    NotifyPropertyChanged("ActualInECUDataSetName");
                }
            }
        }
        string ActualInECUSoftwareNameValue = string.Empty;
        /// <summary>
        /// SetDatSet compares this with RequestedSoftwareName using string ==, which is ordinal and
        /// case-sensitive. Names that differ only in letter case therefore count as not in the ECU.
        /// </summary>
        public string ActualInECUSoftwareName
        {
             get
            {
                return ActualInECUSoftwareNameValue;
            }
            set
            {
                if (value != ActualInECUSoftwareNameValue)
                {
                    ActualInECUSoftwareNameValue = value;
                    NotifyPropertyChanged("ActualInECUSoftwareName");
                } 
            }
        }

        string ActualInECUHardwareNameValue = string.Empty;
        public string ActualInECUHardwareName
        {
            get
            {
                return ActualInECUHardwareNameValue;
            }
            set
            {
                if (value != ActualInECUHardwareNameValue)
                {
                    ActualInECUHardwareNameValue = value;
                    NotifyPropertyChanged("ActualInECUHardwareName");
                }
            }
        }

        string ActualInECUProjectNameValue = string.Empty;
        public string ActualInECURelevantProjectName
        {
            get
            {
                return ActualInECUProjectNameValue;
            }
            set
            {
                if (value != ActualInECUProjectNameValue)
                {
                    ActualInECUProjectNameValue = value;
                    NotifyPropertyChanged("ActualInECURelevantProjectName");
                }
            }
        }

        string ActualInECUPartNoNameValue = string.Empty;
        /// <summary>
        /// SetDatSet assigns this directly after trimming, without going through
        /// ActualInECUDataSetName. Only its first seven characters are used in the part-number
        /// comparison.
        /// </summary>
        public string ActualInECUPartNoName
        {
            get
            {
                return ActualInECUPartNoNameValue;
            }

            set
            {
                if (value != ActualInECUPartNoNameValue)
                {
                    ActualInECUPartNoNameValue = value;
                    NotifyPropertyChanged("ActualInECUPartNoName");
                }
            }
        }

        string ActualInECURelativePartNoNameValue = string.Empty;
        public string ActualInECURelativePartNoName
        {
            get
            {
                return ActualInECURelativePartNoNameValue;
            }
            set
            {
                if (value != ActualInECURelativePartNoNameValue)
                {
                    ActualInECURelativePartNoNameValue = value;
                    NotifyPropertyChanged("ActualInECURelativePartNoName");
                }
            }
        }

        string FileOpenFilterSoftwareValue = string.Empty;
        /// <summary>
        /// Follows the Windows file dialog filter format, "description|pattern". SetDatSet sets it
        /// to the exact expected file name, so a dialog using this filter shows only that one file.
        /// </summary>
        public string FileOpenFilterSoftware
        {
            get
            {
                return FileOpenFilterSoftwareValue;
            }
            set
            {
                if (value != FileOpenFilterSoftwareValue)
                {
                    FileOpenFilterSoftwareValue = value;
                    NotifyPropertyChanged("FileOpenFilterSoftware");
                }
            }
        }

        string SelectedDataSetECUSachnummerValue = string.Empty;
        /// <summary>
        /// Stored trimmed by SetDatSet. The part-number check only passes when this value is
        /// exactly 10 characters long.
        /// </summary>
        public string SelectedDataSetECUSachnummer
        {
            get
            {
                return SelectedDataSetECUSachnummerValue;
            }
            set
            {
                if (value != SelectedDataSetECUSachnummerValue)
                {
                    SelectedDataSetECUSachnummerValue = value;
                    NotifyPropertyChanged("SelectedDataSetECUSachnummer");
                }
            }
        }

        string SelectedDataSetNameValue = string.Empty;
        public string SelectedDataSetName
        {
            get
            {
                return SelectedDataSetNameValue;
            }
            set
            {
                if (value != SelectedDataSetNameValue)
                {
                    SelectedDataSetNameValue = value;
                    NotifyPropertyChanged("SelectedDataSetName");
                }
            }
        }

        string SelectedDataSetOEMInfoValue = string.Empty;
        public string SelectedDataSetOEMInfo
        {
            get
            {
                return SelectedDataSetOEMInfoValue;
            }
            set
            {
                if (value != SelectedDataSetOEMInfoValue)
                {
                    SelectedDataSetOEMInfoValue = value;
                    NotifyPropertyChanged("SelectedDataSetOEMInfo");
                }
            }
        }

        string SelectedDataSetEngineInfoValue = string.Empty;
        public string SelectedDataSetEngineInfo
        {
            get
            {
                return SelectedDataSetEngineInfoValue;
            }
            set
            {
                if (value != SelectedDataSetEngineInfoValue)
                {
                    SelectedDataSetEngineInfoValue = value;
                    NotifyPropertyChanged("SelectedDataSetEngineInfo");
                }
            }
        }

        string SelectedDataSetVehicleInfoValue = string.Empty;
        public string SelectedDataSetVehicleInfo
        {
            get
            {
                return SelectedDataSetVehicleInfoValue;
            }
            set
            {
                if (value != SelectedDataSetVehicleInfoValue)
                {
                    SelectedDataSetVehicleInfoValue = value;
                    NotifyPropertyChanged("SelectedDataSetVehicleInfo");
                }
            }
        }

        string SelectedDataSetTransmissionInfoValue = string.Empty;
        public string SelectedDataSetTransmissionInfo
        {
            get
            {
                return SelectedDataSetTransmissionInfoValue;
            }
            set
            {
                if (value != SelectedDataSetTransmissionInfoValue)
                {
                    SelectedDataSetTransmissionInfoValue = value;
                    NotifyPropertyChanged("SelectedDataSetTransmissionInfo");
                }
            }
        }

        string SelectedDataSetFileValue = string.Empty;
        public string SelectedDataSetFile
        {
            get
            {
                return SelectedDataSetFileValue;
            }
        }

        bool SelectedDataSetContentIsValidValue = false;
        /// <summary>
        /// SetDatSet always sets this to true. CheckLoadListCompleted reads it only in the forced
        /// full download branch.
        /// </summary>
        public bool SelectedDataSetContentIsValid
        {
            get
            {
                return SelectedDataSetContentIsValidValue;
            }
            set
            {
                if (value != SelectedDataSetContentIsValidValue)
                {
                    SelectedDataSetContentIsValidValue = value;
                    NotifyPropertyChanged(nameof(SelectedDataSetContentIsValid));
                }
            }
        }

        string SelectedDataSetContentValue = string.Empty;
        public string SelectedDataSetContent
        {
            get
            {
                return SelectedDataSetContentValue;
            }
            set
            {
                if (value != SelectedDataSetContentValue)
                {
                    SelectedDataSetContentValue = value;
                    NotifyPropertyChanged(nameof(SelectedDataSetContent));
                }
            }
        }

        bool SelectedDataSetIsPrototypValue = false;
        /// <summary>
        /// When true, CheckLoadListCompleted raises WarningPrototypCheck. The flag has no effect on
        /// which items get loaded.
        /// </summary>
        public bool SelectedDataSetIsPrototyp
        {
            get
            {
                return SelectedDataSetIsPrototypValue;
            }
            set
            {
                if (value != SelectedDataSetIsPrototypValue)
                {
                    SelectedDataSetIsPrototypValue = value;
                    NotifyPropertyChanged(nameof(SelectedDataSetIsPrototyp));
                }
            }
        }

        bool SelectedDataSetIsInECUValue = false;
        public bool SelectedDataSetIsInECU
        {
            get
            {
                return SelectedDataSetIsInECUValue;
            }
            set
            {
                if (value != SelectedDataSetIsInECUValue)
                {
                    SelectedDataSetIsInECUValue = value;
                    NotifyPropertyChanged(nameof(SelectedDataSetIsInECU));
                }
            }
        }

        string RequestedSoftwareNameValue = string.Empty;
        /// <summary>
        /// Besides being compared with the ECU's software name, this value is used to build the hex
        /// file name that SetDatSet looks for.
        /// </summary>
        public string RequestedSoftwareName
        {
            get
            {
                return RequestedSoftwareNameValue;
            }
            set
            {
                if (value != RequestedSoftwareNameValue)
                {
                    RequestedSoftwareNameValue = value;
                    NotifyPropertyChanged("RequestedSoftwareName");
                } 
            }
        }

        private void CheckRequestedSoftware()
        {
            RequestedSoftwareName    = NotAvailable;
            RequestedSoftwareFile    = NotAvailable;
            RequestedSoftwareContent = NotAvailable;
            
            RequestedSoftwareContentIsValid = false;
            RequestedSoftwareIsInECU        = false;
            RequestedSoftwareUserSelectionNeeded = false;

            FileOpenFilterSoftware = "n.a (*.n.a.)|*.n.a.";

            try
            {
                int pos = SelectedDataSetNameValue.LastIndexOf('-');
                RequestedSoftwareName = SelectedDataSetNameValue.Substring(0, pos);

                FileOpenFilterSoftware = "Software |" + RequestedSoftwareName + ".hex";

                if ((ActualInECUSoftwareName != null) && (RequestedSoftwareName != null) && (RequestedSoftwareName == ActualInECUSoftwareName))
                {
                    RequestedSoftwareIsInECU = true;
                }

                //Aus dem E200 Ordner versuchen...
                string file = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathE200Software, RequestedSoftwareName + ".hex");

                if (File.Exists(file))
                {
                    RequestedSoftwareFile = file;
                }
                else
                {
                    file = Path.Combine(FileNameMapping.Instance.PathProgFilesSoftware, RequestedSoftwareName + ".hex");

                    if (File.Exists(file))
                    {
                        RequestedSoftwareFile = file;
                    }
                    else
                    {
                        //Wenn immer noch nicht gefunden, im Progdata Ordner...
                        file = Path.Combine(FileNameMapping.Instance.PathProgDataSoftware, RequestedSoftwareName + ".hex");

                        if (File.Exists(file))
                        {
                            RequestedSoftwareFile = file;
                        }
                        else if (RequestedSoftwareIsInECU == false)
                        {
                            RequestedSoftwareUserSelectionNeeded = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);

                RequestedSoftwareName = NotAvailable;
                RequestedSoftwareFile = NotAvailable;
                RequestedSoftwareContent = NotAvailable;

                RequestedSoftwareContentIsValid = false;
                RequestedSoftwareIsInECU        = false;
            }
        }

        

        string RequestedSoftwareFileValue = string.Empty;
        public string RequestedSoftwareFile
        {
            get
            {
                return RequestedSoftwareFileValue;
            }
            set
            {
                // The side effects below run only when the path actually changes. Setting the same
                // path again neither reloads the file nor recomputes the load list.
                if (value != RequestedSoftwareFileValue)
                {
                    RequestedSoftwareFileValue = value;
                    
                    // An existing file is read right away through
                    // DownloadHelper.GetHexContentFromFile. An empty result means no usable
                    // content, so the user is asked to choose a file and the content is marked
                    // invalid.
                    if (File.Exists(value))
                    {
                        RequestedSoftwareContent = DownloadHelper.GetHexContentFromFile(value, true);

                        if (RequestedSoftwareContent == "")
                        {
                            RequestedSoftwareUserSelectionNeeded = true;
                            RequestedSoftwareContentIsValid = false;
                        }
                        else
                        {
                            RequestedSoftwareUserSelectionNeeded = false;
                            RequestedSoftwareContentIsValid = true;
                        }
                    }
                    else
                    {
                        // When the path does not exist, only the validity flag is cleared.
                        // RequestedSoftwareContent and RequestedSoftwareUserSelectionNeeded keep
                        // their previous values.
                        RequestedSoftwareContentIsValid = false;
                    }

                    // The load plan is recomputed before this property's own notification. That
                    // way, listeners reacting to the file change already see the updated
                    // LoadSoftware, LoadDataSet and LoadListReady values.
                    CheckLoadListCompleted();
                    NotifyPropertyChanged("RequestedSoftwareFile");
                }
            }
        }

        string RequestedSoftwareContentValue = string.Empty;
        /// <summary>
        /// Holds the hex content read from RequestedSoftwareFile. An empty string here is treated
        /// as no content by both the file setter and SetDatSet.
        /// </summary>
        public string RequestedSoftwareContent
        {
            get
            {
                return RequestedSoftwareContentValue;
            }
            set
            {
                if (value != RequestedSoftwareContentValue)
                {
                    RequestedSoftwareContentValue = value;
                    
                    NotifyPropertyChanged("RequestedSoftwareContent");
                }
            }
        }

        bool RequestedSoftwareContentIsValidValue = false;
        public bool RequestedSoftwareContentIsValid
        {
            get
            {
                return RequestedSoftwareContentIsValidValue;
            }
            set
            {
                if (value != RequestedSoftwareContentIsValidValue)
                {
                    RequestedSoftwareContentIsValidValue = value;
                    NotifyPropertyChanged("RequestedSoftwareContentIsValid");
                }
            }
        }

        bool RequestedSoftwareIsInECUValue = false;
        public bool RequestedSoftwareIsInECU
        {
            get
            {
                return RequestedSoftwareIsInECUValue;
            }
            set
            {
                if (value != RequestedSoftwareIsInECUValue)
                {
                    RequestedSoftwareIsInECUValue = value;
                    NotifyPropertyChanged("RequestedSoftwareIsInECU");
                }
            }
        }

        bool RequestedSoftwareUserSelectionNeededValue = false;
        /// <summary>
        /// Set to true when the software has to be flashed but no valid hex content is available,
        /// so the user has to pick the file.
        /// </summary>
        public bool RequestedSoftwareUserSelectionNeeded
        {
            get
            {
                return RequestedSoftwareUserSelectionNeededValue;
            }
            set
            {
                if (value != RequestedSoftwareUserSelectionNeededValue)
                {
                    RequestedSoftwareUserSelectionNeededValue = value;
                    NotifyPropertyChanged("RequestedSoftwareUserSelectionNeeded");
                }
            }
        }

        bool LoadListReadyValue = false;
        /// <summary>
        /// True only when CheckLoadListCompleted finds a complete plan: the software already in the
        /// ECU, valid software content for a normal download, or, in the forced case, valid data
        /// set and software content.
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
                    NotifyPropertyChanged("LoadListReady");
                }
            }
        }

        bool LoadSoftwareValue = false;
        public bool LoadSoftware
        {
            get
            {
                return LoadSoftwareValue;
            }
            set
            {
                if (value != LoadSoftwareValue)
                {
                    LoadSoftwareValue = value;
                    NotifyPropertyChanged("LoadSoftware");
                }
            }
        }

        bool LoadDataSetValue = false;
        public bool LoadDataSet
        {
            get
            {
                return LoadDataSetValue;
            }
            set
            {
                if (value != LoadDataSetValue)
                {
                    LoadDataSetValue = value;
                    NotifyPropertyChanged("LoadDataSet");
                }
            }
        }

        bool WarningPartNoCheckValue = false;
        public bool WarningPartNoCheck
        {
            get
            {
                return WarningPartNoCheckValue;
            }
            set
            {
                if (value != WarningPartNoCheckValue)
                {
                    WarningPartNoCheckValue = value;
                    NotifyPropertyChanged("WarningPartNoCheck");
                }
            }
        }

        bool WarningPrototypCheckValue = false;
        public bool WarningPrototypCheck
        {
            get
            {
                return WarningPrototypCheckValue;
            }
            set
            {
                if (value != WarningPrototypCheckValue)
                {
                    WarningPrototypCheckValue = value;
                    NotifyPropertyChanged("WarningPrototypCheck");
                }
            }
        }

        bool forcedFullDownloadValue = false;
        public bool ForcedFullDownload
        {
            get
            {
                return forcedFullDownloadValue;
            }
            set
            {
                if (value != forcedFullDownloadValue)
                {
                    forcedFullDownloadValue = value;

                    // Toggling the forced mode recomputes the plan immediately. This can switch
                    // LoadSoftware on and make LoadListReady depend on valid software content.
                    CheckLoadListCompleted();

                    NotifyPropertyChanged("ForcedFullDownload");
                }
            }
        }


        bool forecdFullDownloadEnabledValue = true;
        /// <summary>
        /// CheckLoadListCompleted sets this to match RequestedSoftwareIsInECU. The option is
        /// offered only when the software is already present, because otherwise the software is
        /// loaded anyway.
        /// </summary>
        public bool ForecdFullDownloadEnabled
        {
            get
            {
                return forecdFullDownloadEnabledValue;
            }
            set
            {
                if (value != forecdFullDownloadEnabledValue)
                {
                    forecdFullDownloadEnabledValue = value;
                    NotifyPropertyChanged("ForecdFullDownloadEnabled");
                }
            }
        }

        /// <summary>
        /// Rebuilds the load plan from scratch using RequestedSoftwareIsInECU,
        /// RequestedSoftwareContentIsValid, SelectedDataSetContentIsValid,
        /// SelectedDataSetIsPrototyp and ForcedFullDownload. It writes only flags and reads no
        /// files, so it can be called after any of those inputs change.
        /// </summary>
        private void CheckLoadListCompleted()
        {
            // Everything is reset first, so any case that no branch below matches ends with
            // nothing to load and LoadListReady false. A flag that ends up true again raises two
            // notifications during one call: first false, then true.
            LoadSoftware     = false;
            LoadDataSet      = false;
            LoadListReady    = false;
            WarningPrototypCheck = false;
            ForecdFullDownloadEnabled = true;

            if (SelectedDataSetIsPrototyp == true)
            {
                WarningPrototypCheck = true;
            }

            // The two branches together set the flag equal to RequestedSoftwareIsInECU.
            if (RequestedSoftwareIsInECU == false)
            {
                ForecdFullDownloadEnabled = false;
            }
            else if (RequestedSoftwareIsInECU == true)
            {
                ForecdFullDownloadEnabled = true;
            }

            // Software missing from the ECU with valid hex content gives a full download of
            // software plus data set. Software missing with invalid content matches neither
            // branch, so the plan stays empty and not ready.
            if ((RequestedSoftwareIsInECU == false) && (RequestedSoftwareContentIsValid == true))
            {
                LoadSoftware     = true;
                LoadDataSet      = true;
                LoadListReady    = true;
            }
            else if (RequestedSoftwareIsInECU == true)
            {
                // The matching software is already flashed, so only the data set is written. This
                // is ready regardless of whether any hex file was found.
                LoadSoftware = false;
                LoadDataSet  = true;
                LoadListReady = true;
            }

            // A forced full download overrides the earlier result and always plans to load both
            // parts. Example: software in ECU, no hex file found → LoadSoftware true,
            // LoadListReady false, and the user is asked for the file.
            if (ForcedFullDownload == true)
            {
                LoadSoftware     = true;
                LoadDataSet      = true;

                if ((SelectedDataSetContentIsValid == true) && (RequestedSoftwareContentIsValid == true))
                {
                    LoadListReady = true;
                }
                else
                {
                    //Ein Download kommt in Frage, so muss man den User fragen wo die Software liegt,
                    //sonst können wir das garnicht machen
                    if (RequestedSoftwareContentIsValid == false)
                    {
                        // Only a missing software image can be fixed by a file choice here. The
                        // data set content comes from SetDatSet, so it is not requested from the
                        // user.
                        RequestedSoftwareUserSelectionNeeded = true;
                    }

                    LoadListReady = false;
                }
            }
        }   

        /// <summary>
        /// Takes a new data set selection and everything the caller knows about the ECU, then
        /// recomputes all derived flags. NewECUSachnummer, ActualECUNumber and SoftwareName must
        /// not be null, because Trim and Replace are called on them. The hex file is searched for
        /// only in the E200 software path.
        /// </summary>
        public void SetDatSet(string NewECUSachnummer,
            string ActualECUNumber,
            string SoftwareName,
            string DatasetName, string DataSetContent, 
            bool DataSetInECU, 
            bool SelectedDataSetPrototyp,
            string OEMInfo, string VehicleInfo, string EngineInfo, string TransmissionInfo, string SoftwareInECU)
        {
            SelectedDataSetECUSachnummer = NewECUSachnummer.Trim();
            // The content is passed in by the caller, so it is marked valid without any check of
            // DataSetContent itself.
            SelectedDataSetContentIsValid = true;
            SelectedDataSetIsInECU = DataSetInECU;
            SelectedDataSetIsPrototyp = SelectedDataSetPrototyp;
            SelectedDataSetContent = DataSetContent;
            RequestedSoftwareName = SoftwareName;
            ActualInECUSoftwareName = SoftwareInECU;
            ActualInECUPartNoName = ActualECUNumber.Trim();
            SelectedDataSetName = DatasetName;
            SelectedDataSetOEMInfo = OEMInfo;
            SelectedDataSetTransmissionInfo = TransmissionInfo;
            SelectedDataSetEngineInfo = EngineInfo;
            SelectedDataSetVehicleInfo = VehicleInfo;

            // Defaults to warning. The warning is cleared only when both part numbers are exactly
            // 10 characters long and share the same first seven characters.
            WarningPartNoCheck = true;

            if ((ActualInECUPartNoName.Length == 10) && (SelectedDataSetECUSachnummer.Length == 10))
            {
                // Example: ECU "1234567001" and data set "1234567002" share "1234567", so there is
                // no warning. A 9-character number always warns, even if its prefix matches.
                string severalPartNo = ActualInECUPartNoName.Substring(0, 7);
                if (SelectedDataSetECUSachnummer.Substring(0, 7) == severalPartNo) 
                {
                    WarningPartNoCheck = false;
                }
                else
                {
                    WarningPartNoCheck = true;
                }
            }
            else
            {
                WarningPartNoCheck = true;
            }

            // When the ECU already runs the requested software, no file selection is needed. The
            // file lookup below still runs so that a forced full download can use the file.
            if (ActualInECUSoftwareName == RequestedSoftwareName)
            {
                RequestedSoftwareIsInECU = true;

                RequestedSoftwareUserSelectionNeeded = false;              
            }
            else
            {
                RequestedSoftwareIsInECU = false;
            }

            // The file name is derived from the software name by replacing dots with underscores,
            // then trimming and adding ".hex". For example, "ABC.01 " becomes "ABC_01.hex".
            string searchSoftware = RequestedSoftwareName.Replace(".", "_").Trim() + ".hex";
            FileOpenFilterSoftware = "Software|" + searchSoftware;

            RequestedSoftwareUserSelectionNeeded = false;              
            
            // Only the E200 software folder from the settings is searched.
            string SoftwareFileName = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathE200Software, searchSoftware);
            RequestedSoftwareUserSelectionNeeded = false;              

            if (File.Exists(SoftwareFileName))
            {
                string hexContent    = DownloadHelper.GetHexContentFromFile(SoftwareFileName, true);
                if (hexContent != "")
                {
                    // The content is assigned before the path. The RequestedSoftwareFile setter
                    // then reads the same file again and recomputes the plan, provided the path
                    // differs from the current one.
                    RequestedSoftwareContent = hexContent;
                    RequestedSoftwareFile    = SoftwareFileName;
                    RequestedSoftwareContentIsValid = true;
                }
                else
                {
                    // An existing file that yields no hex content clears content and path. User
                    // selection is requested only when the software is not already in the ECU.
                    RequestedSoftwareContent = "";
                    RequestedSoftwareFile = "";

                    if (RequestedSoftwareIsInECU == false)
                    {
                        RequestedSoftwareUserSelectionNeeded = true;
                    }
                }
            }
            else
            {
                // A missing file is treated the same way: the content is marked invalid, and user
                // selection is requested only when the software has to be flashed.
                RequestedSoftwareContentIsValid = false;

                // Setting the placeholder path goes through the file setter. Its File.Exists check
                // decides validity again and triggers a plan recomputation if the path changed.
                RequestedSoftwareFile = "n.a.";

                if (RequestedSoftwareIsInECU == false)
                {
                    RequestedSoftwareUserSelectionNeeded = true;
                }
            }

            // Runs last so the plan reflects every flag set above, including the case where no
            // file setter ran because the path was unchanged.
            CheckLoadListCompleted();
        }
    }
}
