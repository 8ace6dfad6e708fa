// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the content of a DIWA 6 ECU (UDS) in an .ecu file).
using VDT.BasicApplicationLayer.IO;
using VDT.DiagnosticLayer.ECUFile.SubClasses;

namespace VDT.DiagnosticLayer.ECUFile
{
    /// <summary>
    /// The content of a DIWA 6 ECU (UDS): its stored requests and responses (see LID_SID_Data).
    /// DataIsValid is false when the content holds none.
    /// </summary>
    public class UDS_DIWA6_ECUFile
    {
        internal UDS_DIWA6_ECUFile(CIniFileAccess objContent)
        {
            SIDData = new LID_SID_Data(objContent);
            DataIsValid = SIDData.SIDValues.Count > 0;
        }

        public bool DataIsValid { get; set; }

        public LID_SID_Data SIDData { get; set; }
    }
}
