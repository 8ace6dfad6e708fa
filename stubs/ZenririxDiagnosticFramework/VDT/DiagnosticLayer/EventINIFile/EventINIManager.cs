// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads event descriptions from INI files in the stand-in's own plain layout).
using System;
using System.Globalization;
using System.IO;
using VDT.BasicApplicationLayer.Defines;
using VDT.BasicApplicationLayer.IO;
using VDT.BasicApplicationLayer.IO.Logging;
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.EventINIFile
{
    /// <summary>
    /// Reads event descriptions. They lie in one INI file per project,
    /// "Resources\EventINI\&lt;ProjectTyp&gt;.ini" in the program's folder, with one section per event
    /// code named by six hex digits, e.g.
    /// <code>
    /// [00ABCD]
    /// FaultLocation=...      FaultType=...       LocationCode=0x12      TypeCode=0x05
    /// SetConditions=...      TestConditions=...  SystemResponse=...     PossibleCauses=...
    /// Instruction=...        VersionsInformation=...  SystemDescription=...  ToDoLocation=...
    /// </code>
    /// An event the file does not describe (or a missing file) gives DataIsValid false.
    /// </summary>
    public class EventINIManager
    {
        /// <summary>
        /// Full name of the description file of a project.
        /// </summary>
        public string GetEventINIFilename(ProjectTyp objProject)
        {
            return Path.Combine(DiagnosticDataFiles.GetFolder("EventINI"), objProject.ToString() + ".ini");
        }

        /// <summary>
        /// The description of an event code. The hardware does not select a file in the stand-in.
        /// </summary>
        public EventINIDesciprtionData GetEventINIData(int iEventCode, ECUHardwareTyp objHardware, ProjectTyp objProject)
        {
            EventINIDesciprtionData objData = new EventINIDesciprtionData();
            objData.FaultCodeHex = iEventCode.ToString("X6", CultureInfo.InvariantCulture);
            try
            {
                string strFilename = GetEventINIFilename(objProject);
                if (!File.Exists(strFilename))
                {
                    return objData;
                }
                CIniFileAccess objIni = new CIniFileAccess(strFilename, true);
                string strSection = objData.FaultCodeHex;
                if (!objIni.CheckSection(strSection))
                {
                    return objData;
                }
                objData.FaultLocation = Text(objIni, strSection, "FaultLocation");
                objData.FaultType = Text(objIni, strSection, "FaultType");
                objData.LocationCode = Code(objIni.GetValue(strSection, "LocationCode", ""));
                objData.TypeCode = Code(objIni.GetValue(strSection, "TypeCode", ""));
                objData.SetConditions = Text(objIni, strSection, "SetConditions");
                objData.TestConditions = Text(objIni, strSection, "TestConditions");
                objData.SystemResponse = Text(objIni, strSection, "SystemResponse");
                objData.PossibleCauses = Text(objIni, strSection, "PossibleCauses");
                objData.Instruction = Text(objIni, strSection, "Instruction");
                objData.VersionsInformation = Text(objIni, strSection, "VersionsInformation");
                objData.SystemDescription = Text(objIni, strSection, "SystemDescription");
                objData.ToDoLocation = Text(objIni, strSection, "ToDoLocation");
                objData.DataIsValid = true;
            }
            catch (Exception ex)
            {
                new Logger().Log(ex);
                objData.DataIsValid = false;
            }
            return objData;
        }

        private static string Text(CIniFileAccess objIni, string strSection, string strKey)
        {
            string strValue = objIni.GetValue(strSection, strKey, "").Trim();
            return strValue.Length == 0 ? Constants.strNotAvailable : strValue;
        }

        /// <summary>
        /// A code written as decimal or as hex with "0x", e.g. "18" or "0x12".
        /// </summary>
        private static int Code(string strValue)
        {
            string strCode = (strValue ?? "").Trim();
            int iCode;
            if (strCode.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(strCode.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iCode))
                {
                    return iCode;
                }
            }
            else if (int.TryParse(strCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out iCode))
            {
                return iCode;
            }
            return Constants.i32NotAvailable;
        }
    }
}
