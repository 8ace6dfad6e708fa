// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the EOL configuration of the connected ECU.
using System.Collections.Generic;
using VDT.BasicApplicationLayer.Defines;

namespace VDT.DiagnosticLayer.EOL.Observable
{
    /// <summary>
    /// The EOL configuration read from the connected ECU, by group key. Only the communication
    /// layer fills it; with no ECU attached it stays empty with DataIsOk false.
    /// </summary>
    public class EOLConfiguration
    {
        public EOLConfiguration()
        {
            EOLData = new Dictionary<string, EOLgroup>();
            ECUSerialNumber = Constants.strNotAvailable;
            ConfigVersion = "";
        }

        /// <summary>The configuration was read completely.</summary>
        public bool DataIsOk { get; set; }

        /// <summary>At least one group of the ECU is configured.</summary>
        public bool EOLisConfigured { get; set; }

        public Dictionary<string, EOLgroup> EOLData { get; set; }

        /// <summary>Serial number of the ECU ("n.a." when unknown).</summary>
        public string ECUSerialNumber { get; set; }

        /// <summary>The EOL description file for the ECU was found.</summary>
        public bool ConfigFileIsAvailable { get; set; }

        /// <summary>Version of that EOL description file.</summary>
        public string ConfigVersion { get; set; }
    }
}
