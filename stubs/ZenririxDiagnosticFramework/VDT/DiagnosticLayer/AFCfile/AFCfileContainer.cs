// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the .afc flash container, kept as XML in the stand-in's own plain format).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VDT.DiagnosticLayer.ZuordTabX;

namespace VDT.DiagnosticLayer.AFCfile
{
    /// <summary>
    /// A flash container (.afc): the files to flash with the rights and limits they come with.
    /// In the stand-in's format an .afc file is this class written by XmlSerializer; the files are
    /// held in the *Content properties (base64 in the XML). AFCfileManager.ExtractAFCFile writes
    /// them to the temp folder and sets the *FullFileName properties (empty for a part the
    /// container does not hold). The rights a container grants are vouched for by the maker's
    /// signature, which this format does not have: FlashWithoutRights, UserRightSingleFileProcess
    /// and UserRightEvadeProcessChecks are read from no file and are always false.
    /// </summary>
    public class AFCfileContainer
    {
        /// <summary>User the container is made for; empty when it is for any user.</summary>
        public string UserMailAdr { get; set; } = "";

        [XmlIgnore]
        public bool FlashWithoutRights
        {
            get { return false; }
        }

        [XmlIgnore]
        public bool UserRightSingleFileProcess
        {
            get { return false; }
        }

        [XmlIgnore]
        public bool UserRightEvadeProcessChecks
        {
            get { return false; }
        }

        public bool IsE200FlashContainer { get; set; }

        /// <summary>End of validity; new DateTime(0) when it never expires.</summary>
        public DateTime ExpireDate { get; set; } = new DateTime(0);

        /// <summary>Serial number of the ECU the container is bound to; -1 when it is not bound.</summary>
        public int ECUSerial { get; set; } = -1;

        /// <summary>Assignment table rows the container brings for E200 ECUs.</summary>
        public List<ObservableZuordEntrie> E200zuordData { get; set; } = new List<ObservableZuordEntrie>();

        public string DataSetFileName { get; set; } = "";

        public byte[] DataSetContent { get; set; }

        public string SoftwareFileName { get; set; } = "";

        public byte[] SoftwareContent { get; set; }

        public string LoaderFileName { get; set; } = "";

        public byte[] LoaderContent { get; set; }

        public string E200DataSetCodFileName { get; set; } = "";

        public byte[] E200DataSetCodContent { get; set; }

        [XmlIgnore]
        public string DataSetFullFileName { get; set; } = "";

        [XmlIgnore]
        public string SoftwareFullFileName { get; set; } = "";

        [XmlIgnore]
        public string LoaderFullFileName { get; set; } = "";

        [XmlIgnore]
        public string E200DataSetCodFullFileName { get; set; } = "";
    }
}
