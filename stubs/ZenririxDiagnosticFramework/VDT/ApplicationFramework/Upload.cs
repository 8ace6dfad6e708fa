// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: one upload inside the .ecu file container, see VDT.DiagnosticLayer.ECUFile.ECUFileContainer).
using System;
using System.Collections.Generic;
using VDT.DiagnosticLayer.Defines;

namespace VDT.ApplicationFramework
{
    /// <summary>
    /// One upload of an .ecu file: the ECUs read at one time over one protocol. Written and read
    /// back as XML as part of the ECUFileContainer.
    /// </summary>
    public class Upload
    {
        public ComProtocolTyp Protocol { get; set; }

        /// <summary>When the upload was made (set when it is created).</summary>
        public DateTime UploadDate { get; set; } = DateTime.Now;

        public string UserComment { get; set; } = "";

        public List<ECU> ECUList { get; set; } = new List<ECU>();
    }
}
