// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the .ecu file, kept in the stand-in's own plain format).
using System.Collections.Generic;
using VDT.ApplicationFramework;

namespace VDT.DiagnosticLayer.ECUFile
{
    /// <summary>
    /// Content of an .ecu file: its uploads. ECUFileCreator writes it as XML (Unicode) with
    /// XmlSerializer, so that the XML serializer reads it back; the maker's own format is unknown.
    /// </summary>
    public class ECUFileContainer
    {
        public List<Upload> UploadList { get; set; } = new List<Upload>();
    }
}
