// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the adaption values stored for a DIWA ECU.
using System.Collections.Generic;
using VDT.BasicApplicationLayer.IO;

namespace VDT.DiagnosticLayer.AdaptionData
{
    /// <summary>
    /// The adaption values of an ECU's content as stored: the lines of its section [AdaptionData].
    /// </summary>
    public class DIWAAdaptionData
    {
        internal const string strSection = "AdaptionData";

        public List<IniItem> Values { get; set; } = new List<IniItem>();
    }
}
