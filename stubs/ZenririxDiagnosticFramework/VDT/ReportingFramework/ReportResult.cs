// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): a built report and its pages.
using System;
using System.Collections.Generic;
using VDT.DiagnosticLayer.Defines;

namespace VDT.ReportingFramework
{
    /// <summary>
    /// A report built from .ecu files: per upload of the file, the HTML page written for each ECU.
    /// </summary>
    public class ReportResult
    {
        public ReportingResultState State { get; set; }

        /// <summary>File name the report was built from, shown in the tab titles.</summary>
        public string BasicFilename { get; set; }

        public List<ReportUploadResult> UploadList { get; set; }

        /// <summary>
        /// The report part of one upload held in the .ecu file.
        /// </summary>
        public class ReportUploadResult
        {
            public ReportingResultState State { get; set; }

            /// <summary>Date of the upload.</summary>
            public DateTime Date { get; set; }

            public List<ReportECUResult> ECUList { get; set; }

            /// <summary>
            /// The report page of one ECU of an upload.
            /// </summary>
            public class ReportECUResult
            {
                public ReportingResultState State { get; set; }

                /// <summary>Path of the HTML page written for this ECU.</summary>
                public string ReportFilename { get; set; }

                public ECUHardwareTyp HardwareTyp { get; set; }

                public string Mileage { get; set; }

                public string OperatingHours { get; set; }

                /// <summary>The .ecu files the page was built from.</summary>
                public List<string> OrginalECUFileList { get; set; }
            }
        }
    }
}
