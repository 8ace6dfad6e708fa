// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: an event table, kept as XML in the stand-in's own plain format).
using System.Collections.Generic;
using System.Xml.Serialization;
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.EventTabFile
{
    /// <summary>
    /// The event table of one software version. EventTabManager reads it from an XML file that
    /// XmlSerializer wrote from this class; DataIsOK tells whether that worked.
    /// </summary>
    public class EventTabData
    {
        [XmlIgnore]
        public bool DataIsOK { get; set; }

        public ECUHardwareTyp HardwareTyp { get; set; }

        public ProjectTyp ProjectTyp { get; set; }

        public List<EventTabEntrie> EventTabDataList { get; set; } = new List<EventTabEntrie>();
    }
}
