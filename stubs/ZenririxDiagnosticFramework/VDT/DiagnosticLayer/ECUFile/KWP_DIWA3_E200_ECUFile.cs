// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the content of a DIWA 3 E200 ECU in an .ecu file).
using VDT.BasicApplicationLayer.IO;
using VDT.DiagnosticLayer.AdaptionData;
using VDT.DiagnosticLayer.E200;

namespace VDT.DiagnosticLayer.ECUFile
{
    /// <summary>
    /// The content of a DIWA 3 E200 ECU: its event memory (see E200_EventMemory) and its stored
    /// adaption values (section [AdaptionData]).
    /// </summary>
    public class KWP_DIWA3_E200_ECUFile
    {
        internal KWP_DIWA3_E200_ECUFile(CIniFileAccess objContent)
        {
            EventMemoryData = new E200_EventMemory(objContent);
            AdaptionData = new DIWAAdaptionData();
            AdaptionData.Values = objContent.GetAllValues(DIWAAdaptionData.strSection);
        }

        public E200_EventMemory EventMemoryData { get; set; }

        public DIWAAdaptionData AdaptionData { get; set; }
    }
}
