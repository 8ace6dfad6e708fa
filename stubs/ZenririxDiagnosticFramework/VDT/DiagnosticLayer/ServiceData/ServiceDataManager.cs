// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: service data with templates and .ecu files in the stand-in's own plain format; plain for the ECU).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.BasicApplicationLayer.Settings;
using VDT.DiagnosticLayer.ECUFile;

namespace VDT.DiagnosticLayer.ServiceData
{
    /// <summary>
    /// The service data of a transmission: the values below, saved as templates and kept in .ecu
    /// files.
    /// <para>Templates: one folder per group below the service template folder of the settings
    /// (Customer, Vehicle, Engine, Transmission, Full; made when missing); a template is the group's values as XML (a list of
    /// name/value pairs written by XmlSerializer; the full template holds all groups). The lists name the templates of each folder.</para>
    /// <para>.ecu files and uploads: the values are the section [ServiceData] of an ECU's content,
    /// one line "name=value" each.</para>
    /// <para>The ECU: the maker's layout of the service data in the ECU's memory is unknown, so
    /// there is no data to write (GetHexContent gives null, ServiceDataFRAMStartAdr
    /// Constants.i32NotAvailable); old ALADIN 3.x templates are not read.</para>
    /// </summary>
    public class ServiceDataManager : INotifyPropertyChanged
    {
        private const string strSection = "ServiceData";

        private readonly List<ServiceDataItem> lstItems = new List<ServiceDataItem>();
        private bool bDataReady2Write;
        private bool bUploadIsValid;
        private bool bECUFileIsSet;
        private string strECUFilename;
        private int iECUFileUpload;
        private int iECUFileECU;

        public ServiceDataManager()
        {
            ServiceGesellschaft = NewItem("ServiceGesellschaft", ServiceGroups.service);
            ServiceBearbeiter = NewItem("ServiceBearbeiter", ServiceGroups.service);
            ServiceTelefon = NewItem("ServiceTelefon", ServiceGroups.service);
            ServiceEMail = NewItem("ServiceEMail", ServiceGroups.service);
            ServiceLastUser = NewItem("ServiceLastUser", ServiceGroups.service);
            GetriebeSeriennummer = NewItem("GetriebeSeriennummer", ServiceGroups.transmission);
            GetriebeBauart = NewItem("GetriebeBauart", ServiceGroups.transmission);
            GetriebeTyp = NewItem("GetriebeTyp", ServiceGroups.transmission);
            NewItems(ServiceGroups.vehicle, "FahrzeugHersteller", "FahrzeugTypbezeichnung", "FahrzeugBauart", "FahrzeugMaxgewicht",
                "FahrzeugMaximalgeschwindigkeit", "FahrzeugInbetriebnamedatum", "FahrzeugEinsatz", "FahrzeugReifenTyp",
                "FahrzeugAchsuebersetzung", "KundeGewaerleistungscode", "FahrzeugVIN");
            NewItems(ServiceGroups.engine, "MotorHersteller", "MotorTyp", "MotorMaxDrehmoment", "MotorLeistung", "MotorNenndrehzahl",
                "MotorHubraum", "MotorAbgasnorm", "MotorAnzahlZylinder");
            NewItems(ServiceGroups.transmission, "GetriebeBaumuster", "GetriebeWinkeltriebSeriennummer", "GetriebeOelHersteller", "GetriebeOelTyp");
            NewItems(ServiceGroups.customer, "Kunde", "KundeLand", "KundeStadt", "KundeAnsprechpartner", "KundeTelefon", "KundeEMail",
                "KundeDepot", "KundeKennzeichen", "KundeBusnummer");
            NewItems(ServiceGroups.service, "ServiceEinbauortSteuerung", "ServiceDiagnosebuchse", "ServiceGPRSTelNummer", "ServiceKommentar");
            NewItems(ServiceGroups.hybrid, "HybridUmrichterSeriennummer", "HybridEMotorSeriennummer", "HybridRackSeriennummer",
                "HybridEBOXSeriennummer", "HybridSupcap1Seriennummer", "HybridSupcap2Seriennummer", "HybridSupcap3Seriennummer",
                "HybridSupcap4Seriennummer", "HybridSupcap5Seriennummer");

            CustomersList = DiagnosticDataFiles.ListNames(PathCustomerTemplates, ExtCustomerTemplates);
            VehiclesList = DiagnosticDataFiles.ListNames(PathVehcileTemplates, ExtVehicleTemplates);
            EnginesList = DiagnosticDataFiles.ListNames(PathEngineTemplates, ExtEngineTemplates);
            TransmissionsList = DiagnosticDataFiles.ListNames(PathTransmissionTemplates, ExtTransmissionTemplates);
            FullTemplateList = DiagnosticDataFiles.ListNames(PathFullTemplates, ExtFullTemplates);
        }

