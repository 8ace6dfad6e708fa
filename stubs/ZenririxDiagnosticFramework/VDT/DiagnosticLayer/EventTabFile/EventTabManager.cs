// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: reads event tables in the stand-in's own plain format).
using System.Collections.Generic;
using System.IO;

namespace VDT.DiagnosticLayer.EventTabFile
{
    /// <summary>
    /// Reads the event tables. Each lies in "Resources\EventTab\&lt;software version&gt;.xml" in the
    /// program's folder, an EventTabData written by XmlSerializer; the table of the DIWA warning
    /// lamp ECU is named "DIWA.xml". A missing or unreadable table gives DataIsOK false.
    /// </summary>
    public class EventTabManager
    {
        private const string strExtension = ".xml";
        private const string strDIWATable = "DIWA";

        /// <summary>
        /// The software versions that have a table (the file names without extension), sorted.
        /// </summary>
        public List<string> GetAvailableSoftwareVersions()
        {
            return DiagnosticDataFiles.ListNames(DiagnosticDataFiles.GetFolder("EventTab"), strExtension);
        }

        /// <summary>
        /// The table of a software version.
        /// </summary>
        public EventTabData GetEventTabData(string strSoftwareVersion)
        {
            if (string.IsNullOrWhiteSpace(strSoftwareVersion) || strSoftwareVersion.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return new EventTabData();
            }
            string strFilename = Path.Combine(DiagnosticDataFiles.GetFolder("EventTab"), strSoftwareVersion.Trim() + strExtension);
            EventTabData objData = DiagnosticDataFiles.Load<EventTabData>(strFilename);
            if (objData == null)
            {
                return new EventTabData();
            }
            if (objData.EventTabDataList == null)
            {
                objData.EventTabDataList = new List<EventTabEntrie>();
            }
            objData.DataIsOK = true;
            return objData;
        }

        /// <summary>
        /// The table of the DIWA warning lamp ECU.
        /// </summary>
        public EventTabData GetDIWAEventTabData()
        {
            return GetEventTabData(strDIWATable);
        }
    }
}
