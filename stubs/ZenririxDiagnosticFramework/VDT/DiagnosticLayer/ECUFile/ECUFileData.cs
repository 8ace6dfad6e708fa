// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (real, small work: the values read from an .ecu file by ECUfileManager).
using System;
using System.Collections.Generic;
using VDT.BasicApplicationLayer.Defines;
using VDT.DiagnosticLayer.Defines;

namespace VDT.DiagnosticLayer.ECUFile
{
    /// <summary>
    /// What ECUfileManager read from an .ecu file or an uploaded content. DataIsValid is false
    /// (and ECUFileDataUploads null) when it was none.
    /// </summary>
    public class ECUFileData
    {
        public bool DataIsValid { get; set; }

        public List<ECUFileDataUpload> ECUFileDataUploads { get; set; }

        /// <summary>
        /// One upload of the file.
        /// </summary>
        public class ECUFileDataUpload
        {
            public bool DataIsValid { get; set; }

            public DateTime UploadDate { get; set; }

            public List<ECU> ECUList { get; set; } = new List<ECU>();

            /// <summary>
            /// One ECU of an upload. Texts that the content does not hold are Constants.strNotAvailable,
            /// numbers Constants.i32NotAvailable.
            /// </summary>
            public class ECU
            {
                public bool DataIsValid { get; set; }

                public ECUHardwareTyp HardwareTyp { get; set; }

                public ProjectTyp ProjectTyp { get; set; }

                public string SerialNumber { get; set; } = Constants.strNotAvailable;

                /// <summary>Mileage as written in the content, e.g. "120000 km".</summary>
                public string Mileage { get; set; } = Constants.strNotAvailable;

                /// <summary>The number of Mileage.</summary>
                public int MileageValue { get; set; } = Constants.i32NotAvailable;

                public string OperatingHours { get; set; } = Constants.strNotAvailable;

                public string Operator { get; set; } = Constants.strNotAvailable;

                public string BusNumber { get; set; } = Constants.strNotAvailable;

                public string TransmissionSerial { get; set; } = Constants.strNotAvailable;

                /// <summary>Transmission serial number from the service data.</summary>
                public string TransmissionSerialServiceData { get; set; } = Constants.strNotAvailable;

                public int NrOfEvents { get; set; }

                /// <summary>Events that the user's event memory filter lets through.</summary>
                public int NrOfEventsAfterUserFilter { get; set; }

                /// <summary>Type of Object (null when there is none).</summary>
                public Type Typ { get; set; }

                /// <summary>The project's own view of the content, e.g. a UDS_DIWA6_ECUFile; null for other projects.</summary>
                public object Object { get; set; }

                /// <summary>The ECU's content (INI text) the values were read from.</summary>
                internal string Content { get; set; } = "";
            }
        }
    }
}