        /// <summary>
        /// Raised with the name of a changed property; "ValueChanged" when a value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region values

        /// <summary>The value of that name (the name of its label on the service data page), e.g. "FahrzeugVIN".</summary>
        public ServiceDataItem this[string strName]
        {
            get { return lstItems.Find(i => i.Name == strName); }
        }

        public ServiceDataItem ServiceGesellschaft { get; private set; }

        public ServiceDataItem ServiceBearbeiter { get; private set; }

        public ServiceDataItem ServiceTelefon { get; private set; }

        public ServiceDataItem ServiceEMail { get; private set; }

        public ServiceDataItem ServiceLastUser { get; private set; }

        public ServiceDataItem GetriebeSeriennummer { get; private set; }

        public ServiceDataItem GetriebeBauart { get; private set; }

        public ServiceDataItem GetriebeTyp { get; private set; }

        #endregion

        #region state

        /// <summary>Whether the data was read from the ECU, so that it may be written back.</summary>
        public bool DataReady2Write
        {
            get { return bDataReady2Write; }
            private set { SetState(ref bDataReady2Write, value, "DataReady2Write"); }
        }

        /// <summary>Whether the data was read from the ECU.</summary>
        public bool UploadIsValid
        {
            get { return bUploadIsValid; }
            private set { SetState(ref bUploadIsValid, value, "UploadIsValid"); }
        }

        /// <summary>Whether the data comes from an .ecu file (SaveECUFile writes it back there).</summary>
        public bool ECUFileIsSet
        {
            get { return bECUFileIsSet; }
            private set { SetState(ref bECUFileIsSet, value, "ECUFileIsSet"); }
        }

        #endregion

        #region versions of the lists

        public string VersInfoCountries
        {
            get { return Constants.strNotAvailable; }
        }

        public string VersInfoLubricants
        {
            get { return Constants.strNotAvailable; }
        }

        public string VersInfoTyres
        {
            get { return Constants.strNotAvailable; }
        }

        public string VersInfoApplications
        {
            get { return Constants.strNotAvailable; }
        }

        public string VersInfoModels
        {
            get { return Constants.strNotAvailable; }
        }

        public string VersInfoVehicleOverview
        {
            get { return Constants.strNotAvailable; }
        }

        #endregion

        #region templates

        public List<string> CustomersList { get; private set; }

        public List<string> VehiclesList { get; private set; }

        public List<string> EnginesList { get; private set; }

        public List<string> TransmissionsList { get; private set; }

        public List<string> FullTemplateList { get; private set; }

        public string PathCustomerTemplates
        {
            get { return TemplateFolder("Customer"); }
        }

        public string PathVehcileTemplates
        {
            get { return TemplateFolder("Vehicle"); }
        }

        public string PathEngineTemplates
        {
            get { return TemplateFolder("Engine"); }
        }

        public string PathTransmissionTemplates
        {
            get { return TemplateFolder("Transmission"); }
        }

        public string PathFullTemplates
        {
            get { return TemplateFolder("Full"); }
        }

        public string ExtCustomerTemplates
        {
            get { return ".sdc"; }
        }

        public string ExtVehicleTemplates
        {
            get { return ".sdv"; }
        }

        public string ExtEngineTemplates
        {
            get { return ".sde"; }
        }

        public string ExtTransmissionTemplates
        {
            get { return ".sdt"; }
        }

        public string ExtFullTemplates
        {
            get { return ".sdf"; }
        }

        public string FilterCustomerTemplates
        {
            get { return "Customer templates (*.sdc)|*.sdc"; }
        }

        public string FilterVehicleTemplates
        {
            get { return "Vehicle templates (*.sdv)|*.sdv"; }
        }

        public string FilterEngineTemplates
        {
            get { return "Engine templates (*.sde)|*.sde"; }
        }

        public string FilterTransmissionTemplates
        {
            get { return "Transmission templates (*.sdt)|*.sdt"; }
        }

        public string FilterFullTemplates
        {
            get { return "Service data templates (*.sdf)|*.sdf"; }
        }

        public string GetCustomerTemplateDefaultFilename()
        {
            return "Customer";
        }

        public string GetVehicleTemplateDefaultFilename()
        {
            return "Vehicle";
        }

        public string GetEngineTemplateDefaultFilename()
        {
            return "Engine";
        }

        public string GetTransmissionTemplateDefaultFilename()
        {
            return "Transmission";
        }

        public string GetFullTemplateDefaultFilename()
        {
            return "ServiceData";
        }

