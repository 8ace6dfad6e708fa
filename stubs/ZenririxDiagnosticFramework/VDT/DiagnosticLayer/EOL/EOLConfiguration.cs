// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the EOL configuration stored in an ECU file.
using System.Collections.Generic;

namespace VDT.DiagnosticLayer.EOL
{
    /// <summary>
    /// The EOL configuration an ECU file holds, by group key (the keys of the ECU's own EOL
    /// configuration). Empty when the EOL description or the data were not available.
    /// </summary>
    public class EOLConfiguration
    {
        public EOLConfiguration()
        {
            EOLData = new Dictionary<string, EOLgroupData>();
        }

        public Dictionary<string, EOLgroupData> EOLData { get; set; }
    }
}
