using System.Collections.ObjectModel;
using System.ComponentModel;
using VDT.ApplicationFramework;
using VDT.DiagnosticLayer.Defines;

namespace CallaRel.Pages
{
    /// <summary>
    /// Identification of the connected ECU as the download pages use it: filled from the
    /// connection's ECU information, shown by VDTDownloadECUIdentification and handed on to the
    /// data set selection pages. Text values are "n.a." until they are known.
    /// </summary>
    public class DownloadECUIdentification : INotifyPropertyChanged
    {
        private const string strNotAvailable = "n.a.";

        public event PropertyChangedEventHandler PropertyChanged;

        public DownloadECUIdentification()
        {
            ResetObjekt();
        }

        /// <summary>
        /// Sets every value back to its "not known" state.
        /// </summary>
        public void ResetObjekt()
        {
            HardwareTyp = default(ECUHardwareTyp);
            ComProtocol = default(ComProtocolTyp);
            Software = strNotAvailable;
            SCSoftware = strNotAvailable;
            DataSet = strNotAvailable;
            Loader = strNotAvailable;
            ECUSerial = strNotAvailable;
            PartNumber = strNotAvailable;
            RelevantPartNumber = strNotAvailable;
            ProjektKennung = strNotAvailable;
            HalbzeugNr = strNotAvailable;
            HalbzeugNummerE200 = strNotAvailable;
            SteuerungNummerE200 = strNotAvailable;
            EOLconfiguration = strNotAvailable;
            EOLlist = null;
            IdentificationIsRead = false;
            IsE200Recovery = false;
        }

        #region Identification
        private ECUHardwareTyp eHardwareTyp;
        /// <summary>
        /// Gets or sets the hardware type of the ECU.
        /// </summary>
        public ECUHardwareTyp HardwareTyp
        {
            get { return eHardwareTyp; }
            set
            {
                if (value != eHardwareTyp)
                {
                    eHardwareTyp = value;
                    NotifyPropertyChanged("HardwareTyp");
                }
            }
        }

        private ComProtocolTyp eComProtocol;
        /// <summary>
        /// Gets or sets the protocol the ECU is connected with.
        /// </summary>
        public ComProtocolTyp ComProtocol
        {
            get { return eComProtocol; }
            set
            {
                if (value != eComProtocol)
                {
                    eComProtocol = value;
                    NotifyPropertyChanged("ComProtocol");
                }
            }
        }

        /// <summary>
        /// Gets the hardware name taken from the data set name ("n.a." if it is not known).
        /// </summary>
        public string Hardware
        {
            get
            {
                if (string.IsNullOrEmpty(strDataSet) || strDataSet == strNotAvailable)
                {
                    return strNotAvailable;
                }
                string strHardware = DownloadHelpers.GetHardware(strDataSet);
                return string.IsNullOrEmpty(strHardware) ? strNotAvailable : strHardware;
            }
        }

        private string strSoftware;
        /// <summary>
        /// Gets or sets the software identification read from the ECU.
        /// </summary>
        public string Software
        {
            get { return strSoftware; }
            set
            {
                if (value != strSoftware)
                {
                    strSoftware = value;
                    NotifyPropertyChanged("Software");
                }
            }
        }

        private string strSCSoftware;
        /// <summary>
        /// Gets or sets the SC software identification read from the ECU.
        /// </summary>
        public string SCSoftware
        {
            get { return strSCSoftware; }
            set
            {
                if (value != strSCSoftware)
                {
                    strSCSoftware = value;
                    NotifyPropertyChanged("SCSoftware");
                }
            }
        }

        private string strDataSet;
        /// <summary>
        /// Gets or sets the name of the data set in the ECU.
        /// </summary>
        public string DataSet
        {
            get { return strDataSet; }
            set
            {
                if (value != strDataSet)
                {
                    strDataSet = value;
                    NotifyPropertyChanged("DataSet");
                    NotifyPropertyChanged("Hardware");
                }
            }
        }

        private string strLoader;
        /// <summary>
        /// Gets or sets the loader identification read from the ECU.
        /// </summary>
        public string Loader
        {
            get { return strLoader; }
            set
            {
                if (value != strLoader)
                {
                    strLoader = value;
                    NotifyPropertyChanged("Loader");
                }
            }
        }