        /// <summary>Saves the customer values as a template file.</summary>
        public void SetCustomerTemplate(string strFilename)
        {
            SaveTemplate(strFilename, ServiceGroups.customer);
            CustomersList = DiagnosticDataFiles.ListNames(PathCustomerTemplates, ExtCustomerTemplates);
            RaisePropertyChanged("CustomersList");
        }

        public void SetVehicleTemplate(string strFilename)
        {
            SaveTemplate(strFilename, ServiceGroups.vehicle);
            VehiclesList = DiagnosticDataFiles.ListNames(PathVehcileTemplates, ExtVehicleTemplates);
            RaisePropertyChanged("VehiclesList");
        }

        public void SetEngineTemplate(string strFilename)
        {
            SaveTemplate(strFilename, ServiceGroups.engine);
            EnginesList = DiagnosticDataFiles.ListNames(PathEngineTemplates, ExtEngineTemplates);
            RaisePropertyChanged("EnginesList");
        }

        public void SetTransmissionTemplate(string strFilename)
        {
            SaveTemplate(strFilename, ServiceGroups.transmission);
            TransmissionsList = DiagnosticDataFiles.ListNames(PathTransmissionTemplates, ExtTransmissionTemplates);
            RaisePropertyChanged("TransmissionsList");
        }

        /// <summary>Saves all values as a template file.</summary>
        public void SetFullTemplate(string strFilename)
        {
            SaveTemplate(strFilename, null);
            FullTemplateList = DiagnosticDataFiles.ListNames(PathFullTemplates, ExtFullTemplates);
            RaisePropertyChanged("FullTemplateList");
        }

        /// <summary>Takes the values of the customer template of that name (from CustomersList).</summary>
        public void LoadCustomerTemplate(string strKey)
        {
            LoadTemplate(Path.Combine(PathCustomerTemplates, strKey + ExtCustomerTemplates));
        }

        public void LoadVehicleTemplate(string strKey)
        {
            LoadTemplate(Path.Combine(PathVehcileTemplates, strKey + ExtVehicleTemplates));
        }

        public void LoadEngineTemplate(string strKey)
        {
            LoadTemplate(Path.Combine(PathEngineTemplates, strKey + ExtEngineTemplates));
        }

        public void LoadTransmissionTemplate(string strKey)
        {
            LoadTemplate(Path.Combine(PathTransmissionTemplates, strKey + ExtTransmissionTemplates));
        }

        public void LoadFullTemplate(string strKey)
        {
            LoadTemplate(Path.Combine(PathFullTemplates, strKey + ExtFullTemplates));
        }

        /// <summary>
        /// Old ALADIN 3.x templates are in the maker's format, which the stand-in does not read:
        /// no value changes.
        /// </summary>
        public void LoadALADIN3Template(string strFilename)
        {
            new Logger().Log(new NotSupportedException("ALADIN 3.x service data templates are not read: " + strFilename));
        }

        #endregion

        #region .ecu files and uploads

        /// <summary>
        /// Takes the values of one ECU of an .ecu file and keeps the file for SaveECUFile; false
        /// when the file, the upload or the ECU is not there.
        /// </summary>
        public bool SetECUFile(string strFilename, int iUpload, int iECU)
        {
            ECUFileData.ECUFileDataUpload.ECU objECU = GetECU(new ECUfileManager(strFilename).GetECUData(), iUpload, iECU);
            if (objECU == null || !objECU.DataIsValid)
            {
                return false;
            }
            TakeValues(new CIniFileAccess(objECU.Content, false));
            strECUFilename = strFilename;
            iECUFileUpload = iUpload;
            iECUFileECU = iECU;
            ECUFileIsSet = true;
            return true;
        }

