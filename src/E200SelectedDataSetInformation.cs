/*
 * Holds the bindable state of one data set file chosen for download to an ECU, and decides from it
 * whether the download may start. SetNewDataSet fills the text fields from a ZUORD entry and the
 * file, sets the content, part number, prototype and already-in-ECU flags, and then calls
 * CheckValidity. CheckValidity sets EverythingIsValid, AllowDownload and ShowProcessChecker from
 * those flags, the IgnoreChecks choice and the permission stored by the last SetNewDataSet call.
 * Setting IgnoreChecks reruns CheckValidity, so the download flags follow the user's choice
 * without another SetNewDataSet. Each property setter raises PropertyChanged only when the value
 * actually changes, and ResetALL restores the placeholder state used at construction and after any
 * error.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.ZuordTabX;

namespace CallaRel.Pages
{
    /// <summary>
    /// This is the the entity class which is the information
    /// collecter for the datasets.
    /// </summary>
    public class E200SelectedDataSetInformation : INotifyPropertyChanged
    {
        private string strDataSetName;              // data set name
        private string strDataSetContent;           // data set content
        private string strRequestedSoftware;        // this is the Software number which is used from ZUORD Table
        private string strRequestedSoftwareName;    // this is the Software version which is used from ZUORD Table
        private string strSteuerungsSachnummer;     // this is the desired Steuerung Sachnummer from ZUORD Table
        private string strInfoVehicle;              // this is the desired information
        private string strInfoEngine;               // this is the desired information
        private string strInfoOEM;                  // this is the desired information
        private string strInfoTransmission;         // this is the desired information

        public E200SelectedDataSetInformation()
        {
            // ResetALL sets the placeholder state here before any handler can subscribe, so
            // NotifyPropertyChanged finds PropertyChanged null and raises nothing.
            ResetALL();
        }

        #region DownloadFlags
        /// <summary>
        /// Permission passed into SetNewDataSet and read only by CheckValidity; ResetALL leaves it
        /// unchanged, so it keeps its value after a reset that follows an error.
        /// </summary>
        private bool bUserIsAllowedToIgnorChecks;

        private bool bEverythingIsValid;
        /// <summary>
        /// Set by CheckValidity and the reset paths; true only when content, part number, prototype
        /// and in-ECU checks all pass. Like every setter here, it compares first, so bound views
        /// get no event for an unchanged value.
        /// </summary>
        public bool EverythingIsValid
        {
            get { return bEverythingIsValid; }
            set
            {
                if (value != this.bEverythingIsValid)
                {
                    this.bEverythingIsValid = value;
                    NotifyPropertyChanged("EverythingIsValid");
                }
            }
        }

        private bool bAllowDownload;
        /// <summary>
        /// True when the download may start: either all four checks pass, or IgnoreChecks is set
        /// and the content is valid.
        /// </summary>
        public bool AllowDownload
        {
            get { return bAllowDownload; }
            set
            {
                if (value != this.bAllowDownload)
                {
                    this.bAllowDownload = value;
                    NotifyPropertyChanged("AllowDownload");
                }
            }
        }

        private bool bShowProcessChecker;
        /// <summary>
        /// Offers the override of a failed check: shown when the user holds the permission and the
        /// content is valid, or when the only failure is that the data set is already in the ECU.
        /// The IgnoreChecks branch of CheckValidity leaves it as it was.
        /// </summary>
        public bool ShowProcessChecker
        {
            get { return bShowProcessChecker; }
            set
            {
                if (value != this.bShowProcessChecker)
                {
                    this.bShowProcessChecker = value;
                    NotifyPropertyChanged("ShowProcessChecker");
                }
            }
        }

        private bool bIgnoreChecks;
        public bool IgnoreChecks
        {
            get { return bIgnoreChecks; }
            set
            {
                if (value != this.bIgnoreChecks)
                {
                    this.bIgnoreChecks = value;
                    // Reevaluates before raising IgnoreChecks, so subscribers see AllowDownload
                    // change first; e.g. ticking it with valid content turns AllowDownload true
                    // without a new SetNewDataSet call.
                    CheckValidity();
                    NotifyPropertyChanged("IgnoreChecks");
                }
            }
        }

        private bool bSelectedDataSetIsInECU;
        public bool SelectedDataSetIsInECU
        {
            get { return bSelectedDataSetIsInECU; }
            set
            {
                if (value != this.bSelectedDataSetIsInECU)
                {
                    this.bSelectedDataSetIsInECU = value;
                    NotifyPropertyChanged("SelectedDataSetIsInECU");
                }
            }
        }

        private bool bContentIsValid;
        public bool ContentIsValid
        {
            get { return bContentIsValid; }
            set
            {
                if (value != this.bContentIsValid)
                {
                    this.bContentIsValid = value;
                    NotifyPropertyChanged("ContentIsValid");
                }
            }
        }

        private bool bPartNumberIsValid;
        public bool PartNumberIsValid
        {
            get { return bPartNumberIsValid; }
            set
            {
                if (value != this.bPartNumberIsValid)
                {
                    this.bPartNumberIsValid = value;
                    NotifyPropertyChanged("PartNumberIsValid");
                }
            }
        }

        private bool bIsPrototyp;
        public bool IsPrototyp
        {
            get { return bIsPrototyp; }
            set
            {
                if (value != this.bIsPrototyp)
                {
                    this.bIsPrototyp = value;
                    NotifyPropertyChanged("IsPrototyp");
                }
            }
        }

        private bool bIsSelected;
        public bool IsSelected
        {
            get { return bIsSelected; }
            set
            {
                if (value != this.bIsSelected)
                {
                    this.bIsSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
        #endregion

        #region DataSetInformation
        public string DataSetName
        {
            get { return strDataSetName; }
            set
            {
                if (value != this.strDataSetName)
                {
                    this.strDataSetName = value;
                    NotifyPropertyChanged("DataSetName");
                }
            }
        }
        public string DataSetContent
        {
            get { return strDataSetContent; }
            set
            {
                if (value != this.strDataSetContent)
                {
                    this.strDataSetContent = value;
                    NotifyPropertyChanged("DataSetContent");
                }
            }
        }
        public string RequestedSoftware
        {
            get { return strRequestedSoftware; }
            set
            {
                if (value != this.strRequestedSoftware)
                {
                    this.strRequestedSoftware = value;
                    NotifyPropertyChanged("RequestedSoftware");
                }
            }
        }
        public string RequestedSoftwareName
        {
            get { return strRequestedSoftwareName; }
            set
            {
                if (value != this.strRequestedSoftwareName)
                {
                    this.strRequestedSoftwareName = value;
                    NotifyPropertyChanged("RequestedSoftwareName");
                }
            }
        }
        public string SteuerungsSachnummer
        {
            get { return strSteuerungsSachnummer; }
            set
            {
                if (value != this.strSteuerungsSachnummer)
                {
                    this.strSteuerungsSachnummer = value;
                    NotifyPropertyChanged("SteuerungsSachnummer");
                }
            }
        }
        public string InfoVehicle
        {
            get { return strInfoVehicle; }
            set
            {
                if (value != this.strInfoVehicle)
                {
                    this.strInfoVehicle = value;
                    NotifyPropertyChanged("InfoVehicle");
                }
            }
        }
        public string InfoEngine
        {
            get { return strInfoEngine; }
            set
            {
                if (value != this.strInfoEngine)
                {
                    this.strInfoEngine = value;
                    NotifyPropertyChanged("InfoEngine");
                }
            }
        }
        public string InfoOEM
        {
            get { return strInfoOEM; }
            set
            {
                if (value != this.strInfoOEM)
                {
                    this.strInfoOEM = value;
                    NotifyPropertyChanged("InfoOEM");
                }
            }
        }
        public string InfoTransmission
        {
            get { return strInfoTransmission; }
            set
            {
                if (value != this.strInfoTransmission)
                {
                    this.strInfoTransmission = value;
                    NotifyPropertyChanged("InfoTransmission");
                }
            }
        }
        #endregion

        /// <summary>
        /// This method is uses for updating the information when the user changes
        /// the selected data set in the dataset list.
        /// </summary>
        /// <param name="FullFilename">Path and Filename</param>
        /// <param name="actualECUInfo">ECU Information which is required for checks</param>
        /// <param name="UserIsAllowedToIgnorChecks"> </param>
        public void SetNewDataSet(string FullFilename, 
            DownloadECUIdentification actualECUInfo, 
            bool UserIsAllowedToIgnorChecks,
            ObservableZuordEntrie ZuordSet)
        {
            try
            {
                // Stored before the file check, so the final CheckValidity uses this call's
                // permission, also when the file is missing.
                bUserIsAllowedToIgnorChecks = UserIsAllowedToIgnorChecks;
                // File.Exists returns false for a null or empty path as well, so such input lands
                // in the not-available branch instead of throwing.
                if (System.IO.File.Exists(FullFilename))
                {
                    SteuerungsSachnummer = ZuordSet.SteuerungSachnummer;
                    InfoVehicle = ZuordSet.Vehicle;
                    InfoEngine = ZuordSet.Motor;
                    InfoTransmission = ZuordSet.Getriebebauart;
                    InfoOEM = ZuordSet.OEM;
                    RequestedSoftwareName = ZuordSet.SoftwareVersion;                    
                    
                    // An 8-character name is split 2-4-2 with dots, e.g. a path ending in
                    // AB1234CD.hex gives AB1234CD and then AB.1234.CD; a name of any other length
                    // is used unchanged.
                    string strName = Path.GetFileNameWithoutExtension(FullFilename);
                    if (strName.Length == 8)
                    {
                        DataSetName = strName.Substring(0, 2) + "." +
                                      strName.Substring(2, 4) + "." +
                                      strName.Substring(6);
                    }
                    else
                    {
                        DataSetName = strName;
                    }
                
                    // A failure while reading the file goes to the outer catch, which logs it and
                    // calls ResetALL.
                    DataSetContent = DownloadHelper.GetHexContentFromFile(FullFilename, true);
                    // An empty hex string means the file gave no usable content. Then IsSelected
                    // is cleared and the content, part number, prototype and in-ECU flags get the
                    // same blocking values as in ResetALL.
                    if (DataSetContent != "")
                    {
                        IsSelected = true;
                        ContentIsValid = true;

                        #region PartNumberIsValid

                        // Both numbers must be exactly 10 characters, and only the first 7 are
                        // compared, lower-cased, so the last 3 characters do not matter. E.g.
                        // 1234567A08 and 1234567a12 match, while a 9-character ECU value fails.
                        if (ZuordSet.SteuerungSachnummer.Length == 10 &&
                            actualECUInfo.SteuerungNummerE200.Length == 10)
                        {
                            var strZuordSteuerungsSN = ZuordSet.SteuerungSachnummer.Substring(0, 7).ToLower().Trim();
                            var strECUSteuerungsSN = actualECUInfo.SteuerungNummerE200.Substring(0, 7).ToLower().Trim();
                            if (strZuordSteuerungsSN == strECUSteuerungsSN)
                            {
                                PartNumberIsValid = true;
                            }
                            else
                            {
                                PartNumberIsValid = false;
                            }
                        }
                        else
                        {
                            PartNumberIsValid = false;
                        }

                        // The two characters at index 8 and 9 are read as a number, and a value
                        // below 10 marks a prototype. E.g. suffix 05 gives 5, a prototype; suffix
                        // 12 gives 12, not a prototype.
                        if (ZuordSet.SteuerungSachnummer.Length == 10)
                        {
                            try
                            {

                                if (Convert.ToInt32(ZuordSet.SteuerungSachnummer.Substring(8).ToLower().Trim()) < 10)
                                {
                                    IsPrototyp = true;
                                }
                                else
                                {
                                    IsPrototyp = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A suffix that Convert.ToInt32 cannot parse, such as letters, is
                                // logged and counted as a prototype, so it cannot pass the normal
                                // download check.
                                new Logger().Log(ex);
                                IsPrototyp = true;
                            }

                        }
                        else
                        {
                            // A ZUORD number of any length other than 10 also counts as a
                            // prototype.
                            IsPrototyp = true;
                        }
                        #endregion

                        // check if the selected dataset is already in the ECU
                        if (actualECUInfo.DataSet == DataSetName)
                        {
                            // The comparison uses the formatted DataSetName, so for an 8-character
                            // file name the ECU must report the dotted form, e.g. AB.1234.CD.
                            SelectedDataSetIsInECU = true;
                        }
                        else
                        {
                            SelectedDataSetIsInECU = false;
                        }
                    }
                    else
                    {
                        IsSelected = false;
                        ContentIsValid = false;
                        PartNumberIsValid = false;
                        IsPrototyp = true;
                        SelectedDataSetIsInECU = true;
                    }
                }
                else
                {
                    // Missing file: the text fields show placeholders and the flags take blocking
                    // values. With ContentIsValid false, the final CheckValidity leaves
                    // AllowDownload false and hides the process checker, whatever the permission.
                    DataSetName = "Selected DataSet is not available!";
                    DataSetContent = "n.a.";
                    RequestedSoftware = "n.a.";
                    RequestedSoftwareName = "n.a.";
                    SteuerungsSachnummer = "n.a.";
                    InfoVehicle = "n.a.";
                    InfoEngine = "n.a.";
                    InfoOEM = "n.a.";
                
                    EverythingIsValid = false;
                    AllowDownload = false;
                    ShowProcessChecker = false;
                    // If this clears an IgnoreChecks that was set, its setter already reevaluates
                    // with partly updated flags; the CheckValidity call below settles the final
                    // values.
                    IgnoreChecks = false;
                    SelectedDataSetIsInECU = true;
                    ContentIsValid = false;
                    PartNumberIsValid = false;
                    IsPrototyp = true;
                    IsSelected = true;
                }
                

                // Runs for both the found and the missing file, so the download flags match the
                // flags that were just set.
                CheckValidity();
            }
            catch (Exception ex)
            {
                // Any exception not handled by the inner try, e.g. from reading the file or from
                // reading the ZUORD or ECU values, is logged and the state goes back to the
                // placeholders.
                new Logger().Log(ex);
                ResetALL();
            }

        }

        /// <summary>
        ///  Reset all required variables to normal state. is used for restoring the class
        /// </summary>
        public void ResetALL()
        {
            // Sets placeholders and a blocking set of flags: prototype and in-ECU true, content
            // and part number false. It sets the download flags directly and does not touch
            // bUserIsAllowedToIgnorChecks; only the IgnoreChecks setter can trigger CheckValidity
            // from here.
            DataSetName = "n.a.";
            DataSetContent = "n.a.";
            RequestedSoftware = "n.a.";
            RequestedSoftwareName = "n.a.";
            SteuerungsSachnummer = "n.a.";
            InfoVehicle = "n.a.";
            InfoEngine = "n.a.";
            InfoOEM = "n.a.";
            InfoTransmission = "n.a.";

            EverythingIsValid = false;
            AllowDownload = false;
            ShowProcessChecker = false;
            IgnoreChecks = false;
            SelectedDataSetIsInECU = true;
            ContentIsValid = false;
            PartNumberIsValid = false;
            IsPrototyp = true;
            IsSelected = false;
        }


        /// <summary>
        /// Check the validity of the settings and update the components
        /// </summary>
        private void CheckValidity()
        {

            // data set is OK show normal download button
            if (ContentIsValid &&
                (IsPrototyp == false) &&
                (SelectedDataSetIsInECU == false) &&
                PartNumberIsValid)
            {
                // Normal path, with no override prompt. E.g. valid content, suffix 12, matching
                // part number and a different data set in the ECU.
                EverythingIsValid = true;
                ShowProcessChecker = false;
                AllowDownload = true;
                return;
            }

            // there were changes
            EverythingIsValid = false;

            // ignore of checks was selected
            if (IgnoreChecks)
            {
                // With IgnoreChecks set only content validity counts: prototype, part number and
                // in-ECU failures are bypassed, and ShowProcessChecker keeps its earlier value.
                if (ContentIsValid)
                {
                    AllowDownload = true;
                    return;
                }
                AllowDownload = false;
                return;
            }

            // From here on no path allows the download; the paths differ only in whether the
            // process checker is shown.
            AllowDownload = false;

            // user is allowed to ignore checks, but the option is not selected
            if (bUserIsAllowedToIgnorChecks)
            {
                // A permitted user is offered the override for any failed check as long as the
                // content is valid, e.g. for a prototype with suffix 05.
                if (ContentIsValid)
                {
                    EverythingIsValid = false;
                    ShowProcessChecker = true;
                    return;
                }

                EverythingIsValid = false;
                ShowProcessChecker = false;
                return;
            }

            // anything other state was now needed so the download finally can be executed
            if ((ContentIsValid) &&
                (IsPrototyp == false) &&
                (SelectedDataSetIsInECU == true) &&
                (PartNumberIsValid))
            {
                // Without the permission, the override is offered only when the single failure is
                // that the data set is already in the ECU, e.g. loading the same data set again.
                EverythingIsValid = false;
                ShowProcessChecker = true;
                return;
            }
            

            // Any other failure without the permission hides the override and keeps the download
            // blocked.
            EverythingIsValid = false;
            ShowProcessChecker = false;

        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            // PropertyChanged is null while nobody subscribes, as during the constructor's
            // ResetALL.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

    }
}
