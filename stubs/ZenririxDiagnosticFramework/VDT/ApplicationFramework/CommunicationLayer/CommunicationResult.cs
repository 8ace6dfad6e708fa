// Stand-in for the maker's framework assembly ZenririxDiagnosticFramework (plain: only what CallaRel uses): the answer to one request.
using System.Collections.Generic;
using VDT.DiagnosticLayer.EOL.Observable;

namespace VDT.ApplicationFramework.CommunicationLayer
{
    /// <summary>
    /// Answer to one request of the communication layer. ResultState 0 or more means success, a
    /// negative value an error (see CommunicationResultState). A new result is empty.
    /// </summary>
    public class CommunicationResult
    {
        public CommunicationResult()
        {
            Result = "";
            ResultList = new List<string>();
            EOLdata = new EOLConfiguration();
            uploadResult = new UploadResult();
            deleteEventMemResult = new DeleteEventMemResult();
        }

        /// <summary>Result code; 0 or more is success.</summary>
        public int ResultState { get; set; }

        /// <summary>Reply as hex text, e.g. "62 D0 00 ..."; empty when nothing came back.</summary>
        public string Result { get; set; }

        /// <summary>One reply per request when a list of requests was sent.</summary>
        public List<string> ResultList { get; set; }

        /// <summary>EOL configuration read by GetEOLdata.</summary>
        public EOLConfiguration EOLdata { get; set; }

        /// <summary>Raw upload of Upload.</summary>
        public UploadResult uploadResult { get; set; }

        /// <summary>Per-ECU outcome of DeleteEventMemory / DeleteEventMemories.</summary>
        public DeleteEventMemResult deleteEventMemResult { get; set; }
    }
}