        /// <summary>
        /// Writes the values back into the ECU of the .ecu file given to SetECUFile; false when
        /// there is none or it could not be written.
        /// </summary>
        public bool SaveECUFile()
        {
            if (!ECUFileIsSet || !File.Exists(strECUFilename))
            {
                return false;
            }
            try
            {
                ECUFileContainer objContainer = ECUFileCreator.ReadECUfile(strECUFilename);
                if (objContainer != null)
                {
                    if (iECUFileUpload < 0 || iECUFileUpload >= objContainer.UploadList.Count
                        || iECUFileECU < 0 || iECUFileECU >= objContainer.UploadList[iECUFileUpload].ECUList.Count)
                    {
                        return false;
                    }
                    ApplicationFramework.ECU objECU = objContainer.UploadList[iECUFileUpload].ECUList[iECUFileECU];
                    objECU.ECUFilecontent = PutValues(objECU.ECUFilecontent);
                    return ECUFileCreator.WriteECUfile(objContainer, strECUFilename, false);
                }
                // An older .ecu file: the file is the ECU's content itself.
                File.WriteAllText(strECUFilename, PutValues(File.ReadAllText(strECUFilename)));
                return true;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Takes the values of an ECU that was read (an upload); false when it holds no valid data.
        /// </summary>
        public bool SetServiceDataViaUpload(ECUFileData.ECUFileDataUpload.ECU objECU)
        {
            if (objECU == null || !objECU.DataIsValid)
            {
                return false;
            }
            TakeValues(new CIniFileAccess(objECU.Content, false));
            UploadIsValid = true;
            DataReady2Write = true;
            return true;
        }

        #endregion

        #region data for the ECU

        /// <summary>Address of the service data in the ECU's FRAM; not known to the stand-in.</summary>
        public int ServiceDataFRAMStartAdr
        {
            get { return Constants.i32NotAvailable; }
        }

        /// <summary>The service data as Intel HEX for the ECU; empty (layout not known to the stand-in).</summary>
        public string GetDownloadIntelHEXContent()
        {
            return string.Empty;
        }

        /// <summary>The service data as hex lines for the ECU; null (layout not known to the stand-in).</summary>
        public List<string> GetHexContent()
        {
            return null;
        }

        /// <summary>As GetHexContent; the texts are for the message shown when the data is too long.</summary>
        public List<string> GetHexContent(string strErrorMessageBoxText, string strErrorMessageBoxHeader)
        {
            return GetHexContent();
        }

        #endregion

        #region helpers

        private ServiceDataItem NewItem(string strName, ServiceGroups objGroup)
        {
            ServiceDataItem objItem = new ServiceDataItem(strName, objGroup, () => RaisePropertyChanged("ValueChanged"));
            lstItems.Add(objItem);
            return objItem;
        }

        private void NewItems(ServiceGroups objGroup, params string[] astrNames)
        {
            foreach (string strName in astrNames)
            {
                NewItem(strName, objGroup);
            }
        }

        private static ECUFileData.ECUFileDataUpload.ECU GetECU(ECUFileData objData, int iUpload, int iECU)
        {
            if (objData == null || !objData.DataIsValid || objData.ECUFileDataUploads == null
                || iUpload < 0 || iUpload >= objData.ECUFileDataUploads.Count)
            {
                return null;
            }
            List<ECUFileData.ECUFileDataUpload.ECU> lstECUs = objData.ECUFileDataUploads[iUpload].ECUList;
            if (lstECUs == null || iECU < 0 || iECU >= lstECUs.Count)
            {
                return null;
            }
            return lstECUs[iECU];
        }

        /// <summary>
        /// Takes the values of the section [ServiceData].
        /// </summary>
        private void TakeValues(CIniFileAccess objIni)
        {
            foreach (ServiceDataItem objItem in lstItems)
            {
                objItem.Value = objIni.GetValue(strSection, objItem.Name, string.Empty);
            }
        }

        private string PutValues(string strContent)
        {
            CIniFileAccess objIni = new CIniFileAccess(strContent, false);
            foreach (ServiceDataItem objItem in lstItems)
            {
                objIni.SetValue(strSection, objItem.Name, objItem.Value);
            }
            return objIni.GetContent();
        }

        private void SaveTemplate(string strFilename, ServiceGroups? objGroup)
        {
            List<IniItem> lstTemplate = new List<IniItem>();
            foreach (ServiceDataItem objItem in lstItems)
            {
                if (objGroup == null || objItem.Group == objGroup.Value)
                {
                    lstTemplate.Add(new IniItem(objItem.Name, objItem.Value));
                }
            }
            DiagnosticDataFiles.Save(lstTemplate, strFilename);
        }

        private void LoadTemplate(string strFilename)
        {
            List<IniItem> lstTemplate = DiagnosticDataFiles.Load<List<IniItem>>(strFilename);
            if (lstTemplate == null)
            {
                return;
            }
            foreach (IniItem item in lstTemplate)
            {
                ServiceDataItem objItem = item == null ? null : lstItems.Find(i => string.Equals(i.Name, item.Key, StringComparison.OrdinalIgnoreCase));
                if (objItem != null)
                {
                    objItem.Value = item.Value;
                }
            }
        }

        private static string TemplateFolder(string strGroup)
        {
            string strFolder = Path.Combine(Settings.Instance.AllSettings.PathsAndFilesSets.PathServiceTemplates, strGroup);
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        private void SetState(ref bool bField, bool bValue, string strName)
        {
            if (bField != bValue)
            {
                bField = bValue;
                RaisePropertyChanged(strName);
            }
        }

        private void RaisePropertyChanged(string strName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(strName));
            }
        }

        #endregion
    }
}
