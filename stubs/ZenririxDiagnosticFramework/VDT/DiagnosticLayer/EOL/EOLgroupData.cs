// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): one EOL parameter group read from an ECU file.
using System.Collections.Generic;

namespace VDT.DiagnosticLayer.EOL
{
    /// <summary>
    /// One group (EOL page) of parameters as read from an ECU file.
    /// </summary>
    public class EOLgroupData
    {
        public EOLgroupData()
        {
            EOLParameters = new List<EOLParameter>();
        }

        /// <summary>German name.</summary>
        public string Name { get; set; }

        /// <summary>English name.</summary>
        public string NameEN { get; set; }

        public List<EOLParameter> EOLParameters { get; set; }
    }
}
