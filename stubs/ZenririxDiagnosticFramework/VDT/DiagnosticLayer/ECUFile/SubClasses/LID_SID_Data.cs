// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the requests and responses stored in an .ecu file).
using System.Collections.Generic;
using VDT.BasicApplicationLayer.IO;
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.ECUFile.SubClasses
{
    /// <summary>
    /// The requests with their responses that an ECU's content holds. In the stand-in's layout
    /// they are the section [SIDData] of the content: one line "request=response" each, e.g.
    /// "22 20 0B=62 20 0B 01". A response starting with 7F is negative.
    /// </summary>
    public class LID_SID_Data
    {
        internal const string strSection = "SIDData";

        public LID_SID_Data()
        {
            SIDValues = new List<LID_SID_DataValue>();
        }

        internal LID_SID_Data(CIniFileAccess objContent) : this()
        {
            foreach (IniItem item in objContent.GetAllValues(strSection))
            {
                string strResponse = item.Value.Trim();
                SIDValues.Add(new LID_SID_DataValue
                {
                    Request = item.Key.Trim(),
                    Response = strResponse,
                    ResponseTyp = strResponse.ToUpperInvariant().StartsWith("7F") ? ResponseTyp.Negaitv : ResponseTyp.Positiv
                });
            }
        }

        public List<LID_SID_DataValue> SIDValues { get; set; }
    }
}
