// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads .ecu files and uploaded ECU contents in the stand-in's own plain format).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using VDT.ApplicationFramework;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.ECUFile
{
    /// <summary>
    /// Reads the values of an .ecu file, of an ECUFileContainer or of one ECU's content (INI text).
    /// An .ecu file is either the XML container that ECUFileCreator writes or, as older files are,
    /// one ECU's content as INI text. The stand-in's layout of a content:
    /// <code>
    /// [ALADIN]        TheHardware (ECUHardwareTyp name), TheObject (project name as the program writes it,
    ///                 see ProjectOfName); used when no container gives them
    /// [IdentMem]      SerialNumber, Mileage (e.g. "120000 km"), OperatingHours, TransmissionSerial, BusNumber, Operator
    /// [EventMem]      Event1, Event2, ... (one line per stored event)
    /// [ServiceData]   GetriebeSeriennummer, ... (see ServiceDataManager)
    /// [SIDData]       request=response (see LID_SID_Data)
    /// [AdaptionData]  stored adaption values
    /// </code>
    /// A source that is none of these gives an ECUFileData with DataIsValid false.
    /// </summary>
    public class ECUfileManager
    {
        private const string strSectionIdent = "IdentMem";
        private const string strSectionEvents = "EventMem";
        private const string strSectionService = "ServiceData";

        private static readonly Regex rxSection = new Regex(@"^\s*\[[^\]]+\]\s*$", RegexOptions.Multiline);
        private static readonly Regex rxEventKey = new Regex(@"^Event\d+$", RegexOptions.IgnoreCase);
        private static readonly Regex rxNumber = new Regex(@"\d+");

        private readonly ECUFileData objData;

        /// <summary>
        /// Reads an .ecu file.
        /// </summary>
        public ECUfileManager(string strFilename)
        {
            objData = ReadFile(strFilename);
        }

        /// <summary>
        /// Reads one ECU's content (INI text), e.g. an upload; strFilename only names it.
        /// </summary>
        public ECUfileManager(string strContent, string strFilename)
        {
            objData = FromContent(strContent, DateTime.Now);
        }

        /// <summary>
        /// Reads the uploads of a container.
        /// </summary>
        public ECUfileManager(ECUFileContainer objContainer)
        {
            objData = FromContainer(objContainer);
        }

        public ECUFileData GetECUData()
        {
            return objData;
        }

        #region reading

        private static ECUFileData ReadFile(string strFilename)
        {
            try
            {
                if (string.IsNullOrEmpty(strFilename) || !File.Exists(strFilename))
                {
                    return Invalid();
                }
                ECUFileContainer objContainer = ECUFileCreator.ReadECUfile(strFilename);
                if (objContainer != null)
                {
                    return FromContainer(objContainer);
                }
                return FromContent(File.ReadAllText(strFilename), File.GetLastWriteTime(strFilename));
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                return Invalid();
            }
        }

        private static ECUFileData FromContainer(ECUFileContainer objContainer)
        {
            if (objContainer == null || objContainer.UploadList == null || objContainer.UploadList.Count == 0)
            {
                return Invalid();
            }
            ECUFileData objResult = new ECUFileData();
            objResult.ECUFileDataUploads = new List<ECUFileData.ECUFileDataUpload>();
            foreach (Upload objUpload in objContainer.UploadList)
            {
                ECUFileData.ECUFileDataUpload objDataUpload = new ECUFileData.ECUFileDataUpload();
                objDataUpload.UploadDate = objUpload.UploadDate;
                if (objUpload.ECUList != null)
                {
                    foreach (ECU objECU in objUpload.ECUList)
                    {
                        objDataUpload.ECUList.Add(ReadECU(objECU.ECUFilecontent, objECU.HardwareTyp, objECU.ProjectTyp, objECU.SerialNumber));
                    }
                }
                objDataUpload.DataIsValid = objDataUpload.ECUList.Count > 0;
                objResult.ECUFileDataUploads.Add(objDataUpload);
            }
            objResult.DataIsValid = true;
            return objResult;
        }

        private static ECUFileData FromContent(string strContent, DateTime dtUpload)
        {
            if (!IsContent(strContent))
            {
                return Invalid();
            }
            CIniFileAccess objIni = new CIniFileAccess(strContent, false);
            ECUFileData.ECUFileDataUpload objDataUpload = new ECUFileData.ECUFileDataUpload();
            objDataUpload.UploadDate = dtUpload;
            objDataUpload.ECUList.Add(ReadECU(strContent,
                ParseEnum(objIni.GetValue("ALADIN", "TheHardware", ""), ECUHardwareTyp.noECU),
                ProjectOfName(objIni.GetValue("ALADIN", "TheObject", "")),
                null));
            objDataUpload.DataIsValid = true;

            ECUFileData objResult = new ECUFileData();
            objResult.ECUFileDataUploads = new List<ECUFileData.ECUFileDataUpload>();
            objResult.ECUFileDataUploads.Add(objDataUpload);
            objResult.DataIsValid = true;
            return objResult;
        }

        private static ECUFileData.ECUFileDataUpload.ECU ReadECU(string strContent, ECUHardwareTyp objHardware, ProjectTyp objProject, string strSerial)
        {
            ECUFileData.ECUFileDataUpload.ECU objECU = new ECUFileData.ECUFileDataUpload.ECU();
            objECU.Content = strContent ?? "";
            objECU.HardwareTyp = objHardware;
            objECU.ProjectTyp = objProject;
            objECU.DataIsValid = IsContent(strContent);
            if (!objECU.DataIsValid)
            {
                return objECU;
            }

            CIniFileAccess objIni = new CIniFileAccess(strContent, false);
            objECU.SerialNumber = string.IsNullOrWhiteSpace(strSerial) ? Text(objIni, strSectionIdent, "SerialNumber") : strSerial.Trim();
            objECU.Mileage = Text(objIni, strSectionIdent, "Mileage");
            objECU.MileageValue = Number(objECU.Mileage);
            objECU.OperatingHours = Text(objIni, strSectionIdent, "OperatingHours");
            objECU.TransmissionSerial = Text(objIni, strSectionIdent, "TransmissionSerial");
            objECU.BusNumber = Text(objIni, strSectionIdent, "BusNumber");
            objECU.Operator = Text(objIni, strSectionIdent, "Operator");
            objECU.TransmissionSerialServiceData = Text(objIni, strSectionService, "GetriebeSeriennummer");

            int iEvents = 0;
            foreach (IniItem item in objIni.GetAllValues(strSectionEvents))
            {
                if (rxEventKey.IsMatch(item.Key.Trim()))
                {
                    iEvents++;
                }
            }
            objECU.NrOfEvents = iEvents;
            // The stored events carry no priority in this layout, so the user's priority filter
            // lets all of them through.
            objECU.NrOfEventsAfterUserFilter = iEvents;

            objECU.Object = CreateProjectObject(objProject, objIni);
            objECU.Typ = objECU.Object == null ? null : objECU.Object.GetType();
            return objECU;
        }

        /// <summary>
        /// The project's own view of a content (null for projects without one).
        /// </summary>
        private static object CreateProjectObject(ProjectTyp objProject, CIniFileAccess objIni)
        {
            switch (objProject)
            {
                case ProjectTyp.UCCAN_Slave_DIWA6:
                    return new UDS_DIWA6_ECUFile(objIni);
                case ProjectTyp.KWP_DIWA5:
                    return new KWP_DIWA5_ECUFile(objIni);
                case ProjectTyp.UCCAN_Slave_DIWA5:
                    return new KWP_DIWA3_E310_ECUFile(objIni);
                case ProjectTyp.KWP_DIWA3_E200:
                    return new KWP_DIWA3_E200_ECUFile(objIni);
                default:
                    return null;
            }
        }

        #endregion

        #region helpers

        private static ECUFileData Invalid()
        {
            return new ECUFileData { DataIsValid = false, ECUFileDataUploads = null };
        }

        /// <summary>
        /// Whether a text is an ECU content: INI text with at least one section.
        /// </summary>
        private static bool IsContent(string strContent)
        {
            return !string.IsNullOrWhiteSpace(strContent) && rxSection.IsMatch(strContent);
        }

        private static string Text(CIniFileAccess objIni, string strSection, string strKey)
        {
            string strValue = objIni.GetValue(strSection, strKey, "").Trim();
            return strValue.Length == 0 ? Constants.strNotAvailable : strValue;
        }

        internal static int Number(string strValue)
        {
            int iValue;
            Match m = rxNumber.Match(strValue ?? "");
            if (m.Success && int.TryParse(m.Value, out iValue))
            {
                return iValue;
            }
            return Constants.i32NotAvailable;
        }

        /// <summary>
        /// The project of a name the program writes into [ALADIN] TheObject: "DIWA.3"
        /// (VDTEventMonitorE200Control) is KWP_DIWA3_E200; any other name, such as "VIAB"
        /// (VDTUpload), is noProject.
        /// </summary>
        private static ProjectTyp ProjectOfName(string strName)
        {
            return strName.Trim() == "DIWA.3" ? ProjectTyp.KWP_DIWA3_E200 : ProjectTyp.noProject;
        }

        private static T ParseEnum<T>(string strValue, T objDefault) where T : struct
        {
            T objResult;
            if (!string.IsNullOrWhiteSpace(strValue) && Enum.TryParse(strValue.Trim(), true, out objResult))
            {
                return objResult;
            }
            return objDefault;
        }

        #endregion
    }
}