        private string strECUSerial;
        /// <summary>
        /// Gets or sets the ECU serial number.
        /// </summary>
        public string ECUSerial
        {
            get { return strECUSerial; }
            set
            {
                if (value != strECUSerial)
                {
                    strECUSerial = value;
                    NotifyPropertyChanged("ECUSerial");
                }
            }
        }

        private string strPartNumber;
        /// <summary>
        /// Gets or sets the part number (from the data set name, or the E200 control number).
        /// </summary>
        public string PartNumber
        {
            get { return strPartNumber; }
            set
            {
                if (value != strPartNumber)
                {
                    strPartNumber = value;
                    NotifyPropertyChanged("PartNumber");
                }
            }
        }

        private string strRelevantPartNumber;
        /// <summary>
        /// Gets or sets the relevant part number taken from the data set name.
        /// </summary>
        public string RelevantPartNumber
        {
            get { return strRelevantPartNumber; }
            set
            {
                if (value != strRelevantPartNumber)
                {
                    strRelevantPartNumber = value;
                    NotifyPropertyChanged("RelevantPartNumber");
                }
            }
        }

        private string strProjektKennung;
        /// <summary>
        /// Gets or sets the project identifier taken from the data set name.
        /// </summary>
        public string ProjektKennung
        {
            get { return strProjektKennung; }
            set
            {
                if (value != strProjektKennung)
                {
                    strProjektKennung = value;
                    NotifyPropertyChanged("ProjektKennung");
                }
            }
        }

        private string strHalbzeugNr;
        /// <summary>
        /// Gets or sets the semi-finished part number of the connected ECU.
        /// </summary>
        public string HalbzeugNr
        {
            get { return strHalbzeugNr; }
            set
            {
                if (value != strHalbzeugNr)
                {
                    strHalbzeugNr = value;
                    NotifyPropertyChanged("HalbzeugNr");
                }
            }
        }

        private string strHalbzeugNummerE200;
        /// <summary>
        /// Gets or sets the E200 semi-finished part number.
        /// </summary>
        public string HalbzeugNummerE200
        {
            get { return strHalbzeugNummerE200; }
            set
            {
                if (value != strHalbzeugNummerE200)
                {
                    strHalbzeugNummerE200 = value;
                    NotifyPropertyChanged("HalbzeugNummerE200");
                }
            }
        }

        private string strSteuerungNummerE200;
        /// <summary>
        /// Gets or sets the E200 control number.
        /// </summary>
        public string SteuerungNummerE200
        {
            get { return strSteuerungNummerE200; }
            set
            {
                if (value != strSteuerungNummerE200)
                {
                    strSteuerungNummerE200 = value;
                    NotifyPropertyChanged("SteuerungNummerE200");
                }
            }
        }

        private string strEOLconfiguration;
        /// <summary>
        /// Gets or sets the text describing the EOL configuration state.
        /// </summary>
        public string EOLconfiguration
        {
            get { return strEOLconfiguration; }
            set
            {
                if (value != strEOLconfiguration)
                {
                    strEOLconfiguration = value;
                    NotifyPropertyChanged("EOLconfiguration");
                }
            }
        }

        #endregion

        #region State
        private ObservableCollection<EOLConfigurationClass> objEOLlist;
        /// <summary>
        /// Gets or sets the EOL parameters that differ from their defaults.
        /// </summary>
        public ObservableCollection<EOLConfigurationClass> EOLlist
        {
            get { return objEOLlist; }
            set
            {
                if (value != objEOLlist)
                {
                    objEOLlist = value;
                    NotifyPropertyChanged("EOLlist");
                }
            }
        }

        private bool bIdentificationIsRead;
        /// <summary>
        /// Gets or sets whether the identification (and EOL state) has been read from the ECU.
        /// </summary>
        public bool IdentificationIsRead
        {
            get { return bIdentificationIsRead; }
            set
            {
                if (value != bIdentificationIsRead)
                {
                    bIdentificationIsRead = value;
                    NotifyPropertyChanged("IdentificationIsRead");
                }
            }
        }

        private bool bIsE200Recovery;
        /// <summary>
        /// Gets or sets whether the ECU is an E200 board in recovery mode.
        /// </summary>
        public bool IsE200Recovery
        {
            get { return bIsE200Recovery; }
            set
            {
                if (value != bIsE200Recovery)
                {
                    bIsE200Recovery = value;
                    NotifyPropertyChanged("IsE200Recovery");
                }
            }
        }
        #endregion

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
